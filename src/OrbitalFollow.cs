using UnityEngine;

/// <summary>
/// Moves a projectile forward and, when it has a target, turns it towards the target so it homes
/// in. With no target (or once the target is gone) it keeps flying where it points.
/// </summary>
public class OrbitalFollow : MonoBehaviour
{
    [SerializeField]
    private float m_speed = 30.0f;

    [Tooltip("Degrees per second the projectile may turn towards its target.")]
    [SerializeField]
    private float m_turnDegreesPerSecond = 360.0f;

    [Tooltip("Seconds of straight flight before homing starts.")]
    [SerializeField]
    private float m_homingDelaySeconds = 0.1f;

    private BaseEntity m_target;
    private float m_age;

    public void SetTarget(BaseEntity target)
    {
        m_target = target;
    }

    private void Update()
    {
        m_age += Time.deltaTime;

        if (m_target != null && !m_target.IsDead && m_age >= m_homingDelaySeconds)
        {
            Vector3 toTarget = m_target.Center() - transform.position;
            if (toTarget.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTarget), m_turnDegreesPerSecond * Time.deltaTime);
            }
        }

        transform.position += transform.forward * m_speed * Time.deltaTime;
    }
}
