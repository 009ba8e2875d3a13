using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SaveBuildManagerNamespace;

/// <summary>
/// Per-plot input handler: selects the plot on click, drags it after a small cursor threshold,
/// toggles point handles and the lock prompt, and records move steps for undo. Only one plot can be
/// selected at a time through ObjectSelectManager.Selected.
/// </summary>
public class MeshClickHandler : MonoBehaviour
{
    public LineGenerator lineGenerator;
    private GridManager grid;
    private CursorManager cursorManager;
    private PenCanvas penCanvas;
    private DrainageTool draintool;
    private ShapeTool shapeTool;
    private Toolbar toolbar;
    private InterfaceManager interfaceManager;
    [HideInInspector]
    public ShapeEditorScript shape_editor;
    private SelectionManager selectionManager;
    private ObjectSelectManager objectSelectManager;
    private PlotTool plottool;
    private PanScript panScript;
    private DimensionTool dimTool;
    private SaveManager saveManager;
    /// <summary>
    /// Reset to the cursor position on every mousedown and again when a drag starts, so the drag
    /// delta is measured from the drag start.
    /// </summary>
    private Vector3 initialCursorPos; // Stores the initial cursor position when a plot was clicked
    /// <summary>
    /// Update adds the cursor delta to this base each frame, so it must not change while isDragging
    /// is true. Drag end also compares it against the current position to detect a move.
    /// </summary>
    private Vector3 previousPosition; // Stores the initial position of the plot to be moved.
    public bool isDragging;
    public bool IsSelected;
    public bool islocked;
    public bool isAdjusting;
    private bool initialClickInsideMesh; // True if the initial mousedown was inside the mesh; used to gate starting a drag.
    /// <summary>
    /// Compared against Time.time; 0 means no suppression is active.
    /// </summary>
    private float suppressDeselectUntil = 0f; // Time until canvas-click deselection is suppressed (prevents double toggling)

    private PlotManager plotmanager;
    private HelperTextScript HelperText;

    private string prevPlotState; // Stores the previous state of the plot (position).
    /// <summary>
    /// Keeps prevPlotState from being overwritten if MeshDrag runs more than once before mouse-up.
    /// It is cleared when the drag ends.
    /// </summary>
    private bool dragStateRecorded = false; // Tracks if the state has been recorded for undo/redo purposes.

    private void Start()
    {
        objectSelectManager = FindFirstObjectByType<ObjectSelectManager>();
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        draintool = FindFirstObjectByType<DrainageTool>();
        shapeTool = FindFirstObjectByType<ShapeTool>();
        toolbar = FindFirstObjectByType<Toolbar>();
        shape_editor = FindFirstObjectByType<ShapeEditorScript>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        plottool = FindFirstObjectByType<PlotTool>();
        panScript = FindFirstObjectByType<PanScript>();
        dimTool = FindFirstObjectByType<DimensionTool>();
        saveManager = FindFirstObjectByType<SaveManager>();
        plotmanager = FindFirstObjectByType<PlotManager>();
        lineGenerator = GetComponent<LineGenerator>();
        HelperText = FindFirstObjectByType<HelperTextScript>();
        interfaceManager = FindFirstObjectByType<InterfaceManager>();

        // Subscribe to the PenCanvas's click event
        penCanvas.OnPenCanvasLeftClickEvent += DeselectViaCanvasClick;

        previousPosition = transform.localPosition;
    }

