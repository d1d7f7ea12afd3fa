/*
 * Each time the object is enabled, waits the delay, spawns the prefab through a Roost helper given
 * this transform, and hands the instance to an overridable hook that does nothing here.
 */
using System.Collections;
using UnityEngine;
using Roost;

public class TimedInstantiator : MonoBehaviour
{
	[SerializeField] protected float m_delaySeconds;
	[SerializeField] protected Transform m_prefab;
	[SerializeField] protected bool m_asChild;

	private void OnEnable()
	{
		StartCoroutine(WaitToSpawn());
	}

	private IEnumerator WaitToSpawn()
	{
		Roost.Debug.Assert(m_prefab != null);
		yield return new WaitForSeconds(m_delaySeconds);
		var instance = Roost.Util.InstantiatePrefabOnSpawnPoint(m_prefab, transform, m_asChild ? transform : null);
		OnInstantiated(instance);
	}

	protected virtual void OnInstantiated(Transform instance)
	{

	}
}
