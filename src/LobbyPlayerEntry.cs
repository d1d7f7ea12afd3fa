/*
 * Lobby row of inspector-wired UI references for one session player: name, server status,
 * character image and level, chat bubble, prestige badge and current-player highlight.
 */
using UnityEngine;
using UnityEngine.UI;

	public class LobbyPlayerEntry : MonoBehaviour
	{
		[Header("Session Player Info")]
		public Text SessionPlayerNameText;
		public Image ServerStatusImage;

		[Header("Character")]
		public Image CharacterImage;
		public Text CharacterLevelLabel;
		public GameObject ChatBubble;

		[Header("Prestige")]
		public GameObject PrestigeLevelWidget;
		public Image PrestigeLevelImage;

		public GameObject CurrentPlayerHighlight;
	}
