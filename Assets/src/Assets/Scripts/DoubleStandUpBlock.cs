/*
 * Quits on Awake when another process with the same name is running; an upper bound above 0 means
 * at least two.
 */
using UnityEngine;
using System.Diagnostics;

public class DoubleStandUpBlock : MonoBehaviour
{
    private const string mutex_name = "EyeMoT_BoxApp";
    void Awake()
    {
        if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).GetUpperBound(0) > 0)
        {
            UnityEngine.Debug.Log("同じアプリがすでに起動しています.");
            Application.Quit();
        }
    }
}
