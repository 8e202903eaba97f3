// Stand-in for Unity's uGUI (UnityEngine.UI), EventSystems, RectTransform, Canvas and TextMeshPro (TMPro): state only, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Size comes from sizeDelta alone and anchors are ignored, unlike Unity, where sizeDelta
        /// is only the difference from the anchored area.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        // 描画しないので画面座標 = ワールド座標。rect の中心 (pivot) からの位置を返す
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }

    public class Canvas : Behaviour { }
    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }
    public class SpriteRenderer : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { public Vector2 position { get; set; } }
    public class EventSystem : UIBehaviour { }
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Type type { get; set; }
        public int fillOrigin { get; set; }
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        float fill = 1f;
    }
    public class RawImage : MaskableGraphic { public Texture texture { get; set; } }
    public class Text : MaskableGraphic { public string text { get; set; } = ""; }
    public class GraphicRaycaster : UIBehaviour { }
    /// <summary>
    /// This stub's SetLayoutVertical does nothing, unlike Unity, which resizes the rect to its
    /// content.
    /// </summary>
    public class ContentSizeFitter : UIBehaviour { public void SetLayoutVertical() { } }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on = true;
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// This stub does not re-clamp value when minValue or maxValue is changed, unlike Unity.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        float v;
        public float value
        {
            get => v;
            set
            {
                var n = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) n = Mathf.Round(n);
                if (v == n) return;
                v = n; onValueChanged.Invoke(n);
            }
        }
    }

    /// <summary>
    /// This stub stores any value without clamping it to 0..1, unlike Unity.
    /// </summary>
    public class Scrollbar : Selectable { public float value { get; set; } }
    /// <summary>
    /// Setting this only stores the number and moves no content, unlike Unity.
    /// </summary>
    public class ScrollRect : UIBehaviour { public float verticalNormalizedPosition { get; set; } }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int caretPosition { get; set; }
        string t = "";
        public string text { get => t; set { value = value ?? ""; if (t == value) return; t = value; onValueChanged.Invoke(value); } }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public TMP_Text captionText { get; set; }
        public Image captionImage { get; set; }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        int v;
        public int value
        {
            get => v;
            set
            {
                var n = Mathf.Clamp(value, 0, options.Count - 1);
                if (v == n || options.Count == 0) return;
                v = n; RefreshShownValue(); onValueChanged.Invoke(n);
            }
        }
        public void RefreshShownValue()
        {
            var o = v < options.Count ? options[v] : null;
            if (captionText) captionText.text = o?.text ?? "";
            if (captionImage) captionImage.sprite = o?.image;
        }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void AddOptions(List<string> list) => AddOptions(list.Select(s => new OptionData(s)).ToList());
        public void ClearOptions() { options.Clear(); v = 0; RefreshShownValue(); }
    }
}
