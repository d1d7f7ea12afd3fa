/*
 * Animates the "_Opacity" float on every material of the listed renderers from a start value to an
 * end value over a set time, after an optional delay, and can then destroy the object. Start runs
 * it automatically when the flag is set; otherwise a caller invokes Dissolve.
 */
using System.Collections;
using UnityEngine;
using Roost;

public class DissolveMaterial : MonoBehaviour
{
	[SerializeField] private bool m_destroyAfterFading;
	[SerializeField] private float m_delaySeconds;
	[SerializeField] private float m_endingValue;
	[SerializeField] private Renderer[] m_renderers = new Renderer[0];

	[SerializeField] private bool m_dissolveAtStart = true;
	[SerializeField] private float m_dissolveInSeconds = 1;
	[SerializeField] private float m_startingValue = 1;


	private void Start()
	{
		if (m_dissolveAtStart)
		{
			Dissolve();
		}
	}

	private IEnumerator DissolveSetup()
	{
		yield return new WaitForSeconds(m_delaySeconds);

		var dissolveTimer = new Timer(m_dissolveInSeconds);
		while (!dissolveTimer.HasElapsed)
		{
			foreach (var r in m_renderers)
			{
				foreach (var m in r.materials)
				{
					// Mathf.Lerp clamps its progress argument, so opacity stays between the start
					// and end values.
					m.SetFloat("_Opacity", Mathf.Lerp(m_startingValue, m_endingValue, dissolveTimer.Progress01));
				}
			}

			yield return new WaitForEndOfFrame();
		}

		if (m_destroyAfterFading)
		{
			// Destruction is scheduled a further dissolve duration after the loop ends.
			Destroy(gameObject, m_dissolveInSeconds);
		}
	}

	public void Dissolve()
	{
		StartCoroutine(DissolveSetup());
	}
}
