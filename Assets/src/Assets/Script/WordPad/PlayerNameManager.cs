/*
 * Holds the shared typing state of the name keyboard. NameList stores one single-character string
 * per typed character, and WordPadList holds the word pads that shift toggles. Awake creates both
 * lists and seeds the name from the saved value, and Update redraws the input text whenever the
 * list's length changes.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using BayatGames.SaveGameFree;

public class PlayerNameManager : MonoBehaviour
{
    const string NAMEKEY = "PlayerName";

    [SerializeField] private TMP_Text playerNameText;
    [SerializeField] private TMP_Text InputNameText;

    /// <summary>
    /// Last length drawn. Update compares only lengths, so edits that keep the same count are not
    /// redrawn here.
    /// </summary>
    int count;

    public static List<string> NameList { get; private set; }

    public static System.Collections.Generic.List<GameObject> WordPadList;

    // Start is called before the first frame update
    void Awake()
    {
        // Created in Awake so CreateWordPad.Start and the pad controllers find the lists ready.
        NameList = new List<string>();
        WordPadList = new List<GameObject>();
        // ▼ロード
        string intext = SaveGame.Load<string>(NAMEKEY, "");

        // ▲ロード

        playerNameText.text = intext;
        InputNameText.text = intext;

        // Splits the name into one-character strings, so "Ab" becomes "A" and "b".
        for(int i = 0; i < intext.Length; i++)
        {
            NameList.Add(intext.Substring(i, 1));
        }
        count = NameList.Count;

    }

    // Update is called once per frame
    void Update()
    {
        if(count != NameList.Count)
        {
            string tempText = "";

            foreach(string text in NameList)
            {
                tempText += text;
            }

            InputNameText.text = tempText;

            count = NameList.Count;

        }
    }

    /// <summary>
    /// count is left unchanged here, so the next Update may rebuild the same text once.
    /// </summary>
    public void SetInputfield(string value)
    {
        NameList.Clear();
        for (int i = 0; i < value.Length; i++)
        {
            NameList.Add(value.Substring(i, 1));
        }
        InputNameText.text = value;
    }
}
