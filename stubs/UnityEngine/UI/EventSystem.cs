// Stand-in for UnityEngine.EventSystems (engine not present): selection, event data, handlers, input module base.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the selection and dispatches events: SetSelectedGameObject sends deselect then select
    /// through ExecuteEvents, and the current EventSystem's Update runs the Process of its input
    /// module.
    /// </summary>
    public enum MoveDirection
    {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        private readonly EventSystem m_eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_eventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_eventSystem != null ? m_eventSystem.currentSelectedGameObject : null; }
            set
            {
                if (m_eventSystem != null)
                {
                    m_eventSystem.SetSelectedGameObject(value, this);
                }
            }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    /// <summary>Sends an event to every active and enabled component of the target that handles it.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<ISelectHandler> selectHandler = (h, e) => h.OnSelect(e);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, e) => h.OnDeselect(e);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, e) => h.OnSubmit(e);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, e) => h.OnCancel(e);
        public static readonly EventFunction<IMoveHandler> moveHandler = (h, e) => h.OnMove((AxisEventData)e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            List<T> handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    handlers.Add((T)(object)component);
                }
            }
            foreach (T handler in handlers)
            {
                // A handler that throws stops the loop here and the exception reaches the caller,
                // unlike Unity, which logs it and goes on to the next handler.
                functor(handler, eventData);
            }
            return handlers.Count > 0;
        }
    }

    /// <summary>Base of the UI components; the engine messages are protected virtual so subclasses can
    /// override them and call base.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        /// <summary>Called once per frame by the EventSystem's Update.</summary>
        public abstract void Process();
    }

    /// <summary>Keeps the selected object and drives its input module once per frame.</summary>
    public class EventSystem : UIBehaviour
    {
        private GameObject m_currentSelected;
        private bool m_selectionGuard;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject
        {
            get { return m_currentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_selectionGuard; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_selectionGuard = true;
            try
            {
                if (selected == m_currentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(m_currentSelected, pointer, ExecuteEvents.deselectHandler);
                m_currentSelected = selected;
                ExecuteEvents.Execute(m_currentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_selectionGuard = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null)
            {
                current = this;
            }
        }

        protected override void OnDisable()
        {
            // Disabling the current system leaves current null even when another EventSystem is
            // enabled, unlike Unity, which then reports the next enabled one.
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            // Only the first BaseInputModule on the object is used, and only while it is active;
            // Unity also ticks its modules and switches to the one that should activate.
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.IsActive())
            {
                module.Process();
            }
        }
    }
}
