/*
 * Colours a dropdown item's last child Image with one of eight fixed colours, chosen by the single
 * digit that follows the first 'm' in the object's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class GazeTraceDropdownITem : MonoBehaviour
{
    /// <summary>
    /// Index order: black, red, yellow, magenta, green, cyan, blue, white.
    /// </summary>
    static Color[] eight_colors = { new Color(0f,0f,0f),
    new Color(1f,0f,0f),
    new Color(1f,1f,0f),
    new Color(1f,0f,1f),
    new Color(0f,1f,0f),
    new Color(0f,1f,1f),
    new Color(0f,0f,1f),
    new Color(1f,1f,1f)};
    void Start()
    {
        //itemそのものにGazeTraceItemという名前を割り当てる
        //アイテムに出力される色を0～7まで再度抽出して制御する
        Debug.Log("item name:" + name.Split('m')[1].Substring(1, 1));
        // Example: "Item 3: Red" splits on 'm' into "Ite" and " 3: Red", character 1 is "3", and
        // magenta is chosen. Only one character is read, so "Item 12" selects index 1.
        int number = int.Parse(name.Split('m')[1].Substring(1, 1));

        //ボタンそのものとエフェクトが含まれてしまう！
        Image[] image_array = GetComponentsInChildren<Image>();
        Debug.Log("item image length: " + image_array.Length);
        // Takes the last Image in hierarchy order, since the item's own background Image is also
        // returned.
        image_array[image_array.Length - 1].color = eight_colors[number];
    }
}
