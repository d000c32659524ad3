// Stand-in for Unity's Collider2D, BoxCollider2D and EdgeCollider2D (engine not available here): shapes in the
// XY plane placed by the transform (position, rotation, scale), with bounds, the trigger flag and the body they
// belong to. Each shape is a list of convex pieces in world space: a box is one quad, an edge chain its segments.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();

        internal Collider2D() { all.Add(this); }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        /// <summary>The Rigidbody2D on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                List<Vector2[]> pieces = WorldPieces();
                Vector3 p = transform.position;
                if (pieces.Count == 0) return new Bounds(p, Vector3.zero);
                Vector2 min, max;
                Geometry2D.Aabb(pieces, out min, out max);
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, p.z), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        internal bool live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        /// <summary>The shape's convex pieces in world XY coordinates.</summary>
        internal List<Vector2[]> WorldPieces()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            var pieces = new List<Vector2[]>();
            foreach (Vector2[] local in LocalPieces())
            {
                var world = new Vector2[local.Length];
                for (int i = 0; i < local.Length; i++) world[i] = m.MultiplyPoint3x4(new Vector3(local[i].x + offset.x, local[i].y + offset.y, 0f));
                pieces.Add(world);
            }
            return pieces;
        }

        internal abstract IEnumerable<Vector2[]> LocalPieces();

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map) { all.Add(this); }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override IEnumerable<Vector2[]> LocalPieces()
        {
            float x = size.x * 0.5f, y = size.y * 0.5f;
            yield return new[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) };
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        Vector2[] pointsValue = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points { get { return (Vector2[])pointsValue.Clone(); } set { pointsValue = (Vector2[])value.Clone(); } }
        public int pointCount { get { return pointsValue.Length; } }

        internal override IEnumerable<Vector2[]> LocalPieces()
        {
            for (int i = 0; i + 1 < pointsValue.Length; i++) yield return new[] { pointsValue[i], pointsValue[i + 1] };
        }

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map)
        {
            base.OnCloned(original, map);
            pointsValue = (Vector2[])pointsValue.Clone();
        }
    }
}
