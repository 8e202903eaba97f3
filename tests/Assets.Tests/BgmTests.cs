/*
 * Tests Selected_BGM and SetBGM against a BGM folder under Scene.Dir holding real sound files. The
 * folder's songs become dropdown options for each scene entry, a saved choice is selected on
 * start, a change is previewed and saved, and a later scene's SetBGM plays the song saved for that
 * scene. The third test drives AudioSetting_Canvas through its slider, step and mute buttons and
 * opens a second canvas to check that levels and mutes carry over through the shared mixer.
 */
using System.IO;
using System.Linq;
using BayatGames.SaveGameFree;
using NAudio.Wave;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

// BGM フォルダの曲をシーンごとに選び、そのシーンで SetBGM が流す
public class BgmTests
{
    public BgmTests()
    {
        Scene.Reset();
        // The tests share one process, so a private static flag set by an earlier test would still
        // hold here; reflection is needed because the field is not public.
        typeof(Selected_BGM).GetField("OnlyAwakeLoadBGM", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false); // 起動ごとの static の初期値
    }

    [Fact]
    public void An_mp3_that_cannot_be_converted_stays_in_the_BGM_folder()
    {
        Scene.Data();
        var mp3 = Path.Combine(Directory.CreateDirectory(Path.Combine(Scene.Dir, "YOUR_RESOURCES", "BGM")).FullName, "song.mp3");
        // 417 bytes is one frame at the rate the header claims, 144 × 128000 / 44100 ≈ 417.96
        // rounded down; past the four header bytes each frame is all zero, so the file carries no
        // sound data.
        var frame = new byte[417]; (frame[0], frame[1], frame[2], frame[3]) = (0xFF, 0xFB, 0x90, 0x64); // MPEG1 Layer3 128kbps 44.1kHz
        File.WriteAllBytes(mp3, Enumerable.Repeat(frame, 4).SelectMany(f => f).ToArray());
        Scene.Make<Selected_BGM>(("bgmDefaltClip", new AudioClip[0]), ("defaltbgm_audiosource", new GameObject("preview").AddComponent<AudioSource>()));
        StandIn.Frames(5);
        // Only the survival of the source file is asserted; no converted copy is looked for.
        Assert.True(File.Exists(mp3));
    }

    [Fact]
    public void Selected_BGM_lists_the_folder_per_scene_keeps_the_choice_and_SetBGM_plays_it_in_that_scene()
    {
        Scene.Data();
        var folder = Directory.CreateDirectory(Path.Combine(Scene.Dir, "YOUR_RESOURCES", "BGM")).FullName;
        // The comma matters: the option and the saved name are "bgm" without it, while the clip
        // that is played keeps the file name "b,gm".
        foreach (var n in new[] { "b,gm", "a" })
            using (var w = new WaveFileWriter(Path.Combine(folder, n + ".wav"), new WaveFormat(8000, 16, 1))) w.Write(new byte[16000], 0, 16000);
        // Only the ゲーム scene has a saved choice, "a", so its dropdown is expected at index 1 while
        // the タイトル one stays at 0.
        SaveGame.Save("bgm_name_dataゲーム", "a");
        var prefab = new GameObject("BGM_Entry", typeof(RectTransform));
        Scene.Ui<TextMeshProUGUI>("name", prefab.transform);
        var drp = Scene.Ui<TMP_Dropdown>("dropdown", prefab.transform);
        drp.captionText = Scene.Ui<TextMeshProUGUI>("caption", drp.transform);
        StandIn.Prefab(prefab);
        var list = new GameObject("list").transform;
        // 8000 samples at 8000 Hz, one second long; only the name is looked at later.
        AudioClip Clip(string n) => AudioClip.Create(n, 8000, 1, 8000, false);
        var defaults = new[] { Clip("タイトル"), Clip("ゲーム") };
        AudioSource preview = new GameObject("preview").AddComponent<AudioSource>(), title = new GameObject("title").AddComponent<AudioSource>();
        preview.clip = Clip("default");
        Scene.Make<Selected_BGM>(("sceneBGMEntry", new[] { "タイトル", "ゲーム" }), ("bgmDefaltClip", defaults), ("bgmDropdownObj", prefab),
            ("bgmDropdownObj_Parent", list), ("defaltbgm_audiosource", preview), ("titlebgm_audiosource", title));
        StandIn.Frames(10);
        var drops = list.GetComponentsInChildren<TMP_Dropdown>();
        // Each scene name is shown with one leading space.
        Assert.Equal(new[] { " タイトル", " ゲーム" }, list.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name == "name").Select(t => t.text));
        // The files were written "b,gm" first, yet options come sorted after the Defalt_BGM entry,
        // which keeps index 0 for the default clip.
        Assert.Equal(new[] { "Defalt_BGM", "a", "bgm" }, drops[0].options.Select(o => o.text));
        Assert.Equal(new[] { 0, 1 }, drops.Select(d => d.value));
        Assert.True(title.isPlaying && title.clip == defaults[0]);

