/*
 * Moves the object at constant speed along a direction in its own local axes.
 */
using UnityEngine;

public class MoveObject : MonoBehaviour
{
	[SerializeField] private Vector3 m_direction = Vector3.forward;
	[SerializeField] private float m_moveSpeed = 5;

	private void Update()
	{
		transform.Translate(m_direction * m_moveSpeed * Time.deltaTime, Space.Self);
	}
}
