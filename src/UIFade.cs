/*
 * Coroutine Start that waits the delay, then each frame sets a CanvasGroup's alpha from start to
 * end along the animation curve.
 */
using System.Collections;
using UnityEngine;
using Roost;
using Debug = Roost.Debug;

public class UIFade : MonoBehaviour
{
	[SerializeField] CanvasGroup m_canvasGroup;
	[SerializeField] float m_fadeSeconds = 1.0f;
	[SerializeField] float m_startAlpha = 1.0f;
	[SerializeField] float m_endAlpha;
	[SerializeField] AnimationCurve m_animationCurve = new AnimationCurve (new Keyframe (0, 0), new Keyframe (1, 1));
	[SerializeField] float m_delaySeconds;

	IEnumerator Start ()
	{
		Debug.Assert (m_canvasGroup != null);

		Timer timer;

		yield return new WaitForSeconds (m_delaySeconds);

		timer = new Timer (m_fadeSeconds);
		while (!timer.HasElapsed) {
			m_canvasGroup.alpha = Mathf.Clamp01 (Mathf.Lerp (m_startAlpha, m_endAlpha, m_animationCurve.Evaluate (timer.Progress01)));
			yield return new WaitForEndOfFrame ();
		}

		// The loop can exit right after a frame that wrote an earlier value, so the end alpha is
		// written once more here.
		m_canvasGroup.alpha = m_endAlpha;
	}
}
