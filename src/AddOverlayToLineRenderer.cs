/*
 * Lays one UI overlay rectangle over a pipe drawn by a LineRenderer, sized and rotated to span the
 * pipe's endpoint chambers, and attaches a reference label to it. Start retries setup until the
 * parent lineController has at least two dots. UpdateLineOverlays then positions the overlay,
 * creates or rebinds the reference child, and re-snaps defects unless isLoading is set. For
 * chambers whose style uses LinearPorts routing, the endpoint is the attach point the line
 * actually touches rather than the chamber centre. A segment that runs from such a chamber's
 * centre to one of its own attach points hides the overlay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AddOverlayToLineRenderer : MonoBehaviour
{
    public string overlayName = "Overlay";

    [Header("Line")]
    public LineRenderer lineRenderer;

    [Header("Overlay")]
    public GameObject overlayPrefab;

    [Header("Reference")]
    public GameObject referencePrefab;

    [Header("Behaviour")]
    public bool autoCreateOnStart = true;

    public bool allowReference = true;

    [Header("AttachPoint Matching")]
    [Tooltip("How close a LineRenderer point must be to an AttachPoint to be considered 'using' it (world units).")]
    [SerializeField] private float attachPointMatchEpsilon = 0.01f;

    [Tooltip("True while loading a file to suppress runtime-only behaviour")]
    public bool isLoading = false;

    private lineController lc;
    /// <summary>
    /// Created lazily by UpdateOverlayGeometry; once non-null it also makes TryInitialise return
    /// early.
    /// </summary>
    private GameObject overlayObject;

    SaveManager saveManager;
    DrainsToolbar drainsToolbar;

    void Start()
    {
        if (!autoCreateOnStart)
        {
            return;
        }

        // SaveManager is looked up only on this path, so SetOverlaysActive looks it up again if it
        // is still missing.
        TryInitialise();
        saveManager = FindFirstObjectByType<SaveManager>();
    }

    void TryInitialise()
    {
        if (overlayObject != null)
        {
            return;
        }

        if (lineRenderer == null)
        {
            return;
        }

        lc = lineRenderer.GetComponentInParent<lineController>();

        if (lc == null || lc.dots == null || lc.dots.Count < 2)
        {
            // Re-schedules itself with zero delay, so setup is retried on a later update for as
            // long as the controller or its two dots are missing.
            Invoke(nameof(TryInitialise), 0f);
            return;
        }

        UpdateLineOverlays();
    }

    public void UpdateLineOverlays()
    {
        if (lineRenderer == null)
        {
            return;
        }

        // Re-resolved on every call instead of relying on the value cached by TryInitialise.
        lc = lineRenderer.GetComponentInParent<lineController>();

        if (lc == null || lc.dots == null || lc.dots.Count < 2)
        {
            return;
        }

        // Geometry runs first so the overlay exists and carries its final rotation before the
        // reference reads it for upright correction.
        UpdateOverlayGeometry();
        EnsureReferenceExistsAndBind();

        // Re-snap defects whenever overlay geometry/layout changes
        if (!isLoading && lc.defects != null)
        {
            foreach (var defect in lc.defects)
            {
                if (defect != null)
                {
                    defect.SnapDefectBackToLine(false);
                }
            }
        }
    }

    void UpdateOverlayGeometry()
    {
        if (lineRenderer == null || lc == null) return;

        // Create overlay if needed
        if (overlayObject == null)
        {
            overlayObject = Instantiate(overlayPrefab, transform);
            overlayObject.name = overlayName;
        }

        // IMPORTANT: do not render an internal LinearPorts spanning segment
        if (IsInternalLinearPortOverlaySegment())
        {
            // Only deactivated, so a later update with different geometry re-enables it at the end
            // of this method.
            overlayObject.SetActive(false);
            return;
        }

        // Resolve endpoint dots BEFORE changing anything
        ChamberProperties startDot, endDot;
        if (!TryGetEndpointDots(out startDot, out endDot)) return;

        Vector3 start = ResolveEndpointWorld(startDot, true);
        Vector3 end = ResolveEndpointWorld(endDot, false);

        Vector3 mid = (start + end) * 0.5f;
        float length = Vector3.Distance(start, end);
        // Coincident endpoints leave the overlay at its previous pose and active state.
        if (length <= 0.0001f) return;

        // Angle in degrees in the XY plane, e.g. start (0,0) and end (0,10) give 90.
        float angle = Mathf.Atan2(end.y - start.y, end.x - start.x) * Mathf.Rad2Deg;

        RectTransform rect = overlayObject.GetComponent<RectTransform>();
        if (rect == null) return;

        Vector3 finalMid = GetParallelLinesCenteredMid(mid, start, end);

        rect.position = finalMid;
        rect.rotation = Quaternion.Euler(0f, 0f, angle);

        float baseLineWidth = lineRenderer.startWidth * 1.5f;
        float bundleWidth = baseLineWidth;
        if (lc.lineCount > 1)
        {
            // Worked example: startWidth 2 gives base 3; with lineCount 3 and lineSpacing 0.5 the
            // bundle is 3 + 2 * 0.5 * 3 = 6, and the 0.5 pad makes the thickness 6.5. A single
            // line gives 3 + 1 = 4.
            bundleWidth = baseLineWidth + (lc.lineCount - 1) * lc.lineSpacing * baseLineWidth;
        }

        float overlayPadZ = (lc.lineCount == 1) ? 1f : 0.5f;

        float desiredThickness = bundleWidth + overlayPadZ;
        // Keeps the overlay at least one base width thick, which only changes the result when
        // lineSpacing is negative.
        desiredThickness = Mathf.Max(desiredThickness, baseLineWidth);

        // Width lies along local X, which the rotation above aligns with start-to-end, so the rect
        // exactly spans the endpoints.
        rect.sizeDelta = new Vector2(length, desiredThickness);
        rect.localScale = Vector3.one;

        overlayObject.SetActive(true);
    }

    /// <summary>
    /// When the first dot exists it is always the start, blind or not; the forward scan only
    /// matters when the first dot is null, and then takes the first non-null, non-blind dot. The
    /// end mirrors this from the back, e.g. dots [null, B, C] give start B and end C. It fails only
    /// when an end slot is null and no usable dot is found.
    /// </summary>
    bool TryGetEndpointDots(out ChamberProperties startDot, out ChamberProperties endDot)
    {
        startDot = null;
        endDot = null;

        if (lc == null || lc.dots == null || lc.dots.Count < 2)
            return false;

        int count = lc.dots.Count;

        ChamberProperties first = lc.dots[0];
        ChamberProperties last = lc.dots[count - 1];

        bool firstIsBlind = first != null && IsBlind(first);
        bool lastIsBlind = last != null && IsBlind(last);

        // ---------------------------
        // START ENDPOINT
        // ---------------------------
        if (first != null && firstIsBlind)
        {
            startDot = first;
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                var d = lc.dots[i];
                if (d == null) continue;
                if (IsBlind(d)) continue;
                startDot = d;
                break;
            }

            if (startDot == null) startDot = first;
        }

        // ---------------------------
        // END ENDPOINT
        // ---------------------------
        if (last != null && lastIsBlind)
        {
            endDot = last;
        }
        else
        {
            for (int i = count - 1; i >= 0; i--)
            {
                var d = lc.dots[i];
                if (d == null) continue;
                if (IsBlind(d)) continue;
                endDot = d;
                break;
            }

            if (endDot == null) endDot = last;
        }

        if (startDot == null || endDot == null)
            return false;

        return true;
    }

    /// <summary>
    /// Precedence is attach point touched by the line, then the dot's node, then the dot's own
    /// transform.
    /// </summary>
    Vector3 ResolveEndpointWorld(ChamberProperties dot, bool isStart)
    {
        if (dot == null)
            return Vector3.zero;

        // If this dot is using attachpoints, prefer the actual point the LineRenderer is touching
        Vector3 world;
        if (DotUsesAttachPoints(dot) && TryResolveAttachPointEndpoint(dot, isStart, out world))
        {
            return world;
        }

        // Fallback: node or dot transform
        if (dot.node != null) return dot.node.transform.position;
        return dot.transform.position;
    }

    /// <summary>
    /// An attach point is a candidate only if some LineRenderer vertex lies within
    /// attachPointMatchEpsilon of it. If neither matches, the method returns false and the caller
    /// falls back to the chamber centre.
    /// </summary>
    bool TryResolveAttachPointEndpoint(ChamberProperties dot, bool isStart, out Vector3 result)
    {
        result = Vector3.zero;

        if (dot == null)
            return false;

        if (dot.AttachPointA == null && dot.AttachPointB == null)
            return false;

        // Get LR points in world space
        if (!TryGetLinePositionsWorld(out var lrWorld))
            return false;

        System.Nullable<Vector3> candidateA = null;
        System.Nullable<Vector3> candidateB = null;

        if (dot.AttachPointA != null)
        {
            Vector3 a = dot.AttachPointA.transform.position;
            if (LineRendererContainsPoint(lrWorld, a, attachPointMatchEpsilon))
                candidateA = a;
        }

        if (dot.AttachPointB != null)
        {
            Vector3 b = dot.AttachPointB.transform.position;
            if (LineRendererContainsPoint(lrWorld, b, attachPointMatchEpsilon))
                candidateB = b;
        }

        // Exactly one match
        if (candidateA.HasValue && !candidateB.HasValue) { result = candidateA.Value; return true; }
        if (candidateB.HasValue && !candidateA.HasValue) { result = candidateB.Value; return true; }

        // Both match -> pick closest toward neighbor direction
        if (candidateA.HasValue && candidateB.HasValue)
        {
            // When both attach points touch the line, the one nearer the vertex next to this end
            // wins. That is the attach point facing along the pipe.
            Vector3 sampleFrom = GetNeighborDirectionSample(lrWorld, isStart);
            float d1 = (sampleFrom - candidateA.Value).sqrMagnitude;
            float d2 = (sampleFrom - candidateB.Value).sqrMagnitude;
            result = (d1 <= d2) ? candidateA.Value : candidateB.Value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns a fresh array each call, converted to world space when the renderer uses local space
    /// and flattened to z = 0.
    /// </summary>
    bool TryGetLinePositionsWorld(out Vector3[] positionsWorld)
    {
        positionsWorld = null;

        if (lineRenderer == null || lineRenderer.positionCount < 2)
            return false;

        int count = lineRenderer.positionCount;
        Vector3[] localPositions = new Vector3[count];
        lineRenderer.GetPositions(localPositions);

        if (!lineRenderer.useWorldSpace)
        {
            for (int i = 0; i < count; i++)
                localPositions[i] = lineRenderer.transform.TransformPoint(localPositions[i]);
        }

        for (int i = 0; i < count; i++)
            localPositions[i].z = 0f;

        positionsWorld = localPositions;
        return true;
    }

    /// <summary>
    /// Tests vertices only, not points partway along segments.
    /// </summary>
    bool LineRendererContainsPoint(Vector3[] lrWorld, Vector3 targetWorld, float eps)
    {
        float epsSqr = eps * eps;
        targetWorld.z = 0f;

        for (int i = 0; i < lrWorld.Length; i++)
        {
            Vector3 p = lrWorld[i];
            p.z = 0f;
            if ((p - targetWorld).sqrMagnitude <= epsSqr)
                return true;
        }

        return false;
    }

    /// <summary>
    /// For a two-point line the start sample is the far endpoint and the end sample is the near
    /// one.
    /// </summary>
    Vector3 GetNeighborDirectionSample(Vector3[] lrWorld, bool isStart)
    {
        if (lrWorld == null || lrWorld.Length < 2)
            return Vector3.zero;

        // Sample a point near the relevant end of the polyline
        if (isStart)
            return lrWorld[1];

        return lrWorld[lrWorld.Length - 2];
    }

    bool DotUsesAttachPoints(ChamberProperties dot)
    {
        if (dot == null)
            return false;

        // Resolve toolbar reference if not cached
        if (drainsToolbar == null)
        {
            // The toolbar is cached once found; while none exists the scene search repeats on
            // every call.
            drainsToolbar = Object.FindFirstObjectByType<DrainsToolbar>();
        }

        // If no toolbar or no style library, fall back safely
        if (drainsToolbar == null || drainsToolbar.styleLibrary == null)
        {
            return false;
        }

        var cfg = drainsToolbar.styleLibrary.GetStyle(dot.drainStyle);
        if (cfg == null)
        {
            return false;
        }

        // Routing mode is authoritative
        return cfg.routingMode == DrainPlan.ChamberRoutingMode.LinearPorts;
    }

    bool IsBlind(ChamberProperties dot)
    {
        if (dot == null) return false;
        return dot.ChamberBlind == true;
    }

    /// <summary>
    /// perp is dir × forward, which for dir (1,0,0) is (0,-1,0), the right-hand side of the line.
    /// Each active line's middle vertex is projected onto perp. The midpoint is then shifted by the
    /// average offset, e.g. lines offset +2 and +4 move it 3 units along perp.
    /// </summary>
    Vector3 GetParallelLinesCenteredMid(Vector3 baseMid, Vector3 startPos, Vector3 endPos)
    {
        if (lc == null)
            return baseMid;

        List<LineRenderer> all = lc.GetAllActiveLines();
        if (all == null || all.Count <= 1)
            return baseMid;

        // Perpendicular unit vector in XY plane
        Vector3 dir = (endPos - startPos);
        dir.z = 0f;
        if (dir.sqrMagnitude < 0.000001f)
            return baseMid;

        dir.Normalize();
        Vector3 perp = Vector3.Cross(dir, Vector3.forward);

        // Compute the average, signed lateral offset of each active LineRenderer
        float sum = 0f;
        int count = 0;

        foreach (var lr in all)
        {
            if (lr == null || lr.positionCount < 2)
                continue;

            Vector3 p = lr.GetPosition(lr.positionCount / 2);
            p.z = 0f;

            float proj = Vector3.Dot(p - baseMid, perp);
            sum += proj;
            count++;
        }

        if (count == 0)
            return baseMid;

        float avg = sum / count;
        return baseMid + perp * avg;
    }

    void EnsureReferenceExistsAndBind()
    {
        if (!allowReference) return;
        if (referencePrefab == null) return;
        if (overlayObject == null) return;

        var line = overlayObject.GetComponent<OverlayLine>();
        if (line == null) return;

        // Searches the whole subtree, so at most one Reference child is ever created here.
        ReferenceScript existing = overlayObject.GetComponentInChildren<ReferenceScript>();
        if (existing == null)
        {
            // Instantiate parents the child immediately, so the loop below binds it in this same
            // call.
            GameObject refObj = Instantiate(referencePrefab, overlayObject.transform);
            refObj.name = "Reference";
        }

        // Every direct child with a ReferenceScript in its subtree is bound; if several exist, the
        // overlay's BindedRef ends up pointing at the last one.
        foreach (Transform child in overlayObject.transform)
        {
            ReferenceScript rs = child.GetComponentInChildren<ReferenceScript>();
            if (rs == null) { continue; }

            line.BindedRef = child.gameObject;
            line.UpdateBindedRefOverlay();

            rs.BindedOverlay = overlayObject;

            rs.dot1 = lc.FindNearByDotsByPoint(child.gameObject, 0);
            rs.dot2 = lc.FindNearByDotsByPoint(child.gameObject, 1);

            RectTransform overlayRect = overlayObject.GetComponent<RectTransform>();
            if (overlayRect != null) { MakeReferenceUpright(rs, overlayRect.eulerAngles.z); }

            if (!isLoading) { rs.UpdateOverlay(); }
        }
    }

    void MakeReferenceUpright(ReferenceScript rs, float overlayZ)
    {
        if (rs == null || rs.ReferenceBox == null) return;

        // DeltaAngle maps the 0–360 Euler angle into -180..180, e.g. an overlay at 200° becomes
        // -160°. That value flips the label 180° so it never reads upside down.
        float z = Mathf.DeltaAngle(0f, overlayZ);

        bool flip = (z < -90f || z > 90f);
        rs.ReferenceBox.localRotation = flip ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity;
    }

    /// <summary>
    /// The defect parent belongs to SaveManager, so toggling it affects defects of all lines, not
    /// just this one. This happens only once lc has been resolved.
    /// </summary>
    public void SetOverlaysActive(bool isActive)
    {
        if (overlayObject != null) overlayObject.SetActive(isActive);

        if (lc != null)
        {
            if (saveManager == null)
            {
                saveManager = FindFirstObjectByType<SaveManager>();
            }

            if (saveManager != null && saveManager.DefectParent != null)
            {
                saveManager.DefectParent.gameObject.SetActive(isActive);
            }
        }
    }

    /// <summary>
    /// Does not destroy the old overlay; the next UpdateOverlayGeometry instantiates a new one, and
    /// TryInitialise stops returning early.
    /// </summary>
    public void ResetCachedOverlay()
    {
        overlayObject = null;
    }

    /// <summary>
    /// Compares the renderer's first and last vertices with each LinearPorts chamber. It returns
    /// true when one end sits on the chamber centre and the other on one of that chamber's attach
    /// points, i.e. the stub inside a single chamber.
    /// </summary>
    bool IsInternalLinearPortOverlaySegment()
    {
        if (lineRenderer == null || lineRenderer.positionCount < 2 || lc == null || lc.dots == null)
            return false;

        Vector3 start = GetLineRendererWorldPosition(0);
        Vector3 end = GetLineRendererWorldPosition(lineRenderer.positionCount - 1);

        start.z = 0f;
        end.z = 0f;

        foreach (var dot in lc.dots)
        {
            if (dot == null || !DotUsesAttachPoints(dot))
                continue;

            Vector3 centre = GetDotCenterWorld(dot);
            centre.z = 0f;

            bool startIsCentre = SamePoint(start, centre);
            bool endIsCentre = SamePoint(end, centre);
            bool startIsAttach = IsDotAttachPoint(dot, start);
            bool endIsAttach = IsDotAttachPoint(dot, end);

            if ((startIsAttach && endIsCentre) || (startIsCentre && endIsAttach))
            {
                return true;
            }
        }

        return false;
    }

    Vector3 GetLineRendererWorldPosition(int index)
    {
        Vector3 p = lineRenderer.GetPosition(index);

        if (!lineRenderer.useWorldSpace)
            p = lineRenderer.transform.TransformPoint(p);

        p.z = 0f;
        return p;
    }

    /// <summary>
    /// Same node-then-transform fallback as ResolveEndpointWorld uses when no attach point applies.
    /// </summary>
    Vector3 GetDotCenterWorld(ChamberProperties dot)
    {
        if (dot == null)
            return Vector3.zero;

        if (dot.node != null)
            return dot.node.transform.position;

        return dot.transform.position;
    }

    bool IsDotAttachPoint(ChamberProperties dot, Vector3 worldPoint)
    {
        if (dot == null)
            return false;

        worldPoint.z = 0f;

        if (dot.AttachPointA != null)
        {
            Vector3 a = dot.AttachPointA.transform.position;
            a.z = 0f;
            if (SamePoint(worldPoint, a))
                return true;
        }

        if (dot.AttachPointB != null)
        {
            Vector3 b = dot.AttachPointB.transform.position;
            b.z = 0f;
            if (SamePoint(worldPoint, b))
                return true;
        }

        return false;
    }

    /// <summary>
    /// 0.0025 is 0.05 squared, so points within 0.05 units in XY match; this is looser than
    /// attachPointMatchEpsilon.
    /// </summary>
    bool SamePoint(Vector3 a, Vector3 b)
    {
        a.z = 0f;
        b.z = 0f;

        // Tight tolerance for code/runtime points.
        return (a - b).sqrMagnitude <= 0.0025f;
    }
}
