/*
 * Runs the networked room scene in which guest clients choose one of eight pins and send timed
 * presses, and the master client forwards each press to a serial port through SerialManager. Start
 * builds the UI for the local role, restores the saved input mode and dwell time, sets a nickname,
 * reads the room tempo property and broadcasts it. A press goes from Click_Button to the
 * PunRPC_WriteMessages RPC on every client: it builds a serial line, the master writes that line,
 * and every client adds a log row and flashes the pin tile. CheckPinList rebuilds the pin tiles
 * and asks every client to report its pin and note through PunRPC_ReturnUsePortName and
 * PunRPC_ReceiveUsePortName. Tempo changes travel through the room custom properties and
 * PunRPC_ReturnSetTime, which restarts a metronome coroutine on each client.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Net;
using System.Net.Sockets;
using System;
using System.Globalization;

using BayatGames.SaveGameFree;

public class GroupSessionScene : MonoBehaviour
{
	/// <summary>
	/// Every RPC this component sends goes through this view, so the [PunRPC] methods below must be
	/// reachable on the same PhotonView on every client.
	/// </summary>
	public PhotonView m_photonView;
	#region Receive_Message
	//Receive側のメッセージ表示用
	[SerializeField] private TMP_Text mineStates;
	/// <summary>
	/// Holds the last line built by PunRPC_WriteMessages, which the master hands to
	/// SerialManager.Write; Start resets it to empty.
	/// </summary>
	public static string WriteMessage;
	public static bool vibeEnabled;

	//バイブレーション用のGameObject
	[SerializeField] GameObject vibeManBtn;
	[SerializeField] GameObject vibeManBtn_Write8;

	/// <summary>
	/// Escape_Button uses this to return to the title scene after leaving the room.
	/// </summary>
	[SerializeField] LoadingScene loadingScene;

	//Master側のStockTransform格納用の受け取り
	private string s;

	bool master_is_me;

	#endregion

	#region MasterGuest_Setting
	//Master側Guest側紐付け用Canvas
	[SerializeField] Sprite[] state_sprite;
	/// <summary>
	/// Start fills entries 0 and 1 from state_sprite by role: sprites 0 and 3 for a guest, 1 and 2
	/// for the master.
	/// </summary>
	[SerializeField] Image[] state_image;
	[SerializeField] GameObject master_canvas;
	[SerializeField] GameObject guest_canvas;
	[SerializeField] TextMeshProUGUI name_tmp;
	[SerializeField] TextMeshProUGUI portname_tmp;
	[SerializeField] TextMeshProUGUI connectingplayer_tmp;
	[SerializeField] TextMeshProUGUI roomname_tmp;
	#endregion

	//ピン数の初期値
	const int pin_startindex = 2;
	/// <summary>
	/// Pins are numbered from pin_startindex up to pin_count - 1, so pins 2..9 map to indices 0..7
	/// by subtracting pin_startindex. That gives eight tiles, which matches the eight entries of
	/// labelset, Colors, colors, img and Delay_PinButton_Corutine.
	/// </summary>
	const int pin_count = 10;

    bool sendmessage;
    /// <summary>
    /// Set true by Click_Button and cleared when Delay_Button ends; while it is true, Update skips
    /// the hover and dwell checks, so a press cannot fire again during its cooldown.
    /// </summary>
    bool vibe_on;
    Color ModeON_COLOR = new Color(1.0f, 0.7f, 0.25f);     //オレンジ

    #region ButtonMode&ButtonManager
    //2s
    float dwell_time = 2.0f;     //滞留時間

    /// <summary>
    /// SaveGame keys. dwell_ is read in Start into dwell_time. selectmode_ stores modeselect (0
    /// dwell, 1 mouse-over, 2 click), which each mode button writes.
    /// </summary>
    const string dwell_ = "dwell_time";
    const string selectmode_ = "select_mode_enter";

	[SerializeField] GameObject donttouchpanel_obj;
	/// <summary>
	/// NameSet saves a generated player name under this key.
	/// </summary>
	const string NAMEKEY = "PlayerName";
	#endregion

	Color black = new Color(0.2f, 0.2f, 0.2f);

	/// <summary>
	/// Set by Event_OnMouseEnterButton and cleared by Event_OnMouseExitButton; Update tests the
	/// cursor against the lamp circle only while it is set.
	/// </summary>
	bool start_dwell_flag;	//カーソルがボタンに重なった時に起動

    RectTransform btn_rt;
    /// <summary>
    /// Event_OnMouseEnterButton fills these bounds; only max_x is read back, to derive r_max_2.
    /// </summary>
    float min_x;
    float max_x;
    float min_y;
    float max_y;

    /// <summary>
    /// Compared with a squared cursor distance, so no square root is needed.
    /// </summary>
    float r_max_2; //LampImage_Btnの半径の2乗

    /// <summary>
    /// Seconds the cursor has stayed inside the lamp circle in dwell mode. It is reset on enter, on
    /// exit, on leaving the circle and after each click.
    /// </summary>
    float time;     //Dwellのタイマー用

    //ボタンのカバー
    [SerializeField] Image button_cover;

    //Mode選択
    int modeselect;

    //dwellモード関係
    [SerializeField] GameObject dwellbutton_obj;
    [SerializeField] GameObject dwelltimebutton_obj;

    //MouseOverモード関係
    [SerializeField] GameObject mouseoverbutton_obj;
    /// <summary>
    /// In mouse-over mode this latches after a hover click, so staying on the button fires only
    /// once; it clears when the cursor leaves the circle or the button.
    /// </summary>
    bool mouseover_set_flag;

    //受講者側が見るパネル
    [SerializeField] GameObject clickbutton_obj;
    //プレイヤーのリストを見れるパネル
    [SerializeField] GameObject playerlistpanel;
    GameObject[] playerlistpanels;
    [SerializeField] GameObject playerlists_content;
    /// <summary>
    /// IDs from PhotonNetwork.playerList, kept in the same order and captured at the latest
    /// CheckPinList; the RPC handlers map a sender ID to a playerList index through it.
    /// </summary>
    List<int> player_ids;

    [SerializeField] GameObject pinlist_content;
    [SerializeField] GameObject pin_prefab;
    /// <summary>
    /// The eight pin tiles created by CheckPinList; index i stands for pin i + pin_startindex, and
    /// the list is rebuilt from scratch on every call.
    /// </summary>
    List<GameObject> pinlists;

	//blank
	const string brank = ":";
    /// <summary>
    /// Ends every serial line built in PunRPC_WriteMessages.
    /// </summary>
    const string next = "\n";

    //LogList関係
    [SerializeField] GameObject loglist_content;
    [SerializeField] GameObject loglist_prefab;
    /// <summary>
    /// Log rows; WhoIsSendMessage creates the list on first use and ResetLogList empties it.
    /// </summary>
    List<GameObject> loglists;
    [SerializeField] Scrollbar loglist_scrollbar;
    [SerializeField] ContentSizeFitter contentsizefitter;
    [SerializeField] ScrollRect scrollrect;

    [SerializeField] TextMeshProUGUI tenpo_tmp;
    /// <summary>
    /// onpu_image and onpu_tmp are parallel arrays: entry i is a note lasting a whole note divided
    /// by 2^i, and SetTimes writes its length in milliseconds into onpu_tmp[i].
    /// </summary>
    [SerializeField] Image[] onpu_image;
    [SerializeField] TextMeshProUGUI[] onpu_tmp;

    [SerializeField] Image button_image_onpu;

    [SerializeField] Image LampImage;
    [SerializeField] Image LampImage_Btn;
    [SerializeField] Image LampImage_Mask_1;    //灰色の画像
    [SerializeField] Image LampImage_Mask_2;    //線の光る画像
    [SerializeField] AudioSource vibeSE;

    //振動モード
    bool vibe;
    /// <summary>
    /// Delay_PinButton runs its highlight only while this is false and sets it false when it ends.
    /// </summary>
    bool on;

    //メトロノーム
    [SerializeField] Image metroimage;
    /// <summary>
    /// metronome_corutine holds the running beat loop and metronome_manager holds the delayed
    /// starter, so a new tempo can stop both.
    /// </summary>
    IEnumerator metronome_corutine;
    IEnumerator metronome_manager;

	/// <summary>
	/// Colors paints the pin tile backgrounds; colors paints the lamp and the log rows and is the
	/// fade-back target. The two differ only in their seventh entry.
	/// </summary>
	Color[] Colors = new Color[8]{Color.red,Color.blue, Color.yellow, Color.green, Color.cyan, Color.magenta,Color.black,Color.white};
	Color[] colors = new Color[8] {Color.red,Color.blue,Color.yellow,Color.green,Color.cyan,Color.magenta,new Color(0.35f,0.35f,0.35f),Color.white};

	/// <summary>
	/// Entry i is the label of pin i + pin_startindex.
	/// </summary>
	string[] labelset = new string[] {"ド", "レ", "ミ", "ファ", "ソ", "ラ", "シ", "ド"};
	/// <summary>
	/// A true entry shows child image 4 of a tile and a false entry shows image 5. ClickPinButton
	/// leaves exactly one entry false, for the chosen pin. Because the field is static, every
	/// instance shares it and it keeps its value across scene reloads.
	/// </summary>
	static bool[] img = new bool[] { true, true, true, true, true, true, true, true };

    /// <summary>
    /// These are the payload Click_Button sends: the command code, the press length in milliseconds
    /// as text, and the chosen pin number, which stays empty until a pin is clicked.
    /// </summary>
    string write_num = "9";
    string write_time = "200";
    string write_pin = "";

    /// <summary>
    /// Tempo in beats per minute; Start replaces it with the room's Tenpo_Value when that property
    /// exists.
    /// </summary>
    float tenpo = 30;
    /// <summary>
    /// Index into onpu_image and onpu_tmp for the note length used by presses.
    /// </summary>
    int select_onpu = 2;

    //クリックした瞬間の色
    Color ONCOLOR = new Color(1.0f, 1.0f, 1.0f);
    Color OFFCOLOR = new Color(0.3f, 0.3f, 0.3f);

    Color Mask_OnColor = new Color(0, 0, 0, 0.4f);
    Color Mask_OffColor = new Color(0, 0, 0, 0);
    Color Mask_AllOnColor = new Color(0.752941176f, 0.835294118f, 0.992156863f);

    /// <summary>
    /// One coroutine slot per pin, so a new flash on a pin stops that pin's previous flash.
    /// </summary>
    IEnumerator[] Delay_PinButton_Corutine = new IEnumerator[8];

	void Awake()
    {
        // Without a Photon connection the component disables itself; Unity then calls neither
        // Start nor Update.
        if (!PhotonNetwork.connected)
        {
            enabled = false;
        }
		donttouchpanel_obj.SetActive(false);
    }

    void Start()
    {
        vibe_on = false;

        // Defaults to 2 (click mode) when nothing is saved. Any value outside 0..2 leaves
        // modeselect unchanged and the mode buttons as they were.
        int saved_mode = SaveGame.Load<int>(selectmode_, 2);
        switch (saved_mode)
        {
            case 0:
                DwellModeButton();
                break;
            case 1:
                MouseOverModeButton();
                break;
            case 2:
                ClickModeButton();
                break;
            default:
                break;
        }

        dwell_time = SaveGame.Load<float>(dwell_, 2.0f);

        // A value of 0 takes the decreasing branch but adds nothing, so this call only refreshes
        // the label, e.g. "2.0s".
        DwellTimeChangeButton(0);


        // Turns Photon message dispatch back on, so RPCs and callbacks queued for this scene get
        // delivered.
        PhotonNetwork.isMessageQueueRunning = true;
      
        WriteMessage = "";

        s = "";

        PhotonNetwork.player.NickName = NameSet();
        name_tmp.text = PhotonNetwork.player.NickName;

		// Both roles start with the lamp button ignoring raycasts; ClickPinButton turns raycasts
		// back on once a pin is chosen. The master's pin tiles are made unclickable in
		// CheckPinList.
		if (!PhotonNetwork.isMasterClient)
		{
            LampImage_Btn.gameObject.GetComponent<Image>().raycastTarget = false;
			LampImage_Btn.gameObject.GetComponent<Button>().enabled = false;
			mineStates.text = "- 送信(Client) -";
			mineStates.color = new Color(1.0f, 0.49411764705882352941176470588235f, 0.19215686274509803921568627450980f);
			ChangeLampColor();
			vibeManBtn.SetActive(true);
            state_image[0].sprite = state_sprite[0];
            state_image[1].sprite = state_sprite[3];
            master_canvas.SetActive(false);
            guest_canvas.SetActive(true);
            CheckPinList();

        }
		else
		{
            LampImage_Btn.gameObject.GetComponent<Image>().raycastTarget = false;
			LampImage_Btn.gameObject.GetComponent<Button>().enabled = false;
			mineStates.text = "- 受信(Master) -";
			mineStates.color = new Color(0.658823529411764705882352941176470f, 0.30196078431372549019607843137255f,0.09019607843137254901960784313725f);
			ChangeLampColor();
			vibeManBtn.SetActive(true);
            state_image[0].sprite = state_sprite[1];
            state_image[1].sprite = state_sprite[2];
            guest_canvas.SetActive(false);
            master_canvas.SetActive(true);


			CheckPinList();

			string comport_str = SerialManager.comPortStr;
			int decport = SerialManager.Decport;
            portname_tmp.text = SerialManager.comPortStr;


        }

        // OnPhotonPlayerConnected and OnPhotonPlayerDisconnected also refresh this count.
        connectingplayer_tmp.text = "ConnectingPlayer : " + PhotonNetwork.playerList.Length;
        roomname_tmp.text = PhotonNetwork.room.name;

        try
        {
            // When Tenpo_Value is absent, the ?? falls back to the current tenpo. A stored value
            // that is not an int makes the cast throw; SetTimes(0) in the finally still updates
            // the labels and broadcasts the tempo, but the exception still leaves Start.
            tenpo = (int)(PhotonNetwork.room.customProperties["Tenpo_Value"] ?? (int)tenpo);
        }
        finally
        {
            SetTimes(0);
        }

        // Broadcasts the current note choice so the other clients can update this player's icon on
        // the pin tiles.
        ChangeOnpuButton(select_onpu);

    }

    string NameSet()
    {
        // Joins every entry of PlayerNameManager.NameList into one name. When the list is empty,
        // it picks a random animal and appends the last IPv4 octet, e.g. "Cat" + "23" gives
        // "Cat23", and saves the result under NAMEKEY. A null list makes Count throw
        // NullReferenceException, which the catch handles with the same fallback.
        string name = "";
		try
		{
			if (PlayerNameManager.NameList.Count!=0)
			{
				foreach (string letter in PlayerNameManager.NameList)
				{
					name += letter;
				}
			}
			else
			{
				string[] names = { "Dog", "Cat", "Lion", "Mouse", "Rabbit", "Penguin", "Panda", "Hamster" };
				name = names[UnityEngine.Random.Range(0, names.Length)] + GetLocalIPAddress();
				SaveGame.Save<string>(NAMEKEY, name);
			}

			if (PlayerNameManager.NameList == null)
			{
				string[] names = { "Dog", "Cat", "Lion", "Mouse", "Rabbit", "Penguin", "Panda", "Hamster" };
				name = names[UnityEngine.Random.Range(0, names.Length)] + GetLocalIPAddress();
				SaveGame.Save<string>(NAMEKEY, name);
			}
		}catch(NullReferenceException re)
		{
			Debug.Log(re);
			string[] names = { "Dog", "Cat", "Lion", "Mouse", "Rabbit", "Penguin", "Panda", "Hamster" };
			name = names[UnityEngine.Random.Range(0, names.Length)] + GetLocalIPAddress();
			SaveGame.Save<string>(NAMEKEY, name);
		}
        return name;
    }

    public string GetLocalIPAddress()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                string[] GetStr = ip.ToString().Split('.');
                return GetStr[GetStr.Length - 1].ToString();
            }
        }
        throw new System.Exception("No network adapters with an IPv4 address in the system!");
    }

    void Update()
    {
        // Escape or T leaves the room, B toggles the audio mute and G resets the gaze link lines;
        // only guests can press with Space, Keypad1 or Fire1.
        if (Input.GetKeyDown(KeyCode.Escape)|| Input.GetKeyDown(KeyCode.T))
        {
            Escape_Button();
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            StartCoroutine(BGM_SE_MuteManagement.MuteStateChange());
            Debug.Log("AudioSetting_Canvas.MixerChange()");
        }

        if (Input.GetKeyDown(KeyCode.G))
        {
            GazeLinkLine_Create gazeLinkLine_Create = GameObject.FindObjectOfType<GazeLinkLine_Create>();
            gazeLinkLine_Create.gazeLinkLineBoolReset();
        }

        if (!PhotonNetwork.isMasterClient)
        {
            if(Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Keypad1) || Input.GetButtonDown("Fire1"))
            {
                Debug.Log("Push");
                Click_Button();
            }
        }

        // Hover input is checked only when no cooldown is running and the cursor has entered the
        // lamp button.
        if(!vibe_on && start_dwell_flag)
        {
            //マウス座標をスクリーン座標から取得する
            Vector3 mouse = Input.mousePosition;

            //円式 (x−p)2＋(y−q)2＝r2
            float distance = (mouse.x - LampImage_Btn.gameObject.transform.position.x) * (mouse.x - LampImage_Btn.gameObject.transform.position.x)
                + (mouse.y - LampImage_Btn.gameObject.transform.position.y) * (mouse.y - LampImage_Btn.gameObject.transform.position.y);
            Debug.Log("r_2" + distance);

            // Squared distance from the cursor to the lamp centre in screen space. Example: lamp
            // at (500,300) and cursor at (530,340) give 900 + 1600 = 2500, which is inside when
            // the radius exceeds 50.
            if (distance < r_max_2)
            {
                //マウスオーバーだったら1回だけクリック
                if (modeselect == 1 && !mouseover_set_flag)
                {
                    // Mouse-over mode fires once, and the latch blocks repeats until the cursor
                    // leaves the circle.
                    Click_Button();

                    mouseover_set_flag = true;
                }

                //時間経過でクリック
                if (modeselect == 0)
                {
                    // Dwell mode fills the cover as a fraction of dwell_time, e.g. 0.5 s into a
                    // 2.0 s dwell gives 0.25. On reaching dwell_time it clicks and restarts, so
                    // holding still fires again after each cooldown.
                    time += Time.deltaTime;
                    button_cover.fillAmount = time / dwell_time;

                    if (time >= dwell_time)
                    {
                        Click_Button();
                        time = 0;
                        button_cover.fillAmount = time / dwell_time;
                    }
                }

                //クリックだったら・・・・
                if (modeselect == 2)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // Click mode needs a left-button press while the cursor is inside the
                        // circle.
                        Click_Button();
                        return;
                    }
                }
            }
            else
            {
                // Leaving the circle re-arms mouse-over mode and clears a dwell in progress.
                if (modeselect == 1)
                {
                    mouseover_set_flag = false;
                }
                if (modeselect == 0)
                {
                    time = 0;
                    button_cover.fillAmount = time / dwell_time;
                }
                if (modeselect == 2)
                {
                }
            }
        }
    }

    public void Event_OnMouseEnterButton()
    {
        //ボタンに重なった瞬間にクリア
        time = 0;

        // Radius = (width - 100) / 2, taken from sizeDelta and stored squared, e.g. a width of 300
        // gives radius 100 and r_max_2 10000. The remaining bounds are not used afterwards.
        btn_rt = LampImage_Btn.gameObject.GetComponent<RectTransform>();

        if (modeselect == 0)
        {
            mouseover_set_flag = false;
        }
        if (modeselect == 1)
        {
        }
        if (modeselect == 2)
        {
        }

        //クリック判定
        max_x = LampImage_Btn.gameObject.transform.position.x + ((btn_rt.sizeDelta.x - 100) / 2);
        min_x = LampImage_Btn.gameObject.transform.position.x - ((btn_rt.sizeDelta.x - 0) / 2);
        max_y = LampImage_Btn.gameObject.transform.position.y + ((btn_rt.sizeDelta.y - 0) / 2);
        min_y = LampImage_Btn.gameObject.transform.position.y - ((btn_rt.sizeDelta.y - 0) / 2);
        r_max_2 = Mathf.Pow(max_x - LampImage_Btn.gameObject.transform.position.x, 2);
        Debug.Log("r_max_2" + r_max_2);

        // Hover checks in Update start only after the radius has been computed here.
        start_dwell_flag = true;
    }

    public void Event_OnMouseExitButton()
    {
        if (modeselect == 1)
        {
            mouseover_set_flag = false;
        }

        if (modeselect == 0)
        {
            time = 0;
            button_cover.fillAmount = time / dwell_time;
        }
        if (modeselect == 2)
        {
        }

        // Stops the circle checks in Update until the cursor enters again.
        start_dwell_flag = false;
    }

    public void DwellModeButton()
    {
        // Saves the mode and highlights its button. It also enables the two dwell-time step
        // buttons, which the other two modes disable.
        modeselect = 0;
        SaveGame.Save<int>(selectmode_, modeselect);
        mouseoverbutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;
        dwellbutton_obj.GetComponent<UnityEngine.UI.Image>().color = ModeON_COLOR;
        dwelltimebutton_obj.GetComponent<UnityEngine.UI.Image>().color = ONCOLOR;
        dwelltimebutton_obj.GetComponentsInChildren<Button>()[0].interactable = true;
        dwelltimebutton_obj.GetComponentsInChildren<Button>()[1].interactable = true;
        clickbutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;

        ChangeLampColor();
    }

    //dwell_time 
    public void DwellTimeChangeButton(int value)
    {
        // Each step is value / 10 seconds. Increases apply only below 5 and decreases only above
        // 0.2, so from 4.9, +1 gives 5.0 and further increases are ignored. The value is not saved
        // here.
        if(value > 0)
        {
            if(dwell_time < 5)
            {
                dwell_time += (float)value / 10;
            }
        }
        else
        {
            if (dwell_time > 0.2f)
            {
                dwell_time += (float)value / 10;
            }
        }

        // One decimal place plus "s", e.g. 2.0 shows as "2.0s".
        dwelltimebutton_obj.GetComponentInChildren<TextMeshProUGUI>().text = dwell_time.ToString("F1")+"s";
    }

    public void MouseOverModeButton()
    {
        modeselect = 1;
        SaveGame.Save<int>(selectmode_, modeselect);
        mouseoverbutton_obj.GetComponent<UnityEngine.UI.Image>().color = ModeON_COLOR;
        dwellbutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;
        dwelltimebutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;
        dwelltimebutton_obj.GetComponentsInChildren<Button>()[0].interactable = false;
        dwelltimebutton_obj.GetComponentsInChildren<Button>()[1].interactable = false;
        clickbutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;

        ChangeLampColor();
    }

    public void ClickModeButton()
    {
        modeselect = 2;
        SaveGame.Save<int>(selectmode_, modeselect);
        clickbutton_obj.GetComponent<UnityEngine.UI.Image>().color = ModeON_COLOR;
        mouseoverbutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;
        dwellbutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;
        dwelltimebutton_obj.GetComponent<UnityEngine.UI.Image>().color = OFFCOLOR;
        dwelltimebutton_obj.GetComponentsInChildren<Button>()[0].interactable = false;
        dwelltimebutton_obj.GetComponentsInChildren<Button>()[1].interactable = false;

        ChangeLampColor();

    }

    public void Escape_Button()
    {
        // Leaves the room, disconnects and loads the title scene; it does nothing when not
        // connected.
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.LeaveRoom(true);
            PhotonNetwork.Disconnect();
            loadingScene.LoadTitleScene();
        }
    }

    public void ExitButton()
    {
        // Quits only while connected; otherwise the button does nothing.
        if (PhotonNetwork.connected)
        {
            PhotonNetwork.LeaveRoom(true);
            Application.Quit();
        }
    }


    void OnPhotonPlayerConnected(PhotonPlayer otherPlayer)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Both roles rebuild the pin tiles, which also asks every client to report its pin
            // again.
            CheckPinList();
        }
        else
        {
            CheckPinList();
        }
        connectingplayer_tmp.text = "ConnectingPlayer : " + PhotonNetwork.playerList.Length;
    }


    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Rebuilding drops a departed player's name, because every tile is recreated empty and
            // only players still present report back.
            CheckPinList();
        }
        else
        {
            CheckPinList();
        }
        connectingplayer_tmp.text = "ConnectingPlayer : " + PhotonNetwork.playerList.Length;
    }


    //Recive側が抜けたときはロールチェンジはしない
    public void MasterAccount_Swich()
    {
        //送信側がMasterClientであった場合
        if (PhotonNetwork.isMasterClient)
        {
            // Collects every player except this one; master status is handed over only when
            // exactly one other player is present.
            List<PhotonPlayer> playerList = new List<PhotonPlayer>();
            foreach (PhotonPlayer player in PhotonNetwork.playerList)
            {
                if (player != PhotonNetwork.player)
                {
                    playerList.Add(player);
                }
            }
            foreach (PhotonPlayer player in playerList)
            {
                Debug.Log("player_ID" + player.ID);
            }

            // A non-master caller skips all of this and makes itself master in the else branch.
            if (playerList.Count == 1)
            {
                if (PhotonNetwork.isMasterClient)
                {
                    PhotonNetwork.SetMasterClient(playerList[0]);
                }
            }
        }
        else
        {
            //受信側がMasterClientであった場合
            PhotonNetwork.SetMasterClient(PhotonNetwork.player);
        }
    }



    /// <summary>
    /// Every client reruns Start whatever its new role: it reloads settings, clears WriteMessage,
    /// generates a new nickname, swaps canvases, rebuilds the pins and rebroadcasts the tempo.
    /// </summary>
    void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        //送信になった場合
        if (newMasterClient == PhotonNetwork.player)
        {
            Start();
        }
        else
        {
            //受信になった場合
            Start();
        }
    }



    public void CheckPinList()
    {
        // Snapshots the player IDs so the RPC handlers can find each sender's index in playerList.
        PhotonPlayer[] p_lists = PhotonNetwork.playerList;
        player_ids = new List<int>(p_lists.Length);
        for (int i = 0; i < p_lists.Length; i++)
        {
            player_ids.Add(p_lists[i].ID);
        }

        // Old tiles are destroyed before the rebuild, so the tiles never pile up.
        if(pinlists != null)
        {
            foreach (GameObject pins in pinlists)
            {
                Destroy(pins);
            }
        }

        pinlists = new List<GameObject>();
        // Builds eight tiles for pins 2..9. For pin 2, the label is labelset[0], the background
        // Colors[0] and the text "No.1". Text children 1 and 2 are the two user slots, and they
        // start empty.
        for (int num = pin_startindex; num < pin_count; num++)
        {
            GameObject obj = Instantiate(pin_prefab);
            obj.GetComponentsInChildren<TextMeshProUGUI>()[0].text = labelset[num - pin_startindex];
            obj.GetComponent<Image>().color = Colors[num - pin_startindex];
            obj.GetComponentsInChildren<TextMeshProUGUI>()[1].text = "";
            obj.GetComponentsInChildren<TextMeshProUGUI>()[2].text = "";
            obj.GetComponentInChildren<Text>().text = "No." + (num - 1).ToString();
            obj.transform.SetParent(pinlist_content.transform, false);

            // The lambda captures this tile, so ClickPinButton receives the exact object that was
            // clicked.
            obj.GetComponent<Button>().onClick.AddListener
            (
                () =>
                {
                    ClickPinButton(obj, m_photonView);
                }
            );
            pinlists.Add(obj);

            // Master tiles get their Button disabled, so only guests can choose a pin.
            if (PhotonNetwork.isMasterClient)
            {
                if (obj.GetComponent<Button>().enabled)
                {
                    obj.GetComponent<Button>().enabled = false;
                }
            }
            else
            {
                if (!obj.GetComponent<Button>().enabled)
                {
                    obj.GetComponent<Button>().enabled = true;
                }
            }
        }
        // Every client replies with its own pin and note, which fills the user slots of the fresh
        // tiles.
        m_photonView.RPC("PunRPC_ReturnUsePortName", PhotonTargets.All);

        // Restores the selection highlight from the static img array.
        for (int i = 0; i < pinlists.Count; i++)
        {
            pinlists[i].GetComponentsInChildren<Image>()[4].enabled = img[i];
            pinlists[i].GetComponentsInChildren<Image>()[5].enabled = !img[i];
        }
    }

	[PunRPC]
	public void PunRPC_RecivePinChange()
	{
		// Sent by ClickPinButton, so a new pin choice rebuilds the tiles everywhere.
		CheckPinList();
	}
	
    //ShowBoard(Panel & Close), CheckPinList
    public void ClickPinButton(GameObject obj, PhotonView pv)
    {

        // Choosing a pin is what makes the lamp button respond to the cursor.
        if (!LampImage_Btn.gameObject.GetComponent<Image>().raycastTarget)
        {
            LampImage_Btn.gameObject.GetComponent<Image>().raycastTarget = true;
        }

        // Leaves exactly one entry false, for the clicked tile.
        for (int i = 0; i < img.Length; i++)
        {
            img[i] = true;
        }
        int index = pinlists.IndexOf(obj);
        img[index] = false;
        for (int i = 0; i < pinlists.Count; i++)
        {
            pinlists[i].GetComponentsInChildren<Image>()[4].enabled = img[i];
            pinlists[i].GetComponentsInChildren<Image>()[5].enabled = !img[i];
        }

        Debug.Log("Push");

        if (pinlists.Contains(obj))
        {
            // Converts the tile index back to a pin number, e.g. index 3 gives "5".
            write_pin = (pinlists.IndexOf(obj) + pin_startindex).ToString();
        }

        //押したボタンの色に変更する, offset分差分がある
        LampImage_Btn.color = colors[pinlists.IndexOf(obj)];
        ChangeLampColor();
		
		// Broadcasts the change; each receiver rebuilds its tiles, and the rebuild triggers a
		// fresh round of pin reports.
		pv.RPC("PunRPC_RecivePinChange", PhotonTargets.All);
	}

    //自分が仕様可能なポートナンバーをShowするように依頼
    [PunRPC]
    public void PunRPC_ReceiveUsePortName(int id, string write_portnum, int onpu_num)
    {
        // An empty pin string means the sender has not chosen a pin yet, so nothing is shown. An
        // unknown sender ID gives player_id -1, which the range check below rejects.
        PhotonPlayer[] p_lists = PhotonNetwork.playerList;
        int player_id = player_ids.IndexOf(id);

        //2-5
        if (write_portnum != "")
        {
            int org_num;
            // TryParsePinIndex yields a tile index from 0 to 7. Anything else, including an
            // out-of-range note index or sender, ends the call without change.
            if (!TryParsePinIndex(write_portnum, out org_num) || org_num >= pinlists.Count)
            {
                return;
            }
            if (onpu_num < 0 || onpu_num >= onpu_image.Length || player_id < 0 || player_id >= p_lists.Length)
            {
                return;
            }
            // A tile lists at most two users: slot 1 first, then slot 2. A third user is ignored,
            // and a name already in a slot is not written again.
            if (pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[1].text != p_lists[player_ids.IndexOf(id)].NickName)
            {
                //1は利用者１人目以下略
                if (pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[1].text == "")
                {
                    pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[1].text = p_lists[player_ids.IndexOf(id)].NickName;
                    pinlists[org_num].GetComponentsInChildren<Image>()[2].sprite = onpu_image[onpu_num].sprite;
                }
                else
                {
                    if ((pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[2].text != p_lists[player_ids.IndexOf(id)].NickName) &&
                        (pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[2].text == ""))
                    {
                        pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[2].text = p_lists[player_ids.IndexOf(id)].NickName;
                        pinlists[org_num].GetComponentsInChildren<Image>()[3].sprite = onpu_image[onpu_num].sprite;
                    }
                }
            }
        }
    }

    //自分が仕様可能なポートナンバーをShowするように依頼
    [PunRPC]
    public void PunRPC_ReceiveUseOnpuImage(int id, string write_portnum, int onpu_num, string nickname)
    {
        // Same checks as PunRPC_ReceiveUsePortName, except that an empty pin string fails parsing
        // and returns early.
        PhotonPlayer[] p_lists = PhotonNetwork.playerList;
        int player_id = player_ids.IndexOf(id);
        int org_num;
        if (!TryParsePinIndex(write_portnum, out org_num) || org_num >= pinlists.Count)
        {
            return;
        }
        if (onpu_num < 0 || onpu_num >= onpu_image.Length || player_id < 0 || player_id >= p_lists.Length)
        {
            return;
        }

        // First updates the sender's note icon on every tile where its nickname already sits, in
        // either slot.
        foreach (GameObject pin in pinlists)
        {
            if (pin.GetComponentsInChildren<TextMeshProUGUI>()[1].text != "")
            {
                if (pin.GetComponentsInChildren<TextMeshProUGUI>()[1].text == nickname)
                {
                    pin.GetComponentsInChildren<Image>()[2].sprite = onpu_image[onpu_num].sprite;
                }
                else
                {
                    if (pin.GetComponentsInChildren<TextMeshProUGUI>()[2].text != "")
                    {
                        //名前が一致したら画像をその人仕様のに変更する
                        if (pin.GetComponentsInChildren<TextMeshProUGUI>()[2].text == nickname)
                        {
                            pin.GetComponentsInChildren<Image>()[3].sprite = onpu_image[onpu_num].sprite;
                        }
                    }
                }
            }
        }

        //自分が仕様可能なポートナンバーをShowするように依頼
        if (pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[1].text != p_lists[player_ids.IndexOf(id)].NickName)
        {
            //1は利用者１人目以下略
            if (pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[1].text == "")
            {
                pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[1].text = p_lists[player_ids.IndexOf(id)].NickName;
                pinlists[org_num].GetComponentsInChildren<Image>()[2].sprite = onpu_image[onpu_num].sprite;
            }
            else
            {
                if ((pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[2].text != p_lists[player_ids.IndexOf(id)].NickName) &&
                    (pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[2].text == ""))
                {
                    pinlists[org_num].GetComponentsInChildren<TextMeshProUGUI>()[2].text = p_lists[player_ids.IndexOf(id)].NickName;
                    pinlists[org_num].GetComponentsInChildren<Image>()[3].sprite = onpu_image[onpu_num].sprite;
                }
            }
        }

    }

    //メッセージ受け取り
    [PunRPC]
    public void PunRPC_WriteMessages(string number, string time, string name, string pin)
    {
        // Runs on every client; a pin that does not parse to indices 0..7, or a time that is not a
        // number, drops the message.
        Debug.Log(pin);

        int pin_index;
        if (!TryParsePinIndex(pin, out pin_index))
        {
            return;
        }
        float time_value;
        if (time == null || !float.TryParse(time, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out time_value))
        {
            return;
        }

        // The incoming number is ignored. A time of "0" sends code 9 without a time, e.g. "9:4\n";
        // any other time sends code 8 with it, e.g. "8:4:500\n".
        if(time=="0")
        {
            write_num = "9";
            number = "9";
            WriteMessage = number + brank + pin + next;
        }
        else
        {
            write_num = "8";
            number = "8";
            WriteMessage = number + brank + pin + brank + time + next;
        }

        // Only the master drives the serial port, colours the lamp and starts its cooldown for the
        // press length.
        if (PhotonNetwork.isMasterClient)
        {
            //シリアルに送る
            SerialManager.Write(WriteMessage);

            //押したボタンの色に変更する, offset分差分がある
            LampImage_Btn.color = colors[int.Parse(pin) - pin_startindex];
            StartCoroutine(Delay_Button(float.Parse(time)));
        }

        //誰が送信したかわかるように
        WhoIsSendMessage(name, pin,time);

        // Every client flashes the pressed pin's tile for the press length in milliseconds.
        SaveCorutine(float.Parse(time),pin);
    }

    //ピン番号を文字列から配列の添字に変換する
    private bool TryParsePinIndex(string pin, out int index)
    {
        // NumberStyles.None rejects signs, spaces and decimals. "5" gives index 3 and returns
        // true; "10" gives 8 and "1" gives -1, both false.
        index = -1;
        int num;
        if (pin == null || !int.TryParse(pin, NumberStyles.None, CultureInfo.InvariantCulture, out num))
        {
            return false;
        }
        index = num - pin_startindex;
        return index >= 0 && index < pin_count - pin_startindex;
    }

    //ログリストへ表示
    private void WhoIsSendMessage(string name, string pin,string time)
    {
        //変数の初期化
        if (loglists == null)
        {
            // The list is created on the first message, so ResetLogList has nothing to clear
            // before that.
            loglists = new List<GameObject>();
        }

        GameObject obj = Instantiate (loglist_prefab);

        // Left-aligned padding: the name to 8 characters, the note label to 2 and the time to 4,
        // so rows line up in a monospaced font.
        string after_name = string.Format("{0,-8}", name);
        string after_pin = string.Format("{0,-2}", labelset[int.Parse(pin) - pin_startindex]);
        string after_time = string.Format("{0,-4}", time);

        obj.GetComponentInChildren<TextMeshProUGUI>().text = after_name + "  " + after_pin + "  " + after_time;
        obj.GetComponent<Image>().color = colors[int.Parse(pin) - pin_startindex];

		obj.transform.SetParent(loglist_content.transform, false);

        //List<GameObject>最後尾に追加
        loglists.Add(obj);

        //レイアウトを更新して最下部へスクロール
        contentsizefitter.SetLayoutVertical();
        // The layout is rebuilt before scrolling, so a position of 0 reaches the newly added
        // bottom row.
        scrollrect.verticalNormalizedPosition = 0f;

        Debug.Log("SendPersonName : " + name);
        Debug.Log("SendMessage : " + WriteMessage);

    }

    public void ResetLogList()
    {
        if (loglists != null)
        {
            foreach (GameObject items in loglists)
            {
                // Only rows made by WhoIsSendMessage are destroyed; the list is then replaced.
                Destroy(items);
            }
            loglists = new List<GameObject>();
        }
    }

    [PunRPC]
    public void PunRPC_ReturnUsePortName()
    {
        // Each client answers with its own ID, chosen pin and note index, so every client's tiles
        // show all players.
        m_photonView.RPC("PunRPC_ReceiveUsePortName", PhotonTargets.All, PhotonNetwork.player.ID, write_pin, select_onpu);
    }

    public void SetTimes(int num)
    {
        try
        {
            // num is a step added to the tempo; Start passes 0 only to publish and broadcast the
            // current value.
            tenpo += num;
            tenpo_tmp.text = tenpo.ToString("F0");

            // Storing the tempo in the room properties lets a client that runs Start later read
            // it.
            ExitGames.Client.Photon.Hashtable prop = PhotonNetwork.room.CustomProperties;
            prop["Tenpo_Value"] = (int)tenpo;
            PhotonNetwork.room.SetCustomProperties(prop);
        }
        finally
        {
            // Milliseconds in a whole note at this tempo: at 30 BPM, 60/30 × 4 × 1000 = 8000, so
            // the labels read 8000, 4000, 2000 and so on, and select_onpu 2 gives write_time
            // "2000".
            float onpu = (60 / (tenpo)) * 4 * 1000;
            for (int i = 0; i < onpu_tmp.Length; i++)
            {
                onpu_tmp[i].text = (onpu / (Mathf.Pow(2, i))).ToString("F0");
            }

            write_time = (onpu / (Mathf.Pow(2, select_onpu))).ToString("F0");
            // Sends the tempo to all clients, this one included, so every client restarts its
            // metronome from the same message.
            m_photonView.RPC("PunRPC_ReturnSetTime", PhotonTargets.All, tenpo, PhotonNetwork.ServerTimestamp);
        }
    }

    [PunRPC]
    public void PunRPC_ReturnSetTime(float set_tenpo, int server_timestanp, PhotonMessageInfo info)
    {
        try
        {
            // The finally block recomputes the note lengths and restarts the metronome even if the
            // label update throws.
            tenpo = set_tenpo;
            tenpo_tmp.text = set_tenpo.ToString("F0");
        }
        finally
        {
            float onpu = (60 / (tenpo)) * 4 * 1000;
            for (int i = 0; i < onpu_tmp.Length; i++)
            {
                onpu_tmp[i].text = (onpu / (Mathf.Pow(2, i))).ToString("F0");
            }

            write_time = (onpu / (Mathf.Pow(2, select_onpu))).ToString("F0");

            // Stopping the previous starter prevents two beat loops from running after quick tempo
            // changes.
            if (metronome_manager != null)
            {
                StopCoroutine(metronome_manager);
            }
            // MetronomeManager times its start from info.timestamp; server_timestanp is not used
            // there.
            metronome_manager = MetronomeManager(server_timestanp, info);
            StartCoroutine(metronome_manager);
        }
    }

    public void ChangeOnpuButton(int num)
    {
        // The chosen note turns yellow and all others white; num must be a valid index into
        // onpu_image and onpu_tmp.
        for (int i = 0; i < onpu_image.Length; i++)
        {
            if (i != num)
            {
                onpu_image[i].color = new Color(1, 1, 1);
                onpu_tmp[i].color = new Color(1, 1, 1);
            }
            else
            {
                onpu_image[i].color = new Color(1, 1, 0);
                onpu_tmp[i].color = new Color(1, 1, 0);
            }
        }

        button_image_onpu.sprite = onpu_image[num].sprite;

        // Uses the same whole-note formula as SetTimes, so write_time matches the label, e.g. 30
        // BPM and num 3 give 1000.
        float onpu = (60 / (tenpo)) * 4 * 1000;
        onpu_tmp[num].text = (onpu / (Mathf.Pow(2, num))).ToString("F0");
        select_onpu = num;
        write_time = (onpu / (Mathf.Pow(2, select_onpu))).ToString("F0");
        // Broadcasts the new note so the other clients update this player's icon on the tiles.
        m_photonView.RPC("PunRPC_ReceiveUseOnpuImage", PhotonTargets.All, PhotonNetwork.player.ID, write_pin, select_onpu, PhotonNetwork.player.NickName);
    }

    public void Click_Button()
    {
        // Blocks further hover clicks until Delay_Button finishes.
        vibe_on = true;

        time = 0;
        button_cover.fillAmount = time / dwell_time;
        // Sent to all clients, this one included; each builds its line and log row in
        // PunRPC_WriteMessages.
        m_photonView.RPC("PunRPC_WriteMessages", PhotonTargets.All,write_num, write_time,PhotonNetwork.player.NickName,write_pin);
        // The local cooldown lasts the press length, e.g. write_time "2000" gives 2 seconds.
        StartCoroutine(Delay_Button(float.Parse(write_time)));
    }

    //灰色画像を出してクールタイムを作る
    IEnumerator Delay_Button(float wait_times)
    {
        // Both branches clear the mask overlays for the duration of the press.
        if (modeselect == 0)
        {
            LampImage_Mask_1.color = Mask_OffColor;
            LampImage_Mask_2.color = Mask_OffColor;
        }
        else
        {
            LampImage_Mask_1.color = Mask_OffColor;
            LampImage_Mask_2.color = Mask_OffColor;
        }

        // wait_times is in milliseconds, so it is divided by 1000 for WaitForSeconds.
        yield return new WaitForSeconds(wait_times / 1000);

        // Restores the masks and re-enables hover input once the press time has passed.
        ChangeLampColor();

        vibe_on = false;
    }

    //灰色画像を消して表示
    void ChangeLampColor()
    {
        // Both branches apply Mask_OnColor to both mask images, whatever the mode.
        if (modeselect == 0)
        {
            LampImage_Mask_1.color = Mask_OnColor;
            LampImage_Mask_2.color = Mask_OnColor;
        }
        else
        {
            LampImage_Mask_1.color = Mask_OnColor;
            LampImage_Mask_2.color = Mask_OnColor;
        }
    }

    //pinボタンの明滅関係
    IEnumerator Delay_PinButton(float wait_times, string pin)
    {
        // pin has already passed TryParsePinIndex in PunRPC_WriteMessages, so the index below
        // falls in 0..7.
        Debug.Log("PinButton_HighLight : " + (int.Parse(pin) - pin_startindex).ToString());
        if (!on)
        {
            float time = 0;
            float limit = 0.3f;

            int select_num = int.Parse(pin) - pin_startindex;

            Color highlight_color = new Color(0.9137254902f, 0.74509803921568627450980392156863f, 0);

            // Child images 0 and 1 are tinted with the highlight colour, and image 4 (the
            // unselected marker) is hidden by zeroing its alpha.
            Image fade_image_0 = pinlists[select_num].GetComponentsInChildren<Image>()[0];
            Color before_fade_0 = colors[select_num];

            Image fade_image_1 = pinlists[select_num].GetComponentsInChildren<Image>()[1];
            Color before_fade_1 = new Color(0.3f, 0.3f, 0.3f);

            Image fade_image_2 = pinlists[select_num].GetComponentsInChildren<Image>()[4];
            Color before_fade_2 = new Color(0.196078431f, 0.196078431f, 0.196078431f,0.784313726f);

            fade_image_0.color = highlight_color;
            fade_image_1.color = highlight_color;
            fade_image_2.color = new Color(before_fade_2.r, before_fade_2.g, before_fade_2.b, 0);

            //ハイライトしたあと
            yield return new WaitForSeconds(wait_times / 1000);

            // Linear curves bring each channel back from the highlight colour to the tile's
            // resting colour over limit (0.3 s), after the hold of wait_times milliseconds.
            AnimationCurve ani_0_r = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,highlight_color.r),
                new Keyframe(limit,before_fade_0.r),
            });

            AnimationCurve ani_0_g = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,highlight_color.g),
                new Keyframe(limit,before_fade_0.g),
            });

            AnimationCurve ani_0_b = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,highlight_color.b),
                new Keyframe(limit,before_fade_0.b),
            });

            AnimationCurve ani_1_r = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,highlight_color.r),
                new Keyframe(limit,before_fade_1.r),
            });

            AnimationCurve ani_1_g = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,highlight_color.g),
                new Keyframe(limit,before_fade_1.g),
            });

            AnimationCurve ani_1_b = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,highlight_color.b),
                new Keyframe(limit,before_fade_1.b),
            });

            AnimationCurve ani_2_a = new AnimationCurve(new Keyframe[]{
                new Keyframe(0,0),
                new Keyframe(limit,before_fade_2.a),
            });

            // Advances by frame time and breaks once the curves reach their end.
            while (true)
            {
                time += Time.deltaTime;

                fade_image_0.color = new Color(ani_0_r.Evaluate(time), ani_0_g.Evaluate(time), ani_0_b.Evaluate(time));
                fade_image_1.color = new Color(ani_1_r.Evaluate(time), ani_1_g.Evaluate(time), ani_1_b.Evaluate(time));
                fade_image_2.color = new Color(before_fade_2.r, before_fade_2.g, before_fade_2.b, ani_2_a.Evaluate(time));

                if (time >= limit)
                {
                    break;
                }

                yield return null;
            }

            // Snapping to the exact resting colours removes any leftover from the last curve
            // sample.
            fade_image_0.color = before_fade_0;
            fade_image_1.color = before_fade_1;
            fade_image_2.color = before_fade_2;

            on = false;
        }
    }

    void SaveCorutine(float wait_time, string pin)
    {
        // One slot per pin, e.g. pin "7" uses slot 5. A running flash on the same pin is stopped
        // before the new one starts, so the new flash overwrites any half-faded colour.
        int pin_index = int.Parse(pin) - pin_startindex;
        if (Delay_PinButton_Corutine[pin_index] == null)
        {
            Delay_PinButton_Corutine[pin_index] = Delay_PinButton(wait_time, pin);
        }
        else
        {
            StopCoroutine(Delay_PinButton_Corutine[pin_index]);
            Delay_PinButton_Corutine[pin_index] = Delay_PinButton(wait_time, pin);
        }
        StartCoroutine(Delay_PinButton_Corutine[pin_index]);
    }

    //毎拍のメトロノーム
    IEnumerator MetronomeManager(int time_stanp, PhotonMessageInfo info)
    {
        // Stops the old beat loop before waiting, so two loops never overlap.
        if (metronome_corutine != null)
        {
            StopCoroutine(metronome_corutine);
        }

        // Waits one second minus the time since the RPC was sent, so clients start the beat
        // together, e.g. a 0.12 s lag gives a 0.88 s wait.
        yield return new WaitForSeconds(1 - Mathf.Abs((float)(PhotonNetwork.time - info.timestamp)));

        //Coroutine代入をする
        metronome_corutine = MetronomeCorutine();
        // Keeping the reference lets the next tempo change stop this loop.
        yield return StartCoroutine(metronome_corutine);
    }

    IEnumerator MetronomeCorutine()
    {
        //テンポを取得
        float limit = 60 / (tenpo);

        Color highlight_color = new Color(0.9137254902f, 0.74509803921568627450980392156863f, 0);
        Color black_color = new Color(0, 0, 0);

        // Each beat fades the metronome image from the highlight colour to black over one beat.
        AnimationCurve ani_0_r = new AnimationCurve(new Keyframe[]{
            new Keyframe(0,highlight_color.r),
            new Keyframe(limit,black_color.r),
        });

        AnimationCurve ani_0_g = new AnimationCurve(new Keyframe[]{
            new Keyframe(0,highlight_color.g),
            new Keyframe(limit,black_color.g),
        });

        AnimationCurve ani_0_b = new AnimationCurve(new Keyframe[]{
            new Keyframe(0,highlight_color.b),
            new Keyframe(limit,black_color.b),
        });

        bool next_beat = true;

        // Runs until it is stopped; each beat resets the timer to 0, so any frame time past limit
        // is dropped.
        while (true)
        {
            //メトロノーム
            if (next_beat)
            {
                next_beat = false;

                float time = 0;

                while (true)
                {
                    time += Time.deltaTime;

                    metroimage.color = new Color(ani_0_r.Evaluate(time), ani_0_g.Evaluate(time), ani_0_b.Evaluate(time));

                    if (time >= limit)
                    {
                        time = 0;
                        next_beat = true;
                        break;
                    }

                    yield return null;
                }
            }
        }
    }
}
