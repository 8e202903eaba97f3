using System.IO;                                                    // ファイル入出力用
using System.Collections;                                           //コルーチン
using System.Collections.Generic;                                   //リスト取得のために必要
using UnityEngine;                                                  //Unityのサブコンポーネント利用のために必須
using UnityEngine.UI;                                               // UI操作に必須
using UnityEngine.EventSystems;
using TMPro;                                                        // TextMeshPro用

/// <summary>
/// This panel combines several pin slots into one card. It shows images or webcams per slot and
/// saves scale, opacity and interaction settings through XMLManager. On click it sends one message
/// per pin in pin_number_list.
/// </summary>
public class Mix_LocalPortPanel_Manager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler{
    const string cooltime_flag_string = "coolime_flag";
    /// <summary>
    /// Example: preset 0 is key 1 locally and key 11 online. This keeps online entries apart from
    /// local ones in XML_Write and DeleteObject.
    /// </summary>
    const int online_key_num = 10;//オンライン設定でデータを保存するときに、-6つpanel_numberの設定変更を行ったため、加えるkeyの値
    const int pin_startindex = 1;
    //ローカルかオンラインか判別するフラグ
    static bool localscene_flag;


    [SerializeField] public GameObject parent_obj;          // パネルを全部入れた<Canvas>
    [SerializeField] private GameObject whiteout_image;     // 背景を塗りつぶす白色画像
    [SerializeField] public GameObject setting_buttons;    // settingを集めたパネル
    [SerializeField] public GameObject dragmove_buttons;   // ドラッグ移動調整フラググループ
    [SerializeField] private GameObject delete_buttons;        // 削除確認グループ
    [SerializeField] public GameObject movereset_button;   // 位置調整ボタン
    [SerializeField] public GameObject movesetting_buttons;// 位置調整複数を集めたパネル
    [SerializeField] private TMP_Dropdown image_dropdown;        // パネル選択肢ドロップダウン
    [SerializeField] public TMP_Dropdown work_dropdown;        // パネル選択肢ドロップダウン
    [SerializeField] private TMP_Dropdown rotate_dropdown;       // reodate_dropdown
    [SerializeField] private TMP_Dropdown scale_dropdown;          // パネルのサイズを調整するリスト
    [SerializeField] private TMP_Dropdown opacity_dropdown; // パネルの色不透明度を調整するリスト
    [SerializeField] private TMP_Dropdown intraction_dropdown; // 画面上のインタラクションエフェクト調整リスト
    [SerializeField] private Toggle intraction_reject_toggle; // 画面上のインタラクションエフェクト調整リスト
    [SerializeField] private TextMeshProUGUI name_tmp;      // 名前の場所を指定するタイトル
    [SerializeField] private TextMeshProUGUI work_tmp;      // 名前の場所を指定するタイトル
    [SerializeField] private GameObject user_image_obj;     // 動作しているのがwebカメラだった場合に表示するオブジェクト

    /// <summary>
    /// There is one child per mixed slot. Index i is paired with mcs.FourNumber[i] and
    /// mcs.FourImageName[i], so those arrays must be at least this long.
    /// </summary>
    [SerializeField] private GameObject[] image_clone;

    [SerializeField] private TextMeshProUGUI workingstate_tmp;      // パネル操作中情報を表示するタイトル
    [SerializeField] private Image waku_under;                     // 窓枠下半分
    [SerializeField] private Image waku_top;                       // 窓枠上半分
    [SerializeField] private Image waku_left;                      // 窓枠左半分
    [SerializeField] private Image waku_right;                     // 窓枠右半分
    [SerializeField] private Image dwell_image;
    [SerializeField] private Sprite webcam_sprite;
    [SerializeField] private Sprite fourtex_sprite;

    private GroupSessionLocal GSL;      // ローカルのセッションマネージャを取得
    private OnlinePortPanelStates OPPS; // オンラインのパネリストマネージャから呼び出す
    private VibeManStates VMS; // オンラインのパネリストマネージャから呼び出す
    private PhotonVideoChatManager PVCM;  // webカメラの管理者を取得    
    private ParticleManager PM;           // パーティクルの管理者を取得
    private ButtonMouseOver BMO;          // ポインタが乗っているか確認するフラグを持つ


    private const float movelength = 10f; //パネル移動用 X,Y

    Vector3 firstlocalscale;
    public bool rach_on_flag { get; private set; }
    Vector3 firstlocalposition;
    public bool RatchButtonIS_Playing { get; private set; }
    /// <summary>
    /// Keys are slot indices into image_clone. Values are pin numbers parsed from mcs.FourNumber.
    /// </summary>
    public Dictionary<int, int> pin_number_list { get; set; }
    public Dictionary<int, string> image_name_list { get; set; }

    readonly Color color_rach = new Color(255f / 255f, 40f / 255f, 127f / 255f);
    readonly Color color_vibe = new Color(30f / 255f, 255f / 255f, 203f / 255f);

    /// <summary>
    /// This array must keep the same length and order as color_list, because one random index picks
    /// from both.
    /// </summary>
    static string[] color_name_list =
        {
            "レッド",
            "ワイン",
            "イエロー",
            "オリーブ",
            "ライム",
            "グリーン",
            "アクア",
            "シアン",
            "ブルー",
            "ネイビー",
            "マゼンタ",
            "パープル"
        };
    static Color[] color_list =
        {
            Color.red,
            new Color(128f/255f,0f,0f),
            Color.yellow,
            new Color(128f/255f,128f/255f,0f),
            new Color(0f,255f/255f,0f),
            new Color(0f,128f/255f,0f),
            new Color(0f,255f/255f,255f/255f),
            new Color(0f,128f/255f,128f/255f),
            Color.blue,
            new Color(0f,0f,128f/255f),
            new Color(255f/255f,0f,255f/255f),
            new Color(128f/255f,0f,128f/255f),
        };
    public Color this_image_color { get; private set; }

    private List<string> name_list;   // リストの文字列比較用
    private int select_webcam_device_number;  // 動作させているwebカメラの番号

    private int random_num;
    public bool online_state_receve_flag { get; set; }

    private bool enter_flag;
    private float time;
    private Image t_image;
    private Button this_btn;
    private Vector3 drag_button_pos;
    private Vector3 delete_button_pos;
    private Vector3 movereset_button_pos;
    [SerializeField] private GameObject button_max_waku;
    private IEnumerator RachOn_So_Wait_cor;
    private bool blinking_bool;
    [SerializeField] private TextMeshProUGUI px_time_tmp;

    /// <summary>
    /// 起動時初期化の呼び出し
    /// </summary>
    void Awake() {//パネル設定生成
        // Resetting the position also redraws the link lines, because lines follow panel
        // positions.
        movereset_button.GetComponent<Button>().onClick.AddListener(() => {
            DefaultPosition_Button();
            DrawLinkLine();
        });

        delete_buttons.SetActive(false);
        movereset_button.SetActive(false);
        {
            //SetOption用にまとめる
            List<GameObject> temp_list = new List<GameObject>(2);
            temp_list.Add(delete_buttons);
            temp_list.Add(movereset_button);
            // PanelSetting_OnEnableCheck receives the delete and reset groups so it can manage
            // them with the settings panel.
            setting_buttons.GetComponent<PanelSetting_OnEnableCheck>().setting_set_obj_list = temp_list;
        }

        // This needs an object tagged Button_SE that has an AudioSource, or it throws.
        StartCoroutine(SetOptionSEtoButton());
    }

