// Stand-in for Unity's core object model: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string h) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string nameField;
        public virtual string name { get => nameField; set => nameField = value; }

        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Returns only the name. Unity's ToString adds the type in parentheses, so logged object
        /// text differs.
        /// </summary>
        public override string ToString() => name;
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        // Unity と同じく破棄はフレームの終わりに行う
        public static void Destroy(Object obj, float t = 0f) { if (!Dead(obj)) StandIn.destroyQueue.Add((obj, Time.time + t)); }
        public static void DestroyImmediate(Object obj) => StandIn.DestroyNow(obj);
        /// <summary>
        /// Marks the root of any object as kept, even when a child is passed. Unity honors only
        /// root objects and logs a warning for a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { var go = obj as GameObject ?? (obj as Component)?.gameObject; if (go) go.transform.root.gameObject.keep = true; }

        public static T Instantiate<T>(T original) where T : Object => (T)StandIn.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)StandIn.Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = (T)StandIn.Clone(original, null);
            var tr = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (tr != null) { tr.position = position; tr.rotation = rotation; }
            return c;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
        public static Object[] FindObjectsOfType(Type t)
        {
            var all = StandIn.objects.Where(g => g.activeInHierarchy).SelectMany(g => typeof(GameObject).IsAssignableFrom(t) ? new Object[] { g } : g.components.ToArray());
            var hits = all.Where(o => t.IsInstanceOfType(o)).ToArray();
            var arr = Array.CreateInstance(t, hits.Length); Array.Copy(hits, arr, hits.Length);
            return (Object[])arr;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfField = true, keep, asset;
        public Transform transform { get; internal set; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when a tag that is not defined in the
        /// project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { go = this };
            this.components.Add(transform);
            StandIn.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && !asset && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            var was = activeInHierarchy;
            activeSelfField = value;
            if (was != activeInHierarchy) StandIn.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t.IsInstanceOfType(transform)) return transform;
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = this;
            if (c is Transform tr) { transform.CopyTo(tr); components[0] = tr; transform = tr; return tr; }
            components.Add(c);
            StandIn.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            (includeInactive || activeInHierarchy ? GetComponents<T>() : new T[0])
            .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        public T GetComponentInParent<T>() => activeInHierarchy && GetComponent<T>() is T t && t != null ? t : transform.parent != null ? transform.parent.gameObject.GetComponentInParent<T>() : default;

        public static GameObject Find(string name) => name.Contains("/")
            ? StandIn.objects.Where(g => g.transform.parent == null && g.activeInHierarchy).Select(g => name.StartsWith(g.name + "/") ? g.transform.Find(name.Substring(g.name.Length + 1)) : null).FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy)?.gameObject
            : StandIn.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// Returns null for an unknown tag. Unity throws when asked for a tag that is not defined
        /// in the project.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => StandIn.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void CopyTo(Transform t)
        {
            t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale; t.parentField = parentField; t.children = children;
            foreach (var c in children) c.parentField = t;
            if (parentField != null) parentField.children[parentField.children.IndexOf(this)] = t;
        }

        public Transform parent { get => parentField; set => SetParent(value); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            var pos = position; var was = gameObject.activeInHierarchy;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays) position = pos;
            if (was != gameObject.activeInHierarchy) StandIn.ActiveChanged(gameObject, !was);
        }
        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public void SetSiblingIndex(int i) { if (parentField == null) return; var l = parentField.children; l.Remove(this); l.Insert(Math.Min(Math.Max(i, 0), l.Count), this); }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) { t = t?.children.FirstOrDefault(c => c.name == part); }
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        // 代役では回転を無視し、ワールド座標 = 親の座標 + 親の拡大 × ローカル座標 とする
        public Vector3 lossyScale => parentField == null ? localScale : Scale(parentField.lossyScale, localScale);
        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.position + Scale(parentField.lossyScale, localPosition);
            set { var s = parentField?.lossyScale ?? Vector3.one; var d = value - (parentField?.position ?? Vector3.zero); localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z); }
        }
        /// <summary>
        /// Rotation is just localRotation, with no parent rotation applied. Unity combines it with
        /// the rotations of all parents.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        [NonSerialized] internal bool awoken, started;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                if (awoken && gameObject.activeInHierarchy) StandIn.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
            var c = new Coroutine { owner = this, routine = routine };
            StandIn.coroutines.Add(c);
            StandIn.Step(c);
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)GetType().GetMethod(methodName, StandIn.Flags, null, Type.EmptyTypes, null).Invoke(this, null));
        public void StopCoroutine(IEnumerator routine) { foreach (var c in StandIn.coroutines) if (c.routine == routine) c.done = true; }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, threw;
        internal Coroutine inner; // yield で待っているコルーチン
        internal Func<bool> ready = () => true;
        internal bool endOfFrame;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
}
