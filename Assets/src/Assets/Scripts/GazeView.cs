/*
 * Records the mouse position on every physics step between StartMethod and HeatMapCrateing, then
 * writes the samples to an appended CSV, runs three heat-map computations on a worker thread,
 * shows the resulting PNGs on two canvases and overlays the heat map on a screenshot taken one
 * second after Start. The GameTime and Eyepos lists grow in lockstep with count.
 * CreateHeatMap_Async fills pos_calc, resolution, datacount and countend before EyeLog and the
 * Calc calls read them. playDate, stamped by StartMethod, names the CSV, the PNGs read back and
 * the combined image.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using TMPro;
using System.Threading.Tasks;

// HeatMap_Calc 参照
using HeatMap_Calc;

// 画像合成用
using System.Drawing;

public class GazeView : MonoBehaviour
{

    // CSV出力フォルダ
    private const string app_path = "/../YOUR_RECORD";
    // ゲームモードと経過時間
    public static int stagenum = 0;
    /// <summary>
    /// Elapsed seconds at each recorded sample; index i here matches Eyepos_x[i] and Eyepos_y[i].
    /// </summary>
    private List<float> GameTime = new List<float>();

    public static bool Reset_Data;
    /// <summary>
    /// Static sample lists, null until the first StartMethod creates them; FixedUpdate only appends
    /// after StartMethod has set countstop to 0.
    /// </summary>
    public static List<float> Eyepos_x, Eyepos_y;

    // 経過時間のタイマー
    private float timer = 0;
    private string filename, fileDate;
    private int time;
    /// <summary>
    /// count is the number of samples since StartMethod; countend is how many of them are exported
    /// and mapped.
    /// </summary>
    private int count = 0;
    private int countend = 0;
    /// <summary>
    /// Only 0 enables recording in FixedUpdate; Awake and CreateHeatMap_Async set 1, StartMethod
    /// sets 0.
    /// </summary>
    private int countstop { get; set; } // 開始とともに０に変更（始まってなかったら、１）

    // UIKit追加
    [SerializeField] private GameObject hm_canvas;
    [SerializeField] private GameObject line_canvas;

    private string playDate, playTime;

    //Debugしてみて見えるか判断
    private int see = 0;
    private bool debugBool;

    // ヒートマップ作成
    private int heatmap_flag;
    public static List<string> PlayData = new List<string>();
    public bool createPrimitive;

    private string panelNum;
    public Camera camera;
    private Vector3[] positionArray;

    // 視線座標を格納するための配列
    private int[,] pos_calc;
    // 画像サイズ
    private int[] resolution;
    // データセット分をみる
    private int datacount;
    int i;   // forループ

    /// <summary>
    /// Relative to the process working directory, while app_path is appended to
    /// Application.dataPath.
    /// </summary>
    private const string gazeViewSceenShot_1SecondPath = "./YOUR_RECORD/";
    private const string conbineSSAndHMPath = "./YOUR_RECORD/";

    /// <summary>
    /// Kept because StartMethod overwrites playDate, so the screenshot name can no longer be
    /// rebuilt from it when the overlay is made.
    /// </summary>
    private string gazeViewSceenShot_1Second;

    /// <summary>
    /// When which is true the last 50 samples are left out: count 120 gives countend 70, and count
    /// 30 gives 0. Otherwise every sample is used.
    /// </summary>
    async void CreateHeatMap_Async(bool which)
    {
        if (which == true)
        {
            countend = System.Math.Max(count - 50, 0);

        }
        else
        {
            countend = count;
        }
        Debug.Log("count" + count.ToString());
        Debug.Log("countend" + countend.ToString());


        // Stops FixedUpdate from appending while the lists are being read.
        countstop = 1; // 0なわけに行かん

        datacount = countend;

        // 各pxごとのカウントを合計する配列
        pos_calc = new int[Eyepos_x.Count, 2];

        // 画像サイズ 縦横をかくのうするだけ
        resolution = new int[2];
        // Screen size at export time, written to the CSV and passed to every Calc call.
        resolution[0] = Screen.width;
        resolution[1] = Screen.height;

        // The int cast truncates toward zero, so 412.7 becomes 412.
        for (i = 0; i < countend; i++)
        {
            //視線ポジションデータから使われたデータのint型に変更
            pos_calc[i, 0] = (int)Eyepos_x[i];
            pos_calc[i, 1] = (int)Eyepos_y[i];

        }

        // CSVライターに送るデータ
        StartCoroutine(EyeLog());

        // The Calc calls run on a thread-pool thread. The await resumes through Unity's
        // synchronization context on the main thread, which DelayMethod needs for textures and UI.
        await Task.Run(() => { HeatMap_Calc_Method_Async(); });

        StartCoroutine(DelayMethod());
    }

    // CSV集計関数
    void EyeLog_Async()
    {
        string savePath = Application.dataPath + app_path;
        if (Directory.Exists(savePath) == false)
        {
            Directory.CreateDirectory(savePath);
        }
        Encoding enc = Encoding.GetEncoding("UTF-8");
        StreamWriter sw = new StreamWriter(savePath + "/" + playDate + ".csv", true, enc);

        sw.WriteLine("#Date");
        sw.WriteLine(playDate);

        // パネル出力追加
        sw.Write("#CreateCard");
        GazeManager gazeManager = FindObjectOfType<GazeManager>();
        for (var i = 0; i < gazeManager.px_time_list.Count; ++i)
        {
            sw.Write(",");
            sw.Write("No." + (i + 1).ToString() + " px");
            sw.Write(",");
            sw.Write("No." + (i + 1).ToString() + " time");
        }

        sw.Write("\n");

        // start
        sw.Write(gazeManager.px_time_list.Count);
        for (var i = 0; i < gazeManager.px_time_list.Count; ++i)
        {
            sw.Write(",");
            sw.Write(gazeManager.px_time_list[i].x);
            sw.Write(",");
            sw.Write(gazeManager.px_time_list[i].y);
        }
        sw.Write("\n");

        sw.WriteLine("#Screen_X,Screen_Y,GazeDataCount");
        sw.WriteLine(resolution[0].ToString() + "," + resolution[1].ToString() + "," + datacount.ToString());
        sw.WriteLine("#GameTime,Gaze_X,Gaze_Y");
        for (int i = 0; i < countend; i++)
        {
            sw.Write(GameTime[i].ToString("f3"));
            sw.Write(",");
            sw.Write(Eyepos_x[i]);
            sw.Write(",");
            sw.Write(Eyepos_y[i]);
            sw.WriteLine("");
        }
    }

    // HeatMap計算関数
    void HeatMap_Calc_Method_Async()
    {
        // Heat-Map集計関数
        Calc_Class hmCalc_Class = new Calc_Class();  // クラスを作ってンゴ
        hmCalc_Class.Calc(pos_calc, resolution, datacount, 30, true, false, false, playDate, "");
        hmCalc_Class.Calc(pos_calc, resolution, datacount, 30, false, true, false, playDate, "");
        hmCalc_Class.Calc(pos_calc, resolution, datacount, 30, false, false, true, playDate, "");
        // heatmap_flagに１をたてる
        heatmap_flag = 1;
    }

    IEnumerator EyeLog()
    {

        // csvout先に出力
        // USBからcsv出力する関係から、ディレクトリを変えた
        string savePath = Application.dataPath + app_path;
        if (Directory.Exists(savePath) == false)
        {
            Directory.CreateDirectory(savePath);
        }

        Encoding enc = Encoding.GetEncoding("UTF-8");

        // Opened in append mode, so exports that share a playDate stack their sections in one
        // file.
        StreamWriter sw = new StreamWriter(savePath + "/" + playDate + ".csv", true, enc);

        sw.WriteLine("#Date");
        sw.WriteLine(playDate);

        // パネル出力追加
        sw.Write("#CreateCard");
        GazeManager gazeManager = FindObjectOfType<GazeManager>();
        // Each px_time_list entry adds a column pair; two entries give "#CreateCard,No.1 px,No.1
        // time,No.2 px,No.2 time".
        for (var i = 0; i < gazeManager.px_time_list.Count; ++i)
        {
            sw.Write(",");
            sw.Write("No." + (i + 1).ToString() + " px");
            sw.Write(",");
            sw.Write("No." + (i + 1).ToString() + " time");
        }

        sw.Write("\n");

        // start
        sw.Write(gazeManager.px_time_list.Count);
        for (var i = 0; i < gazeManager.px_time_list.Count; ++i)
        {
            sw.Write(",");
            sw.Write(gazeManager.px_time_list[i].x);
            sw.Write(",");
            sw.Write(gazeManager.px_time_list[i].y);
        }

        sw.Write("\n");

        // A header row, then the screen size with the exported sample count, then one row per
        // sample with time to three decimals and integer coordinates.
        sw.WriteLine("#Screen_X,Screen_Y,GazeDataCount");
        sw.WriteLine(resolution[0].ToString() + "," + resolution[1].ToString() + "," + datacount.ToString());
        sw.WriteLine("#GameTime,Gaze_X,Gaze_Y");
        for (int i = 0; i < countend; i++)
        {
            sw.Write(GameTime[i].ToString("f3"));
            sw.Write(",");
            sw.Write(pos_calc[i, 0]);
            sw.Write(",");
            sw.Write(pos_calc[i, 1]);
            sw.WriteLine("");
        }

        sw.Flush(); // strwite.flush
        sw.Close(); // strwite.close

        yield return null;
    }

    /// <summary>
    /// Same three Calc calls as HeatMap_Calc_Method_Async, but run on the main thread as a
    /// coroutine that finishes in one step.
    /// </summary>
    IEnumerator HeatMap_Calc_Method()
    {
        // Heat-Map集計関数
        Calc_Class hmCalc_Class = new Calc_Class();  // クラスを作ってンゴ
        hmCalc_Class.Calc(pos_calc, resolution, datacount, 30, true, false, false, playDate, "");
        hmCalc_Class.Calc(pos_calc, resolution, datacount, 30, false, true, false, playDate, "");
        hmCalc_Class.Calc(pos_calc, resolution, datacount, 30, false, false, true, playDate, "");
        // heatmap_flagに１をたてる
        heatmap_flag = 1;
        yield return null;
    }


    /// <summary>
    /// Loads the _HM and _Line images named by playDate, which must already exist, and turns them
    /// into sprites pivoted at the bottom-left. It shows both canvases, then builds the screenshot
    /// overlay.
    /// </summary>
    IEnumerator DelayMethod()
    {

        Texture2D hm_tex = ReadPng(Application.dataPath + "/../YOUR_RECORD/" + playDate + "_HM.png");
        Texture2D line_tex = ReadPng(Application.dataPath + "/../YOUR_RECORD/" + playDate + "_Line.png");
        Sprite hm_sprite = Sprite.Create(hm_tex, new Rect(0, 0, hm_tex.width, hm_tex.height), Vector2.zero);
        Sprite line_sprite = Sprite.Create(line_tex, new Rect(0, 0, line_tex.width, line_tex.height), Vector2.zero);

        hm_canvas.SetActive(true);
        line_canvas.SetActive(true);

        hm_canvas.GetComponent<UnityEngine.UI.Image>().sprite = hm_sprite;
        line_canvas.GetComponent<UnityEngine.UI.Image>().sprite = line_sprite;

        // スクショとヒートマップを合成
        ConbineSSAndHM_Method();

        yield return null;
    }

    void Awake()
    {
        // Starts stopped, so FixedUpdate records nothing before StartMethod.
        countstop = 1;
        Reset_Data = false;
        camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // キャンバスの大きさを指定（なくてもいい）
        hm_canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        line_canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    void Start()
    {
        // The screenshot is taken one second after Start, and its path is kept for
        // ConbineSSAndHM_Method.
        StartCoroutine(TakeScreenShot_Coroutine());
    }

    //視線計測開始
    public void StartMethod()
    {
        // Replaces the timestamp TakeScreenShot_Coroutine set; this one names every file of the
        // session.
        playDate = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        playTime = System.DateTime.Now.ToString("");

        debugBool = false;

        heatmap_flag = 0;

        count = 0;
        timer = 0;
        GameTime.Clear();
        countstop = 0;

        // The lists are static, so a later session empties and reuses them instead of creating new
        // ones.
        if (Eyepos_x != null)
        {
            Eyepos_x.Clear();
            Eyepos_y.Clear();
        }
        else
        {
            Eyepos_x = new List<float>();
            Eyepos_y = new List<float>();
        }

    }

    // ヒートマップ表示を隠す
    public void ResetMethod()
    {
        hm_canvas.SetActive(false);
        line_canvas.SetActive(false);
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so with a 0.02 s step the
    /// recorded times are 0.02, 0.04, 0.06 and so on.
    /// </summary>
    void FixedUpdate()
    {
        if (countstop == 0)
        {
            //経過時間
            timer += Time.deltaTime;
            GameTime.Add(timer);
            // リストにフォーカス情報を記録
            Eyepos_x.Add(Input.mousePosition.x);
            Eyepos_y.Add(Input.mousePosition.y);
            count++;

        }
    }

    /// <summary>
    /// Starts the export without awaiting it. The call returns once the CSV is written and the
    /// heat-map task has started.
    /// </summary>
    public void HeatMapCrateing(bool which)
    {
        CreateHeatMap_Async(which);
    }

    /// <summary>
    /// Reads width and height as big-endian 4-byte values at offsets 16 and 20, the PNG IHDR
    /// fields; bytes 00 00 07 80 give 7*256+128 = 1920. LoadImage then decodes the whole file and
    /// resizes the texture to the image's own size.
    /// </summary>
    public static Texture2D ReadPng(string path)
    {
        // バイナリデータを取得
        byte[] binary = ReadPngFile(path);

        ulong width = 0;
        ulong height = 0;
        const int WIDTH_POSITION = 16;
        const int HEIGHT_POSITION = 20;

        // 画像の幅を取得
        int index = WIDTH_POSITION;
        for (int i = 0; i < 4; i++)
        {
            width = width * 256 + binary[index++];
        }

        // 画像の高さを取得
        index = HEIGHT_POSITION;
        for (int i = 0; i < 4; i++)
        {
            height = height * 256 + binary[index++];
        }

        Texture2D tex = new Texture2D((int)width, (int)height);
        tex.LoadImage(binary);

        return tex;
    }

    /// <summary>
    /// Reads the whole file into memory; FileMode.Open throws if the file does not exist.
    /// </summary>
    private static byte[] ReadPngFile(string path)
    {
        FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
        BinaryReader bin = new BinaryReader(fileStream);
        byte[] values = bin.ReadBytes((int)bin.BaseStream.Length);

        bin.Close();

        return values;

    }

    IEnumerator TakeScreenShot_Coroutine(){
        //スクショ生成
        yield return new WaitForSeconds(1.0f);
        string savePath = gazeViewSceenShot_1SecondPath;
        if (Directory.Exists(savePath) == false)
        {
            Directory.CreateDirectory(savePath);
        }

        playDate = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        playTime = System.DateTime.Now.ToString("");

        gazeViewSceenShot_1Second = gazeViewSceenShot_1SecondPath + playDate + ".png";
        ScreenCapture.CaptureScreenshot(gazeViewSceenShot_1Second);
    }

    /// <summary>
    /// Draws the heat map at its own size onto the top-left corner of the screenshot. If the sizes
    /// differ, part of the screenshot stays uncovered or the heat map is clipped. The result is
    /// saved as playDate_SS_HM.png.
    /// </summary>
    private void ConbineSSAndHM_Method(){
        Bitmap bmp1 = new Bitmap(gazeViewSceenShot_1Second);
        Bitmap bmp2 = new Bitmap(Application.dataPath + "/../YOUR_RECORD/" + playDate + "_HM.png");

        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp1);
        Debug.Log("bmp1::" + bmp1.Width.ToString() + ",," + bmp1.Height.ToString());
        Debug.Log("bmp2::" + bmp2.Width.ToString() + ",," + bmp2.Height.ToString());

        g.DrawImage(bmp2, 0, 0, bmp2.Width, bmp2.Height);

        g.Dispose();
        bmp1.Save(conbineSSAndHMPath + playDate + "_SS_HM.png", System.Drawing.Imaging.ImageFormat.Png);

        bmp1.Dispose();
        bmp2.Dispose();
    }
}
