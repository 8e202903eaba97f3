/*
 * Reads and writes panel layout settings in a Windows INI file through the kernel32 profile-string
 * functions. SetIniValue stores one PanelSettingInfo per numbered section, using each property
 * name as the key and joining the arrays with commas. GetPanelSettingValue rebuilds the object
 * from the same section by reading each key and splitting on commas. Both sides build the section
 * name the same way, so they must change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

public class IniFileManager : MonoBehaviour
{
    /// <summary>
    /// GetPanelSettingValue also checks this path with File.Exists, which resolves it against the
    /// working directory.
    /// </summary>
    private static string INIFile_Path = "./RemoteVibeman.ini";

    [DllImport("kernel32.dll")]
    private static extern int GetPrivateProfileString(
        string lpApplicationName, // セクション名
        string lpKeyName, // キー名
        string lpDefault, // データがなかった時の初期値
        StringBuilder lpReturnedstring, // データが入るバッファ
        uint nSize,
        string lpFileName);

    [DllImport("kernel32.dll")]
    private static extern int WritePrivateProfileString(
        string lpAppName, // セクション名
        string lpKeyName, // キー名
        string lpString, // 書き込むデータ
        // データが入っているファイルのパス名。

        // ファイルのパス ファイルがカレントディレクトリと同じなら、
        // ファイル名だけでよいし、省略可
        string lpFileName
        );

    /// <summary>
    /// GetPrivateProfileString returns nSize-1 when a value is cut short, so the loop doubles the
    /// buffer (512, 1024, …) and reads again until the value fits. A missing key returns the empty
    /// default.
    /// </summary>
    public static string GetIniValue(string section, string key)
    {
        StringBuilder buffer = new StringBuilder(512);
        while (GetPrivateProfileString(section, key, string.Empty, buffer, Convert.ToUInt32(buffer.Capacity), INIFile_Path) == buffer.Capacity - 1) // INIFile_Pathを実行中のカレントディレクトリと同じにしているので、ファイル名だけ
            buffer.Capacity *= 2; // 入りきらなければバッファを広げて読み直す

        return buffer.ToString();
    }

    public static void SetIniValue(string writesectionnumber, PanelSettingInfo psi)
    {
        // The brackets are part of the name passed to the API, and GetPanelSettingValue builds the
        // identical string; "3" gives "[section_3]".
        string sectionValue = "[section_" + writesectionnumber + "]";
        WritePrivateProfileString(sectionValue, GetName<string>(() => psi.CreatePanelNumber), psi.CreatePanelNumber, INIFile_Path); // INIFile_Pathを実行中のカレントディレクトリと同じにしているので、ファイル名だけ
        char spChar = ',';
        // Elements are joined with ',' and later split on ',', so an element that itself contains
        // a comma comes back as several elements.
        WritePrivateProfileString(sectionValue, GetName<string[]>(() => psi.ImageName), string.Join(spChar.ToString(), psi.ImageName), INIFile_Path);
        WritePrivateProfileString(sectionValue, GetName<string[]>(() => psi.WorkNumber), string.Join(spChar.ToString(), psi.WorkNumber), INIFile_Path);
        WritePrivateProfileString(sectionValue, GetName<string[]>(() => psi.ScaleNumber), string.Join(spChar.ToString(), psi.ScaleNumber), INIFile_Path);
        WritePrivateProfileString(sectionValue, GetName<string[]>(() => psi.RotateNumber), string.Join(spChar.ToString(), psi.RotateNumber), INIFile_Path);
        WritePrivateProfileString(sectionValue, GetName<string[]>(() => psi.MoveNumber_X), string.Join(spChar.ToString(), psi.MoveNumber_X), INIFile_Path);
        WritePrivateProfileString(sectionValue, GetName<string[]>(() => psi.MoveNumber_Y), string.Join(spChar.ToString(), psi.MoveNumber_Y), INIFile_Path);
    }

    /// <summary>
    /// Returns the name of the member the lambda reads; () =&gt; psi.ImageName gives "ImageName". A
    /// body that is not a plain member access fails the cast.
    /// </summary>
    public static string GetName<T>(Expression<Func<T>> e)
    {
        var member = (MemberExpression)e.Body;
        return member.Member.Name;
    }

    public class PanelSettingInfo
    {
        public string CreatePanelNumber { get; set; }
        public string[] ImageName { get; set; }
        public string[] WorkNumber { get; set; }
        public string[] ScaleNumber { get; set; }
        public string[] RotateNumber { get; set; }
        public string[] MoveNumber_X { get; set; }
        public string[] MoveNumber_Y { get; set; }
    }


    /// <summary>
    /// A coroutine that yields each field value as it is read and the filled PanelSettingInfo last,
    /// so the caller must run it to the end and take the final Current. A missing file is only
    /// logged: every read then returns "", and Split turns that into a one-element array holding
    /// "".
    /// </summary>
    public static IEnumerator GetPanelSettingValue(string readsectionnumber)
    {
        if (File.Exists(INIFile_Path))
        {
            Debug.Log("INI_EXIST");
        }
        else
        {
            Debug.Log("Missing_INI_File : " + INIFile_Path);
        }

        string sectionValue = "[section_" + readsectionnumber + "]";
        Debug.Log("readsectionnumber" + string.Format(sectionValue));

        char spChar = ',';

        PanelSettingInfo ret = new PanelSettingInfo();
        yield return ret.CreatePanelNumber =
            GetIniValue(string.Format(sectionValue), GetName<string>(() => ret.CreatePanelNumber));
        yield return ret.ImageName =
            GetIniValue(string.Format(sectionValue), GetName<string[]>(() => ret.ImageName)).Split(spChar);
        yield return ret.WorkNumber =
            GetIniValue(string.Format(sectionValue), GetName<string[]>(() => ret.WorkNumber)).Split(spChar);
        yield return ret.ScaleNumber =
            GetIniValue(string.Format(sectionValue), GetName<string[]>(() => ret.ScaleNumber)).Split(spChar);
        yield return ret.RotateNumber =
            GetIniValue(string.Format(sectionValue), GetName<string[]>(() => ret.RotateNumber)).Split(spChar);
        yield return ret.MoveNumber_X =
            GetIniValue(string.Format(sectionValue), GetName<string[]>(() => ret.MoveNumber_X)).Split(spChar);
        yield return ret.MoveNumber_Y =
            GetIniValue(string.Format(sectionValue), GetName<string[]>(() => ret.MoveNumber_Y)).Split(spChar);
        Debug.Log("CreatePanelNumber: " + GetIniValue(string.Format(sectionValue), GetName<string>(() => ret.CreatePanelNumber)));
        foreach (var i in ret.ImageName)
        {
            Debug.Log("ImageName:" + i);
        }
        foreach (var i in ret.WorkNumber)
        {
            Debug.Log("WorkNumber:" + i);
        }
        foreach (var i in ret.ScaleNumber)
        {
            Debug.Log("ScaleNumber:" + i);
        }
        foreach (var i in ret.RotateNumber)
        {
            Debug.Log("RotateNumber:" + i);
        }
        foreach (var i in ret.MoveNumber_X)
        {
            Debug.Log("MoveNumber_X:" + i);
        }
        foreach (var i in ret.MoveNumber_Y)
        {
            Debug.Log("MoveNumber_Y:" + i);
        }

        yield return ret;
    }
}
