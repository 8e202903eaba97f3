/*
 * Stands in for Unity's scene loader in tests: a component is added to an inactive GameObject, its
 * fields are set by reflection, and the object is re-activated so that Awake sees them. Reset
 * gives each test a fresh temp folder as both data paths and resets StandIn. Last drains
 * coroutines, and Empty lists serialized Unity references that are still unfilled. VibeBox joins
 * two socat pseudo-terminals so that serial output can be read back. Parallelism is disabled for
 * the whole assembly because these helpers share static fields and environment variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Unity のローダーの代わり: 非アクティブで作ってシリアライズされるフィールドを入れ、アクティブにする (そこで Awake)
static class Scene
{
    public static readonly string Home = Directory.GetCurrentDirectory(); // テストを始めた作業フォルダ (戻し先)
    /// <summary>
    /// Holds the per-test temp folder made by Reset. It is a shared static, which is one reason
    /// tests must not run in parallel.
    /// </summary>
    public static string Dir;
    /// <summary>
    /// Both public and private instance fields are covered, since serialized fields are often
    /// private.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    public static void Reset()
    {
        StandIn.Reset();
        // A GUID folder name keeps each test's data apart. FullName of the created folder becomes
        // both the persistent path and the data path.
        Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eyemot-" + Guid.NewGuid().ToString("N"))).FullName;
        StandIn.persistentDataPath = StandIn.dataPath = Dir;
    }
    public static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        // The object's own active state is restored afterwards, so an object that starts inactive
        // stays inactive and its Awake is deferred.
        bool on = go.activeSelf;
        // Deactivating first stops AddComponent from running Awake before the fields below are
        // set.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        foreach (var (f, v) in fields) Set(c, f, v);
        go.SetActive(on);
        return c;
    }
    public static T Make<T>(params (string field, object value)[] fields) where T : Component => Add<T>(new GameObject(typeof(T).Name), fields);
    /// <summary>
    /// GetField returns null for an unknown name, so a misspelled field fails with a
    /// NullReferenceException.
    /// </summary>
    public static void Set(object o, string f, object v) => o.GetType().GetField(f, Fields).SetValue(o, v);
    public static T F<T>(object o, string f) => (T)o.GetType().GetField(f, Fields).GetValue(o);
    // シリアライズされるフィールド (public か [SerializeField]) で空いている Unity の参照: ローダーが埋めるもの
    public static IEnumerable<FieldInfo> Empty(Component c)
    {
        // Walks the type and its bases only while they are in the game assembly (the one holding
        // SerialManager), so Unity base classes are skipped. DeclaredOnly visits each field once.
        for (var t = c.GetType(); t.Assembly == typeof(SerialManager).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(c) == null && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType))
                    yield return f;
    }
    /// <summary>
    /// FindIndex gives -1 when no option has the text.
    /// </summary>
    public static void Choose(TMPro.TMP_Dropdown d, string text) => d.value = d.options.FindIndex(o => o.text == text);
    public static void Load(int scene) { SceneManager.LoadScene(scene); StandIn.Tick(); }
    public static void Data() => StandIn.dataPath = Directory.CreateDirectory(Path.Combine(Dir, "EyeMoT_Data")).FullName; // <dataPath>/.. が Dir
    /// <summary>
    /// Returns null for an enumerator that yields nothing. A yielded nested enumerator is returned
    /// as is, not run.
    /// </summary>
    public static object Last(IEnumerator e) { object c = null; while (e.MoveNext()) c = e.Current; return c; }
    /// <summary>
    /// Each sprite gets its own 1×1 texture, so tests can tell them apart with Assert.Same.
    /// </summary>
    public static Sprite[] Sprites(int n) => Enumerable.Range(0, n).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
    // Start を走らせないローカルのカード盤 (Awake の使う参照だけ)
    public static GroupSessionLocal IdleBoard()
    {
        var go = new GameObject("board");
        // The object starts inactive so that Add leaves it inactive. The component is disabled
        // before activation, so activation runs Awake but not Start.
        go.SetActive(false);
        var b = Add<GroupSessionLocal>(go, ("selectSE", go.AddComponent<AudioSource>()), ("donttouchpanel_obj", new GameObject()), ("hideobject", new GameObject[0]), ("hideobject_local", new GameObject[0]));
        b.enabled = false;
        go.SetActive(true);
        return b;
    }
    public static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        // False keeps local position values. A null parent leaves the object at the root.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}

// 振動箱の代わり: socat の疑似端末の組。片方を EYEMOT_SERIAL_PORT に、もう片方に届いた文字を貯める
sealed class VibeBox : IDisposable
{
    /// <summary>
    /// With -d -d, socat prints both pty paths on stderr, in order. The raw,echo=0 options pass
    /// bytes through unchanged.
    /// </summary>
    readonly Process socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0") { RedirectStandardError = true, UseShellExecute = false });
    readonly StringBuilder got = new StringBuilder();
    public readonly string Port;

    public VibeBox()
    {
        // Takes the text from "/dev/" to the end of the line. The first path becomes Port and the
        // second is read here.
        string pty() { var l = socat.StandardError.ReadLine(); return l.Substring(l.IndexOf("/dev/")); }
        Port = pty();
        var other = new FileStream(pty(), FileMode.Open, FileAccess.Read);
        // A background thread appends each byte as a char under the lock. Any read failure ends
        // the thread quietly.
        new Thread(() => { try { using (other) for (int c; (c = other.ReadByte()) >= 0;) lock (got) got.Append((char)c); } catch { } }) { IsBackground = true }.Start();
        Use();
    }

    public void Use() { Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", Port); SerialManager.PortReset(); }

    // 届いた分を返して消す: until があればそれで終わるまでフレームを回して待つ (3 秒まで)、無ければ 150 ms 待つだけ
    public string Take(string until = null)
    {
        // RunUntil keeps running frames until the buffer ends with the marker or 3000 ms pass.
        if (until == null) Thread.Sleep(150); else StandIn.RunUntil(() => { lock (got) return got.ToString().EndsWith(until); }, 3000);
        // Reading and clearing happen under one lock, so a byte that arrives in between is not
        // lost.
        lock (got) { var s = got.ToString(); got.Clear(); return s; }
    }

    public void Dispose()
    {
        socat.Kill();
        // The port variable is pointed at a path under /dev/null, which is not a folder, and then
        // reset, so later tests do not write to the killed pty.
        Environment.SetEnvironmentVariable("EYEMOT_SERIAL_PORT", "/dev/null/none");
        SerialManager.PortReset();
    }
}
