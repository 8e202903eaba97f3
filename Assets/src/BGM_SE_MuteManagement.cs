/*
 * Manages a mute toggle button. Start copies the serialized references into statics, hooks the
 * click to MuteStateChange and, after a short delay, sets the button sprite from
 * AudioSetting_Canvas.num_static. The static members can be called without an instance, but only
 * after Start has filled them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BGM_SE_MuteManagement : MonoBehaviour
{
	//クリック音
	[SerializeField]
	AudioSource selectSE;
	//消音状態変化ボタン
	[SerializeField]
	Button muteState_Button;

	//消音状態に応じて画像変わる
	[SerializeField]
	Sprite[] muteState_Sprite;

	//ボタン画像変更
	static AudioSource staticSlectSE_AudioSource;
	static Image staticMuteState_Image;
	static Sprite[] staticmuteState_Sprite;


	// Start is called before the first frame update
	IEnumerator Start()
    {
        //消音状態変更ボタン押したら
        muteState_Button.onClick.AddListener(() =>
        {
            StartCoroutine(MuteStateChange());
        });

        //ボタン画像変更
        staticSlectSE_AudioSource = selectSE;
        staticMuteState_Image = muteState_Button.GetComponent<Image>();
        staticmuteState_Sprite = muteState_Sprite;

        // Waits a frame end, 0.1 s and another frame end before reading the mute state.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();

        //マスターデータ消音状態に基づいてボタン背景画像変更
        MuteStateImageCheck();
    }

	//ボタン押した時
	public static IEnumerator MuteStateChange()
    {
        //クリック音再生
        staticSlectSE_AudioSource.Play();


        AudioSetting_Canvas.MixerChange();

        // Waits two frame ends after MixerChange before the sprite is updated.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        MuteStateImageCheck();
    }


	//マスターデータ消音状態に基づいてボタン背景画像変更
	public static void MuteStateImageCheck()
	{
		// num_static indexes the sprite array directly, so it must stay within its bounds.
		staticMuteState_Image.sprite = staticmuteState_Sprite[AudioSetting_Canvas.num_static];
		Debug.Log("AudioSetting_Canvas.num_static::" + AudioSetting_Canvas.num_static);
	}
}
