using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drainage run: the chambers (dots) it joins, its pipe style (type, thickness, colour, number
/// of pipes), its flow arrows and the labels (defects) along it. Sits on the run's root object
/// with the centre LineRenderer.
/// </summary>
public class lineController : MonoBehaviour
{
    /// <summary>A point on one lane of a run, as the closest projection of a world point.</summary>
    public struct ParallelLaneProjection
    {
        public int laneIndex;
        public int laneSegmentIndex;
        public Vector3 visualPosition;
        public Vector3 logicalPosition;
    }

    [Header("Identity")]
    public string code;
    public DrainPlan.SewerType sewerType;

    [Header("Chambers")]
    public List<ChamberProperties> dots = new List<ChamberProperties>();

    [Header("Renderers")]
    public LineRenderer lineRenderer;
    public List<LineRenderer> parallelLines = new List<LineRenderer>();
    public ArrowLineRenderer arrowlinerenderer;

    [Header("Pipe Style")]
    public DrainPlan.LineType lineType;
    public float lineThickness = 2f;
    public Color LineColor = Color.black;
    public int lineCount = 1;
    public float lineSpacing = 1f;
    public DrainPlan.Direction direction;

    [Header("Arrows")]
    public DrainPlan.ArrowType arrowType;
    public int arrowCount = 1;
    public float ArrowSize = 7.5f;

    [Header("Run Kind")]
    public bool isbranched;
    public bool blindline;
    public bool isgullyline;

    [Header("Branch Ports")]
    public DrainPlan.ChamberBranchPort branchStartPort;
    public bool hasExplicitBranchStartPort;
    public DrainPlan.ChamberBranchPort branchEndPort;
    public bool hasExplicitBranchEndPort;

    [Header("Labels")]
    public List<DefectScript> defects = new List<DefectScript>();

    [HideInInspector]
    public bool suppressOverlayRebuild;

    // ── Lookups ───────────────────────────────────────────────────────────

    /// <summary>Arrows always follow the centre line.</summary>
    public LineRenderer GetCentreLine()
    {
        return lineRenderer;
    }

    public string GetLineColorAsHEX()
    {
        return ColorUtility.ToHtmlStringRGB(LineColor);
    }

    public float GetLineOpacity()
    {
        return LineColor.a;
    }

    // ── Plain setters ─────────────────────────────────────────────────────

    /// <summary>Stores the colour and paints the centre line and every pipe lane with it.</summary>
    public void SetColor(Color color)
    {
        LineColor = color;
        if (lineRenderer != null)
        {
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
        }
        foreach (LineRenderer lane in parallelLines)
        {
            if (lane == null) continue;
            lane.startColor = color;
            lane.endColor = color;
        }
    }

    public void SetArrowType(DrainPlan.ArrowType type)
    {
        arrowType = type;
        if (arrowlinerenderer != null) arrowlinerenderer.SetArrowType(type);
    }

    public void SetArrowCount(int count)
    {
        arrowCount = count;
        if (arrowlinerenderer != null) arrowlinerenderer.SetArrowCount(count);
    }

    public void SetArrowSize(float size)
    {
        ArrowSize = size;
        if (arrowlinerenderer != null) arrowlinerenderer.SetArrowSize(size);
    }

    /// <summary>Stores the flow direction and hands it to the arrows, which are redrawn unless suppressed.</summary>
    public void SetLineDirection(DrainPlan.Direction newDirection)
    {
        direction = newDirection;
        if (arrowlinerenderer != null)
        {
            arrowlinerenderer.arrowDirection = newDirection;
            if (!arrowlinerenderer.suppressUpdates) arrowlinerenderer.UpdateArrows();
        }
    }

    // ── Building the run (issue #4) ───────────────────────────────────────

    public void SetLineThickness(float thickness)
    {
        throw new System.NotImplementedException("#4");
    }

    public void SetLineType(DrainPlan.LineType type, lineController target)
    {
        throw new System.NotImplementedException("#4");
    }

    public void SetLineCount(int count)
    {
        throw new System.NotImplementedException("#4");
    }

    public List<LineRenderer> GetAllActiveLines()
    {
        throw new System.NotImplementedException("#4");
    }

    public void RebuildOverlays()
    {
        throw new System.NotImplementedException("#4");
    }

    public void RemoveLineSegment(GameObject segment, bool recordAction)
    {
        throw new System.NotImplementedException("#4");
    }

    public GameObject FindNearByDotsByPoint(GameObject point, int index)
    {
        throw new System.NotImplementedException("#4");
    }

    public bool TryGetClosestParallelLaneProjection(Vector3 worldPoint, out ParallelLaneProjection projection)
    {
        throw new System.NotImplementedException("#4");
    }
}
