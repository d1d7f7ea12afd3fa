/*
 * Eases the object toward an optional target transform each frame.
 */
using UnityEngine;


public class Follow : MonoBehaviour
{
	[SerializeField] private Transform m_target;
	[SerializeField] private float m_speed = 1;

	// Update is called once per frame
	private void Update()
	{
		if (m_target != null)
		{
			// Each frame covers speed × deltaTime of the remaining gap, so speed 1 at 60 fps
			// closes about 1/60 of it.
			transform.position = Vector3.Lerp(transform.position, m_target.position, m_speed * Time.deltaTime);
		}
	}

	protected void SetFollowTarget(Transform target)
	{
		if (target != null)
		{
			m_target = target;
		}
	}
}
