// Stand-in for InControl's Key, Mouse, InputControlType and BindingSourceType (library not present), keys mapped to UnityEngine.KeyCode.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        None,
        Shift, Alt, Control,
        LeftShift, LeftAlt, LeftControl, RightShift, RightAlt, RightControl,
        Escape, Return, Space, Tab, Backspace,
        Comma, Period, Slash, Minus, Equals,
        LeftArrow, UpArrow, RightArrow, DownArrow,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public enum Mouse
    {
        None,
        LeftButton, RightButton, MiddleButton,
        NegativeX, PositiveX, NegativeY, PositiveY,
        PositiveScrollWheel, NegativeScrollWheel
    }

    /// <summary>Gamepad controls; no gamepad exists here, so these bindings never fire.</summary>
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Start, Select, Back, Menu, Options, Pause
    }

    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource,
        UnknownDeviceBindingSource
    }

    /// <summary>Which engine keys (any of) make each Key pressed.</summary>
    internal static class KeyMap
    {
        private static readonly Dictionary<Key, KeyCode[]> s_map = Build();

        public static bool IsHeld(Key key)
        {
            KeyCode[] codes;
            if (!s_map.TryGetValue(key, out codes))
            {
                return false;
            }
            foreach (KeyCode code in codes)
            {
                if (Input.GetKey(code))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsHeld(Mouse button)
        {
            switch (button)
            {
                case Mouse.LeftButton: return Input.GetKey(KeyCode.Mouse0);
                case Mouse.RightButton: return Input.GetKey(KeyCode.Mouse1);
                case Mouse.MiddleButton: return Input.GetKey(KeyCode.Mouse2);
                // Mouse movement and scroll-wheel directions never count as held in this stub,
                // while InControl's own mouse bindings respond to mouse motion and the scroll
                // wheel.
                default: return false;
            }
        }

        private static Dictionary<Key, KeyCode[]> Build()
        {
            Dictionary<Key, KeyCode[]> map = new Dictionary<Key, KeyCode[]>();
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                string name = key.ToString();
                KeyCode code;
                if (name.Length == 4 && name.StartsWith("Key"))
                {
                    name = "Alpha" + name[3];
                }
                if (key != Key.None && Enum.TryParse(name, out code))
                {
                    map[key] = new[] { code };
                }
            }
            map[Key.Shift] = new[] { KeyCode.LeftShift, KeyCode.RightShift };
            map[Key.Alt] = new[] { KeyCode.LeftAlt, KeyCode.RightAlt };
            map[Key.Control] = new[] { KeyCode.LeftControl, KeyCode.RightControl };
            return map;
        }
    }
}
