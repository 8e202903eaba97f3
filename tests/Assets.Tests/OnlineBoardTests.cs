/*
 * Runs the online board scenes against a Photon room in which this client is master and one remote
 * player named guest has joined. Each test starts from the constructor's room and box and ends in
 * Dispose. The session scene and the card board are built from bare GameObjects: Wire fills their
 * empty serialized fields with generated UI parts before the components wake. Pulses reach the box
 * as text lines of the form command:pin or command:pin:time, and Take reads them back. Helpers
 * then turn the scene's cloned rows into strings for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using NAudio.Wave;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Scene;
using static LocalBoardTests;

// オンラインのバイブマン (グループセッション・オンラインカード) を Photon の代役の部屋で
public class OnlineBoardTests : IDisposable
{
    /// <summary>
    /// Pulses the master writes come back out of this through Take, which is read up to a
    /// terminator; several tests expect an empty string when nothing was written.
    /// </summary>
    readonly VibeBox box;
    /// <summary>
    /// The one remote player in the room; RPCs sent with RpcFrom(guest, ...) arrive as if from this
    /// player, and guest.ID addresses its rows and camera frames.
    /// </summary>
    PhotonPlayer guest;

    // 部屋 (自分がマスター + guest) と、箱 (socat の疑似端末の向こう側)
    public OnlineBoardTests()
    {
        Scene.Reset();
        // Tests create folders such as YOUR_RESOURCES by relative path, so the working directory
        // must point at the test's own folder before anything is written.
        Directory.SetCurrentDirectory(Scene.Dir);
        // The NTP server setting is aimed at a loopback address before any scene code reads it.
        Environment.SetEnvironmentVariable("EYEMOT_NTP_SERVER", "127.0.0.1:9");
        box = new VibeBox();
        PhotonNetwork.ConnectUsingSettings("1");
        // The room starts with a tempo of 120; the tempo test removes this property to cover a
        // room without one.
        PhotonNetwork.JoinOrCreateRoom("部屋", new RoomOptions { CustomRoomProperties = new Hashtable { { "Tenpo_Value", 120 } } }, TypedLobby.Default);
        // The second player makes the starting count "ConnectingPlayer : 2".
        guest = PhotonNetwork.AddRemotePlayer("guest");
    }

    public void Dispose()
    {
        // Teardown runs in reverse of setup: leave Photon, close the box, then restore the working
        // directory changed in the constructor.
        PhotonNetwork.Disconnect();
        box.Dispose();
        Directory.SetCurrentDirectory(Home);
    }

    // シーンのローダーの代わり: シリアライズされるフィールドで空いているものを部品 (Image・Button、子に Image/TMP/Text ×5) で埋める
    static T Wire<T>(GameObject go, params (string f, object v)[] set) where T : Component
    {
        // Unity defers Awake and OnEnable on an inactive object, so the object is switched off
        // while fields are filled and its own earlier state is restored at the end. A card prefab
        // that was already inactive stays inactive.
        bool on = go.activeSelf;
        go.SetActive(false);
        var c = Scene.Add<T>(go, set);
        foreach (var f in Empty(c))
        {
            // For an array field the element type decides what is made, and the array always gets
            // five entries.
            var e = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            // Sprite fields get a 4×4 sprite built from a new texture; every other type goes
            // through Part under this object.
            object Make() => e == typeof(Sprite) ? Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) : Part(e, go.transform);
            if (!f.FieldType.IsArray) { f.SetValue(c, Make()); continue; }
            var a = Array.CreateInstance(e, 5);
            for (int i = 0; i < 5; i++) a.SetValue(Make(), i);
            f.SetValue(c, a);
        }
        // Restoring the state here is what finally runs Awake on components that were wired while
        // the object was switched off.
        go.SetActive(on);
        return c;
    }

    static object Part(Type t, Transform parent)
    {
        // Each part has a RectTransform, Image and Button plus five children carrying Image,
        // TextMeshProUGUI, Text and Button. Code that searches in children therefore always finds
        // UI components.
        var g = new GameObject(t.Name, typeof(RectTransform), typeof(Image), typeof(Button));
        g.transform.SetParent(parent, false);
        for (int i = 0; i < 5; i++) new GameObject("c" + i, typeof(RectTransform), typeof(Image), typeof(TextMeshProUGUI), typeof(Text), typeof(Button)).transform.SetParent(g.transform, false);
        // A GameObject request returns the holder itself, so Prefab can hang further components
        // and colliders on it.
        if (t == typeof(GameObject)) return g;
        // The dropdown's caption is the first child's TextMeshProUGUI, because the holder has none
        // of its own; captionText.text is what the tests read after a choice.
        if (t == typeof(TMP_Dropdown)) { var d = g.AddComponent<TMP_Dropdown>(); d.captionText = g.GetComponentsInChildren<TextMeshProUGUI>(true)[0]; return d; }
        // The bare `k` test uses Unity's overloaded bool, so a destroyed component counts as
        // missing and a fresh one is added. Image, Button and RectTransform are returned as
        // already attached.
        return g.GetComponent(t) is Component k && k ? k : g.AddComponent(t);
    }

    GroupSessionScene Session(bool master = true)
    {
        // The guest must become master before the scene wakes, because the scene sets itself up as
        // client or master when it starts.
        if (!master) PhotonNetwork.SetMasterClient(guest);
        var go = new GameObject("GroupSession");
        // The PhotonView is passed in explicitly so that RPCs can be sent to m_photonView through
        // RpcFrom.
        var gss = Wire<GroupSessionScene>(go, ("m_photonView", go.AddComponent<PhotonView>()));
        StandIn.Tick();
        return gss;
    }

    /// <summary>
    /// Only children whose names end in "(Clone)" are kept, so the template objects under the
    /// content holders are never counted.
    /// </summary>
    static Transform[] Kids(object g, string f) => F<GameObject>(g, f).transform.Cast<Transform>().Where(t => t.name.EndsWith("(Clone)")).ToArray();
    /// <summary>
    /// Spaces are stripped from each entry and entries are joined with "|" in child order; two
    /// received pulses give for example "guestレ0|guestド500".
    /// </summary>
    static string Log(GroupSessionScene g) => string.Join("|", Kids(g, "loglist_content").Select(t => t.GetComponentInChildren<TextMeshProUGUI>().text.Replace(" ", "")));
    /// <summary>
    /// Rows start at pin 2, so Row(g, 4) is index 2 of the pin list.
    /// </summary>
    static Transform Row(GroupSessionScene g, int pin) => Kids(g, "pinlist_content")[pin - 2];
    static string Text(object g, string f) => F<TMP_Text>(g, f).text;

    [Fact]
    public void Master_writes_the_pulses_guests_send_to_the_box_and_logs_them()
    {
        var gss = Session();
        Assert.Equal(("- 受信(Master) -", "ConnectingPlayer : 2", "部屋", SerialManager.comPortStr), (F<TMP_Text>(gss, "mineStates").text, F<TextMeshProUGUI>(gss, "connectingplayer_tmp").text, F<TextMeshProUGUI>(gss, "roomname_tmp").text, F<TextMeshProUGUI>(gss, "portname_tmp").text));
        Assert.Matches("^(Dog|Cat|Lion|Mouse|Rabbit|Penguin|Panda|Hamster)[0-9]+$", PhotonNetwork.player.NickName);
        // Arguments are command, time, sender name and pin. With time "0" and command 9, only
        // "9:3" is written and no time field.
        gss.m_photonView.RpcFrom(guest, "PunRPC_WriteMessages", "9", "0", "guest", "3");
        Assert.Equal("9:3\n", box.Take("\n"));
        // Command 8 carries the time as a third field: pin 9 with 500 becomes "8:9:500".
        gss.m_photonView.RpcFrom(guest, "PunRPC_WriteMessages", "8", "500", "guest", "9");
        Assert.Equal("8:9:500\n", box.Take("\n"));
        Assert.Equal("guestレ0|guestド500", Log(gss));
        // The list is checked after a StandIn.Tick, so the assertion does not depend on clones
        // being removed at once.
        gss.ResetLogList();
        StandIn.Tick();
        Assert.Equal("", Log(gss));
    }

    [Fact]
    public void Client_takes_the_keyboard_name_picks_a_pin_and_sends_by_key_mouse_over_dwell_and_click()
    {
        // The saved PlayerName becomes the client's nickname when PlayerNameManager exists;
        // otherwise the nickname is a random animal name like the one checked in the master test.
        BayatGames.SaveGameFree.SaveGame.Save("PlayerName", "たろう");
        Wire<PlayerNameManager>(new GameObject("names"));
        var gss = Session(master: false);
        Assert.Equal(("たろう", "- 送信(Client) -"), (PhotonNetwork.player.NickName, Text(gss, "mineStates")));
        // Clicking row 4 claims pin 4 for this client, and the row's second TextMeshProUGUI then
        // shows the claimer's name.
        Row(gss, 4).GetComponent<Button>().onClick.Invoke();
        StandIn.Tick();
        Assert.Equal("たろう", Row(gss, 4).GetComponentsInChildren<TextMeshProUGUI>()[1].text);
        StandIn.KeyDown(KeyCode.Space);
        StandIn.Tick();
        // As a client the scene does not write to the box; the outgoing line is left in the static
        // WriteMessage, here "8:4:500\n".
        Assert.Equal("8:4:500\n", GroupSessionScene.WriteMessage);
        var lamp = F<Image>(gss, "LampImage_Btn");
        // The lamp is made large and put under the pointer so that the hover checks in mouse-over
        // and dwell mode hit it.
        lamp.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
        StandIn.mousePosition = lamp.transform.position = new Vector3(400, 300, 0);
        gss.MouseOverModeButton();
        StandIn.Seconds(0.6f);
        gss.Event_OnMouseEnterButton();
        StandIn.Seconds(0.6f);
        gss.DwellModeButton();
        StandIn.Seconds(2.1f);
        gss.ClickModeButton();
        StandIn.KeyDown(KeyCode.Mouse0);
        StandIn.Tick();
        // Four log entries are expected, one for each input route: the Space key, mouse-over,
        // dwell and the mouse click.
        Assert.Equal(string.Join("|", Enumerable.Repeat("たろうミ500", 4)), Log(gss));
    }

    [Fact]
    public void Tempo_without_a_room_value_starts_at_30_and_sets_the_room_note_lengths_and_metronome()
    {
        PhotonNetwork.room.CustomProperties.Remove("Tenpo_Value");
        var gss = Session();
        // With no room value the tempo starts at 30, and the note button shows the third note
        // sprite.
        Assert.Equal(("30", F<Image[]>(gss, "onpu_image")[2].sprite), (Text(gss, "tenpo_tmp"), F<Image>(gss, "button_image_onpu").sprite));
        gss.SetTimes(30);
        // SetTimes adds its argument, so 30 becomes 60, which is also stored in the room. At 60
        // beats a quarter note is 1000 ms, giving 4000, 2000, 1000, 500 and 250 for the five
        // notes.
        Assert.Equal(("60", 60, "4000,2000,1000,500,250"), (Text(gss, "tenpo_tmp"), PhotonNetwork.room.CustomProperties["Tenpo_Value"], string.Join(",", F<TextMeshProUGUI[]>(gss, "onpu_tmp").Select(t => t.text))));
        gss.ChangeOnpuButton(1);
        // Note index 1 selects the second length, 2000 ms at this tempo.
        Assert.Equal("2000", F<string>(gss, "write_time"));
        var metro = F<Image>(gss, "metroimage");
        // At 60 beats a beat is one second; the colour is sampled just after a beat and again half
        // a second later, and must have changed between the two.
        StandIn.Seconds(1.05f);
        var beat = metro.color;
        StandIn.Seconds(0.5f);
        Assert.NotEqual(beat, metro.color);
        gss.SetTimes(0); StandIn.Seconds(0.5f); gss.SetTimes(0); // 1 秒のうちに二つのテンポ
        StandIn.Seconds(2f);
        gss.SetTimes(0);
        beat = metro.color;
        StandIn.Seconds(0.5f);
        // SetTimes was called three times, so the check fails if any earlier metronome run is
        // still switching the colour.
        Assert.Equal(beat, metro.color); // 次の拍まで前のメトロノームはどれも止まっている
    }

    [Fact]
    public void Joining_leaving_and_switching_the_master_refresh_the_board()
    {
        var gss = Session();
        var other = PhotonNetwork.AddRemotePlayer("hanako");
        Assert.Equal("ConnectingPlayer : 3", Text(gss, "connectingplayer_tmp"));
        // Removing the third player must bring the count back down, so the text follows leaves as
        // well as joins.
        PhotonNetwork.RemoveRemotePlayer(other);
        Assert.Equal("ConnectingPlayer : 2", Text(gss, "connectingplayer_tmp"));
        // Each MasterAccount_Swich call flips the master role, and the status text follows the
        // role.
        gss.MasterAccount_Swich();
        Assert.Equal((false, "- 送信(Client) -"), (PhotonNetwork.isMasterClient, Text(gss, "mineStates")));
        gss.MasterAccount_Swich();
        Assert.Equal((true, "- 受信(Master) -"), (PhotonNetwork.isMasterClient, Text(gss, "mineStates")));
    }

    [Fact]
    public void Exit_quits_and_T_leaves_for_the_title()
    {
        var gss = Session();
        gss.ExitButton();
        // ExitButton both asks to quit and leaves the room.
        Assert.True(StandIn.quitRequested && !PhotonNetwork.inRoom);
        StandIn.KeyDown(KeyCode.T);
        // Two frames pass after T so the disconnect and the scene teardown can finish; `gss ==
        // null` relies on Unity's null check for destroyed objects.
        StandIn.Frames(2);
        Assert.True(!PhotonNetwork.connected && gss == null);
    }

    [Fact]
    public void Pulses_with_a_pin_outside_2_to_9_or_a_bad_time_are_dropped()
    {
        var gss = Session();
        // Only the last pair is valid: pins 1 and 10 are outside 2–9, "x" is not a number, and
        // "abc" and null are not times. Exactly one line and one log entry must come out.
        foreach (var (pin, time) in new[] { ("1", "0"), ("10", "0"), ("x", "0"), ("3", "abc"), ("3", null), ("2", "0") })
            gss.m_photonView.RpcFrom(guest, "PunRPC_WriteMessages", "9", time, "guest", pin);
        Assert.Equal("9:2\n", box.Take("\n"));
        Assert.Equal("guestド0", Log(gss));
    }

    [Fact]
    public void Pin_rows_show_who_uses_them_and_a_note_change_reaches_each_row_of_that_player()
    {
        var gss = Session();
        var notes = F<Image[]>(gss, "onpu_image");
        // The arguments are player ID, pin and note index: the guest takes pin 3 with note 1.
        gss.m_photonView.RpcFrom(guest, "PunRPC_ReceiveUsePortName", guest.ID, "3", 1);
        Assert.Equal(("guest", notes[1].sprite), (Row(gss, 3).GetComponentsInChildren<TextMeshProUGUI>()[1].text, Row(gss, 3).GetComponentsInChildren<Image>()[2].sprite));
        // A note change sent for pin 5 also updates pin 3, since both rows belong to the same
        // player.
        gss.m_photonView.RpcFrom(guest, "PunRPC_ReceiveUseOnpuImage", guest.ID, "5", 4, "guest");
        Assert.Equal((notes[4].sprite, "guest"), (Row(gss, 3).GetComponentsInChildren<Image>()[2].sprite, Row(gss, 5).GetComponentsInChildren<TextMeshProUGUI>()[1].text));
    }

    // オンラインのカード盤: カードのプレハブ (OnlinePortPanel_Manager)、ハブ (VibeManStates・カメラ・パーティクル)
    static OnlinePortPanelStates Board()
    {
        Load(1);
        // keep_name is a static that lasts across boards; clearing it makes each Board start as on
        // a fresh launch, and tests that call Board twice still reuse what the first board saved.
        typeof(OnlinePortPanelStates).GetField("keep_name", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); // 起動ごとの static の初期値
        // One picture-card profile points at a real folder, so files written there show up in the
        // card picture lists.
        OptionManager.ImageFile_Profile_List = new List<OptionManager.ImageProfile> { new OptionManager.ImageProfile(true, "絵カード", Directory.CreateDirectory("YOUR_RESOURCES/絵カード").FullName) };
        StandIn.webCams = new[] { "cam0" };
        new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
        new GameObject("Canvas", typeof(GraphicRaycaster));
        // The Button_SE tag is how a sound-effect source is found, so one is created with that
        // tag.
        new GameObject("se", typeof(AudioSource)).tag = "Button_SE";
        var hub = new GameObject("hub", typeof(PhotonView), typeof(OnlineMouseMoveInputManager));
        Wire<VibeManStates>(hub);
        Wire<PhotonVideoChatManager>(hub);
        Wire<ParticleManager>(hub);
        Wire<BackGroundChange>(hub);
        Wire<Panel_LinkLine_Manager>(hub, ("linkline_obj", StandIn.Prefab(new GameObject("linkline_obj", typeof(RectTransform), typeof(Image)))));
        // カードとミックスカードのプレハブ (ミックスカードは4つの窓それぞれに当たり判定)
        GameObject Prefab<T>() where T : Component
        {
            var card = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(BoxCollider2D));
            // The card stays inactive while it is built, so no manager wakes up before its fields
            // are set.
            card.SetActive(false);
            card.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 200);
            var setting = (GameObject)Part(typeof(GameObject), card.transform);
            setting.AddComponent<PanelSetting_OnEnableCheck>();
            bool mix = typeof(T) == typeof(Mix_LocalPortPanel_Manager);
            // Only the mix card gets slots: four children, each with a BoxCollider2D and a
            // RawImage, which cards are dropped onto.
            var slots = Enumerable.Range(0, mix ? 4 : 0).Select(i => (GameObject)Part(typeof(GameObject), card.transform)).ToArray();
            foreach (var s in slots) { s.AddComponent<BoxCollider2D>(); Part(typeof(RawImage), s.transform); }
            var user_image = (GameObject)Part(typeof(GameObject), card.transform); // 一枚絵とカメラの窓
            Part(typeof(RawImage), user_image.transform);
            Wire<T>(card, mix ? new[] { ("parent_obj", card), ("setting_buttons", setting), ("image_clone", (object)slots), ("user_image_obj", user_image) } : new[] { ("parent_obj", (object)card), ("setting_buttons", setting) });
            Wire<ButtonMouseOver>(card);
            // Plain cards can be dragged: a DragMoveButton on a child moves the card's own
            // transform, and ButtonConbine holds it as DMB.
            if (!mix) Wire<ButtonConbine>(card, ("DMB", Wire<DragMoveButton>((GameObject)Part(typeof(GameObject), card.transform), ("target_tf", card.transform))));
            return StandIn.Prefab(card);
        }
        // The panel parent has no parent of its own and is 1000×500, the area the cards are laid
        // out in.
        var parent = (RectTransform)Part(typeof(RectTransform), null);
        parent.sizeDelta = new Vector2(1000, 500);
        var opps = Wire<OnlinePortPanelStates>(new GameObject("board"), ("panel_prefab", Prefab<OnlinePortPanel_Manager>()), ("panel_parent", parent.gameObject),
            ("mixing_panel_prefab", Prefab<Mix_LocalPortPanel_Manager>()));
        // The board loads its picture folders first, so no assertion may run before
        // directory_download_complete_flag is set.
        Assert.True(StandIn.RunUntil(() => opps.directory_download_complete_flag));
        StandIn.Tick();
        return opps;
    }

    [Fact]
    public void Online_cards_build_from_the_online_preset_and_fire_through_the_master_to_the_box()
    {
        var opps = Board();
        // Four-card mode builds cards No.1 to No.4; in these tests card No.n fires pin n+1.
        Assert.Equal("No.1,No.2,No.3,No.4", string.Join(",", opps.CardNumber_CardObject_Dic.Keys));
        var card = opps.CardNumber_CardObject_Dic["No.2"];
        var oppm = card.GetComponent<OnlinePortPanel_Manager>();
        Assert.Equal(("No.2:ボタン", "04枚モード: プリセット1"), (Text(oppm, "name_tmp"), Text(opps, "preset_text_tmp")));
        card.GetComponent<Button>().onClick.Invoke();
        // The default work with time 100 sends "8:3:100" from card No.2; because this client is
        // master, the line goes straight to the box.
        Assert.Equal("8:3:100\n", box.Take("\n"));
        F<TMP_Dropdown>(oppm, "work_dropdown").value = 5;
        card.GetComponent<Button>().onClick.Invoke();
        // Option 5 of the work dropdown sends the same command with 1000 ms.
        Assert.Equal("8:3:1000\n", box.Take("\n"));
        F<TMP_Dropdown>(oppm, "work_dropdown").value = 1;
        card.GetComponent<Button>().onClick.Invoke();
        // Option 1 switches to command 7, which has no time field.
        Assert.Equal("7:3\n", box.Take("\n"));
    }

    [Fact]
    public void A_card_shows_a_local_webcam_or_a_room_players_camera()
    {
        var opps = Board();
        var oppm = opps.CardNumber_CardObject_Dic["No.1"].GetComponent<OnlinePortPanel_Manager>();
        var image = F<TMP_Dropdown>(oppm, "image_dropdown");
        // Option 0 starts the local webcam "cam0" and records that name for card 1 in the preset
        // data.
        image.value = 0;
        Assert.Equal((true, "cam0"), (((WebCamTexture)F<RawImage>(oppm, "user_rawimage").texture).isPlaying, opps.PSI.ImageName[0]));
        var pvcm = Object.FindObjectOfType<PhotonVideoChatManager>();
        pvcm.GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveCamera", "guest", 1);
        Choose(image, "guest_0");
        var frame = new Texture2D(8, 6);
        // The frame is sent as guest.ID * 10, which these tests pair with the entry "guest_0"; its
        // 8-pixel width shows the card now shows the received frame.
        pvcm.GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveFrame", guest.ID * 10, frame.EncodeToJPG());
        Assert.Equal(("guest_0", 8), (opps.PSI.ImageName[0], F<RawImage>(oppm, "user_rawimage").texture.width));
    }

    [Fact]
    public void Card_settings_and_preset_names_are_kept_in_the_online_preset_file()
    {
        var opps = Board();
        var oppm = opps.CardNumber_CardObject_Dic["No.3"].GetComponent<OnlinePortPanel_Manager>();
        F<TMP_Dropdown>(oppm, "rotate_dropdown").value = 2;
        oppm.ChangeRotate();
        StandIn.Tick();
        // Saving is checked by reading the preset file back, not the card; index 2 of RotateNumber
        // belongs to card No.3.
        var psi = (XMLManager.PanelSettingInfo)Last(XMLManager.NextXMLRead("1", "3", false));
        Assert.Equal("2", psi.RotateNumber[2]);
        F<TMP_InputField>(opps, "preset_inputfild").text = "朝の会";
        opps.PreSetNameChange();
        StandIn.Frames(3);
        // The dropdown is built again from the file, so the caption proves the name was saved.
        opps.StartCoroutine(opps.PresetSample_Reload());
        StandIn.Frames(3);
        Assert.Equal(("朝の会", "朝の会"), (((List<string>)Last(XMLManager.NextXML_PreSetNameRead_First("3", false)))[0], opps.preset_dropdown.captionText.text));
    }

    [Fact]
    public void Mix_card_kept_in_the_online_xml_fires_its_cards_through_the_master_and_is_removed()
    {
        var mcs = new XMLManager.MixCardSetting { FourNumber = new[] { "1", "2", "9", "9" } };
        XMLManager.XML_MixCard_AddWrite(11, 3, 5, mcs);
        // The first Board builds the board once more with this mix card, so the following
        // assertions must see only the current board's lines and cards.
        Board(); // 前の訪問の盤 (ミックスカードあり)
        var opps = Board();
        var mix = opps.mixing_obj_list.Single().GetComponent<Mix_LocalPortPanel_Manager>();
        opps.SettingButton();
        // In settings mode, clicking card 1 draws the link lines; the mix card's numbers 1 and 2
        // give two lines, while the "9" entries add none.
        Card(opps, 1).ClickPinButton();
        StandIn.Tick();
        Assert.Equal(2, Object.FindObjectsOfType<RectTransform>().Count(r => r.name == "linkline_obj(Clone)")); // この盤のミックスカードの線だけ
        opps.SettingButton();
        mix.ClickPinButton(mix.parent_obj);
        // Firing the mix card sends command 7 for pins 2 and 3, the pins of cards 1 and 2; Take
        // reads up to the second line.
        Assert.Equal("7:2\n7:3\n", box.Take("7:3\n"));
        F<TMP_Dropdown>(mix, "work_dropdown").value = 2; // ロールオーバーも送る (ここではラッチを止める)
        mix.ClickPinButton(mix.parent_obj);
        Assert.Equal("7:2\n7:3\n", box.Take("7:3\n"));
        opps.MixingPanelCreating_Button();
        StandIn.Tick();
        // A new mix card takes the next pin, 6, after the existing 5.
        Assert.Equal(new[] { 5, 6 }, XMLManager.XML_MixCard_Read(11, 3).Select(m => m.Pin_Number));
        var drp = F<TMP_Dropdown>(mix, "image_dropdown");
        drp.value = drp.options.Count - 1; // 絵カード一枚を選ぶ (オンラインでは GSL が無い)
        Assert.Equal("Mix:" + drp.captionText.text, F<TextMeshProUGUI>(mix, "name_tmp").text);
        mix.DeleteObject();
        // Deleting the first mix card leaves only pin 6 in the file, and the board holds five
        // panels.
        Assert.Equal((6, 5), (XMLManager.XML_MixCard_Read(11, 3).Single().Pin_Number, opps.panel_objs.Count));
        Assert.Empty(StandIn.exceptions);
    }

    [Fact]
    public void Presets_and_card_counts_switch_by_dropdown_and_each_keeps_its_background()
    {
        var opps = Board();
        // The wait gives BackGroundChange time to fill its picture list before an option is
        // chosen.
        StandIn.Seconds(1.3f);
        var bg = F<TMP_Dropdown>(Object.FindObjectOfType<BackGroundChange>(), "image_dropdown");
        bg.value = 1;
        opps.preset_dropdown.value = 1;
        StandIn.Seconds(0.5f);
        Assert.Equal(("デフォルト", "04枚モード: プリセット2"), (bg.captionText.text, Text(opps, "preset_text_tmp")));
        var count = F<TMP_Dropdown>(opps, "createpanel_dropdown");
        count.value = 1;
        Assert.True(F<GameObject>(opps, "preset_changepanel").activeSelf);
        opps.CreatePanelDropDown_Change(true);
        StandIn.Seconds(0.5f);
        bg.value = 2;
        // The eight-card board has its own background, "白", stored under count 5; count 3 goes
        // with four cards.
        Assert.Equal((8, "08枚モード: プリセット1", "白"), (opps.panel_objs.Count, Text(opps, "preset_text_tmp"), XMLManager.XML_BackGround_Read(11, 5)));
        count.value = 0;
        opps.CreatePanelDropDown_Change(true);
        StandIn.Seconds(0.5f);
        // Back on four cards, the background earlier stored for count 3 is shown again, "黒", and
        // not the one set on the eight-card board.
        Assert.Equal((4, "黒", "黒"), (opps.panel_objs.Count, bg.captionText.text, XMLManager.XML_BackGround_Read(11, 3)));
    }

    [Fact]
    public void Preset_and_card_count_changes_build_the_board_once_each()
    {
        // Every preset (11, 12) and count (3, 5) gets one mix card, so each rebuild has exactly
        // one to create.
        foreach (var n in new[] { 3, 5 }) foreach (var p in new[] { 11, 12 }) XMLManager.XML_MixCard_AddWrite(p, n, 9, new XMLManager.MixCardSetting { FourNumber = new[] { "9", "9", "9", "9" } });
        var opps = Board();
        foreach (var count in new[] { 1, 0 })
        {
            opps.preset_dropdown.value = 1;
            StandIn.Seconds(0.5f);
            // Single fails if a switch builds the board twice and leaves a second mix card behind.
            Assert.Single(Object.FindObjectsOfType<Mix_LocalPortPanel_Manager>()); // 一度だけ作り直す
            F<TMP_Dropdown>(opps, "createpanel_dropdown").value = count;
            opps.CreatePanelDropDown_Change(true);
            StandIn.Seconds(0.5f);
            Assert.Single(Object.FindObjectsOfType<Mix_LocalPortPanel_Manager>());
        }
    }

    [Fact]
    public void Input_mode_dwell_cool_time_and_the_settings_mode_are_set_and_saved()
    {
        var opps = Board();
        opps.SelectModeButton(3);
        opps.DwellTimeChange(1);
        opps.CoolTimeDropDown_First();
        F<TMP_Dropdown>(opps, "cooltime_dropdown").value = 2;
        opps.CoolTimeDropDown_Change();
        F<Toggle>(opps, "cooltime_toggle").isOn = false;
        opps.CoolTimeManager();
        // Mode 3 turns on mouse-move input and is saved. Dwell step 1 reads "2.1s" and cooldown
        // option 2 is 5 seconds. With the cooldown toggle off the flag is saved as false, while
        // cooltime_raycast stays active.
        Assert.Equal((true, 3, "2.1s", 5f, false, true), (Object.FindObjectOfType<OnlineMouseMoveInputManager>().IsMouseMoveInput, BayatGames.SaveGameFree.SaveGame.Load<int>("select_mode_enter"),
            Text(opps, "dwelltime_tmp"), BayatGames.SaveGameFree.SaveGame.Load<float>("cooltime_time"), BayatGames.SaveGameFree.SaveGame.Load<bool>("coolime_flag"), F<GameObject>(opps, "cooltime_raycast").activeSelf));
        opps.SettingButton();
        opps.panel_objs[1].GetComponent<Button>().onClick.Invoke();
        // In settings mode a click opens only the clicked card's settings and shows the cooldown
        // panel; nothing goes to the box.
        Assert.Equal((true, true, false, ""), (F<GameObject>(opps, "cooltime_obj").activeSelf, opps.panelsettings_list[1].activeSelf, opps.panelsettings_list[0].activeSelf, box.Take("\n")));
        opps.SettingButton();
        // Leaving settings mode clears the flag and hides that card's settings again.
        Assert.False(opps.panelsetting_flag || opps.panelsettings_list[1].activeSelf);
    }

    [Fact]
    public void Gaze_dwells_an_online_card_to_fire_and_the_measurement_gives_each_card_its_path_and_time()
    {
        // Mode 0 with a dwell time of 0.5 s makes a hover fire the card.
        BayatGames.SaveGameFree.SaveGame.Save("select_mode_enter", 0);
        BayatGames.SaveGameFree.SaveGame.Save("dwell_time", 0.5f);
        Data();
        // gazecontrol_process is static and is reset, so the first GazeControlButton press is
        // counted from zero.
        GazeManager.gazecontrol_process = 0;
        var opps = Board();
        var gm = Wire<GazeManager>(new GameObject("gaze"));
        var hm = F<GameObject>(Wire<GazeView>(gm.gameObject), "hm_canvas");
        gm.GazeControlButton();
        StandIn.Seconds(3.1f);
        var card = opps.panel_objs[1];
        card.GetComponent<ButtonMouseOver>().OnPointerEnter(null);
        // Two 0.3 s ticks, at x = 100 and then 106, give 0.6 s of dwell, which passes the 0.5 s
        // limit, and a 6 px path.
        foreach (var x in new[] { 100, 106 }) { StandIn.mousePosition = new Vector3(x, 100); StandIn.Tick(0.3f); }
        Assert.Equal("8:3:100\n", box.Take("\n"));
        gm.GazeControlButton();
        // Stopping the measurement writes each card's path and time into px_time_tmp and keeps one
        // entry per card, four here.
        Assert.Equal(("6 px\n0.6 s", 4), (Text(card.GetComponent<OnlinePortPanel_Manager>(), "px_time_tmp"), gm.px_time_list.Count));
        Assert.True(StandIn.RunUntil(() => hm.activeSelf, 20000));
        gm.GazeControlButton();
        // The third press clears the card text and hides hm_canvas again.
        Assert.Equal(("", false), (Text(card.GetComponent<OnlinePortPanel_Manager>(), "px_time_tmp"), hm.activeSelf));
    }

    [Fact]
    public void A_guest_fires_its_cards_toward_the_master_and_the_master_writes_what_guests_send()
    {
        var opps = Board();
        // A guest's RPC to the master is written to the box unchanged.
        Object.FindObjectOfType<VibeManStates>().GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_VibeWrite", "8:5:100\n", "guest", "ワンショット", "100", "5", "12:00:00");
        Assert.Equal("8:5:100\n", box.Take("\n"));
        PhotonNetwork.SetMasterClient(guest);
        var card = opps.CardNumber_CardObject_Dic["No.1"];
        OnlinePortPanel_Manager.GeneralButtonIS_Playing = false;
        card.GetComponent<Button>().onClick.Invoke();
        // Once the guest is master, a local card click still marks the button as playing but
        // writes nothing to the box.
        Assert.Equal((true, ""), (OnlinePortPanel_Manager.GeneralButtonIS_Playing, box.Take("\n")));
    }

    [Fact]
    public void Preset_panel_steps_the_online_card_count_and_presets_and_swaps_them_in_the_online_files()
    {
        // Count 3 is left from a local four-card board, and the online panel must not start from
        // that value.
        TitleManager.createnumber = 3; // ローカルの盤で 04 枚を使った後
        var opps = Board();
        var psm = PresetList(Wire<Preset_Setting_Manager>(new GameObject("psm")));
        StandIn.Frames(30);
        Step(psm, "preset_name_panel", 1).onClick.Invoke();
        StandIn.Seconds(0.5f);
        // One step right selects preset 2 and saves "2" under the online preset key.
        Assert.Equal(("プリセット2", "2"), (Label(psm, "preset_name_panel"), BayatGames.SaveGameFree.SaveGame.Load<string>("preset_number_online")));
        Step(psm, "preset_number_panel", 1).onClick.Invoke();
        Step(psm, "preset_change_dialog_panel", 1).onClick.Invoke();
        StandIn.Seconds(0.5f);
        // The count stops at 08, so another step leaves the eight-card board as it was.
        Step(psm, "preset_number_panel", 1).onClick.Invoke(); // 08 の先は無い
        Assert.Equal((8, "08", "プリセット1", false), (opps.panel_objs.Count, Label(psm, "preset_number_panel"), Label(psm, "preset_name_panel"), F<GameObject>(psm, "preset_change_dialog_panel").activeSelf));
        F<GameObject>(psm, "Preset_panels_parent").GetComponentsInChildren<Button>()[0].onClick.Invoke();
        F<Button>(psm, "downer_button").onClick.Invoke();
        StandIn.Tick();
        F<Button>(psm, "excahange_complete_button").onClick.Invoke();
        StandIn.Seconds(1f);
        // Moving the first preset down and finishing the exchange swaps the first two names in the
        // count-5 file, and the board's dropdown shows the new order.
        Assert.Equal(("プリセット2,プリセット1", "プリセット2"), (string.Join(",", ((List<string>)Last(XMLManager.NextXML_PreSetNameRead_First("5", false))).Take(2)), opps.preset_dropdown.options[0].text));
    }

    [Fact]
    public void Background_takes_a_card_picture_the_webcam_or_a_room_players_camera()
    {
        var opps = Board();
        var pvcm = Object.FindObjectOfType<PhotonVideoChatManager>();
        pvcm.GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveCamera", "guest", 1);
        StandIn.Seconds(1.3f);
        var bgc = Object.FindObjectOfType<BackGroundChange>();
        var (bg, raw) = (F<TMP_Dropdown>(bgc, "image_dropdown"), F<RawImage>(bgc, "rawimage"));
        Choose(bg, "ボタン");
        // A picture card's name sets the background sprite from texture_dic and stores the name
        // under count 3.
        Assert.Equal((opps.texture_dic["ボタン"], "ボタン"), (F<Image>(bgc, "background_image").sprite, XMLManager.XML_BackGround_Read(11, 3)));
        Choose(bg, "cam0");
        var cam = (WebCamTexture)raw.texture;
        Assert.Equal((true, true, "cam0"), (cam.isPlaying, raw.enabled, XMLManager.XML_BackGround_Read(11, 3)));
        Choose(bg, "guest_0");
        pvcm.GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveFrame", guest.ID * 10, new Texture2D(8, 6).EncodeToJPG());
        // Choosing a room camera stops the local webcam and shows the guest's frame in the same
        // RawImage.
        Assert.Equal((false, 8, true), (cam.isPlaying, raw.texture.width, raw.enabled));
    }

    static OnlinePortPanel_Manager Card(OnlinePortPanelStates opps, int no) => opps.CardNumber_CardObject_Dic["No." + no].GetComponent<OnlinePortPanel_Manager>();
    /// <summary>
    /// Pictures is the per-card picture dropdown, whose options hold picture files, webcams, room
    /// cameras and sounds.
    /// </summary>
    static TMP_Dropdown Pictures(OnlinePortPanelStates opps, int no) => F<TMP_Dropdown>(Card(opps, no), "image_dropdown");

    [Fact]
    public void Online_cards_fire_again_after_the_settings_mode_was_opened_and_closed()
    {
        var opps = Board();
        // Settings mode is opened and closed before the click, which must then fire as usual.
        opps.SettingButton(); opps.SettingButton();
        opps.panel_objs[1].GetComponent<Button>().onClick.Invoke();
        Assert.Equal("8:3:100\n", box.Take("\n"));
    }

    [Fact]
    public void A_sound_box_sound_is_offered_on_the_online_cards_and_plays_when_the_card_fires()
    {
        Directory.CreateDirectory("YOUR_RESOURCES/SOUND_BOX");
        // The WAV is 1600 bytes of silence, 16-bit mono at 8000 Hz, so 800 samples or 0.1 s, and
        // it appears by file name as "drum".
        using (var w = new WaveFileWriter("YOUR_RESOURCES/SOUND_BOX/drum.wav", new WaveFormat(8000, 16, 1))) w.Write(new byte[1600], 0, 1600);
        var opps = Board();
        Choose(Pictures(opps, 1), "drum");
        opps.CardNumber_CardObject_Dic["No.1"].GetComponent<Button>().onClick.Invoke();
        var se = F<AudioSource>(opps, "audiorecorder_audiosource");
        Assert.Equal(("drum", true), (se.clip.name, se.isPlaying));
    }

    [Fact]
    public void A_cards_picture_is_shown_again_after_a_restart()
    {
        // The second file has an upper-case extension; the card list must offer it too.
        foreach (var f in new[] { "apple.png", "pear.PNG" }) File.WriteAllBytes(Directory.CreateDirectory("YOUR_RESOURCES/絵カード").FullName + "/" + f, new Texture2D(8, 4).EncodeToPNG());
        var opps = Board();
        Assert.Contains("pear", Pictures(opps, 2).options.Select(o => o.text)); // 大文字の拡張子も
        Choose(Pictures(opps, 2), "apple");
        Card(opps, 2).ChangeRotate(); // 設定を変えるとプリセットに保存
        StandIn.Tick();
        // A second Board reads the saved preset again, so the caption shows what was stored and
        // not what is still on screen.
        opps = Board();
        Assert.Equal("apple", Pictures(opps, 2).captionText.text);
    }

    [Fact]
    public void A_room_camera_reaches_the_cards_beside_a_mix_card_and_a_camera_card_joins_a_mix_slot_by_its_name()
    {
        XMLManager.XML_MixCard_AddWrite(11, 3, 5, new XMLManager.MixCardSetting { FourNumber = new[] { "9", "9", "9", "9" } });
        var opps = Board();
        Object.FindObjectOfType<PhotonVideoChatManager>().GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveCamera", "guest", 1);
        // The room camera must reach each of the four cards, including those built beside the mix
        // card.
        Assert.All(new[] { 1, 2, 3, 4 }, no => Assert.Contains("guest_0", Pictures(opps, no).options.Select(o => o.text)));
        Choose(Pictures(opps, 1), "guest_0");
        var mix = opps.mixing_obj_list.Single().GetComponent<Mix_LocalPortPanel_Manager>();
        mix.transform.position = new Vector3(3000, 3000); // 盤のカードから離す (当たりは 4 つまで)
        // Dropping card No.1 on the first slot gives that slot the card's picture name, on screen
        // and in the file.
        Drag(opps.CardNumber_CardObject_Dic["No.1"], F<GameObject[]>(mix, "image_clone")[0].transform.position);
        Assert.Equal(("guest_0", "guest_0"), (mix.image_name_list[0], XMLManager.XML_MixCard_Read(11, 3).Single().FourImageName[0]));
    }

    [Fact]
    public void A_room_camera_arriving_after_the_background_list_is_offered_and_shows_its_frames()
    {
        Board();
        // The wait lets the background list be built before the room camera arrives, so the camera
        // must be added later.
        StandIn.Seconds(1.3f);
        var pvcm = Object.FindObjectOfType<PhotonVideoChatManager>();
        pvcm.GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveCamera", "guest", 1);
        var bgc = Object.FindObjectOfType<BackGroundChange>();
        Choose(F<TMP_Dropdown>(bgc, "image_dropdown"), "guest_0");
        pvcm.GetComponent<PhotonView>().RpcFrom(guest, "PunRPC_ReceiveFrame", guest.ID * 10, new Texture2D(8, 6).EncodeToJPG());
        Assert.Equal((8, true), (F<RawImage>(bgc, "rawimage").texture.width, F<RawImage>(bgc, "rawimage").enabled));
    }

    [Fact]
    public void Preset_panel_shows_the_names_of_the_online_board()
    {
        var opps = Board();
        F<TMP_InputField>(opps, "preset_inputfild").text = "朝の会";
        opps.PreSetNameChange();
        StandIn.Frames(3);
        var psm = PresetList(Wire<Preset_Setting_Manager>(new GameObject("psm")));
        StandIn.Frames(30);
        // The panel reads the online board's names, so the name saved on the board appears both as
        // its label and in the list.
        Assert.Equal(("朝の会", "朝の会"), (Label(psm, "preset_name_panel"), F<GameObject>(psm, "Preset_panels_parent").GetComponentInChildren<TextMeshProUGUI>().text));
    }
}
