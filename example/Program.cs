// The start: builds the scenes, opens "00 Login" with the game server and cloud functions running, then runs
// about 50 frames a second in real time and takes commands from standard input, one a line:
// tap NAME, type NAME TEXT, wait SECONDS, screen, quit. End of input also quits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>A fresh start of the game: scenes registered, the servers up, the first scene on its way.</summary>
    public static void Boot()
    {
        Scenes.Register();
        Server.CloudFunctions.Deploy();
        Server.GameServer.Start();
        SceneManager.LoadScene(Scenes.Names[0]);
    }

    static T Active<T>(string name) where T : Component =>
        Engine.Objects.Where(go => go.name == name && go.activeInHierarchy).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);

    /// <summary>Taps the active, interactable button of that name; says so when there is none.</summary>
    public static bool Tap(string name)
    {
        Button button = Active<Button>(name);
        if (button == null || !button.interactable)
        {
            Console.WriteLine("No active, interactable button named '" + name + "'");
            return false;
        }
        Engine.Run(button.onClick.Invoke);
        return true;
    }

    public static bool Type(string name, string text)
    {
        InputField field = Active<InputField>(name);
        if (field == null)
        {
            Console.WriteLine("No active input field named '" + name + "'");
            return false;
        }
        field.text = text;
        return true;
    }

    /// <summary>The active objects as an indented tree, with texts, buttons, input fields and playing audio.</summary>
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder("Scene " + SceneManager.GetActiveScene().name + "\n");
        foreach (GameObject root in Engine.Objects.Where(go => go.transform.parent == null)) Describe(root, 1, screen);
        return screen.ToString();
    }

    static void Describe(GameObject go, int depth, StringBuilder screen)
    {
        if (!go.activeInHierarchy) return;
        screen.Append(new string(' ', depth * 2)).Append(go.name);
        Text text = go.GetComponent<Text>();
        bool covered = go.transform.Cast<Transform>().Any(child => child.gameObject.activeSelf && child.GetComponent<Button>() != null); // a button child (a mask) is drawn over the text
        if (text != null && text.text.Length > 0 && !covered) screen.Append(": \"").Append(text.text.Replace("\n", "\\n")).Append('"');
        Button button = go.GetComponent<Button>();
        Transform label = button == null ? null : go.transform.Find("Text");
        if (label != null && label.GetComponent<Text>().text != go.name) screen.Append(": \"").Append(label.GetComponent<Text>().text).Append('"');
        if (button != null) screen.Append(button.interactable ? " [button]" : " [button, disabled]");
        InputField field = go.GetComponent<InputField>();
        if (field != null) screen.Append(" [input: \"").Append(field.text).Append("\"]");
        AudioSource audio = go.GetComponent<AudioSource>();
        if (audio != null && audio.isPlaying) screen.Append(" [playing ").Append(audio.clip.name).Append(']');
        screen.Append('\n');
        foreach (Transform child in go.transform)
            if (child != label) Describe(child.gameObject, depth + 1, screen);
    }

    public static void Main()
    {
        Boot();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        float waitUntil = 0.1f; // the first command waits until the first scene has been up a moment, as a player's first tap would
        for (long frame = 1; !Engine.QuitRequested; frame++)
        {
            if (Engine.time >= waitUntil && lines.TryTake(out string line))
            {
                string[] words = line.Trim().Split(' ', 2);
                string rest = words.Length > 1 ? words[1] : "";
                switch (words[0])
                {
                    case "tap": Tap(rest); break;
                    case "type":
                        string name = Engine.Objects.Where(go => go.activeInHierarchy && go.GetComponent<InputField>() != null)
                            .Select(go => go.name).Where(n => rest == n || rest.StartsWith(n + " ")).OrderByDescending(n => n.Length)
                            .FirstOrDefault() ?? rest.Split(' ')[0];
                        Type(name, rest.Length > name.Length ? rest.Substring(name.Length + 1) : "");
                        break;
                    case "wait": waitUntil = Engine.time + float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture); break;
                    case "screen": Console.Write(Screen()); break;
                    case "quit": return;
                    case "": break;
                    default: Console.WriteLine("Unknown command: " + line); break;
                }
            }
            else if (Engine.time >= waitUntil && lines.IsCompleted) return;
            Engine.Frame();
            int ahead = (int)(frame * Engine.FrameStep * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0) Thread.Sleep(ahead);
        }
    }
}
