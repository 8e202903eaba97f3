/*
 * Records the selected microphone into a WAV file at a fixed path, then lets the user play it
 * back, discard it or move it into the sound folder under a chosen name, and drives the related
 * UI. StartRecord launches a coroutine that writes a 44-byte placeholder and then, every frame,
 * appends the new samples from Unity's looping microphone clip to an open FileStream.
 * StopRecordCoroutine clears IsRecording so that loop ends, then waits for it, so the header is
 * written and the stream disposed before anything else touches the file. AudioNameSet moves the
 * finished file to a name built from PlayerNameManager_AR.NameList, and the nested MikeList
 * supplies the device name from its dropdown.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using System;


public class AudioRecoder : MonoBehaviour
{
    public bool IsRecording { get; private set; }
    private const int Frequency = 44100;
    /// <summary>
    /// Buffer and clip sizes derive from these: 600 s at 44100 Hz gives the 26,460,000-sample loop
    /// buffer used while recording.
    /// </summary>
    private const int MaxLengthSec = 600;
    /// <summary>
    /// Size of the standard PCM WAV header; recording first writes this many zero bytes and
    /// WriteWavHeader overwrites them at the end.
    /// </summary>
    private const int HeaderLength = 44;
    /// <summary>
    /// Scales float samples in [-1, 1] to 16-bit PCM; e.g. 0.5 becomes 16383 because the cast
    /// truncates 16383.5.
    /// </summary>
    private const int RescaleFactor = 32767;

    /// <summary>
    /// Open only while StartRecordCoroutine runs; ConvertAndWrite appends to it and the coroutine's
    /// finally block disposes it.
    /// </summary>
    private FileStream _fileStream = null;
    private AudioClip _audioClip = null;
    private string _micName = null;
    /// <summary>
    /// Set from StartRecord until StopRecordCoroutine has finished waiting for the recording to
    /// end; StartRecord refuses to start a second recording while it is set.
    /// </summary>
    private Coroutine _recordingCoroutine = null;

    /// <summary>
    /// Every recording is written here, so a new recording overwrites the previous unsaved one;
    /// AudioNameSet moves the file away to keep it.
    /// </summary>
    public const string path = "./YOUR_RESOURCES/SOUND_BOX/test.wav";
    private const string dir_path = "./YOUR_RESOURCES/SOUND_BOX/";

    /// <summary>
    /// Static, so the instance created by the most recent Start is shared by all AudioRecoder
    /// objects.
    /// </summary>
    public static WebCameraAudioPlay WCAP;
    private MikeList ML;

    [SerializeField] TMP_Dropdown mike_dropdown;

    [SerializeField] GameObject canvas_ar_obj;
    [SerializeField] GameObject wordpad_obj;

    [SerializeField] Image audiobutton_image;

    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip recordstart_audioclip;



    [SerializeField] Button audio_record_check_button;
    [SerializeField] TextMeshProUGUI rectime_tmp;

    /// <summary>
    /// Seconds recorded, advanced by frame time in the recording loop; BackButton treats any
    /// nonzero value as an unsaved recording.
    /// </summary>
    private float rectime = 0f;

    [SerializeField] Image mike_button_image;
    [SerializeField] Button testplay_button;
    [SerializeField] Button worstfile_button;
    [SerializeField] Button filesave_open_button;
    [SerializeField] GameObject mike_record_blockpanel;


    [SerializeField] GameObject ComponentSample_Content;
    [SerializeField] GameObject ComponentSample_Panel_obj;

    List<GameObject> ComponentSample_Panel_obj_list;

    static bool component_content_flag; //ゲーム実行中にアプリケーションコンポーネントセレクトのスクロールビューの生成を１度だけ行うため。


    [SerializeField] TMP_InputField InputNameText; //入力テキスト
    [SerializeField] TextMeshProUGUI File_Save_Text;
    [SerializeField] GameObject File_Exist_Dialog_Panel;

    [SerializeField] GameObject Success_File_Save_Panel;

    [SerializeField] GameObject Dispose_Dialog_Panel;

    void Start()
    {
        // The MikeList constructor fills the dropdown at once by probing every device, before any
        // listener is wired.
        ML = new MikeList(mike_dropdown);

        WCAP = new WebCameraAudioPlay(audioSource);

        component_content_flag = false; //初期化。

        testplay_button.onClick.AddListener(() => { TestPlayWavFile(); });//録音したファイルを再生。
        worstfile_button.onClick.AddListener(() => { DeleteWavFile();  mike_record_blockpanel.SetActive(false); testplay_button.gameObject.SetActive(false); worstfile_button.gameObject.SetActive(false); filesave_open_button.gameObject.SetActive(false); });  //録音したファイルを最初からやり直すとき。
        filesave_open_button.onClick.AddListener(() => { wordpad_obj.SetActive(true); });                                                              //アプリケーションコンポーネントセレクトメニューの起動。
        //重複したファイル名があったかどうか選択するパネル関連。
        Button[] button_prefab_file_exist = File_Exist_Dialog_Panel.GetComponentsInChildren<Button>();
        {
            // GetComponentsInChildren returns buttons in hierarchy order, so index 0 closes the
            // dialog and index 1 calls AudioNameSet with overwriting allowed.
            button_prefab_file_exist[0].onClick.AddListener(() => { File_Exist_Dialog_Panel.SetActive(false); });
            button_prefab_file_exist[1].onClick.AddListener(() => { AudioNameSet(true); File_Exist_Dialog_Panel.SetActive(false); });
        }

        //破棄するかどうかの選択パネル関連。
        Button[] button_prefab_disp_dialog = Dispose_Dialog_Panel.GetComponentsInChildren<Button>();
        {
            button_prefab_disp_dialog[0].onClick.AddListener(() => { Dispose_Dialog_Panel.SetActive(false); });
            // Confirming the discard stops any running recording and deletes the file through
            // BackButtonCoroutine, then hides the recorder and keyboard objects.
            button_prefab_disp_dialog[1].onClick.AddListener(() => { StartCoroutine(BackButtonCoroutine()); wordpad_obj.SetActive(false); canvas_ar_obj.SetActive(false); Dispose_Dialog_Panel.SetActive(false); });
        }
        //情報集め開始
        audio_record_check_button.onClick.AddListener(() => { ML.SerchMikeList(); });
    }



    /// <summary>
    /// Toggles recording; the playback, discard and save buttons appear only after a stop.
    /// </summary>
    public void RecordButton()
    {
        if (!IsRecording)
        {
            StartRecord();
        }
        else
        {
            StopRecord();
            
            mike_record_blockpanel.SetActive(true);
            testplay_button.gameObject.SetActive(true);
            worstfile_button.gameObject.SetActive(true);
            filesave_open_button.gameObject.SetActive(true);
        }

    }
    public void StartRecord()
    {
        // Created before the guard so the FileStream in the coroutine can open a file in that
        // folder.
        if(!Directory.Exists(dir_path))
        {
            Directory.CreateDirectory(dir_path);
        }
        // Because _recordingCoroutine stays set until StopRecordCoroutine finishes waiting,
        // pressing record during that wait does nothing.
        if (IsRecording || _recordingCoroutine != null)
        {
            return;
        }

        IsRecording = true;
        _recordingCoroutine = StartCoroutine(StartRecordCoroutine());

        StartCoroutine(Mikeicon_BlinkCoroutine());
        // StopRecordCoroutine sets this back to black.
        audiobutton_image.color = Color.red;

        audioSource.PlayOneShot(recordstart_audioclip);
    }

    public void StopRecord()
    {
        // Returns at once while the recording loop ends on a later frame, so a caller that needs
        // the file closed must yield on StopRecordCoroutine instead, as BackButtonCoroutine does.
        StartCoroutine(StopRecordCoroutine());
    }

    public IEnumerator StopRecordCoroutine()
    {
        audiobutton_image.color = Color.black;

        // Clearing the flag ends the do-while loops in StartRecordCoroutine and
        // Mikeicon_BlinkCoroutine on their next pass.
        IsRecording = false;
        // Yielding a Coroutine waits until it finishes, including its finally block, so the stream
        // is closed before the reference is cleared.
        yield return _recordingCoroutine;
        _recordingCoroutine = null;

    }

    private IEnumerator StartRecordCoroutine()
    {
        rectime = 0f;
        rectime_tmp.text = rectime.ToString("F2") + " s";
        // Waits for the start chime to finish before recording; if IsRecording is cleared during
        // this wait, the do-while below still makes one pass.
        yield return new WaitForSeconds(recordstart_audioclip.length);


        try
        {
            _fileStream = new FileStream(path, FileMode.Create);

            // Reserves room for the header, whose size fields are known only after recording ends.
            for (var i = 0; i < HeaderLength; i++)
            {
                _fileStream.WriteByte(0);
            }
            // With no device, StopRecord clears IsRecording at once and the finally block closes
            // the file, leaving only the 44 zero bytes at path.
            if (Microphone.devices.Length == 0)
            {
                StopRecord();
                StartCoroutine(NothingMikeDeviceDialog());
                yield break;
            }


            // Null until the user changes the dropdown; Unity's Microphone API then uses the
            // default device.
            _micName = ML.select_microphone;


            // The clip loops after MaxLengthSec, so its write position wraps back to 0 after 600
            // s; the loop below copies only the samples between the last head and the new
            // position.
            _audioClip = Microphone.Start(_micName, true, MaxLengthSec, Frequency);




            // 26,460,000 = MaxLengthSec * Frequency, one float per sample of the whole clip for a
            // mono device; GetData fills it from offset 0 each time.
            var buffer = new float[26460000];
            var head = 0;


            do
            {
                rectime += Time.deltaTime;
                rectime_tmp.text = rectime.ToString("F2") + " s";

                // GetPosition gives the index where the device will write its next sample; a
                // negative value or no change means there is nothing new this frame.
                var pos = Microphone.GetPosition(_micName);
                if (pos >= 0 && pos != head)
                {
                    // The whole clip is copied each time new data appears; CreateWriteBuffer then
                    // slices out the new part.
                    _audioClip.GetData(buffer, 0);

                    var writeBuffer = CreateWriteBuffer(pos, head, buffer);

                    ConvertAndWrite(writeBuffer);



                    // head now marks the first sample not yet written to the file.
                    head = pos;
                }

                yield return null;

            } while (IsRecording);

            {
                // After IsRecording turns false, one last read picks up samples captured since the
                // final loop pass.
                var pos = Microphone.GetPosition(_micName);
                if (pos >= 0 && pos != head)
                {
                    _audioClip.GetData(buffer, 0);

                    var writeBuffer = CreateWriteBuffer(pos, head, buffer);

                    ConvertAndWrite(writeBuffer);

                }
            }

            Microphone.End(_micName);
            try
            {
                // A NullReferenceException here is shown as the no-microphone message, and the
                // file keeps its zero header.
                WriteWavHeader(_fileStream, _audioClip.channels, Frequency);
            }
            catch (NullReferenceException)
            {
                StartCoroutine(NothingMikeDeviceDialog());
                yield break;
            }
        }
        finally
        {
            // Runs when the coroutine ends normally and on each yield break, releasing the file
            // handle and the microphone clip.
            _fileStream?.Dispose();
            _fileStream = null;

            Destroy(_audioClip);
            _audioClip = null;

            _micName = null;
        }

    }

    private IEnumerator NothingMikeDeviceDialog()
    {
        // Reuses the save-result panel for a no-microphone message, fading text and background
        // alpha from 1 to 0 over 1.5 s before hiding it.
        TextMeshProUGUI txt = Success_File_Save_Panel.GetComponentInChildren<TextMeshProUGUI>(true);
        Image img = Success_File_Save_Panel.GetComponent<Image>();
        txt.text = "マイクがありません";
        Success_File_Save_Panel.SetActive(true);

        const float MAX_TIME = 1.5f;
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 1), new Keyframe(MAX_TIME, 0));

        float time = 0;
        while (true)
        {
            time += Time.deltaTime;
            txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, anim.Evaluate(time));
            img.color = new Color(img.color.r, img.color.g, img.color.b, anim.Evaluate(time));
            if (time >= MAX_TIME) break;
            yield return null;
        }
        Success_File_Save_Panel.SetActive(false);
    }

    /// <summary>
    /// Pulses the microphone button grey while recording: the level drops by 2 per frame from 255
    /// and jumps back to 253 once it reaches 149, so one cycle is 53 frames; white is restored when
    /// recording ends.
    /// </summary>
    private IEnumerator Mikeicon_BlinkCoroutine()
    {

        int c_i = 255;

        do
        {
            mike_button_image.color = new Color((float)c_i / (float)255, (float)c_i / (float)255, (float)c_i / (float)255);
            yield return null;
            if (c_i <= 150)
            {
                c_i = 255;
            }
            c_i -= 2;
            Debug.Log("MikeC" + c_i);
        } while (IsRecording);

        mike_button_image.color = new Color(1f, 1f, 1f);

    }


    /// <summary>
    /// 書き込む情報を作る
    /// </summary>
    private static float[] CreateWriteBuffer(int pos, int head, float[] buffer)
    {
        float[] writeBuffer;
        // Returns the samples from head up to, but not including, pos; when pos has wrapped below
        // head, it joins the buffer's tail to its start. With head 26,459,000 and pos 500, that is
        // 1,000 tail samples plus 500 from the front, 1,500 in all. The caller never passes head
        // equal to pos.
        if (head < pos)
        {
            writeBuffer = new float[pos - head];
            Array.Copy(buffer, head, writeBuffer, 0, writeBuffer.Length);
        }
        else
        {
            writeBuffer = new float[buffer.Length - head + pos];
            Array.Copy(buffer, head, writeBuffer, 0, buffer.Length - head);
            Array.Copy(buffer, 0, writeBuffer, buffer.Length - head, pos);
        }

        return writeBuffer;
    }

    /// <summary>
    /// floatの配列をshortの配列に変換してファイルに追記する
    /// </summary>
    /// <param name="dataSource"></param>
    private void ConvertAndWrite(float[] dataSource)
    {
        // Each float is scaled by RescaleFactor and cast to short, which truncates toward zero. It
        // is then stored as two bytes in BitConverter's platform byte order, which is the order
        // WAV uses on little-endian machines. All bytes go to the stream in one Write.
        var intData = new short[dataSource.Length];

        var bytesData = new byte[dataSource.Length * 2];

        for (var i = 0; i < dataSource.Length; i++)
        {
            intData[i] = (short)(dataSource[i] * RescaleFactor);
            var byteArr = new byte[2];
            byteArr = BitConverter.GetBytes(intData[i]);
            byteArr.CopyTo(bytesData, i * 2);
        }

        _fileStream.Write(bytesData, 0, bytesData.Length);

    }

    /// <summary>
    /// wavヘッダを書き込む
    /// </summary>
    /// <param name="fileStream"></param>
    /// <param name="channels"></param>
    /// <param name="samplingFrequency"></param>
    private void WriteWavHeader(FileStream fileStream, int channels, int samplingFrequency)
    {
        // Computed before seeking, from the bytes written after the header; one second of mono
        // audio makes an 88,244-byte file and 44,100 samples.
        var sampleCount = ((int)fileStream.Length - HeaderLength) / 2;

        fileStream.Flush();
        // Rewinds to overwrite the zero placeholder; the sample data after byte 44 is untouched.
        fileStream.Seek(0, SeekOrigin.Begin);

        var riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
        fileStream.Write(riff, 0, 4);

        // The RIFF size is the file length minus the 8 bytes of the RIFF id and this field, 88,236
        // in the one-second example; GetBytes on a long gives 8 bytes, of which only the first 4
        // are written.
        var chunkSize = BitConverter.GetBytes(fileStream.Length - 8);
        fileStream.Write(chunkSize, 0, 4);

        var wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
        fileStream.Write(wave, 0, 4);

        var fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
        fileStream.Write(fmt, 0, 4);

        // 16 is the fmt chunk size for plain PCM, and the 1 written next marks uncompressed PCM.
        var subChunk1 = BitConverter.GetBytes(16);
        fileStream.Write(subChunk1, 0, 4);

        UInt16 one = 1;

        var audioFormat = BitConverter.GetBytes(one);
        fileStream.Write(audioFormat, 0, 2);

        // channels is an int, so only its first two bytes are written to fill the 16-bit field.
        var numChannels = BitConverter.GetBytes(channels);
        fileStream.Write(numChannels, 0, 2);

        var sampleRate = BitConverter.GetBytes(samplingFrequency);
        fileStream.Write(sampleRate, 0, 4);

        // Bytes per second: 44100 * 1 * 2 = 88,200 for mono 16-bit audio.
        var byteRate = BitConverter.GetBytes(samplingFrequency * channels * 2);
        fileStream.Write(byteRate, 0, 4);

        UInt16 blockSize = (ushort)(channels * 2);
        fileStream.Write(BitConverter.GetBytes(blockSize), 0, 2);

        var bitsPerSample = BitConverter.GetBytes((ushort)16);
        fileStream.Write(bitsPerSample, 0, 2);

        var dataString = System.Text.Encoding.UTF8.GetBytes("data");
        fileStream.Write(dataString, 0, 4);

        // For mono this equals the number of data bytes, 88,200 in the one-second example.
        var subChunk2 = BitConverter.GetBytes(sampleCount * channels * 2);
        fileStream.Write(subChunk2, 0, 4);

        fileStream.Flush();
        // The stream is closed here, so the finally block in StartRecordCoroutine disposes a
        // stream that is already closed.
        fileStream.Close();
    }


    public void SerchMike()
    {
        ML.SerchMikeList();
    }
    public void MikeDropDownChange()
    {
        // Forwards the dropdown change so MikeList stores the chosen device name for the next
        // recording.
        ML.MikeDropDownChange(mike_dropdown);
    }

    public void TestPlayWavFile()
    {
        // Plays whatever is currently at path, which is the latest unsaved recording.
        StartCoroutine(LoadToAudioClipAndPlay(path));

    }
    

    public void DeleteWavFile()
    {

        try
        {
            // File.Delete does not throw for a missing file, so this also works after the file has
            // been moved away.
            File.Delete(path);
        }
        catch (IOException ex)
        {
            Debug.Log(ex);
        }

        // Resetting rectime tells BackButton there is nothing left to discard.
        rectime = 0f;
        rectime_tmp.text = rectime.ToString("F2") + " s";

    }


    private IEnumerator LoadToAudioClipAndPlay(string path)
    {
        if (audioSource == null) { yield break; }



        //パス関連の精査
        if (string.IsNullOrEmpty(path)) { yield break; }

        if (!File.Exists(path)) { Debug.Log("File not found."); yield break; }
        using (var www = new WWW(Path.Combine(Directory.GetCurrentDirectory(), path)))
        {
            while (!www.isDone) yield return null;

            // Loads the clip as 2D and streamed; any load state other than Loaded ends the
            // coroutine without playing.
            var audioClip = www.GetAudioClip(false, true);
            if (audioClip.loadState != AudioDataLoadState.Loaded) { Debug.Log("Failed to load AudioClip."); yield break; }

            //ロード完了 クリップ再生
            audioSource.clip = audioClip;
            audioSource.Play();
            Debug.Log("Load success : " + path);

            // Animates the test button for as long as the clip lasts.
            StartCoroutine(Playing_Intraction(audioClip.length));
        }

    }

    private IEnumerator Playing_Intraction(float play_time)
    {
        // Dims the button from full brightness to 150/255 once per second: time % 1 restarts the
        // one-second curve, and dividing by 255 turns its 255..150 keys into colour values. At
        // play_time the button goes back to white.
        Image img = testplay_button.gameObject.GetComponent<Image>();
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 255), new Keyframe(1, 150));
        float time = 0f;
        while (true)
        {
            Debug.Log("enters:" + (anim.Evaluate(time % 1) / 255));
            time += Time.deltaTime;

            img.color = new Color((anim.Evaluate(time % 1) / 255), (anim.Evaluate(time % 1) / 255), (anim.Evaluate(time % 1) / 255));
            if (time >= play_time)
            {
                img.color = new Color(1, 1, 1);
                break;
            }
            yield return null;
        }
    }

    // Text内にあるファイル名の取得と、必要ならばファイルのリネームを行う
    // 発表用にYOURRESOURCESから読み込むように
    public void AudioNameSet(bool which)
    {
        // Counts every file in the folder, including the unsaved recording, to number the sample;
        // e.g. with test.wav and one other file the target becomes Sample_2.wav.
        DirectoryInfo di = new DirectoryInfo(dir_path);
        int files = di.GetFiles().Length;
        // With no entered name the recording is saved as a numbered sample; otherwise its name
        // joins every NameList entry in order.
        if (PlayerNameManager_AR.NameList.Count == 0)
        {
            try
            {
                // If that name already exists, File.Move throws and the failure message is shown.
                File.Move(path, Path.Combine("./YOUR_RESOURCES/SOUND_BOX/Sample_" + files.ToString() + ".wav")); //読み込むファイルが決められていないため、
                                                                                                             //ネームリストの中身が0つは特例扱いとして処理して良い。
            }
            catch (Exception e)
            {
                // On any failure the method returns early, keeping the recording and the
                // post-record buttons so the user can try again.
                Debug.Log(e);
                StartCoroutine(Success_File_Save_Panel_Method(false));
                return;
            }
            {
                StartCoroutine(Success_File_Save_Panel_Method(true));
            }
        }
        else
        {
            string name = "";
            for (int i = 0; i < PlayerNameManager_AR.NameList.Count; i++)
            {
                name += PlayerNameManager_AR.NameList[i];
            }
            // An existing file with this name is replaced only when which is true, as it is when
            // called from the overwrite button of the duplicate dialog.
            if (!File.Exists(Path.Combine(dir_path + name + ".wav")))
            {
                try
                {
                    File.Move(path, Path.Combine(dir_path + name + ".wav"));

                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    StartCoroutine(Success_File_Save_Panel_Method(false));
                    return;
                }
                {
                    StartCoroutine(Success_File_Save_Panel_Method(true));
                }
            }
            else
            {
                if (!which)
                {
                    // Returns without resetting the UI, so the recording stays at path while the
                    // dialog is open.
                    File_Exist_Dialog_Panel.SetActive(true);
                    return;
                }
                else
                {
                    string temp_path = Path.Combine(dir_path + name + ".wav");
                    try
                    {
                        // The old file is deleted first because File.Move does not replace an
                        // existing destination.
                        File.Delete(temp_path);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                        StartCoroutine(Success_File_Save_Panel_Method(false));
                        return;
                    }
                    {
                        try
                        {
                            File.Move(path, temp_path);
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e);
                            StartCoroutine(Success_File_Save_Panel_Method(false));
                            return;
                        }
                        {
                            StartCoroutine(Success_File_Save_Panel_Method(true));
                        }

                    }
                }
            }
        }
        // Reached only after a successful move, so path normally no longer exists and the delete
        // does nothing; the timer and post-record controls are then reset.
        Debug.Log("File.Delete");
        try
        {
            File.Delete(path);
        }
        catch (IOException ex)
        {
            Debug.Log(ex);
        }

        rectime = 0f;
        rectime_tmp.text = rectime.ToString("F2") + " s";

        wordpad_obj.SetActive(false);
        mike_record_blockpanel.SetActive(false);
        testplay_button.gameObject.SetActive(false);
        worstfile_button.gameObject.SetActive(false);
        filesave_open_button.gameObject.SetActive(false);

    }

    private IEnumerator Success_File_Save_Panel_Method(bool which)
    {
        // Uses the same 1.5 s fade as NothingMikeDeviceDialog, with a success or failure message
        // chosen by which.
        TextMeshProUGUI txt = Success_File_Save_Panel.GetComponentInChildren<TextMeshProUGUI>(true);
        Image img = Success_File_Save_Panel.GetComponent<Image>();
        if (which)
        {
            txt.text = "ファイルの作成に成功しました!";
        }
        else
        {
            txt.text = "ファイルの作成に失敗しました...";
        }

        Success_File_Save_Panel.SetActive(true);

        const float MAX_TIME = 1.5f;
        AnimationCurve anim = new AnimationCurve(new Keyframe(0, 1), new Keyframe(MAX_TIME, 0));

        float time = 0;
        while (true)
        {
            time += Time.deltaTime;
            txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, anim.Evaluate(time));
            img.color = new Color(img.color.r, img.color.g, img.color.b, anim.Evaluate(time));
            if (time >= MAX_TIME) break;
            yield return null;
        }
        Success_File_Save_Panel.SetActive(false);
        // After the fade, whether the save succeeded or failed, calls ImageListDropDownUpdate on
        // the GroupSessionLocal found in the scene.
        FindObjectOfType<GroupSessionLocal>().ImageListDropDownUpdate();
    }


    public void OpenButton()
    {
        canvas_ar_obj.SetActive(true);

        mike_record_blockpanel.SetActive(false);

        testplay_button.gameObject.SetActive(false);
        worstfile_button.gameObject.SetActive(false);
        filesave_open_button.gameObject.SetActive(false);

        // Builds the sample list only on the first open; later calls return at once because of
        // component_content_flag.
        ScrollView_ImageComponent();


    }

    public void BackButton()
    {
        // A nonzero rectime means a recording exists or is still running, so the user must confirm
        // discarding it.
        if(rectime!= 0)
        {
            Dispose_Dialog_Panel.SetActive(true);
        }
        else
        {
            StartCoroutine(BackButtonCoroutine());
            canvas_ar_obj.SetActive(false);
        }

        
    }

    private IEnumerator BackButtonCoroutine()
    {
       
        if (IsRecording)
        {
            // Waiting for the full stop lets the recording coroutine close the file before it is
            // deleted.
            yield return StartCoroutine(StopRecordCoroutine());
        }
        
        DeleteWavFile();

        rectime = 0f;
        rectime_tmp.text = rectime.ToString("F2") + " s";
    }

    public void BackButton2()
    {
        wordpad_obj.SetActive(false);
    }


    public void ScrollView_ImageComponent()
    {
        // Adds one button per option of GroupSessionLocal.op_data; clicking a button copies its
        // label into InputNameText.
        if (!component_content_flag)
        {
            ComponentSample_Panel_obj_list = new List<GameObject>();
            GroupSessionLocal GSL = FindObjectOfType<GroupSessionLocal>();
            File_Save_Text.text = "保存先: ./YOUR_RESOURCES/SOUND_BOX/";
            float Panel_X = ComponentSample_Panel_obj.GetComponent<RectTransform>().sizeDelta.x;
            int count = 0;
            foreach (TMP_Dropdown.OptionData op in GSL.op_data)
            {
                GameObject obj = Instantiate(ComponentSample_Panel_obj);
                obj.transform.SetParent(ComponentSample_Content.transform, false);
                // count % 2 shifts every second panel right by one panel width, giving two
                // columns: count 0 stays put, count 1 moves by Panel_X, and count 2 returns to the
                // first column.
                obj.transform.localPosition = new Vector3(obj.transform.localPosition.x + Panel_X * (count % 2), obj.transform.localPosition.y, obj.transform.localPosition.z);

                // GetComponentsInChildren also searches the panel itself, so index 1 is the second
                // Image found.
                obj.GetComponentsInChildren<Image>()[1].sprite = op.image;
                TextMeshProUGUI txt = obj.GetComponentInChildren<TextMeshProUGUI>();
                txt.text = op.text;
                
                
                // txt is a new variable in each iteration, so each button copies its own label.
                obj.GetComponent<Button>().onClick.AddListener(() => { InputNameText.text = txt.text; });
                ComponentSample_Panel_obj_list.Add(obj);


                count++;
            }

            component_content_flag = true;
        }

    }


    /// <summary>
    /// Holds the microphone dropdown and the device name chosen in it; the constructor fills the
    /// list immediately.
    /// </summary>
    public class MikeList
    {
        TMP_Dropdown mike_dropdown { get; set; }
        public string select_microphone { get; private set; }
        public MikeList(TMP_Dropdown mike_dropdown)
        {
            this.mike_dropdown = mike_dropdown;
            SerchMikeList();
        }
        /// <summary>
        /// ドロップダウンマイクリストを作る
        /// </summary>
        public void SerchMikeList()
        {
            // A device is listed only if it starts: each one is started as a 1 s looping clip and
            // ended again in finally, and devices that throw or return no clip are left out.
            mike_dropdown.ClearOptions();
            string[] devices = Microphone.devices;

            List<string> mikelist = new List<string>();

            foreach (string device in devices)
            {
                try
                {
                    if (Microphone.Start(device, true, 1, Frequency))
                    {
                        mikelist.Add(device);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                    continue;
                }
                finally
                {
                    Microphone.End(device);
                }
            }
            if (mikelist.Count == 0)
            {
                // With no usable device, a placeholder entry is shown with a red caption.
                mikelist.Add("Not Found Mike");
                mike_dropdown.captionText.color = Color.red;
            }
            else
            {
                mike_dropdown.captionText.color = Color.white;
            }
            mike_dropdown.AddOptions(mikelist);
        }

        public void MikeDropDownChange(TMP_Dropdown mike_dropdown)
        {
            this.mike_dropdown.value = mike_dropdown.value;
            // The caption text of the selected option becomes the device name for the next
            // recording.
            select_microphone = mike_dropdown.captionText.text;
        }

    }// MikeList

    /// <summary>
    /// Plays a live microphone through the AudioSource, chosen by matching a camera name.
    /// </summary>
    public class WebCameraAudioPlay
    {
        AudioSource audioSource;

        public WebCameraAudioPlay(AudioSource audioSource)
        {
            this.audioSource = audioSource;
        }

        public void WebCamera_Audio_SerchAndPlay(string device_name) //この方法ではハウリングがすぐに起こってしまい、実用性が皆無！
        {
            audioSource.clip = null;
            audioSource.loop = true;

            List<string> MikeListString = Microphone.devices.ToList();
            for (int i = 0; i < MikeListString.Count; i++)
            {
                Debug.Log("devices:: " + MikeListString[i]);
                // Only devices named in the form "マイク (X)" are considered; e.g. "マイク (USB Camera)"
                // yields "USB Camera", which must appear inside device_name.
                if (MikeListString[i].Contains("マイク") && MikeListString[i].Contains("("))
                {
                    string mike_device_name = MikeListString[i].Split('(')[1].Split(')')[0];
                    if (device_name.Contains(mike_device_name))
                    {
                        // Starts a looping 1 s microphone clip and plays it while it fills.
                        audioSource.clip = Microphone.Start(MikeListString[i], true, 1, Frequency);
                        audioSource.Play();
                        break;
                    }
                }

            }
            // The clip was cleared at the start, so null here means that no device matched.
            if (audioSource.clip == null)
            {
                Debug.Log("Cannot Find MicroPhone");
                return;
            }
            Debug.Log("Find MicroPhone");


        }

        public void WebCamera_Audio_Stop()
        {
            audioSource.Stop();
            audioSource.loop = false;


        }


    }//WebCameraAudioPlay

}
