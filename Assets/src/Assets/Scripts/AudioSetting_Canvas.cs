/*
 * Drives an audio settings panel: each volume panel gets a nested AudioSetting that ties its
 * slider, number text and icon to one exposed AudioMixer parameter. It also ties the panel to an
 * AudioProfile saved with SaveGame under "AUDIO_PROFILE_" plus that parameter name. Start copies
 * inspector values into static fields and builds one AudioSetting per panel, then NumCheck encodes
 * the mute flags of the first two into num_static. Slider, step and mute events arrive through
 * public handlers taking a panel index. MixerChange cycles num_static through four mute
 * combinations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Audio;
using System;
using BayatGames.SaveGameFree;
using UnityEngine.SceneManagement;

public class AudioSetting_Canvas : MonoBehaviour
{

    /// <summary>
    /// Shown together with the panel by AudioSettingButton_Push and hidden by both back handlers.
    /// </summary>
    [SerializeField] GameObject backbutton;
    [SerializeField] GameObject audiosettingbutton;
    /// <summary>
    /// Parent of the volume controls; the four button handlers at the end only switch it on or off
    /// together with the two buttons above.
    /// </summary>
    [SerializeField] GameObject base_panel;
    /// <summary>
    /// One panel per mixer channel. Each needs a Slider, at least two TextMeshProUGUI texts and at
    /// least two Images among itself and its children, because AudioSetting takes index 1 of each
    /// list.
    /// </summary>
    [SerializeField] GameObject[] volume_panels;
    [SerializeField] AudioMixer aud_mixer;
    /// <summary>
    /// Volume icons indexed 0 to 3 from silent to loud, read by VolumeImage_Change through the
    /// static copy volumeimages.
    /// </summary>
    [SerializeField] Sprite[] vol_images;
    /// <summary>
    /// Parallel to volume_panels: entry i is the exposed mixer parameter for panel i and also the
    /// suffix of its save key. MixerChange treats entry 0 as BGM and entry 1 as SE.
    /// </summary>
    [SerializeField] String[] mix_name;

    /// <summary>
    /// Binds one panel to one mixer channel. It reads the outer class's static volumeimages and
    /// audiomixer, so those must be set before any instance is built.
    /// </summary>
    private class AudioSetting : AudioSetting_Canvas
    {

        /// <summary>
        /// Prefix of every saved profile key; MixerChange repeats the same string and must stay in
        /// step with it.
        /// </summary>
        const string audioprofile = "AUDIO_PROFILE_";

        Slider slider { get; set; }

        TextMeshProUGUI text_tmp { get; set; }

        Image volume_image { get; set; }

        /// <summary>
        /// Saved state of this channel; mixer_volume keeps the last unmuted level so that unmuting
        /// can restore it.
        /// </summary>
        public AudioProfile ap { get; set; }

        public int my_number { get; private set; }



        public AudioSetting(GameObject object_, int number, String name_ap)
        {
            // GetComponentsInChildren includes the panel itself, so index 1 skips the first match
            // in hierarchy order; the panel layout decides which text and image that is.
            slider = object_.GetComponentInChildren<Slider>();
            text_tmp = object_.GetComponentsInChildren<TextMeshProUGUI>()[1];
            volume_image = object_.GetComponentsInChildren<Image>()[1];
            my_number = number;
            // A null load is taken as no saved profile: the slider's current value becomes the
            // stored volume, unmuted, and is saved at once.
            if (SaveGame.Load<AudioProfile>(audioprofile + name_ap) == null)
            {
                ap = new AudioProfile(name_ap, slider.value, false);
                SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);
            }
            else
            {
                ap = SaveGame.Load<AudioProfile>(audioprofile + name_ap);
                slider.value = ap.mixer_volume;

            }
            // A saved mute shows the slider at 0 while ap.mixer_volume keeps the level to restore.
            if (ap.mixer_mute)
            {
                slider.value = 0;

            }

            // Applies the startup value to the text, icon and mixer without waiting for a slider
            // event.
            VolumeImage_Change(slider.value);
        }

        /// <summary>
        /// Handler for a slider move, reached through ValueChange. The icon update runs first
        /// because a value of 0.8 or more clears the mute flag there. The volume is then stored
        /// only if unmuted, so the 0 shown while muted never overwrites the saved level.
        /// </summary>
        public void Slider_ValueChange()
        {
            Debug.Log("Slider_Change");
            VolumeImage_Change(slider.value);
            if (!ap.mixer_mute)
            {
                ap.volume_change(slider.value);
            }
            SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);
        }

        /// <summary>
        /// Steps by 10 in the units MixerValue_Change divides by 100; the Slider clamps the result
        /// to its own range, and this method neither saves nor sets the mixer itself.
        /// </summary>
        public void Slider_ValueChange_Button(bool up)
        {
            if (up)
            {
                slider.value += 10.0f;
            }
            else
            {
                slider.value -= 10.0f;
            }
        }

        /// <summary>
        /// Toggles mute. Muting keeps mixer_volume and drops the slider to 0; unmuting moves the
        /// slider back to mixer_volume. MixerChange presets the flag to the opposite of the state
        /// it wants before calling this.
        /// </summary>
        public void Slider_Mute()
        {
            Debug.Log("Mute_" + ap.mixer_mute);

            if (ap.mixer_mute == false)
            {
                ap.flag_change(true);
                slider.value = 0.0f;

            }
            else
            {
                ap.flag_change(false);
                slider.value = ap.mixer_volume;

            }
            SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);

            VolumeImage_Change(slider.value);
        }



        /// <summary>
        /// Picks the icon by value bands: above 66.6 sprite 3, above 33.3 sprite 2, from 0.8 sprite
        /// 1, below 0.8 sprite 0. Any value in the upper three bands clears a mute flag, so raising
        /// a muted slider unmutes it; e.g. 50 gives sprite 2 and mute false. The mixer is updated
        /// last in every case.
        /// </summary>
        public void VolumeImage_Change(float value)
        {
            text_tmp.text = value.ToString("F0");
            if (value > 66.6f)
            {
                volume_image.sprite = volumeimages[3];
                if (ap.mixer_mute)
                {
                    ap.flag_change(false);
                }
            }
            else if (66.6f >= value && value > 33.3f)
            {
                volume_image.sprite = volumeimages[2];
                if (ap.mixer_mute)
                {
                    ap.flag_change(false);
                }
            }
            else if (33.3f >= value && value >= 0.8f)
            {
                volume_image.sprite = volumeimages[1];
                if (ap.mixer_mute)
                {
                    ap.flag_change(false);
                }
            }
            else
            {
                volume_image.sprite = volumeimages[0];
            }
            MixerValue_Change();
        }

        /// <summary>
        /// Maps slider value v to decibels as sqrt(v/100)*80-80. For example, 100 gives 0 dB, 25
        /// gives sqrt(0.25)*80-80 = -40 dB, and 0 gives -80 dB. The profile name is used as the
        /// exposed parameter name. A false result from SetFloat is logged and the same call is
        /// tried once more.
        /// </summary>
        public void MixerValue_Change()
        {
            float setvalue = slider.value / 100;
            float value_y = Mathf.Sqrt(setvalue) * 80 - 80;
            Debug.Log("set_value" + setvalue);
            bool setbool = audiomixer.SetFloat(ap.mixer_name, value_y);
            if (setbool)
            {
                Debug.Log("set_Float:" + setbool);
            }
            else
            {

                Debug.Log("set_Float:" + setbool);
                setbool = audiomixer.SetFloat(ap.mixer_name, value_y);
                Debug.Log("re_set_Float:" + setbool);

            }


        }



    }

    /// <summary>
    /// Per-channel record written and read by SaveGame; name, volume and mute flag change only
    /// through the constructors and the two setters below.
    /// </summary>
    class AudioProfile
    {
        public String mixer_name { get; private set; }

        public float mixer_volume { get; private set; }

        public bool mixer_mute { get; private set; }

        /// <summary>
        /// Leaves volume at 0 and mute false.
        /// </summary>
        public AudioProfile(String mixer_name)
        {
            this.mixer_name = mixer_name;
        }

        public AudioProfile(String mixer_name, float mixer_volume, bool mixer_mute)
        {
            this.mixer_name = mixer_name;
            this.mixer_volume = mixer_volume;
            this.mixer_mute = mixer_mute;
        }

        public void volume_change(float value)
        {
            mixer_volume = value;
        }

        public void flag_change(bool value)
        {
            mixer_mute = value;
        }


    }


    /// <summary>
    /// Static so that the static MixerChange can reach the panels; each entry sits at the same
    /// index as its panel and mixer name.
    /// </summary>
    private static AudioSetting[] audiosetting;

    private static Sprite[] volumeimages;

    private static AudioMixer audiomixer;

    private static String[] mixName_static;

    /// <summary>
    /// Mute combination of entries 0 and 1: 0 none muted, 1 only entry 0 muted, 2 only entry 1
    /// muted, 3 both muted. Written by NumCheck and advanced by MixerChange.
    /// </summary>
    public static int num_static;


    /// <summary>
    /// Keeps ValueChange inert until Start has built every AudioSetting.
    /// </summary>
    private bool complete = false;

    // Start is called before the first frame update
    void Start()
    {
        // The statics are filled before the loop because AudioSetting's constructor uses
        // volumeimages and audiomixer through VolumeImage_Change.
        mixName_static = mix_name;
        volumeimages = vol_images;
        audiomixer = aud_mixer;
        int length = volume_panels.Length;
        audiosetting = new AudioSetting[length];

        // mix_name needs at least as many entries as volume_panels, or indexing throws here.
        for (int i = 0; i < length; i++)
        {
            audiosetting[i] = new AudioSetting(volume_panels[i], i, mix_name[i]);
        }

        // Set only after the loop, so a ValueChange raised while the constructors assign
        // slider.value is ignored instead of reaching an entry not yet built.
        complete = true;
        StartCoroutine(NumCheck());

        

    }

    /// <summary>
    /// Waits one second, then logs the current value of the "BGM" mixer parameter.
    /// </summary>
    private IEnumerator playbgm()
    {
        yield return new WaitForSeconds(1.0f);
        float a;
        audiomixer.GetFloat("BGM", out a);
        Debug.Log("value :" + a);

    }

    /// <summary>
    /// Derives num_static from the mute flags of entries 0 and 1 at the first frame end after it
    /// starts, so it needs at least two panels. Example: entry 0 unmuted and entry 1 muted gives 2.
    /// The MuteStateImageCheck call waits for another frame end, so it runs after num_static is
    /// set.
    /// </summary>
    private IEnumerator NumCheck()
    {
        yield return new WaitForEndOfFrame();

        if (audiosetting[0].ap.mixer_mute)
        {
            if (audiosetting[1].ap.mixer_mute)
            {
                num_static = 3;
            }
            else
            {
                num_static = 1;
            }
        }
        else if (audiosetting[1].ap.mixer_mute)
        {
            num_static = 2;
        }
        else
        {
            num_static = 0;
        }

        yield return new WaitForEndOfFrame();
        BGM_SE_MuteManagement.MuteStateImageCheck();


    }

    /// <summary>
    /// Advances the mute cycle 0 → 1 → 2 → 3 → 0 (none, BGM, SE, both muted). In build index 0 it
    /// sets each live flag to the opposite of the target and lets Slider_Mute toggle it. Elsewhere
    /// it loads both profiles, sets the mixer to -80 dB when muted or the saved volume when not,
    /// and saves them. It depends on statics filled by an earlier Start.
    /// </summary>
    public static void MixerChange()
    {
        String audioprofile = "AUDIO_PROFILE_";
        // Stays 0 unless a branch reads a saved volume, and sqrt(0)*80-80 yields the -80 dB used
        // for muting.
        float temp_bgm = 0.0f;
        if (num_static == 0)
        {
            // Example: flags preset to false and true, so Slider_Mute mutes entry 0 and unmutes
            // entry 1, giving state 1.
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                audiosetting[0].ap.flag_change(false);
                audiosetting[1].ap.flag_change(true);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {
                //BGM
                AudioProfile ap = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[0]);
                // Only the flag changes; mixer_volume stays saved for the later unmute.
                ap.flag_change(true);

                float bgm_rate = temp_bgm / 100;
                float bgm_db = Mathf.Sqrt(bgm_rate) * 80 - 80;
                Debug.Log("set_value" + bgm_rate);
                bool setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);


                if (setbool2)
                {
                    Debug.Log("set_Float:" + setbool2);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool2);
                    setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);
                    Debug.Log("re_set_Float:" + setbool2);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);

                //SE

                AudioProfile ap2 = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[1]);

                // SE is unmuted at its saved level, e.g. 64 becomes sqrt(0.64)*80-80 = -16 dB.
                float temp_se = ap2.mixer_volume;

                ap2.flag_change(false);

                float se_rate = temp_se / 100;
                float se_db = Mathf.Sqrt(se_rate) * 80 - 80;
                Debug.Log("set_value" + se_rate);
                bool setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);

                if (setbool3)
                {
                    Debug.Log("set_Float:" + setbool3);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool3);
                    setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);
                    Debug.Log("re_set_Float:" + setbool3);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap2.mixer_name, ap2);
            }
            num_static = 1;
        }
        else if (num_static == 1)
        {

            // Targets state 2: entry 0 unmuted, entry 1 muted.
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                audiosetting[0].ap.flag_change(true);
                audiosetting[1].ap.flag_change(false);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {

                //BGM
                AudioProfile ap = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[0]);
                temp_bgm = ap.mixer_volume;
                ap.flag_change(false);

                float bgm_rate = temp_bgm / 100;
                float bgm_db = Mathf.Sqrt(bgm_rate) * 80 - 80;
                Debug.Log("set_value" + bgm_rate);
                bool setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);


                if (setbool2)
                {
                    Debug.Log("set_Float:" + setbool2);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool2);
                    setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);
                    Debug.Log("re_set_Float:" + setbool2);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);

                //SE
                AudioProfile ap2 = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[1]);
                float temp_se = 0;

                ap2.flag_change(true);

                float se_rate = temp_se / 100;
                float se_db = Mathf.Sqrt(se_rate) * 80 - 80;
                Debug.Log("set_value" + se_rate);
                bool setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);

                if (setbool3)
                {
                    Debug.Log("set_Float:" + setbool3);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool3);
                    setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);
                    Debug.Log("re_set_Float:" + setbool3);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap2.mixer_name, ap2);
            }
            num_static = 2;
        }
        else if (num_static == 2)
        {
            // Targets state 3: both entries muted.
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                audiosetting[0].ap.flag_change(false);
                audiosetting[1].ap.flag_change(false);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {

                //BGM
                AudioProfile ap = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[0]);
                temp_bgm = 0;
                ap.flag_change(true);

                float bgm_rate = temp_bgm / 100;
                float bgm_db = Mathf.Sqrt(bgm_rate) * 80 - 80;
                Debug.Log("set_value" + bgm_rate);
                bool setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);


                if (setbool2)
                {
                    Debug.Log("set_Float:" + setbool2);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool2);
                    setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);
                    Debug.Log("re_set_Float:" + setbool2);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);

                //SE
                AudioProfile ap2 = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[1]);
                float temp_se = 0;

                ap2.flag_change(true);

                float se_rate = temp_se / 100;
                float se_db = Mathf.Sqrt(se_rate) * 80 - 80;
                Debug.Log("set_value" + se_rate);
                bool setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);

                if (setbool3)
                {
                    Debug.Log("set_Float:" + setbool3);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool3);
                    setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);
                    Debug.Log("re_set_Float:" + setbool3);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap2.mixer_name, ap2);
            }
            num_static = 3;
        }
        else if (num_static == 3)
        {
            // Targets state 0: both entries unmuted at their saved volumes.
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                audiosetting[0].ap.flag_change(true);
                audiosetting[1].ap.flag_change(true);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {
                //BGM
                AudioProfile ap = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[0]);
                temp_bgm = ap.mixer_volume;
                ap.flag_change(false);

                float bgm_rate = temp_bgm / 100;
                float bgm_db = Mathf.Sqrt(bgm_rate) * 80 - 80;
                Debug.Log("set_value" + bgm_rate);
                bool setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);


                if (setbool2)
                {
                    Debug.Log("set_Float:" + setbool2);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool2);
                    setbool2 = audiomixer.SetFloat(ap.mixer_name, bgm_db);
                    Debug.Log("re_set_Float:" + setbool2);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap.mixer_name, ap);

                //SE
                AudioProfile ap2 = SaveGame.Load<AudioProfile>(audioprofile + mixName_static[1]);
                float temp_se = ap2.mixer_volume;
                ap2.flag_change(false);

                float se_rate = temp_se / 100;
                float se_db = Mathf.Sqrt(se_rate) * 80 - 80;
                Debug.Log("set_value" + se_rate);
                bool setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);

                if (setbool3)
                {
                    Debug.Log("set_Float:" + setbool3);
                }
                else
                {
                    Debug.Log("set_Float:" + setbool3);
                    setbool3 = audiomixer.SetFloat(ap2.mixer_name, se_db);
                    Debug.Log("re_set_Float:" + setbool3);
                }

                SaveGame.Save<AudioProfile>(audioprofile + ap2.mixer_name, ap2);
            }
            num_static = 0;
        }
        Debug.Log("num_static::" + num_static);
    }


    /// <summary>
    /// Slider event entry point; num is the panel index into audiosetting.
    /// </summary>
    public void ValueChange(int num)
    {
        if (complete)
        {
            Debug.Log("here");
            Debug.Log(audiosetting.Length);
            audiosetting[num].Slider_ValueChange();
        }
    }

    public void ValueDown_Button(int num)
    {
        audiosetting[num].Slider_ValueChange_Button(false);
    }

    public void ValueUp_Button(int num)
    {
        audiosetting[num].Slider_ValueChange_Button(true);
    }

    public void MuteButton(int num)
    {
        audiosetting[num].Slider_Mute();
    }

    /// <summary>
    /// Closes the panel and runs NumCheck again, so num_static reflects mutes changed inside the
    /// panel.
    /// </summary>
    public void BackButton_Push()
    {
        base_panel.SetActive(false);
        backbutton.SetActive(false);
        audiosettingbutton.SetActive(true);
        StartCoroutine(NumCheck());

    }

    /// <summary>
    /// Hides the panel and both buttons.
    /// </summary>
    public void BackButton2_Push()
    {
        base_panel.SetActive(false);
        backbutton.SetActive(false);
        audiosettingbutton.SetActive(false);
    }

    /// <summary>
    /// Opens the panel with its back button and hides the opening button.
    /// </summary>
    public void AudioSettingButton_Push()
    {
        base_panel.SetActive(true);
        backbutton.SetActive(true);
        audiosettingbutton.SetActive(false);

    }

    /// <summary>
    /// Opens the panel with neither button shown.
    /// </summary>
    public void AudioSettingButton2_Push()
    {
        base_panel.SetActive(true);
        backbutton.SetActive(false);
        audiosettingbutton.SetActive(false);

    }


}
