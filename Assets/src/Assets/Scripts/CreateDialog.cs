/*
 * Builds a two-button dialog from the "Dialog_Canvas" prefab in Resources, filling its title, body
 * and button labels; a null label hides that button. Either button quits the application and
 * destroys the dialog.
 */
using BayatGames.SaveGameFree;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dialog生成用 変換しやすいように別クラスで作成
/// </summary>
public class CreateDialog : MonoBehaviour
{
    /// <summary>
    /// ダイアログを作成する関数
    /// </summary>
    /// <param name="title">ダイアログのタイトル</param>
    /// <param name="body">ダイアログの本文</param>
    /// <param name="no_button">ダイアログにのせる否定ボタンのテキスト</param>
    /// <param name="yes_button">ダイアログにのせる肯定ボタンのテキスト</param>
    public static void CreateDialog_Method(string title,string body, string no_button,string yes_button)
    {
        var obj = (GameObject)Resources.Load("Dialog_Canvas");
        GameObject g = Instantiate(obj);


        var texts = g.GetComponentsInChildren<TextMeshProUGUI>();
        var buttons = g.GetComponentsInChildren<Button>();
        // Relies on child order: the first two TextMeshProUGUI components are title and body, and
        // buttons[0] and buttons[1] are the no and yes buttons.
        texts[0].text = title;
        texts[1].text = body;
        if (no_button == null)
            buttons[0].gameObject.SetActive(false);
        else
            buttons[0].GetComponentInChildren<TextMeshProUGUI>().text = no_button;
        if (yes_button == null)
            buttons[1].gameObject.SetActive(false);
        else
            buttons[1].GetComponentInChildren<TextMeshProUGUI>().text = yes_button;

        buttons[0].onClick.AddListener(() => { Application.Quit(); Destroy(g); });
        buttons[1].onClick.AddListener(() => { Application.Quit(); Destroy(g); });
    }
}
