/*
 * Plays the credits animation on a credits widget and reports itself active until that clip's
 * length has passed. The constructor picks the normal or easter egg clip by flag, plays it, and
 * starts a timer sized to the clip length. Music starts only on the server, or on any peer when
 * alwaysPlayMusic is set. Update does nothing, and cleanup destroys the widget's game object.
 */
using Roost;

using UnityEngine;

using Debug = Roost.Debug;

public class CreditsWidgetController : IShellUIWidgetController
{
	private readonly CreditsWidget m_creditsWidget;
	private readonly Timer m_timer;

	public CreditsWidgetController(CreditsWidget creditsWidget, bool alwaysPlayMusic, bool playEasterEgg)
	{
		m_creditsWidget = creditsWidget;

		Debug.Assert(m_creditsWidget != null);
		Debug.Assert(m_creditsWidget.Animation != null);
		Debug.Assert(m_creditsWidget.Animation.clip != null);
		Debug.Assert(m_creditsWidget.CreditsAnimation != null);
		Debug.Assert(m_creditsWidget.CreditsAnimationEasterEgg != null);

		AnimationClip animationClip = playEasterEgg ? m_creditsWidget.CreditsAnimationEasterEgg : m_creditsWidget.CreditsAnimation;
		Debug.Assert(animationClip != null);

		m_creditsWidget.Animation.Play(animationClip.name);

		m_timer = new Timer(animationClip.length);

		if(ConnectionManager.Instance.IsServer || alwaysPlayMusic)
		{
			GameManager.Instance.PlayMusic(m_creditsWidget.Music);
		}
	}
	
	bool IShellUIWidgetController.IsActive()
	{
		Debug.Assert(m_timer != null);
		// For a 30 second clip, IsActive stays true until the timer built from that 30 second
		// length reports elapsed.
		return !m_timer.HasElapsed;
	}
	
	void IShellUIWidgetController.Activate()
	{
	}
	
	void IShellUIWidgetController.Update()
	{
	}
	
	void IShellUIWidgetController.CleanUp()
	{
		// Properly destroy the Game Object for the credits widget
		UnityEngine.Object.Destroy(m_creditsWidget.gameObject);
	}
}
