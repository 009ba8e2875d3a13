// Stand-in for Unity's 2D colliders (no physics engine here): each collider gives its world shape
// (its local shape moved by the Transform's world position, rotation and scale) to the point, circle
// and ray tests that Physics2D runs over the live colliders. No simulation, no contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        // World shape ---------------------------------------------------------------------------

        // The shape as world-space polygons (null for a circle).
        internal virtual List<Vector2[]> WorldPolygons() { return null; }

        internal Vector2 ToWorld(Vector2 local)
        {
            Vector3 w = transform.TransformPoint(new Vector3(local.x, local.y, 0f));
            return new Vector2(w.x, w.y);
        }

        internal float WorldZ => transform.position.z;

        internal virtual bool ContainsWorldPoint(Vector2 p)
        {
            var polys = WorldPolygons();
            if (polys == null) return false;
            bool inside = false;
            foreach (var poly in polys)
                if (Geometry2D.PointInPolygon(p, poly)) inside = !inside;
            return inside;
        }

        internal virtual bool OverlapsWorldCircle(Vector2 c, float r)
        {
            if (ContainsWorldPoint(c)) return true;
            var polys = WorldPolygons();
            if (polys == null) return false;
            foreach (var poly in polys)
                for (int i = 0; i < poly.Length; i++)
                    if (Geometry2D.DistanceToSegment(c, poly[i], poly[(i + 1) % poly.Length]) <= r) return true;
            return false;
        }

        // Distance along the (unit) direction to the first point of the shape; 0 when the origin is inside.
        internal virtual bool RaycastWorld(Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            distance = 0f;
            normal = Vector2.zero;
            if (ContainsWorldPoint(origin))
            {
                normal = -dir;
                return true;
            }
            var polys = WorldPolygons();
            if (polys == null) return false;
            bool hit = false;
            float best = maxDistance;
            foreach (var poly in polys)
            {
                for (int i = 0; i < poly.Length; i++)
                {
                    Vector2 a = poly[i], b = poly[(i + 1) % poly.Length];
                    if (Geometry2D.RaySegment(origin, dir, a, b, out float t) && t <= best)
                    {
                        best = t;
                        hit = true;
                        Vector2 e = b - a;
                        Vector2 n = new Vector2(e.y, -e.x).normalized;
                        if (Vector2.Dot(n, dir) > 0f) n = -n;
                        normal = n;
                    }
                }
            }
            distance = best;
            return hit;
        }

        internal virtual void WorldAabb(out Vector2 min, out Vector2 max)
        {
            var polys = WorldPolygons();
            Vector2 p0 = new Vector2(transform.position.x, transform.position.y);
            min = p0; max = p0;
            bool first = true;
            if (polys == null) return;
            foreach (var poly in polys)
                foreach (var p in poly)
                {
                    if (first) { min = p; max = p; first = false; }
                    else { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
                }
        }

        // Public API --------------------------------------------------------------------------------

        public Bounds bounds
        {
            get
            {
                WorldAabb(out Vector2 min, out Vector2 max);
                float z = WorldZ;
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, z),
                                  new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            return isActiveAndEnabled && ContainsWorldPoint(point);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override List<Vector2[]> WorldPolygons()
        {
            Vector2 h = size * 0.5f, o = offset;
            return new List<Vector2[]>
            {
                new[]
                {
                    ToWorld(new Vector2(o.x - h.x, o.y - h.y)),
                    ToWorld(new Vector2(o.x + h.x, o.y - h.y)),
                    ToWorld(new Vector2(o.x + h.x, o.y + h.y)),
                    ToWorld(new Vector2(o.x - h.x, o.y + h.y)),
                }
            };
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        private void WorldCircle(out Vector2 center, out float r)
        {
            center = ToWorld(offset);
            Vector3 s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        internal override bool ContainsWorldPoint(Vector2 p)
        {
            WorldCircle(out Vector2 c, out float r);
            return (p - c).sqrMagnitude <= r * r;
        }

        internal override bool OverlapsWorldCircle(Vector2 p, float pr)
        {
            WorldCircle(out Vector2 c, out float r);
            return (p - c).magnitude <= r + pr;
        }

        internal override bool RaycastWorld(Vector2 origin, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            WorldCircle(out Vector2 c, out float r);
            distance = 0f;
            normal = Vector2.zero;
            Vector2 m = origin - c;
            float cc = m.sqrMagnitude - r * r;
            if (cc <= 0f) { normal = -dir; return true; }
            float b = Vector2.Dot(m, dir);
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t > maxDistance) return false;
            distance = t;
            normal = (origin + dir * t - c).normalized;
            return true;
        }

        internal override void WorldAabb(out Vector2 min, out Vector2 max)
        {
            WorldCircle(out Vector2 c, out float r);
            min = new Vector2(c.x - r, c.y - r);
            max = new Vector2(c.x + r, c.y + r);
        }
    }

    internal static class Geometry2D
    {
        // Even-odd rule; points on the boundary count as inside.
        public static bool PointInPolygon(Vector2 p, Vector2[] poly)
        {
            bool inside = false;
            int n = poly.Length;
            if (n < 3) return false;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if (DistanceToSegment(p, a, b) <= 1e-6f) return true;
                if ((a.y > p.y) != (b.y > p.y))
                {
                    float x = (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x;
                    if (p.x < x) inside = !inside;
                }
            }
            return inside;
        }

        public static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2) : 0f;
            return (p - (a + ab * t)).magnitude;
        }

        // Ray origin + t*dir (dir unit) against segment ab; t >= 0.
        public static bool RaySegment(Vector2 origin, Vector2 dir, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 e = b - a;
            float denom = dir.x * e.y - dir.y * e.x;
            if (Math.Abs(denom) < 1e-12f) return false;
            Vector2 d = a - origin;
            float tr = (d.x * e.y - d.y * e.x) / denom;
            float u = (d.x * dir.y - d.y * dir.x) / denom;
            if (tr < 0f || u < 0f || u > 1f) return false;
            t = tr;
            return true;
        }
    }
}
