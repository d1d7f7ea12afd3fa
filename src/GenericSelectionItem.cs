/*
 * Selectable list item with a button and a label; Start asserts both are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

using Roost;

using Debug = Roost.Debug;

public class GenericSelectionItem : MonoBehaviour
{
	public ShellUIButton Button;
	public Text Label;

	private void Start()
	{
		Debug.Assert(Button != null);
		Debug.Assert(Label != null);
	}
}
