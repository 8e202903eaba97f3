/*
 * Runs first-scene scripts against a real gaze mouse program copied into Scene.Dir/EyeMoTMouse and
 * started by Exe_Awake, and listens to what it prints through a captured Console.Out. Load
 * rebuilds a scene's objects in the SceneLoading callback, so a second Load checks what survives a
 * scene change. Tests cover Exe_Awake starting the program once and toggling it with X,
 * EyeMoTMouse_Sensitivity sending lines and saving the level, and DoubleStandUpBlock quitting only
 * beside a same-named process. Dispose quits the application so no started program outlives a
 * test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BayatGames.SaveGameFree;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// 最初のシーン。Exe_Awake は本物の EyeMoTMouse.exe を <dataPath>/../EyeMoTMouse/ から起動する (Xvfb の上、視線計の代役つき)
public class FirstSceneTests : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    TextWriter synced; // 書くのは exe の出力を読むスレッド: 読むときも同じ錠で

    public FirstSceneTests()
    {
        Scene.Reset();
        // The program's files are found by swapping tests/Assets.Tests for the other folder in
        // this test's base directory, and every one is copied.
        var mouse = Directory.CreateDirectory(Path.Combine(Scene.Dir, "EyeMoTMouse")).FullName;
        foreach (var f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "Assets.Tests"), "EyeMoTMouse")))
            File.Copy(f, Path.Combine(mouse, Path.GetFileName(f)));
        Scene.Data();
        // Anything that looks up the XDG configuration folder lands in the test's folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Scene.Dir);
        // A non-null value makes an eye tracker device show as present; Dispose clears it again.
        Environment.SetEnvironmentVariable("EYEMOT_TOBII_DEVICE", "Tobii Large_Eyetracker_5");
        Exe_Awake.process_flag = false; // 新しい起動
        File.WriteAllText(SettingsTests.LicenceFile, "OK\n"); // 利用許諾は承諾済み (スクリプトが書く形)
        // Console writes go through a synchronized wrapper over log, so the thread reading the
        // program's output and Heard can share it.
        Console.SetOut(synced = TextWriter.Synchronized(log));
    }

    public void Dispose()
    {
        // Quitting is how the first test stops the started program, so it is done after every test
        // before the console is put back.
        Application.Quit();
        Console.SetOut(console);
        Environment.SetEnvironmentVariable("EYEMOT_TOBII_DEVICE", null);
    }

    /// <summary>
    /// The newline is part of the match, so Heard("!2") does not accept a printed "!20" and
    /// Heard("1") does not accept "10".
    /// </summary>
    bool Heard(string line) => StandIn.RunUntil(() => { lock (synced) return log.ToString().Contains("args.Data: " + line + Environment.NewLine); }, 20000);

    /// <summary>
    /// Set by every Load, so it is the licence canvas of the latest scene.
    /// </summary>
    Canvas licence;

    // シーンの読み込み: 利用許諾、exe_awake タグのボタンと視線計の文字、Exe_Awake
    (Image, TextMeshProUGUI) Load(int index)
    {
        // Each load makes its own button, device text and Exe_Awake, and the returned image and
        // text are those new ones; two frames let their start-up run.
        Image image = null; TextMeshProUGUI device = null;
        StandIn.SceneLoading = s =>
        {
            licence = SettingsTests.Licence().Item2;
            var button = Scene.Ui<Button>("EyeMoTMouse");
            button.gameObject.tag = "exe_awake";
            image = button.gameObject.AddComponent<Image>();
            device = Scene.Ui<TextMeshProUGUI>("EyeTracker");
            device.text = "EyeTracker:";
            Scene.Make<Exe_Awake>(("gazedevice_tmp", device));
        };
        SceneManager.LoadScene(index);
        StandIn.Frames(2);
        return (image, device);
    }

    [Fact]
    public void Exe_Awake_starts_the_gaze_mouse_once_shows_its_device_toggles_it_by_X_and_tells_it_to_exit()
    {
        var (image, device) = Load(0);
        // Kept to check that the second scene reuses this same process.
        var process = Exe_Awake.cmdprocess;
        // Expected off because the constructor wrote an accepted licence file.
        Assert.False(licence.enabled);
        // The device name may take up to 20 s to appear while the program starts.
        Assert.True(StandIn.RunUntil(() => device.text == "EyeTracker:Tobii EyeTracker", 20000));
        Assert.True(Heard("StartUp") && Heard("1")); // StartUp には mouse_off
        // Grey 0.3 goes with the "1" sent at start-up; X sends "0" and turns the button white.
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), image.color);
        StandIn.KeyDown(KeyCode.X);
        StandIn.Tick();
        Assert.True(Heard("0"));
        Assert.Equal(Color.white, image.color);

        (image, _) = Load(1); // 次のシーン: 二つ目は消え、ボタンは探し直される
        Assert.Same(process, Exe_Awake.cmdprocess);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Exe_Awake>());
        // White because the mouse stayed in the state the first scene's X left it, and X now greys
        // it again.
        Assert.Equal(Color.white, image.color);
        StandIn.KeyDown(KeyCode.X);
        StandIn.Tick();
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), image.color);

        // Quit has to return within 1.4 s, clear cmdprocess, and leave no recorded exception.
        var quit = Stopwatch.StartNew();
        Application.Quit();
        Assert.InRange(quit.ElapsedMilliseconds, 0, 1400); // exit で自分から終わった
        Assert.Null(Exe_Awake.cmdprocess);
        Assert.Empty(StandIn.exceptions);
    }

    [Fact]
    public void Sensitivity_buttons_and_slider_send_TotalChange_colour_save_and_C_and_Back_show_and_hide_the_panel()
    {
        // Loading scene 0 starts the program, so lines sent to it can be heard.
        Load(0);
        var panel = new GameObject("panel");
        var images = Enumerable.Range(0, 5).Select(i => Scene.Ui<Image>("level" + i, panel.transform)).ToArray();
        var slider = Scene.Ui<Slider>("slider", panel.transform);
        slider.maxValue = 4;
        var s = Scene.Make<EyeMoTMouse_Sensitivity>(("basepanel", panel), ("image_flag", true), ("slider_flag", true), ("images", images), ("slider", slider));
        // The slider's callback is wired here by the test.
        slider.onValueChanged.AddListener(_ => s.SmoothingValue_Check_Slider());
        StandIn.Tick();
        Assert.False(panel.activeSelf);
        // With nothing saved the level starts at 2: images[2] gets the colour (255, 127, 80) and
        // the slider shows 2.
        Assert.Equal(new Color(1f, 127f / 255f, 80f / 255f), images[2].color);
        Assert.Equal(2, slider.value);
        StandIn.KeyDown(KeyCode.C);
        StandIn.Tick();
        Assert.True(panel.activeSelf);

        // Level 4 sends "!2" and slider level 0 sends "!20", so a lower level sends a larger
        // number.
        s.SmoothingValue_Check(4);
        Assert.True(Heard("!2"));
        Assert.Equal(new Color(1f, 127f / 255f, 80f / 255f), images[4].color);
        Assert.Equal(new Color(255f, 255f, 255f), images[2].color);
        slider.value = 0;
        Assert.True(Heard("!20"));
        // The default 2 differs from the expected 0, so a level that was never saved would fail
        // here.
        Assert.Equal(0, SaveGame.Load<int>("sensitivity_value", 2));
        s.BackButton();
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void DoubleStandUpBlock_quits_only_while_another_process_has_the_same_name()
    {
        // Alone, no other process shares this process's name, so no quit is asked for.
        Scene.Make<DoubleStandUpBlock>();
        Assert.False(StandIn.quitRequested);
        // A copy of /bin/sleep under this process's name, running for 10 s, gives a second process
        // with the same name while the second DoubleStandUpBlock starts; it is killed right after.
        var twin = Path.Combine(Scene.Dir, Process.GetCurrentProcess().ProcessName);
        File.Copy("/bin/sleep", twin);
        using (var p = Process.Start(twin, "10"))
        {
            Scene.Make<DoubleStandUpBlock>();
            p.Kill();
        }
        Assert.True(StandIn.quitRequested);
    }
}
