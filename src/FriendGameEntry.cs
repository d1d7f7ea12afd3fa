/*
 * Row for an online user's game, whose Initialize wires the button so a click passes that user's
 * data to the given callback.
 */
using Roost;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FriendGameEntry : MonoBehaviour
{
	public ShellUIButton ShellUIButton;
	public Text PlayerName;
	public Text PlayerCount;
	public Text Status;

	public void Initialize(OnlineUserData data, UnityAction<OnlineUserData> onClick)
	{
		ShellUIButton.onClick.AddListener
		(
			() =>
			{
				onClick(data);
			}
		);
	}
}
