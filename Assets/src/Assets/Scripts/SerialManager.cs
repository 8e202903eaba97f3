/*
 * Sends ASCII command strings to the VibeMan over a serial port that is opened on first use.
 * Decport opens the port if needed and returns the digits of the port name as a number, or -1 if
 * the port is not open. Write and PortReset both go through Decport, so a failed open is tried
 * again on every Write.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using UnityEngine;

// VibeMan(バイブ出力箱)へのシリアル通信
// ポートは環境変数 EYEMOT_SERIAL_PORT (例: COM3, /dev/pts/3)、無ければ最初に見つかったポート
public static class SerialManager
{
    private const int BAUD_RATE = 9600;
    private static Stream stream;

    public static string comPortStr { get; private set; } = "未接続";

    // ポートを開いて番号を返す(開けなければ -1)
    public static int Decport
    {
        get
        {
            if (stream == null) Open();
            // "0" is prefixed so a name without digits still parses: COM3 gives 3, /dev/pts/3
            // gives 3, and a name with no digits gives 0.
            return stream != null ? int.Parse("0" + new string(comPortStr.Where(char.IsDigit).ToArray())) : -1;
        }
    }

    static void Open()
    {
        string name = Environment.GetEnvironmentVariable("EYEMOT_SERIAL_PORT") ?? SerialPort.GetPortNames().FirstOrDefault();
        // The status is reset before the attempt, so a failed open leaves it reading as not
        // connected.
        comPortStr = "未接続";
        if (name == null) return;
        try
        {
            try
            {
                var port = new SerialPort(name, BAUD_RATE) { WriteTimeout = 500 };
                port.Open();
                stream = port.BaseStream;
            }
            catch (IOException) when (name.StartsWith("/dev/pts/"))
            {
                // 疑似端末(socat 等)は Mono の SerialPort が DTR を設定できず開けないので、ファイルとして開く
                stream = new FileStream(name, FileMode.Open, FileAccess.Write);
            }
            comPortStr = name;
        }
        catch (Exception e)
        {
            Debug.Log("SerialPort " + name + ": " + e.Message);
        }
    }

    public static void PortReset()
    {
        stream?.Close();
        stream = null;
        // Reading Decport reopens the port immediately.
        _ = Decport;
    }

    // "8:<ch>:<ms>\n" 等のコマンドをASCIIでそのまま送る
    public static void Write(string message)
    {
        if (Decport < 0)
        {
            Debug.Log("SerialPort not open: " + message);
            return;
        }
        var bytes = Encoding.ASCII.GetBytes(message);
        // On a real serial port, a write that stalls for the 500 ms WriteTimeout throws, and the
        // exception goes to the caller.
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }
}
