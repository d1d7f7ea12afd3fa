/*
 * Shows a randomly chosen character message and completes only when that message has finished
 * playing or has dropped out of the queue. When m_useActivator is set, the activating player's
 * character definition is passed to the random pick and that player is the target. Otherwise, a
 * message tied to a playable character is sent to a random player using that character.
 * WaitToComplete polls the game state each frame, setting IsPlaying while the message is on
 * screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomCharacterMessageAction : TriggeredAction
{
    [SerializeField]
    private RandomCharacterMessage m_randomCharacterMessage;

    [SerializeField]
    private bool m_interrupt;

    [SerializeField]
    private bool m_useActivator;

    /// <summary>
    /// True only between the frame the message starts playing and the frame it stops.
    /// </summary>
    private bool m_playing;

    protected bool IsPlaying
    {
        get { return m_playing; }
    }

	protected override void OnActivated()
	{
        if (m_randomCharacterMessage == null)
        {
            Debug.LogError("No RandomCharacterMessage object hooked up to action.");
            Complete();
            return;
        }

        PlayableCharacterDefinition playableCharacterDefinition = null;
        // -1 is passed on when no target player is found.
        int photonPlayerId = -1;
        if (Activator != null && m_useActivator)
        {
            playableCharacterDefinition = Activator.PlayableCharacterDefinition;
            photonPlayerId = Activator.Data.PhotonPlayerID;
        }

        CharacterMessageDefinition characterMessage =
            RandomCharacterMessage.GetRandomCharacterMessage(m_randomCharacterMessage, playableCharacterDefinition);

        if(characterMessage != null)
        {
            // determine player to play character message on depending on tags in message
            if((playableCharacterDefinition == null) && (characterMessage.PlayableCharacter != null))
            {
                // Collects valid players whose current character uses the message's character
                // definition; players without a character are skipped.
                List<PlayerData> playerClones = GameManager.Instance.GameData.ValidPlayers.Where((PlayerData playerData) =>
                {
                    PlayerCharacter playerCharacter = playerData.GetPlayerCharacter();
                    if(playerCharacter == null)
                    {
                        return false;
                    }
                    return playerCharacter.PlayableCharacterDefinition == characterMessage.PlayableCharacter;
                }).ToList<PlayerData>();

                if (playerClones.Count > 0)
                {
                    // pick one at random if multiple clones
                    photonPlayerId = playerClones[UnityEngine.Random.Range(0, playerClones.Count)].PhotonPlayerID;
                }
            }

            GameManager.Instance.ShowCharacterMessage(characterMessage, m_interrupt, photonPlayerId);

            // The action stays active until WaitToComplete calls Complete.
            StartCoroutine(WaitToComplete(characterMessage));
        }
        else
        {
            Complete();
        }
    }

    private IEnumerator WaitToComplete(CharacterMessageDefinition message)
    {
        Roost.Debug.Assert(message != null);

        // wait for message to start playing
        while(GameManager.Instance.State.CurrentlyPlayingCharacterMessage != message)
        {
            // Checked only while the message isn't yet playing. A message that is neither playing
            // nor queued will never start, so the action completes without setting IsPlaying.
            if(GameManager.Instance.State.CharacterMessageQueueContains(message) == false)
            {
                // wasn't placed in the queue -- preempted
                Complete();
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }

        m_playing = true;

        // wait for it to end
        while (GameManager.Instance.State.CurrentlyPlayingCharacterMessage != null &&
            GameManager.Instance.State.CurrentlyPlayingCharacterMessage == message)
        {
            yield return new WaitForEndOfFrame();
        }

        m_playing = false;

        Complete();
    }
}
