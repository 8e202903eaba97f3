/*
 * Runs the first scene headlessly on top of the StandIn classes. It places the data folders beside
 * the executable and registers a SceneLoading callback that builds the scene's objects by hand,
 * then loads scene 0. A background thread queues trimmed lines from standard input. On each pass
 * the main loop takes at most one line and turns it into a key press, ticks the frame, and prints
 * a one-line summary of the licence, device text, gaze mouse and sensitivity panel. The loop ends
 * when a quit is requested, or when input has closed and the queue is drained.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Unity プレーヤーの代わりに最初のシーンだけを動かす: 標準入力の一行 = そのキーを 1 フレーム押す (X 視線マウス, C 感度パネル, Y/N 利用許諾)
static class Program
{
    /// <summary>
    /// Each name must be a private instance field declared on T itself. GetField with these flags
    /// skips public fields and private fields inherited from a base class, returning null, and
    /// SetValue on that null throws.
    /// </summary>
    static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        go.SetActive(false); // ローダーと同じく、フィールドを入れてから Awake
        var c = go.AddComponent<T>();
        foreach (var (f, v) in fields) typeof(T).GetField(f, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, v);
        go.SetActive(true);
        return c;
    }

    /// <summary>
    /// Gives each UI object a RectTransform. With no parent given, SetParent(null, false) leaves it
    /// at the scene root.
    /// </summary>
    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static void Main()
    {
        StandIn.dataPath = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FirstScene_Data")).FullName;
        StandIn.streamingAssetsPath = Directory.CreateDirectory(Path.Combine(StandIn.dataPath, "StreamingAssets")).FullName;
        StandIn.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "EyeMoT");
        // These are filled in by the SceneLoading callback and then read by the main loop, so they
        // stay null until the scene has been built.
        Canvas licence = null; Button y = null, n = null; Image eye = null; TextMeshProUGUI device = null; GameObject panel = null;
        StandIn.SceneLoading = scene =>
        {
            new GameObject("DoubleStandUpBlock").AddComponent<DoubleStandUpBlock>();
            licence = new GameObject("LicenceCanvas").AddComponent<Canvas>();
            y = Ui<Button>("Y", licence.transform); n = Ui<Button>("N", licence.transform);
            Add<LicenceAcseptManager>(new GameObject("LicenceAcseptManager"), ("LicenceCanvas", licence), ("Y_Btn", y), ("N_Btn", n), ("selectSE", new GameObject("SE").AddComponent<AudioSource>()));
            var button = Ui<Button>("EyeMoTMouseButton");
            // The tag and Image are set before Exe_Awake is added below, so both already exist
            // when its Awake runs inside Add.
            button.gameObject.tag = "exe_awake";
            eye = button.gameObject.AddComponent<Image>();
            device = Ui<TextMeshProUGUI>("EyeTrackerText");
            device.text = "EyeTracker:";
            Add<Exe_Awake>(new GameObject("Exe_Awake"), ("gazedevice_tmp", device));
            panel = new GameObject("SensitivityPanel", typeof(RectTransform));
            var levels = new Image[5];
            // The levels array is handed over while still empty. The loop below fills that same
            // array object, so the component sees the five Images later, but anything it reads
            // during Add still finds nulls.
            var s = Add<EyeMoTMouse_Sensitivity>(new GameObject("EyeMoTMouse_Sensitivity"), ("basepanel", panel), ("image_flag", true), ("images", levels));
            for (int i = 0; i < levels.Length; i++)
            {
                // Makes a fresh copy on each pass. Capturing i directly would make every listener
                // call SmoothingValue_Check(5) once the loop has finished.
                int k = i;
                levels[i] = Ui<Image>("Level" + i, panel.transform);
                levels[i].gameObject.AddComponent<Button>().onClick.AddListener(() => s.SmoothingValue_Check(k));
            }
            Ui<Button>("Back", panel.transform).onClick.AddListener(s.BackButton);
        };
        SceneManager.LoadScene(0);

        var lines = new BlockingCollection<string>();
        // A background thread, so a ReadLine still waiting does not keep the process alive. At end
        // of input, CompleteAdding makes IsCompleted true once the queue is empty, which ends the
        // main loop.
        new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) lines.Add(l.Trim()); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        string shown = null;
        while (!StandIn.quitRequested && !lines.IsCompleted)
        {
            // Non-blocking and at most one line per pass. Names match case-insensitively, so "y"
            // gives KeyCode.Y. A line that is not a KeyCode is dropped, but the frame still ticks.
            if (lines.TryTake(out var line) && Enum.TryParse(line, true, out KeyCode key))
            {
                StandIn.KeyDown(key);
                // Y and N also click the matching licence button directly, but only while the
                // licence canvas is enabled.
                if (licence.enabled && (key == KeyCode.Y || key == KeyCode.N)) (key == KeyCode.Y ? y : n).onClick.Invoke();
            }
            StandIn.Tick();
            var state = $"[licence {(licence.enabled ? "shown" : "accepted")} | {device.text} | gaze mouse {(eye.color == Color.white ? "on" : "off")} | sensitivity panel {(panel.activeSelf ? "shown" : "hidden")}]";
            // Printed only when the summary changes, so frames where nothing changes write no
            // output.
            if (state != shown) Console.WriteLine(shown = state);
            Thread.Sleep(16);
        }
        Application.Quit(); // OnApplicationQuit: Exe_Awake が exit を送る
    }
}
