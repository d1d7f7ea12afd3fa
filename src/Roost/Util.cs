using UnityEngine;
using System.Collections;
using System.Linq;

namespace Roost
{
	/// <summary>
	/// Shared helpers for spawning and removing objects locally or over the network, plus small
	/// math and timing helpers.
	/// </summary>
	public static class Util
	{
		#region Instantiation

		/// <summary>
		/// Convenience method for Object.Instantiate with a few checks
		/// </summary>
		/// <param name="prefab"></param>
		/// <returns></returns>
		public static T InstantiatePrefab<T>(T prefab) where T : Component
		{
			return InstantiatePrefab<T>(prefab, Vector3.zero, Quaternion.identity, null);
		}

		/// <summary>
		/// Convenience method for Object.Instantiate with a few checks
		/// </summary>
		public static T InstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component
		{
			Debug.Assert(prefab != null);

			// The position and rotation are world-space, so the instance appears there before any
			// parenting.
			GameObject goInstantiated = Object.Instantiate(prefab.gameObject, position, rotation);
			Debug.Assert(goInstantiated != null);

			if (parent != null)
			{
				// Passing true keeps the world pose, so the position and rotation given above
				// survive the reparent.
				goInstantiated.transform.SetParent(parent, true);
			}

			T ret = goInstantiated.GetComponent<T>();
			Debug.Assert(ret != null);

			return ret;
		}

		/// <summary>
		/// Instantiate a prefab on another transform
		/// </summary>
		/// <returns>The instantiated prefab</returns>
		public static T InstantiatePrefabAsChild<T>(T prefab, Transform parent) where T : Component
		{
			Debug.Assert(parent != null);

			// Spawns at the parent's world pose, so the child starts with a zero local offset.
			return InstantiatePrefab<T>(prefab, parent.position, parent.rotation, parent);
		}

		/// <summary>
		/// Instantiates at a spawnpoint
		/// </summary>
		/// <param name="spawnPoint">Transform to use as a spawn point.</param>
		public static T InstantiatePrefabOnSpawnPoint<T>(
			T prefab,
			Transform spawnPoint,
			Transform parent = null
		) where T : Component
		{
			Debug.Assert(spawnPoint != null);

			return InstantiatePrefab<T>(prefab, spawnPoint.position, spawnPoint.rotation, parent);
		}

		public static T NetworkInstantiatePrefab<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Component
		{
			Debug.Assert(ConnectionManager.Instance.IsServer); // Should only be done by the server
			Debug.Assert(prefab != null);

			// PUN finds the prefab by its GameObject name in a Resources folder, so a renamed
			// prefab or one outside Resources will not spawn. Group 0 is the default interest
			// group.
			GameObject goInstantiated = PhotonNetwork.Instantiate(prefab.gameObject.name, position, rotation, 0);
			Debug.Assert(goInstantiated != null);

			if (parent != null)
			{
				// Only this instance is parented. PhotonNetwork.Instantiate passes no parent to
				// other clients.
				goInstantiated.transform.parent = parent;
			}

			T ret = goInstantiated.GetComponent<T>();
			Debug.Assert(ret != null);

			return ret;
		}

		public static T NetworkInstantiatePrefabOnSpawnPoint<T>(T prefab, Transform spawnPoint, Transform parent = null) where T : Component
		{
			Debug.Assert(ConnectionManager.Instance.IsServer);
			Debug.Assert(spawnPoint != null);

			return NetworkInstantiatePrefab<T>(prefab, spawnPoint.position, spawnPoint.rotation, parent);
		}

		#endregion // Instantiation

		#region Destroy

		public static void NetworkDestroy(GameObject obj)
		{
			Debug.Assert(ConnectionManager.Instance.IsServer);
			Debug.Assert(obj != null);

			// PhotonNetwork.Destroy removes the object on every client, not just this one.
			PhotonNetwork.Destroy(obj);
		}

		#endregion // Destroy

		#region Networking

		public static void SetupPhotonView(Component observedComponent, PhotonView photonView, ViewSynchronization viewSynchronization = ViewSynchronization.Unreliable)
		{
			Debug.Assert(observedComponent != null);
			Debug.Assert(photonView != null);

			// The Contains check makes repeated setup calls idempotent, so a component is never
			// observed twice.
			if (!photonView.ObservedComponents.Contains(observedComponent))
			{
				photonView.ObservedComponents.Add(observedComponent);
			}

			photonView.synchronization = viewSynchronization;
		}

