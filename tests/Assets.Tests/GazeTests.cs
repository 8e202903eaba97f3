/*
 * Tests ButtonMouseOver cards pressed by gaze dwell or on enter, the gaze measurement run by
 * GazeManager with its CSV and heat map output, the gaze trace of GazeLinkLine_Create, slot
 * lighting by ButtonConbine while dragging, and a trace colour dropdown item. Settings reach the
 * scripts as SaveGame keys or statics set before the code reads them, and Load picks the scene the
 * scripts see: 3 for the local board, 1 for the online mix card. The constructor resets the scene,
 * and the measurement test puts back the working directory and the static gazecontrol_process.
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

// 注視・クリックでのカード選択、視線計測とヒートマップ、視線の軌跡
public class GazeTests
{
    public GazeTests() => Scene.Reset();

    // 注視で押すカード (ButtonMouseOver) と押された回数
    static (Button card, Image dwell, ButtonMouseOver bmo, int[] clicks) Card(Action<GameObject> managers = null, params (string, object)[] more)
    {
        var card = Scene.Ui<Button>("card");
        // The card stays inactive while managers and ButtonMouseOver are added, so their start-up
        // first runs on activation below with every field set, dwell_image appended after the
        // extra ones.
        card.gameObject.SetActive(false);
        managers?.Invoke(card.gameObject);
        var dwell = Scene.Ui<Image>("dwell", card.transform);
        // A one-element array lets the click listener count into something the caller still reads
        // after the tuple is returned.
        var clicks = new int[1];
        card.onClick.AddListener(() => clicks[0]++);
        var bmo = Scene.Add<ButtonMouseOver>(card.gameObject, more.Append(("dwell_image", dwell)).ToArray());
        card.gameObject.SetActive(true);
        StandIn.Tick();
        return (card, dwell, bmo, clicks);
    }

    [Fact]
    public void Dwell_fills_the_circle_then_clicks_once_and_locks_the_card_until_the_gaze_leaves()
    {
        Load(2);
        // With a 1 s dwell the ring is half full, 0.5 to one decimal, after 0.5 s with no click;
        // by 1.02 s there is one click, the card is locked and clicked_flag is set.
        SaveGame.Save("dwell_time", 1f);
        var (card, dwell, bmo, clicks) = Card();
        bmo.OnPointerEnter(null);
        StandIn.Seconds(0.5f);
        Assert.Equal((0.5f, 0), ((float)Math.Round(dwell.fillAmount, 1), clicks[0]));
        StandIn.Seconds(0.52f);
        Assert.Equal((1, false, true), (clicks[0], card.interactable, bmo.clicked_flag));
        // Two more seconds of gaze add no click; only OnPointerExit unlocks the card.
        StandIn.Seconds(2f);
        Assert.Equal(1, clicks[0]);
        bmo.OnPointerExit(null);
        Assert.True(card.interactable);
    }

    [Fact]
    public void Push_mode_clicks_on_enter_cool_time_reopens_the_card_and_a_locked_card_says_so()
    {
        Load(2);
        // Mode 1 clicks as soon as the gaze enters, with no dwell.
        SaveGame.Save("select_mode_enter", 1);
        var tmp = Scene.Ui<TextMeshProUGUI>("state");
        var (card, _, bmo, clicks) = Card(null, ("continueinputstate_tmp", tmp));
        bmo.OnPointerEnter(null);
        Assert.Equal((1, false), (clicks[0], card.interactable));
        bmo.OnPointerExit(null);

        // Dwell 0.5 s with a 0.7 s cool time: the second click lands within 0.52 s and locks the
        // card, and 0.75 s later the cool time has reopened it though the gaze never left.
        SaveGame.Save("select_mode_enter", 0);
        SaveGame.Save("dwell_time", 0.5f);
        SaveGame.Save("coolime_flag", true);
        SaveGame.Save("cooltime_time", 0.7f);
        bmo.OnPointerEnter(null);
        StandIn.Seconds(0.52f);
        Assert.Equal((2, false), (clicks[0], card.interactable));
        StandIn.Seconds(0.75f);
        Assert.Equal((2, true), (clicks[0], card.interactable));

        // With the cool time off, the third click leaves the card locked while the gaze stays, and
        // the text reads 連続入力無効中; within 1.6 s after exit it is empty.
        SaveGame.Save("coolime_flag", false);
        StandIn.Seconds(0.3f);
        Assert.Equal((3, false), (clicks[0], card.interactable));
        StandIn.Seconds(0.5f);
        Assert.Equal((3, "連続入力無効中"), (clicks[0], tmp.text));
        bmo.OnPointerExit(null);
        StandIn.Seconds(1.6f);
        Assert.Equal("", tmp.text);
    }

    [Fact]
    public void A_running_timer_blocks_gaze_on_the_local_board_and_its_end_reopens_the_card()
    {
        Load(3);
        var (card, _, bmo, clicks) = Card();
        // The flag is static, so finally clears it even when an assert fails, keeping it out of
        // later tests.
        GroupSessionLocal.GroupSeccionLocal_TimerFlag = true;
        try
        {
            bmo.OnPointerEnter(null);
            StandIn.Seconds(3f);
            Assert.Equal(0, clicks[0]);
        }
        finally { GroupSessionLocal.GroupSeccionLocal_TimerFlag = false; }
        // With the card locked, setting timer_flag is what the next tick answers by making it
        // interactable again.
        card.interactable = false;
        bmo.timer_flag = true;
        StandIn.Tick();
        Assert.True(card.interactable);
    }

    [Fact]
    public void An_online_mix_card_shows_and_clears_its_gaze_path_and_time()
    {
        Load(1);
        var px = Scene.Ui<TextMeshProUGUI>("px");
        // The manager is added disabled; px_time_tmp is only given to it, so the text changes
        // below reach px through it.
        var (_, _, bmo, _) = Card(g => Scene.Add<Mix_LocalPortPanel_Manager>(g, ("px_time_tmp", px)).enabled = false);
        bmo.MyGazeData_First();
        // With no gaze between First and Stop the path is zero, shown as "0 px" and seconds to one
        // decimal.
        Assert.Equal(Vector2.zero, bmo.MyGazeData_Stop(1));
        Assert.Equal("0 px\n0.0 s", px.text);
        bmo.MyGazeData_Reset(1);
        Assert.Equal(("", false), (px.text, px.enabled));
    }

    [Fact]
    public void Gaze_measurement_counts_down_records_the_CSV_and_shows_the_heat_map_then_resets()
    {
        // YOUR_RECORD is read relative to the working directory below, so it is moved to
        // Scene.Dir.
        Environment.CurrentDirectory = Scene.Dir;
        Data();
        try
        {
            Load(3);
            var board = IdleBoard();
            var px = Scene.Ui<TextMeshProUGUI>("px");
            var setting = new GameObject("setting"); setting.SetActive(false); setting.AddComponent<PanelSetting_OnEnableCheck>();
            var (card, _, bmo, _) = Card(g => Scene.Add<LocalPortPanel_Manager>(g, ("px_time_tmp", px), ("movereset_button", Scene.Ui<Button>("reset").gameObject), ("setting_buttons", setting)).enabled = false);
            // The board's auto-property backing field is set by reflection to list the one card,
            // which appears as "No.1" in the CSV.
            Scene.Set(board, "<panel_objs>k__BackingField", new System.Collections.Generic.List<GameObject> { card.gameObject });
            new GameObject("Main Camera").AddComponent<Camera>();
            var hm = Scene.Ui<Image>("hm"); var line = Scene.Ui<Image>("line");
            hm.gameObject.SetActive(false); line.gameObject.SetActive(false);
            // Both result images start hidden; the finished measurement must show them.
            var gv = Scene.Make<GazeView>(("hm_canvas", hm.gameObject), ("line_canvas", line.gameObject));
            var control = Scene.Ui<Image>("control", Scene.Ui<Image>("controls").transform);
            var timer = Scene.Ui<TextMeshProUGUI>("timer");
            var countdown = Scene.Ui<TextMeshProUGUI>("count", Scene.Ui<Image>("countdown").transform);
            var sprites = new[] { new Sprite(), new Sprite(), new Sprite() };
            var gm = Scene.Make<GazeManager>(("gazecontrol_sprites", sprites), ("gazecontrol_image", control), ("timer_text", timer), ("countdownpanel_obj", countdown.transform.parent.gameObject));
            // About 1.1 s after start one PNG is expected in YOUR_RECORD already, before any
            // measuring.
            StandIn.Seconds(1.1f);
            Assert.Single(Directory.GetFiles("YOUR_RECORD", "*.png"));

            // The first press starts a countdown; 1 s later it shows "2" and the control shows
            // sprites[1].
            gm.GazeControlButton();
            StandIn.Seconds(1f);
            gm.GazeControlButton(false); // カウントダウン中は止めない
            Assert.Equal((true, "2", sprites[1]), (countdown.transform.parent.gameObject.activeSelf, countdown.text, control.sprite));
            Assert.True(StandIn.RunUntil(() => !countdown.transform.parent.gameObject.activeSelf));
            StandIn.Tick();
            bmo.OnPointerEnter(null);
            // Samples half a second apart: each step between (100,100) and (103,104) is 5 px by
            // the 3-4-5 triangle, so the path is 10 px over 1.5 s, logged at 0.500, 1.000 and
            // 1.500 with a count of 3.
            foreach (var p in new[] { (100, 100), (103, 104), (100, 100) }) { StandIn.mousePosition = new Vector3(p.Item1, p.Item2); StandIn.Tick(0.5f); }
            Assert.Equal("2s", timer.text);
            // Stopping after the countdown puts 10 px and 1.5 s on the card at once; the images
            // may take up to 20 s more.
            gm.GazeControlButton(false);
            Assert.Equal("10 px\n1.5 s", px.text);
            Assert.True(StandIn.RunUntil(() => hm.gameObject.activeSelf && line.gameObject.activeSelf, 20000));
            var csv = File.ReadAllLines(Directory.GetFiles("YOUR_RECORD", "*.csv").Single());
            // Skip(2) leaves the first two CSV lines unchecked; the 1920 by 1080 screen is also
            // the width expected of the heat map texture.
            Assert.Equal(new[] { "#CreateCard,No.1 px,No.1 time", "1,10,1.5", "#Screen_X,Screen_Y,GazeDataCount", "1920,1080,3", "#GameTime,Gaze_X,Gaze_Y", "0.500,100,100", "1.000,103,104", "1.500,100,100" }, csv.Skip(2));
            Assert.Equal(1920, hm.sprite.texture.width);
            Assert.Single(Directory.GetFiles("YOUR_RECORD", "*_SS_HM.png"));
            Assert.Equal(sprites[2], control.sprite);

            // A press after the result resets: sprites 0, 1 and 2 are thus seen for idle,
            // countdown and result.
            gm.GazeControlButton();
            Assert.Equal((false, false, "0s", "", sprites[0]), (hm.gameObject.activeSelf, line.gameObject.activeSelf, timer.text, px.text, control.sprite));
        }
        finally { Environment.CurrentDirectory = Home; GazeManager.gazecontrol_process = 0; }
    }

    [Fact]
    public void The_measure_button_is_hidden_outside_the_local_board()
    {
        // Scenes 0 and 2 are not the local board, so the parent of the control image must be
        // hidden, without any exception though no other fields are set.
        foreach (var scene in new[] { 0, 2 })
        {
            Scene.Reset();
            Load(scene);
            var control = Scene.Ui<Image>("control", Scene.Ui<Image>("controls").transform);
            Scene.Make<GazeManager>(("gazecontrol_image", control));
            StandIn.Tick();
            Assert.False(control.transform.parent.gameObject.activeSelf);
            Assert.Empty(StandIn.exceptions);
        }
    }

    [Fact]
    public void The_gaze_pointer_draws_a_trace_that_ages_away_and_G_turns_it_off()
    {
        // Trace on, segments living 1 s, 4 px wide and blue; after 0.6 s the cover is hidden and
        // the segment prefab has the blue.
        OptionManager.GazeTrace_Flag = true;
        OptionManager.GazeTrace_Time = 1f;
        OptionManager.GazeTrace_Width = 4f;
        OptionManager.GazeTrace_Color = Color.blue;
        var canvas = new GameObject("trace");
        var seg = StandIn.Prefab(Scene.Ui<Image>("seg").gameObject);
        var pointer = new GameObject("pointer"); pointer.AddComponent<SpriteRenderer>();
        var cover = Scene.Ui<Image>("cover").gameObject;
        var gllc = Scene.Make<GazeLinkLine_Create>(("gazeLinkLineCanvas_Transform", canvas.transform), ("gazeLinkLine_Obj", seg), ("gazePointer_Obj", StandIn.Prefab(pointer)),
            ("gazeTrace_Toggle", Scene.Ui<Toggle>("toggle")), ("gazeTraceValueChangeCover_Obj", cover));
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var dot = new GameObject("dot");
        Scene.Make<GazePointObjControler>(("controlTarget_Obj", dot));
        StandIn.Seconds(0.6f);
        Assert.Equal((false, Color.blue), (cover.activeSelf, seg.GetComponent<Image>().color));

        // From (0,0) to (30,40) is 50 px by the 3-4-5 triangle, so one segment 50 long and 4 wide
        // is centred at the midpoint (15,20), and the dot follows at z 10.
        StandIn.mousePosition = new Vector3(0, 0);
        StandIn.Tick();
        StandIn.mousePosition = new Vector3(30, 40);
        StandIn.Frames(4);
        // Only one child may have a positive length; children from frames without movement have
        // width 0.
        var first = canvas.transform.Cast<Transform>().Single(t => ((RectTransform)t).sizeDelta.x > 0);
        Assert.Equal((new Vector2(50, 4), new Vector3(15, 20, 0), new Vector3(30, 40, 10)), (((RectTransform)first).sizeDelta, first.position, dot.transform.position));
        // Past its 1 s life the segment is destroyed, which Unity's == null reports, while later
        // ones are still there.
        StandIn.Seconds(1.6f);
        Assert.True(first == null);
        Assert.NotEqual(0, canvas.transform.childCount);

        // The first reset turns the trace off, clears the canvas and saves 0; the second turns it
        // on and saves 1.
        gllc.gazeLinkLineBoolReset();
        StandIn.Tick();
        Assert.Equal((0, 0), (canvas.transform.childCount, SaveGame.Load<int>("gazeTraceEnable_Key")));
        gllc.gazeLinkLineBoolReset();
        Assert.Equal(1, SaveGame.Load<int>("gazeTraceEnable_Key"));
    }

    [Fact]
    public void A_dragged_card_over_a_slot_of_any_mix_card_lights_the_slot_and_takes_its_size()
    {
        // Each slot has a disabled "light" Image child, which GetComponentsInChildren<Image>()[1]
        // reads later, a BoxCollider2D and a 0.5 scale for the card to take.
        Image Slot(float x, float y)
        {
            var slot = Scene.Ui<Image>("slot");
            Scene.Ui<Image>("light", slot.transform).enabled = false;
            slot.gameObject.AddComponent<BoxCollider2D>();
            slot.transform.position = new Vector3(x, y);
            slot.transform.localScale = new Vector3(0.5f, 0.5f, 1);
            return slot;
        }
        var card = Scene.Ui<BoxCollider2D>("card");
        var dmb = Scene.Add<DragMoveButton>(card.gameObject, ("target_tf", card.transform), ("action_tf", card.transform));
        var bc = Scene.Add<ButtonConbine>(card.gameObject, ("DMB", dmb));
        StandIn.Tick();
        // Two groups of four slots at x 0, 200, 400 and 600, one at y 0 and one at y 1000.
        var mixes = new[] { 0, 1000 }.Select(y => Enumerable.Range(0, 4).Select(i => Slot(i * 200, y)).ToList()).ToList();
        foreach (var m in mixes)
        {
            // Both groups go under index 1, and a slot in the first group is still expected to
            // light, so the second call must not drop the first.
            bc.OverlapTarget_Set(1, m.Select(i => (RectTransform)i.transform).ToList());
            bc.OverlapTargetCollider_Set(1, m.Select(i => (Collider2D)i.GetComponent<BoxCollider2D>()).ToList());
        }
        dmb.OnBeginDrag(null);
        card.transform.position = new Vector3(400, 0);
        StandIn.Seconds(1.1f);
        Assert.Equal(new[] { false, false, true, false, false, false, false, false }, mixes.SelectMany(m => m.Select(i => i.GetComponentsInChildren<Image>()[1].enabled)));
        Assert.Equal(new Vector3(0.5f, 0.5f, 1), card.transform.localScale);
    }

    [Fact]
    public void A_gaze_trace_dropdown_item_shows_its_colour()
    {
        // Only the name, with its index 3 and the label マゼンタ, is given; the swatch child must come
        // out magenta (1, 0, 1).
        var item = Scene.Ui<Image>("Item 3: マゼンタ");
        var swatch = Scene.Ui<Image>("swatch", item.transform);
        Scene.Add<GazeTraceDropdownITem>(item.gameObject);
        StandIn.Tick();
        Assert.Equal(new Color(1, 0, 1), swatch.color);
    }
}
