// Stand-in for Unity's player loop: the host-side driver that plays the Unity player's part.
/*  StandIn — everything the host (tests, the example player, other stand-ins) calls:
 *    StandIn.Reset()                         forget all objects, the clock, input, queued work, quit flag, scene (between tests)
 *    StandIn.Tick(dt = 1/60f)                one frame: Start, FixedUpdate (once), Update, coroutines, posted work, LateUpdate,
 *                                            end of frame (WaitForEndOfFrame, Destroy, scene load); then this frame's input is cleared
 *    StandIn.Frames(n, dt)                   n frames;  StandIn.Seconds(s) frames of 1/60 s until s seconds passed on the clock
 *    StandIn.RunUntil(cond, timeoutMs)       frames (with short real waits, for threads) until cond() holds; returns cond()
 *    StandIn.RunPosted()                     runs the work posted to the loop's SynchronizationContext (Tick does it too)
 *    StandIn.KeyDown(k)                      key pressed this frame (mouse buttons are KeyCode.Mouse0..)
 *    StandIn.mousePosition                   Input.mousePosition
 *    StandIn.dataPath, persistentDataPath, streamingAssetsPath   where Application's paths point
 *    StandIn.microphones, StandIn.webCams    device names Microphone.devices / WebCamTexture.devices list
 *    StandIn.micSound                        the samples a microphone hears from the start of a recording (then silence)
 *    StandIn.Prefab(root, resourcePath)      makes a built tree (root kept inactive while built) an asset outside the scene;
 *                                            with a path, Resources.Load(path) returns it
 *    StandIn.sceneNames, StandIn.SceneLoading   names by build index; called with the new Scene to create its objects
 *    StandIn.quitRequested                   set by Application.Quit();  StandIn.exceptions: script exceptions logged by the loop
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Plays the Unity player loop for a host. Every live object and script is kept in lists, and
    /// Unity messages are called on them by reflection on each Tick. Coroutines are stepped
    /// according to what they yield, and deferred destroys and scene loads run at the end of the
    /// frame.
    /// </summary>
    public static class StandIn
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static int? pendingScene;

        public static string dataPath = ".", persistentDataPath = ".", streamingAssetsPath = ".";
        public static string[] microphones = new string[0], webCams = new string[0], sceneNames = new string[0];
        public static float[] micSound = new float[0];
        public static Action<Scene> SceneLoading;
        public static bool quitRequested;
        public static List<Exception> exceptions = new List<Exception>();
        public static Vector3 mousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
        public static void KeyDown(KeyCode k) => Input.down.Add(k);

        public static void Reset()
        {
            foreach (var g in objects.ToList()) g.destroyed = true;
            foreach (var b in behaviours) b.destroyed = true;
            objects.Clear(); behaviours.Clear(); destroyQueue.Clear(); coroutines.Clear(); exceptions.Clear();
            lock (context.queue) context.queue.Clear();
            Resources.assets.Clear();
            Time.time = Time.deltaTime = 0; Time.frameCount = 0;
            Input.down.Clear(); Input.mousePosition = Vector3.zero;
            quitRequested = false; pendingScene = null; SceneManager.index = 0; SceneManager.Clear(); SceneLoading = null;
            Enter();
        }

        internal static void Enter()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            context.thread = Thread.CurrentThread;
        }

        public static void Frames(int n, float dt = 1f / 60) { for (int i = 0; i < n; i++) Tick(dt); }
        public static void Seconds(float s) { var end = Time.time + s - 1e-4f; while (Time.time < end) Tick(); }
        public static bool RunUntil(Func<bool> cond, int timeoutMs = 5000)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!cond() && sw.ElapsedMilliseconds < timeoutMs) { Tick(); Thread.Sleep(2); }
            return cond();
        }

        public static void Tick(float dt = 1f / 60)
        {
            Enter();
            Time.frameCount++; Time.deltaTime = dt; Time.time += dt;
            foreach (var b in behaviours.ToList())
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed) { b.started = true; Send(b, "Start"); }
            // FixedUpdate runs exactly once per Tick whatever dt is, whereas Unity runs it zero or
            // more times per frame to hold a fixed timestep.
            Each("FixedUpdate"); Collider2D.Step(); Each("Update");
            foreach (var c in coroutines.ToList()) if (!c.done && !c.endOfFrame && c.ready()) Step(c);
            RunPosted();
            Each("LateUpdate");
            foreach (var c in coroutines.ToList()) if (!c.done && c.endOfFrame) Step(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var d in destroyQueue.ToList()) if (Time.time >= d.at) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            if (pendingScene is int s) { pendingScene = null; LoadNow(s); }
            Input.down.Clear();
        }

        static void Each(string msg) { foreach (var b in behaviours.ToList()) if (b.started && b.isActiveAndEnabled && !b.destroyed) Send(b, msg); }

        public static void RunPosted()
        {
            while (true)
            {
                (SendOrPostCallback d, object state) w;
                lock (context.queue) { if (context.queue.Count == 0) return; w = context.queue.Dequeue(); }
                try { w.d(w.state); } catch (Exception e) { Report(e); }
            }
        }

        class LoopContext : SynchronizationContext
        {
            internal readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            internal Thread thread;
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread) { d(state); return; }
                using (var done = new ManualResetEventSlim()) { Post(s => { try { d(s); } finally { done.Set(); } }, state); done.Wait(); }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            exceptions.Add(e);
            Debug.LogException(e);
        }

        // Unity のメッセージ (Awake, Start, Update …, OnTriggerExit2D(Collider2D)) を名前で呼ぶ。private も基底クラスのものも対象
        internal static void Send(Behaviour b, string msg, params object[] args)
        {
            if (!(b is MonoBehaviour mb)) return;
            var key = (b.GetType(), msg);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(msg, Flags | BindingFlags.DeclaredOnly, null, args.Select(a => a.GetType()).ToArray(), null);
                messages[key] = m;
            }
            if (m == null) return;
            try
            {
                var r = m.Invoke(b, args);
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (Exception e) { Report(e); }
        }

        internal static void Added(Component c)
        {
            Enter();
            if (!(c is MonoBehaviour b)) return;
            behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) Wake(b, true);
        }

        static void Wake(Behaviour b, bool on)
        {
            if (on)
            {
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                if (b.enabled && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
            }
            else if (b.awoken && b.enabled) { Send(b, "OnDisable"); if (b is MonoBehaviour mb) StopCoroutines(mb); }
        }

        internal static void ActiveChanged(GameObject g, bool on)
        {
            foreach (var b in g.components.OfType<Behaviour>().ToList()) Wake(b, on);
            foreach (var t in g.transform.children.ToList()) if (t.gameObject.activeSelf) ActiveChanged(t.gameObject, on);
        }

        internal static void StopCoroutines(MonoBehaviour b) { foreach (var c in coroutines) if (c.owner == (object)b) c.done = true; }

        // コルーチンを次の yield まで進め、何を待つかを決める
        internal static void Step(Coroutine c)
        {
            if (c.done) return;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            if (c.inner != null && c.inner.threw) { c.done = c.threw = true; return; } // 待っていたコルーチンが例外で止まったら、待つ側も止まる (Unity と同じ)
            bool more;
            try { more = c.routine.MoveNext(); } catch (Exception e) { Report(e); more = false; c.threw = true; }
            if (!more) { c.done = true; return; }
            var y = c.routine.Current;
            c.inner = y as Coroutine;
            int frame = Time.frameCount;
            c.endOfFrame = y is WaitForEndOfFrame;
            switch (y)
            {
                // Time here has no timeScale, so unlike in Unity these waits cannot be slowed or
                // paused.
                case WaitForSeconds w: var due = Time.time + w.seconds; c.ready = () => Time.time >= due; break;
                case Coroutine n: c.ready = () => n.done; break;
                case CustomYieldInstruction cy: c.ready = () => !cy.keepWaiting; break;
                case IEnumerator e: var inner = c.inner = c.owner.StartCoroutine(e); c.ready = () => inner.done; break;
                case WaitForEndOfFrame _: c.ready = () => true; break;
                default: c.ready = () => Time.frameCount > frame; break;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                foreach (var t in g.transform.children.ToList()) DestroyNow(t.gameObject);
                foreach (var c in g.components.ToList()) DestroyNow(c);
                g.transform.parentField?.children.Remove(g.transform);
                objects.Remove(g);
                g.destroyed = g.transform.destroyed = true;
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b)
                {
                    if (b.gameObject.activeInHierarchy) Wake(b, false);
                    if (b.awoken) Send(b, "OnDestroy");
                    if (b is MonoBehaviour mb) { StopCoroutines(mb); behaviours.Remove(mb); }
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else if (!(o is Component)) o.destroyed = true;
        }

        public static GameObject Prefab(GameObject root, string resourcePath = null)
        {
            root.asset = true;
            root.activeSelfField = true;
            if (resourcePath != null) Resources.assets[resourcePath] = root;
            return root;
        }

        // Instantiate: オブジェクトの木を写し、コンポーネントのシリアライズされるフィールドを写す (木の中の参照は写し先へ付け替える)
        internal static Object Clone(Object original, Transform parent)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var root = CopyTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map.ToList()) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map);
            root.transform.SetParent(parent, false);
            root.asset = false;
            if (root.activeInHierarchy) ActiveChanged(root, true);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { asset = true, tag = src.tag, activeSelfField = src.activeSelfField };
            map[src] = g;
            if (src.transform is RectTransform) g.AddComponent<RectTransform>();
            map[src.transform] = g.transform;
            foreach (var c in src.components.Skip(1)) map[c] = g.AddComponent(c.GetType());
            foreach (var t in src.transform.children) { var k = CopyTree(t.gameObject, map); k.transform.SetParent(g.transform, false); k.asset = false; }
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    bool own = t.Assembly == typeof(Object).Assembly;
                    if (!own && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
        }

        static bool Serializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
            || t.IsArray && Serializable(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
            || t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) || t.Namespace != null && t.Namespace.StartsWith("UnityEngine");

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                // The clone gets a fresh, empty event, so persistent listeners on the original are
                // lost, unlike Unity's Instantiate, which copies them.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(CopyValue(x, map));
                    return list;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable || typeof(Delegate).IsAssignableFrom(type)) return v;
            var copy = typeof(object).GetMethod("MemberwiseClone", Flags).Invoke(v, null);
            if (!type.IsValueType || type.Namespace != "UnityEngine")
                foreach (var f in type.GetFields(Flags)) if (!f.IsNotSerialized) f.SetValue(copy, CopyValue(f.GetValue(v), map));
            return copy;
        }

        internal static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            // This only sets the flag and sends OnApplicationQuit; unlike Unity, nothing stops,
            // and the host must check quitRequested.
            foreach (var b in behaviours.ToList()) if (b.awoken) Send(b, "OnApplicationQuit");
        }

        internal static void LoadScene(int i) => pendingScene = i;
        static void LoadNow(int i)
        {
            var old = SceneManager.GetActiveScene();
            // Unity's sceneLoaded and sceneUnloaded events have no counterpart here; only
            // activeSceneChanged is raised, after SceneLoading has built the new scene.
            foreach (var g in objects.Where(g => g.transform.parent == null && !g.keep && !g.asset).ToList()) DestroyNow(g);
            SceneManager.index = i;
            var now = SceneManager.GetActiveScene();
            SceneLoading?.Invoke(now);
            SceneManager.Raise(old, now);
        }
    }
}
