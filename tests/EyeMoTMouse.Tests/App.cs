/*
 * Starts EyeMoTMouse.exe under mono in a new or reused home directory whose environment points it
 * at a gaze text file, and gathers its stdout and stderr lines into two blocking queues as they
 * arrive. Tests send commands on stdin, append gaze samples to that file, and look at the X
 * display through xdotool. Dispose kills the process and waits for the main window to disappear,
 * so the next test starts with a clear screen.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// EyeMoTMouse.exe を Mono で利用者と同じように起動し、標準入出力と X の画面 (xdotool) で操作する
sealed class App : IDisposable
{
    /// <summary>
    /// Swaps the tests/EyeMoTMouse.Tests part of the test output path for EyeMoTMouse, so the exe
    /// is looked up at the same relative spot in the app's build output.
    /// </summary>
    static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "EyeMoTMouse.Tests"), "EyeMoTMouse"), "EyeMoTMouse.exe");
    public readonly string Dir;
    public readonly Process P;
    /// <summary>
    /// Filled by the async read handlers; Line and Expect take lines out, so each line is seen only
    /// once.
    /// </summary>
    readonly BlockingCollection<string> lines = new BlockingCollection<string>(), errs = new BlockingCollection<string>();

    // env: "名前=値" の並び; home を渡すと前回の設定を引き継ぐ
    public App(string home = null, params string[] env)
    {
        // Without home, each run gets a fresh unique temp directory and starts with no saved
        // settings; passing an earlier Dir reuses its user.config.
        Dir = home ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eyemot-" + Guid.NewGuid().ToString("N"))).FullName;
        var si = new ProcessStartInfo("mono", "\"" + Exe + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Dir };
        // Device variables inherited from the test runner are removed, so only the env argument
        // can select a device.
        foreach (var k in new[] { "EYEMOT_TOBII_DEVICE", "EYEMOT_TM5_DEVICE", "EYEMOT_GAZE_FILE" }) si.EnvironmentVariables.Remove(k);
        // The file is created only when missing, so a reused home keeps its earlier samples.
        if (!File.Exists(Gaze)) File.WriteAllText(Gaze, "");
        si.EnvironmentVariables["EYEMOT_GAZE_FILE"] = Gaze;
        // HOME and both XDG directories point into Dir, so the saved settings land under Dir,
        // where Saved searches for them.
        si.EnvironmentVariables["HOME"] = Dir;
        si.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Dir, ".config");
        si.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Dir, ".local");
        // The name ends at the first '=' and the value is everything after it.
        // "EYEMOT_TOBII_DEVICE=Tobii Large_Eyetracker_5" gives the value "Tobii
        // Large_Eyetracker_5", and "EYEMOT_TOBII_DEVICE=" gives an empty value.
        foreach (var e in env) si.EnvironmentVariables[e.Split('=')[0]] = e.Substring(e.IndexOf('=') + 1);
        P = Process.Start(si);
        // A null Data marks the end of the stream and is not queued.
        P.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        P.ErrorDataReceived += (s, e) => { if (e.Data != null) errs.Add(e.Data); };
        P.BeginOutputReadLine();
        P.BeginErrorReadLine();
    }

    public string Gaze => Path.Combine(Dir, "gaze.txt");

    public void Send(string cmd) => P.StandardInput.WriteLine(cmd);

    // 次の標準出力行 (無ければ null)
    public string Line(int ms = 20000) => lines.TryTake(out var l, ms) ? l : null;

    // 指定の行が出るまで読み進める (標準出力 / 標準エラー)
    public void Expect(params string[] want) => Read(lines, want);
    public void ExpectErr(params string[] want) => Read(errs, want);
    static void Read(BlockingCollection<string> from, string[] want)
    {
        // For each wanted line, lines are discarded until one matches exactly; skipped lines are
        // lost, and the test fails if 20 s pass with no new line.
        foreach (var w in want)
            for (string l = null; l != w;) Assert.True(from.TryTake(out l, 20000), "no line " + w);
    }

    public static Process Start(string file, string args) => Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
    public static string Run(string file, string args) => Start(file, args).StandardOutput.ReadToEnd().Trim();
    public static string X(string args) => Run("xdotool", args);

    // フォーム内の (表示中の) ウィンドウを名前で探す
    public static string Win(string name, int tries = 50)
    {
        string w = "";
        // The name is an anchored regex, so "1" does not match "10". Only the first window id is
        // taken, and the search is retried every 200 ms up to tries times. An empty string means
        // the window was not found.
        for (int i = 0; i < tries && w == ""; i++, Thread.Sleep(200)) w = X("search --onlyvisible --name \"^" + name + "$\"").Split('\n')[0];
        return w;
    }
    public static void Click(string name)
    {
        string w = Win(name);
        Thread.Sleep(300); // 表示直後のレイアウトを待つ
        // --sync waits until the pointer is at (10, 10) inside the window before clicking button
        // 1.
        X("mousemove --sync --window " + w + " 10 10 click 1");
    }
    /// <summary>
    /// --shell prints "X=…" and "Y=…" on the first two lines; Substring(2) strips the prefix and
    /// yields [x, y].
    /// </summary>
    public static int[] Cursor() => X("getmouselocation --shell").Split('\n').Take(2).Select(l => int.Parse(l.Substring(2))).ToArray();

    // 視線サンプルを追加し、デバイスが読み終えるのを待つ
    public void Samples(params int[] xy)
    {
        // Consecutive values are paired into "x y" lines, and an odd trailing value is dropped;
        // (10,100,20,100) appends "10 100\n20 100\n". The sleep gives the app time to read the new
        // lines.
        File.AppendAllText(Gaze, string.Concat(Enumerable.Range(0, xy.Length / 2).Select(i => xy[2 * i] + " " + xy[2 * i + 1] + "\n")));
        Thread.Sleep(700);
    }

    public bool Exited() => P.WaitForExit(10000);

    public void Dispose()
    {
        if (!P.HasExited) P.Kill();
        P.WaitForExit();
        // Polls up to 50 times, with a single search each time, until the main window is gone.
        for (int i = 0; i < 50 && Win("EyeMoTMouse_20210422", 1) != ""; i++) Thread.Sleep(100); // 窓が消えてから次へ
    }
}
