// Stand-in for UnityEngine's small types: Time, Random, Mathf, Debug (one printed line each), PlayerPrefs (kept
// in a file in the device folder), Application, yield instructions, plain value types, and Animator,
// AudioSource, AudioClip, Sprite and Texture2D as plain records with no rendering or sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public enum RuntimePlatform { LinuxPlayer, OSXPlayer, IPhonePlayer }

    public static class Time
    {
        public static float timeScale = 1;
        /// <summary>
        /// A fixed 0.02 s step times timeScale, whereas Unity measures the real length of each
        /// frame.
        /// </summary>
        public static float deltaTime => Engine.FrameStep * timeScale;
    }

    public static class Random
    {
        static System.Random random;
        /// <summary>
        /// System.Random.Next throws when minInclusive is greater than maxExclusive, whereas Unity
        /// swaps the two.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => (random ??= new System.Random()).Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Floor(float f) => MathF.Floor(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("Log: " + message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception e)
        {
            if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string at = e.StackTrace?.Split('\n')[0].Trim();
            Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " " + at);
        }
    }

    public static class Application
    {
        static string dataPath;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        /// <summary>The device folder: the setting DEVICE_DIR, by default a folder in the system's temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("DEVICE_DIR");
                    if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Path.GetTempPath(), "bingo-device");
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        public static void Quit() => Engine.Quit();
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs;
        static string File => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, JsonElement> Prefs =>
            prefs ??= System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, JsonElement>();

        static void Save(string key, object value)
        {
            if (value == null) Prefs.Remove(key); else Prefs[key] = JsonSerializer.SerializeToElement(value);
            // Every change is written to the file at once, whereas Unity keeps changes in memory
            // until PlayerPrefs.Save or quitting.
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Prefs));
        }

        public static void SetString(string key, string value) => Save(key, value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            Prefs.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static void SetInt(string key, int value) => Save(key, value);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) =>
            Prefs.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        public static void DeleteKey(string key) => Save(key, null);
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction { internal bool done; }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// The width and height are dropped, so the texture keeps no size or pixels, and
        /// Sprite.Create below keeps only the texture's name.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture?.name };
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> values = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) { values[name] = value; }
        public void SetTrigger(string name) { values[name] = true; }
        public bool GetBool(string name) => values.TryGetValue(name, out bool v) && v;
    }
}
