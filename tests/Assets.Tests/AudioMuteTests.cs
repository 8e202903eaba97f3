/*
 * Builds volume panels in code and checks that the BGM/SE mute button mutes the BGM channel first
 * and swaps its icon. Each panel gets a 0 to 100 slider at 50 plus text and image children, and
 * AudioSetting_Canvas is made before BGM_SE_MuteManagement so that the mute script finds the
 * panels and mixer already set up.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

// 音量パネルと BGM/SE の消音ボタン
public class AudioMuteTests
{
    public AudioMuteTests() => Scene.Reset();

    /// <summary>
    /// Child order matters: callers take the second TextMeshProUGUI as the number text, and the
    /// slider is the only Slider under the panel.
    /// </summary>
    internal static GameObject Panel(string name)
    {
        var p = new GameObject(name, typeof(RectTransform));
        var s = Scene.Ui<Slider>("slider", p.transform);
        s.maxValue = 100; s.value = 50;
        foreach (var n in new[] { "label", "number" }) Scene.Ui<TextMeshProUGUI>(n, p.transform);
        foreach (var n in new[] { "back", "icon" }) Scene.Ui<Image>(n, p.transform);
        return p;
    }

    [Fact]
    public void Mute_button_mutes_BGM_first_and_shows_the_state_icon()
    {
        var mixer = new AudioMixer();
        GameObject bgm = Panel("bgm"), se = Panel("se");
        Scene.Make<AudioSetting_Canvas>(("volume_panels", new[] { bgm, se }), ("aud_mixer", mixer), ("vol_images", Scene.Sprites(4)), ("mix_name", new[] { "BGM", "SE" }));
        var button = Scene.Ui<Button>("mute");
        var image = button.gameObject.AddComponent<Image>();
        var icons = Scene.Sprites(4);
        Scene.Make<BGM_SE_MuteManagement>(("selectSE", new GameObject("click").AddComponent<AudioSource>()), ("muteState_Button", button), ("muteState_Sprite", icons));
        StandIn.Seconds(0.3f);
        Assert.Same(icons[0], image.sprite);
        Assert.Equal("50", bgm.GetComponentsInChildren<TextMeshProUGUI>()[1].text);

        // One press should mute only BGM: its slider falls from 50 to 0 and the mixer's BGM
        // parameter reads -80, while the SE slider keeps its 50.
        button.onClick.Invoke();
        StandIn.Frames(3);
        Assert.Same(icons[1], image.sprite);
        Assert.Equal(0, bgm.GetComponentInChildren<Slider>().value);
        Assert.True(mixer.GetFloat("BGM", out var db) && db == -80);
        Assert.Equal(50, se.GetComponentInChildren<Slider>().value);
    }
}
