// Stand-in for Miyasuku.TM5 (EyeTech TM5 client): a device is present when EYEMOT_TM5_DEVICE holds its name
using System;
using System.Diagnostics;
using System.Threading;

namespace Miyasuku.TM5
{
    public static class ApplicationTraceSource
    {
        public static readonly TraceSource Source = new TraceSource("Miyasuku.TM5");
    }

    public struct GazePoint
    {
        public double X, Y;
    }

    public class EyeData
    {
        public GazePoint? GazePosition;
    }

    public class ReportEyeDataEventArgs : EventArgs
    {
        public EyeData Data;
    }

    public class ReportConnectionResultEventArgs : EventArgs { }

    public class TM5Client : IDisposable
    {
        bool connected, active;
        public event EventHandler<ReportEyeDataEventArgs> ReportEyeData;
        public event EventHandler<ReportConnectionResultEventArgs> ReportConnectionResult;

        public string Name { get; private set; }
        public bool CanCalibrate => connected;
        public bool CanOnePointCalibrate => connected;

        public void Initialize() => Name = Environment.GetEnvironmentVariable("EYEMOT_TM5_DEVICE");

        public void Connect()
        {
            connected = Name != null;
            if (connected) ReportConnectionResult?.Invoke(this, new ReportConnectionResultEventArgs());
        }

        public bool CheckDeviceConnected() => connected;

        // 視線データの送信を始める: 1 回の更新で 1 サンプル
        public void Activate()
        {
            if (!connected || active) return;
            active = true;
            var gaze = new EyeTrackers.GazeFile();
            new Thread(() =>
            {
                while (active)
                {
                    if (gaze.Next(out float x, out float y))
                        ReportEyeData?.Invoke(this, new ReportEyeDataEventArgs { Data = new EyeData { GazePosition = new GazePoint { X = x, Y = y } } });
                    else
                        Thread.Sleep(10);
                }
            }) { IsBackground = true }.Start();
        }

        // キャリブレーション (スタンドインには画面が無いので、行ったことを標準エラーに記す)
        public void Calibrate() => Console.Error.WriteLine("TM5 Calibrate");
        public void CalibrateWithOnePoint() => Console.Error.WriteLine("TM5 CalibrateWithOnePoint");

        public void Disconnect() => connected = active = false;
        public void Dispose() => Disconnect();
    }
}
