using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the point objects of a line shape or a plot into the positions of its LineRenderer
/// (straight, bezier at curve points, or spline), and draws the preview from the last point to
/// the cursor while drawing.
/// </summary>
public static class LineCurveManager
{
    /// <summary>
    /// Positions for the line through points; closedLoop joins the last point to the first,
    /// forOffline asks for a spline, curveSteps is the number of steps of each curve, and
    /// isCurveCheck tells a curve point.
    /// </summary>
    public static List<Vector3> ProcessCurveLogic(List<GameObject> points, bool closedLoop, bool forOffline,
        int curveSteps, Func<GameObject, bool> isCurveCheck)
    {
        List<Vector3> positions = new List<Vector3>();
        if (points == null) return positions;

        // Destroyed points are skipped, so a point removed this frame does not break the line.
        List<GameObject> live = new List<GameObject>();
        foreach (GameObject p in points)
        {
            if (p != null) live.Add(p);
        }

        int count = live.Count;
        if (count == 0) return positions;
        int steps = Mathf.Max(1, curveSteps);
        // A loop needs at least 3 points; with fewer the line stays open.
        bool loop = closedLoop && count > 2;

        if (forOffline && count > 2)
        {
            // Spline: a Catmull-Rom curve through every point. An open line repeats its end
            // points as the outer control points.
            int segments = loop ? count : count - 1;
            for (int i = 0; i < segments; i++)
            {
                Vector3 p0 = live[loop ? (i - 1 + count) % count : Mathf.Max(i - 1, 0)].transform.position;
                Vector3 p1 = live[i].transform.position;
                Vector3 p2 = live[(i + 1) % count].transform.position;
                Vector3 p3 = live[loop ? (i + 2) % count : Mathf.Min(i + 2, count - 1)].transform.position;

                for (int s = 0; s < steps; s++)
                    AddDistinct(positions, CatmullRom(p0, p1, p2, p3, s / (float)steps));
            }
            if (!loop)
                AddDistinct(positions, live[count - 1].transform.position);
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                Vector3 current = live[i].transform.position;
                bool hasPrev = loop || i > 0;
                bool hasNext = loop || i < count - 1;

                // An end point of an open line has no neighbour on one side, so it stays a corner.
                if (!hasPrev || !hasNext || !isCurveCheck(live[i]))
                {
                    AddDistinct(positions, current);
                    continue;
                }

                // A curve point is the control point of a quadratic bezier from its previous point
                // to its next one. Where a neighbour is a curve point too, the curve ends half way
                // to it, so two curves in a row join smoothly.
                GameObject prevGo = live[(i - 1 + count) % count];
                GameObject nextGo = live[(i + 1) % count];
                Vector3 start = prevGo.transform.position;
                Vector3 end = nextGo.transform.position;
                if (isCurveCheck(prevGo) && (loop || i - 1 > 0)) start = (start + current) * 0.5f;
                if (isCurveCheck(nextGo) && (loop || i + 1 < count - 1)) end = (end + current) * 0.5f;

                for (int s = 0; s <= steps; s++)
                {
                    // The end of the curve is the next point itself (added by that point) unless
                    // it is a half way point.
                    if (s == steps && end == nextGo.transform.position) break;
                    AddDistinct(positions, QuadraticBezier(start, current, end, s / (float)steps));
                }
            }
        }

        // A loop closes from the last position back to the first, so the first is not repeated.
        if (loop && positions.Count > 1 && positions[positions.Count - 1] == positions[0])
            positions.RemoveAt(positions.Count - 1);

        return positions;
    }

    /// <summary>
    /// Draws the preview segment from the last point to the cursor on preview while active, and
    /// hides it otherwise.
    /// </summary>
    public static void GeneratePreviewLine(List<GameObject> points, bool active, CursorManager cursorManager,
        LineRenderer preview, bool splineMode, int curveSteps, bool addMode, Func<GameObject, bool> isCurveCheck)
    {
        if (preview == null) return;

        // In add mode the owner draws its own marker line to the nearest point.
        if (addMode) return;

        GameObject last = null;
        if (points != null)
        {
            for (int i = points.Count - 1; i >= 0 && last == null; i--)
            {
                if (points[i] != null) last = points[i];
            }
        }

        if (!active || last == null || cursorManager == null || cursorManager.worldCursor == null)
        {
            // The preview renderer is shared by every line under the same parent, so a line hides
            // it only when the preview starts at its own last point (it drew it).
            if (last != null && preview.positionCount > 0 && preview.GetPosition(0) == last.transform.position)
                preview.positionCount = 0;
            return;
        }

        Vector3 from = last.transform.position;
        Vector3 to = cursorManager.worldCursor.transform.position;
        to.z = from.z;

        List<Vector3> previewPositions = new List<Vector3>();
        int steps = Mathf.Max(1, curveSteps);
        int index = points.IndexOf(last);
        GameObject before = null;
        for (int i = index - 1; i >= 0 && before == null; i--)
        {
            if (points[i] != null) before = points[i];
        }

        if (splineMode && before != null)
        {
            // The spline continues through the cursor as if it were the next point.
            Vector3 p0 = before.transform.position;
            for (int s = 0; s <= steps; s++)
                previewPositions.Add(CatmullRom(p0, from, to, to, s / (float)steps));
        }
        else if (before != null && isCurveCheck != null && isCurveCheck(last))
        {
            // The last point is a curve point: the preview shows the curve it will make from the
            // previous point to the cursor.
            Vector3 start = before.transform.position;
            for (int s = 0; s <= steps; s++)
                previewPositions.Add(QuadraticBezier(start, from, to, s / (float)steps));
        }
        else
        {
            previewPositions.Add(from);
            previewPositions.Add(to);
        }

        preview.positionCount = previewPositions.Count;
        preview.SetPositions(previewPositions.ToArray());
    }

    private static void AddDistinct(List<Vector3> positions, Vector3 p)
    {
        if (positions.Count > 0 && positions[positions.Count - 1] == p) return;
        positions.Add(p);
    }

    private static Vector3 QuadraticBezier(Vector3 a, Vector3 control, Vector3 b, float t)
    {
        float u = 1f - t;
        return u * u * a + 2f * u * t * control + t * t * b;
    }

    private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t;
        float t3 = t2 * t;
        return 0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 +
                       (-p0 + 3f * p1 - 3f * p2 + p3) * t3);
    }
}
