/*
 * Builds and drives the pre-game lobby panel. Initialize creates the chapter info, roster and chat
 * widgets and allocates the menu items, wiring each one to a callback or a sub-panel controller.
 * UpdateController then shows the server's chosen chapter, hides host-only items from non-hosts,
 * relabels the privacy toggle, shows the skill refund item only when the local character
 * qualifies, and maps the menu-close input to the back action. Initialize must run before
 * UpdateController, because the latter reads the widget and item fields it assigns.
 */
using Roost;
using UnityEngine;
using Debug = Roost.Debug;

public class PreGameLobbyController : PanelController {
	// Public:

	public class Actions {
		/// <summary>
		/// Attached directly as the start item's listener, with no host check here; only hiding the
		/// item keeps clients from pressing it.
		/// </summary>
		public UnityEngine.Events.UnityAction OnEnterGame;
		public UnityEngine.Events.UnityAction OnBack;
	}

	// Private:

	private readonly GenericSelectionPanel m_lobbyPanel;
	private readonly Actions m_actions;

	/// <summary>
	/// Holds the start and chapter selection items, which only the host sees. The privacy item is
	/// not in this set and instead checks host status when clicked.
	/// </summary>
	private readonly System.Collections.Generic.HashSet<GenericSelectionItem> m_hostOnlyButtons = new System.Collections.Generic.HashSet<GenericSelectionItem>();
	private ChapterInfoWidget m_chapterInfoWidget;
	private GenericSelectionItem m_refundSkillsButton;
	private GenericSelectionItem m_privacyButton;

	private GenericSelectionItem m_startButton;


	public PreGameLobbyController(GenericSelectionPanel lobbyPanel, Actions actions) : base(lobbyPanel) {
		m_lobbyPanel = lobbyPanel;
		m_actions = actions;
	}

	public override void Initialize() {
		Debug.Assert(m_lobbyPanel != null);
		Debug.Assert(m_actions != null);

		base.Initialize();

		m_lobbyPanel.TitlePrefaceLabel.text = "战役";
		m_lobbyPanel.TitleLabel.text = "大厅";

		m_chapterInfoWidget = UIManager.Instance.CreateWidget<ChapterInfoWidget>(UIManager.Instance.PanelPrefabs.ChapterInfo, m_lobbyPanel.transform);
		Debug.Assert(m_chapterInfoWidget != null);

		TeamRosterWidget teamRosterWidget = UIManager.Instance.CreateWidget<TeamRosterWidget>(UIManager.Instance.PanelPrefabs.TeamRoster, m_lobbyPanel.transform);
		Debug.Assert(teamRosterWidget != null);
		AddShellUIWidget(new TeamRosterWidgetController(teamRosterWidget.PlayerEntries));

		ShellUIChatBox chatBox = UIManager.Instance.CreateWidget<ShellUIChatBox>(UIManager.Instance.PanelPrefabs.Chat, m_lobbyPanel.transform);
		Debug.Assert(chatBox != null);
		AddShellUIWidget(new ChatWidgetController(chatBox));

		// The start button.
		{
			GenericSelectionItem item = m_lobbyPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "开始游戏";
			item.Button.SetDescription("使用当前玩家与设置开始游戏。");
			item.Button.onClick.AddListener(m_actions.OnEnterGame);
			m_hostOnlyButtons.Add(item);
			m_startButton = item;
		}

		// The select chapter button.
		{
			GenericSelectionItem item = m_lobbyPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "选择章节";
			item.Button.SetDescription("选择游戏的开始章节。");
			UnityEngine.Events.UnityAction<LevelDefinition> onChosenChapter = (LevelDefinition chosenChapter) => {
				// Only the host writes the chosen chapter into the room properties and publishes
				// them, and a null choice changes nothing.
				if (ConnectionManager.Instance.IsServer && chosenChapter != null) {
					ConnectionManager.Instance.RoomProperties.LevelDefinition = chosenChapter;
					ConnectionManager.Instance.PublishRoomProperties();
				}
			};
			// The factory lambda builds the chapter picker for the default campaign on a newly
			// created selection panel.
			AddShellUIWidget(new SubPanelWidgetController<LevelDefinition>(item.Button, m_lobbyPanel, onChosenChapter, (onBack, onChoice) => {
				CampaignDefinition campaign = ApplicationManager.Instance.GameplayDatabase.CampaignDefinitionDatabase.GetDefault();
				GenericSelectionPanel panel = UIManager.Instance.CreatePanel<GenericSelectionPanel>(UIManager.Instance.PanelPrefabs.GenericSelectionPanel);
				return new ChapterSelectionController(campaign, panel, onBack, onChoice);
			}));
			m_hostOnlyButtons.Add(item);
		}

		// Privacy
		{
			GenericSelectionItem item = m_lobbyPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "PRIVACY";
			item.Button.SetDescription("仅限主机，决定只向好友开放或公开。");
			item.Button.onClick.AddListener(() => {
				if (ConnectionManager.Instance.IsServer) {
					// Toggles between the two settings: Public becomes FriendsOnly, and any value
					// other than Public becomes Public.
					ConnectionManager.Instance.RoomProperties.Privacy = ConnectionManager.Instance.RoomProperties.Privacy == ConnectionManager.RoomPrivacy.Public ? ConnectionManager.RoomPrivacy.FriendsOnly : ConnectionManager.RoomPrivacy.Public;
					ConnectionManager.Instance.PublishRoomProperties();
				}
			});
			m_privacyButton = item;
		}

		// The select character button.
		{
			GenericSelectionItem item = m_lobbyPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "选择人物";
			item.Button.SetDescription("选择你的人物。");
			// Unlike the host-only items, character selection is shown to every player, and it is
			// the panel's first selected item.
			AddShellUIWidget(new SubPanelWidgetController<string>(item.Button, m_lobbyPanel, ApplicationManager.Instance.SelectCharacterDefinition, (onBack, onChoice) => {
				UnityEngine.Events.UnityAction<string> onCharacterSelected = (characterID) => {
					if (onChoice != null) {
						onChoice.Invoke(characterID);
					}

					// If we are the host we need to restore cursor control if we picked a new character.
					// Ideally we would just force a new control refresh on the panel stack when the character changes, but that isn't in place and is a much bigger task.
					if (ConnectionManager.Instance.IsServer) {
						m_lobbyPanel.ForceSelection(m_startButton.Button.gameObject);
					}
				};
				GenericSelectionPanel panel = UIManager.Instance.CreatePanel<GenericSelectionPanel>(UIManager.Instance.PanelPrefabs.GenericSelectionPanel);
				return new CharacterSelectionController(panel, onBack, onCharacterSelected);
			}));
			m_lobbyPanel.FirstSelected = item.Button;
		}

		// The refund skills button.
		{
			GenericSelectionItem item = m_lobbyPanel.AllocateGenericSelectionItem();
			item.Label.text = "退还技能点";
			item.Button.SetDescription("为当前人物移除已购买的能力并归还所有技能点。");
			// The refund runs only through the confirmation dialog's primary choice; the item
			// itself only opens the dialog.
			var yesNoData = new YesNoWidgetController.Data {
				TitleLabel = "确定吗？",
				DescriptionLabel = "即将为当前人物移除已购买的能力并归还所有技能点。你可以随时重复执行。",
				PrimaryChoiceLabel = "YES",
				SecondaryChoiceLabel = "NO",
				OnPrimaryChoice = ApplicationManager.Instance.RefundSelectedCharacterSkillPoints
			};
			AddShellUIWidget(new YesNoWidgetController(item.Button, m_lobbyPanel, yesNoData));
			m_refundSkillsButton = item;
		}

		// The panel's own back button is hidden, so leaving goes through the leave item below or
		// the menu-close input handled in UpdateController.
		m_lobbyPanel.BackButton.gameObject.SetActive(false);

		// The return to menu button.
		{
			GenericSelectionItem item = m_lobbyPanel.AllocateGenericSelectionItem();
			Debug.Assert(item != null);
			item.Label.text = "离开";
			item.Button.SetDescription("退出该游戏大厅。");
			item.Button.onClick.AddListener(m_actions.OnBack);
		}

		GameManager.Instance.PutCameraInMenuMode();
		GameManager.Instance.PlayMusic(ApplicationManager.Instance.GameplayDatabase.MusicDatabase.LobbyMusic);
	}

