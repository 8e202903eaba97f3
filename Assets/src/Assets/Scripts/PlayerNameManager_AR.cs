/*
 * Holds the player name being typed as a static character list shared with the AR key panels, and
 * mirrors it into a TMP input field. Awake creates fresh static lists, so keys must not touch them
 * before it runs. Update rewrites the field only when the list's count differs from the last seen
 * count.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;

public class PlayerNameManager_AR : MonoBehaviour
{
    public static List<char> NameList;

    public static List<GameObject> WordPadList;

    [SerializeField]
    TMP_InputField InputNameText = default;

    int count;


    public void Awake()
    {
        NameList = new List<char>();

        WordPadList = new List<GameObject>();

        InputNameText.text = "";
        count = NameList.Count;

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void Update()
    {
        if (count != NameList.Count)
        {
            string text = "";

            foreach (var ch in NameList)
            {
                text += ch.ToString();
            }

            InputNameText.text = text;

            count = NameList.Count;
        }
    }

    public void InputFildTextChange()//inputfildで文字が変化したときに呼ばれる関数
    {
        // Replaces the list with the field's characters and leaves count unchanged, so the next
        // Update rewrites the field from the list with the same text.
        NameList = InputNameText.text.ToList();
        InputNameText.caretPosition = NameList.Count;
    }

    public void ClickedExchangeButton_EnglishToHiragana()
    {
        string Exchange_EnglishToHiragana = WordExchangeManager.Exchange_EnglishToHiragana(InputNameText.text);

        char[] chars = Exchange_EnglishToHiragana.ToCharArray();

        NameList.Clear();

        NameList.AddRange(chars);

        // count is synced before the text is set, so Update does not rewrite the field.
        count = NameList.Count;

        InputNameText.text = Exchange_EnglishToHiragana;

    }
}
