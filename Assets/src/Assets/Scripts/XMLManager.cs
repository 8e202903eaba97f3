/*
 * Stores presets in one XML file per card-count number, Preset_<n>.xml, each holding a list of
 * PresetData ordered by Key. Public methods turn a preset number into a key: 1..10 for local,
 * 11..20 for online. They then either read the whole file or edit it and save it back. Get creates
 * any missing preset with default values, so reads never return null, but a preset created only by
 * a read is not written until an edit or XML_FieldSetting_First. The coroutine methods do their
 * work on the first MoveNext and yield a single result.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

// プリセット(カード設定・プリセット名・背景・ミックスカード)をカード枚数ごとのXMLに保存する
// ローカルはプリセット1～10、オンラインは11～20 として同じファイルに入れる
public static class XMLManager
{
    /// <summary>
    /// The path is relative to the process's working directory.
    /// </summary>
    private const string XML_DIR = "./YOUR_RESOURCES/XML/";
    private const int PRESET_COUNT = 10;
    private const int PIN_COUNT = 8;

    public class PanelSettingInfo
    {
        public string CreatePanelNumber { get; set; }
        public string[] ImageName { get; set; }
        public string[] WorkNumber { get; set; }
        public string[] ScaleNumber { get; set; }
        public string[] RotateNumber { get; set; }
        public string[] OpacityNumber { get; set; }
        public string[] ParticleNumber { get; set; }
        public string[] ParticleRejectFlag { get; set; }
        public string[] MoveNumber_X { get; set; }
        public string[] MoveNumber_Y { get; set; }
    }

    // ミックスカード: 4つの窓(空きは画像"null"・番号9)
    public class MixCardSetting
    {
        public int Pin_Number { get; set; }
        public string ImageName { get; set; } = "ミックスカード";
        public string[] FourImageName { get; set; } = { "null", "null", "null", "null" };
        public string[] FourNumber { get; set; } = { "9", "9", "9", "9" };
        public int ScaleNumber { get; set; } = 2;
        public int OpacityNumber { get; set; }
        public int IntractionNumber { get; set; }
        public bool IntractionReject_Flag { get; set; }
        public float MoveNumber_X { get; set; }
        public float MoveNumber_Y { get; set; }
    }

    public class PresetData
    {
        public int Key;
        public string Name;
        public string BackGround = "デフォルト";
        public PanelSettingInfo PanelSetting;
        public List<MixCardSetting> MixCard = new List<MixCardSetting>();
    }

    /// <summary>
    /// XmlSerializer writes public fields and public get/set properties, so PresetData's fields and
    /// the properties of both settings classes all go into the file.
    /// </summary>
    static readonly XmlSerializer serializer = new XmlSerializer(typeof(List<PresetData>));

    /// <summary>
    /// createNo is an object, so the int 3 and the string "3" both map to Preset_3.xml.
    /// </summary>
    static string XML_Path(object createNo) => XML_DIR + "Preset_" + createNo + ".xml";

    static List<PresetData> Load(object createNo)
    {
        // A missing file reads as an empty list, which Get then fills on demand.
        if (!File.Exists(XML_Path(createNo))) return new List<PresetData>();
        using (var fs = File.OpenRead(XML_Path(createNo))) return (List<PresetData>)serializer.Deserialize(fs);
    }

    static void Save(object createNo, List<PresetData> list)
    {
        Directory.CreateDirectory(XML_DIR);
        // Saving sorted by Key keeps the file in preset order even after appends or key swaps.
        using (var fs = File.Create(XML_Path(createNo))) serializer.Serialize(fs, list.OrderBy(p => p.Key).ToList());
    }

    /// <summary>
    /// Preset "3" is key 3 locally and key 13 online; a presetNo that is not a number throws
    /// FormatException.
    /// </summary>
    static int Key(string presetNo, bool local) => int.Parse(presetNo) + (local ? 0 : PRESET_COUNT);

    // 無ければ初期値のプリセットを作る
    static PresetData Get(List<PresetData> list, int key, object createNo)
    {
        var p = list.Find(x => x.Key == key);
        if (p != null) return p;
        string[] fill(string v) => Enumerable.Repeat(v, PIN_COUNT).ToArray();
        // Default names count within each half: key 13 gives (13-1)%10+1 = 3, so the name ends in
        // 3. ImageName starts as eight nulls.
        list.Add(p = new PresetData
        {
            Key = key,
            Name = "プリセット" + ((key - 1) % PRESET_COUNT + 1),
            PanelSetting = new PanelSettingInfo
            {
                CreatePanelNumber = createNo.ToString(), ImageName = new string[PIN_COUNT], WorkNumber = fill("0"), ScaleNumber = fill("2"),
                RotateNumber = fill("0"), OpacityNumber = fill("0"), ParticleNumber = fill("0"), ParticleRejectFlag = fill("False"),
                MoveNumber_X = fill("0"), MoveNumber_Y = fill("0")
            }
        });
        return p;
    }

    /// <summary>
    /// A missing preset is created in memory only, not saved.
    /// </summary>
    static PresetData Read(object createNo, int key) => Get(Load(createNo), key, createNo);

    // プリセットを読んで変え、ファイルへ書き戻す
    static void Edit(object createNo, int key, System.Action<PresetData> change)
    {
        var list = Load(createNo);
        // Get may add the preset to the list before change runs, so the save writes both the new
        // preset and the edit.
        change(Get(list, key, createNo));
        Save(createNo, list);
    }

    public static IEnumerator NextXMLWrite(string presetNo, PanelSettingInfo psi, string createNo, bool local)
    {
        // The whole PanelSetting is replaced by psi, so its arrays are stored as given rather than
        // merged.
        Edit(createNo, Key(presetNo, local), p => p.PanelSetting = psi);
        // The file is written before this first yield, so the caller must advance the enumerator
        // once for the write to happen.
        yield return "XML書き込み: " + XML_Path(createNo) + " プリセット" + presetNo;
    }

    public static IEnumerator NextXMLRead(string presetNo, string createNo, bool local)
    {
        yield return Read(createNo, Key(presetNo, local)).PanelSetting;
    }

    public static IEnumerator NextXML_PreSetNameRead_First(string createNo, bool local)
    {
        var list = Load(createNo);
        // Always returns ten names, one per preset number. Missing presets get default names but
        // are not saved.
        yield return Enumerable.Range(1, PRESET_COUNT).Select(n => Get(list, Key(n.ToString(), local), createNo).Name).ToList();
    }

    public static IEnumerator NextXML_PreSetNameWrite(string presetNo, string newName, string createNo, bool local)
    {
        Edit(createNo, Key(presetNo, local), p => p.Name = newName);
        yield return newName;
    }

    // このカード枚数の全プリセットをファイルに用意する
    public static IEnumerator XML_FieldSetting_First(int presetNo, int createNo)
    {
        var list = Load(createNo);
        // Creates both the local keys 1..10 and the online keys 11..20 in the same file.
        for (int key = 1; key <= PRESET_COUNT * 2; key++) Get(list, key, createNo);
        Save(createNo, list);
        yield return XML_Path(createNo);
    }

    // 2つのプリセットを丸ごと入れ替える(カード枚数は今のモードのもの)
    public static IEnumerator XML_Copy_Exchange(string presetA, string presetB, bool local)
    {
        // Online index 0 or 1 maps to file number 3 or 5, the same files that local createnumber 3
        // and 5 use, so online keys 11..20 sit beside local keys 1..10. Any other online index
        // throws.
        object createNo = local ? TitleManager.createnumber : new[] { 3, 5 }[TitleManager.createnumber_online];
        var list = Load(createNo);
        var a = Get(list, Key(presetA, local), createNo);
        var b = Get(list, Key(presetB, local), createNo);
        (a.Key, b.Key) = (b.Key, a.Key);
        // Swapping the Keys exchanges the two presets whole, and the sorted save moves each into
        // the other's place.
        Save(createNo, list);
        yield return a.Name + " <-> " + b.Name;
    }

    // カスタムタイマーの秒数
    public static string XML_ShotTime_Read(int key) => WeltalixClass.XML_Profile_Manager.Load("ShotTime_" + key, "3");

    /// <summary>
    /// Shot times are stored in Profile.xml under ShotTime_&lt;key&gt;, and reads give "3" while
    /// the key is unset.
    /// </summary>
    public static void XML_ShotTime_Write(int key, string value) => WeltalixClass.XML_Profile_Manager.Save("ShotTime_" + key, value);

    /// <summary>
    /// presetKey here is the stored key itself, with online already offset by 10, unlike the
    /// presetNo methods that go through Key.
    /// </summary>
    public static string XML_BackGround_Read(int presetKey, int createNo) => Read(createNo, presetKey).BackGround;

    public static void XML_BackGround_Write(int presetKey, int createNo, string name)
        => Edit(createNo, presetKey, p => p.BackGround = name);

    // 番号が使用中なら空いている次の番号にする
    public static void XML_MixCard_AddWrite(int presetKey, int createNo, int pin, MixCardSetting mcs)
        => Edit(createNo, presetKey, p =>
        {
            // A pin already in use becomes one more than the highest pin present: with pins 0, 1
            // and 4 in use, asking for 1 gives 5. The pin that is used is written into mcs.
            mcs.Pin_Number = p.MixCard.Any(c => c.Pin_Number == pin) ? p.MixCard.Max(c => c.Pin_Number) + 1 : pin;
            p.MixCard.Add(mcs);
        });

    public static void XML_MixCard_Write(int presetKey, int createNo, int pin, MixCardSetting mcs)
        => Edit(createNo, presetKey, p =>
        {
            int i = p.MixCard.FindIndex(c => c.Pin_Number == pin);
            // Replaces the first card with this pin, or appends the card if there is none.
            if (i < 0) p.MixCard.Add(mcs); else p.MixCard[i] = mcs;
        });

    /// <summary>
    /// Removes every card with the pin. If none matches, the file is still saved unchanged.
    /// </summary>
    public static void XML_MixCard_Remove(int presetKey, int createNo, int pin)
        => Edit(createNo, presetKey, p => p.MixCard.RemoveAll(c => c.Pin_Number == pin));

    /// <summary>
    /// The returned array is new, but it holds the same MixCardSetting objects.
    /// </summary>
    public static MixCardSetting[] XML_MixCard_Read(int presetKey, int createNo) => Read(createNo, presetKey).MixCard.ToArray();
}
