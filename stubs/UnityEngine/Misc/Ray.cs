// Stand-in for UnityEngine's Ray and RaycastHit (engine not present): plain data; a RaycastHit's
// collider stays null when nothing was hit.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_origin;
        private Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin { get { return m_origin; } set { m_origin = value; } }

        /// <summary>Always normalized.</summary>
        public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }

        public override string ToString() { return string.Format("Origin: {0}, Dir: {1}", m_origin, m_direction); }
    }

    public struct RaycastHit
    {
        private Vector3 m_point;
        private Vector3 m_normal;
        private float m_distance;
        private Collider m_collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_collider = collider;
            m_point = point;
            m_normal = normal;
            m_distance = distance;
        }

        public Vector3 point { get { return m_point; } set { m_point = value; } }
        public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
        public float distance { get { return m_distance; } set { m_distance = value; } }
        public Collider collider { get { return m_collider; } }
        /// <summary>
        /// Always the collider's transform here. Unity gives the attached Rigidbody's transform
        /// when there is one, so the two differ for a collider on a child of the Rigidbody.
        /// </summary>
        public Transform transform { get { return m_collider != null ? m_collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }
    }
}
