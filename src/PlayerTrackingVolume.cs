/*
 * Tracks which player characters are inside this object's trigger collider. It lets callers ask
 * whether one player, or every player who has a character, is inside. OnTriggerEnter and
 * OnTriggerExit keep a set up to date. Each query first purges destroyed or data-less characters
 * so that stale entries don't count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PlayerTrackingVolume : MonoBehaviour
{
    private HashSet<PlayerCharacter> m_playersContainedInVolume = new HashSet<PlayerCharacter>();

    public bool IsPlayerInsideVolume(PlayerCharacter playerCharacter)
    {
        Roost.Debug.Assert(m_playersContainedInVolume != null);

        CleanUpPlayersContainedInVolume();

        // Cleanup runs before this check, so the set is purged even when null is passed.
        if (playerCharacter == null)
        {
            return false;
        }
        return m_playersContainedInVolume.Contains(playerCharacter);
    }

    public bool AreAllPlayersInsideVolume()
    {
        Roost.Debug.Assert(m_playersContainedInVolume != null);

        CleanUpPlayersContainedInVolume();

        // Only valid players who currently have a character are counted. With no such players and
        // an empty set, 0 equals 0 and the result is true.
        return m_playersContainedInVolume.Count == ApplicationManager.Instance.Data.ValidPlayers.Count((PlayerData validPlayer) =>
        {
            return validPlayer.GetPlayerCharacter() != null;
        });
    }

    private void OnTriggerEnter(Collider other)
    {
        Roost.Debug.Assert(other != null);
        Roost.Debug.Assert(other.gameObject != null);

        // Only a PlayerCharacter on the collider's own GameObject is counted; colliders on its
        // child objects are ignored.
        PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();
        if (playerCharacter != null)
        {
            m_playersContainedInVolume.Add(playerCharacter);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Roost.Debug.Assert(other != null);
        Roost.Debug.Assert(other.gameObject != null);

        PlayerCharacter playerCharacter = other.GetComponent<PlayerCharacter>();
        if (playerCharacter != null)
        {
            if (m_playersContainedInVolume.Contains(playerCharacter))
            {
                m_playersContainedInVolume.Remove(playerCharacter);
            }
        }
    }

    private void CleanUpPlayersContainedInVolume()
    {
        m_playersContainedInVolume.RemoveWhere(
            (PlayerCharacter playerCharacter) =>
            playerCharacter == null || playerCharacter.Data == null);
    }
}
