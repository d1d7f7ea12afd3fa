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
			// The heading aims at the target's Center(), the same point the length below reaches.
			Vector3 toTarget = m_target.Center() - transform.position;
			Quaternion heading = Quaternion.LookRotation(toTarget);
			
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
