/*
 * On start, spawns an optional effect prefab facing the object's forward direction, then pushes
 * every rigidbody tagged "Projectile" within the radius away from this position with an
 * upward-biased explosion force.
 */
using UnityEngine;

public class ExplosiveForce : MonoBehaviour
{
	[SerializeField] private GameObject m_fxPrefab;
	[SerializeField] private float m_radius = 2;
	[SerializeField] private float m_power = 350;
	[SerializeField] private float m_upBias = 0.5f;

	private void Start()
	{
		if (m_fxPrefab != null)
		{
			Instantiate(m_fxPrefab, transform.position, Quaternion.LookRotation(transform.forward));
		}

		foreach (var c in Physics.OverlapSphere(transform.position, m_radius))
		{
			var rb = c.GetComponent<Rigidbody>();
			if (rb != null && c.gameObject.tag == "Projectile")
			{
				rb.AddExplosionForce(m_power, transform.position, m_radius, m_upBias);
			}
		}
	}
}
