/*
 * Runs the offline card-board screen: it loads image files, sound clips and jingles into shared
 * dictionaries, builds a grid of card panels sized to fit the parent area, and handles the
 * settings UI, presets, select modes and timing locks around those cards. Start chains the work in
 * a fixed order: read the saved preset, scan images, scan sounds, convert and scan jingles, fill
 * the preset and layout dropdowns, then build the grid and any saved mix cards. The dictionaries
 * keyed by file path or bare sound name feed the dropdown options (op_data) that the cards use.
 * Several coroutines lock and unlock the same set of buttons while a card is playing, and the
 * parallel lists panel_objs, panelsettings_list and dragsettings_list are always appended in the
 * same order so one index serves all three.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Random = System.Random;
using System.Linq;
using TMPro;
using System.Threading.Tasks;
using SaveGameFree = BayatGames.SaveGameFree;


/// <summary>
/// Component for the scene used when not connected to Photon; when connected, Awake switches to the
/// networked objects and disables this component.
/// </summary>
public class GroupSessionLocal : MonoBehaviour
{
    /// <summary>
    /// Static so it survives scene reloads; Update ignores Escape and F5 while this is false, which
    /// is the case while the preset rename field is open.
    /// </summary>
    private static bool shortcutkey_flag = true;
    private const string PANEL_CREATE = "titlemanager_createnumber";
    private const string PRESET_NUMBER = "preset_number";
    /// <summary>
    /// ONCOLOR and OFFCOLOR tint the select-mode images and the panel-setting button, while
    /// ON_COLOR and OFF_COLOR tint the back and exit buttons.
    /// </summary>
    private Color ONCOLOR = new Color(1f, 1f, 1f, 1f);
    private Color OFFCOLOR = new Color(0.3f, 0.3f, 0.3f, 1f);
    private Color ON_COLOR = new Color(1f,1f,1f,1f);
    private Color OFF_COLOR = new Color(0.4f,0.4f,0.4f,1f);
    private Color ModeON_COLOR = new Color(1f, 0.7f, 0.25f, 1f);

    const int pin_startindex = 2;
    const int pin_count = 10;
    [SerializeField]
    private LoadingScene loadingScene;

    [SerializeField]
    private TextMeshProUGUI roomname_tmp;
    [SerializeField]
    private TextMeshProUGUI portname_tmp;

    [SerializeField]
    private TextMeshProUGUI titlename_tmp;
    [SerializeField]
    private TextMeshProUGUI causion_tmp;

    [SerializeField]
    private GameObject panel_prefab;
    [SerializeField]
    public GameObject panel_parent;

    [SerializeField]
    private GameObject[] hideobject; //非表示にするオブジェクトを格納

    [SerializeField]
    private GameObject[] hideobject_local; //非表示にするオブジェクトを格納

    /// <summary>
    /// Counter used as the number of the next newly created mix card; reset to 0 on start and
    /// whenever the cards are rebuilt.
    /// </summary>
    public int pins { get; set; }
    private int image_length;
    [SerializeField]
    private Sprite speaker_sprite;
    /// <summary>
    /// Every card on the board, regular cards first in grid order and mix cards appended after
    /// them; panelsettings_list and dragsettings_list share its indices.
    /// </summary>
    public List<GameObject> panel_objs { get; private set; }

    [SerializeField]
    private AudioSource audiorecorder_audiosource;

    [SerializeField]
    private Image panelsettingbutton_image;

    [SerializeField]
    private Image backbutton_image;

    [SerializeField]
    private Image exitbutton_image;

    [SerializeField]
    private GameObject default_panel;
    GameObject defaultset_obj;
    [SerializeField]
    private GameObject userassistant_panel;

    [SerializeField]
    private TextMeshProUGUI dwelltime_tmp;
    [SerializeField]
    private Image[] selectmode_image;
    const string dwell_ = "dwell_time";
    const string selectmode_ = "select_mode_enter";
    [SerializeField]
    private Image userassistant_image;

    /// <summary>
    /// Set true at the end of StartManager, once all files have been loaded and the cards built.
    /// </summary>
    public bool directory_download_complete_flag { get; private set; }

    /// <summary>
    /// Keys are image full paths, bare sound names, or the default entry; texture_dic and
    /// textureaudio_dic use the same keys.
    /// </summary>
    public Dictionary<string, string> texturename_dic { get; set; }
    public Dictionary<string, Sprite> texture_dic { get; private set; }
    public List<TMP_Dropdown.OptionData> op_data { get; private set; }
    public Dictionary<string, AudioClip> textureaudio_dic { get; set; }
    public Dictionary<string, AudioClip> jingleaudio_dic { get; set; }
    public List<string> vibework_list { get; private set; }
    public List<string> panelscale_list { get; private set; }
    public List<string> panelrotate_list { get; private set; }
    public List<string> panelopacity_list { get; private set; }
    public List<GameObject> panelsettings_list { get; set; }
    public List<GameObject> dragsettings_list { get; set; }
    public List<GameObject> mixing_obj_list { get; set; }
    public bool panelsetting_flag { get; private set; }
    public float dwell_time { get; private set; }
    /// <summary>
    /// Its objects are destroyed whenever CreatePanel or ResetPanelObject rebuilds the board.
    /// </summary>
    public Dictionary<string,GameObject> CardNumber_CardObject_Dic { get; private set; }

    int x_ = 4;
    int y_ = 2;
    /// <summary>
    /// Grid column and row counts indexed by TitleManager.createnumber, giving 1x1, 2x1, 3x1, 2x2,
    /// 3x2 and 4x2, i.e. 1, 2, 3, 4, 6 and 8 cards to match the layout dropdown entries "01" to
    /// "08".
    /// </summary>
    int[] cre_x = new int[] { 1, 2, 3, 2, 3, 4 };
    int[] cre_y = new int[] { 1, 1, 1, 2, 2, 2 };
    /// <summary>
    /// Margin in UI units added on each side of every card when computing the grid size and
    /// positions.
    /// </summary>
    float space = 20f;


    [SerializeField]
    private Sprite defalt_sprite;
    private static char split_char = ',';
    [SerializeField]
    AudioSource selectSE;

    [SerializeField]
    GameObject donttouchpanel_obj;


    [SerializeField]
    GameObject backgroundsetting_obj;
    [SerializeField]
    GameObject imagepreset_obj;
    [SerializeField]
    GameObject intraction_obj;
    [SerializeField]
    GameObject mixcardcreate_obj;

    [SerializeField]
    TextMeshProUGUI preset_text_tmp;

    /// <summary>
    /// Cards currently counted as playing; Timer_WaitCorutine adds and removes its card,
    /// Ratch_WaitCorutine toggles membership.
    /// </summary>
    List<GameObject> playing_obj_list;
    [SerializeField]
    private Preset_Setting_Manager PSM;

    [SerializeField]
    GameObject fileloadfaild_dialogpanel;

    //defalt_select:0 = 位置 1 = サイズ 2 = 中身
    [SerializeField]
    GameObject defaltbutton_dialog;
    int defalt_select = 0;


    //クールタイム変数

    [SerializeField]
    Toggle cooltime_toggle;
    [SerializeField]
    GameObject cooltime_raycast;
    [SerializeField]
    GameObject cooltime_obj;

    [SerializeField]
    TMP_Dropdown cooltime_dropdown;
    const string cooltime_string = "cooltime_dropdown";
    const string cooltime_flag_string = "coolime_flag";
    const string cooltime_time_string = "cooltime_time";
    /// <summary>
    /// Cooldown choices; CoolTimeDropDown_Change turns the selected entry into seconds by cutting
    /// at the "s".
    /// </summary>
    List<string> cooltime_list = new List<string>(4) { "0s", "1s", "5s", "10s" };

    /// <summary>
    /// Cooldown in seconds from the selected dropdown entry, for example "5s" gives 5.
    /// </summary>
    public float _cooltime { get; set; }

    /*パネル設定変数*/

    const string pin_sprit = "pin_sprit_";
    const string work_select = "work_select_";
    const string scale_select = "scale_select_";
    const string rotate_select = "rotate_select_";
    const string move_select_x = "move_select_x_";
    const string move_select_y = "move_select_y_";


    public XMLManager.PanelSettingInfo panelSettingInfo { get; set; }

    const string preset_string = "setting_preset";
    /// <summary>
    /// Initial preset names; replaced by the names read from XML in PreSetSample_First and
    /// PresetSample_Reload.
    /// </summary>
    List<string> preset_name_string = new List<string>(10) { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10" };

    public TMP_Dropdown preset_dropdown;

    /// <summary>
    /// Static caption of the selected preset, kept so PresetSample_Reload can reselect the same
    /// preset by name after the option list is rebuilt.
    /// </summary>
    static string keep_name;

    [SerializeField]
    GameObject presetsample_parent_obj;
    [SerializeField]
    GameObject presetsample_obj;

    Image[] presetsample_obj_image;
    [SerializeField]
    TextMeshProUGUI preset_number_tmp;

    [SerializeField]
    TMP_InputField preset_inputfild;

    [SerializeField]
    GameObject preset_inputfild_obj;

    [SerializeField]
    TMP_Dropdown createpanel_dropdown;

    [SerializeField]
    GameObject preset_changepanel;


    [SerializeField]
    GameObject mixing_panel_prefab;
    /// <summary>
    /// Scale factor computed for the grid cards in CreatePanel and reused for mix cards so they
    /// match the grid size.
    /// </summary>
    float mix_pow = 0;

    /// <summary>
    /// Muting selectSE here and raising it again in selectSE_On keeps the select sound silent
    /// during the first half second of setup.
    /// </summary>
    private void Awake()
    {
        selectSE.volume = 0f;
        // When online, the networked objects are shown and this component is disabled, so Start
        // and Update of this local flow do not run.
        if (PhotonNetwork.connected)
        {
            foreach (GameObject h in hideobject_local)
            {
                h.SetActive(false);
            }
            foreach (GameObject h in hideobject)
            {
                h.SetActive(true);
            }
            enabled = false;

        }
        else
        {
            // Offline path: the blocking panel stays up until StartManager finishes loading.
            donttouchpanel_obj.SetActive(true);
            foreach (GameObject h in hideobject)
            {
                h.SetActive(false);
            }
            foreach (GameObject h in hideobject_local)
            {
                h.SetActive(true);
            }
        }

    }
    /// <summary>
    /// Start runs only in the offline case because Awake disables the component otherwise.
    /// </summary>
    void Start()
    {
        directory_download_complete_flag = false;
        /* 初期化 */
        playing_obj_list = new List<GameObject>();
        mixing_obj_list = new List<GameObject>();
        // Dwell time defaults to 2.0 seconds when nothing has been saved.
        dwell_time = SaveGameFree.SaveGame.Load<float>(dwell_, 2.0f);
        // A step of 0 leaves dwell_time unchanged and only refreshes its label and saves it.
        DwellTimeChange(0);

        CoolTimeDropDown_First();

        pins = 0;
        panelsetting_flag = false;

        // Reads the property and discards the value, so any effect comes from its getter.
        _ = SerialManager.Decport;
        portname_tmp.text = SerialManager.comPortStr;
        roomname_tmp.text = "Local";
        titlename_tmp.text = "イラストカード選択";
        titlename_tmp.gameObject.transform.localPosition = new Vector3(0f, titlename_tmp.gameObject.transform.localPosition.y, titlename_tmp.gameObject.transform.localPosition.z);
        causion_tmp.text = "<size=\"15\">" + "<color=\"yellow\">" + "注意:各chの同時動作は「ラッチ」のみです" + "</color>" + "</size>";
        // Loading runs as a coroutine so the scene keeps rendering while files are read.
        StartCoroutine(StartManager());
        StartCoroutine(selectSE_On());
    }

    private IEnumerator selectSE_On()
    {
        yield return new WaitForSeconds(0.5f);
        selectSE.volume = 0.5f;
    }

    /// <summary>
    /// The order of these steps matters: the preset must be read before the board is built,
    /// texture_dic must be filled before CreatePanel builds op_data, and SelectModeChange needs
    /// panel_objs to exist.
    /// </summary>
    IEnumerator StartManager()
    {
        // Saved layout index defaults to 3, which through cre_x and cre_y gives a 2x2 grid of four
        // cards.
        TitleManager.createnumber = SaveGameFree.SaveGame.Load<int>(PANEL_CREATE, 3);
        x_ = cre_x[TitleManager.createnumber];
        y_ = cre_y[TitleManager.createnumber];

        // The preset number is stored 1-based as a string, so "1" is the first preset.
        string start_preset = SaveGameFree.SaveGame.Load<string>(PRESET_NUMBER, "1");

        // Fills panelSettingInfo, which MixCard_ReadXML later reads for its layout number.
        yield return StartCoroutine(GetSettingPreset(start_preset, true));

        
        
            // Images first, then sounds: sound loading checks textureaudio_dic and
            // texturename_dic, which the image pass creates.
            yield return StartCoroutine(SerchDirectory());
            yield return StartCoroutine(SerchDirectory_AudioClip());
            yield return StartCoroutine(SerchDirectory_JINGLE_AudioClip());
            // Converts the stored 1-based preset number back to the 0-based dropdown index, e.g.
            // "1" becomes 0.
            yield return StartCoroutine(PreSetSample_First(int.Parse(start_preset) - 1));
            CreatePanelDropDown_First();
            // Clears link data held over from the previous scene so old mix-card links are not
            // kept.
            Panel_LinkLine_Manager.ResetDataList();//前のシーンのミックスカードを残さない
            // Builds the regular cards and then the saved mix cards for the current preset.
            yield return StartCoroutine(CreatePanel(x_, y_));        
        // Select mode defaults to 2 when nothing has been saved.
        SelectModeChange(SaveGameFree.SaveGame.Load<int>(selectmode_, 2));
        directory_download_complete_flag = true;
        // The blocking panel stays up for one more second after loading completes.
        yield return new WaitForSeconds(1f);
        donttouchpanel_obj.SetActive(false);
    }

    #region イラスト読み込み

    //全てのイラストデータを読み込む
    private IEnumerator SerchDirectory()
    {
        // Recreating all four dictionaries drops anything loaded before, so a second call starts
        // from only the default entry.
        texturename_dic = new Dictionary<string, string>();
        texture_dic = new Dictionary<string, Sprite>();
        textureaudio_dic = new Dictionary<string, AudioClip>();
        jingleaudio_dic = new Dictionary<string, AudioClip>();
        //デフォルト追加
        texturename_dic.Add("ボタン", "");
        // Default entry: the default sprite with no sound and no jingle.
        texture_dic.Add("ボタン", defalt_sprite);
        textureaudio_dic.Add("ボタン", null);
        jingleaudio_dic.Add("ボタン", null);

        //不正な拡張子の名前をリスト化
        List<string> filename_InCorrect = new List<string>();

        //正しい拡張子リストを作る
        List<string> texture_correct_extention = new List<string>()
		{
			{"png"},{"jpg"},{"jpeg"},{"gif"}, {"bmp"},
			{"PNG"},{"JPEG"},{"JPG"},{"GIF"}, {"BMP"}
		};

        // Only image folders whose profile has use_flag set are scanned, and only their top level.
        foreach (OptionManager.ImageProfile imgp in OptionManager.ImageFile_Profile_List)
        {
            if (imgp.use_flag)
            {
                var cur_dir = new DirectoryInfo(imgp.path);
                foreach (var file_Info in cur_dir.EnumerateFiles("*", System.IO.SearchOption.TopDirectoryOnly))
                {
                    // A name must split into exactly two parts on '.', so "cat.png" is loaded
                    // while "my.cat.png" or a name with no dot is skipped without being reported.
                    string[] fullname = file_Info.Name.Split('.');
                    //正しいファイル名のもの
                    if (fullname.Length == 2)
                    {
                        // The extension check is case-sensitive against the listed spellings, so
                        // "cat.Png" is reported as unsupported.
                        if (texture_correct_extention.Contains(fullname[1]))
                        {
                            // The full path is the key; Add throws if the same path is found
                            // twice, for example when two enabled profiles point to the same
                            // folder.
                            texturename_dic.Add(file_Info.FullName, fullname[1]);
                            AddTexture_Async(file_Info.FullName, file_Info.FullName, fullname[1]);
                        }
                        //不正拡張子のリストに追加
                        else
                        {
                            filename_InCorrect.Add(file_Info.FullName);
                        }
                    }
                }
            }
        }
        // The dialog coroutine runs alongside the loading and is not waited for.
        StartCoroutine(NotCorrectFormatFile_Dialog(filename_InCorrect));
        //非同期の画像読み込みが全て終わるまで待つ
        while (texture_dic.Count < texturename_dic.Count) yield return null;
    }

    /// <summary>
    /// Shows one dialog per unsupported file, each for one second, one after another.
    /// </summary>
    private IEnumerator NotCorrectFormatFile_Dialog(List<string> name_list)
    {
        foreach (string text in name_list)
        {
            fileloadfaild_dialogpanel.GetComponentInChildren<TextMeshProUGUI>(true).text = "\"" + text + "\"\nは、対応していない拡張子です。";
            fileloadfaild_dialogpanel.SetActive(true);
            yield return new WaitForSeconds(1f);
            fileloadfaild_dialogpanel.SetActive(false);
        }
    }


    //全てのSEデータを読み込む
    private IEnumerator SerchDirectory_AudioClip()
    {

        // Relative path, resolved against the process working directory; subfolders are scanned as
        // well.
        string directory_path = "./YOUR_RESOURCES/SOUND_BOX/";

        if (Directory.Exists(directory_path))
        {
            var cur_dir = new DirectoryInfo(directory_path);
            string[] serch_extention = { "wav" };
            // EnumerateFiles is lazy, so the Count in the log and the foreach below each walk the
            // folder.
            var dir_Info = cur_dir.EnumerateFiles("*", SearchOption.AllDirectories);
            Debug.Log("DirectoryCount : " + dir_Info.Count().ToString());
            Debug.Log("Heresss");

            foreach (var file_Info in dir_Info)
            {
                string texname = file_Info.Name;
                string[] fullname = file_Info.Name.Split('.');
                // The key is the part before the first dot, e.g. "dog.wav" gives "dog"; only the
                // lowercase "wav" extension is accepted.
                texname = fullname[0];
                if (fullname.Length > 1 && serch_extention.Contains(fullname[1]))
                {
                    //リストに名前が存在するとき
                    if (textureaudio_dic.ContainsKey(texname))
                    {
                        // An existing key means a sound of that name was already loaded (or it is
                        // the default entry); its clip is replaced in place. Image keys are full
                        // paths and do not match a bare name.
                        if (textureaudio_dic[texname] == null)
                        {
                            yield return StartCoroutine(LoadAudioClip(true, directory_path, file_Info, fullname));
                        }
                        else
                        {
                            // Clearing the clip first means a failed reload leaves null rather
                            // than the old clip.
                            textureaudio_dic[texname] = null;
                            yield return StartCoroutine(LoadAudioClip(true, directory_path, file_Info, fullname));
                        }
                    }
                    else
                    {
                        // New sound name: it becomes its own entry with the speaker sprite.
                        yield return StartCoroutine(LoadAudioClip(false, directory_path, file_Info, fullname));
                    }
                }
            }
        }
        else
        {
            Debug.Log("NotFiles : " + directory_path);
        }
    }

    /// <summary>
    /// With tex_exist true it only replaces the clip under p[0]; with false it adds a new name,
    /// clip and speaker sprite, skipping names already present in texturename_dic.
    /// </summary>
    private IEnumerator LoadAudioClip(bool tex_exist, string directory_path, FileInfo fi, string[] p)
    {
        if (tex_exist)
        {
            using (WWW www = new WWW(fi.FullName))
            {
                while (!www.isDone)
                {
                    yield return null;
                }
                // Arguments ask for a non-3D clip that streams its data.
                AudioClip audioClip = www.GetAudioClip(false, true);

                if (audioClip.loadState != AudioDataLoadState.Loaded)
                {
                    Debug.Log("Failed to load AudioClip.");
                    yield break;
                }

                textureaudio_dic[p[0]] = audioClip;
            }
            yield break;
        }
        else
        {

            Debug.Log("exist:" + tex_exist.ToString() + "  Name:" + directory_path);
            using (WWW www = new WWW(fi.FullName))
            {
                while (!www.isDone)
                {
                    yield return null;
                }
                try
                {
                    AudioClip audioClip = www.GetAudioClip(false, true);

                    if (audioClip.loadState != AudioDataLoadState.Loaded)
                    {
                        Debug.Log("Failed to load AudioClip.");
                        yield break;
                    }

                    // Adding the same key to all three dictionaries keeps their key sets aligned
                    // for the dropdown options.
                    if (!texturename_dic.ContainsKey(p[0]))
                    {
                        texturename_dic.Add(p[0], p[1]);
                        textureaudio_dic.Add(p[0], audioClip);
                        texture_dic.Add(p[0], speaker_sprite);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.Log(e);
                    yield break;
                }
            }
        }
    }

    //効果音用の関数
    private IEnumerator SerchDirectory_JINGLE_AudioClip()
    {

        // Jingles go only into jingleaudio_dic and never become dropdown entries.
        string directory_path = "./YOUR_RESOURCES/JUKE_BOX/";

        if (Directory.Exists(directory_path))
        {

            // Any mp3 files are converted first so the wav scan below finds the converted files.
            yield return StartCoroutine(Convert_JINGLE_AudioClip(directory_path));
            var cur_dir = new DirectoryInfo(directory_path);
            string[] serch_extention = { "wav" };
            var dir_Info = cur_dir.EnumerateFiles("*", SearchOption.AllDirectories);
            Debug.Log("DirectoryCount : " + dir_Info.Count().ToString());
            Debug.Log("Heresss");

            foreach (var file_Info in dir_Info)
            {
                string texname = file_Info.Name;
                string[] fullname = file_Info.Name.Split('.');
                texname = fullname[0];
                if (fullname.Length > 1 && serch_extention.Contains(fullname[1]))
                {
                    yield return StartCoroutine(LoadAudioClip_JINGLE(directory_path, file_Info, fullname));
                }
            }
        }
        else
        {
            Debug.Log("NotFiles : " + directory_path);
        }
    }

    //mp3からwavに変換するところ
    private IEnumerator Convert_JINGLE_AudioClip(string path)
    {
        // For each mp3 file it waits for the conversion, which is given the path without
        // extension, and then deletes the mp3.
        var cur_dir = new DirectoryInfo(path);
        string[] serch_extention = { "mp3" };
        var dir_Info = cur_dir.EnumerateFiles("*", SearchOption.AllDirectories);
        Debug.Log("DirectoryCount : " + dir_Info.Count().ToString());
        Debug.Log("Heresss");

        foreach (var fi in dir_Info)
        {
            string[] p = fi.Name.Split('.');
            if (p.Length > 1 && serch_extention.Contains(p[1]))
            {
                yield return StartCoroutine(Selected_BGM.Convert_mp3_to_wav(Path.Combine(fi.DirectoryName, p[0])));
                // The hidden attribute is cleared by resetting all attributes to Normal before the
                // delete.
                if ((fi.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    fi.Attributes = FileAttributes.Normal;
                }
                // After this the folder holds no mp3 copy, so the next scan finds nothing to
                // convert for this file.
                fi.Delete();
            }
        }
    }

    /// <summary>
    /// Loads one wav as a jingle keyed by the name before the first dot.
    /// </summary>
    private IEnumerator LoadAudioClip_JINGLE(string directory_path, FileInfo fi, string[] p)
    {
        Debug.Log(Path.Combine(Directory.GetCurrentDirectory() + directory_path + fi.Name));


        using (WWW www = new WWW(fi.FullName))
        {

            while (!www.isDone)
            {
                yield return null;
            }
            AudioClip audioClip = www.GetAudioClip(false, true);

            if (audioClip.loadState != AudioDataLoadState.Loaded)
            {
                Debug.Log("Failed to load AudioClip.");
                yield break;
            }
            // If two files share a name, for example in different subfolders, the first loaded
            // clip is kept.
            if (!jingleaudio_dic.ContainsKey(p[0]))
            {
                jingleaudio_dic.Add(p[0], audioClip);
            }
        }
    }

    #region 非同期読み込みコルーチン
    /// <summary>
    /// Coroutine loader that fills all three dictionaries for one image, including a null jingle
    /// entry.
    /// </summary>
    private IEnumerator AddTexture(string path, string name)
    {
        WWW www = new WWW(path);
        yield return www;
        Texture2D asReadableTexture = www.textureNonReadable;
        texture_dic.Add(name, Sprite.Create(asReadableTexture, new Rect(0, 0, asReadableTexture.width, asReadableTexture.height), Vector2.zero));
        textureaudio_dic.Add(name, null);
        jingleaudio_dic.Add(name, null);
    }
    #endregion

    #region 非同期読みこみ


    /// <summary>
    /// Each call adds exactly one entry to texture_dic on the main thread, which is what the wait
    /// loop in SerchDirectory counts; the caller does not await this method.
    /// </summary>
    private async void AddTexture_Async(string path, string name, string format)
    {
        string finename_without_extention = Path.GetFileNameWithoutExtension(name);
        // Captures the main-thread context so Texture2D and Sprite work, which must run on Unity's
        // main thread, can be posted back from the worker task.
        var main_thread = System.Threading.SynchronizationContext.Current;

        // Only the raw file read for png and jpg runs on the worker thread; BMP and GIF decoding
        // is posted to the main thread in full.
        await Task.Run(() =>
       {


           //BMP
           if (format == "bmp" || format == "BMP")
           {
               // BMP is decoded with the BMPLoader library and converted to a Texture2D.
               main_thread.Post(_ =>
               {
                   var filedate = File.ReadAllBytes(path);
                   var bmp_loder = new B83.Image.BMP.BMPLoader();
                   var data = bmp_loder.LoadBMP(filedate);
                   var tex2d = data.ToTexture2D(); //UnityのTexture2Dに変換する処理
                   tex2d.Apply(false, true);
                   texture_dic.Add(name, Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), Vector2.zero));
                   textureaudio_dic.Add(name, null);
               }, null);
               return;
           }

           //GIF
           if (format == "gif" || format == "GIF")
           {
               // GIF: only the first frame is used; it is saved as a temporary PNG, read back,
               // loaded into a texture, and the temporary file is deleted.
               main_thread.Post(_ =>
               {
                   Gif.Components.GifDecoder decoder = new Gif.Components.GifDecoder();
                   decoder.Read(path);
                   System.Drawing.Image bmp = decoder.GetFrame(0);
                   // Temporary file name is the base name plus "_conv.png" in ./YOUR_RESOURCES/.
                   string path_new = "./YOUR_RESOURCES/" + finename_without_extention + "_conv.png";
                   bmp.Save(path_new, System.Drawing.Imaging.ImageFormat.Png);
                   bmp.Dispose();
                   decoder.GetImage().Dispose();
                   while (!File.Exists(path_new)) { }
                   Stream stream = new FileStream(path_new, System.IO.FileMode.Open, FileAccess.Read);
                   BinaryReader binaryReader = new BinaryReader(stream);
                   byte[] texBinary = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
                   binaryReader.Close();
                   stream.Close();
                   // The 4x4 size is a placeholder; LoadImage replaces it with the image's own
                   // size.
                   Texture2D texture = new Texture2D(4, 4);
                   texture.Apply(false, true);
                   texture.LoadImage(texBinary);
                   Sprite sprite_img = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                   texture_dic.Add(name, sprite_img);
                   textureaudio_dic.Add(name, null);
                   File.Delete(path_new);
               }, null);
               return;
           }

           // png and jpg bytes are read here on the worker thread; the bytes are then passed to
           // the main thread.
           Stream stream2 = new FileStream(path, System.IO.FileMode.Open, FileAccess.Read);
           BinaryReader binaryReader2 = new BinaryReader(stream2);
           byte[] bytes = binaryReader2.ReadBytes((int)binaryReader2.BaseStream.Length);
           binaryReader2.Close();
           stream2.Close();
           main_thread.Post(_ =>
           {
               // Apply with makeNoLongerReadable true after LoadImage uploads the texture and
               // releases its CPU-side copy.
               Texture2D texture = new Texture2D(4, 4);
               texture.LoadImage(bytes);
               texture.Apply(false, true);
               texture_dic.Add(name, Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero));
               textureaudio_dic.Add(name, null);
           }, null);

           return;
       });
    }

    //ちゃんとした画像を表示できる(非同期時)
    private System.Drawing.Bitmap Check_Exif_Data(string path)
    {
        // Returns a copy turned upright according to the EXIF orientation, or the image unchanged
        // when it has no orientation tag.
        System.Drawing.Bitmap img = new System.Drawing.Bitmap(path);
        // 0x0112 is the EXIF Orientation tag, whose values 1 to 8 are listed in ExifOrientation.
        var imgProp = img.PropertyItems.FirstOrDefault(p => p.Id == 0x0112);
        if (imgProp != null)
        {
            var rot = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            // Reads the tag value as an unsigned 16-bit number in the machine's byte order.
            ExifOrientation orientation = (ExifOrientation)System.BitConverter.ToUInt16(imgProp.Value, 0);
            Debug.Log("orientation:" + orientation);
            switch (orientation)
            {
                case ExifOrientation.TopLeft:
                    break;
                case ExifOrientation.TopRight:
                    rot = System.Drawing.RotateFlipType.RotateNoneFlipX;
                    break;
                case ExifOrientation.BottomRight:
                    rot = System.Drawing.RotateFlipType.Rotate180FlipNone;
                    break;
                case ExifOrientation.BottomLeft:
                    rot = System.Drawing.RotateFlipType.RotateNoneFlipY;
                    break;
                case ExifOrientation.LeftTop:
                    rot = System.Drawing.RotateFlipType.Rotate90FlipX;
                    break;
                case ExifOrientation.RightTop:
                    rot = System.Drawing.RotateFlipType.Rotate90FlipNone;
                    break;
                case ExifOrientation.RightBottom:
                    rot = System.Drawing.RotateFlipType.Rotate270FlipX;
                    break;
                case ExifOrientation.LeftBottom:
                    rot = System.Drawing.RotateFlipType.Rotate270FlipNone;
                    break;
            }

            //rotationを適用した画像を返す
            var rotatedImg = (System.Drawing.Bitmap)img.Clone();
            // A value outside 1 to 8 leaves rot as RotateNoneFlipNone, so the copy is unchanged.
            rotatedImg.RotateFlip(rot);
            return rotatedImg;
        }
        else
        {
            Debug.Log("not orientation:");
            return img;//exif情報がなかった
        }
    }

    /// <summary>
    /// EXIF orientation values; 1 means already upright.
    /// </summary>
    public enum ExifOrientation : ushort
    {
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8,
    }
    #endregion

    #endregion

    /// <summary>
    /// Fits an x_obj by y_obj grid into 85% of the parent area, builds the shared option and label
    /// lists, destroys any previous cards, creates new ones, then adds the saved mix cards after
    /// one frame.
    /// </summary>
    IEnumerator CreatePanel(int x_obj, int y_obj)
    {
        Vector2 sizeDelta_child_prefab = panel_prefab.GetComponent<RectTransform>().sizeDelta;
        // GetComponentInParent checks the object itself first, so this is panel_parent's own
        // RectTransform size.
        Vector2 sizeDelta_parent = panel_parent.GetComponentInParent<RectTransform>().sizeDelta;
        Debug.Log(sizeDelta_parent);
        // Space available to the grid: 85% of the parent in each direction.
        Vector2 sizeDelta = sizeDelta_parent * 0.85f;
        
        // Size the grid needs at scale 1: each card plus a margin of space on both sides, e.g. two
        // 200-wide cards with space 20 need 2*200 + 2*2*20 = 480.
        float par_x = x_obj * sizeDelta_child_prefab.x + 2 * x_obj * space;
        float par_y = y_obj * sizeDelta_child_prefab.y + 2 * y_obj * space;


        Vector2 par_size = new Vector2(par_x, par_y);

        //デフォルト
        float pow = 1;

        // Arguments go in as available size then needed size, so the result is the largest scale
        // at which the grid fits.
        pow = ReScale(x_obj, y_obj, sizeDelta, par_size);
        
        // Grid size after scaling, used for the positions below; e.g. 480x480 at 1.0625 becomes
        // 510x510.
        sizeDelta = par_size * pow;
        image_length = panel_prefab.GetComponentsInChildren<Image>().Length;
        // Assigns the size that was read above, so the parent's size stays as it was.
        panel_parent.GetComponent<RectTransform>().sizeDelta = sizeDelta_parent;

        Vector2 size_pow = sizeDelta;

        #region デフォルト画像シャッフルからの置き換え

        // Option order follows the insertion order of texturename_dic: the default entry, then
        // images, then sounds.
        List<string> keys = texturename_dic.Keys.ToList();

        op_data = new List<TMP_Dropdown.OptionData>();

        for (int k = 0; k < keys.Count; k++)
        {
            var dic_name = Path.GetFileNameWithoutExtension(keys[k]);
            Debug.Log("name :" + dic_name);
            op_data.Add(new TMP_Dropdown.OptionData(dic_name, texture_dic[keys[k]]));
        }
#endregion

        /*バイブ作動設定*/
        string shot_time = XMLManager.XML_ShotTime_Read(99);
        // Card behaviour names; the sixth entry shows the custom shot time read from XML.
        vibework_list = new List<string>();
        vibework_list.Add("ワンショット");
        vibework_list.Add("ラッチ");
        vibework_list.Add("ラッチ(点滅)");
        vibework_list.Add("ロールオーバー");
        vibework_list.Add("ジュークボックス♪");
        vibework_list.Add(" " + shot_time + "sec (カスタム)");
        vibework_list.Add(" 1sec");
        vibework_list.Add(" 5sec");
        vibework_list.Add(" 10sec");
        vibework_list.Add(" 30sec");
        vibework_list.Add(" 1min");

        /*パネルサイズ設定*/
        panelscale_list = new List<string>();
        panelscale_list.Add("最小");
        panelscale_list.Add("小");
        panelscale_list.Add("中");
        panelscale_list.Add("大");
        panelscale_list.Add("最大");

        /*パネル回転設定*/
        panelrotate_list = new List<string>();
        panelrotate_list.Add("0度");
        panelrotate_list.Add("90度");
        panelrotate_list.Add("180度");
        panelrotate_list.Add("270度");
        panelrotate_list.Add("左右反転");
        panelrotate_list.Add("上下反転");

        /*パネル透過設定*/
        panelopacity_list = new List<string>();
        panelopacity_list.Add("不透明");
        panelopacity_list.Add("半透明");
        panelopacity_list.Add("透明");

        /*リスト化*/
        panelsettings_list = new List<GameObject>();
        dragsettings_list = new List<GameObject>();


        // Saved for MixingPanelCreating so mix cards get the same scale as grid cards.
        mix_pow = pow;
        /*パネル生成*/

        /*カードを作りなおしたときに、Dicを削除*/
        if (CardNumber_CardObject_Dic != null)
        {
            // Old cards are destroyed before the new dictionary and list are created.
            foreach (var value in CardNumber_CardObject_Dic.Values)
            {
                Destroy(value);
            }
        }
        CardNumber_CardObject_Dic = new Dictionary<string, GameObject>();

        /*一から生成したときにリストを削除*/
        if (panel_objs != null)
        {
            foreach (GameObject go in panel_objs)
            {
                Destroy(go);
            }
        }

        // Cards are created row by row from the top, so panel_objs index = y * x_obj + x.
        panel_objs = new List<GameObject>();
        for (int y = 0; y < y_obj; y++)
        {
            for (int x = 0; x < x_obj; x++)
            {
                GameObject obj = Instantiate(panel_prefab);

                obj.transform.SetParent(panel_parent.transform, false);
                // Centres the columns on 0, e.g. grid width 510, x_obj 2, space 20: x=0 gives -40
                // - 255 + 147.5 = -147.5 and x=1 gives 147.5.
                float x_ = 0 - space * x_obj - size_pow.x / 2 + (size_pow.x / x_obj / 2 + space) * (2 * x + 1);
                // Rows are placed from the top down, measured from the parent's local y position,
                // with the same spacing formula as the columns.
                float y_ = panel_parent.transform.localPosition.y + space * y_obj + size_pow.y / 2 - (size_pow.y / y_obj / 2 + space) * (2 * y + 1);
                Debug.Log(panel_parent.transform.localPosition.y + size_pow.y / 2f);
                Debug.Log((size_pow.y / y_obj / 2f + space / 2f) * (2 * y + 1));
                obj.transform.localPosition = new Vector3(x_, y_, 1f);
                // Scales the card by the fit factor rather than resizing its RectTransform.
                obj.GetComponent<RectTransform>().localScale = obj.GetComponent<RectTransform>().localScale * pow;
                // obj is declared inside the loop, so each listener receives its own card.
                obj.GetComponent<Button>().onClick.AddListener(delegate { ClickPinButton(obj); });

                /*画像のブレンドに使うやつを非表示に*/
                foreach (Image im in obj.GetComponentsInChildren<Image>())
                {
                    // New cards start with both the "hidepanel" overlay and the "imagewaku" frame
                    // hidden.
                    if (im.tag == "hidepanel")
                    {
                        im.GetComponent<Image>().enabled = false;
                    }
                    if (im.tag == "imagewaku")
                    {
                        im.GetComponent<Image>().enabled = false;
                    }
                }

                // Added in the same order as panel_objs, so the same index finds a card's setting
                // and drag buttons.
                GameObject panelsetting = obj.GetComponent<LocalPortPanel_Manager>().setting_buttons;
                panelsettings_list.Add(panelsetting);
                panelsetting.SetActive(false);

                GameObject dragsetting = obj.GetComponent<LocalPortPanel_Manager>().dragmove_buttons;
                dragsettings_list.Add(dragsetting);
                dragsetting.SetActive(false);

                panel_objs.Add(obj);
            }
        }
        yield return null;
        MixCard_ReadXML();
    }

    /// <summary>
    /// Returns the smaller of the width and height ratios, e.g. available 850x510 over needed
    /// 480x480 gives min(1.77, 1.0625) = 1.0625.
    /// </summary>
    float ReScale(int x_obj, int y_obj, Vector2 par_size, Vector2 chi_size)
    {
        float max_x = par_size.x / chi_size.x;
        float max_y = par_size.y / chi_size.y;
        //0.85rectScaleMulという数は見栄え用

        if (max_x < max_y) { return max_x; }

        return max_y;
    }

    /// <summary>
    /// Marks obj as the selected card: its "imagewaku" frame is shown and every other card's frame
    /// is hidden. The clicked card is moved to the front and, in panel-setting mode, gets its
    /// setting and drag buttons while the others show their "hidepanel" overlay.
    /// </summary>
    public void ClickPinButton(GameObject obj)
    {

        foreach (GameObject go in panel_objs)
        {
            if (go == obj)
            {
                foreach (Image im in go.GetComponentsInChildren<Image>())
                {
                    if (im.tag == "hidepanel")
                    {
                        im.GetComponent<Image>().enabled = false;
                    }
                    if (im.tag == "imagewaku")
                    {
                        im.GetComponent<Image>().enabled = true;
                    }
                }
                if (panelsetting_flag)
                {
                    // IndexOf works because the setting and drag lists are filled in the same
                    // order as panel_objs.
                    panelsettings_list[panel_objs.IndexOf(go)].SetActive(true);
                    dragsettings_list[panel_objs.IndexOf(go)].SetActive(true);
                }

                // Last sibling is drawn on top of the other cards.
                go.transform.SetAsLastSibling();
                defaultset_obj = go;

            }
            else
            {
                Image[] b_im = go.GetComponentsInChildren<Image>();
                foreach (Image im in b_im)
                {
                    if (im.tag == "hidepanel")
                    {
                        im.GetComponent<Image>().enabled = false;
                    }
                    if (im.tag == "imagewaku")
                    {
                        im.GetComponent<Image>().enabled = false;
                    }
                }
                // Outside panel-setting mode non-selected cards show no overlay; inside it they
                // show the "hidepanel" overlay.
                if (panelsetting_flag)
                {
                    panelsettings_list[panel_objs.IndexOf(go)].SetActive(false);
                    dragsettings_list[panel_objs.IndexOf(go)].SetActive(false);
                    foreach (Image im in b_im)
                    {
                        if (im.tag == "hidepanel")
                        {
                            im.GetComponent<Image>().enabled = true;
                        }
                    }
                }
            }
        }
        // Enables the second Button under default_panel, inactive buttons included, once a card
        // has been selected.
        default_panel.GetComponentsInChildren<Button>(true)[1].interactable = true;
    }

    /// <summary>
    /// Plays the sound stored for itemtext on the recorder source; the default entry and image
    /// entries hold null and play nothing.
    /// </summary>
    public void RecordChack(string itemtext)
    {
        Debug.Log("Item" + itemtext);
        if (textureaudio_dic.ContainsKey(itemtext) && textureaudio_dic[itemtext] != null)
        {
            audiorecorder_audiosource.clip = textureaudio_dic[itemtext];
            audiorecorder_audiosource.Play();
        }
    }


    /// <summary>
    /// Works as a play/pause toggle on the given source: pauses if playing, resumes if the same
    /// clip is loaded, otherwise switches to the new clip and plays it.
    /// </summary>
    public void JingleChack(string itemtext, AudioSource jingleAudioSource)
    {
        Debug.Log("Item" + itemtext);
        if (jingleaudio_dic.ContainsKey(itemtext) && jingleaudio_dic[itemtext] != null)
        {
            if (!jingleAudioSource.isPlaying)
            {
                if (jingleAudioSource.clip == jingleaudio_dic[itemtext])
                {
                    jingleAudioSource.UnPause();
                }
                else
                {
                    jingleAudioSource.Stop();
                    jingleAudioSource.clip = jingleaudio_dic[itemtext];
                    jingleAudioSource.Play();
                }
            }
            else
            {
                jingleAudioSource.Pause();
            }
        }
    }

    /// <summary>
    /// Sets the hover text behaviour on every card, regular or mix.
    /// </summary>
    void MouseOverSettings(bool which)
    {
        foreach (GameObject go in panel_objs)
        {
            try
            {
                // A mix card has no LocalPortPanel_Manager, so the call throws and the catch uses
                // its Mix_LocalPortPanel_Manager instead.
                go.GetComponent<LocalPortPanel_Manager>().MouseOver_WorkingText(which);
            }
            catch (System.NullReferenceException e)
            {
                go.GetComponent<Mix_LocalPortPanel_Manager>().MouseOver_WorkingText(which);
                Debug.Log(e);

            }
        }
    }
    /// <summary>
    /// Modes 0 to 3 set the highlighted mode image, whether cards show hover text (only mode 1) and
    /// whether mouse-move input is on (only mode 3); the chosen number is saved even if it is
    /// outside 0 to 3.
    /// </summary>
    public void SelectModeChange(int num)
    {
        //mouseselect
        LocalPortPanel_Manager.modeselect_flag = num;
        if (num == 0)
        {
            selectmode_image[0].color = ModeON_COLOR;
            selectmode_image[1].color = ONCOLOR;
            selectmode_image[2].color = OFFCOLOR;
            selectmode_image[3].enabled = false;
            selectmode_image[4].color = OFFCOLOR;
            selectmode_image[5].color = OFFCOLOR;
            MouseOverSettings(false);
            FindObjectOfType<MouseMoveInputManager>().IsMouseMoveInput = false;
        }
        //handselect
        else if (num == 1)
        {
            selectmode_image[0].color = OFFCOLOR;
            selectmode_image[1].color = OFFCOLOR;
            selectmode_image[2].color = OFFCOLOR;
            selectmode_image[3].enabled = true;
            selectmode_image[4].color = ModeON_COLOR;
            selectmode_image[5].color = OFFCOLOR;
            MouseOverSettings(true);
            FindObjectOfType<MouseMoveInputManager>().IsMouseMoveInput = false;
        }
        //watchselect
        else if (num == 2)
        {
            selectmode_image[0].color = OFFCOLOR;
            selectmode_image[1].color = OFFCOLOR;
            selectmode_image[2].color = ModeON_COLOR;
            selectmode_image[3].enabled = true;
            selectmode_image[4].color = OFFCOLOR;
            selectmode_image[5].color = OFFCOLOR;
            MouseOverSettings(false);
            FindObjectOfType<MouseMoveInputManager>().IsMouseMoveInput = false;
        }
        //mouseMoveselect
        else if (num == 3)
        {
            selectmode_image[0].color = OFFCOLOR;
            selectmode_image[1].color = OFFCOLOR;
            selectmode_image[2].color = OFFCOLOR;
            selectmode_image[3].enabled = true;
            selectmode_image[4].color = OFFCOLOR;
            selectmode_image[5].color = ModeON_COLOR;
            MouseOverSettings(false);
            FindObjectOfType<MouseMoveInputManager>().IsMouseMoveInput = true;
        }
        // Saved so the next Start restores the same mode.
        SaveGameFree.SaveGame.Save<int>(selectmode_, num);
    }

    /// <summary>
    /// value is a step in tenths of a second, e.g. +1 turns 2.0 into 2.1; the bound is checked
    /// before stepping, so +3 from 4.9 still gives 5.2.
    /// </summary>
    public void DwellTimeChange(int value)
    {
        
        // Increases are allowed only while below 5, decreases only while above 0.1.
        if (value > 0)
        {
            if (dwell_time < 5)
            {
                dwell_time += value / 10f;
            }
        }
        else
        {
            // A value of 0 also falls through here and adds nothing.
            if(dwell_time > 0.1f)
            {
                dwell_time += value / 10f;
            }
        }
        dwelltime_tmp.text = dwell_time.ToString("F1") + "s";
        SaveGameFree.SaveGame.Save<float>(dwell_, dwell_time);
    }

    /// <summary>
    /// Resets the serial port and undoes every lock set by the timer and latch coroutines, clears
    /// the playing flags, and rebuilds the board with the current layout.
    /// </summary>
    public void PortReset_Button()
    {
        SerialManager.PortReset();

        PSM.PresetMovePanel_Raycast(true);

        panelsettingbutton_image.raycastTarget = true;
        backbutton_image.raycastTarget = true;
        exitbutton_image.raycastTarget = true;
        userassistant_image.enabled = false;
        backbutton_image.color = ON_COLOR;
        exitbutton_image.color = ON_COLOR;
        panelsettingbutton_image.color = ONCOLOR;
        // Clears the static flags set by Timer_WaitCorutine and the latch checks.
        GroupSeccionLocal_TimerFlag = false;
        RatchButtonIS_Playing = false;
        LocalPortPanel_Manager.GeneralButtonIS_Playing = false;
        // Passing true applies the layout dropdown's current value and reloads the preset.
        CreatePanelDropDown_Change(true);
    }

    /// <summary>
    /// Also called from Update on Escape or F5.
    /// </summary>
    public void Escape_Button()
    {
        if (!PhotonNetwork.connected)
        {
            StartCoroutine(SceneMove_Judge("escape"));
        }
    }

    public void ExitButton()
    {
        if (!PhotonNetwork.connected)
        {
            StartCoroutine(SceneMove_Judge("exit"));
        }
    }
    /// <summary>
    /// Saves the layout index, the 1-based preset number and the panel settings before leaving,
    /// then loads the title scene for "escape" or quits for "exit".
    /// </summary>
    IEnumerator SceneMove_Judge(string cause)
    {
        SaveGameFree.SaveGame.Save<int>(PANEL_CREATE, TitleManager.createnumber);
        SaveGameFree.SaveGame.Save<string>(PRESET_NUMBER, (preset_dropdown.value+1).ToString());
        var cor = XMLManager.NextXMLWrite((preset_dropdown.value+1).ToString(), panelSettingInfo, TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(cor);
        // Yields the write result for one more frame before the scene change.
        yield return cor.Current;
        yield return null;
        switch (cause)
        {
            case "escape":
                loadingScene.LoadTitleScene();
                break;

            case "exit":
                Application.Quit();
                break;
        }
    }


    #region パネル初期化
    /// <summary>
    /// Remembers which reset to apply (0 position, 1 size, 2 restore cards) and shows the matching
    /// question.
    /// </summary>
    public void DefaultButton_DialogOpen(int select)
    {
        defalt_select = select;
        switch (select)
        {
            case 0:
                defaltbutton_dialog.GetComponentInChildren<TextMeshProUGUI>(true).text = "位置 を全てリセットしますか？";
                break;
            case 1:
                defaltbutton_dialog.GetComponentInChildren<TextMeshProUGUI>(true).text = "サイズ を全てリセットしますか？";
                break;
            case 2:
                defaltbutton_dialog.GetComponentInChildren<TextMeshProUGUI>(true).text = "カード を全て復活させますか？";
                break;
        }
        if (!defaltbutton_dialog.activeSelf)
        {
            defaltbutton_dialog.SetActive(true);
        }
    }

    /// <summary>
    /// which is the answer from the dialog; the dialog closes whether or not the reset is applied.
    /// </summary>
    public void DefaultButton(bool which)
    {

        if (which)
        {
            switch (defalt_select)
            {
                //パネル位置を初期化
                case 0:
                    // Mix cards are recognised by membership in mixing_obj_list, since they use a
                    // different manager component.
                    foreach(var obj in panel_objs)
                    {
                        if(!mixing_obj_list.Contains(obj))
                            obj.GetComponent<LocalPortPanel_Manager>().DefaultPosition_Button();
                        else
                            obj.GetComponent<Mix_LocalPortPanel_Manager>().DefaultPosition_Button();
                    }
                    break;

                //パネルのサイズを初期化
                case 1:
                    foreach (var obj in panel_objs)
                    {
                        if (!mixing_obj_list.Contains(obj))
                            obj.GetComponent<LocalPortPanel_Manager>().DefaultScale_Button();
                        else
                            obj.GetComponent<Mix_LocalPortPanel_Manager>().DefaultScale_Button();
                    }
                    break;

                //パネルを復活させる
                case 2:
                    // Restoring cards only reactivates inactive ones; nothing is recreated.
                    foreach (var obj in panel_objs)
                    {
                        if (!obj.activeSelf)
                            obj.SetActive(true);
                    }
                    break;
            }
        }
        if (defaltbutton_dialog.activeSelf)
        {
            defaltbutton_dialog.SetActive(false);
        }
    }
    #endregion

    #region クールタイム関数
    /// <summary>
    /// Fills the cooldown dropdown and restores the saved index, which defaults to 0 ("0s").
    /// </summary>
    public void CoolTimeDropDown_First()
    {

        // Saves the toggle state because Timer_WaitCorutine reads the flag from saved data, not
        // from the toggle.
        SaveGameFree.SaveGame.Save<bool>(cooltime_flag_string, cooltime_toggle.isOn);
        if (cooltime_dropdown != null)
        {
            cooltime_dropdown.ClearOptions();
            foreach ( string s in cooltime_list)
            {
                cooltime_dropdown.options.Add(new TMP_Dropdown.OptionData(s));
            }
            cooltime_dropdown.value = SaveGameFree.SaveGame.Load<int>(cooltime_string, 0);
        }
    }
    /// <summary>
    /// Example: index 2 gives "5s", split on 's' gives "5", so _cooltime becomes 5.
    /// </summary>
    public void CoolTimeDropDown_Change()
    {
        _cooltime = float.Parse(cooltime_list[cooltime_dropdown.value].Split('s')[0]);
        SaveGameFree.SaveGame.Save<int>(cooltime_string, cooltime_dropdown.value);
        SaveGameFree.SaveGame.Save<bool>(cooltime_flag_string, cooltime_toggle.isOn);
        SaveGameFree.SaveGame.Save<float>(cooltime_time_string, _cooltime);

        Debug.Log("Here");
    }
    /// <summary>
    /// OnOffに対応したRaycastの操作
    /// </summary>
    public void CoolTimeManager()
    {
        // When the cooldown toggle is on the cooltime_raycast object is deactivated; when off it
        // is active.
        if (cooltime_raycast != null)
        {
            if (cooltime_toggle.isOn)
            {
                cooltime_raycast.SetActive(false);
            }
            else
            {
                cooltime_raycast.SetActive(true);
            }
        }
        // Kept in saved data so Timer_WaitCorutine sees the current state.
        SaveGameFree.SaveGame.Save<bool>(cooltime_flag_string, cooltime_toggle.isOn);
    }
    #endregion

    #region パネル設定関係
    /// <summary>
    /// Toggles panel-setting mode: turning it off hides every card's setting and drag buttons and
    /// overlays and the extra setting groups; turning it on shows buttons only for the selected
    /// card, overlays the others, shows the groups and starts the button pulse.
    /// </summary>
    public void SettingButton()
    {
        // Leaving setting mode; userassistant_panel is shown in both branches.
        if (panelsetting_flag)
        {
            panelsetting_flag = false;
            foreach (GameObject g in panelsettings_list)
            {
                if (g.activeSelf)
                {
                    g.SetActive(false);
                }
            }

            foreach (GameObject g in dragsettings_list)
            {
                if (g.activeSelf)
                {
                    g.SetActive(false);
                }
            }

            foreach (GameObject go in panel_objs)
            {
                foreach (Image im in go.GetComponentsInChildren<Image>())
                {
                    if (im.tag == "hidepanel")
                    {
                        im.GetComponent<Image>().enabled = false;
                    }
                }
            }
            userassistant_panel.SetActive(true);
            default_panel.SetActive(false);
            cooltime_obj.SetActive(false);
            backgroundsetting_obj.SetActive(false);
            imagepreset_obj.SetActive(false);
            intraction_obj.SetActive(false);
            mixcardcreate_obj.SetActive(false);
            PSM.PresetMovePanel_Raycast(true);
        }
        else
        {
            // Entering setting mode; the flag must be set before the pulse starts, since that loop
            // runs while it is true.
            panelsetting_flag = true;
            foreach (GameObject go in panel_objs)
            {
                Image[] b_im = go.GetComponentsInChildren<Image>();
                foreach (Image im in b_im)
                {
                    // The visible "imagewaku" frame marks the card selected by ClickPinButton.
                    if (im.tag == "imagewaku")
                    {
                        if (im.enabled)
                        {
                            panelsettings_list[panel_objs.IndexOf(go)].SetActive(true);
                            dragsettings_list[panel_objs.IndexOf(go)].SetActive(true);
                        }
                        else
                        {
                            foreach (Image i in b_im)
                            {
                                if (i.tag == "hidepanel")
                                {
                                    i.GetComponent<Image>().enabled = true;
                                }
                            }
                        }
                    }
                }
            }
            userassistant_panel.SetActive(true);
            default_panel.SetActive(true);
            cooltime_obj.SetActive(true);
            backgroundsetting_obj.SetActive(true);
            imagepreset_obj.SetActive(true);
            intraction_obj.SetActive(true);
            mixcardcreate_obj.SetActive(true);
            PSM.PresetMovePanel_Raycast(false);
            StartCoroutine(SettingButton_Intraction());
        }
    }

    /// <summary>
    /// Pulses the panel-setting button grey while setting mode is on, then sets it back to white.
    /// </summary>
    IEnumerator SettingButton_Intraction()
    {
        float m_t = 1.5f;
        // Curve from 255 down to 150 over 1.5 s; with flat end tangents the midpoint at 0.75 s is
        // 202.5.
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 255), new Keyframe(m_t, 150));
        float time = 0;
        do
        {
            time += Time.deltaTime;
            // Divides by 255 to get a 0 to 1 grey, e.g. 202.5 / 255 is about 0.79.
            panelsettingbutton_image.color = new Color(anim.Evaluate(time % m_t) / 255f, anim.Evaluate(time % m_t) / 255f, anim.Evaluate(time % m_t) / 255f);
            if (time >= m_t)
            {
                time = 0;
            }
            yield return null;
        } while (panelsetting_flag);

        // Runs after the do-while sees panelsetting_flag false.
        panelsettingbutton_image.color = new Color(1f, 1f, 1f);
    }

    //効果音DropDownの更新
    public void ImageListDropDownUpdate()
    {
        // Rescans only the sound folder; images are not reloaded.
        StartCoroutine(imagelist_dropdownupdate_cor());
    }

    IEnumerator imagelist_dropdownupdate_cor()
    {
        // Sounds already loaded are reloaded in place and new ones are added as entries.
        yield return StartCoroutine(SerchDirectory_AudioClip());

        List<string> keys = texturename_dic.Keys.ToList();

        op_data = new List<TMP_Dropdown.OptionData>();

        for (int k = 0; k < keys.Count; k++)
        {
            op_data.Add(new TMP_Dropdown.OptionData(Path.GetFileNameWithoutExtension(keys[k]), texture_dic[keys[k]]));
        }

        // Only regular cards refresh their image dropdown; mix cards are skipped.
        foreach (GameObject obj in panel_objs)
        {
            if (!mixing_obj_list.Contains(obj))
            {
                obj.GetComponent<LocalPortPanel_Manager>().ChangeImage_DropDown_First();
            }
        }
    }
    #endregion

    /// <summary>
    /// Keys: Escape or F5 leaves to the title unless the rename field is open, B toggles mute, G
    /// resets the gaze link lines.
    /// </summary>
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.F5))
        {
            Debug.Log("Escape");
            // shortcutkey_flag is false while the preset rename field is shown.
            if (shortcutkey_flag)
            {
                Escape_Button();
            }
        }

        // The mute toggle is started on every press.
        if (Input.GetKeyDown(KeyCode.B) )
        {
            //muteにして、静かにする
            StartCoroutine(BGM_SE_MuteManagement.MuteStateChange());
            Debug.Log("AudioSetting_Canvas.MixerChange()");
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            FindObjectOfType<GazeLinkLine_Create>().gazeLinkLineBoolReset();
        }

    }

    #region Corutineメソッド
    /// <summary>
    /// Static flag set while Timer_WaitCorutine holds its lock and cleared when it ends or on
    /// PortReset_Button.
    /// </summary>
    public static bool GroupSeccionLocal_TimerFlag = false;
    /// <summary>
    /// Locks all card buttons and the setting, back and exit buttons for waittime seconds, then
    /// re-enables every card except hit_obj and restores the buttons.
    /// </summary>
    public IEnumerator Timer_WaitCorutine(float waittime, GameObject hit_obj)
    {
        Debug.Log("Timer");
        userassistant_image.enabled = true;
        GroupSeccionLocal_TimerFlag = true;
        foreach (var obj in panel_objs)
        {
            obj.GetComponentInChildren<Button>().interactable = false;
        }

        PSM.PresetMovePanel_Raycast(false);
        panelsettingbutton_image.raycastTarget = false;
        backbutton_image.raycastTarget = false;
        exitbutton_image.raycastTarget = false;
        backbutton_image.color = OFF_COLOR;
        exitbutton_image.color = OFF_COLOR;
        panelsettingbutton_image.color = OFFCOLOR;
        // Adds the card only once, so a repeated start does not duplicate it.
        if (!playing_obj_list.Contains(hit_obj))
        {
            playing_obj_list.Add(hit_obj);
        }
        yield return new WaitForSeconds(waittime);

        // With cooldown off, hit_obj gets its ButtonMouseOver timer flag; in both branches
        // hit_obj's button is left non-interactable here.
        if (!SaveGameFree.SaveGame.Load<bool>(cooltime_flag_string, false))
        {
            foreach (var obj in panel_objs)
            {
                if (obj != hit_obj)
                {
                    obj.GetComponentInChildren<Button>().interactable = true;
                }
                else
                {
                    obj.GetComponent<ButtonMouseOver>().timer_flag = true;
                }
            }
        }
        else
        {
            foreach (var obj in panel_objs)
            {
                if (obj != hit_obj)
                {
                    obj.GetComponentInChildren<Button>().interactable = true;
                }
            }
        }


        PSM.PresetMovePanel_Raycast(true);
        panelsettingbutton_image.raycastTarget = true;
        backbutton_image.raycastTarget = true;
        exitbutton_image.raycastTarget = true;
        userassistant_image.enabled = false;
        backbutton_image.color = ON_COLOR;
        exitbutton_image.color = ON_COLOR;
        panelsettingbutton_image.color = ONCOLOR;
        GroupSeccionLocal_TimerFlag = false;
        if (playing_obj_list.Contains(hit_obj))
        {
            playing_obj_list.Remove(hit_obj);
        }

    }

    /// <summary>
    /// Static flag flipped on every call of Ratch_WaitCorutine.
    /// </summary>
    private static bool rach_wait_flag = false;
    /// <summary>
    /// Disables every other card whose work_select_prop is not 1 to 4, and toggles _obj in or out
    /// of the playing list.
    /// </summary>
    public IEnumerator Ratch_WaitCorutine(GameObject _obj)
    {
        rach_wait_flag = !rach_wait_flag;
        foreach (var obj in panel_objs)
        {
            if (obj != _obj)
            {
                try
                {
                    var wp = obj.GetComponent<LocalPortPanel_Manager>().work_select_prop;
                    // Cards with work_select_prop 1, 2, 3 or 4 keep their button active.
                    if (!(wp == 1 || wp == 2 || wp == 3 || wp == 4))
                    {
                        obj.GetComponent<Button>().interactable = false;
                        Debug.Log("ratch_wait_flag");
                    }
                }
                catch (System.NullReferenceException e)
                {
                    // Mix cards have no LocalPortPanel_Manager, so the call throws and the card is
                    // skipped.
                    Debug.Log(e);
                    continue;
                }
            }
        }
        // Each call toggles membership: the first call adds the card, the next removes it.
        if (!playing_obj_list.Contains(_obj))
        {
            playing_obj_list.Add(_obj);
        }
        else
        {
            playing_obj_list.Remove(_obj);
        }
        Debug.Log("!rach_wait_flag" + (!rach_wait_flag).ToString());
        yield return null;
    }

    /// <summary>
    /// True when the last CheckRachButtonIsPlaying found any card with a playing latch.
    /// </summary>
    public bool RatchButtonIS_Playing { get; private set; }

    /// <summary>
    /// Locks the setting, back and exit buttons, then checks every card; the lock stays if any
    /// latch is still playing and is released otherwise, re-enabling cards other than use_obj.
    /// </summary>
    public IEnumerator CheckRachButtonIsPlaying(GameObject use_obj)
    {
        PSM.PresetMovePanel_Raycast(false);
        userassistant_image.enabled = true;
        panelsettingbutton_image.raycastTarget = false;
        backbutton_image.raycastTarget = false;
        exitbutton_image.raycastTarget = false;
        backbutton_image.color = OFF_COLOR;
        exitbutton_image.color = OFF_COLOR;
        panelsettingbutton_image.color = OFFCOLOR;
        bool which = false;

        // Stops at the first playing card; mix cards are checked through the catch because they
        // lack LocalPortPanel_Manager.
        foreach (var obj in panel_objs)
        {
            try
            {


                if (obj.GetComponent<LocalPortPanel_Manager>().RatchButtonIS_Playing)
                {
                    which = true;
                    break;
                }
            }
            catch (System.NullReferenceException e)
            {
                if (obj.GetComponent<Mix_LocalPortPanel_Manager>().RatchButtonIS_Playing)
                {
                    which = true;
                    break;
                }
                Debug.Log(e);
            }
        }
        // The result is published before the one-frame wait.
        RatchButtonIS_Playing = which;
        Debug.Log("RatchButtonIS_Playing:" + RatchButtonIS_Playing.ToString());
        yield return null;

        // Nothing playing, so the lock set at the top is undone.
        if (!which)
        {
            foreach (var obj in panel_objs)
            {
                if (obj != use_obj)
                {
                    Button btn = obj.GetComponent<Button>();
                    if (!btn.interactable)
                    {
                        btn.interactable = true;
                    }
                }
            }
            PSM.PresetMovePanel_Raycast(true);
            userassistant_image.enabled = false;
            panelsettingbutton_image.raycastTarget = true;
            backbutton_image.raycastTarget = true;
            exitbutton_image.raycastTarget = true;
            backbutton_image.color = ON_COLOR;
            exitbutton_image.color = ON_COLOR;
            panelsettingbutton_image.color = ONCOLOR;
        }

    }

    /// <summary>
    /// Writes the current panel settings to XML under the 1-based preset number.
    /// </summary>
    public IEnumerator EveryTime_SetPriset()
    {
        var cor = XMLManager.NextXMLWrite((preset_dropdown.value+1).ToString(), panelSettingInfo, TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(cor);
        Debug.Log((string)cor.Current);
    }

    /// <summary>
    /// Reads the settings for sectionnumber (1-based) and the current layout into panelSettingInfo.
    /// </summary>
    public IEnumerator GetSettingPreset(string sectionnumber, bool defalt)
    {
        // 設定値の読み出し

        
            var cor = XMLManager.NextXMLRead(sectionnumber, TitleManager.createnumber.ToString(), true);
            yield return StartCoroutine(cor);
            // Assigns panelSettingInfo and yields the value, which costs one frame.
            yield return (panelSettingInfo = (XMLManager.PanelSettingInfo)cor.Current);
            Debug.Log("ReadPSI");
        
    }
    #endregion
    /// <summary>
    /// Rebuilds the board for the layout stored in panelSettingInfo: old cards and mix cards are
    /// destroyed, link data cleared, cards recreated, then the preset's card settings applied.
    /// </summary>
    IEnumerator ResetPanelObject()
    {

        //createnumber初期化
        yield return TitleManager.createnumber = int.Parse(panelSettingInfo.CreatePanelNumber);
        // The index comes from the preset, e.g. "5" gives a 4x2 grid.
        x_ = cre_x[TitleManager.createnumber];
        y_ = cre_y[TitleManager.createnumber];
        foreach (GameObject g in panel_objs)
        {
            Destroy(g);
        }

        foreach (GameObject g in CardNumber_CardObject_Dic.Values)
        {
            Destroy(g);
        }
        // Mix cards are recreated by CreatePanel through MixCard_ReadXML, so the old list is
        // dropped.
        mixing_obj_list = new List<GameObject>();

        Panel_LinkLine_Manager.ResetDataList();
        yield return null;

        pins = 0;
        donttouchpanel_obj.SetActive(true);
        // The blocking panel covers the board while it is rebuilt.
        yield return StartCoroutine(CreatePanel(x_, y_));
        // Applies the preset's card settings to the new cards.
        yield return StartCoroutine(FindObjectOfType<Preset_Setting_Manager>().PreSetLoadAndExtend_OK());
        donttouchpanel_obj.SetActive(false);
    }

    /// <summary>
    /// Sets up the preset dropdown for the current layout: wires its listener, reads preset names
    /// from XML, fills the options and labels, selects preset_dropdown_value (0-based), and applies
    /// that preset's field settings.
    /// </summary>
    IEnumerator PreSetSample_First(int preset_dropdown_value)
    {
        // Removing first keeps repeated calls from stacking listeners.
        preset_dropdown.onValueChanged.RemoveAllListeners();
        preset_dropdown.onValueChanged.AddListener(delegate {
            PresetDropdownChange();
            StartCoroutine(FindObjectOfType<Preset_Setting_Manager>().InitNameDataCheck(preset_dropdown));
        });

        // Names are stored per layout, so changing the layout gives a different name list.
        var coroutine = XMLManager.NextXML_PreSetNameRead_First(TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(coroutine);
        yield return preset_name_string = (List<string>)coroutine.Current;
        foreach (string p in preset_name_string)
        {
            Debug.Log("p:" + p);
        }

        //OptionをReset
        preset_dropdown.ClearOptions();
        preset_dropdown.AddOptions(preset_name_string);

        // Label of the card count with a leading "0", e.g. a 2x2 grid gives "04".
        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber] * cre_y[TitleManager.createnumber]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;
        // The listener is already attached, so a change of index here calls PresetDropdownChange.
        preset_dropdown.value = preset_dropdown_value;
        // Remembered by name for PresetSample_Reload.
        keep_name = preset_dropdown.captionText.text;
        yield return null;

        //すぐさま反映
        yield return StartCoroutine(XMLManager.XML_FieldSetting_First(preset_dropdown.value+1, TitleManager.createnumber));
        // Refreshes the particle name dropdown after the field settings are applied.
        FindObjectOfType<ParticleManager>().ParticleNameDropDownFirst();
        StartCoroutine(FindObjectOfType<Preset_Setting_Manager>().InitNameDataCheck(preset_dropdown));
    }

    /// <summary>
    /// Reloads the preset names and reselects the preset remembered in keep_name.
    /// </summary>
    public IEnumerator PresetSample_Reload()
    {
        // Listeners are removed during the rebuild so clearing and reselecting options does not
        // trigger a preset change; they are added again afterwards.
        preset_dropdown.onValueChanged.RemoveAllListeners();
        preset_dropdown.ClearOptions();
        var coroutine = XMLManager.NextXML_PreSetNameRead_First(TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(coroutine);
        yield return preset_name_string = (List<string>)coroutine.Current;
        foreach (string p in preset_name_string)
        {
            Debug.Log("p:" + p);
        }
        //OptionをReset
        preset_dropdown.AddOptions(preset_name_string);
        // Reselects by name, since the index of a preset can differ after the names are reread.
        preset_dropdown.value = preset_name_string.IndexOf(keep_name);
        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber] * cre_y[TitleManager.createnumber]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;
        preset_dropdown.onValueChanged.AddListener(delegate {
            PresetDropdownChange();
            StartCoroutine(FindObjectOfType<Preset_Setting_Manager>().InitNameDataCheck(preset_dropdown));
        });
        StartCoroutine(FindObjectOfType<Preset_Setting_Manager>().InitNameDataCheck(preset_dropdown));
    }
        
    IEnumerator PreSetSampleImage_Set()
    {
        yield break;
    }
    /// <summary>
    /// Handles a preset selection: remembers its name, reloads the board in a coroutine, saves the
    /// 1-based number and swaps the background.
    /// </summary>
    public void PresetDropdownChange()
    {
        keep_name = preset_dropdown.captionText.text;
        StartCoroutine(preset_dropdownchange_cor());
        // Saved 1-based, e.g. index 0 is saved as "1".
        SaveGameFree.SaveGame.Save<string>(PRESET_NUMBER, (preset_dropdown.value + 1).ToString());
        StartCoroutine(FindObjectOfType<BackGroundChange>().BackGroundXML_Exchange());
        
    }
    /// <summary>
    /// Reads the chosen preset's settings, rebuilds the board from them, then updates the labels,
    /// the rename field and the field and particle settings.
    /// </summary>
    IEnumerator preset_dropdownchange_cor()
    {
        var cor = XMLManager.NextXMLRead((preset_dropdown.value + 1).ToString(), TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(cor);
        yield return panelSettingInfo = (XMLManager.PanelSettingInfo)cor.Current;
        Debug.Log("ReadPSI");

        Debug.Log("SetPSI");
        // Waits for the full rebuild before the labels are updated.
        yield return StartCoroutine(ResetPanelObject());

        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber] * cre_y[TitleManager.createnumber]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;
        preset_inputfild.text = preset_dropdown.captionText.text;
        // Field settings use the 1-based preset number and the layout index.
        yield return StartCoroutine(XMLManager.XML_FieldSetting_First(preset_dropdown.value + 1, TitleManager.createnumber));
        FindObjectOfType<ParticleManager>().ParticleNameDropDownFirst();
    }

    /// <summary>
    /// Applies the text in the rename field as the new name of the shown preset.
    /// </summary>
    public void PreSetNameChange()
    {
        StartCoroutine(preset_dropdownname_cor());
    }

    IEnumerator preset_dropdownname_cor()
    {
        // The preset number is the caption's position in preset_name_string plus one; the name
        // stored is the one returned by the write.
        var cor = XMLManager.NextXML_PreSetNameWrite((preset_name_string.IndexOf(preset_dropdown.captionText.text) + 1).ToString(), preset_inputfild.text, TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(cor);
        var text = (string)cor.Current;
        yield return text;
        var name_num = preset_name_string.IndexOf(preset_dropdown.captionText.text);
        // The option, caption, labels and local name list are all updated to the returned name.
        preset_dropdown.options[name_num].text = text;
        preset_dropdown.captionText.text = text;
        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber] * cre_y[TitleManager.createnumber]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;
        preset_name_string[name_num] = text;
    }

    /// <summary>
    /// Writes a new name for the preset number given as a string; the stored name is yielded as the
    /// last value.
    /// </summary>
    public IEnumerator preset_dropdownname_cor(string preset_num,string new_text)
    {
        var cor = XMLManager.NextXML_PreSetNameWrite(preset_num, new_text, TitleManager.createnumber.ToString(), true);
        yield return StartCoroutine(cor);
        var text = (string)cor.Current;
        yield return text;
    }

    /// <summary>
    /// Shows or hides the rename field; while shown it is filled with the current preset name and
    /// the Escape and F5 shortcuts are off.
    /// </summary>
    public void PreSetReNamePanel()
    {
        preset_inputfild_obj.SetActive(!preset_inputfild_obj.activeSelf);
        if (preset_inputfild_obj.activeSelf)
        {
            preset_inputfild.text = preset_dropdown.captionText.text;
            shortcutkey_flag = false;
        }
        else
            shortcutkey_flag = true;

    }

    /// <summary>
    /// Fills the layout dropdown and sets it to the saved layout before adding the listener, so
    /// setting the value here does not ask the question.
    /// </summary>
    public void CreatePanelDropDown_First()
    {
        createpanel_dropdown.ClearOptions();
        // Entries match the card counts from cre_x times cre_y for indices 0 to 5.
        createpanel_dropdown.AddOptions(new List<string>(6) { "01", "02", "03", "04", "06", "08" });
        createpanel_dropdown.value = TitleManager.createnumber;

        // A change asks for confirmation through preset_changepanel; the mix-card add button is
        // hidden for layout 0, the single-card grid.
        createpanel_dropdown.onValueChanged.AddListener(delegate
       {
           CreatePanelDropDown_Change_Quetion();
           if(createpanel_dropdown.value == 0)
           {
               FindObjectOfType<VibeManUIDisplayController>().mixCardAddButton_SetActive(false);
           }
           else
           {
               FindObjectOfType<VibeManUIDisplayController>().mixCardAddButton_SetActive(true);
           }
       });

        if(createpanel_dropdown.value == 0)
        {
            FindObjectOfType<VibeManUIDisplayController>().mixCardAddButton_SetActive(false);
        }
        else
        {
            FindObjectOfType<VibeManUIDisplayController>().mixCardAddButton_SetActive(true);
        }
    }
    #region パネル数変更
    /// <summary>
    /// Only opens the confirmation panel; the answer goes to CreatePanelDropDown_Change.
    /// </summary>
    public void CreatePanelDropDown_Change_Quetion()
    {
        preset_changepanel.SetActive(true);
    }
    //パネル変更を行った時
    public void CreatePanelDropDown_Change(bool is_reset_prisetnumber)
    {
        //変更する場合
        if (is_reset_prisetnumber)
        {
            // Confirmed: the layout is saved, the preset list rebuilt keeping the current index,
            // and the preset reloaded.
            Debug.Log("Debug3");
            TitleManager.createnumber = createpanel_dropdown.value;
            SaveGameFree.SaveGame.Save<int>(PANEL_CREATE, TitleManager.createnumber);
            // PreSetSample_First runs only up to its first yield before PresetDropdownChange
            // starts, after which both coroutines proceed in turn.
            StartCoroutine(PreSetSample_First(preset_dropdown.value));
            PresetDropdownChange();
            preset_changepanel.SetActive(false);
            return;
        }
        //変更しない場合
        Debug.Log("Debug");
        // Cancelled: restoring the value fires the listener and reopens the question panel, so the
        // panel is closed on the next line.
        createpanel_dropdown.value = TitleManager.createnumber;
        preset_changepanel.SetActive(false);

    }
    /// <summary>
    /// With which true it switches to layout value, selects the first preset and reloads; with
    /// which false it does nothing.
    /// </summary>
    public void CreatePanelDropDown_Change(int value, bool which)
    {
        if(which)
        {
            Debug.Log("Here");
            // Selects the first preset before the layout changes.
            preset_dropdown.value = 0;
            TitleManager.createnumber = value;
            SaveGameFree.SaveGame.Save<int>(PANEL_CREATE, TitleManager.createnumber);
            StartCoroutine(PreSetSample_First(preset_dropdown.value));
            PresetDropdownChange();
            return;
        }
        Debug.Log("Debug2");

    }
    #endregion

    /// <summary>
    /// 混合パネル作成部分
    /// </summary>
    #region
    //gameobject => panel_objsに入っている　以上に出力
    /*混合パネルを作った時点で、Instantiateされる/
    /mixing_objlistに所属したGameObjectは書き換えられない窓をもつ。*/
    
    public void MixingPanelCreating(XMLManager.MixCardSetting mcs)
    {
        // Guards against a call before Start has created the list.
        if(mixing_obj_list == null)
        {
            mixing_obj_list = new List<GameObject>();
        }
        GameObject mixobj = Instantiate(mixing_panel_prefab, panel_parent.transform);
        // The first sibling is drawn first, so mix cards sit behind the grid cards.
        mixobj.transform.SetAsFirstSibling();
        // Uses the scale of the last grid build so mix cards match the grid cards.
        mixobj.GetComponent<RectTransform>().localScale *= mix_pow;
        mixobj.GetComponent<Button>().onClick.AddListener(delegate { ClickPinButton(mixobj); });

        foreach (Image im in mixobj.GetComponentsInChildren<Image>())
        {
            if (im.tag == "hidepanel")
            {
                im.GetComponent<Image>().enabled = false;
            }
            if (im.tag == "imagewaku")
            {
                im.GetComponent<Image>().enabled = false;
            }
        }

        // Appended in step with panel_objs so the shared indices stay aligned.
        var panelsetting = mixobj.GetComponent<Mix_LocalPortPanel_Manager>().setting_buttons;
        panelsettings_list.Add(panelsetting);
        panelsetting.SetActive(false);

        var dragsetting = mixobj.GetComponent<Mix_LocalPortPanel_Manager>().dragmove_buttons;
        dragsettings_list.Add(dragsetting);
        dragsetting.SetActive(false);

        // Listed in both panel_objs and mixing_obj_list, which other methods use to tell mix cards
        // from regular ones.
        panel_objs.Add(mixobj);
        mixing_obj_list.Add(mixobj);

        // A setting read from XML is used as is and pins is not advanced.
        if (mcs != null)
        {
            mixobj.GetComponent<Mix_LocalPortPanel_Manager>().mcs = mcs;
        }
        else
        {
            // A new card gets a fresh setting numbered by the incremented pins and written to XML
            // under the current 1-based preset and the layout from panelSettingInfo.
            mcs = new XMLManager.MixCardSetting();
            // The first new card after a rebuild gets number 1, since pins is reset to 0.
            pins++;
            XMLManager.XML_MixCard_AddWrite(preset_dropdown.value+1, int.Parse(panelSettingInfo.CreatePanelNumber), pins, mcs);
            mixobj.GetComponent<Mix_LocalPortPanel_Manager>().mcs = mcs;
        }
        // Called last, after the setting is assigned, so the card starts with its setting in
        // place.
        mixobj.GetComponent<Mix_LocalPortPanel_Manager>().Start_Method();
    }

    /*パネル再構成の場合はこれ使って*/
    void MixCard_ReadXML()
    {
        // Reads every saved mix card of the current preset and layout and recreates each with its
        // stored setting.
        XMLManager.MixCardSetting[] mcss = XMLManager.XML_MixCard_Read(preset_dropdown.value + 1, int.Parse(panelSettingInfo.CreatePanelNumber));
        foreach (var mcs in mcss)
        {
            MixingPanelCreating(mcs);
        }
    }

    /// <summary>
    /// Button handler: null makes MixingPanelCreating create and save a new setting.
    /// </summary>
    public void MixingPanelCreating_Button()
    {
        MixingPanelCreating(null);
    }
    #endregion
}
