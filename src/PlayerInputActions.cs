using UnityEngine;
using InControl;

/// <summary>
/// The player's game actions (ApplicationManager.PlayerInput), bound to the keyboard: W/A/S/D move,
/// I/J/K/L turn the camera, Space jumps, F attacks, G heavy, R shoots, Q counters, E interacts,
/// T chats, Tab shows the scoreboard, P the skill tree, Escape opens and closes menus (Backspace also
/// closes) and Return confirms.
/// </summary>
public class PlayerInputActions : PlayerActionSet
{
	public PlayerAction Attack;
	public PlayerAction Heavy;
	public PlayerAction Shoot;
	public PlayerAction Counter;
	public PlayerAction Jump;
	public PlayerAction Interact;

	public PlayerAction Chat;
	public PlayerAction Scoreboard;
	public PlayerAction ProgressionMenu;
	public PlayerAction ProgressionMenuClose;
	public PlayerAction Menu;
	public PlayerAction MenuClose;
	public PlayerAction MenuConfirm;

	public PlayerAction L3;
	public PlayerAction R3;

	public PlayerAction MoveLeft;
	public PlayerAction MoveRight;
	public PlayerAction MoveUp;
	public PlayerAction MoveDown;
	public PlayerTwoAxisAction Move;

	public PlayerAction AnalogCameraLeft;
	public PlayerAction AnalogCameraRight;
	public PlayerAction AnalogCameraUp;
	public PlayerAction AnalogCameraDown;
	/// <summary>
	/// The camera keys drive both camera inputs; the camera reads MouseCamera while keys are in use.
	/// </summary>
	public PlayerTwoAxisAction AnalogCamera;
	public PlayerTwoAxisAction MouseCamera;

	public PlayerInputActions()
	{
		Attack = CreatePlayerAction("Attack");
		Heavy = CreatePlayerAction("Heavy");
		Shoot = CreatePlayerAction("Shoot");
		Counter = CreatePlayerAction("Counter");
		Jump = CreatePlayerAction("Jump");
		Interact = CreatePlayerAction("Interact");

		Chat = CreatePlayerAction("Chat");
		Scoreboard = CreatePlayerAction("Scoreboard");
		ProgressionMenu = CreatePlayerAction("ProgressionMenu");
		ProgressionMenuClose = CreatePlayerAction("ProgressionMenuClose");
		Menu = CreatePlayerAction("Menu");
		MenuClose = CreatePlayerAction("MenuClose");
		MenuConfirm = CreatePlayerAction("MenuConfirm");

		L3 = CreatePlayerAction("L3");
		R3 = CreatePlayerAction("R3");

		MoveLeft = CreatePlayerAction("MoveLeft");
		MoveRight = CreatePlayerAction("MoveRight");
		MoveUp = CreatePlayerAction("MoveUp");
		MoveDown = CreatePlayerAction("MoveDown");
		// Down is negative Y and Up positive Y, as in InputModuleActions.
		Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveDown, MoveUp);

		AnalogCameraLeft = CreatePlayerAction("CameraLeft");
		AnalogCameraRight = CreatePlayerAction("CameraRight");
		AnalogCameraUp = CreatePlayerAction("CameraUp");
		AnalogCameraDown = CreatePlayerAction("CameraDown");
		AnalogCamera = CreateTwoAxisPlayerAction(AnalogCameraLeft, AnalogCameraRight, AnalogCameraDown, AnalogCameraUp);
		MouseCamera = CreateTwoAxisPlayerAction(AnalogCameraLeft, AnalogCameraRight, AnalogCameraDown, AnalogCameraUp);

		Attack.AddDefaultBinding(Key.F);
		Heavy.AddDefaultBinding(Key.G);
		Shoot.AddDefaultBinding(Key.R);
		Counter.AddDefaultBinding(Key.Q);
		Jump.AddDefaultBinding(Key.Space);
		Interact.AddDefaultBinding(Key.E);

		Chat.AddDefaultBinding(Key.T);
		Scoreboard.AddDefaultBinding(Key.Tab);
		// One key opens and closes the skill tree.
		ProgressionMenu.AddDefaultBinding(Key.P);
		ProgressionMenuClose.AddDefaultBinding(Key.P);
		Menu.AddDefaultBinding(Key.Escape);
		MenuClose.AddDefaultBinding(Key.Escape);
		MenuClose.AddDefaultBinding(Key.Backspace);
		MenuConfirm.AddDefaultBinding(Key.Return);

		L3.AddDefaultBinding(Key.LeftControl);
		R3.AddDefaultBinding(Key.RightControl);

		MoveLeft.AddDefaultBinding(Key.A);
		MoveRight.AddDefaultBinding(Key.D);
		MoveUp.AddDefaultBinding(Key.W);
		MoveDown.AddDefaultBinding(Key.S);

		AnalogCameraLeft.AddDefaultBinding(Key.J);
		AnalogCameraRight.AddDefaultBinding(Key.L);
		AnalogCameraUp.AddDefaultBinding(Key.I);
		AnalogCameraDown.AddDefaultBinding(Key.K);
	}

	/// <summary>
	/// Keys (or nothing yet) were the last input, as opposed to a gamepad.
	/// </summary>
	public bool IsUsingKeyboardAndMouse
	{
		get { return LastInputType != BindingSourceType.DeviceBindingSource && LastInputType != BindingSourceType.UnknownDeviceBindingSource; }
	}

	public bool IsUsingGamepad
	{
		get { return !IsUsingKeyboardAndMouse; }
	}

	/// <summary>
	/// True when the mouse gave the last input; no action is bound to the mouse.
	/// </summary>
	public bool DidMouseMove
	{
		get { return LastInputType == BindingSourceType.MouseBindingSource; }
	}

	/// <summary>
	/// The binding's glyph for the input in use: the keyboard sprite while keys are in use, otherwise
	/// the generic gamepad one.
	/// </summary>
	public Sprite GetSpriteForBinding(InputBinding inputBinding)
	{
		Roost.Debug.Assert(inputBinding != null);

		return IsUsingKeyboardAndMouse ? inputBinding.KeyboardAndMouse : inputBinding.Gamepad_Generic;
	}
}
