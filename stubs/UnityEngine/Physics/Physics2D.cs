// Stand-in for Unity's Physics2D queries, RaycastHit2D and Collision2D (engine not available here): rays, box casts
// and circle casts really tested against the live 2D colliders of the scene, filtered by layer mask, nearest first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's RaycastHit2D, this struct has no centroid and no implicit conversion to bool,
    /// so a hit can only be tested through its collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    /// <summary>
    /// Unity's Collision2D also gives contact points and relative velocity, while this one holds
    /// only the other collider and what hangs off it.
    /// </summary>
    public class Collision2D
    {
        internal Collision2D(Collider2D other) { collider = other; }

        /// <summary>The other collider of the contact.</summary>
        public Collider2D collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
    }

    /// <summary>
    /// Of Unity's Physics2D queries only the three NonAlloc casts are here, with no Raycast,
    /// BoxCast, CircleCast or overlap methods and no depth limits.
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        /// <summary>Whether queries report trigger colliders (Unity's default: they do).</summary>
        public static bool queriesHitTriggers = true;

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            Vector2[] point = { origin };
            return Query(results, distance, layerMask, piece =>
            {
                float t; Vector2 n; bool start;
                if (!Geometry2D.Sweep(point, dir, distance, piece, out t, out n, out start)) return null;
                // A ray starting inside a collider reports it at its origin, facing back along the ray.
                return start ? new Contact(0f, origin, -dir) : new Contact(t, origin + dir * t, n);
            });
        }

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            float rad = angle * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            Vector2 ax = new Vector2(cos, sin) * (size.x * 0.5f), ay = new Vector2(-sin, cos) * (size.y * 0.5f);
            Vector2[] box = { origin - ax - ay, origin + ax - ay, origin + ax + ay, origin - ax + ay };
            return Query(results, distance, layerMask, piece =>
            {
                float t; Vector2 n; bool start;
                if (!Geometry2D.Sweep(box, dir, distance, piece, out t, out n, out start)) return null;
                Vector2 shift = dir * t;
                Vector2[] moved = box.Select(p => p + shift).ToArray();
                return new Contact(t, Geometry2D.ContactPoint(moved, piece, n), n);
            });
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            return Query(results, distance, layerMask, piece =>
            {
                float t; Vector2 p, n;
                return Geometry2D.CircleCast(origin, radius, dir, distance, piece, out t, out p, out n) ? new Contact(t, p, n) : null;
            });
        }

        internal class Contact
        {
            internal readonly float t;
            internal readonly Vector2 point, normal;
            internal Contact(float t, Vector2 point, Vector2 normal) { this.t = t; this.point = point; this.normal = normal; }
        }

        /// <summary>Runs a test against every piece of every live collider on the mask; one hit per collider, nearest first.</summary>
        static int Query(RaycastHit2D[] results, float distance, int layerMask, Func<Vector2[], Contact> test)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Collider2D.all.ToArray())
            {
                if (!c.live || (layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !queriesHitTriggers)) continue;
                Contact best = null;
                foreach (Vector2[] piece in c.WorldPieces())
                {
                    Contact hit = test(piece);
                    if (hit != null && (best == null || hit.t < best.t)) best = hit;
                }
                if (best == null) continue;
                float fraction = distance > 0f && !float.IsInfinity(distance) ? best.t / distance : 0f;
                hits.Add(new RaycastHit2D { point = best.point, normal = best.normal, distance = best.t, fraction = fraction, collider = c });
            }
            int count = 0;
            foreach (RaycastHit2D hit in hits.OrderBy(h => h.distance))
            {
                if (count == results.Length) break;
                results[count++] = hit;
            }
            return count;
        }
    }
}
