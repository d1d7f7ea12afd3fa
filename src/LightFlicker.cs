/*
 * Each frame swings the required Light's intensity back and forth between the target and base
 * values.
 */
using UnityEngine;
using Roost;

[RequireComponent(typeof(Light))]
public class LightFlicker : MonoBehaviour
{
	[SerializeField] private float m_baseIntensity = 10;
    [SerializeField] private float m_targetIntensity = 1;
	[SerializeField] private float m_speed = 1;


	private float m_loopTimer = 0;
	Light m_light = null;

	private void Awake()
	{
		m_light = GetComponent<Light>();
		Roost.Debug.Assert(m_light != null);
	}

	// Update is called once per frame
	private void Update()
	{
		// At speed 1, intensity reaches base after one second and returns to target after two.
		m_loopTimer = Mathf.PingPong(m_speed * Time.time, 1);
		m_light.intensity = Mathf.Lerp(m_targetIntensity, m_baseIntensity, m_loopTimer);
	}
}
