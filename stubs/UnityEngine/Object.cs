// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour): a destroyed object compares equal to null, Instantiate clones a whole hierarchy and points
// its references at the clone, and the lifecycle runs through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)Engine.Find(typeof(T));
        public static Object FindObjectOfType(Type type) => Engine.Find(type);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            // The clone keeps the original's place, unlike Unity, where position and rotation are
            // applied to it.
            CloneTree(source, null, map).name = source.name + "(Clone)";
            foreach (Object clone in map.Values)
                if (clone is Component c && !(c is Transform)) Remap(c, map);
            foreach (Object clone in map.Values)
                if (clone is MonoBehaviour b) Engine.Register(b);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.activeSelf = source.activeSelf;
            if (parent != null) go.transform.SetParent(parent, false);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = go;
                if (clone is MonoBehaviour b) { b.awoken = false; b.started = false; }
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>
        /// Every instance field is copied and remapped, arrays and generic lists included; in Unity
        /// only serialized fields carry over to the clone.
        /// </summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(c, RemapValue(f.GetValue(c), map));
        }

        static object RemapValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(RemapValue(item, map));
                return copy;
            }
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.Register(this);
        }

        public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value && activeInHierarchy) Engine.AwakeTree(this);
        }

        internal bool IsUnder(GameObject ancestor)
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject == ancestor) return true;
            return false;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.Register(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)components.Find(c => c is T);

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        static readonly string[] tags = { "Untagged", "LoadingPanel", "SplashScreen" };

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Defined tags are a fixed three here, unlike Unity, where they come from the
            // project's tag settings.
            if (Array.IndexOf(tags, tag) < 0) throw new UnityException("Tag: " + tag + " is not defined.");
            foreach (GameObject go in Engine.Objects)
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// worldPositionStays is ignored: there are no positions here, while Unity adjusts the
        /// local transform to keep the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (gameObject.activeInHierarchy) Engine.AwakeTree(gameObject);
        }

        /// <summary>
        /// Only a direct child's exact name matches; Unity's Find also takes a slash-separated path
        /// to deeper descendants.
        /// </summary>
        public Transform Find(string childName) => children.Find(c => c.gameObject.name == childName);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here; Unity calls OnEnable and OnDisable when it changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);

        public Coroutine StartCoroutine(string methodName) => Engine.StartRoutine(this, (IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null));

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.InvokeRepeating(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }
}
