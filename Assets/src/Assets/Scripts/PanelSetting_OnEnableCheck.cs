/*
 * Mirrors this object's active state onto every object in setting_set_obj_list: enabling it
 * activates them all, and disabling it deactivates them. The list must be assigned before the
 * first enable.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelSetting_OnEnableCheck : MonoBehaviour
{
    public List<GameObject> setting_set_obj_list { private get; set; }

    void OnEnable()
    {
        Debug.Log("SettingEnable");
        foreach (GameObject obj in setting_set_obj_list)
        {
            obj.SetActive(true);
        }
    }
    void OnDisable()
    {
        Debug.Log("SettingDisable");
        foreach (GameObject obj in setting_set_obj_list)
        {
            obj.SetActive(false);
        }
    }
}
