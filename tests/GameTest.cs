using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a fresh start of the example's game on a new device folder and database, run on simulated
/// frames. The other process of a two-player game is played by writing the shared database file.
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly List<(FieldInfo field, object value)> initial = Snapshot();
    readonly TextWriter console = Console.Out;
    readonly string root = Path.Combine(Path.GetTempPath(), "bingo-test-" + Guid.NewGuid().ToString("N"));
    protected readonly string device;
    protected StringWriter log;

    protected GameTest()
    {
        device = Path.Combine(root, "device");
        Environment.SetEnvironmentVariable("FIREBASE_DATABASE_URL", Path.Combine(root, "server", "database.json"));
        Start(device);
    }

    /// <summary>The static fields as a new process has them: a start resets them, as Unity's domain reload does.</summary>
    static List<(FieldInfo, object)> Snapshot()
    {
        List<(FieldInfo, object)> fields = new List<(FieldInfo, object)>();
        foreach (Assembly assembly in new[] { typeof(FirebaseManager).Assembly, typeof(GameObject).Assembly, typeof(Program).Assembly })
            foreach (Type type in assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) fields.Add((f, f.GetValue(null)));
        return fields;
    }

    /// <summary>A fresh app start on the given device folder.</summary>
    protected void Start(string deviceDir)
    {
        foreach ((FieldInfo field, object value) in initial) field.SetValue(null, value);
        Environment.SetEnvironmentVariable("DEVICE_DIR", deviceDir);
        Console.SetOut(log = new StringWriter());
        Program.Boot();
        Frames(3);
    }

    /// <summary>The game started again on the same device, its signed-in player found again.</summary>
    protected void Restart()
    {
        Start(device);
        Frames(2);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    protected static void Wait(float seconds) => Frames((int)Math.Ceiling(seconds / Engine.FrameStep));

    protected static void Tap(string name)
    {
        Assert.True(Program.Tap(name), "tap " + name);
        Frames(3);
    }

    protected static void Type(string name, string text) => Assert.True(Program.Type(name, text), "type " + name);

    protected static GameObject Named(string name) => Engine.Objects.First(go => go.name == name);
    protected static bool Shown(string name) => Engine.Objects.Any(go => go.name == name && go.activeInHierarchy);
    protected static string TextOf(string name) => (Named(name).GetComponent<Text>() ?? Named(name).transform.Find("Text").GetComponent<Text>()).text;
    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    protected string Log => log.ToString();

    string DatabaseFile => Path.Combine(root, "server", "database.json");

    /// <summary>Reads the shared database file.</summary>
    protected JsonNode Db(string path)
    {
        JsonNode node = JsonNode.Parse(File.ReadAllText(DatabaseFile));
        foreach (string key in path.Split('/')) node = node?[key];
        return node;
    }

    /// <summary>Writes the shared database file, as another process or the server would (null deletes).</summary>
    protected void Edit(string path, JsonNode value)
    {
        JsonObject node = (JsonObject)JsonNode.Parse(File.ReadAllText(DatabaseFile));
        JsonObject top = node;
        string[] keys = path.Split('/');
        foreach (string key in keys.Take(keys.Length - 1)) node = (JsonObject)(node[key] ??= new JsonObject());
        if (value == null) node.Remove(keys[^1]); else node[keys[^1]] = value;
        File.WriteAllText(DatabaseFile, top.ToJsonString());
    }

    protected static string Uid => Find<FirebaseManager>().GetUserId();
    protected JsonNode User(string key) => Db("users/" + Uid + "/" + key);

    protected void GuestToMenu()
    {
        Tap("Guest Login");
        Frames(5);
        Tap("Prize 1");
        Tap("Bonus Done");
        Assert.Equal("01 Main Menu", Scene);
    }

    /// <summary>Opens the lobbies with the current games starting in two seconds and joins one.</summary>
    protected string JoinGame(string lobby = "Lobby 1")
    {
        string game = (string)Db("multigames/currentLobbyGame");
        foreach (string suffix in new[] { "", "a", "b", "c", "d", "e" }) Edit("multigames/" + game + suffix + "/gameStartTime", Now + 2);
        Tap("Play");
        Tap(lobby);
        Assert.Equal("02 Gameplay", Scene);
        Frames(5);
        return PlayerPrefsManager.GetGameName();
    }

    /// <summary>Joins a game whose balls come in the given order, and waits until its cards are out.</summary>
    protected string PlayGame(string lobby = "Lobby 1", params string[] balls)
    {
        string game = (string)Db("multigames/currentLobbyGame") + lobby switch { "Lobby 2" => "a", "Lobby 3" => "b", "Lobby 4" => "c", "Lobby 5" => "d", "Lobby 6" => "e", _ => "" };
        if (balls.Length > 0) Edit("multigames/" + game + "/ballStrings", new JsonObject(balls.Select((b, i) => KeyValuePair.Create(i.ToString(), (JsonNode)b))));
        Assert.Equal(game, JoinGame(lobby));
        Wait(2.5f);
        Assert.True(Shown("Card 1"));
        return game;
    }

    protected static Card Card(int k) => Named("Card " + k).GetComponent<Card>();
}
