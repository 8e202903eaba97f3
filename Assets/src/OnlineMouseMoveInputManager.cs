/*
 * Holds the online mouse-move flag; ResetMouseMoveParam sets it true only when
 * OnlinePortPanelStates.selectmode_flag is 3.
 */
using UnityEngine;

//オンライン用　マウス移動で選ぶモード(モード3)かどうか
public class OnlineMouseMoveInputManager : MonoBehaviour
{
    public bool IsMouseMoveInput { get; set; }

    //選んでいるモードに戻す
    public void ResetMouseMoveParam()
    {
        IsMouseMoveInput = OnlinePortPanelStates.selectmode_flag == 3;
    }
}
