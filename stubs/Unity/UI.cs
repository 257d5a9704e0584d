// Stand-in for UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems and TextMeshPro: components that keep their
// values and fire their events; nothing is drawn. The host clicks buttons and moves sliders through their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_calls.Add(call);
        public void RemoveListener(UnityAction call) => m_calls.Remove(call);
        public void RemoveAllListeners() => m_calls.Clear();
        public void Invoke() { foreach (var c in m_calls.ToArray()) c(); }
    }
    [Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_calls.Remove(call);
        public void RemoveAllListeners() => m_calls.Clear();
        public void Invoke(T0 arg) { foreach (var c in m_calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public float distance;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        public static EventSystem current
        {
            get => s_current ? s_current : s_current = FindObjectOfType<EventSystem>();
            set => s_current = value;
        }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer = null) => currentSelectedGameObject = selected;

        /// <summary>Every raycast-target graphic whose screen rectangle holds the pointer, topmost (last drawn) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Every enabled raycast-target graphic is tested against its unrotated rectangle only;
            // canvases, masks and CanvasGroup.blocksRaycasts are ignored and distance stays 0,
            // unlike Unity's raycasters.
            foreach (var g in FindObjectsOfType<UI.Graphic>().Reverse())
                if (g.enabled && g.raycastTarget && g.transform is RectTransform rt && Contains(rt, eventData.position))
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
        }
        static bool Contains(RectTransform rt, Vector2 p)
        {
            Vector3 s = rt.lossyScale, c = rt.position;
            float w = rt.sizeDelta.x * Math.Abs(s.x), h = rt.sizeDelta.y * Math.Abs(s.y);
            return p.x >= c.x - w * rt.pivot.x && p.x <= c.x + w * (1 - rt.pivot.x) && p.y >= c.y - h * rt.pivot.y && p.y <= c.y + h * (1 - rt.pivot.y);
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        /// <summary>
        /// Null here; Unity's Graphic gives its default white texture, and Image does so when it
        /// has no sprite.
        /// </summary>
        public virtual Texture mainTexture => null;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public float fillAmount = 1f;
        public Type type;
        public override Texture mainTexture => sprite == null ? null : sprite.texture;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public override Texture mainTexture => texture;
    }
    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }
    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }
    public class Canvas : Behaviour { }
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public float verticalNormalizedPosition = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>Host: a click, as the pointer would give it (only when active and interactable).</summary>
        public void Click() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : Events.UnityEvent<float> { }
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        [SerializeField] float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.RoundToInt(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
        /// <summary>
        /// Does not round with wholeNumbers, unlike Unity's SetValueWithoutNotify, which clamps and
        /// rounds as the setter does.
        /// </summary>
        public void SetValueWithoutNotify(float v) => m_Value = Mathf.Clamp(v, minValue, maxValue);
    }
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : Events.UnityEvent<bool> { }
        [SerializeField] bool m_IsOn = true;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
    }
    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : Events.UnityEvent<string> { }
        /// <summary>
        /// A plain field: setting it fires no event, unlike Unity's InputField.text, which raises
        /// onValueChanged.
        /// </summary>
        public string text = "";
        public int caretPosition;
        public SubmitEvent onEndEdit = new SubmitEvent();
        public bool isFocused { get; private set; }
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Center, Left, Right }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        public string text = "";
        public float fontSize = 36;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public void SetText(string sourceText) => text = sourceText;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
