/*
 * Draws a trail of UI line segments between successive gaze points and deletes each segment about
 * one interval after it was drawn. GazeLinkLineManager receives screen points, joins each new
 * point to the previous one, and files the segment under a 0.5 s time slot taken from a running
 * timer. FixedUpdate advances that timer and, once it passes the interval, deletes the slot that
 * has aged out. Start loads the trail settings from OptionManager after a short delay and clears
 * any old segments. Turning the static flag off wipes the trail once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GazeLinkLine_Create : MonoBehaviour
{
    [SerializeField] Transform gazeLinkLineCanvas_Transform;
    [SerializeField] GameObject gazeLinkLine_Obj;
    [SerializeField] GameObject gazePointer_Obj;
    [SerializeField] Toggle gazeTrace_Toggle;

    [SerializeField] GameObject gazeTraceValueChangeCover_Obj;

    Dictionary<float, List<GameObject>> gazeLinkLineObj_Dic;
    List<List<GameObject>> gazeLinkLineObj_List_List;

    /// <summary>
    /// Static, so the last loaded settings carry over to new instances until Start reloads them
    /// from OptionManager.
    /// </summary>
    static float gazeLinkLineInterval = 3f;
    static bool gazeLinkLineFlag = false;
    static Color gazeLinkLineColor = new Color(1, 0, 0);
    static float gazeLinkLineSize = 5f;
    //ラインを作れる間隔を調整
    const float gazeLinkLineRejectTime = 0.5f;
    //時間計測必須の為に必要
    float gazeLinkLineTimer = 0f;
    int loops;
    /// <summary>
    /// (-1, -1) marks "no previous point"; every method checks only x == -1.
    /// </summary>
    Vector2 _oldGazePoint = new Vector2(-1, -1);

    GameObject g_obj;

    IEnumerator traceCreateCoroutine;

    /// <summary>
    /// Also re-run by StateReset_Method. The flag is held false during the waits so that no
    /// segments are drawn while the settings reload. The cover is made transparent if the trace was
    /// on, and dimmed if it was off and not already shown.
    /// </summary>
    IEnumerator Start()
    {
        if (gazeTraceValueChangeCover_Obj != null)
        {
            if (gazeLinkLineFlag)
            {
                gazeTraceValueChangeCover_Obj.GetComponent<Image>().color = new Color(0, 0, 0, 0);
            }
            else
            {
                if (!gazeTraceValueChangeCover_Obj.activeSelf)
                {
                    gazeTraceValueChangeCover_Obj.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);
                }
            }

            gazeTraceValueChangeCover_Obj.SetActive(true);
        }

        // Forcing the flag off here also means the FixedUpdate wipe branch runs if a trail was
        // still on screen.
        gazeLinkLineFlag = false;

        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(0.5f);

        gazeLinkLineInterval = OptionManager.GazeTrace_Time;
        gazeLinkLineFlag = OptionManager.GazeTrace_Flag;
        gazeLinkLine_Obj.GetComponent<Image>().color = new Color(OptionManager.GazeTrace_Color.r, OptionManager.GazeTrace_Color.g, OptionManager.GazeTrace_Color.b, 1f);
        gazeLinkLineSize = OptionManager.GazeTrace_Width;

        if (g_obj == null)
        {
            g_obj = Instantiate(gazePointer_Obj);
        }
        g_obj.GetComponent<SpriteRenderer>().enabled = false;

        loops = -1;

        if (gazeLinkLineObj_Dic == null)
        {
            gazeLinkLineObj_Dic = new Dictionary<float, List<GameObject>>();
        }
        else
        {
            //以下リセット部分

            gazeLinkLineTimer = 0f;
            _oldGazePoint = new Vector2(-1, -1);
            //ゲームオブジェクトを消していく処理
            foreach (KeyValuePair<float, List<GameObject>> pair in gazeLinkLineObj_Dic)
            {
                foreach (GameObject destroyobj in pair.Value)
                {
                    Destroy(destroyobj);
                }
            }
            gazeLinkLineObj_Dic.Clear();
        }

        if (gazeTrace_Toggle != null)
        {
            gazeTrace_Toggle.isOn = true;

            // Removing listeners first stops repeated Start runs from stacking duplicate handlers
            // on the toggle.
            gazeTrace_Toggle.onValueChanged.RemoveAllListeners();
            gazeTrace_Toggle.onValueChanged.AddListener((bool a) =>
            {
                gazeLinkLineFlag = gazeTrace_Toggle.isOn;
            });
        }

        yield return new WaitForEndOfFrame();
        // Read again after isOn was forced true, so the saved option, not the toggle, decides the
        // starting state.
        gazeLinkLineFlag = OptionManager.GazeTrace_Flag;

        if (gazeTraceValueChangeCover_Obj != null)
        {
            //使われるので変更しない
            if (gazeLinkLineFlag)
            {
                gazeTraceValueChangeCover_Obj.SetActive(false);
            }
            else
            {
                gazeTraceValueChangeCover_Obj.GetComponent<Image>().color = new Color(0, 0, 0, 0.6f);
            }
        }
    }

    //引数に入れます
    public IEnumerator GazeLinkLineManager(Vector2 point)
    {
        if (!gazeLinkLineFlag)
        {
            yield break;
        }

        // Slot number at the time the point arrives, for example 1.2 s / 0.5 s gives slot 2.
        int timeSlot = (int)(gazeLinkLineTimer / gazeLinkLineRejectTime);

        //何か地点が存在したら,存在しない場合は処理を行わない(初期化用座標に基づく)
        if (_oldGazePoint.x == -1)
        {
            _oldGazePoint = point;
        }
        else
        {
            //処理が終わった場合のみ, 新規処理を作ります
            if (traceCreateCoroutine == null)
            {
                //以前のものと現在のものの線を引く(関数化)
                traceCreateCoroutine = CreateGazeLinkLine(_oldGazePoint, point, timeSlot);
                yield return StartCoroutine(traceCreateCoroutine);
                //新たに判定するために現在のものをいれます
                _oldGazePoint = point;
                traceCreateCoroutine = null;
            }
        }
    }

    public void StateReset_Method()
    {
        StartCoroutine(Start());
    }

    //トグルボタンでboolを制御
    //上にトグルボタンで動かした時用にボタンを取得してリスナー追加用
    public void gazeLinkLineBoolReset()
    {
        //反転
        gazeLinkLineFlag = !gazeLinkLineFlag;

        string key = "gazeTraceEnable_Key";
        int enableValue = 0;
        if (gazeLinkLineFlag)
        {
            enableValue = 1;
        }
        BayatGames.SaveGameFree.SaveGame.Save<int>(key, enableValue);
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer advances in physics
    /// ticks. With an interval of 3 s, slot 2 (drawn at 1.0 to 1.5 s) is deleted when (timer − 3) /
    /// 0.5 first reaches 2, at 4.0 s. Each slot is handled once because loops remembers the last
    /// one.
    /// </summary>
    private void FixedUpdate()
    {
        if (gazeLinkLineFlag)
        {
            //座標指定が全くない場合はなんの処理も行わない
            if (_oldGazePoint.x == -1)
            {
                return;
            }

            //変化
            gazeLinkLineTimer += Time.deltaTime;

            //時間が大きければ追加
            if (gazeLinkLineTimer >= gazeLinkLineInterval)
            {
                //切り捨て除算
                int loopCount = (int)((gazeLinkLineTimer - gazeLinkLineInterval) / gazeLinkLineRejectTime);

                //重複不許可
                if (loops != loopCount)
                {
                    loops = loopCount;
                    //辞書型になっていれば, その数値のobjを処理する
                    if (gazeLinkLineObj_Dic.ContainsKey(loops))
                    {
                        foreach (GameObject obj in gazeLinkLineObj_Dic[loops])
                        {
                            Destroy(obj);
                        }

                        gazeLinkLineObj_Dic.Remove(loops);
                    }
                }
            }
        }
        else
        {
            //座標指定が全くない場合はなんの処理も行わない
            if (_oldGazePoint.x == -1)
            {
                return;
            }
            //以下リセット部分

            gazeLinkLineTimer = 0f;
            loops = -1;

            _oldGazePoint = new Vector2(-1f, -1f);
            //ゲームオブジェクトを消していく処理
            foreach (KeyValuePair<float, List<GameObject>> pair in gazeLinkLineObj_Dic)
            {
                foreach (GameObject destroyobj in pair.Value)
                {
                    Destroy(destroyobj);
                }
            }
            gazeLinkLineObj_Dic.Clear();
        }
    }

    /// <summary>
    /// Worked example: vec_1 = (0,0) and vec_2 = (30,40) give x = -30, y = -40, length 50, centre
    /// (15,20) and an angle of about -126.9°. A segment is symmetric, so pointing it backwards
    /// along the line still covers it.
    /// </summary>
    private IEnumerator CreateGazeLinkLine(Vector2 vec_1, Vector2 vec_2, int time)
    {
        //以前のものと現在のものの線を引く(関数化)
        float x = vec_1.x - vec_2.x;
        float y = vec_1.y - vec_2.y;

        float d = Mathf.Sqrt(Mathf.Pow(x, 2) + Mathf.Pow(y, 2));

        //objの生成部分
        GameObject t_obj = Instantiate(gazeLinkLine_Obj);
        //ここで引数を基に、どれの処理でオブジェクトを生成したのか
        t_obj.name = time.ToString();
        //ゲームオブジェクトのトランスフォームを指定
        t_obj.transform.SetParent(gazeLinkLineCanvas_Transform, false);
        //ヒエラルキー順を一番上にして、レンダリングを後ろにする
        t_obj.transform.SetAsFirstSibling();

        //トランスフォームの変形
        t_obj.GetComponent<RectTransform>().sizeDelta = new Vector2(d, gazeLinkLineSize);
        t_obj.transform.position = new Vector3(vec_1.x - (x / 2), vec_1.y - (y / 2), 0);
        t_obj.transform.localEulerAngles = new Vector3(0, 0, (Mathf.Atan2(y, x) * 360 / (Mathf.PI * 2)));

        // The int slot is stored as a float key; FixedUpdate looks it up with an int, which
        // converts to the same value.
        if (!gazeLinkLineObj_Dic.ContainsKey(time))
        {
            gazeLinkLineObj_Dic.Add(time, new List<GameObject>());
        }
        gazeLinkLineObj_Dic[time].Add(t_obj);
        yield return null;
    }
}
