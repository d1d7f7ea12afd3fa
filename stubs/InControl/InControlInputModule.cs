// Stand-in for InControl's UI input module (library not present): keyboard-driven menus through the Submit, Cancel and Move actions.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    /// <summary>
    /// Once per frame (from the EventSystem's Update): a focused InputField that is selected takes
    /// the keyboard; otherwise a Move direction (on press, then repeated while held) goes to the
    /// selection as OnMove, or selects the first navigable Selectable when nothing usable is
    /// selected; else Submit/Cancel go to the selection.
    /// </summary>
    public class InControlInputModule : BaseInputModule
    {
        private const float kMoveThreshold = 0.5f;
        private const float kRepeatDelay = 0.5f;
        private const float kRepeatInterval = 0.1f;

        private MoveDirection m_lastMoveDir = MoveDirection.None;
        private float m_nextRepeatTime;

        public PlayerAction SubmitAction { get; set; }
        public PlayerAction CancelAction { get; set; }
        public PlayerTwoAxisAction MoveAction { get; set; }

        /// <summary>
        /// Only Submit, Cancel and Move are handled here, so pointer events are never raised.
        /// InControl's own module also forwards mouse input to the UI.
        /// </summary>
        public override void Process()
        {
            EventSystem system = eventSystem;
            if (system == null)
            {
                return;
            }
            GameObject selected = system.currentSelectedGameObject;

            InputField field = selected != null ? selected.GetComponent<InputField>() : null;
            if (field != null && field.isActiveAndEnabled && field.isFocused)
            {
                m_lastMoveDir = MoveDirection.None;
                field.ProcessKeyboard();
                return;
            }

            if (ProcessMove(system, selected))
            {
                return;
            }
            if (SubmitAction != null && SubmitAction.WasPressed)
            {
                ExecuteEvents.Execute(selected, new BaseEventData(system), ExecuteEvents.submitHandler);
            }
            if (CancelAction != null && CancelAction.WasPressed)
            {
                ExecuteEvents.Execute(selected, new BaseEventData(system), ExecuteEvents.cancelHandler);
            }
        }

        private bool ProcessMove(EventSystem system, GameObject selected)
        {
            Vector2 move = MoveAction != null ? MoveAction.Value : Vector2.zero;
            MoveDirection dir = MoveDirection.None;
            if (Mathf.Abs(move.x) >= kMoveThreshold && Mathf.Abs(move.x) >= Mathf.Abs(move.y))
            {
                dir = move.x > 0f ? MoveDirection.Right : MoveDirection.Left;
            }
            else if (Mathf.Abs(move.y) >= kMoveThreshold)
            {
                dir = move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
            }

            bool fire = false;
            if (dir != MoveDirection.None && dir != m_lastMoveDir)
            {
                fire = true;
                m_nextRepeatTime = Time.unscaledTime + kRepeatDelay;
            }
            else if (dir != MoveDirection.None && Time.unscaledTime >= m_nextRepeatTime)
            {
                fire = true;
                m_nextRepeatTime = Time.unscaledTime + kRepeatInterval;
            }
            m_lastMoveDir = dir;
            if (!fire)
            {
                return false;
            }

            if (selected == null || !selected.activeInHierarchy)
            {
                foreach (Selectable first in Selectable.Navigables())
                {
                    system.SetSelectedGameObject(first.gameObject);
                    break;
                }
                return true;
            }
            AxisEventData axisEvent = new AxisEventData(system);
            axisEvent.moveVector = move;
            axisEvent.moveDir = dir;
            ExecuteEvents.Execute(selected, axisEvent, ExecuteEvents.moveHandler);
            return true;
        }
    }
}