        drops[0].value = 2; // タイトルの曲を試聴して保存
        // One tick is enough for the change to preview "b,gm" on the preview source, stop the
        // title source and save "bgm" under the タイトル key.
        StandIn.Tick();
        Assert.True(preview.isPlaying && preview.clip.name == "b,gm" && !title.isPlaying);
        Assert.Equal("bgm", SaveGame.Load<string>("bgm_name_dataタイトル", ""));

        AudioSource music = null;
        // SceneLoading builds the loaded scene's own BGM object, so SetBGM sits on a fresh
        // AudioSource and music is caught for the asserts.
        StandIn.SceneLoading = s => { var go = new GameObject("BGM", typeof(AudioSource)); music = go.GetComponent<AudioSource>(); go.AddComponent<SetBGM>(); };
        Scene.Load(2); // ローカルのゲーム画面はシーン欄 1 (ゲーム)
        Assert.True(music.isPlaying && music.clip.name == "a");
        // An index past the two scene entries gives null rather than a clip.
        Assert.Null(Selected_BGM.SetAudioClip(5));
    }

    [Fact]
    public void Volume_panel_sets_the_mixer_by_slider_and_buttons_mutes_one_channel_and_keeps_the_levels()
    {
        var mixer = new AudioMixer();
        GameObject base_ = new GameObject("base"), back = new GameObject("back"), open = new GameObject("open");
        // Every canvas shares the one mixer, so a second Open sees what the first left; Open wires
        // the BGM slider to ValueChange(0) itself and ticks once so start-up code runs.
        AudioSetting_Canvas Open(params GameObject[] panels)
        {
            var c = Scene.Make<AudioSetting_Canvas>(("volume_panels", panels), ("aud_mixer", mixer), ("vol_images", new Sprite[4]), ("mix_name", new[] { "BGM", "SE" }),
                ("base_panel", base_), ("backbutton", back), ("audiosettingbutton", open));
            panels[0].GetComponentInChildren<UnityEngine.UI.Slider>().onValueChanged.AddListener(_ => c.ValueChange(0));
            StandIn.Tick();
            return c;
        }
        var asc = Open(AudioMuteTests.Panel("bgm"), AudioMuteTests.Panel("se"));
        asc.AudioSettingButton_Push();
        Assert.True(base_.activeSelf && back.activeSelf && !open.activeSelf);
        // One step up from 50 gives 60 on the 100-point slider, and the mixer gets sqrt(0.6) × 80
        // − 80 ≈ 61.97 − 80 = −18.03 dB, a square-root curve that reaches 0 dB at full.
        asc.ValueUp_Button(0);
        Assert.True(mixer.GetFloat("BGM", out var db));
        Assert.Equal(Mathf.Sqrt(0.6f) * 80 - 80, db, 3);
        // Muting channel 1 sets SE to −80, the bottom of that curve.
        asc.MuteButton(1);
        Assert.True(mixer.GetFloat("SE", out db) && db == -80);
        asc.BackButton_Push();
        StandIn.Frames(2);
        Assert.True(!base_.activeSelf && !back.activeSelf && open.activeSelf);
        Assert.Equal(2, AudioSetting_Canvas.num_static);

        GameObject bgm = AudioMuteTests.Panel("bgm"), se = AudioMuteTests.Panel("se");
        Open(bgm, se); // 次のシーン: 保存した音量と消音
        // New panels from Panel start at 50, so 60 and 0 here can only come from what the first
        // canvas kept.
        Assert.Equal(new[] { 60f, 0f }, new[] { bgm, se }.Select(p => p.GetComponentInChildren<UnityEngine.UI.Slider>().value));
        Assert.Equal("60", bgm.GetComponentsInChildren<TextMeshProUGUI>()[1].text);
    }
}