    IEnumerator SetOptionSEtoButton() {
        AudioSource aud = GameObject.FindGameObjectWithTag("Button_SE").GetComponent<AudioSource>();
        var temp = setting_buttons.GetComponentsInChildren<Button>();
        // Listeners are attached only to buttons present at Awake. Buttons added under
        // setting_buttons later play no sound.
        foreach (var button_component in temp) {
            button_component.onClick.AddListener(() => {
                aud.PlayOneShot(aud.clip);
            });
        }
        movereset_button.GetComponent<Button>().onClick.AddListener(() => {
            aud.PlayOneShot(aud.clip);
        });
        delete_buttons.GetComponent<Button>().onClick.AddListener(() => {
            aud.PlayOneShot(aud.clip);
        });


        yield return null;
    }
    /// <summary>
    /// Mixを初期設定
    /// </summary>
    public void Start_Method() {
        pin_number_list = new Dictionary<int, int>();   // ピン番号リストの初期化
        image_name_list = new Dictionary<int, string>();   // 画像名リストの初期化
        t_image = GetComponentInChildren<Image>();
        rach_on_flag = false;                           // パネルの動作状態の初期化
        firstlocalposition = parent_obj.transform.localPosition;
        // This captures the prefab scale and position before any ChangeScale runs. Every scale
        // step is relative to this value.
        firstlocalscale = parent_obj.transform.localScale;//最初のパネルのスケールサイズを保持。
        {
            float st_sc;

            //settingボタンをパネルのスケールに依存しないために逆数倍する
            var fton_firstscale=2.1f;
            // Child controls get a fixed base scale divided by the parent scale, so they keep the
            // same on-screen size at any panel scale. For example, a parent at 0.5 gives the
            // buttons about 3.99.
            var button_firstscale=new Vector3(1.9949999f,1.9949999f,fton_firstscale);
            setting_buttons.transform.localScale=button_firstscale;
            // Saved offsets are multiplied by this ratio so the controls keep a constant
            // world-space distance from the scaled panel.
            st_sc=setting_buttons.transform.localScale.x/parent_obj.transform.localScale.x;
            Debug.Log("s:"+setting_buttons.transform.localScale);
            Debug.Log("p:"+parent_obj.transform.localScale);
            setting_buttons.transform.localScale=new Vector3(setting_buttons.transform.localScale.x/parent_obj.transform.localScale.x,setting_buttons.transform.localScale.y/parent_obj.transform.localScale.y,setting_buttons.transform.localScale.z/parent_obj.transform.localScale.z);

            // Original offsets are stored once here. ChangeScale recomputes from them, so repeated
            // rescaling does not compound.
            delete_button_pos=delete_buttons.transform.localPosition;
            delete_buttons.transform.localScale=button_firstscale;
            delete_buttons.transform.localScale=new Vector3(delete_buttons.transform.localScale.x/parent_obj.transform.localScale.x,delete_buttons.transform.localScale.y/parent_obj.transform.localScale.y,delete_buttons.transform.localScale.z/parent_obj.transform.localScale.z);

            delete_buttons.transform.localPosition=delete_button_pos*st_sc;

            drag_button_pos=dragmove_buttons.transform.localPosition;
            dragmove_buttons.transform.localScale=button_firstscale;
            dragmove_buttons.transform.localScale=new Vector3(dragmove_buttons.transform.localScale.x/parent_obj.transform.localScale.x,dragmove_buttons.transform.localScale.y/parent_obj.transform.localScale.y,dragmove_buttons.transform.localScale.z/parent_obj.transform.localScale.z);
            dragmove_buttons.transform.localPosition=drag_button_pos*st_sc;
            movereset_button_pos=movereset_button.transform.localPosition;
            movereset_button.transform.localScale=button_firstscale;
            movereset_button.transform.localScale=new Vector3(movereset_button.transform.localScale.x/parent_obj.transform.localScale.x,movereset_button.transform.localScale.y/parent_obj.transform.localScale.y,movereset_button.transform.localScale.z/parent_obj.transform.localScale.z);

            movereset_button.transform.localPosition=movereset_button_pos*st_sc;

            button_max_waku.transform.localScale=(firstlocalscale*1.5f)/(parent_obj.transform.localScale.x*setting_buttons.transform.localScale.x);

            name_tmp.gameObject.transform.localScale=new Vector3(fton_firstscale,fton_firstscale,fton_firstscale);
            name_tmp.gameObject.transform.localScale=new Vector3(name_tmp.gameObject.transform.localScale.x/parent_obj.transform.localScale.x,name_tmp.gameObject.transform.localScale.y/parent_obj.transform.localScale.y,name_tmp.gameObject.transform.localScale.z/parent_obj.transform.localScale.z);
            work_tmp.gameObject.transform.localScale=new Vector3(fton_firstscale,fton_firstscale,fton_firstscale);
            work_tmp.gameObject.transform.localScale=new Vector3(work_tmp.gameObject.transform.localScale.x/parent_obj.transform.localScale.x,work_tmp.gameObject.transform.localScale.y/parent_obj.transform.localScale.y,work_tmp.gameObject.transform.localScale.z/parent_obj.transform.localScale.z);
        }
        {//動作状態プロセス取得。コンポーネントの取得
            // 動作状態.コンポーネントを取得
            if (!PhotonNetwork.connected) {
                GSL = FindObjectOfType<GroupSessionLocal>();
                localscene_flag = true;
            } else {
                OPPS = FindObjectOfType<OnlinePortPanelStates>();
                VMS = FindObjectOfType<VibeManStates>();
                localscene_flag = false;

            }
            // Webカメラの操作タスクを行う卓越クラスから、機能紐づきタスクを取得。
            PVCM = FindObjectOfType<PhotonVideoChatManager>();

            PM = FindObjectOfType<ParticleManager>();

            //パネルにポインタがあるかのチェック
            BMO = GetComponent<ButtonMouseOver>();

            this_btn = GetComponent<Button>();
        }

        // ここからイベント追加
        {
            StartCoroutine(MixingImageRect_Set());
            StartCoroutine(MixingImageCollider_Set());
            // One index chooses both the colour name and the colour, keeping the label and the
            // fill consistent.
            random_num = Random.Range(0, color_name_list.Length);
            name_tmp.text = "Mix " + color_name_list[random_num];
            whiteout_image.GetComponent<Image>().color = color_list[random_num];

            this_image_color = color_list[random_num];
            foreach (var clone_image in image_clone) {
                // GetComponentsInChildren includes the clone itself, and index 1 is the second
                // Image found. Each clone needs at least two Images.
                clone_image.GetComponentsInChildren<Image>()[1].color = color_list[random_num];
            }

            rotate_dropdown.captionText.text="";

            // FourPanelイベントに自身を追加
            parent_obj.GetComponent<Button>().onClick.AddListener(() => {
                ClickPinButton(parent_obj);
            });

            // ドロップダウンリストを作製（画像の名前リストは作成後に配列に格納）
            ChangeImage_DropDown_First();
            ChangeWriteVibeMan_DropDown_First();
            ChangeScale_DropDown_First();
            ChangeOpacity_DropDown_First();
            ChangeIntraction_DropDown_First();
            ChangeMovePositionSet_First();
        }
        // This registration is undone in DeleteObject.
        Panel_LinkLine_Manager.Add_MixPanelScript(this);


    }

