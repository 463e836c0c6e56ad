// Stand-in for Firebase.FirebaseApp and Firebase.Unity.Editor: the app's options name the database file, from the
// setting FIREBASE_DATABASE_URL (default: database.json in the device folder). Also the locked JSON file that
// the database and auth stand-ins keep their data in, shared by every process on this machine, and
// Firebase.Extensions' ContinueWithOnMainThread, which runs on the engine's main loop.
using System;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public class AppOptions
    {
        public string DatabaseUrl { get; set; }
    }

    public class FirebaseApp
    {
        static FirebaseApp instance;

        public AppOptions Options { get; } = new AppOptions();

        public static FirebaseApp DefaultInstance
        {
            get
            {
                if (instance == null)
                {
                    string url = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_URL");
                    if (string.IsNullOrEmpty(url)) url = Path.Combine(Application.persistentDataPath, "database.json");
                    instance = new FirebaseApp();
                    instance.Options.DatabaseUrl = Path.GetFullPath(url);
                }
                return instance;
            }
        }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Later(() => DependencyStatus.Available);

        /// <summary>A task that completes on the main loop, after the call that asked for it; then, if given, after is queued.</summary>
        internal static Task<T> Later<T>(Func<T> work, Action after = null)
        {
            TaskCompletionSource<T> source = new TaskCompletionSource<T>();
            Engine.Post(() =>
            {
                T result;
                try { result = work(); }
                catch (Exception e) { source.SetException(e); return; }
                source.SetResult(result);
                if (after != null) Engine.Post(after);
            });
            return source.Task;
        }
    }

    /// <summary>A JSON object kept in a file; each update holds the file locked against other processes.</summary>
    internal class JsonFile
    {
        readonly string path;
        public JsonFile(string path) { this.path = path; }

        public T Update<T>(Func<JsonObject, T> change, bool write)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using FileStream stream = Open();
            string text = new StreamReader(stream).ReadToEnd();
            JsonObject root = text.Trim().Length == 0 ? new JsonObject() : (JsonObject)JsonNode.Parse(text);
            T result = change(root);
            if (write)
            {
                stream.SetLength(0);
                using StreamWriter writer = new StreamWriter(stream);
                writer.Write(root.ToJsonString());
            }
            return result;
        }

        FileStream Open()
        {
            for (int tries = 0; ; tries++)
            {
                try { return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (tries < 5000) { Thread.Sleep(1); }
            }
        }

        public DateTime LastWrite => File.GetLastWriteTimeUtc(path);
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>Runs the continuation on the engine's main loop.</summary>
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) => task.ContinueWith(continuation, Engine.MainThread);
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        /// <summary>The editor's database URL does not apply here: the database is the app's DatabaseUrl file.</summary>
        public static void SetEditorDatabaseUrl(FirebaseApp app, string url) { }
    }
}
