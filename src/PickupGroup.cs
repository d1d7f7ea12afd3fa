/*
 * Places a configured set of pickups at randomly chosen child spawners on the server, then
 * completes at once. Each entry is assigned to a different spawner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickupGroup : TriggeredAction
{
	[SerializeField][Header("Use this script on parent to destructible objects")]
	private PickupEntry[] m_pickups;

	[Serializable]
	public class PickupEntry
	{
		public Pickup PickupPrefab;

		public ActivatableObject[] ActivatableObjects = new ActivatableObject[0];
	}

	private void OnGameStart()
	{
		// Only the server assigns prefabs; clients return before changing any spawner.
		if (!ConnectionManager.Instance.IsServer)
		{
			return;
		}
		List<EntityPickupSpawner> spawners = new List<EntityPickupSpawner>(base.GetComponentsInChildren<EntityPickupSpawner>());
		// Extra entries or extra spawners are left alone. With 5 spawners and 2 entries, 2 random
		// spawners get overrides and 3 keep their own prefab.
		int assignedCount = Mathf.Min(spawners.Count, m_pickups.Length);
		for (int i = 0; i < assignedCount; i++)
		{
			int index = UnityEngine.Random.Range(0, spawners.Count);
			spawners[index].OverridePrefab(m_pickups[i].PickupPrefab, m_pickups[i].ActivatableObjects);
			// Removing the chosen spawner means no spawner receives two entries.
			spawners.RemoveAt(index);
		}
		Activate(null);
	}

	protected override void OnActivated()
	{
		Complete();
	}
}
