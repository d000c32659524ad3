// Stand-in for Unity's Collider, BoxCollider and SphereCollider (engine not available here): an oriented box or a
// sphere placed by the transform (position, rotation, lossyScale), with bounds, the trigger flag and its Rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Each collider joins a shared list when built or cloned. Subclasses give their world shape as
    /// a centre with either a radius or three rotated axes and half extents. For a box, bounds adds
    /// up each axis's absolute components times its half extent.
    /// </summary>
    public abstract class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        internal Collider() { all.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The Rigidbody on this object or the nearest parent.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Shape3 s = WorldShape();
                if (s.sphere) return new Bounds(s.center, Vector3.one * (2f * s.radius));
                Vector3 ext = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    ext += new Vector3(Math.Abs(s.axes[i].x), Math.Abs(s.axes[i].y), Math.Abs(s.axes[i].z)) * s.ext[i];
                return new Bounds(s.center, ext * 2f);
            }
        }

        internal bool live { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

        internal abstract Shape3 WorldShape();

        protected internal override void OnCloned(Object original, Dictionary<Object, Object> map) { all.Add(this); }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Shape3 WorldShape()
        {
            Quaternion q = transform.rotation;
            Vector3 s = Vector3.Scale(transform.lossyScale, size) * 0.5f;
            return new Shape3
            {
                center = transform.TransformPoint(center),
                axes = new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward },
                ext = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)),
            };
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape3 WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Shape3 { sphere = true, center = transform.TransformPoint(center), radius = radius * scale };
        }
    }
}
