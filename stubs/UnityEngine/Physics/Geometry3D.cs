// Part of the stand-in for Unity's 3D physics (engine not available here): exact ray and sphere sweeps against
// oriented boxes and spheres, closest points and separations. A swept sphere is a ray against the shape grown by
// the radius: for a box, the union of its three face-grown boxes, twelve edge cylinders and eight corner spheres.
using System;

namespace UnityEngine
{
    /// <summary>A collider's world shape: a sphere (center, radius) or a box (center, unit axes, half extents).</summary>
    internal sealed class Shape3
    {
        internal bool sphere;
        internal Vector3 center;
        internal float radius;
        internal Vector3[] axes;
        internal Vector3 ext;

        Vector3 Local(Vector3 p)
        {
            Vector3 d = p - center;
            return new Vector3(Vector3.Dot(d, axes[0]), Vector3.Dot(d, axes[1]), Vector3.Dot(d, axes[2]));
        }

        Vector3 World(Vector3 local) { return center + axes[0] * local.x + axes[1] * local.y + axes[2] * local.z; }

        /// <summary>The shape's point closest to p (p itself when inside).</summary>
        internal Vector3 ClosestPoint(Vector3 p)
        {
            if (sphere)
            {
                Vector3 d = p - center;
                return d.magnitude <= radius ? p : center + d.normalized * radius;
            }
            Vector3 l = Local(p);
            return World(new Vector3(Mathf.Clamp(l.x, -ext.x, ext.x), Mathf.Clamp(l.y, -ext.y, ext.y), Mathf.Clamp(l.z, -ext.z, ext.z)));
        }

        /// <summary>Entry distance of the ray (unit d) when its origin is outside; NaN when it starts inside.</summary>
        internal float Ray(Vector3 o, Vector3 d, out Vector3 normal)
        {
            normal = Vector3.zero;
            if (sphere)
            {
                if ((o - center).magnitude <= radius) return float.NaN;
                float t = RaySphere(o, d, center, radius);
                if (!float.IsInfinity(t)) normal = (o + d * t - center).normalized;
                return t;
            }
            int axis; float sign;
            float tb = RayBox(Local(o), new Vector3(Vector3.Dot(d, axes[0]), Vector3.Dot(d, axes[1]), Vector3.Dot(d, axes[2])), ext, out axis, out sign);
            if (tb < 0f) return float.NaN;
            if (axis >= 0) normal = axes[axis] * sign;
            return tb;
        }

        /// <summary>Distance a sphere (o, r) travels along unit d before touching; 0 when it already does.</summary>
        internal float SphereSweep(Vector3 o, float r, Vector3 d)
        {
            if ((ClosestPoint(o) - o).magnitude <= r) return 0f;
            if (sphere) return RaySphere(o, d, center, radius + r);
            Vector3 lo = Local(o), ld = new Vector3(Vector3.Dot(d, axes[0]), Vector3.Dot(d, axes[1]), Vector3.Dot(d, axes[2]));
            float best = float.PositiveInfinity;
            int axis; float sign;
            for (int k = 0; k < 3; k++)
            {
                Vector3 grown = ext;
                grown[k] += r;
                float t = RayBox(lo, ld, grown, out axis, out sign);
                if (t >= 0f) best = Math.Min(best, t);
                int i = (k + 1) % 3, j = (k + 2) % 3;
                float a = ld[i] * ld[i] + ld[j] * ld[j];
                for (int si = -1; si <= 1; si += 2)
                    for (int sj = -1; sj <= 1; sj += 2)
                    {
                        // Edge along axis k at (si * ext[i], sj * ext[j]): a circle of radius r in the i-j plane.
                        float fi = lo[i] - si * ext[i], fj = lo[j] - sj * ext[j];
                        float b = fi * ld[i] + fj * ld[j], c = fi * fi + fj * fj - r * r, disc = b * b - a * c;
                        if (a < 1e-12f || disc < 0f) continue;
                        float te = (-b - (float)Math.Sqrt(disc)) / a;
                        if (te >= 0f && Math.Abs(lo[k] + ld[k] * te) <= ext[k]) best = Math.Min(best, te);
                    }
            }
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 p = new Vector3((corner & 1) != 0 ? ext.x : -ext.x, (corner & 2) != 0 ? ext.y : -ext.y, (corner & 4) != 0 ? ext.z : -ext.z);
                best = Math.Min(best, RaySphere(lo, ld, p, r));
            }
            return best;
        }

        /// <summary>Gap between two shapes (negative or 0 when they overlap); boxes by separating axes.</summary>
        internal static float Separation(Shape3 a, Shape3 b)
        {
            if (a.sphere && b.sphere) return (a.center - b.center).magnitude - a.radius - b.radius;
            if (a.sphere || b.sphere)
            {
                Shape3 s = a.sphere ? a : b, box = a.sphere ? b : a;
                return (box.ClosestPoint(s.center) - s.center).magnitude - s.radius;
            }
            float sep = float.NegativeInfinity;
            Vector3 between = b.center - a.center;
            for (int n = 0; n < 15; n++)
            {
                Vector3 axis = n < 3 ? a.axes[n] : n < 6 ? b.axes[n - 3] : Vector3.Cross(a.axes[(n - 6) / 3], b.axes[(n - 6) % 3]);
                if (axis.sqrMagnitude < 1e-8f) continue;
                axis = axis.normalized;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += a.ext[i] * Math.Abs(Vector3.Dot(a.axes[i], axis));
                    rb += b.ext[i] * Math.Abs(Vector3.Dot(b.axes[i], axis));
                }
                sep = Math.Max(sep, Math.Abs(Vector3.Dot(between, axis)) - ra - rb);
            }
            return sep;
        }

        /// <summary>Ray (unit d) against a sphere from outside: entry t, or infinity.</summary>
        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 f = o - c;
            float b = Vector3.Dot(f, d), cc = f.sqrMagnitude - r * r, disc = b * b - cc;
            if (cc <= 0f || disc < 0f || b > 0f) return float.PositiveInfinity;
            return -b - (float)Math.Sqrt(disc);
        }

        /// <summary>Slab test of a local ray against the box of half extents e: entry t (negative: starts inside), the
        /// entry face's axis and sign; infinity on a miss.</summary>
        static float RayBox(Vector3 o, Vector3 d, Vector3 e, out int axis, out float sign)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            axis = -1; sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (Math.Abs(o[i]) > e[i]) return float.PositiveInfinity;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; sign = d[i] > 0f ? -1f : 1f; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return float.PositiveInfinity;
            }
            if (tMax < 0f) return float.PositiveInfinity;
            return tMin < 0f ? -1f : tMin;
        }
    }
}
