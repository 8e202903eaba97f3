/*
 * Lets the player choose a background track for each scene, from a default or from audio files in
 * an external folder, and gives other scripts the chosen clip for each scene slot. The first Awake
 * builds the static lists and starts GetBGM. GetBGM converts each .mp3 to .wav, deletes the .mp3
 * files, loads the .wav files as clips and then calls CreateBGMEntry. Later Awakes skip loading
 * and rebuild the dropdowns from the kept lists. Each dropdown restores and saves its choice by
 * scene name through SaveGame, and changing it plays a preview.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NAudio.Wave;
using BayatGames.SaveGameFree;

public class Selected_BGM : MonoBehaviour
{
    /// <summary>
    /// Each scene's saved track name is stored under this prefix plus the scene's entry name, so
    /// renaming an entry loses its saved choice.
    /// </summary>
    const string bgm_name_data = "bgm_name_data";

    /// <summary>
    /// Each entry becomes one dropdown row, and its position here is the slot index. When that
    /// row's choice is 0, the slot uses bgmDefaltClip at the same position.
    /// </summary>
    [SerializeField,Header("\n\nシーン名は設定時に使用")]
    string[] sceneBGMEntry;

    [SerializeField, Header("シーン数分デフォルトのBGMを入れる")]
    private AudioClip[] bgmDefaltClip;

    [SerializeField]
    private GameObject bgmDropdownObj;

    [SerializeField]
    private Transform bgmDropdownObj_Parent;

    [SerializeField, Header("インスペクターでBGMを指定したら、SEも含めて更新時に動かない可能性があります\n" +
        "ここで指定したBGMはデフォルトになります")]
    private AudioSource defaltbgm_audiosource;

    /// <summary>
    /// This path is appended to Application.dataPath, so the folder sits one level above the data
    /// folder.
    /// </summary>
    private const string BGM_PATH = "/../YOUR_RESOURCES/BGM/";
    /// <summary>
    /// These static lists survive scene loads. bgmname_list and bgm_clip_list are parallel: index 0
    /// is the default entry, followed by the .wav files in name order, so a dropdown value indexes
    /// both.
    /// </summary>
    private static List<string> bgmname_list;
    private static List<AudioClip> bgm_clip_list;
    private List<GameObject> bgmDropdownObj_List;
    /// <summary>
    /// Holds one chosen dropdown index per scene slot for SetAudioClip to read; 0 means the scene's
    /// own default clip.
    /// </summary>
    private static List<int> bgmDropdownValue_List;
    private static List<AudioClip> bgmDefaltClip_List;
    /// <summary>
    /// Set after the first load so that later instances reuse the static lists instead of
    /// converting and loading the files again.
    /// </summary>
    private static bool OnlyAwakeLoadBGM;

    //オーディオオブジェクト
    [SerializeField, Header("タイトルで使用するaudioSource")]
    private AudioSource titlebgm_audiosource;
    [SerializeField,Header("ミュートする用のimage")]
    private Image audio_image;
    [SerializeField]
    private Sprite[] audio_sprite;

    void Awake()
    {
        // リスト初期化
        bgmDropdownObj_List = new List<GameObject>();

        if (OnlyAwakeLoadBGM == false)
        {
            bgmname_list = new List<string> { };
            bgm_clip_list = new List<AudioClip> { };
            bgmDropdownValue_List = new List<int> { };

            // 各シーン分のBGMはデフォルト値として残しておく
            bgmDefaltClip_List = new List<AudioClip>(bgmDefaltClip);

            // Defalt_BGM 追加
            bgmname_list.Add("Defalt_BGM");
            // A choice of 0 resolves through bgmDefaltClip_List, not through this entry; the entry
            // keeps names and clips on the same indexes.
            bgm_clip_list.Add(defaltbgm_audiosource.clip);

            // 外部Path BGM取得
            StartCoroutine(GetBGM());

            OnlyAwakeLoadBGM = true;
        }
        else
        {
            StartCoroutine(CreateBGMEntry());
        }
    }

    public static IEnumerator Convert_mp3_to_wav(string path_name)
    {
        // Output is 44.1 kHz, 16-bit mono. The conversion runs synchronously, and the single yield
        // only lets the caller resume on the next frame.
        var fmt = new WaveFormat(44100, 16, 1);
        using (var mp3r = new Mp3FileReader(path_name + ".mp3"))
        using (var cvs = new WaveFormatConversionStream(fmt, mp3r))
        {
            // The .wav is written beside its source: for example, path_name ".../song" reads
            // song.mp3 and writes song.wav.
            WaveFileWriter.CreateWaveFile(path_name + ".wav", cvs);
        }
        yield return null;
    }

    IEnumerator GetBGM()
    {
        //BGM全取得
        DirectoryInfo di = new DirectoryInfo(Application.dataPath + BGM_PATH);

        //mp3情報作成
        var fileinfo = new List<FileInfo>();

        //拡張子がmp3のファイルを全取得
        fileinfo.AddRange(di.GetFiles("*.mp3"));
        foreach (var path in fileinfo)
        {
            yield return StartCoroutine(Convert_mp3_to_wav(Path.Combine(path.DirectoryName, Path.GetFileNameWithoutExtension(path.Name))));
        }
        // Conversion has finished for every file before this loop runs. Read-only flags are
        // cleared first because FileInfo.Delete fails on read-only files.
        foreach (var path in fileinfo)
        {
            if ((path.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                path.Attributes = FileAttributes.Normal;
            }
            path.Delete();
        }

        var fileinfo2 = new List<FileInfo>();
        // Every .wav in the folder is loaded, including files that were not converted during this
        // run.
        fileinfo2.AddRange(di.GetFiles("*.wav"));
        // Sorting by file name keeps the dropdown order stable from one run to the next.
        fileinfo2.Sort((x, y) => x.Name.CompareTo(y.Name));

        foreach (var path in fileinfo2)
        {
            string path_name = "File://" + path;
            WWW www = new WWW(path_name);

            yield return www;

            bgm_clip_list.Add(www.GetAudioClip(true, true));
            // Clip and name are appended together so they share an index. Commas are removed from
            // the displayed name.
            bgmname_list.Add(Path.GetFileNameWithoutExtension(path_name).Replace(",", ""));
        }
        // Dropdowns are built only after every clip has loaded, because each dropdown copies
        // bgmname_list.
        StartCoroutine(CreateBGMEntry());
    }

    IEnumerator CreateBGMEntry()
    {

        // Inspectorで指定されたsceneBGMEntryを順に取得して別シーンに
        // Prefabを生成し、そのPrefabに登録されているBGMリストを追加する
        List<string> scene_list = sceneBGMEntry.ToList();
        foreach (var name in sceneBGMEntry)
        {
            ///
            /// Prefab生成
            ///
            var g = Instantiate<GameObject>(bgmDropdownObj);

            // SetParentを呼ぶと、子Prefab化される
            g.transform.SetParent(bgmDropdownObj_Parent, false);

            ///
            /// 各項目の設定
            ///
            g.GetComponentInChildren<TextMeshProUGUI>().text = " " + name;
            TMP_Dropdown drp = g.GetComponentInChildren<TMP_Dropdown>();

            // Drop下りストに含めるファイル名をリストから取得
            drp.ClearOptions();
            drp.AddOptions(bgmname_list);

            yield return null;

            // 保存したbgm名をload
            string savedata_bgmname = SaveGame.Load<string>(bgm_name_data + name, "Defalt_BGM");

            // If the saved name no longer matches a loaded file, for example because its .wav was
            // removed, the row falls back to index 0 and that fallback is saved.
            if (bgmname_list.Contains(savedata_bgmname) == true)
            {
                drp.value = bgmname_list.IndexOf(savedata_bgmname);
            }
            else
            {
                drp.value = 0;
                SaveGame.Save<string>(bgm_name_data + name, "Defalt_BGM");
            }


            // The lambda captures this iteration's name and drp. If two entries have the same
            // name, IndexOf returns the first one, so both rows drive the same slot.
            drp.onValueChanged.AddListener((a) =>
            {
                //選択したbgm名を保存
                SaveGame.Save<string>(bgm_name_data + name, drp.captionText.text);
                Debug.Log("bgm_name_data-> " + drp.captionText.text + ":" + scene_list.IndexOf(name));

                StartCoroutine(TestBGM_Play(scene_list.IndexOf(name), drp.value));
            });
            // SetAudioClip reads each slot's choice by its position in this list.
            bgmDropdownValue_List.Add(drp.value);
            yield return null;
        }
        yield return null;
        // Once all rows exist, this stops any preview and restarts the title source with slot 0's
        // clip.
        TestBGM_Stop();
    }

    /// <summary>
    /// The new choice is recorded before playback stops, so SetAudioClip(i) below already sees it.
    /// </summary>
    IEnumerator TestBGM_Play(int i, int drp_value)
    {
        # region BGMが流れているとき
        //再生しているBGM停止処理
        bgmDropdownValue_List[i] = drp_value;
        if (titlebgm_audiosource != null)
        {
            titlebgm_audiosource.Stop();
        }
        if (defaltbgm_audiosource.isPlaying)
        {
            defaltbgm_audiosource.Stop();
        }
        # endregion

        yield return null;

        # region プレイ
        //BGMが初回だけになるように上書き
        if (drp_value == 0)
        {
            // For example, slot 2 with value 0 plays bgmDefaltClip[2].
            defaltbgm_audiosource.clip = SetAudioClip(i);//デフォルトBGMに設定
        }
        else
        {
            // Any other value indexes the shared clip list directly.
            defaltbgm_audiosource.clip = bgm_clip_list[drp_value];
        }

        defaltbgm_audiosource.Play();
        # endregion
    }
    public void TestBGM_Stop()
    {
        //ストップ
        defaltbgm_audiosource.Stop();
        AudioClip title_bgm = SetAudioClip(0);//titleだけ別で取得
        if (titlebgm_audiosource != null)
        {
            titlebgm_audiosource.Stop();
            titlebgm_audiosource.clip = title_bgm;
            titlebgm_audiosource.Play();
        }
    }

    /// <summary>
    /// Returns the slot's default clip when its choice is 0, and otherwise the chosen file clip. It
    /// returns null with a warning if the lists are not built or an index is out of range. For
    /// example, choices [0, 2] give slot 1 the clip bgm_clip_list[2].
    /// </summary>
    static public AudioClip SetAudioClip(int scene_num)
    {
        Debug.Log("scene_num:" + scene_num);
        // リストが初期化されているか判定
        if (bgmDropdownValue_List == null || bgmDefaltClip_List == null || bgm_clip_list == null)
        {
            Debug.LogWarning("BGMリストが初期化されていません");
            return null;
        }

        // scene_numがリスト範囲内か判定
        if (scene_num < 0 || scene_num >= bgmDropdownValue_List.Count || scene_num >= bgmDefaltClip_List.Count)
        {
            Debug.LogWarning("scene_numがリストの範囲外です: " + scene_num);
            return null;
        }

        int dropdownValue = bgmDropdownValue_List[scene_num];

        // Default BGM
        if (dropdownValue == 0)
        {
            return bgmDefaltClip_List[scene_num];
        }
        else
        {
            // indexがbgm_clip_list範囲内か判定
            if (dropdownValue < 0 || dropdownValue >= bgm_clip_list.Count)
            {
                Debug.LogWarning("dropdownValueがbgm_clip_listの範囲外です: " + dropdownValue);
                return null;
            }
            return bgm_clip_list[dropdownValue];
        }
    }
}
