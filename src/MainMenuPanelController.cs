/*
 * Builds the main menu's behaviour on top of PanelController's widget list. Initialize hooks each
 * button either straight to a handler or to a SubPanelWidgetController, whose factory creates a
 * sub-panel from UIManager's prefabs and hands its controller the onBack callback for returning
 * here. Play starts a session: StartSession adds a loading prompt whose one choice cancels the
 * session, then asks ApplicationManager for an online or offline session with OnSessionFailed as
 * the failure callback. The prompt field is the state these two methods share, so a failure
 * removes the prompt that the latest StartSession added.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Wires the main menu's buttons: play online or offline, prestige, options, credits and exit. The
/// version label fills itself in. While a session is being set up a waiting prompt is shown, and a
/// failure is reported in a prompt on the menu.
/// </summary>
public class MainMenuPanelController : PanelController
{
	private readonly MainMenuPanel m_mainMenuPanel;
	/// <summary>
	/// The loading prompt added by StartSession; it is null until then and again after
	/// OnSessionFailed removes it.
	/// </summary>
	private IShellUIWidgetController m_connectingPrompt;

	public MainMenuPanelController(MainMenuPanel mainMenuPanel) : base(mainMenuPanel)
	{
		m_mainMenuPanel = mainMenuPanel;
	}

	public override void Initialize()
	{
		// The base class is initialized before any widget is added here.
		base.Initialize();

		Roost.Debug.Assert(m_mainMenuPanel != null);

		// Both play buttons go through StartSession, and the flag picks an online or an offline
		// session.
		m_mainMenuPanel.PlayOnlineButton.onClick.AddListener(() => StartSession(true));
		m_mainMenuPanel.PlayOfflineButton.onClick.AddListener(() => StartSession(false));

		// The string choice callback is not used by any of these three factories; each returns a
		// controller that returns to this menu through onBack.
		AddShellUIWidget(new SubPanelWidgetController<string>(m_mainMenuPanel.PrestigeButton, m_mainMenuPanel, null, (UnityAction onBack, UnityAction<string> onChoice) =>
		{
			GenericSelectionPanel prestigePanel = UIManager.Instance.CreatePanel<GenericSelectionPanel>(UIManager.Instance.PanelPrefabs.GenericSelectionPanel);
			return new PrestigePanelController(prestigePanel, onBack);
		}));

		AddShellUIWidget(new SubPanelWidgetController<string>(m_mainMenuPanel.OptionsButton, m_mainMenuPanel, null, (UnityAction onBack, UnityAction<string> onChoice) =>
		{
			SettingsPanel settingsPanel = UIManager.Instance.CreatePanel<SettingsPanel>(UIManager.Instance.PanelPrefabs.SettingsPanel);
			return new SettingsController(settingsPanel, onBack);
		}));

		AddShellUIWidget(new SubPanelWidgetController<string>(m_mainMenuPanel.CreditsButton, m_mainMenuPanel, null, (UnityAction onBack, UnityAction<string> onChoice) =>
		{
			RTXEndPanel creditsPanel = UIManager.Instance.CreatePanel<RTXEndPanel>(UIManager.Instance.PanelPrefabs.RTXEndPanel);
			// The credits' back callback first returns to the menu and then starts the title music
			// again.
			return new CreditsPanelController(creditsPanel, () =>
			{
				onBack();
				// The credits played their own music.
				GameManager.Instance.PlayMusic(ApplicationManager.Instance.GameplayDatabase.MusicDatabase.TitleMusic);
			});
		}));

		m_mainMenuPanel.ExitButton.onClick.AddListener(Application.Quit);

		// The focus defaults to Play Online only when the panel asset sets none.
		if(m_mainMenuPanel.FirstSelected == null)
		{
			m_mainMenuPanel.FirstSelected = m_mainMenuPanel.PlayOnlineButton;
		}
	}

	private void StartSession(bool online)
	{
		// The loading prompt's single choice calls CancelSession directly.
		YesNoWidgetController.Data connectingData = new YesNoWidgetController.Data
		{
			Mode = YesNoWidgetController.Data.WidgetMode.Loading,
			TitleLabel = "CONNECTING",
			DescriptionLabel = "正在建立跨大陆传输系统……",
			PrimaryChoiceLabel = "取消",
			OnPrimaryChoice = ApplicationManager.Instance.CancelSession
		};
		m_connectingPrompt = new YesNoWidgetController(null, m_mainMenuPanel, connectingData);
		// The prompt is registered as a widget of this panel before it is activated.
		AddShellUIWidget(m_connectingPrompt);
		m_connectingPrompt.Activate();

		if(online)
		{
			// Both branches hand on the same failure callback.
			ApplicationManager.Instance.StartOnlineSession(OnSessionFailed);
		}
		else
		{
			ApplicationManager.Instance.StartOfflineSession(OnSessionFailed);
		}
	}

	private void OnSessionFailed()
	{
		// The loading prompt is removed and forgotten before the failure prompt is added.
		RemoveShellUIWidget(m_connectingPrompt);
		m_connectingPrompt = null;

		// This prompt sets no OnPrimaryChoice, so choosing OK runs no handler of this class.
		YesNoWidgetController.Data failedData = new YesNoWidgetController.Data
		{
			Mode = YesNoWidgetController.Data.WidgetMode.Confirmation,
			TitleLabel = "连接失败",
			DescriptionLabel = "无法连接到游戏服务器，请稍后再试。",
			PrimaryChoiceLabel = "OK"
		};
		IShellUIWidgetController failedPrompt = new YesNoWidgetController(null, m_mainMenuPanel, failedData);
		AddShellUIWidget(failedPrompt);
		failedPrompt.Activate();
	}
}
