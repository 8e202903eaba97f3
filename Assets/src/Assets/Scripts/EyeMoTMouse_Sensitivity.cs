/*
 * Loads the saved sensitivity level (default 2) under the key "sensitivity_value", sends it to the
 * gaze helper as "TotalChange:<n>", and shows it on a row of highlight images or a slider,
 * depending on the serialized flags. Every change is sent to the helper and saved again. The C key
 * shows or hides the settings panel, which starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class EyeMoTMouse_Sensitivity : MonoBehaviour
{
    Exe_Awake EA;
    string changevalue = "sensitivity_value";
    Color color_on = new Color(1f, 127f / 255f, 80f / 255f);
    Color color_off = new Color(255f, 255f, 255f);

    [SerializeField] GameObject basepanel;
    //スムージング感度やらを行うパネル
    [SerializeField] bool image_flag;
    [SerializeField] bool slider_flag;
    [SerializeField] Image[] images;
    [SerializeField] Slider slider;

    // Start is called before the first frame update
    void Start()
    {
        int i = BayatGames.SaveGameFree.SaveGame.Load<int>(changevalue, 2);

        EA = FindObjectOfType<Exe_Awake>();

        // Only this path sends the loaded value to the helper at startup; the slider path only
        // sets the slider's position.
        if(image_flag)
        {
            SmoothingValue_Check(i);
        }

        if (slider_flag)
        {
            slider.value = i;
        }

        if (basepanel != null)
        {
            basepanel.SetActive(false);
        }
    }

    private void Update()
    {
        //basepanelが設定されていて押したとき
        if (basepanel != null && Input.GetKeyDown(KeyCode.C))
        {
            //アクティブだったら
            if (basepanel.activeSelf)
            {
                basepanel.SetActive(false);
            }
            else
            {
                basepanel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// num is used as an index into images. For example, num = 2 turns images[2] coral and all the
    /// others white, and a num outside the array leaves every image white. Needs
    /// Exe_Awake.cmdprocess to have been started.
    /// </summary>
    public void SmoothingValue_Check(int num)
    {
        string change_message = "TotalChange:" + num.ToString();
        Exe_Awake.cmdprocess.StandardInput.WriteLine(change_message);

        for (int j = 0; j < images.Length; j++)
        {
            if (j == num)
            {
                images[j].color = color_on;
            }
            else
            {
                images[j].color = color_off;
            }
        }

        BayatGames.SaveGameFree.SaveGame.Save<int>(changevalue, num);
    }

    public void SmoothingValue_Check_Slider()
    {
        // Slider values are truncated toward zero, so 2.9 is sent and saved as 2.
        int num = (int)slider.value;
        string change_message = "TotalChange:" + num.ToString();
        Exe_Awake.cmdprocess.StandardInput.WriteLine(change_message);

        BayatGames.SaveGameFree.SaveGame.Save<int>(changevalue, num);
    }

    public void BackButton()
    {
        if (basepanel != null)
        {
            basepanel.SetActive(false);
        }
    }
}
