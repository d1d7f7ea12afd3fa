using System.Collections;
using UnityEngine;
using Roost;

public class LightFade : MonoBehaviour
{
	[SerializeField] private float m_fadeTimeSeconds = 1;


	private IEnumerator Start()
	{
		var light = GetComponent<Light>();
		Roost.Debug.Assert(light != null);
		// Fades from whatever intensity the light has at start down to zero, and ends at exactly
		// zero.
		var startIntensity = light.intensity;

		var fadeTimer = new Timer(m_fadeTimeSeconds);
		while (!fadeTimer.HasElapsed)
		{
			light.intensity = Mathf.Lerp(startIntensity, 0, fadeTimer.Progress01);
			yield return new WaitForEndOfFrame();
		}
		light.intensity = 0;
	}
}
