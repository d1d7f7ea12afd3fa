// Stand-in for InControl's action sets and controls (library not present): key and mouse-button bindings read from UnityEngine.Input once per frame.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    /// <summary>A button-like control. Its state changes only in InputManager's per-frame update, so
    /// WasPressed/WasReleased hold for exactly that one frame for every reader.</summary>
    public class OneAxisInputControl
    {
        private bool m_isPressed;
        private bool m_wasPressed;
        private bool m_wasReleased;
        private bool m_suppressed;

        public bool IsPressed { get { return m_isPressed; } }
        public bool WasPressed { get { return m_wasPressed; } }
        public bool WasReleased { get { return m_wasReleased; } }
        /// <summary>
        /// The value is always exactly 0 or 1 here, because only held keys and mouse buttons count.
        /// In InControl, a PlayerAction bound to an analog device control can take values in
        /// between.
        /// </summary>
        public float Value { get { return m_isPressed ? 1f : 0f; } }

        public static implicit operator bool(OneAxisInputControl control)
        {
            return control.IsPressed;
        }

        /// <summary>Drops the current state; a press still held is ignored until it is released.</summary>
        public void ClearInputState()
        {
            m_suppressed = m_isPressed || m_suppressed;
            m_isPressed = false;
            m_wasPressed = false;
            m_wasReleased = false;
        }

        internal void Commit(bool pressed)
        {
            if (m_suppressed)
            {
                m_suppressed = pressed;
                pressed = false;
            }
            m_wasPressed = pressed && !m_isPressed;
            m_wasReleased = !pressed && m_isPressed;
            m_isPressed = pressed;
        }

        internal void Reset()
        {
            m_isPressed = m_wasPressed = m_wasReleased = m_suppressed = false;
        }
    }

    public class TwoAxisInputControl
    {
        public float X { get; protected set; }
        public float Y { get; protected set; }

        public Vector2 Value
        {
            get { return new Vector2(X, Y); }
        }
    }

    /// <summary>Pressed while any of its bindings is: a key binding needs all its keys held, a mouse
    /// binding its button; gamepad bindings are kept but never fire (no devices exist).</summary>
    public class PlayerAction : OneAxisInputControl
    {
        private readonly List<Key[]> m_keyBindings = new List<Key[]>();
        private readonly List<Mouse> m_mouseBindings = new List<Mouse>();
        private readonly List<InputControlType> m_deviceBindings = new List<InputControlType>();

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
            owner.AddAction(this);
        }

        public string Name { get; private set; }
        public PlayerActionSet Owner { get; private set; }

        public void AddDefaultBinding(params Key[] keys)
        {
            if (keys != null && keys.Length > 0)
            {
                m_keyBindings.Add((Key[])keys.Clone());
            }
        }

        public void AddDefaultBinding(InputControlType control)
        {
            m_deviceBindings.Add(control);
        }

        public void AddDefaultBinding(Mouse control)
        {
            m_mouseBindings.Add(control);
        }

        /// <summary>The source that holds the action now, or None.</summary>
        internal BindingSourceType Poll()
        {
            foreach (Key[] combo in m_keyBindings)
            {
                bool held = true;
                foreach (Key key in combo)
                {
                    held &= KeyMap.IsHeld(key);
                }
                if (held)
                {
                    return BindingSourceType.KeyBindingSource;
                }
            }
            foreach (Mouse button in m_mouseBindings)
            {
                if (KeyMap.IsHeld(button))
                {
                    return BindingSourceType.MouseBindingSource;
                }
            }
            return BindingSourceType.None;
        }
    }

    /// <summary>X = positive X minus negative X, Y likewise, from its four actions.</summary>
    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        private readonly PlayerAction m_negativeX;
        private readonly PlayerAction m_positiveX;
        private readonly PlayerAction m_negativeY;
        private readonly PlayerAction m_positiveY;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            m_negativeX = negativeX;
            m_positiveX = positiveX;
            m_negativeY = negativeY;
            m_positiveY = positiveY;
        }

        internal void Update()
        {
            // Each axis here is always -1, 0 or 1, and a diagonal gives a vector of length about
            // 1.41, because X and Y come straight from the button-like values of the four actions.
            X = m_positiveX.Value - m_negativeX.Value;
            Y = m_positiveY.Value - m_negativeY.Value;
        }
    }

    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> m_actions = new List<PlayerAction>();
        private readonly List<PlayerTwoAxisAction> m_twoAxisActions = new List<PlayerTwoAxisAction>();

        protected PlayerActionSet()
        {
            Enabled = true;
            InputManager.Attach(this);
        }

        /// <summary>While false, every action reads as released.</summary>
        public bool Enabled { get; set; }

        /// <summary>The kind of binding that last held one of the set's actions.</summary>
        public BindingSourceType LastInputType { get; private set; }

        public void Destroy()
        {
            InputManager.Detach(this);
            ResetState();
        }

        protected PlayerAction CreatePlayerAction(string name)
        {
            return new PlayerAction(name, this);
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            PlayerTwoAxisAction action = new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
            m_twoAxisActions.Add(action);
            return action;
        }

        internal void AddAction(PlayerAction action)
        {
            m_actions.Add(action);
        }

        internal void UpdateState()
        {
            foreach (PlayerAction action in m_actions)
            {
                BindingSourceType source = Enabled ? action.Poll() : BindingSourceType.None;
                action.Commit(source != BindingSourceType.None);
                if (source != BindingSourceType.None && action.IsPressed)
                {
                    LastInputType = source;
                }
            }
            foreach (PlayerTwoAxisAction action in m_twoAxisActions)
            {
                action.Update();
            }
        }

        internal void ResetState()
        {
            foreach (PlayerAction action in m_actions)
            {
                action.Reset();
            }
            foreach (PlayerTwoAxisAction action in m_twoAxisActions)
            {
                action.Update();
            }
            LastInputType = BindingSourceType.None;
        }
    }

    /// <summary>Updates every live action set once per frame, before any game script's Update
    /// (EngineHost's UpdateInput hook calls it).</summary>
    public static class InputManager
    {
        private static readonly List<PlayerActionSet> s_sets = new List<PlayerActionSet>();

        internal static void Attach(PlayerActionSet set)
        {
            s_sets.Add(set);
        }

        internal static void Detach(PlayerActionSet set)
        {
            s_sets.Remove(set);
        }

        internal static void UpdateSets()
        {
            foreach (PlayerActionSet set in s_sets.ToArray())
            {
                set.UpdateState();
            }
        }

        internal static void ClearSets()
        {
            foreach (PlayerActionSet set in s_sets)
            {
                set.ResetState();
            }
            s_sets.Clear();
        }
    }
}
