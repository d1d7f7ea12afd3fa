/*
 * Gathers references to UI panels, widgets, message text elements and the upgrade node type into
 * one asset created from the editor, so other code can reach them through named fields instead of
 * searching the scene.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class PanelDatabase : ScriptableObject
{
	public RTXStartPanel RTXStartPanel;
	public RTXEndPanel RTXEndPanel;
	public HUDPanel HUDPanel;
	public Scoreboard Scoreboard;
	public LoadingScreen LoadingScreen;
	public MainMenuPanel MainMenuScreen;
	public HostMigrationPanel HostMigrationScreen;
	public ReturnToShellPanel ReturnToShellScreen;
	public GenericSelectionPanel GenericSelectionPanel;
	public PrestigeDetailsBox PrestigeDetailsBox;
	public PrestigeAwardPanel PrestigeAwardPanel;
	public SettingsPanel SettingsPanel;
	/// <summary>
	/// This field uses the base Panel type, so it gets only the shared show, hide and selection
	/// handling.
	/// </summary>
	public Panel HelpPanel;
	public YesNoPrompt YesNoPrompt;
	public MicroprogressionOverlay MicroprogressionOverlay;
	/// <summary>
	/// This is the node type whose Initialize takes a CharacterUpgrade and a selection callback.
	/// </summary>
	public MicroprogressionNode MicroprogressionNode;
	public Text MicroprogressionHeader;
	public TitleMessage TitleMessage;
	public CharacterMessage CharacterMessage;
    public Text AlertMessage;
	public POI POI;
	public Text AwardMessage;
	public Text SubtitleMessage;
	public POITarget ReticulePOITarget;
	
	public ShellUIChatBox Chat;
	public TeamRosterWidget TeamRoster;
	public TeamRosterWidget CharacterSelectionTeamRoster;
	public CharacterSelectionWidget CharacterSelection;
	public ChapterInfoWidget ChapterInfo;
	public GameListWidget GameList;	
	public CreditsWidget Credits;	
}
