/*
 * Server-side trigger that queues its character messages with the game manager and completes only
 * once they have played, or once the first one has left the queue without playing.
 */
using Roost;
using System.Collections;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

#pragma warning disable 0649

public class CharacterMessageAction : TriggeredAction {
	// Private:

	[SerializeField] private bool m_interrupt;
	[SerializeField] private CharacterMessageDefinition[] m_messages = new CharacterMessageDefinition[0];
	private bool m_playing;

	protected bool IsPlaying {
		get { return m_playing; }
	}

	protected override void OnActivated() {
		Debug.Assert(ConnectionManager.Instance.IsServer);

		Debug.Assert(m_messages.Length > 0);
		foreach (CharacterMessageDefinition message in m_messages) {
			if (message != null) {
				// Only the first message may interrupt what is already playing, so the rest queue
				// behind it in order.
				GameManager.Instance.ShowCharacterMessage(message, m_interrupt && message == m_messages.First());
			}
		}

		if (m_messages.Length > 0) {
			StartCoroutine(WaitToComplete());
		} else {
			// With no messages there is nothing to wait on, so the action completes at once.
			Complete();
		}
	}

	/// <summary>
	/// Polls once per frame. If the first message drops out of the queue before playing, it
	/// completes at once. Otherwise it waits while any of this action's messages is the one
	/// playing.
	/// </summary>
	protected IEnumerator WaitToComplete() {
		Debug.Assert(m_messages.Length > 0);
		while (GameManager.Instance.State.CurrentlyPlayingCharacterMessage != m_messages.First()) {
			if (!GameManager.Instance.State.CharacterMessageQueueContains(m_messages.First())) {
				Complete();
				yield break;
			}
			yield return new WaitForEndOfFrame();
		}

		m_playing = true;
		while (GameManager.Instance.State.CurrentlyPlayingCharacterMessage != null && m_messages.Contains(GameManager.Instance.State.CurrentlyPlayingCharacterMessage)) {
			yield return new WaitForEndOfFrame();
		}

		m_playing = false;

		Complete();
	}
}
