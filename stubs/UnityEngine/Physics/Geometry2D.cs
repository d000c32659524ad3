// Part of the stand-in for Unity's 2D physics (engine not available here): exact tests between convex pieces in the
// XY plane (a point, a segment or a convex polygon). Sweeps use the separating axes with motion (a box or point
// against a piece); circles are swept as rays against the piece grown by the radius (offset sides and corner circles).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Geometry2D
    {
        /// <summary>Gaps below this count as touching (float noise of positions placed exactly on a face).</summary>
        internal const float Touch = 1e-4f;

        internal static void Aabb(List<Vector2[]> pieces, out Vector2 min, out Vector2 max)
        {
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector2[] piece in pieces)
                foreach (Vector2 p in piece) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
        }

        static void Axes(Vector2[] piece, List<Vector2> axes)
        {
            int edges = piece.Length == 2 ? 1 : piece.Length < 2 ? 0 : piece.Length;
            for (int i = 0; i < edges; i++)
            {
                Vector2 e = (piece[(i + 1) % piece.Length] - piece[i]).normalized;
                if (e == Vector2.zero) continue;
                axes.Add(new Vector2(-e.y, e.x));
                // A segment also separates along its own line (needed against a point or a parallel segment).
                if (piece.Length == 2) axes.Add(e);
            }
        }

        static void Project(Vector2[] piece, Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue; max = float.MinValue;
            foreach (Vector2 p in piece) { float d = Vector2.Dot(p, axis); min = Math.Min(min, d); max = Math.Max(max, d); }
        }

        /// <summary>
        /// Moves piece a along unit dir (zero: no motion) up to maxDist and finds the first contact with piece b.
        /// When they already overlap at the start, t is 0 and normal the shortest way out for a; otherwise normal is
        /// b's face normal at the contact, pointing back at a.
        /// </summary>
        internal static bool Sweep(Vector2[] a, Vector2 dir, float maxDist, Vector2[] b, out float t, out Vector2 normal, out bool startOverlap)
        {
            var axes = new List<Vector2>();
            Axes(a, axes);
            Axes(b, axes);
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity, minPen = float.PositiveInfinity;
            Vector2 enterNormal = -dir, penNormal = Vector2.up;
            t = 0f; normal = Vector2.zero; startOverlap = false;
            foreach (Vector2 n in axes)
            {
                float aMin, aMax, bMin, bMax;
                Project(a, n, out aMin, out aMax);
                Project(b, n, out bMin, out bMax);
                float up = bMax - aMin, down = aMax - bMin;
                if (Math.Min(up, down) < minPen) { minPen = Math.Min(up, down); penNormal = up <= down ? n : -n; }
                float v = Vector2.Dot(dir, n);
                if (Math.Abs(v) < 1e-9f)
                {
                    if (aMax < bMin - Touch || aMin > bMax + Touch) return false;
                    continue;
                }
                float t0 = (v > 0f ? bMin - aMax : bMax - aMin) / v;
                float t1 = (v > 0f ? bMax - aMin : bMin - aMax) / v;
                if (t0 > tEnter) { tEnter = t0; enterNormal = v > 0f ? -n : n; }
                tExit = Math.Min(tExit, t1);
                if (tEnter > tExit) return false;
            }
            if (tExit < 0f || tEnter > maxDist) return false;
            startOverlap = tEnter <= 0f;
            t = startOverlap ? 0f : tEnter;
            normal = startOverlap ? penNormal : enterNormal;
            return true;
        }

        /// <summary>Middle of the touching features of a and b, given normal n pointing from b to a: on b's face.</summary>
        internal static Vector2 ContactPoint(Vector2[] a, Vector2[] b, Vector2 n)
        {
            Vector2 tangent = new Vector2(-n.y, n.x);
            float aMin, aMax, bMin, bMax;
            Project(a, n, out aMin, out aMax);
            Project(b, n, out bMin, out bMax);
            float a0 = float.MaxValue, a1 = float.MinValue, b0 = float.MaxValue, b1 = float.MinValue;
            foreach (Vector2 p in a)
                if (Vector2.Dot(p, n) <= aMin + Touch) { float s = Vector2.Dot(p, tangent); a0 = Math.Min(a0, s); a1 = Math.Max(a1, s); }
            foreach (Vector2 p in b)
                if (Vector2.Dot(p, n) >= bMax - Touch) { float s = Vector2.Dot(p, tangent); b0 = Math.Min(b0, s); b1 = Math.Max(b1, s); }
            float lo = Math.Max(a0, b0), hi = Math.Min(a1, b1);
            float mid = lo <= hi ? (lo + hi) * 0.5f : (a0 + a1) * 0.5f;
            return n * bMax + tangent * mid;
        }

        static bool Inside(Vector2[] piece, Vector2 p)
        {
            if (piece.Length < 3) return false;
            int sign = 0;
            for (int i = 0; i < piece.Length; i++)
            {
                Vector2 e = piece[(i + 1) % piece.Length] - piece[i], d = p - piece[i];
                float cross = e.x * d.y - e.y * d.x;
                int s = cross > 0f ? 1 : cross < 0f ? -1 : 0;
                if (s != 0 && sign != 0 && s != sign) return false;
                if (s != 0) sign = s;
            }
            return true;
        }

        static Vector2 ClosestOnSegment(Vector2 p, Vector2 s0, Vector2 s1)
        {
            Vector2 e = s1 - s0;
            float len2 = e.sqrMagnitude;
            float u = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(p - s0, e) / len2) : 0f;
            return s0 + e * u;
        }

        /// <summary>Closest point of the piece's outline to p.</summary>
        internal static Vector2 ClosestOnOutline(Vector2[] piece, Vector2 p)
        {
            if (piece.Length == 1) return piece[0];
            Vector2 best = piece[0];
            float bestD = float.MaxValue;
            int edges = piece.Length == 2 ? 1 : piece.Length;
            for (int i = 0; i < edges; i++)
            {
                Vector2 q = ClosestOnSegment(p, piece[i], piece[(i + 1) % piece.Length]);
                float d = (q - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = q; }
            }
            return best;
        }

        /// <summary>Distance between two pieces, 0 when they overlap.</summary>
        internal static float Distance(Vector2[] a, Vector2[] b)
        {
            float t; Vector2 n; bool start;
            if (Sweep(a, Vector2.zero, 0f, b, out t, out n, out start)) return 0f;
            float best = float.MaxValue;
            foreach (Vector2 p in a) best = Math.Min(best, (ClosestOnOutline(b, p) - p).magnitude);
            foreach (Vector2 p in b) best = Math.Min(best, (ClosestOnOutline(a, p) - p).magnitude);
            return best;
        }

        /// <summary>First t >= 0 where the ray o + d t enters the circle (c, r), if the origin is outside it.</summary>
        static float RayCircle(Vector2 o, Vector2 d, Vector2 c, float r)
        {
            Vector2 f = o - c;
            float b = Vector2.Dot(f, d), cc = f.sqrMagnitude - r * r, disc = b * b - cc;
            if (cc < 0f || disc < 0f || b > 0f) return float.PositiveInfinity;
            return -b - (float)Math.Sqrt(disc);
        }

        /// <summary>First t >= 0 where the ray crosses segment s0-s1 (parallel rays never do).</summary>
        static float RaySegment(Vector2 o, Vector2 d, Vector2 s0, Vector2 s1)
        {
            Vector2 e = s1 - s0;
            float denom = d.x * e.y - d.y * e.x;
            if (Math.Abs(denom) < 1e-12f) return float.PositiveInfinity;
            Vector2 w = s0 - o;
            float t = (w.x * e.y - w.y * e.x) / denom, u = (w.x * d.y - w.y * d.x) / denom;
            return t >= 0f && u >= 0f && u <= 1f ? t : float.PositiveInfinity;
        }

        /// <summary>
        /// Sweeps the circle (c, r) along unit dir against a piece. Returns the travelled distance (0 when it starts
        /// overlapping), the contact point on the piece and the normal from it towards the circle's centre.
        /// </summary>
        internal static bool CircleCast(Vector2 c, float r, Vector2 dir, float maxDist, Vector2[] piece, out float t, out Vector2 point, out Vector2 normal)
        {
            point = ClosestOnOutline(piece, c);
            bool inside = Inside(piece, c);
            if (inside || (point - c).magnitude <= r + Touch)
            {
                t = 0f;
                Vector2 away = inside ? point - c : c - point;
                normal = away.sqrMagnitude > 0f ? away.normalized : -dir;
                return true;
            }
            t = float.PositiveInfinity;
            if (dir != Vector2.zero)
            {
                int edges = piece.Length == 2 ? 1 : piece.Length < 2 ? 0 : piece.Length;
                for (int i = 0; i < edges; i++)
                {
                    Vector2 s0 = piece[i], s1 = piece[(i + 1) % piece.Length], e = (s1 - s0).normalized;
                    Vector2 side = new Vector2(-e.y, e.x) * r;
                    t = Math.Min(t, Math.Min(RaySegment(c, dir, s0 + side, s1 + side), RaySegment(c, dir, s0 - side, s1 - side)));
                }
                foreach (Vector2 p in piece) t = Math.Min(t, RayCircle(c, dir, p, r));
            }
            normal = Vector2.zero;
            if (t > maxDist) return false;
            Vector2 centre = c + dir * t;
            point = ClosestOnOutline(piece, centre);
            normal = (centre - point).normalized;
            return true;
        }
    }
}
