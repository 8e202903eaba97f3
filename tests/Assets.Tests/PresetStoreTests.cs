/*
 * Exercises the XMLManager preset storage and the XML_Profile_Manager settings through their
 * coroutine APIs, draining each enumerator with Last to get its final yielded value. Each preset
 * test first deletes the file of a card count that only it uses (91 to 94), so earlier runs leave
 * nothing behind. The local and online flags select separate stores. Test parallelism is disabled
 * for the assembly because every test shares files under ./YOUR_RESOURCES/XML, relative to the
 * working folder.
 */
using System.Collections.Generic;
using System.IO;
using WeltalixClass;
using Xunit;
using static XMLManager;
using static Scene;

// プリセットの保存 (XMLManager) とユーザー設定 (XML_Profile_Manager)
public class PresetStoreTests
{
    /// <summary>
    /// Runs NextXMLRead to its end and casts the last yielded value. Preset and count are passed as
    /// strings, and local picks the local or online copy.
    /// </summary>
    static PanelSettingInfo Read(string preset, string count, bool local) => (PanelSettingInfo)Last(NextXMLRead(preset, count, local));
    /// <summary>
    /// Deleting the per-count file makes the next read start from defaults. File.Delete does
    /// nothing when the file is absent, so a first run does not fail.
    /// </summary>
    static void Fresh(int count) => File.Delete("./YOUR_RESOURCES/XML/Preset_" + count + ".xml");

    [Fact]
    public void Preset_is_kept_per_card_count_with_local_and_online_apart()
    {
        // Both counts are cleared so that count 92 can show that a write to 91 stays with 91.
        Fresh(91); Fresh(92);
        var psi = Read("2", "91", true);
        // A fresh read gives defaults: the count echoed back, empty image slots, scale "2" and
        // reject flag "False".
        Assert.Equal(("91", null, "2", "False"), (psi.CreatePanelNumber, psi.ImageName[7], psi.ScaleNumber[0], psi.ParticleRejectFlag[0]));
        psi.ImageName[0] = "a.png";
        psi.MoveNumber_X[1] = "12.5";
        // Last runs the write coroutine to completion. Without it the enumerator never advances
        // and nothing is written.
        Last(NextXMLWrite("2", psi, "91", true));
        var back = Read("2", "91", true);
        Assert.Equal(("a.png", "12.5", null), (back.ImageName[0], back.MoveNumber_X[1], back.ImageName[1]));
        // Same preset and count, but the online flag reads a separate store, which is still empty.
        Assert.Null(Read("2", "91", false).ImageName[0]);
        Assert.Null(Read("2", "92", true).ImageName[0]);
    }

    [Fact]
    public void Preset_names_are_ten_and_a_rename_is_kept()
    {
        Fresh(91);
        // Default names are numbered from 1, so index 9 holds the tenth name.
        var names = (List<string>)Last(NextXML_PreSetNameRead_First("91", true));
        Assert.Equal(10, names.Count);
        Assert.Equal("プリセット10", names[9]);
        // The rename takes the 1-based preset number "3", lands at list index 2, and the write
        // yields the new name.
        Assert.Equal("朝の会", Last(NextXML_PreSetNameWrite("3", "朝の会", "91", true)));
        Assert.Equal("朝の会", ((List<string>)Last(NextXML_PreSetNameRead_First("91", true)))[2]);
        // The online list for the same count keeps its default name.
        Assert.Equal("プリセット3", ((List<string>)Last(NextXML_PreSetNameRead_First("91", false)))[2]);
    }

    [Fact]
    public void Exchange_swaps_the_whole_presets_of_the_current_count()
    {
        Fresh(93);
        // XML_Copy_Exchange takes no count, so the current count is set through
        // TitleManager.createnumber before the swap.
        TitleManager.createnumber = 93;
        var psi = Read("1", "93", true);
        psi.ImageName[0] = "one.png";
        Last(NextXMLWrite("1", psi, "93", true));
        Last(NextXML_PreSetNameWrite("1", "A", "93", true));
        XML_BackGround_Write(1, 93, "黒");
        XML_MixCard_AddWrite(1, 93, 1, new MixCardSetting());
        // Swapping presets 1 and 3 moves image, name, background and mix cards together. Preset 3
        // was empty, so preset 1 ends with defaults.
        Last(XML_Copy_Exchange("1", "3", true));
        Assert.Equal(("one.png", "黒", 1), (Read("3", "93", true).ImageName[0], XML_BackGround_Read(3, 93), XML_MixCard_Read(3, 93).Length));
        var names = (List<string>)Last(NextXML_PreSetNameRead_First("93", true));
        Assert.Equal(("A", "プリセット3"), (names[2], names[0]));
        Assert.Equal((null, "デフォルト", 0), (Read("1", "93", true).ImageName[0], XML_BackGround_Read(1, 93), XML_MixCard_Read(1, 93).Length));
    }

    [Fact]
    public void Mix_cards_get_free_pins_and_are_rewritten_and_removed_by_pin()
    {
        Fresh(94);
        // AddWrite fills in the card's Pin_Number. The second card gets 2 because pin 1 is taken.
        XML_MixCard_AddWrite(11, 94, 1, new MixCardSetting());
        var second = new MixCardSetting();
        XML_MixCard_AddWrite(11, 94, 1, second);
        Assert.Equal(2, second.Pin_Number);
        second.FourNumber[0] = "4";
        second.FourImageName[0] = "..\\YOUR_RESOURCES\\a.png";
        // The rewrite addresses the card by pin 2, not by list position.
        XML_MixCard_Write(11, 94, 2, second);
        XML_MixCard_Remove(11, 94, 1);
        var cards = XML_MixCard_Read(11, 94);
        // After pin 1 is removed, the remaining card keeps pin 2 and is not renumbered. An
        // untouched FourNumber slot reads back "9", and an untouched image slot reads back the
        // string "null".
        Assert.Equal((1, 2, "4", "9"), (cards.Length, cards[0].Pin_Number, cards[0].FourNumber[0], cards[0].FourNumber[1]));
        Assert.Equal(("..\\YOUR_RESOURCES\\a.png", "null"), (cards[0].FourImageName[0], cards[0].FourImageName[3]));
        // Preset 1 of the same count has no cards, which shows that cards are kept per preset.
        Assert.Empty(XML_MixCard_Read(1, 94));
    }

    [Fact]
    public void Profile_and_shot_time_values_are_kept_with_defaults_until_saved()
    {
        // With no profile file, Load returns the default it is given and the shot time reads "3".
        File.Delete("./YOUR_RESOURCES/XML/Profile.xml");
        Assert.Equal((2, true, "3"), (XML_Profile_Manager.Load("cursor_size", 2), XML_Profile_Manager.Load("絵カード", true), XML_ShotTime_Read(99)));
        XML_Profile_Manager.Save("cursor_size", 4);
        XML_Profile_Manager.Save("絵カード", false);
        XML_ShotTime_Write(99, "2.5");
        // Saved values now win over the defaults passed to Load.
        Assert.Equal((4, false, "2.5"), (XML_Profile_Manager.Load("cursor_size", 2), XML_Profile_Manager.Load("絵カード", true), XML_ShotTime_Read(99)));
    }
}
