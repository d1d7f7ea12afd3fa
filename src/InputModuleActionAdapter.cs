/*
 * Builds a UI navigation action set with default gamepad and keyboard bindings and hands its
 * Submit, Cancel and Move actions to the InControlInputModule on the same object at Start.
 * RequireComponent makes Unity add that module alongside, so the GetComponent lookup finds it.
 */
using UnityEngine;
using InControl;
using Roost;
using Debug = Roost.Debug;

[RequireComponent(typeof (InControlInputModule))]
public class InputModuleActionAdapter : MonoBehaviour
{
  /// <summary>
  /// Action set whose four direction actions are combined into one two-axis Move action.
  /// </summary>
  public class InputModuleActions : PlayerActionSet
  {
    public PlayerAction Submit;
    public PlayerAction Cancel;
    public PlayerAction Left;
    public PlayerAction Right;
    public PlayerAction Up;
    public PlayerAction Down;
    public PlayerTwoAxisAction Move;

    public InputModuleActions()
    {
      Submit = CreatePlayerAction("Submit");
      Cancel = CreatePlayerAction("Cancel");
      Left = CreatePlayerAction("向左移动");
      Right = CreatePlayerAction("向右移动");
      Up = CreatePlayerAction("向上移动");
      Down = CreatePlayerAction("向下移动");

      // Argument order is negative X, positive X, negative Y, positive Y; the four directions must
      // already exist here, since they are its inputs.
      Move = CreateTwoAxisPlayerAction(Left, Right, Down, Up);
    }
  }

  void Start()
  {
    InControlInputModule inputModule = GetComponent<InControlInputModule>();
    Debug.Assert(inputModule != null);

    InputModuleActions actions = new InputModuleActions();

    // Submit answers to Action1, Space or Return; Cancel to Action2 or Escape.
    actions.Submit.AddDefaultBinding(InputControlType.Action1);
    actions.Submit.AddDefaultBinding(Key.Space);
    actions.Submit.AddDefaultBinding(Key.Return);

    actions.Cancel.AddDefaultBinding(InputControlType.Action2);
    actions.Cancel.AddDefaultBinding(Key.Escape);

    // Each direction answers to the left stick, the d-pad, an arrow key and a WASD key.
    actions.Up.AddDefaultBinding(InputControlType.LeftStickUp);
    actions.Up.AddDefaultBinding(InputControlType.DPadUp);
    actions.Up.AddDefaultBinding(Key.UpArrow);
    actions.Up.AddDefaultBinding(Key.W);

    actions.Down.AddDefaultBinding(InputControlType.LeftStickDown);
    actions.Down.AddDefaultBinding(InputControlType.DPadDown);
    actions.Down.AddDefaultBinding(Key.DownArrow);
    actions.Down.AddDefaultBinding(Key.S);

    actions.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
    actions.Left.AddDefaultBinding(InputControlType.DPadLeft);
    actions.Left.AddDefaultBinding(Key.LeftArrow);
    actions.Left.AddDefaultBinding(Key.A);

    actions.Right.AddDefaultBinding(InputControlType.LeftStickRight);
    actions.Right.AddDefaultBinding(InputControlType.DPadRight);
    actions.Right.AddDefaultBinding(Key.RightArrow);
    actions.Right.AddDefaultBinding(Key.D);

    inputModule.SubmitAction = actions.Submit;
    inputModule.CancelAction = actions.Cancel;
    inputModule.MoveAction = actions.Move;
  }
}
