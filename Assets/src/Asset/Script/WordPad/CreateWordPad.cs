/*
 * Builds the on-screen gaze keyboard at startup. It makes one word pad per character pair from the
 * two arrays, lays them out in four staggered rows under wordPadParent, and then adds a backspace
 * pad, a shift pad and an enter pad. Each word pad is registered in PlayerNameManager.WordPadList
 * so the shift pad can later swap every key's labels. ClickedEnabledBtn and VisibleKeypad show or
 * hide the whole keyboard, and VisibleKeypad first restores the saved name into the input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateWordPad : MonoBehaviour
{
    [SerializeField] private GameObject wordPadParent;

    [SerializeField] private GameObject wordPad;
    [SerializeField] private GameObject spetialPad;
    [SerializeField] private GameObject enterPad;

    [SerializeField] private Sprite upArrowImage;
    [SerializeField] private Sprite leftArrowImage;
    [SerializeField] private Sprite enterArrowImage;

    [SerializeField] private GameObject canvas;

    /// <summary>
    /// Lower-case face of each key. Index i pairs with secondWords[i], so both arrays must keep the
    /// same length of 37, which is the sum of the row sizes 10, 10, 9 and 8.
    /// </summary>
    private string[] firstWords = {"1", "2", "3", "4", "5", "6", "7","8","9","0",
                                   "q", "w", "e", "r", "t", "y", "u","i","o","p",
                                   "a", "s", "d", "f", "g", "h", "j","k","l",
                                   "z", "x", "c", "v", "b", "n", "m", "."
    };

    private string[] secondWords = {"!", "@", "#", "$", "%", "^", "&","*","(",")",
                                    "Q", "W", "E", "R", "T", "Y", "U","I","O","P",
                                    "A", "S", "D", "F", "G", "H", "J","K","L",
                                    "Z", "X", "C", "V", "B", "N", "M","-"
    };

    /// <summary>
    /// Left edge x of rows one to four, each shifted 60 to the right of the row above to stagger
    /// the keys.
    /// </summary>
    private const float START_FX = -460;
    private const float START_SX = -400;
    private const float START_TX = -340;
    private const float START_FOX = -280;
    private const float SPACE_X = 80;
    private const float START_Y = 30;
    private const float SPACE_Y = -90;

    /// <summary>
    /// Keys per row; their sum, 37, matches the length of the character arrays.
    /// </summary>
    private const int FIRSTLINE = 10;
    private const int SECONDLINE = 10;
    private const int THIRDLINE = 9;
    private const int FOURTHLINE = 8;
    // Start is called before the first frame update
    void Start()
    {
        CreateKeyBoard();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private const string NAMEKEY = "PlayerName";

    void CreateKeyBoard()
    {
        for (int i = 0; i < firstWords.Length; i++)
        {
            GameObject tempObj = Instantiate(wordPad, Vector3.zero, Quaternion.identity);
            tempObj.GetComponent<WordPanelController>().thisFirstWord = firstWords[i];
            tempObj.GetComponent<WordPanelController>().thisSecondWord = secondWords[i];
            // Assigning the parent keeps the world scale, so localScale is set back to 1 right
            // after.
            tempObj.transform.parent = wordPadParent.transform;
            tempObj.transform.localScale = new Vector3(1f, 1f, 1f);
            tempObj.transform.rotation = wordPadParent.transform.rotation;
            float x = START_FX;
            float y = START_Y;
            int maxItem = FIRSTLINE;
            int j = i;

            // Rows are chosen from the highest index down: 29 to 36 go to row four, 20 to 28 to
            // row three and 10 to 19 to row two. For i = 25, j = 5, x = -340 + 80 * 5 = 60 and y =
            // 30 - 180 = -150.
            if(i >= 29)
            {
                x = START_FOX;
                y += SPACE_Y * 3;
                j = i - 29;
                maxItem = FOURTHLINE;
            }
                
            else if(i >= 20)
            {
                x = START_TX;
                y += SPACE_Y * 2;
                j = i - 20;
                maxItem = THIRDLINE;
            }
            else if(i >= 10)
            {
                x = START_SX;
                y += SPACE_Y;
                j = i - 10;
                maxItem = SECONDLINE;
            }

            // j is always below maxItem, so the modulo leaves it unchanged.
            tempObj.transform.localPosition = new Vector3(x + (SPACE_X * (j % maxItem)), y, 0f);
            // Registered so the shift pad can reach every word pad; this relies on
            // PlayerNameManager.Awake having created the list first.
            PlayerNameManager.WordPadList.Add(tempObj);
        }


        for (int i = 0; i < 2; i++)
        {
            GameObject tempObj = Instantiate(spetialPad, Vector3.zero, Quaternion.identity);
            tempObj.transform.parent = wordPadParent.transform;
            tempObj.transform.localScale = new Vector3(1f, 1f, 1f);
            tempObj.transform.rotation = wordPadParent.transform.rotation;
            if (i == 0)
            {
                tempObj.transform.Find("ArrowImage").GetComponent<Image>().sprite = leftArrowImage;
                tempObj.GetComponent<SpetialPanelController>().key = "LeftArrow";
                // The backspace pad sits at x = 440, to the right of row one, whose last key is at
                // x = 260.
                tempObj.transform.localPosition = new Vector3(START_FX + 900, START_Y, 0f);
            }
            else if(i == 1)
            {
                tempObj.transform.Find("ArrowImage").GetComponent<Image>().sprite = upArrowImage;
                tempObj.GetComponent<SpetialPanelController>().key = "UpArrow";
                // The shift pad sits at (-410, -240), to the left of row four.
                tempObj.transform.localPosition = new Vector3(START_FX + 50, START_Y - 270, 0f);
            }
        }
        {
            GameObject tempObj = Instantiate(enterPad, Vector3.zero, Quaternion.identity);
            tempObj.transform.parent = wordPadParent.transform;
            tempObj.transform.localScale = new Vector3(1f, 1f, 1f);
            tempObj.transform.Find("ArrowImage").GetComponent<Image>().sprite = enterArrowImage;
            tempObj.GetComponent<EnterPanelController>().key = "Enter";
            // The enter pad sits below the backspace pad, at y = -105, between the heights of rows
            // two and three.
            tempObj.transform.localPosition = new Vector3(START_FX + 900, START_Y - 135, 0f);
            tempObj.transform.rotation = wordPadParent.transform.rotation;
        }
    }

    public void ClickedEnabledBtn() {
        // Moving the object to the end of its parent's children draws it above sibling UI.
        wordPadParent.transform.SetAsLastSibling();
        wordPadParent.SetActive(true);

    }

    public void VisibleKeypad(bool visible)
    {
        // Reloading the saved name discards any characters typed but not confirmed with enter.
        FindObjectOfType<PlayerNameManager>().SetInputfield(BayatGames.SaveGameFree.SaveGame.Load<string>(NAMEKEY, ""));
        wordPadParent.SetActive(visible);
    }
}
