/*
 * Each test builds only the objects that one small UI script needs with the Scene helpers, drives
 * time with StandIn.Tick or Seconds, and checks positions, sprites, colours or flags. The
 * constructor resets Scene so every test starts with fresh data paths and StandIn state.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// 小さな UI スクリプト: 1 ジョブ 1 テスト、続けて分岐
public class SmallUiTests
{
    public SmallUiTests() => Scene.Reset();

    [Fact]
    public void CloseObject_slides_the_panel_open_and_back_with_the_arrow_sprite()
    {
        var panel = Scene.Ui<Image>("panel");
        var sprites = Scene.Sprites(4);
        var co = Scene.Add<CloseObject>(panel.gameObject, ("rt", panel.transform), ("image", panel), ("sprite", sprites));
        // The same argument toggles the panel. The first call slides it from 0 to 300 and shows
        // sprite 2, the second slides it back to 0 with sprite 3, and 0.6 s is enough for the
        // motion to finish.
        co.ObjectMove("x:-300");
        StandIn.Seconds(0.6f);
        Assert.Equal(300f, panel.transform.localPosition.x, 3);
        Assert.Same(sprites[2], panel.sprite);
        co.ObjectMove("x:-300");
        StandIn.Seconds(0.6f);
        Assert.Equal(0f, panel.transform.localPosition.x, 3);
        Assert.Same(sprites[3], panel.sprite);
        co.ObjectMove("y:-100"); // 縦も同じ時間で全行程
        StandIn.Seconds(0.6f);
        Assert.Equal(100f, panel.transform.localPosition.y, 3);
        Assert.Same(sprites[0], panel.sprite);
    }

    [Fact]
    public void GroupSessionSceneSetting_flips_the_group_at_start_and_on_each_press()
    {
        var objs = new[] { new GameObject("a"), new GameObject("b") };
        var image = Scene.Ui<Image>("button");
        var se = new GameObject("se").AddComponent<AudioSource>();
        // A clip is set so that the one-shot played on a press can be checked with lastOneShot.
        se.clip = AudioClip.Create("se", 10, 1, 10, false);
        var s = Scene.Make<GroupSessionSceneSetting>(("option_se", se), ("sceneobject", objs), ("image", image));
        // The tick runs Start, which hides the group and dims the button to grey 0.3. One press
        // then shows the group, tints the button and plays the clip.
        StandIn.Tick();
        Assert.All(objs, o => Assert.False(o.activeSelf));
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f), image.color);
        s.ObjectSetActive();
        Assert.All(objs, o => Assert.True(o.activeSelf));
        Assert.Equal(new Color(210.0f / 255, 1, 230.0f / 255), image.color);
        Assert.Same(se.clip, se.lastOneShot);
    }

    [Fact]
    public void CreateDialog_fills_the_dialog_prefab_and_its_button_quits_and_closes_it()
    {
        var root = new GameObject("Dialog_Canvas");
        root.SetActive(false);
        Scene.Ui<TextMeshProUGUI>("title", root.transform);
        Scene.Ui<TextMeshProUGUI>("body", root.transform);
        foreach (var n in new[] { "no", "yes" }) Scene.Ui<TextMeshProUGUI>("label", Scene.Ui<Button>(n, root.transform).transform);
        // The root stays inactive while it is built. StandIn.Prefab registers it under the name
        // whose "(Clone)" the test finds below.
        StandIn.Prefab(root, "Dialog_Canvas");

        // With a null third argument the "no" label stays empty and its button is hidden. The
        // other button requests quit and destroys the dialog after a tick.
        CreateDialog.CreateDialog_Method("題", "本文", null, "OK");
        var dialog = GameObject.Find("Dialog_Canvas(Clone)");
        var texts = dialog.GetComponentsInChildren<TextMeshProUGUI>(true);
        Assert.Equal(new[] { "題", "本文", "", "OK" }, texts.Select(t => t.text));
        Assert.False(dialog.transform.Find("no").gameObject.activeSelf);
        dialog.transform.Find("yes").GetComponent<Button>().onClick.Invoke();
        StandIn.Tick();
        Assert.True(StandIn.quitRequested);
        // A destroyed Unity object compares equal to null only through its == operator, so
        // Assert.Null would fail here.
        Assert.True(dialog == null);
    }

    [Fact]
    public void ButtonIntraction_spins_the_target_once_and_restores_its_rotation()
    {
        var target = new GameObject("target");
        target.transform.localRotation = Quaternion.Euler(30, 0, 0); // 傾きは回転中も保つ
        var bi = Scene.Make<ButtonIntraction>(("_gameObject", target));
        bi.StartCoroutine(bi.RotateIntraction());
        StandIn.Seconds(0.75f);
        // At 0.75 s the spin is near halfway, with z between 150 and 210. After 1.55 s in total,
        // the rotation is restored exactly.
        Assert.InRange(target.transform.localEulerAngles.z, 150f, 210f);
        Assert.Equal(30f, target.transform.localEulerAngles.x, 3);
        StandIn.Seconds(0.8f);
        Assert.Equal(Quaternion.Euler(30, 0, 0), target.transform.localRotation);
    }

    [Fact]
    public void RaycastMask_hits_only_opaque_texels_and_drops_itself_on_an_unreadable_texture()
    {
        var tex = new Texture2D(2, 1);
        // Only texel 1 is set to white. The point 0.5 lands on it and -0.5 lands on the other
        // texel.
        tex.SetPixel(1, 0, Color.white);
        var image = Scene.Ui<Image>("circle");
        ((RectTransform)image.transform).sizeDelta = new Vector2(2, 1);
        image.sprite = Sprite.Create(tex, new Rect(0, 0, 2, 1), Vector2.zero);
        image.gameObject.AddComponent<circle_raycast>(); // 丸いボタンに付けると、目覚めたときにマスクを付ける
        var mask = image.GetComponent<circle_raycast.RaycastMask>();
        StandIn.Tick();
        Assert.True(mask.IsRaycastLocationValid(new Vector2(0.5f, 0), null));
        Assert.False(mask.IsRaycastLocationValid(new Vector2(-0.5f, 0), null));
        // Apply with true makes the texture unreadable. The next check then fails, and after a
        // tick the mask has removed itself.
        tex.Apply(false, true);
        Assert.False(mask.IsRaycastLocationValid(new Vector2(0.5f, 0), null));
        StandIn.Tick();
        Assert.True(mask == null);
    }
}
