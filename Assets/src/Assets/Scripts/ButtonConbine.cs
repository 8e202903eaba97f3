/*
 * Lets a dragged card button be dropped onto a slot of a mix card and copies its data into that
 * slot. Other code registers the slot rect transforms and colliders through OverlapTarget_Set and
 * OverlapTargetCollider_Set. While DragMoveButton reports a drag, FixedUpdate polls collider
 * contacts, picks a touched slot, lights it and starts a coroutine that scales this button toward
 * that slot's scale. Leaving the slot or any trigger restores prev_scale. OnPointerUp then fetches
 * a DataSet from the local or online panel manager, stores it in the slot's
 * Mix_LocalPortPanel_Manager, renders it there and writes XML.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using HeatMap_Calc;
using System;
public class ButtonConbine : MonoBehaviour
{
    /// <summary>
    /// Set in every Start from PhotonNetwork.connected and shared by all instances, so the last
    /// Start decides it; static so the nested DataSet can choose between the GSL and OPPS texture
    /// dictionaries.
    /// </summary>
    private static bool local_flag;
    private RectTransform rt;
    private Collider2D c2d;
    private ButtonMouseOver BMO;
    private LocalPortPanel_Manager LPPM;
    private OnlinePortPanel_Manager OPPM;
    [SerializeField]
    private DragMoveButton DMB;
    [SerializeField]
    private GameObject imageobj_conbine_parent_obj;
    [SerializeField]
    private GameObject imageobj_conbine_child_obj;
    /// <summary>
    /// These three are static so DataSet can reach them; GSL is only looked up when offline and
    /// OPPS only when online.
    /// </summary>
    private static GroupSessionLocal GSL;
    private static OnlinePortPanelStates OPPS;
    private static PhotonVideoChatManager PVCM;
    /// <summary>
    /// rt_list and c2d_list are read as parallel lists: a collider found at index i in c2d_list is
    /// mapped to the rect at index i, so both must be registered in the same order.
    /// </summary>
    private List<RectTransform> rt_list;
    private List<Collider2D> c2d_list;
    /// <summary>
    /// Holds at most four contacts per OverlapCollider call; further contacts are not seen.
    /// </summary>
    private Collider2D[] results;
    [SerializeField]
    private ContactFilter2D contactfitter;
    /// <summary>
    /// Becomes true once a registered slot is touched; OnPointerUp only transfers data while it is
    /// set.
    /// </summary>
    private bool overlap_flag;
    /// <summary>
    /// True while a slot is highlighted and its scale animation runs; while set, no other slot is
    /// picked.
    /// </summary>
    private bool overlap_testanimation_bool;
    /// <summary>
    /// Stays false until a slot is registered, and until then FixedUpdate does no overlap test.
    /// </summary>
    private bool overlap_first_flag;
    private IEnumerator overlapanimation_cor;
    private List<GameObject> conbine_obj_list;
    private GameObject target_obj;
    /// <summary>
    /// The scale restored each time a highlight ends or a drop completes.
    /// </summary>
    private Vector3 prev_scale;
    /// <summary>
    /// Slot index inside one mix card, produced by the modulo 4 at the target pick.
    /// </summary>
    private int target_num;
    private float target_parent_scale_x;
    private float target_parent_scale_y;
    private Collider2D target_c2d;
    /// <summary>
    /// Card data handed from a port panel manager to a mix card slot.
    /// </summary>
    public class DataSet
    {
        public string image_name { get; set; }
        public Vector2 image_size { get; set; }
        public Quaternion image_rot { get; set; }
        public bool image_webcam_flag { get; set; }
        public int original_pin_number { get; set; }

        /// <summary>
        /// Writes "No." plus the pin number into the label, then shows either a sprite looked up by
        /// image_name or a webcam texture requested from PVCM with image_name's position in
        /// webcamdevice_list; both connection branches do the same. image_size becomes the local
        /// scale with z set to 0.
        /// </summary>
        public void DataSetting(Image image, RawImage rawimage,TextMeshProUGUI text)
        {
            if (!PhotonNetwork.connected)
            {
                text.text = "No." + original_pin_number.ToString();
                if (!image_webcam_flag)
                {
                    image.enabled = true;
                    rawimage.enabled = false;
                    Debug.Log("image_name:" + image_name);
                    if(local_flag)
                        image.sprite = GSL.texture_dic[image_name];
                    else
                        image.sprite = OPPS.texture_dic[image_name];
                    image.gameObject.transform.localScale = image_size;
                    return;
                }
                else
                {
                    image.enabled = false;
                    rawimage.enabled = true;
                    var webcam_texture = ButtonConbine.PVCM.LocalWebCamera(ButtonConbine.PVCM.webcamdevice_list.IndexOf(image_name), true, original_pin_number);
                    rawimage.texture = webcam_texture;
                    rawimage.gameObject.transform.localScale = image_size;
                    return;
                }
            }
            else
            {
                text.text = "No." + original_pin_number.ToString();
                if (!image_webcam_flag)
                {
                    image.enabled = true;
                    rawimage.enabled = false;
                    Debug.Log("image_name:" + image_name);
                    if (local_flag)
                        image.sprite = GSL.texture_dic[image_name];
                    else
                        image.sprite = OPPS.texture_dic[image_name];
                    image.gameObject.transform.localScale = image_size;
                    return;
                }
                else
                {
                    image.enabled = false;
                    rawimage.enabled = true;
                    var webcam_texture = ButtonConbine.PVCM.LocalWebCamera(ButtonConbine.PVCM.webcamdevice_list.IndexOf(image_name), true, original_pin_number);
                    rawimage.texture = webcam_texture;
                    rawimage.gameObject.transform.localScale = image_size;
                }
            }
        }
    }
    
    void Awake()
    {
        // Fetched in Awake so rt exists before Start copies its scale into prev_scale.
        rt = GetComponent<RectTransform>();
    }
    
    void Start()
    {
        c2d = GetComponent<Collider2D>();
        results = new Collider2D[4];
        // Without this, trigger colliders would not be reported by OverlapCollider.
        contactfitter.useTriggers = true;
        BMO = GetComponent<ButtonMouseOver>();
        if(!PhotonNetwork.connected)
        {
            local_flag = true;
            LPPM = GetComponent<LocalPortPanel_Manager>();
            GSL = FindObjectOfType<GroupSessionLocal>();
        }
        else
        {
            local_flag = false;
            OPPM = GetComponent<OnlinePortPanel_Manager>();
            OPPS = FindObjectOfType<OnlinePortPanelStates>();
        }
        PVCM = FindObjectOfType<PhotonVideoChatManager>();
        overlap_first_flag = false;
        conbine_obj_list = new List<GameObject>();
        prev_scale = new Vector3(rt.localScale.x, rt.localScale.y, rt.localScale.z);
    }
    /// <summary>
    /// Re-captures the current scale as the restore target; call it after the button is rescaled,
    /// or the next highlight end will snap back to the older scale.
    /// </summary>
    public void Prev_Scale_Change()
    {
        prev_scale = new Vector3(rt.localScale.x, rt.localScale.y, rt.localScale.z);
    }
    void FixedUpdate()
    {
        // Overlap checks run only during a drag and only after at least one slot has been
        // registered.
        if(DMB.ondrag_flag)
        {
            Debug.Log("Ondrag_Flag");
            if (!overlap_first_flag)
            {
                Overlap_First();
                return;
            }
            else
            {
                Debug.Log("OverLaps_Here");
                CheckOverlap_Collider();
                return;
            }
        }
    }

    private void Overlap_First()
    {
        overlap_testanimation_bool = false;
    }

    public void OverlapParentTarget_Set(RectTransform rt)
    {
    }

    /// <summary>
    /// Merges a mix card's slot rects into rt_list; num is only logged. A call to either setter
    /// enables the overlap checks.
    /// </summary>
    public void OverlapTarget_Set(int num, List<RectTransform> list)
    {
        Debug.Log("OverlapTargetSet:" + num.ToString());
        // Union drops entries already present, so for example two mix cards of four slots each
        // give eight entries.
        rt_list = rt_list == null ? list : rt_list.Union(list).ToList();//ミックスカードごとに追加
        if (!overlap_first_flag)
        {
            overlap_first_flag = true;
            return;
        }
        else
        {
            return;
        }
    }

    public void OverlapTargetCollider_Set(int num, List<Collider2D> colider)
    {
        
        Debug.Log("OverlapTargetSet:" + num.ToString());
        c2d_list = c2d_list == null ? colider : c2d_list.Union(colider).ToList();
        if (!overlap_first_flag)
        {
            overlap_first_flag = true;
            return;
        }
        else
        {
            return;
        }
    }

    private void CheckOverlap()
    {
        overlap_flag = false;
        Rect my_rect = new Rect(rt.position.x, rt.position.y, rt.rect.width * rt.gameObject.transform.localScale.x, rt.rect.height * rt.gameObject.transform.localScale.y);
        foreach (var obj in rt_list)
        {
            Rect rect = new Rect(obj.position.x, obj.position.y, obj.rect.width, obj.rect.height);
            Debug.Log("obj.rect.width" + obj.rect.width.ToString());
            if (my_rect.Overlaps(rect))
            {
                overlap_flag = true;
                if(overlap_testanimation_bool)
                    break;
                overlap_testanimation_bool = true;
                target_obj = obj.gameObject;
                target_obj.GetComponentsInChildren<Image>()[1].enabled = true;
                overlapanimation_cor = OverLap_TestAnimation(obj.gameObject);
                StartCoroutine(overlapanimation_cor);
                Debug.Log("Overlap" + target_num.ToString() + "animation");
                break;
            }
            else
            {
                if(overlap_testanimation_bool)
                {
                    try
                    {
                        StopCoroutine(overlapanimation_cor);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                    }
                    rt.localScale = prev_scale;
                    target_obj.GetComponentsInChildren<Image>()[1].enabled = false;
                    overlap_testanimation_bool = false;
                }
            }
        }
    }

    private void CheckOverlap_Collider()
    {
        // Fills results with up to four colliders that touch this one and pass the filter.
        c2d.OverlapCollider(contactfitter, results);
        Debug.Log("overlap_testanimation_bool" + overlap_testanimation_bool.ToString());
        Debug.Log("overlap_flag" + overlap_flag.ToString());
        if (!overlap_testanimation_bool)
        {
            // The first registered collider, in c2d_list order, that appears among the contacts
            // becomes the target.
            foreach (var c2d in c2d_list)
            {
                if (results.Contains(c2d))
                {
                    Debug.Log("Contain_Collider");
                    overlap_flag = true;
                    if(!overlap_testanimation_bool)
                    {
                        target_c2d = c2d;
                        var rect = rt_list[c2d_list.IndexOf(c2d)];
                        if(rect == null)
                        {
                            return;
                        }
                        overlap_testanimation_bool = true;
                        target_obj = rect.gameObject;
                        // The second Image among the slot's children serves as its highlight.
                        target_obj.GetComponentsInChildren<Image>()[1].enabled = true;
                        // Example: a rect at index 6 in rt_list gives slot 6 % 4 = 2 of the second
                        // mix card.
                        target_num = rt_list.IndexOf(rect) % 4;//ミックスカード内の枠番号
                        overlapanimation_cor = OverLap_TestAnimation(rect.gameObject);
                        StartCoroutine(overlapanimation_cor);
                        Debug.Log("Overlap" + target_num.ToString() + "animation");
                        break;
                    }
                }
            }
        }
        else
        {
            // While highlighted, the highlight ends as soon as the target collider is no longer
            // among the contacts.
            if (!results.Contains(target_c2d) && overlap_testanimation_bool)
            {
                try
                {
                    StopCoroutine(overlapanimation_cor);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
                rt.localScale = prev_scale;
                target_obj.GetComponentsInChildren<Image>()[1].enabled = false;
                overlap_testanimation_bool = false;
                overlap_flag = false;
            }
        }
    }

    /// <summary>
    /// Resets on any trigger exit, whichever collider left. The try blocks cover the case where no
    /// animation or target exists yet, and results is replaced so old contacts cannot keep the
    /// target.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        Debug.Log("Exit");
        try
        {
            StopCoroutine(overlapanimation_cor);
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        rt.localScale = prev_scale;
        try
        {
            target_obj.GetComponentsInChildren<Image>()[1].enabled = false;
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        overlap_testanimation_bool = false;
        overlap_flag = false;
        results = new Collider2D[4];
    }
    /// <summary>
    /// Iterator run by the caller: the first yield hands back the filled DataSet, and the slot is
    /// only updated if iteration continues past it.
    /// </summary>
    public IEnumerator OnPointerUp()
    {
        Debug.Log("overlap_flag:::" + overlap_flag.ToString());
        if (overlap_flag)
        {
            if (target_obj == null)
            {
                yield break;
            }
            Debug.Log("データ受注");
            try
            {
                StopCoroutine(overlapanimation_cor);
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            DMB.PrevPos();
            rt.localScale = prev_scale;
            target_obj.GetComponentsInChildren<Image>()[1].enabled = false;

            DataSet data_set = new DataSet();
            if(local_flag)
            {
                data_set = LPPM.ReturnDataSet(data_set);
                yield return data_set;
            }
            else
            {
                data_set = OPPM.ReturnDataSet(data_set);
                yield return data_set;
            }
            // The manager is found from the slot upward through its parents.
            Mix_LocalPortPanel_Manager mcsm = target_obj.GetComponentInParent<Mix_LocalPortPanel_Manager>();
           
            // Adds or overwrites per slot number, so dropping onto a filled slot replaces its
            // card.
            if (!mcsm.pin_number_list.ContainsKey(target_num))
            {
                mcsm.pin_number_list.Add(target_num, data_set.original_pin_number);
                mcsm.image_name_list.Add(target_num, data_set.image_name);
            }
            else
            {
                mcsm.pin_number_list[target_num] = data_set.original_pin_number;
                mcsm.image_name_list[target_num] = data_set.image_name;
            }

            data_set.DataSetting(target_obj.GetComponentsInChildren<Image>()[0], target_obj.GetComponentInChildren<RawImage>(),target_obj.GetComponentInChildren<TextMeshProUGUI>());
            
            // The image path is stored relative to Application.dataPath.
            mcsm.mcs.FourImageName[target_num] = ToRelativePath(data_set.image_name);
            Debug.Log("ds.image_name:" + data_set.image_name);
            mcsm.mcs.FourNumber[target_num] = data_set.original_pin_number.ToString();
            mcsm.XML_Write();
            Debug.Log("Target_num:" + target_num.ToString());
            // Clearing both flags makes the next drag start without a target.
            overlap_flag = false;
            overlap_testanimation_bool = false;
            mcsm.DrawLinkLine();
        }
    }
    /// <summary>
    /// Paths that are not rooted are returned unchanged. Example: with dataPath "C:/Game/Data",
    /// "C:\Game\Data\img\a.png" becomes "img\a.png". The trailing backslash on the base makes Uri
    /// treat Data as a folder; without it the result would keep "Data" as its first segment.
    /// </summary>
    private string ToRelativePath(string absolute_path)
    {
        if (!System.IO.Path.IsPathRooted(absolute_path))
        {
            return absolute_path;
        }
        Debug.Log(absolute_path);

        var web = new Uri(Application.dataPath + @"\");
        var local = new Uri(absolute_path);

        return web.MakeRelativeUri(local).ToString().Replace('/', '\\');
    }

    /// <summary>
    /// Over one second, eases this button's x and y scale from their current values to the target's
    /// local scale, keeping z. Keyframes built from time and value have flat tangents, so the
    /// motion eases in and out.
    /// </summary>
    private IEnumerator OverLap_TestAnimation(GameObject t_obj)
    {
        RectTransform t_rt = t_obj.GetComponent<RectTransform>();
        float max_time = 1;
        var animation_x = new AnimationCurve(new Keyframe(0, rt.localScale.x), new Keyframe(max_time, t_rt.localScale.x));
        var animation_y = new AnimationCurve(new Keyframe(0, rt.localScale.y), new Keyframe(max_time, t_rt.localScale.y));
        var time = 0.0f;
        while (true)
        {
            time += Time.deltaTime;
            rt.localScale = new Vector3(animation_x.Evaluate(time), animation_y.Evaluate(time), rt.localScale.z);
            // The scale is set before this test, so the last frame evaluates past max_time and
            // lands on the target scale.
            if (time > max_time) break;
            yield return null;
        }
    }
}
