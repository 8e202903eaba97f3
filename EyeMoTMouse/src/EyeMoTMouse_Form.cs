/*
 * Drives the mouse cursor from eye-tracker gaze, using an EyeTech TM5 if one answers at startup
 * and otherwise a Tobii tracker. The constructor builds the UI, then Init_GazeDevice probes both
 * devices, picks the length of a running average from the saved sensitivity level and a per-device
 * divisor, and starts either TM5 activation or a Tobii polling task. Gaze samples from either
 * source pass through the same static ring buffers, sums and counter, guarded by a lock on
 * ar_origin_x, and the averaged point becomes Cursor.Position while GI.Mouse_Enable is set. A loop
 * reads commands from standard input and answers on standard output, so a controlling process can
 * toggle the mouse, change sensitivity, query the device or exit. _FormClosed tears down whichever
 * device was started before calling Application.Exit.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Tobii.StreamEngine;
using Miyasuku.TM5;
using System.Configuration;

namespace EyeMoTMouse_Net5_20210130
{
    public partial class EyeMoTMouse_Form : Form
    {
        //------------- Tobii -------------//
        Tobii.InteractionLib.IInteractionLib intlib;
        /// <summary>
        /// Created per Tobii session in Init_GazeDevice; its token stops the polling loop, and
        /// _FormClosed cancels and disposes it.
        /// </summary>
        CancellationTokenSource tokenSource;

        //------------- Gaze info -------------//
        static GazeInfo GI;
        //------------- EyeTech Digital Systems -------------//
        static TM5Client tm5;

        // Constant definition for USB device plugged/unplugged. 
        public const uint WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// These are wParam codes carried by WM_DEVICECHANGE; WndProc reacts to node change,
        /// arrival and removal-complete.
        /// </summary>
        public const uint DBT_DEVNODES_CHANGED = 7;
        public const uint DBT_DEVICEARRIVAL = 0x8000;
        public const uint DBT_DEVICEQUERYREMOVE = 0x8001;
        public const uint DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const uint DBT_DEVICEREMOVEPENDING = 0x8003;
        public const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;

        // 現在のフォーム取得用
        static Form currentform;

        // -------Windows API定義関数域(開始)-------//
        // windowsの SC_CLOSE有効か無効の定数
        const uint SC_CLOSE = 0xF060;
        /// <summary>
        /// Tells RemoveMenu that SC_CLOSE is a command identifier rather than a position in the
        /// menu.
        /// </summary>
        const uint MF_BYCOMMAND = 0x00000000;

        /// <summary>
        /// With bRevert 0, GetSystemMenu returns the window menu in a form that can be edited;
        /// Init_Form removes the Close item from it.
        /// </summary>
        [DllImport("USER32.DLL")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, uint bRevert);
        [DllImport("USER32.DLL")]
        private static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

        /// <summary>
        /// With no move flag and dx, dy of 0, the click lands at the current cursor position.
        /// </summary>
        [DllImport("USER32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwExtraInfo);

        // --------------------------------
        // 左クリック
        private const int MOUSEEVENTF_LEFTDOWN = 0x02;
        private const int MOUSEEVENTF_LEFTUP = 0x04;
        // -------Windows API定義関数域(終了)-------//


        //----------------------------------------------------------//
        // ***** フォーム初回起動時の処理 ***** //
        public EyeMoTMouse_Form()
        {
            // Must run first: Init_Form and Init_GazeDevice touch things created here, such as the
            // window handle and the sensitivity and calibration buttons.
            InitializeComponent();

            Init_Form();

            // Device probing runs inside the constructor; on the Tobii path New_Tobii_GazeData
            // runs synchronously until its first await, so WaitForDeviceConnection blocks here
            // before the form is shown.
            Init_GazeDevice();
        }

        //----------------------------------------------------------//
        #region 初期化
        // ----- アイトラッキングデバイス識別・初期化（接続時）----- //
        private void Init_GazeDevice()
        {
            // Mouse_Enable starts false and stays false unless a usable device is found below.
            GI = new GazeInfo();

            // ***** 画面解像度取得 ***** //
            GI.Resolution = Check_Resolution();

            // ***** TM5プラグイン確認 ***** // 
            GI.Miyasuku_Device_Name = CheckDeviceName_Miyasuku();

            // ***** TM5デバイス使用判定 ***** //
            if (GI.Miyasuku_Device_Name.Contains("Not"))  // TM5が未接続
            {
                // CheckDeviceName_Miyasuku returns "Not" on an exception and "NotConnecting" when
                // no device answers, so both land here.
                GI.Miyasuku_Device_CanUse = false;
            }
            else
            {
                GI.Miyasuku_Device_CanUse = true;

                Tracker_label.Text = "Tracker: " + GI.Miyasuku_Device_Name;

                // Move_Pow must be set before Set_SensitivityValue, which divides by it; for "TM5"
                // it is 1, so a saved level of 2 gives a window of 30 samples.
                GI.Move_Pow = CheckDevicePow_Miyasuku(GI.Miyasuku_Device_Name);

                // Set_SensitivityValue also colours the five sensitivity buttons to match the
                // saved level.
                GI.Move_Average = Set_SensitivityValue(EyeMoTMouse_Net5_20210130.Properties.Settings.Default.sensitivity_value);

                // ***** マウス操作有効 ***** //
                GI.Mouse_Enable = true;

                GI.Use_Device = "EyeTech TM5";
            }

            // ***** TOBII プラグイン確認 ***** // 
            GI.Tobii_Device_Name = CheckDeviceName_Tobii();

            // ***** TOBII デバイス使用判定 ***** //
            if (GI.Tobii_Device_Name.Contains("Not"))  // Tobiiが未接続
            {
                // CheckDeviceName_Tobii returns "NotConnecting" when Stream Engine lists no
                // device.
                GI.Tobii_Device_CanUse = false;
            }
            else if (GI.Miyasuku_Device_CanUse)  // TM5を使うのでTobiiは名前だけ
            {
                // TM5 takes priority: Tobii is marked usable so its name is reported, but
                // Move_Pow, Move_Average and Use_Device keep the TM5 values and no Tobii session
                // is started.
                GI.Tobii_Device_CanUse = true;
            }
            else
            {
                GI.Tobii_Device_CanUse = true;

                Tracker_label.Text = "Tracker: " + GI.Tobii_Device_Name;

                // For EYETRACKER5 or PCEYE5 the divisor is 3, so a saved level of 0 gives 60 / 3 =
                // 20 samples instead of 60.
                GI.Move_Pow = CheckDevicePow_Tobii(GI.Tobii_Device_Name);

                GI.Move_Average = Set_SensitivityValue(EyeMoTMouse_Net5_20210130.Properties.Settings.Default.sensitivity_value);

                // ***** マウス操作有効 ***** //
                GI.Mouse_Enable = true;

                GI.Use_Device = "Tobii EyeTracker";
            }

            // ***** 使用中アイトラッキングデバイス名をRUIに送信 ***** //
            if (GI.Miyasuku_Device_CanUse)
            {
                // Same replies the EyeTracker_Name command gives later.
                Console.WriteLine("Miyasuku_" + GI.Miyasuku_Device_Name);
            }
            if (GI.Tobii_Device_CanUse)
            {
                Console.WriteLine("Tobii_" + GI.Tobii_Device_Name);
            }

            // ***** 各デバイスごとの初期化 ***** //
            Console.WriteLine("Use_" + GI.Use_Device);
            // Only one device path starts, TM5 when usable and Tobii otherwise; with neither, no
            // gaze source and no standard-input loop run.
            if (GI.Miyasuku_Device_CanUse)
            {
                //------------- 視線データ取得処理開始 -------------//

                try
                {
                    // These calibration buttons are hidden in the designer and shown only for the
                    // device in use.
                    cal_btn_miyasuku1.Visible = true;
                    cal_btn_miyasuku2.Visible = true;

                    //------------- アクティベート -------------//
                    tm5.Activate();

                }
                catch (Exception e)
                {
                    // An activation failure is only logged; the input loop is still started in
                    // finally, so the controlling process can still send commands.
                    Console.WriteLine(e);
                }
                finally
                {
                    // ***** 標準入力処理開始 ***** //
                    Task.Run(() => UnityConnectionMethod());
                }
            }
            else if (GI.Tobii_Device_CanUse)
            {
                // ***** EyeTracker関連初期化処理 ***** //
                cal_button.Visible = true;

                //------------- Cancel  -------------//
                if (tokenSource != null)
                {
                    // Stops and drops any earlier polling loop before a new token is issued.
                    tokenSource.Cancel();
                    tokenSource.Dispose();
                    tokenSource = null;
                }

                //------------- Tokenの初期化 -------------//
                tokenSource = new CancellationTokenSource();

                CancellationToken token = tokenSource.Token;

                //------------- New Task  -------------//
                New_Tobii_GazeData(token);
            }
        }
        #endregion

        #region スレッド処理部（Tobii）
        // ----- Tobii Gaze_Data 取得スレッド部分 ----- //
        private async void New_Tobii_GazeData(CancellationToken cancelToken)
        {
            //------------- IInteractionLib API の呼び出し -------------//
            intlib = Tobii.InteractionLib.InteractionLibFactory
                    .CreateInteractionLib(Tobii.InteractionLib.FieldOfUse.Interactive);
            // Sizes the display area from the primary-screen resolution with zero offsets; the
            // gaze handler below puts evt.x and evt.y straight into Cursor.Position, so these
            // coordinates are used as screen pixels.
            intlib.CoordinateTransformAddOrUpdateDisplayArea(GI.Resolution.X, GI.Resolution.Y, 0.0f, 0.0f, 0.0f, 0.0f, "");
            intlib.CoordinateTransformSetOriginOffset(0.0f, 0.0f);

            // Blocks until a device connects; this is before the first await, so it runs on the
            // thread that called New_Tobii_GazeData.
            intlib.WaitForDeviceConnection();

            // Announces readiness on standard output; the TM5 connection handler prints the same
            // token.
            Console.WriteLine("StartUp");

            // Fires for each gaze sample inside WaitAndUpdate on the polling thread; the averaging
            // matches TM5Client_ReportEyeData and shares its static buffers.
            intlib.GazePointDataEvent += ((Tobii.InteractionLib.GazePointData evt) =>
            {
                // Locking ar_origin_x keeps a sensitivity change from resetting count and the sums
                // halfway through a sample.
                lock (ar_origin_x) // 感度変更のリセットと重ならない
                if (GI.Mouse_Enable)
                {

                    sum_x = sum_x + evt.x;
                    sum_y = sum_y + evt.y;

                    // Reads the slot this sample overwrites, which holds the sample from
                    // Move_Average steps ago, so it can be dropped from the running sum.
                    double ori_x = ar_origin_x[count % GI.Move_Average];
                    double ori_y = ar_origin_y[count % GI.Move_Average];

                    ar_origin_x[count % GI.Move_Average] = evt.x;
                    ar_origin_y[count % GI.Move_Average] = evt.y;

                    count = count + 1;

                    // No cursor move during warm-up. With Move_Average 30, samples 1 to 30 only
                    // fill the sums; at sample 31 count becomes 31, slot 0 (sample 1) is
                    // subtracted, and the sum covers samples 2 to 31, whose mean becomes the
                    // cursor.
                    if (count > GI.Move_Average)
                    {

                        sum_x = sum_x - ori_x;
                        sum_y = sum_y - ori_y;

                        //------------- 位置の更新 -------------//
                        Cursor.Position = new Point((int)(sum_x / GI.Move_Average), (int)(sum_y / GI.Move_Average));
                    }

                    // Restarts the counter well before int overflow; this also restarts the
                    // warm-up, so the cursor holds still for Move_Average samples.
                    if (count >= 100000000)
                    {
                        count = 0;
                        sum_x = 0;
                        sum_y = 0;
                    }
                }
                else
                {
                    // While the mouse is disabled the average is cleared, so stale points are not
                    // blended with new ones once it is enabled again.
                    if (count != 0)
                    {
                        count = 0;
                        sum_x = 0;
                        sum_y = 0;
                    }
                }
            });

            //------------- WaitAndUpdateループ開始 -------------//
            await Task.Run(() =>
            {
                // ***** 標準入力処理開始 ***** //
                // unity側には反応していることになる
                Task.Run(() => UnityConnectionMethod());

                // Runs until cancellation; each pass pumps the library for up to 1000 ms so queued
                // gaze events fire.
                while (true)
                {
                    try
                    {
                        if (cancelToken.IsCancellationRequested) // Cancel要求確認
                        {
                            Console.WriteLine("Canceled");
                            // Throws OperationCanceledException, which the catch below sees with
                            // cancellation set and turns into a loop exit.
                            cancelToken.ThrowIfCancellationRequested(); // Cancelされた場合は終了を促す
                        }
                        else if (intlib != null)
                        {
                            // ***** 視線データ取得 ***** //
                            lock (GI) intlib?.WaitAndUpdate(1000); // 開放と重ならない
                        }
                    }
                    catch (Exception)
                    {
                        // Any other exception is treated as transient: the loop sleeps one second
                        // and polls again.
                        if (cancelToken.IsCancellationRequested) // 一時的なエラーでは取得を続ける
                            break;
                        Thread.Sleep(1000);
                    }
                }
            }, cancelToken);
        }
        #endregion

        #region スレッド処理部（TM5）
        // ----- Miyasuku.TM5 Gaze_Data 取得スレッド部分 ----- //
        // ***** 視線情報取得（常時呼び出し） ***** //
        private static void TM5Client_ReportEyeData(object sender, ReportEyeDataEventArgs evt)
        {
            // GazePosition is nullable; a sample without a position goes to the else branch and
            // clears the average.
            if (evt.Data.GazePosition.HasValue)
            {
                // Same ring-buffer averaging as the Tobii handler, under the same lock on
                // ar_origin_x.
                lock (ar_origin_x) // 感度変更のリセットと重ならない
                if (GI.Mouse_Enable)
                {
                    sum_x = sum_x + evt.Data.GazePosition.Value.X;
                    sum_y = sum_y + evt.Data.GazePosition.Value.Y;

                    double ori_x = ar_origin_x[count % GI.Move_Average];
                    double ori_y = ar_origin_y[count % GI.Move_Average];

                    ar_origin_x[count % GI.Move_Average] = evt.Data.GazePosition.Value.X;
                    ar_origin_y[count % GI.Move_Average] = evt.Data.GazePosition.Value.Y;

                    count = count + 1;

                    // Same warm-up rule: the cursor moves only once more than Move_Average samples
                    // have arrived since the last reset.
                    if (count > GI.Move_Average)
                    {
                        sum_x = sum_x - ori_x;
                        sum_y = sum_y - ori_y;

                        //------------- 位置の更新 -------------//
                        Cursor.Position = new Point((int)(sum_x / GI.Move_Average), (int)(sum_y / GI.Move_Average));
                    }

                    if (count >= 100000000)
                    {
                        count = 0;
                        sum_x = 0;
                        sum_y = 0;
                    }
                }
                else
                {
                    if (count != 0)
                    {
                        count = 0;
                        sum_x = 0;
                        sum_y = 0;
                    }
                }
            }
            else //------------- 視線情報がない場合および読み取り遮断 -------------//
            {
                // A gap in tracking discards the partial average, so after tracking resumes the
                // cursor waits for Move_Average fresh samples.
                if (count != 0)
                {
                    count = 0;
                    sum_x = 0;
                    sum_y = 0;
                }
            }
        }
        #endregion

        #region スレッド処理部（RUI）
        // ----- 標準入力スレッド部分 ----- //
        // ***** RUIから命令を受信して対応する ***** //
        private void UnityConnectionMethod()
        {
            // Handles one command per line until standard input closes or exit arrives; the
            // command name is the part before the first colon and an argument follows it. Unknown
            // commands are ignored.
            while (true)
            {
                //---------- unity側から入力待機 ----------//
                // unity側から関連情報を送信すると命令受取（そのほか情報の初期化）
                string[] cmd;
                string t_str = "";
                t_str = Console.ReadLine();
                if (t_str == null) return; // 標準入力が閉じられた

                try { cmd = t_str.Split(':'); }
                catch { cmd = new string[1] { t_str }; }

                //---------- unityから取得した受信情報の適用 ----------//
                if (cmd[0] == "mouse_on")
                {
                    // Replies 0 after enabling and 1 after disabling so the caller can confirm the
                    // state.
                    GI.Mouse_Enable = true;

                    //------------- Unity.No1 -------------//
                    Console.WriteLine("0");
                }
                else if (cmd[0] == "mouse_off")
                {
                    GI.Mouse_Enable = false;

                    //------------- Unity.No1 -------------//
                    Console.WriteLine("1");
                }
                else if (cmd[0] == "exit")
                {
                    // _FormClosed releases the devices and calls Application.Exit; the loop
                    // returns so no further lines are read.
                    _FormClosed();
                    return;
                }
                else if (cmd[0] == "TotalChange")
                {
                    //------------- (RUI)UI_Slider.value -------------//
                    int sen = int.Parse(cmd[1]);

                    // This loop is not on the UI thread and Set_SensitivityValue recolours
                    // buttons, so it runs through Invoke and the window length comes back as its
                    // result. Example: TotalChange:1 with Move_Pow 1 sets a window of 45.
                    GI.Move_Average = (int)Invoke(new Func<int>(() => Set_SensitivityValue(sen))); // ボタンの色はUIスレッドで

                    // Reports the new window length prefixed with !, the same reply Button_Change
                    // prints.
                    Console.WriteLine("!" + GI.Move_Average);

                    // The saved value is the level 0 to 4, not the window length, so the next
                    // start rebuilds the length with the device's divisor.
                    EyeMoTMouse_Net5_20210130.Properties.Settings.Default.sensitivity_value = sen;
                    EyeMoTMouse_Net5_20210130.Properties.Settings.Default.Save();
                    lock (ar_origin_x) { count = 0; sum_x = 0; sum_y = 0; } // 平均の長さが変わったので移動平均をやり直す
                }
                else if (cmd[0] == "EyeTracker_Name")
                {
                    if (GI.Miyasuku_Device_CanUse)
                    {
                        Console.WriteLine("Miyasuku_" + GI.Miyasuku_Device_Name);
                    }
                    if (GI.Tobii_Device_CanUse)
                    {
                        Console.WriteLine("Tobii_" + GI.Tobii_Device_Name);
                    }
                }
                else if (cmd[0] == "EyeTracker_Use")
                {
                    Console.WriteLine("Use_" + GI.Use_Device);
                }
            }
        }

        // minリミットマウス移動値を返す
        private int Set_SensitivityValue(int value)
        {
            // Maps level 0 to 4 to a window length in samples, higher levels giving shorter
            // windows and so a quicker but less smoothed cursor, and highlights the matching
            // button. Integer division by Move_Pow: with 3, levels 0 to 3 give 20, 15, 10 and 5;
            // with 1 they give 60, 45, 30 and 15.
            switch (value)
            {
                case 0: // SENSITIVITY_0
                    b_4.BackColor = SystemColors.ButtonShadow;
                    b_3.BackColor = SystemColors.ButtonShadow;
                    b_2.BackColor = SystemColors.ButtonShadow;
                    b_1.BackColor = SystemColors.ButtonShadow;
                    b_0.BackColor = SystemColors.ButtonHighlight;
                    return 60 / GI.Move_Pow;

                case 1: // SENSITIVITY_1
                    b_4.BackColor = SystemColors.ButtonShadow;
                    b_3.BackColor = SystemColors.ButtonShadow;
                    b_2.BackColor = SystemColors.ButtonShadow;
                    b_1.BackColor = SystemColors.ButtonHighlight;
                    b_0.BackColor = SystemColors.ButtonShadow;
                    return 45 / GI.Move_Pow;

                case 2: // SENSITIVITY_2
                    b_4.BackColor = SystemColors.ButtonShadow;
                    b_3.BackColor = SystemColors.ButtonShadow;
                    b_2.BackColor = SystemColors.ButtonHighlight;
                    b_1.BackColor = SystemColors.ButtonShadow;
                    b_0.BackColor = SystemColors.ButtonShadow;
                    return 30 / GI.Move_Pow;

                case 3: // SENSITIVITY_3
                    b_4.BackColor = SystemColors.ButtonShadow;
                    b_3.BackColor = SystemColors.ButtonHighlight;
                    b_2.BackColor = SystemColors.ButtonShadow;
                    b_1.BackColor = SystemColors.ButtonShadow;
                    b_0.BackColor = SystemColors.ButtonShadow;
                    return 15 / GI.Move_Pow;

                case 4: // SENSITIVITY_4
                    b_4.BackColor = SystemColors.ButtonHighlight;
                    b_3.BackColor = SystemColors.ButtonShadow;
                    b_2.BackColor = SystemColors.ButtonShadow;
                    b_1.BackColor = SystemColors.ButtonShadow;
                    b_0.BackColor = SystemColors.ButtonShadow;
                    // Level 4 has fixed lengths: 2 for a divisor of 3 and 5 otherwise.
                    if(GI.Move_Pow == 3)
                    {
                        return 2;
                    }
                    else
                    {
                        return 5;
                    }

                // Levels outside 0 to 4 give 30 / Move_Pow without changing any button colour.
                default:
                    return 30 / GI.Move_Pow;
            }
        }
        #endregion

        #region EyeTracking（接続検出） //-----------------------------------------------// 

        // ----- 使用画面解像度取得 ----- //
        private static Vector2 Check_Resolution()
        {
            // Only the primary screen's bounds are read; the Tobii display area is sized from
            // them.
            int Res_X = Screen.PrimaryScreen.Bounds.Width;
            int Res_Y = Screen.PrimaryScreen.Bounds.Height;

            return new Vector2(Res_X, Res_Y);
        }

        // ----- TOBII　デバイス名取得 ----- //
        private static string CheckDeviceName_Tobii()
        {
            // Opens a Stream Engine context only to read the name of the first device found; the
            // device and context are destroyed before returning.
            IntPtr api;
            Interop.tobii_api_create(out api, null);

            List<string> deviceUrls;
            Interop.tobii_enumerate_local_device_urls(api, out deviceUrls);

            // With no device the context is destroyed and "NotConnecting" is returned, which
            // Init_GazeDevice treats as absent.
            if (deviceUrls.Count == 0)
            {
                Console.WriteLine("Error: No device found");
                Interop.tobii_api_destroy(api);
                return "NotConnecting";
            }

            IntPtr devicePtr;
            // Only the first listed URL is used when several trackers are attached.
            Interop.tobii_device_create(api, deviceUrls[0], Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, out devicePtr);

            string d_name;
            Interop.tobii_get_device_name(devicePtr, out d_name);
            Console.WriteLine("d_name:" + d_name);
            Interop.tobii_device_destroy(devicePtr);
            Interop.tobii_api_destroy(api);

            // Raw names are reduced to the keys the divisor, path and option switches use; an
            // empty name is taken as EYETRACKER4C, and a name matching none of the patterns is
            // returned as is, which later gives divisor 1 and no calibration path.
            if (d_name == "")
            {
                d_name = "EYETRACKER4C";
            }
            else if (d_name.Contains("EyeX"))
            {
                d_name = "EYEX";
            }
            else if (d_name.Contains("Large_Eyetracker_5"))
            {
                d_name = "EYETRACKER5";
            }
            else if (d_name.Contains("Large_PC_Eye_5"))
            {
                d_name = "PCEYE5";
            }

            return d_name;
        }

        // ***** TOBII デバイス移動倍率取得 ***** //
        private static int CheckDevicePow_Tobii(string device_name)
        {
            // Keys come from CheckDeviceName_Tobii; the divisor scales the window lengths in
            // Set_SensitivityValue.
            switch (device_name)
            {
                case "EYETRACKER5":
                    return (int)GazeDevice_Pow.EYETRACKER5;

                case "EYETRACKER4C":
                    return (int)GazeDevice_Pow.EYETRACKER4C;

                case "PCEYE5":
                    return (int)GazeDevice_Pow.PCEYE5;

                case "EYEX":
                    return (int)GazeDevice_Pow.EYEX;

                default:
                    return (int)GazeDevice_Pow.Unknown;
            }
        }

        // ---------- TOBIIキャリブレーションクラス ---------- //
        // ----- キャリブレーション呼び出し ----- //
        private static async void Tobii_Caliblation(string device_name)
        {
            // Mouse control is off while the calibration program runs, so the cursor does not
            // follow gaze during it.
            GI.Mouse_Enable = false;

            await Task.Run(() =>
            {
                Process p = new Process();

                // GetCaliblationPath returns null for unrecognised names; when FileName ends up
                // null the task returns without starting a process.
                p.StartInfo.FileName = PNC.PathNameConverter(GetCaliblationPath(device_name));

                if (p.StartInfo.FileName == null)
                    return;

                // " -Q" for EYETRACKER5, EYETRACKER4C and EYEX; null for PCEYE5 and any other
                // name.
                p.StartInfo.Arguments = GetCaliblationOption(device_name);

                // Needed for Exited to fire; the handler turns mouse control back on when the
                // program ends.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler((object o, EventArgs e) =>
                {
                    GI.Mouse_Enable = true;
                });
                p.Start();
                p.WaitForExit(); // キャリブレーションが終わるまでマウス操作は無効

            });

            // Runs after the task finishes, including when no program was started, so mouse
            // control comes back either way.
            GI.Mouse_Enable = true;
        }

        // ----- デバイスに応じてキャリブレーションソフトのパスを返す関数 ----- //
        private static string GetCaliblationPath(string device_name)
        {
            // For EYETRACKER5 the x86 install location is checked first and the other folder is
            // returned if that file is missing.
            switch (device_name)
            {
                case "EYETRACKER5":
                    if(System.IO.File.Exists(PNC.PathNameConverter("C:\\Program Files (x86)\\Tobii\\Tobii Configuration\\Tobii.Configuration.exe")))
                    {
                        return "C:\\Program Files (x86)\\Tobii\\Tobii Configuration\\Tobii.Configuration.exe";
                    }
                    else
                    {
                        return "C:\\Program Files\\Tobii\\Tobii EyeX\\Tobii.Configuration.exe";
                    }

                case "EYETRACKER4C":
                    return "C:\\Program Files (x86)\\Tobii\\Tobii EyeX Config\\Tobii.EyeX.Configuration.exe";

                case "PCEYE5":
                    return "C:\\Program Files (x86)\\Tobii Dynavox\\Eye Tracking Settings\\TobiiDynavox.EyeTrackingSettings";

                case "EYEX":
                    return "C:\\Program Files (x86)\\Tobii\\Tobii EyeX Config\\Tobii.EyeX.Configuration.exe";

                default:
                    return null;
            }
        }

        // ----- デバイスに応じてキャリブレーションソフトのコマンドライン引数オプションを返す関数 ----- //
        private static string GetCaliblationOption(string device_name)
        {
            switch (device_name)
            {
                case "EYETRACKER5":
                    return " -Q";

                case "EYETRACKER4C":
                    return " -Q";

                case "PCEYE5":
                    return null;

                case "EYEX":
                    return " -Q";

                default:
                    return null;
            }
        }

        // ----- TM5デバイス名確認 ----- //
        private static string CheckDeviceName_Miyasuku()
        {
            //------------- ログ出力先を追加 -------------//
            ApplicationTraceSource.Source.Listeners.Add(new TextWriterTraceListener("TM5.log"));

            // Only trace output at Warning level and above reaches the TM5.log listener added
            // above.
            ApplicationTraceSource.Source.Switch.Level = SourceLevels.Warning;

            //------------- TM5接続状態確認関数 -------------//
            try {
                //------------- TM5のクラスを初期化して変数に突っ込む -------------//
                tm5 = new TM5Client();

                //------------- 初期化 -------------//
                tm5.Initialize();

                //------------- USBポートから抜かれた時のイベントを追加 -------------//
                tm5.ReportConnectionResult += TM5Client_ReportConnectionResult;

                //------------- 視線データの取得時にイベントを追加 -------------//
                tm5.ReportEyeData += TM5Client_ReportEyeData;

                //------------- 接続 -------------//
                tm5.Connect();

                // --------------------------------------------//
                bool device_chk = tm5.CheckDeviceConnected();

                //------------- TM5が非接続時の処理 -------------//
                if (!device_chk)
                {
                    //------------- TM5の開放 -------------//
                    tm5.Dispose();

                    // The returned name contains "Not", so Init_GazeDevice marks TM5 unusable.
                    return "NotConnecting";
                }

                // CheckDevicePow_Miyasuku recognises only "TM5"; any other reported name gives
                // divisor 1.
                return tm5.Name;

            }
            catch (Exception)
            {
                // Any exception during setup or connection also yields a name containing "Not".
                return "Not";
            }
        }
        /// <summary>
        /// Both cases give 1 in GazeDevice_Pow, so TM5 window lengths are undivided.
        /// </summary>
        private static int CheckDevicePow_Miyasuku(string device_name)
        {
            switch (device_name)
            {
                case "TM5":
                    return (int)GazeDevice_Pow.TM5;

                default:
                    return (int)GazeDevice_Pow.Unknown;
            }
        }

        // ---------- TM5キャリブレーションクラス ---------- //
        private static async void Miyasuku_NormalCaliblation(string device_name)
        {
            // Mouse control is cleared for the duration of the Calibrate call; the method contains
            // no await, so it runs entirely on the caller's thread.
            GI.Mouse_Enable = false;

            // Calibration starts only if the client reports it can calibrate; otherwise mouse
            // control is restored at once.
            if (tm5.CanCalibrate)
            {
                tm5.Calibrate();
            }

            GI.Mouse_Enable = true;
        }
        private static async void Miyauku_OnePointCalibration(string device_name)
        {
            // Same pattern as the normal calibration, using the one-point routine when the client
            // allows it.
            GI.Mouse_Enable = false;

            if (tm5.CanOnePointCalibrate)
            {
                tm5.CalibrateWithOnePoint();
            }

            GI.Mouse_Enable = true;
        }

        //------------- USBポートから抜かれた時のイベント-------------//
        private static void TM5Client_ReportConnectionResult(object sender, ReportConnectionResultEventArgs e)
        {
            // Prints the same StartUp token the Tobii path emits once its device connects.
            Console.WriteLine("StartUp");
        }

        //------------- USBポートからの入出力のイベント-------------//
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // On arrival, removal or node change, the TM5 client is disconnected if it no longer
            // reports a connected device.
            if (msg == WM_DEVICECHANGE)
            {
                if ((wParam.ToInt64() == DBT_DEVICEARRIVAL) || (wParam.ToInt64() == DBT_DEVICEREMOVECOMPLETE) || (wParam.ToInt64() == DBT_DEVNODES_CHANGED))
                {
                    if (!tm5.CheckDeviceConnected())
                    {
                        tm5.Disconnect();
                    }
                }
            }
            return IntPtr.Zero;
        }
        #endregion //-----------------------------------------------//

        #region イベント
        #region フォーム・ボタンイベント

        // ***** フォーム起動時の初期化 ***** //
        private void Init_Form()
        {
            // Static reference used by the static and event helpers to minimise and reactivate
            // this window.
            currentform = this;

            // ウインドウを最小化
            currentform.WindowState = FormWindowState.Minimized;

            // Close禁止
            RemoveMenu(GetSystemMenu(this.Handle, 0), SC_CLOSE, MF_BYCOMMAND);

            // 最大化禁止
            this.MaximizeBox = false;
        }
        
        // アプリケーション終了時に前回起動で生成された非同期処理のCancelを実行
        private async void _FormClosed()
        {
            // Can run more than once: Close, Esc, the exit command, and FormClosed, which
            // Application.Exit itself raises. The null checks on tokenSource, intlib and tm5 make
            // later calls skip work already done.
            if (GI.Tobii_Device_CanUse)
            {
                //------------- Cancel  -------------//
                await Task.Run(() =>
                {
                    // Cancelling stops the polling loop at its next check; WaitAndUpdate may still
                    // be inside its 1000 ms wait, which the lock below waits out.
                    if (tokenSource != null)
                    {
                        tokenSource.Cancel();
                        tokenSource.Dispose();
                        tokenSource = null;
                    }
                });

                //------------- IInteractionLibを開放 -------------//
                if(intlib != null)
                {
                    lock (GI) { intlib?.Dispose(); intlib = null; } // 更新中は待ち、二度目の終了処理では開放しない
                }
            }

            //------------- TM5を開放 -------------//
            if (GI.Miyasuku_Device_CanUse)
            {
                // Exceptions while detaching or disposing the TM5 client are ignored so
                // Application.Exit below still runs.
                try
                {
                    if (tm5 != null)
                    {
                        //------------- Eventの削除 + TM5の開放 -------------//
                        tm5.ReportConnectionResult -= TM5Client_ReportConnectionResult;
                        tm5.ReportEyeData -= TM5Client_ReportEyeData;
                        tm5.Dispose();
                        tm5 = null;
                    }
                }
                catch (Exception)
                {

                }
            }

            //------------- Applicationを開放 -------------//
            Application.Exit();
        }

        // Form_1 Load時のFormの固定表示を解除
        private void EyeMoTMouse_Form_Load(object sender, EventArgs e)
        {
            // Formサイズ変更禁止
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            // TopMost is cleared if set, so the window stacks like other windows.
            if (currentform.TopMost == true)
            {
                currentform.TopMost = false;
            }
        }

        // ***** 移動感度ボタン_共通イベント ***** //
        private void Button_Change(object sender, EventArgs e)
        {
            // Clicks are ignored when no tracker is in use, leaving the saved level unchanged.
            if (!GI.Miyasuku_Device_CanUse && !GI.Tobii_Device_CanUse)
                return;

            // Used only if the sender's name matches no case; then level 3 is saved while
            // Move_Average keeps its value.
            int press_num = 3;

            Button b = sender as Button;

            if (b != null)
            {
                // Gaze handlers skip samples while this is false, so none are averaged during the
                // switch.
                GI.Mouse_Enable = false;

                // Each case highlights its button and sets the window length; Set_SensitivityValue
                // applies the same colours again.
                switch (b.Name)
                {
                    case "b_0":
                        press_num = 0;
                        // デザインの変更
                        b_4.BackColor = SystemColors.ButtonShadow;
                        b_3.BackColor = SystemColors.ButtonShadow;
                        b_2.BackColor = SystemColors.ButtonShadow;
                        b_1.BackColor = SystemColors.ButtonShadow;
                        b_0.BackColor = SystemColors.ButtonHighlight;

                        GI.Move_Average = Set_SensitivityValue(press_num);
                        break;

                    case "b_1":
                        press_num = 1;
                        // デザインの変更
                        b_4.BackColor = SystemColors.ButtonShadow;
                        b_3.BackColor = SystemColors.ButtonShadow;
                        b_2.BackColor = SystemColors.ButtonShadow;
                        b_1.BackColor = SystemColors.ButtonHighlight;
                        b_0.BackColor = SystemColors.ButtonShadow;

                        GI.Move_Average = Set_SensitivityValue(press_num);
                        break;

                    case "b_2":
                        press_num = 2;
                        // デザインの変更
                        b_4.BackColor = SystemColors.ButtonShadow;
                        b_3.BackColor = SystemColors.ButtonShadow;
                        b_2.BackColor = SystemColors.ButtonHighlight;
                        b_1.BackColor = SystemColors.ButtonShadow;
                        b_0.BackColor = SystemColors.ButtonShadow;

                        GI.Move_Average = Set_SensitivityValue(press_num);
                        break;

                    case "b_3":
                        press_num = 3;
                        // デザインの変更
                        b_4.BackColor = SystemColors.ButtonShadow;
                        b_3.BackColor = SystemColors.ButtonHighlight;
                        b_2.BackColor = SystemColors.ButtonShadow;
                        b_1.BackColor = SystemColors.ButtonShadow;
                        b_0.BackColor = SystemColors.ButtonShadow;

                        GI.Move_Average = Set_SensitivityValue(press_num);
                        break;

                    case "b_4":
                        press_num = 4;
                        // デザインの変更
                        b_4.BackColor = SystemColors.ButtonHighlight;
                        b_3.BackColor = SystemColors.ButtonShadow;
                        b_2.BackColor = SystemColors.ButtonShadow;
                        b_1.BackColor = SystemColors.ButtonShadow;
                        b_0.BackColor = SystemColors.ButtonShadow;

                        if(GI.Move_Pow == 3)
                        {
                            GI.Move_Average = Set_SensitivityValue(press_num);
                        }
                        else
                        {
                            GI.Move_Average = Set_SensitivityValue(press_num);
                        }

                        break;
                }

                // Reports the new window length on standard output, like the TotalChange reply.
                Console.WriteLine("!" + GI.Move_Average);

                // Persists the level, not the length, so Init_GazeDevice can rebuild the length
                // with the device's divisor on the next start.
                EyeMoTMouse_Net5_20210130.Properties.Settings.Default.sensitivity_value = press_num;
                EyeMoTMouse_Net5_20210130.Properties.Settings.Default.Save();

                // Restarts the average under the handlers' lock so old sums are not divided by the
                // new length.
                lock (ar_origin_x)
                {
                count = 0;
                sum_x = 0;
                sum_y = 0;
                }
                // Sets mouse control on regardless of its earlier value, so a click here undoes a
                // previous mouse_off from standard input.
                GI.Mouse_Enable = true;
            }
        }

        // ***** EYETOMOUSE Close ***** //
        private void Close_Button_Click(object sender, EventArgs e)
        {
            _FormClosed();
        }

        // ***** EYETOMOUSE Minimize ***** //
        private void Minimize_Button_Click(object sender, EventArgs e)
        {
            currentform.WindowState = FormWindowState.Minimized;
        }

        // ***** EYETOMOUSE KeyDown ***** //
        private void EyeMoTMouse_Form_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the designer, so these keys reach the form even when a child
            // button has focus.
            switch(e.KeyData)
            {
                case Keys.Escape:
                    _FormClosed();
                    break;

                case Keys.Space:
                    // Clicks at the current cursor position, which the gaze handlers keep at the
                    // averaged gaze point while mouse control is on.
                    Click_Event();
                    // The click can move focus elsewhere; after 500 ms DelayActive activates this
                    // form again so later Space and Esc presses land here.
                    DelayActive(currentform);
                    break;
            }
        }

        // ***** Tobii キャリブレーションソフトを開くイベント ***** //
        private void cal_button_tobii_Click(object sender, EventArgs e)
        {
            // The async calibration keeps running after this handler returns.
            Tobii_Caliblation(GI.Tobii_Device_Name);
        }

        // ***** TM5 キャリブレーションソフトを開くイベント ***** //
        private void cal_btn_miyasuku1_Click(object sender, EventArgs e)
        {
            Miyasuku_NormalCaliblation(GI.Miyasuku_Device_Name);
        }
        private void cal_btn_miyasuku2_Click(object sender, EventArgs e)
        {
            Miyauku_OnePointCalibration(GI.Miyasuku_Device_Name);
        }
        #endregion
        #region ウィンドウイベント
        // ----- a2pに触れた時にform1のフォーカスを外す処理 ----- //
        private static async void DelayActive(Form f)
        {
            // Called from the key handler, the await resumes on the UI thread, so Activate runs on
            // the thread that owns the form.
            await Task.Delay(500);
            f.Activate();
        }

        // Form_1 Closed時にプログラムを開放
        private void EyeMoTMouse_Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing by any route leads into the same teardown.
            _FormClosed();
        }
        #endregion

        #region マウス操作（クリック）
        // ----- EyeMoTMouseが有効になっている画面への視線クリックイベント ----- //
        private void Click_Event()
        {
            // Press and release together make one left click at the current cursor position.
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }
        private void Click_Down()
        {
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
        }
        private void Click_Up()
        {
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
        }
        #endregion
        #endregion

        #region 変数定義
        // 移動平均用のリスト
        private static List<double> origin_x = new List<double>();
        private static List<double> origin_y = new List<double>();

        // 移動平均用の配列（生成後最大値は不変なのでパフォーマンス向上的にはこっち）
        private static double[] ar_origin_x = new double[60];
        /// <summary>
        /// 60 slots match the largest window Set_SensitivityValue returns (60 / 1), so the index
        /// count % Move_Average stays below 60 for every length it produces.
        /// </summary>
        private static double[] ar_origin_y = new double[60];

        // 移動平均用のリストのカウント用
        private static double sum_x = 0;
        /// <summary>
        /// Running sums of the last Move_Average x and y values once warmed up; kept as doubles so
        /// fractional gaze coordinates add up without rounding.
        /// </summary>
        private static double sum_y = 0;
        /// <summary>
        /// Samples since the last reset; it drives both the ring index and the warm-up check.
        /// </summary>
        private static int count = 0;

        // Gazeデータを格納するクラス
        private class GazeInfo
        {
            /// <summary>
            /// Filled by Check_Resolution; New_Tobii_GazeData sizes the display area from it.
            /// </summary>
            public Vector2 Resolution { get; set; }

            public int Resolution_X { get; set; }
            public int Resolution_Y { get; set; }

            /// <summary>
            /// Read by both gaze handlers on their own threads and written by the buttons, the
            /// calibration methods and standard-input commands.
            /// </summary>
            public bool Mouse_Enable { get; set; }
            /// <summary>
            /// Window length in samples; every value Set_SensitivityValue returns lies between 2
            /// and 60.
            /// </summary>
            public int Move_Average { get; set; }
            /// <summary>
            /// Divisor from GazeDevice_Pow, 1 or 3, applied to the window lengths.
            /// </summary>
            public int Move_Pow { get; set; }

            public string Tobii_Device_Name { get; set; }
            public bool Tobii_Device_CanUse { get; set; }

            public string Miyasuku_Device_Name { get; set; }
            public bool Miyasuku_Device_CanUse { get; set; }


            /// <summary>
            /// Echoed by the EyeTracker_Use command; stays null when no device is usable.
            /// </summary>
            public string Use_Device { get; set; }
        }

        /// <summary>
        /// Integer pair used for the screen resolution.
        /// </summary>
        public class Vector2
        {
            public int X { get; set; }
            public int Y { get; set; }

            public Vector2(int _x, int _y)
            {
                X = _x;
                Y = _y;
            }
        }

        /// <summary>
        /// Divisors per device key: EYETRACKER5 and PCEYE5 share 3 and the rest are 1; callers only
        /// cast them to int.
        /// </summary>
        private enum GazeDevice_Pow
        {
            EYETRACKER5 = 3,
            EYETRACKER4C = 1,
            PCEYE5 = 3,
            Unknown = 1,
            TM5 = 1,
            EYEX = 1
        }
        #endregion
    }
}