    /// <summary>
    /// This registers the slot rects as overlap targets one frame later. Only panels not in
    /// mixing_obj_list receive them, keyed by this card's pin.
    /// </summary>
    IEnumerator MixingImageRect_Set() {
        List<RectTransform> rt_list = new List<RectTransform>();

        foreach (var clone in image_clone) {
            // GetComponentInParent checks the clone itself first, so this is normally the clone's
            // own RectTransform.
            rt_list.Add(clone.GetComponentInParent<RectTransform>());
        }

        yield return null;


        if (localscene_flag) {
            foreach (var obj in GSL.panel_objs) {
                if (!GSL.mixing_obj_list.Contains(obj)) {
                    obj.GetComponent<ButtonConbine>().OverlapTarget_Set(mcs.Pin_Number, rt_list);
                }
            }
        } else {
            foreach (var obj in OPPS.panel_objs) {
                if (!OPPS.mixing_obj_list.Contains(obj)) {
                    obj.GetComponent<ButtonConbine>().OverlapTarget_Set(mcs.Pin_Number, rt_list);
                }
            }
        }
    }
    IEnumerator MixingImageCollider_Set() {
        List<Collider2D> c2d_list = new List<Collider2D>();

        foreach (var clone in image_clone) {
            c2d_list.Add(clone.GetComponentInChildren<Collider2D>());
        }
        yield return null;
        if (localscene_flag) {
            foreach (var obj in GSL.panel_objs) {
                if (!GSL.mixing_obj_list.Contains(obj)) {
                    obj.GetComponent<ButtonConbine>().OverlapTargetCollider_Set(mcs.Pin_Number, c2d_list);
                }
            }
        } else {
            foreach (var obj in OPPS.panel_objs) {
                if (!OPPS.mixing_obj_list.Contains(obj)) {
                    obj.GetComponent<ButtonConbine>().OverlapTargetCollider_Set(mcs.Pin_Number, c2d_list);
                }
            }

        }

    }
    /// <summary>
    /// Option order is: index 0 is the mix card, then webcams in PVCM order, then the image list.
    /// Value 0 therefore always means the mix card.
    /// </summary>
    public void ChangeImage_DropDown_First() {
        name_list = new List<string>();
        image_dropdown.ClearOptions();                                                         // リストをクリア
        image_dropdown.options.Add(new TMP_Dropdown.OptionData("ミックスカード", fourtex_sprite));
        for (int i = 0; i < PVCM.webcam_length; i++) {
            image_dropdown.options.Add(new TMP_Dropdown.OptionData(PVCM.webcamdevice_list[i], webcam_sprite));
        }
        if (localscene_flag) image_dropdown.AddOptions(GSL.op_data);    // ドロップダウンリストにリストを表示
        else image_dropdown.AddOptions(OPPS.op_data);    // ドロップダウンリストにリストを表示
        List<TMP_Dropdown.OptionData> temporary_dropdown = image_dropdown.options;                                 // ドロップダウンリストの選択要素のデータ
        foreach (var Image_dropdown_in in temporary_dropdown) {                                 // foreachでドロップダウンリストの各値読み込む
            name_list.Add(Image_dropdown_in.text);                        // 読み込んだ値（ドロップダウンリストの要素名称）を配列に格納
            if (Image_dropdown_in.text == "ボタン") {
                temporary_dropdown.IndexOf(Image_dropdown_in);
            }
        }
        // The saved name is matched by option text. An unknown name falls back to 0, the mix card.
        if (name_list.Contains(mcs.ImageName)) {
            image_dropdown.value = name_list.IndexOf(mcs.ImageName);
        } else if (mcs.ImageName == "ミックスカード") {
            image_dropdown.value = 0;
        } else {
            image_dropdown.value = 0;
        }

        ChangeImage_DropDown(image_dropdown);

        // The selection is applied once immediately, then again on every change.
        image_dropdown.onValueChanged.AddListener(delegate { ChangeImage_DropDown(image_dropdown); });
    }

