/*
 * Game state that shows a return-to-shell panel, waits one frame in a coroutine, then runs the
 * completion callback and destroys the panel when the state ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class GameState_ReturnToShell : GameState
{
	private ReturnToShellPanel m_panel;
	private Action m_onStateComplete;

	public GameState_ReturnToShell( Action onStateComplete )
	{
		Roost.Debug.Assert( null != onStateComplete );
		this.m_onStateComplete = onStateComplete;
	}

	public GameState_ReturnToShell()
	{
		
	}

	// GameState Functions
	public override void Initialize( GameState previousGameState )
	{
		base.Initialize( previousGameState );
		m_panel = UIManager.Instance.CreatePanel<ReturnToShellPanel>( UIManager.Instance.PanelPrefabs.ReturnToShellScreen );
		m_coroutineKeeper.StartCoroutine( Restart() );
	}

	public override void Update() 
	{
		
	}

	private IEnumerator Restart()
	{
		// The callback runs only after the panel's first frame has ended. With the parameterless
		// constructor the callback is null and nothing happens after the wait.
		yield return new WaitForEndOfFrame();

		if( m_onStateComplete != null )
		{
			m_onStateComplete();
		}

		yield break;
	}

	public override void OnEndState( GameState nextGameState )
	{
		UIManager.Instance.DestroyPanel( m_panel );
		base.OnEndState( nextGameState );
	}
}
