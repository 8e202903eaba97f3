/*
 * Launches an external gaze-to-mouse helper program, talks to it over its redirected standard
 * input and output, and keeps one owner object alive across scene loads. Awake lets only the first
 * instance survive. That instance records the Unity window handle and the main-thread context,
 * starts the helper, and polls it with "EyeTracker_Use" until the device label changes. Output
 * lines arrive off the main thread: some bring the Unity window to the front, and "Use_" lines are
 * posted back to the main thread to update the label. The tagged gaze button, re-found after each
 * scene change, sends "mouse_on" or "mouse_off", and quitting sends "exit" and then kills the
 * helper if it is still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System;
using System.Threading;

public class Exe_Awake : MonoBehaviour
{
	/// <summary>
	/// Static, so it survives scene loads; true means the helper was last told "mouse_on" and the
	/// button is drawn at full brightness.
	/// </summary>
	static bool X_Push = false;//マウスの有無
    //初期化のフラグ(起動した時に二番以上のものは破壊する)
    public static bool process_flag = false;
    static string tobii_device_name="";
    /// <summary>
    /// Compared against "NothingTM5" in Process_Start to pick which helper executable to launch.
    /// </summary>
    static string tm5_device_name="";
    /// <summary>
    /// Set false on every launch and set true by cmdprocess_Exited once the helper has exited.
    /// </summary>
    static bool cmd_process_change = false;

	ProcessStartInfo samp;
    GameObject awaker;
    /// <summary>
    /// Other scripts write commands straight to its StandardInput, so it must be started before
    /// they run; it is set to null after the exit handler or the quit shutdown has disposed it.
    /// </summary>
    public static Process cmdprocess { get; private set; }

	/// <summary>
	/// Last trimmed output line; it is written from the output reader thread, not from Unity's main
	/// thread.
	/// </summary>
	string s;

    //以下マウスの指標挿入用
    public Texture2D CursorImage;
    Vector2 hotspot;

    //imageの入れ替え処理

    static GameObject exe_awake;
    private Image eye_image;
    private Button eye_button;

    [SerializeField] TextMeshProUGUI tmp;
    [SerializeField] TextMeshProUGUI tmp_1;
    [SerializeField] TextMeshProUGUI gazedevice_tmp;

    /// <summary>
    /// Captured in Awake so OutputHandler, which runs on another thread, can hand UI updates back
    /// to Unity's main thread.
    /// </summary>
    SynchronizationContext main_thread;

    private const string selectmode_ = "select_mode_enter";

    /// <summary>
    /// Subscribed only by the surviving instance, so the gaze button in each newly loaded scene is
    /// re-bound to this object.
    /// </summary>
    private void ChangedActiveScene(Scene current, Scene next)
    {
        UnityEngine.Debug.Log("Scenes: " + (current.name ?? "Replaced") + ", " + next.name);

        SerchEyeMoTButtonImage();
    }

    /// <summary>
    /// Needs an object tagged "exe_awake" that has both an Image and a Button; adds a click
    /// listener on every call and tints the button to match X_Push, so a new scene's button shows
    /// the current on/off state.
    /// </summary>
    void SerchEyeMoTButtonImage()
    {
        GameObject eye_obj = GameObject.FindGameObjectWithTag("exe_awake");
        eye_image = eye_obj.GetComponent<Image>();
        eye_button = eye_obj.GetComponent<Button>();
        eye_button.onClick.AddListener(() => {
            ClickedGazeBtn();
        });
        if (X_Push)
        {
            eye_image.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            eye_image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
        }
    }

    //起動直後に一回呼び出される
    void Awake()
    {
        // Runs on every instance, including those destroyed below, and each call overwrites the
        // static handle.
        GetUnityWindowHandle();
        if (exe_awake == null)
        {
            if (process_flag == false)
            {
                // メインスレッドの`SynchronizationContext`を保持する
                main_thread = SynchronizationContext.Current;
                Old_Process_Start();
                process_flag = true;
                exe_awake = this.gameObject;
                DontDestroyOnLoad(this.gameObject);

                SceneManager.activeSceneChanged += ChangedActiveScene;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Sends "EyeTracker_Use" after 0.5 s and then every 0.5 s until OutputHandler has rewritten
    /// the label to something other than "EyeTracker:". The loop ends early once the label is
    /// destroyed, since Unity's == treats destroyed objects as null.
    /// </summary>
    IEnumerator Gaze_DeviceNameCheck()
    {
        yield return new WaitForSeconds(0.5f);
        cmdprocess.StandardInput.WriteLine("EyeTracker_Use");

        //GazeObjがnullの時, 現在のシーンがGazeObjから変わると実行しない
        while (gazedevice_tmp != null)
        {
            yield return new WaitForSeconds(0.5f);
            cmdprocess.StandardInput.WriteLine("EyeTracker_Use");
            //テキストが更新されたら終了する
            if (gazedevice_tmp.text != "EyeTracker:")
            {
                break;
            }
        }
        yield break;
    }

    void LateUpdate()
    {
	}

    //古いEyeMoTを起動
    void Old_Process_Start()
    {        
        cmd_process_change = false;

		UnityEngine.Debug.Log("Process_Start");

		cmdprocess = new Process();
        string exe_name = "EyeMoTMouse.exe";
		// The path is resolved one folder above the data folder, into the EyeMoTMouse subfolder.
		cmdprocess.StartInfo.FileName = Application.dataPath + "/../EyeMoTMouse/" + exe_name;
        cmdprocess.StartInfo.Arguments = "30";

        cmdprocess.EnableRaisingEvents = true; // Exitedイベントを発生させる

        //プロセスの起動情報
        cmdprocess.StartInfo.UseShellExecute = false; // シェル機能を使用しない
        cmdprocess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized; // プロセスのウィンドウを最小化
        cmdprocess.StartInfo.RedirectStandardOutput = true; // 標準出力をストリームに書き込む
        cmdprocess.StartInfo.RedirectStandardInput = true; // 標準入力をストリームから読み込む
        cmdprocess.Exited += new EventHandler(old_cmdprocess_Exited);
		cmdprocess.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);

		cmdprocess.Start();

		// Must follow Start; from here each output line raises OutputDataReceived asynchronously.
		cmdprocess.BeginOutputReadLine();

        StartCoroutine(Gaze_DeviceNameCheck());
    }

    //EyeMoTの起動
    void Process_Start()
	{
        cmd_process_change = false;

        UnityEngine.Debug.Log("Process_Start");

        cmdprocess = new Process();
		string exe_name = "EyeMoTMouse_TM5/EyeMoTMouse_TM5.exe";
        if(tm5_device_name == "NothingTM5")
        {
            exe_name = "EyeMoTMouse_Tobii/EyeMoTMouse_Core.exe";
        }
        else
        {
            cmdprocess.Exited += new EventHandler(cmdprocess_Exited);
        }
        UnityEngine.Debug.Log("tm5_device_name:" + tm5_device_name);
        
        cmdprocess.StartInfo.FileName = Application.dataPath + "/../EyeMoTMouse/" + exe_name;

        cmdprocess.EnableRaisingEvents = true; // Exitedイベントを発生させる

		//プロセスの起動情報
		cmdprocess.StartInfo.UseShellExecute = false; // シェル機能を使用しない
		cmdprocess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized; // プロセスのウィンドウを最小化
		cmdprocess.StartInfo.RedirectStandardOutput = true; // 標準出力をストリームに書き込む
		cmdprocess.StartInfo.RedirectStandardInput = true; // 標準入力をストリームから読み込む
		cmdprocess.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);

		cmdprocess.Start();

		cmdprocess.BeginOutputReadLine();
	}

	void Update()
	{
		// The X key behaves like clicking the gaze button, so it runs the same toggle through the
		// button's listeners.
		if (Input.GetKeyDown(KeyCode.X))
		{
            eye_button.onClick.Invoke();
		}
	}

	/// <summary>
	/// Runs on a worker thread, so only logging, stdin writes and the window call happen here
	/// directly. Example: "Use_ABC" splits on '_' into ["Use","ABC"], and the label becomes
	/// "EyeTracker:ABC". A bare "Use_" yields an empty second part, so the label stays
	/// "EyeTracker:" and polling continues. An index error is caught and logged.
	/// </summary>
	void OutputHandler(object sender, DataReceivedEventArgs args)
	{
		if (!string.IsNullOrEmpty(args.Data))
		{
            UnityEngine.Debug.Log("args.Data: " + args.Data);


            s = args.Data.Trim();

            if (s == "0")
			{
				UnityEngine.Debug.Log("Yes!");
			}
			else if (s == "1")
			{
				UnityEngine.Debug.Log("No!");
                SetUnityWindowHandle();
            }
			else if (s == "StartUp")
			{
                // On startup the helper is told to turn mouse control off and the Unity window is
                // brought forward.
                cmdprocess.StandardInput.WriteLine("mouse_off");
                SetUnityWindowHandle();
			}

            else if (s.Contains("Use_"))
            {
                main_thread.Post(state =>
                {
                    try
                    {
                        UnityEngine.Debug.Log(state);
                        string[] hantei = ((string)state).Split('_');
                        
                        if(gazedevice_tmp != null)
                        {
                            gazedevice_tmp.text = "EyeTracker:" + hantei[1];
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.Log(e);
                    }
                }, s);
            }
        }
	}

	//再生中で強制終了したときのやつ？
	void cmdprocess_Exited(object sender, System.EventArgs e)
	{
		cmdprocess.Dispose();

		cmdprocess = null;

        cmd_process_change = true;
	}
    void old_cmdprocess_Exited(object sender, System.EventArgs e)
    {

    }

	void FixedUpdate()
	{
    }

	//アプリケーションが終了した時に呼ばれる
	void OnApplicationQuit()
	{
        if (cmdprocess != null)
        {
            cmdprocess.StandardInput.WriteLine("exit");
            //プロセスが終了するまで1.5秒待つ 
            cmdprocess.WaitForExit(1500);

            //cmdからEyeMoTMouseに移る(強制終了)
            if (!cmdprocess.HasExited)
            {
                cmdprocess.Kill();
            }

            //プロセスに関連づけられているすべてのリソースを解放
            cmdprocess.Dispose();

            cmdprocess = null;
        }
    }

    //gazebtnを押した時の制御
	public void ClickedGazeBtn()
	{
        Scene e_scene = SceneManager.GetActiveScene();
        int e_index = e_scene.buildIndex;
        UnityEngine.Debug.Log("SceneManager.ActiveScene " + e_index);

        if (X_Push == false)
        {
            eye_image.color = new Color(1f, 1f, 1f, 1f);
            cmdprocess.StandardInput.WriteLine("mouse_on");
            X_Push = true;
        }
        else if (X_Push == true)
        {
            eye_image.color = new Color(0.3f, 0.3f, 0.3f, 1f);
            cmdprocess.StandardInput.WriteLine("mouse_off");
            X_Push = false;
        }
	}

	private static IntPtr unityWindowHandle;

	protected delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

	[DllImport("user32.dll", EntryPoint = "EnumThreadWindows")]
	static extern bool EnumThreadWindows(
		int dwThreadId,
		EnumThreadDelegate lpfn,
		IntPtr lParam);

	[DllImport("Kernel32.dll", EntryPoint = "GetCurrentThreadId")]
	extern private static int GetCurrentThreadId();

	[DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
	static extern bool SetForegroundWindow(IntPtr hWnd);

	[DllImport("user32.dll")]
	public static extern IntPtr SetWindowPos(IntPtr hWnd,
		int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

	[DllImport("user32.dll")]
	public static extern bool SetWindowText(IntPtr hwnd, String lpString);

	/// <summary>
	/// Enumerates the windows owned by the calling thread (Unity's main thread when called from
	/// Awake) and keeps the first one reported; it returns IntPtr.Zero when there are none.
	/// </summary>
	static IntPtr GetWindowHandle()
	{
		IntPtr returnHwnd = IntPtr.Zero;
		EnumThreadWindows(GetCurrentThreadId(),
			(hWnd, lParam) =>
			{
				if (returnHwnd == IntPtr.Zero)
				{
					returnHwnd = hWnd;
				}
				return true;
			}, IntPtr.Zero);
		return returnHwnd;
	}

	void GetUnityWindowHandle()
	{
		unityWindowHandle = GetWindowHandle();
	}

	/// <summary>
	/// Called from the output thread when the helper reports "1" or "StartUp".
	/// </summary>
	void SetUnityWindowHandle()
	{
		SetForegroundWindow(unityWindowHandle);
	}
}
