// Stand-in for the game engine's UI controls (UnityEngine.UI): Selectable, Button, Toggle and ToggleGroup, driven by pointer clicks.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public Graphic targetGraphic;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        ToggleGroup m_Group;
        bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set { m_Group = value; if (m_IsOn && value != null) value.NotifyToggleOn(this); }
        }

        // Setting from code does not invoke onValueChanged; only a click does.
        public bool isOn { get { return m_IsOn; } set { Set(value, false); } }

        void Set(bool value, bool sendCallback)
        {
            bool changed = m_IsOn != value;
            m_IsOn = value;
            if (!changed)
                return;
            if (value && m_Group != null)
                m_Group.NotifyToggleOn(this);
            if (sendCallback)
                onValueChanged.Invoke(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
                return;
            bool canSwitchOff = m_Group == null || m_Group.allowSwitchOff;
            Set(canSwitchOff ? !m_IsOn : true, true);
        }
    }

    // The group's toggles are the live toggles whose group is this one.
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in FindObjectsOfType<Toggle>())
                if (t != toggle && t.group == this)
                    t.isOn = false;
        }
    }

    // A scroll view that is its own viewport: the wheel moves the content up and down, and the
    // content is kept from leaving the top of the view, or the bottom while it is taller.
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content;
        public float scrollSensitivity = 1;

        public void OnScroll(PointerEventData eventData)
        {
            content.anchoredPosition -= new Vector2(0, eventData.scrollDelta.y * scrollSensitivity);
            LateUpdate();
        }

        void LateUpdate()
        {
            Rect view = ((RectTransform)transform).rect, r = content.rect;
            float top = view.yMax - r.yMax;
            float y = Mathf.Clamp(content.anchoredPosition.y, top, Mathf.Max(top, view.yMin - r.yMin));
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
        }
    }

    // Hides the graphics under it from the pointer outside its own rect.
    public class RectMask2D : UIBehaviour
    {
    }
}
