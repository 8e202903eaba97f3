/*
 * Drives the online panel board: it loads saved settings, scans image and sound folders into
 * name-keyed dictionaries, reads the selected preset through XMLManager and lays out a grid of
 * panel prefabs plus any saved mix-card panels. StartManager fixes the startup order: PSI is read
 * first, then the texture and audio dictionaries are filled, because CreatePanel builds its
 * dropdown options from them and MixCard_ReadXML needs PSI.CreatePanelNumber. Grid size is one
 * shared index, TitleManager.createnumber_online, which selects columns and rows from cre_x/cre_y
 * and the XML panel-count key from cre_exchange. Changing the preset or grid size rereads PSI and
 * destroys and rebuilds every panel. A settings toggle shows per-panel setting and drag overlays
 * and dims unselected panels, and the remaining handlers save dwell time, select mode, cool time
 * and preset names through SaveGame or XMLManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BayatGames.SaveGameFree;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;
using System.IO;

using static XMLManager;
using System.Xml.Serialization;

public class OnlinePortPanelStates : MonoBehaviour
{
    /// <summary>
    /// SaveGame key for the grid-size index. The saved value indexes cre_x, cre_y and cre_exchange,
    /// so it has to be 0 or 1.
    /// </summary>
    private const string PANEL_CREATE_ONLINE = "titlemanager_createnumber_online";
    /// <summary>
    /// SaveGame key for the selected preset, stored as a 1-based number in string form, so dropdown
    /// index 0 is saved as "1".
    /// </summary>
    private const string PRESET_NUMBER = "preset_number_online";
    /// <summary>
    /// Offset added to the 1-based preset number to form the mix-card XML key; preset 3 reads and
    /// writes key 13. It is also the starting capacity of preset_name_string.
    /// </summary>
    private const int online_key_num = 10;
    //

    public int pins { get; set; } = 0;

    /// <summary>
    /// Set to true only on the last step of StartManager, after every directory scan and the first
    /// panel build have finished.
    /// </summary>
    public bool directory_download_complete_flag { get; private set; } = false;

    //定数
    //paneloff contorl
    Color ONCOLOR = new Color(1f, 1f, 1f);
    /// <summary>
    /// Tints for the settings button image in SettingButton.
    /// </summary>
    Color OFFCOLOR = new Color(0.3f, 0.3f, 0.3f);

    //ONやOFFやOFFはInteractableなボタン用, ON_OFFはマウス移動システム用
    Color ON_COLOR = new Color(1f, 1f, 1f);
    /// <summary>
    /// OFF_COLOR marks the inactive select-mode images and ModeON_COLOR marks the active one in
    /// SelectModeButton.
    /// </summary>
    Color OFF_COLOR = new Color(0.4f, 0.4f, 0.4f);
    Color ModeON_COLOR = new Color(1f, 0.7f, 0.25f);
    //

    private const int pin_startindex = 2;
    private const int pin_count = 10;

    //Serialize(Inspector表示)
    //AssistantSetting
    [SerializeField]
    GameObject userassistant_panel;
    [SerializeField]
    TextMeshProUGUI dwelltime_tmp;
    [SerializeField]
    Image[] selectmode_image;

    /// <summary>
    /// SaveGame keys for the dwell time (seconds, float) and for the select mode index.
    /// </summary>
    private const string dwell_ = "dwell_time";
    private const string selectmode_ = "select_mode_enter";

    //

    public static int selectmode_flag;
    //

    //userassistancepanels' image
    [SerializeField]
    public Image userassistant_image;
    //

    //SceneController
    [SerializeField]
    private GameObject voicechatpanel_obj;
    //AssistantSetting
    //panels

    float space = 20f;

    [SerializeField]
    GameObject panel_prefab;
    [SerializeField]
    public GameObject panel_parent;

    /// <summary>
    /// Holds grid panels and mix-card panels together. Each add here is paired with one add to
    /// panelsettings_list and one to dragsettings_list, in the same order, so ClickPinButton and
    /// SettingButton can use panel_objs.IndexOf to find a panel's overlays.
    /// </summary>
    public List<GameObject> panel_objs { get; private set; }
    /// <summary>
    /// Count of Image components on the panel prefab, recomputed on every CreatePanel.
    /// </summary>
    int image_length;
    public List<GameObject> panelsettings_list;
    /// <summary>
    /// Filled only for grid panels; mix-card panels have no move settings entry.
    /// </summary>
    List<GameObject> movesettings_list;
    [SerializeField]
    Image panelsettingbutton_image;
    //
    //voicechat
    public Dictionary<string, string> texturename_dic { get; set; }//string[0] is filename,[1] is extension.
    /// <summary>
    /// Every key of texturename_dic has a sprite here: the default button sprite, a loaded image,
    /// or speaker_sprite for a sound-only entry.
    /// </summary>
    public Dictionary<string, Sprite> texture_dic { get; private set; }
    [SerializeField]
    Sprite speaker_sprite;
    [SerializeField]
    AudioSource audiorecorder_audiosource;
    //

    //dropdownbox
    public List<TMP_Dropdown.OptionData> op_data { get; private set; }
    /// <summary>
    /// Label lists rebuilt on each CreatePanel; their entry order is the dropdown index order.
    /// </summary>
    public List<string> vibework_list { get; private set; }
    public List<string> panelscale_list { get; private set; }
    public List<string> panelrotate_list { get; private set; }
    public List<string> panelopacity_list { get; private set; }
    //

    //MainPanelsSetting
    [SerializeField]
    GameObject default_panel;
    GameObject defaultset_obj;
    [SerializeField]
    Sprite defalt_sprite_button, defalt_sprite_butter, videochatdefalt_spriite;
    [SerializeField]
    AudioSource selectSE;
    //

    //Menu_BackgroundImageButton
    [SerializeField]
    GameObject backgroundimagesetting_obj;

    //mixcardsetting
    [SerializeField]
    GameObject mixcardcreatepanel_obj;

    //Pclicksetting
    public bool panelsetting_flag { get; private set; }
    //

    //presetsetting
    [SerializeField]
    GameObject presetpanel_obj;
    [SerializeField]
    TextMeshProUGUI preset_text_tmp;

    //save
    int x_ = 4;
    int y_ = 2;

    static bool shortcutkey_flag = false;
    //

    //CoolTimeSettings
    [SerializeField]
    Toggle cooltime_toggle;
    [SerializeField]
    GameObject cooltime_raycast;
    [SerializeField]
    GameObject cooltime_obj;
    [SerializeField]
    TMP_Dropdown cooltime_dropdown;
    private const string cooltime_string = "cooltime_dropdown";
    private const string cooltime_flag_string = "coolime_flag";
    private const string cooltime_time_string = "cooltime_time";
    /// <summary>
    /// Cool time labels; CoolTimeDropDown_Change turns a label into seconds by cutting at the first
    /// 's', so "10s" becomes 10.
    /// </summary>
    List<string> cooltime_list = new List<string>() { "0s", "1s", "5s", "10s", };
    //

    //PresetRelatedSetting
    [SerializeField]
    public TMP_Dropdown preset_dropdown;
    /// <summary>
    /// Caption of the preset chosen last. It is static, so it outlives this component, and
    /// PresetSample_Reload uses it to select the same preset again after rebuilding the options.
    /// </summary>
    private static string keep_name;
    /// <summary>
    /// Placeholder preset names; PreSetSample_First and PresetSample_Reload replace the list with
    /// the names read from XML.
    /// </summary>
    List<string> preset_name_string = new List<string>(online_key_num) {
        "01", "02", "03", "04" , "05" , "06" , "07" , "08" , "09" , "10" ,
        };

    [SerializeField]
    TextMeshProUGUI preset_number_tmp;
    [SerializeField]
    TMP_InputField preset_inputfild;
    [SerializeField]
    GameObject preset_inputfild_obj;

    //CreateNumSetting
    [SerializeField]
    TMP_Dropdown createpanel_dropdown;
    /// <summary>
    /// Dwell time in seconds, loaded in Awake and changed in steps of 0.1 by DwellTimeChange.
    /// </summary>
    public float dwell_time { get; private set; }
    //

    public float _cooltime { get; set; }

    //
    [SerializeField]
    GameObject preset_changepanel;
    //XML設定
    public XMLManager.PanelSettingInfo PSI { get; set; }

    //pins related

    [SerializeField]
    GameObject mixing_panel_prefab;
    /// <summary>
    /// Mix-card panels created since the last reset; they are also in panel_objs.
    /// </summary>
    public List<GameObject> mixing_obj_list { get; set; }
    /// <summary>
    /// Scale factor from the latest CreatePanel, applied to each mix-card panel so it matches the
    /// grid panels.
    /// </summary>
    float mix_pow;

    //CreateCardNumber

    public Dictionary<string, GameObject> CardNumber_CardObject_Dic { get; private set; }

    // DictionaryIDKeyPanelObject
    public List<UnityEngine.GameObject> dragsettings_list { get; set; }
    /// <summary>
    /// Same keys as texturename_dic. The value is null for an image entry and an AudioClip for a
    /// sound entry or for an image that has a matching .wav.
    /// </summary>
    public Dictionary<string, AudioClip> textureaudio_dic { get; set; }
    #region　MonobehaviorMethod
    private void Awake()
    {
        directory_download_complete_flag = false;
        // The select sound stays muted until selectSE_On runs, so the SelectModeButton call at the
        // end of StartManager plays no sound at startup.
        selectSE.volume = 0f;

        pins = 0;

        // With no saved value, the dwell time starts at 2 seconds.
        dwell_time = SaveGame.Load<float>(dwell_, 2f);
        // A step of 0 leaves dwell_time unchanged (the decrease branch adds 0) and only refreshes
        // the label and saves the value.
        DwellTimeChange(0);

        StartCoroutine(StartManager());
    }


    private void Start()
    {
        StartCoroutine(selectSE_On());
    }

    IEnumerator selectSE_On()
    {
        yield return new WaitForSeconds(0.5f);
        // Half a second after Start the select sound gets its normal volume back.
        selectSE.volume = 0.5f;
    }

    private IEnumerator StartManager()
    {
        // The saved grid index is read before anything else, because every XML call below passes
        // cre_exchange at this index.
        TitleManager.createnumber_online = SaveGame.Load<int>(PANEL_CREATE_ONLINE, defaultValue: 0);

        // Index 0 gives a 2x2 grid and index 1 a 4x2 grid.
        x_ = cre_x[TitleManager.createnumber_online];
        y_ = cre_y[TitleManager.createnumber_online];

        // Preset numbers are 1-based strings; the first preset is the default.
        string start_preset = SaveGame.Load<string>(PRESET_NUMBER, defaultValue: "1");

        // PSI must be loaded here, before CreatePanel reads PSI.CreatePanelNumber through
        // MixCard_ReadXML.
        yield return StartCoroutine(GetSettingPreset(start_preset, true));

        // Images are scanned before sounds, so a .wav with the same base name as an image attaches
        // its clip to the image entry and does not create a new one.
        yield return StartCoroutine(SerchDirectory());

        yield return StartCoroutine(SerchDirectory_AudioClip());

        //presetrelated
        yield return StartCoroutine(PreSetSample_First((int.Parse(start_preset) - 1)));
        CreatePanelDropDown_First();
        Panel_LinkLine_Manager.ResetDataList();//前のシーンのミックスカードを残さない
        //presetrelated

        yield return StartCoroutine(CreatePanel(x_, y_));
        // With no saved mode, mode 2 is applied; the select sound is still muted at this point.
        SelectModeButton(SaveGame.Load<int>(selectmode_, 2));

        directory_download_complete_flag = true;
        yield break;
    }

    IEnumerator SerchDirectory()
    {
        // Fresh dictionaries on every scan. The default button entry goes in first with an empty
        // extension, so it becomes the first dropdown option.
        texturename_dic = new();
        texture_dic = new();
        textureaudio_dic = new();

        string defaltbutton = "ボタン";
        texture_dic.Add(defaltbutton, defalt_sprite_button);
        texturename_dic.Add(defaltbutton, "");

        foreach (OptionManager.ImageProfile ip in OptionManager.ImageFile_Profile_List)
        {
            if (ip.use_flag)
            {
                //読み込みディレクトリパス
                string directory_path = ip.path;

                DirectoryInfo d_inf = new(directory_path);
                string[] serch_extention = { "png", "jpg", "jpeg", "gif", "bmp" };

                // Only the top level of each enabled folder is read. A file is taken only if its
                // name splits on '.' into exactly two parts with an image extension in any letter
                // case, so "a.b.png" is skipped. If two folders hold the same base name, the first
                // one found is kept.
                foreach (FileInfo fi in d_inf.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
                {

                    string FileName_all = fi.Name;
                    string[] s_name = fi.Name.Split('.');

                    if (s_name.Length == 2 && serch_extention.Contains(s_name[1].ToLower()) && !texturename_dic.ContainsKey(s_name[0]))
                    {
                        texturename_dic.Add(s_name[0], s_name[1]);

                        // AddTexture removes the name from texturename_dic again if the image
                        // fails to load, so the dictionaries keep the same keys.
                        AddTexture(directory_path + '/' + (fi.Name), s_name[0]);
                    }
                }

            }

        }

        yield return null;
    }

    IEnumerator SerchDirectory_AudioClip()
    {
        // A relative path, resolved against the working directory; subfolders are searched as
        // well.
        string directory_path = "./YOUR_RESOURCES/SOUND_BOX/";

        if (Directory.Exists(directory_path))
        {

            DirectoryInfo d_inf = new(directory_path);
            string[] serch_extention = { "wav" };

            IEnumerable<FileInfo> files = d_inf.EnumerateFiles("*", SearchOption.AllDirectories);
            Debug.Log("DirectoryCount : " + files.Count().ToString());
            Debug.Log("Heresss");

            foreach (FileInfo fi in files)
            {
                string FileName_all = fi.Name;
                string[] s_name = fi.Name.Split('.');
                // The key is the text before the first '.', and the check below needs the second
                // part to be "wav".
                FileName_all = s_name[0];

                if (s_name.Length >= 2 && serch_extention.Contains(s_name[1].ToLower()))
                {

                    // If the name already exists with a null clip (an image entry), the clip is
                    // attached to that entry. A name that already has a clip is skipped.
                    if (textureaudio_dic.ContainsKey(FileName_all))
                    {
                        if (textureaudio_dic[FileName_all] == null)
                        {
                            yield return StartCoroutine(LoadAudioClip(true, directory_path, fi, s_name));
                        }
                    }
                    else
                    {
                        yield return StartCoroutine(LoadAudioClip(false, directory_path, fi, s_name));
                    }
                }
            }


        }
        else
        {
            Debug.Log("NotFiles : " + directory_path);
        }

        yield break;

    }


    /// <summary>
    /// Polls the WWW request once per frame until it is done. With tex_exist true, only the clip in
    /// textureaudio_dic is replaced. Otherwise a new entry is added to all three dictionaries,
    /// using speaker_sprite as its picture. A clip that fails to load is logged and nothing is
    /// added.
    /// </summary>
    private IEnumerator LoadAudioClip(bool tex_exist, string directory_path, FileInfo fi, string[] p)
    {
        if (tex_exist)
        {
            using WWW www = new(fi.FullName);
            while (!www.isDone)
            {
                yield return null;
            }

            AudioClip clip = www.GetAudioClip(false, true);
            if (clip.loadState != AudioDataLoadState.Loaded)
            {
                UnityEngine.Debug.Log("Failed to load AudioClip.");
                yield break;
            }

            textureaudio_dic[p[0]] = clip;
        }

        else
        {
            using WWW www = new(fi.FullName);
            while (!www.isDone)
            {
                yield return null;
            }

            AudioClip clip = www.GetAudioClip(false, true);
            if (clip.loadState != AudioDataLoadState.Loaded)
            {
                UnityEngine.Debug.Log("Failed to load AudioClip.");
                yield break;
            }

            if (!texturename_dic.ContainsKey(p[0]))
            {
                texturename_dic.Add(p[0], p[1]);
                textureaudio_dic.Add(p[0], clip);
                texture_dic.Add(p[0], speaker_sprite);
            }
        }
    }

    private void AddTexture(string path, string name)
    {
        Texture2D tex = LoadTextureFromFile(path);

        if (tex != null)
        {
            // Builds the sprite from the whole texture with its pivot at the bottom-left corner,
            // and sets a null clip so the name is known as an image entry.
            Sprite addsprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);

            texture_dic.Add(name, addsprite);
            textureaudio_dic.Add(name, null);

            return;
        }
        else
        {
            texturename_dic.Remove(name);
        }
    }

    /// <summary>
    /// Returns null if the file is missing, if decoding fails, or if any exception is thrown, and
    /// logs each case. BMP files are decoded by the B83 loader, GIFs through a temporary PNG, and
    /// everything else by Texture2D.LoadImage.
    /// </summary>
    public static Texture2D LoadTextureFromFile(string filePath)
    {
        if (!System.IO.File.Exists(filePath))
        {
            Debug.LogError("ファイルが存在しません: " + filePath);
            return null;
        }

        try
        {
            byte[] fileData = System.IO.File.ReadAllBytes(filePath);
            // The 2x2 size is only a placeholder; LoadImage resizes the texture to the image it
            // decodes.
            Texture2D tex = new(2, 2);
            string ext = System.IO.Path.GetExtension(filePath).ToLower();
            string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);

            if (ext == ".bmp")
            {
                byte[] m_bmpImageData = File.ReadAllBytes(filePath); 
                B83.Image.BMP.BMPLoader bmpLoader;
                bmpLoader = new B83.Image.BMP.BMPLoader(); 
                B83.Image.BMP.BMPImage bmpImage =  bmpLoader.LoadBMP(m_bmpImageData); 
                Texture2D bmpTexture2D =  bmpImage.ToTexture2D();
                // Uploads the decoded pixels to the GPU and makes the texture non-readable, which
                // frees the CPU-side copy.
                bmpTexture2D.Apply(false, true);
                return bmpTexture2D;
            }
            else if (ext == ".gif")
            {
                // GIFファイルの場合: 静止画（最初のフレーム）だけを読み込んでTextureに変換
                Debug.Log("GIFファイルを静止画として読み込みました: " + filePath);

                // Only frame 0 of the GIF is used. It is written as a PNG named after the source
                // plus "_conv.png" under YOUR_RESOURCES, read back into a texture, and the PNG is
                // deleted afterwards.
                Gif.Components.GifDecoder decoder = new();
                decoder.Read(filePath);

                System.Drawing.Image firstFrame = decoder.GetFrame(0);

                string saveDirectoryPath = @".\YOUR_RESOURCES\"+fileName+"_conv.png";

                firstFrame.Save(saveDirectoryPath, System.Drawing.Imaging.ImageFormat.Png);

                firstFrame.Dispose();
                decoder.GetImage().Dispose();


                while(!File.Exists(saveDirectoryPath))
                {
                    
                }

                Stream str = new FileStream(saveDirectoryPath, FileMode.Open, FileAccess.Read);
                BinaryReader br = new(str);
                byte[] fileData2 = br.ReadBytes((int)br.BaseStream.Length);
                br.Close();
                str.Close();


                Texture2D tex2 = new(4, 4);
                tex2.Apply(false, true);

                 _ = tex2.LoadImage(fileData2);
                Sprite spr = Sprite.Create(tex2,new Rect(0, 0, tex2.width, tex2.height), Vector2.zero);

                tex = tex2;
                File.Delete(saveDirectoryPath);
                    return tex;

            }

            else {
                    
                    // LoadImage decodes PNG or JPG data. When it returns false, the empty texture
                    // is destroyed so it doesn't stay in memory.
                    if (tex.LoadImage(fileData))
                    {
                        return tex;
                    }

                    else
                    {
                        UnityEngine.Debug.LogError("画像の読み込みに失敗しました: " + filePath + " (拡張子: " + ext + ")");
                        UnityEngine.Object.DestroyImmediate(tex);
                        return null;
                    }
                }
        }

        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("ファイル読み込みエラー: " + ex.Message + " ファイル: " + filePath);
            return null;
        }
    }

    /// <summary>
    /// Adds the video-chat entry to the dropdown of each panel. A NullReferenceException from one
    /// panel is caught and logged, so the remaining panels are still updated.
    /// </summary>
    public void VideoChatDataAddToAllPanel(string video_name)
    {
        foreach (GameObject g in panel_objs)
        {
            try
            {
                g.GetComponent<OnlinePortPanel_Manager>().AddImage_DropdownIsVideoChat(video_name, videochatdefalt_spriite);
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e);
            }
        }
    }

    #endregion

    #region PanelSetting
    //Panelを作る（プレハブを複製して子オブジェクトにする
    private IEnumerator CreatePanel(int x_obj, int y_obj)
    {
        // Layout example: prefab 200x200, space 20, grid 4x2, parent 1600x900. need_size is
        // 1360x765 and the raw grid is 4*200+2*4*20 = 960 by 2*200+2*2*20 = 480. ReScale returns
        // min(1360/960, 765/480) ≈ 1.417, so panel_size becomes 1360x680.
        Vector2 pre_size = panel_prefab.GetComponent<RectTransform>().sizeDelta;

        Vector2 parent_size = panel_parent.GetComponentInParent<RectTransform>().sizeDelta;

        Debug.Log(parent_size);

        Vector2 need_size = parent_size * 0.85f;

        float x_size_need = (x_obj * pre_size.x + 2 * x_obj * space);
        float y_size_need = (y_obj * pre_size.y + 2 * y_obj * space);
        Vector2 images_size = new(x_size_need, y_size_need);

        float power = 1;
        //拡大縮小
        power = ReScale(x_obj, y_obj, par_size: need_size, chi_size: images_size);
        need_size = images_size * power;

        //image_length = 背景画像の数 + 数字画像の数
        image_length = panel_prefab.GetComponentsInChildren<Image>().Length;

        //元のペーパーサイズへ戻す
        panel_parent.GetComponent<RectTransform>().sizeDelta = parent_size;

        Vector2 panel_size = need_size;

        // One option for each texturename_dic key, paired with its sprite from texture_dic; the
        // scans ensure every key exists there.
        List<string> key_list = texturename_dic.Keys.ToList();

        op_data = new List<TMP_Dropdown.OptionData>();
        for (int t = 0; t < key_list.Count; t++)
        {
            op_data.Add(new TMP_Dropdown.OptionData(key_list[t], texture_dic[key_list[t]]));
        }

        // Supplies the custom duration shown in the fifth entry of the work-mode list.
        string longest_wait_time = XMLManager.XML_ShotTime_Read(99);

        // Indices 0-3 are the work modes, 4 is the custom duration, and 5-9 are fixed durations.
        vibework_list = new List<string>();
        {
            vibework_list.Add("ワンショット");
            vibework_list.Add("ラッチ");
            vibework_list.Add("ラッチ(点滅)");
            vibework_list.Add("ロールオーバー");
            vibework_list.Add(" " + longest_wait_time + "sec(カスタム)");
            vibework_list.Add(" 1sec");
            vibework_list.Add(" 5sec");
            vibework_list.Add(" 10sec");
            vibework_list.Add(" 30sec");
            vibework_list.Add(" 1min");
        }

        panelscale_list = new List<string>();
        {
            panelscale_list.Add("最小");
            panelscale_list.Add("小");
            panelscale_list.Add("中");
            panelscale_list.Add("大");
            panelscale_list.Add("最大");
        }
        panelrotate_list = new List<string>();
        {
            panelrotate_list.Add("0度");
            panelrotate_list.Add("90度");
            panelrotate_list.Add("180度");
            panelrotate_list.Add("270度");
            panelrotate_list.Add("左右反転");
            panelrotate_list.Add("上下反転");
        }
        panelopacity_list = new List<string>();
        {
            panelopacity_list.Add("不透明");
            panelopacity_list.Add("半透明");
            panelopacity_list.Add("透明");
        }
        panelsettings_list = new List<GameObject>();
        movesettings_list = new List<GameObject>();
        //
        dragsettings_list = new List<GameObject>();

        mix_pow = power;

        //Destory
        if (CardNumber_CardObject_Dic != null)
        {
            foreach (GameObject g in CardNumber_CardObject_Dic.Values)
            {
                Destroy(g);
            }
        }

        CardNumber_CardObject_Dic = new Dictionary<string, GameObject>();

        //Destroy
        if (panel_objs != null)
        {
            foreach (GameObject g in panel_objs)
            {
                Destroy(g);
            }

        }

        //EveryTimeSeting
        panel_objs = new List<GameObject>();

        // Panels are created row by row, so panel_objs index = r * x_obj + c.
        for (int r = 0; r < y_obj; r++)
        {
            for (int c = 0; c < x_obj; c++)
            {
                GameObject panel_obj = Instantiate(panel_prefab);
                panel_obj.transform.SetParent(panel_parent.transform, false);
                // With the numbers above and the parent at 0,0: x = -80 - 680 + 190*(2c+1), so the
                // columns sit at -570, -190, 190 and 570. y = 40 + 340 - 190*(2r+1), so the rows
                // sit at 190 and -190. The grid is centred on the parent.
                float x = panel_parent.transform.localPosition.x - space * x_obj - panel_size.x / 2 + (panel_size.x / x_obj / 2 + space) * (2 * c + 1);
                float y = panel_parent.transform.localPosition.y + space * y_obj + panel_size.y / 2 - (panel_size.y / y_obj / 2 + space) * (2 * r + 1);
                UnityEngine.Debug.Log(panel_parent.transform.localPosition.y + panel_size.y / 2);
                UnityEngine.Debug.Log((panel_size.y / y_obj / 2 + space / 2) * (2 * r + 1));

                panel_obj.transform.localPosition = new Vector3(x, y, 1);

                // The layout factor multiplies the prefab's own scale instead of replacing it.
                panel_obj.GetComponent<RectTransform>().localScale *= power;

                // panel_obj is declared inside the loop, so each lambda captures its own panel.
                panel_obj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ClickPinButton(panel_obj);
                });

                // Every panel starts with its "hidepanel" overlay and its "imagewaku" frame
                // hidden.
                foreach (Image image in panel_obj.GetComponentsInChildren<Image>())
                {
                    if (image.tag == "hidepanel")
                    {
                        image.GetComponent<Image>().enabled = false;
                    }
                    else if (image.tag == "imagewaku")
                    {
                        image.GetComponent<Image>().enabled = false;
                    }
                }

                // Setting and drag overlays start hidden and are appended in step with panel_objs,
                // so both lists keep the same index as the panel.
                GameObject settings_obj = panel_obj.GetComponent<OnlinePortPanel_Manager>().setting_buttons;
                panelsettings_list.Add(settings_obj);
                settings_obj.SetActive(false);

                GameObject movesettings_obj = panel_obj.GetComponent<OnlinePortPanel_Manager>().movesetting_buttons;
                movesettings_list.Add(movesettings_obj);
                movesettings_obj.SetActive(false);

                GameObject dragsetting_Obj = panel_obj.GetComponent<OnlinePortPanel_Manager>().dragmove_buttons;
                dragsettings_list.Add(dragsetting_Obj);
                dragsetting_Obj.SetActive(false);

                panel_objs.Add(panel_obj);
            }
        }

        // Mix cards are rebuilt one frame later, after the Destroy calls above have taken effect.
        yield return null;

        MixCard_ReadXML();
        yield break;
    }

    /// <summary>
    /// 2横縦画面感で画像の大きさを調節をする関数
    /// </summary>
    /// <param name="x_obj">横に表示させるパネル数を入力します</param>
    /// <param name="y_obj">縦に表示させるパネル数を入力します</param>
    /// <param name="par_size">親のサイズを入力してください</param>
    /// <param name="chi_size">子のサイズを今回は入力します</param>
    /// <returns></returns>
    private float ReScale(int x_obj, int y_obj, Vector2 par_size, Vector2 chi_size)
    {
        // Returns the smaller of the two ratios, so the scaled grid fits the parent in both width
        // and height.
        float power = 1;

        float x_Power = par_size.x / chi_size.x;
        float y_Power = par_size.y / chi_size.y;

        if (x_Power < y_Power)
        {
            power = x_Power;
        }
        else
        {
            power = y_Power;
        }

        return power;

    }


    /// <summary>
    /// Selects obj: its frame is shown, it is drawn in front of its siblings by SetAsLastSibling,
    /// and it is stored as defaultset_obj. Every other panel loses its frame. In settings mode the
    /// selected panel's overlays are shown, while the others hide theirs and show their "hidepanel"
    /// overlay.
    /// </summary>
    public void ClickPinButton(GameObject obj)
    {
        foreach (GameObject panel_obj in panel_objs)
        {
            if (panel_obj == obj)
            {
                foreach (Image image in panel_obj.GetComponentsInChildren<Image>())
                {
                    if (image.tag == "hidepanel")
                    {
                        image.GetComponent<Image>().enabled = false;
                    }
                    else if (image.tag == "imagewaku")
                    {
                        image.GetComponent<Image>().enabled = true;
                    }
                }

                if (panelsetting_flag)
                {
                    panelsettings_list[panel_objs.IndexOf(panel_obj)].SetActive(true);
                    dragsettings_list[panel_objs.IndexOf(panel_obj)].SetActive(true);
                }

                panel_obj.transform.SetAsLastSibling();

                defaultset_obj = panel_obj;
            }
            else
            {
                Image[] imagetext = panel_obj.GetComponentsInChildren<Image>();
                foreach (Image image in imagetext)
                {
                    if (image.tag == "hidepanel")
                    {
                        image.GetComponent<Image>().enabled = false;
                    }
                    else if (image.tag == "imagewaku")
                    {
                        image.GetComponent<Image>().enabled = false;
                    }
                }

                if (panelsetting_flag)
                {
                    panelsettings_list[panel_objs.IndexOf(panel_obj)].SetActive(false);
                    dragsettings_list[panel_objs.IndexOf(panel_obj)].SetActive(false);

                    foreach (Image image in imagetext)
                    {
                        if (image.tag == "hidepanel")
                        {
                            image.GetComponent<Image>().enabled = true;
                        }
                    }
                }
            }
        }
        if (default_panel != null)
        {
            // Enables the second Button under default_panel (index 1, inactive buttons included),
            // now that a panel has been selected.
            default_panel.GetComponentsInChildren<Button>(true)[1].interactable = true;
        }
    }

    #endregion

    public IEnumerator SceneMove_Judge(string cause)
    {
        // The grid index and 1-based preset are saved and PSI is written to XML before the cause
        // is checked, so every cause saves first.
        SaveGame.Save<int>(PANEL_CREATE_ONLINE, TitleManager.createnumber_online);
        SaveGame.Save<string>(PRESET_NUMBER, (preset_dropdown.value + 1).ToString());

        var cor = XMLManager.NextXMLWrite(
            (preset_dropdown.value + 1).ToString(), 
            PSI, 
            cre_exchange[TitleManager.createnumber_online].ToString(), 
            false);
        yield return StartCoroutine(cor);
        yield return cor.Current;

        yield return null;

        // "escape" goes on to disconnect and return to the title scene, "exit" quits the
        // application, and any other cause stops after saving.
        switch (cause)
        {
            case "escape":
                break;
            case "exit":
                Application.Quit();
                yield break;
            default:
                yield break;
        }

        //online用に分岐させる
        if (PhotonNetwork.connected)
        {
            // The disconnect is marked as self-initiated before the room is left.
            FindObjectOfType<PhotonConnectionManager>().isSelfDisconnect = true;
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.Disconnect();
        }

        FindObjectOfType<LoadingScene>().LoadTitleScene();
    }

    #region pinpanelsetting

    /// <summary>
    /// Toggles settings mode. Leaving it hides every setting and drag overlay, every "hidepanel"
    /// overlay and the side setting panels. Entering it makes every panel clickable, shows the
    /// overlays of the panel whose frame is visible, dims the others with "hidepanel", shows the
    /// side panels and starts the button pulse. userassistant_panel is active in both modes.
    /// </summary>
    public void SettingButton()
    {
        FindObjectOfType<OnlineMouseMoveInputManager>().ResetMouseMoveParam();
        if (panelsetting_flag)
        {
            panelsetting_flag = false;

            panelsettingbutton_image.color = OFFCOLOR;

            foreach (GameObject g in panelsettings_list)
            {
                if (g.activeSelf == true)
                {
                    g.SetActive(false);
                }
            }

            foreach (GameObject panel_obj in panel_objs)
            {
                foreach (Image image in panel_obj.GetComponentsInChildren<Image>())
                {
                    if (image.tag == "hidepanel")
                    {
                        image.GetComponent<Image>().enabled = false;
                    }
                }
            }

            foreach (GameObject g in dragsettings_list)
            {
                if (g.activeSelf == true)
                {
                    g.SetActive(false);
                }
            }

            userassistant_panel.SetActive(true);
            voicechatpanel_obj.SetActive(false);
            if (default_panel != null)
            {
                default_panel.SetActive(false);
            }
            cooltime_obj.SetActive(false);
            backgroundimagesetting_obj.SetActive(false);
            mixcardcreatepanel_obj.SetActive(false);

            presetpanel_obj.SetActive(false);
            return;
        }


        panelsetting_flag = true;

        panelsettingbutton_image.color = ONCOLOR;

        foreach (GameObject panel_obj in panel_objs)
        {
            panel_obj.GetComponent<Button>().interactable = true;
        }

            foreach (GameObject panel_obj in panel_objs)
            {
                Image[] imagetext = panel_obj.GetComponentsInChildren<Image>();
                foreach (Image image in imagetext)
                {
                    if (image.tag == "imagewaku")
                    {
                        // An enabled "imagewaku" frame marks the panel selected by ClickPinButton.
                        if (image.enabled)
                        {
                            panelsettings_list[panel_objs.IndexOf(panel_obj)].SetActive(true);
                            dragsettings_list[panel_objs.IndexOf(panel_obj)].SetActive(true);
                        }
                        else
                        {
                            foreach (Image i in imagetext)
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
        voicechatpanel_obj.SetActive(true);
        if (default_panel != null)
        {
            default_panel.SetActive(true);
        }
        cooltime_obj.SetActive(true);
        backgroundimagesetting_obj.SetActive(true);
        mixcardcreatepanel_obj.SetActive(true);
        presetpanel_obj.SetActive(true);

        // The pulse coroutine keeps running until panelsetting_flag is cleared.
        StartCoroutine(SettingButton_Intraction());
    }

    IEnumerator SettingButton_Intraction()
    {
        float m_t = 1.5f;
        // Over 1.5 s the grey level falls from 255/255 = 1.0 to 150/255 ≈ 0.59, then time wraps to
        // 0 and the fall repeats.
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 255), new Keyframe(m_t, 150));
        float time = 0;
        // The body always runs at least once; the flag is checked after each frame and the button
        // returns to white when the loop ends.
        do
        {
            time += Time.deltaTime;
            panelsettingbutton_image.color = new Color(anim.Evaluate(time % m_t) / 255, anim.Evaluate(time % m_t) / 255, anim.Evaluate(time % m_t) / 255);
            if (time >= m_t) time = 0f;
            yield return null;
        } while (panelsetting_flag);

        panelsettingbutton_image.color = new Color(1, 1, 1);
    }

    /// <summary>
    /// Plays the clip for a dropdown item name. Image entries with a null clip and unknown names
    /// play nothing.
    /// </summary>
    public void RecordChack(string itemtext)
    {
        Debug.Log("Item" + itemtext);

        //text from dropdowns text
        //if not having audiofile

        if (textureaudio_dic.ContainsKey(itemtext))
        {
            if (textureaudio_dic[itemtext] != null)
            {
                audiorecorder_audiosource.clip = textureaudio_dic[itemtext];
                audiorecorder_audiosource.Play();
            }
        }
    }

    /// <summary>
    /// Passes which to MouseOver_WorkingText on every panel; a NullReferenceException from one
    /// panel is caught and logged so the rest are still updated.
    /// </summary>
    void MouseOverSettings(bool which)
    {
        foreach (var g in panel_objs)
        {
            try
            {
                g.GetComponent<OnlinePortPanel_Manager>().
                    MouseOver_WorkingText(which);
            }
            catch (NullReferenceException e)
            {
                Debug.Log(e);
            }
        }
    }

    #endregion//

    #region SliderSetting

    /// <summary>
    /// Modes 0-3 highlight image 0, 3, 1 and 4 in that order. Image 2 is hidden only in mode 0.
    /// Mode 1 turns mouse-over on, and mode 3 turns on mouse-move input. Any other value changes no
    /// images but is still saved and passed to OnlinePortPanel_Manager.modeselect_flag and
    /// selectmode_flag.
    /// </summary>
    public void SelectModeButton(int mode)
    {
        //SelectSE

        selectSE.PlayOneShot(selectSE.clip);
        Debug.Log("SystemSE_On");
        //
        switch (mode)
        {
            case 0:
                selectmode_image[0].color = ModeON_COLOR;
                selectmode_image[1].color = OFF_COLOR;
                selectmode_image[2].enabled = false;
                selectmode_image[3].color = OFF_COLOR;
                selectmode_image[4].color = OFF_COLOR;
                MouseOverSettings(false);
                FindObjectOfType<OnlineMouseMoveInputManager>().IsMouseMoveInput = false;
                break;
            case 1:
                selectmode_image[3].color = ModeON_COLOR;
                selectmode_image[0].color = OFF_COLOR;
                selectmode_image[2].enabled = true;
                selectmode_image[1].color = OFF_COLOR;
                selectmode_image[4].color = OFF_COLOR;
                MouseOverSettings(true);
                FindObjectOfType<OnlineMouseMoveInputManager>().IsMouseMoveInput = false;
                break;
            case 2:
                selectmode_image[1].color = ModeON_COLOR;
                selectmode_image[0].color = OFF_COLOR;
                selectmode_image[2].enabled = true;
                selectmode_image[3].color = OFF_COLOR;
                selectmode_image[4].color = OFF_COLOR;
                MouseOverSettings(false);
                FindObjectOfType<OnlineMouseMoveInputManager>().IsMouseMoveInput = false;
                break;
            case 3:
                selectmode_image[0].color = OFF_COLOR;
                selectmode_image[1].color = OFF_COLOR;
                selectmode_image[2].enabled = true;
                selectmode_image[3].color = OFF_COLOR;
                selectmode_image[4].color = ModeON_COLOR;
                MouseOverSettings(false);
                FindObjectOfType<OnlineMouseMoveInputManager>().IsMouseMoveInput = true;
                break;
            default:
                break;
        }
        SaveGame.Save<int>(selectmode_, mode);
        OnlinePortPanel_Manager.modeselect_flag = mode;
        selectmode_flag = mode;
    }

    public void DwellTimeChange(int value)
    {
        // value is in tenths of a second, so +1 adds 0.1. The bound is checked before the step, so
        // raising stops once dwell_time reaches 5 and lowering stops at 0.2; a step taken from
        // just inside a bound can land up to one step beyond it.
        if (value > 0)
        {
            if (dwell_time < 5) dwell_time += value / 10f;
        }
        else
        {
            if (dwell_time > 0.2f) dwell_time += value / 10f;
        }
        // The label shows one decimal, for example "2.0s".
        dwelltime_tmp.text = dwell_time.ToString("F1") + "s";
        SaveGame.Save<float>(dwell_, dwell_time);
    }

    #endregion//

    #region CoolTimeDropDown

    public void CoolTimeDropDown_First()
    {
        // Saves the toggle state, fills the dropdown from cooltime_list and selects the first
        // entry ("0s").
        SaveGame.Save<bool>(cooltime_flag_string, cooltime_toggle.isOn);

        cooltime_dropdown.ClearOptions();
        foreach (string s in cooltime_list)
        {
            cooltime_dropdown.options.Add(new TMP_Dropdown.OptionData(s));
        }
        cooltime_dropdown.value = 0;
    }

    public void CoolTimeDropDown_Change()
    {
        // "5s".Split('s')[0] is "5", so _cooltime becomes 5. The dropdown index, the toggle state
        // and the seconds are saved under separate keys.
        _cooltime = float.Parse(cooltime_list[cooltime_dropdown.value].Split('s')[0]);
        SaveGame.Save<int>(cooltime_string, cooltime_dropdown.value);
        SaveGame.Save<bool>(cooltime_flag_string, cooltime_toggle.isOn);
        SaveGame.Save<float>(cooltime_time_string, _cooltime);
        Debug.Log("Here");
    }

    public void CoolTimeManager()
    {
        if (cooltime_toggle.isOn)
        {
            // When cool time is on, the raycast blocker is hidden; when it is off, the blocker is
            // shown.
            cooltime_raycast.SetActive(false);
        }
        else
        {
            cooltime_raycast.SetActive(true);
        }
        SaveGame.Save<bool>(cooltime_flag_string, cooltime_toggle.isOn);

    }

    #endregion//

    #region PresetRelatedSetting

    public IEnumerator EveryTime_SetPriset()
    {
        // Writes the current PSI to the selected 1-based preset, under the current grid's
        // panel-count key.
        var cor = XMLManager.NextXMLWrite((preset_dropdown.value + 1).ToString(), PSI, cre_exchange[TitleManager.createnumber_online].ToString(), false);
        yield return StartCoroutine(cor);
        Debug.Log((string)cor.Current);
        yield break;
    }

    public IEnumerator GetSettingPreset(string sectionnumber, bool defalt)
    {
        // Reads the given preset number under the current grid's panel-count key and stores the
        // result in PSI.
        var cor = XMLManager.NextXMLRead(
            sectionnumber,
            cre_exchange[TitleManager.createnumber_online].ToString(), false);
        yield return StartCoroutine(cor);
        yield return PSI = (XMLManager.PanelSettingInfo)cor.Current;
        Debug.Log("ReadPSI");

        yield break;
    }



    #region OnlinekooSetting

    /// <summary>
    /// Maps the grid index to the panel-count key that XMLManager uses: index 0 gives 3 and index 1
    /// gives 5. ResetPanelObject does the reverse lookup with IndexOf.
    /// </summary>
    int[] cre_exchange = new int[] { 3, 5, };

    private IEnumerator ResetPanelObject()
    {
        List<int> cre_nums_exchangednums = cre_exchange.ToList();
        // PSI.CreatePanelNumber must be one of the cre_exchange values. Otherwise IndexOf returns
        // -1 and the cre_x/cre_y lookups below throw.
        int n = cre_nums_exchangednums.IndexOf(int.Parse(PSI.CreatePanelNumber));

        yield return (TitleManager.createnumber_online = n);

        x_ = cre_x[TitleManager.createnumber_online];
        y_ = cre_y[TitleManager.createnumber_online];

        // The grid index may change here, so panels, cards, mix-card lists and link lines are all
        // cleared before CreatePanel builds the new grid.
        foreach (GameObject g in panel_objs)
        {
            Destroy(g);
        }
        foreach (GameObject g in CardNumber_CardObject_Dic.Values)
        {
            Destroy(g);
        }
        mixing_obj_list = new List<GameObject>();
        Panel_LinkLine_Manager.ResetDataList();
        yield return null;

        // Resetting the counter makes the next new mix card get id 1.
        pins = 0;

        yield return StartCoroutine(CreatePanel(x_, y_));
    }

    #endregion //

    IEnumerator PreSetSample_First(int preset_dropdown_value)
    {
        // Each call adds one more listener. CreatePanelDropDown_Change removes all listeners
        // before calling this, so only one is active afterwards.
        preset_dropdown.onValueChanged.AddListener(delegate
        {
            PresetDropdownChange();

        });

        var coroutine = XMLManager.NextXML_PreSetNameRead_First(cre_exchange[TitleManager.createnumber_online].ToString(), false);

        yield return StartCoroutine(coroutine);
        yield return preset_name_string = (List<string>)coroutine.Current;

        foreach (string s in preset_name_string)
        {
            Debug.Log("p:" + s);
        }
        preset_dropdown.ClearOptions();
        preset_dropdown.AddOptions(preset_name_string);
        // The label is "0" plus the panel count: a 2x2 grid gives "04" and a 4x2 grid gives "08".
        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber_online] * cre_y[TitleManager.createnumber_online]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;

        // Setting a different index raises onValueChanged, which runs PresetDropdownChange through
        // the listener added above.
        preset_dropdown.value = preset_dropdown_value;
        yield return null;

        // Passes the 1-based preset and the panel-count key to the XMLManager field setup.
        yield return StartCoroutine(XMLManager.XML_FieldSetting_First((preset_dropdown.value + 1), cre_exchange[TitleManager.createnumber_online]));
    }

    public IEnumerator PresetSample_Reload()
    {
        // Listeners are removed first, so rebuilding the options and restoring the selection don't
        // trigger PresetDropdownChange; the listener is added again at the end.
        preset_dropdown.onValueChanged.RemoveAllListeners();
        preset_dropdown.ClearOptions();

        var coroutine = XMLManager.NextXML_PreSetNameRead_First(cre_exchange[TitleManager.createnumber_online].ToString(), false);
        yield return StartCoroutine(coroutine);
        yield return preset_name_string = (List<string>)coroutine.Current;

        foreach (string s in preset_name_string)
        {
            Debug.Log("p:" + s);
        }

        preset_dropdown.AddOptions(preset_name_string);
        // Selects the option whose name matches keep_name, the caption saved on the last preset
        // change.
        preset_dropdown.value = preset_name_string.IndexOf(keep_name);

        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber_online] * cre_y[TitleManager.createnumber_online]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;

        preset_dropdown.onValueChanged.AddListener(delegate
        {
            PresetDropdownChange();
        });
    }

    /// <summary>
    /// Stores the caption, starts the PSI reread and grid rebuild, and saves the 1-based preset at
    /// once. The background update runs as a separate coroutine alongside the rebuild.
    /// </summary>
    public void PresetDropdownChange()
    {
        keep_name = preset_dropdown.captionText.text;
        StartCoroutine(preset_dropdownchange_cor());
        SaveGame.Save<string>(PRESET_NUMBER, (preset_dropdown.value + 1).ToString());

        StartCoroutine(FindObjectOfType<BackGroundChange>().BackGroundXML_Exchange());
    }

    IEnumerator preset_dropdownchange_cor()
    {
        // Reads the newly selected preset. ResetPanelObject then rebuilds the grid to the size
        // that preset stores, after which the labels and the rename field show the new caption.
        var cor = XMLManager.NextXMLRead((preset_dropdown.value + 1).ToString(), cre_exchange[TitleManager.createnumber_online].ToString(), false);
        yield return StartCoroutine(cor);
        yield return PSI = (XMLManager.PanelSettingInfo)cor.Current;
        Debug.Log("ReadPSI");
        Debug.Log("SetPSI");
        yield return StartCoroutine(ResetPanelObject());

        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber_online] * cre_y[TitleManager.createnumber_online]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;
        preset_inputfild.text = preset_dropdown.captionText.text;
    }

    public void PreSetNameChange()
    {
        StartCoroutine(preset_dropdownname_cor());
        
        return;
    }

    /// <summary>
    /// The preset number is the 1-based position of the current caption in preset_name_string.
    /// XMLManager returns the stored name, and that value, not the raw input, is written to the
    /// option, caption, labels and list.
    /// </summary>
    IEnumerator preset_dropdownname_cor()
    {
        string s = "0" + (x_ * y_).ToString();
        var cor = XMLManager.NextXML_PreSetNameWrite((preset_name_string.IndexOf(preset_dropdown.captionText.text) + 1).ToString(), preset_inputfild.text, cre_exchange[TitleManager.createnumber_online].ToString(), false);
        yield return StartCoroutine(cor);
        string t = (string)cor.Current;

        yield return t;
        int i = preset_name_string.IndexOf(preset_dropdown.captionText.text);

        preset_dropdown.options[i].text = t;
        preset_dropdown.captionText.text = t;
        preset_number_tmp.text = "0" + (cre_x[TitleManager.createnumber_online] * cre_y[TitleManager.createnumber_online]).ToString();
        preset_text_tmp.text = preset_number_tmp.text + "枚モード: " + preset_dropdown.captionText.text;
        preset_name_string[i] = t;
    }

    /// <summary>
    /// Writes a name for the given preset number and yields the name XMLManager returns; the
    /// dropdown is left untouched.
    /// </summary>
    public IEnumerator preset_dropdownname_cor( string preset_num,string new_text)
    {
        var cor = XMLManager.NextXML_PreSetNameWrite(preset_num, new_text, cre_exchange[TitleManager.createnumber_online].ToString(), false);
        yield return StartCoroutine(cor);
        string t = (string)cor.Current;
        yield return t;
    }


    public void PreSetReNamePanel()
    {
        // Opening the rename field fills it with the current caption and clears shortcutkey_flag;
        // closing it sets the flag again.
        preset_inputfild_obj.SetActive(!preset_inputfild_obj.activeSelf);
        if (preset_inputfild_obj.activeSelf)
        {
            shortcutkey_flag = false;
            preset_inputfild.text = preset_dropdown.captionText.text;
        }
        else
        {
            shortcutkey_flag = true;
        }
        return;
    }

    #endregion //
    #region CreateNumSetting
    /// <summary>
    /// Columns and rows per grid index: index 0 is 2x2 (4 panels) and index 1 is 4x2 (8 panels),
    /// matching the "04"/"08" options.
    /// </summary>
    int[] cre_x = new int[] { 2, 4, };
    int[] cre_y = new int[] { 2, 2, };

    public void CreatePanelDropDown_First()
    {
        createpanel_dropdown.ClearOptions();
        createpanel_dropdown.AddOptions(new List<string>(2) { "04", "08" });
        // The value is set before the listener is added, so this assignment doesn't open the
        // confirmation panel.
        createpanel_dropdown.value = TitleManager.createnumber_online;
        createpanel_dropdown.onValueChanged.AddListener(delegate { CreatePanelDropDown_Change_Quetion(); });
    }

    public void CreatePanelDropDown_Change_Quetion()
    {
        // Changing the grid size only opens the confirmation panel; CreatePanelDropDown_Change
        // applies or reverts the change.
        preset_changepanel.SetActive(true);
    }

    public void CreatePanelDropDown_Change(bool which)
    {
        // Confirming drops the preset listeners, selects preset index 0, saves the new grid index,
        // reloads the preset names (which adds the listener back) and rebuilds through
        // PresetDropdownChange.
        if (which)
        {
            preset_dropdown.onValueChanged.RemoveAllListeners();
            preset_dropdown.value = 0;
            TitleManager.createnumber_online = createpanel_dropdown.value;
            SaveGame.Save<int>(PANEL_CREATE_ONLINE, TitleManager.createnumber_online);
            StartCoroutine(PreSetSample_First(preset_dropdown.value));
            PresetDropdownChange();
            preset_changepanel.SetActive(false);
        }
        else
        {
            // The revert assignment still fires the dropdown's listener, which opens the
            // confirmation panel again, so the panel is hidden after it.
            createpanel_dropdown.value = TitleManager.createnumber_online;
            preset_changepanel.SetActive(false);
        }
    }

    /// <summary>
    /// Same as the confirm path above, but with a given grid index; it doesn't change
    /// createpanel_dropdown or the confirmation panel.
    /// </summary>
    public void CreatePanelDropDown_Change(int value, bool which)
    {
        if (which)
        {
            Debug.Log("Here");
            preset_dropdown.onValueChanged.RemoveAllListeners();
            preset_dropdown.value = 0;
            TitleManager.createnumber_online = value;
            SaveGame.Save<int>(PANEL_CREATE_ONLINE, TitleManager.createnumber_online);
            StartCoroutine(PreSetSample_First(preset_dropdown.value));
            PresetDropdownChange();
        }
        else
        {
            Debug.Log("Debug2");
        }
    }

    #endregion//

    #region Google_PinpolicyKey

    private static char split_char = ',';

    #region MixingPanel Methods

    /// <summary>
    /// Must run after CreatePanel, because it uses mix_pow and appends to the lists CreatePanel
    /// created. The mix card is added to panel_objs, panelsettings_list and dragsettings_list (not
    /// movesettings_list), which keeps their indices aligned.
    /// </summary>
    public void MixingPanelCreating(XMLManager.MixCardSetting mcs)
    {
        if (mixing_obj_list == null)
        {
            mixing_obj_list = new List<GameObject>();
        }
        GameObject mixing_panel_obj = Instantiate(mixing_panel_prefab, panel_parent.transform);

        mixing_panel_obj.GetComponent<RectTransform>().localScale *= mix_pow;

        mixing_panel_obj.GetComponent<Button>().onClick.AddListener(() =>
        {
            ClickPinButton(mixing_panel_obj);
        });
        foreach (Image image in mixing_panel_obj.GetComponentsInChildren<Image>())
        {
            if (image.tag == "hidepanel")
            {
                image.GetComponent<Image>().enabled = false;
            }
            else if (image.tag == "imagewaku")
            {
                image.GetComponent<Image>().enabled = false;
            }
        }

        GameObject settings_obj = mixing_panel_obj.GetComponent<Mix_LocalPortPanel_Manager>().setting_buttons;
        panelsettings_list.Add(settings_obj);
        settings_obj.SetActive(false);

        GameObject dragsetting_Obj = mixing_panel_obj.GetComponent<Mix_LocalPortPanel_Manager>().dragmove_buttons;
        dragsettings_list.Add(dragsetting_Obj);
        dragsetting_Obj.SetActive(false);


        panel_objs.Add(mixing_panel_obj);
        mixing_obj_list.Add(mixing_panel_obj);

        if (mcs != null)
        {
            mixing_panel_obj.GetComponent<Mix_LocalPortPanel_Manager>().mcs = mcs;
        }
        else
        {

            // With no record given, a new one is written under key online_key_num + preset, for
            // example 12 for preset 2. ++pins increments first, so the first new card after a
            // reset gets id 1.
            mcs = new MixCardSetting();
            XMLManager.XML_MixCard_AddWrite(online_key_num + (preset_dropdown.value + 1), int.Parse(PSI.CreatePanelNumber), ++pins, mcs);
            mixing_panel_obj.GetComponent<Mix_LocalPortPanel_Manager>().mcs = mcs;
        }

        // Start_Method runs only after mcs has been assigned, whether the record was loaded or
        // new.
        mixing_panel_obj.GetComponent<Mix_LocalPortPanel_Manager>().Start_Method();
    }

    //読み込み

    void MixCard_ReadXML()
    {
        // Loads every mix-card record for the current preset and panel count and creates one panel
        // for each. Loaded records are passed in, so pins is not advanced.
        MixCardSetting[] mcs_array = XMLManager.XML_MixCard_Read(online_key_num + (preset_dropdown.value + 1), int.Parse(PSI.CreatePanelNumber));
        foreach (var mcs in mcs_array)
        {
            MixingPanelCreating(mcs);
        }
    }

    //ボタンに対する作成命令

    public void MixingPanelCreating_Button()
    {
        // A null record makes MixingPanelCreating write a new record.
        MixingPanelCreating(mcs: null);
    }

    #endregion

    #endregion
}
