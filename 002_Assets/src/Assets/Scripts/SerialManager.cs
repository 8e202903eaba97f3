using System;
using System.IO.Ports;
using System.Linq;
using UnityEngine;

// VibeMan(バイブ出力箱)へのシリアル通信
// ポートは環境変数 EYEMOT_SERIAL_PORT (例: COM3, /dev/pts/3)、無ければ最初に見つかったポート
public static class SerialManager
{
    private const int BAUD_RATE = 9600;
    private static SerialPort port;

    public static string comPortStr { get; private set; } = "未接続";

    // ポートを開いて番号を返す(開けなければ -1)
    public static int Decport
    {
        get
        {
            if (port == null || !port.IsOpen) Open();
            return port != null && port.IsOpen ? int.Parse("0" + new string(port.PortName.Where(char.IsDigit).ToArray())) : -1;
        }
    }

    static void Open()
    {
        string name = Environment.GetEnvironmentVariable("EYEMOT_SERIAL_PORT") ?? SerialPort.GetPortNames().FirstOrDefault();
        port = null;
        comPortStr = "未接続";
        if (name == null) return;
        try
        {
            port = new SerialPort(name, BAUD_RATE) { NewLine = "\n", WriteTimeout = 500 };
            port.Open();
            comPortStr = name;
        }
        catch (Exception e)
        {
            Debug.Log("SerialPort " + name + ": " + e.Message);
            port = null;
        }
    }

    public static void PortReset()
    {
        port?.Close();
        port = null;
        _ = Decport;
    }

    // "8:<ch>:<ms>\n" 等のコマンドをそのまま送る
    public static void Write(string message)
    {
        if (Decport < 0)
        {
            Debug.Log("SerialPort not open: " + message);
            return;
        }
        port.Write(message);
    }
}
