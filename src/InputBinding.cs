/*
 * Asset holding one sprite per input device: keyboard and mouse, four named gamepads and a generic
 * gamepad.
 */
using UnityEngine;

[CreateAssetMenu]
public class InputBinding : Roost.DatabaseScriptableObject
{
    public Sprite KeyboardAndMouse;
    public Sprite Gamepad_XBox360;
    public Sprite Gamepad_XBoxOne;
    public Sprite Gamepad_Playstation3;
    public Sprite Gamepad_Playstation4;
    public Sprite Gamepad_Generic;
}
