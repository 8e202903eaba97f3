/*
 * Shows the licence canvas until a licence file under StreamingAssets holds "OK" on its first
 * line. Accepting overwrites the file with "OK" followed by the time and the user, machine and
 * hardware details, then hides the canvas. Declining writes "No" and quits the application.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LicenceAcseptManager : MonoBehaviour
{
    static readonly string LicencePath = Application.streamingAssetsPath + @"\LicenceAccept.txt";
    const string LicenceAcceptName = "LicenceAccept";

    [SerializeField]
    Canvas LicenceCanvas;
    [SerializeField]
    Button Y_Btn;
    [SerializeField]
    Button N_Btn;
    [SerializeField]
    AudioSource selectSE;

    private void Awake()
    {
        // Listeners are added before the file check, so both buttons work whenever the canvas is
        // shown.
        Y_Btn.onClick.AddListener(() =>
        {
            // Passing false overwrites the file instead of appending, so only the latest answer is
            // kept.
            StreamWriter sw = new StreamWriter(LicencePath, false);
            sw.WriteLine("OK");
            sw.WriteLine("Date:" + System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
            sw.WriteLine("UserName:" + System.Environment.UserName);
            sw.WriteLine("Host:" + System.Environment.MachineName);
            sw.WriteLine("OS:" + SystemInfo.operatingSystem);
            sw.WriteLine("CPU:" + SystemInfo.processorType);
            sw.WriteLine("GPU:" + SystemInfo.graphicsDeviceName);
            sw.WriteLine("GPU_API:" + SystemInfo.graphicsDeviceType);
            sw.WriteLine("Memory:" + SystemInfo.systemMemorySize + "MB");
            sw.Close();
            LicenceCanvas.enabled = false;
            selectSE.Play();
        });

        N_Btn.onClick.AddListener(() =>
        {
            StreamWriter sw = new StreamWriter(LicencePath, false);
            sw.WriteLine("No");
            sw.Close();
            Application.Quit();
            selectSE.Play();
        });

        // Only the first line is read; a missing file, an empty first line or anything other than
        // "OK" shows the canvas.
        if (File.Exists(LicencePath))
        {
            string data;
            using (StreamReader sr = new StreamReader(LicencePath))
            {
                data = sr.ReadLine();
            }
            if (data != "OK")
            {
                LicenceCanvas.enabled = true;
            }
            else
            {
                LicenceCanvas.enabled = false;
            }
        }
        else
        {
            LicenceCanvas.enabled = true;
        }



    }
}
