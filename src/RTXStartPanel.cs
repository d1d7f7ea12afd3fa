/*
 * Panel holding separate message objects for play, connecting, connected, error, waiting and skip
 * states, plus countdown and player-count texts.
 */
using UnityEngine;
using UnityEngine.UI;


public class RTXStartPanel : Panel
{
	public GameObject	PlayMessage;
	public GameObject	ConnectingMessage;
	public GameObject	ConnectedMessage;
	public GameObject	ErrorMessage;
	public GameObject	WaitingForOthersMessage;
	public GameObject	SkipMessage;

	public Text			Countdown;
	public Text			PlayerCount;
}