    /// <summary>
    /// Guard order matters: the cheap UI and mode checks run before the polygon hit test, and the
    /// selection handover runs last. Any early return leaves the current selection untouched.
    /// </summary>
    public void MeshClick()
    {
        // If the user clicked on a road, door, or window line, do NOT select the plot.
        if (IsMouseOverLine())
        {
            return;
        }
        // If the edit prompt is active or mouse is not over canvas, do nothing.
        if (toolbar.EditPrompt.activeSelf || !penCanvas.ishovering)
        {
            return;
        }

        // Disallow selecting plots while any other object is selected/being edited.
        if (panScript.InteractingObj != null && panScript.InteractingObj != this.gameObject)
        {
            return;
        }

        // If the mouse is over a UI or shape element, do not allow plot selection.
        if (IsOverBlockingUIOrObject())
        {
            return;
        }

        // Only allow plot selection in select mode.
        if (selectionManager.currentMode == SelectionManager.Mode.Select && !plottool.isPlotToolActive && !plottool.PlotInteractOverride)
        {
            Vector3 worldMousePos = GetWorldMousePosition();

            // Only allow selection if the click is within the mesh bounds
            if (!plotmanager.IsPointInMesh(worldMousePos, lineGenerator))
            {
                return;
            }

            // Suppress deselect from the ensuing canvas click
            suppressDeselectUntil = Time.time + 0.2f;

            // If something else is currently selected
            if (objectSelectManager.Selected != null)
            {
                // If that object is gone/inactive, clear it and proceed
                if (!objectSelectManager.Selected.activeInHierarchy)
                {
                    objectSelectManager.Selected = null;
                }
                // If that object is already this plot, do nothing
                else if (objectSelectManager.Selected == this.gameObject)
                {
                    return;
                }
            }

            // If something else is currently selected (another plot), deselect it first
            if (objectSelectManager.Selected != null)
            {
                var otherHandler = objectSelectManager.Selected.GetComponent<MeshClickHandler>();
                if (otherHandler != null)
                {
                    otherHandler.Deselect();
                }
                else
                {
                    // Selection is some other object type; do NOT override it
                    return;
                }
            }

            ShowLockPlot();
            initialClickInsideMesh = true;
            panScript.InteractingObj = gameObject; // Set this plot as the interacting object

            // Select this plot
            objectSelectManager.Selected = gameObject;
            IsSelected = true;

            // (Optional safety) ensure no duplicate subscriptions
            penCanvas.OnPenCanvasLeftClickEvent -= DeselectViaCanvasClick;
            penCanvas.OnPenCanvasLeftClickEvent += DeselectViaCanvasClick;

            // Deferred to end of frame, and skipped if the plot was deselected by then. This stops
            // the editor from opening for a click that was immediately undone.
            StartCoroutine(showEditor());

            if (!islocked)
            {
                foreach (var point in lineGenerator.Points)
                {
                    var handle = point.GetComponent<PlotPointScript>();
                    var img = point.GetComponent<Image>();
                    if (img != null) img.enabled = true;
                    if (handle != null)
                    {
                        if (handle.IsCurvePoint) handle.SetCurvePointStyle();
                        else handle.SetDefaultStyle();
                    }
                }

                plotmanager.SetPromptUnlock();

                // The rotation button needs a real polygon, which means at least three points.
                if (lineGenerator.Points.Count >= 3)
                    lineGenerator.RotationButton?.SetActive(true);

                if (HelperText != null && !isDragging)
                {
                    HelperText.AddHelpText(
                        new KeyValuePair<Sprite, string>(HelperText.DeleteKey, "[Delete]"),
                        new KeyValuePair<Sprite, string>(HelperText.Duplicate, "[Duplicate]")
                    );
                }
            }
            else
            {
                plotmanager.SetPromptLock();

                // Prevent drag/cursor interference on locked plots
                if (panScript.InteractingObj == this.gameObject)
                    panScript.InteractingObj = null;
            }

            plotmanager.currentplot = this;
        }
    }

    // Shows the lock prompt near the closest plot point to the mouse
    private void ShowLockPlot()
    {
        // Only placed once per showing, so the prompt stays where it first appeared instead of
        // following the mouse.
        if (!plotmanager.LockPlotOption.activeSelf)
        {
            // Get the closest point to the world mouse position
            Vector3 closestPoint = lineGenerator.FindClosestPointToWorldMousePos();
            // z is zeroed before the screen projection so the prompt anchors in the drawing plane.
            closestPoint.z = 0;
            plotmanager.LockPlotOption.SetActive(true);
            plotmanager.LockPlotOption.transform.position = Camera.main.WorldToScreenPoint(closestPoint);
        }
    }
    private void HideLockPlot()
    {
        plotmanager.LockPlotOption.SetActive(false);
    }

