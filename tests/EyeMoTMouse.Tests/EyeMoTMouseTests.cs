/*
 * Each test starts the real app through App with a chosen simulated device. It then checks the
 * app's stdout replies, its windows, its saved settings and the pointer moves caused by gaze
 * samples. Parallel runs are off because every test shares one X display, one pointer and one
 * screen. Helpers read CPU time from /proc, the saved user.config, and one screen pixel.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 一つのジョブに一つのテスト: 実際の EyeMoTMouse.exe を Xvfb 上で動かす
public class EyeMoTMouseTests
{
    const string Tobii5 = "EYEMOT_TOBII_DEVICE=Tobii Large_Eyetracker_5", TM5 = "EYEMOT_TM5_DEVICE=TM5";

    [Fact]
    public void NoDevice_OpensMinimisedAndPrintsUseOnly()
    {
        using (var a = new App())
        {
            // With no device, the only reply is "Use_", and WM_HINTS shows that the form started
            // iconic; a later EyeTracker_Use gets no reply within 1.5 s.
            a.Expect("Use_");
            Assert.Contains("Iconic", App.Run("xprop", "-id " + App.Win("EyeMoTMouse_20210422") + " WM_HINTS"));
            a.Send("EyeTracker_Use");
            Assert.Null(a.Line(1500));
        }
    }

    [Fact]
    public void Tobii_NamesDeviceShowsItsCalibrationAndStarts()
    {
        using (var a = new App(null, Tobii5))
        {
            a.Expect("d_name:Tobii Large_Eyetracker_5", "Tobii_EYETRACKER5", "Use_Tobii EyeTracker", "StartUp");
            Assert.NotEqual("", App.Win("Tracker: EYETRACKER5"));
            Assert.NotEqual("", App.Win("QuickCalibration"));
            // A single search try makes the check for an absent button fast.
            Assert.Equal("", App.Win("Normal", 1));
        }
    }

    [Fact]
    public void TM5_NamesDeviceAndShowsBothCalibrations()
    {
        using (var a = new App(null, TM5))
        {
            a.Expect("Miyasuku_TM5", "Use_EyeTech TM5");
            Assert.NotEqual("", App.Win("Normal"));
            Assert.NotEqual("", App.Win("OnePoint"));
            Assert.Equal("", App.Win("QuickCalibration", 1));
        }
    }

    // 既定の感度 2: EYETRACKER5 (倍率 3) は 10 点, TM5 (倍率 1) は 30 点の移動平均
    [Theory]
    [InlineData(Tobii5, 10)]
    [InlineData(TM5, 30)]
    public void Gaze_MovesCursorToMovingAverageUnlessMouseOff(string device, int n)
    {
        using (var a = new App(null, device))
        {
            a.Expect("Use_" + (n == 10 ? "Tobii EyeTracker" : "EyeTech TM5"));
            // The samples are x = 2i for i = 1..2n at y = 300. The mean of the last n points (i =
            // n+1..2n) is 3n+1; for n = 10, x runs 22..40 and the mean is 31.
            a.Samples(Enumerable.Range(1, 2 * n).SelectMany(i => new[] { 2 * i, 300 }).ToArray());
            Assert.Equal(new[] { 3 * n + 1, 300 }, App.Cursor());
            a.Send("mouse_off");
            a.Expect("1");
            // 4n values give 2n points at (500, 500), and the pointer must not move while the
            // mouse is off.
            a.Samples(Enumerable.Repeat(500, 4 * n).ToArray());
            Assert.Equal(new[] { 3 * n + 1, 300 }, App.Cursor());
            a.Send("mouse_on");
            a.Expect("0");
            // n+1 points at (500, 500), more than the n-point window, bring the pointer to (500,
            // 500).
            a.Samples(Enumerable.Repeat(500, 2 * n + 2).ToArray());
            Assert.Equal(new[] { 500, 500 }, App.Cursor());
        }
    }

    [Fact]
    public void Stdin_CommandsAnswerAndExit()
    {
        using (var a = new App(null, TM5))
        {
            a.Expect("Use_EyeTech TM5");
            foreach (var c in new[] { "mouse_off:1", "mouse_on:0", "TotalChange:3:!15", "EyeTracker_Name:Miyasuku_TM5", "EyeTracker_Use:Use_EyeTech TM5" })
            {
                // Each entry is split at its last colon into command and reply, so
                // "TotalChange:3:!15" sends "TotalChange:3" and expects "!15".
                a.Send(c.Remove(c.LastIndexOf(':')));
                a.Expect(c.Substring(c.LastIndexOf(':') + 1));
            }
            Assert.Contains("<value>3</value>", Saved(a));
            a.Send("exit");
            Assert.True(a.Exited());
        }
    }

    // 標準入力が閉じられると読むのをやめ、空回りしない
    [Fact]
    public void Stdin_ClosedStopsReadingWithoutSpinning()
    {
        using (var a = new App(null, TM5))
        {
            a.Expect("Use_EyeTech TM5");
            a.P.StandardInput.Close();
            System.Threading.Thread.Sleep(1000);
            long cpu = Cpu(a);
            System.Threading.Thread.Sleep(2000);
            // After a 1 s settle, utime plus stime must rise by fewer than 50 ticks over 2 s, and
            // the process must still be running.
            Assert.True(Cpu(a) - cpu < 50); // 2 秒のうち CPU 0.5 秒未満
            Assert.False(a.P.HasExited);
        }
    }

    [Fact]
    public void SensitivityButton_HighlightsSavesAndIsUsedAtNextStart()
    {
        string home;
        using (var a = new App(null, TM5))
        {
            a.Expect("Use_EyeTech TM5");
            App.Click("1");
            // Button "1" gives TM5 the value "!5", saved as 4. After the restart that means a
            // 5-point average: the points x = 10..60 end at the mean of 20..60, which is 40.
            a.Expect("!5");
                        // The chosen button must be drawn brighter than button "2" at the sampled
                        // spot.
                        Assert.True(Pixel("1").GetBrightness() > Pixel("2").GetBrightness());
            Assert.Contains("<value>4</value>", Saved(a));
            home = a.Dir;
        }
        using (var a = new App(home, TM5))
        {
            a.Expect("Use_EyeTech TM5");
            a.Samples(10, 100, 20, 100, 30, 100, 40, 100, 50, 100, 60, 100);
            Assert.Equal(new[] { 40, 100 }, App.Cursor());
        }
    }

    [Fact]
    public void TM5Calibration_ButtonsCalibrateTheDevice()
    {
        using (var a = new App(null, TM5))
        {
            App.Click("Normal");
            App.Click("OnePoint");
            // Both calibration calls show up on stderr in click order.
            a.ExpectErr("TM5 Calibrate", "TM5 CalibrateWithOnePoint");
        }
    }

    [Fact]
    public void TobiiCalibration_StartsTheProgramWherePNCSaysWithItsOption()
    {
        using (var a = new App(null, Tobii5, "ProgramFiles(x86)=" + Path.GetTempPath() + "pf-" + Path.GetRandomFileName()))
        {
            string pf = a.P.StartInfo.EnvironmentVariables["ProgramFiles(x86)"], dir = Path.Combine(pf, "Tobii", "Tobii Configuration"), done = Path.Combine(a.Dir, "cal.txt");
            Directory.CreateDirectory(dir);
            // The script records its arguments in cal.txt, closes its output, and runs until
            // cal.txt.end exists.
            File.WriteAllText(Path.Combine(dir, "Tobii.Configuration.exe"), "#!/bin/sh\necho \"$@\" > '" + done + "'\nexec >&- 2>&-\nwhile [ ! -e '" + done + ".end' ]; do sleep 0.1; done\n");
            App.Run("chmod", "+x '" + Path.Combine(dir, "Tobii.Configuration.exe") + "'");
            App.Click("QuickCalibration");
            for (int i = 0; i < 50 && !File.Exists(done); i++) System.Threading.Thread.Sleep(200);
            // The calibration program must be started with the single option -Q.
            Assert.Equal("-Q", File.ReadAllText(done).Trim());
            // 22 points at (500, 500) must not move the pointer while the calibration script is
            // running.
            a.Samples(Enumerable.Repeat(500, 44).ToArray()); // キャリブレーション中は動かない
            Assert.NotEqual(new[] { 500, 500 }, App.Cursor());
            File.WriteAllText(done + ".end", "");
            System.Threading.Thread.Sleep(1000); // 終了に気付くまで
            a.Samples(Enumerable.Repeat(500, 44).ToArray());
            Assert.Equal(new[] { 500, 500 }, App.Cursor());
        }
    }

    [Fact]
    public void KeysAndButtons_SpaceClicksEscEndsMinimizeAndCloseDoWhatTheySay()
    {
        using (var a = new App(null, TM5))
        {
            a.Expect("Use_EyeTech TM5");
            // With the pointer over button "2", pressing space on the focused form clicks that
            // button, and the app answers "!15".
            App.X("mousemove --sync --window " + App.Win("2") + " 10 10");
            App.X("windowfocus --sync " + App.Win("EyeMoTMouse_20210422") + " key space");
            a.Expect("!15");
            App.X("key Escape");
            Assert.True(a.Exited());
        }
        using (var a = new App(null, TM5))
        using (var xev = App.Start("xev", "-root -event substructure")) // ウィンドウマネージャーへの最小化の依頼を見る
        {
            string form = App.Win("EyeMoTMouse_20210422");
            App.Click("Minimize");
            System.Threading.Thread.Sleep(500);
            xev.Kill();
            // xdotool gives a decimal id and xev prints hex, so the id is converted before
            // matching the WM_CHANGE_STATE client message sent for the form.
            Assert.Matches("window 0x" + long.Parse(form).ToString("x") + ",\\s+message_type \\S+ \\(WM_CHANGE_STATE\\)", xev.StandardOutput.ReadToEnd());
            // The brackets are escaped because Win builds an anchored regex from the name.
            App.Click("Exit \\[esc\\]");
            Assert.True(a.Exited());
        }
    }

    // デバイス名の対応, 倍率ごとの感度表 (0..4, 範囲外)
    [Theory]
    [InlineData("EYEMOT_TOBII_DEVICE=", "Tobii_EYETRACKER4C", "!60 !45 !30 !15 !5 !30")]
    [InlineData("EYEMOT_TOBII_DEVICE=Tobii EyeX", "Tobii_EYEX", "!60 !45 !30 !15 !5 !30")]
    [InlineData("EYEMOT_TOBII_DEVICE=Tobii Large_PC_Eye_5", "Tobii_PCEYE5", "!20 !15 !10 !5 !2 !10")]
    [InlineData("EYEMOT_TOBII_DEVICE=Other", "Tobii_Other", "!60 !45 !30 !15 !5 !30")]
    public void Rules_DeviceNameAndSensitivityTable(string device, string name, string table)
    {
        using (var a = new App(null, device))
        {
            a.Expect(name);
            foreach (var (v, i) in table.Split(' ').Select((v, i) => (v, i)))
            {
                // Values 0 through 4 are sent in turn, then 9 as an out-of-range value; the answer
                // to 9 matches the answer to 2 in each table.
                a.Send("TotalChange:" + (i == 5 ? 9 : i));
                a.Expect(v);
            }
        }
    }

    // 感度を変えると新しい長さで移動平均をやり直す
    [Fact]
    public void Rules_MovingAverageRestartsWithNewLength()
    {
        using (var a = new App(null, TM5))
        {
            a.Expect("Use_EyeTech TM5");
            a.Samples(Enumerable.Repeat(100, 80).ToArray());
            a.Send("TotalChange:4");
            a.Send("EyeTracker_Use"); // TotalChange を終えた後に答える
            a.Expect("!5", "Use_EyeTech TM5");
            // After TotalChange:4 the window is 5 points; these 6 points at (200, 200) must give
            // exactly (200, 200).
            a.Samples(200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200, 200);
            Assert.Equal(new[] { 200, 200 }, App.Cursor());
        }
    }

    // /proc の utime + stime (1/100 秒)
    static long Cpu(App a) => File.ReadAllText("/proc/" + a.P.Id + "/stat").Split(')')[1].Split(' ').Skip(12).Take(2).Sum(long.Parse);

    /// <summary>
    /// Single throws unless exactly one user.config exists under Dir.
    /// </summary>
    static string Saved(App a) => File.ReadAllText(Directory.GetFiles(a.Dir, "user.config", SearchOption.AllDirectories).Single());

    static Color Pixel(string button)
    {
        // The pixel is read where the pointer sits after moving to (8, 40) inside the button's
        // window.
        App.X("mousemove --sync --window " + App.Win(button) + " 8 40");
        var c = App.Cursor();
        using (var b = new Bitmap(1, 1))
        {
            using (var gr = Graphics.FromImage(b)) gr.CopyFromScreen(c[0], c[1], 0, 0, b.Size);
            return b.GetPixel(0, 0);
        }
    }
}
