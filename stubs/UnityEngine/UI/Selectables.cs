// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, Scrollbar, Navigation and SpriteState (engine not present): state, events and keyboard navigation.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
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

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation
        {
            get { Navigation navigation = new Navigation(); navigation.mode = Mode.Automatic; return navigation; }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    /// <summary>
    /// Automatic navigation has no layout to measure here: up/left go to the previous and down/right
    /// to the next visible, interactable Selectable in creation order (stable when a script reorders
    /// siblings on select).
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerEnterHandler, ISelectHandler, IDeselectHandler
    {
        private static long s_nextOrder;

        private long m_order = ++s_nextOrder;

        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField]
        private SpriteState m_SpriteState;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }

        /// <summary>False when the flag is off or a CanvasGroup above blocks interaction.</summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && CanvasGroup.AllowsInteraction(transform);
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// These three are empty here. Unity's Selectable records that it has the selection or that
        /// the pointer is inside, and runs its colour, sprite or animation transition. No selection
        /// or hover state is kept in this stub.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable target = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: target = FindSelectableOnLeft(); break;
                case MoveDirection.Right: target = FindSelectableOnRight(); break;
                case MoveDirection.Up: target = FindSelectableOnUp(); break;
                case MoveDirection.Down: target = FindSelectableOnDown(); break;
            }
            if (target != null && target.IsActive())
            {
                eventData.selectedObject = target.gameObject;
            }
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnLeft : FindInOrder(-1, Navigation.Mode.Vertical);
        }

        public virtual Selectable FindSelectableOnRight()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnRight : FindInOrder(1, Navigation.Mode.Vertical);
        }

        public virtual Selectable FindSelectableOnUp()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnUp : FindInOrder(-1, Navigation.Mode.Horizontal);
        }

        public virtual Selectable FindSelectableOnDown()
        {
            return m_Navigation.mode == Navigation.Mode.Explicit ? m_Navigation.selectOnDown : FindInOrder(1, Navigation.Mode.Horizontal);
        }

        /// <summary>Active, interactable, visible and not excluded from navigation.</summary>
        internal bool IsNavigable()
        {
            return IsActive() && IsInteractable() && m_Navigation.mode != Navigation.Mode.None && CanvasGroup.IsVisible(transform);
        }

        /// <summary>Every navigable Selectable, in creation order.</summary>
        internal static List<Selectable> Navigables()
        {
            List<Selectable> result = new List<Selectable>();
            foreach (Selectable selectable in Object.FindObjectsOfType<Selectable>())
            {
                if (selectable.IsNavigable())
                {
                    result.Add(selectable);
                }
            }
            result.Sort((a, b) => a.m_order.CompareTo(b.m_order));
            return result;
        }

        private Selectable FindInOrder(int step, Navigation.Mode blockedMode)
        {
            if (m_Navigation.mode == Navigation.Mode.None || m_Navigation.mode == blockedMode)
            {
                return null;
            }
            List<Selectable> candidates = Navigables();
            Selectable found = null;
            foreach (Selectable candidate in candidates)
            {
                if (step > 0 && candidate.m_order > m_order)
                {
                    return candidate;
                }
                if (step < 0 && candidate.m_order < m_order)
                {
                    found = candidate;
                }
            }
            return found;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        /// <summary>
        /// Unity's Button presses only for the left pointer button. This stub ignores
        /// eventData.button, so a click with any button fires onClick.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [NonSerialized]
        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        /// <summary>Setting a different value fires onValueChanged.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>
        /// As with Button, the left-button check that Unity makes is missing here, so a click with
        /// any pointer button toggles.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    /// <summary>Horizontal bar: left/right step the value by 0.1, up/down navigate.</summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        private const float kStep = 0.1f;

        [SerializeField]
        private RectTransform m_HandleRect;
        [SerializeField]
        private float m_Value;
        [SerializeField]
        private float m_Size = 0.2f;

        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect
        {
            get { return m_HandleRect; }
            set { m_HandleRect = value; }
        }

        /// <summary>Clamped to 0..1; a change fires onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == m_Value)
                {
                    return;
                }
                m_Value = clamped;
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public float size
        {
            get { return m_Size; }
            set { m_Size = Mathf.Clamp01(value); }
        }

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>
        /// Left and Right always step the value here and never navigate. Unity's horizontal
        /// Scrollbar steps only when no Selectable is found on that side, and otherwise moves the
        /// selection. It also honours its direction and number of steps, which this stub does not
        /// have.
        /// </summary>
        public override void OnMove(AxisEventData eventData)
        {
            if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Left)
            {
                value = value - kStep;
            }
            else if (IsActive() && IsInteractable() && eventData.moveDir == MoveDirection.Right)
            {
                value = value + kStep;
            }
            else
            {
                base.OnMove(eventData);
            }
        }
    }
}
