/*
 * Slides a UI object back and forth along one local axis and swaps its sprite to show the open or
 * closed state. ObjectMove parses a command and starts a coroutine, and each run flips start_bool,
 * so successive calls alternate direction. sprite needs four entries: 0 and 1 for the y axis, 2
 * and 3 for x.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CloseObject : MonoBehaviour
{
    [SerializeField] RectTransform rt;//自分のトランスフォーム
    [SerializeField] Image image;//自分のイメージ

    [SerializeField] bool start_bool;//開閉用フラグ

    //開 閉
    [SerializeField] Sprite[] sprite;//スプライト配列
    //↑/↑/←/→

    void Start()
    {        
    }

    /// <summary>
    /// 数値と変化ベクトルを渡す
    /// </summary>
    public void ObjectMove(string direct)
    {
        // Expects "axis:amount", e.g. "y:120" moves 120 units. An unknown axis does nothing, and a
        // string without ':' leaves split_d[1] out of range.
        string[] split_d = direct.Split(':');
        switch (split_d[0])
        {
            case "y":
                StartCoroutine(Case_Y(float.Parse(split_d[1])));
                break;
            case "x":
                StartCoroutine(Case_X(float.Parse(split_d[1])));
                break;
        }
    }



    /// <summary>
    /// Duration of each slide in seconds, also the last key time of both curves.
    /// </summary>
    float movetime = 0.5f;
    IEnumerator Case_Y(float vec_y)
    {
        // Direction comes from the flag before toggling: false moves by -vec_y and true by +vec_y.
        // For example, false with 100 slides down 100, sets the flag and shows sprite[0].
        float mag_y;
        if (start_bool)
            mag_y = vec_y;
        else
            mag_y = -vec_y;

        start_bool = !start_bool;

        AnimationCurve anm = new AnimationCurve(new Keyframe(0f, rt.transform.localPosition.y), new Keyframe(movetime, rt.transform.localPosition.y + mag_y));
        float time = 0f;

        while (true)
        {
            time += Time.deltaTime;
            rt.transform.localPosition = new Vector3(rt.transform.localPosition.x, anm.Evaluate(time), rt.transform.localPosition.z);
            if (time >= movetime)
            {
                time = 0f;
                // Snaps to the curve's end so the final position does not depend on how far the
                // last frame overshot movetime.
                rt.transform.localPosition = new Vector3(rt.transform.localPosition.x, anm.Evaluate(movetime), rt.transform.localPosition.z);

                if (start_bool)
                    image.sprite = sprite[0];
                else
                    image.sprite = sprite[1];
                break;
            }
            yield return null;
        }
    }
    IEnumerator Case_X(float vec_x)
    {
        float mag_x;
        if (start_bool)
            mag_x = vec_x;
        else
            mag_x = -vec_x;

        start_bool = !start_bool;

        AnimationCurve anm = new AnimationCurve(new Keyframe(0f, rt.transform.localPosition.x), new Keyframe(movetime, rt.transform.localPosition.x + mag_x));
        float time = 0f;

        while (true)
        {
            time += Time.deltaTime;
            rt.transform.localPosition = new Vector3(anm.Evaluate(time), rt.transform.localPosition.y, rt.transform.localPosition.z);
            if (time >= movetime)
            {
                time = 0f;
                rt.transform.localPosition = new Vector3(anm.Evaluate(movetime), rt.transform.localPosition.y, rt.transform.localPosition.z);

                if (start_bool)
                    image.sprite = sprite[2];
                else
                    image.sprite = sprite[3];
                break;
            }
            yield return null;
        }
    }

}
