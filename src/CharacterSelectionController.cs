/*
 * Builds the character picker on a generic selection panel. It adds a roster of the other players
 * and a grid of character entries, binding one entry to each playable definition in the database's
 * order. Each entry shows the definition's name, portrait and a display level taken from the local
 * profile. An entry grows while it is selected, and clicking it passes the definition's ID to the
 * choice callback. The panel's own back button is hidden, so UpdateController runs the back
 * callback from the menu-close input instead.
 */
using Roost;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = Roost.Debug;

public class CharacterSelectionController : PanelController
{
    GenericSelectionPanel m_selectionPanel;
    /// <summary>
    /// Receives the chosen definition ID; may be null, in which case clicks do nothing.
    /// </summary>
    UnityAction<string> m_onChoice;
    /// <summary>
    /// Invoked from UpdateController when the menu-close input is seen; may be null.
    /// </summary>
    UnityAction m_onBack;

    public CharacterSelectionController( GenericSelectionPanel selectionPanel, UnityAction onBack, UnityAction<string> onChoice ) : base( selectionPanel )
    {
        m_selectionPanel = selectionPanel;
        m_onBack = onBack;
        m_onChoice = onChoice;
    }

    public override void Initialize()
    {
        base.Initialize();

        PlayerData localPlayerData = ApplicationManager.Instance.Data.GetLocalPlayerData();
        Debug.Assert( localPlayerData != null );

        m_selectionPanel.TitlePrefaceLabel.text = "选择 A";
        m_selectionPanel.TitleLabel.text = "角色";
        m_selectionPanel.DescriptionBar.SetActive( false );
        m_selectionPanel.BackButton.gameObject.SetActive( false );

        TeamRosterWidget teamRosterWidget = UIManager.Instance.CreateWidget<TeamRosterWidget>( UIManager.Instance.PanelPrefabs.CharacterSelectionTeamRoster, m_selectionPanel.transform );
        Debug.Assert( teamRosterWidget != null );

        // The local player is left out of the roster. The second argument, true, sits in the slot
        // that ScoreboardController passes as hideEmptySlots.
        bool hideLocalPlayer = true;
        bool hideUntilPlayerInGame = false;
        AddShellUIWidget( new TeamRosterWidgetController( teamRosterWidget.PlayerEntries, true, hideLocalPlayer, hideUntilPlayerInGame ) );

        CharacterSelectionWidget characterSelectionWidget = UIManager.Instance.CreateWidget<CharacterSelectionWidget>( UIManager.Instance.PanelPrefabs.CharacterSelection, m_selectionPanel.transform );
        Debug.Assert( characterSelectionWidget != null );

        PlayableCharacterDefinition[] playableDefinitions = GameManager.Instance.GameplayDatabase.PlayableCharacters.GetOrderedPlayableCharacterDefinitions();
        for ( int i = 0; i < playableDefinitions.Length; ++i )
        {
            PlayableCharacterDefinition definition = playableDefinitions[i];
            Debug.Assert( definition != null );

            // Entries are matched to definitions by index, so the widget must provide at least as
            // many entries as there are playable definitions; any extra entries are left unbound.
            CharacterSelectionEntry entry = characterSelectionWidget.CharacterEntries[i];
            Debug.Assert( entry != null );
            Debug.Assert( entry.Button != null );
            Debug.Assert( entry.Info != null );
            Debug.Assert( entry.Info.CharacterImage != null );
            Debug.Assert( entry.Info.CharacterLevelLabel != null );
            Debug.Assert( entry.Info.SessionPlayerNameText != null );

            entry.Info.SessionPlayerNameText.text = definition.Name.ToUpper();
            entry.Info.CharacterImage.sprite = definition.CharacterSelectionNonHighlightImage;

            // Only the highlighted state uses the highlight image; the disabled and pressed states
            // fall back to the plain portrait.
            SpriteState highlightSpriteState = new SpriteState();
            highlightSpriteState.highlightedSprite = definition.CharacterSelectionHighlightImage;
            highlightSpriteState.disabledSprite = definition.CharacterSelectionNonHighlightImage;
            highlightSpriteState.pressedSprite = definition.CharacterSelectionNonHighlightImage;
            entry.Button.spriteState = highlightSpriteState;

            PlayerProfile.CharacterData characterData = ApplicationManager.Instance.Profile.GetCharacterData( definition.ID );
            // The label is derived from saved profile experience through the default progression
            // curve, so it shows stored progress rather than the current session.
            entry.Info.CharacterLevelLabel.text = ApplicationManager.Instance.GameplayDatabase.DefaultProgressionCurve.GetDisplayLevel( characterData.Experience );

            // Selecting scales the button by the widget's SelectedScale and deselecting restores
            // unit scale, so the focused entry appears enlarged as focus moves.
            entry.Button.event_OnButtonSelected += ( ShellUIButton button ) =>
            {
                button.transform.localScale = Vector3.one * characterSelectionWidget.SelectedScale;
            };

            entry.Button.event_OnButtonDeselected += ( ShellUIButton button ) =>
            {
                button.transform.localScale = Vector3.one;
            };

            // definition is declared inside the loop body, so each click handler captures its own
            // definition and reports that entry's ID.
            entry.Button.onClick.AddListener( () =>
            {
                if ( m_onChoice != null )
                {
                    m_onChoice( definition.ID );
                }
            } );

            // Focus starts on the current character, or on the first entry when none is chosen
            // yet (a null or empty ID).
            if ( localPlayerData.CharacterDefinitionID == definition.ID || ( string.IsNullOrEmpty( localPlayerData.CharacterDefinitionID ) && i == 0) )
            {
                // If the stored ID is non-empty but matches no definition, no entry is assigned
                // here and FirstSelected keeps whatever the panel already had.
                m_selectionPanel.FirstSelected = entry.Button;
            }
        }
    }

    protected override void UpdateController()
    {
        base.UpdateController();

        // Checked on every controller update; on each update where MenuClose reads true and a back
        // callback exists, the callback runs.
        if ( (bool)( ApplicationManager.Instance.PlayerInput.MenuClose ) && m_onBack != null )
        {
            m_onBack();
        }
    }
}
