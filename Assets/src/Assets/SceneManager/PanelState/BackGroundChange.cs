/*
 * Drives the background behind a panel. A TMP dropdown lists fixed colours, downloaded pictures
 * and camera feeds, and picking one shows either the tinted or sprited background_image or the
 * camera texture in rawimage. StartManager waits, quits in some scenes, then polls until the
 * online (OnlinePortPanelStates) or local (GroupSessionLocal) directory download flag is set
 * before building the list. Each builder fills name_list in the dropdown's order, restores the
 * saved choice through XMLManager and registers a listener that reapplies and saves on later
 * changes. The apply methods do nothing unless TextureEnableChange_Method has turned background
 * display on, and they share select_webcam_device_number between calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Linq;
using BayatGames.SaveGameFree;
using TMPro;


public class BackGroundChange : MonoBehaviour
{
    /// <summary>
    /// PANEL
    /// </summary>

    const string PANEL_CREATE = "titlemanager_createnumber";
    const string PANEL_CREATE_ONLINE = "titlemanager_createnumber_online";

    const string PRESET_NUMBER = "preset_number";
    const string PRESET_NUMBER_ONLINE = "preset_number_online";


    /// <summary>
    /// Parsed with int.Parse wherever used. It is the last argument to LocalWebCamera and the tens
    /// digit of default_num in the remote-camera branch: "9" with pin 2 gives 92.
    /// </summary>
    private string pin_number= "9";

    /// <summary>
    /// Last id passed to PlayerID_Set as the default slot. It starts at 100 and is handed back to
    /// PlayerID_Remove at the start of the next online change.
    /// </summary>
    private int save_webcamchoice = 100;


    /// <summary>
    /// Parallel lists: the index found in color_string picks the colour in color_data, and
    /// color_sprites must follow the same order for the dropdown icons.
    /// </summary>
    static List<string> color_string =new List<string>(3) { "デフォルト", "黒", "白" };
    /// <summary>
    /// Components are divided by 255F to get the 0–1 range Color expects.
    /// </summary>
    static List<Color> color_data = new List<Color>(3) { new Color( 192/255F, 213 / 255F, 253 / 255F, 255 / 255F), Color.black, Color.white };

	[SerializeField]
    Sprite[] color_sprites = new Sprite[3];

	[SerializeField]
	Image background_image;//黒あり白ありデフォルト

    [SerializeField]
    RawImage rawimage;//カメラテクスチャ用

	WebCamTexture webcamtex;//カメラテクスチャ

    [SerializeField]
    TMP_Dropdown image_dropdown;

    /// <summary>
    /// Found only on the local path; the online path uses OPPS instead.
    /// </summary>
    GroupSessionLocal GSL;

    /// <summary>
    /// Mirrors the dropdown option texts index for index, so drp.value can index it. It stays empty
    /// until a builder runs.
    /// </summary>
    List<string> name_list;

    const string pin_sprit = "pin_sprit_";


    /// <summary>
    /// Added to the online preset number to form the XML key, so online preset "1" reads and writes
    /// key 11.
    /// </summary>
    const int online_key_num = 10;


    // Start is called before the first frame update

    string createnum_select;
    void Start()
    {
        createnum_select = TitleManager.createnumber + "_";
        // Records the parent image's scale before any option rescales it.
        firstscale_parentimage_obj = parentimage_obj.transform.localScale;
        name_list = new List<string>();
        StartCoroutine(StartManager());
    }


    [SerializeField]
    GameObject parentimage_obj;

    Vector3 firstscale_parentimage_obj;

    OnlinePortPanelStates OPPS;

    PhotonVideoChatManager PVCM;

    IEnumerator StartManager()
    {
        // Waits one second before checking the scene and looking up managers with
        // FindObjectOfType.
        yield return new WaitForSeconds(1);

	    // Build index 0 always disables the component; index 3 disables it only while connected to
	    // Photon; every other index continues.
	    switch (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex)
	    {
			case 0:
                enabled = false;
                yield break;

			case 3:

				if (PhotonNetwork.connected) 
                {
                    enabled = false;
                    yield break;
                }
				break;
	    }

        // Turns background display on first so the initial apply call passes the
        // backgroundimageenable_flag check.
        TextureEnableChange_Method(true);
        PVCM = FindObjectOfType<PhotonVideoChatManager>();
        if (PhotonNetwork.connected)
        {
            OPPS = FindObjectOfType<OnlinePortPanelStates>();

            // Polls every 0.1 s. Because it is a do-while, it waits at least once even if the flag
            // is already set.
            do
            {
                yield return new WaitForSeconds(0.1f);
            }
            while (!OPPS.directory_download_complete_flag);
            StartCoroutine(ChangeImage_DropDown_First());
        }
        else
        {
            GSL = FindObjectOfType<GroupSessionLocal>();

            do
            {
                yield return new WaitForSeconds(0.1f);
            }
            while (!GSL.directory_download_complete_flag);
            StartCoroutine(ChangeImage_DropDown_First_Local());
        }

    }

    /// <summary>
    /// Builds one option per entry of color_string with its matching sprite; color_sprites needs at
    /// least as many entries.
    /// </summary>
    List<TMP_Dropdown.OptionData> BackGroundColorChangeAddOption()
    {
        List<TMP_Dropdown.OptionData> new_options = new List<TMP_Dropdown.OptionData>();

        for (int i = 0; i < color_string.Count; i++)
        {
            new_options.Add(new TMP_Dropdown.OptionData(color_string[i], color_sprites[i]));
        }

        return new_options;
    }

    IEnumerator ChangeImage_DropDown_First()
    {
        Debug.Log("Online");
        // Online order is colours, then OPPS.op_data, then local camera devices followed by remote
        // camera names, all with webcam_sprite. name_list indexes follow this order.
        image_dropdown.ClearOptions();

        //ここから選択肢追加

        image_dropdown.AddOptions(BackGroundColorChangeAddOption());
        image_dropdown.AddOptions(OPPS.op_data);
        image_dropdown.AddOptions(PVCM.webcamdevice_list.Concat(PVCM.rawimagename_list).Select(n => new TMP_Dropdown.OptionData(n, webcam_sprite)).ToList());

        // Hands the pin number and rawimage to PVCM before CallOnlinePlayer_RawImage is invoked.
        PVCM.RawImageSet(int.Parse(pin_number),rawimage);

		FindObjectOfType<PhotonVideoChatManager>().CallOnlinePlayer_RawImage();

        List<TMP_Dropdown.OptionData> list = image_dropdown.options;

        // Records each option text and the index of the default colour entry; if that entry were
        // missing, defalt_sprite_number would keep its previous value.
        foreach (TMP_Dropdown.OptionData item in list)
        {
            name_list.Add(item.text);

            if (item.text== "デフォルト")
            {
                defalt_sprite_number = list.IndexOf(item);
            }
        }

        Debug.Log("DATA_"+ online_key_num.ToString() + SaveGame.Load<string>(PRESET_NUMBER_ONLINE,"1") + "::" + SaveGame.Load<int>(PANEL_CREATE_ONLINE, 3));

        // Second argument picks 3 or 5 from the saved index 0 or 1; any other saved value throws
        // IndexOutOfRangeException.
        string name = XMLManager.XML_BackGround_Read(online_key_num + int.Parse(SaveGame.Load<string>(PRESET_NUMBER_ONLINE,"1")), new[] { 3, 5 }[SaveGame.Load<int>(PANEL_CREATE_ONLINE, 0)]);

        // Yielding the string and then null each just wait one frame, so the dropdown is set two
        // frames after the read.
        yield return name;

        yield return null;

        Debug.Log(name);
        Debug.Log(defalt_sprite_number);

        // A saved default name or an unknown name both fall back to the default index; otherwise
        // the saved name's index is selected.
        if (name == "デフォルト")
        {
            image_dropdown.value = defalt_sprite_number;
        }
        else if (name_list.Contains(name))
        {
            int n = name_list.IndexOf(name);
            image_dropdown.value = n;
        }
        else
        {
            image_dropdown.value = defalt_sprite_number;
        }

        // The listener is not registered yet, so the restore is applied directly here with save
        // false and nothing is written back.
        ChangeImage_DropDown(image_dropdown, false);

        // From now on every user change reapplies the choice and saves it.
        image_dropdown.onValueChanged.AddListener
        (
        (int a) =>
        {
            Debug.Log("BackGround_Change");
            ChangeImage_DropDown(image_dropdown, true);
        }
        );

        Debug.Log("defalt_sprite_number" + defalt_sprite_number);
    }

    //あとから届いたルームの人のカメラを選択肢に足す(一覧を作る前なら、作るときに PVCM.rawimagename_list から入る)
    public void AddImage_DropdownIsVideoChat(string video_name)
    {
        // Adds to both the options and name_list so their indexes stay aligned.
        if (name_list == null || name_list.Count == 0) return;
        image_dropdown.options.Add(new TMP_Dropdown.OptionData(video_name, webcam_sprite));
        name_list.Add(video_name);
    }



    /// <summary>
    /// True while background_image is in use (colour or picture), false while a camera feed is
    /// shown; TextureEnableChange_Method uses it to re-enable the right component.
    /// </summary>
    bool whichimageused_flag;


    bool backgroundimageenable_flag;

    [SerializeField]
    Image[] backgroundenable_images;
    [SerializeField]
    Sprite[] image_sprites;

    /// <summary>
    /// Online apply. It branches on the caption text: remote camera name, local camera device,
    /// colour, or otherwise a downloaded picture from OPPS.texture_dic keyed by the name_list
    /// entry.
    /// </summary>
    public void ChangeImage_DropDown(TMP_Dropdown drp,bool save)
    {
        if (backgroundimageenable_flag)
        {
			// Clears the previous remote mapping, kept in save_webcamchoice, before any branch
			// runs.
			PVCM.PlayerID_Remove(0, save_webcamchoice);

            if (PVCM.rawimagename_list.Contains(drp.captionText.text))
            {
				// Remote names have the form "name_pin" and are split at the last underscore:
				// "host_2" gives "host" and "2".
				string playername = drp.captionText.text.Substring(0, drp.captionText.text.LastIndexOf('_'));
				string pinnumber = drp.captionText.text.Substring(drp.captionText.text.LastIndexOf('_') + 1);

                background_image.enabled = false;
                rawimage.enabled = true;

				PVCM.LocalWebCamera(select_webcam_device_number, false,int.Parse(pin_number));
				select_webcam_device_number = 404;

				int now = 0;

				// Looks up the Photon player ID by nickname; if none matches, now stays 0.
				foreach (PhotonPlayer item in PhotonNetwork.playerList)
                {
                    if (item.NickName== playername)
                    {
                        now = item.ID;
                        break;
                    }
                }

                // With pin_number "9", pin 2 and player ID 3, default_num is 92 and set_now_num is
                // 32.
                int default_num = int.Parse(pin_number) * 10 + int.Parse(pinnumber);

                int set_now_num = now * 10 + int.Parse(pinnumber);

                PVCM.PlayerID_Set(set_now_num, default_num);

                // Kept so the next change can pass it to PlayerID_Remove.
                save_webcamchoice = default_num;

                whichimageused_flag = false;
            }

			else if (PVCM.webcamdevice_list.Contains(drp.captionText.text))
			{
				whichimageused_flag = false;

				background_image.enabled = false;
				rawimage.enabled = true;

                PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
                select_webcam_device_number = 404;

				// The 404 set above is replaced by the chosen device's index in webcamdevice_list.
				select_webcam_device_number = PVCM.webcamdevice_list.IndexOf(drp.captionText.text);

                WebCamTexture wct = PVCM.LocalWebCamera(select_webcam_device_number, true, int.Parse(pin_number));

                int width = wct.width;
                int height = wct.height;

                RectTransform r = rawimage.gameObject.GetComponent<RectTransform>();

                Vector3 rawimage_scale = new Vector3(1, 1, 1);

                Vector2 r2_sizedelta = r.sizeDelta;

                // int divided by float gives a float ratio of texture size to rect size.
                float ratio_x = wct.width / r2_sizedelta.x;
                float ratio_y = wct.height / r2_sizedelta.y;

                // First scales the rect to the texture's size relative to it, then multiplies by
                // the smaller of the inverse ratios so the larger dimension fits. A 1920x1080 rect
                // with a 640x480 camera goes to (0.333, 0.444), then ×2.25 to (0.75, 1.0), keeping
                // 4:3.
                r.localScale = new Vector3(rawimage_scale.x * ratio_x, rawimage_scale.y * ratio_y, 1);

                rawimage_scale = r.localScale;


				float scale_x = r2_sizedelta.x / wct.width;

				float scale_y = r2_sizedelta.y / wct.height;

                float min_scale;

				if (scale_x < scale_y)
				{
					min_scale = scale_x;
				}
				else
				{
					min_scale = scale_y;
				}


                r.localScale = new Vector3(rawimage_scale.x * min_scale, rawimage_scale.y * min_scale, 1);


                // The texture is assigned only after scaling.
                rawimage.texture = wct;

                int true_value = drp.value;




				// Writes the chosen option name under the same key the builder reads, so it is
				// restored next time.
				if (save) XMLManager.XML_BackGround_Write(online_key_num + int.Parse(SaveGame.Load<string>(PRESET_NUMBER_ONLINE,"1")), new[] { 3, 5 }[SaveGame.Load<int>(PANEL_CREATE_ONLINE, 0)], name_list[true_value]);





			}
			else if (color_string.Contains(drp.captionText.text))
            {
                whichimageused_flag = true;

				string color_letter = drp.captionText.text;

                rawimage.enabled = false;
				PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
				select_webcam_device_number = 404;

				background_image.enabled = true;
                background_image.sprite = null;

                // Colours are drawn with no sprite, and the parent scale is reset to 1 because no
                // picture needs fitting.
                background_image.color = color_data[color_string.IndexOf(color_letter)];

                firstscale_parentimage_obj = new Vector3(1, 1, 1);

                parentimage_obj.transform.localScale = firstscale_parentimage_obj;

                int true_value = drp.value;


				if (save) XMLManager.XML_BackGround_Write(online_key_num + int.Parse(SaveGame.Load<string>(PRESET_NUMBER_ONLINE,"1")), new[] { 3, 5 }[SaveGame.Load<int>(PANEL_CREATE_ONLINE, 0)], name_list[true_value]);

            }
            else
            {
                whichimageused_flag = true;

                int true_value = drp.value;

                rawimage.enabled = false;
				PVCM.LocalWebCamera(select_webcam_device_number, false, int.Parse(pin_number));
				select_webcam_device_number = 404;
				background_image.enabled = true;
                // The option name must be a key in OPPS.texture_dic.
                background_image.sprite = OPPS.texture_dic[name_list[true_value]];
                background_image.color = Color.white;
                string log_text = "OPPS.texture_list[true_value]";
                log_text += OPPS.texture_dic[name_list[true_value]].texture.width;
                log_text += ":";
                log_text += OPPS.texture_dic[name_list[true_value]].texture.height;
                Debug.Log(log_text);







                firstscale_parentimage_obj = new Vector3(1, 1, 1);

				Vector2 r2_sizedelta = parentimage_obj.GetComponent<RectTransform>().sizeDelta;

				double ratio_x = OPPS.texture_dic[name_list[true_value]].texture.width / r2_sizedelta.x;
				double ratio_y = OPPS.texture_dic[name_list[true_value]].texture.height / r2_sizedelta.y;

				// The same fit as the camera branch, applied to parentimage_obj with the picture's
				// texture size.
				parentimage_obj.transform.localScale = new Vector3((float)(firstscale_parentimage_obj.x * ratio_x), (float)(firstscale_parentimage_obj.y * ratio_y), 1);

				firstscale_parentimage_obj = parentimage_obj.transform.localScale;

			    float scale_x =  r2_sizedelta.x / OPPS.texture_dic[name_list[true_value]].texture.width;

				float scale_y =  r2_sizedelta.y / OPPS.texture_dic[name_list[true_value]].texture.height;

				float min_scale;

			    if (scale_x < scale_y)
			    {
					min_scale = scale_x;
			    }
                else
                {
					min_scale = scale_y;
                }


				parentimage_obj.transform.localScale = new Vector3(firstscale_parentimage_obj.x * min_scale, firstscale_parentimage_obj.y * min_scale, 1);

                if (save) XMLManager.XML_BackGround_Write(online_key_num + int.Parse(SaveGame.Load<string>(PRESET_NUMBER_ONLINE,"1")), new[] { 3, 5 }[SaveGame.Load<int>(PANEL_CREATE_ONLINE, 0)], name_list[true_value]);

                Debug.Log("drp"+ drp.value);
			}
        }
    }



    /// <summary>
    /// Local builder. Each camera device gets two entries, with and without a prefix, before the
    /// colours and GSL.op_data. The default index is reset to 0 first.
    /// </summary>
    public IEnumerator ChangeImage_DropDown_First_Local()
    {
        image_dropdown.ClearOptions();

        //ここから選択肢追加
        for (int i = 0; i < PVCM.webcamdevice_list.Count; i++)
        {
            // The prefixes contain a colon, which is how ChangeImage_DropDown_Local recognises
            // camera entries.
            image_dropdown.options.Add(new TMP_Dropdown.OptionData("音あり:" + PVCM.webcamdevice_list[i], webcam_sprite));
            image_dropdown.options.Add(new TMP_Dropdown.OptionData("音なし:" + PVCM.webcamdevice_list[i],webcam_sprite));
        }



        image_dropdown.AddOptions(BackGroundColorChangeAddOption());
        image_dropdown.AddOptions(GSL.op_data);


        defalt_sprite_number = 0;

        List<TMP_Dropdown.OptionData> list = image_dropdown.options;

        foreach (TMP_Dropdown.OptionData item in list)
        {
            name_list.Add(item.text);

            if (item.text == "デフォルト")
            {
                defalt_sprite_number = list.IndexOf(item);
            }
        }

        // Local key: the preset number with no offset, and the saved PANEL_CREATE value,
        // defaulting to 3.
        string name = XMLManager.XML_BackGround_Read(int.Parse(SaveGame.Load<string>(PRESET_NUMBER, "1")), SaveGame.Load<int>(PANEL_CREATE, 3));

        yield return name;

        yield return null;


        foreach (string name2 in name_list)
        {
            Debug.Log("NameList :: " + name2);
        }
        if (name == "デフォルト")
        {
            image_dropdown.value = defalt_sprite_number;
        }
        else if (name_list.Contains(name))
        {
            int n = name_list.IndexOf(name);
            image_dropdown.value = n;
        }
        else
        {
            image_dropdown.value = defalt_sprite_number;
        }

        // Applied directly with save false before the listener exists, as in the online builder.
        ChangeImage_DropDown_Local(image_dropdown, false);

        image_dropdown.onValueChanged.AddListener(
        (int a) =>
        {
            ChangeImage_DropDown_Local(image_dropdown, true);
        }
        );
    }

	int select_webcam_device_number;

	int defalt_sprite_number;

    [SerializeField]
    Sprite webcam_sprite;

	/// <summary>
	/// Local apply. Captions with a colon are camera entries; otherwise they are colours or,
	/// failing that, a picture taken from the option's own sprite.
	/// </summary>
	public void ChangeImage_DropDown_Local(TMP_Dropdown drp, bool save)
	{
        if (backgroundimageenable_flag)
        {


			if (drp.captionText.text.Contains(":"))
			{
				// Takes the segment between the first and second colon as the device name; if that
				// name is not a known device, nothing changes.
				string device_name = drp.captionText.text.Split(':')[1];
				if (PVCM.webcamdevice_list.Contains(device_name))
				{
                    whichimageused_flag = false;
					// The prefix text set in the builder decides whether the camera's audio is
					// played or stopped.
					if (drp.captionText.text.Contains("あり"))
					{
						AudioRecoder.WCAP.WebCamera_Audio_SerchAndPlay(device_name);
					}
					else 
					{
						AudioRecoder.WCAP.WebCamera_Audio_Stop();
					}
					background_image.enabled = false;
					rawimage.enabled = true;

                    PVCM.LocalWebCamera(select_webcam_device_number, false,int.Parse(pin_number));
					select_webcam_device_number = 404;

					select_webcam_device_number = PVCM.webcamdevice_list.IndexOf(device_name);
					WebCamTexture wct = PVCM.LocalWebCamera(select_webcam_device_number, true,int.Parse(pin_number));

					int width = wct.width;
					int height = wct.height;
					RectTransform r = rawimage.gameObject.GetComponent<RectTransform>();

					Vector3 rawimage_scale = new Vector3(1, 1, 1);

					Vector2 r2_sizedelta = r.sizeDelta;

					double ratio_x = wct.width / r2_sizedelta.x;
					double ratio_y = wct.height / r2_sizedelta.y;

					r.localScale = new Vector3(rawimage_scale.x * (float)ratio_x, rawimage_scale.y * (float)ratio_y, 1);

					rawimage_scale = r.localScale;

					float scale_x = r2_sizedelta.x / wct.width;

					float scale_y = r2_sizedelta.y / wct.height;

					float min_scale;

					if (scale_x < scale_y)
					{
						min_scale = scale_x;
					}
					else
					{
						min_scale = scale_y;
					}

					r.localScale = new Vector3(rawimage_scale.x * min_scale, rawimage_scale.y * min_scale, 1);

					rawimage.texture = wct;
					// Bilinear filtering is set on the camera texture after it is assigned.
					rawimage.texture.filterMode = FilterMode.Bilinear;

					int true_value = drp.value;
					if (save) XMLManager.XML_BackGround_Write(int.Parse(SaveGame.Load<string>(PRESET_NUMBER, "1")), SaveGame.Load<int>(PANEL_CREATE, 3), name_list[true_value]);
				}
			}
			else if (color_string.Contains(drp.captionText.text))
			{
				whichimageused_flag = true;

				string letter = drp.captionText.text;

				rawimage.enabled = false;
				PVCM.LocalWebCamera(select_webcam_device_number, false,int.Parse(pin_number));
				select_webcam_device_number = 404;

				AudioRecoder.WCAP.WebCamera_Audio_Stop();
				background_image.enabled = true;
				background_image.sprite = null;

				background_image.color = color_data[color_string.IndexOf(letter)];

				firstscale_parentimage_obj = new Vector3(1, 1, 1);

				parentimage_obj.transform.localScale = firstscale_parentimage_obj;
				int true_value = drp.value;
				if (save) XMLManager.XML_BackGround_Write(int.Parse(SaveGame.Load<string>(PRESET_NUMBER, "1")), SaveGame.Load<int>(PANEL_CREATE, 3), name_list[true_value]);

			}

			else
			{

                whichimageused_flag = true;

				int true_value = drp.value;

				rawimage.enabled = false;
				PVCM.LocalWebCamera(select_webcam_device_number, false,int.Parse(pin_number));
				select_webcam_device_number = 404;
				AudioRecoder.WCAP.WebCamera_Audio_Stop();
				background_image.enabled = true;
				// The sprite comes from the selected option itself, so no dictionary lookup is
				// needed in local mode.
				background_image.sprite = drp.options[true_value].image;
				background_image.color = Color.white;
				Debug.Log("GSL.texture_list[true_value]" + drp.options[true_value].image.texture.width + ":" + drp.options[true_value].image.texture.height);






				firstscale_parentimage_obj = new Vector3(1, 1, 1);

				Vector2 r2_sizedelta = parentimage_obj.GetComponent<RectTransform>().sizeDelta;

				float ratio_x = drp.options[true_value].image.texture.width / r2_sizedelta.x;
				float ratio_y = drp.options[true_value].image.texture.height / r2_sizedelta.y;

				// Same two-step fit as above: scale to the texture size relative to the rect, then
				// by the smaller inverse ratio.
				parentimage_obj.transform.localScale = new Vector3(firstscale_parentimage_obj.x * ratio_x, firstscale_parentimage_obj.y * ratio_y, 1);

				firstscale_parentimage_obj = parentimage_obj.transform.localScale;

				float scale_x = r2_sizedelta.x / drp.options[true_value].image.texture.width;

				float scale_y = r2_sizedelta.y / drp.options[true_value].image.texture.height;

				float min_scale;

				if (scale_x < scale_y)
				{
					min_scale = scale_x;
				}
				else
				{
					min_scale = scale_y;
				}


				parentimage_obj.transform.localScale = new Vector3(firstscale_parentimage_obj.x * min_scale, firstscale_parentimage_obj.y * min_scale, 1);


                if (save) XMLManager.XML_BackGround_Write(int.Parse(SaveGame.Load<string>(PRESET_NUMBER, "1")), SaveGame.Load<int>(PANEL_CREATE, 3), name_list[true_value]);
			}

        }
    }

    /// <summary>
    /// Turning display on swaps the two toggle sprites and re-shows whichever component
    /// whichimageused_flag says is in use; turning it off hides both. Both arrays need at least two
    /// entries.
    /// </summary>
    public void TextureEnableChange_Method(bool which)//BackGround用
    {
        backgroundimageenable_flag = which;

        if (backgroundimageenable_flag)//BackGroundImageモード
        {
            backgroundenable_images[0].sprite = image_sprites[0];
			backgroundenable_images[1].sprite = image_sprites[1];

            if (whichimageused_flag)
            {
                rawimage.enabled = false;
                background_image.enabled = true;
            }
            else
            {
                rawimage.enabled = true;
                background_image.enabled = false;
            }

        }
        else//BackGroundImage消すモード
        {
			backgroundenable_images[0].sprite = image_sprites[1];
			backgroundenable_images[1].sprite = image_sprites[0];
			rawimage.enabled = false;
            background_image.enabled = false;
        }


    }




    /// <summary>
    /// Re-reads the saved name for the current preset and selects it. Because the builder's
    /// listener is registered by then, a changed index runs the apply method with save true.
    /// </summary>
    public IEnumerator BackGroundXML_Exchange()
    {

        string name;

        if (PhotonNetwork.connected)
        {
            name = XMLManager.XML_BackGround_Read(online_key_num + int.Parse(SaveGame.Load<string>(PRESET_NUMBER_ONLINE,"1")), new[] { 3, 5 }[SaveGame.Load<int>(PANEL_CREATE_ONLINE, 0)]);
        }
        else
        {
            name = XMLManager.XML_BackGround_Read(int.Parse(SaveGame.Load<string>(PRESET_NUMBER, "1")), SaveGame.Load<int>(PANEL_CREATE, 3));
        }

        Debug.Log("Named: "+ name);
        Debug.Log("Defalt_Sprite_Number: "+ defalt_sprite_number);

        yield return null;

        if (name == "デフォルト")
        {
			image_dropdown.value = defalt_sprite_number;
            Debug.Log("_0");
        }
        else if (name_list.Contains(name))
        {
            int n = name_list.IndexOf(name);
            image_dropdown.value = n;
            Debug.Log("_1");
        }
        else
        {
            image_dropdown.value = defalt_sprite_number;
            Debug.Log("_2");
        }

    }
}
