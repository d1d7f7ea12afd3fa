using UnityEngine;

/// <summary>
/// Rotates and scales this object every frame so that it points at and reaches a target
/// </summary>
public class ScaleTarget : MonoBehaviour 
{
	BaseEntity m_target = null;
	
	void Update () 
	{
		if (m_target)
		{
			// The heading aims at the target's transform position, while the length below uses its
			// Center(), so the two can differ when the center is offset.
			Vector3 up = m_target.transform.position - transform.position;
			Quaternion heading = Quaternion.LookRotation(up);
			
			float distance = Vector3.Distance(transform.position, m_target.Center());
			
			// Only local Z is stretched, so the mesh is expected to be one unit long along its
			// forward axis.
			transform.localScale = new Vector3(1.0f, 1.0f, distance);
			transform.rotation = heading;			
		}
	}
	
	public void SetTarget(BaseEntity newTarget)
	{
		m_target = newTarget;
	}
}
