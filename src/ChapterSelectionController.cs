/*
 * Builds a chapter list from a campaign's levels on a shared selection panel and reports the
 * picked level through a callback. Initialize creates an info widget and one selection item per
 * level the profile has unlocked, or per level when GlobalSettings.UnlockAllChapters is set. Each
 * item shows its level's loading image in the widget when selected and passes the level to the
 * choice callback when clicked. UpdateController shows the widget only while focus is on one of
 * the panel's selection items, and calls the back callback on menu-close input.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ChapterSelectionController : PanelController
{
	private readonly CampaignDefinition m_campaignDefinition;
	private readonly GenericSelectionPanel m_selectionPanel;
	private UnityAction<LevelDefinition> m_onChoice;
	private UnityAction m_onBack;

	private ChapterInfoWidget m_chapterInfoWidget;

	// Constructors

	public ChapterSelectionController( CampaignDefinition campaignDefinition, GenericSelectionPanel selectionPanel, UnityAction onBack, UnityAction<LevelDefinition> onChoice )
		: base( selectionPanel )
	{
		this.m_campaignDefinition = campaignDefinition;
		this.m_selectionPanel = selectionPanel;
		this.m_onBack = onBack;
		this.m_onChoice = onChoice;
	}

	// Public Functions

	public override void Initialize()
	{
		base.Initialize();

		if( m_campaignDefinition == null )
		{
			// Without a campaign no info widget is created, and UpdateController leaves it out.
			return;
		}

		// Create chapter info
		m_chapterInfoWidget = UIManager.Instance.CreateWidget<ChapterInfoWidget>( UIManager.Instance.PanelPrefabs.ChapterInfo, m_selectionPanel.transform );
		Roost.Debug.Assert( m_chapterInfoWidget != null );
		m_chapterInfoWidget.ChapterName.gameObject.SetActive( false );
		m_selectionPanel.TitlePrefaceLabel.text = "选择 A";
		m_selectionPanel.TitleLabel.text = "章节";

		// Create chapter selections
		for( int levelIndex = 0; levelIndex < m_campaignDefinition.Levels.Length; ++levelIndex )
		{
			LevelDefinition levelDefinition = m_campaignDefinition.Levels[levelIndex];

			// A skipped level leaves no gap, so the item order follows only the levels that are
			// shown.
			if( !ApplicationManager.Instance.Profile.IsLevelUnlockedForPlayer( m_campaignDefinition, levelDefinition ) && !GlobalSettings.UnlockAllChapters )
			{
				continue;
			}

			GenericSelectionItem genericSelectionItem = m_selectionPanel.AllocateGenericSelectionItem();

			// When the panel has no item to hand out the loop ends, so any later unlocked levels
			// get no entry.
			if( genericSelectionItem == null )
			{
				break;
			}

			Roost.Debug.Assert( genericSelectionItem.Button != null );
			Roost.Debug.Assert( genericSelectionItem.Label != null );

			genericSelectionItem.Label.text = string.Format( "{0}: {1}", levelDefinition.Chapter, levelDefinition.PrettySceneName );
			// levelDefinition is declared inside the loop body, so each lambda captures its own
			// level rather than the last one.
			genericSelectionItem.Button.event_OnButtonSelected += shellUIButton =>
			{
				// The widget exists here because Initialize returns before this loop when there is
				// no campaign.
				m_chapterInfoWidget.ChapterPreview.sprite = levelDefinition.LoadingImage;
			};
			genericSelectionItem.Button.onClick.AddListener( () =>
			{
				if( m_onChoice != null )
				{
					m_onChoice( levelDefinition );
				}
			} );
			genericSelectionItem.Button.SetDescription( levelDefinition.Description );
		}

		m_selectionPanel.BackButton.onClick.AddListener( m_onBack );
	}

	protected override void UpdateController()
	{
		base.UpdateController();

		bool focusItemIsSelectionItem = false;

		if( EventSystem.current.currentSelectedGameObject != null )
		{
			ShellUIButton focusedButton = EventSystem.current.currentSelectedGameObject.GetComponent<ShellUIButton>();
			// Any checks every item in SelectionItems, so focus on the back button or any other
			// object counts as false and hides the info widget.
			focusItemIsSelectionItem = m_selectionPanel.SelectionItems.Any( selectionItem => selectionItem.Button == focusedButton );
		}

		if( m_chapterInfoWidget != null )
		{
			m_chapterInfoWidget.gameObject.SetActive( focusItemIsSelectionItem );
		}

		if( ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed && m_onBack != null )
		{
			m_onBack();
		}
	}
}
