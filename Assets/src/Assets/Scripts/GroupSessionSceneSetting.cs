/*
 * Toggles a set of scene objects on and off and tints a button image to match, playing a sound
 * each time. Start runs one toggle, so the states set in the inspector are flipped at launch.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroupSessionSceneSetting : MonoBehaviour
{
    [SerializeField] private AudioSource option_se;
    [SerializeField]
    private GameObject[] sceneobject;
    [SerializeField]
    private Image image;


    Color oncolor = new Color(210.0f / 255, 1, 230.0f / 255);
    Color offcolor = new Color(0.3f, 0.3f, 0.3f);

    // Start is called before the first frame update
    void Start()
    {
        ObjectSetActive();
    }

    public void ObjectSetActive()
    {
        bool _flag = true;
        option_se.PlayOneShot(option_se.clip);
        foreach (var val in sceneobject)
        {
            val.SetActive(!val.activeSelf);
            // The tint follows the last object's state; an empty array leaves the flag true and
            // gives oncolor.
            _flag = val.activeSelf;
        }

        if (_flag)
        {
            image.color = oncolor;
        }
        else
        {
            image.color = offcolor;
        }
    }
}
