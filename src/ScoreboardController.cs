/*
 * Drives the scoreboard overlay. It adds a team roster that hides empty slots and players not yet
 * in game, and in offline mode it hides the teamwork and assists columns. Each update it finds,
 * for each stat, the players tied for the best value. It then fills one entry per player in list
 * order and highlights the local player's row. Best values are drawn in the overlay's special
 * font, size and colour when the list has more than one player. CleanUp destroys the overlay's
 * GameObject.
 */
using Roost;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Debug = Roost.Debug;

public class ScoreboardController : PanelController
{
    readonly Scoreboard m_scoreboardOverlay;

    public ScoreboardController( Scoreboard scoreboardOverlay ) : base( scoreboardOverlay )
    {
        m_scoreboardOverlay = scoreboardOverlay;
    }

    public override void Initialize()
    {
        base.Initialize();

        bool hideEmptySlots = true;
        bool hideLocalPlayer = false;
        bool hideUntilPlayerInGame = true;
        AddShellUIWidget( new TeamRosterWidgetController( m_scoreboardOverlay.PlayerEntries, hideEmptySlots, hideLocalPlayer, hideUntilPlayerInGame ) );

        // In offline mode the teamwork and assists labels are hidden on the header and on every
        // entry; null entries are skipped.
        if ( PhotonNetwork.offlineMode )
        {
            Action<ScoreboardEntry> hideTeamworkAction = (ScoreboardEntry scoreboardEntry) =>
            {
                if ( scoreboardEntry != null )
                {
                    scoreboardEntry.Teamwork.gameObject.SetActive( false );
                    scoreboardEntry.Assists.gameObject.SetActive( false );
                }
            };

            hideTeamworkAction( m_scoreboardOverlay.Header );
            foreach ( var entry in m_scoreboardOverlay.ScoreboardEntries )
            {
                hideTeamworkAction( entry );
            }
        }
    }

