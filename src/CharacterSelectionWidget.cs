/*
 * Holds character selection entries and a selected scale, 1.1 by default.
 */
using UnityEngine;

public class CharacterSelectionWidget : MonoBehaviour
{
	public float					SelectedScale = 1.1f;
	public CharacterSelectionEntry[] CharacterEntries = new CharacterSelectionEntry[0];
}
