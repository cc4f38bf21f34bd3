// Stand-in for UnityEngine's core objects (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, ScriptableObject): a plain in-memory scene of objects that keeps what is set on it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class MissingReferenceException : Exception { public MissingReferenceException(string m) : base(m) { } }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        static int nextId;
        int id = ++nextId;
        internal bool destroyed;
        string name0 = "";
        /// <summary>A component's name is its GameObject's, as in Unity.</summary>
        public string name { get => this is Component c && c.gameObject != null ? c.gameObject.name : name0; set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else name0 = value; } }
        public HideFlags hideFlags { get; set; }

        public Object() { lock (Live) Live.Add(this); }
        public int GetInstanceID() => id;
        public override string ToString() => name;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
        public override int GetHashCode() => id;

        /// <summary>
        /// Destroy takes effect at once in this stub: the object is flagged, dropped from the live
        /// list and, for a GameObject, stripped of its components and children before the call
        /// returns. Unity defers destruction until after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (ReferenceEquals(o, null)) return;
            o.destroyed = true;
            // Destroyed objects compare equal, so they are taken out by reference.
            lock (Live) Live.RemoveAll(x => ReferenceEquals(x, o));
            if (o is GameObject g) { foreach (var c in g.components.ToArray()) Destroy(c); foreach (var ch in g.transform.children.ToArray()) Destroy(ch.gameObject); g.transform.SetParent(null); }
            else if (o is Component c && !(o is Transform)) c.gameObject.components.RemoveAll(x => ReferenceEquals(x, c));
        }
        public static void DestroyImmediate(Object o) => Destroy(o);
        /// <summary>
        /// This stub's body is empty. In Unity the object is kept alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        /// <summary>Copies an object; a GameObject is copied with its children and components,
        /// and references inside the copied tree point at the copies, as in Unity.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // A Component or other non-GameObject is copied alone, shallowly, with its gameObject
            // still pointing at the original's. Unity copies the component's whole GameObject and
            // returns the matching component on the copy.
            if (!(original is GameObject g)) { var o = (Object)original.MemberwiseClone(); o.Register(); return (T)o; }
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(g, map);
            foreach (var c in map.Values.OfType<Component>()) Remap(c, map);
            copy.transform.SetParent(parent, false);
            return (T)(Object)copy;
        }
        static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(g.name, g.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]) { layer = g.layer, tag = g.tag, hideFlags = g.hideFlags };
            copy.SetActive(g.activeSelf);
            map[g] = copy; map[g.transform] = copy.transform;
            copy.transform.position = g.transform.position; copy.transform.rotation = g.transform.rotation; copy.transform.localScale = g.transform.localScale;
            foreach (var c in g.components)
            {
                if (c is Transform) continue;
                var cc = (Component)c.MemberwiseClone();
                cc.Register(); cc.gameObject0 = copy; copy.components.Add(cc); map[c] = cc;
            }
            foreach (var ch in g.transform.children) CloneTree(ch.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
        /// <summary>References into the copied tree point at the copies; lists and arrays are the
        /// copy's own, and listeners added at run time are not copied.</summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out var m)) f.SetValue(c, m);
                    else if (v is Array a) f.SetValue(c, a.Clone());
                    else if (v is System.Collections.IList && v.GetType().IsGenericType) f.SetValue(c, Activator.CreateInstance(v.GetType(), v));
                    else if (v is Delegate) f.SetValue(c, null);
                }
        }
        void Register() { destroyed = false; id = ++nextId; lock (Live) Live.Add(this); }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, mode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode mode) where T : Object
        {
            lock (Live)
                return Live.OfType<T>().Where(o => inactive == FindObjectsInactive.Include || !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject0 = this };
            components.Add(transform);
        }
        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (var t in types)
                if (t == typeof(RectTransform)) { components.Remove(transform); transform = new RectTransform { gameObject0 = this }; components.Insert(0, transform); }
                else AddComponent(t);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool v) => active = v;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            c.gameObject0 = this;
            components.Add(c);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            if (!includeInactive && !activeInHierarchy) return r.ToArray();
            r.AddRange(components.OfType<T>());
            foreach (var ch in transform.children) r.AddRange(ch.gameObject.GetComponentsInChildren<T>(includeInactive));
            return r.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> into) { into.Clear(); into.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        /// <summary>
        /// The includeInactive argument is ignored here, so inactive parents are searched too.
        /// Unity skips components on inactive GameObjects unless includeInactive is true.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        /// <summary>
        /// Only an exact match on a whole name is found. Unity also accepts a name containing '/'
        /// as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) { lock (Live) return Live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
    }

    public class Component : Object
    {
        internal GameObject gameObject0;
        public GameObject gameObject => gameObject0;
        public Transform transform => gameObject0?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type t) => gameObject.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => gameObject.TryGetComponent(out c);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> into) => gameObject.GetComponentsInChildren(includeInactive, into);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive)
        {
            for (var p = transform; p != null; p = p.parent) { var c = p.gameObject.GetComponent(t); if (c != null) return c; }
            return null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class RectTransform : Transform { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component, System.Collections.IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parent0;
        public Vector3 position { get; set; }
        /// <summary>
        /// Local and world position are one value in this stub, whatever the parent. In Unity,
        /// localPosition is relative to the parent transform.
        /// </summary>
        public Vector3 localPosition { get => position; set => position = value; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Transform parent { get => parent0; set => SetParent(value); }
        public Transform root => parent0 == null ? this : parent0.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        /// <summary>
        /// worldPositionStays is ignored: since positions are not relative to parents here,
        /// reparenting never changes them. In Unity, reparenting can change the local or the world
        /// position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent0?.children.Remove(this);
            parent0 = p;
            p?.children.Add(this);
        }
        /// <summary>
        /// Only direct children are searched, by exact name. Unity's Transform.Find also takes a
        /// '/'-separated path down the hierarchy.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
        public int GetSiblingIndex() => parent0 == null ? 0 : parent0.children.IndexOf(this);
        public void SetSiblingIndex(int i) { if (parent0 == null) return; parent0.children.Remove(this); parent0.children.Insert(Math.Max(0, Math.Min(i, parent0.children.Count)), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parent0) if (t == p) return true; return false; }
        public System.Collections.IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
