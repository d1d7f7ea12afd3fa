/*
 * Base game state that drives one panel controller made by the subclass. Initialize builds and
 * initializes it, then starts RunState on the coroutine keeper. Update forwards each frame to the
 * controller, and OnEndState cleans it up before the base state ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class GameState_OfflineShellUI : GameState
{
	private PanelController m_panelController;

	public override void Initialize(GameState previousGameState)
	{
		base.Initialize(previousGameState);

		m_panelController = CreatePanelController();
		Roost.Debug.Assert(m_panelController != null);
		m_panelController.Initialize();

		m_coroutineKeeper.StartCoroutine(RunState());
	}

	public override void Update()
	{
		Roost.Debug.Assert(m_panelController != null);
		m_panelController.Update();
	}

	public override void OnEndState(GameState nextGameState)
	{
		// The controller is still null if the state ends before Initialize assigned it.
		if(m_panelController != null)
		{
			m_panelController.CleanUp();
		}

		base.OnEndState(nextGameState);
	}

	private IEnumerator RunStateWrapper()
	{
		yield return m_coroutineKeeper.StartCoroutine(RunState());
	}

	protected abstract PanelController CreatePanelController();

	protected virtual IEnumerator RunState()
	{
		yield break;
	}
}
