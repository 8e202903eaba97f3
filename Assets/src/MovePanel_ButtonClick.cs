/*
 * Every frame, copies the static can_enter flag into this object's Button.interactable.
 */
using UnityEngine;
using UnityEngine.UI;

//プリセット移動パネルのボタン　can_enterがfalseの間は押せない
public class MovePanel_ButtonClick : MonoBehaviour
{
    public static bool can_enter = true;

    private void Update()
    {
        GetComponent<Button>().interactable = can_enter;
    }
}
