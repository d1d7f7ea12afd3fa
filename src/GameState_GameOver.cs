/*
 * Shows the end panel, fades it in over two seconds and reveals the scoreboard. It then waits ten
 * seconds, runs an overridable post-scoreboard sequence and invokes the completion callback. The
 * server builds the state with a callback. Clients use the parameterless constructor, which leaves
 * the callback null, so they never signal completion themselves.
 */
using Roost;
using System;
using System.Collections;
using UnityEngine;
using Debug = Roost.Debug;

public class GameState_GameOver : GameState
{
    const float FadeTimeSeconds = 2f;
    const float TimeUntilRestartSeconds = 10f;

    protected Scoreboard m_scoreboard;
    protected ScoreboardController m_scoreboardController;
    protected RTXEndPanel m_endPanel;
    Action m_onStateComplete;

    public GameState_GameOver( Action onStateComplete )
    {
        Debug.Assert( ConnectionManager.Instance.IsServer );
        Debug.Assert( null != onStateComplete );
        m_onStateComplete = onStateComplete;

    }

    public GameState_GameOver()
    {
        Debug.Assert(!ConnectionManager.Instance.IsServer);
    }

    public override void Initialize( GameState previousGameState )
    {
        base.Initialize( previousGameState );

        m_endPanel = UIManager.Instance.CreatePanel<RTXEndPanel>( UIManager.Instance.PanelPrefabs.RTXEndPanel );

        CreateScoreboard( out m_scoreboard, out m_scoreboardController );
        // The scoreboard and its background start hidden and are shown only after the fade
        // completes.
        m_scoreboard.gameObject.SetActive( false );
        m_scoreboard.Background.SetActive( false );

        m_coroutineKeeper.StartCoroutine( FadeToBlackAndRestart() );
    }

    public override void Update()
    {
        // The scoreboard controller is ticked every frame, even while the scoreboard is hidden.
        m_scoreboardController.Update();
    }

    IEnumerator FadeToBlackAndRestart()
    {
        Timer timer = new Timer( FadeTimeSeconds );

        while ( !timer.HasElapsed )
        {
            // Alpha follows the timer's 0-to-1 progress; it is set to exactly 1 after the loop
            // because the last frame may stop short of full.
            m_endPanel.CanvasGroup.alpha = timer.Progress01;

            yield return new WaitForEndOfFrame();
        }

        m_endPanel.CanvasGroup.alpha = 1f;

        m_scoreboard.gameObject.SetActive( true );

        yield return new WaitForSeconds( TimeUntilRestartSeconds );

        // Yielding on the nested coroutine makes the completion callback wait for subclass
        // sequences such as the credits.
        yield return m_coroutineKeeper.StartCoroutine( ShowPostScoreboardSequence() );

        if ( m_onStateComplete != null )
        {
            m_onStateComplete();
        }
    }

    public override void OnEndState( GameState nextGameState )
    {
        UIManager.Instance.DestroyPanel( m_endPanel );

        GameObject.Destroy( m_scoreboard.gameObject );

        base.OnEndState( nextGameState );
    }

    protected virtual IEnumerator ShowPostScoreboardSequence()
    {
        yield break;
    }
}
