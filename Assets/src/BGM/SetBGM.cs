/*
 * On Awake, takes this object's AudioSource, maps the active scene's build index to a Selected_BGM
 * slot, and assigns and plays that slot's clip if there is one. The source is kept in a static
 * field, so every instance acts on the source from the most recent Awake.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 各BGMに付けてください
/// </summary>
public class SetBGM : MonoBehaviour 
{
    private static AudioSource audiosource;

    public void Awake()
    {
        audiosource = GetComponent<AudioSource>();
        AudioChange();
        if (audiosource.clip != null)
        {
            AudioPlay();//デバッグ用
        }
    }

    public void AudioChange()
    {
        Scene currentScene = SceneManager.GetActiveScene(); // activeSceneを取得
        int num = currentScene.buildIndex;
        switch (num)
        {
            case 1://<-本来ここは３
                num = 3;
                break;
            case 2:
                num = 1;
                break;
            case 3:
                // Build index 3 uses slot 4 while Photon is connected and slot 2 otherwise;
                // indexes other than 1–3 are used unchanged.
                if (!PhotonNetwork.connected) { num = 2; }
                else
                {
                    num = 4;
                }
                break;
            default: break;
        }

        audiosource.clip = Selected_BGM.SetAudioClip(num);
        if (audiosource.clip == null)
        { Debug.Log("Audio_null"); }
    }

    public void AudioPlay()//デバッグ用
    {
        audiosource.Play();
    }
    public void AudioStop()//デバッグ用
    {
        audiosource.Stop();
    }
}
