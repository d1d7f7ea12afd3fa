/*
 * Each frame points the object along its rigidbody's velocity, using this object's own rigidbody
 * if none is assigned.
 */
using UnityEngine;
using Roost;

public class FaceVelocityDirection : MonoBehaviour {

	[SerializeField] private Rigidbody m_rigidbody;

	// Use this for initialization
	void Awake () {
		if (m_rigidbody == null)
			m_rigidbody = GetComponent<Rigidbody>();
		Roost.Debug.Assert(m_rigidbody != null);
	}

	void Update () {
		transform.forward = m_rigidbody.velocity;
	}
}
