/*
 * Checks three separate pieces: Calc_Class writing heat map, line and plot images for a few gaze
 * points, WordExchangeManager turning romaji into hiragana, and LoadingScene going back to build
 * index 0.
 */
using System.Drawing;
using System.IO;
using HeatMap_Calc;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Color = System.Drawing.Color;

// 視線の画像 (Calc_Class), ローマ字→ひらがな, タイトルへ戻る
public class GazeAndWordTests
{
    [Fact]
    public void Gaze_images_are_written_as_GazeView_asks_with_screen_y_upward()
    {
        var dir = Path.Combine(Path.GetTempPath(), "eyemot-hm") + "/";
        // x, y pairs on a 100 by 80 screen with (10,10) given twice; y counts upward, so (10,10)
        // lands on image row 80 − 1 − 10 = 69 and (80,60) on row 19, and the (0,0) pair must leave
        // no dot at row 79.
        int[,] pos = { { 10, 10 }, { 10, 10 }, { 80, 60 }, { 0, 0 } };
        var calc = new Calc_Class();
        foreach (var (hm, line, plot) in new[] { (true, false, false), (false, true, false), (false, false, true) })
            calc.Calc(pos, new[] { 100, 80 }, 3, 30, hm, line, plot, "d", dir);
        using (var heat = new Bitmap(dir + "d_HM.png"))
        using (var path = new Bitmap(dir + "d_Line.png"))
        using (var dots = new Bitmap(dir + "d_Plot.png"))
        {
            Assert.Equal((100, 80), (heat.Width, heat.Height));
            // The doubled point should come out hotter, red and more opaque, than the single one,
            // which should be green.
            Color hot = heat.GetPixel(10, 69), cool = heat.GetPixel(80, 19);
            Assert.True(hot.R > 200 && hot.G < 50 && cool.G > 200 && hot.A > cool.A, hot + " " + cool);
            // A pixel far from every point stays fully transparent.
            Assert.Equal(0, heat.GetPixel(50, 5).A);
            // (45,44) lies on the line from (10,69) to (80,19): at x 45, y = 69 − 35 × 50 / 70 =
            // 44; (45,60) is well off it.
            Assert.NotEqual(0, path.GetPixel(45, 44).A);
            Assert.Equal(0, path.GetPixel(45, 60).A);
            Assert.Equal((true, false), (dots.GetPixel(80, 19).A > 0, dots.GetPixel(0, 79).A > 0));
        }
    }

    [Fact]
    public void Romaji_becomes_hiragana_with_small_kana_sokuon_n_and_marks()
    {
        string h(string s) => WordExchangeManager.Exchange_EnglishToHiragana(s);
        // The cases cover upper case, 。 for a full stop, both "nn" and "n" before a consonant
        // giving ん, doubled consonants and "tch" giving っ, "-" giving ー, and letters that make no
        // kana, q and 1, passing through.
        Assert.Equal("きょうはいいてんきですね。", h("KyouhaIitenkidesune."));
        Assert.Equal("こんにちは こんにちは しんぶん かんな", h("konnichiha konnnichiha shinbunn kanna"));
        Assert.Equal("きって ちゃ じゅーす ふぁいる つくえ を", h("kitte cha ju-su fairu tsukue wo"));
        Assert.Equal("あq1", h("aq1"));
        Assert.Equal("まっちゃ じゅうす", h("matcha jyuusu"));
    }

    [Fact]
    public void Loading_scene_goes_back_to_the_title_scene()
    {
        Scene.Reset();
        Scene.Load(2);
        // Starting in scene 2, one tick after LoadTitleScene the active scene must be build index
        // 0.
        new GameObject("loading").AddComponent<LoadingScene>().LoadTitleScene();
        StandIn.Tick();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }
}
