/*
 * Teleports each valid player who has a character to a slot in a list of target transforms, with
 * an optional camera fade, then completes.
 */
using UnityEngine;

public class TeleportPlayersAction : TriggeredAction
{
    [SerializeField]
    private bool m_doCameraFade;

    [SerializeField]
    private Transform[] m_teleportTransforms = new Transform[GameData.maxPlayers];

    protected override void OnActivated()
    {
        int teleportIndex = 0;
        foreach (PlayerData playerData in GameManager.Instance.GameData.ValidPlayers)
        {
            PlayerCharacter playerCharacter = playerData.GetPlayerCharacter();
            if (playerCharacter != null && 
                teleportIndex >= 0 &&
                teleportIndex < m_teleportTransforms.Length &&
                m_teleportTransforms[teleportIndex] != null)
            {
                playerCharacter.Teleport(m_teleportTransforms[teleportIndex], m_doCameraFade);
                // The index moves only after a teleport and stops at the last slot, so extra
                // players share it. With 2 slots and 4 players, the slots used are 0, 1, 1 and 1.
                teleportIndex = Mathf.Clamp(teleportIndex + 1, 0, m_teleportTransforms.Length - 1);
            }
        }

        Complete();
    }
}
