/*
 * Turns pointer hover over a UI Button into clicks. In dwell mode (saved mode 0), hovering fills
 * dwell_image and clicks once the saved dwell time passes; in push mode (1), entering clicks at
 * once. Awake picks a card type from the scene build index and the panel managers on this object.
 * Check_CardWorkState turns that type into a work state that decides whether hover clicks, waits
 * or is ignored. Every click runs CoolTimeButton, which usually disables the button until a saved
 * cooldown ends, the pointer leaves or timer_flag is set. Open panel settings suspend handling,
 * and a gaze section records pointer travel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BayatGames.SaveGameFree;
using TMPro;
using UnityEngine.SceneManagement;

public class ButtonMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Button _button;
    /// <summary>
    /// SaveGame keys for the selection mode (0 dwell, 1 push) and the dwell time in seconds, which
    /// defaults to 2.0 when read in Update.
    /// </summary>
    private const string selectmode_ = "select_mode_enter";
    private const string dwell_ = "dwell_time";

    /// <summary>
    /// Compared with "circle" or "rect" in ScaleChanging; any other value leaves all bounds
    /// unchanged.
    /// </summary>
    [SerializeField] string buttonimageshape;
    [SerializeField] Image dwell_image;
    private RectTransform rt;

    /// <summary>
    /// Holds a squared radius, not the radius: a radius of 100 with correction_r 1 gives 10000.
    /// </summary>
    public int max_r;
    [SerializeField] float correction_r = 1;
    /// <summary>
    /// World-space bounds set only by the "rect" branch of ScaleChanging.
    /// </summary>
    public int max_x { get; private set; }
    public int min_x { get; private set; }
    public int max_y { get; private set; }
    public int min_y { get; private set; }

    /// <summary>
    /// True while the pointer counts as inside. Update only runs hover, click and dwell logic while
    /// it is set, and the enter handler clears it again when a block condition applies.
    /// </summary>
    bool mouse_on;
    /// <summary>
    /// Cached selection mode, reloaded on every pointer enter so a mode saved elsewhere applies
    /// from the next hover.
    /// </summary>
    int mode_save;
    /// <summary>
    /// Seconds of dwell gathered in the current hover; reset on enter, on exit and after each dwell
    /// click.
    /// </summary>
    float time;

    float magnification_x, magnification_y;

    /// <summary>
    /// Set when CoolTimeButton disables the button; cleared on exit and when the cooldown ends.
    /// </summary>
    public bool clicked_flag { get; private set; }

    [SerializeField]
    RectTransform canvasRect;

    [SerializeField] TextMeshProUGUI continueinputstate_tmp;
    IEnumerator continueinputstate_cor;

    GroupSessionLocal GSL;
    OnlinePortPanelStates OPPS;
    VibeManStates VMS;
    LocalPortPanel_Manager LPPM;
    Mix_LocalPortPanel_Manager MLPPM;
    OnlinePortPanel_Manager OPPM;
    /// <summary>
    /// Chosen once in Awake: 0 local panel, 1 mix panel, 2 online panel, 3 scene with build index
    /// 2. It selects which manager Check_CardWorkState reads.
    /// </summary>
    int card_type;
    /// <summary>
    /// Active scene build index. The values 3 and 1 gate the panelsetting and timer checks against
    /// GSL, OPPS and VMS, which are only looked up for those indices.
    /// </summary>
    int enviroment;
    private void Awake()
    {
        // Runs before Start, so card_type and the manager references exist before any pointer
        // event or Update.
        card_type = Check_CardType();
        _button = this.GetComponent<Button>();
        rt = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Sets the references the scene needs and returns the card type. In scene 3, a
    /// LocalPortPanel_Manager on this object gives 0, otherwise 1; in scene 1, an
    /// OnlinePortPanel_Manager gives 2, otherwise 1. Other indices give 0 without setting any
    /// manager.
    /// </summary>
    int Check_CardType()
    {
        var scene = SceneManager.GetActiveScene();
        enviroment = scene.buildIndex;
        switch (enviroment)
        {
            default: return 0;
            case 3://group
                GSL = FindObjectOfType<GroupSessionLocal>();
                LPPM = this.GetComponent<LocalPortPanel_Manager>();
                MLPPM = this.GetComponent<Mix_LocalPortPanel_Manager>();
                if (LPPM)
                    return 0;
                return 1;
            case 1://vibeMan
                OPPS = FindObjectOfType<OnlinePortPanelStates>();
                VMS = FindObjectOfType<VibeManStates>();
                OPPM = this.GetComponent<OnlinePortPanel_Manager>();
                MLPPM = this.GetComponent<Mix_LocalPortPanel_Manager>();
                if (OPPM)
                    return 2;
                return 1;
            case 2://AC
                return 3;
        }
    }

    /// <summary>
    /// Maps the card type to the work state the hover handlers branch on: 3 clicks on enter and
    /// after exit, while 0 and values above 3 are blocked while the ratch button plays. For a local
    /// panel, work_select_prop 4 becomes 1. For a mix panel, dropdown 0 and 3 become 1, 1 becomes
    /// 2, 2 becomes 3 and others 0; for example, dropdown 2 yields 3.
    /// </summary>
    int Check_CardWorkState()
    {
        switch (card_type)
        {
            default: return LPPM.work_select_prop;
            case 0:
                if (LPPM.work_select_prop == 4)
                    return 1;
                return LPPM.work_select_prop;
            case 1://group miw
                switch (MLPPM.work_dropdown.value)
                {
                    default: return 0;
                    case 0://Mic
                        return 1;
                    case 1://Vibe
                        return 2;
                    case 2:
                        return 3;
                    case 3://disable
                        return 1;
                }
            case 2://vibeMan
                return OPPM.work_select_prop;
            case 3:// AC
                return 1;
        }
    }

    void Start()
    {
        mouse_on = false;
        clicked_flag = false;
        timer_flag = false;
        time = 0f;

        // Every click, including those Update and the enter handler invoke, runs through
        // CoolTimeButton.
        _button.onClick.AddListener(CoolTimeButton);
        mode_save = SaveGame.Load<int>(selectmode_);
    }

    void Update()
    {
        if (mouse_on)
        {
            var mouse_pos = Input.mousePosition;
            // Gaze data only accumulates between MyGazeData_First and MyGazeData_Stop.
            if (gazedata_flag)
                MyGazeData_Calc(mouse_pos);

            if (Input.GetMouseButtonDown(0))
            {
                // While a panel setting is open, the rest of Update, dwell included, is skipped
                // for this frame.
                if (enviroment == 3)//group
                {
                    if (GSL.panelsetting_flag)
                        return;
                }
                else if (enviroment == 1)//vibeman
                {
                    if (OPPS.panelsetting_flag)
                        return;
                }

                // A left click on a disabled button with no saved cooldown restarts the fading
                // notice instead of clicking. Any running fade is stopped first, so only one runs.
                if (_button.interactable == false && SaveGame.Load(cooltime_flag_string, false) == false)//ボタンがおせない時
                {
                    if (continueinputstate_cor != null)
                    {
                        StopCoroutine(continueinputstate_cor);
                        continueinputstate_cor = null;
                    }
                    continueinputstate_cor = ContinueInputState();
                    StartCoroutine(continueinputstate_cor);
                }
            }

            // Dwell mode: with the default 2.0 s, 0.5 s of hover gives fillAmount 0.25, and
            // reaching 2.0 s fires.
            if (mode_save == 0)//Dewll
            {
                if (enviroment == 3)//group
                {
                    if (GSL.panelsetting_flag)
                        return;
                }
                else if (enviroment == 1)//vibeman
                {
                    if (OPPS.panelsetting_flag)
                        return;
                }

                // Work state 3 never accumulates dwell, since entering such a card already clicks
                // it.
                if (Check_CardWorkState() != 3)
                {
                    // Read every frame, so a changed dwell time takes effect mid-hover.
                    float dwell_time = SaveGame.Load<float>(dwell_, 2.0f);

                    time += Time.deltaTime;
                    dwell_image.fillAmount = time / dwell_time;

                    if (time >= dwell_time)
                    {
                        // A disabled button does not click at the dwell end; it shows the notice
                        // unless a cooldown is active. The timer still resets, so the dwell starts
                        // over.
                        if (_button.interactable == false)
                        {
                            if (SaveGame.Load(cooltime_flag_string, false) == false)
                            {
                                if (continueinputstate_cor != null)
                                {
                                    StopCoroutine(continueinputstate_cor);
                                    continueinputstate_cor = null;
                                }
                                continueinputstate_cor = ContinueInputState();
                                StartCoroutine(continueinputstate_cor);
                            }
                        }
                        else
                            _button.onClick.Invoke();

                        time = 0f;
                        dwell_image.fillAmount = 0f;
                        return;
                    }
                }
            }
        }
        else
        {
            // Outside the button, a set timer_flag re-enables it once and is then cleared.
            if (timer_flag)
            {
                timer_flag = false;
                if (_button.interactable == false)
                {
                    _button.interactable = true;
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Debug.Log("Card_Enter");

        // Reloads the mode, then clears mouse_on and returns if a scene timer flag or an open
        // panel setting blocks hover, so Update ignores this button until the next enter.
        mode_save = SaveGame.Load<int>(selectmode_);
        mouse_on = true;

        if (enviroment == 3)//group
        {
            if (GroupSessionLocal.GroupSeccionLocal_TimerFlag)
            {
                mouse_on = false;
                return;
            }
            if (GSL.panelsetting_flag)
            {
                mouse_on = false;
                return;
            }
        }
        else if (enviroment == 1)//vibeman
        {
            if (VibeManStates.VibeManSceneOnline_TimerFlag)
            {
                mouse_on = false;
                return;
            }
            if (OPPS.panelsetting_flag)
            {
                mouse_on = false;
                return;
            }
        }


        if (mode_save == 0)//dewll
        {
            // Each new hover starts the dwell fill from empty.
            time = 0f;
            dwell_image.fillAmount = 0.0f;
        }

        // States above 3, and state 0 below, cannot start a hover while the scene's ratch button
        // plays. If the button is merely disabled, mouse_on stays set but nothing is clicked.
        if (Check_CardWorkState() > 3)
        {
            if (enviroment == 3)//group
            {
                if (GSL.RatchButtonIS_Playing)
                {
                    mouse_on = false;
                    return;
                }
            }
            else if (enviroment == 1)//vibeman
            {
                if (VMS.RatchButtonIS_Playing)
                {
                    mouse_on = false;
                    return;
                }
            }
            if (_button.interactable == false)//雑音入力中はリターン
                return;
        }

        if (Check_CardWorkState() == 0)
        {
            if (enviroment == 3)//group
            {
                if (GSL.RatchButtonIS_Playing)
                {
                    mouse_on = false;
                    return;
                }
            }
            else if (enviroment == 1)//vibeman
            {
                if (VMS.RatchButtonIS_Playing)
                {
                    mouse_on = false;
                    return;
                }
            }
            if (_button.interactable == false)//マイク入力中はリターン
                return;
        }

        // State 3 clicks on entry whatever the mode and skips the push-mode click below, so one
        // hover gives one click.
        if (Check_CardWorkState() == 3)//disable
        {
            _button.onClick.Invoke();
            return;
        }


        if (mode_save == 1)//pushmode
        {
            // Push mode clicks as soon as the pointer enters.
            _button.onClick.Invoke();
            return;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.Log("Card_Exit");
        // Clears hover and dwell, then normally re-enables the button so a click's lockout ends
        // when the pointer leaves. The timer and panel-setting checks return first, so leaving
        // during a timer start leaves the button alone.
        mouse_on = false;
        clicked_flag = false;

        if (mode_save == 0)//dewll
        {
            time = 0f;
            dwell_image.fillAmount = 0.0f;
        }
        //タイマースタートでエグジットしたらタイマーがキャンセルされるため
        if (enviroment == 3)//group
        {
            if (GroupSessionLocal.GroupSeccionLocal_TimerFlag)
                return;
            if (GSL.panelsetting_flag)
                return;
        }
        else if (enviroment == 1)//vibeman
        {
            if (VibeManStates.VibeManSceneOnline_TimerFlag)
                return;
            if (OPPS.panelsetting_flag)
                return;
        }

        // Above 3 the button stays as CoolTimeButton left it.
        if (Check_CardWorkState() > 3)
        {
            return;
        }
        // State 3 clicks again one frame after exit instead of re-enabling the button here.
        if (Check_CardWorkState() == 3)//disable
        {
            StartCoroutine(ClickNextFrame());
            return;
        }
        _button.interactable = true;
    }

    IEnumerator ClickNextFrame()
    {
        // Yielding null once delays the click by exactly one frame.
        yield return null;
        _button.onClick.Invoke();
    }

    public void OnButtonClickStateMouseOver()
    {
        // In push mode, toggles mouse_on, switching Update's hover handling on or off with each
        // call; in other modes it only logs.
        if (SaveGame.Load<int>(selectmode_) == 1)
            mouse_on = !mouse_on;

        Debug.Log("MouseOver");
    }

    /// <summary>
    /// 赤いサークルを基準にRectTranceform初期化
    /// </summary>
    public void ScaleChanging()
    {

        switch (buttonimageshape)
        {
            case "circle":
                // Circle branch stores canvas-to-screen size ratios and half the scaled width
                // squared, times correction_r; width 200 at lossyScale 1 gives 100² = 10000.
                int mainCanvasGazeSizeX = Screen.width;
                int mainCanvasGazeSizeY = Screen.height;
                magnification_x = canvasRect.sizeDelta.x / mainCanvasGazeSizeX;
                magnification_y = canvasRect.sizeDelta.y / mainCanvasGazeSizeY;
                max_r = (int)(Mathf.Pow((-((rt.sizeDelta.x) * (this.gameObject.transform.lossyScale.x))) / 2f, 2) * correction_r);//光彩
                break;
            case "rect":
                // Rect branch: world position plus or minus half the scaled size, truncated to
                // int. For example, x 500, width 200 and scale 1 give min_x 400 and max_x 600.
                max_x = (int)((this.gameObject.transform.position.x) + ((((rt.sizeDelta.x) * (this.gameObject.transform.lossyScale.x)) - 0) / 2));
                max_y = (int)((this.gameObject.transform.position.y) + ((((rt.sizeDelta.y) * (this.gameObject.transform.lossyScale.y)) - 0) / 2));
                min_x = (int)((this.gameObject.transform.position.x) - ((((rt.sizeDelta.x) * (this.gameObject.transform.lossyScale.x)) - 0) / 2));
                min_y = (int)((this.gameObject.transform.position.y) - ((((rt.sizeDelta.y) * (this.gameObject.transform.lossyScale.y)) - 0) / 2));
                break;
        }
        Debug.Log("max_r " + max_r);
        Debug.Log("max_x " + max_x);
        Debug.Log("min_x " + min_x);
        Debug.Log("max_y " + max_y);

        Debug.Log("min_y " + min_y);
    }




    /// <summary>
    /// Update's outside branch consumes this to re-enable the button.
    /// </summary>
    public bool timer_flag { get; set; }

    /// <summary>
    /// Unless a panel setting is open, disables the button and sets clicked_flag. For state 3,
    /// states above 3 and push mode it stops there, so the button stays disabled until exit,
    /// timer_flag or other code enables it. Otherwise it starts the cooldown coroutine.
    /// </summary>
    public void CoolTimeButton()
    {
        if (enviroment == 3)//group
        {
            if (GSL.panelsetting_flag)
                return;
        }
        else if (enviroment == 1)//vibeman
        {
            if (OPPS.panelsetting_flag)
                return;
        }
        _button.interactable = false;
        clicked_flag = true;

        if (Check_CardWorkState() == 3)//disable
        {
            return;
        }


        if(Check_CardWorkState() > 3)//inputstate loop
        {
            return;
        }

        if (SaveGame.Load<int>(selectmode_) == 1)//pushmode
            return;
        StartCoroutine(CoolTimerManagement());
    }

    const string cooltime_flag_string = "coolime_flag";
    const string cooltime_time_string = "cooltime_time";
    /// <summary>
    /// Runs only when the saved cooldown flag is true: it waits the saved seconds (0 if missing),
    /// then re-enables the button. With the flag off it ends at once, and the button waits for exit
    /// or timer_flag.
    /// </summary>
    IEnumerator CoolTimerManagement()
    {
        if (SaveGame.Load(cooltime_flag_string, false))
        {
            //スリープ処理
            yield return new WaitForSeconds(SaveGame.Load(cooltime_time_string, 0.0f));
            CoolTimer_ButtonRayCastOn();
        }
    }

    /// <summary>
    /// ボタンのレイキャストをＯＮにする
    /// </summary>
    void CoolTimer_ButtonRayCastOn()
    {
        clicked_flag = false;
        _button.interactable = true;


    }


    #region 注視学習

    /// <summary>
    /// True between MyGazeData_First and MyGazeData_Stop; Update passes the pointer position to
    /// MyGazeData_Calc while it and mouse_on are set.
    /// </summary>
    bool gazedata_flag;
    float gaze_time;
    float gaze_px;
    Vector2 gaze_pos_old;
    //注視学習用の情報格納コード
    public void MyGazeData_First()
    {
        gazedata_flag = true;
        gaze_time = 0f;
        gaze_px = 0f;
        // -100 marks that no sample exists yet, so the first Calc call only records a position.
        gaze_pos_old.x = -100;
        gaze_pos_old.y = -100;
    }

    /// <summary>
    /// Stops collection and returns (pointer travel in pixels, hover seconds). num 1 forwards this
    /// to the online manager, or to the mix manager when there is none. num 3 forwards it to the
    /// local manager, falling back to the mix manager when that call throws NullReferenceException.
    /// Other values only return it.
    /// </summary>
    public Vector2 MyGazeData_Stop(int num)
    {
        gazedata_flag = false;
        Vector2 v = new Vector2(gaze_px, gaze_time);
        switch (num)
        {
            case 1:
                if (!this.GetComponent<OnlinePortPanel_Manager>()) { this.GetComponent<Mix_LocalPortPanel_Manager>().MyGazeData_Stop(v); break; }
                this.GetComponent<OnlinePortPanel_Manager>().MyGazeData_Stop(v);
                break;
            case 3:
                try
                {
                    this.GetComponent<LocalPortPanel_Manager>().MyGazeData_Stop(v);
                }
                catch (System.NullReferenceException e)
                {
                    Debug.Log(e);
                    this.GetComponent<Mix_LocalPortPanel_Manager>().MyGazeData_Stop(v);
                }
                break;
        }
        return v;
    }

    /// <summary>
    /// Same dispatch as MyGazeData_Stop, but asks the chosen manager to reset its gaze data.
    /// </summary>
    public void MyGazeData_Reset(int num)
    {
        switch (num)
        {
            case 1:
                if (!this.GetComponent<OnlinePortPanel_Manager>()) { this.GetComponent<Mix_LocalPortPanel_Manager>().MyGazeData_Reset(); break; }
                this.GetComponent<OnlinePortPanel_Manager>().MyGazeData_Reset();
                break;
            case 3:
                try
                {
                    this.GetComponent<LocalPortPanel_Manager>().MyGazeData_Reset();
                }
                catch (System.NullReferenceException e)
                {
                    Debug.Log(e);
                    this.GetComponent<Mix_LocalPortPanel_Manager>().MyGazeData_Reset();
                }
                break;
        }
    }

    void MyGazeData_Calc(Vector2 mouse_pos)
    {
        // Time counts even on the frame that only records the first position. Each later frame
        // adds the straight-line distance moved, e.g. (0,0) to (3,4) adds 5.
        gaze_time += Time.deltaTime;

        if (gaze_pos_old.x < 0)
        {
            gaze_pos_old = mouse_pos;
            return;
        }

        float px = Mathf.Sqrt(Mathf.Pow(mouse_pos.x - gaze_pos_old.x, 2) + Mathf.Pow(mouse_pos.y - gaze_pos_old.y, 2));
        gaze_px += px;
        gaze_pos_old = mouse_pos;
    }
    #endregion


    /// <summary>
    /// Fades the notice text from alpha 1 to 0 over 1.5 s along a two-key curve (about 0.5 at 0.75
    /// s), then clears it. Does nothing when no text is assigned.
    /// </summary>
    IEnumerator ContinueInputState()
    {
        if (continueinputstate_tmp != null)
        {
            continueinputstate_tmp.text = "連続入力無効中";
            var m_t = 1.5f;
            float time = 0f;
            AnimationCurve anim = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(m_t, 0f));
            while (true)
            {
                time += Time.deltaTime;
                continueinputstate_tmp.color = new Color(continueinputstate_tmp.color.r, continueinputstate_tmp.color.g, continueinputstate_tmp.color.b, anim.Evaluate(time));

                if (time >= m_t)
                    break;
                yield return null;
            }
            continueinputstate_tmp.text = "";
        }
    }
}