    public IEnumerator showEditor()
    {
        yield return new WaitForEndOfFrame();
        if (!IsSelected) yield break;

        shape_editor.SendShape(this.gameObject);
    }

    private void DeselectViaCanvasClick()
    {
        if (Time.time < suppressDeselectUntil)
        {
            return;
        }

        // If the initial click was inside and the plot hasn't been moved, keep it selected
        if (initialClickInsideMesh && previousPosition == this.transform.localPosition)
        {
            return;
        }

        Deselect(true);
    }


    /// <summary>
    /// With force false, locked plots and clicks inside the mesh are kept selected. force still
    /// cannot override isAdjusting or a plot that is not selected.
    /// </summary>
    public void Deselect(bool force = false)
    {
        if (!IsSelected) return;
        if (isAdjusting) return;
        if (!force && !IsSelected) return;
        if (!force && islocked) return;
        // Only suppress deselect for already-placed plots, never during creation
        if (!force && !isAdjusting)
        {
            Vector3 worldMousePos = GetWorldMousePosition();
            if (plotmanager.IsPointInMesh(worldMousePos, lineGenerator))
            {
                if (dimTool.isDimensionTool == false)
                {
                    // Keep selection while clicking inside to allow creating doors/windows inside the plot
                    return;
                }
            }
        }

        if (panScript?.InteractingObj == this.gameObject)
            panScript.InteractingObj = null;

        if (objectSelectManager?.Selected == this.gameObject)
            objectSelectManager.Selected = null;

        foreach (var point in lineGenerator.Points)
        {
            var img = point.GetComponent<Image>();
            if (img != null) img.enabled = false;
        }

        lineGenerator.RotationButton?.SetActive(false);
        lineGenerator.RotationOrbit?.gameObject?.SetActive(false);

        IsSelected = false;
        HideLockPlot();
        HelperText?.ClearHelpTexts(true);
    }

    private Vector3 GetWorldMousePosition()
    {
        Vector3 mouseScreenPos = Input.mousePosition;
        // Pushes the screen point to the camera's distance from z = 0, so the result lies on the
        // drawing plane.
        mouseScreenPos.z = -Camera.main.transform.position.z;
        return Camera.main.ScreenToWorldPoint(mouseScreenPos);
    }

