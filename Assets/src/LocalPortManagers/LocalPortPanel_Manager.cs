/*
 * Drives one numbered panel on a local board. It picks the image or webcam feed the panel shows,
 * along with its scale, rotation, opacity, particle effect and position. When the panel is
 * clicked, or Return, Space or keypad 0–3 is pressed while it is hovered, it runs the selected
 * action by writing text lines through SerialManager and animating the panel frame. Start takes
 * the next number from groupSessionLocal.pins, and that number minus one indexes every
 * panelSettingInfo array; each setting change writes its slot there and then starts
 * groupSessionLocal.EveryTime_SetPriset. Latch and blinking actions toggle on each press and loop
 * frame rings until pressed again or reset through CardPlaying_Reset, while timer actions count
 * down for a fixed time. The static GeneralButtonIS_Playing and the group's latch flag are read in
 * FixedUpdate to disable buttons while something runs.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Also takes pointer enter and exit events, so keyboard presses act only on the panel under the
/// pointer.
/// </summary>
public class LocalPortPanel_Manager : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{

    /// <summary>
    /// True while a latch is held on. In blinking mode it instead flips true and false on each half
    /// cycle, which is why CardPlaying_Reset checks blinking_bool before treating it as a plain
    /// latch.
    /// </summary>
    public bool rach_on_flag { get; private set; }

    /// <summary>
    /// Set true when this panel starts a latch or blink and false when it stops; each change is
    /// followed one frame later by groupSessionLocal.CheckRachButtonIsPlaying.
    /// </summary>
    public bool RatchButtonIS_Playing { get; private set; }

    string complete_pathname;

    /// <summary>
    /// Mirrors work_dropdown.value after each load or change, so other code can read the action
    /// index (0–10, lining up with work_arry) without the dropdown.
    /// </summary>
    public int work_select_prop { get; private set; }
    private const string cooltime_flag_string = "coolime_flag";
    private const int pin_startindex = 1;

    [SerializeField]
    GameObject parent_obj;
    /// <summary>
    /// setting_buttons, dragmove_buttons and movereset_button are counter-scaled in Start and
    /// ChangeScale so their size stays the same whatever scale parent_obj has.
    /// </summary>
    [SerializeField]
    public GameObject setting_buttons, movesetting_buttons, dragmove_buttons, movereset_button;

    [SerializeField]
    RectTransform setting_rt;

    Vector3 firstpos_settingobj = new Vector3(0, 0, 0);
    Vector3 firstscale_parentimage_obj;
    [SerializeField]
    GameObject setting_obj;

    [SerializeField]
    TMP_Dropdown image_dropdown;

    [SerializeField]
    GameObject parentimage_obj;

    [SerializeField]
    TextMeshProUGUI name_tmp;
    /// <summary>
    /// String form of the panel number set in Start; settings arrays are indexed with it minus one,
    /// and serial lines carry it plus one.
    /// </summary>
    string pin_number;

    [SerializeField]
    TMP_InputField work_custom_inputfield;
    [SerializeField]
    TMP_Dropdown work_dropdown, scale_dropdown, rotate_dropdown, opacity_dropdown, intraction_dropdown;
    [SerializeField]
    Toggle intraction_reject_toggle;

    [SerializeField]
    Image waku_under, waku_top, waku_left, waku_right;
    [SerializeField]
    GameObject waku_select_obj;

    /// <summary>
    /// True while VibeOn_So_Wait counts down; the end of any countdown reads this flag on every
    /// panel to recompute GeneralButtonIS_Playing.
    /// </summary>
    bool timer_on_flag = false;

    GroupSessionLocal groupSessionLocal;

    /// <summary>
    /// Local distance of one MovePanel step; three presses of case 0 add 30 to x.
    /// </summary>
    float movelength = 10;
    /// <summary>
    /// Scale and position of parent_obj captured in Start before saved settings move it;
    /// ChangeScale multiplies firstlocalscale and DefaultPosition_Button returns to
    /// firstlocalposition.
    /// </summary>
    Vector3 firstlocalscale, firstlocalposition;

    [SerializeField]
    Transform[] movebutton_tr;
    /// <summary>
    /// Static, so shared by every panel of this type; when it is 1, a change of action rewrites the
    /// label through MouseOver_WorkingText.
    /// </summary>
    public static int modeselect_flag;


    bool enter_flag = false;
    float time=0;
    [SerializeField]
    Image dwell_image;


    /// <summary>
    /// Runs before Start, so the reset button is wired and hidden before any saved setting is
    /// applied.
    /// </summary>
    private void Awake()
    {
        movereset_button.GetComponent<Button>().onClick.AddListener(() =>
        {
            DefaultPosition_Button();
        });
        movereset_button.SetActive(false);
        // Replaces the list with a one-item list holding only movereset_button.
        setting_buttons.GetComponent<PanelSetting_OnEnableCheck>().setting_set_obj_list = new List<GameObject>(1) { movereset_button };


        // The coroutine runs straight to its only yield, so all sound listeners are attached
        // within Awake.
        StartCoroutine(SetOptionSEtoButton());

    }

    /// <summary>
    /// Makes each Button under setting_buttons, and movereset_button, play the clip of the
    /// AudioSource on the object tagged Button_SE. If no object has that tag, FindGameObjectWithTag
    /// returns null and the GetComponent call throws.
    /// </summary>
    IEnumerator SetOptionSEtoButton()
    {
        var aud = GameObject.FindGameObjectWithTag("Button_SE").GetComponent<AudioSource>();
        // GetComponentsInChildren without includeInactive skips inactive children;
        // movereset_button, made inactive just above, is wired on its own below.
        foreach (var b in setting_buttons.GetComponentsInChildren<Button>())
        {

            b.onClick.AddListener(() =>
            {
                aud.PlayOneShot(aud.clip);
            });

        }
        movereset_button.GetComponent<Button>().onClick.AddListener(() =>
        {
            aud.PlayOneShot(aud.clip);
        });
        yield return null;
    }

    Image t_image;
    /// <summary>
    /// Order matters here. Component lookups, name_list and pin_number must exist before the
    /// *_First calls, which read PVCM, this_btn and panelSettingInfo[pin - 1]. drag_button_pos and
    /// movereset_button_pos must be captured before ChangeScale_DropDown_First, which calls
    /// ChangeScale and scales from them.
    /// </summary>
    private void Start()
    {
        t_image = GetComponentInChildren<Image>();

        rach_on_flag = false;
        timer_on_flag = false;

        createnum_select = TitleManager.createnumber.ToString() + "_";
        firstlocalposition = parent_obj.transform.localPosition;
        firstscale_parentimage_obj = parentimage_obj.transform.localScale;
        firstlocalscale = parent_obj.transform.localScale;
        var fr = movesetting_buttons.transform.localScale;
        // The target is 2.28 × 0.875 = 1.995 on x and y and 2.4 × 0.875 = 2.1 on z. Dividing by
        // parent_obj's scale two lines down cancels the parent's scale; for example, a parent x of
        // 2 leaves a local x of 0.9975.
        setting_buttons.transform.localScale = new Vector3(2.28f * 0.875f, 2.28f * 0.875f, 2.4f * 0.875f);
        // Ratio of the wanted size to parent_obj's scale, taken before the division. It also
        // scales the stored button positions: with a parent x of 2 it is 0.9975, so a button at
        // (100, 0) moves to (99.75, 0).
        var scale_per = setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x;
        setting_buttons.transform.localScale = new Vector3(setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x, setting_buttons.transform.localScale.y / parent_obj.transform.localScale.y, setting_buttons.transform.localScale.z / parent_obj.transform.localScale.z);

        // The editor position is kept once here, and ChangeScale scales from it rather than from
        // an already scaled position, so repeated changes do not compound.
        drag_button_pos = dragmove_buttons.transform.localPosition;
        dragmove_buttons.transform.localScale = new Vector3(2.28f * 0.875f, 2.28f * 0.875f, 2.4f * 0.875f);
        dragmove_buttons.transform.localScale = new Vector3(dragmove_buttons.transform.localScale.x / parent_obj.transform.localScale.x, dragmove_buttons.transform.localScale.y / parent_obj.transform.localScale.y, dragmove_buttons.transform.localScale.z / parent_obj.transform.localScale.z);
        dragmove_buttons.transform.localPosition = drag_button_pos * scale_per;

        movereset_button_pos = movereset_button.transform.localPosition;
        movereset_button.transform.localScale = new Vector3(2.28f * 0.875f, 2.28f * 0.875f, 2.4f * 0.875f);
        movereset_button.transform.localScale = new Vector3(movereset_button.transform.localScale.x / parent_obj.transform.localScale.x, movereset_button.transform.localScale.y / parent_obj.transform.localScale.y, movereset_button.transform.localScale.z / parent_obj.transform.localScale.z);
        movereset_button.transform.localPosition = movereset_button_pos * scale_per;

        // Labels get the same counter-scaling with a target of 2.1 on each axis.
        name_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        name_tmp.gameObject.transform.localScale = new Vector3(name_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, name_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, name_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);

        work_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        work_tmp.gameObject.transform.localScale = new Vector3(work_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, work_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, work_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);
        PVCM = FindObjectOfType<PhotonVideoChatManager>();
        groupSessionLocal = FindObjectOfType<GroupSessionLocal>();
        PM = FindObjectOfType<ParticleManager>();
        BMO = GetComponent<ButtonMouseOver>();
        this_btn = GetComponent<Button>();
        name_list = new List<string>();

        // The shared counter is incremented before use, so the first panel to run Start gets "1".
        // The order of Start calls therefore decides which saved slot each panel reads.
        pin_number = (++groupSessionLocal.pins).ToString();

        ChangeImage_DropDown_First();
        ChangeWriteVibeMan_DropDown_First();
        ChangeScale_DropDown_First();
        ChangeRotate_DropDown_First();
        ChangeOpacity_DropDown_First();
        ChangeIntraction_DropDown_First();

        ChangeMovePositionSet();


        // Registers this panel's GameObject under a key such as "No.3" for panel 3.
        groupSessionLocal.CardNumber_CardObject_Dic.Add("No." + pin_number, gameObject);


    }

    /// <summary>
    /// Set by the pointer handlers below; Update acts on keys only while it is true.
    /// </summary>
    bool isEnter = false;
    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        isEnter = true;
    }
    public void OnPointerExit(PointerEventData pointerEventData)
    {
        isEnter = false;
    }

    /// <summary>
    /// Keyboard route into the same ClickPinButton that this_btn's click listener calls; Return,
    /// Space and keypad 0–3 all fire it while this panel is hovered.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
        {
            if (isEnter)
            {
                ClickPinButton();
            }
        }
        if (Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Keypad1) || Input.GetKeyDown(KeyCode.Keypad2) || Input.GetKeyDown(KeyCode.Keypad3))
        {
            if (isEnter)
            {
                ClickPinButton();
            }
        }

    }
    /// <summary>
    /// Disables this panel's button once a latch is running in the group, except while any timer
    /// runs (GeneralButtonIS_Playing) or when this panel's own action is 1–4 (latch, blinking
    /// latch, rollover, jukebox in work_arry). The final branch only skips the assignment when the
    /// button is already disabled.
    /// </summary>
    private void FixedUpdate()
    {
        if (GeneralButtonIS_Playing)
        {
            return;
        }
        if (!groupSessionLocal.RatchButtonIS_Playing)
        {
            return;
        }
        if (work_dropdown.value == 1 || work_dropdown.value == 2 || work_dropdown.value == 3 || work_dropdown.value == 4)
        {
            return;
        }

        if (this_btn.interactable)
        {
            this_btn.interactable = false;
        }
        else { return; }
    }

    List<string> name_list;

    #region　画像関連

    [SerializeField]
    TextMeshProUGUI work_tmp, workingstate_tmp;
    [SerializeField]
    RawImage user_rawimage;
    [SerializeField]
    Sprite webcam_sprite;


    PhotonVideoChatManager PVCM;
    ParticleManager PM;
    ButtonMouseOver BMO;

    Button this_btn;
    private const string pin_sprit = "pin_sprit_";
    private const string work_select = "work_select_";
    private const string scale_select = "scale_select_";
    private const string rotate_select = "rotate_select_";
    private const string move_select_x = "move_select_x_";
    private const string move_select_y = "move_select_y_";
    string createnum_select;
    /// <summary>
    /// Static and shared by all panels: true while any panel's timer countdown runs. VibeOn_So_Wait
    /// sets it and recomputes it from every panel when its own countdown ends.
    /// </summary>
    public static bool GeneralButtonIS_Playing = false;


    /// <summary>
    /// Frame colour while a latch or blink is on; color_vibe is put back when it stops.
    /// </summary>
    Color color_rach = new Color(1f, 40f / 255f, 127f / 255);
    Color color_vibe = new Color(30f / 255, 255f / 255, 203f / 255);
    #region　画像を選んだときの処理

    /// <summary>
    /// File name, without extension, of the current image or webcam caption; shown on name_tmp and
    /// passed to RecordChack and JingleChack.
    /// </summary>
    string tex_name;

    UnityEngine.Vector3 drag_button_pos;
    UnityEngine.Vector3 movereset_button_pos;

    /// <summary>
    /// Index of the running webcam in PVCM.webcamdevice_list; it is passed with false to stop that
    /// feed before another selection is applied.
    /// </summary>
    int select_webcam_device_number;
    [SerializeField]
    GameObject button_max_waku;
    [SerializeField]
    AudioSource jingleAudioSource;
    /// <summary>
    /// Builds the image dropdown with webcams first, then groupSessionLocal.op_data. It also builds
    /// a parallel name_list of webcam names followed by texturename_dic keys, so name_list[value]
    /// names the chosen option. That holds only when those keys come in the same order and number
    /// as op_data, and webcam_length equals the device list count. The option texts are then
    /// appended after them, and IndexOf returns the first match.
    /// </summary>
    public void ChangeImage_DropDown_First()
    {
        name_list.Clear();
        name_list.AddRange(PVCM.webcamdevice_list);
        name_list.AddRange(groupSessionLocal.texturename_dic.Keys);

        foreach (var item in name_list)
        {
            Debug.Log("name: " + item);
        }


        image_dropdown.ClearOptions();
        for (int i = 0; i < PVCM.webcam_length; i++)
        {
            image_dropdown.options.Add(new TMP_Dropdown.OptionData(PVCM.webcamdevice_list[i], webcam_sprite));
        }
        image_dropdown.AddOptions(groupSessionLocal.op_data);

        // Stays 0 if no option reads "ボタン", so the fallback then selects the first option.
        int button_opnum = 0;
        var opdata_list = image_dropdown.options;
        foreach (var opdata in opdata_list)
        {
            name_list.Add(opdata.text);
            if (opdata.text == "ボタン")
            {
                button_opnum = opdata_list.IndexOf(opdata);
            }
        }

        // A null saved name means this slot has no choice yet, so the "ボタン" option is selected.
        if (groupSessionLocal.panelSettingInfo.ImageName[int.Parse(pin_number) - 1] == null)
        {
            image_dropdown.value = button_opnum;
        }
        else
        {
            var name = groupSessionLocal.panelSettingInfo.ImageName[int.Parse(pin_number) - 1];
            // Webcam options come first, so a device's index in webcamdevice_list is also its
            // dropdown index.
            if (PVCM.webcamdevice_list.Contains(name))
            {
                image_dropdown.value = PVCM.webcamdevice_list.IndexOf(name);
            }
            else
            {
                // A saved name not found as written is tried again as an absolute path from
                // Path.GetFullPath, which resolves a relative name against the process's current
                // directory; if neither form is present, the "ボタン" option is used.
                var searchname = name_list.Contains(name) ? name : System.IO.Path.GetFullPath(name);

                if (name_list.Contains(searchname))
                {
                    var file_num = name_list.IndexOf(searchname);
                    image_dropdown.value = file_num;
                }
                else
                {
                    image_dropdown.value = button_opnum;
                }
            }
        }
        // The value set above lands before this listener is attached, so this direct call applies
        // the image once; later selections go through the listener.
        ChangeImage_DropDown(image_dropdown);
        image_dropdown.onValueChanged.AddListener((int a) =>
        {

            ChangeImage_DropDown(image_dropdown);

        });







    }
    /// <summary>
    /// Chooses webcam or still image by whether the caption text is a webcam device name. Either
    /// way, the previously selected webcam is stopped through LocalWebCamera(..., false, pin) and
    /// the picture is fitted inside a 0.8 by 0.8 box. The label then becomes
    /// "No.&lt;pin&gt;:&lt;name&gt;" and the slot's ImageName is updated before EveryTime_SetPriset
    /// starts.
    /// </summary>
    public void ChangeImage_DropDown(TMP_Dropdown drp)
    {
        Debug.Log("PVCM.webcamdevice_list.Count()" + PVCM.webcamdevice_list.Count().ToString());
        foreach (var item in PVCM.webcamdevice_list)
        {
            Debug.Log("PVCM.webcamdevice_list" + item);
        }
        if (PVCM.webcamdevice_list.Contains(drp.captionText.text))
        {
            parentimage_obj.GetComponent<Image>().enabled = false;
            user_rawimage.enabled = true;

            // The stop call needs the old index, so it comes before select_webcam_device_number is
            // reassigned.
            PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
            select_webcam_device_number = 404;
            select_webcam_device_number = PVCM.webcamdevice_list.IndexOf(drp.captionText.text);
            var data = PVCM.LocalWebCamera(select_webcam_device_number, true, int.Parse(pin_number));

            var w = data.width;
            var h = data.height;

            firstscale_parentimage_obj = new Vector3(0.8f, 0.8f, 1);
            // Fits the longer side to 0.8: a 480x640 feed gives size 0.75 and scale (0.6, 0.8, 1),
            // while a 1280x720 feed gives 0.5625 and scale (0.8, 0.45, 1).
            if (w < h)
            {
                var size = (float)w / (float)h;
                user_rawimage.gameObject.transform.localScale = new Vector3(firstscale_parentimage_obj.x * size, firstscale_parentimage_obj.y, 1);
            }
            else
            {
                var size = (float)h / (float)w;
                user_rawimage.gameObject.transform.localScale = new Vector3(firstscale_parentimage_obj.x, firstscale_parentimage_obj.y * size, 1);
            }

            user_rawimage.texture = data;
            tex_name = Path.GetFileNameWithoutExtension(drp.captionText.text);
            name_tmp.text = "No." + pin_number + ":" + tex_name;

            // Stores the device name itself, which is what ChangeImage_DropDown_First matches on
            // load.
            groupSessionLocal.panelSettingInfo.ImageName[int.Parse(pin_number) - 1] = PVCM.webcamdevice_list[select_webcam_device_number];
        }

        else
        {
            // The dropdown index goes straight into name_list, whose webcam entries line up with
            // the webcam options, so the image options after them map onto texture keys.
            var true_value = drp.value;


            user_rawimage.enabled = false;
            PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
            select_webcam_device_number = 404;
            // Hides the raw image used for webcams and shows the sprite looked up by
            // name_list[value] in texture_dic.
            parentimage_obj.GetComponent<Image>().enabled = true;
            parentimage_obj.GetComponent<Image>().sprite = groupSessionLocal.texture_dic[name_list[true_value]];






            tex_name = Path.GetFileNameWithoutExtension(drp.captionText.text);
            name_tmp.text = "No." + pin_number + ":" + tex_name;
            Debug.Log("GSL.texture_list[true_value]" + groupSessionLocal.texture_dic[name_list[true_value]].texture.width.ToString() + ":" + groupSessionLocal.texture_dic[name_list[true_value]].texture.height.ToString());

            firstscale_parentimage_obj = new Vector3(0.8f, 0.8f, 1);
            // Same 0.8 fit as the webcam branch, applied to parentimage_obj instead of
            // user_rawimage.
            if (groupSessionLocal.texture_dic[name_list[true_value]].texture.width < groupSessionLocal.texture_dic[name_list[true_value]].texture.height)
            {
                var size = (float)groupSessionLocal.texture_dic[name_list[true_value]].texture.width / (float)groupSessionLocal.texture_dic[name_list[true_value]].texture.height;
                parentimage_obj.transform.localScale = new Vector3(firstscale_parentimage_obj.x * size, firstscale_parentimage_obj.y, 1);
            }
            else
            {
                var size = (float)groupSessionLocal.texture_dic[name_list[true_value]].texture.height / (float)groupSessionLocal.texture_dic[name_list[true_value]].texture.width;
                parentimage_obj.transform.localScale = new Vector3(firstscale_parentimage_obj.x, firstscale_parentimage_obj.y * size, 1);
            }


            Debug.Log(name_list[true_value]);
            // The saved name takes one of three forms: "ボタン" as is, a non-rooted name as is, or a
            // rooted path turned into a path relative to Application.dataPath.
            if (name_list[true_value] == "ボタン")
            {
                groupSessionLocal.panelSettingInfo.ImageName[int.Parse(pin_number) - 1] = "ボタン";
            }
            else if (!Path.IsPathRooted(name_list[true_value]))
            {
                groupSessionLocal.panelSettingInfo.ImageName[int.Parse(pin_number) - 1] = name_list[true_value]; //効果音は名前のまま
            }
            else
            {
                // MakeRelativeUri gives an escaped relative URI, so UnescapeDataString turns
                // sequences such as %20 back into characters before the path is stored.
                Uri uri = new System.Uri(name_list[true_value]);
                Uri relative = new Uri(Application.dataPath).MakeRelativeUri(uri);
                groupSessionLocal.panelSettingInfo.ImageName[int.Parse(pin_number) - 1] = Uri.UnescapeDataString(relative.ToString());

            }
        }
        // Started after every image change so EveryTime_SetPriset sees the updated ImageName slot.
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());
    }


    #endregion


    #region   振動とか書き込み

    /// <summary>
    /// Loads the action dropdown from vibework_list and the slot's WorkNumber, and wires this_btn
    /// to ClickPinButton, which is why this_btn must be fetched first in Start. For value 5 it
    /// shows the custom seconds from XML_ShotTime_Read(99) in the input field. The value is set
    /// before the listener is added, so loading does not save back.
    /// </summary>
    public void ChangeWriteVibeMan_DropDown_First()
    {
        work_dropdown.ClearOptions();
        work_dropdown.AddOptions(groupSessionLocal.vibework_list);
        work_dropdown.value = int.Parse(groupSessionLocal.panelSettingInfo.WorkNumber[int.Parse(pin_number) - 1]);

        this_btn.onClick.AddListener(() =>
        {
            ClickPinButton();
        });


        work_dropdown.onValueChanged.AddListener((int a) =>
        {
            ChangeWriteVibeMan_DropDown(work_dropdown);
        });

        // work_arry's 11 labels line up with action values 0–10.
        work_tmp.text = (work_arry[work_dropdown.value]);

        //デフォルトをカスタムにする場合
        if (work_dropdown.value == 5)
        {
            var READ_TIME = XMLManager.XML_ShotTime_Read(99);


            work_dropdown.captionText.text = "sec(カスタム)";
            work_dropdown.captionText.alignment = TextAlignmentOptions.Right;
            work_custom_inputfield.gameObject.SetActive(true);
            work_tmp.text = "タイマー " + (READ_TIME) + " s";
            work_custom_inputfield.text = READ_TIME.ToString();

        }
        work_select_prop = work_dropdown.value;
    }
    /// <summary>
    /// Saves the new action to WorkNumber and updates the label. It shows the custom-seconds input
    /// only for the entry whose work_arry label is "タイマー カスタム" (index 5); any other entry hides the
    /// input and left-aligns the caption again.
    /// </summary>
    public void ChangeWriteVibeMan_DropDown(TMP_Dropdown drp)
    {
        groupSessionLocal.panelSettingInfo.WorkNumber[int.Parse(pin_number) - 1] = drp.value.ToString();
        work_tmp.text = (work_arry[drp.value]);
        work_select_prop = work_dropdown.value;



        //カスタムを押した時
        if (work_arry[drp.value] == "タイマー カスタム")
        {
            work_dropdown.captionText.text = "sec(カスタム)";
            work_dropdown.captionText.alignment = TextAlignmentOptions.Right;
            work_custom_inputfield.gameObject.SetActive(true);
            var READ_TIME = XMLManager.XML_ShotTime_Read(99);

            work_tmp.text = "タイマー " + (READ_TIME) + " s";
            work_custom_inputfield.text = READ_TIME.ToString();



        }
        else
        {
            work_dropdown.captionText.alignment = TextAlignmentOptions.Left;
            work_custom_inputfield.gameObject.SetActive(false);
        }



        // Either panel class's static modeselect_flag at 1 rewrites the label through
        // MouseOver_WorkingText, which for the custom entry shows the seconds read from XML.
        if (OnlinePortPanel_Manager.modeselect_flag == 1)
        {
            MouseOver_WorkingText(true);
        }
        if (modeselect_flag == 1)
        {
            MouseOver_WorkingText(true);
        }
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());
    }
    /// <summary>
    /// Accepts the custom timer text only if float.TryParse succeeds. The raw string is then
    /// written to slot 99 and option 5's text and the label are rewritten; "2.5", for example,
    /// becomes the option text " 2.5 sec(カスタム)". Otherwise the field is restored from the stored
    /// value. The string, not the parsed number, is stored, and ClickPinButton parses it again with
    /// float.Parse.
    /// </summary>
    public void CustomShotSaveToXML(string value)
    {

        float tmp;
        if (float.TryParse(value, out tmp) == true)//数値かどうか判定
        {
            XMLManager.XML_ShotTime_Write(99, value);
            work_dropdown.options[5].text = " " + value + " sec(カスタム)";
            work_tmp.text = ("タイマー " + value + " s");


        }
        else
        {

            var READ_TIME = XMLManager.XML_ShotTime_Read(99);
            work_custom_inputfield.text = READ_TIME.ToString();

        }
    }
    /// <summary>
    /// Rewrites the label from the current action, showing the stored custom seconds for value 5;
    /// the which argument is not read.
    /// </summary>
    public void MouseOver_WorkingText(bool which)
    {
        work_tmp.text = work_dropdown.value == 5 ? "タイマー " + XMLManager.XML_ShotTime_Read(99) + " s" : (work_arry[work_dropdown.value]);
    }

    /// <summary>
    /// Runs the selected action unless groupSessionLocal.panelsetting_flag is set, in which case it
    /// only rebuilds the link lines. Serial lines are text of the form mode:number[:time] plus a
    /// newline, where number is pin_number + 1 and time is seconds × 1000; panel 1 with value 6
    /// sends "8:2:1000\n". Timer-type values pair VibeOn_So_Wait with Timer_WaitCorutine, and
    /// latch-type values pair a toggling coroutine with Ratch_WaitCorutine.
    /// </summary>
    public void ClickPinButton()
    {
        if (groupSessionLocal.panelsetting_flag == false)
        {
            string div = ":";
            string crf = "\n";

            // One-shot: the time field of 100 gives Timer_WaitCorutine 0.1 s, while the frame runs
            // one 0.5 s ring.
            if (work_dropdown.value == 0)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                var time = "100";
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait(0.5f, 0.5f));


                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));

            }
            else if (work_dropdown.value == 1)//ラッチ
            {
                // Every press, on or off, writes this same line; RachOn_So_Wait decides from
                // rach_on_flag whether this press starts or stops the latch.
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                string WriteMessage = "7" + div + WriteMessageNum + crf;
                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(RachOn_So_Wait(1.0f, 1.0f));

                StartCoroutine(groupSessionLocal.Ratch_WaitCorutine(gameObject));

            }
            else if (work_dropdown.value == 2)//ラッチ(点滅)
            {
                // Blinking writes its own lines from inside BlinkingOn_So_Wait, once every 0.5 s,
                // so nothing is written here.
                StartCoroutine(BlinkingOn_So_Wait(0.5f,0.5f));

                StartCoroutine(groupSessionLocal.Ratch_WaitCorutine(gameObject));
            }
            else if (work_dropdown.value == 3)//ロールオーバー
            {
                // Same serial line and toggle as value 1.
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                string WriteMessage = "7" + div + WriteMessageNum + crf;
                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(RachOn_So_Wait(1.0f, 1.0f));

                StartCoroutine(groupSessionLocal.Ratch_WaitCorutine(gameObject));
                Debug.Log("MouseOverWorkPanel" + pin_number);
            }
            else if (work_dropdown.value == 4)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                string WriteMessage = "7" + div + WriteMessageNum + crf;
                Debug.Log("WriteMessage" + WriteMessage);
                //ジュークボックス♪
                groupSessionLocal.JingleChack(tex_name, jingleAudioSource);

                // Value 4 hands tex_name and jingleAudioSource to JingleChack, then toggles the
                // frame like a latch; this branch makes no SerialManager.Write call.
                StartCoroutine(RachOn_So_Wait(1.0f, 1.0f));
                StartCoroutine(groupSessionLocal.Ratch_WaitCorutine(gameObject));
                Debug.Log("MouseOverWorkPanel" + pin_number);


            }

            else if (work_dropdown.value == 5)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                // The stored seconds become a whole-number millisecond string, so "2.5" gives
                // "2500". VibeOn_So_Wait then gets 2.5 s with 1 s rings, which is two rings
                // because the ring count is truncated.
                var time = (float.Parse(XMLManager.XML_ShotTime_Read(99)) * 1000).ToString("f0");
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait((float.Parse(time) / 1000), 1.0f));

                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));


            }
            else if (work_dropdown.value == 6)
            {
                // Fixed timers 6–10 differ only in the time field (1000, 5000, 10000, 30000 and
                // 60000, that is 1 s to 60 s), each animated with 1 s rings.
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                var time = "1000";
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait(float.Parse(time) / 1000, 1.0f));


                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));

            }
            else if (work_dropdown.value == 7)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                var time = "5000";
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait(float.Parse(time) / 1000, 1.0f));

                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));

            }
            else if (work_dropdown.value == 8)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                var time = "10000";
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait(float.Parse(time) / 1000, 1.0f));

                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));

            }
            else if (work_dropdown.value == 9)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                var time = "30000";
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait(float.Parse(time) / 1000, 1.0f));

                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));

            }
            else if (work_dropdown.value == 10)
            {
                var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
                var mode = "8";
                var time = "60000";
                string WriteMessage = mode + div + WriteMessageNum + div + time + crf;

                Debug.Log("WriteMessage" + WriteMessage);
                SerialManager.Write(WriteMessage);

                StartCoroutine(VibeOn_So_Wait(float.Parse(time) / 1000, 1.0f));

                StartCoroutine(groupSessionLocal.Timer_WaitCorutine(float.Parse(time) / 1000, gameObject));
            }
            // Plays after any value, including one no branch matches; GameObject.Find returns null
            // when no active object is named ClickSE.
            GameObject.Find("ClickSE").GetComponent<AudioSource>().Play();

        }
        else
        {
            //リンク表示
            Panel_LinkLine_Manager.Reset_LinkLineObject();
            StartCoroutine(Panel_LinkLine_Manager.CretateLinkLine());
        }
    }
    /// <summary>
    /// Plays the particle effect, records the panel through RecordChack and shows a countdown. The
    /// loop runs (int)(wait_time / maxtime) rings of maxtime seconds and lowers the shown count by
    /// 1 per ring, clamped at 0. The 60 s timer gives 60 rings counting 60 down to 0, and the
    /// one-shot (0.5, 0.5) gives one ring.
    /// </summary>
    IEnumerator VibeOn_So_Wait(float wait_time, float maxtime)
    {
        StartCoroutine(PM.InstanceParticleObjectAndPlay(gameObject.transform.localPosition, scale_dropdown.value, gameObject, intraction_dropdown.value, intraction_reject_toggle.isOn));
        groupSessionLocal.RecordChack(tex_name);
        GeneralButtonIS_Playing = true;

        workingstate_tmp.enabled = true;
        timer_on_flag = true;

        float wt = wait_time;
        workingstate_tmp.text = wt.ToString("F0");
        IEnumerator cor = null;
        for (int roop = (int)(wait_time / maxtime), i = 0; i < roop; i++)
        {
            // Stops the previous ring before starting the next, so two rings never drive the frame
            // fill at once.
            if (cor != null) { StopCoroutine(cor); }
            cor = ClickOn_Image(maxtime);
            StartCoroutine(cor);
            yield return new WaitForSeconds(maxtime);
            wt -= 1;
            if (wt < 0) { wt = 0; }
            workingstate_tmp.text = wt.ToString("F0");
            // Leaves early if timer_on_flag was cleared during the wait.
            if (timer_on_flag == false) { break; }


        }
        timer_on_flag = false;
        workingstate_tmp.enabled = false;

        // Recomputes the shared flag from every panel in groupSessionLocal.panel_objs, so ending
        // this timer leaves it true while another panel's timer_on_flag is still set. This panel's
        // flag is cleared just above, so it does not count itself.
        GeneralButtonIS_Playing = groupSessionLocal.panel_objs.Exists(o => o.GetComponent<LocalPortPanel_Manager>() is LocalPortPanel_Manager lppm && lppm.timer_on_flag);
    }

    IEnumerator RachOn_So_Wait_cor;

    /// <summary>
    /// Toggles on rach_on_flag. Turning on plays the effect, records the panel and sets
    /// RatchButtonIS_Playing, waits one frame before the group recheck, then repeats ClickOn_Image
    /// rings while rach_on_flag holds. Turning off clears only the flags and label. The loop sees
    /// the change after its current ring and then restores color_vibe, so the frame can keep
    /// running for up to maxtime after the stop.
    /// </summary>
    IEnumerator RachOn_So_Wait(float wait_time, float maxtime)
    {
        if (rach_on_flag == false)
        {
            StartCoroutine(PM.InstanceParticleObjectAndPlay(gameObject.transform.localPosition, scale_dropdown.value, gameObject, intraction_dropdown.value,intraction_reject_toggle.isOn));
            groupSessionLocal.RecordChack(tex_name);
            RatchButtonIS_Playing = true;
            yield return null;


            StartCoroutine(groupSessionLocal.CheckRachButtonIsPlaying(gameObject));

            workingstate_tmp.enabled = true;
            workingstate_tmp.text = "動作中";
            waku_left.color = color_rach;
            waku_right.color = color_rach;
            waku_top.color = color_rach;
            waku_under.color = color_rach;
            rach_on_flag = true;

            RachOn_So_Wait_cor = ClickOn_Image(maxtime);
            while (rach_on_flag)
            {
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                // Yielding on StartCoroutine waits for the whole ring before the flag is tested
                // again.
                yield return this.StartCoroutine(RachOn_So_Wait_cor);

            }

            waku_left.color = color_vibe;
            waku_right.color = color_vibe;
            waku_top.color = color_vibe;
            waku_under.color = color_vibe;


        }
        else
        {
            RatchButtonIS_Playing = false;
            rach_on_flag = false;
            workingstate_tmp.enabled = false;
            workingstate_tmp.text = "";
            yield return null;

            StartCoroutine(groupSessionLocal.CheckRachButtonIsPlaying(gameObject));
        }
    }


    bool blinking_bool = false;
    /// <summary>
    /// Toggles on blinking_bool. While on, each loop writes the same line twice, maxtime apart, so
    /// with maxtime 0.5 a cycle lasts 1 s with a write every 0.5 s; rach_on_flag is true for the
    /// first half and false for the second. Turning off clears blinking_bool, which the loop tests
    /// only at its start, so the rest of the current cycle still runs and rach_on_flag ends false.
    /// </summary>
    IEnumerator BlinkingOn_So_Wait(float wait_time, float maxtime)
    {
        Debug.Log("Blinking");
        if (blinking_bool == false)
        {
            StartCoroutine(PM.InstanceParticleObjectAndPlay(gameObject.transform.localPosition, scale_dropdown.value, gameObject, intraction_dropdown.value, intraction_reject_toggle.isOn));
            groupSessionLocal.RecordChack(tex_name);
            blinking_bool = true;

            string div = ":";
            string crf = "\n";
            var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
            var mode = "7";
            string WriteMessage = mode + div + WriteMessageNum + crf;
            Debug.Log("WriteMessage" + WriteMessage);

            RatchButtonIS_Playing = true;
            yield return null;


            StartCoroutine(groupSessionLocal.CheckRachButtonIsPlaying(gameObject));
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
                SerialManager.Write(WriteMessage);

                Debug.Log("WriteMessage" + WriteMessage);
                
                
                rach_on_flag = true;
                // Not awaited, unlike the latch loop; timing comes from the WaitForSeconds below,
                // which matches the ring length.
                this.StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);

                SerialManager.Write(WriteMessage);
                Debug.Log("WriteMessage" + WriteMessage);
                rach_on_flag = false;
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                this.StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);



            }

            waku_left.color = color_vibe;
            waku_right.color = color_vibe;
            waku_top.color = color_vibe;
            waku_under.color = color_vibe;

        }
        else
        {
            RatchButtonIS_Playing = false;
            blinking_bool = false;
            workingstate_tmp.enabled = false;
            workingstate_tmp.text = "";
            yield return null;

            StartCoroutine(groupSessionLocal.CheckRachButtonIsPlaying(gameObject));
        }
    }

    /// <summary>
    /// Toggles on rach_on_flag instead of blinking_bool. Turning on sets both flags and loops with
    /// two writes per cycle without flipping rach_on_flag, and turning off clears both. It starts
    /// no particle effect and makes no RecordChack call.
    /// </summary>
    IEnumerator BlinkingOn_So_Wait2(float wait_time, float maxtime)
    {
        Debug.Log("Blinking");
        if (rach_on_flag == false)
        {

            string div = ":";
            string crf = "\n";
            var WriteMessageNum = (int.Parse(pin_number) + 1).ToString();
            var mode = "7";
            string WriteMessage = mode + div + WriteMessageNum + crf;
            RatchButtonIS_Playing = true;
            yield return null;


            StartCoroutine(groupSessionLocal.CheckRachButtonIsPlaying(gameObject));

            workingstate_tmp.enabled = true;
            workingstate_tmp.text = "動作中";
            waku_left.color = color_rach;
            waku_right.color = color_rach;
            waku_top.color = color_rach;
            waku_under.color = color_rach;
            rach_on_flag = true;
            blinking_bool = true;

            RachOn_So_Wait_cor = ClickOn_Image(maxtime);
            while (blinking_bool)
            {
               

                RachOn_So_Wait_cor = ClickOn_Image(maxtime);

                SerialManager.Write(WriteMessage);
               
                Debug.Log("WriteMessage" + WriteMessage);
                this.StartCoroutine(RachOn_So_Wait_cor);
                
                yield return new WaitForSeconds(maxtime);

                SerialManager.Write(WriteMessage);
                Debug.Log("WriteMessage" + WriteMessage);
                RachOn_So_Wait_cor = ClickOn_Image(maxtime);
                this.StartCoroutine(RachOn_So_Wait_cor);
                yield return new WaitForSeconds(maxtime);
            }
            waku_left.color = color_vibe;
            waku_right.color = color_vibe;
            waku_top.color = color_vibe;
            waku_under.color = color_vibe;

        }
        else
        {
            RatchButtonIS_Playing = false;
            blinking_bool = false;
            rach_on_flag = false;
            workingstate_tmp.enabled = false;
            workingstate_tmp.text = "";
            yield return null;

            StartCoroutine(groupSessionLocal.CheckRachButtonIsPlaying(gameObject));
        }
    }


    /// <summary>
    /// Animates the four frame edges over maxtime: in the first half the fill grows from 0 to 1,
    /// then the fill origins swap and the fill shrinks back to 0 from the other end. With maxtime
    /// 1, the fill at 0.25 s is 0.5 and growing, and at 0.75 s it is 1 − 0.25/0.5 = 0.5 and
    /// shrinking. The loop ends on the first frame at or past 1 s.
    /// </summary>
    IEnumerator ClickOn_Image(float maxtime)
    {

        float maxtime_half = maxtime / 2;
        float time = 0;
        while (true)
        {
            time += Time.deltaTime;
            if (time <= maxtime_half)
            {
                // Origins are reassigned only when the phase changes, not every frame.
                if (waku_left.fillOrigin != 0)
                {
                    waku_left.fillOrigin = 0;
                    waku_right.fillOrigin = 1;
                    waku_top.fillOrigin = 0;
                    waku_under.fillOrigin = 1;
                }
                waku_left.fillAmount = time / maxtime_half;
                waku_right.fillAmount = time / maxtime_half;
                waku_top.fillAmount = time / maxtime_half;
                waku_under.fillAmount = time / maxtime_half;


            }
            else
            {
                if (waku_left.fillOrigin != 1)
                {

                    waku_left.fillOrigin = 1;
                    waku_right.fillOrigin = 0;
                    waku_top.fillOrigin = 1;
                    waku_under.fillOrigin = 0;
                }
                waku_left.fillAmount = 1f - ((time - maxtime_half) / maxtime_half);
                waku_right.fillAmount = 1f - ((time - maxtime_half) / maxtime_half);
                waku_top.fillAmount = 1f - ((time - maxtime_half) / maxtime_half);
                waku_under.fillAmount = 1f - ((time - maxtime_half) / maxtime_half);
                // A long frame can push time past maxtime before the break; Image clamps
                // fillAmount to 0–1, so the edges end empty.
                if (time >= maxtime)
                {
                    break;
                }

            }
            yield return null;

        }
    }
    #endregion

    #region  他の情報
    /// <summary>
    /// Loads the scale options and saved ScaleNumber, then applies them through ChangeScale, which
    /// needs firstlocalscale, drag_button_pos and movereset_button_pos from Start.
    /// </summary>
    public void ChangeScale_DropDown_First()
    {
        scale_dropdown.ClearOptions();
        scale_dropdown.AddOptions(groupSessionLocal.panelscale_list);
        scale_dropdown.value = int.Parse(groupSessionLocal.panelSettingInfo.ScaleNumber[int.Parse(pin_number) - 1]);
        ChangeScale();
    }
    /// <summary>
    /// Only sets the dropdown options and saved value; this method does not call ChangeRotate
    /// itself.
    /// </summary>
    public void ChangeRotate_DropDown_First()
    {
        rotate_dropdown.ClearOptions();
        rotate_dropdown.AddOptions(groupSessionLocal.panelrotate_list);
        rotate_dropdown.value = int.Parse(groupSessionLocal.panelSettingInfo.RotateNumber[int.Parse(pin_number) - 1]);
    }
    public void ChangeOpacity_DropDown_First()
    {
        opacity_dropdown.ClearOptions();
        opacity_dropdown.AddOptions(groupSessionLocal.panelopacity_list);
        opacity_dropdown.value = int.Parse(groupSessionLocal.panelSettingInfo.OpacityNumber[int.Parse(pin_number) - 1]);
    }

    /// <summary>
    /// Loads the particle options from PM.dropdown_list and the saved reject flag, parsed by
    /// Convert.ToBoolean from the "True"/"False" text that ChangeIntraction writes. Values are set
    /// before the listeners are added, so loading does not save back.
    /// </summary>
    public void ChangeIntraction_DropDown_First()
    {
        intraction_dropdown.ClearOptions();
        intraction_dropdown.AddOptions(PM.dropdown_list);
        intraction_dropdown.value = int.Parse(groupSessionLocal.panelSettingInfo.ParticleNumber[int.Parse(pin_number) - 1]);
        intraction_dropdown.onValueChanged.AddListener((int a) =>
        {
            ChangeIntraction();
        });


        intraction_reject_toggle.isOn = Convert.ToBoolean(groupSessionLocal.panelSettingInfo.ParticleRejectFlag[int.Parse(pin_number) - 1]);

        intraction_reject_toggle.onValueChanged.AddListener((bool a) =>
        {
            ChangeIntraction();
        });


    }
    /// <summary>
    /// Applies the saved X and Y; a stored 0 means keep the current coordinate, which is what
    /// DefaultPosition_Button stores. A panel moved to exactly 0 on an axis therefore loads at its
    /// scene position on that axis.
    /// </summary>
    public void ChangeMovePositionSet()
    {
        var x = float.Parse(groupSessionLocal.panelSettingInfo.MoveNumber_X[int.Parse(pin_number) - 1]);
        if (x == 0)
        {
            x = parent_obj.transform.localPosition.x;
        }
        var y = float.Parse(groupSessionLocal.panelSettingInfo.MoveNumber_Y[int.Parse(pin_number) - 1]);
        if (y == 0)
        {
            y = parent_obj.transform.localPosition.y;
        }
        parent_obj.transform.localPosition = new Vector3(x, y, parent_obj.transform.localPosition.z);
        Debug.Log("x_ :" + x.ToString() + " y_ :" + y.ToString());
    }

    /// <summary>
    /// Cases 0–3 step parent_obj by movelength right, left, up and down in local x/y and save that
    /// axis. Case 4 saves both axes as they stand, for example after a drag. Any other num saves
    /// nothing new but still starts the preset update and link-line rebuild.
    /// </summary>
    public void MovePanel(int num)
    {
        switch (num)
        {
            case 0:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x + movelength, parent_obj.transform.localPosition.y, parent_obj.transform.localPosition.z);
                groupSessionLocal.panelSettingInfo.MoveNumber_X[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.x.ToString();
                break;
            case 1:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x - movelength, parent_obj.transform.localPosition.y, parent_obj.transform.localPosition.z);
                groupSessionLocal.panelSettingInfo.MoveNumber_X[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.x.ToString();
                break;
            case 2:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x, parent_obj.transform.localPosition.y + movelength, parent_obj.transform.localPosition.z);
                groupSessionLocal.panelSettingInfo.MoveNumber_Y[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.y.ToString();
                break;
            case 3:
                parent_obj.transform.localPosition = new Vector3(parent_obj.transform.localPosition.x, parent_obj.transform.localPosition.y - movelength, parent_obj.transform.localPosition.z);
                groupSessionLocal.panelSettingInfo.MoveNumber_Y[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.y.ToString();
                break;
            case 4:
                groupSessionLocal.panelSettingInfo.MoveNumber_X[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.x.ToString();
                groupSessionLocal.panelSettingInfo.MoveNumber_Y[int.Parse(pin_number) - 1] = parent_obj.transform.localPosition.y.ToString();
                break;

        }
        Debug.Log("x_" + groupSessionLocal.panelSettingInfo.MoveNumber_X[int.Parse(pin_number) - 1]);
        Debug.Log("y_" + groupSessionLocal.panelSettingInfo.MoveNumber_Y[int.Parse(pin_number) - 1]);
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());

        Panel_LinkLine_Manager.Reset_LinkLineObject();
        StartCoroutine(Panel_LinkLine_Manager.CretateLinkLine());


    }
    /// <summary>
    /// Only clears the link lines during a drag; MovePanel rebuilds them.
    /// </summary>
    public void OnDragMove()
    {
        Panel_LinkLine_Manager.Reset_LinkLineObject();
    }
    /// <summary>
    /// Scales parent_obj to firstlocalscale × (0.5 + 0.25 × value): value 0 gives 0.5, value 2
    /// gives 1.0 (what DefaultScale_Button selects), and value 4 gives 1.5. Buttons and labels are
    /// then counter-scaled as in Start and the value is saved.
    /// </summary>
    public void ChangeScale()
    {
        parent_obj.transform.localScale = firstlocalscale * (0.5f + 0.25f * scale_dropdown.value);

        setting_buttons.transform.localScale = new Vector3(2.28f * 0.875f, 2.28f * 0.875f, 2.4f * 0.875f);
        var scale_per = setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x;
        setting_buttons.transform.localScale = new Vector3(setting_buttons.transform.localScale.x / parent_obj.transform.localScale.x, setting_buttons.transform.localScale.y / parent_obj.transform.localScale.y, setting_buttons.transform.localScale.z / parent_obj.transform.localScale.z);

        dragmove_buttons.transform.localScale = new Vector3(2.28f * 0.875f, 2.28f * 0.875f, 2.4f * 0.875f);
        dragmove_buttons.transform.localScale = new Vector3(dragmove_buttons.transform.localScale.x / parent_obj.transform.localScale.x, dragmove_buttons.transform.localScale.y / parent_obj.transform.localScale.y, dragmove_buttons.transform.localScale.z / parent_obj.transform.localScale.z);
        dragmove_buttons.transform.localPosition = drag_button_pos * scale_per;


        movereset_button.transform.localScale = new Vector3(2.28f * 0.875f, 2.28f * 0.875f, 2.4f * 0.875f);
        movereset_button.transform.localScale = new Vector3(movereset_button.transform.localScale.x / parent_obj.transform.localScale.x, movereset_button.transform.localScale.y / parent_obj.transform.localScale.y, movereset_button.transform.localScale.z / parent_obj.transform.localScale.z);
        movereset_button.transform.localPosition = movereset_button_pos * scale_per;

        // setting_buttons' x was just set to 1.995 / parent x, so the divisor always equals 1.995.
        // The result is firstlocalscale × 1.5 / 1.995, about 0.75 × firstlocalscale, whatever the
        // dropdown value.
        button_max_waku.transform.localScale = firstlocalscale * 1.5f / (parent_obj.transform.localScale.x * setting_buttons.transform.localScale.x);

        name_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        name_tmp.gameObject.transform.localScale = new Vector3(name_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, name_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, name_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);

        work_tmp.gameObject.transform.localScale = new Vector3(2.1f, 2.1f, 2.1f);
        work_tmp.gameObject.transform.localScale = new Vector3(work_tmp.gameObject.transform.localScale.x / parent_obj.transform.localScale.x, work_tmp.gameObject.transform.localScale.y / parent_obj.transform.localScale.y, work_tmp.gameObject.transform.localScale.z / parent_obj.transform.localScale.z);

        groupSessionLocal.panelSettingInfo.ScaleNumber[int.Parse(pin_number) - 1] = scale_dropdown.value.ToString();
        Debug.Log("scaledrop" + scale_dropdown.value.ToString());
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());
        // The collider edge grows with the panel; a parent x of 1.5 gives an edge radius of 75.
        gameObject.GetComponent<BoxCollider2D>().edgeRadius = 50 * parent_obj.transform.localScale.x;
        gameObject.GetComponent<ButtonConbine>().Prev_Scale_Change();

    }

    /// <summary>
    /// Values 0–3 turn the image 0, 90, 180 or 270 degrees about z. Value 4 turns it 180 about y
    /// and value 5 turns it 180 about x, each showing it mirrored. Any other value leaves the
    /// rotation as it was but is still saved.
    /// </summary>
    public void ChangeRotate()
    {
        var drp = rotate_dropdown.value;
        switch (drp)
        {
            case 0:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

                break;
            case 1:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

                break;

            case 2:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);

                break;

            case 3:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);

                break;
            case 4:
                parentimage_obj.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

                break;
            case 5:
                parentimage_obj.transform.localRotation = Quaternion.Euler(180f, 0f, 0f);

                break;


        }
        groupSessionLocal.panelSettingInfo.RotateNumber[int.Parse(pin_number) - 1] = rotate_dropdown.value.ToString();
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());

    }
    /// <summary>
    /// Maps values 0, 1 and 2 to alpha 1, 0.5 and 0; any other value keeps the starting 0. Only
    /// alpha changes: on the first Image found on this object or its children, on parentimage_obj's
    /// Image and on the webcam raw image.
    /// </summary>
    public void ChangeOpacity()
    {
        float false_op = 0;
        var drp = opacity_dropdown.value;
        switch (drp)
        {
            case 0:
                false_op = 1f;
                break;
            case 1:
                false_op = 0.5f;
                break;

            case 2:
                false_op = 0f;
                break;


        }
        var img = gameObject.GetComponentInChildren<Image>();
        img.color = new Color(img.color.r, img.color.g, img.color.b, false_op);
        var prvimg = parentimage_obj.GetComponent<Image>();
        prvimg.color = new Color(prvimg.color.r, prvimg.color.g, prvimg.color.b, false_op);
        user_rawimage.color = new Color(user_rawimage.color.r, user_rawimage.color.g, user_rawimage.color.b, false_op);
        groupSessionLocal.panelSettingInfo.OpacityNumber[int.Parse(pin_number) - 1] = opacity_dropdown.value.ToString();
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());
    }

    public void ChangeIntraction()
    {
        groupSessionLocal.panelSettingInfo.ParticleNumber[int.Parse(pin_number) - 1] = intraction_dropdown.value.ToString();
        groupSessionLocal.panelSettingInfo.ParticleRejectFlag[int.Parse(pin_number) - 1] = intraction_reject_toggle.isOn.ToString();
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());
    }
    #endregion
    #endregion


    #region　matlab通信
    [SerializeField]
    TextMeshProUGUI px_time_tmp;
    /// <summary>
    /// Shows x as whole pixels over y as seconds with one decimal; for example, (123.4, 2.34) gives
    /// "123 px" above "2.3 s".
    /// </summary>
    public void MyGazeData_Stop(Vector2 px_time)
    {
        px_time_tmp.enabled = true;
        px_time_tmp.text = px_time.x.ToString("F0") + " px" + "\n" + px_time.y.ToString("F1") + " s";
    }
    public void MyGazeData_Reset()
    {
        px_time_tmp.enabled = false;
        px_time_tmp.text = "";

    }
    #endregion

    /// <summary>
    /// Fills ds with the shown picture's name and scale, taken from name_list and parentimage_obj
    /// for a still image or from the device name and user_rawimage for a webcam. It adds the
    /// rotation, the webcam flag and the pin number, then returns ds.
    /// </summary>
    public ButtonConbine.DataSet ReturnDataSet(ButtonConbine.DataSet ds)
    {
        //んで、パネルの情報を返す

        if (user_rawimage.enabled == false)
        {
            ds.image_name = name_list[image_dropdown.value];
            ds.image_size = new Vector2(parentimage_obj.transform.localScale.x, parentimage_obj.transform.localScale.y);
        }
        else
        {
            ds.image_name = PVCM.webcamdevice_list[select_webcam_device_number];
            ds.image_size = new Vector2(user_rawimage.gameObject.transform.localScale.x, user_rawimage.gameObject.transform.localScale.y);

        }

        ds.image_rot = parentimage_obj.transform.localRotation;
        ds.image_webcam_flag = user_rawimage.enabled;

        ds.original_pin_number = int.Parse(pin_number);
        return ds;


    }


    /// <summary>
    /// Opacity value remembered when the settings are hidden; 0 means the panel was fully opaque.
    /// </summary>
    int opacity_num = 0;

    /// <summary>
    /// true shows setting_buttons and false hides them. A panel at opacity value 0 (alpha 1) is
    /// switched to 1 (alpha 0.5) when hidden and back to 0 when shown again, while values 1 and 2
    /// are left alone. For example, hiding at 2 stores 2, and showing then changes nothing. Because
    /// opacity_num starts at 0, showing before any hide sets the value to 0.
    /// </summary>
    public void UnExtend(bool which)
    {

        if (which == true)
        {
            setting_buttons.SetActive(true);
            if (opacity_num == 0)
            {
                opacity_dropdown.value = 0;
            }
        }
        else
        {
            setting_buttons.SetActive(false);
            opacity_num = 0;
            opacity_num += opacity_dropdown.value;
            if (opacity_num == 0)
            {
                opacity_dropdown.value = 1;
            }


        }
    }

    /// <summary>
    /// Stops the running mode by calling the same toggle a second press would, which reaches the
    /// off branch. The blinking_bool test comes into the first condition because a blink also sets
    /// rach_on_flag. A running timer is left to finish.
    /// </summary>
    public void CardPlaying_Reset()
    {
        if (rach_on_flag && blinking_bool == false)
        {

            StartCoroutine(RachOn_So_Wait(1.0f, 1.0f));

            StartCoroutine(groupSessionLocal.Ratch_WaitCorutine(gameObject));

        }
        else if (blinking_bool == true)
        {
            StartCoroutine(BlinkingOn_So_Wait(0.5f, 0.5f));

            StartCoroutine(groupSessionLocal.Ratch_WaitCorutine(gameObject));

        }
        else if (timer_on_flag == true)
        {



        }
    }

    /// <summary>
    /// Stores "0" for both axes, the value ChangeMovePositionSet reads as keep the scene position,
    /// and moves parent_obj back to the position captured in Start.
    /// </summary>
    public void DefaultPosition_Button()
    {

        groupSessionLocal.panelSettingInfo.MoveNumber_X[int.Parse(pin_number) - 1] = 0.ToString();
        groupSessionLocal.panelSettingInfo.MoveNumber_Y[int.Parse(pin_number) - 1] = 0.ToString();
        parent_obj.transform.localPosition = firstlocalposition;
        StartCoroutine(groupSessionLocal.EveryTime_SetPriset());
    }
    /// <summary>
    /// Value 2 is scale factor 1.0 in ChangeScale.
    /// </summary>
    public void DefaultScale_Button()
    {
        scale_dropdown.value = 2;
    }

    /// <summary>
    /// Parses pin_number on every read; before Start assigns it, pin_number is null and int.Parse
    /// throws.
    /// </summary>
    public int PinNumber
    {
        get
        {
            return int.Parse(pin_number);
        }
    }

    private void OnDestroy()
    {
        Panel_LinkLine_Manager.Reset_LinkLineObject();
    }





    /// <summary>
    /// Labels indexed by action value 0–10. Index 5 is also compared by its text in
    /// ChangeWriteVibeMan_DropDown, so renaming it changes that check.
    /// </summary>
    private string[] work_arry = { "ワンショット 0.1s", "ラッチ", "ラッチ(点滅)", "ロールオーバー", "ジュークボックス♪", "タイマー カスタム", "タイマー 1s", "タイマー 5s", "タイマー 10s", "タイマー 30s", "タイマー 1min" };


}