		/// <summary>
		/// Gets the first component of a PhotonView
		/// </summary>
		/// <param name="id">PhotonView ID.</param>
		public static T GetComponentFromPhotonViewID<T>(int id) where T : Component
		{
			// Find my photon view
			PhotonView pv = PhotonView.Find(id);

			// Early-out: return null
			if (pv == null) return null;

			// Get the component
			return pv.GetComponent<T>();
		}

		#endregion // Networking

		public static float MapToRange01(float x, float min, float max)
		{
			// Example: x = 15, min = 10, max = 20 gives 0.5. x = 25 clamps to 1, and x = 5 clamps
			// to 0.
			return Mathf.Clamp01((x - min) / (max - min));
		}

		/// <summary>
		/// Set the y value of a transform's Euler Angles
		/// </summary>
		/// <param name="transform">Transform to set</param>
		/// <param name="value">Euler Angle value</param>
		public static void SetEulerY(Transform transform, float value)
		{
			// eulerAngles returns a copy, so it is edited and then written back. Setting .y on the
			// property directly would not change the transform.
			Vector3 newEulerAngles = transform.eulerAngles;
			newEulerAngles.y = value;
			transform.eulerAngles = newEulerAngles;
		}

		/// <summary>
		/// Vector2 is a struct passed by value, so the caller's vector is untouched and only the
		/// returned copy has the new x.
		/// </summary>
		public static Vector2 SetVector2X(this Vector2 v, float x)
		{
			v.x = x;
			return v;
		}

		public static IEnumerator BroadcastAtEndOfFrame(GameObject target, string message)
		{
			Debug.Assert(target != null);
			Debug.Assert(!string.IsNullOrEmpty(message));

			yield return new WaitForEndOfFrame();

			// RequireReceiver logs an error if no component on the target or its children handles
			// the message.
			target.BroadcastMessage(message, SendMessageOptions.RequireReceiver);
		}

		/// <summary>
		/// Returns the nearest surface straight above or below origin, or origin itself when
		/// neither ray hits.
		/// </summary>
		public static Vector3 GetClosestVerticalCollisionPoint(Vector3 origin, LayerMask layerMask)
		{
			RaycastHit upHit = new RaycastHit();
			RaycastHit downHit = new RaycastHit();

			// The Raycast results are not checked. A hit is detected later by a non-null collider,
			// which stays null when a ray misses.
			Physics.Raycast(origin, Vector3.up, out upHit, Mathf.Infinity, layerMask);
			Physics.Raycast(origin, Vector3.down, out downHit, Mathf.Infinity, layerMask);

			// Did not hit anything at all
			if (upHit.collider == null && downHit.collider == null)
			{
				return origin;
			}

			// Hit both, return the nearest one
			if (upHit.collider != null && downHit.collider != null)
			{
				// On equal distances the downward point wins.
				return Vector3.Distance(upHit.point, origin) < Vector3.Distance(downHit.point, origin)
					? upHit.point
					: downHit.point;
			}

			// Only hit one of them, return that
			return upHit.collider == null
				? downHit.point
				: upHit.point;
		}

		/// <summary>
		/// This only runs when started with StartCoroutine.
		/// </summary>
		public static IEnumerator WaitForSecondsThenPerformAction(float seconds, System.Action thingToDo)
		{
			yield return new WaitForSeconds(seconds);
			thingToDo();
		}

		/// <summary>
		/// Weighted random pick where the weights need not sum to 1. Example: {1, 3} gives a sum of
		/// 4. A draw up to 1 picks index 0, and anything above picks index 1.
		/// </summary>
		public static int SelectIndexFromProbabilities(float[] probabilities)
		{
			Debug.Assert(probabilities != null);
			Debug.Assert(probabilities.Length > 0);

			float sum = 0.0f;
			for (int i = 0; i < probabilities.Length; i++)
			{
				sum += probabilities[i];
			}

			float random = UnityEngine.Random.Range(0f, sum);
			for (int i = 0; i < probabilities.Length; i++)
			{
				random -= probabilities[i];

				// With <=, a draw landing exactly on a boundary goes to the lower index.
				if (random <= 0f)
				{
					return i;
				}
			}

			return probabilities.Length - 1; // In the case of rounding errors
		}
	}
}