    public void Update()
    {
        // If plot tool is active, disable plot click and drag functionality
        if (plottool != null && plottool.isPlotToolActive)
        {
            return;
        }

        // Calculates the delta movement of the plot
        if (isDragging)
        { 
            // Delta example: the cursor moves from (1,1) to (3,2) with a base of (5,5), so the
            // plot moves to (7,6,0).
            Vector3 deltaPosition = cursorManager.worldCursor.transform.localPosition - initialCursorPos;
            Vector3 newPosition = previousPosition + deltaPosition;
            newPosition.z = 0;
            transform.localPosition = newPosition;
        }

        // Plot dragging via mouse input
        if (panScript.InteractingObj == null || panScript.InteractingObj == gameObject)
        {
            // Mouse down: try to select; capture cursor start
            if (Input.GetMouseButtonDown(0))
            {
                MeshClick();
                // Captured after MeshClick, so the drag threshold below measures from this press.
                initialCursorPos = cursorManager.worldCursor.transform.localPosition;
            }

            // Mouse held: start dragging if threshold exceeded
            if (Input.GetMouseButton(0) && !isDragging && !lineGenerator.isRotating)
            {
                Vector3 currentCursor = cursorManager.worldCursor.transform.localPosition;
                // The 0.04 pre-check only triggers MeshDrag, which applies its own 0.05 threshold.
                // Movement between the two values calls MeshDrag every frame without starting a
                // drag.
                if (Vector3.Distance(initialCursorPos, currentCursor) > 0.04f)
                    MeshDrag();
            }
        }

        // Mouse button up → end drag, record undo steps if position changed
        if (Input.GetMouseButtonUp(0))
        {
            if (isDragging)
            {
                isDragging = false;
                cursorManager.Default();
                plottool.isPlotInteract = false;

                if (panScript.InteractingObj == this.gameObject)
                    panScript.InteractingObj = null;

                // Undo/redo: record movement if there were any changes from the initial position.
                if (previousPosition != this.transform.localPosition)
                {
                    // Undo previous action
                    if (ActionManager.Instance != null)
                    {
                        var editPayload = new ActionManager.EditPayload()
                        {
                            oldData = prevPlotState,
                            newData = getCurrentState()
                        };

                        ActionManager.Instance.AddAction("[Plot] Move Plot", ActionManager.ActionType.Edit, JsonUtility.ToJson(editPayload), "Plot");
                    }

                    foreach (GameObject _point in lineGenerator.Points)
                    {
                        if (_point == null) continue;
                        var handle = _point.GetComponent<PlotPointScript>();
                        // Syncs each handle's stored position with the moved plot so later point
                        // edits start from the new place.
                        if (handle != null) handle.previousPointPos = _point.transform.localPosition;
                    }
                }

                dragStateRecorded = false;
            }

            if (panScript.InteractingObj == this.gameObject)
                panScript.InteractingObj = null;

            // Cleared on every release, so the next drag needs a new press inside the mesh.
            initialClickInsideMesh = false;
        }

        // Deletion keyboard shortcut when selected.
        if (Input.GetKeyDown(KeyCode.Delete) && IsSelected)
        {
            DeletePlotAction();
        }
    }
    private bool IsMouseOverLine()
    {
        var lines = FindObjectsByType<SmartLineRenderer>(FindObjectsSortMode.None);
        foreach (var line in lines)
        {
            if (line != null && line.IsHovered) return true;
        }
        return false;
    }
    private void MeshDrag()
    {
        // Only allow dragging when the specific plot is highlighted.
        if (toolbar.EditPrompt.activeSelf || !penCanvas.ishovering)
            return;

        // Only allow drag in select mode
        if (selectionManager.currentMode != SelectionManager.Mode.Select || plottool.isPlotToolActive)
            return;

        // Check if the mouse is within the bounds of the mesh
        Vector3 worldMousePos = GetWorldMousePosition();
        bool insideThis = plotmanager.IsPointInMesh(worldMousePos, lineGenerator);

        // If locked, don't drag. If user tries, show default cursor.
        if (islocked)
        {
            if (insideThis) cursorManager.Default();
            return;
        }

        // Only start drag if the initial click was inside this plot OR it's already selected
        if (!initialClickInsideMesh && !IsSelected) return;

        // Don't drag if another object (like a point) is being interacted with
        if (lineGenerator.isRotating || ((panScript.InteractingObj != null && panScript.InteractingObj != this.gameObject)))
            return;

        // Don't drag if a plot point is already being dragged
        foreach (var point in lineGenerator.Points)
        {
            if (point.GetComponent<PlotPointScript>().isDragging)
                return;
        }

        if (!insideThis)
            return; // safety guard

        // Compared with the press position. The next line rebases initialCursorPos, so the plot
        // does not jump by the threshold distance.
        if (Vector3.Distance(initialCursorPos, cursorManager.worldCursor.transform.localPosition) <= 0.05f)
            return;

        // Start dragging
        cursorManager.SetGridCursor(CursorManager.Mode.Move, 100f, true, false, CursorManager.FollowMode.Snapped);

        objectSelectManager.Selected = gameObject;
        HideLockPlot();

        initialCursorPos = cursorManager.worldCursor.transform.localPosition;
        previousPosition = this.transform.localPosition;

        if(!dragStateRecorded)
        {
            // Captured before any movement, so the undo payload's oldData is the pre-drag state.
            prevPlotState = getCurrentState(); // Save the current state before moving
            dragStateRecorded = true;
        }

        previousPosition = this.transform.localPosition;
        // Takes the drag from the pan tool so the canvas does not pan along with the plot.
        panScript.isDragging = false;
        isDragging = true;
        plottool.isPlotInteract = true;
        panScript.InteractingObj = this.gameObject;
        HelperText.ClearHelpTexts(true);
        shape_editor?.HideShapeEditor();
    }

