/*
 * Shakes the camera through the game manager and then completes at once. The shake originates at
 * m_centerTransform, or at this object's position when that field is unset.
 */
using UnityEngine;

public class CameraShakeAction : TriggeredAction
{
    [Tooltip("The camera shake originates from this position for purposes of falloff. Ignore if using a global camera shake.")]
    [SerializeField]
    Transform m_centerTransform = null;

    [SerializeField]
    CameraShakeDefinition m_cameraShakeDefinition = null;

    protected override void OnActivated()
    {
        Roost.Debug.Assert(m_cameraShakeDefinition != null);

        Vector3 center = (m_centerTransform != null ? m_centerTransform.position : transform.position);
        GameManager.Instance.CameraShake(center, m_cameraShakeDefinition);

		Complete();
    }
}
