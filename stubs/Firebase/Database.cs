// Stand-in for the Firebase Realtime Database (Firebase.Database), a small working replacement: a JSON tree in
// one file (FirebaseApp.DefaultInstance.Options.DatabaseUrl), so two processes on this machine share one
// database. Reads and writes complete on the main loop; transactions hold the file locked; ValueChanged
// fires at once with the current value, then on every change, also on changes another process wrote.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        static FirebaseDatabase instance;

        class Listener { public string path; public EventHandler<ValueChangedEventArgs> handler; public string last; }

        internal readonly JsonFile file;
        readonly List<Listener> listeners = new List<Listener>();
        DateTime lastSeen;

        FirebaseDatabase(string path)
        {
            file = new JsonFile(path);
            Engine.BeforeFrame += () => { if (listeners.Count > 0 && file.LastWrite != lastSeen) Notify(); };
        }

        public static FirebaseDatabase DefaultInstance => instance ??= new FirebaseDatabase(FirebaseApp.DefaultInstance.Options.DatabaseUrl);

        public DatabaseReference RootReference => new DatabaseReference(this, "");
        public DatabaseReference GetReference(string path) => new DatabaseReference(this, path);

        internal static string[] Split(string path) => path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        internal static JsonNode Get(JsonObject root, string path)
        {
            JsonNode node = root;
            foreach (string key in Split(path)) node = node is JsonObject o && o.TryGetPropertyValue(key, out JsonNode child) ? child : null;
            return node;
        }

        /// <summary>Writes value (null deletes) at path, making the objects above it and dropping ones left empty.</summary>
        internal static void Set(JsonObject root, string path, JsonNode value)
        {
            string[] keys = Split(path);
            JsonObject parent = root;
            List<JsonObject> chain = new List<JsonObject> { root };
            for (int i = 0; i < keys.Length - 1; i++)
            {
                if (!(parent[keys[i]] is JsonObject next)) { if (value == null) return; parent[keys[i]] = next = new JsonObject(); }
                parent = next;
                chain.Add(parent);
            }
            if (value == null) parent.Remove(keys[^1]); else parent[keys[^1]] = value;
            for (int i = chain.Count - 1; i > 0 && chain[i].Count == 0; i--) chain[i - 1].Remove(keys[i - 1]);
        }

        internal static JsonNode ToNode(object value)
        {
            switch (value)
            {
                case null: return null;
                case JsonNode node: return node.DeepClone();
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case float _: case double _: case decimal _: return JsonValue.Create(Convert.ToDouble(value));
                case IConvertible _ when value.GetType().IsPrimitive: return JsonValue.Create(Convert.ToInt64(value));
                case System.Collections.IDictionary dict:
                    JsonObject obj = new JsonObject();
                    foreach (System.Collections.DictionaryEntry e in dict) if (e.Value != null) obj[e.Key.ToString()] = ToNode(e.Value);
                    return obj.Count == 0 ? null : obj;
                default: return JsonValue.Create(value.ToString());
            }
        }

        internal static object ToValue(JsonNode node)
        {
            switch (node)
            {
                case null: return null;
                // Every object comes back as a Dictionary here, even one keyed 0, 1, 2 and so on,
                // whereas Firebase returns an object whose keys are mostly the integers counting
                // up from 0 as a List.
                case JsonObject o:
                    Dictionary<string, object> dict = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, JsonNode> p in o.OrderBy(p => p.Key, KeyOrder.Instance)) dict[p.Key] = ToValue(p.Value);
                    return dict;
                default:
                    JsonValue v = (JsonValue)node;
                    switch (v.GetValueKind())
                    {
                        case JsonValueKind.String: return v.GetValue<string>();
                        case JsonValueKind.True: return true;
                        case JsonValueKind.False: return false;
                        default: return v.TryGetValue(out long l) ? (object)l : v.GetValue<double>();
                    }
            }
        }

        /// <summary>Firebase's key order: keys that are 32-bit integers first, by number, then the rest by text.</summary>
        internal class KeyOrder : IComparer<string>
        {
            public static readonly KeyOrder Instance = new KeyOrder();
            public int Compare(string a, string b)
            {
                bool ai = int.TryParse(a, out int x), bi = int.TryParse(b, out int y);
                if (ai && bi) return x.CompareTo(y);
                if (ai != bi) return ai ? -1 : 1;
                return string.CompareOrdinal(a, b);
            }
        }

        internal Task<DataSnapshot> Read(string path) =>
            FirebaseApp.Later(() => file.Update(root => new DataSnapshot(path, Get(root, path)), false));

        internal Task Write(string path, object value) =>
            FirebaseApp.Later(() => { Notify(file.Update(root => { Set(root, path, ToNode(value)); return root; }, true)); return true; });

        internal Task<DataSnapshot> Transaction(string path, Func<MutableData, TransactionResult> handler) =>
            FirebaseApp.Later(() =>
            {
                JsonObject root = file.Update(r =>
                {
                    // The handler runs exactly once, on the value now in the file, whereas
                    // Firebase may call it several times, first with a locally cached value that
                    // can be null.
                    MutableData data = new MutableData(ToValue(Get(r, path)));
                    if (!handler(data).success) throw new InvalidOperationException("Transaction aborted");
                    Set(r, path, ToNode(data.Value));
                    return r;
                }, true);
                Notify(root);
                return new DataSnapshot(path, Get(root, path));
            });

        internal void AddListener(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            listeners.Add(new Listener { path = path, handler = handler });
            Engine.Post(() => Notify());
        }

        internal void RemoveListener(string path, EventHandler<ValueChangedEventArgs> handler)
        {
            listeners.RemoveAll(l => l.path == path && l.handler == handler);
        }

        /// <summary>Queues a ValueChanged call for every listener whose value differs from the last one it was given;
        /// root is the tree just written, else the file is read.</summary>
        void Notify(JsonObject root = null)
        {
            if (listeners.Count == 0) return;
            lastSeen = file.LastWrite;
            root ??= file.Update(r => r, false);
            foreach (Listener l in listeners.ToArray())
            {
                JsonNode node = Get(root, l.path);
                string json = node?.ToJsonString() ?? "null";
                if (json == l.last) continue;
                l.last = json;
                ValueChangedEventArgs args = new ValueChangedEventArgs(new DataSnapshot(l.path, node));
                DatabaseReference sender = new DatabaseReference(this, l.path);
                Engine.Post(() => { if (listeners.Contains(l)) l.handler(sender, args); });
            }
        }
    }

    public class Query
    {
        internal readonly FirebaseDatabase database;
        internal readonly string path;

        internal Query(FirebaseDatabase database, string path)
        {
            this.database = database;
            this.path = string.Join("/", FirebaseDatabase.Split(path));
        }

        public Task<DataSnapshot> GetValueAsync() => database.Read(path);

        /// <summary>Children always come in key order here, so this is the same query.</summary>
        public Query OrderByKey() => this;

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add => database.AddListener(path, value);
            remove => database.RemoveListener(path, value);
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase database, string path) : base(database, path) { }

        /// <summary>
        /// No path characters are checked here, whereas Firebase throws when a path holds '.', '#',
        /// '$', '[' or ']'.
        /// </summary>
        public DatabaseReference Child(string pathString) => new DatabaseReference(database, path + "/" + pathString);
        public Task SetValueAsync(object value) => database.Write(path, value);
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> transaction) => database.Transaction(path, transaction);
    }

    public class DataSnapshot
    {
        readonly JsonNode node;

        internal DataSnapshot(string path, JsonNode node)
        {
            Key = FirebaseDatabase.Split(path).LastOrDefault();
            this.node = node?.DeepClone();
        }

        public string Key { get; }
        public object Value => FirebaseDatabase.ToValue(node);
        public string GetRawJsonValue() => node?.ToJsonString();

        public IEnumerable<DataSnapshot> Children =>
            node is JsonObject o
                ? o.OrderBy(p => p.Key, FirebaseDatabase.KeyOrder.Instance).Select(p => new DataSnapshot(p.Key, p.Value)).ToList()
                : new List<DataSnapshot>();
    }

    public class MutableData
    {
        internal MutableData(object value) { Value = value; }
        public object Value { get; set; }
    }

    public class TransactionResult
    {
        internal bool success;
        /// <summary>
        /// resultData is ignored, so the transaction writes the MutableData that was handed to the
        /// handler, whereas Firebase writes the data passed here.
        /// </summary>
        public static TransactionResult Success(MutableData resultData) => new TransactionResult { success = true };
    }

    public class DatabaseError
    {
        public string Message { get; }
        internal DatabaseError(string message) { Message = message; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataSnapshot snapshot) { Snapshot = snapshot; }
        public DataSnapshot Snapshot { get; }
        /// <summary>
        /// Never set in this stub, so handlers always see null, whereas Firebase fills it when a
        /// listener is cancelled.
        /// </summary>
        public DatabaseError DatabaseError { get; }
    }
}
