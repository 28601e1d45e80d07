// Stand-in for the Unity engine: UnityEngine.UI.Selectable, Button and Slider (the members the game's scripts use).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Imitates Unity's Selectable, Button and Slider: a press runs the click listeners only when
    /// the button is active and interactable, and the slider clamps its value and moves its fill
    /// and handle anchors; nothing tints targetGraphic on state changes in this stub, unlike Unity,
    /// which applies colour transitions to it.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }

        // Interactable here and in every enabled CanvasGroup above.
        internal bool Interactable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        // Listeners added at run time are not copied by Instantiate, as in Unity.
        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        // What a pointer click does once it reaches the button.
        internal void Press()
        {
            if (!IsActive() || !Interactable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [NonSerialized] SliderEvent m_OnValueChanged = new SliderEvent();
        float m_MinValue, m_MaxValue = 1f, m_Value;
        Direction m_Direction;
        RectTransform m_FillRect, m_HandleRect;

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float value { get => m_Value; set => Set(value, true); }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        float Normalized => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        // The fill spans from the start to the value along the slider's axis; the handle sits at the value.
        void UpdateVisuals()
        {
            bool horizontal = m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft;
            bool reverse = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float n = Normalized, at = reverse ? 1f - n : n;
            // Unity sets fillAmount instead of the anchors when the fill is a Filled Image; this
            // stub always moves the anchors.
            if (m_FillRect != null)
            {
                float from = reverse ? at : 0f, to = reverse ? 1f : at;
                m_FillRect.anchorMin = horizontal ? new Vector2(from, 0f) : new Vector2(0f, from);
                m_FillRect.anchorMax = horizontal ? new Vector2(to, 1f) : new Vector2(1f, to);
            }
            if (m_HandleRect != null)
            {
                m_HandleRect.anchorMin = horizontal ? new Vector2(at, 0f) : new Vector2(0f, at);
                m_HandleRect.anchorMax = horizontal ? new Vector2(at, 1f) : new Vector2(1f, at);
            }
        }
    }
}
