/*
 * Drives a preset settings panel with three jobs. It picks the preset count and the active named
 * preset through the session object (GroupSessionLocal when Local_Preset_Flag is set,
 * OnlinePortPanelStates otherwise). It lists the preset slots as buttons that can be swapped up
 * and down and renamed. It slides between neighbouring presets with an animation. Slot names come
 * from an XMLManager coroutine whose last yielded value is the name list, and the panels are
 * rebuilt from that list after every change. Swaps are only recorded in copy_process_list until
 * the complete button writes them out as XML copy exchanges, and cancel or dispose reloads from
 * storage. Start must finish loading the names before any Init_ method runs, because those methods
 * index into preset_name_list.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BayatGames.SaveGameFree;
using WeltalixClass;
public class Preset_Setting_Manager : MonoBehaviour
{

    //----共通クラス群
    class Original_Dim
    {
        /// <summary>
        /// Holds one slot button: name is the index-prefixed string built in
        /// CreatePresetPanel_Objects, and obj is the instantiated panel that gets destroyed on the
        /// next rebuild.
        /// </summary>
        public string name { get; set; }
        public GameObject obj { get; set; }
        public Original_Dim(string name,GameObject obj)
        {
            this.name = name;
            this.obj = obj;
        }
    }

    /// <summary>
    /// One pending swap between two zero-based sibling positions, stored in the order the swaps
    /// were made so they can be replayed or written out in that same order.
    /// </summary>
    class Copy_Process
    {
        public int copy_base { get; set; }
        public int copy_target { get; set; }
        public Copy_Process(int copy_base,int copy_target)
        {
            this.copy_base = copy_base;
            this.copy_target = copy_target;
        }
    }

    //--------
    const string PRESET_NUMBER = "preset_number";
    /// <summary>
    /// Save key for the online preset slot, used in place of PRESET_NUMBER whenever
    /// Local_Preset_Flag is false.
    /// </summary>
    const string PRESET_NUMBER_ONLINE = "preset_number_online";
    const string PRESET_MOVE_ENABLE = "preset_move_enable";
    [SerializeField] bool Local_Preset_Flag;
    [SerializeField] AudioSource Option_SE_audiosource;
    [SerializeField] GameObject Preset_Setting_Panel;
    //プリセットナンバー
    [SerializeField] GameObject preset_number_panel;
    [SerializeField] GameObject preset_change_dialog_panel;
    [SerializeField] GameObject preset_dispose_dialog_panel;
    //プリセットのオブジェクトのデータ
    static int[] cre_x = {1,2,3,2,3,4};
    static int[] cre_y = { 1, 1, 1, 2, 2, 2 };
    //プリセット入れ替え処理
    [SerializeField] GameObject preset_name_panel;
    [SerializeField] GameObject Preset_panels_parent;
    [SerializeField] GameObject preset_panel_obj;
    [SerializeField] Button upper_button;
    [SerializeField] Button downer_button;
    [SerializeField] Button[] escape_buttons;
    [SerializeField] Button excahange_complete_button;
    [SerializeField] Button excahange_cancel_button;

    [SerializeField] GameObject movemanagement_panel;
    [SerializeField] Image preset_movechange_left_image;
    [SerializeField] Image preset_movechange_right_image;
    [SerializeField] GameObject DontTouchPanel;



    //プリセット変更ドロップダウン系
    static List<string> preset_number_list;
    /// <summary>
    /// These fields are static, so every instance of this component shares the same lists and
    /// dictionary.
    /// </summary>
    static List<string> preset_name_list;
    static Dictionary<string,Original_Dim> obj_list; 
    static List<Copy_Process> copy_process_list;

    //Inputfield
    [SerializeField] GameObject preset_rename_obj;


    /// <summary>
    /// State of the currently selected slot: copy_base_num is the slot's key position in obj_list,
    /// and it becomes the 1-based slot number (plus one) when renaming.
    /// </summary>
    static string copy_base_name;
    static string cory_target_name;
    static int copy_base_num;
    static int copy_target_num;

    /// <summary>
    /// Preset count chosen with the number arrows, held here while the confirm dialog is open.
    /// </summary>
    static int create_panel_num;

    static Button copy_base_btn;
    static Button copy_target_btn;
    //プリセットプロパティ系

    TextMeshProUGUI preset_number_panel_tmp;
    TextMeshProUGUI preset_name_panel_tmp;

    //--------------------

    //ReName用
    GameObject preset_rename_inputfield_panel_obj;
    TMP_InputField preset_rename_inputfield;

    //選択してるボタンを逐一格納する
    Button old_select_btn;

    /// <summary>
    /// Toggle that hides or shows the covers over the left and right move buttons, and is persisted
    /// under PRESET_MOVE_ENABLE.
    /// </summary>
    [SerializeField] Toggle preset_toggle;
    [SerializeField] GameObject presetmoveleft_cover_panel;
    [SerializeField] GameObject presetmoveright_cover_panel;
    TextMeshProUGUI preset_movechange_left_text;
    TextMeshProUGUI preset_movechange_right_text;

    Button preset_move_left_btn;
    Button preset_move_right_btn;


    public void PresetSettingPanel_Open()
    {
        Preset_Setting_Panel.SetActive(true);
        // The rename field is created in Init_PresetRename, so it can still be null if the panel
        // is opened before Start finishes.
        if (preset_rename_inputfield != null)
            preset_rename_inputfield.text = "";
    }

    /// <summary>
    /// Pending, unsaved swaps ask for confirmation through the dispose dialog; with none, the panel
    /// simply closes.
    /// </summary>
    void EscapeButton()
    {
        if (copy_process_list.Count != 0)
        {
            preset_dispose_dialog_panel.SetActive(true);
        }
        else
        {
            Preset_Setting_Panel.SetActive(false);
        }
    }

    //=--------------------------[各ボタンオブジェクトにSEを追加]
    IEnumerator SetOptionSEtoButton()
    {

        // Only buttons that exist and are active at this moment get the click sound; slot panels
        // instantiated later by CreatePresetPanel_Objects don't get it.
        foreach (Button b in Preset_Setting_Panel.GetComponentsInChildren<Button>())
        {
            b.onClick.AddListener(() =>
            {
                Option_SE_audiosource.PlayOneShot(Option_SE_audiosource.clip);
            });
        }

        yield return null;
    }


    //==--------------------------
    // Start is called before the first frame update
    IEnumerator Start()
    {

        // Runs in order: sound hooks, then name loading, then the Init_ methods that depend on
        // preset_name_list.
        yield return StartCoroutine(SetOptionSEtoButton());
        yield return StartCoroutine(FirstLoad_Coroutine());

        Init_PresetComponet();
        Init_Preset_Position();
        Init_PresetRename();

        // The left and right move buttons are only shown and wired in local mode when Photon is
        // not connected, which is why PresetMove_Coroutine can look up GroupSessionLocal alone.
        if (Local_Preset_Flag && !PhotonNetwork.connected)
        {
            preset_movechange_left_image.gameObject.SetActive(true);
            preset_movechange_right_image.gameObject.SetActive(true);
            Init_Preset_MoveChange();
        }
    }

    /// <summary>
    /// Sets the selectable preset counts for the mode, then runs the XMLManager reader and takes
    /// its last yielded value as the name list. Online mode maps createnumber_online through {3,
    /// 5}, so index 0 reads "3", 1 reads "5", and any other index throws.
    /// </summary>
    IEnumerator FirstLoad_Coroutine()
    {
        IEnumerator coroutine;
        if(Local_Preset_Flag)
        {
            preset_number_list = new List<string>(6) { "01", "02", "03", "04", "06", "08" };
            coroutine = XMLManager.NextXML_PreSetNameRead_First(TitleManager.createnumber.ToString(),Local_Preset_Flag);
        }
        else
        {
            preset_number_list = new List<string>(2) { "04", "08" };
            coroutine = XMLManager.NextXML_PreSetNameRead_First(new[] { 3, 5 }[TitleManager.createnumber_online].ToString(),Local_Preset_Flag);
        }
        yield return StartCoroutine(coroutine);
        // The assignment happens before the yield, so preset_name_list is already set when this
        // coroutine resumes a frame later.
        yield return preset_name_list = (List<string>)coroutine.Current;


        foreach(string s in preset_name_list)
        {
            Debug.Log("p:" + s);
        }

    }

    void Init_PresetComponet()
    {

        //指定するとこれを参照
        string preset_Save_Data = SaveGame.Load<string>(PRESET_NUMBER, "1");
        // The saved slot is 1-based and stored under a separate key per mode; "1" is the default
        // when nothing has been saved yet.
        if (!Local_Preset_Flag) preset_Save_Data = SaveGame.Load<string>(PRESET_NUMBER_ONLINE, "1");

        //-----------------------

        preset_number_panel_tmp = preset_number_panel.GetComponentInChildren<TextMeshProUGUI>();
        // Each panel is expected to hold a text element and two buttons: child button 0 steps down
        // and child button 1 steps up.
        preset_name_panel_tmp = preset_name_panel.GetComponentInChildren<TextMeshProUGUI>();

        if(Local_Preset_Flag)
            preset_number_panel_tmp.text = preset_number_list[TitleManager.createnumber];
        else
            preset_number_panel_tmp.text = preset_number_list[TitleManager.createnumber_online];
        // Converts the 1-based saved slot to a list index, so "3" shows preset_name_list[2].
        preset_name_panel_tmp.text = preset_name_list[int.Parse(preset_Save_Data) - 1];

        var number_buttons = preset_number_panel.GetComponentsInChildren<Button>();
        number_buttons[0].onClick.AddListener(() =>
        {
            PresetNumberChange(-1);
        });
        number_buttons[1].onClick.AddListener(() =>
        {
            PresetNumberChange( +1);
        });

        var name_buttons = preset_name_panel.GetComponentsInChildren<Button>();
        name_buttons[0].onClick.AddListener(() =>
        {
            PresetNameChange(-1);
        });
        name_buttons[1].onClick.AddListener(() =>
        {
           PresetNameChange(+1);
        });

        // The change dialog's first button only hands false to the session object, while the
        // second applies the new count and reloads.
        var change_dialog_buttons = preset_change_dialog_panel.GetComponentsInChildren<Button>();
        change_dialog_buttons[0].onClick.AddListener(() =>
        {
            preset_change_dialog_panel.SetActive(false);
            PresetNumberChange_Manage(create_panel_num,false);
        });
        change_dialog_buttons[1].onClick.AddListener(() =>
        {
            preset_change_dialog_panel.SetActive(false);
            PresetNumberChange_Manage(create_panel_num, true);
        });

        var dispose_dialog_buttons = preset_dispose_dialog_panel.GetComponentsInChildren<Button>();
        dispose_dialog_buttons[0].onClick.AddListener(() =>
        {
            preset_dispose_dialog_panel.SetActive(false);
        });
        // Discarding throws away the pending swaps by reloading from storage, then closes both the
        // dialog and the settings panel.
        dispose_dialog_buttons[1].onClick.AddListener(() =>
        {
           StartCoroutine(Exchange_Cancel_Button());
            preset_dispose_dialog_panel.SetActive(false);
            Preset_Setting_Panel.SetActive(false);
        });
    }

    /// <summary>
    /// Moves the preset count index by one and asks for confirmation. Index -1 and index Count are
    /// out of range and ignored; with six local counts the valid range is 0 to 5.
    /// </summary>
    void PresetNumberChange(int add_value)
    {
        int number = TitleManager.createnumber;
        if (!Local_Preset_Flag) number = TitleManager.createnumber_online;
        number += add_value;

        if (number == -1)
            return;

        if (number == preset_number_list.Count)
            return;


        create_panel_num = number;
        preset_change_dialog_panel.SetActive(true);

        //ドロップダウン型作成型切り替え
    }

    /// <summary>
    /// which=true applies num through the session object and then resets and reloads the names;
    /// which=false only hands false to the session object.
    /// </summary>
    void PresetNumberChange_Manage(int num,bool which)
    {


        if(Local_Preset_Flag)
        {
            GroupSessionLocal gsl = FindObjectOfType<GroupSessionLocal>();

            if (which)
            {
                gsl.CreatePanelDropDown_Change(num, which);
                StartCoroutine(PresetNumberChange_Manage_Coroutine(gsl));
            }
            else
                gsl.CreatePanelDropDown_Change(false);
        }
        else
        {
            OnlinePortPanelStates opps = FindObjectOfType<OnlinePortPanelStates>();

            if (which)
            {
                opps .CreatePanelDropDown_Change(num, which);
                StartCoroutine(PresetNumberChange_Manage_Coroutine(opps));
            }
            else
                opps.CreatePanelDropDown_Change(false);
        }
    }

    /// <summary>
    /// After a count change, the saved slot is reset to 1 and the names and panels are rebuilt for
    /// the new count, and the name label shows the first preset.
    /// </summary>
    IEnumerator PresetNumberChange_Manage_Coroutine(GroupSessionLocal gsl)
    {
        //前の選択された値が弄られることを防ぐ①
        if(Local_Preset_Flag)
            SaveGame.Save<int>(PRESET_NUMBER, 1);//最初に初期化
        else
            SaveGame.Save<int>(PRESET_NUMBER_ONLINE, 1);//最初に初期化
        // Waits one frame before reloading, so the session object's count change has been
        // processed first.
        yield return null;

        // Yielding the IEnumerator directly runs FirstLoad_Coroutine nested inside this coroutine
        // and waits for it to finish.
        yield return FirstLoad_Coroutine();
        yield return StartCoroutine(CreatePresetPanel_Objects(preset_name_list));
        preset_number_panel_tmp.text = preset_number_list[TitleManager.createnumber];

        if(!Local_Preset_Flag)
        {
            preset_number_panel_tmp.text = preset_number_list[TitleManager.createnumber_online];
        }
        preset_name_panel_tmp.text = preset_name_list[0];
    }

    /// <summary>
    /// Same reset and reload as the GroupSessionLocal overload, for the online session object.
    /// </summary>
    IEnumerator PresetNumberChange_Manage_Coroutine(OnlinePortPanelStates opps)
    {
        //前の選択された値が弄られることを防ぐ①
        if (Local_Preset_Flag)
            SaveGame.Save<int>(PRESET_NUMBER, 1);//最初に初期化
        else
            SaveGame.Save<int>(PRESET_NUMBER_ONLINE, 1);//最初に初期化
        yield return null;

        yield return FirstLoad_Coroutine();
        yield return StartCoroutine(CreatePresetPanel_Objects(preset_name_list));
        if (Local_Preset_Flag) preset_number_panel_tmp.text = preset_number_list[TitleManager.createnumber];

        if (!Local_Preset_Flag)
        {
            preset_number_panel_tmp.text = preset_number_list[TitleManager.createnumber_online];
        }
        preset_name_panel_tmp.text = preset_name_list[0];
    }


    /// <summary>
    /// Steps the active named preset. The 1-based slot stays within 1 to 10, so results of 0 and 11
    /// are ignored. The saved value is reset to 1 before the dropdown is changed.
    /// </summary>
    void PresetNameChange(int add_value)
    {
        int number = int.Parse(SaveGame.Load<string>(PRESET_NUMBER, "1"));
        if (!Local_Preset_Flag) number = int.Parse(SaveGame.Load<string>(PRESET_NUMBER_ONLINE, "1"));
        number += add_value;

        if (number == 0)
            return;

        if (number == 11)
            return;


        //前の選択された値が弄られることを防ぐ①
        if (Local_Preset_Flag)
            SaveGame.Save<int>(PRESET_NUMBER, 1);//最初に初期化
        else
            SaveGame.Save<int>(PRESET_NUMBER_ONLINE, 1);//最初に初期化

        // Passes the new slot as a zero-based dropdown index, so slot 4 sets value 3.
        StartCoroutine( preset_dropdown_name_change_cor(number - 1));
    }

    /// <summary>
    /// Setting the dropdown value fires the session object's own change handling; the label is
    /// updated one frame later from the cached name list.
    /// </summary>
    IEnumerator preset_dropdown_name_change_cor(int num)
    {
        if (Local_Preset_Flag)
            FindObjectOfType<GroupSessionLocal>().preset_dropdown.value = num;
        else
            FindObjectOfType<OnlinePortPanelStates>().preset_dropdown.value = num;
        yield return null;
        //リネームの切り替え
        preset_name_panel_tmp.text = preset_name_list[num];
    }
    //プリセットのポジションの切り替え処理

    void Init_Preset_Position()
    {

        //I want to cache the list.
        copy_process_list = new List<Copy_Process>();
        // Both collections start empty here, so EscapeButton and the first rebuild never see null.
        obj_list = new Dictionary<string, Original_Dim>();

        //---------------
        //新しいプリセット処理

        upper_button.onClick.AddListener(() =>
        {
            UpperButton();
        });
        downer_button.onClick.AddListener(() =>
        {
            DownerButton();
        });

        excahange_complete_button.onClick.AddListener(() =>
        {
            StartCoroutine(Exchange_Play_Button());
        });
        excahange_cancel_button.onClick.AddListener(() =>
        {
            StartCoroutine(Exchange_Cancel_Button());
        });

        foreach(Button b in escape_buttons)
        {
           b.onClick.AddListener(() =>
            {
                EscapeButton();
            });
        }

        // Complete and cancel stay hidden until a swap has been recorded.
        excahange_complete_button.gameObject.SetActive(false);
        excahange_cancel_button.gameObject.SetActive(false);

        // Builds the slot buttons from the names loaded in Start without waiting for it to finish.
        StartCoroutine(CreatePresetPanel_Objects(preset_name_list));



    }

    /// <summary>
    /// Moves the selected slot up one place; the top position, index 0, can't move further up.
    /// </summary>
    void UpperButton()
    {
        // The position comes from the current sibling order of the slot buttons, not from
        // copy_base_num.
        int select_num = Preset_panels_parent.GetComponentsInChildren<Button>().ToList().IndexOf(old_select_btn);

        Debug.Log(select_num);

        if (select_num == 0)
            return;

        copy_target_num = copy_base_num - 1;

        StartCoroutine(Looking_Exchange(-1));
    }

    void DownerButton()
    {
        int select_num = Preset_panels_parent.GetComponentsInChildren<Button>().ToList().IndexOf(old_select_btn);

        Debug.Log(select_num);

        // The last position is taken to be index 9, which matches ten slot panels.
        if (select_num == 9)//becareful
        
            return;
        

        // copy_target_num is only a bookkeeping value; the actual swap uses sibling positions
        // inside Looking_Exchange.
        copy_target_num = copy_base_num + 1;
        StartCoroutine(Looking_Exchange(+1));
        
    }


    //実際の操作　買えるのアニメーションを挟む
    IEnumerator Looking_Exchange(int add_value)
    {
        //見た目的にはただの入れ替え
        excahange_complete_button.gameObject.SetActive(true);
        // Shows complete and cancel, and locks the arrows for one frame while the two buttons
        // trade sibling indices.
        excahange_cancel_button.gameObject.SetActive(true);

        upper_button.interactable = false;
        downer_button.interactable = false;
        // Example: with the selection at position 4 and add_value -1, the buttons at positions 4
        // and 3 trade places and Copy_Process(4, 3) is recorded.
        var btn_list = Preset_panels_parent.GetComponentsInChildren<Button>().ToList();
        int c_b_n = btn_list.IndexOf(old_select_btn);
        int c_t_n = c_b_n + add_value;
        Button t_btn = btn_list[c_t_n];
        // The target button is fetched before any sibling index changes, because the list is a
        // snapshot and the second SetSiblingIndex needs the original neighbour.
        btn_list[c_b_n].gameObject.transform.SetSiblingIndex(c_t_n);
        t_btn.gameObject.transform.SetSiblingIndex(c_b_n);
        Debug.Log("exchange:" + c_b_n.ToString() + "_" + c_t_n.ToString());

        yield return null;
        upper_button.interactable = true;
        downer_button.interactable = true;
        //入れ替えたらリストに追加する
        copy_process_list.Add(new Copy_Process(c_b_n,c_t_n));
        // Re-reads the order after the swap, then clicks the moved button again so it stays
        // highlighted and selected.
        yield return btn_list =Preset_panels_parent.GetComponentsInChildren<Button>().ToList();
        Repeat_Button_Focus(old_select_btn);
    }

    /// <summary>
    /// After a rename rebuilds the panels in stored order, replays every pending swap on the fresh
    /// buttons, so the unsaved order shown before the rename comes back.
    /// </summary>
    IEnumerator Looking_Exchange_ReName()
    {
        excahange_complete_button.gameObject.SetActive(false);
        excahange_cancel_button.gameObject.SetActive(false);
        upper_button.interactable = false;
        downer_button.interactable = false;
        var btn_list = Preset_panels_parent.GetComponentsInChildren<Button>().ToList();

        // The button to refocus is taken from the fresh list at copy_base_num before the swaps are
        // replayed, so it is the renamed slot.
        Button c_b_b = btn_list[copy_base_num];

        foreach(Copy_Process cp in copy_process_list)
        {
            // The list is re-read before each swap because every swap changes the sibling order
            // that the next swap's indices refer to.
            btn_list = Preset_panels_parent.GetComponentsInChildren<Button>().ToList();
            yield return btn_list;
            Button btn_1 = btn_list[cp.copy_target];
            btn_list[cp.copy_base].gameObject.transform.SetSiblingIndex(cp.copy_target);
            btn_1.gameObject.transform.SetSiblingIndex(cp.copy_base);
        }

        yield return null;
        Repeat_Button_Focus(c_b_b);
        upper_button.interactable = true;
        downer_button.interactable = true;
        // Complete and cancel come back only if swaps are still pending.
        if (copy_process_list.Count >0)
        {
            excahange_complete_button.gameObject.SetActive(true);
            excahange_cancel_button.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Drops all pending swaps and rebuilds the panels from the stored names, which undoes any
    /// reordering that was only visual.
    /// </summary>
    IEnumerator Exchange_Cancel_Button()
    {

        //リストを空にしてから
        copy_process_list = new List<Copy_Process>();
        //全部1に戻して
        upper_button.interactable = false;
        downer_button.interactable = false;
        excahange_complete_button.gameObject.SetActive(false);
        excahange_cancel_button.gameObject.SetActive(false);
        preset_rename_inputfield.text = "";
        yield return StartCoroutine(FirstLoad_Coroutine());
        yield return StartCoroutine(CreatePresetPanel_Objects(preset_name_list));
    }


    /// <summary>
    /// Hides the controls and clears the rename field, then writes the pending swaps and reloads.
    /// </summary>
    IEnumerator Exchange_Play_Button()
    {
        //全部1に戻して
        upper_button.interactable = false;
        downer_button.interactable = false;
        excahange_complete_button.gameObject.SetActive(false);
        excahange_cancel_button.gameObject.SetActive(false);
        preset_rename_inputfield.text = "";

        yield return StartCoroutine(WaitCopyExchange());
       
    }

    /// <summary>
    /// Writes each swap to storage, reloads the names, rebuilds the panels, refreshes the session
    /// object's preset sample, and only then clears the pending list.
    /// </summary>
    IEnumerator WaitCopyExchange()
    {
        //ファイルの入れ替え処理
        yield return StartCoroutine(Preset_Setting_Panel_Exchange());
        //リストを同期する
        yield return StartCoroutine(FirstLoad_Coroutine());
        // The rebuild comes after the writes so the panels show the new stored order.
        yield return StartCoroutine(CreatePresetPanel_Objects(preset_name_list));
        //フォーカスも入れ替えをする

        if(Local_Preset_Flag)
        {
            GroupSessionLocal gsl = FindObjectOfType<GroupSessionLocal>();
            yield return StartCoroutine(gsl.PresetSample_Reload());
        }
        else
        {
            OnlinePortPanelStates opps = FindObjectOfType<OnlinePortPanelStates>();
            yield return StartCoroutine(opps.PresetSample_Reload());
        }
        //最終的にリストを形骸化させる
        copy_process_list = new List<Copy_Process>();
    }

    /// <summary>
    /// Invoking onClick reruns panel_onclick, which updates the selection state; the colour is then
    /// set to the same highlight that panel_onclick uses.
    /// </summary>
    void Repeat_Button_Focus(Button btn)
    {
        btn.onClick.Invoke();
        btn.gameObject.GetComponent<Image>().color = new Color(1, 0.42745098f, 0.5921569f);
    }


    //押された時のデータ
    void panel_onclick(string number, string name,Button btn)
    {
        // Selecting a slot copies its name into the rename field, restores white on the previous
        // button, highlights this one, and turns on the up and down arrows.
        copy_base_name = name;
        // number is the key given at build time, so its position among the insertion-ordered keys
        // is the slot's position when the panels were built, even after later visual swaps.
        copy_base_num = obj_list.Keys.ToList().IndexOf(number);
        //ボタンを切り替える処理
        preset_rename_inputfield.text = copy_base_name;
        Debug.Log(copy_base_num );
        if (old_select_btn != null) old_select_btn.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 1f);
        old_select_btn = btn;
        btn.gameObject.GetComponent<Image>().color = new Color(1, 0.42745098f, 0.5921569f);

        if (!upper_button.interactable)
        {
            upper_button.interactable = true;
            downer_button.interactable = true;
        }


    }





    /// <summary>
    /// Rebuilds every slot button from a name list, loading the list first if null is passed. Old
    /// panels are destroyed one per frame and the new ones are instantiated one per frame, in list
    /// order.
    /// </summary>
    IEnumerator CreatePresetPanel_Objects(List<string> preset_name_string)
    {
        // A null list is replaced by the reader's result, using the same count mapping as
        // FirstLoad_Coroutine.
        if(preset_name_string == null)
        {
            preset_name_string = new List<string>();
            IEnumerator coroutine;
            if (Local_Preset_Flag)
                coroutine = XMLManager.NextXML_PreSetNameRead_First(TitleManager.createnumber.ToString(), Local_Preset_Flag);
            else
                coroutine = XMLManager.NextXML_PreSetNameRead_First(new[] { 3, 5 }[TitleManager.createnumber_online].ToString(), Local_Preset_Flag);
            yield return StartCoroutine(coroutine);
            yield return preset_name_string = (List<string>)coroutine.Current;
            yield return null;
        }

        // Works on a copy so the index prefixes below don't change the caller's list, such as
        // preset_name_list.
        preset_name_string = preset_name_string.ToList();
        int len = preset_name_string.Count();

        //前と的の分離用データ
        string split_Datas = "$SPLIT$";
        // Prefixes each name with its index and the separator, so that names that are the same
        // still become different strings: "A" at index 2 becomes "2$SPLIT$A".
        for (int i = 0; i < len; i++)
        {
            preset_name_string[i] = i.ToString() + split_Datas + preset_name_string[i];
        }
        //-------------------


        foreach (Original_Dim odc in obj_list.Values)
        {
            // Destroying waits one frame per panel, so the old buttons are gone before new ones
            // are added under the same parent.
            Destroy(odc.obj);
            yield return null;
        }

        yield return null;
        // A new dictionary replaces the old one, so keys from the previous build can't collide in
        // Add.
        yield return obj_list = new Dictionary<string, Original_Dim>();
        Debug.Log("obj_list.Keys.Count() : " + obj_list.Keys.Count());

        int pbi = 0;
        foreach (string pns in preset_name_string)
        {
            GameObject cpo = Instantiate(preset_panel_obj);
            // false keeps the prefab's local layout values instead of keeping its world position
            // under the new parent.
            cpo.transform.SetParent(Preset_panels_parent.transform, false);
            //データを0～12rまで数える
            string obj_list_key = preset_name_string.IndexOf(pns).ToString();
            // The cut skips one prefix character plus the separator, which matches indices 0 to 9.
            // For example, "3$SPLIT$Foo" has length 11 and 11 - 8 = 3, so the name is "Foo".
            int taketlen = pns.Length - (1 + split_Datas.Length);
            string preset_name = pns.Substring(1 + split_Datas.Length,taketlen);


            Button btn = cpo.GetComponent<Button>();

            btn.onClick.AddListener(() =>
            {
                panel_onclick(obj_list_key, preset_name, btn);
            });
            cpo.GetComponentInChildren<TextMeshProUGUI>().text = preset_name;

            // The key is the prefixed entry's position in the list, so keys run "0", "1" and so on
            // in insertion order, and panel_onclick relies on that order.
            obj_list.Add(obj_list_key,new Original_Dim(pns,cpo));

            Debug.Log("ps:" + pns);

            yield return null;
            pbi++;
        }

        // The arrows stay locked until a slot is clicked again, because the old selected button
        // has been destroyed.
        upper_button.interactable = false;
        downer_button.interactable = false;

    }
    //パネルを押すたびに入れ替えを行う
    IEnumerator Preset_Setting_Panel_Exchange()
    {
        //リストが0ならfunctionを丸投げして終了
        foreach (Copy_Process cp in copy_process_list)
        {

            // Runs the recorded swaps in order through XMLManager, converting zero-based positions
            // to 1-based slot numbers: Copy_Process(4, 3) becomes slots "5" and "4".
            Debug.Log("data: " + cp.copy_base.ToString() + ":" + cp.copy_target.ToString());

            IEnumerator coroutine = XMLManager.XML_Copy_Exchange((cp.copy_base + 1).ToString(), (cp.copy_target + 1).ToString(), Local_Preset_Flag);
            yield return StartCoroutine(coroutine);
            // The result is the last value the exchange coroutine yielded, and it is only logged.
            string result = (string)coroutine.Current;
            yield return result;

            Debug.Log("result:" + result);
        }

        yield return null;

    }

    //==PresetReName===--------------------------

    void Init_PresetRename()
    {
        // The panel is the first Image found under preset_rename_obj, searching from the object
        // itself, and both the input field and the confirm button are looked up beneath it.
        preset_rename_inputfield_panel_obj = preset_rename_obj.GetComponentInChildren<Image>().gameObject;

        preset_rename_inputfield = preset_rename_inputfield_panel_obj.GetComponentInChildren<TMP_InputField>();
        preset_rename_inputfield_panel_obj.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            PreSetReNameChange();
        });
    }

    /// <summary>
    /// Shows the rename field filled with the selected slot's current name.
    /// </summary>
    public void PreSetReNamePanel()
    {
        preset_rename_inputfield_panel_obj.SetActive(true);
        preset_rename_inputfield.text = copy_base_name;
    }

    public void PreSetReNameChange()
    {
        // An empty name is ignored, and the stored name stays unchanged.
        if(preset_rename_inputfield.text == "")
        {
            return;
        }


        StartCoroutine(preset_dropdownname_cor());

    }

    /// <summary>
    /// Renames slot copy_base_num + 1 through the session object, reloads names and panels,
    /// refreshes the preset sample, then replays pending swaps on the new panels.
    /// </summary>
    IEnumerator preset_dropdownname_cor()
    {
        if (Local_Preset_Flag)
        {
            GroupSessionLocal gsl = FindObjectOfType<GroupSessionLocal>();

            Debug.Log("copy_base_num" + copy_base_num);
            yield return StartCoroutine(gsl.preset_dropdownname_cor((copy_base_num + 1).ToString(), preset_rename_inputfield.text));
            yield return FirstLoad_Coroutine();
            yield return StartCoroutine(CreatePresetPanel_Objects(preset_name_list));
            yield return StartCoroutine(gsl.PresetSample_Reload());
        }
        else
        {
            OnlinePortPanelStates opps = FindObjectOfType<OnlinePortPanelStates>();

            yield return StartCoroutine(opps.preset_dropdownname_cor((copy_base_num + 1).ToString(), preset_rename_inputfield.text));
            yield return FirstLoad_Coroutine();
            yield return StartCoroutine(CreatePresetPanel_Objects(preset_name_list));
            yield return StartCoroutine(opps.PresetSample_Reload());
        }
        yield return StartCoroutine(Looking_Exchange_ReName());
    }

    //==== プレセット動かすやつ============-

    void Init_Preset_MoveChange()
    {
        // The left and right images carry the buttons; each click starts a slide and plays the
        // option sound.
        preset_move_left_btn = preset_movechange_left_image.GetComponent<Button>();
        preset_move_right_btn = preset_movechange_right_image.GetComponent<Button>();

        preset_move_left_btn.onClick.AddListener(() =>
        {
            PresetMoveButton("left");
            Option_SE_audiosource.PlayOneShot(Option_SE_audiosource.clip);
        });
        preset_move_right_btn.onClick.AddListener(() =>
        {
            PresetMoveButton("right");
            Option_SE_audiosource.PlayOneShot(Option_SE_audiosource.clip);
        });


        preset_movechange_left_text = preset_movechange_left_image.gameObject.GetComponentInChildren<TextMeshProUGUI>();
        preset_movechange_right_text = preset_movechange_right_image.gameObject.GetComponentInChildren<TextMeshProUGUI>();


        // When the toggle is on, the covers are hidden so the move buttons can be reached; every
        // change is saved.
        preset_toggle.onValueChanged.AddListener((bool is_on) =>
        {
            if (preset_toggle.isOn)
            {
                presetmoveleft_cover_panel.SetActive(false);
                presetmoveright_cover_panel.SetActive(false);
            }
            else
            {
                presetmoveleft_cover_panel.SetActive(true);
                presetmoveright_cover_panel.SetActive(true);
            }

            XML_Profile_Manager.Save(PRESET_MOVE_ENABLE, preset_toggle.isOn);
        });

        // Assigned after the listener is attached, so loading a value that differs from the
        // current one also updates the covers; the default is on.
        preset_toggle.isOn = XML_Profile_Manager.Load(PRESET_MOVE_ENABLE, true);
    }

    /// <summary>
    /// After one frame, fills the left and right labels with the names of the dropdown options next
    /// to the current one, wrapping around at both ends.
    /// </summary>
    public IEnumerator InitNameDataCheck(TMP_Dropdown drp)
    {
        yield return null;

        // Example: with 10 options and value 9, the left label shows option 8 and the right label
        // wraps to option 0; with value 0, the left label wraps to option 9.
        int length = drp.options.Count;
        int val = drp.value;
        int l_num= val -1;
        int r_num = val + 1;

        if (val + 1 == length)
            r_num = 0;
        else if(val +-1 == -1)
            l_num = length - 1;



        Debug.Log("l_" + l_num.ToString() + "::r_" + r_num.ToString());
        // The names are left-aligned and padded to 12 characters after the rotate tags are added.
        preset_movechange_left_text.text = string.Format("{0,-12}", Check_Regular_Expressions(drp.options[l_num].text));
        preset_movechange_right_text.text = string.Format("{0,-12}", Check_Regular_Expressions(drp.options[r_num].text));

    }

    /// <summary>
    /// Splits the text on digits and the listed symbols and wraps each remaining run in a
    /// TextMeshPro rotate tag, leaving the separators untouched.
    /// </summary>
    string Check_Regular_Expressions(string word)
    {
        string result = word;
        int at = 0;
        // Runs that fall between two neighbouring separators are empty strings and are skipped.
        foreach (string value in System.Text.RegularExpressions.Regex.Split(word, @"[0-9]|_|-|＿|ー|\!|\?|\$|\%|\&|\#|\||\\"))
        {
            Debug.Log(value);
            if(value != "")
            {
                Debug.Log("c_word" + result);
                Debug.Log("_w" + value);
                string tagged = "<rotate=90>" + value + "</rotate>";
                // Each search starts after the last inserted tag, so a run is never matched inside
                // earlier tag text. For "ab1cd", "ab" becomes a 22-character tagged run, and "cd"
                // is then found at index 23.
                at = result.IndexOf(value, at, System.StringComparison.Ordinal);
                result = result.Remove(at, value.Length).Insert(at, tagged);
                at += tagged.Length;
            }
        }

        return result;
    }

    /// <summary>
    /// Only "left" and "right" start a slide; any other string does nothing.
    /// </summary>
    void PresetMoveButton(string which)
    {
        switch (which)
        {
            case "left":
                StartCoroutine(PresetMove_Coroutine(-1));
                break;
            case "right":
                StartCoroutine(PresetMove_Coroutine(1));
                break;
        }
    }


    /// <summary>
    /// Slides the panel out over one second, steps the local preset dropdown by sign with
    /// wrap-around, slides the panel back in from the opposite side, and then snaps it to its
    /// starting position.
    /// </summary>
    IEnumerator PresetMove_Coroutine(int sign)
    {
        // Input is blocked here and stays blocked after the slide ends; PreSetLoadAndExtend_OK is
        // what hides DontTouchPanel again.
        DontTouchPanel.SetActive(true);
        preset_move_right_btn.interactable = false;
        preset_move_left_btn.interactable = false;
        //移動トランジションとアニメーションカーブ
        Vector3 base_pos = movemanagement_panel.transform.localPosition;
        // The slide distance is the panel's width: for sign +1 the panel goes from x 0 to minus
        // its width.
        RectTransform rt = movemanagement_panel.GetComponent<RectTransform>();
        float max_time = 1;
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 0), new Keyframe(max_time, sign * -1 * rt.sizeDelta.x));
        float time = 0;
        // x comes straight from the curve rather than from base_pos, and do-while always moves the
        // panel for at least one frame.
        do
        {
            time += Time.deltaTime;
            movemanagement_panel.transform.localPosition = new Vector3(anim.Evaluate(time), movemanagement_panel.transform.localPosition.y, movemanagement_panel.transform.localPosition.z);
            yield return null;
        }
        while (time < max_time);

        // Stepping past the last option wraps to 0, and stepping below 0 wraps to the last option:
        // with 10 options, value 9 and sign +1 become 0.
        TMP_Dropdown target_dd = FindObjectOfType<GroupSessionLocal>().preset_dropdown;
        int length = target_dd.options.Count;
        int val = target_dd.value;
        int l_num = val + sign - 1;
        int r_num = val + sign + 1;

        Debug.Log("Value:" + val.ToString());
        if (val +sign== length)
        {
            target_dd.value = 0;
            r_num = 0;
        }
        else if (val + sign == -1)
        {
            target_dd.value = length - 1;
            l_num = length - 1;
        }
        else
        {
            target_dd.value = val + sign;
        }

        Debug.Log("l_" + l_num.ToString() + "::r_" + r_num.ToString());
        // The panel re-enters from the side opposite its exit and eases back to x 0.
        anim = new AnimationCurve(new Keyframe(0, sign * rt.sizeDelta.x), new Keyframe(max_time, 0));
        time = 0;
        do
        {
            time += Time.deltaTime;
            movemanagement_panel.transform.localPosition = new Vector3(anim.Evaluate(time), movemanagement_panel.transform.localPosition.y, movemanagement_panel.transform.localPosition.z);
            yield return null;
        }
        while (time < max_time);

        // Snaps to the original position, covering any overshoot from the last frame's time step.
        movemanagement_panel.transform.localPosition = base_pos;

        Debug.Log("Push");
    }

    /// <summary>
    /// Waits one second and one more frame, then allows entry again and removes the input blocker.
    /// </summary>
    public IEnumerator PreSetLoadAndExtend_OK()
    {

        yield return new WaitForSeconds(1);
        yield return null;


        MovePanel_ButtonClick.can_enter = true;
        DontTouchPanel.SetActive(false);
    }

    /// <summary>
    /// Sets the shared MovePanel_ButtonClick.can_enter flag directly from the argument.
    /// </summary>
    public void PresetMovePanel_Raycast(bool which)
    {
        if (which)
        {
            MovePanel_ButtonClick.can_enter = true;
        }
        else
        {
            MovePanel_ButtonClick.can_enter = false;
        }
    }


}
