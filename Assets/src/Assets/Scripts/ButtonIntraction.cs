/*
 * Spins _gameObject once around its local Z axis as a coroutine. Over 1.5 seconds an eased curve
 * drives the Z angle from 0 to -360 degrees, keeping the starting X and Y angles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonIntraction : MonoBehaviour
{
    [SerializeField]
    private GameObject _gameObject;

    public IEnumerator RotateIntraction()
    {
        var max_time = 1.5f;
        var timer = 0.0f;
        var anim = new AnimationCurve(new Keyframe(0, 0), new Keyframe(max_time, -360));
        var rot  = _gameObject.transform.localRotation;
        while (true)
        {
            timer += Time.deltaTime;
            _gameObject.transform.localRotation = Quaternion.Euler(rot.eulerAngles.x, rot.eulerAngles.y, anim.Evaluate(timer));
            if (timer >= max_time)
            {
                // Restores the exact starting rotation, so no angle left over from the last frame
                // remains.
                _gameObject.transform.localRotation = rot;
                timer = 0.0f;
                break;
            }
            yield return null;
        }
    }
}
