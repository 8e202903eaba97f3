using UnityEngine;

//マウス移動で選ぶモード(モード3)かどうか
public class MouseMoveInputManager : MonoBehaviour
{
    /// <summary>
    /// Plain flag with no logic of its own; whatever switches input modes must set and clear it.
    /// </summary>
    public bool IsMouseMoveInput { get; set; }
}
