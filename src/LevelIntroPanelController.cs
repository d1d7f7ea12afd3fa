/*
 * Fills the pre-level panel with a title taken from the current level, a team roster, chat when
 * online, and items for choosing a character, refunding skill points and starting play. Each part
 * is registered as a shell UI widget, so the base PanelController updates it each frame and cleans
 * it up with the panel. UpdateController then shows the refund item only when the local character
 * qualifies and the play item only once a character is chosen.
 */
using Roost;

using UnityEngine.UI;

public class LevelIntroPanelController : PanelController
{
	private readonly GenericSelectionPanel m_levelIntroPanel;
	private GenericSelectionItem m_refundSkillsButton;
	private GenericSelectionItem m_playButton;

	public LevelIntroPanelController(GenericSelectionPanel levelIntroPanel) : base(levelIntroPanel)
	{
		m_levelIntroPanel = levelIntroPanel;
	}

	public override void Initialize()
	{
		base.Initialize();

		Debug.Assert(m_levelIntroPanel != null);

		LevelDefinition levelDefinition = ApplicationManager.Instance.GetCurrentLevelDefinition();
		// A missing level definition leaves the title empty instead of failing.
		m_levelIntroPanel.TitleLabel.text = levelDefinition != null ? levelDefinition.PrettySceneName.ToUpper() : string.Empty;
		m_levelIntroPanel.TitlePrefaceLabel.text = "请准备";
		m_levelIntroPanel.BackButton.gameObject.SetActive(false);

		TeamRosterWidget teamRoster = UIManager.Instance.CreateWidget<TeamRosterWidget>(UIManager.Instance.PanelPrefabs.TeamRoster, m_levelIntroPanel.transform);
		Debug.Assert(teamRoster != null);
		// The second argument is hideEmptySlots, so empty roster slots are hidden only in offline
		// mode.
		AddShellUIWidget(new TeamRosterWidgetController(teamRoster.PlayerEntries, PhotonNetwork.offlineMode));

		if(!PhotonNetwork.offlineMode)
		{
			ShellUIChatBox chatBox = UIManager.Instance.CreateWidget<ShellUIChatBox>(UIManager.Instance.PanelPrefabs.Chat, m_levelIntroPanel.transform);
			Debug.Assert(chatBox != null);
			AddShellUIWidget(new ChatWidgetController(chatBox));
		}

		{
			GenericSelectionItem item = m_levelIntroPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "选择人物";
			item.Button.SetDescription("选择你的人物。");
			// A click hides this panel and builds a character sub-panel. The chosen ID goes to
			// SelectCharacterDefinition, then the sub-panel is cleaned up and this panel is shown
			// again.
			AddShellUIWidget(
				new SubPanelWidgetController<string>(
					item.Button, m_levelIntroPanel, ApplicationManager.Instance.SelectCharacterDefinition,
					(UnityEngine.Events.UnityAction onBack, UnityEngine.Events.UnityAction<string> onChoice) =>
					{
						// Wraps the choice callback so focus moves to the play button after a
						// pick. m_playButton is assigned later in Initialize, but the closure
						// reads it only when a character is chosen.
						UnityEngine.Events.UnityAction<string> onCharacterSelected = (characterID) =>
						{
							if(onChoice != null)
							{
								onChoice(characterID);
							}

							// Reset this here since the top part of the panel is a different height than the character select
							// panel.
							m_levelIntroPanel.ForceSelection(m_playButton.Button.gameObject);
						};

						// A new sub-panel is created on every activation, and the
						// SubPanelWidgetController cleans it up on back or choice.
						GenericSelectionPanel characterSubPanel = UIManager.Instance.CreatePanel<GenericSelectionPanel>(UIManager.Instance.PanelPrefabs.GenericSelectionPanel);
						return new CharacterSelectionController(characterSubPanel, onBack, onCharacterSelected);
					}
				)
			);
		}

		{
			GenericSelectionItem item = m_levelIntroPanel.AllocateGenericSelectionItem();
			item.Label.text = "退还技能点";
			item.Button.SetDescription("为当前人物移除已购买的能力并归还所有技能点。");

			// The prompt uses the default Binary mode, so only the primary choice runs the refund
			// and the secondary choice just closes it.
			YesNoWidgetController.Data data = new YesNoWidgetController.Data();
			data.TitleLabel = "确定吗？";
			data.DescriptionLabel = "即将为当前人物移除已购买的能力并归还所有技能点。你可以随时重复执行。";
			data.PrimaryChoiceLabel = "是";
			data.SecondaryChoiceLabel = "否";
			data.OnPrimaryChoice = ApplicationManager.Instance.RefundSelectedCharacterSkillPoints;
			AddShellUIWidget(new YesNoWidgetController(item.Button, m_levelIntroPanel, data));
			// Kept so UpdateController can toggle this item's visibility every frame.
			m_refundSkillsButton = item;
		}

		{
			GenericSelectionItem item = m_levelIntroPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "开始游戏";
			item.Button.onClick.AddListener(ApplicationManager.Instance.ConfirmCharacterDefinitionSelection);
			m_playButton = item;

			// We want to place focus on the play button only if the player already has their character selected.
			PlayerData localPlayerData = ApplicationManager.Instance.Data.GetLocalPlayerData();
			// Focus starts on play only when a character is already chosen; otherwise
			// FirstSelected stays as the panel set it.
			if(localPlayerData != null && !string.IsNullOrEmpty(localPlayerData.CharacterDefinitionID))
			{
				m_levelIntroPanel.FirstSelected = m_playButton.Button;
			}
		}
	}

	/// <summary>
	/// Runs every frame before the panel and its widgets update, so visibility is current for that
	/// frame.
	/// </summary>
	protected override void UpdateController()
	{
		base.UpdateController();

		PlayerData localPlayerData = ApplicationManager.Instance.Data.GetLocalPlayerData();

		if(localPlayerData != null)
		{
			PlayerProfile.CharacterData characterData = ApplicationManager.Instance.Profile.GetCharacterData(localPlayerData.CharacterDefinitionID);
			// Hidden when GetCharacterData returns null or the character is not eligible. With no
			// local player data the item keeps its last state.
			m_refundSkillsButton.Button.gameObject.SetActive(characterData != null && characterData.IsEligibleForSkillPointRefund());
		}

		// The play button is only visible when the player has selected a character.
		m_playButton.gameObject.SetActive(localPlayerData != null && !string.IsNullOrEmpty(localPlayerData.CharacterDefinitionID));
	}
}