    public void ChangeImage_DropDown(TMP_Dropdown drp) {


        foreach(string d in name_list){
            Debug.Log("リスト: "+d);
        }


        // The branch is chosen by caption text. Any option whose text equals the mix card label
        // takes this path.
        if (drp.captionText.text == "ミックスカード") {
            foreach (var clone_image in image_clone) {
                clone_image.SetActive(true);
            }
            user_image_obj.SetActive(false);
            for (var i = 0; i < image_clone.Length; i++) {
                image_clone[i].GetComponentInChildren<TextMeshProUGUI>().text = "No." + mcs.FourNumber[i];
                var image_title = Path.GetFileNameWithoutExtension(ToAbsolute_Path(mcs.FourImageName[i]));
                var image_path = ToAbsolute_Path(mcs.FourImageName[i]);
                // A slot whose file name resolves to the text "null" is shown with an empty label.
                if (image_title == "null") {
                   image_clone[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                } else if (PVCM.webcamdevice_list.Contains(image_title)) {
                    image_clone[i].GetComponentsInChildren<Image>()[0].enabled = false;
                    var fourrawimage_webcam = image_clone[i].GetComponentInChildren<RawImage>();
                    fourrawimage_webcam.enabled = true;
                    // Slot webcams use pin times ten plus the slot as their id, apart from the
                    // card-wide id. For example, pin 3 slot 2 gives 32. DeleteObject stops them
                    // with the same formula.
                    var pin_number = mcs.Pin_Number * 10 + i;
                    // This stops the previously selected device before starting the new one.
                    PVCM.LocalWebCamera(select_webcam_device_number, false, pin_number);
                    select_webcam_device_number = 404;
                    select_webcam_device_number = PVCM.webcamdevice_list.IndexOf(image_title);
                    WebCamTexture webcamTexture = PVCM.LocalWebCamera(select_webcam_device_number, true, pin_number);
                    Debug.Log("select_webcam_device_number:" + select_webcam_device_number);

                    int width = webcamTexture.width;
                    int height = webcamTexture.height;
                    Vector3 temporary_scale = new Vector3(0.8f, 0.8f, 1f);         // パネルのデフォルトスケール値
                    // The longer side keeps 0.8 and the shorter is scaled by the ratio. For
                    // example, 640x480 gives (0.8, 0.6, 1).
                    if (width < height) {
                        float h_rate = (float)width / (float)height;
                        fourrawimage_webcam.gameObject.transform.localScale = new Vector3(temporary_scale.x * h_rate, temporary_scale.y, 1f);
                    } else {
                        float w_rate = (float)height / (float)width;
                        fourrawimage_webcam.gameObject.transform.localScale = new Vector3(temporary_scale.x, temporary_scale.y * w_rate, 1f);
                    }

                    fourrawimage_webcam.texture = webcamTexture;
                } else {
                    image_clone[i].GetComponentInChildren<RawImage>().enabled = false;

                    // 一旦Webカメラを非表示し、動作の停止
                    PVCM.LocalWebCamera(select_webcam_device_number, false, mcs.Pin_Number);
                    select_webcam_device_number = 404;

                    var fourimage = image_clone[i].GetComponentsInChildren<Image>()[0];
                    // IndexOf gives -1 when the name is absent. The index is only used below after
                    // a Contains check.
                    int true_value = name_list.IndexOf(image_title); // 値を元に網羅検索
                    if (localscene_flag) {
                        if (true_value >= 0) {
                            Debug.Log("true_value" + true_value + " , " + image_title + " , " + name_list[true_value] + " , " + GSL.texture_dic[image_path]);
                        }

                        foreach (KeyValuePair<string, Sprite> item in GSL.texture_dic) {
                            Debug.Log("中身: " + item.ToString());
                        }
                    }


                    if (localscene_flag) {
                        if (name_list.Contains(image_title)) {                                 // ドロップダウンリストにある値を検索
                            // Local textures are keyed by the full resolved path. Online textures
                            // at the next branch are keyed by option text.
                            fourimage.sprite = GSL.texture_dic[image_path];                      // バックパネルに表示
                            Vector3 temporary_scale = new Vector3(0.8f, 0.8f, 1f);         // パネルのデフォルトスケール値
                            if (GSL.texture_dic[image_path].texture.width < GSL.texture_dic[image_path].texture.height) {
                                float h_rate = (float)GSL.texture_dic[image_path].texture.width / (float)GSL.texture_dic[image_path].texture.height;
                                fourimage.gameObject.transform.localScale = new Vector3(temporary_scale.x * h_rate, temporary_scale.y, 1f);
                            } else {
                                float w_rate = (float)GSL.texture_dic[image_path].texture.height / (float)GSL.texture_dic[image_path].texture.width;
                                fourimage.gameObject.transform.localScale = new Vector3(temporary_scale.x, temporary_scale.y * w_rate, 1f);
                            }
                        } else {
                            image_clone[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        }
                    } else {
                        if (name_list.Contains(image_title)) {                                 // ドロップダウンリストにある値を検索
                            fourimage.sprite = OPPS.texture_dic[name_list[true_value]];                      // バックパネルに表示
                            Vector3 temporary_scale = new Vector3(0.8f, 0.8f, 1f);         // パネルのデフォルトスケール値
                            if (OPPS.texture_dic[name_list[true_value]].texture.width < OPPS.texture_dic[name_list[true_value]].texture.height) {
                                float h_rate = (float)OPPS.texture_dic[name_list[true_value]].texture.width / (float)OPPS.texture_dic[name_list[true_value]].texture.height;
                                fourimage.gameObject.transform.localScale = new Vector3(temporary_scale.x * h_rate, temporary_scale.y, 1f);
                            } else {
                                float w_rate = (float)OPPS.texture_dic[name_list[true_value]].texture.height / (float)OPPS.texture_dic[name_list[true_value]].texture.width;
                                fourimage.gameObject.transform.localScale = new Vector3(temporary_scale.x, temporary_scale.y * w_rate, 1f);
                            }
                        } else {
                            image_clone[i].GetComponentInChildren<TextMeshProUGUI>().text = "";
                        }
                    }
                }

                Debug.Log("mcs.FourNumber[i]:" + mcs.FourNumber[i]);
                // int.Parse throws if a FourNumber entry is not numeric. This runs for every slot,
                // including empty ones.
                Debug.Log("int.Parse(mcs.FourNumber[i]):" + int.Parse(mcs.FourNumber[i]));
                // The first call adds the slot keys, and later calls overwrite the same keys.
                if (!pin_number_list.ContainsKey(i)) {
                    pin_number_list.Add(i, int.Parse(mcs.FourNumber[i]));
                    image_name_list.Add(i, Path.GetFileNameWithoutExtension(ToAbsolute_Path(mcs.FourImageName[i])));
                } else {
                    pin_number_list[i] = int.Parse(mcs.FourNumber[i]);
                    image_name_list[i] = ToAbsolute_Path(Path.GetFileNameWithoutExtension(mcs.FourImageName[i]));
                }
            }
            name_tmp.text = "Mix:" + color_name_list[random_num];


        } else if (PVCM.webcamdevice_list.Contains(drp.captionText.text)) {
            // Webカメラがラベルの値の場合
            foreach (var clone_image in image_clone) {
                clone_image.SetActive(false);
            }
            user_image_obj.SetActive(true);
            user_image_obj.GetComponentInChildren<Image>().enabled = false;
            RawImage rawimage_webcam = user_image_obj.GetComponentInChildren<RawImage>();
            rawimage_webcam.enabled = true;

            // 一旦Webカメラを非表示し、動作の停止
            PVCM.LocalWebCamera(select_webcam_device_number, false, mcs.Pin_Number);
            select_webcam_device_number = 404;
            // The device index comes from PVCM's list, and the card-wide pin id is reused.
            select_webcam_device_number = PVCM.webcamdevice_list.IndexOf(drp.captionText.text);
            WebCamTexture webcamTexture = PVCM.LocalWebCamera(select_webcam_device_number, true, mcs.Pin_Number);
            int width = webcamTexture.width;
            int height = webcamTexture.height;
            Vector3 temporary_scale = new Vector3(0.8f, 0.8f, 1f);         // パネルのデフォルトスケール値
            if (width < height) {
                float h_rate = (float)width / (float)height;
                rawimage_webcam.gameObject.transform.localScale = new Vector3(temporary_scale.x * h_rate, temporary_scale.y, 1f);
            } else {
                float w_rate = (float)height / (float)width;
                rawimage_webcam.gameObject.transform.localScale = new Vector3(temporary_scale.x, temporary_scale.y * w_rate, 1f);
            }
            rawimage_webcam.texture = webcamTexture;                    // バックパネルに表示
            name_tmp.text = "Mix:" + Path.GetFileNameWithoutExtension(drp.captionText.text);   // テキスト表示
        } else {
            // Webカメラ以外の値（画像データ）の場合
            foreach (var clone_image in image_clone) {
                clone_image.SetActive(false);
            }
            user_image_obj.SetActive(true);

            {
                // The value indexes the options directly. The chosen option needs a sprite, or the
                // texture reads below throw.
                int true_value = drp.value;                            // ドロップダウンリストの値を取得
                                                                    // UIにAttachしたRawImageコンポーネントを動作を停止し非表示
                user_image_obj.GetComponentInChildren<RawImage>().enabled = false;

                // 一旦Webカメラを非表示し、動作の停止
                PVCM.LocalWebCamera(select_webcam_device_number, false, mcs.Pin_Number);
                select_webcam_device_number = 404;

                Image scaleimage = user_image_obj.GetComponentInChildren<Image>();

                scaleimage.enabled = true;
                if (localscene_flag) foreach (var key in GSL.texture_dic.Keys) { // オンラインでは GSL が無い
                    Debug.Log(key + "：" + GSL.texture_dic[key].name);
                }
                foreach (var item in name_list) {
                    Debug.Log(item);
                }
                scaleimage.sprite = drp.options[true_value].image;                  // パネルに選択したテキストを表示
                name_tmp.text = "Mix:" + Path.GetFileNameWithoutExtension(drp.captionText.text);   // テキスト表示
                Debug.Log("GSL.texture_list[true_value]" + drp.options[true_value].image.texture.width + ":" + drp.options[true_value].image.texture.height);
                {
                    Vector3 temporary_scale = new Vector3(0.8f, 0.8f, 1f);         // パネルのデフォルトスケール値
                    if (drp.options[true_value].image.texture.width < drp.options[true_value].image.texture.height) {
                        float h_rate = (float)drp.options[true_value].image.texture.width / (float)drp.options[true_value].image.texture.height;
                        scaleimage.gameObject.transform.localScale = new Vector3(temporary_scale.x * h_rate, temporary_scale.y, 1f);
                    } else {
                        float w_rate = (float)drp.options[true_value].image.texture.height / (float)drp.options[true_value].image.texture.width;
                        scaleimage.gameObject.transform.localScale = new Vector3(temporary_scale.x, temporary_scale.y * w_rate, 1f);
                    }
                }
            }
        }
        // The caption text is saved as ImageName and restored by text. Renaming an image or device
        // loses the selection.
        mcs.ImageName = drp.captionText.text;
        //XML書き出し（書き出し用にクラス型に格納）    
        XML_Write();
    }

    /// <summary>
    /// Only strings starting with the 18-character resource prefix are resolved against
    /// Application.dataPath. Anything shorter or different is returned unchanged. The length test
    /// keeps Substring from throwing.
    /// </summary>
    string ToAbsolute_Path(string relative_path) {
        if (relative_path.Length < 18) {
            return relative_path;
        } else {
            if (relative_path.Substring(0, 18) == "..\\YOUR_RESOURCES\\") {
                //Unity上での相対パス指定の場合
                var uri = new System.Uri(new System.Uri(Application.dataPath + "\\"), relative_path);
                return uri.LocalPath;
            } else {
                return relative_path;
            }
        }
    }

    /// <summary>
    /// Index 0 is latch, 1 is blinking latch and 2 is rollover. ClickPinButton and FixedUpdate
    /// branch on these indices, so the order must not change.
    /// </summary>
    public void ChangeWriteVibeMan_DropDown_First() {
        List<string> op_data_list_lp = new List<string>(3);
        op_data_list_lp.Add("ラッチ");
        op_data_list_lp.Add("ラッチ(点滅)");
        op_data_list_lp.Add("ロールオーバー");
        work_dropdown.ClearOptions();
        if (localscene_flag) {
            work_dropdown.AddOptions(op_data_list_lp);
        } else {
            work_dropdown.AddOptions(op_data_list_lp);
        }
        // The work mode always starts at latch, because it is not restored from mcs.
        work_dropdown.value = 0;
        work_tmp.text = work_dropdown.captionText.text;
        work_dropdown.onValueChanged.AddListener(delegate { ChangeWriteVibeMan_DropDown(); });
    }
    public void ChangeWriteVibeMan_DropDown() {
        work_tmp.text = work_dropdown.captionText.text;
    }

    public void ChangeScale_DropDown_First() {
        scale_dropdown.ClearOptions();                                                         // リストをクリア
        if (localscene_flag) {
            scale_dropdown.AddOptions(GSL.panelscale_list);
        } else {
            scale_dropdown.AddOptions(OPPS.panelscale_list);                                    // ドロップダウンリストにリストを表示
        }
        scale_dropdown.value = mcs.ScaleNumber;

        ChangeScale();                                                                 // 選択した値に応じてExtract_ResizeButton(動的な実行)
        scale_dropdown.onValueChanged.AddListener(delegate { ChangeScale(); });         // ドロップ時にも実行
    }

    public void ChangeScale() {
        // The factor is 0.5 plus 0.25 per step. Value 0 gives 0.5, value 2 gives 1.0 and value 4
        // gives 1.5.
        parent_obj.transform.localScale = firstlocalscale * (1 / 2f + 1f / 4f * (float)scale_dropdown.value);            // パネルのスケールを変更

        {
            var fton_firstscale=2.1f;
            var button_firstscale=new Vector3(1.9949999f,1.9949999f,fton_firstscale);
            float ftos;
            {
                setting_buttons.transform.localScale=button_firstscale;
                //ローカルスケールの1  / parent_obj.transform.localScale.xの値です
                ftos=setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x;
                setting_buttons.transform.localScale=new Vector3(setting_buttons.transform.localScale.x/parent_obj.transform.localScale.x,setting_buttons.transform.localScale.y/parent_obj.transform.localScale.y,setting_buttons.transform.localScale.z/parent_obj.transform.localScale.z);
            }

            {
                delete_buttons.transform.localScale=button_firstscale;
                delete_buttons.transform.localScale=new Vector3(delete_buttons.transform.localScale.x/parent_obj.transform.localScale.x,delete_buttons.transform.localScale.y/parent_obj.transform.localScale.y,delete_buttons.transform.localScale.z/parent_obj.transform.localScale.z);

                delete_buttons.transform.localPosition=delete_button_pos*ftos;
            }
            {
                dragmove_buttons.transform.localScale=button_firstscale;
                dragmove_buttons.transform.localScale=new Vector3(dragmove_buttons.transform.localScale.x/parent_obj.transform.localScale.x,dragmove_buttons.transform.localScale.y/parent_obj.transform.localScale.y,dragmove_buttons.transform.localScale.z/parent_obj.transform.localScale.z);

                dragmove_buttons.transform.localPosition=drag_button_pos*ftos;
            }
            {
                movereset_button.transform.localScale=button_firstscale;
                movereset_button.transform.localScale=new Vector3(movereset_button.transform.localScale.x/parent_obj.transform.localScale.x,movereset_button.transform.localScale.y/parent_obj.transform.localScale.y,movereset_button.transform.localScale.z/parent_obj.transform.localScale.z);


                movereset_button.transform.localPosition=movereset_button_pos*ftos;
            }
            {
                name_tmp.gameObject.transform.localScale=new Vector3(2.1f,2.1f,2.1f);
                name_tmp.gameObject.transform.localScale=new Vector3(name_tmp.gameObject.transform.localScale.x/parent_obj.transform.localScale.x,name_tmp.gameObject.transform.localScale.y/parent_obj.transform.localScale.y,name_tmp.gameObject.transform.localScale.z/parent_obj.transform.localScale.z);
                work_tmp.gameObject.transform.localScale=new Vector3(2.1f,2.1f,2.1f);
                work_tmp.gameObject.transform.localScale=new Vector3(work_tmp.gameObject.transform.localScale.x/parent_obj.transform.localScale.x,work_tmp.gameObject.transform.localScale.y/parent_obj.transform.localScale.y,work_tmp.gameObject.transform.localScale.z/parent_obj.transform.localScale.z);
            }
        }


        {
            int value=scale_dropdown.value;
            Debug.Log("scaledrop"+value);
        }
        // This needs a ButtonMouseOver on the same object, or it throws.
        GetComponent<ButtonMouseOver>().ScaleChanging();


        mcs.ScaleNumber = scale_dropdown.value;
        //XML書き出し（書き出し用にクラス型に格納）
        XML_Write();
        foreach (var clone in image_clone) {
            // The overlap edge grows with the panel. For example, scale 1.5 gives a radius of 30.
            clone.GetComponentInChildren<BoxCollider2D>().edgeRadius = 20f*parent_obj.transform.localScale.x;
        }
    }

    public void ChangeOpacity_DropDown_First() {

        opacity_dropdown.ClearOptions();                                                         // リストをクリア
        if (localscene_flag) {
            opacity_dropdown.AddOptions(GSL.panelopacity_list);
        } else {
            opacity_dropdown.AddOptions(OPPS.panelopacity_list);                                    // ドロップダウンリストにリストを表示
        }

        opacity_dropdown.value = mcs.OpacityNumber;

        ChangeOpacity();
        opacity_dropdown.onValueChanged.AddListener(delegate { ChangeOpacity(); });
    }

    public void ChangeOpacity() {
        float color_alpha = 0f;
        int optional = opacity_dropdown.value;
        // 0 is opaque, 1 is half and 2 is fully transparent. Any other value leaves alpha at 0.
        switch (optional) {
            case 0:
                color_alpha = 1f;
                break;
            case 1:
                color_alpha = 0.5f;
                break;
            case 2:
                color_alpha = 0f;
                break;
        }
        // This takes the first Image found, which may be this object's own.
        Image image_component = this.gameObject.GetComponentInChildren<Image>();
        image_component.color = new Color(image_component.color.r, image_component.color.g, image_component.color.b, color_alpha);

        for (var i = 0; i < image_clone.Length; i++) {
            var fourrawimage_image = image_clone[i].GetComponentsInChildren<Image>()[0];
            var fourrawimage_webcam = image_clone[i].GetComponentInChildren<RawImage>();
            fourrawimage_image.color = new Color(fourrawimage_image.color.r, fourrawimage_image.color.g, fourrawimage_image.color.b, color_alpha);
            fourrawimage_webcam.color = new Color(fourrawimage_webcam.color.r, fourrawimage_webcam.color.g, fourrawimage_webcam.color.b, color_alpha);
        }

        mcs.OpacityNumber = opacity_dropdown.value;
        //XML書き出し（書き出し用にクラス型に格納）
        XML_Write();
    }

    public void ChangeIntraction_DropDown_First() {
        intraction_dropdown.ClearOptions();                                                         // リストをクリア
        intraction_dropdown.AddOptions(PM.dropdown_list);
        foreach (var d in PM.dropdown_list) {
            Debug.Log("d:" + d);
        }

        // The value is set before the listener is attached and no initial ChangeIntraction runs,
        // so loading does not write the XML.
        intraction_dropdown.value = mcs.IntractionNumber;

        intraction_dropdown.onValueChanged.AddListener(delegate { ChangeIntraction(); });
        intraction_reject_toggle.isOn = mcs.IntractionReject_Flag;

        intraction_reject_toggle.onValueChanged.AddListener(delegate { ChangeIntraction(); });
    }

    public void ChangeIntraction() {
        mcs.IntractionNumber = intraction_dropdown.value;
        mcs.IntractionReject_Flag = intraction_reject_toggle.isOn;

        XML_Write();
    }

    /// <summary>
    /// In setting mode a click only redraws link lines. Otherwise each pin except 9 is sent as "7:"
    /// plus pin+1 and a newline. For example, pin 2 sends "7:3\n". Locally latch and rollover send
    /// the same messages.
    /// </summary>
    public void ClickPinButton(GameObject obj) {
        if (localscene_flag) {
            if (!GSL.panelsetting_flag) {
                string message_temp = ":";
                string message_ln = "\n";

                // ラッチのときは停止信号を送信
                if (work_dropdown.value == 0) {
                    string message_a = "7";
                    foreach (var num in pin_number_list.Values) {
                        if (num == 9) continue; //9番は除外
                        string message_number = (num + 1).ToString();
                        string message = message_a + message_temp + message_number + message_ln;
                        Debug.Log("WriteMessage" + message);
                        SerialManager.Write(message);
                    }
                    // RachOn_So_Wait toggles, so a second click takes its else branch and stops
                    // the running state.
                    StartCoroutine(RachOn_So_Wait(1f, 1f));     // パネルの動作状態をラッチ(トグル切り替え)
                    StartCoroutine(GSL.Ratch_WaitCorutine(gameObject));
                } else if (work_dropdown.value == 1) {
                    // 点滅のとき(デフォはオン)
                    StartCoroutine(BlinkingOn_So_Wait(0.5f, 0.5f));
                    StartCoroutine(GSL.Ratch_WaitCorutine(gameObject));
                } else if (work_dropdown.value == 2) {
                    // ロールオーバーのとき
                    string message_a = "7";
                    foreach (var num in pin_number_list.Values) {
                        if (num == 9) continue; //9番は除外
                        string message_number = (num + 1).ToString();
                        string message = message_a + message_temp + message_number + message_ln;
                        Debug.Log("WriteMessage" + message);
                        SerialManager.Write(message);
                    }
                    StartCoroutine(RachOn_So_Wait(1f, 1f));     // パネルの動作状態をラッチ(トグル切り替え)
                    StartCoroutine(GSL.Ratch_WaitCorutine(gameObject));
                }
            } else {
                DrawLinkLine();
            }
        } else { //オンライン動作時
            if (!OPPS.panelsetting_flag) {
                string message_temp = ":";
                string message_ln = "\n";
                //出力値を保持
                System.DateTime dt = System.DateTime.Now;
                var t = dt.TimeOfDay;
                // The TimeSpan is formatted as hours, minutes and seconds, for example 14:05:09.
                string now_date = string.Format("{0:hh\\:mm\\:ss}", t);
                //出力データを作製
                if (OnlinePortPanel_Manager.modeselect_flag == 1) {
                    //同期同調テスト用の初期化データ送信
                    string message_a = "7";
                    foreach (var num in pin_number_list.Values) {
                        if (num != 9) { //9番は除外
                            string message_open = "0";
                            string message_number = (num + 1).ToString();
                            string message = message_a + message_temp + message_number + message_ln;
                            Debug.Log("WriteMessage" + message);
                            VMS.PunRPC_VibeWrite_Send(message, PhotonNetwork.player.NickName, "ラッチ", message_open, message_number, now_date);
                        }
                    }
                    StartCoroutine(RachOn_So_Wait(1f, 1f));
                } else if (work_dropdown.value == 0 || work_dropdown.value == 2) {
                    //作業内容がラッチ・ロールオーバーの時

                    //同期同調テスト用の初期化データ送信
                    string message_a = "7";
                    foreach (var num in pin_number_list.Values) {
                        if (num != 9) { //9番は除外
                            string message_open = "0";
                            string message_number = (num + 1).ToString();
                            string message = message_a + message_temp + message_number + message_ln;
                            Debug.Log("WriteMessage" + message);
                            VMS.PunRPC_VibeWrite_Send(message, PhotonNetwork.player.NickName, work_dropdown.captionText.text, message_open, message_number, now_date);
                        }
                    }
                    StartCoroutine(RachOn_So_Wait(1f, 1f));     // パネルの動作状態をラッチ(トグル切り替え)
                } else if (work_dropdown.value == 1) {
                    //作業内容が点滅の時
                    //同期同調テスト用の初期化データ送信
                    string message_a = "7";
                    foreach (var num in pin_number_list.Values) {
                        if (num != 9) { //9番は除外
                            string message_open = "0";
                            string message_number = (num + 1).ToString();
                            string message = message_a + message_temp + message_number + message_ln;
                            Debug.Log("WriteMessage" + message);
                            VMS.PunRPC_VibeWrite_Send(message, PhotonNetwork.player.NickName, "ラッチ(点滅)", message_open, message_number, now_date);
                        }
                    }
                    // Online, the blinking loop still writes the messages to SerialManager every
                    // half period.
                    StartCoroutine(BlinkingOn_So_Wait(0.5f, 0.5f));
                }
            }
        }
    }


    // ラッチボタンが押されたとき
    IEnumerator RachOn_So_Wait(float wait_time, float maxtime) {
        if (!rach_on_flag) {
            StartCoroutine(PM.InstanceParticleObjectAndPlay(this.gameObject.transform.localPosition, (float)scale_dropdown.value, this.gameObject, intraction_dropdown.value, intraction_reject_toggle.isOn));


            //LPMから動作状態と振動データの両方共押されているオブジェクトがあるかを取得
            foreach (var obj in image_name_list.Values) {
                if (localscene_flag) {
                    GSL.RecordChack(obj);
                } else {
                    OPPS.RecordChack(obj);
                }
            }



            RatchButtonIS_Playing = true;
            // The managers' playing check starts one frame after the flag change.
            yield return null;
            if (localscene_flag) {
                StartCoroutine(GSL.CheckRachButtonIsPlaying(gameObject));
            } else {
                StartCoroutine(VMS.CheckRachButtonIsPlaying(gameObject));
            }
            workingstate_tmp.enabled = true;
            workingstate_tmp.text = "動作中";
            waku_left.color = color_rach;                                          // 窓枠_左の色を変更
            waku_right.color = color_rach;                                         // 窓枠_右の色を変更
            waku_top.color = color_rach;                                           // 窓枠_上の色を変更
            waku_under.color = color_rach;                                         // 窓枠_下の色を変更

            rach_on_flag = true;
            RachOn_So_Wait_cor = ClickOn_Image(maxtime);
            // The loop finishes the current animation cycle before it exits, so the frame colour
            // returns up to maxtime late.
            while (rach_on_flag) {
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                yield return StartCoroutine(RachOn_So_Wait_cor);
            }

            waku_left.color = color_vibe;                 // 窓枠_左の色を変更
            waku_right.color = color_vibe;                // 窓枠_右の色を変更
            waku_top.color = color_vibe;                  // 窓枠_上の色を変更
            waku_under.color = color_vibe;                // 窓枠_下の色を変更
        } else {
            RatchButtonIS_Playing = false;
            rach_on_flag = false;
            workingstate_tmp.enabled = false;
            workingstate_tmp.text = "";
            yield return null;
            if (localscene_flag) {
                StartCoroutine(GSL.CheckRachButtonIsPlaying(gameObject));
            } else {
                StartCoroutine(VMS.CheckRachButtonIsPlaying(gameObject));
            }

        }

    }

    /// <summary>
    /// This toggles on blinking_bool. Each cycle writes every message, animates, waits maxtime,
    /// writes again and waits again. With 0.5, a write goes out every 0.5 s.
    /// </summary>
    IEnumerator BlinkingOn_So_Wait(float wait_time, float maxtime) {
        Debug.Log("Blinking");        // ========== 処理1、ボタンが押されたとき ==========
        if (!blinking_bool) {
            StartCoroutine(PM.InstanceParticleObjectAndPlay(this.gameObject.transform.localPosition, (float)scale_dropdown.value, this.gameObject, intraction_dropdown.value, intraction_reject_toggle.isOn));
            //LPMから動作状態と振動データの両方共押されているオブジェクトがあるかを取得
            foreach (var obj in image_name_list.Values) {
                if (localscene_flag) {
                    GSL.RecordChack(obj);
                } else {
                    OPPS.RecordChack(obj);
                }
            }




            blinking_bool = true;

            List<string> WriteMessages = new List<string>();
            // Messages are built once, so pin changes made while blinking are not sent until the
            // next start.
            foreach (var num in pin_number_list.Values) {
                if (num == 9) continue; //9番は除外
                string message_temp = ":";
                string message_ln = "\n";
                string message_number = (num + 1).ToString();
                string message = "7" + message_temp + message_number + message_ln;
                Debug.Log("WriteMessage" + message);
                WriteMessages.Add(message);

            }

            RatchButtonIS_Playing = true;
            yield return null;
            if (localscene_flag) {
                StartCoroutine(GSL.CheckRachButtonIsPlaying(gameObject));
            } else {
                StartCoroutine(VMS.CheckRachButtonIsPlaying(gameObject));
            }
            rach_on_flag = true;      // パネルの動作状態を動作中にする

            workingstate_tmp.enabled = true;                                           // パネルに表示テキスト変更
            workingstate_tmp.text = "動作中";
            waku_left.color = color_rach;                                   // 窓枠_左の色を変更
            waku_right.color = color_rach;                                  // 窓枠_右の色を変更
            waku_top.color = color_rach;                                    // 窓枠_上の色を変更
            waku_under.color = color_rach;                                  // 窓枠_下の色を変更

            RachOn_So_Wait_cor = ClickOn_Image(maxtime);
            while (blinking_bool) {
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                foreach (var message in WriteMessages) {
                    SerialManager.Write(message);
                    Debug.Log("WriteMessage" + message);
                }
                // rach_on_flag flips every half cycle, so other readers see blinking as
                // alternating on and off.
                rach_on_flag = true;
                StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);
                foreach (var message in WriteMessages) {
                    SerialManager.Write(message);
                    Debug.Log("WriteMessage" + message);
                }
                rach_on_flag = false;
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);
            }
            waku_left.color = color_vibe;                 // 窓枠_左の色を変更
            waku_right.color = color_vibe;                // 窓枠_右の色を変更
            waku_top.color = color_vibe;                  // 窓枠_上の色を変更
            waku_under.color = color_vibe;                // 窓枠_下の色を変更
        } else {
            RatchButtonIS_Playing = false;
            blinking_bool = false;
            workingstate_tmp.enabled = false;                      // パネルに表示テキスト変更
            workingstate_tmp.text = "";
            yield return null;
            if (localscene_flag) {
                StartCoroutine(GSL.CheckRachButtonIsPlaying(gameObject));
            } else {
                StartCoroutine(VMS.CheckRachButtonIsPlaying(gameObject));
            }
        }

    }

