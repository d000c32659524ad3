// Stand-in for Unity's Physics queries, RaycastHit and Collision (engine not available here): rays and sphere
// casts really tested against the live 3D colliders of the scene, filtered by layer mask, nearest first. As in
// Unity, a ray starting inside a collider misses it, and a sphere already touching one at its start reports it
// at distance 0 with the zero point and the normal against the cast direction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }

        /// <summary>The other collider of the contact.</summary>
        public Collider collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>Whether queries report trigger colliders (Unity's default: they do).</summary>
        public static bool queriesHitTriggers = true;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector3 o = ray.origin, d = ray.direction;
            return Query(maxDistance, layerMask, s =>
            {
                Vector3 n;
                float t = s.Ray(o, d, out n);
                return float.IsNaN(t) || t > maxDistance ? (RaycastHit?)null : new RaycastHit { point = o + d * t, normal = n, distance = t };
            }).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return SphereCast(origin, radius, direction, maxDistance, layerMask).ToArray();
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            int count = 0;
            foreach (RaycastHit hit in SphereCast(origin, radius, direction, maxDistance, layerMask))
            {
                if (count == results.Length) break;
                results[count++] = hit;
            }
            return count;
        }

        static List<RaycastHit> SphereCast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 d = direction.normalized;
            return Query(maxDistance, layerMask, s =>
            {
                float t = s.SphereSweep(origin, radius, d);
                if (t > maxDistance) return null;
                if (t == 0f) return new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f };
                Vector3 centre = origin + d * t, point = s.ClosestPoint(centre);
                return new RaycastHit { point = point, normal = (centre - point).normalized, distance = t };
            });
        }

        static List<RaycastHit> Query(float maxDistance, int layerMask, Func<Shape3, RaycastHit?> test)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Collider.all.ToArray())
            {
                if (!c.live || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !queriesHitTriggers)) continue;
                RaycastHit? hit = test(c.WorldShape());
                if (hit == null) continue;
                RaycastHit h = hit.Value;
                h.collider = c;
                hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToList();
        }
    }
}
