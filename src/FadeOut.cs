/*
 * Fades the alpha of a named color property on a renderer's material, and the volume of any
 * AudioSource on this object, over a set time after a delay, then can destroy the object. The
 * renderer defaults to this object's own.
 */
using System.Collections;
using UnityEngine;
using Roost;

public class FadeOut : MonoBehaviour
{
	[Header("Renderer")]
	[SerializeField] private Renderer m_renderer;
	[SerializeField] private bool m_destroyAfterFading;
	[SerializeField] private float m_endingAlpha;
	[SerializeField] private float m_delaySeconds;

	[Header("Properties")]
	[SerializeField] private bool m_fadeAtStart = true;
	[SerializeField] private float m_startingAlpha = 1;
	[SerializeField] private float m_fadeInSeconds = 1;
	[SerializeField] private string m_colorName = "_TintColor";

	private void Start()
	{
		if (m_fadeAtStart)
		{
			StartCoroutine(FadeOut_Coroutine());
		}
	}

	private IEnumerator FadeOut_Coroutine()
	{
		// Fade out of particle system
		var renderer = m_renderer != null ? m_renderer : GetComponent<Renderer>();
		var audioSource = GetComponent<AudioSource>();
		// With no enabled renderer, the delay, the fade and the volume change are all skipped, but
		// destruction below still happens.
		if (renderer != null && renderer.enabled)
		{
			yield return new WaitForSeconds(m_delaySeconds);
			// The color is read once, so only its alpha changes during the fade.
			var particleColor = renderer.material.GetColor(m_colorName);
			var particleFadeTimer = new Timer(m_fadeInSeconds);
			while (!particleFadeTimer.HasElapsed)
			{
				particleColor.a = Mathf.Lerp(m_startingAlpha, m_endingAlpha, particleFadeTimer.Progress01);
				renderer.material.SetColor(m_colorName, particleColor);
				if (audioSource != null)
				{
					// Volume follows the same curve as alpha, so fading 1 to 0 goes from full to
					// silent.
					audioSource.volume = Mathf.Lerp(m_startingAlpha, m_endingAlpha, particleFadeTimer.Progress01);
				}

				yield return new WaitForEndOfFrame();
			}
		}

		if (m_destroyAfterFading)
		{
			Destroy(gameObject);
		}
	}
}
