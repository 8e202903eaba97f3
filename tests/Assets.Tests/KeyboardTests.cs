/*
 * Exercises the gaze keyboards that type a player name, in the normal and AR variants, and the AR
 * sound recorder AudioRecoder. Each test wires components by setting their serialized fields by
 * name through the Scene helpers, advances time with StandIn.Seconds, Frames and Tick, then checks
 * UI state, the static NameList, values in SaveGame and wav files under the sound folder. The
 * constructor and Dispose bracket every test, so static state such as NameList, the microphone
 * list and the Photon nickname is reset between tests. Key and Build make the pads, Names and
 * ArNames make the name managers, and Recorder makes the recorder. The last AR test uses pad and
 * recorder together, so that Enter saves a recording under the typed name.
 */
using System;
using System.IO;
using System.Linq;
using BayatGames.SaveGameFree;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;

// 視線の文字盤 (通常と AR) と AR の録音 (AudioRecoder)
public class KeyboardTests : IDisposable
{
    /// <summary>
    /// Relative path, so it resolves inside the folder the constructor makes current; the
    /// recorder's wav files are read and checked there.
    /// </summary>
    const string Box = "YOUR_RESOURCES/SOUND_BOX/";
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from a reset scene with
    /// Scene.Dir as its working directory.
    /// </summary>
    public KeyboardTests() { Scene.Reset(); Directory.SetCurrentDirectory(Scene.Dir); }
    /// <summary>
    /// Undoes every static the tests change and returns to Home; NameList uses ?. because a test
    /// may never have filled it.
    /// </summary>
    public void Dispose() { PhotonNetwork.Disconnect(); Directory.SetCurrentDirectory(Home); StandIn.microphones = new string[0]; StandIn.micSound = new float[0]; PlayerNameManager.NameList?.Clear(); PhotonNetwork.player.NickName = ""; }

    /// <summary>
    /// Receives the RPC that the online Enter path sends; the Enter test expects pins to be exactly
    /// 1 afterwards.
    /// </summary>
    public class PinRoom : MonoBehaviour { public int pins; [PunRPC] void PunRPC_RecivePinChange() => pins++; }

    /// <summary>
    /// Builds one key prefab: a root holding T, with the child images circle (bound to gazeCircle)
    /// and ArrowImage, and for letter keys two texts bound to firstWordText and secondWordText.
    /// </summary>
    static GameObject Key<T>(bool word = false) where T : Component
    {
        var root = new GameObject("key", typeof(RectTransform));
        // Kept inactive while fields are set, so Awake and OnEnable of T can't run against unset
        // references.
        root.SetActive(false);
        var c = root.AddComponent<T>();
        Scene.Set(c, "gazeCircle", Scene.Ui<Image>("circle", root.transform));
        Scene.Ui<Image>("ArrowImage", root.transform);
        if (word) foreach (var f in new[] { "firstWordText", "secondWordText" }) Scene.Set(c, f, Scene.Ui<TextMeshProUGUI>(f, root.transform));
        return StandIn.Prefab(root);
    }
    /// <summary>
    /// Makes a pad with the given tag whose TPad gets the three key prefabs and the three arrow
    /// sprites; two frames pass so the keys exist before a test reads WordPadList.
    /// </summary>
    static GameObject Build<TPad, TWord, TSp, TEnter>(string tag) where TPad : Component where TWord : Component where TSp : Component where TEnter : Component
    {
        var pad = new GameObject("pad") { tag = tag };
        var sp = Sprites(3);
        Scene.Make<TPad>(("wordPadParent", pad), ("wordPad", Key<TWord>(true)), ("spetialPad", Key<TSp>()), ("enterPad", Key<TEnter>()),
            ("upArrowImage", sp[0]), ("leftArrowImage", sp[1]), ("enterArrowImage", sp[2]));
        StandIn.Frames(2);
        return pad;
    }
    /// <summary>
    /// Normal and AR pads share Build and differ only in component types and in the pad's tag.
    /// </summary>
    static GameObject Pad() => Build<CreateWordPad, WordPanelController, SpetialPanelController, EnterPanelController>("keybord");
    static GameObject ArPad() => Build<CreateWordPad_AR, WordPanelController_AR, SpetialPanelController_AR, EnterPanelController_AR>("keybord_ar");
    /// <summary>
    /// The shown name text carries the nametext tag; the manager puts the saved name into both
    /// shown and input on startup.
    /// </summary>
    static (TMP_Text input, TMP_Text shown) Names()
    {
        var shown = Scene.Ui<TextMeshProUGUI>("name");
        shown.gameObject.tag = "nametext";
        var input = Scene.Ui<TextMeshProUGUI>("input");
        Scene.Make<PlayerNameManager>(("playerNameText", shown), ("InputNameText", input));
        return (input, shown);
    }
    static (float, float) At(Component c) => (c.transform.localPosition.x, c.transform.localPosition.y);
    /// <summary>
    /// NameList holds the typed characters one by one; joined they give the name typed so far.
    /// </summary>
    static string Typed => string.Concat(PlayerNameManager.NameList);

