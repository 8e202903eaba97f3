/*
 * Gaze-driven enter key for the name keyboard. Holding the pointer on it for 1.2 seconds joins the
 * one-character strings in PlayerNameManager.NameList into a name, shows it, saves it under
 * "PlayerName", hides the keyboard panel and sets it as the Photon nickname. It then asks other
 * scene components to refresh the player list and sends an RPC to all clients. Start needs objects
 * tagged "keybord" and "nametext" to exist, since FindWithTag returns null otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;
using BayatGames.SaveGameFree;

[RequireComponent(typeof(AudioSource))]
public class EnterPanelController : MonoBehaviour,IPointerEnterHandler, IPointerExitHandler
{

    [SerializeField] Image gazeCircle;

    // Start is called before the first frame update
    void Start()
    {
        time = 0f;

        gazeDelayTime = 0.1f;

        circleScale = 0.0f;

        delayFlag = false;

        mouseOver = false;

        gazeCircleScale = gazeCircle.transform.localScale;

        keyBoardPanel = GameObject.FindWithTag("keybord");

        nameText = GameObject.FindWithTag("nametext").GetComponent<TMP_Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (mouseOver)
        {
            if (delayFlag == false)
            {
                time += Time.deltaTime;
                if (time >= STARTTIME)
                {
                    if (gazeCircle.enabled == false)
                        gazeCircle.enabled = true;
                    // Same timing as the other pads: full circle at 0.2 s, zero at 1.2 s and half
                    // size at 0.7 s.
                    circleScale = (gazeCircleScale.x) - ((time - STARTTIME) * (gazeCircleScale.x));
                    gazeCircle.transform.localScale = new Vector3(circleScale, circleScale);

                    if (time >= MAXTIME)
                    {
                        Clicked();
                    }
                }
            }
        }
    }

    private TMP_Text nameText;

    GameObject keyBoardPanel;

    private const float STARTTIME = 0.2f;
    private const float MAXTIME = 1.2f;

    public string key;
    const string NAMEKEY = "PlayerName";


    public void Clicked()
    {
        // Only the "Enter" key value acts, and CreateWordPad assigns that value.
        if (key == "Enter")
        {
            // An empty list gives an empty name, which is still saved and applied.
            string name = "";
            for (int i = 0; i < PlayerNameManager.NameList.Count; i++)
            {
                name += PlayerNameManager.NameList[i];
            }

            // Clearing mouseOver stops Update from firing again until the pointer leaves and
            // re-enters, and the circle is reset by hand.
            time = 0f;

            mouseOver = false;
            gazeCircle.transform.localScale = gazeCircleScale;
            gazeCircle.enabled = false;
            nameText.text = name;
            SaveGame.Save<string>(NAMEKEY, name);
            keyBoardPanel.SetActive(false);
            PhotonNetwork.player.NickName = name;
            FindObjectOfType<VibeManStates>().PlayerListUpdate();
            // PhotonTargets.All runs the RPC on every client, including this one.
            FindObjectOfType<GroupSessionScene>().m_photonView.RPC("PunRPC_RecivePinChange", PhotonTargets.All);
        }
    }

    bool mouseOver;

    bool delayFlag;

    float circleScale;

    float time;

    float gazeDelayTime;

    Vector3 gazeCircleScale;

    public void OnPointerEnter(PointerEventData eventData)
    {
        mouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        mouseOver = false;

        gazeCircle.transform.localScale = gazeCircleScale;

        if (gazeCircle.enabled == true)
            gazeCircle.enabled = false;

        time = 0f;
    }

    private IEnumerator Delay()
    {
        time = 0f;
        delayFlag = true;

        yield return new WaitForSeconds(1f);
        delayFlag = false;
    }
}
