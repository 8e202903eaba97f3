/*
 * Shows or hides the mix card add button on the VibeMan screen.
 */
using UnityEngine;

//VibeMan画面のUIの表示切り替え
public class VibeManUIDisplayController : MonoBehaviour
{
    public GameObject mixcardadd_button; //ミックスカード追加ボタン

    public void mixCardAddButton_SetActive(bool which)
    {
        mixcardadd_button.SetActive(which);
    }
}
