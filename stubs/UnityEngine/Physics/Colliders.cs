// Stand-in for UnityEngine's Collider family (engine not present): each collider is a plain shape
// (oriented box or capsule, a sphere being a capsule of zero length) placed by its transform; used by
// Physics queries, CharacterController.Move and the trigger messages of EngineHost.StepPhysics.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>World-space axis-aligned box around the shape.</summary>
        public Bounds bounds { get { return GetShape().Bounds(); } }

        /// <summary>
        /// This reads bounds, which this stub computes even for a disabled collider or an inactive
        /// object. Unity gives an empty box in those cases.
        /// </summary>
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        /// <summary>The world shape; a collider with no shape of its own is a point at its transform.</summary>
        internal virtual Shape GetShape()
        {
            return Shape.Capsule(transform.position, transform.position, 0f);
        }

        /// <summary>Takes part in queries and triggers: enabled, on a live active object.</summary>
        internal bool IsLive()
        {
            return this != null && m_Enabled && gameObject.activeInHierarchy;
        }

        internal static float MaxAbs(float a, float b)
        {
            return Math.Max(Math.Abs(a), Math.Abs(b));
        }

        internal Shape CapsuleShape(Vector3 localCenter, float radius, float height, int direction)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 axis = VectorMath.Axis(direction);
            float axisScale = Math.Abs(VectorMath.Get(scale, direction));
            float radiusScale = direction == 0 ? MaxAbs(scale.y, scale.z) : (direction == 2 ? MaxAbs(scale.x, scale.y) : MaxAbs(scale.x, scale.z));
            float worldRadius = radius * radiusScale;
            float half = Math.Max(0f, height * axisScale * 0.5f - worldRadius);
            Vector3 c = transform.TransformPoint(localCenter);
            Vector3 worldAxis = transform.TransformDirection(axis) * half;
            return Shape.Capsule(c + worldAxis, c - worldAxis, worldRadius);
        }

        internal Shape BoxShape(Vector3 localCenter, Vector3 size)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 half = new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)) * 0.5f;
            return Shape.Box(transform.TransformPoint(localCenter), transform.rotation, half);
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Shape GetShape()
        {
            return BoxShape(m_Center, m_Size);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Shape GetShape()
        {
            Vector3 scale = transform.lossyScale;
            Vector3 c = transform.TransformPoint(m_Center);
            return Shape.Capsule(c, c, m_Radius * Math.Max(MaxAbs(scale.x, scale.y), Math.Abs(scale.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Shape GetShape()
        {
            return CapsuleShape(m_Center, m_Radius, m_Height, m_Direction);
        }
    }

    /// <summary>Treated as the box of its mesh's bounds (a unit cube when it has no mesh).</summary>
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        internal override Shape GetShape()
        {
            // Unity's MeshCollider with no mesh collides with nothing, and with a mesh it collides
            // against the mesh's own geometry. Here both cases become a box, so queries can hit
            // empty space inside the mesh's bounds.
            Bounds b = m_Mesh != null ? m_Mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
            return BoxShape(b.center, b.size);
        }
    }

    /// <summary>
    /// A world shape: an oriented box (centre, rotation, half extents) or a capsule (segment A-B and a
    /// radius; a sphere when A == B).
    /// </summary>
    internal struct Shape
    {
        public bool IsBox;
        public Vector3 Center;
        public Vector3 AxisX;
        public Vector3 AxisY;
        public Vector3 AxisZ;
        public Vector3 Half;
        public Vector3 A;
        public Vector3 B;
        public float Radius;

        public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            Shape s = new Shape();
            s.IsBox = true;
            s.Center = center;
            s.AxisX = rotation * Vector3.right;
            s.AxisY = rotation * Vector3.up;
            s.AxisZ = rotation * Vector3.forward;
            s.Half = half;
            return s;
        }

        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
        {
            Shape s = new Shape();
            s.A = a;
            s.B = b;
            s.Center = (a + b) * 0.5f;
            s.Radius = radius;
            return s;
        }

        private Vector3 Axis(int i)
        {
            return i == 0 ? AxisX : (i == 1 ? AxisY : AxisZ);
        }

        public Bounds Bounds()
        {
            Bounds result = new Bounds();
            if (IsBox)
            {
                Vector3 e = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = Axis(i) * VectorMath.Get(Half, i);
                    e += new Vector3(Math.Abs(a.x), Math.Abs(a.y), Math.Abs(a.z));
                }
                result.center = Center;
                result.extents = e;
            }
            else
            {
                Vector3 r = new Vector3(Radius, Radius, Radius);
                result.SetMinMax(VectorMath.Min(A, B) - r, VectorMath.Max(A, B) + r);
            }
            return result;
        }

        /// <summary>The point itself when inside the shape, else the nearest point on its surface.</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (IsBox)
            {
                Vector3 d = p - Center;
                Vector3 result = Center;
                for (int i = 0; i < 3; i++)
                {
                    result += Axis(i) * Mathf.Clamp(Vector3.Dot(d, Axis(i)), -VectorMath.Get(Half, i), VectorMath.Get(Half, i));
                }
                return result;
            }
            Vector3 q = ClosestOnSegment(p);
            Vector3 off = p - q;
            return off.sqrMagnitude <= Radius * Radius ? p : q + off.normalized * Radius;
        }

        public Vector3 ClosestOnSegment(Vector3 p)
        {
            Vector3 ab = B - A;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 1e-12f ? Mathf.Clamp01(Vector3.Dot(p - A, ab) / len2) : 0f;
            return A + ab * t;
        }

        /// <summary>
        /// Ray (unit direction) against the shape grown by <paramref name="inflate"/> (a sphere cast).
        /// Like the engine, a ray starting inside the shape does not hit it.
        /// </summary>
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return IsBox
                ? RaycastBox(origin, dir, maxDistance, inflate, ref distance, ref normal)
                : RaycastCapsule(origin, dir, maxDistance, Radius + inflate, ref distance, ref normal);
        }

        private bool RaycastBox(Vector3 origin, Vector3 dir, float maxDistance, float inflate, ref float distance, ref Vector3 normal)
        {
            float tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            Vector3 d = origin - Center;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = Axis(i);
                float o = Vector3.Dot(d, axis);
                float v = Vector3.Dot(dir, axis);
                // The sphere cast grows the box by the radius on every axis, which keeps its
                // square corners. Unity sweeps a true sphere, whose sum with the box has rounded
                // edges, so near an edge or corner this can hit earlier than Unity, or where Unity
                // misses.
                float h = VectorMath.Get(Half, i) + inflate;
                if (Math.Abs(v) < 1e-9f)
                {
                    if (o < -h || o > h)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h - o) / v;
                float t2 = (h - o) / v;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    enterAxis = i;
                    enterSign = sign;
                }
                tExit = Math.Min(tExit, t2);
            }
            if (enterAxis < 0 || tEnter < 0f || tEnter > tExit || tEnter > maxDistance)
            {
                return false;
            }
            distance = tEnter;
            normal = Axis(enterAxis) * enterSign;
            return true;
        }

        private bool RaycastCapsule(Vector3 origin, Vector3 dir, float maxDistance, float radius, ref float distance, ref Vector3 normal)
        {
            if ((origin - ClosestOnSegment(origin)).sqrMagnitude <= radius * radius)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            RaySphere(origin, dir, A, radius, ref best);
            RaySphere(origin, dir, B, radius, ref best);

            // Cylinder body between the end caps.
            Vector3 ba = B - A;
            Vector3 oa = origin - A;
            float baba = Vector3.Dot(ba, ba);
            float bard = Vector3.Dot(ba, dir);
            float a = baba - bard * bard;
            if (baba > 1e-12f && a > 1e-9f)
            {
                float baoa = Vector3.Dot(ba, oa);
                float b = baba * Vector3.Dot(dir, oa) - baoa * bard;
                float c = baba * Vector3.Dot(oa, oa) - baoa * baoa - radius * radius * baba;
                float h = b * b - a * c;
                if (h >= 0f)
                {
                    float t = (-b - (float)Math.Sqrt(h)) / a;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba && t < best)
                    {
                        best = t;
                    }
                }
            }
            if (best > maxDistance)
            {
                return false;
            }
            distance = best;
            Vector3 p = origin + dir * best;
            normal = (p - ClosestOnSegment(p)).normalized;
            return true;
        }

        private static void RaySphere(Vector3 origin, Vector3 dir, Vector3 center, float radius, ref float best)
        {
            Vector3 oc = origin - center;
            float b = Vector3.Dot(dir, oc);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float h = b * b - c;
            if (h < 0f)
            {
                return;
            }
            float t = -b - (float)Math.Sqrt(h);
            if (t >= 0f && t < best)
            {
                best = t;
            }
        }
    }
}
