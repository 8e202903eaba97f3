// Stand-in for Unity's runtime services: Time, Input, KeyCode, Debug, Application, SystemInfo, Screen, Cursor, Resources, Camera, SceneManagement.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's runtime services with no renderer or physics, taking input, assets and
    /// paths from StandIn.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None, Space, Return, Escape, LeftControl, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Mouse0, Mouse1, Mouse2 }

    // 入力はホスト側が StandIn.KeyDown/mousePosition で与える
    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Only "Fire1" (LeftControl or Mouse0) is known; other names throw, though Unity's default
        /// Input Manager also has buttons such as "Jump".
        /// </summary>
        public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" ? down.Contains(KeyCode.LeftControl) || down.Contains(KeyCode.Mouse0) : throw new ArgumentException("Input Button " + buttonName + " is not setup.");
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public static class Application
    {
        public static string dataPath => StandIn.dataPath;
        public static string persistentDataPath => StandIn.persistentDataPath;
        public static string streamingAssetsPath => StandIn.streamingAssetsPath;
        public static void Quit() => StandIn.Quit();
    }

    public enum GraphicsDeviceType { Null }
    public static class SystemInfo
    {
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? Environment.ProcessorCount + " processors";
        public static string graphicsDeviceName => "Null Device";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        /// <summary>
        /// Unity gives megabytes; this shifts the first number in /proc/meminfo (MemTotal, in kB)
        /// right by 10, or gives 0 when that file is absent.
        /// </summary>
        public static int systemMemorySize => System.IO.File.Exists("/proc/meminfo") ? (int)(long.Parse(System.Text.RegularExpressions.Regex.Match(System.IO.File.ReadAllText("/proc/meminfo"), @"\d+").Value) >> 10) : 0;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable fields here, whereas Unity's are read-only properties that
        /// follow the display.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        public static Texture2D texture { get; private set; }
        public static void SetCursor(Texture2D tex, Vector2 hotspot, CursorMode mode) => texture = tex;
    }

    // アセットはホスト側が StandIn.Prefab で登録する
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static Object Load(string path) => assets.TryGetValue(path, out var o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public struct ContactFilter2D { public bool useTriggers; }

    // 物理は動かさない。重なりは RectTransform の矩形 (ワールド座標, 拡大込み) で調べる
    public class Collider2D : Behaviour
    {
        List<Collider2D> touching = new List<Collider2D>();
        // 物理の一歩 (FixedUpdate の後): 重なりが終わった相手を、その物のスクリプトに OnTriggerExit2D(相手) で知らせる
        internal static void Step()
        {
            var all = FindObjectsOfType<Collider2D>();
            foreach (var c in all)
            {
                var now = all.Where(o => c.enabled && c.Touches(o)).ToList();
                foreach (var gone in c.touching.Except(now))
                    foreach (var b in c.GetComponents<MonoBehaviour>()) StandIn.Send(b, "OnTriggerExit2D", gone);
                c.touching = now;
            }
        }
        Rect Area()
        {
            var r = (transform as RectTransform)?.rect ?? new Rect(-0.5f, -0.5f, 1, 1);
            Vector3 p = transform.position, s = transform.localScale;
            return new Rect(p.x + r.x * s.x, p.y + r.y * s.y, r.width * s.x, r.height * s.y);
        }
        bool Touches(Collider2D o) => o != this && o.enabled && o.Area().Overlaps(Area());
        /// <summary>
        /// The filter is ignored, unlike Unity, which honours useTriggers.
        /// </summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int n = 0;
            foreach (var c in FindObjectsOfType<Collider2D>())
                if (n < results.Length && Touches(c)) results[n++] = c;
            return n;
        }
    }

    public class BoxCollider2D : Collider2D { public float edgeRadius { get; set; } }

    // 何も描かないので、画面の写しは Screen の大きさの黒い PNG
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) => System.IO.File.WriteAllBytes(filename.Replace('\\', '/'), new Texture2D(Screen.width, Screen.height).EncodeToPNG());
    }

    // 描画しないので、画面座標とワールド座標は同じものとする
    public class Camera : Behaviour
    {
        /// <summary>
        /// Unlike Unity, this does not require the tagged camera to be enabled.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name => buildIndex < StandIn.sceneNames.Length ? StandIn.sceneNames[buildIndex] : "Scene" + buildIndex;
    }

    public static class SceneManager
    {
        internal static int index;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        internal static void Clear() => activeSceneChanged = null;
        internal static void Raise(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);
        public static Scene GetActiveScene() => new Scene { buildIndex = index };
        public static void LoadScene(int sceneBuildIndex) => StandIn.LoadScene(sceneBuildIndex);
    }
}
