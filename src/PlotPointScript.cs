/*
 * Drives one draggable handle of a plot outline: it resizes with the zoom level, follows the
 * snapped world cursor while dragged, and rebuilds its parent LineGenerator's mesh as it moves. A
 * right-click toggles the point between a normal point and a curve point, and a curve point being
 * dragged draws a three-position guide from its neighbours through itself. Drag saves the whole
 * plot as JSON before the move, and Drop saves it again and records both snapshots as one Edit
 * action, but only if the point's local position changed. Selecting or dragging a point also makes
 * its plot the selected and current plot, deselecting any other.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlotPointScript : MonoBehaviour
{
    /// <summary>
    /// Chooses the curve sprite and colours and the right-click hint text, and setBezierCheck reads
    /// it on neighbouring points.
    /// </summary>
    public bool IsCurvePoint = false;
    public bool isSelected = false;
    /// <summary>
    /// Set by Drag and cleared by Drop, or by Update when the whole plot mesh is being dragged;
    /// while true, Update moves the point every frame.
    /// </summary>
    public bool isDragging = false;
    [Header("UI & Colors")]
    public Button bttn;
    public ColorBlock CurvePointColours, normalPointColours;

    [Header("Sprites")]
    public Sprite Default, curvePoint;

    [Header("LineRenderer")]
    public LineRenderer lineRenderer;

    [Header("References (auto-assigned)")]
    public LineGenerator linegen;
    private ColorBlock defaultColors;
    private GridManager grid;
    private CursorManager cursorManager;
    private DimensionTool dimensionTool;
    private PlotTool plotTool;
    private PanScript panScript;
    private SaveManager saveManager;
    private ObjectSelectManager objManager;
    private PenCanvas penCanvas;
    private HelperTextScript helperText;
    private MessagePromptScript promptScript;
    private ShapeEditorScript shapeEditor;
    private MeshClickHandler meshHandler;
    private PlotManager plotManager;

    [Header("Previous")]
    public Vector3 previousPointPos;
    /// <summary>
    /// Whole-plot JSON taken in Drag, used as the old data of the Move Point action.
    /// </summary>
    private string previousState;

    private void Awake()
    {
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        dimensionTool = FindFirstObjectByType<DimensionTool>();
        plotTool = FindFirstObjectByType<PlotTool>();
        panScript = FindFirstObjectByType<PanScript>();
        saveManager = FindFirstObjectByType<SaveManager>();
        objManager =  FindFirstObjectByType<ObjectSelectManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        helperText = FindFirstObjectByType<HelperTextScript>();
        promptScript = FindFirstObjectByType<MessagePromptScript>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        plotManager = FindFirstObjectByType<PlotManager>();
        // Both lookups go through the parent hierarchy, so the point must be created as a child of
        // its plot object, as PlotTool.AddPoint does.
        meshHandler = this.GetComponentInParent<MeshClickHandler>();
        linegen = this.transform.parent.GetComponent<LineGenerator>();

        if (penCanvas != null)
        {
            // Paired with the unsubscribe in OnDestroy so destroyed points stop receiving canvas
            // clicks.
            penCanvas.OnPenCanvasLeftClickEvent += OnCanvasClick;
        }

        previousPointPos = transform.localPosition;

    }

    void Start()
    {
        // Hides the curve guide until a curve point is dragged.
        lineRenderer.positionCount = 0;
        isSelected = false;
        defaultColors = bttn.colors;
    }

    private void OnDestroy()
    {
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= OnCanvasClick;
        }
    }

    void Update()
    {
        if (gameObject.activeSelf == true)
        {
            // Worked example: at zoom 100 the scale is 1 and the diameter 2.5; at 400 it is 10; at
            // 800 the raw 20 is clamped to 15, and any zoom below 100 stays at the 2.5 minimum.
            float scale = panScript.CurrentZoom / 100f;
            float dia = 2.5f * scale;
            dia = Mathf.Clamp(dia, 2.5f, 15f);
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(dia, dia);
        }

        if (isDragging)
        {
            // While the whole plot is being dragged the point stops following the cursor;
            // returning here also skips the guide and Delete checks for this frame.
            if (meshHandler != null && meshHandler.isDragging)
            {
                Debug.Log("Skipped Recording: MeshDrag Detected!");
                isDragging = false;
                return;
            }

            transform.position = cursorManager.worldCursor.transform.position;
            linegen.GenerateMesh();

        }
        
        if (IsCurvePoint && isDragging)
        {
            List<GameObject> points = linegen.Points;
            int index = points.IndexOf(this.gameObject);

            // At either end of the list the missing neighbour is replaced by the point itself, so
            // the guide of the first point starts at its own position.
            Vector3 prev = (index > 0) ? points[index - 1].transform.position : transform.position;
            Vector3 curve = transform.position;
            Vector3 next = (index < points.Count - 1) ? points[index + 1].transform.position : transform.position;

            Vector3[] bezier = new Vector3[] { prev, curve, next };

            lineRenderer.positionCount = 3;
            lineRenderer.SetPositions(bezier);

        }

        // Only a selected point reacts to Delete; OnCanvasClick clears the selection on any
        // empty-canvas click.
        if (isSelected && Input.GetKeyDown(KeyCode.Delete))
        {
            DeletePoint();
        }
    }

    public void SelectPoint()
    {
        // With the dimension tool on, clicking tints the point translucent green and hands it to
        // the dimension tool with the plot's tag instead of selecting it.
        if (dimensionTool.isDimensionTool)
        {
            
            Color color = Color.green;
            color.a = 0.8f;

            ColorBlock bttncolors = bttn.colors;
            bttncolors.normalColor = color;
            bttncolors.selectedColor = color;
            bttncolors.pressedColor = color;
            bttncolors.highlightedColor = color;
            bttn.colors = bttncolors;

            dimensionTool.AddDimension(gameObject, linegen.gameObject.tag);
        }
        else
        {
            // Holding the right button during the click toggles between curve and normal point,
            // and the mesh rebuild is requested with a 0.1 second delay.
            if (Input.GetMouseButton(1))
            {
                if (IsCurvePoint)
                {
                    RemoveBezierCurve();
                }
                else
                {
                    SetBezierCurve();
                }

                saveManager.hasUnsavedChanges = true;
                linegen.GenerateMeshWithDelay(0.1f);
            }
            else
            {
                // A left click clears the mesh's own selection without forcing, then marks this
                // point selected, opens the shape editor on it and shows the Delete hint.
                meshHandler?.Deselect(false);
                meshHandler.IsSelected = false;

                isSelected = true;
                shapeEditor?.SendShape(gameObject);
                ShowAllPoints();
                helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.DeleteKey, "[Delete]"));
            }
        }
    }

    public void Drag()
    {
        // Points can't be moved while a new plot is being drawn.
        if (plotTool.isPlotToolActive)
        {
            return;
        }

        //  SEAM ADD - REMOVE POINT ROTATE WHILE ROTATING
        if (linegen != null && linegen.isRotating)
        {
            // while rotating, ignore point drag
            return;
        }

        //  SEAM STATE CAPTURE - RECORD ENTIRE STATE OF PLOT BEFORE PERFORMING ACTION
        if (linegen != null && meshHandler != null)
        {
            // Taken before any state changes so the action's old data reflects the plot as it was;
            // an empty result is only logged and the drag still goes ahead.
            previousState = SaveBuildManagerNamespace.SaveBuildManager
                .Instance.SavePlotToJson(linegen, meshHandler);

            if (string.IsNullOrEmpty(previousState))
            {
                Debug.LogError("Failed to create previousState data!");
            }
        }

        previousPointPos = transform.localPosition;

        cursorManager.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);

        shapeEditor?.HideShapeEditor();

        isDragging = true;
        // Tells the mesh handler a point edit is in progress; Drop and OnCanvasClick clear it.
        meshHandler.isAdjusting = true;

        panScript.InteractingObj = this.gameObject;
        saveManager.hasUnsavedChanges = true;

        // The lock option and rotation button are hidden only when the plot isn't already
        // selected; Drop and ShowAllPoints bring the rotation button back.
        if (!meshHandler.IsSelected)
        {
            plotManager.LockPlotOption?.SetActive(false);
            linegen.RotationButton?.SetActive(false);
        }

        helperText.ClearHelpTexts(true);

        if (IsCurvePoint)
        {
            SetCurvePointStyle();
        }

        if (IsCurvePoint)
        {
            SetCurvePointStyle();
        }

        EnsurePlotSelectedFromPoint();
        ShowAllPoints();
    }

    public void Drop()
    {
        // Clearing this first stops Update moving the point before the final mesh is built.
        isDragging = false;

        // Stop interaction-driven zoom once point drag has finished.
        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }

        meshHandler.isAdjusting = false;
        // Hides the curve guide drawn during the drag.
        lineRenderer.positionCount = 0;
        saveManager.hasUnsavedChanges = true;

        // Finalize geometry
        linegen.GenerateMesh();

        // Check position shift
        bool posChanged = (transform.localPosition != previousPointPos);

        EnsurePlotSelectedFromPoint();

        // Ensure visuals remain active and styles are correct after drag
        foreach (var go in linegen.Points)
        {
            // Skips list entries whose objects were already destroyed.
            if (go == null) continue;

            var ptScript = go.GetComponent<PlotPointScript>();
            var img = go.GetComponent<Image>();
            if (img != null) img.enabled = true;

            if (ptScript != null)
            {
                if (ptScript.IsCurvePoint) ptScript.SetCurvePointStyle();
                else ptScript.SetDefaultStyle();
            }
        }

        // The rotation button returns only for plots with at least three points.
        if (linegen.Points.Count >= 3)
        {
            linegen.RotationButton?.SetActive(true);
        }

        //  SEAM STATE COMPARE - COMPARE ENTIRE STATE OF PLOT AFTER PERFORMING ACTION
        if (posChanged)
        {
            // If a mesh drag started meanwhile, no action is recorded and previousPointPos keeps
            // its pre-drag value.
            if (meshHandler.isDragging)
            {
                Debug.Log("Skipped Recording: MeshDrag Detected!");

                cursorManager.Default();
                return;
            }

            if (ActionManager.Instance != null && saveManager != null)
            {
                // Old and new data both hold the whole plot's JSON, not just this point's
                // coordinates.
                var newState = SaveBuildManagerNamespace.SaveBuildManager
                .Instance.SavePlotToJson(linegen, meshHandler);

                var payload = new ActionManager.EditPayload
                {
                    oldData = previousState,
                    newData = newState
                };

                string actionName = "[Plot] Move Point";

                ActionManager.Instance.AddAction(
                    actionName,
                    ActionManager.ActionType.Edit,
                    JsonUtility.ToJson(payload),
                    "Plot"
                );
            }

            // Update for next cycle
            previousPointPos = transform.localPosition;

        }

        cursorManager.Default();
    }

    public void Hover()
    {
        if (dimensionTool.isDimensionTool)
        {
            // In dimension mode hovering snaps the second bracket to this point; Exit clears that
            // snap.
            dimensionTool.SnapSecondBracket(transform.position);
        }
        else
        {
            //  SEAM ADD - REMOVE POINT ROTATE WHILE ROTATING
            if (linegen != null && linegen.isRotating) 
                return; // while rotating, ignore point hover

            panScript.InteractingObj = this.gameObject;

            // Unselected points show select/move and the curve toggle that matches their current
            // state.
            if (!isSelected)
            {
                helperText.AddHelpText(
                    new KeyValuePair<Sprite, string>(helperText.LeftMouseButton, "Select / Move"),
                    new KeyValuePair<Sprite, string>(helperText.RightMouseButton, IsCurvePoint ? "Remove Curve" : "Create Curve"));
            }
        }
    }

    public void Exit()
    {
        if (dimensionTool.isDimensionTool)
        {
            dimensionTool.ClearSecondBracketSnap();
        }
        else
        {
            //  SEAM ADD - REMOVE POINT ROTATE WHILE ROTATING
            if (linegen != null && linegen.isRotating) return; // while rotating, ignore point hover

            // The cursor can leave the point mid-drag; keeping InteractingObj and the hints until
            // Drop stops them being cleared during the drag.
            if (!isDragging)
            {
                panScript.InteractingObj = null;
                helperText.ClearHelpTexts(true);
            }
        }
    }

    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
        SetDefaultStyle();
        helperText.ClearHelpTexts(true);
        helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.RightMouseButton, "Create Curve"));
    }

    public void SetBezierCurve()
    {
        // A rejected curve leaves IsCurvePoint unchanged and only shows a prompt.
        if (!setBezierCheck())
        {
            promptScript.SendPrompt("Unable to create a curve for this point...", true, true);
            return;
        }
 
        IsCurvePoint = true;

        SetCurvePointStyle();

        helperText.ClearHelpTexts(true);
        helperText.AddHelpText(new KeyValuePair<Sprite, string>(helperText.RightMouseButton, "Remove Curve"));
    }

    /// <summary>
    /// Refuses a curve next to another curve at either end of the outline: index 0 when index 1 is
    /// a curve and vice versa, and likewise for the last and next-to-last points. The rule applies
    /// only with more than three points; for example with five points (last = 4), index 3 is
    /// refused only if index 4 is a curve, while index 2 always passes.
    /// </summary>
    public bool setBezierCheck()
    {
        if (linegen == null)
        {
            return false;
        }

        List<GameObject> points = linegen.Points;

        // A point not in the list gets -1, which matches none of the refusal cases.
        int index = points.IndexOf(this.gameObject);
        int last = points.Count - 1;

        bool firstIsCurve = points[0].GetComponent<PlotPointScript>().IsCurvePoint;
        bool secondIsCurve = points[1].GetComponent<PlotPointScript>().IsCurvePoint;
        bool nextToLastIsCurve = points[last - 1].GetComponent<PlotPointScript>().IsCurvePoint;
        bool lastIsCurve = points[last].GetComponent<PlotPointScript>().IsCurvePoint;
        
        //Creating a Bezier Curve adjacent to another Bezier Curve at either end

        if (points.Count > 3)
        {
            if (index == 0 & secondIsCurve) //Start
            {
                return false;
            }
            else if (index == 1 & firstIsCurve) 
            {
                return false;
            }
            else if (index == last - 1 & lastIsCurve) //End
            {
                return false;
            }
            else if (index == last & nextToLastIsCurve) 
            {
                return false;
            }
        }
        return true;
    }

    public void SetCurvePointStyle()
    {
        // Both style methods reset the image to enabled opaque white, so points hidden by
        // PlotTool.EnterKeyDown become visible again.
        Image img = this.GetComponent<Image>();
        if (img != null)
        {
            img.sprite = curvePoint;
            img.enabled = true;
            img.color = Color.white;
        }

        if (bttn.colors != CurvePointColours)
        {
            bttn.colors = CurvePointColours;
        }
    }

    public void SetDefaultStyle()
    {
        Image img = this.GetComponent<Image>();
        if (img != null)
        {
            img.sprite = Default;
            img.enabled = true;
            img.color = Color.white;
        }

        if (bttn.colors != normalPointColours)
        {
            bttn.colors = normalPointColours;
        }
    }

    public void DeletePoint()
    {
        // Removed from the list before the rebuild so the new mesh excludes it; Destroy comes
        // last.
        linegen.Points.Remove(this.gameObject);
        linegen.LR.positionCount -= 1;
        linegen.GenerateMesh();
        saveManager.hasUnsavedChanges = true;
        shapeEditor?.HideShapeEditor();

        Destroy(gameObject);
    }

    private void OnCanvasClick()
    {
        // Every point subscribes, so one click on the empty canvas deselects all points of all
        // plots.
        this.isSelected = false;
        helperText.ClearHelpTexts(true);

        meshHandler.isAdjusting = false;
    }

    private void EnsurePlotSelectedFromPoint()
    {
        // Makes this point's plot the single selected object and PlotManager's current plot.
        if (meshHandler == null || linegen == null) return;

        // If another plot is selected, deselect it first
        if (objManager != null && objManager.Selected != null && objManager.Selected != meshHandler.gameObject)
        {
            // A selected object with no MeshClickHandler is cleared from the selection directly.
            MeshClickHandler other = objManager.Selected.GetComponent<MeshClickHandler>();
            if (other != null)
            {
                // Use normal deselect so UI state updates correctly
                other.Deselect(force: true);
            }
            else
            {
                // If we didn't find handler, clear the selection
                objManager.Selected = null;
            }
        }

        // Mark this plot as selected
        meshHandler.IsSelected = true;
        if (objManager != null) objManager.Selected = meshHandler.gameObject;

        // Let PlotManager know this is the active plot (this is important for other UI that
        // references plotManager.currentplot)
        if (plotManager != null) plotManager.currentplot = meshHandler;

    }

    /// <summary>
    /// Restyles and re-enables every point of the plot, not only this one.
    /// </summary>
    public void ShowAllPoints()
    {
        if (linegen == null || linegen.Points == null) return;
        foreach (var pObj in linegen.Points)
        {
            if (pObj == null) continue;
            var img = pObj.GetComponent<Image>();
            if (img != null) img.enabled = true;

            var ptScript = pObj.GetComponent<PlotPointScript>();
            if (ptScript != null)
            {
                if (ptScript.IsCurvePoint) ptScript.SetCurvePointStyle();
                else ptScript.SetDefaultStyle();
            }
        }

        // Restore rotation button visibility if there are 3+ points
        if (linegen.Points.Count >= 3)
        {
            linegen.RotationButton?.SetActive(true);
        }

    }

}