    [Fact]
    public void Keyboard_is_built_from_its_layout_and_opens_with_the_saved_name()
    {
        // A name saved before startup is what the keyboard opens with, in the shown text, the
        // input text and NameList.
        SaveGame.Save("PlayerName", "ab");
        var (input, shown) = Names();
        var pad = Pad();
        var keys = PlayerNameManager.WordPadList.Select(k => k.GetComponent<WordPanelController>()).ToList();
        // 37 letter and symbol keys; the special keys and Enter are separate objects.
        Assert.Equal(37, keys.Count);
        // Rows step 60 right and 90 down: key 0 at (-460,30), 10 at (-400,-60), 20 at (-340,-150),
        // 29 at (-280,-240); key 36 is the last one, on the bottom row at x 280.
        Assert.Equal(new[] { (-460f, 30f), (-400f, -60f), (-340f, -150f), (-280f, -240f), (280f, -240f) }, new[] { 0, 10, 20, 29, 36 }.Select(i => At(keys[i])));
        // Key 10 lists q and then its shifted Q.
        Assert.Equal(new[] { "q", "Q" }, keys[10].GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        var sp = pad.GetComponentsInChildren<SpetialPanelController>();
        // Special keys come in child order LeftArrow then UpArrow, which the later tests use as
        // sp[0] and sp[1].
        Assert.Equal(new[] { ("LeftArrow", (440f, 30f)), ("UpArrow", (-410f, -240f)) }, sp.Select(s => (s.key, At(s))));
        var enter = pad.GetComponentInChildren<EnterPanelController>();
        Assert.Equal(("Enter", (440f, -105f)), (enter.key, At(enter)));
        Assert.NotNull(enter.transform.Find("ArrowImage").GetComponent<Image>().sprite);
        Assert.Equal(("ab", "ab", "ab"), (shown.text, input.text, Typed));

        // Saved again after startup: hiding the pad reloads zz into input and NameList, while
        // ClickedEnabledBtn only shows the pad again.
        SaveGame.Save("PlayerName", "zz");
        UnityEngine.Object.FindObjectOfType<CreateWordPad>().VisibleKeypad(false);
        Assert.Equal(("zz", "zz", false), (input.text, Typed, pad.activeSelf));
        UnityEngine.Object.FindObjectOfType<CreateWordPad>().ClickedEnabledBtn();
        Assert.True(pad.activeSelf);
    }

    [Fact]
    public void A_key_fires_after_a_1_2_s_dwell_or_a_click_and_the_arrows_shift_and_delete()
    {
        var (input, _) = Names();
        var pad = Pad();
        var q = PlayerNameManager.WordPadList[10].GetComponent<WordPanelController>();
        var circle = q.transform.Find("circle").GetComponent<Image>();
        // Turned off first, so the test can see that entering the key turns the circle on.
        circle.enabled = false;
        q.OnPointerEnter(null);
        // At 0.7 s the circle is on at half scale and nothing is typed yet.
        StandIn.Seconds(0.7f);
        Assert.Equal((true, 0.5f, ""), (circle.enabled, (float)Math.Round(circle.transform.localScale.x, 1), Typed));
        // 0.7 + 0.55 = 1.25 s passes the 1.2 s dwell, so exactly one q is typed.
        StandIn.Seconds(0.55f);
        Assert.Equal("q", Typed);
        StandIn.Seconds(1f); // 1 秒の待ちの間は打たない
        Assert.Equal("q", input.text);
        // Leaving the key hides the circle and puts its scale back to 1.
        q.OnPointerExit(null);
        Assert.Equal((false, 1f), (circle.enabled, circle.transform.localScale.x));

        var sp = pad.GetComponentsInChildren<SpetialPanelController>();
        // UpArrow switches key 0 to show ! above 1.
        sp[1].Clicked();
        var one = PlayerNameManager.WordPadList[0].GetComponent<WordPanelController>();
        Assert.Equal(new[] { "!", "1" }, one.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        // Two clicks with no time between them add only one !, giving q!.
        one.Clicked();
        one.Clicked();
        Assert.Equal("q!", Typed);
        // Three deletes against two characters: the third one runs on an empty name, which must
        // stay empty in NameList and in the input text.
        foreach (var _ in "abc") sp[0].Clicked();
        StandIn.Tick();
        Assert.Equal(("", ""), (Typed, input.text));
    }

    [Fact]
    public void Enter_saves_the_name_and_online_renames_the_player_refreshes_the_list_and_tells_the_room()
    {
        var (_, shown) = Names();
        var room = Scene.Make<PinRoom>();
        // GroupSessionScene gets a PhotonView on the PinRoom object, so the room notice sent on
        // Enter reaches PinRoom.
        Scene.Make<GroupSessionScene>(("donttouchpanel_obj", new GameObject()), ("m_photonView", room.gameObject.AddComponent<PhotonView>()));
        // Connecting and joining room r makes Enter take the online path.
        PhotonNetwork.ConnectUsingSettings("1");
        PhotonNetwork.JoinOrCreateRoom("r", new RoomOptions(), TypedLobby.Default);
        var list = Scene.Ui<TextMeshProUGUI>("list");
        // VibeManStates' player list text is where the refreshed list shows up.
        Scene.Make<VibeManStates>(("playerlist_tmp", list));
        var pad = Pad();
        // Keys 27 and 18 type k and o.
        foreach (var i in new[] { 27, 18 }) PlayerNameManager.WordPadList[i].GetComponent<WordPanelController>().Clicked();
        pad.GetComponentInChildren<EnterPanelController>().Clicked();
        // One Enter saves ko, shows it, hides the pad and renames the Photon player.
        Assert.Equal(("ko", "ko", false, "ko"), (shown.text, SaveGame.Load<string>("PlayerName", ""), pad.activeSelf, PhotonNetwork.player.NickName));
        Assert.Equal(("ko", 1), (list.text, room.pins));
    }

    /// <summary>
    /// The AR manager reads a TMP_InputField instead of a text label.
    /// </summary>
    static TMP_InputField ArNames(out PlayerNameManager_AR pnm)
    {
        var input = Scene.Ui<TMP_InputField>("input");
        pnm = Scene.Make<PlayerNameManager_AR>(("InputNameText", input));
        return input;
    }

    [Fact]
    public void AR_keyboard_types_a_name_and_turns_romaji_into_hiragana()
    {
        var input = ArNames(out var pnm);
        var pad = ArPad();
        var keys = PlayerNameManager_AR.WordPadList.Select(k => k.GetComponent<WordPanelController_AR>()).ToList();
        Assert.Equal(27, keys.Count);
        // Rows step 48 right and 72 down, 0.8 of the normal pad's 60 and 90, in line with the 0.8
        // key scale checked next.
        Assert.Equal(new[] { (-328f, -24f), (-280f, -96f), (-232f, -168f), (216f, -168f) }, new[] { 0, 10, 19, 26 }.Select(i => At(keys[i])));
        Assert.Equal(0.8f, keys[0].transform.localScale.x, 4);
        var sp = pad.GetComponentsInChildren<SpetialPanelController_AR>();
        Assert.Equal(new[] { ("LeftArrow", (336f, -24f)), ("UpArrow", (-320f, -168f)) }, sp.Select(s => (s.key, At(s))));
        var enter = pad.GetComponentInChildren<EnterPanelController_AR>();
        Assert.Equal(("Enter", (328f, -132f)), (enter.key, At(enter)));

        // Key 17 types k and key 10 types a, giving ka.
        foreach (var i in new[] { 17, 10 }) keys[i].Clicked();
        StandIn.Tick();
        Assert.Equal("ka", input.text);
        // The exchange turns the romaji in the input into hiragana and writes the result back into
        // NameList, so ka becomes か in both.
        pnm.ClickedExchangeButton_EnglishToHiragana();
        Assert.Equal(("か", "か"), (input.text, new string(PlayerNameManager_AR.NameList.ToArray())));
        // UpArrow then LeftArrow: key 17 now shows K first, and the one delete empties NameList
        // because か is a single character.
        sp[1].Clicked();
        sp[0].Clicked();
        Assert.Equal(('K', 0), (keys[17].thisFirstWord, PlayerNameManager_AR.NameList.Count));
        input.text = "neko";
        // Text typed straight into the field is copied into NameList by InputFildTextChange, which
        // also puts the caret after the last character.
        pnm.InputFildTextChange();
        Assert.Equal(("neko", 4), (new string(PlayerNameManager_AR.NameList.ToArray()), input.caretPosition));
    }

    // 録音画面: シーンの参照をローダーの代わりに入れる
    static Button Btn(string n) { var b = Scene.Ui<Button>(n); b.gameObject.AddComponent<Image>(); return b; }
    /// <summary>
    /// Children are no then yes, so a later [1] on the dialog's buttons is yes.
    /// </summary>
    static GameObject Dialog() { var d = new GameObject("dialog"); Btn("no").transform.SetParent(d.transform); Btn("yes").transform.SetParent(d.transform); return d; }
    /// <summary>
    /// Wires an AudioRecoder with every reference it reads; the start chime is 4410 samples at
    /// 44100 Hz, 0.1 s.
    /// </summary>
    static AudioRecoder Recorder(GameObject pad)
    {
        var dd = Scene.Ui<TMP_Dropdown>("mike");
        dd.captionText = Scene.Ui<TextMeshProUGUI>("caption");
        var toast = Scene.Ui<Image>("toast");
        Scene.Ui<TextMeshProUGUI>("toast", toast.transform);
        var r = Scene.Make<AudioRecoder>(("mike_dropdown", dd), ("canvas_ar_obj", new GameObject()), ("wordpad_obj", pad), ("audiobutton_image", Scene.Ui<Image>("rec")),
            ("audioSource", new GameObject().AddComponent<AudioSource>()), ("recordstart_audioclip", AudioClip.Create("chime", 4410, 1, 44100, false)),
            ("audio_record_check_button", Btn("check")), ("rectime_tmp", Scene.Ui<TextMeshProUGUI>("time")), ("mike_button_image", Scene.Ui<Image>("mike")),
            ("testplay_button", Btn("play")), ("worstfile_button", Btn("discard")), ("filesave_open_button", Btn("save")), ("mike_record_blockpanel", new GameObject()),
            ("File_Exist_Dialog_Panel", Dialog()), ("Success_File_Save_Panel", toast.gameObject), ("Dispose_Dialog_Panel", Dialog()));
        // The save toast starts hidden, so the test can watch it appear and hide again.
        toast.gameObject.SetActive(false);
        StandIn.Tick();
        return r;
    }
    /// <summary>
    /// Records about 0.4 s: start, four frames of 0.1 s, stop, then two more frames before the wav
    /// is read.
    /// </summary>
    static void Record(AudioRecoder r) { r.RecordButton(); StandIn.Frames(4, 0.1f); r.RecordButton(); StandIn.Frames(2); }

    [Fact]
    public void Recorder_records_the_microphone_to_a_wav_plays_it_back_and_discards_it()
    {
        // The microphone yields these three samples, so the written PCM can be checked value by
        // value.
        StandIn.microphones = new[] { "Mic" };
        StandIn.micSound = new[] { 0.5f, -0.25f, 1f };
        var r = Recorder(new GameObject());
        r.RecordButton();
        // Starting a recording turns the button red and plays the chime once.
        Assert.Equal((Color.red, "chime"), (F<Image>(r, "audiobutton_image").color, F<AudioSource>(r, "audioSource").lastOneShot.name));
        StandIn.Frames(4, 0.1f);
        r.RecordButton();
        StandIn.Frames(2);
        var wav = File.ReadAllBytes(Box + "test.wav");
        // RIFF/WAVE layout: the chunk ids sit at bytes 0, 8, 12 and 36.
        Assert.Equal("RIFF WAVE fmt  data", string.Join(" ", new[] { 0, 8, 12, 36 }.Select(i => System.Text.Encoding.ASCII.GetString(wav, i, 4))));
        // Header ints: RIFF size = length - 8, fmt size 16, PCM format 1 with 1 channel, 44100 Hz,
        // byte rate 44100 × 2 = 88200, block align 2 with 16 bits, and data size = length - 44.
        Assert.Equal(new[] { wav.Length - 8, 16, 1 << 16 | 1, 44100, 88200, 16 << 16 | 2, wav.Length - 44 }, new[] { 4, 16, 20, 24, 28, 32, 40 }.Select(i => BitConverter.ToInt32(wav, i)));
        // Samples scale by 32767 and cut toward zero: 0.5 gives 16383, -0.25 gives -8191, 1 gives
        // 32767; the fourth sample is 0.
        Assert.Equal(new short[] { 16383, -8191, 32767, 0 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToInt16(wav, 44 + 2 * i)));
        // The data holds between 2 and 4 times 4410 16-bit samples, that is 0.2 to 0.4 s at 44100
        // Hz.
        Assert.InRange(wav.Length - 44, 2 * 4410 * 2, 2 * 4410 * 4);
        Assert.True(F<Button>(r, "testplay_button").gameObject.activeSelf && F<GameObject>(r, "mike_record_blockpanel").activeSelf);

        F<Button>(r, "testplay_button").onClick.Invoke();
        var src = F<AudioSource>(r, "audioSource");
        // Test play loads the wav as a clip with one sample per two data bytes.
        Assert.Equal((true, (wav.Length - 44) / 2), (src.isPlaying, src.clip.samples));
        // Discard deletes test.wav, clears the time label and hides the save button.
        F<Button>(r, "worstfile_button").onClick.Invoke();
        Assert.Equal((false, "0.00 s", false), (File.Exists(Box + "test.wav"), F<TextMeshProUGUI>(r, "rectime_tmp").text, F<Button>(r, "filesave_open_button").gameObject.activeSelf));
    }

    [Fact]
    public void Enter_on_the_AR_keyboard_saves_the_recording_under_the_typed_name_and_asks_before_overwriting()
    {
        StandIn.microphones = new[] { "Mic" };
        var input = ArNames(out var pnm);
        var pad = ArPad();
        var r = Recorder(pad);
        var dialog = F<GameObject>(r, "File_Exist_Dialog_Panel");
        // Hidden, so the overwrite question can be seen to open later.
        dialog.SetActive(false);
        var toast = F<GameObject>(r, "Success_File_Save_Panel").GetComponentInChildren<TextMeshProUGUI>(true);
        var enter = pad.GetComponentInChildren<EnterPanelController_AR>();
        var cards = IdleBoard(); // カード一覧 (Start は走らせない)
        // Start isn't run, so each listed property gets a new empty instance of its declared type
        // through its setter; the saved sound can then be added as a card option.
        foreach (var n in new[] { "texturename_dic", "texture_dic", "textureaudio_dic", "panel_objs", "mixing_obj_list" }) { var p = typeof(GroupSessionLocal).GetProperty(n); p.SetValue(cards, Activator.CreateInstance(p.PropertyType)); }
        Record(r);
        F<Button>(r, "filesave_open_button").onClick.Invoke();
        input.text = "neko";
        pnm.InputFildTextChange();
        // Size of the fresh recording, to show that neko.wav is this same file under the typed
        // name.
        var size = new FileInfo(Box + "test.wav").Length;
        enter.Clicked();
        // Enter moves test.wav to neko.wav, hides the pad and shows the success toast.
        Assert.Equal((size, false, false, "ファイルの作成に成功しました!"), (new FileInfo(Box + "neko.wav").Length, File.Exists(Box + "test.wav"), pad.activeSelf, toast.text));
        // After 1.7 s the toast is hidden again.
        StandIn.Seconds(1.7f);
        Assert.Equal((false, true), (toast.transform.parent.gameObject.activeSelf, cards.op_data.Any(o => o.text == "neko"))); // 保存した音がカードの選択肢に

        Record(r);
        pad.SetActive(true);
        // A second save under neko finds the file already there and opens the overwrite dialog,
        // keeping test.wav.
        enter.Clicked();
        Assert.True(dialog.activeSelf && File.Exists(Box + "test.wav"));
        size = new FileInfo(Box + "test.wav").Length;
        // Yes overwrites neko.wav with the new recording.
        dialog.GetComponentsInChildren<Button>()[1].onClick.Invoke();
        Assert.Equal((size, false, false), (new FileInfo(Box + "neko.wav").Length, File.Exists(Box + "test.wav"), dialog.activeSelf));

        Record(r);
        PlayerNameManager_AR.NameList.Clear();
        enter.Clicked(); // 名前が空: フォルダのファイル数で Sample_<n>
        // neko.wav and the new test.wav are in the folder at this point, which gives Sample_2.
        Assert.True(File.Exists(Box + "Sample_2.wav"));
        pad.SetActive(true);
        enter.Clicked(); // 録音が無い: 失敗の知らせだけが残る
        StandIn.Tick();
        Assert.Equal("ファイルの作成に失敗しました...", toast.text);
        // None of these steps may throw, the failing save included.
        Assert.Empty(StandIn.exceptions);
    }

    [Fact]
    public void Recorder_lists_working_microphones_and_plays_the_webcams_microphone_on_and_off()
    {
        var r = Recorder(new GameObject());
        var dd = F<TMP_Dropdown>(r, "mike_dropdown");
        // With no microphones the caption turns red and says so.
        Assert.Equal(("Not Found Mike", Color.red), (dd.captionText.text, dd.captionText.color));
        StandIn.microphones = new[] { "Line", "マイク (USB Camera)" };
        // The check button reads the microphone list again, adds one option per microphone and
        // shows the first in white.
        F<Button>(r, "audio_record_check_button").onClick.Invoke();
        Assert.Equal((2, "Line", Color.white), (dd.options.Count, dd.captionText.text, dd.captionText.color));
        var src = F<AudioSource>(r, "audioSource");
        // Finds a microphone for the camera name and plays it looped through the recorder's audio
        // source; a name with no match leaves no clip.
        AudioRecoder.WCAP.WebCamera_Audio_SerchAndPlay("HD USB Camera");
        Assert.True(src.isPlaying && src.loop);
        AudioRecoder.WCAP.WebCamera_Audio_Stop();
        Assert.False(src.isPlaying || src.loop);
        AudioRecoder.WCAP.WebCamera_Audio_SerchAndPlay("Other");
        Assert.Null(src.clip);
    }
}
