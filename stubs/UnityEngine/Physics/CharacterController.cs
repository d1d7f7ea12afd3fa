// Stand-in for UnityEngine's CharacterController, ControllerColliderHit and Collision (engine not
// present): Move shifts the transform, then pushes the controller's box out of solid colliders along the
// shortest axis, reports Below/Above/Sides and sends OnControllerColliderHit for each collider touched.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's CharacterController, which sweeps its capsule through the motion and slides
    /// along surfaces, stepping up by stepOffset and stopped by slopeLimit, this stub applies the
    /// whole motion first. It then pushes the controller out of overlaps using axis-aligned bounds
    /// only, and it has no step or slope handling.
    /// </summary>
    public class CharacterController : Collider
    {
        // A collider closer than this counts as touched (so a controller resting on the ground stays
        // grounded while it walks).
        private const float k_contactSkin = 0.01f;

        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private Vector3 m_Center = Vector3.zero;

        private Vector3 m_velocity;

        public float height { get { return m_Height; } set { m_Height = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        /// <summary>Displacement of the last Move divided by that frame's deltaTime.</summary>
        public Vector3 velocity { get { return m_velocity; } }

        internal override Shape GetShape()
        {
            return CapsuleShape(m_Center, m_Radius, m_Height, 1);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive())
            {
                return CollisionFlags.None;
            }

            Transform t = transform;
            Vector3 start = t.position;
            t.position = start + motion;

            CollisionFlags flags = CollisionFlags.None;
            List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
            List<Collider> solids = new List<Collider>();
            List<Bounds> solidBounds = new List<Bounds>();
            foreach (Collider c in Physics.LiveColliders())
            {
                if (!c.isTrigger && c.gameObject != gameObject && !c.transform.IsChildOf(t) && Physics.LayersCollide(gameObject.layer, c.gameObject.layer))
                {
                    solids.Add(c);
                    solidBounds.Add(c.bounds);
                }
            }

            // A few passes, since leaving one collider can push into another.
            for (int pass = 0; pass < 4; pass++)
            {
                bool pushed = false;
                for (int i = 0; i < solids.Count; i++)
                {
                    Collider c = solids[i];
                    Bounds mine = bounds;
                    Bounds other = solidBounds[i];
                    int axis;
                    float sign;
                    float depth;
                    if (!Contact(mine, other, out axis, out sign, out depth))
                    {
                        continue;
                    }
                    Vector3 normal = VectorMath.Axis(axis) * sign;
                    if (depth > 1e-5f)
                    {
                        t.position = t.position + normal * depth;
                        pushed = true;
                    }
                    flags |= axis != 1 ? CollisionFlags.Sides : (sign > 0f ? CollisionFlags.Below : CollisionFlags.Above);
                    if (hits.FindIndex(h => h.collider == c) < 0)
                    {
                        hits.Add(new ControllerColliderHit(this, c, other.ClosestPoint(mine.center), normal));
                    }
                }
                if (!pushed)
                {
                    break;
                }
            }

            m_velocity = Time.deltaTime > 0f ? (t.position - start) / Time.deltaTime : Vector3.zero;
            foreach (ControllerColliderHit hit in hits)
            {
                if (this != null && gameObject.activeInHierarchy)
                {
                    gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
                }
            }
            return flags;
        }

        /// <summary>
        /// Whether two boxes touch (overlap, or lie within the skin). If so: the axis of least penetration,
        /// the direction (+1/-1) that moves <paramref name="mine"/> out along it, and how far (0 if only
        /// touching).
        /// </summary>
        private static bool Contact(Bounds mine, Bounds other, out int axis, out float sign, out float depth)
        {
            axis = -1;
            sign = 1f;
            float least = float.PositiveInfinity;
            Vector3 lo = mine.min;
            Vector3 hi = mine.max;
            Vector3 olo = other.min;
            Vector3 ohi = other.max;
            for (int i = 0; i < 3; i++)
            {
                float up = VectorMath.Get(ohi, i) - VectorMath.Get(lo, i);
                float down = VectorMath.Get(hi, i) - VectorMath.Get(olo, i);
                float d = Math.Min(up, down);
                if (d < -k_contactSkin)
                {
                    depth = 0f;
                    return false;
                }
                if (d < least)
                {
                    least = d;
                    axis = i;
                    sign = up <= down ? 1f : -1f;
                }
            }
            depth = Math.Max(0f, least);
            return true;
        }
    }

    /// <summary>Argument of OnControllerColliderHit.</summary>
    public class ControllerColliderHit
    {
        /// <summary>
        /// Unity's ControllerColliderHit also exposes rigidbody, moveDirection and moveLength; this
        /// stub keeps only the controller, collider, point and normal.
        /// </summary>
        private readonly CharacterController m_controller;
        private readonly Collider m_collider;
        private readonly Vector3 m_point;
        private readonly Vector3 m_normal;

        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal)
        {
            m_controller = controller;
            m_collider = collider;
            m_point = point;
            m_normal = normal;
        }

        public CharacterController controller { get { return m_controller; } }
        public Collider collider { get { return m_collider; } }
        public GameObject gameObject { get { return m_collider != null ? m_collider.gameObject : null; } }
        public Transform transform { get { return m_collider != null ? m_collider.transform : null; } }
        public Vector3 point { get { return m_point; } }
        public Vector3 normal { get { return m_normal; } }
    }

    /// <summary>Argument of OnCollisionEnter; the stand-in sends no collision messages.</summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
