/*
 * Holds the in-game HUD's scene references as Inspector-assigned fields grouped by header, with no
 * logic of its own; other code reads and drives them. MicroprogressionController, for instance,
 * shows NewSkillsAvailable, writes the experience label and bar, hides ExperienceWidget at the
 * maximum level, and hides this whole panel through SetVisibility while the progression overlay is
 * open.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDPanel : Panel
{
	[Header( "Player" )]
	public LobbyPlayerEntry PlayerWidget;

	[Header( "Special Bars" )]
	public UIBar SpecialBarMain;

	[Header( "Shield" )]
	public UIBar[] PlayerShieldbars = new UIBar[0];

	/// <summary>
	/// Defaults to an empty array rather than null, so a loop over it does nothing until bars are
	/// assigned; NonCutsceneWidgets works the same way.
	/// </summary>
	public UIBar[] SpecialBars = new UIBar[0];

	[Header( "Ability" )]
	public GameObject Ability;
	public Text AbilityLabel;
	public GameObject AbilityLabelController;
	public GameObject AbilityLabelKeyboard;

	[Header( "Hitchain" )]
	public GameObject Hitchain;
	public UIBar HitchainBar;
	public Text HitchainLabel;

	[Header( "Payload" )]
	public GameObject PayloadWidgets;
	public Scrollbar PayloadBar;
	public Text PayloadLabel;

	[Header( "Timer" )]
	public GameObject TimerWidgets;
	public Text TimerLabel;

	[Header( "Objective" )]
	public GameObject ObjectiveWidget;
	public Text ObjectiveInfo;
	public Text WaveInfo;
	public Text EnemyCountInfo;
	public GameObject ObjectiveBarWidgets;
	public UIBar ObjectiveBar;
	public Text ObjectiveBarLabel;

	[Header( "Experience" )]
	public GameObject ExperienceWidget;
	public UIBar ExperienceBar;
	public Text ExperienceLabel;
	/// <summary>
	/// Active while the player has skill points to spend, even with the overlay closed, and
	/// switched off once the progression overlay is opened.
	/// </summary>
	public GameObject NewSkillsAvailable;

	[Header( "Messages" )]
	public Transform[] AwardTransforms = new Transform[3];
	public Transform TitleMessageTransform;
	public Transform CharacterMessageTransform;
	public Transform TopAlertMessageTransform;
	public Transform BottomAlertMessageTransform;
	public Transform POITransform;
	public Transform SubtitleMessageTransform;

	[Header( "Low-health/Dying" )]
	public Image DamagedVignette;
	public Image LowHealthVignette;
	public GameObject KOdMessaage;
	public Text RespawnCountdown;

	[Header( "MiniMap" )]
	public Minimap Minimap;

	[Header( "Revive" )]
	public GameObject ReviveWidget;
	public UIBar ReviveBar;
	public Text ReviveLabel;

	public GameObject[] NonCutsceneWidgets = new GameObject[0];

	[Header( "Chat" )]
	public ShellUIChatBox ChatBox;

	public LobbyPlayerEntry[] TeammateWidgets = new LobbyPlayerEntry[3];

	[Header( "Cutscenes" )]
	public CanvasGroup CutsceneBlackBackground;
}
