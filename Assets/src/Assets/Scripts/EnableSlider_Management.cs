/*
 * Drives an on/off slider whose value is stored under a SaveGame key. Slider_Init must run first
 * to set the key and load the value (0 if missing); Slider_ValueChange saves each change and
 * updates the On/Off label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// オンオフ式スライダーのスクリプト
/// ゲーム内でセーブデータを作成して、変化をみてそれを全体的に管理する
/// </summary>
public class EnableSlider_Management : MonoBehaviour
{
    [SerializeField] Slider enable_Slider;
    [SerializeField] TextMeshProUGUI enable_Txt;

    public int value { get; private set; }

    string name = "";

    private void Start()
    {
        enable_Slider.minValue = 0;
        enable_Slider.maxValue = 1;
        // Whole numbers in 0..1 turn the slider into a two-position switch that can only hold 0 or
        // 1.
        enable_Slider.wholeNumbers = true;
    }
    public void Slider_Init(string name)
    {
        this.name = name;
        value = BayatGames.SaveGameFree.SaveGame.Load<int>(this.name,0);
        enable_Slider.value = value;
        if (value == 1)
        {
            enable_Txt.text = "On";
        }
        else
        {
            enable_Txt.text = "Off";
        }
    }

    public void Slider_ValueChange()
    {
        if (enable_Slider.value == 1)
        {
            enable_Txt.text = "On";
        }
        else
        {
            enable_Txt.text = "Off";
        }
        value = (int)enable_Slider.value;
        BayatGames.SaveGameFree.SaveGame.Save<int>(name, value);
        Debug.Log("Enable slider Value Change");
    }
}
