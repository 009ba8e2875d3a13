using System.Collections.Generic;
using UnityEngine;

public static class ParallelLineMath
{
    public enum Quality { Preview, Final }

    /// <param name="centerLine">World-space center path</param>
    /// <param name="lineCount">Number of parallel lines</param>
    /// <param name="spacing">Distance between adjacent lanes</param>
    /// <param name="thickness">Global thickness multiplier (visual scale)</param>
    /// <param name="quality">Preview or final output</param>
    /// <returns>List of offset lines</returns>
    public static List<List<Vector3>> BuildParallelLines(
        List<Vector3> centerLine,
        int lineCount,
        float spacing,
        float thickness,
        Quality quality)
    {
        var output = new List<List<Vector3>>();

        // Fewer than two points gives no direction to offset along, and one line needs no offset,
        // so a copy of the input (or an empty line for null) is returned as the single result.
        if (centerLine == null || centerLine.Count < 2 || lineCount <= 1)
        {
            output.Add(centerLine != null ? new List<Vector3>(centerLine) : new List<Vector3>());
            return output;
        }

        // Floor of 0.01 keeps lanes from collapsing onto each other when spacing or thickness is
        // zero or negative.
        spacing = Mathf.Max(0.01f, spacing * thickness);

        for (int n = 0; n < lineCount; n++)
        {
            float offsetAmount = GetLaneOffset(n, lineCount, spacing);
            var offsetLine = OffsetPolyline(centerLine, offsetAmount, quality);
            output.Add(offsetLine);
        }

        return output;
    }

    private static float GetLaneOffset(int laneIndex, int laneCount, float spacing)
    {
        // Lines are symmetrical around zero
        // Example (2 lanes): -0.5 * spacing, +0.5 * spacing
        // Example (4 lanes): -1.5, -0.5, +0.5, +1.5 * spacing

        float centerOffset = (laneCount - 1) * 0.5f;
        // Example with 3 lanes and spacing 2: centerOffset is 1, giving offsets -2, 0, +2.
        return (laneIndex - centerOffset) * spacing;
    }

    private static List<Vector3> OffsetPolyline(List<Vector3> src, float offset, Quality quality)
    {
        // The result always has the same point count as the source, one offset point per corner.
        var result = new List<Vector3>(src.Count);

        for (int i = 0; i < src.Count; i++)
        {
            // Compute the normal at this corner
            Vector3 normal = GetNormalAt(src, i);

            // Offset the original point
            Vector3 p = src[i] + normal * offset;

            // 2D safety: ensure all points remain on the XY-plane
            if (quality == Quality.Preview)
            {
                p.z = 0f;
                result.Add(p);
            }
            else
            {
                p.z = 0f;
                result.Add(p);
            }
        }

        return result;
    }

    /// <summary>
    /// Returns a normalized 2D normal vector (perpendicular to local direction).
    /// Smooths corners by averaging the tangent directions.
    /// </summary>
    private static Vector3 GetNormalAt(List<Vector3> pts, int index)
    {
        Vector3 tangent;

        if (index == 0)
        {
            // End points have only one neighbouring segment, so the tangent uses that segment
            // alone.
            tangent = pts[1] - pts[0];
        }
        else if (index == pts.Count - 1)
        {
            tangent = pts[index] - pts[index - 1];
        }
        else
        {
            Vector3 a = pts[index] - pts[index - 1];
            Vector3 b = pts[index + 1] - pts[index];
            // Averaging the incoming and outgoing segments bisects the corner, so offset lines
            // stay joined at bends instead of splitting.
            tangent = (a + b) * 0.5f;
        }

        // 2D only → force XY
        tangent.z = 0f;

        // Avoid zero tangent
        if (tangent.sqrMagnitude < 1e-6f)
            tangent = Vector3.right;

        tangent.Normalize();

        // Perpendicular normal in XY
        Vector3 normal = new Vector3(-tangent.y, tangent.x, 0f);

        // Rotating the tangent 90 degrees counter-clockwise, so a positive offset lies to the left
        // of the travel direction.
        return normal;
    }
}
