/*
 * Runs a three-state gaze recording control: start, stop and reset. A sprite shows each state, and
 * the step counter is static, so it carries across scenes. Starting shows a 3 s countdown, primes
 * each panel's gaze data for the current scene, starts GazeView and runs an on-screen timer.
 * Stopping collects one Vector2 per panel, builds the heat map and halts the timer. Resetting
 * clears the panels and GazeView and shows "0s". Start hides the control in scenes 0 and 2, and in
 * scene 3 while PhotonNetwork is connected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class GazeManager : MonoBehaviour
{
    private GazeView GV;
    [SerializeField] Sprite[] gazecontrol_sprites;
    [SerializeField] Image gazecontrol_image;
    /// <summary>
    /// 0 = ready, 1 = recording (including the countdown), 2 = stopped; it also indexes
    /// gazecontrol_sprites.
    /// </summary>
    public static int gazecontrol_process;

    // Start is called before the first frame update
    void Start()
    {
        var scene = SceneManager.GetActiveScene();
        switch (scene.buildIndex)
        {
            //マルチ(選択シーン)
            case 0:
                gazecontrol_image.transform.parent.gameObject.SetActive(false);
                break;
            //個人
            case 2:
                gazecontrol_image.transform.parent.gameObject.SetActive(false);
                break;
            //グループ
            case 3:
                if (PhotonNetwork.connected)
                {
                    gazecontrol_image.transform.parent.gameObject.SetActive(false);
                }
                break;
        }
        GV = FindObjectOfType<GazeView>();
    }

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.H))
        {
            // The H key advances the same cycle but passes false, so a stop made from the keyboard
            // uses the other heat-map mode.
            GazeControlButton(false);
        }
    }

    /// <summary>
    /// Same as the bool overload with true.
    /// </summary>
    public void GazeControlButton()
    {
        switch (gazecontrol_process)
        {
            case 0:
                StartCoroutine(PanelGazeData_Start());
                gazecontrol_process = 1;
                break;
            case 1:
                if (countdownpanel_obj.activeSelf) return; //カウントダウン中は止めない
                PanelGazeData_Stop(true);
                gazecontrol_process = 2;
                break;
            case 2:
                PanelGazeData_Reset();
                gazecontrol_process = 0;
                break;
        }
        gazecontrol_image.sprite = gazecontrol_sprites[gazecontrol_process];
    }

    public void GazeControlButton(bool which)
    {
        switch (gazecontrol_process)
        {
            case 0:
                StartCoroutine(PanelGazeData_Start());
                // The state becomes 1 before the countdown finishes, so a press during the
                // countdown hits the return below and leaves even the sprite unchanged.
                gazecontrol_process = 1;
                break;
            case 1:
                if (countdownpanel_obj.activeSelf) return; //カウントダウン中は止めない
                PanelGazeData_Stop(which);
                gazecontrol_process = 2;
                break;
            case 2:
                PanelGazeData_Reset();
                gazecontrol_process = 0;
                break;
        }
        gazecontrol_image.sprite = gazecontrol_sprites[gazecontrol_process];
    }

    //IEnumerator開始命令
    IEnumerator PanelGazeData_Start()
    {
        //カウントダウン開始
        yield return StartCoroutine(CountDown_Coroutine(3));

        var scene = SceneManager.GetActiveScene();
        int scene_num = scene.buildIndex;
        // Panels come from OnlinePortPanelStates in scene 1 and from GroupSessionLocal in scene 3
        // when offline; in other scenes only GazeView and the timer start.
        switch (scene_num)
        {
            //オンライン
            case 1:
                foreach (GameObject thisobj in FindObjectOfType<OnlinePortPanelStates>().panel_objs)
                {
                    thisobj.GetComponent<ButtonMouseOver>().MyGazeData_First();
                }
                break;
            //グループ
            case 3:
                if (PhotonNetwork.connected)
                {

                }
                else
                {
                    foreach (GameObject thisobj in FindObjectOfType<GroupSessionLocal>().panel_objs)
                    {
                        thisobj.GetComponent<ButtonMouseOver>().MyGazeData_First();
                    }
                }
                break;
        }

        //コルーチンの開始

        GV.StartMethod();

        timercount_coroutine = TimerCount();
        StartCoroutine(timercount_coroutine);
        yield break;
    }

    /// <summary>
    /// Rebuilt on every stop, with one entry per panel in panel_objs order; it stays empty in
    /// scenes that have no panels.
    /// </summary>
    public List<Vector2> px_time_list { get; set; }

    //IEnumerator終了命令
    private void PanelGazeData_Stop(bool which)
    {
        px_time_list = new List<Vector2>();
        //trueだったらDB処理する, falseだったら強制終了したときはDB処理しない
        var scene = SceneManager.GetActiveScene();
        int scene_num = scene.buildIndex;
        switch (scene_num)
        {
            //オンライン
            case 1:
                foreach (GameObject thisobj in FindObjectOfType<OnlinePortPanelStates>().panel_objs)
                {
                    px_time_list.Add(thisobj.GetComponent<ButtonMouseOver>().MyGazeData_Stop(scene_num));
                }
                break;
            //グループ
            case 3:
                if (PhotonNetwork.connected)
                {

                }
                else
                {
                    foreach (GameObject thisobj in FindObjectOfType<GroupSessionLocal>().panel_objs)
                    {
                        px_time_list.Add(thisobj.GetComponent<ButtonMouseOver>().MyGazeData_Stop(scene_num));
                    }
                }
                break;
        }

        GV.HeatMapCrateing(which);

        //コルーチンを止める
        StopCoroutine(timercount_coroutine);
    }

    private void PanelGazeData_Reset()
    {
        var scene = SceneManager.GetActiveScene();
        int scene_num = scene.buildIndex;
        switch (scene_num)
        {
            //オンライン
            case 1:
                foreach (GameObject thisobj in FindObjectOfType<OnlinePortPanelStates>().panel_objs)
                {
                    thisobj.GetComponent<ButtonMouseOver>().MyGazeData_Reset(scene_num);
                }
                break;
            //グループ
            case 3:
                if (PhotonNetwork.connected)
                {

                }
                else
                {
                    foreach (GameObject thisobj in FindObjectOfType<GroupSessionLocal>().panel_objs)
                    {
                        thisobj.GetComponent<ButtonMouseOver>().MyGazeData_Reset(scene_num);
                    }
                }
                break;
        }

        GV.ResetMethod();
        timer_text.text = 0.ToString("F0") + "s";
    }

    [SerializeField] TextMeshProUGUI timer_text;
    float timer;

    IEnumerator timercount_coroutine;

    /// <summary>
    /// F0 rounds to whole seconds, so 2.6 s displays as "3s".
    /// </summary>
    IEnumerator TimerCount()
    {
        timer = 0f;
        while (true)
        {
            timer += Time.deltaTime;
            timer_text.text = timer.ToString("F0") + "s";
            yield return new WaitForEndOfFrame();
        }
    }

    [SerializeField] GameObject countdownpanel_obj;

    /// <summary>
    /// Counts down from count_time once per frame. With 3, values just under 3 show "3", and the
    /// last half second shows "0" before the loop ends at or below zero and the panel hides.
    /// </summary>
    IEnumerator CountDown_Coroutine(float count_time)
    {
        if (!countdownpanel_obj.activeSelf)
        {
            countdownpanel_obj.SetActive(true);
        }

        var text = countdownpanel_obj.GetComponentInChildren<TextMeshProUGUI>();

        float timer = count_time;

        while (true)
        {
            timer -= Time.deltaTime;

            text.text = timer.ToString("F0");

            if (timer <= 0)
            {
                break;
            }

            yield return null;
        }

        if (countdownpanel_obj.activeSelf)
        {
            countdownpanel_obj.SetActive(false);
        }
    }
}
