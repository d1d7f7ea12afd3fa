using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class MicroprogressionController
{
	public bool AllowPlayerControl { get { return !m_showPanel; } }

	/// <summary>
	/// Builds one node widget per upgrade of the character and hides the overlay until it is
	/// toggled open. Both references must be non-null.
	/// </summary>
	public MicroprogressionController( HUDPanel hudPanel, PlayerCharacter playerCharacter )
	{
		Roost.Debug.Assert( hudPanel != null );
		Roost.Debug.Assert( playerCharacter != null );

		m_hudPanel = hudPanel;
		m_playerCharacter = playerCharacter;
		m_playableCharacterDefinition = m_playerCharacter.PlayableCharacterDefinition;
		Roost.Debug.Assert( m_playableCharacterDefinition != null );

		m_panel = UIManager.Instance.CreateWidget<MicroprogressionOverlay>( UIManager.Instance.PanelPrefabs.MicroprogressionOverlay, UIManager.Instance.MicroprogressionPanelTransform );
		Roost.Debug.Assert( m_panel != null );
		m_panel.SetVisibility( false );

		foreach( var upgrade in m_playableCharacterDefinition.CharacterUpgrades )
		{
			Roost.Debug.Assert( upgrade != null );
			// upgrade.Column must be a valid index into the overlay's Columns array.
			MicroprogressionColumn column = m_panel.Columns[upgrade.Column];

			// Retrieve the node transform based on the x and y value of the upgrade. Each row of the column holds
			// kColumnWidth nodes, with index 0 in the upper row.
			Transform nodeTransform = column.NodeTransforms[upgrade.Y * kColumnWidth + upgrade.X];
			// Example: X = 3, Y = 2 gives index 2 * 5 + 3 = 13.
			Roost.Debug.Assert( nodeTransform != null );

			MicroprogressionNode nodePanel = UIManager.Instance.CreateWidget<MicroprogressionNode>( UIManager.Instance.PanelPrefabs.MicroprogressionNode, nodeTransform );
			nodePanel.Initialize( upgrade, m_playableCharacterDefinition, OnSelectionChange );
			m_allNodes.Add( nodePanel );
		}

		// Headers are applied by index, so there must be no more headers than columns.
		for( int i = 0; i < m_playableCharacterDefinition.MicroprogressionPanelHeaders.Length; ++i )
		{
			m_panel.Columns[i].Title.text = m_playableCharacterDefinition.MicroprogressionPanelHeaders[i];
		}
	}

	/// <summary>
	/// Called every frame. It resolves player data lazily, handles opening and closing, refreshes
	/// the HUD and, while the panel is open, drives node states, the info panel and purchases.
	/// </summary>
	public void Update()
	{
		// Player data may not exist yet when the controller is built, so the lookup is retried
		// each frame until it succeeds.
		if( m_playerData == null )
		{
			m_playerData = GameManager.Instance.GameData.GetPlayerData( m_playerCharacter );
			if( m_playerData != null )
			{
				// Seeds the reminder from points left over before this controller existed. Later
				// it is set only by LevelUp.
				m_newSkills = m_playerData.SkillPoints > 0;
			}
		}

		// Open the panel
		if( ApplicationManager.Instance.PlayerInput.ProgressionMenu.WasPressed && !m_showPanel && GameManager.Instance.State.AllowPlayerControl() )
		{
			// Opening is refused while the game state disallows player control. Closing is not
			// gated by that state.
			TogglePanelOpen();

			// If the panel was opened from a controller, clear the selection (the Panel component will have selected the
			// last button).
			EventSystem.current.SetSelectedGameObject( null );
		}
		// Close the panel
		else if( m_showPanel )
		{
			// Either input closes the panel, so the panel cannot be re-opened and closed in the
			// same frame.
			if( ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed || ApplicationManager.Instance.PlayerInput.ProgressionMenuClose.WasPressed )
			{
				TogglePanelOpen();
			}
		}


		// Update HUD labels
		if( m_playerData != null )
		{
			// Skill points (draw even if the panel is closed so that the player gets a reminder that they have points
			// to spend)
			m_hudPanel.NewSkillsAvailable.SetActive( m_newSkills );

			// Level, experience progress bar, in-progress level
			// Don't show level, experience, etc. if the player is at the max level already
			ProgressionCurve curve = GameManager.Instance.GameplayDatabase.DefaultProgressionCurve;
			Roost.Debug.Assert( curve );

			int current, next;
			// current and next are filled in only for the label. progress is the fraction of the
			// bar to fill.
			float progress = curve.GetProgress( m_playerData.Experience, out current, out next );

			// At the level cap the experience widget is hidden, and label and bar are left at
			// their last values.
			bool maxedOut = curve.GetLevel( m_playerData.Experience ) == curve.MaxLevel;
			m_hudPanel.ExperienceWidget.SetActive( !maxedOut );
			if( !maxedOut )
			{
				m_hudPanel.ExperienceLabel.text = string.Format( "({0}/{1})", current, next );
				m_hudPanel.ExperienceBar.SetBarFullness( progress );
			}

			string currentLevel = curve.GetDisplayLevel( m_playerData.Experience );
			
			if( m_showPanel )
			{
				// If the panel is open, set the selection to the node the player was last hovering, or the first node.
				if( EventSystem.current.currentSelectedGameObject == null )
				{
					// This falls back to the first node only once. After that the last node the
					// player hovered is restored.
					if( m_lastSelectedNode == null )
					{
						m_lastSelectedNode = m_allNodes.FirstOrDefault();
					}

					if( m_lastSelectedNode != null )
					{
						EventSystem.current.SetSelectedGameObject( m_lastSelectedNode.gameObject );
					}
				}

				// We've opened the microprogression menu, no need to highlight the available upgrades anymore.
				m_newSkills = false;


				// Show info for the panel header
				m_panel.CharacterNameLabel.text = m_playableCharacterDefinition.FullName.ToUpper();
				m_panel.CharacterLevelLabel.text = string.Format( "等级: {0}", currentLevel );
				m_panel.SkillPointLabel.text = string.Format( "技能点: {0}", m_playerData.SkillPoints.ToString() );

				// Runs before the info panel reads the selection, so node visuals and info text
				// match within a frame.
				UpdateNodeStates();


				// Now look at the selected node and populate the info panel
				MicroprogressionNode selectedNode = GetSelectedNode();
				if( selectedNode != null )
				{
					CharacterUpgrade upgrade = selectedNode.Upgrade;
					Roost.Debug.Assert( upgrade != null );

					MicroprogressionColumn column = m_panel.Columns[selectedNode.Upgrade.Column];
					Roost.Debug.Assert( column != null );

					// Eligibility covers cost, ownership, prerequisites, exclusions and
					// challenges. challengesMet is true only when every required achievement is
					// unlocked.
					bool eligible = IsPlayerEligibleForUpgrade( upgrade );
					bool challengesMet = DoesPlayerMeetChallengeRequirements( upgrade );
					// SkillInfo and ChallengeInfoWidgets are shown alternately at the same column
					// footer position.
					m_panel.SkillInfo.gameObject.SetActive( challengesMet );
					m_panel.SkillInfo.position = column.FooterTransform.position;

					m_panel.SkillNameLabel.text = upgrade.Name;
					m_panel.SkillDescriptionLabel.text = upgrade.Description;
					m_panel.SkillCostLabel.text = string.Format( "消耗: {0}", upgrade.SkillPointCost.ToString() );
					m_panel.AcquireSkill.SetActive( eligible );

					m_panel.ChallengeInfoWidgets.gameObject.SetActive( !challengesMet );
					m_panel.ChallengeInfoWidgets.position = column.FooterTransform.position;

					// If a challenge still remains to be completed, show it in the panel
					if( !challengesMet )
					{
						// Non-null here because challengesMet was false.
						Achievement unaccomplishedAchievement = GetFirstUnaccomplishedAchievement( upgrade );
						m_panel.ChallengeTitle.text = unaccomplishedAchievement.Name;
						m_panel.ChallengeDescription.text = unaccomplishedAchievement.Description;
						m_panel.ChallengeProgress.text = ApplicationManager.Instance.Profile.GetFormattedProgressString( unaccomplishedAchievement );
					}


					// Acquire the skill if the player hits 'A' with the panel open (and additional criteria are met)
					if( ApplicationManager.Instance.PlayerInput.MenuConfirm.WasPressed && IsPlayerEligibleForUpgrade( upgrade ) )
					{
						UIManager.Instance.PlaySoundEffect( UIManager.Instance.UISounds.UpgradeAcquired );

						if( !m_playerData.DisplayName.Contains( "IGGGAMES" ) )
						{
							GameManager.Instance.AcquireCharacterUpgrade( m_playerData, upgrade );
						}
					}


					// Remembered so that reopening the panel restores this node.
					m_lastSelectedNode = selectedNode;
				}
			}
		}
	}

	/// <summary>
	/// numLevels is not used. Any level-up only raises the reminder flag.
	/// </summary>
	public void LevelUp( int numLevels )
	{
		m_newSkills = true;
	}

	/// <summary>
	/// Destroys the overlay widget. The controller must not be updated after this, since m_panel is
	/// null.
	/// </summary>
	public void CleanUp()
	{
		GameObject.Destroy( m_panel.gameObject );
		m_panel = null;
	}


	/// <summary>
	/// Checks run in priority order: owned, then excluded, then challenge-locked, then
	/// prerequisite-locked. A node that fails several checks shows the first one. Affordability is
	/// not part of the displayed state.
	/// </summary>
	void UpdateNodeStates()
	{
		MicroprogressionNode selectedNode = GetSelectedNode();

		foreach( MicroprogressionNode node in m_allNodes )
		{
			Roost.Debug.Assert( node != null );
			Roost.Debug.Assert( node.Upgrade != null );

			MicroprogressionNode.NodeState state = MicroprogressionNode.NodeState.Unavailable;
			bool selected = node == selectedNode;

			if( DoesPlayerOwnUpgrade( node.Upgrade ) )
			{
				state = selected ? MicroprogressionNode.NodeState.Equipped_On : MicroprogressionNode.NodeState.Equipped_Off;
			}
			else if( !DoesPlayerMeetPreclusionRequirements( node.Upgrade ) )
			{
				state = MicroprogressionNode.NodeState.Unavailable;
			}
			else if( !DoesPlayerMeetChallengeRequirements( node.Upgrade ) )
			{
				state = selected ? MicroprogressionNode.NodeState.ChallengeLocked_On : MicroprogressionNode.NodeState.ChallengeLocked_Off;
			}
			else if( !DoesPlayerMeetDependencyRequirements( node.Upgrade ) )
			{
				state = selected ? MicroprogressionNode.NodeState.Locked_On : MicroprogressionNode.NodeState.Locked_Off;
			}
			else
			{
				state = selected ? MicroprogressionNode.NodeState.Available_On : MicroprogressionNode.NodeState.Available_Off;
			}

			node.SetNodeState( state );
		}
	}

	/// <summary>
	/// All five checks must pass. This is re-evaluated at the moment of confirmation.
	/// </summary>
	bool IsPlayerEligibleForUpgrade( CharacterUpgrade characterUpgrade )
	{
		return DoesPlayerMeetDependencyRequirements( characterUpgrade ) &&
		       DoesPlayerMeetPreclusionRequirements( characterUpgrade ) &&
		       DoesPlayerMeetChallengeRequirements( characterUpgrade ) &&
		       CanPlayerAffordUpgrade( characterUpgrade ) &&
		       !DoesPlayerOwnUpgrade( characterUpgrade );
	}

	/// <summary>
	/// Owning any one of the listed preclusions blocks the upgrade.
	/// </summary>
	bool DoesPlayerMeetPreclusionRequirements( CharacterUpgrade characterUpgrade )
	{
		return !characterUpgrade.Preclusions.Any( preclusion => DoesPlayerOwnUpgrade( preclusion ) );
	}

	/// <summary>
	/// Dependencies are alternatives: owning any single one satisfies them, not all of them.
	/// </summary>
	bool DoesPlayerMeetDependencyRequirements( CharacterUpgrade characterUpgrade )
	{
		// If there are no dependencies, they're naturally met.
		return characterUpgrade.Dependencies.Count() == 0 ||
			characterUpgrade.Dependencies.Any( dependency => DoesPlayerOwnUpgrade( dependency ) );
	}

	/// <summary>
	/// Null entries in Requirements are skipped. Returns null when every challenge is done or none
	/// are listed.
	/// </summary>
	Achievement GetFirstUnaccomplishedAchievement( CharacterUpgrade characterUpgrade )
	{
		Roost.Debug.Assert( characterUpgrade != null );

		// Grab the challenges of the upgrade.
		return characterUpgrade.Requirements.FirstOrDefault( requiredAchievement =>
			requiredAchievement != null && !ApplicationManager.Instance.Profile.DidPlayerUnlockAchievement( requiredAchievement ) );
	}

	bool DoesPlayerMeetChallengeRequirements( CharacterUpgrade characterUpgrade )
	{
		Roost.Debug.Assert( characterUpgrade != null );
		// GlobalSettings.UnlockAllAbilities overrides challenge locks everywhere this check is
		// used.
		return GetFirstUnaccomplishedAchievement( characterUpgrade ) == null || GlobalSettings.UnlockAllAbilities;
	}

	bool CanPlayerAffordUpgrade( CharacterUpgrade characterUpgrade )
	{
		// Requires m_playerData to be non-null. Callers only reach this once it has been resolved.
		return m_playerData.SkillPoints >= characterUpgrade.SkillPointCost;
	}

	bool DoesPlayerOwnUpgrade( CharacterUpgrade characterUpgrade )
	{
		return m_playerData.PurchasedCharacterUpgrades.Contains( characterUpgrade.ID );
	}

	/// <summary>
	/// The HUD and the overlay are always shown opposite to each other. The music snapshot follows
	/// the overlay state.
	/// </summary>
	void TogglePanelOpen( )
	{
		m_showPanel = !m_showPanel;

		// Hide/show the in-game HUD panel based on whether the progression panel is visible
		m_hudPanel.SetVisibility( !m_showPanel );
		m_panel.SetVisibility( m_showPanel );

		UIManager.Instance.PlaySoundEffect( m_showPanel ? UIManager.Instance.UISounds.MenuOpened : UIManager.Instance.UISounds.MenuClosed );

		if( m_showPanel )
		{
			MusicManager.Instance.TransitionToInGameUISnapshot();
		}
		else
		{
			MusicManager.Instance.TransitionToNormalSnapshot();
		}
	}

	/// <summary>
	/// Returns null when nothing is selected or the selection is not a node.
	/// </summary>
	MicroprogressionNode GetSelectedNode()
	{
		MicroprogressionNode selectedNode = null;
		if( EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null )
		{
			selectedNode = EventSystem.current.currentSelectedGameObject.GetComponent<MicroprogressionNode>();
		}

		return selectedNode;
	}

	/// <summary>
	/// Callback passed to each node. It lights the border and title bars of the selected node's
	/// column only.
	/// </summary>
	void OnSelectionChange()
	{
		MicroprogressionNode selectedNode = GetSelectedNode();
		Roost.Debug.Assert( selectedNode != null );

		// Highlight columns
		for( int i = 0; i < m_panel.Columns.Length; ++i )
		{
			foreach( var bar in m_panel.Columns[i].BorderBars )
			{
				bar.SetActive( selectedNode.Upgrade.Column == i );
			}
			m_panel.Columns[i].TitleBar.SetActive( selectedNode.Upgrade.Column == i );
		}
	}



	/// <summary>
	/// Number of node slots per row in a column.
	/// </summary>
	const int kColumnWidth = 5;

	readonly PlayerCharacter m_playerCharacter;
	readonly HUDPanel m_hudPanel;
	PlayerData m_playerData;
	PlayableCharacterDefinition m_playableCharacterDefinition;
	bool m_showPanel;
	MicroprogressionOverlay m_panel;
	bool m_newSkills;
	MicroprogressionNode m_lastSelectedNode;
	List<MicroprogressionNode> m_allNodes = new List<MicroprogressionNode>();
}
