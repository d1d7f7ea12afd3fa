/*
 * Component holding an array of LobbyPlayerEntry rows, empty by default.
 */
using UnityEngine;

public class TeamRosterWidget : MonoBehaviour
{
	public LobbyPlayerEntry[] PlayerEntries = new LobbyPlayerEntry[0];
}
