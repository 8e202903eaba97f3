/*
 * Each frame, places the target object at the mouse position 10 units in front of the main camera,
 * converts that point back to screen coordinates, and starts a trail coroutine on
 * GazeLinkLine_Create with it, once per frame.
 */
using UnityEngine;

public class GazePointObjControler : MonoBehaviour
{
    [SerializeField] GameObject controlTarget_Obj;
    float pos_z = 10f;
    GazeLinkLine_Create _GLLC;
    
    void Start()
    {
        _GLLC = FindObjectOfType<GazeLinkLine_Create>();
    }

    void Update()
    {
        Vector3 point = new Vector3(Input.mousePosition.x, Input.mousePosition.y, pos_z);
        point = Camera.main.ScreenToWorldPoint(point);
        controlTarget_Obj.transform.position = point;

        Vector3 point_img = Camera.main.WorldToScreenPoint(point);
        StartCoroutine(_GLLC.GazeLinkLineManager(new Vector2(point_img.x, point_img.y)));
    }
}
