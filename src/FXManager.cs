using UnityEngine;
using Roost;

/// <summary>
/// Spawns the visual effects of a level (GameManager instantiates one per scene). Dust, waves, land
/// effects and floating combat text are purely visual, so those calls have nothing to show without
/// a renderer and do nothing; SpawnEffect instantiates its prefab because callers use the instance.
/// </summary>
public class FXManager : Singleton_MonoBehaviour<FXManager>
{
	private void Awake()
	{
		InitializeSingletonInstance(this);
	}

	/// <summary>
	/// Instantiates the effect prefab at the given pose and returns its transform; with no prefab, an
	/// empty object stands in so the caller can still parent it.
	/// </summary>
	public Transform SpawnEffect(Transform prefab, Vector3 position, Quaternion rotation)
	{
		if(prefab == null)
		{
			GameObject placeholder = new GameObject("Effect");
			placeholder.transform.position = position;
			placeholder.transform.rotation = rotation;
			return placeholder.transform;
		}

		return Util.InstantiatePrefab(prefab, position, rotation);
	}

	public void LandDust(Transform target)
	{
	}

	public void DashDust(Transform target, float scale = 1.0f)
	{
	}

	public void InverseDashDust(Transform target, float scale = 1.0f)
	{
	}

	public void SmashDust(Transform target)
	{
	}

	public void SmashDust(Vector3 position)
	{
	}

	public void Wave(Vector3 position, float scale = 1.0f)
	{
	}

	public void CreateLandEffect(Vector3 position, float radius, float delaySeconds, Quaternion rotation)
	{
	}

	public void CombatText(Vector3 position, string text, Color startColor, Color endColor)
	{
	}
}
