/*
 * Controls one numbered card on a panel grid. In Start it claims the next pin number from the
 * shared OnlinePortPanelStates counter, fills the image, work, scale, rotation, opacity and
 * particle dropdowns from lists held by that object, and restores each choice from the per-pin
 * string arrays in OPPS.PSI. Every setter writes its choice back to those arrays at index pin − 1
 * and then calls OPPS.EveryTime_SetPriset. A click on the card, or Return, Space or keypad 1–4
 * while the pointer is over it, does one of two things: in panel-setting mode it rebuilds link
 * lines, otherwise, only on the master client, it sends a colon-separated command through
 * VibeManStates and runs a coroutine that animates the four edge bars. Child buttons and labels
 * are divided by the parent's scale after every scale change, so their size on screen stays fixed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using System.Runtime.InteropServices;
using Debug = UnityEngine.Debug;

/// <summary>
/// The pointer enter and exit callbacks only toggle isEnter, which Update reads so that keyboard
/// triggers reach just the card under the cursor.
/// </summary>
public class OnlinePortPanel_Manager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    //---------------------
    //---アタッチ
    //---------------------
    [SerializeField]
    private UnityEngine.UI.GraphicRaycaster raycaster; //レイキャスターのアタッチ

    /// <summary>
    /// Both the raycaster and this field are overwritten in Start by looking up the scene objects
    /// named "Canvas" and "EventSystem", so inspector values do not survive.
    /// </summary>
    [SerializeField]
    private EventSystem eventSystem; //イベントシステムのアタッチ

    //---------------------
    //---アタッチ
    //---------------------
    private const int pin_startindex = 1; //ピンのナンバー開始位置

    /// <summary>
    /// The object that actually moves and scales as the card; MovePanel, ChangeScale and the
    /// default buttons all act on its local transform.
    /// </summary>
    [SerializeField]
    private GameObject parent_obj; //親

    /// <summary>
    /// Awake hands movereset_button to the PanelSetting_OnEnableCheck on this object and gives
    /// every Button under it a click sound; UnExtend shows and hides it.
    /// </summary>
    [SerializeField]
    public GameObject setting_buttons; //拡張ボタン

    [SerializeField]
    public GameObject movesetting_buttons; //拡張ボタン

    [SerializeField]
    public GameObject dragmove_buttons; //移動ボタン

    /// <summary>
    /// Starts hidden in Awake and, when clicked, calls DefaultPosition_Button.
    /// </summary>
    [SerializeField]
    public GameObject movereset_button; //戻すボタン

    [SerializeField]
    private RectTransform setting_rt;

    [SerializeField]
    private GameObject setting_obj;

    [SerializeField]
    private TMP_Dropdown image_dropdown; //イメージのドロップダウン

    /// <summary>
    /// Its Image shows the sprite for non-webcam choices; ChangeImage_DropDown sets its scale to
    /// the sprite's aspect ratio and ChangeRotate sets its rotation.
    /// </summary>
    [SerializeField]
    private GameObject parentimage_obj; //アクティブにするか決める親のオブジェクト

    /// <summary>
    /// Captured in Start, but ChangeImage_DropDown resets it to (0.8, 0.8, 1) before each aspect
    /// fit, so it acts as the base size of the shown image.
    /// </summary>
    private UnityEngine.Vector3 firstScale_parentimage_obj;

    [SerializeField]
    private TextMeshProUGUI name_tmp; //名前のテキスト

    [SerializeField]
    private TextMeshProUGUI work_tmp; //仕事のテキスト

    [SerializeField]
    private TMP_InputField work_custom_inputfield; //仕事の任意のテキスト

    /// <summary>
    /// Kept as a string and parsed on every use; all PSI arrays are indexed by this value minus 1,
    /// so pin 1 uses slot 0.
    /// </summary>
    private string pin_number;

    [SerializeField]
    private TMP_Dropdown work_dropdown; //仕事のドロップダウン

    [SerializeField]
    private TMP_Dropdown scale_dropdown; //大きさのドロップダウン

    [SerializeField]
    private TMP_Dropdown rotate_dropdown; //回転のドロップダウン

    [SerializeField]
    private TMP_Dropdown opacity_dropdown; //色の変更

    [SerializeField]
    private TMP_Dropdown intraction_dropdown; //色の変更

    /// <summary>
    /// Throws if pin_number has not been set yet, which happens in Start.
    /// </summary>
    public int Pin_Number => int.Parse(pin_number);

    /// <summary>
    /// Toggle state for RachOn_So_Wait: false means the next call starts the latch loop, true means
    /// it stops it; BlinkingOn_So_Wait also writes it.
    /// </summary>
    private bool rach_on_flag; //自分でだしたラッチかどうか

    /// <summary>
    /// Mirrors work_dropdown.value; it is refreshed whenever the work dropdown is filled or
    /// changed.
    /// </summary>
    public int work_select_prop { get; private set; } //作業内容のプロパティー

    private OnlinePortPanelStates OPPS;
    private VibeManStates VMS;
    private ParticleManager PM;
    /// <summary>
    /// Distance, in the parent's local units, that each MovePanel step shifts the card.
    /// </summary>
    private const float movelength = 10;

    /// <summary>
    /// Captured in Start before any scale choice is applied; ChangeScale always multiplies from
    /// this value, so repeated changes do not compound.
    /// </summary>
    private Vector3 firstlocalScale;
    /// <summary>
    /// Restored by DefaultButton and DefaultPosition_Button.
    /// </summary>
    private Vector3 firstlocalposition;

    [SerializeField]
    private Transform[] movebutton_tr;

    //モード別の作業
    public static int modeselect_flag = 0; //Mode_to_Bitファイルにあるよ　通常 0 画用紙で操縦するモード 1 オフラインモード 2 オンラインモード 3 切り替える前
    private bool enter_flag = false; //画面内にカーソルがいるかを認識するフラグ

    private float time = 0;

    //---アタッチ-1
    [SerializeField]
    private Image waku_under;

    /// <summary>
    /// The four edge images are driven together by ClickOn_Image through their fillAmount and
    /// fillOrigin, and recoloured by the latch and blink coroutines.
    /// </summary>
    [SerializeField]
    private Image waku_top;

    [SerializeField]
    private Image waku_left;

    [SerializeField]
    private Image waku_right;

    [SerializeField]
    private Image dwell_image;

    [SerializeField]
    private GameObject waku_select_obj;

    /// <summary>
    /// True while this card's latch or blink loop is running; after each change
    /// VMS.CheckRachButtonIsPlaying is started with this card.
    /// </summary>
    public bool RatchButtonIS_Playing { get; private set; }

    /// <summary>
    /// Only while this is true does FixedUpdate consider disabling the card's button.
    /// </summary>
    public bool online_state_receve_flag { get; set; } //オンライン状態のフラグ

    //タイマー運動をとめたり、プラグインを停止したり、とりあえず汎用的につかえるように/
    public static bool GeneralButtonIS_Playing = false;

    //--文字列配列
    private string[] work_arry = new string[]
        {"ワンショット 0.1s", "ラッチ", "ラッチ(点滅)", "ロールオーバー", "タイマー カスタム", "タイマー 1s", "タイマー 5s","タイマー 10s","タイマー 30s","タイマー 1min"};

    //-------

    //--色配列
    //ねむいですピンク
    private Color color_rach = new Color(255f / 255f, 40f / 255f, 127f / 255f);
    /// <summary>
    /// Edge colour restored when a latch or blink loop ends; color_rach is used while one runs.
    /// </summary>
    private Color color_vibe = new Color(30f / 255f, 255f / 255f, 203f / 255f);
    //------

    //---定数
    private const string pin_sprit = "on_pin_sprit_";
    private const string work_select = "on_work_select_";
    private const string scale_select = "on_scale_select_";
    private const string rotate_select = "on_rotate_select_";
    private const string move_select_x = "on_move_select_x_";
    private const string move_select_y = "on_move_select_y_";

    //--カードの仕事の同期系---
    //カード毎に別のナンバーを発行する　ランダムなナンバー　xml1個に対してはそれをつかう　XMLクリエイトする時にナンバーをランダム
    //それを使って、xmlを作る
    private string createnum_select;

    /// <summary>
    /// Texts of every image option in dropdown order, filled once in ChangeImage_DropDown_First, so
    /// an index into it equals an image_dropdown value present at that time.
    /// </summary>
    private List<string> name_list;

    /// <summary>
    /// Caption of the current image choice; it feeds the name label, OPPS.RecordChack and, for
    /// webcams, ReturnDataSet.
    /// </summary>
    private string tex_name;

    //------------------------------------------------------------

    [SerializeField]
    private TextMeshProUGUI workingstate_tmp; //作業中テキスト

    /// <summary>
    /// Registered with PhotonVideoChatManager in Start under this pin, and shown only while a local
    /// or remote camera is selected.
    /// </summary>
    [SerializeField]
    private RawImage user_rawimage; //ユーザーのイメージ

    [SerializeField]
    private Sprite webcam_sprite; //WEBCAMの区別するためのイメージ

    /// <summary>
    /// Found in Start; it provides the webcam device list, the remote image names and the camera
    /// start and stop calls.
    /// </summary>
    private PhotonVideoChatManager PVCM;

    private Image t_image; //このオブジェクトのイメージ

    /// <summary>
    /// The card's own Button, which FixedUpdate may make non-interactable.
    /// </summary>
    private Button this_btn; //ボタンのアタッチ

    /// <summary>
    /// Index into PVCM.webcamdevice_list of the local camera last started; before any new choice,
    /// that camera is stopped through LocalWebCamera(..., false, pin).
    /// </summary>
    private int select_webcam_device_number; //WEBCAMのデバイスの選択番号

    /// <summary>
    /// Captured in Start before rescaling; every scale change multiplies this saved offset by the
    /// new move distance instead of the current position.
    /// </summary>
    private Vector3 drag_button_pos; //引っ張ってくるボタン

    private Vector3 movereset_button_pos; //引っ張ってくるボタン

    //---アタッチ-2
    [SerializeField]
    private GameObject button_max_waku;

    public Image lockImage;

    //---ウインドウ内で操作するかどうか
    private bool isEnter;
    /// <summary>
    /// Holds the most recently created ClickOn_Image enumerator for the latch and blink loops.
    /// </summary>
    private IEnumerator RachOn_So_Wait_cor;

    /// <summary>
    /// Toggle state for BlinkingOn_So_Wait, in the same way rach_on_flag is for RachOn_So_Wait.
    /// </summary>
    private bool blinking_bool;

    /// <summary>
    /// Sets up the reset button before Start runs, so it is already hidden and wired when Start
    /// rescales it.
    /// </summary>
    private void Awake()
    {
        DateTime nowtime;
        NTPTime.TryGet(out nowtime, 500);

        //--サイズを元に戻すボタンを非アクティブに----

        movereset_button.GetComponent<Button>().onClick.AddListener(() => { DefaultPosition_Button(); });
        // Hidden until the panel-setting component shows it.
        movereset_button.SetActive(false);
        // Replaces any list set in the inspector, so the reset button is the only object in it.
        setting_buttons.GetComponent<PanelSetting_OnEnableCheck>().setting_set_obj_list =
            new List<GameObject>() { movereset_button };
        //非アクティブの時は表示しない
        StartCoroutine(SetOptionSEtoButton());
    }

    /// <summary>
    /// Finds the AudioSource on the object tagged Button_SE and adds a PlayOneShot of its clip to
    /// every active Button under setting_buttons and to the reset button. All listeners are added
    /// before the single yield, so they are in place within the first frame.
    /// </summary>
    private IEnumerator SetOptionSEtoButton()
    {
        AudioSource aud = GameObject.FindGameObjectWithTag("Button_SE").GetComponent<AudioSource>();
        foreach (var T_btn in setting_buttons.GetComponentsInChildren<Button>())
        {
            T_btn.onClick.AddListener(() => { aud.PlayOneShot(aud.clip); });
        }

        movereset_button.GetComponent<Button>().onClick.AddListener(() => { aud.PlayOneShot(aud.clip); });
        yield return null;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Start overwrites the serialized eventSystem and raycaster with scene lookups by object
        // name.
        eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        raycaster = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();
        //---イベントシステムの持ってくる----

        t_image = GetComponentInChildren<Image>();
        rach_on_flag = false;
        createnum_select = TitleManager.createnumber.ToString() + "_";
        // Taken before ChangeMovePositionSet applies saved coordinates, so it is the layout
        // position used by the default buttons.
        firstlocalposition = parent_obj.transform.localPosition;
        firstScale_parentimage_obj = parentimage_obj.transform.localScale;
        //--------ドロップダウン関係-------

        //２親オブジェクトのスケールから移動距離を求める――――
        firstlocalScale =  parent_obj.transform.localScale;
        //１ボタンの初期配置は大きさ２なので、１にそろえる
        setting_buttons.transform.localScale = new Vector3(2 * 0.9975f, 2 * 0.9975f, 2.1f);
        // Ratio of the buttons' base scale to the parent's scale; with the base 1.995 and a parent
        // scale of 1 it is 1.995, and with a parent scale of 2 it is 0.9975. Button offsets are
        // multiplied by it.
        float local_move_distance = setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x; 
        // Dividing by the parent's scale keeps the world size constant: for a parent scale of 1.5,
        // 1.995 / 1.5 ≈ 1.33 locally, which is 1.995 in the world.
        setting_buttons.transform.localScale = new Vector3(setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x, setting_buttons.transform.localScale.y / parent_obj.transform.localScale.y, setting_buttons.transform.localScale.z / parent_obj.transform.localScale.z);
        //+++ここで、parent_obj.transform.localScale（親の大きさによってかすれないように）するために、倍率をかける＋＝＝

        //---２親オブジェクトのスケールから移動距離を求める　引っ張ってくるボタン――

        drag_button_pos = dragmove_buttons.transform.localPosition;
        //１ボタンの初期配置は大きさ２なので、１にそろえる
        dragmove_buttons.transform.localScale = new Vector3(2 * 0.9975f, 2 * 0.9975f, 2.1f);
        // Same counter-scaling as setting_buttons, so the drag buttons keep their size whatever
        // the card scale.
        dragmove_buttons.transform.localScale = new Vector3(dragmove_buttons.transform.localScale.x / (parent_obj.transform.localScale.x), dragmove_buttons.transform.localScale.y / parent_obj.transform.localScale.y, dragmove_buttons.transform.localScale.z / parent_obj.transform.localScale.z);
        // The saved offset is scaled by the same ratio so the button keeps its place relative to
        // the card edge.
        dragmove_buttons.transform.localPosition = drag_button_pos * local_move_distance;
        //+++ここで、parent_obj.transform.localScale（親の大きさによってかすれないように）するために、倍率をかける＋＝＝

        //---２親オブジェクトのスケールから移動距離を求める　元に戻すボタン――
        movereset_button_pos = movereset_button.transform.localPosition;
        //１ボタンの初期配置は大きさ２なので、１にそろえる
        movereset_button.transform.localScale = new Vector3(2 * 0.9975f, 2 * 0.9975f, 2.1f);
        // Same counter-scaling and repositioning for the reset button.
        movereset_button.transform.localScale = new Vector3(movereset_button.transform.localScale.x / parent_obj.transform.localScale.x, movereset_button.transform.localScale.y / parent_obj.transform.localScale.y, movereset_button.transform.localScale.z / parent_obj.transform.localScale.z);
        movereset_button.transform.localPosition = movereset_button_pos * local_move_distance;
        //名前と仕事を表示する　ただとても細いのです　たぶんスケールのせいなので、大きさを解除して均等にしてるよ
        name_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        // Labels get a base of 2.1 divided by the parent's scale, keeping text at a fixed size on
        // screen.
        name_tmp.gameObject.transform.localScale = new Vector3(name_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, name_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, name_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);
        work_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        work_tmp.gameObject.transform.localScale = new Vector3(work_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, work_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, work_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);


        // The remaining setup depends on these lookups; a missing OnlinePortPanelStates,
        // VibeManStates, PhotonVideoChatManager or ParticleManager makes the calls below fail.
        OPPS = FindObjectOfType<OnlinePortPanelStates>();
        VMS = FindObjectOfType<VibeManStates>();
        PVCM = FindObjectOfType<PhotonVideoChatManager>();
        PM = FindObjectOfType<ParticleManager>();
        this_btn = GetComponent<Button>();
        //---システム関係のスタート-----
        name_list = new List<string>();
        // Pins start at 1 while OPPS.pins counts from 0; for example, the third card to run Start
        // sees pins = 2 and becomes "3".
        pin_number = (OPPS.pins + pin_startindex).ToString();
        //当たり判定をとるため、AddComponentしてできたものでスタートを探してそれより上にしておく　ここだと０スタートになるけど開始番号は１なので、＋１をして同期する＋＾＾＾＾＾＾＾
        OPPS.pins++;
        // Gives PhotonVideoChatManager this card's raw image under its pin number; the image stays
        // hidden until a camera is chosen.
        FindObjectOfType<PhotonVideoChatManager>().RawImageSet(int.Parse(pin_number), user_rawimage);
        user_rawimage.enabled = false;
        //---テクスチャ群をもらう―――

        //----スタート時にドロップダウンにデータを登録するとなぜだか更新されなかったので、起動時、動かした分からスタートするようにした
        ChangeImage_DropDown_First();
        ChangeWriteVibeMan_DropDown_First();
        ChangeScale_DropDown_First();
        ChangeRotate_DropDown_First();
        ChangeOpacity_DropDown_First();
        ChangeIntraction_DropDown_First();
        ChangeMovePositionSet();
        // Dictionary.Add throws if a card with the same "No.<pin>" key is already registered.
        OPPS.CardNumber_CardObject_Dic.Add( "No." + pin_number , this.gameObject);
    }

    public void OnPointerEnter(PointerEventData pointerEventData) { isEnter = true; }
    public void OnPointerExit(PointerEventData pointerEventData) { isEnter = false; }

    private void Update()
    {
        // Keyboard activation only fires for the card under the pointer; each card runs its own
        // Update.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
        {
            if (isEnter) { ClickPinButton(); }
        }
        // Keypad 1 to 4 trigger the same click as Return and Space.
        if (Input.GetKeyDown(KeyCode.Keypad1) || Input.GetKeyDown(KeyCode.Keypad2) || Input.GetKeyDown(KeyCode.Keypad3) || Input.GetKeyDown(KeyCode.Keypad4))
        {
            if (isEnter) { ClickPinButton(); }
        }
    }

    /// <summary>
    /// Runs on the physics step. While online, when no general button is playing and VibeManStates
    /// reports a latch running, a card whose work is not latch, blink or roll-over (values 1–3 in
    /// work_arry) becomes non-interactable. Nothing here turns it back on.
    /// </summary>
    private void FixedUpdate()
    {
        
        //自分がオンラインかどうか
        if (online_state_receve_flag)
        {
            //パラメーターがないボタンのみ触れないようにする
            if (!GeneralButtonIS_Playing  && VMS.RatchButtonIS_Playing  && (work_dropdown.value != 1 && work_dropdown.value != 2 && work_dropdown.value != 3)&& this_btn.interactable)
            {
                // The interactable check above keeps this from being reassigned on every physics
                // step.
                this_btn.interactable = false;
            }
        }
    }

    //--


    //機能番号の共有化
    public void ChangeImage_DropDown_First()
    {
        // Local webcams are listed first, then OPPS.op_data, so values 0 to webcam_length − 1 are
        // cameras. The default choice is the first non-camera entry, or the option titled "ボタン" if
        // one exists.
        image_dropdown.ClearOptions();
        //WEBCAM情報の先取得　リスト化し、オプションデータに変換
        for (var i = 0; i < PVCM.webcam_length; i++)
        {
            image_dropdown.options
                .Add(new TMP_Dropdown.OptionData(PVCM.webcamdevice_list[i], this.webcam_sprite));
        }
        image_dropdown.AddOptions(OPPS.op_data);
        int index_dropdown = PVCM.webcam_length;
        foreach (TMP_Dropdown.OptionData T_d in image_dropdown.options)
        {
            name_list.Add(T_d.text);
            if (T_d.text == "ボタン")
            {
                index_dropdown = image_dropdown.options.IndexOf(T_d);
            }
        }

        // With no saved name the default index is used; a saved name that is no longer an option
        // also falls back to the default.
        if(OPPS.PSI.ImageName[int.Parse(pin_number) - 1] == null)
        {
            image_dropdown.value = index_dropdown;
        }
        else
        {
            string tex_name = OPPS.PSI.ImageName[int.Parse(pin_number) - 1];
            if (name_list.Contains(tex_name))
            {
                index_dropdown = name_list.IndexOf(tex_name);
                image_dropdown.value = index_dropdown;
            }
            else
            {
                image_dropdown.value = index_dropdown;
            }
        }


        // The initial choice is applied by a direct call, and the listener is added only
        // afterwards, so the value assignments above do not trigger it.
        ChangeImage_DropDown(image_dropdown);

        // ChangeImage_DropDown first releases the remote-camera key saved in save_webcamchoice,
        // then branches on the caption: a local webcam device name, a remote camera name listed in
        // PVCM.rawimagename_list, or otherwise a sprite from OPPS.texture_dic.
        image_dropdown.onValueChanged.AddListener((int a) => { ChangeImage_DropDown(image_dropdown); });
    }

    //-----プルダウン――
    //プルダウンを取ってきました
    //カードを表示、プルダウンのリストのカードに表示　//
    public void ChangeImage_DropDown(TMP_Dropdown drp)
    {
        //解除する
        PVCM.PlayerID_Remove(0, save_webcamchoice);

        //--1.プルダウンにwebcamのかそれ以外のものが来たか調べる
        //--2.テクスチャをインスペクタにアツタチ
        if (PVCM.webcamdevice_list.Contains(drp.captionText.text))
        {
            // Local webcam branch: the sprite image is hidden and the raw image is shown instead.
            parentimage_obj.GetComponent<Image>().enabled = false;
            user_rawimage.enabled = true;
            // The previously started local camera is stopped before the new device index is looked
            // up and started.
            PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
            select_webcam_device_number = 404;
            select_webcam_device_number = PVCM.webcamdevice_list.IndexOf(drp.captionText.text);
            WebCamTexture tex = PVCM.LocalWebCamera(select_webcam_device_number, true, int.Parse(pin_number));
            int w = tex.width;
            int h = tex.height;
            // Aspect fit shrinks the shorter side: a 640×480 texture gives ratio 0.75 and scale
            // (0.8, 0.6, 1), and a 480×640 one gives (0.6, 0.8, 1).
            firstScale_parentimage_obj = new Vector3(0.8f, 0.8f, 1f);
            if (w < h)
            {
                var ratio = (float)w / h;
                user_rawimage.gameObject.transform.localScale =
                    new Vector3(firstScale_parentimage_obj.x * ratio, firstScale_parentimage_obj.y, 1);
            }
            else
            {
                var ratio = (float)h / w;
                user_rawimage.gameObject.transform.localScale =
                    new Vector3(firstScale_parentimage_obj.x, firstScale_parentimage_obj.y * ratio, 1);
            }

            user_rawimage.texture = tex;
            tex_name = drp.captionText.text;
            name_tmp.text = "No." + pin_number + ":" + tex_name;
            // The device name is saved so the same camera can be picked again on the next load.
            OPPS.PSI.ImageName[int.Parse(pin_number) - 1] = PVCM.webcamdevice_list[select_webcam_device_number];
        }
        else if (PVCM.rawimagename_list.Contains(drp.captionText.text))
        {
            //webカムでroomの人
            string name = drp.captionText.text.Substring(0, drp.captionText.text.LastIndexOf('_'));
            // A remote entry is split at its last underscore: "user_2" gives player name "user"
            // and camera number "2"; a caption with no underscore or a non-numeric suffix makes
            // the parsing below throw.
            string cameranumber = drp.captionText.text.Substring(drp.captionText.text.LastIndexOf('_') + 1);
            parentimage_obj.GetComponent<Image>().enabled = false;
            user_rawimage.enabled = true;
            PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
            select_webcam_device_number = 404;
            //ネームから名前だけ受け取り、検索
            PhotonPlayer[] playerlists = PhotonNetwork.playerList;
            // Stays 0 if no connected player has that nickname.
            var player_id = 0;
            foreach (PhotonPlayer p in playerlists)
            {
                if (p.NickName == name)
                {
                    player_id = p.ID;
                    break;
                }
            }
            //ピンナンバー＋カメラデバイスのディクショナリーを登録、ID登録
            int key = int.Parse(pin_number) * 10 + int.Parse(cameranumber);
            int value = player_id * 10 + int.Parse(cameranumber);
            PVCM.PlayerID_Set(value, key);
            // Remembered so the next image change can pass this key to PlayerID_Remove.
            save_webcamchoice = key;
            tex_name = drp.captionText.text;
            name_tmp.text = "No." + pin_number + ":" + tex_name;
            Debug.Log("Raw_Online" + name);
            Debug.Log("PVCM.webcamdevice_list.IndexOf(true_text)" + PVCM.webcamdevice_list.IndexOf(name));
            Debug.Log("pinnumber_devicenumber" + key);
            Debug.Log("PVCM.webcamdevice_list.IndexOf(true_text)" + PVCM.webcamdevice_list.IndexOf(name));
            Debug.Log("drp.captionText.text.Split('_')[1]" + drp.captionText.text.Split('_')[1]);
            // Unlike the local branch, the full caption including the camera suffix is saved.
            OPPS.PSI.ImageName[int.Parse(pin_number) - 1] = tex_name;
        }
        else
        {
            // Sprite branch: any local camera is stopped and the sprite is looked up by the option
            // text at this index, so that text must be a key in OPPS.texture_dic.
            user_rawimage.enabled = false;
            PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
            select_webcam_device_number = 404;
            int value_dropdown;
            value_dropdown = drp.value;
            parentimage_obj.GetComponent<Image>().enabled = true;
            parentimage_obj.GetComponent<Image>().sprite = OPPS.texture_dic[name_list[value_dropdown]];
            tex_name = drp.captionText.text;
            name_tmp.text = "No." + pin_number + ":" + tex_name;
            //-----アスペクト比の計算式	
            Debug.Log("GSL.texture_list[true_value]" + OPPS.texture_dic[name_list[value_dropdown]].texture.width.ToString() +
                      ":" + OPPS.texture_dic[name_list[value_dropdown]].texture.height);
            // The same aspect fit as for webcams, applied to the sprite's texture and to
            // parentimage_obj instead of the raw image.
            firstScale_parentimage_obj = new Vector3(0.8f, 0.8f, 1f);
            if (OPPS.texture_dic[name_list[value_dropdown]].texture.width <
                OPPS.texture_dic[name_list[value_dropdown]].texture.height)
            {
                var ratio = (float)OPPS.texture_dic[name_list[value_dropdown]].texture.width /
                             OPPS.texture_dic[name_list[value_dropdown]].texture.height;
                parentimage_obj.transform.localScale =
                    new Vector3(firstScale_parentimage_obj.x * ratio, firstScale_parentimage_obj.y, 1);
            }
            else
            {
                var ratio = (float)OPPS.texture_dic[name_list[value_dropdown]].texture.height /
                             OPPS.texture_dic[name_list[value_dropdown]].texture.width;
                parentimage_obj.transform.localScale =
                    new Vector3(firstScale_parentimage_obj.x, firstScale_parentimage_obj.y * ratio, 1);
            }
            // Saved so the same option is chosen again by name on the next load.
            OPPS.PSI.ImageName[int.Parse(pin_number) - 1] = name_list[value_dropdown];
            //--------------
            Debug.Log("drp" + drp.value);
        }
    }

    /// <summary>
    /// Appends straight to the options list; such entries come after those copied into name_list.
    /// </summary>
    public void AddImage_DropdownIsVideoChat(string name, Sprite sp)
    {
        image_dropdown.options.Add(new TMP_Dropdown.OptionData(name, sp));
    }
    //---
    //作業のプルダウン
    public void ChangeWriteVibeMan_DropDown_First()
    {
        // Options come from OPPS.vibework_list, and their indices must match work_arry, since the
        // label is read from work_arry by dropdown value.
        work_dropdown.ClearOptions();
        //待機や充電なども使うかもしれないので作成しておく
        work_dropdown.AddOptions(OPPS.vibework_list);
        // The saved work number is applied before the change listener is added, so no listener
        // runs here.
        work_dropdown.value = int.Parse(OPPS.PSI.WorkNumber[int.Parse(pin_number) - 1]);
        //---カード移動　ラッチまたはクリック時
        parent_obj.GetComponent<Button>().onClick.AddListener(() => { ClickPinButton(); });
        work_dropdown.onValueChanged.AddListener((int a) => { ChangeWriteVibeMan_DropDown(work_dropdown); });
        
        work_tmp.text = work_arry[work_dropdown.value];
        

        // Value 4 is the custom timer: its seconds come from XMLManager entry 99, shared by all
        // cards, and the input field is shown for editing.
        if (work_dropdown.value == 4)
        {
            string xml_read = XMLManager.XML_ShotTime_Read(99);
            work_dropdown.captionText.text = "sec(カスタム)";
            work_dropdown.captionText.alignment = TextAlignmentOptions.Right;
            work_custom_inputfield.gameObject.SetActive(true);
            work_tmp.text = "タイマー " + xml_read + " s";
            work_custom_inputfield.text = xml_read.ToString();
        }
        work_select_prop = work_dropdown.value;
    }

    public void ChangeWriteVibeMan_DropDown(TMP_Dropdown drp)
    {
        // Saved before the label update, so the PSI slot always matches the dropdown.
        OPPS.PSI.WorkNumber[int.Parse(pin_number) - 1] = drp.value.ToString();
        work_tmp.text = work_arry[drp.value];
        work_select_prop = work_dropdown.value;
        // Text comparison against work_arry; with the array as given this matches only index 4.
        if (work_arry[drp.value] == "タイマー カスタム")
        {
            work_dropdown.captionText.text = "sec(カスタム)";
            work_dropdown.captionText.alignment = TextAlignmentOptions.Right;
            work_custom_inputfield.gameObject.SetActive(true);
            string xml_read = XMLManager.XML_ShotTime_Read(99);
            work_tmp.text = "タイマー " + xml_read + " s";
            work_custom_inputfield.text = xml_read.ToString();
        }
        else
        {
            work_dropdown.captionText.alignment = TextAlignmentOptions.Left;
            work_custom_inputfield.gameObject.SetActive(false);
        }

        // Mode 1 refreshes the label through MouseOver_WorkingText, which ignores its argument.
        if (modeselect_flag == 1)
        {
            //タイマ作業の作業中テキストに反映
            MouseOver_WorkingText(true);
        }
    }

    /// <summary>
    /// Called with the input field's text. A number is written unchanged to XMLManager entry 99 and
    /// shown in option 4 and the label: "2.5" becomes " 2.5 sec(カスタム)" and later a 2500 value in
    /// ClickPinButton. Other text restores the field from the stored value.
    /// </summary>
    public void CustomShotSaveToXML(string value)
    {
        float outvalue;
        //インプットフィールドの更新を検知して、数値かの確認と整数に小数点を整えてXMLに保存
        if (float.TryParse(value, out outvalue))
        {
            XMLManager.XML_ShotTime_Write(99, value);
            work_dropdown.options[4].text = " " + value + " sec(カスタム)";
            work_tmp.text = "タイマー " + value + " s";
        }
        else
        {
            // Invalid input leaves the stored value untouched.
            string xml_read = XMLManager.XML_ShotTime_Read(99);
            work_custom_inputfield.text = xml_read.ToString();
        }
    }

    /// <summary>
    /// Picks the custom timer text from XMLManager entry 99 for value 4 and the work_arry entry
    /// otherwise; the bool is not used.
    /// </summary>
    public void MouseOver_WorkingText(bool which)
    {
        work_tmp.text = work_dropdown.value == 4 ? "タイマー " + XMLManager.XML_ShotTime_Read(99) + " s" : work_arry[work_dropdown.value];
    }

    /// <summary>
    /// Shows or hides the work label without changing its text.
    /// </summary>
    public void WorkTMP_Change(bool which)
    {
        work_tmp.enabled = which;
    }

    ///<summary>
    ///カード毎のRacthバイブ+check
    /// </summary>
    public void ClickPinButton()
    {
        // In panel-setting mode a click only rebuilds link lines. Otherwise only the master client
        // sends. The message is command:address[:value] followed by a newline, with address = pin
        // + 1, so pin 1 one-shot gives "8:2:100\n". Work values outside 0–9 send nothing.
        Debug.Log("ButtonPush" + OPPS.panelsetting_flag);
        if (!OPPS.panelsetting_flag)
        {
            //--------------------
            if (!VMS.master_is_me)
            {
                // Clients that are not master return before any message or animation.
                return;
            }


            //--バイブマンに送信するメッセージの書式
            string frame = ":";
            string enter = "\n";
            // Local wall-clock time in HH:mm:ss, passed along with the message.
            var strTime = DateTime.Now.ToString("HH:mm:ss");
            if (work_dropdown.value == 0)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                string Value = "100";
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "ワンショット", Value,
                    Address, strTime);
                // 0.5 s with 0.5 s steps gives exactly one animation cycle.
                StartCoroutine(VibeOn_So_Wait(0.5f, 0.5f));
            }

            //ラッチ
            else if (work_dropdown.value == 1)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "7";
                string Value = "0";
                // Latch messages carry only command and address; the "0" value goes only to the
                // RPC arguments.
                string WriteMessage = COmmand + frame + Address + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "ラッチ",Value, Address ,strTime);
                // A second click on a running latch reaches the stop branch of RachOn_So_Wait,
                // because rach_on_flag is already true.
                StartCoroutine(RachOn_So_Wait(1, 1));
            }
            //ラッチ(点滅する)
            else if (work_dropdown.value == 2)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "7";
                string Value = "0";
                string WriteMessage = COmmand + frame + Address + enter;
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "ラッチ(点滅)", Value, Address,
                    strTime);
                // write_flag is false here, so the blink loop sends no serial messages from this
                // call.
                StartCoroutine(BlinkingOn_So_Wait(0.5f, 0.5f, false));
                
            }
            //ラッチ(転がす)
            else if (work_dropdown.value == 3)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "7";
                string Value = "0";
                string WriteMessage = COmmand + frame + Address + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "ロールオーバー", Value, Address,
                    strTime);
                StartCoroutine(RachOn_So_Wait(1, 1));
            }
            //カスタムタイマー
            else if (work_dropdown.value == 4)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                // Seconds from XMLManager entry 99 converted to whole milliseconds: 2.5 becomes
                // "2500".
                string Value = (float.Parse(XMLManager.XML_ShotTime_Read(99)) * 1000).ToString("f0");
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "タイマー", Value, Address,
                    strTime);
                // The wait is that same value in seconds with 1 s animation steps.
                StartCoroutine(VibeOn_So_Wait(float.Parse(Value) / (float)1000, 1));
            }
            else if (work_dropdown.value == 5)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                // The fixed timers send milliseconds matching their labels: 1000, 5000, 10000,
                // 30000 and 60000 for values 5–9.
                string Value = "1000";
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "タイマー", Value, Address,
                    strTime);
                StartCoroutine(VibeOn_So_Wait(float.Parse(Value) / (float)1000, 1));
            }
            else if (work_dropdown.value == 6)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                string Value = "5000";
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "タイマー", Value, Address,
                    strTime);
                StartCoroutine(VibeOn_So_Wait(float.Parse(Value) / (float)1000, 1));
            }
            else if (work_dropdown.value == 7)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                string Value = "10000";
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "タイマー", Value, Address,
                    strTime);
                StartCoroutine(VibeOn_So_Wait(float.Parse(Value) / (float)1000, 1));
            }
            else if (work_dropdown.value == 8)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                string Value = "30000";
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "タイマー", Value, Address,
                    strTime);
                StartCoroutine(VibeOn_So_Wait(float.Parse(Value) / (float)1000, 1));
            }
            else if (work_dropdown.value == 9)
            {
                string Address = (int.Parse(pin_number) + 1).ToString();
                string COmmand = "8";
                string Value = "60000";
                string WriteMessage = COmmand + frame + Address + frame + Value + enter;
                Debug.Log("WriteMessage" + WriteMessage);
                VMS.PunRPC_VibeWrite_Send(WriteMessage, PhotonNetwork.player.NickName, "タイマー", Value, Address,
                    strTime);
                StartCoroutine(VibeOn_So_Wait(float.Parse(Value) / (float)1000, 1));
            }


            //--------------------
        }
        else
        {
            //---パネルセッティング-
            Panel_LinkLine_Manager.Reset_LinkLineObject();
            // Setting mode: existing link lines are cleared before CretateLinkLine rebuilds them.
            StartCoroutine(Panel_LinkLine_Manager.CretateLinkLine());
        }
    }

    //時間をだして使うならでない
    public IEnumerator VibeOn_So_Wait(float wait_time, float maxtime)
    {
        //パーティクルをだす
        StartCoroutine(PM.InstanceParticleObjectAndPlay(this.gameObject.transform.localPosition,
            scale_dropdown.value, this.gameObject, intraction_dropdown.value,false));
        // Raises the shared GeneralButtonIS_Playing flag for the run and shows a countdown that
        // starts at wait_time rounded to whole units.
        GeneralButtonIS_Playing = true;
        OPPS.RecordChack(tex_name);
        workingstate_tmp.enabled = true;
        var wt = wait_time;
        workingstate_tmp.text = wt.ToString("F0");
        // Integer division sets the number of animation cycles: 5 s with 1 s steps gives 5, and
        // 2.5 s gives 2, so the run lasts roop × maxtime and any fraction is dropped.
        var roop = (int)(wait_time / maxtime);
        IEnumerator cor = null;
        for (var i = 0; i < roop; i++)
        {
            //前のは止めておく
            if (cor != null) StopCoroutine(cor);
            cor = ClickOn_Image(maxtime);
            StartCoroutine(cor);
            yield return new WaitForSeconds(maxtime);
            // The countdown drops by 1 per cycle whatever maxtime is; with 0.5 s steps it would go
            // below 0, so it is clamped at 0.
            wt--;
            if (wt < 0) wt = 0;
            workingstate_tmp.text = wt.ToString("F0");
        }

        workingstate_tmp.enabled = false;
        // Cleared here for every card, since the flag is static.
        GeneralButtonIS_Playing = false;
    }

    //raycastでさわろうとしているのか確認してるのだけど、raycast使えないみたいなので、書き換えました
    //ラッチみたいな煩わしいデータの揉み消しがないので、OnlinePortで返ってきても無視してしまう
    public IEnumerator RachOn_So_Wait(float wait_time, float maxtime)
    {
        // Toggle: the first call starts the latch loop, the next call clears rach_on_flag and
        // RatchButtonIS_Playing, and the running loop then ends.
        if (!rach_on_flag)
        {
            //パーティクルをだす
            StartCoroutine(PM.InstanceParticleObjectAndPlay(this.gameObject.transform.localPosition,
                scale_dropdown.value, this.gameObject, intraction_dropdown.value, false));
            //--------ポータルの情報を送る-----------
            OPPS.RecordChack(tex_name);
            //------------------------
            //状態を明示するフラグ
            this.RatchButtonIS_Playing = true;
            // VMS.CheckRachButtonIsPlaying is started one frame after the flag changes, in both
            // the start and the stop branch.
            yield return null;
            StartCoroutine(VMS.CheckRachButtonIsPlaying(this.gameObject));
            workingstate_tmp.enabled = true;
            workingstate_tmp.text = "動作中";
            waku_left.color = color_rach;
            waku_right.color = color_rach;
            waku_top.color = color_rach;
            waku_under.color = color_rach;
            //-----タイマー動作-----
            rach_on_flag = true;
            RachOn_So_Wait_cor = ClickOn_Image(maxtime);
            // Each pass waits for a full ClickOn_Image cycle, so a stop takes effect only at the
            // end of the current cycle, up to maxtime later.
            while (rach_on_flag)
            {
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                yield return StartCoroutine(RachOn_So_Wait_cor);
            }
            // Edge colours return to color_vibe only after the loop has ended.
            waku_left.color = color_vibe;
            waku_right.color = color_vibe;
            waku_top.color = color_vibe;
            waku_under.color = color_vibe;
        }
        else
        {
            // Stop branch: the flags are cleared and the running loop in the earlier call notices
            // at its next check.
            this.RatchButtonIS_Playing = false;
            this.rach_on_flag = false;
            workingstate_tmp.enabled = false;
            workingstate_tmp.text = "";
            //check  ラッチボタンが動作しているか
            yield return null;
            StartCoroutine(VMS.CheckRachButtonIsPlaying(this.gameObject));
        }
    }

    public IEnumerator BlinkingOn_So_Wait(float wait_time, float maxtime, bool write_flag)
    {
        Debug.Log("Blinking");
        // Toggle on blinking_bool. The start branch builds the same "7:address\n" message as
        // ClickPinButton and loops, flipping rach_on_flag true then false every maxtime and
        // playing one animation cycle in each half. With 0.5 s, one blink cycle takes 1 s.
        if (!blinking_bool)
        {
            //パーティクルをだす
            StartCoroutine(PM.InstanceParticleObjectAndPlay(this.gameObject.transform.localPosition,
                scale_dropdown.value, this.gameObject, intraction_dropdown.value, false));
            //--------ポータルの情報を送る-----------
            OPPS.RecordChack(tex_name);
            //--------------
            this.blinking_bool = true;
            string frame = ":";
            string enter = "\n";
            string Address = (int.Parse(pin_number) + 1).ToString();
            string COmmand = "7";
            string WriteMessage = COmmand + frame + Address + enter;
            Debug.Log("WriteMessage" + WriteMessage);
            //-------------
            //状態を明示するフラグ
            this.RatchButtonIS_Playing = true;            
            yield return null;
            StartCoroutine(VMS.CheckRachButtonIsPlaying(this.gameObject));
            //-------------
            rach_on_flag = true;
            workingstate_tmp.enabled = true;
            workingstate_tmp.text = "動作中";
            waku_left.color = color_rach;
            waku_right.color = color_rach;
            waku_top.color = color_rach;
            waku_under.color = color_rach;
            RachOn_So_Wait_cor = ClickOn_Image(maxtime);
            while (blinking_bool)
            {
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                // Only with write_flag set is the message written straight to SerialManager, twice
                // per blink cycle.
                if (write_flag)
                {
                    SerialManager.Write(WriteMessage);
                }

                Debug.Log("WriteMessage" + WriteMessage);
                rach_on_flag = true;
                StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);
                if (write_flag)
                {
                    SerialManager.Write(WriteMessage);
                }

                Debug.Log("WriteMessage" + WriteMessage);
                rach_on_flag = false;
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);
            }

            waku_left.color = color_vibe;
            waku_right.color = color_vibe;
            waku_top.color = color_vibe;
            waku_under.color = color_vibe;
        }
        else
        {
            // Stop branch: the running loop exits after its current pair of waits.
            this.RatchButtonIS_Playing = false;
            this.blinking_bool = false;
            workingstate_tmp.enabled = false;
            workingstate_tmp.text = "";
            //-------------
            //check  ラッチボタンが動作しているか
            yield return null;
            StartCoroutine(VMS.CheckRachButtonIsPlaying(this.gameObject));
            //-------------
        }
    }

    //すり抜けていたバグを解消
    /// <summary>
    /// カード毎のRacthバイブのビジュアル
    /// </summary>
    /// <param name="maxtime">枠が伸びて縮むまでの時間</param>
    /// <returns></returns>
    private IEnumerator ClickOn_Image(float maxtime)
    {
        // One fill cycle over maxtime: in the first half the bars grow from 0 to 1, in the second
        // half they shrink from 1 to 0 with the fill origins flipped. With maxtime 1, t = 0.25
        // gives 0.5 growing and t = 0.75 gives 0.5 shrinking.
        var maxtime_half = maxtime / 2;
        var time = 0f;
        while (true)
        {
            // Uses frame deltaTime in a local variable that hides the field of the same name.
            time += UnityEngine.Time.deltaTime;
            //ゼロからいちまで
            if (time <= maxtime_half)
            {
                //現在の向きと一致しない場合は逆に設定して向きを正す
                if (waku_left.fillOrigin != 0)
                {
                    // Origins are set only when they differ, once at the start of each half.
                    waku_left.fillOrigin = 0;
                    waku_right.fillOrigin = 1;
                    waku_top.fillOrigin = 0;
                    waku_under.fillOrigin = 1;
                }

                // Fill rises linearly; a long frame can push time past the half, and the else
                // branch then handles it.
                waku_left.fillAmount = time / maxtime_half;
                waku_right.fillAmount = time / maxtime_half;
                waku_top.fillAmount = time / maxtime_half;
                waku_under.fillAmount = time / maxtime_half;
            }
            //いちからぜろ
            else
            {
                //現在の向きと一致しない場合は逆に設定
                if (waku_left.fillOrigin != 1)
                {
                    // The flipped origins make the bars empty from the end they started filling
                    // from.
                    waku_left.fillOrigin = 1;
                    waku_right.fillOrigin = 0;
                    waku_top.fillOrigin = 1;
                    waku_under.fillOrigin = 0;
                }
                //スタート1保管グラフは横バーの中心がスタートのため、１から0は逆向きにして左側から1であれば（右に向かって）同じってことになる
                waku_left.fillAmount = 1 - (time - maxtime_half) / maxtime_half;
                // Falls from 1 at the half to 0 at maxtime.
                waku_right.fillAmount = 1 - (time - maxtime_half) / maxtime_half;
                waku_top.fillAmount = 1 - (time - maxtime_half) / maxtime_half;
                waku_under.fillAmount = 1 - (time - maxtime_half) / maxtime_half;

                //-----------------終わり--------
                if (time >= maxtime)
                {
                    // Ends after the frame in which time reaches maxtime, so one cycle may run
                    // slightly longer than maxtime.
                    break;
                }
            }

            yield return null;
        }
    }

    //スケール変更
    public void ChangeScale_DropDown_First()
    {
        // Filled from OPPS.panelscale_list and set to the saved index.
        scale_dropdown.ClearOptions();
        scale_dropdown.AddOptions(OPPS.panelscale_list);
        scale_dropdown.value = int.Parse(OPPS.PSI.ScaleNumber[int.Parse(pin_number) - 1]);
        //--スタート時にスケールを適応させる
        if (int.Parse(OPPS.PSI.ScaleNumber[int.Parse(pin_number) - 1]) == 0)
        {
            // Assigning an unchanged dropdown value notifies no listeners, and a cleared dropdown
            // is already at 0, so a saved 0 is applied by calling ChangeScale directly.
            ChangeScale();
        }
    }

    public void ChangeRotate_DropDown_First()
    {
        rotate_dropdown.ClearOptions();
        rotate_dropdown.AddOptions(OPPS.panelrotate_list);
        // Only sets the dropdown; the rotation itself is applied by ChangeRotate.
        rotate_dropdown.value = int.Parse(OPPS.PSI.RotateNumber[int.Parse(pin_number) - 1]);
    }

    public void ChangeOpacity_DropDown_First()
    {
        opacity_dropdown.ClearOptions();
        //オリジナル　透明度
        opacity_dropdown.AddOptions(OPPS.panelopacity_list);
        // Only sets the dropdown; alpha values are applied by ChangeOpacity.
        opacity_dropdown.value = int.Parse(OPPS.PSI.OpacityNumber[int.Parse(pin_number) - 1]);
    }

    public void ChangeIntraction_DropDown_First()
    {
        intraction_dropdown.ClearOptions();
        intraction_dropdown.AddOptions(PM.dropdown_list);
        // Set before the listener is added, so restoring the saved particle index does not save it
        // again.
        intraction_dropdown.value = int.Parse(OPPS.PSI.ParticleNumber[int.Parse(pin_number) - 1]);
        // Each change stores the new particle index through ChangeIntraction.
        intraction_dropdown.onValueChanged.AddListener((int a) => { ChangeIntraction(); });
    }
    public void ChangeMovePositionSet()
    {
        // A stored 0 is treated as unset and keeps the card's current layout position, so the
        // default buttons store "0" to mean "back to the original spot".
        var x_tmp = float.Parse(OPPS.PSI.MoveNumber_X[int.Parse(pin_number) - 1]);
        if (x_tmp == 0)
        {
            x_tmp = parent_obj.transform.localPosition.x;
        }
        var y_tmp = float.Parse(OPPS.PSI.MoveNumber_Y[int.Parse(pin_number) - 1]);
        if (y_tmp == 0)
        {
            y_tmp = parent_obj.transform.localPosition.y;
        }
        // Z is kept from the current position.
        parent_obj.transform.localPosition = new Vector3(x_tmp, y_tmp, parent_obj.transform.localPosition.z);
    }
    //移動
    public void MovePanel(int num)
    {
        // 0 and 1 move right and left, 2 and 3 move up and down, each by movelength, and 4 only
        // records the current position. Any other value just refreshes.
        switch (num)
        {
            //押して1用意
            case 0:
                parent_obj.transform.localPosition = new UnityEngine.Vector3(parent_obj.transform.localPosition.x + movelength, parent_obj.transform.localPosition.y, parent_obj.transform.localPosition.z);
                OPPS.PSI.MoveNumber_X[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.x.ToString();
                break;
            //押して4用意
            case 1:
                parent_obj.transform.localPosition = new UnityEngine.Vector3(parent_obj.transform.localPosition.x - movelength, parent_obj.transform.localPosition.y, parent_obj.transform.localPosition.z);
                OPPS.PSI.MoveNumber_X[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.x.ToString();
                break;
            //押して８用意
            case 2:
                parent_obj.transform.localPosition = new UnityEngine.Vector3(parent_obj.transform.localPosition.x, parent_obj.transform.localPosition.y + movelength, parent_obj.transform.localPosition.z);
                OPPS.PSI.MoveNumber_Y[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.y.ToString();
                break;
            //押して２用意
            case 3:
                parent_obj.transform.localPosition = new UnityEngine.Vector3(parent_obj.transform.localPosition.x, parent_obj.transform.localPosition.y - movelength, parent_obj.transform.localPosition.z);
                OPPS.PSI.MoveNumber_Y[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.y.ToString();
                break;
            //押して１０獲得
            case 4:
                OPPS.PSI.MoveNumber_X[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.x.ToString();
                OPPS.PSI.MoveNumber_Y[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.y.ToString();
                break;
        }
        // After any move the mouse-over scaling, the presets and the link lines are refreshed.
        GetComponent<ButtonMouseOver>().ScaleChanging();
        StartCoroutine(OPPS.EveryTime_SetPriset());
        //--リンクラインがある時は更新する
        Panel_LinkLine_Manager.Reset_LinkLineObject();
        // Link lines are rebuilt so they follow the card's new position.
        StartCoroutine(Panel_LinkLine_Manager.CretateLinkLine());
    }
    //カードを移動する時に、カードについているリンクラインをクリアするようにして、予期せぬ動作になりにくいように
    public void OnDragMove()
    {
        // Only clears the lines; they are rebuilt when a move or click calls CretateLinkLine.
        Panel_LinkLine_Manager.Reset_LinkLineObject();
    }

    //スケール
    public void ChangeScale()
    {
        // Scale factor is 0.5 + 0.25 × dropdown value: 0 gives 0.5, 2 gives 1.0 and 3 gives 1.25.
        // Value 4 is replaced by n_normal 6, which gives 2.0.
        int n_normal = 6;
        if (scale_dropdown.value == 4)
        {
            parent_obj.transform.localScale = firstlocalScale*(0.5f+0.25f* n_normal);
        }
        else
        {
            parent_obj.transform.localScale = firstlocalScale* (0.5f+ 0.25f * scale_dropdown.value);
        }       
        //+++親オブジェクトが大きくなると、外枠の境界線が見えなくなるので、逆比例しておきます
        //今回はグリッドサイズからローカルからローカルに計算して、スケールをかけて大きさを変更して同じ大きさにする要領で実装しました２＋＝＝
        setting_buttons.transform.localScale = new Vector3(2 * 0.9975f, 2 * 0.9975f, 2.1f);
        // Same ratio as in Start, recomputed against the new parent scale.
        float local_move_distance = setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x;
        setting_buttons.transform.localScale = new Vector3(setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x, setting_buttons.transform.localScale.y / parent_obj.transform.localScale.y, setting_buttons.transform.localScale.z / parent_obj.transform.localScale.z);

        dragmove_buttons.transform.localScale = new Vector3(2 * 0.9975f, 2 * 0.9975f, 2.1f);
        dragmove_buttons.transform.localScale = new Vector3(dragmove_buttons.transform.localScale.x / parent_obj.transform.localScale.x, dragmove_buttons.transform.localScale.y / parent_obj.transform.localScale.y, dragmove_buttons.transform.localScale.z / parent_obj.transform.localScale.z);
        // Saved offsets are multiplied by the new ratio, so the buttons stay at the same distance
        // from the card edge on screen.
        dragmove_buttons.transform.localPosition = drag_button_pos * local_move_distance;

        movereset_button.transform.localScale = new Vector3(2 * 0.9975f, 2 * 0.9975f, 2.1f);
        movereset_button.transform.localScale = new Vector3(movereset_button.transform.localScale.x / parent_obj.transform.localScale.x, movereset_button.transform.localScale.y / parent_obj.transform.localScale.y, movereset_button.transform.localScale.z / parent_obj.transform.localScale.z);
        movereset_button.transform.localPosition = movereset_button_pos * local_move_distance;

        // setting_buttons' x is 1.995 / parent x, so the divisor is always 1.995 and this equals
        // firstlocalScale × 1.5 / 1.995 whatever scale is chosen.
        button_max_waku.transform.localScale = (firstlocalScale * 1.5f) / (parent_obj.transform.localScale.x * setting_buttons.transform.localScale.x);
        
        //文字も大きさ変わるのだけど、ぼやけるので、戻しておく
        name_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        // Labels are counter-scaled the same way as in Start.
        name_tmp.gameObject.transform.localScale = new Vector3(name_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, name_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, name_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);
        work_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        work_tmp.gameObject.transform.localScale = new Vector3(work_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, work_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, work_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);

        if (scale_dropdown.value == 4)
        {
            // Value 4 is stored as "6", the n_normal index.
            OPPS.PSI.ScaleNumber[int.Parse(pin_number) - 1] = n_normal.ToString();
        }
        else
        {
            OPPS.PSI.ScaleNumber[int.Parse(pin_number) - 1] = scale_dropdown.value.ToString();
        }
        Debug.Log("scaledrop"+ scale_dropdown.value.ToString());


        //---位置調整
        GetComponent<ButtonMouseOver>().ScaleChanging();
        // ScaleChanging and the preset refresh run after the new scale is in place.
        StartCoroutine(OPPS.EveryTime_SetPriset());
    }

    public void ChangeRotate()
    {
        // Values 0–3 turn the image about Z in 90° steps, 4 mirrors it about Y and 5 about X. Any
        // other value keeps the current rotation but is still saved.
        int rotatenum = rotate_dropdown.value;
        switch (rotatenum)
        {
            case 0:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0, 0, 0);
                break;
            case 1:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0, 0, 90);
                break;
            case 2:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0, 0, 180);
                break;
            case 3:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0, 0, 270);
                break;
            case 4:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0, 180, 0);
                break;
            case 5:
                parentimage_obj.transform.localRotation = Quaternion.Euler(180, 0, 0);
                break;
        }
        OPPS.PSI.RotateNumber[int.Parse(pin_number) - 1] = rotate_dropdown.value.ToString();
        StartCoroutine(OPPS.EveryTime_SetPriset());
    }

    //---デフォルトサイズ
    public void DefaultButton()
    {
        //スケール変更
        scale_dropdown.value = 2;
        //移動
        OPPS.PSI.MoveNumber_X[int.Parse(pin_number) - 1] = 0.ToString();
        // Zeros make ChangeMovePositionSet keep the layout position next time; setting
        // scale_dropdown to 2 selects factor 1.0.
        OPPS.PSI.MoveNumber_Y[int.Parse(pin_number) - 1] = 0.ToString();
        parent_obj.transform.localPosition = firstlocalposition;
        GetComponent<ButtonMouseOver>().ScaleChanging();
        StartCoroutine(OPPS.EveryTime_SetPriset());
    }
    //オパシティ変更
    public void ChangeOpacity()
    {
        // Index 0 is fully opaque, 1 half and 2 invisible; any other index gives alpha 0.
        float num = 0;
        int nownumber = opacity_dropdown.value;
        switch (nownumber)
        {
            case 0:
                num = 1;
                break;
            case 1:
                num = 0.5f;
                break;
            case 2:
                num = 0;
                break;
        }
        // GetComponentInChildren checks this object before its children, so this is the first
        // Image on the card itself or below it.
        Image image = this.gameObject.GetComponentInChildren<Image>();
        // Only alpha changes; RGB is kept, for the card image, the sprite image and the webcam
        // image alike.
        image.color = new Color(image.color.r, image.color.g, image.color.b, num);
        Image parentimage = parentimage_obj.GetComponent<Image>();
        parentimage.color = new Color(parentimage.color.r, parentimage.color.g, parentimage.color.b, num);
        //---webカムバージョン
        user_rawimage.color = new Color(user_rawimage.color.r, user_rawimage.color.g, user_rawimage.color.b, num);
        //----------
        OPPS.PSI.OpacityNumber[int.Parse(pin_number) - 1] = opacity_dropdown.value.ToString();
        StartCoroutine(OPPS.EveryTime_SetPriset());
    }

    public void ChangeIntraction()
    {

        // Stores the particle index read by VibeOn_So_Wait and the latch coroutines when they
        // spawn particles.
        OPPS.PSI.ParticleNumber[int.Parse(pin_number) - 1] = intraction_dropdown.value.ToString();
        StartCoroutine(OPPS.EveryTime_SetPriset());
    }


    [SerializeField]
    private TextMeshProUGUI px_time_tmp;
    /// <summary>
    /// x is shown as whole pixels and y as seconds to one decimal: (123.4, 2.36) gives "123 px" and
    /// "2.4 s" on two lines.
    /// </summary>
    public void MyGazeData_Stop(Vector2 px_time)
    {
        px_time_tmp.enabled = true;
        px_time_tmp.text = px_time.x.ToString("F0")+" px" + "\n" + px_time.y.ToString("F1")+ " s";
    }
    /// <summary>
    /// Hides the gaze readout and clears its text.
    /// </summary>
    public void MyGazeData_Reset()
    {
        px_time_tmp.enabled = false;
        px_time_tmp.text = "";
    }
    /// <summary>
    /// Fills the passed data set in place and returns it. Without a webcam it stores the option
    /// text and the sprite image's scale, otherwise the camera caption and the raw image's scale,
    /// plus rotation, the webcam flag and the pin number.
    /// </summary>
    public ButtonConbine.DataSet ReturnDataSet(ButtonConbine.DataSet ds)
    {
        if (!user_rawimage.enabled)
        {
            // Relies on name_list holding the current dropdown value.
            ds.image_name = name_list[image_dropdown.value];
            ds.image_size = new Vector2(parentimage_obj.transform.localScale.x, parentimage_obj.transform.localScale.y);

        }
        else
        {
            ds.image_name = tex_name;
            ds.image_size = new Vector2(user_rawimage.gameObject.transform.localScale.x, user_rawimage.gameObject.transform.localScale.y);
        }
        ds.image_rot =parentimage_obj.transform.localRotation;
        ds.image_webcam_flag = user_rawimage.enabled; 

        //---
        ds.original_pin_number = int.Parse(pin_number);
        return ds;
    }
    public void UnExtend(bool which)
    {
        // true shows the setting buttons and, if opacity index 0 was remembered on collapse,
        // selects index 0 again.
        if (which)
        {
            if (setting_buttons != null)
            {
                setting_buttons.SetActive(true);
            }
            // opacity_num is 0 both before any collapse and after collapsing at index 0, so this
            // runs in either case.
            if (opacity_num == 0)
            {
                opacity_dropdown.value = 0;
            }
        }
        else
        {
            // false hides the setting buttons, remembers the opacity index and, if it is 0 (fully
            // opaque), selects index 1 (half) while collapsed.
            if (setting_buttons != null)
            {
                setting_buttons.SetActive(false);
            }
            opacity_num = 0;
            opacity_num += opacity_dropdown.value;
            //----不透明度が０だったら、0.5にしておく
            if (opacity_num == 0)
            {
                opacity_dropdown.value = 1;
            }
        }

    }
    /// <summary>
    /// Opacity index remembered by UnExtend when the card is collapsed.
    /// </summary>
    private int opacity_num;
    /// <summary>
    /// Like DefaultButton but leaves the scale; the stored zeros mean "use the layout position" on
    /// the next load.
    /// </summary>
    public void DefaultPosition_Button()
    {
        //移動-2
        OPPS.PSI.MoveNumber_X[int.Parse(pin_number) - 1] = 0.ToString();
        OPPS.PSI.MoveNumber_Y[int.Parse(pin_number) - 1] = 0.ToString();
        parent_obj.transform.localPosition = firstlocalposition;
        GetComponent<ButtonMouseOver>().ScaleChanging();
        StartCoroutine(OPPS.EveryTime_SetPriset());
    }
    /// <summary>
    /// Index 2 gives scale factor 1.0 in ChangeScale.
    /// </summary>
    public void DefaultScale_Button()
    {
        scale_dropdown.value = 2;
    }

    private Vector3 firstpos_settingobj = new Vector3(0, 0, 0);

    /// <summary>
    /// Key last passed to PVCM.PlayerID_Set; it starts at 100, and that value is what the first
    /// image change passes to PlayerID_Remove.
    /// </summary>
    private int save_webcamchoice = 100;
    
}
