// Stand-in for the Unity player's main loop (not Unity's code): one thread runs every frame, every tap and
// every callback inside tasks on its own TaskScheduler, so ContinueWith continuations and stand-in callbacks
// are queued there and run between frames, in order. The host (example/) registers the scenes and drives
// the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameStep = 0.02f;

        class MainLoop : TaskScheduler
        {
            readonly Queue<Task> queue = new Queue<Task>();
            protected override void QueueTask(Task task) { lock (queue) queue.Enqueue(task); }
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
            protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }

            public bool RunNext()
            {
                Task task;
                lock (queue) { if (queue.Count == 0) return false; task = queue.Dequeue(); }
                TryExecuteTask(task);
                if (task.IsFaulted) Debug.LogException(task.Exception.InnerException);
                return true;
            }
        }

        class Timer { public float due; public float repeat; public Action action; public Object owner; public string name; }

        internal class Routine : Coroutine
        {
            public MonoBehaviour owner; public IEnumerator body; public int afterFrame; public float wakeAt; public AsyncOperation operation;
        }

        class Scene { public string name; public int index; public Action build; }

        class State
        {
            public MainLoop loop = new MainLoop();
            public List<GameObject> objects = new List<GameObject>();
            public List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            public List<Timer> timers = new List<Timer>();
            public List<Routine> routines = new List<Routine>();
            public List<Object> toDestroy = new List<Object>();
            public List<Scene> scenes = new List<Scene>();
            public List<(int, Action)> later = new List<(int, Action)>();
            public Scene current, pending;
            public bool building, quit;
            public int frame;
            public float time;
        }

        static State state;
        static State S => state ??= new State();

        /// <summary>Runs before each frame: the stand-ins poll here for what other processes wrote.</summary>
        internal static event Action BeforeFrame;

        public static bool QuitRequested => S.quit;
        public static float time => S.time;
        public static int frameCount => S.frame;
        public static IEnumerable<GameObject> Objects => S.objects.ToArray();
        internal static TaskScheduler MainThread => S.loop;

        /// <summary>Registers a scene builder; build indices follow the order of registration.</summary>
        public static void AddScene(string name, Action build)
        {
            S.scenes.Add(new Scene { name = name, index = S.scenes.Count, build = build });
        }

        /// <summary>Runs the action on the main loop at once, with everything it queues before the next frame.</summary>
        public static void Run(Action action)
        {
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, S.loop);
            Pump();
        }

        /// <summary>Queues the action to run on the main loop between frames, after at least one whole frame, as a
        /// service's answer would come.</summary>
        internal static void Post(Action action)
        {
            S.later.Add((S.frame, action));
        }

        /// <summary>Runs the action during the frame that starts after the given seconds of game time.</summary>
        internal static void Schedule(float seconds, Action action)
        {
            S.timers.Add(new Timer { due = S.time + seconds, repeat = -1, action = action });
        }

        static void Pump()
        {
            for (int i = 0; i < 100000 && S.loop.RunNext(); i++) { }
        }

        /// <summary>One frame: queued work, then Start, FixedUpdate, Update, invokes, coroutines, destroys and scene loads.</summary>
        public static void Frame()
        {
            BeforeFrame?.Invoke();
            List<(int posted, Action action)> due = S.later.FindAll(p => p.Item1 < S.frame);
            S.later.RemoveAll(p => p.Item1 < S.frame);
            foreach ((int posted, Action action) in due) Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, S.loop);
            Pump();
            Run(FrameBody);
        }

        static void FrameBody()
        {
            S.frame++;
            S.time += Time.deltaTime;
            foreach (MonoBehaviour b in S.behaviours.ToArray())
                if (IsRunning(b) && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in S.behaviours.ToArray())
                if (IsRunning(b) && b.started) Call(b, "FixedUpdate");
            foreach (MonoBehaviour b in S.behaviours.ToArray())
                if (IsRunning(b) && b.started) Call(b, "Update");
            // No LateUpdate pass runs between Update and the invokes, whereas Unity calls
            // LateUpdate on running behaviours after all Update calls.
            foreach (Timer t in S.timers.ToArray())
            {
                if (t.due > S.time || !S.timers.Contains(t)) continue;
                if (t.repeat < 0) S.timers.Remove(t); else t.due += t.repeat;
                Guard(t.action);
            }
            foreach (Routine r in S.routines.ToArray())
                if (!r.owner.destroyed && S.frame > r.afterFrame && S.time >= r.wakeAt && (r.operation == null || r.operation.isDone))
                    Step(r);
            foreach (Object o in S.toDestroy.ToArray()) DestroyNow(o);
            S.toDestroy.Clear();
            if (S.pending != null) LoadPending();
        }

        static bool IsRunning(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        static void Guard(Action action)
        {
            try { action(); } catch (Exception e) { Debug.LogException(e); }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (!methods.TryGetValue((type, name), out MethodInfo m))
                {
                    for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                        m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    methods[(type, name)] = m;
                }
                return m;
            }
        }

        internal static object Call(MonoBehaviour b, string name)
        {
            MethodInfo m = Method(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // Objects and their lifecycle.

        internal static void Register(GameObject go) => S.objects.Add(go);

        internal static void Register(MonoBehaviour b)
        {
            S.behaviours.Add(b);
            if (!S.building && b.gameObject.activeInHierarchy) Awake(b);
        }

        internal static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        /// <summary>Awake for every behaviour under go that is now active and has not woken yet.</summary>
        internal static void AwakeTree(GameObject go)
        {
            if (S.building) return;
            foreach (MonoBehaviour b in S.behaviours.ToArray())
                if (!b.awoken && b.gameObject.activeInHierarchy && b.gameObject.IsUnder(go)) Awake(b);
        }

        internal static void Destroy(Object obj, float seconds)
        {
            if (seconds > 0) S.timers.Add(new Timer { due = S.time + seconds, repeat = -1, action = () => DestroyNow(obj) });
            else if (!S.toDestroy.Contains(obj)) S.toDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go is null)
            {
                Component c = (Component)obj;
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
                return;
            }
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            go.destroyed = true;
            foreach (Component c in go.components) DestroyComponent(c);
            go.transform.SetParent(null);
            S.objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b)
            {
                S.behaviours.Remove(b);
                S.routines.RemoveAll(r => ReferenceEquals(r.owner, b));
                S.timers.RemoveAll(t => ReferenceEquals(t.owner, b));
                if (b.awoken) Call(b, "OnDestroy");
            }
        }

        // Coroutines and invokes.

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            if (body == null) throw new NullReferenceException();
            Routine r = new Routine { owner = owner, body = body };
            Step(r);
            if (!r.done) S.routines.Add(r);
            return r;
        }

        static void Step(Routine r)
        {
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { r.done = true; S.routines.Remove(r); return; }
            object wait = r.body.Current;
            r.afterFrame = S.frame;
            // A yielded Coroutine, or any object other than WaitForSeconds or AsyncOperation,
            // waits just one frame here, whereas Unity waits for a yielded Coroutine to finish.
            r.wakeAt = wait is WaitForSeconds w ? S.time + w.seconds : 0;
            r.operation = wait as AsyncOperation;
        }

        internal static void InvokeRepeating(MonoBehaviour owner, string name, float delay, float rate)
        {
            MethodInfo m = Method(owner.GetType(), name);
            S.timers.Add(new Timer { due = S.time + delay, repeat = rate, owner = owner, name = name, action = () => m.Invoke(owner, null) });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name) => S.timers.RemoveAll(t => ReferenceEquals(t.owner, owner) && t.name == name);

        // Finding.

        internal static Object Find(Type type)
        {
            foreach (GameObject go in S.objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        // Scenes.

        internal static void RequestScene(string name)
        {
            S.pending = S.scenes.Find(s => s.name == name) ?? throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        }

        internal static SceneManagement.Scene ActiveScene => new SceneManagement.Scene(S.current?.name, S.current?.index ?? -1);

        static void LoadPending()
        {
            Scene scene = S.pending;
            S.pending = null;
            foreach (GameObject go in S.objects.ToArray())
                if (go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            S.current = scene;
            S.building = true;
            try { scene.build(); }
            finally { S.building = false; }
            foreach (MonoBehaviour b in S.behaviours.ToArray())
                if (b.gameObject.activeInHierarchy) Awake(b);
            SceneManager.OnLoaded(ActiveScene);
            foreach (MonoBehaviour b in S.behaviours.ToArray())
                if (IsRunning(b) && !b.started) { b.started = true; Call(b, "Start"); }
        }

        internal static void Quit() { S.quit = true; }
    }
}
