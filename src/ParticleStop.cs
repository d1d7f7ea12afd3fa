/*
 * Stops this object's particle system a configurable number of seconds after the component starts.
 */
using UnityEngine;

using System.Collections;

public class ParticleStop : MonoBehaviour {

	private ParticleSystem m_thisParticleSystem;
	public float m_stopInSeconds = 1;

	void Start()
	{
		StartCoroutine (StopParticles ());
	}

	IEnumerator StopParticles()
	{
		m_thisParticleSystem = GetComponent<ParticleSystem>();
		yield return new WaitForSeconds(m_stopInSeconds);
		m_thisParticleSystem.Stop();
	}
}
