// Stand-in for UnityEngine.Physics (engine not present): ray, sphere, capsule and line casts and sphere
// overlaps against the plain collider shapes of live, active objects, with layer masks. Like the
// engine, a cast ignores colliders it starts inside; arrays are empty, never null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly Vector3 k_defaultGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity = k_defaultGravity;

        /// <summary>What QueryTriggerInteraction.UseGlobal means; the engine's default is true.</summary>
        public static bool queriesHitTriggers = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(Cast(origin, direction, maxDistance, 0f, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Results are sorted nearest first here. Unity does not order RaycastAll or
            // SphereCastAll results, so code that relies on this order may only work in this stub.
            return Cast(ray.origin, ray.direction, maxDistance, 0f, layerMask, queryTriggerInteraction).ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(ray.origin, ray.direction, maxDistance, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        /// <summary>Swept as spheres from point1, point2 and their midpoint.</summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Unity sweeps the whole capsule. Here, when the spheres do not overlap (half the
            // point1-point2 distance is more than twice the radius), a thin obstacle that meets
            // the body between them is missed.
            foreach (Vector3 origin in new[] { point1, point2, (point1 + point2) * 0.5f })
            {
                if (Cast(origin, direction, maxDistance, radius, layerMask, queryTriggerInteraction).Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if ((c.GetShape().ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        /// <summary>Enabled colliders on live, active objects (never on prefab assets).</summary>
        internal static List<Collider> LiveColliders()
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c.IsLive())
                {
                    result.Add(c);
                }
            }
            return result;
        }

        /// <summary>
        /// The project's collision matrix as far as the stand-in knows it: the Phased layer (a dodging
        /// character) passes through Character, Enemy and Phased; everything else collides.
        /// </summary>
        internal static bool LayersCollide(int a, int b)
        {
            const int characterLayers = (1 << 9) | (1 << 10) | (1 << 11);
            const int phased = 11;
            return !((a == phased && (characterLayers & (1 << b)) != 0) || (b == phased && (characterLayers & (1 << a)) != 0));
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide
                || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && (hitTriggers || !c.isTrigger))
                {
                    yield return c;
                }
            }
        }

        /// <summary>Every collider hit by a ray grown by <paramref name="radius"/>, nearest first.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f)
            {
                return hits;
            }
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                float distance;
                Vector3 normal;
                if (c.GetShape().Raycast(origin, dir, maxDistance, radius, out distance, out normal))
                {
                    hits.Add(new RaycastHit(c, origin + dir * distance - normal * radius, normal, distance));
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        private static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        internal static void ResetSettings()
        {
            gravity = k_defaultGravity;
            queriesHitTriggers = true;
        }
    }
}
