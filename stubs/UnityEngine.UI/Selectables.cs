// Stand-in for Unity UI's selectable controls: Selectable, Navigation, Button, Toggle (and ToggleGroup), Slider and Scrollbar (state and events, no visuals).
using System;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Navigation, this stub has no wrapAround flag, so a move past either end of a
    /// column finds nothing and never wraps round.
    /// </summary>
    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode m_Mode;
        [SerializeField]
        private Selectable m_SelectOnUp;
        [SerializeField]
        private Selectable m_SelectOnDown;
        [SerializeField]
        private Selectable m_SelectOnLeft;
        [SerializeField]
        private Selectable m_SelectOnRight;

        public Mode mode
        {
            get => m_Mode;
            set => m_Mode = value;
        }

        public Selectable selectOnUp
        {
            get => m_SelectOnUp;
            set => m_SelectOnUp = value;
        }

        public Selectable selectOnDown
        {
            get => m_SelectOnDown;
            set => m_SelectOnDown = value;
        }

        public Selectable selectOnLeft
        {
            get => m_SelectOnLeft;
            set => m_SelectOnLeft = value;
        }

        public Selectable selectOnRight
        {
            get => m_SelectOnRight;
            set => m_SelectOnRight = value;
        }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };
    }

    /// <summary>A control the event system can select. A left pointer down selects it, as in Unity.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField]
        private bool m_Interactable = true;

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        /// <summary>Making a selected control non-interactable drops the selection, as Unity does.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable itself and not blocked by an enabled CanvasGroup above it (up to one that ignores its parents).</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            EventSystem es = EventSystem.current;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
        }

        // Unity only changes the visual state (highlight) on these.
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        protected bool CanPress() => isActiveAndEnabled && IsInteractable();

        /// <summary>The input module's move (x, y: -1, 0 or 1) while this is selected: the selection goes to the control found that way.</summary>
        internal virtual void Move(int x, int y)
        {
            Selectable next = FindSelectable(x, y);
            if (next != null) next.Select();
        }

        /// <summary>Explicit navigation names its controls. With no layout to measure, automatic (and vertical) navigation reads
        /// the canvas's navigable controls as one column: up and down step along it, left and right find nothing.</summary>
        protected Selectable FindSelectable(int x, int y)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return y > 0 ? m_Navigation.selectOnUp : y < 0 ? m_Navigation.selectOnDown : x < 0 ? m_Navigation.selectOnLeft : m_Navigation.selectOnRight;
            }
            if (y == 0 || m_Navigation.mode == Navigation.Mode.None || m_Navigation.mode == Navigation.Mode.Horizontal) return null;
            Canvas root = GetComponentsInParent<Canvas>().LastOrDefault();
            Selectable[] column = (root != null ? root.GetComponentsInChildren<Selectable>() : FindObjectsOfType<Selectable>())
                .Where(s => s == this || (s.IsInteractable() && s.m_Navigation.mode != Navigation.Mode.None)).ToArray();
            int i = Array.IndexOf(column, this) - Math.Sign(y);
            return i >= 0 && i < column.Length ? column[i] : null;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();

        private void Press()
        {
            if (CanPress()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool m_IsOn;
        [SerializeField]
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set => m_Group = value;
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Flip();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Flip();

        private void Flip()
        {
            if (CanPress()) isOn = !isOn;
        }

        private void Set(bool value, bool notify)
        {
            // In a group that may not be switched off, the last toggle on stays on.
            if (!value && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value && m_Group != null) m_Group.TurnOthersOff(this, notify);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
    }

    /// <summary>Radio buttons: turning one of its toggles on turns the others off.</summary>
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        /// <summary>
        /// Unlike Unity's ToggleGroup, which only knows the toggles that registered with it while
        /// enabled, this stub searches the scene on each call for every Toggle naming this group,
        /// inactive and disabled ones included.
        /// </summary>
        private Toggle[] Toggles => FindObjectsOfType<Toggle>(true).Where(t => t.group == this).ToArray();

        internal bool AnyOtherOn(Toggle toggle) => Toggles.Any(t => t != toggle && t.isOn);

        internal void TurnOthersOff(Toggle toggle, bool notify)
        {
            foreach (Toggle t in Toggles.Where(t => t != toggle))
            {
                if (notify) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }
    }

    /// <summary>
    /// This stub has no direction, fill or handle, so the value lives only in fields; Unity's
    /// Slider also moves its fill and handle rects whenever the value changes.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_MinValue;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        private bool m_WholeNumbers;
        [SerializeField]
        private float m_Value;
        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Changing a bound re-clamps the value (raising onValueChanged if it moves).</summary>
        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        /// <summary>A left or right move with nothing to navigate to that way steps the value (by one whole number, or a tenth of the range).</summary>
        internal override void Move(int x, int y)
        {
            if (x != 0 && IsInteractable() && FindSelectable(x, 0) == null) value += x * (m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f);
            else base.Move(x, y);
        }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) m_OnValueChanged.Invoke(v);
        }
    }

    /// <summary>
    /// This stub keeps only the value: there is no handle size, direction or numberOfSteps, so the
    /// value is never snapped to steps as Unity's Scrollbar does when numberOfSteps is above one.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_Value;
        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>0..1; a change raises onValueChanged (a ScrollRect using this bar moves its content).</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        /// <summary>What the owning ScrollRect uses to show its position without feedback.</summary>
        internal void SetWithoutNotify(float input) => m_Value = Mathf.Clamp01(input);
    }
}
