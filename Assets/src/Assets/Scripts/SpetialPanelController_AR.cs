/*
 * Implements a gaze or pointer special key for the AR keyboard, timed like the other key panels:
 * hovering 0.2 s shows a shrinking circle and reaching 1.2 s calls Clicked. The "UpArrow" key
 * swaps the two characters on every word panel in the shared list. "LeftArrow" removes the last
 * character of the shared name list. Either way, Delay then pauses the timer for one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;

public class SpetialPanelController_AR : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    Image gazeCircle = default;

    [SerializeField]
    Text thisWordText = default;


    private const float STARTTIME = 0.2f;
    private const float MAXTIME = 1.2f;

    public string key;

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

        gazeCircleScale = gazeCircle.transform.localScale;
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
        switch (key)
        {
            case "UpArrow":

                // Each object in WordPadList needs a WordPanelController_AR component.
                foreach (GameObject WordPad in PlayerNameManager_AR.WordPadList)
                {
                    WordPad.GetComponent<WordPanelController_AR>().ConvertWord();

                }

                break;


            case "LeftArrow":

                // An empty name is left as it is.
                if (PlayerNameManager_AR.NameList.Count != 0)
                {
                    PlayerNameManager_AR.NameList.RemoveAt(PlayerNameManager_AR.NameList.Count - 1);
                }

                break;
        }

        StartCoroutine("Delay");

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



    /// <summary>
    /// Resets time and stops dwell timing for one second, so holding the gaze repeats the key about
    /// every 2.2 s (1.0 s pause plus 1.2 s dwell).
    /// </summary>
    IEnumerator Delay()
    {
        time = 0;

        delayFlag = true;
        yield return new WaitForSeconds(1.0f);
        delayFlag = false;



    }

}
