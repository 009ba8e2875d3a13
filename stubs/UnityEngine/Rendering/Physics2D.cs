// Stand-in for Unity's Physics2D queries (no physics engine here): circle and ray tests
// over the world shapes of the live 2D colliders (enabled, on active objects, in the layer mask).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;
        private float m_Fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
        }

        public Collider2D collider => m_Collider;
        /// <summary>
        /// This is always the collider's own Transform; Unity gives the Transform of the collider's
        /// attached Rigidbody2D when it has one, which may be a parent object.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector2 point { get => m_Point; set => m_Point = value; }
        public Vector2 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public float fraction { get => m_Fraction; set => m_Fraction = value; }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        private static List<Collider2D> Live(int layerMask, float minDepth, float maxDepth)
        {
            var result = new List<Collider2D>();
            foreach (var c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                if (c == null || !c.isActiveAndEnabled) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float z = c.WorldZ;
                if (z < minDepth || z > maxDepth) continue;
                result.Add(c);
            }
            return result;
        }

        private static Collider2D[] ByDepth(List<Collider2D> list)
        {
            var arr = list.ToArray();
            var keys = new float[arr.Length];
            for (int i = 0; i < arr.Length; i++) keys[i] = arr[i].WorldZ;
            // Stable sort by increasing z, as Unity orders the overlap results.
            var idx = new int[arr.Length];
            for (int i = 0; i < idx.Length; i++) idx[i] = i;
            Array.Sort(idx, (a, b) => keys[a] != keys[b] ? keys[a].CompareTo(keys[b]) : a.CompareTo(b));
            var sorted = new Collider2D[arr.Length];
            for (int i = 0; i < idx.Length; i++) sorted[i] = arr[idx[i]];
            return sorted;
        }

        // Circles ------------------------------------------------------------------------------------

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<Collider2D>();
            foreach (var c in Live(layerMask, minDepth, maxDepth))
                if (c.OverlapsWorldCircle(point, radius)) hits.Add(c);
            return ByDepth(hits);
        }

        // 2D rays ------------------------------------------------------------------------------------

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) { return Raycast(origin, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth) { return Raycast(origin, direction, distance, layerMask, minDepth, float.PositiveInfinity); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            var all = RaycastAll(origin, direction, distance, layerMask, minDepth, maxDepth);
            return all.Length > 0 ? all[0] : default(RaycastHit2D);
        }

        // A zero direction tests the origin point only (distance 0), as Unity does.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            var hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            Vector2 dir = len > 1e-9f ? direction / len : Vector2.zero;
            foreach (var c in Live(layerMask, minDepth, maxDepth))
            {
                if (dir == Vector2.zero)
                {
                    if (c.ContainsWorldPoint(origin)) hits.Add(new RaycastHit2D(c, origin, Vector2.zero, 0f, 0f));
                    continue;
                }
                if (!queriesStartInColliders && c.ContainsWorldPoint(origin)) continue;
                if (c.RaycastWorld(origin, dir, distance, out float d, out Vector2 n))
                {
                    float fraction = float.IsInfinity(distance) || distance == 0f ? 0f : d / distance;
                    hits.Add(new RaycastHit2D(c, origin + dir * d, n, d, fraction));
                }
            }
            var arr = hits.ToArray();
            SortByDistance(arr);
            return arr;
        }

        private static void SortByDistance(RaycastHit2D[] arr)
        {
            var idx = new int[arr.Length];
            for (int i = 0; i < idx.Length; i++) idx[i] = i;
            var copy = (RaycastHit2D[])arr.Clone();
            Array.Sort(idx, (a, b) =>
            {
                int byDistance = copy[a].distance.CompareTo(copy[b].distance);
                if (byDistance != 0) return byDistance;
                int byDepth = copy[a].collider.WorldZ.CompareTo(copy[b].collider.WorldZ);
                return byDepth != 0 ? byDepth : a.CompareTo(b);
            });
            for (int i = 0; i < idx.Length; i++) arr[i] = copy[idx[i]];
        }

        // 3D rays against the 2D shapes, each in the plane z = its Transform's z ---------------------

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray) { return GetRayIntersectionAll(ray, float.PositiveInfinity, DefaultRaycastLayers); }

        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            Vector3 o = ray.origin, d = ray.direction;
            foreach (var c in Live(layerMask, float.NegativeInfinity, float.PositiveInfinity))
            {
                float z = c.WorldZ;
                float t;
                if (Math.Abs(d.z) < 1e-9f)
                {
                    if (Math.Abs(o.z - z) > 1e-6f) continue;
                    t = 0f;
                }
                else
                {
                    t = (z - o.z) / d.z;
                }
                if (t < 0f || t > distance) continue;
                Vector3 p = o + d * t;
                Vector2 p2 = new Vector2(p.x, p.y);
                if (c.ContainsWorldPoint(p2))
                {
                    float fraction = float.IsInfinity(distance) || distance == 0f ? 0f : t / distance;
                    hits.Add(new RaycastHit2D(c, p2, new Vector2(-d.x, -d.y), t, fraction));
                }
            }
            var arr = hits.ToArray();
            SortByDistance(arr);
            return arr;
        }
    }
}
