/*
 * One character key of the gaze keyboard, holding a primary and a secondary character. After 1.2
 * seconds of hover Clicked appends the primary character to PlayerNameManager.NameList. Delay then
 * pauses counting for one second and resets the timer, so a held gaze types one character about
 * every 2.2 seconds. ConvertWord, called by the shift pad, swaps the two characters and their
 * labels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

public class WordPanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Set by CreateWordPad before Start runs, and Start copies them into the labels.
    /// </summary>
    public string thisFirstWord;
    public string thisSecondWord;
    [SerializeField] Image gazeCircle;
    [SerializeField] private TMP_Text firstWordText;
    [SerializeField] private TMP_Text secondWordText;

    // Start is called before the first frame update
    void Start()
    {
        time = 0f;

        gazeDelayTime = 0.1f;

        circleScale = 0.0f;

        delayFlag = false;

        mouseOver = false;

        gazeCircleScale = gazeCircle.transform.localScale;

        firstWordText.text = thisFirstWord;

        secondWordText.text = thisSecondWord;
    }

    // Update is called once per frame
    void Update()
    {
        if (mouseOver)
        {
            if (delayFlag == false)
            {
                time += Time.deltaTime;
                if (time >= STARTTIME)
                {
                    if (gazeCircle.enabled == false)
                        gazeCircle.enabled = true;
                    // Full circle at 0.2 s, shrinking to zero at 1.2 s, so at time 0.7 it is half
                    // size.
                    circleScale = (gazeCircleScale.x) - ((time - STARTTIME) * (gazeCircleScale.x));
                    gazeCircle.transform.localScale = new Vector3(circleScale, circleScale);

                    if (time >= MAXTIME)
                    {
                        Clicked();
                    }
                }
            }
        }
    }

    private const float STARTTIME = 0.2f;
    private const float MAXTIME = 1.2f;


    public void Clicked()
    {
        // This guard repeats the check in Update, so a call from elsewhere during the pause adds
        // nothing.
        if (delayFlag == false)
        {

            // Always the primary character, which after an odd number of shifts is the one from
            // the second array.
            PlayerNameManager.NameList.Add(thisFirstWord);

            StartCoroutine("Delay");
        }
    }

    public void ConvertWord()
    {
        string tempWord = thisFirstWord;

        thisFirstWord = thisSecondWord;
        thisSecondWord = tempWord;

        firstWordText.text = thisFirstWord;
        secondWordText.text = thisSecondWord;

    }

    bool mouseOver;

    bool delayFlag;

    float circleScale;

    float time;

    float gazeDelayTime;

    Vector3 gazeCircleScale;

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;

        gazeCircle.transform.localScale = gazeCircleScale;

        if (gazeCircle.enabled == true)
            gazeCircle.enabled = false;

        // Resetting the timer means a new hover has to wait the full 1.2 seconds again.
        time = 0f;
    }

    private IEnumerator Delay()
    {
        time = 0f;
        delayFlag = true;

        yield return new WaitForSeconds(1f);
        delayFlag = false;
    }
}
