/*
 * Spawns arrow prefabs along the parent lineController's centre line, and also along each parallel
 * line when lineCount exceeds 1. The arrows show flow direction. Setters copy their values onto
 * the lineController and, unless suppressUpdates is set, defer a rebuild to the end of the frame.
 * UpdateArrows destroys every previous arrow and rebuilds from scratch, spacing arrows evenly by
 * arc length and nudging them off blind chambers on single lines. The arrows list owns the
 * instances and ClearArrows destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ArrowLineRenderer : MonoBehaviour
{
    [Header("Line")]
    public LineRenderer lineRenderer;
    public lineController lc;

    [Header("Arrow Prefab")]
    public GameObject arrowPrefab;
    public float arrowSize = 7.5f;

    [Header("Arrow Placement")]
    public float arrowSpacing = 1f;
    public int arrowCount = 1;
    public float arrowOffset = 0f;
    public DrainPlan.Direction arrowDirection;

    public DrainPlan.ArrowType currentArrowType;

    [Header("Arrow Sprites")]
    public Sprite defaultArrow;
    public Sprite doubleArrow;
    public Sprite solidArrow;

    [Header("Arrow Runtime")]
    public List<GameObject> arrows = new List<GameObject>();

    [Header("")]
    public bool isCreate = true;

    [HideInInspector] public bool suppressUpdates = false; // Flag to prevent recursive UpdateArrows calls during initialization

    /// <summary>
    /// Built in Awake from the inspector sprites; CreateArrow assigns the sprite mapped to
    /// currentArrowType.
    /// </summary>
    Dictionary<DrainPlan.ArrowType, Sprite> arrowSprites;

    void Awake()
    {
        arrowSprites = new Dictionary<DrainPlan.ArrowType, Sprite>()
        {
            { DrainPlan.ArrowType.Default, defaultArrow },
            { DrainPlan.ArrowType.Double, doubleArrow },
            { DrainPlan.ArrowType.Solid, solidArrow }
        };
    }

    void Start()
    {
        lc = GetComponentInParent<lineController>();
        // Replaces any inspector-assigned lineRenderer with the controller's centre line, leaving
        // it null when no controller is found.
        lineRenderer = lc != null ? lc.GetCentreLine() : null; // Always use centre line

        if (lc == null)
        {
            Debug.LogError(this.name + ": no lineController found on your LineRenderer GameObject!");
            this.enabled = false; // disable this script
            return;
        }
    }


    public void SetArrowType(DrainPlan.ArrowType type)
    {
        currentArrowType = type;
        if (lc != null)
        {
            lc.arrowType = type;
        }
        if (!suppressUpdates)
        {
            // Each call starts its own coroutine, so several setter calls in one frame trigger
            // several rebuilds. Each rebuild clears the previous arrows, so the visible result
            // matches a single rebuild.
            StartCoroutine(updateArrowsNextFrame());
        }
    }

    public void SetArrowCount(int count)
    {
        // Clamped so a count of 0 or less becomes 1, keeping it usable as a divisor in placement.
        arrowCount = Mathf.Max(1, count);
        if (lc != null)
        {
            lc.arrowCount = arrowCount;
        }
        if (!suppressUpdates)
        {
            StartCoroutine(updateArrowsNextFrame());
        }
    }

    public void SetArrowSize(float size)
    {
        arrowSize = size;
        if (lc != null)
        {
            lc.ArrowSize = arrowSize;
        }
        if (!suppressUpdates)
        {
            StartCoroutine(updateArrowsNextFrame());
        }
    }

    public void RegenerateArrows()
    {
        if (!isCreate) return;

        ClearArrows();

        if (lineRenderer == null || lineRenderer.positionCount < 2) return;
    }

    /// <summary>
    /// The segment is taken from the centre line. Matching arrows are only hidden, so the next
    /// UpdateArrows, which clears and rebuilds, shows them again.
    /// </summary>
    public void DisableArrowsForSegment(int segmentIndex)
    {
        // Use centre line (reference line)
        if (lineRenderer == null) return;
        
        if (segmentIndex < 0 || segmentIndex >= lineRenderer.positionCount - 1) return;
        
        Vector3 startPos = lineRenderer.GetPosition(segmentIndex);
        Vector3 endPos = lineRenderer.GetPosition(segmentIndex + 1);
        
        // Check all arrows and disable ones that are on this segment
        for (int i = 0; i < arrows.Count; i++)
        {
            GameObject arrowObj = arrows[i];
            if (arrowObj == null) continue;
            
            Vector3 arrowPos = arrowObj.transform.position;
            
            // Check if arrow position is on this segment (within tolerance)
            if (IsPointOnSegment(arrowPos, startPos, endPos))
            {
                arrowObj.SetActive(false);
            }
        }
    }

    IEnumerator updateArrowsNextFrame()
    {
        // Waiting until end of frame lets every setter call in the frame apply before arrows are
        // rebuilt.
        yield return new WaitForEndOfFrame();
        UpdateArrows();
    }

    public void UpdateArrows()
    {
        if (!isCreate || lineRenderer == null || lc == null)
        {
            return;
        }

        // Old arrows are cleared before the line check, so an empty line list leaves no arrows.
        ClearArrows();

        // Place arrows only on the main line style (exact same behavior when lineCount == 1)
        {
            // Get all active lines for overlay drawing (main + parallel lines if lineCount > 1)
            List<LineRenderer> allActiveLines = GetAllActiveLines();
            if (allActiveLines.Count == 0) 
            {
                return;
            }

            foreach (var activeLine in allActiveLines)
            {
                if (activeLine.positionCount < 2) continue;

                // Grab points (Z locked to 0 for 2D UI space)
                List<Vector3> pts = new List<Vector3>();
                for (int i = 0; i < activeLine.positionCount; i++)
                {
                    Vector3 v = activeLine.GetPosition(i);
                    v.z = 0f;
                    pts.Add(v);
                }
                
                // Each active line receives its own full set of arrowCount arrows.
                PlaceArrowsAlongPolyline(pts);
            }
        }
    }

    void PlaceArrowsAlongPolyline(List<Vector3> pts)
    {
        int n = pts.Count;
        int segs = n - 1;
        if (segs < 1) return;

        // Lengths per segment
        float[] segLen = new float[segs];
        float total = 0f;
        for (int i = 0; i < segs; i++)
        {
            segLen[i] = Vector3.Distance(pts[i], pts[i + 1]);
            total += segLen[i];
        }

        // Skip if line too short
        float minLength = 15f;

        // Lines shorter than 15 units get no arrows at all.
        if (total < minLength) 
        {
            return;
        }

        // Recalculate spacing based on actual line length
        RecalculateArrowSpacing(total);

        // Compute all placements
        int numArrows = arrowCount;

        for (int arrowIndex = 0; arrowIndex < numArrows; arrowIndex++)
        {
            // Position with offset - each arrow gets offset applied
            float target = ((arrowIndex + 0.5f + arrowOffset) / arrowCount) * total;

            // Walk segments to find placement
            float walked = 0f;
            for (int seg = 0; seg < segs; seg++)
            {
                if (walked + segLen[seg] >= target)
                {
                    // Vector3.Lerp clamps t to 0..1, so a negative target lands on the first
                    // point.
                    float t = (target - walked) / segLen[seg];

                    Vector3 a = pts[seg];
                    Vector3 b = pts[seg + 1];

                    Vector3 pos = Vector3.Lerp(a, b, t);
                    pos.z = 0f;

                    // Nudge away from blind nodes
                    pos = NudgeArrowAwayFromBlinds(pos, minDistance: 7.5f);

                    // Direction comes from the segment containing the arrow, so arrows follow
                    // bends; Upstream reverses it and Both places two opposed arrows at the same
                    // spot.
                    Vector3 dir = (b - a).normalized;

                    // Create arrow
                    if (arrowDirection == DrainPlan.Direction.Downstream)
                    {
                        CreateArrow(pos, dir);
                    }
                    else if (arrowDirection == DrainPlan.Direction.Upstream)
                    {
                        CreateArrow(pos, -dir);
                    }
                    else if (arrowDirection == DrainPlan.Direction.Both)
                    {
                        CreateArrow(pos, dir);
                        CreateArrow(pos, -dir);
                    }
                    break;
                }

                walked += segLen[seg];
            }
        }
    }

    void RecalculateArrowSpacing(float totalLen)
    {
        // Clamp to ensure valid values
        arrowCount = Mathf.Max(1, arrowCount);
        // Distribute arrows evenly: each arrow occupies totalLen / arrowCount of the line
        arrowSpacing = totalLen / arrowCount;
    }

    void CreateArrow(Vector3 pos, Vector3 dir)
    {
        // Turns the prefab's +X axis to face dir, so the prefab art is expected to point right.
        Quaternion rot = Quaternion.FromToRotation(Vector3.right, dir);
        
        // Placed at the world position and parented under this object, which ClearArrows later
        // relies on only through the arrows list.
        GameObject arrow = Instantiate(arrowPrefab, pos, rot, transform);
        arrow.name = "Arrow";

        // Sizing
        RectTransform arrowRect = arrow.GetComponent<RectTransform>();
        if (arrowRect != null)
        {
            arrowRect.sizeDelta = new Vector2(arrowSize, arrowSize);
        }
        Image arrowImg = arrow.GetComponent<Image>();
        if (arrowImg != null && arrowSprites != null && arrowSprites.ContainsKey(currentArrowType))
        {
            arrowImg.sprite = arrowSprites[currentArrowType];
        }

        arrow.SetActive(true);

        arrows.Add(arrow);
    }

    public void ClearArrows()
    {
        foreach (var arrow in arrows)
        {
            if (arrow != null)
            {
                Destroy(arrow);
            }
        }
        arrows.Clear();
    }

    /// <summary>
    /// Each blind dot within minDistance pushes the arrow onto a circle of that radius around it,
    /// e.g. blind at (0,0) and arrow at (3,0) give (7.5,0). Dots are processed in order, so a later
    /// push can move the arrow back toward an earlier blind. An arrow exactly on a blind gets a
    /// zero direction and stays at the blind centre.
    /// </summary>
    Vector3 NudgeArrowAwayFromBlinds(Vector3 arrowPos, float minDistance)
    {
        if (lc == null || lc.lineCount > 1) return arrowPos; // Only nudge for single line

        foreach (var dot in lc.dots)
        {
            if (dot == null || dot.ChamberBlind == false) continue;

            Vector3 blindPos = dot.node != null ? dot.node.transform.position : dot.transform.position;
            float dist = Vector3.Distance(arrowPos, blindPos);

            if (dist < minDistance)
            {
                // Direction away from node
                Vector3 dir = (arrowPos - blindPos).normalized;

                // Nudge the arrow outward
                arrowPos = blindPos + dir * minDistance;
            }
        }

        return arrowPos;
    }

    bool IsPointOnSegment(Vector3 point, Vector3 start, Vector3 end)
    {
        // Check if point is between start and end
        float distToStart = Vector3.Distance(point, start);
        float distToEnd = Vector3.Distance(point, end);
        float segmentLength = Vector3.Distance(start, end);
        
        // Point is on segment if distance to start + distance to end ≈ segment length
        return Mathf.Approximately(distToStart + distToEnd, segmentLength);
    }

    /// <summary>
    /// The centre line comes first; parallel lines are added only when lineCount exceeds 1.
    /// </summary>
    List<LineRenderer> GetAllActiveLines()
    {
        List<LineRenderer> activeLines = new List<LineRenderer>();
        
        // Centre line
        if (lineRenderer != null)
        {
            activeLines.Add(lineRenderer);
        }
        
        // Add parallel lines if they exist (lineCount > 1 and parallelLines contains them)
        if (lc != null && lc.lineCount > 1 && lc.parallelLines != null)
        {
            foreach (var parallelLine in lc.parallelLines)
            {
                if (parallelLine != null)
                {
                    activeLines.Add(parallelLine);
                }
            }
        }
        
        return activeLines;
    }

    /// <summary>
    /// Keeps an existing lc and only looks one up when missing, then always re-fetches the centre
    /// line.
    /// </summary>
    public void RefreshLineReference()
    {
        // Refresh lineController reference
        if (lc == null)
        {
            lc = GetComponentInParent<lineController>();
        }

        lineRenderer = lc != null ? lc.GetCentreLine() : null; // Always use centre line
    }
}