	protected override void UpdateController() {
		base.UpdateController();

		// The chapter name and image change only while the server's level is known; otherwise the
		// previous ones stay.
		var serverLevel = ConnectionManager.Instance.TryGetServerLevelDefinition();
		if (null != serverLevel) {
			m_chapterInfoWidget.ChapterName.text = string.Format("{0}: {1}", serverLevel.Chapter, serverLevel.PrettySceneName);
			m_chapterInfoWidget.ChapterPreview.sprite = serverLevel.LoadingImage;
		}

		// Host-only items also stay hidden until the host has player data, so until then the host
		// sees the same menu as a client.
		bool showHostOnlyButtons = ConnectionManager.Instance.IsServer && ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayer(PhotonNetwork.player) != null;

		foreach (GenericSelectionItem item in m_hostOnlyButtons) {
			item.gameObject.SetActive(showHostOnlyButtons);
		}

		m_privacyButton.Label.text = string.Format("隐私: {0}", ConnectionManager.Instance.RoomProperties.Privacy == ConnectionManager.RoomPrivacy.Public ? "PUBLIC" : "仅限好友");

		PlayerData playerData = ApplicationManager.Instance.Data.GetLocalPlayerData();
		if (playerData != null) {
			PlayerProfile.CharacterData characterData = ApplicationManager.Instance.Profile.GetCharacterData(playerData.CharacterDefinitionID);
			// Without local player data, the refund item keeps whatever visibility it last had.
			m_refundSkillsButton.gameObject.SetActive(characterData != null && characterData.IsEligibleForSkillPointRefund());
		}

		// This requires a press, a visible panel and a set OnBack. The press is cleared before
		// OnBack runs, so that press counts only once.
		if (ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed && m_lobbyPanel.IsVisible && m_actions.OnBack != null) {
			ApplicationManager.Instance.PlayerInput.MenuClose.ClearInputState();
			m_actions.OnBack.Invoke();
		}
	}

	/// <summary>
	/// The host gets a ready text. A client gets a waiting text with the master client's display
	/// name, falling back to "host" when the master or its data is missing. Anyone else gets an
	/// empty string.
	/// </summary>
	private string GetSessionStatusText() {
		if (ConnectionManager.Instance.IsServer) {
			return "准备开始";
		} else if (ConnectionManager.Instance.IsClient) {
			string host = "host";
			if (PhotonNetwork.masterClient != null) {
				PlayerData hostData = ApplicationManager.Instance.Data.GetPlayerDataFromPhotonPlayerID(PhotonNetwork.masterClient.ID);
				if (hostData != null) {
					host = hostData.DisplayName;
				}
			}
			return string.Format("等待 {0} 开始游戏", host);
		}
		return string.Empty;
	}
}
