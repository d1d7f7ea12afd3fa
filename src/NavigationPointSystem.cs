/*
 * Guides each player through an ordered chain of navigation points and shows each player only the
 * next point they must reach. Activate starts a coroutine that registers every point with a reach
 * callback. Each frame, that coroutine then adds newly spawned players at point 0 and drops
 * players whose character is gone. OnNavigationPointReached advances a player's progress and
 * updates which point that player sees. When every player with a character has passed the last
 * point, Deactivate clears the progress and hides all points.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NavigationPointSystem : MonoBehaviour
{
    [SerializeField]
    private NavigationPoint[] m_navigationPoints = new NavigationPoint[0];

    /// <summary>
    /// Maps a player index to the array position of the next point that player must reach. A value
    /// equal to m_navigationPoints.Length means that player has finished.
    /// </summary>
    private Dictionary<int, int> m_playerProgress = new Dictionary<int, int>();

    public bool Active { get; private set; }

    private void Awake()
    {
        Active = false;
    }

    public void Activate()
    {
        Roost.Debug.Assert(!Active);

        // StartCoroutine runs RunNavigationSystem right away up to its first yield, so Active is
        // already true when the following assert runs.
        StartCoroutine(RunNavigationSystem());

        Roost.Debug.Assert(Active);
    }

    private IEnumerator RunNavigationSystem()
    {
        Active = true;

        for (int i = 0; i < m_navigationPoints.Length; ++i)
        {
            Roost.Debug.Assert(m_navigationPoints[i] != null);
            // Gives each point its array position together with the reach callback;
            // OnNavigationPointReached treats its index argument as that position.
            m_navigationPoints[i].Initialize(i, OnNavigationPointReached);
        }

        // Progress is rebuilt every frame, so players who join late start at point 0. A player
        // whose character returns after leaving also starts again at point 0.
        while (IsCompleteForAllPlayers() == false)
        {
            foreach (PlayerData playerData in GameManager.Instance.GameData.Players)
            {
                if (playerData.GetPlayerCharacter() == null)
                {
                    // clean up player data if player left game
                    if (m_playerProgress.ContainsKey(playerData.PlayerIndex))
                    {
                        m_playerProgress.Remove(playerData.PlayerIndex);
                    }
                } // if
                else if (m_playerProgress.ContainsKey(playerData.PlayerIndex) == false &&
                    playerData.GetPlayerCharacter() != null)
                {
                    Roost.Debug.Assert(m_navigationPoints.Length > 0);
                    m_playerProgress[playerData.PlayerIndex] = 0;
                    // initial state
                    if (m_navigationPoints.Length > 0)
                    {
                        m_navigationPoints[0].SetPlayerVisibility(playerData, true);
                    }
                } // if
            } // foreach

            yield return new WaitForEndOfFrame();
        } // while

        Deactivate();
    }

    public void Deactivate()
    {
        Active = false;
        m_playerProgress.Clear();
        foreach (NavigationPoint point in m_navigationPoints)
        {
            point.SetAllPlayerVisibility(false);
        }

        // This also stops RunNavigationSystem when Deactivate is called from outside the loop.
        // Calling it again would need a fresh Activate.
        StopAllCoroutines();
    }

    private bool IsCompleteForAllPlayers()
    {
        // Both the player count and every player's progress must match. With 3 points, a player
        // who reaches point 2 has progress 3 and is done. With a player count of zero, an empty
        // map passes both tests.
        return m_playerProgress.Count == GameManager.Instance.GameData.PlayerCharacterCount &&
            m_playerProgress.Values.All((int i) => { return i == m_navigationPoints.Length; });
    }

    private void OnNavigationPointReached(PlayerData playerData, int index)
    {
        Roost.Debug.Assert(playerData != null);

        if (Active == false)
        {
            return;
        }

        Roost.Debug.Assert(Active);

        if (m_playerProgress.ContainsKey(playerData.PlayerIndex) == false)
        {
            return;
        }

        // Reaching a point already passed is ignored. Reaching a later point skips ahead: with
        // progress 1, reaching point 2 sets progress to 3.
        if (m_playerProgress[playerData.PlayerIndex] > index)
        {
            return;
        }

        m_playerProgress[playerData.PlayerIndex] = index + 1;

        for (int i = 0; i < m_navigationPoints.Length; ++i)
        {
            // Only the point at the player's new progress stays visible. Once progress equals
            // Length, no point is shown to that player.
            m_navigationPoints[i].SetPlayerVisibility(playerData, (m_playerProgress[playerData.PlayerIndex] == i));
        }
    }
}
