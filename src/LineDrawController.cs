/*
 * Controls one drawable line shape: it keeps a list of point GameObjects and, every LateUpdate,
 * rebuilds the LineRenderer from them through LineCurveManager. A line starts in a drawing phase
 * (active), where AddPoint appends points and either a right-click or ConnectToExistingPoint
 * finishes it. After that it is in an editing phase, where SmartLineRenderer events drive hover,
 * click-to-select and whole-line dragging, with PanScript.InteractingObj used as a shared claim
 * that hover and drag check first. Pressing P on a selected line enters add mode, which projects
 * the cursor onto the nearest segment and inserts a point there. Style setters swap materials and
 * tiling, and edits go to ActionManager as JSON snapshots compared at end of frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections;


public class LineDrawController : MonoBehaviour
{
    [Header("Unique Code")]
    public string code; //Code for saving line. Unique per line, does not change when loop added or line changed.

    [Header("Sorting")]
    public int sortingOrder; // sorting order for this line and all children


    [Header("Line Renderer")]
    public LineRenderer lr;

    [Header("Points")]
    public List<UnityEngine.GameObject> Points;

    [Header("State")]
    public bool active; //If true, line mode, if false, just line
    /// <summary>
    /// Marks the line as closed; RebuildLine clears it again when there are two or fewer points,
    /// and LateUpdate copies it to SmartLineRenderer.IsLooped each frame.
    /// </summary>
    public bool islooped;
    /// <summary>
    /// When true, GetClosestPointOnLine searches the sampled renderer positions instead of the
    /// control points, and new points get the spline point style.
    /// </summary>
    public bool splineMode;
    /// <summary>
    /// True while waiting for a click to insert a point; Update calls HandleAddMode each frame, and
    /// InsertPoint or the Enter key clears it.
    /// </summary>
    public bool addMode;

    [Header("Line Style")]
    public bool isDefault;
    public bool isDashed;
    public bool isDotted;
    public bool isDashDot;
    /// <summary>
    /// Samples per curve section passed to LineCurveManager once drawing has ended; the smaller
    /// value below is used while active.
    /// </summary>
    private int curveSmoothness = 20;
    private int activeCurveSmoothness = 8;

    [HideInInspector] public bool isSelected;
    [HideInInspector] public bool isHovered;
    [HideInInspector] public LineSegmentScript currentLineSegment; // segment of the old segment-button design (LineSegmentScript)
    /// <summary>
    /// JSON snapshot taken before an edit; RecordActionEndOfFrame diffs against it and then
    /// replaces it. BeginDrag and handleDelete refresh it before their changes.
    /// </summary>
    [HideInInspector] public string prevLineShapeData;
    ShapeTool shapetool;
    GridManager grid;
    CursorManager cursorManager;
    ShapeEditorScript shapeEditor;
    /// <summary>
    /// Renderer on the parent, used both for the drawing preview and for the add-mode guide line;
    /// HandleAddMode uses it without a null check.
    /// </summary>
    LineRenderer previewLineRenderer;

    SaveManager saveManager;
    PanScript panScript;
    ObjectSelectManager objectSelectionManager;
    HelperTextScript helpText;
    PenCanvas pencanvas;
    MenuManager menuManager;
    SelectionManager selectionManager;

    private SmartLineRenderer smartLR;

    /// <summary>
    /// World position of each point at drag start, refilled by BeginDrag.
    /// </summary>
    private Dictionary<Transform, Vector3> originalWorldPositions = new Dictionary<Transform, Vector3>();
    public bool isDragging = false;
    private Vector3 dragLastSnappedPos; // last snapped input position
    private Vector3 dragStartCursorWorld; // initial cursor-to-point delta
    /// <summary>
    /// Marker at the projected insert position in add mode; it is created on demand and destroyed
    /// when add mode ends or no projection is found.
    /// </summary>
    private GameObject tempSnapPoint;

    /// <summary>
    /// Colour kept apart from the renderer so it survives material swaps in SetLineType and can be
    /// sent to SmartLineRenderer.
    /// </summary>
    public Color currentColor = Color.black; // Default color
    public float currentOpacity = 1f; // Default opacity

    private void Awake()
    {
        // Fetched here as well as in Start, so the preview renderer is set before any Start runs.
        previewLineRenderer = transform.parent.GetComponent<LineRenderer>();
    }

    public void Start()
    {
        // Scene services are looked up once here. Later code uses most of them without null
        // checks, while SaveManager and ShapeEditorScript are looked up again where they are
        // missing.
        grid = FindFirstObjectByType<GridManager>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        panScript = FindFirstObjectByType<PanScript>();
        objectSelectionManager = FindFirstObjectByType<ObjectSelectManager>();
        helpText = FindFirstObjectByType<HelperTextScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        menuManager = FindFirstObjectByType<MenuManager>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        previewLineRenderer = transform.parent.GetComponent<LineRenderer>();

        smartLR = GetComponent<SmartLineRenderer>();
        if (smartLR != null)
        {
            // Selection is driven by OnLineClick rather than by SmartLineRenderer itself, so the
            // mode and panning gates in OnLineClick apply.
            smartLR.autoSelectOnClick = false;
            smartLR.draggable = true;

            smartLR.OnHoverEnter.AddListener(OnLineHoverEnter);
            smartLR.OnHoverExit.AddListener(OnLineHoverExit);
            smartLR.OnClick.AddListener(OnLineClick);

            smartLR.OnDragBegin.AddListener(BeginDrag);
            smartLR.OnDragDelta.AddListener(ContinueDrag);
            smartLR.OnDragEnd.AddListener(EndDrag);

            smartLR.hitPadding = 0.5f;
            smartLR.scaleWithZoom = true;
        }

        if (pencanvas != null)
        {
            // Any left click on the empty canvas deselects this line.
            pencanvas.OnPenCanvasLeftClickEvent += OnCanvasBackgroundClick;
        }

        // A line created while the line tool is on starts in drawing mode, where LateUpdate uses
        // the lower smoothness and a right-click finishes the line.
        if (shapetool.LineTool == true)
        {
            active = true;
        }

        ApplySorting(sortingOrder);

        // The colour is pushed to SmartLineRenderer after a frame wait rather than directly here.
        StartCoroutine(InitSmartLRColour());
    }

    void OnDestroy()
    {
        // Unsubscribing stops the canvas event and SmartLineRenderer events from calling into a
        // destroyed component.
        if (pencanvas != null)
            pencanvas.OnPenCanvasLeftClickEvent -= OnCanvasBackgroundClick;

        if (smartLR != null)
        {
            smartLR.OnHoverEnter.RemoveListener(OnLineHoverEnter);
            smartLR.OnHoverExit.RemoveListener(OnLineHoverExit);
            smartLR.OnClick.RemoveListener(OnLineClick);
            smartLR.OnDragBegin.RemoveListener(BeginDrag);
            smartLR.OnDragDelta.RemoveListener(ContinueDrag);
            smartLR.OnDragEnd.RemoveListener(EndDrag);
        }
    }



    private void Update()
    {
        // The insert marker is removed as soon as add mode is left by any path.
        if (addMode) { HandleAddMode(); }
        else { if (tempSnapPoint != null) { Destroy(tempSnapPoint); } }

        // Keyboard shortcuts apply only to a selected line that is not being drawn.
        if (isSelected && !active)
        {
            // 1. Handle Key Inputs
            if (Input.GetKeyDown(KeyCode.Delete)) { HandleDelete(); }
            if (Input.GetKeyDown(KeyCode.P))
            {
                // Add mode starts here; HandleAddMode shows nothing until the line has at least
                // two points.
                addMode = true;
                helpText?.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "Place"),
                                       new KeyValuePair<Sprite, string>(helpText.EnterKey, "Finish"));
            }
        }
    }

    private IEnumerator InitSmartLRColour()
    {
        yield return new WaitForEndOfFrame(); // wait a frame for smartLR to be fully ready
        smartLR?.NotifyColourChanged(currentColor);
    }

    private void LateUpdate()
    {


        // A finished line with no points skips all rendering. A line still being drawn falls
        // through, so the empty-point check at the bottom can destroy it.
        if (!active && Points.Count == 0) // Don't render if no points, exit early
            return;

        // Example: while drawing, each curve section is sampled 8 times, and after finishing 20
        // times. The predicate picks points whose LinePointScript flags them as curve points.
        int smoothness = active ? activeCurveSmoothness : curveSmoothness;
        List<Vector3> finalPositions = LineCurveManager.ProcessCurveLogic(Points, islooped, splineMode, smoothness,
            go => go.GetComponent<LinePointScript>() is var ps && ps != null && ps.IsCurvePoint);

        // The renderer is overwritten every frame, so positions written elsewhere, as in
        // RebuildLine, last only until this runs.
        lr.positionCount = finalPositions.Count;
        lr.SetPositions(finalPositions.ToArray());

        if (smartLR != null)
            smartLR.IsLooped = islooped;

        // The preview from the last point towards the cursor is regenerated each frame with the
        // same smoothness and curve predicate.
        LineCurveManager.GeneratePreviewLine(Points, active, cursorManager, previewLineRenderer,
        splineMode, smoothness, addMode,
        go => go.GetComponent<LinePointScript>() is var ps && ps != null && ps.IsCurvePoint);

        // A right-click while drawing finishes the line: OnEditExit hides the points and restores
        // spline width, then the line is closed. The create action is recorded after islooped is
        // set, so the snapshot includes the loop.
        if (Input.GetMouseButtonDown(1) && active)
        {
            cursorManager.Default();
            OnEditExit();
            islooped = true;
            shapetool.LineTool = false;
            active = false;
            shapetool.lineCurrentLine = null;
            if (ActionManager.Instance != null)
                setupLineCreateAction();

            shapetool.EndDraw();
        }

        // Reached with zero points only while active, because the finished case returned at the
        // top.
        if (Points.Count == 0)
        {
            Destroy(gameObject);
        }
    }

    public void SelectLine()
    {
        // Selection is refused outside Select mode, during add mode or drawing, and while the view
        // is being panned.
        if (selectionManager != null && selectionManager.currentMode != SelectionManager.Mode.Select)
            return;

        if (addMode || shapetool.DrawMode)
            return;

        if (panScript.isDragging)
            return;

        // Shows every point as a handle and makes this line the target of the selection manager
        // and shape editor before other objects are deselected.
        isSelected = true;

        objectSelectionManager?.SetTarget(this.gameObject);
        shapeEditor?.SendShape(this.gameObject);
        SetAllPoints(true, null);

        menuManager?.DeselectObjectsExcept(this.gameObject);

        helpText?.AddHelpText(new KeyValuePair<Sprite, string>(helpText.DeleteKey, "Delete Line"),
                                    new KeyValuePair<Sprite, string>(helpText.Duplicate, "Duplicate Line"),
                                   new KeyValuePair<Sprite, string>(helpText.Pkey, "Add Point"));
    }

    public void DeselectLine()
    {
        // Returning when not selected leaves the help text and the PanScript claim untouched for
        // lines that were not selected.
        if (!isSelected) return;

        // Drag and hover flags are reset as well, so a later drag delta or hover exit does not act
        // on a deselected line.
        isSelected = false;
        isHovered = false;
        isDragging = false;

        SetAllPoints(false, null);

        // Clear interacting object so PanScript doesn't stay locked on this line
        if (panScript != null && panScript.InteractingObj == this.gameObject)
            panScript.InteractingObj = null;

        helpText?.ClearHelpTexts(true);
        smartLR?.Deselect();
    }

    // ─── SmartLR Callbacks ───────────────────────────────────────────

    private void OnLineHoverEnter()
    {
        // Block if InteractingObj is set to something that isn't this line
        // Matches the same check PanScript does for points/buttons
        if (panScript.InteractingObj != null && panScript.InteractingObj != this.gameObject)
            return;

        // Hover is ignored mid-drag, while drawing, outside Select mode and while panning.
        if (isDragging) return;

        if (active || shapetool.DrawMode) return;


        if(selectionManager != null && selectionManager.currentMode != SelectionManager.Mode.Select) return;

        if (panScript.isDragging) return;

        // Taking the claim makes BeginDrag on other objects return at their ownership gate.
        isHovered = true;

        // Reserve PanScript target so nothing else grabs interaction this frame
        if (panScript.InteractingObj == null)
            panScript.InteractingObj = this.gameObject;

        if(!isSelected)
        {
        helpText?.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "Select Line / Move"));
        }
    }

    private void OnLineHoverExit()
    {
        // The pointer can leave the stroke during a drag; hover state and the PanScript claim are
        // kept until EndDrag.
        if (isDragging) return;

        isHovered = false;

        // A selected line keeps its claim after hover ends, so other lines stay blocked at
        // BeginDrag until it is deselected.
        if (!isSelected && panScript != null && panScript.InteractingObj == this.gameObject)
            panScript.InteractingObj = null;

        if(!isSelected)
        {
        helpText?.ClearHelpTexts(true);
        }
    }

    private void OnLineClick()
    {
        // Clicks on an already selected line do nothing; otherwise selection is mirrored into
        // SmartLineRenderer after SelectLine.
        if (active || shapetool.DrawMode) return;

        if(selectionManager != null && selectionManager.currentMode != SelectionManager.Mode.Select) return;

        if (panScript.isDragging) return;

        if (!isSelected)
        {
            SelectLine();
            smartLR?.Select();
        }
    }

    private void OnCanvasBackgroundClick()
    {
        DeselectLine();
    }

    // Call this externally or trigger on pointer down for whole line dragging
    private void BeginDrag()
    {
        // A drag is refused when another object holds the PanScript claim or the view is panning;
        // otherwise this line takes the claim.
        if (panScript.InteractingObj != null && panScript.InteractingObj != this.gameObject) { //Ownership Gate, Do not pass through to unselected line

            return;

        }

        if (panScript.isDragging) { return; } // Ownership Gate

        SetAllPoints(true, null);

        panScript.InteractingObj = this.gameObject;

        objectSelectionManager.SetTarget(this.gameObject);

        isDragging = true;
        // The snapshot is taken before any point moves, so EndDrag's RecordEditAction can compare
        // old and new JSON.
        prevLineShapeData = SaveLineShapeData();

        Vector3 world = GetMouseWorldPosition();

        // The start position is snapped with the same grid call as ContinueDrag, so each later
        // delta is the difference of two snapped positions.
        if (grid != null) world = grid.SnapToGrid(world, true);

        originalWorldPositions.Clear();
        foreach (GameObject p in Points)
        {
            originalWorldPositions[p.transform] = p.transform.position;
        }

        dragLastSnappedPos = world;

        // The cursor follows snapped positions for the drag; EndDrag restores the default cursor
        // and snap mode.
        cursorManager.SetGridCursor(
          CursorManager.Mode.None,
          100f,
          true,
          true,
          CursorManager.FollowMode.Snapped
            );
        grid?.SnapToSquareMode();

        shapeEditor?.HideShapeEditor();
    }

    private void ContinueDrag(Vector3 rawDelta)
    {
        // The rawDelta from SmartLineRenderer is not used; movement comes from the snapped cursor
        // instead.
        if (!isDragging) return;

        // Snap the current position to grid
        Vector3 world = GetMouseWorldPosition();
        if (grid != null) { world = grid.SnapToGrid(world, true); }

        // Only move if snapped position has changed
        if (world == dragLastSnappedPos) return;

        // Example: last snapped (2, 3) and current snapped (3, 3) give delta (1, 0). That delta is
        // added to every point, so the shape keeps its form and moves in whole snap steps.
        Vector3 delta = world - dragLastSnappedPos;
        dragLastSnappedPos = world;

        foreach (GameObject p in Points)
        {
            p.transform.position = p.transform.position + delta;
        }
    }

    private void EndDrag()
    {
        // Points stay visible only if the line is selected; a drag on an unselected line hides
        // them again.
        isDragging = false;
        grid?.DefaultSnapMode();
        cursorManager.Default();

        if (this.isSelected)
        {
            SetAllPoints(true, null);
        }
        else
        {
            SetAllPoints(false, null);
        }

        // Keep PanScript target on this line only while it is selected
        panScript.InteractingObj = this.isSelected ? this.gameObject : null;

        // Clear ObjectSelectionManager target — but only if it's still pointing at this line
        if (objectSelectionManager.Selected == this.gameObject)
        {

            objectSelectionManager.Selected = null;
        }

        // Recorded at end of frame against the snapshot from BeginDrag. A drag with no net
        // movement yields identical JSON and records nothing.
        RecordEditAction("[LineShape] Move Line");
    }

    private void HandleDelete()
    {

        shapeEditor?.HideShapeEditor();

        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        // Unsaved changes are flagged before the object is gone.
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        // Clear PanScript target if it still points at this line
        if (panScript != null && panScript.InteractingObj == this.gameObject)
            panScript.InteractingObj = null;

        // The lower-case handleDelete records the undo snapshot and destroys the GameObject.
        handleDelete();

    }

    private void HandleAddMode()
    {

        // We need at least 2 points to form a segment
        //Normal lines need two, Splines (Looped or not) need 3 or 4 to work (do not take first and last point)
        if (Points.Count < 2) return;

        // Get mouse world position
        Vector3 mouseWorld = GetMouseWorldPosition();

        // Project onto closest segment
        Vector3 snapPos = GetClosestPointOnLine(mouseWorld);

        // GetClosestPointOnLine starts from Vector3.zero and returns it when no segment was
        // checked, so a zero result takes the else branch and removes the marker.
        if (snapPos != Vector3.zero)
        {
            // Create/Update visual marker
            if (!tempSnapPoint)
            {
                // The marker uses the point prefab parented to this line, as inserted points are,
                // so GetTargetIndex can compare its localPosition with the points' local
                // positions.
                tempSnapPoint = Instantiate(shapetool.PointPrefab, transform);
            }
            tempSnapPoint.SetActive(true);
            tempSnapPoint.GetComponent<Image>().raycastTarget = false; // Don't block input
            tempSnapPoint.transform.position = snapPos;

            // optional debug line
            previewLineRenderer.positionCount = 2;
            // Draws a short guide from the cursor to the snap position on the shared preview
            // renderer.
            previewLineRenderer.SetPosition(0, mouseWorld);
            previewLineRenderer.SetPosition(1, snapPos);

            if (Input.GetMouseButtonDown(0))
            {
                // The segment is found from the marker's local position, while the point is placed
                // at the world snap position.
                int targetIndex = GetTargetIndex(tempSnapPoint.transform.localPosition);
                InsertPoint(snapPos, targetIndex);
                // Points are shown again after 0.2 s; by then InsertPoint has already cleared add
                // mode, so each P press inserts one point.
                StartCoroutine(ShowAllPoints(0.2f, true));
                previewLineRenderer.positionCount = 0;
                // Compared against whatever prevLineShapeData last held, so this undo step covers
                // all changes since that snapshot.
                RecordEditAction("[LineShape] Point Added");
            }
            // Exit add mode on Enter without snapping
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (tempSnapPoint != null) Destroy(tempSnapPoint);
                addMode = false;
                previewLineRenderer.positionCount = 0;
                return;
            }

        }
        else
        {
            // Mouse is too far or nothing to snap to
            if (tempSnapPoint) Destroy(tempSnapPoint);
        }
    }

    private IEnumerator ShowAllPoints(float delay, bool state)
    {
        yield return new WaitForSeconds(delay);
        SetAllPoints(state, null);
    }

    private void InsertPoint(Vector3 newPos, int insertIndex)
    {
        // Instantiate
        GameObject newPoint = Instantiate(shapetool.PointPrefab, transform);
        // World position is set after parenting, so the point lands exactly on the snap position
        // whatever the parent transform is.
        newPoint.transform.position = newPos;

        // Insert into List
        Points.Insert(insertIndex, newPoint);



        // Rebuild Line Renderer
        RebuildLine();

        // Setup point specifics (like splines)
        addMode = false;
        // Only spline lines restyle the new point; unlike AddPoint, IsCurvePoint is not set here.
        if (splineMode)
        {
            newPoint.GetComponent<LinePointScript>()?.SetSplinePointStyle();
        }

        if (tempSnapPoint)
            Destroy(tempSnapPoint);
    }

    private int GetTargetIndex(Vector3 snapPos)
    {
        // Finds the segment nearest snapPos by x and y only (Vector2.Distance drops z) and returns
        // the list index to insert at.
        int targetIndex = -1;
        float minDist = float.MaxValue;

        // Identify Segment
        for (int i = 0; i < Points.Count - 1; i++)
        {
            Vector3 start = Points[i].transform.localPosition;
            Vector3 end = Points[i + 1].transform.localPosition;

            Vector3 projected = ProjectPointOnSegment(snapPos, start, end);
            float dist = Vector2.Distance(snapPos, projected);

            if (dist < minDist)
            {
                minDist = dist;
                targetIndex = i;
            }
        }

        // Loop check
        if (islooped)
        {
            // The closing segment from the last point to the first is tested last and wins only if
            // it is strictly closer.
            Vector3 start = Points[Points.Count - 1].transform.localPosition;
            Vector3 end = Points[0].transform.localPosition;

            Vector3 projected = ProjectPointOnSegment(snapPos, start, end);
            float dist = Vector2.Distance(snapPos, projected);

            if (dist < minDist)
            {
                minDist = dist;
                targetIndex = Points.Count - 1; // Indicates insertion between last and first
            }
        }

        // HandleAddMode returns before calling this when there are fewer than two points, so a
        // segment is found for its input. Example with four looped points: a nearest closing
        // segment gives targetIndex 3 and returns 0, and nearest segment 1→2 returns 2.
        if (targetIndex == -1)
        {
            Debug.LogError("[LineDrawController] GetTargetIndex failed to find segment.");
            return -1;
        }
        else
        {
            // Insert AFTER targetIndex (which is lastIndex in loop case)
            if (targetIndex == Points.Count - 1 && islooped) { return 0; } else { return targetIndex + 1; }
        }
    }

    private Vector3 GetClosestPointOnLine(Vector3 mouseWorld)
    {
        // bestDist starts at float.MaxValue, so the first tested segment replaces the zero
        // default.
        Vector3 bestSnap = Vector3.zero;
        float bestDist = float.MaxValue;

        // 1. If spline, use the generated renderer positions
        if (splineMode)
        {
            // In spline mode the sampled curve from LateUpdate is searched, so the snap lands on
            // the visible curve rather than on chords between control points.
            Vector3[] linePos = new Vector3[lr.positionCount];
            lr.GetPositions(linePos);

            for (int i = 0; i < linePos.Length - 1; i++)
            {
                Vector3 p = ProjectPointOnSegment(mouseWorld, linePos[i], linePos[i + 1]);
                float dist = Vector3.Distance(mouseWorld, p);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestSnap = p;
                }
            }

            if (islooped && linePos.Length > 1)
            {
                Vector3 p = ProjectPointOnSegment(mouseWorld, linePos[linePos.Length - 1], linePos[0]);
                float dist = Vector3.Distance(mouseWorld, p);
                if (dist < bestDist)
                {
                    bestSnap = p;
                }
            }
        }
        else
        {
            // 2. If regular line, use control points
            for (int i = 0; i < Points.Count - 1; i++)
            {
                // Straight lines project onto the chords between consecutive control point world
                // positions.
                Vector3 p = ProjectPointOnSegment(mouseWorld, Points[i].transform.position, Points[i + 1].transform.position);
                float dist = Vector3.Distance(mouseWorld, p);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestSnap = p;
                }
            }

            if (islooped && Points.Count > 1)
            {
                // Check segment between last and first
                Vector3 p = ProjectPointOnSegment(mouseWorld, Points[Points.Count - 1].transform.position, Points[0].transform.position);
                float dist = Vector3.Distance(mouseWorld, p);
                if (dist < bestDist)
                {
                    bestSnap = p;
                }
            }
        }

        return bestSnap;
    }

    /// <summary>
    /// Writes unsmoothed point positions straight to the renderer; LateUpdate replaces them with
    /// curve-processed positions on the next frame.
    /// </summary>
    private void RebuildLine()
    {
        List<Vector3> newPositions = new List<Vector3>();
        foreach (GameObject p in Points)
        {
            newPositions.Add(p.transform.position);
        }

        lr.positionCount = newPositions.Count;
        lr.SetPositions(newPositions.ToArray());

        // A loop needs at least three points; for example, two looped points leave islooped false
        // after rebuilding.
        islooped = (Points.Count > 2 && islooped);


    }

    public void AddPoint(GameObject point)
    {

        // New points get a fixed 5 by 5 rect, and their local z is zeroed so they lie on the
        // drawing plane.
        point.GetComponent<RectTransform>().sizeDelta = new Vector2(5f, 5f);

        Vector3 corrected = point.transform.localPosition;
        corrected.z = 0;
        point.transform.localPosition = corrected;

        // Toggle Raycast and component on for interaction -- Extra Safety
        SetPoint(point, true);

        lr.positionCount++;

        Points.Add(point);
        // The name comes from the index after adding; for example, the first point becomes "Point
        // 0".
        point.name = "Point " + Points.IndexOf(point);

        // If spline mode, new points are curve points
        if (splineMode)
        {
            LinePointScript ps = point.GetComponent<LinePointScript>();
            if (ps != null)
            {
                ps.SetSplinePointStyle();
                ps.IsCurvePoint = true;
            }

            // FIX: Ensure line is invisible while drawing spline to prevent empty quad issue
            lr.startWidth = 0;
            // OnEditExit sets both widths back to 1.0 when drawing ends.
            lr.endWidth = 0;
        }

        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }

        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }



    private void SetPoint(GameObject point, bool state)
    {
        // Null safety checks
        if (point == null) { return; }

        // Both the Image and its raycast flag are switched, so hidden points are neither drawn nor
        // hit; objects without an Image are left as they are.
        Image img = point.GetComponent<Image>();

        if (img == null) { return; }

        img.raycastTarget = state;
        img.enabled = state;
    }

    public void SetAllPoints(bool state, GameObject exception = null)
    {
        // When exception is non-null, that one point keeps its current state.
        foreach (GameObject currentPoint in Points)
        {
            if (currentPoint != exception)
                SetPoint(currentPoint, state);
        }
    }

    public void OnEditExit()
    {
        // Restore line width (Fix for invisible spline line bug)
        if (splineMode)
        {
            // Width goes back to 1.0, not to an earlier thickness, after the zero width set while
            // drawing a spline.
            lr.startWidth = 1.0f;
            lr.endWidth = 1.0f;
        }
        SetAllPoints(false, null);
        active = false;
    }

    public void ConnectToExistingPoint(GameObject targetPoint)
    {
        // Runs only while drawing, and ignores a click on the current last point.
        if (!active) { return; }

        if (Points.Count == 0) { return; }

        if (targetPoint == Points[Points.Count - 1]) { return; }

        int existingPointIndex = Points.IndexOf(targetPoint);

        if (existingPointIndex == -1) { return; }


        // Simply set islooped to true if connecting to first point
        if (existingPointIndex == 0)
        {
            // Connecting to the first point closes the loop without adding a point.
            islooped = true;
        }
        else
        {
            // Create a NEW point at the snap position to avoid sharing objects
            GameObject newPoint = Instantiate(shapetool.PointPrefab, transform);
            newPoint.transform.position = targetPoint.transform.position;

            // The copy is appended without AddPoint, so it keeps the prefab size and is not
            // renamed or spline-styled here.
            Points.Add(newPoint);

        }

        // Finishing mirrors the right-click path in LateUpdate, except that islooped is set only
        // when the first point was hit.
        OnEditExit();
        setupLineCreateAction();
        active = false;
        shapetool.LineTool = false;

        shapetool.lineCurrentLine = null;
        shapetool.EndDraw();
    }

    public string GetLineType()
    {
        // Checked in this order; any other flag combination reports "Default", which SetColFromHex
        // and SetOpacity use to choose between vertex colours and material colours.
        if (isDashed) { return "Dashed"; }
        if (isDotted) { return "Dotted"; }

        return "Default";
    }

    public void SetLineType(string linetype)
    {

        if (shapeEditor == null)
        {
            shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        }

        // Nothing changes without the editor's template materials or a renderer.
        if (shapeEditor == null || lr == null) { return; }

        // Colour, opacity and width are read before the material swap, which replaces them, and
        // are reapplied at the end.
        string colorHex = GetColAsHex();
        float colorOpacity = GetOpacity();
        float colorThickness = lr.startWidth;

        lr.enabled = true;
        Material currentMat = null; //No need for references (Material refences can still change all other material values)

        switch (linetype)
        {
            case "Default":
                currentMat = new Material(shapeEditor.DefaultLine);
                lr.textureMode = LineTextureMode.Stretch;
                lr.textureScale = new Vector2(1.0f, 0.0f);
                lr.numCapVertices = 0;
                lr.numCornerVertices = 0;

                isDefault = true;
                isDashed = false;
                isDotted = false;
                isDashDot = false;

                break;
            case "Dashed":
                currentMat = new Material(shapeEditor.DashedLine);
                lr.textureMode = LineTextureMode.Tile;
                lr.textureScale = new Vector2(0.005f, 0.0f); // matches dash gap formula: 0.005f / lineWidth
                lr.numCapVertices = 90;
                lr.numCornerVertices = 90;

                isDashed = true;
                isDefault = false;
                isDotted = false;
                isDashDot = false;
                break;

            case "Dotted":
                currentMat = new Material(shapeEditor.DottedLine);
                lr.textureMode = LineTextureMode.Tile;
                lr.textureScale = new Vector2(3.5f, 0.0f); // matches dotted gap formula: 3.5f / lineWidth whatever width is last used
                lr.numCapVertices = 90;
                lr.numCornerVertices = 90;

                isDotted = true;
                isDefault = false;
                isDashed = false;
                isDashDot = false;
                break;

            default:
                // Unknown names return here with the renderer enabled and the material and flags
                // unchanged.
                return;
        }

        lr.material = currentMat;

        lr.startWidth = colorThickness;
        lr.endWidth = colorThickness;

        // Colour goes first and opacity second, because SetColFromHex writes the alpha from the
        // hex string and SetOpacity then overrides it with the saved opacity.
        SetColFromHex(colorHex);
        SetOpacity(colorOpacity); //Colour and opacity are both stored inside hex, so they are split but cannot be set seperately 
        // Example: Dashed at width 1 keeps 0.005 / 1, while Dotted at width 0.5 replaces 3.5 with
        // 7.
        ApplyTextureTilingForCurrentWidth(); // ensures correct dash/dot gaps after linetype switch
        smartLR?.NotifyColourChanged(currentColor);
    }

    public void SetOutlineThickness(float thickness)
    {
        if (lr == null) return;

        lr.enabled = true;

        lr.startWidth = thickness;
        lr.endWidth = thickness;

        ApplyTextureTilingForCurrentWidth(); // ensures correct dash/dot gaps after width change
    }

    public string GetColAsHex()
    {
        // Alpha is part of the string; for example, opaque red gives "#FF0000FF".
        return "#" + ColorUtility.ToHtmlStringRGBA(currentColor);
    }
    public void SetColFromHex(string hexColor)
    {
        Color color;
        // An unparsable string logs an error and leaves the colour and renderer unchanged.
        if (!ColorUtility.TryParseHtmlString(hexColor, out color))
        {
            Debug.LogError("[LineDrawController] Invalid hex: " + hexColor);
            return;
        }

        currentColor = color;

        // Default lines are tinted through renderer vertex colours; dashed and dotted lines
        // through the material's emission colour.
        if (GetLineType() == "Default")
        {
            lr.startColor = color;
            lr.endColor = color;
        }
        else
        {
            lr.material.SetColor("_EmissionColor", color);
            lr.material.EnableKeyword("_EMISSION");
        }
        smartLR?.NotifyColourChanged(currentColor);
    }
    public float GetOpacity()
    {
        return currentOpacity;
    }
    public void SetOpacity(float opacity)
    {


        currentOpacity = opacity;

        if (GetLineType() == "Default")
        {
            // Only the alpha is replaced; RGB stays as the last colour written to the renderer.
            Color c = lr.startColor;
            c.a = opacity;

            lr.startColor = c;
            lr.endColor = c;
        }
        else
        {
            Material mat = lr.material;

            // Alpha is written to both the base colour and the emission colour of the material.
            Color emission = mat.GetColor("_EmissionColor");
            emission.a = opacity;

            Color baseCol = mat.color;
            baseCol.a = opacity;

            mat.color = baseCol;
            mat.SetColor("_EmissionColor", emission);
            mat.EnableKeyword("_EMISSION");
        }
        smartLR?.NotifyColourChanged(currentColor);
    }

    /// <summary>
    /// Returns the textureScale.x value for dash/dot gap that looks consistent
    /// across all line widths. At thickness 0.5 gaps look large, at 2.0 gaps
    /// look small — this table corrects for that so gaps always look equal.
    /// </summary>
    public float GetTilingFromWidth(float width)
    {
        // Example traces: 0.75 gives Lerp(0.19, 0.08, 0.5) = 0.135, 1.25 gives 0.0675, and 1.75
        // gives 0.0475. Anything under 0.5 is clamped and gives 0.19.
        width = Mathf.Clamp(width, 0.5f, 2.0f);

        // At width 0.5 → need larger gap value (0.19) to look normal
        // At width 2.0 → need smaller gap value (0.04) to look normal
        // Midpoint 1.0 → 0.08
        if (width <= 0.5f) return 0.19f;
        if (width >= 2.0f) return 0.04f;

        // Interpolate between the three known points
        if (width <= 1.0f)
            return Mathf.Lerp(0.19f, 0.08f, (width - 0.5f) / 0.5f);
        if (width <= 1.5f)
            return Mathf.Lerp(0.08f, 0.055f, (width - 1.0f) / 0.5f);
        return Mathf.Lerp(0.055f, 0.04f, (width - 1.5f) / 0.5f);
    }

    /// <summary>
    /// Re-applies correct tiling after a width change so dash/dot gaps
    /// always look the same regardless of thickness.
    /// </summary>
    private void ApplyTextureTilingForCurrentWidth()
    {
        if (lr == null) return;

        string type = GetLineType();
        // Default lines use a stretched texture and are left alone.
        if (type != "Dashed" && type != "Dotted") return;

        // Reads startWidth only; SetOutlineThickness and SetLineType keep start and end widths
        // equal.
        float width = lr.startWidth;
        float gapValue;

        // The gap scales inversely with width, floored at 0.01. Example at width 2: Dotted gives
        // 1.75 and Dashed gives 0.0025, and a width of 0 counts as 0.01.
        if (type == "Dotted")
            gapValue = 3.5f / Mathf.Max(0.01f, width);
        else
            gapValue = 0.005f / Mathf.Max(0.01f, width);

        lr.textureMode = LineTextureMode.Tile;
        lr.textureScale = new Vector2(gapValue, 0.0f); // (X = gap, Y = always 0)
    }




    public void handleDelete()
    {
        // The snapshot is taken before Destroy so the delete action carries the full line JSON;
        // Unity applies the Destroy at end of frame.
        prevLineShapeData = SaveLineShapeData();
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[LineShape] Delete Shape", ActionManager.ActionType.Delete, prevLineShapeData, "LineShape");
        }

        Destroy(gameObject);

    }
    public string SaveLineShapeData()
    {
        // Returns null when no SaveManager was found.
        if (saveManager == null)
        {
            return null;
        }

        return SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveLineShapeToJson(this);
    }

    public void RecordEditAction(string customLabel = null)
    {
        // Recording is deferred to end of frame, so changes made later in the same frame are
        // included in the snapshot.
        StartCoroutine(RecordActionEndOfFrame(customLabel));
    }

    private IEnumerator RecordActionEndOfFrame(string customLabel)
    {
        yield return new WaitForEndOfFrame();

        // this == null uses Unity's destroyed-object check, so a line destroyed during the wait
        // records nothing.
        if (this == null || saveManager == null) yield break;

        string newData = SaveLineShapeData();
        // Identical JSON means nothing serialised changed, so no undo step is added.
        if (newData == prevLineShapeData) yield break;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload { oldData = prevLineShapeData, newData = newData };
            ActionManager.Instance.AddAction(
                string.IsNullOrEmpty(customLabel) ? "[LineShape] Style Change" : customLabel,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                "LineShape"
            );
        }

        // Updated even when ActionManager is absent, so the next edit diffs from the current
        // state.
        prevLineShapeData = newData;
    }

    public void setupLineCreateAction()
    {
        if (ActionManager.Instance != null)
        {
            // Serialises the current state as a create action; both callers close or finish the
            // line before calling this.
            ActionManager.Instance.AddAction("[Line Shape] LineShape Created", ActionManager.ActionType.Create, SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveLineShapeToJson(this), "LineShape");
        }
    }

    public void ApplySorting(int order)
    {
        sortingOrder = order;

        // lr may still be unset, because Start calls this before the first LateUpdate.
        if (lr == null)
            lr = GetComponent<LineRenderer>();

        if (lr != null)
        {
            lr.sortingLayerName = "Shapes"; // ← your custom layer name
            lr.sortingOrder = order;
        }

        // 2. Iterate through all children that have LineRenderers
        LineRenderer[] childLineRenderers = GetComponentsInChildren<LineRenderer>(true);
        // GetComponentsInChildren includes this object's own components and inactive children, so
        // lr is set again here along with the child renderers.
        foreach (LineRenderer childLr in childLineRenderers)
        {
            childLr.sortingLayerName = "Shapes";
            childLr.sortingOrder = order; // You could also add an offset here if needed
        }

        // 3. Iterate through all children that have Canvases (if any)
        Canvas[] childCanvases = GetComponentsInChildren<Canvas>(true);
        foreach (Canvas c in childCanvases)
        {
            c.overrideSorting = true; // Ensure Canvas overrides standard orders
            c.sortingLayerName = "Shapes";
            c.sortingOrder = order;
        }
    }




    /// <summary>
    /// Picks length characters from 62 letters and digits, using a new System.Random per call.
    /// Example: prefix "L" and length 12 give "L-" followed by 12 characters.
    /// </summary>
    public string GenerateRandomCode(string prefix, int length = 12)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        System.Text.StringBuilder result = new System.Text.StringBuilder(length);
        System.Random rand = new System.Random();

        for (int i = 0; i < length; i++)
        {
            result.Append(chars[rand.Next(chars.Length)]);
        }

        return $"{prefix}-{result}";
    }

    Vector3 GetMouseWorldPosition()
    {
        Vector3 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // z is zeroed so the cursor lies on the drawing plane and snapped positions compare in x
        // and y only.
        mouseWorld.z = 0f;
        return mouseWorld;
    }

    Vector3 ProjectPointOnSegment(Vector3 pt, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float abLength = ab.magnitude;
        // Segments shorter than 0.0001 return their start point, which avoids dividing by zero.
        if (abLength < 0.0001f) return a;

        // Example: a (0,0), b (4,0) and pt (1,3) give t = 4/16 = 0.25 and (1,0). For pt (6,1), t =
        // 1.5 is clamped to 1, giving (4,0).
        float t = Vector3.Dot(pt - a, ab) / (abLength * abLength);
        t = Mathf.Clamp01(t);
        return a + ab * t;
    }

    #region UnusedMethods
    public void SetAllButtons(bool active)
    {

    }

    public void setFirstButtonSelected()
    {

    }

    public void UpdateButtonsToLineRenderer(bool afterFrame = false)
    {
    }

    public void UpdateLRButtons(float deltaTime)
    {
    }

    public void RebuildLineButtons()
    {
    }

    public void SetLineSegments(bool isactive)
    {

    }
    #endregion

}
