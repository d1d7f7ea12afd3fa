using UnityEngine.UI;

using Roost;

/// <summary>
/// Fills one roster entry per slot from the player list by index; it never counts as active, so it
/// never blocks player control.
/// </summary>
public class TeamRosterWidgetController : IShellUIWidgetController
{
	private readonly LobbyPlayerEntry[] m_lobbyPlayerEntries;
	// If true, the entries that are empty are hidden.
	private readonly bool m_hideEmptySlots;
	private readonly bool m_hideLocalPlayer;
	private readonly bool m_hideUntilPlayerInGame;

	public TeamRosterWidgetController(LobbyPlayerEntry[] lobbyPlayerEntries, bool hideEmptySlots = false, bool hideLocalPlayer = false, bool hideUntilPlayerInGame = false)
	{
		m_lobbyPlayerEntries = lobbyPlayerEntries;
		Debug.Assert(m_lobbyPlayerEntries != null);
		m_hideEmptySlots = hideEmptySlots;
		m_hideLocalPlayer = hideLocalPlayer;
		m_hideUntilPlayerInGame = hideUntilPlayerInGame;
	}

	bool IShellUIWidgetController.IsActive()
	{
		return false;
	}

	void IShellUIWidgetController.Activate()
	{
	}

	void IShellUIWidgetController.Update()
	{
		ProgressionCurve progressionCurve = ApplicationManager.Instance.GameplayDatabase.DefaultProgressionCurve;
		Debug.Assert(progressionCurve != null);
		if(progressionCurve == null)
		{
			return;
		}

		PlayerData localPlayerData = ApplicationManager.Instance.Data.GetLocalPlayerData();
		PlayerData[] playersForSlots = ApplicationManager.Instance.Data.Players;

		// Slots beyond the player list get null player data, which the asserts flag; such a slot
		// shows as empty.
		for(int playerEntryIndex = 0; playerEntryIndex < m_lobbyPlayerEntries.Length; ++playerEntryIndex)
		{
			PlayerData playerData = playerEntryIndex < playersForSlots.Length ? playersForSlots[playerEntryIndex] : null;
			Debug.Assert(playerData != null);

			// The entry needs to be a full player entry even if the player is empty since they represent a character slot as well
			LobbyPlayerEntry lobbyPlayerEntry = m_lobbyPlayerEntries[playerEntryIndex];
			Debug.Assert(lobbyPlayerEntry != null);
			Debug.Assert(lobbyPlayerEntry.SessionPlayerNameText != null);
			Debug.Assert(lobbyPlayerEntry.CharacterImage != null);
			Debug.Assert(lobbyPlayerEntry.CharacterLevelLabel != null);
			Debug.Assert(lobbyPlayerEntry.PrestigeLevelWidget != null);
			Debug.Assert(lobbyPlayerEntry.PrestigeLevelImage != null);

			// Always hide the entry to handle players that don't have a character selected and aren't connected
			lobbyPlayerEntry.gameObject.SetActive(false);

			// Let the player entry reflect whether it's for the local player
			if(lobbyPlayerEntry.CurrentPlayerHighlight != null)
			{
				lobbyPlayerEntry.CurrentPlayerHighlight.SetActive(playerData == localPlayerData);
			}

			PhotonPlayer photonPlayer = playerData != null ? playerData.GetPhotonPlayer() : null;

			if(lobbyPlayerEntry.ServerStatusImage != null)
			{
				// The server badge is hidden by alpha instead of deactivation, so the entry layout
				// does not shift.
				lobbyPlayerEntry.ServerStatusImage.canvasRenderer.SetAlpha(0.0f);
			}

			// Only bother showing the player if it is in the game (IE AI) or there is a human player connected
			bool playerIsInUse = true;
			if(m_hideUntilPlayerInGame && (playerData == null || playerData.GetPlayerCharacter() == null))
			{
				playerIsInUse = false;
			}

			// A slot is shown as filled only with a network player and, when requested, a spawned
			// character.
			if(photonPlayer != null && playerIsInUse)
			{
				// The local player's entry stays hidden when the roster is set to hide it.
				lobbyPlayerEntry.gameObject.SetActive(!(m_hideLocalPlayer && playerData == localPlayerData));

				lobbyPlayerEntry.SessionPlayerNameText.text = playerData.DisplayName;

				// Only the master client gets the server badge, and never in offline mode.
				if(lobbyPlayerEntry.ServerStatusImage != null && photonPlayer.isMasterClient && !PhotonNetwork.offlineMode)
				{
					lobbyPlayerEntry.ServerStatusImage.canvasRenderer.SetAlpha(1.0f);
				}

				PlayableCharacterDefinition playableCharacterDefinition = ApplicationManager.Instance.GameplayDatabase.PlayableCharacters.Find(playerData.CharacterDefinitionID);

				// Could be null if this entry is for an AI bot.
				lobbyPlayerEntry.CharacterImage.gameObject.SetActive(playableCharacterDefinition != null);
				lobbyPlayerEntry.CharacterLevelLabel.gameObject.SetActive(playableCharacterDefinition != null);
				if(playableCharacterDefinition != null)
				{
					lobbyPlayerEntry.CharacterImage.sprite = playableCharacterDefinition.HUDPortrait;
					// Level comes from experience through the default progression curve.
					lobbyPlayerEntry.CharacterLevelLabel.text = progressionCurve.GetDisplayLevel(playerData.Experience).ToString();
				}
				else
				{
					lobbyPlayerEntry.CharacterImage.gameObject.SetActive(false);
					lobbyPlayerEntry.CharacterLevelLabel.gameObject.SetActive(false);
				}

				PrestigeLevel prestigeLevel = progressionCurve.GetPrestigeLevel(playerData.PrestigeLevel);
				// With no prestige level found the widget keeps whatever state it had before.
				if(prestigeLevel != null)
				{
					lobbyPlayerEntry.PrestigeLevelImage.sprite = prestigeLevel.Icon;
					lobbyPlayerEntry.PrestigeLevelWidget.SetActive(prestigeLevel.Icon != null);
				}
			}
			else
			{
				lobbyPlayerEntry.gameObject.SetActive(!m_hideEmptySlots);

				// Empty slot: placeholder name, with portrait, level and prestige badge hidden.
				lobbyPlayerEntry.SessionPlayerNameText.text = "Available";
				lobbyPlayerEntry.CharacterImage.gameObject.SetActive(false);
				lobbyPlayerEntry.CharacterLevelLabel.gameObject.SetActive(false);
				lobbyPlayerEntry.PrestigeLevelWidget.gameObject.SetActive(false);
			}
		}
	}

	void IShellUIWidgetController.CleanUp()
	{
	}
}
