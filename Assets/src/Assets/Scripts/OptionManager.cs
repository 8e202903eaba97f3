/*
 * Builds the options screen at Start. It wires the open and close buttons, a row of cursor-icon
 * buttons with a size slider, one use toggle per resource folder, tab buttons, a reset-to-defaults
 * dialog and the gaze-trace controls. Cursor and folder choices are saved through
 * XML_Profile_Manager and gaze-trace settings through SaveGame. Stored values are loaded back into
 * the controls, whose change listeners publish them into the static fields. The nested CursorImage
 * instances share the static ci array, select_cursor and copyTexture, so only one icon is marked
 * selected and each resize replaces the previous scaled texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OptionManager : MonoBehaviour
{
    /// <summary>
    /// Keys under which the selected icon's index in ci and the size slider's index into
    /// cursor_size_array are saved.
    /// </summary>
    private const string CURSOR_ICON = "cursor_icon";
    private const string CURSOR_SIZE = "cursor_size";

    public static string ImageFile_Name;
    /// <summary>
    /// One entry per folder found at Start, in discovery order; each entry's use flag is updated by
    /// that folder's toggle.
    /// </summary>
    public static List<ImageProfile> ImageFile_Profile_List;

    /// <summary>
    /// A cursor button's tint is also its selection state: Button_Click compares against ON_COLOR
    /// to decide whether the button is already selected.
    /// </summary>
    private static Color ON_COLOR = new Color(1.0f, 1.0f, 1.0f);
    private static Color OFF_COLOR = new Color(0.4f, 0.4f, 0.4f);
    private static CursorImage select_cursor;
    /// <summary>
    /// Scaled copy of the selected cursor texture; each Cursor_Resize destroys the previous copy
    /// before building a new one.
    /// </summary>
    private static Texture2D copyTexture;

    [SerializeField] private Button option_btn, back_btn;
    [SerializeField] private GameObject optioncanvas_obj;

    /// <summary>
    /// Paired by index with cursor_image, which needs at least as many entries as there are
    /// buttons.
    /// </summary>
    [SerializeField] private Button[] cursor_button;
    [SerializeField] private Texture2D[] cursor_image;
    private static CursorImage[] ci;

    [SerializeField] Slider cursor_size_slider;
    /// <summary>
    /// Cursor sizes in pixels, indexed by the slider position; the stored default index 2 gives 96
    /// px.
    /// </summary>
    private static int[] cursor_size_array = new int[] {
        48,
        64,
        96,
        128,
        160
    };

    [SerializeField] private TMPro.TMP_Dropdown imagefile_drp;
    [SerializeField] private GameObject file_directory_obj;
    [SerializeField] private Transform file_directory_parent;

    [SerializeField] private AudioSource SE;

    [SerializeField] private Button[] OptionTab_Button;
    [SerializeField] private GameObject[] OptionTab_Panel;

    [SerializeField] private Button defalt_Button;
    [SerializeField] private GameObject defalt_dialog_Panel;

    [SerializeField] private TMPro.TMP_Dropdown gazeTraceColor_Dropdown;
    [SerializeField] private Slider gazeTraceTime_Slider;
    [SerializeField] private Button[] gazeTraceTime_Btn;
    [SerializeField] private TMPro.TextMeshProUGUI gazeTraceTime_Text;
    [SerializeField] private Slider gazeTraceWidth_Slider;
    [SerializeField] private Button[] gazeTraceWidth_Btn;
    [SerializeField] private TMPro.TextMeshProUGUI gazeTraceWidth_Text;
    [SerializeField] private Slider gazeTraceEnable_Slider;
    [SerializeField] private Sprite spriteImage;

    /// <summary>
    /// Current gaze-trace settings, written by the listeners in GazeTrace_Init and at the end of
    /// that method.
    /// </summary>
    public static float GazeTrace_Time;
    public static bool GazeTrace_Flag;
    public static UnityEngine.Color GazeTrace_Color;
    public static float GazeTrace_Width;

    // Start is called before the first frame update
    void Start()
    {
        option_btn.onClick.AddListener(() =>
        {
            // Showing and hiding is done by toggling the Canvas component, so the object stays
            // active and keeps its listeners.
            optioncanvas_obj.GetComponent<Canvas>().enabled = true;
        });

        back_btn.onClick.AddListener(() =>
        {
            optioncanvas_obj.GetComponent<Canvas>().enabled = false;
        });

        //カーソルアイコン
        ci = new CursorImage[cursor_button.Length];
        for (int n = 0; n < cursor_button.Length; n++)
        {
            ci[n] = new CursorImage(cursor_button[n], cursor_image[n]);
        }

        // Range 0..4, one step per entry of cursor_size_array.
        cursor_size_slider.minValue = 0;
        cursor_size_slider.maxValue = cursor_size_array.Length - 1;
        // The value is set before the listener is attached, so loading it calls nothing;
        // select_cursor is still null at this point.
        cursor_size_slider.value = WeltalixClass.XML_Profile_Manager.Load<int>(CURSOR_SIZE, 2);

        cursor_size_slider.onValueChanged.AddListener((_) =>
        {
            // For example, slider position 3 gives 128 px, applied to the currently selected icon.
            select_cursor.Cursor_Resize(cursor_size_array[(int)cursor_size_slider.value]);
            WeltalixClass.XML_Profile_Manager.Save(CURSOR_SIZE, (int)cursor_size_slider.value);
            Debug.Log((int)cursor_size_slider.value);
        });

        // Every button starts deselected, so this click selects the saved icon, sets select_cursor
        // and applies the saved size; the saved index must be within ci.
        ci[WeltalixClass.XML_Profile_Manager.Load<int>(CURSOR_ICON, 0)].Button_Click();

        //カーソル画像差し替え
        imagefile_drp.ClearOptions();
        // The constructor scans the resource folders and fills file_name_path_dic.
        ImageFile image_file = new ImageFile(imagefile_drp);
        ImageFile_Profile_List = new List<ImageProfile>();

        foreach (var value in image_file.file_name_path_dic)
        {
            GameObject directory_obj = Instantiate(file_directory_obj);
            directory_obj.transform.SetParent(file_directory_parent, false);
            // Each folder's use flag is stored under its dictionary key and defaults to on.
            bool use_flag = WeltalixClass.XML_Profile_Manager.Load<bool>(value.Key, true);
            ImageProfile img_prof = new ImageProfile(use_flag, value.Key, value.Value);
            ImageFile_Profile_List.Add(img_prof);
            //Toggle
            Toggle cu_toggle = directory_obj.GetComponentInChildren<Toggle>();
            cu_toggle.isOn = use_flag;
            // The listener keeps this iteration's img_prof and cu_toggle, so each toggle updates
            // and saves only its own folder.
            cu_toggle.onValueChanged.AddListener((_) =>
            {
                img_prof.use_flag_change(cu_toggle.isOn);
                WeltalixClass.XML_Profile_Manager.Save(img_prof.name, img_prof.use_flag);
            });
            //Text
            directory_obj.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = value.Key;
        }

        TabButton_Init();
        DefaltButton_Init();
        GazeTrace_Init();
    }

    /// <summary>
    /// Each tab button shows its own panel and hides the others. OptionTab_Button and
    /// OptionTab_Panel are paired by index, and the loops run over the panels.
    /// </summary>
    private void TabButton_Init()
    {

        Color on_color = new Color(0, 0, 0);
        Color off_color = new Color(0.75f, 0.75f, 0.75f);

        for (int m = 0; m < OptionTab_Button.Length; m++)
        {
            // A per-iteration copy of m; capturing m itself would leave every listener with the
            // loop's final value.
            int _k = m;
            OptionTab_Button[m].onClick.AddListener(() =>
            {
                for (int n = 0; n < OptionTab_Panel.Length; n++)
                {
                    if (n == _k)
                    {
                        OptionTab_Button[n].GetComponent<Image>().color = on_color;
                        OptionTab_Panel[n].SetActive(true);
                    }
                    else
                    {
                        OptionTab_Button[n].GetComponent<Image>().color = off_color;
                        OptionTab_Panel[n].SetActive(false);
                    }
                }
                Debug.Log("_k:" + _k);
                SE.Play();
            });
        }

        // The first tab starts selected.
        int _count = 0;
        for (int n = 0; n < OptionTab_Panel.Length; n++)
        {
            if (n == _count)
            {
                OptionTab_Button[n].GetComponent<Image>().color = on_color;
                OptionTab_Panel[n].SetActive(true);
            }
            else
            {
                OptionTab_Button[n].GetComponent<Image>().color = off_color;
                OptionTab_Panel[n].SetActive(false);
            }
        }
    }

    private void DefaltButton_Init()
    {
        defalt_Button.onClick.AddListener(() =>
        {
            defalt_dialog_Panel.SetActive(true);
            SE.Play();
        });

        // The dialog's first Button child in hierarchy order cancels and the second confirms the
        // reset.
        Button[] btnChildren = defalt_dialog_Panel.GetComponentsInChildren<Button>();
        btnChildren[0].onClick.AddListener(() =>
        {
            defalt_dialog_Panel.SetActive(false);
            SE.Play();
        });
        btnChildren[1].onClick.AddListener(() =>
        {
            Reset_of_Number();
            defalt_dialog_Panel.SetActive(false);
            SE.Play();
        });
    }

    /// <summary>
    /// Setting the slider to index 2 fires its listener, which resizes the cursor to 96 px and
    /// saves the index. Icon 0 is clicked only when not already selected, because clicking a
    /// selected icon deselects it.
    /// </summary>
    private void Reset_of_Number()
    {
        cursor_size_slider.value = 2;
        if (ci[0].btn_img.color != ON_COLOR) ci[0].Button_Click();
    }

    /// <summary>
    /// Listeners are attached before the stored values are loaded, so loading updates texts and
    /// statics through them. The statics are then set again at the end, because a slider or
    /// dropdown whose value is unchanged fires no event.
    /// </summary>
    private void GazeTrace_Init()
    {
        string traceOnOffKey = "gazeTraceEnable_Key";
        string timeKey = "gazeTraceTime_Key";
        string widthKey = "gazeTraceWidth_Key";
        string colorKey = "gazeTraceColor_Key";

        // Parallel to colorList: the dropdown's value indexes both.
        string[] spriteNames = new string[] { "Black", "Red", "Yellow", "Magenta", "Green", "Cyan", "Blue", "White" };
        Color[] colorList = new Color[]{
            new Color(0,0,0),
            new Color(1,0,0),
            new Color(1,1,0),
            new Color(1,0,1),
            new Color(0,1,0),
            new Color(0,1,1),
            new Color(0,0,1),
            new Color(1,1,1),
        };

        EnableSlider_Management eSlider = gazeTraceEnable_Slider.GetComponent<EnableSlider_Management>();

        // Value 0 means off and any other value means on; each change makes the trace rebuild
        // through StateReset_Method.
        gazeTraceEnable_Slider.onValueChanged.AddListener((_) =>
        {
            if (gazeTraceEnable_Slider.value == 0)
            {
                GazeTrace_Flag = false;
            }
            else
            {
                GazeTrace_Flag = true;
            }
            Debug.Log("GazeTraace_Flag::" + GazeTrace_Flag);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });
        eSlider.Slider_Init(traceOnOffKey);

        //秒数の変更
        gazeTraceTime_Slider.minValue = 1f;
        gazeTraceTime_Slider.maxValue = 10f;
        gazeTraceTime_Slider.onValueChanged.AddListener((_) =>
        {
            GazeTrace_Time = gazeTraceTime_Slider.value;
            gazeTraceTime_Text.text = GazeTrace_Time.ToString() + "s";
            BayatGames.SaveGameFree.SaveGame.Save(timeKey, gazeTraceTime_Slider.value);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
        });
        gazeTraceTime_Btn[0].onClick.AddListener(() =>
        {
            gazeTraceTime_Slider.value -= 1;
            SE.Play();
        });

        gazeTraceTime_Btn[1].onClick.AddListener(() =>
        {
            gazeTraceTime_Slider.value += 1;
            SE.Play();
        });

        //太さの変更
        gazeTraceWidth_Slider.minValue = 1f;
        gazeTraceWidth_Slider.maxValue = 20f;
        gazeTraceWidth_Slider.onValueChanged.AddListener((_) =>
         {
             GazeTrace_Width = gazeTraceWidth_Slider.value;
             BayatGames.SaveGameFree.SaveGame.Save(widthKey, gazeTraceWidth_Slider.value);
             gazeTraceWidth_Text.text = GazeTrace_Width.ToString() + "px";
             FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
         });
        gazeTraceWidth_Btn[0].onClick.AddListener(() =>
        {
            gazeTraceWidth_Slider.value -= 1;
            SE.Play();
        });

        gazeTraceWidth_Btn[1].onClick.AddListener(() =>
        {
            gazeTraceWidth_Slider.value += 1;
            SE.Play();
        });

        //色の変更
        gazeTraceColor_Dropdown.ClearOptions();     //すでに入っているものを削除
        List<TMPro.TMP_Dropdown.OptionData> spriteList_Dropdown = new List<TMPro.TMP_Dropdown.OptionData>();
        for (int i = 0; i < spriteNames.Length; i++)
        {
            // Every option shows the same sprite; only the caption image is tinted to the chosen
            // color.
            spriteList_Dropdown.Add(new TMPro.TMP_Dropdown.OptionData(spriteNames[i], spriteImage));
        }
        gazeTraceColor_Dropdown.AddOptions(spriteList_Dropdown);
        gazeTraceColor_Dropdown.onValueChanged.AddListener((_) => {
            GazeTrace_Color = colorList[gazeTraceColor_Dropdown.value];
            BayatGames.SaveGameFree.SaveGame.Save(colorKey, gazeTraceColor_Dropdown.value);
            FindObjectOfType<GazeLinkLine_Create>().StateReset_Method();
            gazeTraceColor_Dropdown.captionImage.color = colorList[gazeTraceColor_Dropdown.value];
        });

        //データの取得
        gazeTraceEnable_Slider.value = BayatGames.SaveGameFree.SaveGame.Load<int>(traceOnOffKey, 0);
        gazeTraceTime_Slider.value = BayatGames.SaveGameFree.SaveGame.Load<float>(timeKey, 3f);
        gazeTraceWidth_Slider.value = BayatGames.SaveGameFree.SaveGame.Load<float>(widthKey, 5f);
        gazeTraceColor_Dropdown.value = BayatGames.SaveGameFree.SaveGame.Load<int>(colorKey, 0);
        gazeTraceColor_Dropdown.captionImage.color = colorList[gazeTraceColor_Dropdown.value];


        GazeTrace_Time = gazeTraceTime_Slider.value;
        GazeTrace_Width = gazeTraceWidth_Slider.value;
        GazeTrace_Color = colorList[gazeTraceColor_Dropdown.value];
    }

    /// <summary>
    /// Flips the enable slider between 0 and 1; the assignment fires the enable listener above.
    /// </summary>
    public void GazeTraceEnbleSlider_Change() {
        if (gazeTraceEnable_Slider.value == 0)
        {
            gazeTraceEnable_Slider.value = 1;
        }
        else
        {
            gazeTraceEnable_Slider.value = 0;
        }
        Debug.Log("gazeTraceEnable_Slider.value::" + gazeTraceEnable_Slider.value);
    }



    /// <summary>
    /// One resource folder: its dictionary key, its path and whether it is in use; only use_flag
    /// can change after construction.
    /// </summary>
    public class ImageProfile
    {
        public bool use_flag { get; private set; }
        public string name { get; private set; }
        public string path { get; private set; }

        public ImageProfile(bool use_flag, string name, string path)
        {
            this.use_flag = use_flag;
            this.name = name;
            this.path = path;

            Debug.Log("Name_" + name + " : Path_" + path);
        }

        public void use_flag_change(bool value)
        {
            use_flag = value;
        }
    }

    /// <summary>
    /// One cursor-icon button and its source texture; the constructor tints the button as
    /// deselected and routes clicks to Button_Click.
    /// </summary>
    public class CursorImage
    {
        public Image btn_img { get; private set; }
        private Image cursor_img;
        private Texture2D csr;
        public CursorImage(Button btn, Texture2D csr)
        {
            btn_img = btn.GetComponent<Image>();
            btn_img.color = OptionManager.OFF_COLOR;
            cursor_img = btn.GetComponentInChildren<Image>();
            this.csr = csr;
            btn.onClick.AddListener(() => {
                Button_Click();
            });
        }
        /// <summary>
        /// Clicking the selected icon only deselects it and leaves the cursor as it is. Otherwise
        /// every icon is deselected, this one is selected, its index in ci is saved, and the cursor
        /// is rebuilt at the size stored under CURSOR_SIZE.
        /// </summary>
        public void Button_Click()
        {
            if (btn_img.color == OptionManager.ON_COLOR)
            {
                btn_img.color = OptionManager.OFF_COLOR;
            }
            else
            {
                foreach (CursorImage ci in OptionManager.ci)
                {
                    ci.btn_img.color = OptionManager.OFF_COLOR;
                }
                btn_img.color = OptionManager.ON_COLOR;
                OptionManager.select_cursor = this;
                var list = OptionManager.ci.ToList();
                WeltalixClass.XML_Profile_Manager.Save(CURSOR_ICON, list.IndexOf(this));
                this.Cursor_Resize(OptionManager.cursor_size_array[WeltalixClass.XML_Profile_Manager.Load<int>(CURSOR_SIZE, 2)]);
            }
        }
        private void Cursor_Check(Texture2D tex)
        {
            var width = tex.width;
            var height = tex.height;
            // The hotspot is the texture centre by integer division; for example, 96×96 gives (48,
            // 48).
            var centerPos = new Vector2(width / 2, height / 2);
            Debug.Log("hotspot: " + centerPos);
            Cursor.SetCursor(tex, centerPos, CursorMode.ForceSoftware);
        }

        /// <summary>
        /// Works on a copy of the source pixels, so the source texture is never scaled.
        /// TextureScale.Point then resizes the copy to size by size, and the copy becomes the
        /// cursor.
        /// </summary>
        public void Cursor_Resize(int size)
        {
            Destroy(OptionManager.copyTexture);
            OptionManager.copyTexture = new Texture2D(csr.width, csr.height);
            OptionManager.copyTexture.SetPixels(csr.GetPixels());
            OptionManager.copyTexture.Apply();
            Debug.Log("o_cur:" + OptionManager.copyTexture.width + "," + OptionManager.copyTexture.height);
            TextureScale.Point(OptionManager.copyTexture, size, size);
            Debug.Log("n_cur:" + OptionManager.copyTexture.width + "," + OptionManager.copyTexture.height);
            Cursor_Check(OptionManager.copyTexture);
        }
    }

    /// <summary>
    /// Maps display names to folder paths: "Defalt" maps to file_path, followed by every subfolder
    /// found depth-first below it.
    /// </summary>
    public class ImageFile
    {
        private const string save = "ImageFileName";
        private const string defalt = "Defalt";
        private const string file_path = "./YOUR_RESOURCES";

        private List<string> reject_file;

        private TMPro.TMP_Dropdown drp;
        public Dictionary<string, string> file_name_path_dic { get; private set; }

        public ImageFile(TMPro.TMP_Dropdown drp)
        {
            // Folders with these names are skipped together with everything beneath them.
            reject_file = new List<string>(new string[] { "BGM", "SOUND_BOX", "XML", "JUKE_BOX" });
            this.drp = drp;
            file_name_path_dic = ImageFile_Load();
        }

        private Dictionary<string, string> ImageFile_Load()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            dic.Add(defalt, file_path);
            foreach (string s in System.IO.Directory.EnumerateDirectories(file_path))
            {
                // Splitting on both separators takes the last path segment whatever separator the
                // platform returns.
                string[] file_folder = s.Split('\\', '/');
                if (!this.reject_file.Contains(file_folder[file_folder.Length - 1]))
                {
                    //同じ名前のフォルダが既にあればパスで区別する
                    dic.Add(dic.ContainsKey(file_folder[file_folder.Length - 1]) ? file_path + "/" + file_folder[file_folder.Length - 1] : file_folder[file_folder.Length - 1], file_path + "/" + file_folder[file_folder.Length - 1]);
                    LoadSubDirectry(file_path + "/" + file_folder[file_folder.Length - 1], dic);
                }
            }
            return dic;
        }

        /// <summary>
        /// Applies the same naming and exclusion rules as ImageFile_Load; each folder is added
        /// before its children.
        /// </summary>
        private void LoadSubDirectry(string path, Dictionary<string, string> dic)
        {
            foreach (string s in System.IO.Directory.EnumerateDirectories(path))
            {
                string[] file_folder = s.Split('\\', '/');

                if (!this.reject_file.Contains(file_folder[file_folder.Length - 1]))
                {
                    //同じ名前のフォルダが既にあればパスで区別する
                    dic.Add(dic.ContainsKey(file_folder[file_folder.Length - 1]) ? path + "/" + file_folder[file_folder.Length - 1] : file_folder[file_folder.Length - 1], path + "/" + file_folder[file_folder.Length - 1]);
                    LoadSubDirectry(path + "/" + file_folder[file_folder.Length - 1], dic);
                }
            }
        }

        private void Drp_Change()
        {
            if (drp.captionText.text != defalt)
            {
                OptionManager.ImageFile_Name = drp.captionText.text;
            }
            else
            {
                OptionManager.ImageFile_Name = "";
            }
            BayatGames.SaveGameFree.SaveGame.Save(save, drp.captionText.text);
        }
    }
}
