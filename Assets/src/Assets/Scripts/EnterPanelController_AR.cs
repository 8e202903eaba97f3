/*
 * Implements a gaze or pointer key on the AR keyboard. While the pointer stays over it, Update
 * advances a timer, shows a shrinking circle after 0.2 s and calls Clicked at 1.2 s. Clicked calls
 * AudioNameSet(false) on the scene's AudioRecoder. For the "Enter" key it also resets the timer
 * and circle and hides the object tagged "keybord_ar". Leaving the key resets the circle and the
 * timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;

public class EnterPanelController_AR : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    Image gazeCircle = default;

    private GameObject keyBoardPanel;

    /// <summary>
    /// Dwell timing in seconds: the circle appears at STARTTIME and Clicked fires at MAXTIME.
    /// </summary>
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

        // Starting scale of the circle, restored whenever the dwell resets.
        gazeCircleScale = gazeCircle.transform.localScale;

        // The keyboard panel is found by tag once here; Clicked hides it when the key is "Enter".
        keyBoardPanel = GameObject.FindWithTag("keybord_ar");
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

                    // Shrinks linearly from the recorded scale: 0.2 s gives full size, 0.7 s half,
                    // 1.2 s zero.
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
        AudioRecoder audioRecoder = FindObjectOfType<AudioRecoder>();

        audioRecoder.AudioNameSet(false);

        //エンターキーが押された時
        if (key == "Enter")
        {
            string yourName = "";
            for (int i = 0; i < PlayerNameManager_AR.NameList.Count; i++)
            {
                yourName += (PlayerNameManager_AR.NameList[i].ToString());
            }

            time = 0;
            mouseOver = false;

            gazeCircle.transform.localScale = gazeCircleScale;
            gazeCircle.enabled = false;

            keyBoardPanel.SetActive(false);
        }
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
