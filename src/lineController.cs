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

    // ── Building the run ──────────────────────────────────────────────────

    /// <summary>Stores the pipe thickness and applies it to the centre line and every lane.</summary>
    public void SetLineThickness(float thickness)
    {
        lineThickness = thickness;
        foreach (LineRenderer lr in GetRenderers())
        {
            lr.startWidth = thickness;
            lr.endWidth = thickness;
        }
    }

    /// <summary>
    /// Stores the pipe type on the target run. Dashed, dotted and hybrid pipes tile their texture
    /// along the line; a default pipe stretches it.
    /// </summary>
    public void SetLineType(DrainPlan.LineType type, lineController target)
    {
        if (target == null) target = this;

        target.lineType = type;
        LineTextureMode mode = type == DrainPlan.LineType.Default ? LineTextureMode.Stretch : LineTextureMode.Tile;
        foreach (LineRenderer lr in target.GetRenderers())
        {
            lr.textureMode = mode;
        }
    }

    /// <summary>Stores the number of pipes (at least one) and rebuilds the lanes.</summary>
    public void SetLineCount(int count)
    {
        lineCount = Mathf.Max(1, count);
        UpdateLinePositions();
        RebuildParallelLines();
    }

    /// <summary>
    /// Sets the whole pipe style at once (thickness, type, colour, pipes, direction and arrows),
    /// with the arrows redrawn only once the style is complete.
    /// </summary>
    public void ApplyPipeStyle(float thickness, DrainPlan.LineType type, Color colour, int pipes, DrainPlan.Direction flow,
        DrainPlan.ArrowType arrows, int arrowsCount, float arrowsSize)
    {
        if (arrowlinerenderer != null) arrowlinerenderer.suppressUpdates = true;

        SetLineThickness(thickness);
        SetLineType(type, this);
        SetColor(colour);
        SetLineCount(pipes);
        SetLineDirection(flow);
        SetArrowType(arrows);
        SetArrowCount(arrowsCount);
        SetArrowSize(arrowsSize);

        if (arrowlinerenderer != null) arrowlinerenderer.suppressUpdates = false;
    }

    /// <summary>
    /// The lines that are drawn: the centre line for a single pipe, or one lane per pipe.
    /// </summary>
    public List<LineRenderer> GetAllActiveLines()
    {
        List<LineRenderer> active = new List<LineRenderer>();

        if (lineCount > 1 && parallelLines.Count > 0)
        {
            foreach (LineRenderer lane in parallelLines)
            {
                if (lane != null) active.Add(lane);
            }
            return active;
        }

        if (lineRenderer != null) active.Add(lineRenderer);
        return active;
    }

    /// <summary>
    /// Puts the centre line on the chambers, rebuilds the lanes and, unless suppressed, the
    /// overlay strip, pipe label and arrows.
    /// </summary>
    public void RebuildOverlays()
    {
        UpdateLinePositions();
        RebuildParallelLines();

        if (suppressOverlayRebuild) return;

        AddOverlayToLineRenderer creator = GetComponentInChildren<AddOverlayToLineRenderer>(true);
        if (creator != null) creator.UpdateLineOverlays();

        if (arrowlinerenderer != null && !arrowlinerenderer.suppressUpdates)
        {
            arrowlinerenderer.RefreshLineReference();
            arrowlinerenderer.arrowDirection = direction;
            arrowlinerenderer.UpdateArrows();
        }
    }

    /// <summary>
    /// Removes the run the segment belongs to: the chambers let go of it, the run container goes
    /// when it is left empty, and the delete is recorded for undo.
    /// </summary>
    public void RemoveLineSegment(GameObject segment, bool recordAction)
    {
        Transform run = transform.parent;

        if (recordAction && ActionManager.Instance != null && SaveBuildManagerNamespace.SaveBuildManager.Instance != null)
        {
            ActionManager.LineDeletePayload payload = new ActionManager.LineDeletePayload
            {
                lineJson = SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveLineToJson(this),
                runContainerName = IsRunContainer(run) ? run.name : string.Empty,
                runContainerLocalPosition = IsRunContainer(run) ? run.localPosition : Vector3.zero,
                runType = sewerType
            };

            foreach (ChamberProperties dot in dots)
            {
                if (dot == null) continue;
                payload.dotCodes.Add(dot.code);
                payload.dotWasMain.Add(dot.line == this);
            }

            ActionManager.Instance.AddAction("[Line] Delete Segment", ActionManager.ActionType.Delete, JsonUtility.ToJson(payload), "Line");
        }

        foreach (ChamberProperties dot in dots.ToArray())
        {
            if (dot == null) continue;

            dot.LineControllers.Remove(this);
            if (dot.line == this)
            {
                dot.line = null;
                dot.SetPrimaryLine();
            }
        }

        // Blind points that ended this run have nothing left to connect and go with it.
        foreach (ChamberProperties dot in dots.ToArray())
        {
            if (dot != null && dot.ChamberBlind && dot.blindlinecode == code)
                dot.DeleteChamber(false);
        }

        if (arrowlinerenderer != null) arrowlinerenderer.ClearArrows();

        transform.SetParent(null, false);
        gameObject.SetActive(false);
        Destroy(gameObject);

        if (IsRunContainer(run) && run.GetComponentsInChildren<lineController>(true).Length == 0)
            Destroy(run.gameObject);
    }

    /// <summary>
    /// The chamber that is index-th nearest to the point (0 the nearest, 1 the next), or null when
    /// the run has fewer chambers.
    /// </summary>
    public GameObject FindNearByDotsByPoint(GameObject point, int index)
    {
        if (point == null || index < 0) return null;

        Vector3 from = point.transform.position;
        List<ChamberProperties> sorted = new List<ChamberProperties>();
        foreach (ChamberProperties dot in dots)
        {
            if (dot != null && !dot.ChamberBlind) sorted.Add(dot);
        }

        sorted.Sort((a, b) => Vector3.Distance(from, a.transform.position).CompareTo(Vector3.Distance(from, b.transform.position)));
        return index < sorted.Count ? sorted[index].gameObject : null;
    }

    /// <summary>
    /// Projects a world point onto the nearest lane (the centre line for a single pipe). The
    /// visual position lies on that lane; the logical position is the matching point of the
    /// centre line.
    /// </summary>
    public bool TryGetClosestParallelLaneProjection(Vector3 worldPoint, out ParallelLaneProjection projection)
    {
        projection = new ParallelLaneProjection { laneIndex = -1 };
        worldPoint.z = 0f;

        List<LineRenderer> lanes = GetAllActiveLines();
        float best = float.MaxValue;
        float bestT = 0f;

        for (int lane = 0; lane < lanes.Count; lane++)
        {
            LineRenderer lr = lanes[lane];
            if (lr == null || lr.positionCount < 2) continue;

            float dist = ClosestPointOnLine(lr, worldPoint, true, out int segment, out Vector3 candidate, out float t);
            if (dist < best)
            {
                best = dist;
                bestT = t;
                projection.laneIndex = lane;
                projection.laneSegmentIndex = segment;
                projection.visualPosition = candidate;
            }
        }

        if (projection.laneIndex < 0) return false;

        projection.logicalPosition = projection.visualPosition;
        if (lineCount > 1 && lineRenderer != null && projection.laneSegmentIndex + 1 < lineRenderer.positionCount)
        {
            Vector3 a = lineRenderer.GetPosition(projection.laneSegmentIndex);
            Vector3 b = lineRenderer.GetPosition(projection.laneSegmentIndex + 1);
            Vector3 logical = Vector3.Lerp(a, b, bestT);
            logical.z = 0f;
            projection.logicalPosition = logical;
        }

        return true;
    }

    /// <summary>
    /// The segment of the line nearest the point, the nearest point on it and how far along that
    /// segment it lies (0 at its start, 1 at its end). Returns the distance, or float.MaxValue
    /// (closest is then the point itself) for a line of fewer than two points. With flat, the
    /// line's points are taken at z = 0.
    /// </summary>
    public static float ClosestPointOnLine(LineRenderer lr, Vector3 point, bool flat, out int segment, out Vector3 closest, out float t)
    {
        segment = 0;
        closest = point;
        t = 0f;
        float best = float.MaxValue;

        for (int i = 0; i < lr.positionCount - 1; i++)
        {
            Vector3 a = lr.GetPosition(i);
            Vector3 b = lr.GetPosition(i + 1);
            if (flat)
            {
                a.z = 0f;
                b.z = 0f;
            }

            Vector3 ab = b - a;
            float lenSq = ab.sqrMagnitude;
            float segmentT = lenSq <= Mathf.Epsilon ? 0f : Mathf.Clamp01(Vector3.Dot(point - a, ab) / lenSq);
            Vector3 candidate = a + ab * segmentT;
            float dist = Vector3.Distance(point, candidate);
            if (dist < best)
            {
                best = dist;
                segment = i;
                closest = candidate;
                t = segmentT;
            }
        }

        return best;
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    /// <summary>
    /// One centre-line point per chamber: a blind point on a multi-pipe run sits on a lane, so
    /// the centre line passes through its logical position instead.
    /// </summary>
    private void UpdateLinePositions()
    {
        if (lineRenderer == null) return;

        lineRenderer.positionCount = dots.Count;
        for (int i = 0; i < dots.Count; i++)
        {
            ChamberProperties dot = dots[i];
            if (dot == null) continue;

            Vector3 p = dot.node != null ? dot.node.transform.position : dot.transform.position;
            if (dot.ChamberBlind && dot.blindTargetLane >= 0 && lineCount > 1 && dot.linecode == code)
                p = dot.blindLogicalPosition;
            p.z = 0f;
            lineRenderer.SetPosition(i, p);
        }
    }

    /// <summary>Makes one lane per pipe beside the centre line (ParallelLineMath); none for one pipe.</summary>
    private void RebuildParallelLines()
    {
        if (lineRenderer == null) return;

        if (lineCount <= 1 || lineRenderer.positionCount < 2)
        {
            foreach (LineRenderer lane in parallelLines)
            {
                if (lane != null) Destroy(lane.gameObject);
            }
            parallelLines.Clear();
            lineRenderer.enabled = true;
            return;
        }

        List<Vector3> centre = new List<Vector3>();
        for (int i = 0; i < lineRenderer.positionCount; i++) centre.Add(lineRenderer.GetPosition(i));

        List<List<Vector3>> offsets = ParallelLineMath.BuildParallelLines(centre, lineCount, lineSpacing, lineThickness * 1.5f, ParallelLineMath.Quality.Final);

        while (parallelLines.Count > offsets.Count)
        {
            LineRenderer extra = parallelLines[parallelLines.Count - 1];
            if (extra != null) Destroy(extra.gameObject);
            parallelLines.RemoveAt(parallelLines.Count - 1);
        }

        for (int lane = 0; lane < offsets.Count; lane++)
        {
            if (lane >= parallelLines.Count || parallelLines[lane] == null)
            {
                GameObject laneObj = new GameObject("Lane" + (lane + 1));
                laneObj.transform.SetParent(transform, false);
                LineRenderer created = laneObj.AddComponent<LineRenderer>();
                if (lane >= parallelLines.Count) parallelLines.Add(created);
                else parallelLines[lane] = created;
            }

            LineRenderer lr = parallelLines[lane];
            lr.useWorldSpace = lineRenderer.useWorldSpace;
            lr.sharedMaterial = lineRenderer.sharedMaterial;
            lr.startWidth = lineThickness;
            lr.endWidth = lineThickness;
            lr.startColor = LineColor;
            lr.endColor = LineColor;
            lr.textureMode = lineRenderer.textureMode;
            lr.positionCount = offsets[lane].Count;
            lr.SetPositions(offsets[lane].ToArray());
        }

        lineRenderer.enabled = false;
    }

    private IEnumerable<LineRenderer> GetRenderers()
    {
        if (lineRenderer != null) yield return lineRenderer;
        foreach (LineRenderer lane in parallelLines)
        {
            if (lane != null) yield return lane;
        }
    }

    /// <summary>A run container is an object directly under the drawing's line parent.</summary>
    private bool IsRunContainer(Transform t)
    {
        SaveManager saveManager = FindFirstObjectByType<SaveManager>();
        return t != null && saveManager != null && saveManager.LineParent != null
            && t != saveManager.LineParent && t.parent == saveManager.LineParent;
    }
}
