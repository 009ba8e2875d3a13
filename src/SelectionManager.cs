/*
 * Runs the editor's selection tools: switching between select, rotate, box-select and zoom modes,
 * highlighting the active tool button, and driving a mouse marquee each frame. Update polls input.
 * In BoxSelect or Zoom mode, a left press inside the panel bounds starts a marquee on the shared
 * zoomSelect rect, dragging resizes it, and release either gathers the objects inside it into
 * Selected or re-centres and re-zooms the panel. Gathered objects get tag-specific highlights and
 * can then be deselected, deleted or duplicated as a group; each of those paths empties Selected
 * and returns to the Select tool. Both marquee modes share the isDrawingSquare flag and square
 * fields, so only one drag exists at a time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every method reaches the pan script, canvas, cursor, prompt and tool services through app.
/// Nearly all of them dereference it without a check, so it must be assigned in the scene before
/// Update first runs.
/// </summary>
public class SelectionManager : MonoBehaviour
{
    // ---------------------------------------------------------------------
    // Scene Dependencies
    // ---------------------------------------------------------------------
    [Header("Current Mode")]
    public Mode currentMode = Mode.None;
    /// <summary>
    /// Service hub for this manager; the pan script, pen canvas, cursor, prompt, help text and each
    /// tool are read from it.
    /// </summary>
    [SerializeField] private UIServiceHub app;
    /// <summary>
    /// True only while DeleteSelected walks its snapshot. SetSingleSelection returns at once during
    /// that window, so no call made inside the delete loop can replace the selection.
    /// </summary>
    private bool isDeleting = false;

    [Header("")]
    public GameObject selectionPanel;

    [Header("Icons")]
    public Image SelectIcon;
    public Image rotateIcon, SelectionModeIcon;
    public Image ZoomIcon;

    [Header("buttons")]
    public Button selectModeBttn;
    public Button rotateModeBttn, selectionModeBttn;
    public Button zoomModeBttn;

    // ---------------------------------------------------------------------
    // Theme Button Colors
    // ---------------------------------------------------------------------
    [Header("Theme Colors")]
    public Color Light_Selected = Color.black;
    /// <summary>
    /// These inactive greys and the selected colours are the base values from which
    /// ApplyButtonColors derives hover, pressed and disabled shades.
    /// </summary>
    public Color Light_Inactive = new Color(0.85f, 0.85f, 0.85f, 1f);
    public Color Dark_Selected = Color.white;
    public Color Dark_Inactive = new Color(0.75f, 0.75f, 0.75f, 1f);
    /// <summary>
    /// Chooses which palette SetActiveTool applies; only SetTheme changes it.
    /// </summary>
    private bool isDarkTheme = false;

    [Header("")]
    public Sprite SelectSprite;
    /// <summary>
    /// SetMoving puts this sprite on SelectIcon while the pan script reports panning; SelectTool
    /// puts SelectSprite back.
    /// </summary>
    public Sprite moveSprite;

    /// <summary>
    /// Shared by the box-select and zoom marquees. BeginSelectionSquare sets it; the Complete
    /// methods and CancelSelectionSquare clear it. While it is true, a new left press is ignored.
    /// </summary>
    private bool isDrawingSquare = false;
    /// <summary>
    /// World-space point where the current drag began.
    /// </summary>
    private Vector2 squareStartPosition;
    /// <summary>
    /// Signed drag vector from squareStartPosition to the cursor, so either axis can be negative
    /// when dragging left or down.
    /// </summary>
    private Vector2 squareSize;

    // desiredAspectRatio is the screen aspect the zoom selection is fit to;
    // height = width / desiredAspectRatio.
    private float desiredAspectRatio = 16f / 9f;

    [Header("Selection Box")]
    public float selectionPadding = 25f;


    [Header("Selected Objects")]
    public List<GameObject> Selected;

    /// <summary>
    /// Enters Select mode at start-up, which also resets the cursor, the icon sprite and the button
    /// colours; until then currentMode stays None.
    /// </summary>
    public void StartUpSequence()
    {
        SelectTool();
    }
    /// <summary>
    /// Both marquee handlers run every frame, but each returns at once unless its own mode is
    /// current, so at most one acts.
    /// </summary>
    public void Update()
    {
        HandleBoxSelection();
        HandleZoomSelection();

        // Delete selected objects when Delete key is pressed and we're in box select mode
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            // Delete only acts in BoxSelect mode; in the other tools the key leaves Selected
            // alone.
            if (Selected != null && Selected.Count > 0 && currentMode == Mode.BoxSelect)
            {
                DeleteSelected();
            }
        }

        // While the pan script reports panning, the select icon shows the move sprite; SetMoving
        // swaps it only from SelectSprite.
        if (app.panScript.isPanning)
            SetMoving();
    }

    /// <summary>
    /// Three-phase box marquee: press starts it, hold resizes it, release completes it. The checks
    /// run in that order within one frame, so the frame of the press also performs a first resize.
    /// </summary>
    private void HandleBoxSelection()
    {
        if (currentMode != Mode.BoxSelect)
        {
            return;
        }

        // A new drag needs no drag already running and the pointer over the pen canvas. The world
        // point is then tested against the panel bounds, so presses outside the drawing area start
        // nothing.
        if (!isDrawingSquare && app.penCanvas.ishovering && Input.GetMouseButtonDown(0))
        {
            // ScreenToWorldPoint returns a Vector3; assigning it to Vector2 drops z, and all
            // marquee maths is done in x and y only.
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // Only allow selection from within the PanelBounds.
            if (app.panScript.panelBounds.Contains(mousePosition))
            {
                BeginSelectionSquare(mousePosition);
            }
        }

        if (isDrawingSquare && Input.GetMouseButton(0))
        {
            UpdateSelectionSquare();
        }

        if (isDrawingSquare && Input.GetMouseButtonUp(0))
        {
            CompleteBoxSelection();
        }
    }

    /// <summary>
    /// Records the drag origin and shows the shared zoomSelect overlay at zero size at that point.
    /// With no zoomSelect the drag state is still set and only the visual is skipped; completion
    /// recomputes the drag from the release point anyway.
    /// </summary>
    private void BeginSelectionSquare(Vector2 startPosition)
    {
        isDrawingSquare = true;
        squareStartPosition = startPosition;
        squareSize = Vector2.zero;

        if (app.panScript.zoomSelect == null)
        {
            return;
        }

        RectTransform selectionRect = app.panScript.zoomSelect.GetComponent<RectTransform>();
        app.panScript.zoomSelect.SetActive(true);
        selectionRect.position = squareStartPosition;
        selectionRect.sizeDelta = Vector2.zero;
        // The depth reset follows the world-position write because that write can also move the
        // rect along z.
        SetSelectionRectDepth(selectionRect);
    }

    /// <summary>
    /// Redraws the overlay between origin and cursor. squareSize stays signed: the centre is origin
    /// plus half of it, and the drawn size is its absolute value. For example, origin (10,10) and
    /// cursor (4,16) give squareSize (-6,6), centre (7,13) and size (6,6).
    /// </summary>
    private void UpdateSelectionSquare()
    {
        if (Camera.main == null || app.panScript.zoomSelect == null)
        {
            return;
        }

        Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        squareSize = currentMousePosition - squareStartPosition;

        Vector2 drawSize = new Vector2(Mathf.Abs(squareSize.x), Mathf.Abs(squareSize.y));
        Vector2 drawCenter = squareStartPosition + (squareSize * 0.5f);

        RectTransform selectionRect = app.panScript.zoomSelect.GetComponent<RectTransform>();
        selectionRect.position = drawCenter;
        selectionRect.sizeDelta = drawSize;
        SetSelectionRectDepth(selectionRect);
    }

    /// <summary>
    /// Ends a box drag on mouse release. The drag is recomputed from the release point rather than
    /// taken from the last UpdateSelectionSquare value.
    /// </summary>
    private void CompleteBoxSelection()
    {
        if (!isDrawingSquare)
        {
            return;
        }

        // Cleared before the early returns below, so no path leaves a drag marked as running.
        isDrawingSquare = false;

        // Without a main camera the cursor cannot be mapped to world space, so the drag is dropped
        // and the tool falls back to Select.
        if (Camera.main == null)
        {
            CancelSelectionSquare();
            SelectTool();
            return;
        }

        Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        squareSize = currentMousePosition - squareStartPosition;

        // Both axes must exceed 0.01 world units. A drag of (5, 0.005) counts as a click and
        // selects nothing.
        if (Mathf.Abs(squareSize.x) > 0.01f && Mathf.Abs(squareSize.y) > 0.01f)
        {
            Vector2 selectionStart = squareStartPosition;
            Vector2 selectionEnd = squareStartPosition + squareSize;
            // The raw corners are passed unordered; GetAllObjectsWithinBounds sorts them into min
            // and max.
            GetAllObjectsWithinBounds(selectionStart, selectionEnd);
        }
        else
        {
            // Tiny drag / single click does not select; leave Selected empty.
            ClearSelectedObjects();
        }

        // A non-empty result keeps BoxSelect mode and refits the overlay around the picks. An
        // empty one hides the overlay and switches to the Select tool.
        if (Selected != null && Selected.Count > 0)
        {
            FinalizeSelectionBox();
        }
        else
        {
            CancelSelectionSquare();
            SelectTool();
        }
    }

    /// <summary>
    /// Deselects every object currently in the Selected list and clears all
    /// selection highlights/overlays, without changing the active tool.
    /// Used by the BoxSelect 2.0 marquee, which only picks things up the moment
    /// the sizing border is released.
    /// </summary>
    private void ClearSelectedObjects()
    {
        if (Selected == null || Selected.Count == 0)
        {
            return;
        }

        // Each branch undoes the highlight that the matching collector turned on. Tags without a
        // branch here, such as Road and Dimension, get no visual reset and are only dropped by the
        // Clear below.
        foreach (GameObject obj in Selected)
        {
            if (obj == null)
            {
                continue;
            }

            // Aco objects also carry ChamberProperties but are tagged Aco, so they take the Aco
            // branch and only lose their transform box.
            if (obj.CompareTag("Chamber"))
            {
                ChamberProperties info = obj.GetComponent<ChamberProperties>();
                if (info != null)
                {
                    info.isSelected = false;
                    info.SetDrainHighlight(false);
                    if (info.selectedBox != null) info.selectedBox.gameObject.SetActive(false);
                    info.HideRefs();
                }
            }
            else if (obj.CompareTag("Aco"))
            {
                AcoScript aco = obj.GetComponent<AcoScript>();
                if (aco != null)
                {
                    aco.transformBox?.SetActive(false);
                }
            }
            else if (obj.CompareTag("Shape") || obj.CompareTag("Asset"))
            {
                ShapeScript shape = obj.GetComponent<ShapeScript>();
                if (shape != null)
                {
                    shape.TransformBox?.gameObject.SetActive(false);
                }
            }
            else if (obj.CompareTag("LineShape"))
            {
                LineDrawController line = obj.GetComponent<LineDrawController>();
                if (line != null)
                {
                    line.SetAllButtons(false);
                    line.SetAllPoints(false);
                }
            }
            else if (obj.CompareTag("TextBox"))
            {
                TextBoxScript textBox = obj.GetComponent<TextBoxScript>();
                if (textBox != null && textBox.transfromScript != null)
                {
                    textBox.transfromScript.gameObject.SetActive(false);
                }
            }
            else if (obj.CompareTag("Plot"))
            {
                ClearPlotBoxSelection(obj);
            }
        }

        // The same list instance is emptied rather than replaced, so anything holding this public
        // field's reference sees the change.
        Selected.Clear();
    }

    /// <summary>
    /// Same press, hold and release flow as HandleBoxSelection, but release runs
    /// CompleteZoomSelection, and a right-click over the canvas resets the view.
    /// </summary>
    private void HandleZoomSelection()
    {
        if (currentMode != Mode.Zoom)
        {
            return;
        }

        if (!isDrawingSquare && app.penCanvas.ishovering && Input.GetMouseButtonDown(0))
        {
            Vector2 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (app.panScript.panelBounds.Contains(mousePosition))
            {
                BeginSelectionSquare(mousePosition);
            }
        }

        if (isDrawingSquare && Input.GetMouseButton(0))
        {
            UpdateSelectionSquare();
        }

        if (isDrawingSquare && Input.GetMouseButtonUp(0))
        {
            CompleteZoomSelection();
        }

        // The right-click reset is checked whether or not a drag is running, and it needs no
        // panel-bounds test.
        if (app.penCanvas.ishovering && Input.GetMouseButtonDown(1))
        {
            // Abort any in-progress marquee before snapping, otherwise the
            // lingering isDrawingSquare state keeps overriding the camera
            // every frame and the snap-back never takes.
            CancelSelectionSquare();

            // RIGHT MOUSE CLICK - Reset the zoom and center the panel.
            app.panScript.CurrentZoom = 1000f;
            // Restores the fixed reset zoom value and then re-centres the panel through the pan
            // script.
            app.panScript.Center();
        }
    }

    /// <summary>
    /// Ends a zoom drag by moving and zooming the panel to the dragged area. Unlike box select,
    /// every path keeps Zoom mode.
    /// </summary>
    private void CompleteZoomSelection()
    {
        if (!isDrawingSquare)
        {
            return;
        }

        isDrawingSquare = false;

        if (Camera.main == null)
        {
            CancelSelectionSquare();
            return;
        }

        Vector2 currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        squareSize = currentMousePosition - squareStartPosition;

        // A drag thinner than 0.01 world units on either axis is treated as a click and leaves the
        // camera unchanged.
        if (Mathf.Abs(squareSize.x) <= 0.01f || Mathf.Abs(squareSize.y) <= 0.01f)
        {
            CancelSelectionSquare();
            return;
        }

        // World-space centre of the drag; the signed size makes this correct for any drag
        // direction.
        Vector2 squareCenter = squareStartPosition + (squareSize * 0.5f);

        // Only the drag width sets the zoom; its height is derived at 16:9 and the drag's own
        // height is ignored. For example, a drag 320 wide and 50 tall gives 320 / (16/9) = 180.
        float selectedRectangleHeight = Mathf.Abs(squareSize.x) / desiredAspectRatio;

        // Move the panel so the selection center sits in the middle of the screen,
        // then zoom to the selection's aspect-corrected height.
        Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        // World point currently under the middle of the screen, used as the target for the drag
        // centre.
        Vector2 worldScreenCenter = Camera.main.ScreenToWorldPoint(screenCenter);
        Vector2 offset = squareCenter - worldScreenCenter;
        // Moving the panel by the negative offset brings the drag centre under the screen centre.
        // For example, a drag centre of (30,20) and a screen centre of (10,5) give an offset of
        // (20,15), so the panel moves by (-20,-15).
        app.panScript.transform.position = (Vector2)app.panScript.transform.position - offset;
        app.panScript.CurrentZoom = selectedRectangleHeight;

        // The overlay is hidden only after the panel has moved.
        CancelSelectionSquare();
    }

    /// <summary>
    /// Resets the shared drag state and hides the overlay. With no drag running it only re-hides
    /// the overlay, which Deselect and the right-click reset rely on.
    /// </summary>
    private void CancelSelectionSquare()
    {
        isDrawingSquare = false;
        squareStartPosition = Vector2.zero;
        squareSize = Vector2.zero;

        // The drag fields are reset above this check, so they are cleared even when no overlay
        // exists.
        if (app.panScript == null || app.panScript.zoomSelect == null)
        {
            return;
        }

        RectTransform selectionRect = app.panScript.zoomSelect.GetComponent<RectTransform>();
        if (selectionRect != null)
        {
            selectionRect.sizeDelta = Vector2.zero;
        }

        app.panScript.zoomSelect.SetActive(false);
    }

    /// <summary>
    /// Keeps the zoom-selection overlay rect on the same local Z as other in-scene
    /// visuals (e.g. panel 2D colliders) so WorldPointInsidePanel matches the drawn box.
    /// </summary>
    private void SetSelectionRectDepth(RectTransform selectionRect)
    {
        if (selectionRect == null)
        {
            return;
        }

        // Only local z is zeroed; the x and y that callers just set are kept.
        Vector3 localPos = selectionRect.localPosition;
        localPos.z = 0f;
        selectionRect.localPosition = localPos;
    }

    // This is the default select mode
    // Made for resetring the selection tools icon
    // applies to all selection tools
    public void SelectTool(bool resetCursor = true)
    {
        // Drops the canvas-click Deselect subscription that a box selection adds, so later canvas
        // clicks in Select mode no longer fire Deselect.
        UnsubscribeBoxSelectionCanvasClick();
        // Passing false keeps whatever cursor the caller has set.
        if (resetCursor)
        {
            app.cursor.Default();
        }
        SelectIcon.sprite = SelectSprite;
        // Clearing the pan flag stops Update from calling SetMoving until the pan script sets it
        // again.
        app.panScript.isPanning = false;
        currentMode = Mode.Select;
        SetActiveTool(selectModeBttn);
    }

    /// <summary>
    /// Switches to Rotate with the default cursor, a prompt and left-click help text. Unlike
    /// SelectTool, it leaves the icon sprite and the panning flag unchanged.
    /// </summary>
    public void RotateTool()
    {
        UnsubscribeBoxSelectionCanvasClick();
        app.cursor.Default();
        currentMode = Mode.Rotate;

        if (app.prompt != null)
        {
            app.prompt.SendPrompt("Rotate Tool \n Select an object to rotate.", false, true);
        }

        if (app.helpText != null)
        {
            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select Target"));
        }

        SetActiveTool(rotateModeBttn);
    }

    /// <summary>
    /// Enters BoxSelect after deselecting everything through the menu manager, so a new marquee
    /// starts from an empty selection. Unlike the other tool switches, it does not remove the
    /// canvas Deselect subscription.
    /// </summary>
    public void SelectionMode()
    {
        currentMode = Mode.BoxSelect;
        app.cursor.AddMode(false);
        app.menuManager.DeselectAllObjects();

        if (app.prompt != null)
        {
            app.prompt.SendPrompt("SelectionBox Tool \n Drag an area to select multiple objects.", false, true);
        }

        if (app.helpText != null)
        {
            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Hold] Select Area"));
        }

        SetActiveTool(selectionModeBttn);
    }

    /// <summary>
    /// Enters Zoom with the zoom cursor and panning stopped. The help text lists left drag and
    /// right-click reset, which are the two inputs HandleZoomSelection reads.
    /// </summary>
    public void ZoomTool()
    {
        UnsubscribeBoxSelectionCanvasClick();
        app.cursor.Zoom();
        app.panScript.isPanning = false;
        currentMode = Mode.Zoom;

        if (app.prompt != null)
        {
            app.prompt.SendPrompt("Zoom Select \n Drag an area to focus on.", false, true);
        }

        if (app.helpText != null)
        {
            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Hold] Select Area"),
                new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "[Reset Zoom]"));
        }

        SetActiveTool(zoomModeBttn);
    }

    /// <summary>
    /// Swaps only from SelectSprite to moveSprite; any other sprite is left as it is, and
    /// SelectTool later restores SelectSprite.
    /// </summary>
    private void SetMoving()
    {
        if (SelectIcon.sprite == SelectSprite)
            SelectIcon.sprite = moveSprite;

    }

    /// <summary>
    /// Rebuilds Selected from a finished marquee. It clears the previous picks and their visuals,
    /// orders the two corners into min and max, then runs each category's collector, which
    /// highlights its hits and adds them.
    /// </summary>
    private void GetAllObjectsWithinBounds(Vector2 selectionStart, Vector2 selectionEnd)
    {
        // Initialize live selection list
        if (Selected == null)
        {
            Selected = new List<GameObject>();
        }

        // Clicking anywhere on the canvas (while selection is active) clears the selection.
        if (app.penCanvas != null)
        {
            // Removing before adding leaves exactly one subscription however many selections are
            // made, so one canvas click runs Deselect once.
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
            app.penCanvas.OnPenCanvasLeftClickEvent += Deselect;
        }

        // Undoes the visuals of any earlier picks before collecting; the existing list is reused.
        ClearSelectedObjects();

        // BoxSelect 2.0 targets anything that overlaps the dragged selection box.
        Vector2 min = new Vector2(
            Mathf.Min(selectionStart.x, selectionEnd.x),
            Mathf.Min(selectionStart.y, selectionEnd.y));
        // For example, start (8,2) and end (3,6) give min (3,2) and max (8,6).
        Vector2 max = new Vector2(
            Mathf.Max(selectionStart.x, selectionEnd.x),
            Mathf.Max(selectionStart.y, selectionEnd.y));

        // Collectors run in this order, so Selected lists drainage first and plots last.
        // AddToSelection keeps an object found by two collectors from being listed twice.
        SelectDrainageWithinBounds(min, max);
        SelectShapesWithinBounds(min, max);
        SelectDimensionsWithinBounds(min, max);
        SelectAssetsWithinBounds(min, max);
        SelectRoadsWithinBounds(min, max);
        SelectPlotsWithinBounds(min, max);

        // UI + prompt only when at least one object became selected.
        if (Selected.Count > 0)
        {
            if (app.prompt != null)
            {
                // The count covers every category gathered above.
                app.prompt.SendPrompt("["+ Selected.Count+"] Selected", true, true);
            }

            if (app.helpText != null)
            {
                app.helpText.AddHelpText(
                    new KeyValuePair<Sprite,string>(app.helpText.LeftMouseButton, "[Deselect All]"),
                    new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "[Delete All]"));
            }
        }
    }

    /// <summary>
    /// Chambers and defects are tested by their pivot position only, not by their drawn extent.
    /// </summary>
    private void SelectDrainageWithinBounds(Vector2 selectionMin, Vector2 selectionMax)
    {
        if (app.drainageTool == null)
        {
            return;
        }

        Transform drainageParent = app.drainageTool.dotparent;
        if (drainageParent != null && drainageParent.gameObject.activeInHierarchy)
        {
            // Passing true also returns inactive chambers; the activeInHierarchy check below skips
            // them.
            ChamberProperties[] chambers = drainageParent.GetComponentsInChildren<ChamberProperties>(true);
            foreach (ChamberProperties chamber in chambers)
            {
                if (chamber == null || !chamber.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (IsPointInsideSelection(chamber.transform.position, selectionMin, selectionMax))
                {
                    // Aco-tagged chambers show their transform box instead of the drain highlight.
                    if (chamber.CompareTag("Aco"))
                    {
                        AcoScript aco = chamber.GetComponent<AcoScript>();
                        if (aco != null && aco.transformBox != null)
                        {
                            aco.transformBox.SetActive(true);
                        }
                    }
                    else
                    {
                        chamber.SetDrainHighlight(true);
                    }

                    AddToSelection(chamber.gameObject);
                }
            }
        }

        // Defects are still checked when the chamber parent is missing or hidden; only a missing
        // or hidden defect parent ends the method here.
        Transform defectParent = app.drainageTool.DefectParent != null
            ? app.drainageTool.DefectParent.transform
            : null;

        if (defectParent == null || !defectParent.gameObject.activeInHierarchy)
        {
            return;
        }

        // Only direct children of the defect parent are tested, each by its pivot, and nothing is
        // highlighted for them.
        foreach (Transform child in defectParent)
        {
            if (child == null || !child.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (IsPointInsideSelection(child.position, selectionMin, selectionMax))
            {
                AddToSelection(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Each shape family lives under its own parent. Squares and circles share one collector
    /// because both use a ShapeScript transform box.
    /// </summary>
    private void SelectShapesWithinBounds(Vector2 selectionMin, Vector2 selectionMax)
    {
        if (app.shapeTool == null)
        {
            return;
        }

        SelectShapeParentWithinBounds(app.shapeTool.SquareParent, selectionMin, selectionMax);
        SelectShapeParentWithinBounds(app.shapeTool.CircleParent, selectionMin, selectionMax);
        SelectLineShapesWithinBounds(app.shapeTool.LineParent, selectionMin, selectionMax);
        SelectTextBoxesWithinBounds(app.shapeTool.TextParent, selectionMin, selectionMax);
    }

    /// <summary>
    /// Only direct children are tested, each by its pivot. A hit shows its transform box when one
    /// exists and is added even without a ShapeScript.
    /// </summary>
    private void SelectShapeParentWithinBounds(Transform parent, Vector2 selectionMin, Vector2 selectionMax)
    {
        if (parent == null || !parent.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (Transform child in parent)
        {
            if (child == null || !child.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!IsPointInsideSelection(child.position, selectionMin, selectionMax))
            {
                continue;
            }

            ShapeScript shape = child.GetComponent<ShapeScript>();
            if (shape != null && shape.TransformBox != null)
            {
                shape.TransformBox.gameObject.SetActive(true);
            }

            AddToSelection(child.gameObject);
        }
    }

    /// <summary>
    /// A line is picked when any of its active points lies in the box. Every such point is also
    /// selected through its LinePointScript, while points outside stay untouched.
    /// </summary>
    private void SelectLineShapesWithinBounds(Transform parent, Vector2 selectionMin, Vector2 selectionMax)
    {
        if (parent == null || !parent.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (Transform child in parent)
        {
            if (child == null || !child.gameObject.activeInHierarchy)
            {
                continue;
            }

            LineDrawController line = child.GetComponent<LineDrawController>();
            if (line == null || line.Points == null)
            {
                continue;
            }

            bool lineTouchesSelection = false;
            foreach (GameObject point in line.Points)
            {
                if (point == null || !point.activeInHierarchy)
                {
                    continue;
                }

                if (!IsPointInsideSelection(point.transform.position, selectionMin, selectionMax))
                {
                    continue;
                }

                LinePointScript pointScript = point.GetComponent<LinePointScript>();
                if (pointScript != null)
                {
                    pointScript.Select(false, false);
                }

                // The loop does not stop at the first hit, so every inside point gets selected.
                lineTouchesSelection = true;
            }

            if (lineTouchesSelection)
            {
                AddToSelection(line.gameObject);
            }
        }
    }

    /// <summary>
    /// Text boxes are tested by pivot. A hit shows its transform box and is added even when that
    /// box is missing.
    /// </summary>
    private void SelectTextBoxesWithinBounds(Transform parent, Vector2 selectionMin, Vector2 selectionMax)
    {
        if (parent == null || !parent.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (Transform child in parent)
        {
            if (child == null || !child.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!IsPointInsideSelection(child.position, selectionMin, selectionMax))
            {
                continue;
            }

            TextBoxScript textBox = child.GetComponent<TextBoxScript>();
            if (textBox != null && textBox.transfromScript != null)
            {
                textBox.transfromScript.gameObject.SetActive(true);
            }

            AddToSelection(child.gameObject);
        }
    }

    /// <summary>
    /// A dimension root counts when any active direct child lies in the box. The root's own
    /// position is never tested, and no highlight is turned on.
    /// </summary>
    private void SelectDimensionsWithinBounds(Vector2 selectionMin, Vector2 selectionMax)
    {
        if (app.dimTool == null ||
            app.dimTool.DimensionParent == null ||
            !app.dimTool.DimensionParent.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (Transform dimensionRoot in app.dimTool.DimensionParent)
        {
            if (dimensionRoot == null || !dimensionRoot.gameObject.activeInHierarchy)
            {
                continue;
            }

            bool anyEndpointInside = false;
            foreach (Transform endpoint in dimensionRoot)
            {
                if (endpoint == null || !endpoint.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (IsPointInsideSelection(endpoint.position, selectionMin, selectionMax))
                {
                    anyEndpointInside = true;
                    // One endpoint inside is enough, so the scan stops at the first hit.
                    break;
                }
            }

            if (!anyEndpointInside)
            {
                continue;
            }

            AddToSelection(dimensionRoot.gameObject);
        }
    }

    /// <summary>
    /// Foliage assets follow the same pivot test and ShapeScript transform-box highlight as squares
    /// and circles.
    /// </summary>
    private void SelectAssetsWithinBounds(Vector2 selectionMin, Vector2 selectionMax)
    {
        if (app.assetTool == null ||
            app.assetTool.foliageParent == null ||
            !app.assetTool.foliageParent.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (Transform child in app.assetTool.foliageParent)
        {
            if (child == null || !child.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!IsPointInsideSelection(child.position, selectionMin, selectionMax))
            {
                continue;
            }

            ShapeScript shape = child.GetComponent<ShapeScript>();
            if (shape != null && shape.TransformBox != null)
            {
                shape.TransformBox.gameObject.SetActive(true);
            }

            AddToSelection(child.gameObject);
        }
    }

    /// <summary>
    /// Roads are found scene-wide rather than under a parent. The test is an overlap with their
    /// combined bounds, so a road crossing the box is picked even when its pivot lies outside.
    /// </summary>
    private void SelectRoadsWithinBounds(Vector2 selectionMin, Vector2 selectionMax)
    {
        // Inactive roads are already excluded by the search, and no sorting is requested, so the
        // order of picks is unspecified.
        RoadScript[] roads = Object.FindObjectsByType<RoadScript>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (RoadScript road in roads)
        {
            if (road == null || !road.gameObject.activeInHierarchy)
            {
                continue;
            }

            // With no renderer, collider or RectTransform to measure, the road falls back to the
            // pivot test.
            if (!TryGetCombinedWorldBounds(road.gameObject, out Bounds roadBounds))
            {
                if (!IsPointInsideSelection(road.transform.position, selectionMin, selectionMax))
                {
                    continue;
                }
            }
            else if (!BoundsOverlapSelection(roadBounds, selectionMin, selectionMax))
            {
                continue;
            }

            AddToSelection(road.gameObject);
        }
    }

    /// <summary>
    /// A plot with at least 3 active points is picked when at least half of those points, and never
    /// fewer than 2, lie in the box.
    /// </summary>
    private void SelectPlotsWithinBounds(Vector2 selectionMin, Vector2 selectionMax)
    {
        LineGenerator[] plots = Object.FindObjectsByType<LineGenerator>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (LineGenerator plot in plots)
        {
            // This first check counts null and inactive entries too; the active count is
            // re-checked below.
            if (plot == null || !plot.gameObject.activeInHierarchy || plot.Points == null || plot.Points.Count < 3)
            {
                continue;
            }

            int activePointCount = 0;
            int selectedPointCount = 0;
            foreach (GameObject point in plot.Points)
            {
                if (point == null || !point.activeInHierarchy)
                {
                    continue;
                }

                activePointCount++;
                if (IsPointInsideSelection(point.transform.position, selectionMin, selectionMax))
                {
                    selectedPointCount++;
                }
            }

            if (activePointCount < 3)
            {
                continue;
            }

            // For example, 3 active points need max(2, ceil(1.5)) = 2, 4 need 2, and 5 need 3.
            int requiredPoints = Mathf.Max(2, Mathf.CeilToInt(activePointCount * 0.5f));
            if (selectedPointCount < requiredPoints)
            {
                continue;
            }

            SelectPlotForBoxSelection(plot);
            AddToSelection(plot.gameObject);
        }
    }

    /// <summary>
    /// Box-selected plots drop their single-selection look: the mesh handler flag is cleared, and
    /// point images, the rotation button and the orbit are hidden. These are the same steps
    /// ClearPlotBoxSelection takes.
    /// </summary>
    private void SelectPlotForBoxSelection(LineGenerator plot)
    {
        if (plot == null)
        {
            return;
        }

        MeshClickHandler meshHandler = plot.GetComponent<MeshClickHandler>();
        if (meshHandler != null)
        {
            meshHandler.IsSelected = false;
        }

        if (plot.Points != null)
        {
            foreach (GameObject point in plot.Points)
            {
                if (point == null)
                {
                    continue;
                }

                Image pointImage = point.GetComponent<Image>();
                if (pointImage != null)
                {
                    pointImage.enabled = false;
                }
            }
        }

        if (plot.RotationButton != null)
        {
            plot.RotationButton.SetActive(false);
        }

        if (plot.RotationOrbit != null)
        {
            plot.RotationOrbit.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Relies on Selected already existing, which GetAllObjectsWithinBounds ensures before any
    /// collector runs. Contains is a linear scan, so the cost of adding picks grows with the square
    /// of their number.
    /// </summary>
    private void AddToSelection(GameObject target)
    {
        if (target == null)
        {
            return;
        }

        if (!Selected.Contains(target))
        {
            Selected.Add(target);
        }
    }

    /// <summary>
    /// Inclusive on every edge and ignores z. It needs min at or below max on each axis, which the
    /// ordering in GetAllObjectsWithinBounds provides.
    /// </summary>
    private bool IsPointInsideSelection(Vector3 worldPosition, Vector2 selectionMin, Vector2 selectionMax)
    {
        return worldPosition.x >= selectionMin.x &&
               worldPosition.x <= selectionMax.x &&
               worldPosition.y >= selectionMin.y &&
               worldPosition.y <= selectionMax.y;
    }

    /// <summary>
    /// Inclusive overlap in x and y, so merely touching counts. For example, bounds spanning x 0 to
    /// 5 overlap a selection spanning x 5 to 9.
    /// </summary>
    private bool BoundsOverlapSelection(Bounds bounds, Vector2 selectionMin, Vector2 selectionMax)
    {
        Vector3 boundsMin = bounds.min;
        Vector3 boundsMax = bounds.max;

        return boundsMax.x >= selectionMin.x &&
               boundsMin.x <= selectionMax.x &&
               boundsMax.y >= selectionMin.y &&
               boundsMin.y <= selectionMax.y;
    }

    /// <summary>
    /// Unions the world bounds of every enabled, active renderer and 2D collider under the target,
    /// plus the target's own RectTransform corners. It returns false only when none of these exist.
    /// </summary>
    private bool TryGetCombinedWorldBounds(GameObject target, out Bounds combinedBounds)
    {
        // The default Bounds is left in place when false is returned; callers ignore it in that
        // case.
        combinedBounds = new Bounds();
        if (target == null)
        {
            return false;
        }

        bool hasBounds = false;

        // Passing true also returns components on inactive children; the checks below skip them
        // along with disabled ones.
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in renderers)
        {
            if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!hasBounds)
            {
                combinedBounds = renderer.bounds;
                hasBounds = true;
            }
            else
            {
                combinedBounds.Encapsulate(renderer.bounds);
            }
        }

        Collider2D[] colliders = target.GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D collider2D in colliders)
        {
            if (collider2D == null || !collider2D.enabled || !collider2D.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (!hasBounds)
            {
                combinedBounds = collider2D.bounds;
                hasBounds = true;
            }
            else
            {
                combinedBounds.Encapsulate(collider2D.bounds);
            }
        }

        // Only the target's own RectTransform is measured; RectTransforms on its children are not.
        RectTransform rect = target.GetComponent<RectTransform>();
        if (rect != null)
        {
            Vector3[] worldCorners = new Vector3[4];
            rect.GetWorldCorners(worldCorners);
            // Starting from zero-size bounds at the first corner makes the result exactly the box
            // of the four corners, without the world origin.
            Bounds rectBounds = new Bounds(worldCorners[0], Vector3.zero);
            for (int i = 1; i < worldCorners.Length; i++)
            {
                rectBounds.Encapsulate(worldCorners[i]);
            }

            if (!hasBounds)
            {
                combinedBounds = rectBounds;
                hasBounds = true;
            }
            else
            {
                combinedBounds.Encapsulate(rectBounds);
            }
        }

        return hasBounds;
    }

    /// <summary>
    /// Called by the canvas left-click after a box selection, and callable directly. It
    /// unsubscribes itself first, so it runs once per selection. An empty selection only resets the
    /// overlay and the tool; otherwise it resets visuals by tag as ClearSelectedObjects does,
    /// reports the count and returns to Select.
    /// </summary>
    public void Deselect()
    {
        if (app.penCanvas != null)
        {
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }

        if (Selected == null || Selected.Count == 0)
        {
            CancelSelectionSquare();
            SelectTool();
            return;
        }

        // Captured before the Clear below so the prompt can report it.
        int amnt = Selected.Count;

        foreach (GameObject s in Selected)
        {
            if (s == null) continue;

            if (s.CompareTag("Chamber"))
            {
                ChamberProperties info = s.GetComponent<ChamberProperties>();
                if (info != null)
                {
                    info.isSelected = false;
                    info.SetDrainHighlight(false);
                    if (info.selectedBox != null) info.selectedBox.gameObject.SetActive(false);
                    info.HideRefs();
                }
            }
            else if (s.CompareTag("Aco"))
            {
                AcoScript aco = s.GetComponent<AcoScript>();
                if (aco != null)
                {
                    aco.transformBox?.SetActive(false);
                }
            }
            else if (s.CompareTag("Shape") || s.CompareTag("Asset"))
            {
                ShapeScript shape = s.GetComponent<ShapeScript>();
                if (shape != null)
                {
                    shape.TransformBox?.gameObject.SetActive(false);
                }
            }
            else if (s.CompareTag("LineShape"))
            {
                LineDrawController line = s.GetComponent<LineDrawController>();
                if (line != null)
                {
                    line.SetAllButtons(false);
                    line.SetAllPoints(false);
                }
            }
            else if (s.CompareTag("TextBox"))
            {
                TextBoxScript textBox = s.GetComponent<TextBoxScript>();
                if (textBox != null && textBox.transfromScript != null)
                {
                    textBox.transfromScript.gameObject.SetActive(false);
                }
            }
            else if (s.CompareTag("Plot"))
            {
                ClearPlotBoxSelection(s);
            }
        }

        Selected.Clear();
        CancelSelectionSquare();

        if (app.prompt != null)
        {
            app.prompt.SendPrompt("[" + amnt + "] Deselected", true, true);
        }

        SelectTool();
    }

    /// <summary>
    /// Shared by the tool switches so that none of them leaves the box-selection click handler
    /// attached.
    /// </summary>
    private void UnsubscribeBoxSelectionCanvasClick()
    {
        if (app.penCanvas != null)
        {
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }
    }


    /// <summary>
    /// Deletes each pick through its own type's delete call, with Destroy as the fallback for other
    /// tags. It then empties Selected, hides the overlay, reports the count and returns to Select.
    /// </summary>
    public void DeleteSelected()
    {
        if (Selected == null || Selected.Count == 0)
        {
            return;
        }

        // Set before the loop and cleared after it, so SetSingleSelection ignores any call made
        // while the per-object deletes run.
        isDeleting = true;

        // Create a copy of the list to iterate over, since DeleteChamber will modify the original list
        GameObject[] itemsToDelete = Selected.ToArray();

        foreach (GameObject obj in itemsToDelete)
        {
            if (obj == null) continue;

            if (obj.CompareTag("Chamber"))
            {
                ChamberProperties info = obj.GetComponent<ChamberProperties>();
                info?.DeleteChamber(true);
            }
            else if (obj.CompareTag("Aco"))
            {
                // Delete the chamber properties
                ChamberProperties info = obj.GetComponent<ChamberProperties>();
                // An Aco runs the chamber delete and also destroys its parent object. Unity's
                // Destroy takes effect at the end of the frame, not at once.
                info?.DeleteChamber(true);
                
                // Also delete the parent (DrainageObj) which contains both the ACO and its transformBox
                if (obj.transform.parent != null)
                {
                    Destroy(obj.transform.parent.gameObject);
                }
            }
            else if (obj.CompareTag("Shape") || obj.CompareTag("Asset"))
            {
                // Bushes and trees carry a ShapeScript too, which records their delete as "Asset".
                ShapeScript shape = obj.GetComponent<ShapeScript>();
                shape?.HandleDelete(true);
            }
            else if (obj.CompareTag("LineShape"))
            {
                LineDrawController line = obj.GetComponent<LineDrawController>();
                if (line != null)
                {
                    // The marquee selected the line's points too; they are released first, or each
                    // would take the same Delete key press and record the line's delete again.
                    foreach (GameObject point in line.Points)
                    {
                        // Null entries in the point list are skipped rather than dereferenced.
                        LinePointScript pointScript = point != null ? point.GetComponent<LinePointScript>() : null;
                        if (pointScript != null) pointScript.Deselect();
                    }
                    line.handleDelete();
                }
            }
            else if (obj.CompareTag("TextBox"))
            {
                TextBoxScript textBox = obj.GetComponent<TextBoxScript>();
                textBox?.DeleteTextBox();
            }
            else if (obj.CompareTag("Road"))
            {
                RoadScript road = obj.GetComponent<RoadScript>();
                road?.DeleteRoad();
            }
            else if (obj.CompareTag("Plot"))
            {
                // Plots go through DeleteBoxSelectedPlot so the delete is recorded for undo before
                // destruction.
                DeleteBoxSelectedPlot(obj);
            }
            else if (obj.CompareTag("Dimension"))
            {
                DimensionScript dim = obj.GetComponent<DimensionScript>();
                dim?.DeleteDimension(false);
            }
            else if (obj.CompareTag("LineLabel"))
            {
                DefectScript def = obj.GetComponent<DefectScript>();
                def?.DeleteDefect(false);
            }
            else
            {
                // If no specific handler, just destroy it
                Destroy(obj);
            }
        }

        // Clear the selection list
        Selected.Clear();

        // Cleared only after every delete call has returned.
        isDeleting = false;

        // Reset selection rect
        app.panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        // Hides the overlay. The prompt after it reports the snapshot length, which also counts
        // null entries skipped in the loop.
        app.panScript.zoomSelect.SetActive(false);

        // Send prompt message
        app.prompt.SendPrompt("Deleted [" + itemsToDelete.Length + "]", true, true);

        // Return to default mode
        SelectTool();
    }

    /// <summary>
    /// Records an undo action holding the plot's saved data, then clears the references held by the
    /// mesh handler, the object select manager and the pan script before destroying the plot. With
    /// no ActionManager, or empty saved data, the plot is still destroyed but nothing is recorded.
    /// </summary>
    private void DeleteBoxSelectedPlot(GameObject plotObject)
    {
        if (plotObject == null)
        {
            return;
        }

        LineGenerator plot = plotObject.GetComponent<LineGenerator>();
        MeshClickHandler meshHandler = plotObject.GetComponent<MeshClickHandler>();
        if (plot == null)
        {
            return;
        }

        // Delete is a transform change too — record the plot-delete action for
        // undo/redo before the plot is destroyed.
        if (ActionManager.Instance != null)
        {
            // Saved before Destroy so the undo entry holds the plot's full data.
            string plotData = plot.SavePlotData();
            if (!string.IsNullOrEmpty(plotData))
            {
                ActionManager.Instance.AddAction("[Plot] Delete Plot", ActionManager.ActionType.Delete, plotData, "Plot");
            }
        }

        if (meshHandler != null)
        {
            meshHandler.IsSelected = false;
        }

        // Clears these only when they point at this plot, so neither keeps a reference to the
        // destroyed object.
        if (app.objectSelectManager != null && app.objectSelectManager.Selected == plotObject)
        {
            app.objectSelectManager.Selected = null;
        }

        if (app.panScript != null && app.panScript.InteractingObj == plotObject)
        {
            app.panScript.InteractingObj = null;
        }

        Destroy(plotObject);
    }

    /// <summary>
    /// Duplicates all currently selected objects. The duplicates will be added to the current selection.
    /// </summary>
    public void DuplicateSelected()
    {
        if (Selected == null || Selected.Count == 0)
        {
            return;
        }

        // Create a copy of the list to iterate over, since DuplicateObject may modify the original list
        GameObject[] itemsToDuplicate = Selected.ToArray();

        foreach (GameObject obj in itemsToDuplicate)
        {
            if (obj == null) continue;

            // Use the centralized duplication method that handles all object types
            app.objectSelectManager.DuplicateObject(obj);
        }

        // Clear the selection list after duplication
        Selected.Clear();

        // Reset selection rect
        app.panScript.zoomSelect.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        app.panScript.zoomSelect.SetActive(false);

        // Send prompt message
        app.prompt.SendPrompt("Duplicated [" + itemsToDuplicate.Length + "]", true, true);

        // Return to default mode
        SelectTool();
        // Runs after SelectTool, so deselecting through the menu manager is the final step.
        app.menuManager.DeselectAllObjects();
    }

    // =====================================================================
    // Tool Selection Visual Highlight
    // =====================================================================

    /// <summary>
    /// Highlights the active tool button and restores all other buttons to
    /// the inactive color. Uses Button.colors so hover/pressed states follow.
    /// </summary>
    public void SetActiveTool(Button active)
    {
        if (active == null) return;

        // All four buttons are repainted on every call. If the button passed in is not one of the
        // four, all four end up inactive.
        Color selected = isDarkTheme ? Dark_Selected : Light_Selected;
        Color inactive = isDarkTheme ? Dark_Inactive : Light_Inactive;

        ApplyButtonColors(selectModeBttn, active == selectModeBttn ? selected : inactive);
        ApplyButtonColors(rotateModeBttn, active == rotateModeBttn ? selected : inactive);
        ApplyButtonColors(selectionModeBttn, active == selectionModeBttn ? selected : inactive);
        ApplyButtonColors(zoomModeBttn, active == zoomModeBttn ? selected : inactive);
    }

    /// <summary>
    /// Switches palettes and re-applies the current tool's colors so the
    /// selected state updates immediately with the theme.
    /// </summary>
    public void SetTheme(bool dark)
    {
        // Modes without a button of their own, editConnections and None, fall back to the select
        // button.
        isDarkTheme = dark;
        switch (currentMode)
        {
            case Mode.Select: SetActiveTool(selectModeBttn); break;
            case Mode.Rotate: SetActiveTool(rotateModeBttn); break;
            case Mode.BoxSelect: SetActiveTool(selectionModeBttn); break;
            case Mode.Zoom: SetActiveTool(zoomModeBttn); break;
            default: SetActiveTool(selectModeBttn); break;
        }
    }

    /// <summary>
    /// Hover is 15% brighter and press 15% darker, each channel clamped to 0..1; disabled keeps the
    /// colour at alpha 0.4. For example, 0.85 grey hovers at 0.9775 and presses at 0.7225, while
    /// black stays black for both.
    /// </summary>
    private void ApplyButtonColors(Button btn, Color baseCol)
    {
        if (btn == null) return;

        ColorBlock cb = btn.colors;
        cb.normalColor = baseCol;
        cb.highlightedColor = Shade(baseCol, 1.15f);
        cb.pressedColor = Shade(baseCol, 0.85f);
        cb.selectedColor = baseCol;
        cb.disabledColor = new Color(baseCol.r, baseCol.g, baseCol.b, 0.4f);
        btn.colors = cb;
    }

    /// <summary>
    /// Scales only r, g and b; alpha is passed through unchanged.
    /// </summary>
    private static Color Shade(Color c, float factor)
    {
        return new Color(
            Mathf.Clamp01(c.r * factor),
            Mathf.Clamp01(c.g * factor),
            Mathf.Clamp01(c.b * factor),
            c.a);
    }

    /// <summary>
    /// Set a single object as selected, deselecting all others
    /// </summary>
    public void SetSingleSelection(GameObject obj)
    {
        // Ignored while DeleteSelected is looping, so deletes cannot refill the list they are
        // emptying.
        if (isDeleting)
        {
            return;
        }

        if (obj == null)
        {
            return;
        }

        // If already the only selection, don't do anything
        if (Selected.Count == 1 && Selected[0] == obj)
        {
            return;
        }

        // Deselect all other objects (visual state only), then select this one
        ClearSelectionListVisualsExcept(obj);
        // The list is cleared only after the visual pass, so the kept object's look is untouched
        // while every other entry is reset.
        Selected.Clear();
        Selected.Add(obj);
    }

    /// <summary>
    /// Refits the overlay around everything in Selected. Plots and line shapes are measured by
    /// their points, roads by combined bounds, UI objects by their four world corners, and the rest
    /// by their first renderer's bounds or else their pivot. The union is padded and drawn.
    /// </summary>
    private void FinalizeSelectionBox()
    {
        if (app.panScript == null || app.panScript.zoomSelect == null)
        {
            return;
        }

        // Restores the default cursor once picks exist, before any early return for missing
        // bounds.
        app.cursor.Default();

        RectTransform selectionRect = app.panScript.zoomSelect.GetComponent<RectTransform>();
        if (selectionRect == null)
        {
            return;
        }

        if (Selected == null || Selected.Count == 0)
        {
            selectionRect.sizeDelta = Vector2.zero;
            app.panScript.zoomSelect.SetActive(false);
            return;
        }

        bool hasBounds = false;
        Vector2 minimum = Vector2.zero;
        Vector2 maximum = Vector2.zero;

        foreach (GameObject target in Selected)
        {
            if (target == null)
            {
                continue;
            }

            // The tag checks come before the RectTransform check, so plots and line shapes are
            // measured by their points even if they also carry a RectTransform.
            if (target.CompareTag("Plot"))
            {
                LineGenerator plot = target.GetComponent<LineGenerator>();
                if (plot != null && plot.Points != null)
                {
                    foreach (GameObject point in plot.Points)
                    {
                        if (point == null)
                        {
                            continue;
                        }

                        EncapsulateSelectionPoint(point.transform.position, ref hasBounds, ref minimum, ref maximum);
                    }
                }

                continue;
            }

            if (target.CompareTag("LineShape"))
            {
                LineDrawController line = target.GetComponent<LineDrawController>();
                if (line != null && line.Points != null)
                {
                    foreach (GameObject point in line.Points)
                    {
                        if (point == null)
                        {
                            continue;
                        }

                        EncapsulateSelectionPoint(point.transform.position, ref hasBounds, ref minimum, ref maximum);
                    }
                }

                continue;
            }

            if (target.CompareTag("Road"))
            {
                if (TryGetCombinedWorldBounds(target, out Bounds roadBounds))
                {
                    EncapsulateSelectionPoint(roadBounds.min, ref hasBounds, ref minimum, ref maximum);
                    EncapsulateSelectionPoint(roadBounds.max, ref hasBounds, ref minimum, ref maximum);
                }

                continue;
            }

            RectTransform rect = target.GetComponent<RectTransform>();
            if (rect != null)
            {
                Vector3[] worldCorners = new Vector3[4];
                rect.GetWorldCorners(worldCorners);
                for (int i = 0; i < worldCorners.Length; i++)
                {
                    EncapsulateSelectionPoint(worldCorners[i], ref hasBounds, ref minimum, ref maximum);
                }

                continue;
            }

            // Only the first renderer found is measured, not the union of all child renderers.
            Renderer renderer = target.GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                EncapsulateSelectionPoint(renderer.bounds.min, ref hasBounds, ref minimum, ref maximum);
                EncapsulateSelectionPoint(renderer.bounds.max, ref hasBounds, ref minimum, ref maximum);
            }
            else
            {
                EncapsulateSelectionPoint(target.transform.position, ref hasBounds, ref minimum, ref maximum);
            }
        }

        if (!hasBounds)
        {
            selectionRect.sizeDelta = Vector2.zero;
            app.panScript.zoomSelect.SetActive(false);
            return;
        }

        // For example, min (0,0) and max (100,40) padded by 25 become (-25,-25) and (125,65),
        // giving centre (50,20) and size (150,90).
        minimum -= Vector2.one * selectionPadding;
        maximum += Vector2.one * selectionPadding;

        Vector2 center = (minimum + maximum) * 0.5f;
        Vector2 size = maximum - minimum;

        app.panScript.zoomSelect.SetActive(true);
        selectionRect.position = center;
        selectionRect.sizeDelta = size;
        // Depth is reset after the world-position write, as in BeginSelectionSquare.
        SetSelectionRectDepth(selectionRect);
    }

    /// <summary>
    /// The first point seeds min and max; later points widen them per axis. z is dropped.
    /// </summary>
    private void EncapsulateSelectionPoint(Vector3 worldPoint, ref bool hasBounds, ref Vector2 minimum, ref Vector2 maximum)
    {
        Vector2 point = new Vector2(worldPoint.x, worldPoint.y);
        if (!hasBounds)
        {
            minimum = point;
            maximum = point;
            hasBounds = true;
            return;
        }

        minimum = Vector2.Min(minimum, point);
        maximum = Vector2.Max(maximum, point);
    }

    /// <summary>
    /// Variant of ClearSelectedObjects() that keeps a single object's
    /// visual state intact (so SetSingleSelection can keep its outline).
    /// </summary>
    private void ClearSelectionListVisualsExcept(GameObject keep)
    {
        if (Selected == null || Selected.Count == 0)
        {
            return;
        }

        foreach (GameObject obj in Selected)
        {
            // Skips the kept object and nulls; the list itself is not changed here, so the caller
            // must clear it.
            if (obj == null || obj == keep)
            {
                continue;
            }

            if (obj.CompareTag("Chamber"))
            {
                ChamberProperties info = obj.GetComponent<ChamberProperties>();
                if (info != null)
                {
                    info.isSelected = false;
                    info.SetDrainHighlight(false);
                    if (info.selectedBox != null) info.selectedBox.gameObject.SetActive(false);
                    info.HideRefs();
                }
            }
            else if (obj.CompareTag("Aco"))
            {
                AcoScript aco = obj.GetComponent<AcoScript>();
                if (aco != null && aco.transformBox != null)
                {
                    aco.transformBox.SetActive(false);
                }
            }
            else if (obj.CompareTag("Shape") || obj.CompareTag("Asset"))
            {
                ShapeScript shape = obj.GetComponent<ShapeScript>();
                if (shape != null && shape.TransformBox != null)
                {
                    shape.TransformBox.gameObject.SetActive(false);
                }
            }
            else if (obj.CompareTag("LineShape"))
            {
                LineDrawController line = obj.GetComponent<LineDrawController>();
                if (line != null)
                {
                    line.SetAllButtons(false);
                    line.SetAllPoints(false);
                }
            }
            else if (obj.CompareTag("TextBox"))
            {
                TextBoxScript textBox = obj.GetComponent<TextBoxScript>();
                if (textBox != null && textBox.transfromScript != null)
                {
                    textBox.transfromScript.gameObject.SetActive(false);
                }
            }
            else if (obj.CompareTag("Plot"))
            {
                ClearPlotBoxSelection(obj);
            }
        }
    }

    /// <summary>
    /// Resets a plot's selection look. The mesh flag is cleared even when the LineGenerator is
    /// missing; the point images and rotation controls are then hidden only when the LineGenerator
    /// exists.
    /// </summary>
    private void ClearPlotBoxSelection(GameObject plotObject)
    {
        if (plotObject == null)
        {
            return;
        }

        LineGenerator plot = plotObject.GetComponent<LineGenerator>();
        MeshClickHandler meshHandler = plotObject.GetComponent<MeshClickHandler>();
        if (meshHandler != null)
        {
            meshHandler.IsSelected = false;
        }

        if (plot == null)
        {
            return;
        }

        if (plot.Points != null)
        {
            foreach (GameObject point in plot.Points)
            {
                if (point == null)
                {
                    continue;
                }

                Image pointImage = point.GetComponent<Image>();
                if (pointImage != null)
                {
                    pointImage.enabled = false;
                }
            }
        }

        if (plot.RotationButton != null)
        {
            plot.RotationButton.SetActive(false);
        }

        if (plot.RotationOrbit != null)
        {
            plot.RotationOrbit.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Tool modes read by Update, SetTheme and the mode switches. editConnections has no tool
    /// method or button in this class.
    /// </summary>
    public enum Mode 
    {
        Select,
        Rotate,
        BoxSelect,
        Zoom,
        editConnections,
        /// <summary>
        /// The initial value of currentMode until StartUpSequence switches to Select; both marquee
        /// handlers do nothing while it is set.
        /// </summary>
        None
    }
}
