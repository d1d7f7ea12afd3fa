/*
 * Component that only exposes a lobby player entry and a button; it has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionEntry : MonoBehaviour
{
	public LobbyPlayerEntry Info;
	public ShellUIButton Button;
}
