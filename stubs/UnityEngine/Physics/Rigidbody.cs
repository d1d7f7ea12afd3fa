// Stand-in for UnityEngine's Rigidbody (engine not present): a point body that EngineHost.StepPhysics
// moves by its velocity and gravity each frame. It does not collide with anything.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        // The engine's default cap on angular speed, radians per second.
        private const float k_maxAngularVelocity = 7f;

        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;

        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        // Velocity changes from forces added since the last physics step.
        private Vector3 m_pendingVelocity;
        private Vector3 m_pendingAngularVelocity;

        public float mass { get { return m_Mass; } set { m_Mass = Math.Max(1e-7f, value); } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }

        /// <summary>A Force acts for one fixed step, as the engine applies it at its next physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            m_pendingVelocity += VelocityChange(force, mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            m_pendingAngularVelocity += VelocityChange(transform.rotation * torque, mode);
        }

        /// <summary>Pushes away from the explosion (moved down by upwardsModifier), fading to 0 at the radius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 position = transform.position;
            float distance = (position - explosionPosition).magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = (position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        private Vector3 VelocityChange(Vector3 value, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse:
                    return value / m_Mass;
                case ForceMode.VelocityChange:
                    return value;
                case ForceMode.Acceleration:
                    return value * Time.fixedDeltaTime;
                default:
                    return value / m_Mass * Time.fixedDeltaTime;
            }
        }

        /// <summary>One physics step of <paramref name="dt"/> seconds (called by EngineHost.StepPhysics).</summary>
        internal void Integrate(float dt)
        {
            m_velocity += m_pendingVelocity;
            m_angularVelocity += m_pendingAngularVelocity;
            m_pendingVelocity = Vector3.zero;
            m_pendingAngularVelocity = Vector3.zero;
            if (m_UseGravity)
            {
                m_velocity += Physics.gravity * dt;
            }
            m_angularVelocity = Vector3.ClampMagnitude(m_angularVelocity * Mathf.Clamp01(1f - m_AngularDrag * dt), k_maxAngularVelocity);

            Transform t = transform;
            t.position = t.position + m_velocity * dt;
            float speed = m_angularVelocity.magnitude;
            if (speed > 1e-6f)
            {
                t.rotation = Quaternion.AngleAxis((float)(speed * dt * 180.0 / Math.PI), m_angularVelocity / speed) * t.rotation;
            }
        }
    }
}
