/*
 * Extends the game-over state with a credits roll after the scoreboard. The scoreboard is moved
 * into the credits' scrolling content, and players vote with the jump input to skip. The vote
 * count and skip hint on the end panel are refreshed each frame. The sequence ends when the
 * credits controller stops being active or, on the server, when the vote count equals the active
 * player count. After that the base state invokes its completion callback.
 */
using Roost;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Debug = Roost.Debug;

public class GameState_EndOfGameCredits : GameState_GameOver
{
    /// <summary>
    /// The skip hint appears after this delay even if nobody has voted yet.
    /// </summary>
    const float kSkipHintDelaySeconds = 5.0f;

    IShellUIWidgetController m_creditsWidgetController;

    public GameState_EndOfGameCredits( Action onStateComplete ) : base( onStateComplete )
    {
    }

    public GameState_EndOfGameCredits() : base()
    {
    }

    public override void OnEndState( GameState nextGameState )
    {
        if ( m_creditsWidgetController != null )
        {
            // The credits controller is cleaned up before the base state destroys the end panel
            // that parents the credits widget.
            m_creditsWidgetController.CleanUp();
        }

        base.OnEndState( nextGameState );
    }

    protected override IEnumerator ShowPostScoreboardSequence()
    {
        Debug.Assert( m_creditsWidgetController == null  );
        CreditsWidget creditsWidget = UIManager.Instance.CreateWidget<CreditsWidget>( UIManager.Instance.PanelPrefabs.Credits, m_endPanel.transform );
        Debug.Assert( creditsWidget != null );
        Debug.Assert( creditsWidget.ScrollingNonLayoutTransform != null );
        bool alwaysPlayMusic = false;
        bool playEasterEgg = ApplicationManager.Instance.Data.DidUnlockSecretEnding;
        m_creditsWidgetController = new CreditsWidgetController( creditsWidget, alwaysPlayMusic, playEasterEgg );
        m_scoreboard.transform.SetParent( creditsWidget.ScrollingNonLayoutTransform );

        PlayerData localPlayerData = ApplicationManager.Instance.Data.GetLocalPlayerData();
        Debug.Assert ( localPlayerData != null );

        Timer hintTimer = new Timer( kSkipHintDelaySeconds );

        while ( m_creditsWidgetController.IsActive() )
        {
            if ( ApplicationManager.Instance.PlayerInput.Jump.WasPressed )
            {
                ApplicationManager.Instance.VoteToSkipCredits();
            }

            // Votes are counted over ValidPlayers but compared with ActivePlayerCount, so the
            // server ends early only when the two numbers match, e.g. 3/3.
            int votesToSkip = (ApplicationManager.Instance.Data.ValidPlayers.Count( (player) => player.VotedToSkipCredits ) );
            int validPlayerCount = ApplicationManager.Instance.Data.ActivePlayerCount;
            m_endPanel.VoteText.text = string.Format( "{0}/{1}投票跳过制作人员名单", votesToSkip, validPlayerCount);
            m_endPanel.VoteText.gameObject.SetActive( votesToSkip > 0 );
            // The hint stays hidden for the local player once they have voted.
            m_endPanel.SkipHint.SetActive( (votesToSkip > 0 || hintTimer.HasElapsed) && !localPlayerData.VotedToSkipCredits );

            if ( ConnectionManager.Instance.IsServer && votesToSkip == validPlayerCount )
            {
                break;
            }

            yield return new WaitForEndOfFrame();
        }
    }
}