    // ========== クールタイムの開始 ==========
    // パネルの色を画像タイプ、塗りつぶし設定を窓枠をLeftRightで（クールタイムの逆のイメージで）
    IEnumerator ClickOn_Image(float maxtime) {
        // The first half fills the frame from 0 to 1, and the second half empties it from the
        // opposite origin. For example, with maxtime 1, the fill is 0.5 at both 0.25 s and 0.75 s.
        // The loop ends on the first frame at or past maxtime.
        float maxtime_half = maxtime / 2f;
        float time = 0f;

        while (true) {
            time += Time.deltaTime;                                              // クールタイムを加算
            if (time <= maxtime_half) {
                if (waku_left.fillOrigin != 0) {                                               // 左右窓枠
                    waku_left.fillOrigin = 0;
                    waku_right.fillOrigin = 1;
                    waku_top.fillOrigin = 0;
                    waku_under.fillOrigin = 1;
                }
                waku_left.fillAmount = time / maxtime_half;                                         // 窓枠_左の"塗りつぶし"の進行を遅くする
                waku_right.fillAmount = time / maxtime_half;                                        // 窓枠_右の"塗りつぶし"の進行を遅くする
                waku_top.fillAmount = time / maxtime_half;                                          // 窓枠_上の"塗りつぶし"の進行を遅くする
                waku_under.fillAmount = time / maxtime_half;                                        // 窓枠_下の"塗りつぶし"の進行を遅くする
            } else {
                if (waku_left.fillOrigin != 1) {
                    waku_left.fillOrigin = 1;
                    waku_right.fillOrigin = 0;
                    waku_top.fillOrigin = 1;
                    waku_under.fillOrigin = 0;
                }
                waku_left.fillAmount = 1f - (time - maxtime_half) / maxtime_half;                              // 窓枠_左の"塗りつぶし"の回復を速くする
                waku_right.fillAmount = 1f - (time - maxtime_half) / maxtime_half;                             // 窓枠_右の"塗りつぶし"の回復を速くする
                waku_top.fillAmount = 1f - (time - maxtime_half) / maxtime_half;                               // 窓枠_上の"塗りつぶし"の回復を速くする
                waku_under.fillAmount = 1f - (time - maxtime_half) / maxtime_half;                             // 窓枠_下の"塗りつぶし"の回復を速くする
                if (time >= maxtime) break;                                   // maxtime以上ならループを中断
            }
            yield return null;                                                          // 1フレ待つ
        }
    }
    // ========== クールタイムの終了 ==========
    // ========== 機能追加・子Object制御用メソッド ==========
    public void ChangeMovePositionSet_First() {
        float temp_x;
        float temp_y;
        temp_x = mcs.MoveNumber_X;
        // A saved 0 means no saved value, so an exact 0 keeps the prefab position.
        // DefaultPosition_Button relies on this.
        if (temp_x == 0f) {
            temp_x = parent_obj.transform.localPosition.x;
        }
        temp_y = mcs.MoveNumber_Y;
        if (temp_y == 0f) {
            temp_y = parent_obj.transform.localPosition.y;
        }
        parent_obj.transform.localPosition = new Vector3(temp_x, temp_y, parent_obj.transform.localPosition.z);
        Debug.Log("x_ :" + temp_x + " y_ :" + temp_y);
    }

