using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// This trigger will be activated only when ALL players have entered the trigger volume.
/// </summary>
[RequireComponent(typeof(Collider))]
public class AllPlayerTrigger : Trigger
{
    /// <summary>
    /// A player who leaves is never removed from the set, so entries count for the rest of the
    /// trigger's life.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        var character = other.gameObject.GetComponent<PlayerCharacter>();
        if (character != null && !Activated)
        {
            m_players.Add(character);

            // Slots that are not valid players are skipped, so only connected players have to be
            // inside.
            bool allPlayersInTrigger = GameManager.Instance.GameData.Players.All(
                player => !player.ValidPlayer || m_players.Contains(player.GetPlayerCharacter()));

            if (allPlayersInTrigger)
            {
                ActivateTrigger(null);
            }
        }
    }

    HashSet<PlayerCharacter> m_players = new HashSet<PlayerCharacter>();
}
