/*
 * Holds designer-set encounter timing values: an elite-delay flag, a minimum and maximum delay
 * (0.5 and 1.5 by default), a delay before elites (10) and a delay before wave two (15). Each
 * value is exposed through a read-only property.
 */
using System;
using UnityEngine;

[Serializable]
public class EncounterAdvanced
{
	[SerializeField]
	private bool m_delayElites;

	[SerializeField]
	private float m_minDelay = 0.5f;

	[SerializeField]
	private float m_maxDelay = 1.5f;

	[SerializeField]
	private float m_delayBeforeElites = 10f;

	[SerializeField]
	private float m_delayBeforeWaveTwo = 15f;

	public float MinDelay
	{
		get { return m_minDelay; }
	}

	public float MaxDelay
	{
		get { return m_maxDelay; }
	}

	public bool DelayElites
	{
		get { return m_delayElites; }
	}

	public float DelayBeforeElites
	{
		get { return m_delayBeforeElites; }
	}

	public float DelayBeforeWaveTwo
	{
		get { return m_delayBeforeWaveTwo; }
	}
}
