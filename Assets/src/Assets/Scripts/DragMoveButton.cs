/*
 * Lets the user drag a panel (target_tf) by a handle (action_tf) and settles the panel on release.
 * Pointer down records the handle offset and a fallback position, then retracts the panel and each
 * mixing panel's cover. Dragging moves the panel, and pointer up snaps it with MovePanel(4) and
 * extends them again. PhotonNetwork.connected selects the online managers and
 * OnlinePortPanelStates, otherwise the local ones and GroupSessionLocal. PrevPos returns the panel
 * to the recorded position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragMoveButton : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IDropHandler, IPointerUpHandler, IPointerDownHandler
{
    [SerializeField] Transform target_tf;
    [SerializeField] Transform action_tf;

    /// <summary>
    /// Offset from panel to handle, recomputed on each pointer down.
    /// </summary>
    Vector2 space_vec;

    /// <summary>
    /// Panel position that would put the handle under the pointer at pointer down; PrevPos restores
    /// it.
    /// </summary>
    Vector3 prev_pos;

    public bool ondrag_flag { get; private set; }

    void Start()
    {
        space_vec = new Vector2(action_tf.position.x - target_tf.position.x, action_tf.position.y - target_tf.position.y);
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        ondrag_flag = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Subtracting the offset keeps the handle under the pointer: with handle (110,50) and
        // panel (100,40), a pointer at (300,200) puts the panel at (290,190).
        target_tf.position = eventData.position - space_vec;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("Up");
        ondrag_flag = false;
        // Normal panels run ButtonConbine's pointer-up, then snap and extend; a mix panel only
        // snaps.
        if (PhotonNetwork.connected)
        {
            if (target_tf.GetComponent<OnlinePortPanel_Manager>() != null)
            {
                Debug.Log("Nomal");
                StartCoroutine(target_tf.gameObject.GetComponent<ButtonConbine>().OnPointerUp());

                try
                {
                    target_tf.GetComponent<OnlinePortPanel_Manager>().MovePanel(4);//ポート新道おきをクローズしない場合を考慮して、常時クローズ状態の変形もチェックする
                    target_tf.GetComponent<OnlinePortPanel_Manager>().UnExtend(true);//パネルを延長
                }
                catch(System.NullReferenceException error)
                {
                    Debug.Log(error);
                }
                finally
                {
                    // Sits in finally, so the mixing covers extend again even when the panel calls
                    // throw NullReferenceException.
                    var m_b = FindObjectOfType<OnlinePortPanelStates>().mixing_obj_list;
                    foreach (var g in m_b)
                    {
                        g.GetComponent<Mix_LocalPortPanel_Manager>().ExtendCoverObject(true);//カバーの延長//新道置きがオフであるため等々これを呼ぶ
                    }
                }
            }
            else
            {
                Debug.Log("Mix");
                target_tf.GetComponent<Mix_LocalPortPanel_Manager>().MovePanel(4);
            }
        }
        else
        {
            if (target_tf.GetComponent<LocalPortPanel_Manager>() != null)
            {
                Debug.Log("Nomal");
                StartCoroutine(target_tf.gameObject.GetComponent<ButtonConbine>().OnPointerUp());

                try
                {
                    target_tf.GetComponent<LocalPortPanel_Manager>().MovePanel(4);//ポート新道おきをクローズしない場合を考慮して、常時クローズ状態の変形もチェックする
                    target_tf.GetComponent<LocalPortPanel_Manager>().UnExtend(true);//パネルを延長
                }
                catch(System.NullReferenceException error)
                {
                    Debug.Log(error);
                }
                finally
                {
                    var m_b = FindObjectOfType<GroupSessionLocal>().mixing_obj_list;
                    foreach (var g in m_b)
                    {
                        g.GetComponent<Mix_LocalPortPanel_Manager>().ExtendCoverObject(true);//カバーの延長
                    }
                }

            }
            else
            {
                Debug.Log("Mix");
                target_tf.GetComponent<Mix_LocalPortPanel_Manager>().MovePanel(4);

            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        space_vec = new Vector2(action_tf.position.x - target_tf.position.x, action_tf.position.y - target_tf.position.y);
        prev_pos = eventData.position - space_vec;

        if (PhotonNetwork.connected)
        {
            // A NullReferenceException from the panel call is logged, so the covers below still
            // retract.
            try
            {
                target_tf.GetComponent<OnlinePortPanel_Manager>().UnExtend(false);
            }
            catch(System.NullReferenceException error)
            {
                Debug.Log(error);
            }
            var m_b = FindObjectOfType<OnlinePortPanelStates>().mixing_obj_list;
            foreach (var g in m_b)
            {
                g.GetComponent<Mix_LocalPortPanel_Manager>().ExtendCoverObject(false);
            }
        }
        else
        {
            try
            {
                target_tf.GetComponent<LocalPortPanel_Manager>().UnExtend(false);
            }
            catch (System.NullReferenceException error)
            {
                Debug.Log(error);
            }
            var m_b = FindObjectOfType<GroupSessionLocal>().mixing_obj_list;
            foreach (var g in m_b)
            {
                g.GetComponent<Mix_LocalPortPanel_Manager>().ExtendCoverObject(false);
            }
        }
    }

    public void PrevPos()
    {
        // Restores the pointer-down position and snaps the panel with the online or local manager,
        // chosen by connection state.
        target_tf.position = prev_pos;
        if (PhotonNetwork.connected)
            target_tf.GetComponent<OnlinePortPanel_Manager>().MovePanel(4);
        else
            target_tf.GetComponent<LocalPortPanel_Manager>().MovePanel(4);
    }
}
