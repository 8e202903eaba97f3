/*
 * Implements a gaze or pointer character key for the AR keyboard that shows two characters. On
 * dwell (circle after 0.2 s, Clicked at 1.2 s) it appends the first character to
 * PlayerNameManager_AR.NameList, whose Update then shows it in the name field. ConvertWord, called
 * by the UpArrow special key, swaps which character is first, so the same key can enter either
 * one. Delay blocks timing for a second after each entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;


public class WordPanelController_AR : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public char thisFirstWord;

    public char thisSecondWord;

    public char thisthirdWord;

    [SerializeField]
    Image gazeCircle = default;

    [SerializeField]
    TMP_Text firstWordText;

    [SerializeField]
    TMP_Text secondWordText;

    private const float STARTTIME = 0.2f;
    private const float MAXTIME = 1.2f;

    private bool mouseOver;

    private bool delayFlag;

    private float circleScale;
    private float time;
    private float gazeDelayTime;

    private Vector3 gazeCircleScale;


    void Start()
    {
        
        time = 0;
        gazeDelayTime = 0.1F;
        circleScale = 0;

        delayFlag = false;

        mouseOver = false;

        // Starting scale of the circle, restored whenever the pointer leaves.
        gazeCircleScale = gazeCircle.transform.localScale;

        // Labels show the characters set in the inspector until ConvertWord swaps them.
        firstWordText.text = thisFirstWord.ToString();
        secondWordText.text = thisSecondWord.ToString();
    }

    void Update()
    {
        if (mouseOver)
        {
            if (!(delayFlag))
            {
                time += Time.deltaTime;

                if (time >= STARTTIME)
                {
                    if (!(gazeCircle.enabled))
                    {
                        gazeCircle.enabled = true;
                    }

                    // Scale falls linearly from full at 0.2 s to half at 0.7 s and zero at 1.2 s.
                    circleScale = gazeCircleScale.x - (time - STARTTIME) * gazeCircleScale.x;

                    gazeCircle.transform.localScale = new Vector3(circleScale, circleScale);

                    if (time >= MAXTIME)
                    {
                        Clicked();
                    }
                }
            }
        }
    }

    public void Clicked()
    {
        // Ignored during the one-second pause, so one dwell adds only one character.
        if (!(delayFlag))
        {
            //名前のListに文字を追加
            PlayerNameManager_AR.NameList.Add(thisFirstWord);

            StartCoroutine("Delay");
        }
    }

    /// <summary>
    /// Swaps the two characters and their labels; only the first one is ever added to the name.
    /// </summary>
    public void ConvertWord()
    {
        //文字の逆変換
        char cache = thisFirstWord;
        thisFirstWord = thisSecondWord;
        thisSecondWord = cache;


        //文字の表示の改変
        firstWordText.text = thisFirstWord.ToString();
        secondWordText.text = thisSecondWord.ToString();

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;
        gazeCircle.transform.localScale = gazeCircleScale;
        gazeCircle.enabled = false;

        if (gazeCircle.enabled)
        {
            gazeCircle.enabled = false;
        }

        time = 0;
    }

    

    IEnumerator Delay()
    {
        time = 0;

        delayFlag = true;
        yield return new WaitForSeconds(1.0f);
        delayFlag = false;
        


    }


}
