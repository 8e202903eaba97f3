/*
 * Builds an on-screen keyboard at start under wordPadParent. It instantiates 27 character keys in
 * three staggered rows of 10, 9 and 8, plus left-arrow, up-arrow and enter keys. Each character
 * key takes a lower and an upper character from the two parallel arrays and is added to
 * PlayerNameManager_AR.WordPadList. ClickedEnabledBtn later brings the keyboard to the front and
 * shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateWordPad_AR : MonoBehaviour
{
    [SerializeField]
    GameObject wordPadParent;
    [SerializeField]
    GameObject wordPad;
    [SerializeField]
    GameObject spetialPad;
    [SerializeField]
    GameObject enterPad;
    [SerializeField]
    Sprite upArrowImage;
    [SerializeField]
    Sprite leftArrowImage;
    [SerializeField]
    Sprite enterArrowImage;
    [SerializeField]
    GameObject canvas;


    /// <summary>
    /// Each row starts 48 units further right than the one above, at -328, -280 and -232; keys are
    /// SPACE_X apart and rows SPACE_Y apart.
    /// </summary>
    const float START_FX = -328;
    const float START_SX = START_FX + 48;
    const float START_TX = START_SX + 48;

    const float SPACE_X = 64;

    const float START_Y = -24;
    const float SPACE_Y = -72;

    /// <summary>
    /// Keys per row; 10 + 9 + 8 = 27 matches the length of both word arrays.
    /// </summary>
    const int FIRSTLINE = 10;
    const int SECONDLINE = 9;
    const int THIRDLINE = 8;

    /// <summary>
    /// secondWords must stay index-aligned with firstWords, because index i gives a key both of its
    /// characters.
    /// </summary>
    string[] firstWords = { "q", "w", "e", "r", "t", "y", "u", "i", "o", "p", "a", "s", "d", "f", "g", "h", "j", "k", "l", "z", "x", "c", "v", "b", "n", "m", "." };
    string[] secondWords = { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P", "A", "S", "D", "F", "G", "H", "J", "K", "L", "Z", "X", "C", "V", "B", "N", "M", "-" };

    void Start()
    {
        CreateKeyBoard();
    }

    // Update is called once per frame
    void Update()
    {

    }
    void CreateKeyBoard()
    {
        // Textの作成
        for (int i = 0; i < firstWords.Length; i++)
        {
            GameObject wordPanel = Instantiate(wordPad, Vector3.zero, Quaternion.identity);
            wordPanel.GetComponent<WordPanelController_AR>().thisFirstWord = firstWords[i].ToCharArray()[0];
            wordPanel.GetComponent<WordPanelController_AR>().thisSecondWord = secondWords[i].ToCharArray()[0];
            // Setting parent keeps the world position, but localPosition below overwrites it.
            wordPanel.transform.parent = wordPadParent.transform;
            wordPanel.transform.localScale = new Vector3(1, 1, 1) * 0.8f;
            wordPanel.transform.rotation = wordPadParent.transform.rotation;


            float start = START_FX;
            float line_y = START_Y;
            int line = FIRSTLINE;
            int display_index = i;
            // Indices 0–9 form row one, 10–18 row two and 19–26 row three; e.g. i = 26 ('.') gets
            // display_index 7, x = -232 + 64 * 7 = 216 and y = -24 - 144 = -168.
            if (i > 9 && i < 19)
            {
                start = START_SX;
                line_y += SPACE_Y;
                display_index = i - FIRSTLINE;
                line = SECONDLINE;
            }
            else if (i >= 19)
            {
                start = START_TX;
                line_y += SPACE_Y * 2;
                // i - 8 - 11 equals i - 19, the key's index within row three.
                display_index = i - THIRDLINE - 11;
                line = THIRDLINE;
            }
            wordPanel.transform.localPosition = new Vector3(start + SPACE_X * (display_index % line), line_y, 0.0f);
            PlayerNameManager_AR.WordPadList.Add(wordPanel);
        }


        // 特殊機能
        for (int i = 0; i < 2; i++)
        {
            GameObject spetialPanel = Instantiate(spetialPad, Vector3.zero, Quaternion.identity);
            spetialPanel.transform.parent = wordPadParent.transform;
            spetialPanel.transform.localScale = new Vector3(1, 1, 1) * 0.8f;
            spetialPanel.transform.rotation = wordPadParent.transform.rotation;

            if (i == 0)
            {
                spetialPanel.transform.Find("ArrowImage").GetComponent<Image>().sprite = leftArrowImage;
                spetialPanel.GetComponent<SpetialPanelController_AR>().key = "LeftArrow";
                // The left arrow sits at the end of the first row: -328 + 640 + 24 = 336, past 'p'
                // at 248.
                spetialPanel.transform.localPosition = new Vector3(START_FX + SPACE_X * 10 + 24, START_Y, 0.0f);
            }
            else if (i == 1)
            {
                spetialPanel.transform.Find("ArrowImage").GetComponent<Image>().sprite = upArrowImage;
                spetialPanel.GetComponent<SpetialPanelController_AR>().key = "UpArrow";
                // The up arrow goes on row three at x -320, left of 'z' at -232.
                spetialPanel.transform.localPosition = new Vector3(START_FX + 8, START_Y + SPACE_Y * 2, 0.0f);
            }
        }

        // エンター

        GameObject enterPanel = Instantiate(enterPad, Vector3.zero, Quaternion.identity);
        enterPanel.transform.parent = wordPadParent.transform;
        enterPanel.transform.localScale = new Vector3(1, 1, 1) * 0.8f;
        enterPanel.transform.Find("ArrowImage").GetComponent<Image>().sprite = enterArrowImage;
        enterPanel.GetComponent<EnterPanelController_AR>().key = "Enter";
        // Enter sits at x 328, halfway between rows two and three: -24 + (-72 * 3 / 2) = -132.
        enterPanel.transform.localPosition = new Vector3(-START_FX, START_Y + SPACE_Y * 3 / 2, 0.0f);
        enterPanel.transform.rotation = wordPadParent.transform.rotation;
    }


    public void ClickedEnabledBtn()
    {
        // Moving it last among its siblings makes the UI draw it above them before it is shown.
        wordPadParent.transform.SetAsLastSibling();
        wordPadParent.SetActive(true);
    }
}
