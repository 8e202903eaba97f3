/*
 * Draws straight connector lines between UI objects as stretched, rotated copies of a prefab.
 * Start caches the prefab and a parent transform in static fields. Registered
 * Mix_LocalPortPanel_Manager scripts supply a source object, a color and pin numbers. Pins are
 * looked up as card objects in GroupSessionLocal while Photon is not connected and in
 * OnlinePortPanelStates when it is. Every line created is kept in a static list so
 * Reset_LinkLineObject can destroy it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Panel_LinkLine_Manager : MonoBehaviour
{
    [SerializeField] private GameObject linkline_obj;

    private static GameObject ll_obj;
    private static List<GameObject> linkline_obj_list;
    private static List<Mix_LocalPortPanel_Manager> mixpanel_script_list;

    private static Transform _parent;
    private static GroupSessionLocal _GSL;
    private static OnlinePortPanelStates _OPPS;

    void Start()
    {
        // Copied into a static field so the static coroutines can instantiate the prefab.
        ll_obj = linkline_obj;
        // Each lookup has its own try, so a missing component is logged without stopping the other
        // lookup; when both exist, the OnlinePortPanelStates parent is kept.
        try
        {
            _GSL = FindObjectOfType<GroupSessionLocal>();
            _parent = _GSL.panel_parent.transform;
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
        try
        {
            _OPPS = FindObjectOfType<OnlinePortPanelStates>();
            _parent = _OPPS.panel_parent.transform;
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Destroys the existing lines, then starts empty line and registration lists.
    /// </summary>
    public static void ResetDataList()
    {
        Reset_LinkLineObject();

        linkline_obj_list = new List<GameObject>();
        mixpanel_script_list = new List<Mix_LocalPortPanel_Manager>();
    }

    public static void Add_MixPanelScript(Mix_LocalPortPanel_Manager mlppm)
    {
        if (mixpanel_script_list == null)
        {
            mixpanel_script_list = new List<Mix_LocalPortPanel_Manager>();
        }
        mixpanel_script_list.Add(mlppm);
    }

    /// <summary>
    /// List.Remove leaves the list unchanged when the script is not registered.
    /// </summary>
    public static void Reject_MixPanelScript(Mix_LocalPortPanel_Manager mlppm)
    {
        mixpanel_script_list.Remove(mlppm);
    }

    public static void Reset_LinkLineObject()
    {
        // Destroys the line objects but keeps the list itself; ResetDataList is what replaces it.
        if (linkline_obj_list != null)
        {
            foreach (GameObject i in linkline_obj_list)
            {
                Destroy(i);
            }
        }
    }
    /// <summary>
    /// Ends at once when nothing is registered. Otherwise it draws one line from each registered
    /// panel's parent_obj to the card of each of its pins.
    /// </summary>
    public static IEnumerator CretateLinkLine()
    {
        Debug.Log("CretateLinkLine");

        if (mixpanel_script_list == null)
        {
            yield break;
        }

        if (mixpanel_script_list.Count == 0)
        {
            yield break;
        }

        if (linkline_obj_list == null)
        {
            linkline_obj_list = new List<GameObject>();
        }

        foreach (Mix_LocalPortPanel_Manager s in mixpanel_script_list)
        {
            GameObject tg_1 = s.parent_obj;

            foreach (int i in s.pin_number_list.Values)
            {
                // Pins with the value 9 are skipped.
                if (i != 9)
                {
                    GameObject tg_2;
                    if (!PhotonNetwork.connected)
                    {
                        // Cards are keyed "No." plus the pin number; for example, pin 3 looks up
                        // "No.3".
                        tg_2 = _GSL.CardNumber_CardObject_Dic["No." + i];
                    }
                    else
                    {
                        tg_2 = _OPPS.CardNumber_CardObject_Dic["No." + i];
                    }

                    // Vector from the card to the panel. Its length is the line's width, and the
                    // line is centred halfway between the two. For example, a panel at (0,0) and a
                    // card at (30,40) give a width of 50 and a centre of (15,20).
                    float _x = tg_1.transform.localPosition.x - tg_2.transform.localPosition.x;
                    float _y = tg_1.transform.localPosition.y - tg_2.transform.localPosition.y;
                    Debug.Log(_x);
                    Debug.Log(_y);
                    float taikaku = Mathf.Sqrt(Mathf.Pow(_x, 2) + Mathf.Pow(_y, 2));

                    var jissou = Instantiate(ll_obj);

                    jissou.transform.SetParent(_parent, false);
                    // Placed first among its siblings, so the line is drawn behind the panels and
                    // cards.
                    jissou.transform.SetAsFirstSibling();
                    // The line is 5 units thick.
                    jissou.GetComponent<RectTransform>().sizeDelta = new Vector2(taikaku, 5);
                    jissou.GetComponent<Image>().color = s.this_image_color;
                    jissou.transform.localPosition = new Vector3(tg_1.transform.localPosition.x + (-_x / 2), tg_1.transform.localPosition.y + (-_y / 2), tg_1.transform.localPosition.z);
                    Debug.Log("Mathf.Atan2(_x,_y):" + Mathf.Atan2(_x, _y));
                    Debug.Log("Mathf.Atan(_y/_x):" + Mathf.Atan(_y / _x));
                    // Converts the Atan2 angle from radians to degrees.
                    jissou.transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(_y, _x) * 360 / (Mathf.PI * 2));

                    linkline_obj_list.Add(jissou);
                }
            }
        }
        yield return null;
    }

    /// <summary>
    /// Draws a single line between two given objects with an explicit color and parent, using the
    /// same geometry as the overload above.
    /// </summary>
    public static IEnumerator CretateLinkLine(GameObject tg_1, GameObject tg_2, Color color, Transform parent)
    {
        if (linkline_obj_list == null)
        {
            linkline_obj_list = new List<GameObject>();
        }
        float _x = tg_1.transform.localPosition.x - tg_2.transform.localPosition.x;
        float _y = tg_1.transform.localPosition.y - tg_2.transform.localPosition.y;
        Debug.Log(_x);
        Debug.Log(_y);
        float taikaku = Mathf.Sqrt(Mathf.Pow(_x, 2) + Mathf.Pow(_y, 2));

        var jissou = Instantiate(ll_obj);

        jissou.transform.SetParent(parent, false);
        jissou.transform.SetAsFirstSibling();
        jissou.GetComponent<RectTransform>().sizeDelta = new Vector2(taikaku, 5);
        jissou.GetComponent<Image>().color = color;
        jissou.transform.localPosition = new Vector3(tg_1.transform.localPosition.x + (-_x / 2), tg_1.transform.localPosition.y + (-_y / 2), tg_1.transform.localPosition.z);
        Debug.Log("Mathf.Atan2(_x,_y):" + Mathf.Atan2(_x, _y));
        Debug.Log("Mathf.Atan(_y/_x):" + Mathf.Atan(_y / _x));
        jissou.transform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(_y, _x) * 360 / (Mathf.PI * 2));

        linkline_obj_list.Add(jissou);

        yield return null;
    }
}