    // メニュー内の位置調整用メソッド

    public void MovePanel(int num) {
        // 0 moves right, 1 left, 2 up and 3 down, each by movelength. 4 saves the current position
        // without moving, for example after a drag. Other values only refresh and save.
        switch (num) {
            case 0:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x + movelength, parent_obj.transform.localPosition.y, parent_obj.transform.localPosition.z);
                mcs.MoveNumber_X = parent_obj.transform.localPosition.x;
                break;
            case 1:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x - movelength, parent_obj.transform.localPosition.y, parent_obj.transform.localPosition.z);
                mcs.MoveNumber_X = parent_obj.transform.localPosition.x;
                break;
            case 2:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x, parent_obj.transform.localPosition.y + movelength, parent_obj.transform.localPosition.z);
                mcs.MoveNumber_Y = parent_obj.transform.localPosition.y;
                break;
            case 3:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x, parent_obj.transform.localPosition.y - movelength, parent_obj.transform.localPosition.z);
                mcs.MoveNumber_Y = parent_obj.transform.localPosition.y;
                break;
            case 4:
                mcs.MoveNumber_X = parent_obj.transform.localPosition.x;
                mcs.MoveNumber_Y = parent_obj.transform.localPosition.y;
                break;
        }
        GetComponent<ButtonMouseOver>().ScaleChanging();

        //XML書き出し（書き出し用にクラス型に格納）          
        XML_Write();
        DrawLinkLine();
    }
    //視線移動調整用
    public void OnDragMove() {
        ClearLinkLine();
    }

    public void MouseOver_WorkingText(bool which) {
        work_tmp.text = work_dropdown.captionText.text;
    }
    public void MyGazeData_Stop(Vector2 px_time) {
        px_time_tmp.enabled = true;
        // Pixels are shown with no decimals and seconds with one. For example, (123.4, 5.67) shows
        // "123 px" and "5.7 s".
        px_time_tmp.text = px_time.x.ToString("F0") + " px\n" + px_time.y.ToString("F1") + " s";
    }
    public void MyGazeData_Reset() {
        px_time_tmp.enabled = false;
        px_time_tmp.text = "";
    }
    //ソロも作成。リストの登録場所が違うだけ
    public void DeleteObject() {
        if (localscene_flag) {
            GSL.panelsettings_list.Remove(setting_buttons);             // codesaving[このパネルを格納していたリストから除外]
            GSL.dragsettings_list.Remove(dragmove_buttons);             // dragmoveにも格納しているので除外
            GSL.panel_objs.Remove(gameObject);
            GSL.mixing_obj_list.Remove(gameObject);
            // The XML key must match the one used in XML_Write: preset+1 locally, plus
            // online_key_num online.
            XMLManager.XML_MixCard_Remove((GSL.preset_dropdown.value + 1), int.Parse(GSL.panelSettingInfo.CreatePanelNumber), mcs.Pin_Number);

        } else {
            OPPS.panelsettings_list.Remove(setting_buttons);            // codesaving[このパネルを格納していたリストから除外]
            OPPS.dragsettings_list.Remove(dragmove_buttons);                // dragmoveにも格納しているので除外
            OPPS.panel_objs.Remove(gameObject);
            OPPS.mixing_obj_list.Remove(gameObject);
            XMLManager.XML_MixCard_Remove((online_key_num + (OPPS.preset_dropdown.value + 1)), int.Parse(OPPS.PSI.CreatePanelNumber), mcs.Pin_Number);

        }
        // A slot name that is not a webcam gives index -1, which is passed on as is.
        foreach (var slot in image_name_list) PVCM.LocalWebCamera(PVCM.webcamdevice_list.IndexOf(slot.Value), false, mcs.Pin_Number * 10 + slot.Key); // 窓のWebカメラを止める
        PVCM.LocalWebCamera(select_webcam_device_number, false, mcs.Pin_Number);

        Panel_LinkLine_Manager.Reject_MixPanelScript(this);

        ClearLinkLine();
        StartCoroutine(Panel_LinkLine_Manager.CretateLinkLine());

        Destroy(gameObject);                                        // codesaving[盤面ごと削除]
    }

    // パネルのカバー。isactiveに任意のフラグを挿入
    public void ExtendCoverObject(bool which) {
        foreach (var cover in this.GetComponentsInChildren<Image>()) {
            if (cover.tag == "hidepanel") {
                cover.enabled = which;
            }
        }
    }

    // ローカルの場合の有効化時の処理
    public void OnPointerEnter(PointerEventData pointerEventData) {
    }
    // ローカルの場合の無効化時の処理
    public void OnPointerExit(PointerEventData pointerEventData) {
    }

    private void FixedUpdate() {
        //ローカル動作用
        if (localscene_flag) {
            // Only work values outside 0–2 disable the button, and nothing here enables it again.
            // The three built-in options never reach that case.
            if (!LocalPortPanel_Manager.GeneralButtonIS_Playing && GSL.RatchButtonIS_Playing) {
                if (work_dropdown.value != 0 && work_dropdown.value != 1 && work_dropdown.value != 2) {
                    if (this_btn.interactable) //今有効なら
                        this_btn.interactable = false; //無効にする
                }
            }
        } else {
            if (!online_state_receve_flag && !OnlinePortPanel_Manager.GeneralButtonIS_Playing) {
                //オンライン動作用
                if (VMS.RatchButtonIS_Playing) {
                }
            }

        }
    }

    /// <summary>
    /// Every change handler writes this object back through XML_Write.
    /// </summary>
    public XMLManager.MixCardSetting mcs { get; set; }
    public void XML_Write() {
        if (localscene_flag) {
            // int.Parse throws if CreatePanelNumber is empty or not numeric.
            XMLManager.XML_MixCard_Write((GSL.preset_dropdown.value + 1), int.Parse(GSL.panelSettingInfo.CreatePanelNumber), mcs.Pin_Number, mcs);
        } else {
            XMLManager.XML_MixCard_Write((online_key_num + (OPPS.preset_dropdown.value + 1)), int.Parse(OPPS.PSI.CreatePanelNumber), mcs.Pin_Number, mcs);
        }
    }

    /// <summary>
    /// Starting the running mode's coroutine again lands in its else branch and stops it. Blinking
    /// wins if both flags are set.
    /// </summary>
    public void CardPlaying_Reset() {
        if (rach_on_flag || blinking_bool) {
            StartCoroutine(blinking_bool ? BlinkingOn_So_Wait(0.5f, 0.5f) : RachOn_So_Wait(1f, 1f));   //一回閉じて初期化
            if (localscene_flag) {
                StartCoroutine(GSL.Ratch_WaitCorutine(gameObject));
            }
        }
    }



    /// <summary>
    /// パネルの中心に再び移動
    /// </summary>
    public void DefaultPosition_Button() {
        // Zero means no saved offset, matching ChangeMovePositionSet_First.
        mcs.MoveNumber_X = 0f;
        mcs.MoveNumber_Y = 0f;
        parent_obj.transform.localPosition = firstlocalposition;
        GetComponent<ButtonMouseOver>().ScaleChanging();

        XML_Write();
    }

    // <summary>
    // panel_parentのスケールを元に戻す
    // </summary>
    public void DefaultScale_Button() {
        // Value 2 gives factor 1.0, which restores firstlocalscale through the listener. If the
        // value is already 2, no change event fires.
        scale_dropdown.value = 2;
    }

    /// <summary>
    /// The manager clears all link lines and rebuilds them.
    /// </summary>
    public void DrawLinkLine() {

        ClearLinkLine();
        StartCoroutine(Panel_LinkLine_Manager.CretateLinkLine());
    }
    private void ClearLinkLine() {
        Panel_LinkLine_Manager.Reset_LinkLineObject();
    }
}