    protected override void UpdateController()
    {
        base.UpdateController();

        GameData gameData = ApplicationManager.Instance.Data;
        if ( gameData == null )
        {
            return;
        }

        // Copied once so the best-stat pass and the entry assignment use the same order.
        List<PlayerData> players = gameData.Players.ToList();
        HashSet<PlayerData> bestTotalScorePlayers = new HashSet<PlayerData>();
        HashSet<PlayerData> bestTeamworkPlayers = new HashSet<PlayerData>();
        HashSet<PlayerData> bestKillsPlayers = new HashSet<PlayerData>();
        HashSet<PlayerData> bestAssistsPlayers = new HashSet<PlayerData>();
        HashSet<PlayerData> bestDeathsPlayers = new HashSet<PlayerData>();

        // A minimum of 1 keeps zero values from being marked best; e.g. kills of 0 and 0 leave the
        // set empty, so no one is highlighted.
        CalculateBestStat( players, bestTotalScorePlayers, ( playerData ) => playerData.TotalScore, 1 );
        CalculateBestStat( players, bestTeamworkPlayers, ( playerData ) => playerData.Transient.TeamworkScore, 1 );
        CalculateBestStat( players, bestKillsPlayers, ( playerData ) => playerData.Transient.Kills, 1 );
        CalculateBestStat( players, bestAssistsPlayers, ( playerData ) => playerData.Transient.Assists, 1 );
        // Deaths are negated so the fewest deaths count as best, and int.MinValue lets the first
        // player qualify regardless of count. For example, deaths of 4, 1 and 1 become -4, -1 and
        // -1, and the best set is the last two.
        CalculateBestStat( players, bestDeathsPlayers, ( playerData ) => -playerData.Transient.Deaths, int.MinValue );

        int scoreEntryIndex = 0;
        int playerIndex = 0;
        // Every entry is hidden first and shown only when it receives a player with a character. A
        // player without a character still uses up its slot, leaving that entry hidden and moving
        // the next player to the next entry.
        for ( ; scoreEntryIndex < m_scoreboardOverlay.ScoreboardEntries.Length; ++scoreEntryIndex )
        {
            m_scoreboardOverlay.ScoreboardEntries[scoreEntryIndex].gameObject.SetActive(false);

            PlayerData playerData = null;
            PlayerCharacter character = null;

            if ( playerIndex < players.Count )
            {
                playerData = players[playerIndex++];
                if ( playerData != null )
                {
                    character = playerData.GetPlayerCharacter();
                }
            }

            if ( playerData != null && character != null )
            {
                Debug.Assert( m_scoreboardOverlay.ScoreboardEntries[scoreEntryIndex] != null );
                ScoreboardEntry scoreboardEntry = m_scoreboardOverlay.ScoreboardEntries[scoreEntryIndex];
                scoreboardEntry.gameObject.SetActive( true );

                if ( scoreboardEntry.Highlight != null )
                {
                    // Highlight is optional on an entry; when present, it marks the row whose
                    // character is the local player.
                    scoreboardEntry.Highlight.SetActive( character == GameManager.Instance.LocalPlayer );
                }

                Action<Text, int, PlayerData, HashSet<PlayerData>> setStatFunction = (label, value, player, topPlayers) =>
                {
                    Debug.Assert( label != null );
                    Debug.Assert( player != null );
                    Debug.Assert( topPlayers != null );

                    label.text = value.ToString();

                    // With a single player every stat would be a record, so the record style
                    // requires more than one player in the list.
                    bool isStatRecord = ( topPlayers.Contains( player ) && players.Count > 1 );

                    label.fontSize = isStatRecord ? m_scoreboardOverlay.BestForStatFontSize : m_scoreboardOverlay.DefaultFontSize;
                    label.font = isStatRecord ? m_scoreboardOverlay.BestForStatFont : m_scoreboardOverlay.DefaultFont;
                    label.color = isStatRecord ? m_scoreboardOverlay.BestForStatFontColor : m_scoreboardOverlay.DefaultFontColor;
                };
                setStatFunction( scoreboardEntry.TotalScore, playerData.TotalScore, playerData, bestTotalScorePlayers);
                setStatFunction( scoreboardEntry.Teamwork, playerData.Transient.TeamworkScore, playerData, bestTeamworkPlayers);
                setStatFunction( scoreboardEntry.Kills, playerData.Transient.Kills, playerData, bestKillsPlayers);
                setStatFunction( scoreboardEntry.Assists, playerData.Transient.Assists, playerData, bestAssistsPlayers);
                setStatFunction( scoreboardEntry.Deaths, playerData.Transient.Deaths, playerData, bestDeathsPlayers);
            }
        }
    }

    /// <summary>
    /// Fills bestStatPlayers with every player tied at the highest value seen so far: a higher
    /// value replaces the set and an equal one joins it. The minimum applies only while the set is
    /// empty. For example, with minimum 1 and kills of 0, 2, 5 and 5, the first player is skipped,
    /// the second seeds the set, the third replaces it and the fourth joins.
    /// </summary>
    void CalculateBestStat(List<PlayerData> players, HashSet<PlayerData> bestStatPlayers, Func< PlayerData, int> getStat, int minimumValue )
    {
        for( int i = 0; i < players.Count; ++i )
        {
            Debug.Assert( players[i] != null );
            int stat = getStat( players[i] );

            if ( bestStatPlayers.Any() )
            {
                // Any member gives the current best, because every member of the set shares the
                // same value.
                int bestValue = getStat( bestStatPlayers.First() );
                if ( stat > bestValue )
                {
                    bestStatPlayers.Clear();
                    bestStatPlayers.Add( players[i] );
                }
                else if ( stat == bestValue )
                {
                    bestStatPlayers.Add( players[i] );
                }
            }
            else
            {
                if ( stat >= minimumValue )
                {
                    bestStatPlayers.Add( players[i] );
                }
            }
        }
    }

    public override void CleanUp()
    {
        // A null overlay is skipped.
        if ( m_scoreboardOverlay != null )
        {
            GameObject.Destroy( m_scoreboardOverlay.gameObject );
        }
    }
}
