/*
 * Runs the in-game pause menu. The constructor hides the panel, and Initialize fills it with
 * resume, settings, help and quit items. Settings, help and quit each hand off to a child widget
 * controller registered through AddShellUIWidget. UpdateController toggles the menu on Menu input
 * and closes it on MenuClose, but ignores both while IsShellUIWidgetActive reports a child in use.
 * Opening needs the canOpen predicate to return true and fires the opened callback. Every close
 * goes through CloseInGameMenuPanel, which fires the closed callback.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class InGameMenuPanelController : PanelController
{
	private GenericSelectionPanel m_inGameMenuPanel;
	private Func<bool> m_canOpenInGameMenuPanel;
	private UnityAction m_onInGameMenuPanelOpened;
	private UnityAction m_onInGameMenuPanelClosed;

	public InGameMenuPanelController( GenericSelectionPanel inGameMenuPanel, Func<bool> canOpenInGameMenuPanel, UnityAction onInGameMenuPanelOpened, UnityAction onInGameMenuPanelClosed )
		: base( inGameMenuPanel )
	{
		Roost.Debug.Assert( inGameMenuPanel != null );
		Roost.Debug.Assert( canOpenInGameMenuPanel != null );
		Roost.Debug.Assert( onInGameMenuPanelOpened != null );
		Roost.Debug.Assert( onInGameMenuPanelClosed != null );

		this.m_inGameMenuPanel = inGameMenuPanel;
		// The menu starts closed. Only Menu input in UpdateController shows it.
		this.m_inGameMenuPanel.Hide();
		this.m_canOpenInGameMenuPanel = canOpenInGameMenuPanel;
		this.m_onInGameMenuPanelOpened = onInGameMenuPanelOpened;
		this.m_onInGameMenuPanelClosed = onInGameMenuPanelClosed;
	}

	public override void Initialize()
	{
		base.Initialize();

		m_inGameMenuPanel.TitlePrefaceLabel.text = "菜单";
		LevelDefinition currentLevelDefinition = ApplicationManager.Instance.GetCurrentLevelDefinition();
		// The title is left empty when no current level definition is found.
		m_inGameMenuPanel.TitleLabel.text = ( currentLevelDefinition != null ) ? currentLevelDefinition.PrettySceneName.ToUpper() : string.Empty;
		// There is no back button, so the menu is closed through the resume item or input instead.
		m_inGameMenuPanel.BackButton.gameObject.SetActive( false );

		// Resume game
		GenericSelectionItem resumeGameSelectionItem = m_inGameMenuPanel.AllocateGenericSelectionItem();
		Roost.Debug.Assert( resumeGameSelectionItem != null );
		// Resume reuses CloseInGameMenuPanel, so the closed callback fires just as it does for
		// input-driven closing.
		resumeGameSelectionItem.Button.onClick.AddListener( CloseInGameMenuPanel );
		resumeGameSelectionItem.Label.text = "继续游戏";

		// Settings
		GenericSelectionItem settingSelectionItem = m_inGameMenuPanel.AllocateGenericSelectionItem();
		Roost.Debug.Assert( settingSelectionItem != null );
		settingSelectionItem.Label.text = "设置";

		SubPanelWidgetController<string> settingsSubPanelWidgetController =
            new SubPanelWidgetController<string>( settingSelectionItem.Button, m_inGameMenuPanel, null, ( UnityAction onBack, UnityAction<string> onChoice ) =>
        {
            SettingsPanel settingsPanel = UIManager.Instance.CreatePanel<SettingsPanel>( UIManager.Instance.PanelPrefabs.SettingsPanel );
			return new SettingsController( settingsPanel, onBack );
		} );

		AddShellUIWidget( settingsSubPanelWidgetController );

        // Help
        GenericSelectionItem helpSelectionItem = m_inGameMenuPanel.AllocateGenericSelectionItem();
        Roost.Debug.Assert( helpSelectionItem != null );
        helpSelectionItem.Label.text = "帮助";

        SubPanelWidgetController<string> helpSubPanelWidgetController =
            new SubPanelWidgetController<string>( helpSelectionItem.Button, m_inGameMenuPanel, null, ( UnityAction onBack, UnityAction<string> onChoice ) =>
        {
            Panel helpPanel = UIManager.Instance.CreatePanel<Panel>( UIManager.Instance.PanelPrefabs.HelpPanel );
            return new HelpMenuController( helpPanel, onBack );
        } );

        AddShellUIWidget( helpSubPanelWidgetController );

		// Quit
		GenericSelectionItem quitSelectionItem = m_inGameMenuPanel.AllocateGenericSelectionItem();
		Roost.Debug.Assert( quitSelectionItem != null );
		quitSelectionItem.Label.text = "退出游戏";
	
		YesNoWidgetController.Data yesNoWidgetData = new YesNoWidgetController.Data
		{
			Mode = YesNoWidgetController.Data.WidgetMode.Binary,
			TitleLabel = "确定吗？",
			DescriptionLabel = "确定退出游戏吗？",
			PrimaryChoiceLabel = "YES",
			SecondaryChoiceLabel = "NO",
			OnPrimaryChoice = () =>
			{
				// Confirming aborts the current state without a reload.
				ApplicationManager.Instance.AbortStateAndRecover( shouldReload: false, showFiestaOverlay: true );
			}
		};

		YesNoWidgetController quitYesNoWidgetController = new YesNoWidgetController( quitSelectionItem.Button, m_inGameMenuPanel, yesNoWidgetData );
		AddShellUIWidget( quitYesNoWidgetController );
		quitSelectionItem.Button.SetDescription( "离开游戏并返回主菜单。" );

		// Disable quit button on demo builds
		if( GlobalSettings.IsDemoBuild )
		{
			// The quit item is still allocated and wired on demo builds; only its GameObject is
			// deactivated.
			quitSelectionItem.gameObject.SetActive( false );
		}
	}

	protected override void UpdateController()
	{
		base.UpdateController();

		if( !IsShellUIWidgetActive() )
		{
			if( ApplicationManager.Instance.PlayerInput.Menu.WasPressed )
			{
				// When the panel is hidden and the predicate returns false, the else-if also
				// fails, so the press is ignored.
				if( !m_inGameMenuPanel.IsVisible && m_canOpenInGameMenuPanel() )
				{
					m_onInGameMenuPanelOpened();
					m_inGameMenuPanel.Show();
				}
				else if( m_inGameMenuPanel.IsVisible )
				{
					CloseInGameMenuPanel();
				}
			}
			else if( ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed && m_inGameMenuPanel.IsVisible )
			{
				CloseInGameMenuPanel();
			}
		}
	}

	private void CloseInGameMenuPanel()
	{
		// The panel is hidden before the callback runs, so the callback already sees it closed.
		m_inGameMenuPanel.Hide();
		m_onInGameMenuPanelClosed();
	}
}
