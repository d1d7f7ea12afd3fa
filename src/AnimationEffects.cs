/*
 * Spawns effect prefabs from animation events. The event's string parameter names a hardpoint key
 * and its object parameter carries the prefab. Keys are matched against the serialized identity
 * list, and the first match's transform is used; an unknown key or a match with no point falls
 * back to this object's own transform. A missing or non-GameObject prefab logs an error and spawns
 * nothing.
 */
using System;
using System.Linq;
using UnityEngine;


public class AnimationEffects : MonoBehaviour
{
	[Serializable]
	public class HardpointIdentity
	{
		public string		Key;
		public Transform	Point;
	}
	[SerializeField]
	private HardpointIdentity[]		m_prefabIdentities = new HardpointIdentity[0];

	private void SpawnPrefab(AnimationEvent animEvent)
	{
		Roost.Debug.Assert(animEvent != null);
		Roost.Debug.Assert(m_prefabIdentities != null);

		var spawnPoint = transform;
		var spawnIdentity = m_prefabIdentities.FirstOrDefault((identity) => identity.Key == animEvent.stringParameter);
		if(spawnIdentity != null && spawnIdentity.Point != null)
		{
			spawnPoint = spawnIdentity.Point;
		}
		Roost.Debug.Assert(spawnPoint != null);

		var prefab = animEvent.objectReferenceParameter as GameObject;
		if (prefab != null)
		{
			Roost.Util.InstantiatePrefabOnSpawnPoint(prefab.transform, spawnPoint);
		}
		else
		{
			Debug.LogError("Couldn't create effect from animation event because no effect prefab was provided!");
		}
	}
}
