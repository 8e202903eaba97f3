/*
 * Exercises the offline card board GroupSessionLocal end to end: loading pictures, sounds and
 * jingles from YOUR_RESOURCES, firing cards that send command lines to the vibration box, presets,
 * mix cards, dragging, backgrounds and options. Board builds the whole scene by hand, with Make
 * and Fill giving every unset serialized field a generated object and recursing into each new
 * component; it then activates the board and waits until loading finishes. Calling Board again
 * with the same directory acts as a restart, so tests can check that settings kept in SaveGame and
 * the XML files come back. Lines the board writes are read and cleared with box.Take.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BayatGames.SaveGameFree;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scene;

// ローカル(オフライン)のカードボード。振動箱は socat の疑似端末
public class LocalBoardTests : IDisposable
{
    readonly VibeBox box = new VibeBox(); // 箱の向こう側に届いた行は box.Take() (読んだ分は消す)
    /// <summary>
    /// Closes the box and leaves the test folder; xUnit gives each test its own instance and so its
    /// own box.
    /// </summary>
    public void Dispose() { box.Dispose(); Directory.SetCurrentDirectory(Home); }

    /// <summary>
    /// Returns a value for a field of type t named name, placed under parent: an array, a texture,
    /// a sprite, or a new UI object carrying the component.
    /// </summary>
    static object Make(Type t, string name, Transform parent)
    {
        if (t.IsArray)
        {
            // A mix card's image_clone array has four slots; every other array gets six elements,
            // each made recursively with its index added to the name.
            var a = Array.CreateInstance(t.GetElementType(), name == "image_clone" ? 4 : 6);
            for (int i = 0; i < a.Length; i++) a.SetValue(Make(t.GetElementType(), name + i, parent), i);
            return a;
        }
        var tex = new Texture2D(8, 4);
        if (t == typeof(Texture2D)) return tex;
        // The sprite covers the whole 8×4 texture.
        if (t == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, 8, 4), Vector2.zero);
        // Plain values such as numbers, strings or lists give null and so stay unset.
        if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) return null;
        var go = new GameObject(name, typeof(RectTransform));
        // Inactive while being filled, so its components don't wake up with empty references.
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        // Gives every generated object and its child c a spread of UI components that can be found
        // by type.
        go.AddComponent<Image>(); go.AddComponent<Button>(); go.AddComponent<Canvas>(); go.AddComponent<SpriteRenderer>();
        var c = new GameObject("c", typeof(RectTransform), typeof(Image), typeof(RawImage), typeof(Button), typeof(Toggle), typeof(TextMeshProUGUI));
        c.transform.SetParent(go.transform, false);
        // name[11] is the slot digit after image_clone, used as a char code: '0' (48) gives
        // (-200,-200), '1' (49) gives (200,-200), '2' (50) gives (-200,200), '3' (51) gives
        // (200,200).
        if (name.StartsWith("image_clone")) { c.AddComponent<BoxCollider2D>(); go.transform.localPosition = new Vector3(name[11] % 2 * 400 - 200, name[11] / 2 % 2 * 400 - 200); } // ミックスカードの枠 2x2
        // A component already added above, such as Image or Button, is reused instead of adding a
        // second one.
        var comp = t == typeof(GameObject) ? null : go.GetComponent(t) ?? go.AddComponent(t);
        if (comp is TMP_Dropdown d) (d.captionText, d.captionImage) = (go.AddComponent<TextMeshProUGUI>(), go.GetComponent<Image>());
        // A slider whose field name contains Enable also gets an EnableSlider_Management bound to
        // it.
        if (comp is Slider && name.Contains("Enable")) Fill(go.AddComponent<EnableSlider_Management>(), ("enable_Slider", comp));
        // Fills the new component's own empty fields, so whole sub-trees of references get built.
        if (comp) Fill(comp);
        go.SetActive(true);
        // GameObject fields get the object, component fields get the component.
        return (object)comp ?? go;
    }

    // シーンとプレハブのシリアライズされた参照を埋める (Unity のローダーの代わり)
    static T Fill<T>(T c, params (string f, object v)[] set) where T : Component
    {
        foreach (var (f, v) in set) Scene.Set(c, f, v);
        foreach (var f in Empty(c)) f.SetValue(c, Make(f.FieldType, f.Name, c.transform));
        return c;
    }

    static T Add<T>(GameObject go, params (string f, object v)[] set) where T : Component => Fill(go.AddComponent<T>(), set);

    /// <summary>
    /// Makes a 300×300 card prefab whose manager points parent_obj at the card itself; the drag,
    /// hover and combine scripts are wired to each other and to the card.
    /// </summary>
    static GameObject Card<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(BoxCollider2D));
        go.SetActive(false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(300, 300);
        foreach (var tag in new[] { "hidepanel", "imagewaku" }) Scene.Ui<Image>(tag, go.transform).gameObject.tag = tag;
        var m = Add<T>(go, ("parent_obj", go));
        Add<ButtonMouseOver>(go); Add<ButtonConbine>(go, ("DMB", Add<DragMoveButton>(go, ("target_tf", go.transform), ("action_tf", go.transform))));
        F<GameObject>(m, "setting_buttons").AddComponent<PanelSetting_OnEnableCheck>();
        return StandIn.Prefab(go);
    }

    // ボードを起動する (同じフォルダで呼べば再起動)
    GroupSessionLocal Board(string dir = null)
    {
        // Each call starts a fresh scene; only the folder carries over on a restart.
        Scene.Reset();
        (GroupSessionLocal.GroupSeccionLocal_TimerFlag, MovePanel_ButtonClick.can_enter) = (false, true); // 再起動で static も初期値に
        if (dir == null)
        {
            Directory.SetCurrentDirectory(dir = Scene.Dir);
            // Sounds and jingles sit one folder down, in sub, so loading has to search subfolders.
            foreach (var d in new[] { "絵カード", "SOUND_BOX/sub", "JUKE_BOX/sub" }) Directory.CreateDirectory("YOUR_RESOURCES/" + d);
            // The only picture; its name has a space and matches the jingle's name.
            File.WriteAllBytes("YOUR_RESOURCES/絵カード/my cat.png", new Texture2D(8, 4).EncodeToPNG());
            // Two files with unsupported extensions, which raise the refusal dialog.
            foreach (var f in new[] { "note.txt", "memo.doc" }) File.WriteAllText("YOUR_RESOURCES/絵カード/" + f, "");
            // Both paths get the same short fixed-byte wav followed by eight zero bytes.
            foreach (var w in new[] { "SOUND_BOX/sub/ring.wav", "JUKE_BOX/sub/my cat.wav" })
                File.WriteAllBytes("YOUR_RESOURCES/" + w, Encoding.ASCII.GetBytes("RIFF\x2C\0\0\0WAVEfmt \x10\0\0\0\x01\0\x01\0\x40\x1F\0\0\x80\x3E\0\0\x02\0\x10\0data\x08\0\0\0").Concat(new byte[8]).ToArray());
        }
        // A restart passes the earlier folder and skips the file setup.
        Directory.SetCurrentDirectory(dir);
        (StandIn.dataPath, StandIn.persistentDataPath) = (Path.Combine(dir, "EyeMoT_Data"), dir);
        // Readies this test's box before the board starts.
        box.Use();
        Load(3);
        // Two audio objects, each tagged with its own name.
        foreach (var n in new[] { "ClickSE", "Button_SE" }) { var se = new GameObject(n); se.AddComponent<AudioSource>(); se.tag = n; }
        // Each manager gets its own object, filled while inactive and then activated.
        foreach (var t in new[] { typeof(PhotonVideoChatManager), typeof(ParticleManager), typeof(MouseMoveInputManager), typeof(VibeManUIDisplayController), typeof(Panel_LinkLine_Manager), typeof(OptionManager), typeof(BackGroundChange), typeof(AudioRecoder), typeof(GazeLinkLine_Create) })
        {
            var go = new GameObject(t.Name, typeof(RectTransform)); go.SetActive(false); Fill(go.AddComponent(t)); go.SetActive(true);
        }
        var gslo = new GameObject("GSL", typeof(RectTransform)); gslo.SetActive(false);
        // The card grid's parent, sized 1600×800 just below.
        var parent = (GameObject)Make(typeof(GameObject), "panel_parent", null);
        ((RectTransform)parent.transform).sizeDelta = new Vector2(1600, 800);
        // The board gets the grid parent and the card prefabs for normal and mix cards.
        var gsl = Add<GroupSessionLocal>(gslo, ("panel_parent", parent), ("panel_prefab", Card<LocalPortPanel_Manager>()), ("mixing_panel_prefab", Card<Mix_LocalPortPanel_Manager>()));
        // Replaces the generated preset list parts with a list item prefab that PresetList builds.
        var psm = PresetList(F<Preset_Setting_Manager>(gsl, "PSM"));
        Scene.Set(psm, "Local_Preset_Flag", true);
        foreach (var a in new[] { "left", "right" }) F<Image>(psm, "preset_movechange_" + a + "_image").gameObject.AddComponent<MovePanel_ButtonClick>();
        // Activating the object starts the board.
        gslo.SetActive(true);
        // Fails the test if loading never sets the complete flag.
        Assert.True(StandIn.RunUntil(() => gsl.directory_download_complete_flag));
        StandIn.Seconds(1.2f);
        return gsl;
    }

    static LocalPortPanel_Manager Card(GroupSessionLocal gsl, int i) => gsl.panel_objs[i].GetComponent<LocalPortPanel_Manager>();
    static TMP_Dropdown Drop(GroupSessionLocal gsl, int i, string f) => F<TMP_Dropdown>(Card(gsl, i), f);
    static Button Btn(GroupSessionLocal gsl, int i) => gsl.panel_objs[i].GetComponent<Button>();

    [Fact]
    public void Start_up_loads_pictures_sounds_jingles_from_subfolders_builds_the_grid_and_refuses_other_extensions()
    {
        var gsl = Board();
        StandIn.Seconds(1f); // 二つ目の拒否ダイアログまで
        Assert.Empty(StandIn.exceptions);
        // Four cards by default.
        Assert.Equal(4, gsl.panel_objs.Count);
        // Options sort ordinally; ボタン is offered with no file behind it, next to the loaded my cat
        // and ring.
        Assert.Equal(new[] { "my cat", "ring", "ボタン" }, gsl.op_data.Select(o => o.text).OrderBy(t => t, StringComparer.Ordinal));
        // The ring sound and the my cat jingle live in separate maps, so the jingle may share the
        // picture's name.
        Assert.Equal(("ring", "my cat"), (gsl.textureaudio_dic["ring"].name, gsl.jingleaudio_dic["my cat"].name));
        // The pattern accepts either of the two refused names at the end of the message.
        Assert.Matches("(note.txt|memo.doc)\"\nは、対応していない拡張子です。$", F<GameObject>(gsl, "fileloadfaild_dialogpanel").GetComponentInChildren<TextMeshProUGUI>(true).text);
        foreach (var d in new[] { "SOUND_BOX", "JUKE_BOX" }) File.WriteAllText("YOUR_RESOURCES/" + d + "/README", ""); // 拡張子の無いファイルは飛ばす
        // A restart with extensionless README files in both sound folders still gives four cards.
        Assert.Equal(4, Board(Directory.GetCurrentDirectory()).panel_objs.Count);
    }

    [Fact]
    public void Cards_are_built_after_the_pictures_loaded_also_with_empty_sound_folders()
    {
        Board();
        foreach (var d in new[] { "SOUND_BOX", "JUKE_BOX" }) Directory.Delete("YOUR_RESOURCES/" + d, true);
        System.Threading.ThreadPool.GetMaxThreads(out int w, out int io);
        System.Threading.ThreadPool.SetMaxThreads(Environment.ProcessorCount, io); // 遅いディスクの代わり: 画像を読むスレッドが 0.5 秒空かない
        // One sleeping task per allowed worker keeps the pool busy for 0.5 s.
        for (int i = 0; i < Environment.ProcessorCount; i++) System.Threading.Tasks.Task.Run(() => System.Threading.Thread.Sleep(500));
        // Even with pictures loading late and the sound folders gone, the restarted board still
        // offers my cat.
        try { Assert.Contains("my cat", Board(Directory.GetCurrentDirectory()).op_data.Select(o => o.text)); }
        finally { System.Threading.ThreadPool.SetMaxThreads(w, io); }
    }

    [Fact]
    public void Card_fired_writes_its_line_locks_the_others_and_plays_its_sound_and_particle()
    {
        var gsl = Board();
        // Drops the lines sent during startup.
        box.Take();
        Choose(Drop(gsl, 0, "image_dropdown"), "ring");
        gsl.panel_objs[0].GetComponent<Button>().onClick.Invoke();
        // Card 0 drives pin 2; the default kind writes 8:2:100.
        Assert.Equal("8:2:100\n", box.Take());
        // While the card fires, the other cards are locked, the chosen sound plays on the
        // recorder's source and a particle appears.
        Assert.Equal((false, "ring", true), (gsl.panel_objs[1].GetComponent<Button>().interactable, F<AudioSource>(gsl, "audiorecorder_audiosource").clip.name, GameObject.Find("particle_prefabs0(Clone)") != null));
        StandIn.Seconds(0.2f);
        // 0.2 s later the other cards are open again.
        Assert.True(gsl.panel_objs[1].GetComponent<Button>().interactable);
    }

    [Fact]
    public void Command_line_follows_the_work_kind()
    {
        var gsl = Board();
        // Kinds 1, 2 and 3 write 7:2 with no third field; kinds 5, 6 and 10 write 8:2 with 3000,
        // 1000 and 60000.
        foreach (var (kind, line) in new[] { (1, "7:2\n"), (3, "7:2\n"), (5, "8:2:3000\n"), (6, "8:2:1000\n"), (10, "8:2:60000\n"), (2, "7:2\n") })
        {
            Drop(gsl, 0, "work_dropdown").value = kind;
            box.Take();
            // The second press and the 0.6 s wait come before the next kind is set.
            Card(gsl, 0).ClickPinButton();
            StandIn.Tick();
            Assert.Equal(line, box.Take());
            Card(gsl, 0).ClickPinButton();
            StandIn.Seconds(0.6f);
        }
    }

    [Fact]
    public void Card_settings_are_saved_at_once_and_back_after_a_restart()
    {
        var gsl = Board();
        Choose(Drop(gsl, 0, "image_dropdown"), "my cat");
        Choose(Drop(gsl, 1, "image_dropdown"), "ring");
        Drop(gsl, 0, "work_dropdown").value = 6;
        Drop(gsl, 0, "scale_dropdown").value = 4; Card(gsl, 0).ChangeScale();
        Drop(gsl, 0, "rotate_dropdown").value = 1; Card(gsl, 0).ChangeRotate();
        Drop(gsl, 0, "intraction_dropdown").value = 2;
        // MovePanel(0) moves card 0; its x is kept to compare after the restart.
        Card(gsl, 0).MovePanel(0);
        var x = gsl.panel_objs[0].transform.localPosition.x;
        // Restart in the same folder: every choice above must come back with no save step.
        gsl = Board(Directory.GetCurrentDirectory());
        Assert.Equal(("my cat", "ring"), (Drop(gsl, 0, "image_dropdown").captionText.text, Drop(gsl, 1, "image_dropdown").captionText.text));
        Assert.Equal((6, 4, 1, 2, x), (Drop(gsl, 0, "work_dropdown").value, Drop(gsl, 0, "scale_dropdown").value, Drop(gsl, 0, "rotate_dropdown").value, Drop(gsl, 0, "intraction_dropdown").value, gsl.panel_objs[0].transform.localPosition.x));
    }

    [Fact]
    public void Presets_switch_rename_and_keep_their_cards_per_card_count()
    {
        var gsl = Board();
        Choose(Drop(gsl, 0, "image_dropdown"), "my cat");
        // Preset index 1 starts with the default ボタン picture.
        gsl.preset_dropdown.value = 1;
        StandIn.Seconds(1.5f);
        Assert.Equal("ボタン", Drop(gsl, 0, "image_dropdown").captionText.text);
        F<TMP_InputField>(gsl, "preset_inputfild").text = "朝の会";
        // Renames the current preset, index 1.
        gsl.PreSetNameChange();
        StandIn.Tick();
        var count = F<TMP_Dropdown>(gsl, "createpanel_dropdown");
        // Changing the card count first opens a confirmation panel;
        // CreatePanelDropDown_Change(true) confirms it.
        count.value = 5;
        Assert.True(F<GameObject>(gsl, "preset_changepanel").activeSelf);
        gsl.CreatePanelDropDown_Change(true);
        StandIn.Seconds(1.5f);
        // Value 5 gives 8 cards, and this count has its own presets, so index 1 is named プリセット2
        // again.
        Assert.Equal((8, "プリセット2"), (gsl.panel_objs.Count, gsl.preset_dropdown.options[1].text));
        count.value = 3;
        gsl.CreatePanelDropDown_Change(true);
        StandIn.Seconds(1.5f);
        gsl.preset_dropdown.value = 0;
        StandIn.Seconds(1.5f);
        // Back at value 3 and 4 cards, the rename and preset 0's picture are still there.
        Assert.Equal((4, "朝の会", "my cat"), (gsl.panel_objs.Count, gsl.preset_dropdown.options[1].text, Drop(gsl, 0, "image_dropdown").captionText.text));
    }

    // カードをつかんで (DragMoveButton) to の順に動かし、離す
    internal static void Drag(GameObject card, params Vector2[] to)
    {
        // Pointer down and drag start at the card's own position.
        var (d, e) = (card.GetComponentInChildren<DragMoveButton>(), new UnityEngine.EventSystems.PointerEventData { position = card.transform.position });
        d.OnPointerDown(e); d.OnBeginDrag(e);
        // Each target gets a drag event and a 1.1 s wait there.
        foreach (var p in to) { d.OnDrag(new UnityEngine.EventSystems.PointerEventData { position = p }); StandIn.Seconds(1.1f); }
        // Releases with the starting event, then two frames pass.
        d.OnPointerUp(e); StandIn.Frames(2);
    }

    [Fact]
    public void Cards_dropped_on_mix_card_slots_join_it_are_kept_in_the_xml_fire_together_draw_link_lines_and_the_mix_card_is_removed()
    {
        var gsl = Board();
        Choose(Drop(gsl, 1, "image_dropdown"), "my cat");
        // Adds one mix card to mixing_obj_list.
        gsl.MixingPanelCreating_Button();
        StandIn.Frames(2);
        var x = gsl.panel_objs[1].transform.localPosition.x;
        // Drags card 0 onto slot 0 and card 1 onto slot 1.
        foreach (var i in new[] { 0, 1 }) Drag(gsl.panel_objs[i], F<GameObject[]>(gsl.mixing_obj_list[0].GetComponent<Mix_LocalPortPanel_Manager>(), "image_clone")[i].transform.position);
        // Joined cards go back to their place and each gets a link line, two in all.
        Assert.Equal((x, 2), (gsl.panel_objs[1].transform.localPosition.x, UnityEngine.Object.FindObjectsOfType<RectTransform>().Count(r => r.name == "linkline_obj(Clone)")));
        gsl = Board(Directory.GetCurrentDirectory());
        var mix = gsl.mixing_obj_list.Single().GetComponent<Mix_LocalPortPanel_Manager>();
        var slot = F<GameObject[]>(mix, "image_clone")[1];
        // Restarted, slot 1 is labeled No.2 and shows card 1's my cat picture, read back from the
        // XML.
        Assert.Equal(("No.2", gsl.texture_dic[Path.GetFullPath("YOUR_RESOURCES/絵カード/my cat.png")]), (slot.GetComponentInChildren<TextMeshProUGUI>().text, slot.GetComponentsInChildren<Image>()[0].sprite));
        box.Take();
        mix.ClickPinButton(mix.parent_obj);
        // Pressing the mix card fires both joined pins, 2 then 3.
        Assert.StartsWith("7:2\n7:3\n", box.Take());
        gsl.SettingButton();
        // In settings mode a normal card press adds no link lines.
        Card(gsl, 0).ClickPinButton();
        StandIn.Tick();
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<RectTransform>().Count(r => r.name == "linkline_obj(Clone)"));
        mix.DeleteObject();
        // Deleting the mix card also removes its XML entry.
        Assert.Empty(XMLManager.XML_MixCard_Read(1, 3));
    }

    [Fact]
    public void A_card_dragged_over_a_mix_slot_and_away_joins_nothing()
    {
        var gsl = Board();
        gsl.MixingPanelCreating_Button();
        StandIn.Frames(2);
        var (mix, card) = (gsl.mixing_obj_list[0].GetComponent<Mix_LocalPortPanel_Manager>(), gsl.panel_objs[3]);
        var (slot, scale, pins) = (F<GameObject[]>(mix, "image_clone")[2], card.transform.localScale, string.Join(",", mix.pin_number_list.Values));
        // Passes over slot 2, then moves far off before the release.
        Drag(card, slot.transform.position, new Vector2(3000, 3000));
        // Nothing joins: pins unchanged, slot highlight off, card scale as before.
        Assert.Equal((pins, false, scale), (string.Join(",", mix.pin_number_list.Values), slot.GetComponentsInChildren<Image>()[1].enabled, card.transform.localScale));
    }

    [Fact]
    public void A_dragged_card_keeps_its_new_place_after_a_restart()
    {
        var gsl = Board();
        // Dropped well away from any mix slot.
        Drag(gsl.panel_objs[2], new Vector2(700, -600));
        var moved = (Vector2)gsl.panel_objs[2].transform.localPosition;
        gsl = Board(Directory.GetCurrentDirectory());
        Assert.Equal(moved, (Vector2)gsl.panel_objs[2].transform.localPosition);
    }

    [Fact]
    public void Background_takes_a_colour_or_a_picture_and_keeps_it_per_preset()
    {
        var gsl = Board();
        var bgc = UnityEngine.Object.FindObjectOfType<BackGroundChange>();
        Choose(F<TMP_Dropdown>(bgc, "image_dropdown"), "my cat");
        // A picture background uses that option's sprite and is kept by name in the XML.
        Assert.Equal((gsl.op_data.First(o => o.text == "my cat").image, "my cat"), (F<Image>(bgc, "background_image").sprite, XMLManager.XML_BackGround_Read(1, 3)));
        Choose(F<TMP_Dropdown>(bgc, "image_dropdown"), "黒");
        // A colour entry tints the background and is kept the same way.
        Assert.Equal((Color.black, "黒"), (F<Image>(bgc, "background_image").color, XMLManager.XML_BackGround_Read(1, 3)));
    }

    [Fact]
    public void Background_shows_a_webcam_with_or_without_its_microphone_and_keeps_it_per_preset()
    {
        (StandIn.webCams, StandIn.microphones) = (new[] { "cam0" }, new[] { "マイク (cam0)" });
        var gsl = Board();
        var bgc = UnityEngine.Object.FindObjectOfType<BackGroundChange>();
        var (drop, raw, mic) = (F<TMP_Dropdown>(bgc, "image_dropdown"), F<RawImage>(bgc, "rawimage"), F<AudioSource>(UnityEngine.Object.FindObjectOfType<AudioRecoder>(), "audioSource"));
        Choose(drop, "音あり:cam0");
        // With sound the webcam feeds the raw image, the picture background is hidden and the
        // camera's microphone plays through the recorder's source.
        Assert.Equal((true, true, false, true), (((WebCamTexture)raw.texture).isPlaying, raw.enabled, F<Image>(bgc, "background_image").enabled, mic.isPlaying));
        Choose(drop, "音なし:cam0");
        // Without sound the microphone stops and the new choice is kept.
        Assert.Equal((false, "音なし:cam0"), (mic.isPlaying, XMLManager.XML_BackGround_Read(1, 3)));
        gsl.preset_dropdown.value = 1;
        StandIn.Seconds(1.5f);
        // Preset 1 has no background saved, so it shows デフォルト and the camera stops.
        Assert.Equal(("デフォルト", false, false), (drop.captionText.text, raw.enabled, ((WebCamTexture)raw.texture).isPlaying));
        gsl.preset_dropdown.value = 0;
        StandIn.Seconds(1.5f);
        // Back on preset 0 the saved camera background starts again.
        Assert.Equal(("音なし:cam0", true), (drop.captionText.text, ((WebCamTexture)raw.texture).isPlaying));
        // Put back so later tests see no microphones.
        StandIn.microphones = new string[0];
    }

    [Fact]
    public void Modes_dwell_and_cool_time_are_saved_and_shown_after_a_restart_and_esc_goes_back_to_the_title()
    {
        var gsl = Board();
        // Mode 3 turns mouse-move input on, as the restarted board shows.
        gsl.SelectModeChange(3);
        gsl.DwellTimeChange(1);
        // Cool time value 2 is 5 s and is saved as 5.
        F<TMP_Dropdown>(gsl, "cooltime_dropdown").value = 2;
        gsl.CoolTimeDropDown_Change();
        gsl.PortReset_Button();
        StandIn.Seconds(1.5f);
        box.Take();
        Card(gsl, 1).ClickPinButton();
        // Card 1 drives pin 3.
        Assert.Equal("8:3:100\n", box.Take());
        gsl = Board(Directory.GetCurrentDirectory());
        // After a restart the mode, mouse input, dwell text 2.1s and cool time all come back.
        Assert.Equal((3, true, "2.1s", 2, 5f), (LocalPortPanel_Manager.modeselect_flag, UnityEngine.Object.FindObjectOfType<MouseMoveInputManager>().IsMouseMoveInput, F<TextMeshProUGUI>(gsl, "dwelltime_tmp").text, F<TMP_Dropdown>(gsl, "cooltime_dropdown").value, SaveGame.Load<float>("cooltime_time")));
        // F5 leads back to the scene at build index 0 within six frames.
        StandIn.KeyDown(KeyCode.F5);
        StandIn.Frames(6);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void Reset_dialog_brings_back_positions_sizes_and_hidden_cards_and_exit_saves_and_quits()
    {
        var gsl = Board();
        var x = gsl.panel_objs[0].transform.localPosition.x;
        // Moves card 0 and sets its scale value to 4 before the three resets.
        Card(gsl, 0).MovePanel(0); Drop(gsl, 0, "scale_dropdown").value = 4;
        var dialog = F<GameObject>(gsl, "defaltbutton_dialog");
        foreach (var (i, q) in new[] { (0, "位置"), (1, "サイズ"), (2, "カード") })
        {
            // Card 1 is hidden only before the card reset, so that reset has a hidden card to
            // bring back.
            gsl.panel_objs[1].SetActive(i < 2);
            gsl.DefaultButton_DialogOpen(i);
            // Each dialog's text starts with what it resets: position, size or cards.
            Assert.StartsWith(q, dialog.GetComponentInChildren<TextMeshProUGUI>().text);
            // true confirms the reset.
            gsl.DefaultButton(true);
        }
        // The scale value goes back to 2.
        Assert.Equal((x, 2, true, false), (gsl.panel_objs[0].transform.localPosition.x, Drop(gsl, 0, "scale_dropdown").value, gsl.panel_objs[1].activeSelf, dialog.activeSelf));
        // Nothing is stored before exit.
        Assert.Equal(0, SaveGame.Load("titlemanager_createnumber", 0));
        gsl.ExitButton();
        Assert.True(StandIn.RunUntil(() => StandIn.quitRequested));
        // Exit stores the card count setting 3 and preset number 1, one above index 0, then quits.
        Assert.Equal((3, "1"), (SaveGame.Load("titlemanager_createnumber", 0), SaveGame.Load<string>("preset_number")));
    }

    [Fact]
    public void A_latch_card_locks_the_others_until_released_and_a_jukebox_card_plays_and_pauses_its_jingle()
    {
        var gsl = Board();
        // Card 0 latches; card 2 has kind 3.
        Drop(gsl, 0, "work_dropdown").value = 1; Drop(gsl, 2, "work_dropdown").value = 3;
        box.Take();
        Card(gsl, 0).ClickPinButton(); StandIn.Seconds(0.1f);
        // A latched card marks a latch as playing and locks card 1, while the kind 3 card stays
        // open.
        Assert.Equal(("7:2\n", true, false, true), (box.Take(), gsl.RatchButtonIS_Playing, Btn(gsl, 1).interactable, Btn(gsl, 2).interactable));
        Card(gsl, 0).ClickPinButton(); StandIn.Seconds(1.1f);
        // The second press sends the same line again, ends the latch and reopens the others.
        Assert.Equal(("7:2\n", false, true), (box.Take(), gsl.RatchButtonIS_Playing, Btn(gsl, 1).interactable));
        // Kind 4 plays the card's jingle and sends no line.
        Choose(Drop(gsl, 3, "image_dropdown"), "my cat"); Drop(gsl, 3, "work_dropdown").value = 4;
        var jingle = F<AudioSource>(Card(gsl, 3), "jingleAudioSource");
        Card(gsl, 3).ClickPinButton();
        Assert.Equal(("", "my cat", true), (box.Take(), jingle.clip.name, jingle.isPlaying));
        Card(gsl, 3).ClickPinButton();
        Assert.False(jingle.isPlaying);
        Drop(gsl, 1, "work_dropdown").value = 2; // 点滅: 点灯中のリセットで止まる
        Card(gsl, 1).ClickPinButton(); StandIn.Seconds(0.1f);
        // The first Take after 1.1 s clears what was sent around the reset; the next 1.1 s must
        // send nothing.
        Card(gsl, 1).CardPlaying_Reset(); StandIn.Seconds(1.1f); box.Take(); StandIn.Seconds(1.1f);
        Assert.Equal("", box.Take());
    }

    [Fact]
    public void A_board_card_fires_after_the_dwell_and_in_hand_mode_on_mouse_over()
    {
        var gsl = Board();
        // Mode 0 waits for the dwell; -15 steps make it short enough to fire between 0.4 and 0.6 s
        // after entry.
        gsl.SelectModeChange(0); gsl.DwellTimeChange(-15);
        var bmo = gsl.panel_objs[0].GetComponent<ButtonMouseOver>();
        box.Take();
        bmo.OnPointerEnter(null);
        StandIn.Seconds(0.4f);
        Assert.Equal("", box.Take());
        StandIn.Seconds(0.2f);
        Assert.Equal("8:2:100\n", box.Take());
        bmo.OnPointerExit(null);
        // Mode 1 fires as soon as the pointer enters, with no wait.
        gsl.SelectModeChange(1);
        StandIn.Seconds(0.2f);
        gsl.panel_objs[1].GetComponent<ButtonMouseOver>().OnPointerEnter(null);
        Assert.Equal("8:3:100\n", box.Take());
    }

    [Fact]
    public void Options_set_the_cursor_image_and_size_and_turn_an_image_folder_off_after_a_restart()
    {
        var gsl = Board();
        var om = UnityEngine.Object.FindObjectOfType<OptionManager>();
        // The cursor texture starts 96 pixels wide.
        Assert.Equal(96, Cursor.texture.width);
        F<Button[]>(om, "cursor_button")[1].onClick.Invoke();
        F<Slider>(om, "cursor_size_slider").value = 4;
        // Cursor button 1 with size value 4 gives a 160×160 cursor.
        Assert.Equal((160, 160), (Cursor.texture.width, Cursor.texture.height));
        Assert.Equal(Color.black, OptionManager.GazeTrace_Color); // 保存の無い色 0 (黒)
        // Turns off the 絵カード folder in the option list.
        F<Transform>(om, "file_directory_parent").Cast<Transform>().Single(t => t.GetComponentInChildren<TextMeshProUGUI>().text == "絵カード").GetComponentInChildren<Toggle>().isOn = false;
        // Two subfolders named a, under different parents, must stay two entries.
        foreach (var d in new[] { "絵カード/a", "b/a" }) Directory.CreateDirectory("YOUR_RESOURCES/" + d); // 同じ名前のサブフォルダ
        gsl = Board(Directory.GetCurrentDirectory());
        om = UnityEngine.Object.FindObjectOfType<OptionManager>();
        Assert.Equal(2, OptionManager.ImageFile_Profile_List.Count(p => p.path.EndsWith("/a")));
        Assert.Equal((160, Color.white, 4f), (Cursor.texture.width, F<Button[]>(om, "cursor_button")[1].GetComponent<Image>().color, F<Slider>(om, "cursor_size_slider").value));
        // With the picture folder off, my cat is no longer offered.
        Assert.DoesNotContain("my cat", gsl.op_data.Select(o => o.text));
    }

    // プリセット設定パネル (Preset_Setting_Manager): 一覧は Button の並びで入れ替えるので、一覧と項目 (Button と名前) にほかの Button を持たせない。名前の入力欄も
    internal static Preset_Setting_Manager PresetList(Preset_Setting_Manager psm)
    {
        var item = Scene.Ui<Image>("preset");
        item.gameObject.AddComponent<Button>(); Scene.Ui<TextMeshProUGUI>("name", item.transform);
        Scene.Set(psm, "Preset_panels_parent", new GameObject("presets", typeof(RectTransform)));
        Scene.Set(psm, "preset_panel_obj", StandIn.Prefab(item.gameObject));
        F<GameObject>(psm, "preset_rename_obj").AddComponent<TMP_InputField>();
        return psm;
    }
    static Preset_Setting_Manager Psm(GroupSessionLocal gsl) => F<Preset_Setting_Manager>(gsl, "PSM");
    /// <summary>
    /// The i-th Button under the named panel: on the step panels 0 goes back and 1 forward, on the
    /// dialog 0 is no and 1 is yes.
    /// </summary>
    internal static Button Step(Preset_Setting_Manager psm, string panel, int i) => F<GameObject>(psm, panel).GetComponentsInChildren<Button>()[i];
    /// <summary>
    /// First text under the panel, that is its shown value.
    /// </summary>
    internal static string Label(Preset_Setting_Manager psm, string panel) => F<GameObject>(psm, panel).GetComponentInChildren<TextMeshProUGUI>().text;

    [Fact]
    public void Preset_panel_steps_the_card_count_after_its_confirmation()
    {
        var gsl = Board();
        var psm = Psm(gsl);
        // Stepping the card count asks first; no leaves 4 cards and 04.
        Step(psm, "preset_number_panel", 1).onClick.Invoke();
        Step(psm, "preset_change_dialog_panel", 0).onClick.Invoke(); // いいえ
        StandIn.Seconds(1.5f);
        Assert.Equal((4, "04"), (gsl.panel_objs.Count, Label(psm, "preset_number_panel")));
        Step(psm, "preset_number_panel", 1).onClick.Invoke();
        Assert.True(F<GameObject>(psm, "preset_change_dialog_panel").activeSelf);
        Step(psm, "preset_change_dialog_panel", 1).onClick.Invoke();
        StandIn.Seconds(1.5f);
        // Yes gives 6 cards, 06, the first preset of that count, and card count setting 4.
        Assert.Equal((6, "06", "プリセット1", 4), (gsl.panel_objs.Count, Label(psm, "preset_number_panel"), Label(psm, "preset_name_panel"), SaveGame.Load("titlemanager_createnumber", 0)));
    }

    [Fact]
    public void Preset_panel_steps_through_the_presets_by_name_and_stops_at_the_first()
    {
        var gsl = Board();
        var psm = Psm(gsl);
        // Two steps forward and three back: 0→1→2→1→0, and the last step stays at 0.
        foreach (var i in new[] { 1, 1, 0, 0, 0 }) { Step(psm, "preset_name_panel", i).onClick.Invoke(); StandIn.Seconds(1.5f); }
        // The preset number is stored one above the index.
        Assert.Equal(("1", "プリセット1"), (SaveGame.Load<string>("preset_number"), Label(psm, "preset_name_panel")));
        Choose(Drop(gsl, 0, "image_dropdown"), "my cat");
        Step(psm, "preset_name_panel", 1).onClick.Invoke(); StandIn.Seconds(1.5f);
        // Preset 2 keeps its own cards: card 0 there shows ボタン, not my cat.
        Assert.Equal(("プリセット2", "ボタン", "プリセット2"), (gsl.preset_dropdown.captionText.text, Drop(gsl, 0, "image_dropdown").captionText.text, Label(psm, "preset_name_panel")));
    }

    [Fact]
    public void Preset_list_swaps_two_presets_names_and_cards_and_the_board_follows()
    {
        var gsl = Board();
        var psm = Psm(gsl);
        Choose(Drop(gsl, 0, "image_dropdown"), "my cat");
        // Selects the first preset in the list, moves it down one and confirms the swap.
        F<GameObject>(psm, "Preset_panels_parent").GetComponentsInChildren<Button>()[0].onClick.Invoke();
        F<Button>(psm, "downer_button").onClick.Invoke();
        StandIn.Tick();
        F<Button>(psm, "excahange_complete_button").onClick.Invoke();
        StandIn.Seconds(1f);
        // The board follows the moved preset, now at index 1.
        Assert.Equal((1, "プリセット1"), (gsl.preset_dropdown.value, gsl.preset_dropdown.captionText.text));
        gsl = Board(Directory.GetCurrentDirectory());
        // After a restart the swap is kept: index 0 is プリセット2 with its default card, and index 1
        // has my cat.
        Assert.Equal(("プリセット2", "ボタン"), (gsl.preset_dropdown.options[0].text, Drop(gsl, 0, "image_dropdown").captionText.text));
        gsl.preset_dropdown.value = 1;
        StandIn.Seconds(1.5f);
        Assert.Equal("my cat", Drop(gsl, 0, "image_dropdown").captionText.text);
    }

    [Fact]
    public void Preset_carousel_slides_to_the_next_preset_names_its_neighbours_and_can_be_turned_off()
    {
        var gsl = Board();
        var right = F<Image>(Psm(gsl), "preset_movechange_right_image");
        // Index 9, the last of ten presets.
        gsl.preset_dropdown.value = 9;
        StandIn.Seconds(1.5f);
        right.GetComponent<Button>().onClick.Invoke();
        StandIn.Seconds(1f);
        // During the slide DontTouchPanel blocks input.
        Assert.True(F<GameObject>(Psm(gsl), "DontTouchPanel").activeSelf);
        StandIn.Seconds(2.5f);
        // Afterwards the board has wrapped to index 0.
        Assert.Equal((0, false), (gsl.preset_dropdown.value, F<GameObject>(Psm(gsl), "DontTouchPanel").activeSelf));
        // The arrows name the neighbours of index 0: プリセット10 on the left by wrapping, プリセット2 on
        // the right.
        Assert.Equal(("<rotate=90>プリセット</rotate>10", "<rotate=90>プリセット</rotate>2"), (F<Image>(Psm(gsl), "preset_movechange_left_image").GetComponentInChildren<TextMeshProUGUI>().text.Trim(), right.GetComponentInChildren<TextMeshProUGUI>().text.Trim()));
        F<Toggle>(Psm(gsl), "preset_toggle").isOn = false;
        gsl = Board(Directory.GetCurrentDirectory());
        // Turned off, the carousel stays off after a restart, with the right arrow covered.
        Assert.Equal((false, true), (F<Toggle>(Psm(gsl), "preset_toggle").isOn, F<GameObject>(Psm(gsl), "presetmoveright_cover_panel").activeSelf));
    }

    [Fact]
    public void Preset_arrows_are_locked_while_a_card_plays_and_in_the_settings_mode()
    {
        var gsl = Board();
        var right = F<Image>(Psm(gsl), "preset_movechange_right_image").GetComponent<Button>();
        // While card 0 fires the preset arrows are locked, and 0.3 s later they are open again.
        Card(gsl, 0).ClickPinButton(); StandIn.Tick();
        Assert.False(right.interactable);
        StandIn.Seconds(0.3f);
        Assert.True(right.interactable);
        // The settings mode locks them too.
        gsl.SettingButton(); StandIn.Tick();
        Assert.False(right.interactable);
    }

    [Fact]
    public void Cards_fire_again_after_the_settings_mode_was_opened_and_closed()
    {
        var gsl = Board();
        // Opening and closing settings must leave firing as it was.
        gsl.SettingButton(); gsl.SettingButton();
        box.Take();
        Btn(gsl, 0).onClick.Invoke();
        Assert.Equal("8:2:100\n", box.Take());
    }

    [Fact]
    public void With_the_cool_time_on_the_pressed_card_stays_closed_for_it_and_the_others_reopen()
    {
        var gsl = Board();
        // Cool time on, at 5 s.
        F<Toggle>(gsl, "cooltime_toggle").isOn = true;
        F<TMP_Dropdown>(gsl, "cooltime_dropdown").value = 2; // 5s
        gsl.CoolTimeDropDown_Change();
        Btn(gsl, 0).onClick.Invoke();
        StandIn.Seconds(0.5f);
        // At 0.5 s the pressed card stays closed while the others are open.
        Assert.Equal((false, true), (Btn(gsl, 0).interactable, Btn(gsl, 1).interactable));
        // 0.5 + 4.6 = 5.1 s is past the 5 s cool time.
        StandIn.Seconds(4.6f);
        Assert.True(Btn(gsl, 0).interactable);
    }

    [Fact]
    public void A_mix_card_with_empty_slots_writes_only_its_filled_pins_on_latch_and_blink()
    {
        Board();
        // Writes a mix card entry with four numbers straight into the XML, then restarts so the
        // board builds it.
        XMLManager.XML_MixCard_AddWrite(1, 3, 5, new XMLManager.MixCardSetting { FourNumber = new[] { "1", "9", "2", "9" } });
        var mix = Board(Directory.GetCurrentDirectory()).mixing_obj_list.Single().GetComponent<Mix_LocalPortPanel_Manager>();
        box.Take();
        mix.ClickPinButton(mix.parent_obj);
        // Only two lines come out, for pins 2 and 3.
        Assert.Equal("7:2\n7:3\n", box.Take());
        // A second press and 1.1 s end the latch before the kind changes.
        mix.ClickPinButton(mix.parent_obj);
        StandIn.Seconds(1.1f);
        F<TMP_Dropdown>(mix, "work_dropdown").value = 1; // 点滅
        box.Take();
        mix.ClickPinButton(mix.parent_obj);
        Assert.Equal("7:2\n7:3\n", box.Take("7:3\n"));
        mix.CardPlaying_Reset(); StandIn.Seconds(1.1f); box.Take(); StandIn.Seconds(1.1f); // 点灯中のリセットで止まる
        Assert.Equal("", box.Take());
    }

    [Fact]
    public void Picture_captions_stay_names_after_the_sound_re_scan_and_still_show_their_picture()
    {
        var gsl = Board();
        // Captions before the sound re-scan.
        var names = Drop(gsl, 0, "image_dropdown").options.Select(o => o.text).ToList();
        // ImageListDropDownUpdate scans the sounds again and rebuilds the options.
        gsl.ImageListDropDownUpdate();
        StandIn.Seconds(0.5f);
        Choose(Drop(gsl, 1, "image_dropdown"), "my cat");
        Assert.Equal(names, Drop(gsl, 0, "image_dropdown").options.Select(o => o.text));
        // Choosing by caption still shows the picture from texture_dic.
        Assert.Equal(gsl.texture_dic[Path.GetFullPath("YOUR_RESOURCES/絵カード/my cat.png")], F<GameObject>(Card(gsl, 1), "parentimage_obj").GetComponent<Image>().sprite);
    }
}
