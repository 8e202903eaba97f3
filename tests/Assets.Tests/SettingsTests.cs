/*
 * Tests the licence prompt, the On/Off slider and the ini writer, with Scene reset before each
 * test. Licence builds a LicenceAcseptManager with a canvas, Yes and No buttons and a sound
 * source. Its answer file lives in a fixed temp folder that Reset does not clear, so answers
 * persist across managers and across tests.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// 設定: 利用許諾の確認と On/Off スライダー
public class SettingsTests
{
    public SettingsTests() => Scene.Reset();

    internal static (LicenceAcseptManager, Canvas, Button, Button) Licence()
    {
        // The path is fixed across calls, so a second manager reads the answer that the first one
        // wrote.
        StandIn.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "eyemot-licence");
        var canvas = new GameObject("LicenceCanvas").AddComponent<Canvas>();
        Button y = Scene.Ui<Button>("Y"), n = Scene.Ui<Button>("N");
        var m = Scene.Make<LicenceAcseptManager>(("LicenceCanvas", canvas), ("Y_Btn", y), ("N_Btn", n), ("selectSE", new GameObject("se").AddComponent<AudioSource>()));
        return (m, canvas, y, n);
    }
    /// <summary>
    /// The path is built by concatenation with a backslash, not Path.Combine, and the tests read
    /// the file under exactly this name.
    /// </summary>
    internal static string LicenceFile => Path.Combine(Path.GetTempPath(), "eyemot-licence") + @"\LicenceAccept.txt";

    [Fact]
    public void Licence_is_asked_until_accepted_and_then_no_more()
    {
        // Deleted so that the prompt starts unanswered and the canvas shows.
        File.Delete(LicenceFile);
        var (_, canvas, y, _) = Licence();
        Assert.True(canvas.enabled);
        y.onClick.Invoke();
        Assert.False(canvas.enabled);
        Assert.Equal("OK", File.ReadAllLines(LicenceFile)[0]);
        // A second manager reads "OK" and keeps the canvas hidden, and no quit is requested.
        Assert.False(Licence().Item2.enabled);
        Assert.False(StandIn.quitRequested);
    }

    [Fact]
    public void Licence_refused_is_written_quits_and_asks_again_next_time()
    {
        // Item4 is the No button. Refusing writes "No" and requests quit, and a fresh manager
        // shows the canvas again.
        Licence().Item4.onClick.Invoke();
        Assert.True(StandIn.quitRequested);
        Assert.Equal("No", File.ReadAllLines(LicenceFile)[0]);
        Assert.True(Licence().Item2.enabled);
    }

    [Fact]
    public void EnableSlider_shows_and_saves_the_switch_and_reads_it_back()
    {
        var slider = Scene.Ui<Slider>("slider");
        var text = Scene.Ui<TextMeshProUGUI>("text");
        var m = Scene.Make<EnableSlider_Management>(("enable_Slider", slider), ("enable_Txt", text));
        // The test wires the slider's change event itself, so setting value updates the text.
        slider.onValueChanged.AddListener(_ => m.Slider_ValueChange());
        StandIn.Tick();
        m.Slider_Init("gazeTraceEnable_Key");
        Assert.Equal("Off", text.text);
        slider.value = 1;
        Assert.Equal("On", text.text);
        // Initialising again with the same key reads back the saved 1.
        m.Slider_Init("gazeTraceEnable_Key");
        Assert.Equal(1, m.value);
        Assert.Equal("On", text.text);
    }
    [Fact]
    public void Panel_settings_are_written_to_the_ini_file_and_read_back()
    {
        // The finally block restores Home so that later tests keep their relative paths.
        Directory.SetCurrentDirectory(Scene.Dir); // RemoteVibeman.ini はカレントフォルダ
        try
        {
            // Section "2" is written twice. The second, shorter write replaces the whole section,
            // so nothing of the first one's extra entries remains.
            IniFileManager.SetIniValue("2", new IniFileManager.PanelSettingInfo { CreatePanelNumber = "4", ImageName = new[] { "ねこ", "ボタン" }, WorkNumber = new[] { "0", "1" }, ScaleNumber = new[] { "2", "3" }, RotateNumber = new[] { "0", "5" }, MoveNumber_X = new[] { "10", "-5" }, MoveNumber_Y = new[] { "0", "7" } });
            IniFileManager.SetIniValue("2", new IniFileManager.PanelSettingInfo { CreatePanelNumber = "6", ImageName = new[] { "いぬ" }, WorkNumber = new[] { "1" }, ScaleNumber = new[] { "2" }, RotateNumber = new[] { "0" }, MoveNumber_X = new[] { "1" }, MoveNumber_Y = new[] { "2" } });
            var psi = (IniFileManager.PanelSettingInfo)Scene.Last(IniFileManager.GetPanelSettingValue("2"));
            Assert.Equal(("6", "いぬ", "2"), (psi.CreatePanelNumber, string.Join(",", psi.ImageName), string.Join(",", psi.MoveNumber_Y)));
            // A section that was never written reads as an empty string.
            Assert.Equal("", IniFileManager.GetIniValue("[section_3]", "CreatePanelNumber"));
        }
        finally { Directory.SetCurrentDirectory(Scene.Home); }
    }
}
