using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Fades the end panel in over two seconds, then shows the credits until they finish or the player
/// closes them.
/// </summary>
public class CreditsPanelController : PanelController
{
	private const float kFadeTimeSeconds = 2.0f;

	private readonly RTXEndPanel m_rtxEndPanel;
	private readonly UnityAction m_onBack;

	public CreditsPanelController( RTXEndPanel rtxEndPanel, UnityAction onBack )
		: base( rtxEndPanel )
	{
		this.m_rtxEndPanel = rtxEndPanel;
		this.m_onBack = onBack;

		Roost.Debug.Assert( m_rtxEndPanel != null );
		Roost.Debug.Assert( m_onBack != null );
	}

	public override void Initialize()
	{
		base.Initialize();

		m_rtxEndPanel.StartCoroutine( CreditsSequence() );
	}

	private IEnumerator CreditsSequence()
	{
		// Fade in the panel
		Roost.Timer fadeInTimer = new Roost.Timer( kFadeTimeSeconds );
		while( !fadeInTimer.HasElapsed )
		{
			m_rtxEndPanel.CanvasGroup.alpha = fadeInTimer.Progress01;
			// Progress01 is expected to run 0 to 1 over the timer; alpha is forced to 1 afterwards
			// because the last frame can stop short.
			yield return new WaitForEndOfFrame();
		}
		m_rtxEndPanel.CanvasGroup.alpha = 1.0f;

		// Create the credits widget
		bool alwaysPlayMusic = true;
		bool playEasterEgg = false;
		IShellUIWidgetController creditsWidgetController = new CreditsWidgetController( UIManager.Instance.CreateWidget<CreditsWidget>( UIManager.Instance.PanelPrefabs.Credits, m_rtxEndPanel.transform ), alwaysPlayMusic, playEasterEgg );
		Roost.Debug.Assert( creditsWidgetController != null );
		AddShellUIWidget( creditsWidgetController );

		// Despawn credits and disable panel on delegation
		while( creditsWidgetController.IsActive() )
		{
			// Leaving early exits the coroutine at once; the credits widget is not removed here.
			if( ApplicationManager.Instance.PlayerInput.MenuClose.WasPressed && m_onBack != null )
			{
				m_onBack();
				yield break;
			}

			yield return new WaitForEndOfFrame();
		}

		// Continue if we happen to reach the end of the sequence. This should almost never happen as long as the credits exist.
		if( m_onBack != null )
		{
			m_onBack();
		}

		yield break;
	}
}
