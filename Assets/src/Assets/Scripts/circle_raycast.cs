/*
 * At Awake, adds a RaycastMask, which lets UI raycasts hit the object only where its sprite has a
 * nonzero-alpha pixel under the pointer. IsRaycastLocationValid maps the screen point into the
 * rect, then into a texture pixel, handling sliced images separately.
 */
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// 円形Raycastコード
/// ※ButtonMouseOverにて光彩を基準にRectTranceformを当てはめている
/// </summary>
public class circle_raycast : MonoBehaviour
{
    void Awake()
    {
        gameObject.AddComponent<RaycastMask>();
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Image))]
    public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
    {
        Image _image;
        Sprite _sprite;
        // Use this for initialization
        void Start()
        {
            _image = GetComponent<Image>();
        }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            _sprite = _image.sprite;

            var eventPositionRect = transform as RectTransform;
            // Convert the screen space point to a local point in the RectTransform
            Vector2 position;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, sp, eventCamera, out position);
            // Convert to texture space
            float x = position.x + eventPositionRect.pivot.x * eventPositionRect.rect.width;
            float y = position.y + eventPositionRect.pivot.y * eventPositionRect.rect.height;
            var space = _sprite.textureRect;
            var size = eventPositionRect.rect;

            var xx = 0;
            var yy = 0;

            // Sliced images keep borders at pixel size and stretch the middle: with a left border
            // of 10, x 5 reads texel space.x + 5. Other types scale proportionally: rect width
            // 200, texture width 100 and x 50 give texel space.x + 25.
            switch (_image.type)
            {
                case Image.Type.Sliced:
                    var b = _sprite.border;

                    if (x < b.x)
                        xx = Mathf.FloorToInt((space.x + x));
                    else if (x > size.width - b.z)
                        xx = Mathf.FloorToInt((space.x + space.width) -
                                              ((size.width - x)));
                    else
                        xx = Mathf.FloorToInt((space.x + b.x) +
                                              (((x - b.x) / (size.width - b.x - b.z)) * (space.width - b.x - b.z)));

                    if (y < b.y)
                        yy = Mathf.FloorToInt((space.y + y));
                    else if (y > size.height - b.w)
                        yy = Mathf.FloorToInt((space.y + space.height) -
                                              ((size.height - y)));
                    else
                        yy = Mathf.FloorToInt((space.y + b.y) +
                                              (((y - b.y) / (size.height - b.y - b.w)) * (space.height - b.y - b.w)));
                    break;
                default:
                    xx = Mathf.FloorToInt(space.x + (space.width * x) / size.width);
                    yy = Mathf.FloorToInt(space.y + (space.height * y) / size.height);
                    break;
            }

            // GetPixel throws on a texture without read access. The filter then logs, removes
            // itself and rejects this hit, and later hits are no longer filtered.
            try
            {
                return _sprite.texture.GetPixel(xx, yy).a > 0;
            }
            catch (UnityException)
            {
                Debug.LogError(
                    "Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
                Destroy(this);
                return false;
            }
        }
    }
}