    // Handles plot deletion; it calls the registered delete action.
    public void DeletePlotAction(bool showPrompt = true)
    {
        if(interfaceManager != null)
        {
            interfaceManager.ExitMenu(false);
        }

        if (panScript.InteractingObj == this.gameObject)
            panScript.InteractingObj = null;

        if (showPrompt)
        {
            plotmanager.PlotDeletePrompt();
            return;
        }
        plotmanager.PlotConfirmDelete();
    }

    // Returns the current state of the plot as a JSON string.
    string getCurrentState()
    {
        if (saveManager == null || lineGenerator == null)
        {
            if (saveManager == null) Debug.LogWarning("[Plot_MeshClickHandler] Unable to locate SaveManager to record state!");
            if (lineGenerator == null) Debug.LogWarning("[Plot_MeshClickHandler] Unable to locate LineGen to record state!");
            return null; // Return null if SaveManager or LineGenerator is not found.
        }
        return SaveBuildManager.Instance.SavePlotToJson(lineGenerator, this);
    }

    // Returns TRUE if the mouse is over any UI Selectable, or over a shape/textbox hit via raycasts
    private bool IsOverBlockingUIOrObject()
    {
        // 1) UI Selectables
        var es = EventSystem.current;
        if (es != null)
        {
            var ped = new PointerEventData(es) { position = Input.mousePosition };
            var results = new List<RaycastResult>();
            es.RaycastAll(ped, results);
            foreach (var r in results)
            {
                var go = r.gameObject;
                // The canvas itself is under every click, so it never counts as blocking.
                // Road-tagged objects pass through as well.
                if (go.GetComponent<PenCanvas>() != null) continue;
                if (IsTaggedRoad(go)) continue;
                foreach (var type in _blockedTypes)
                    if (go.GetComponentInParent(type) != null) return true;
            }
        }

        // 2) 2D object hits (colliders) — shape & UI objects that aren't UI Selectables
        var cam = Camera.main;
        if (cam != null)
        {
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            // Physics2D pass that catches shapes and text boxes blocking with colliders rather
            // than UI raycast targets.
            var hits = Physics2D.GetRayIntersectionAll(ray);
            foreach (var hit in hits)
            {
                var go = hit.collider.gameObject;
                if (IsTaggedRoad(go)) continue;
                foreach (var type in _blockedTypes)
                    if (go.GetComponentInParent(type) != null) return true;
            }
        }

        return false;
    }

    // Checks if a GameObject or any of its parents have the "Road" tag.
    bool IsTaggedRoad(GameObject go)
    {
        Transform t = go.transform;
        while (t != null)
        {
            if (t.gameObject.CompareTag("Road"))
            {
                return true;
            }
            t = t.parent;
        }
        return false;
    }

    private void OnDestroy()
    {
        UnsubscribeFromPenCanvasEvent();
    }

    // Unsubscribe from PenCanvas events (for deselection and others).
    private void UnsubscribeFromPenCanvasEvent()
    {
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= DeselectViaCanvasClick;
        }
    }

    // Cached list of types that should block plot selection if under the mouse.
    private static readonly System.Type[] _blockedTypes = new System.Type[]
    {
        typeof(Button),
        typeof(Slider),
        typeof(Toggle),
        typeof(InputField),
        typeof(ScrollRect),
        typeof(ShapeScript),   // your shape selectable (room/garage/building)
        typeof(TextBoxScript)  // your text box UI object
    };
}
