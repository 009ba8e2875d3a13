using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the point objects of a line shape or a plot into the positions of its LineRenderer
/// (straight, bezier at curve points, or spline), and draws the preview from the last point to
/// the cursor while drawing. Written by issue #6.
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
        throw new System.NotImplementedException("#6");
    }

    /// <summary>
    /// Draws the preview segment from the last point to the cursor on preview while active, and
    /// hides it otherwise.
    /// </summary>
    public static void GeneratePreviewLine(List<GameObject> points, bool active, CursorManager cursorManager,
        LineRenderer preview, bool splineMode, int curveSteps, bool addMode, Func<GameObject, bool> isCurveCheck)
    {
        throw new System.NotImplementedException("#6");
    }
}
