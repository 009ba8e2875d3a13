/*
 * Reports whether a closed polygon crosses itself by testing every pair of non-adjacent edges,
 * including the closing edge from the last point back to the first, with an orientation-based
 * segment test. Fewer than three points count as not broken.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PolygonValidation
{
    public static bool IsShapeBroken(List<Vector2> points)
    {
        int count = points.Count;
        if (count < 3) return false;

        // Check all edge pairs
        for (int i = 0; i < count; i++)
        {
            Vector2 a1 = points[i];
            Vector2 a2 = points[(i + 1) % count];

            // With 4 points, edge 0 (p0-p1) is tested only against edge 2 (p2-p3), because edges 1
            // and 3 share a vertex with it, and the same reasoning pairs edge 1 only with edge 3.
            for (int j = i + 1; j < count; j++)
            {
                // Skip adjacent edges
                if (j == i || (j + 1) % count == i || (i + 1) % count == j)
                    continue;

                Vector2 b1 = points[j];
                Vector2 b2 = points[(j + 1) % count];

                if (DoLineSegmentsIntersect(a1, a2, b1, b2))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Segments that share any endpoint report no intersection, so touching at a common vertex
    /// never counts.
    /// </summary>
    private static bool DoLineSegmentsIntersect(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2)
    {
        // Ignore if same points
        if (p1 == q1 || p1 == q2 || p2 == q1 || p2 == q2)
            return false;

        // The sign says which side of the first segment's line the third point lies on, and zero
        // means collinear, so opposite signs in both pairs mean the segments cross.
        float o1 = Orientation(p1, p2, q1);
        float o2 = Orientation(p1, p2, q2);
        float o3 = Orientation(q1, q2, p1);
        float o4 = Orientation(q1, q2, p2);

        // Proper intersection
        if (o1 * o2 < 0 && o3 * o4 < 0)
            return true;

        // Colinear cases
        if (Mathf.Approximately(o1, 0) && OnSegment(p1, q1, p2)) return true;
        if (Mathf.Approximately(o2, 0) && OnSegment(p1, q2, p2)) return true;
        if (Mathf.Approximately(o3, 0) && OnSegment(q1, p1, q2)) return true;
        if (Mathf.Approximately(o4, 0) && OnSegment(q1, p2, q2)) return true;

        // Reached when neither segment straddles the other and no collinear endpoint falls within
        // the other segment's bounds.
        return false;
    }

    private static float Orientation(Vector2 p, Vector2 q, Vector2 r)
    {
        return (q.y - p.y) * (r.x - q.x) - (q.x - p.x) * (r.y - q.y);
    }

    /// <summary>
    /// Checks only that q lies in the bounding box of p and r, which means on the segment because
    /// callers first confirm collinearity.
    /// </summary>
    private static bool OnSegment(Vector2 p, Vector2 q, Vector2 r)
    {
        return q.x <= Mathf.Max(p.x, r.x) && q.x >= Mathf.Min(p.x, r.x) &&
               q.y <= Mathf.Max(p.y, r.y) && q.y >= Mathf.Min(p.y, r.y);
    }
}
