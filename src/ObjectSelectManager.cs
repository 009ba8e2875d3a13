/*
 * Keeps one selected scene object in step with the UIServiceHub's selection manager and copies it
 * on Ctrl+D or on request. The Selected property pushes each change into that manager, and a click
 * on the pen canvas drops the reference through ClearSelectedReference. DuplicateObject clones the
 * selection under the same parent, places the copy by tag in TransformDuplicate, copies or
 * detaches per-tag state, and then recordAction gives the copy a fresh code and logs a Create
 * action before the copy becomes the selection. Start must have found app before any of this runs,
 * since the setter and most steps use it without a check.
 */
using System.IO;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectSelectManager : MonoBehaviour {

    [SerializeField]
    private GameObject selected;
    /// <summary>
    /// Setting the object already held does nothing, so the selection manager is not told twice;
    /// any other non-null value becomes its single selection and null empties its list. Code that
    /// writes the backing field directly, as Update and ClearSelectedReference do, skips this step.
    /// </summary>
    public GameObject Selected {
        get { return selected; }
        set {
            if (selected == value) return;

            selected = value;

            if (value != null)
            {
                app.selectionManager.SetSingleSelection(value);
            }
            else
            {
                app.selectionManager.Selected.Clear();
            }
                
        }
    }
    private UIServiceHub app;

    private PenCanvas penCanvas;

    void Start() {
        app = FindFirstObjectByType<UIServiceHub>();

        // A click on the empty canvas deselects every object (each listens for it), so the single
        // selection is dropped with it; otherwise Ctrl+D would copy a deselected object and the
        // canvas would not pan.
        penCanvas = app != null && app.penCanvas != null ? app.penCanvas : FindFirstObjectByType<PenCanvas>();
        if (penCanvas != null) penCanvas.OnPenCanvasLeftClickEvent += DeselectOnCanvasClick;
    }

    /// <summary>
    /// Removes the handler that Start added, so the canvas event no longer calls into a destroyed
    /// manager.
    /// </summary>
    void OnDestroy() {
        if (penCanvas != null) penCanvas.OnPenCanvasLeftClickEvent -= DeselectOnCanvasClick;
    }

    /// <summary>
    /// A null target is ignored, so this call can change the selection but never clear it.
    /// </summary>
    public void SetTarget(GameObject target)
    {
        if (target != null) 
            Selected = target;
    }

    // The selection manager's single selection goes with the reference, so its Duplicate button
    // copies nothing; a box selection is left to its own canvas-click Deselect.
    private void DeselectOnCanvasClick() {
        ClearSelectedReference();
        // selected is still set only when ClearSelectedReference kept a selected plot, and in that
        // case the manager's list is left alone too.
        if (selected == null && app.selectionManager.currentMode != SelectionManager.Mode.BoxSelect)
            app.selectionManager.Selected.Clear();
    }

    public void ClearSelectedReference() {
        // A plot is selected by the same click that reaches the canvas; its MeshClickHandler
        // decides whether that click deselects it, and then clears this reference itself.
        if (selected != null && selected.TryGetComponent(out MeshClickHandler plot) && plot.IsSelected) return;
        selected = null;
    }

    void Update() {
        // A selection that is no longer active in the hierarchy is dropped through the field, so
        // Ctrl+D cannot copy a hidden object; the selection manager's list is not changed here.
        if (Selected != null && !Selected.activeInHierarchy) selected = null;

        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {

            // GetKeyDown is true only on the frame D is pressed, so holding Control and D makes
            // one copy, not one per frame.
            if (Input.GetKeyDown(KeyCode.D)) DuplicateObject();
        }
    }

    public void DuplicateObject(GameObject passObject = null) {

        // A passed object goes through the setter, so the selection manager is updated before the
        // copy is made.
        if (passObject != null) Selected = passObject;

        if (Selected == null) return;

        if (Selected.CompareTag("LineSegment"))
        {
            // A line segment is copied as its grandparent, and the selection itself moves up to
            // that object.
            Selected = Selected.transform.parent.transform.parent.gameObject;
        }

        GameObject original = Selected;

        // Rotation is passed as identity here, and the local rotation and scale are copied just
        // after, so the copy matches the original's local transform under the shared parent.
        GameObject duplicate = Instantiate(original, original.transform.position, Quaternion.identity, original.transform.parent);

        // Instantiate appends "(Clone)" to the name; this keeps the copy's name equal to the
        // original's.
        duplicate.name = original.name;

        duplicate.transform.localRotation = original.transform.localRotation;

        duplicate.transform.localScale = original.transform.localScale;

        duplicate.SetActive(true);

        app.prompt.SendPrompt("Duplicated [" + original.name + "]", true, true);

        // Tags that TransformDuplicate does not handle leave the copy exactly on top of the
        // original.
        TransformDuplicate(original, duplicate);

        app.cursor.Default();

        // An Asset copy sorts one step above the original so it draws over it; recordAction
        // re-sorts Shapes but not Assets.
        if (duplicate.CompareTag("Asset"))
        {
            ShapeScript oldShape = original.GetComponent<ShapeScript>();
            ShapeScript newShape = duplicate.GetComponent<ShapeScript>();

            if (oldShape != null && newShape != null)
                newShape.ApplySorting(oldShape.sortingOrder + 1);
        }

        if (duplicate.CompareTag("Plot"))
        {
            LineGenerator originalPlot = original.GetComponent<LineGenerator>();
            LineGenerator duplicatePlot = duplicate.GetComponent<LineGenerator>();

            if (originalPlot != null && duplicatePlot != null)
            {
                duplicatePlot.sortingOrder = originalPlot.sortingOrder + 1;

                MeshRenderer sourceMeshRenderer = originalPlot.GetComponentInChildren<MeshRenderer>(true);
                Material sourceMaterial = null;

                // The child mesh renderer's shared material is preferred, with CurrentMaterial as
                // the fallback. Wrapping it in new Material gives the copy its own instance, so
                // recolouring the copy leaves the original's material untouched.
                if (sourceMeshRenderer != null && sourceMeshRenderer.sharedMaterial != null)
                    sourceMaterial = sourceMeshRenderer.sharedMaterial;
                else if (originalPlot.CurrentMaterial != null)
                    sourceMaterial = originalPlot.CurrentMaterial;

                if (sourceMaterial != null)
                {
                    duplicatePlot.CurrentMaterial = new Material(sourceMaterial);
                    duplicatePlot.KeepMeshColour = true;
                }

                if (originalPlot.LR != null && duplicatePlot.LR != null)
                {
                    duplicatePlot.LR.startColor = originalPlot.LR.startColor;
                    duplicatePlot.LR.endColor = originalPlot.LR.endColor;
                    duplicatePlot.LR.widthMultiplier = originalPlot.LR.widthMultiplier;
                    duplicatePlot.LR.enabled = originalPlot.LR.enabled;

                    Material[] sourceLineMaterials = originalPlot.LR.sharedMaterials;
                    // Each slot is cloned one by one, null slots stay null and the array keeps its
                    // length, so the copy's LineRenderer owns separate materials.
                    Material[] duplicateLineMaterials = new Material[sourceLineMaterials.Length];

                    for (int i = 0; i < sourceLineMaterials.Length; i++)
                    {
                        Material sourceMat = sourceLineMaterials[i];
                        duplicateLineMaterials[i] = sourceMat != null ? new Material(sourceMat) : null;
                    }

                    duplicatePlot.LR.materials = duplicateLineMaterials;
                }

                // Sorting and mesh generation run after every property is copied, so the rebuilt
                // mesh uses the copied material and colours.
                duplicatePlot.ApplySorting(duplicatePlot.sortingOrder);

                duplicatePlot.GenerateMesh();
            }
        }

        if (duplicate.CompareTag("Chamber")) {

            ChamberProperties newProps = duplicate.GetComponent<ChamberProperties>();

            if (newProps != null)
            {
                // The clone carries the original's line links; clearing line, controllers and
                // linecode detaches the copy from the original's connections. recordAction draws
                // yet another code before recording.
                newProps.line = null;

                newProps.LineControllers.Clear();

                newProps.linecode = "";

                newProps.code = newProps.GenerateRandomString();
            }

        }
        
        if (duplicate.CompareTag("Aco")) {

            AcoScript newAco = duplicate.GetComponent<AcoScript>();

            if (newAco != null && newAco.Point != null)
            {
                // Same detachment as for a chamber, applied to the Aco's Point, which is the
                // object recordAction serialises.
                newAco.Point.line = null;

                newAco.Point.LineControllers.Clear();

                newAco.Point.linecode = "";

                newAco.Point.code = newAco.Point.GenerateRandomString();
            }
        }

        recordAction(duplicate);
        
        // The selection moves to the copy, so a second Ctrl+D copies the copy and steps one
        // further offset along.
        Selected = duplicate;
    }

    void TransformDuplicate(GameObject original, GameObject duplicate) {

        if (duplicate == null || original == null) return;
        
        // Snaps the original, moves two grid squares right and down, and snaps again. For example,
        // with SquareSize 1 and a snapped original at (3, 5), the offset is 2 and the target is
        // (5, 3) before the second snap.
        if (duplicate.CompareTag("Shape") || duplicate.CompareTag("Asset") || duplicate.CompareTag("Road") || duplicate.CompareTag("Plot") || duplicate.CompareTag("Chamber")) {

            RectTransform rt = duplicate.GetComponent<RectTransform>();

            if (rt != null)
            {
                rt.pivot = new Vector2(0.5f, 0.5f);
            }

            Vector3 snappedOriginal = app.gridManager.SnapToGrid(original.transform.position, true);
            float offset = app.gridManager.SquareSize * 2f;

            Vector3 targetWorld = snappedOriginal + new Vector3(offset, -offset, 0f);
            duplicate.transform.position = app.gridManager.SnapToGrid(targetWorld, true);

            return;
        }

        
        if (duplicate.CompareTag("TextBox")) {

            RectTransform rt = duplicate.GetComponent<RectTransform>();
            
            if (rt == null) return;

            // The copy is placed one box width or height away, on the side where the cursor lies
            // along the axis with the larger distance. With the original at (0, 0), size (200, 50)
            // and the cursor at (300, 40), diffX 300 beats diffY 40, so x becomes 200. A tie goes
            // to the y axis.
            Vector2 size = rt.sizeDelta;

            Vector3 cursorPos = app.cursor.worldCursor.transform.localPosition;

            Vector3 originalPos = original.transform.localPosition;

            Vector3 newPos = originalPos;
            newPos.z = 0f;

            float diffX = Mathf.Abs(cursorPos.x - originalPos.x);
            float diffY = Mathf.Abs(cursorPos.y - originalPos.y);

            if (diffX > diffY)
            {
                newPos.x += (cursorPos.x > originalPos.x) ? size.x : -size.x;
            }
            else
            {
                newPos.y += (cursorPos.y > originalPos.y) ? size.y : -size.y;
            }

            duplicate.transform.localPosition = newPos;

            return;
        }

        if (duplicate.CompareTag("LineShape")) {

            LineDrawController dupLine = duplicate.GetComponent<LineDrawController>();

            if (dupLine == null || dupLine.Points == null || dupLine.Points.Count == 0) return;
            if(app == null || app.gridManager == null) return;

            // The shape is moved to the cursor and snapped, and then each point is snapped in
            // world space after moving with its parent, so every vertex lands on the grid.
            duplicate.transform.localPosition = app.cursor.worldCursor.transform.localPosition;

            Vector3 snappedLineShapePosition = app.gridManager.SnapToGrid(duplicate.transform.position, true);

            duplicate.transform.position = snappedLineShapePosition;

            for (int i = 0; i < dupLine.Points.Count; i++) {

                GameObject point = dupLine.Points[i];

                if (point == null) continue;

                Vector3 snappedPoint = app.gridManager.SnapToGrid(point.transform.position, true);
                point.transform.position = snappedPoint;
            }

            // A new code and freshly rebuilt buttons and create action are set up only after the
            // points are final, so they reflect the moved copy rather than the original.
            dupLine.code = dupLine.GenerateRandomCode("LineShape", 12);

            dupLine.RebuildLineButtons();
            dupLine.setupLineCreateAction();
            dupLine.setFirstButtonSelected();
            
            return;
        }
    }
    void AdjustForPivotChange(float anchorX, float anchorY, RectTransform rect) {

        Vector2 pivotDifference = new Vector2(0.5f - anchorX, 0.5f - anchorY);
        Vector3 positionDifference = new Vector3(pivotDifference.x * rect.rect.width * rect.localScale.x,
                                     pivotDifference.y * rect.rect.height * rect.localScale.y,
                                     0f);
        positionDifference = Quaternion.Euler(0f, 0f, transform.eulerAngles.z) * positionDifference;

        rect.position += positionDifference;
    }

    /// <summary>
    /// Each handled tag gets a fresh code before it is serialised, so the recorded Create action
    /// names the copy and not the original. A missing component returns without recording anything.
    /// </summary>
    private void recordAction(GameObject duplicate) {

        if (duplicate == null) return;

        // Only the listed tags are recorded.
        switch (duplicate.tag)
        {
            case "Shape":
            case "Asset":
                ShapeScript shape = duplicate.GetComponent<ShapeScript>();

                if (shape == null) return;

                string actualShapeTag = duplicate.tag; 

                shape.code = shape.GenerateRandomCode(actualShapeTag, 15);
                
                if (duplicate.CompareTag("Shape")) 
                {
                    // A Shape takes the next order from SortingManager, placing it above other
                    // objects; an Asset keeps the original's order plus one set in
                    // DuplicateObject.
                    SortingManager sortingManager = FindFirstObjectByType<SortingManager>();
                    if (sortingManager != null) 
                    {
                        shape.ApplySorting(sortingManager.GetNextSortingOrder()); 
                    }
                }

                if (ActionManager.Instance != null) {
                    ActionManager.Instance.AddAction("[" + actualShapeTag + "] Duplicate Created", ActionManager.ActionType.Create, shape.SaveShapeData(), actualShapeTag);
                }

                break;

            case "Plot":
                LineGenerator line = duplicate.GetComponent<LineGenerator>();
                if (line == null) return;
                line.code = line.GenerateRandomCode("Plot", 12);
                if (ActionManager.Instance != null) {
                    ActionManager.Instance.AddAction("[Plot] Duplicate Created", ActionManager.ActionType.Create, line.SavePlotData(), "Plot");
                }
                break;

            case "Chamber":
                ChamberProperties chamber = duplicate.GetComponent<ChamberProperties>();
                if (chamber == null) return;
                chamber.code = chamber.GenerateRandomString();

                
                if (ActionManager.Instance != null)
                {
                    // The dot's JSON is wrapped in RunAwareDotPayload and serialised again with
                    // JsonUtility, so the action data is the payload and not the bare dot JSON.
                    ActionManager.RunAwareDotPayload payload = new ActionManager.RunAwareDotPayload
                    {
                        dotJson = SaveBuildManager.Instance.SaveDotToJson(duplicate, false)
                    };

                    ActionManager.Instance.AddAction(
                        "[Chamber] Duplicate Created",
                        ActionManager.ActionType.Create,
                        JsonUtility.ToJson(payload),
                        "Chamber"
                    );
                }
                break;

            case "Aco":
                AcoScript aco = duplicate.GetComponent<AcoScript>();
                if (aco == null || aco.Point == null) return;
                aco.Point.code = aco.Point.GenerateRandomString();

                if (ActionManager.Instance != null)
                {
                    ActionManager.RunAwareDotPayload payload = new ActionManager.RunAwareDotPayload
                    {
                        dotJson = SaveBuildManager.Instance.SaveDotToJson(aco.Point.gameObject, false)
                    };

                    ActionManager.Instance.AddAction(
                        "[Aco] Duplicate Created",
                        ActionManager.ActionType.Create,
                        JsonUtility.ToJson(payload),
                        "Aco"
                    );
                }
                break;

            case "Road":
                // The copy carries the original's code, so it gets its own before it is recorded.
                RoadScript road = duplicate.GetComponent<RoadScript>();
                if (road == null) return;
                road.code = road.GenerateRandomCode("Road");
                // prevRoadState is set to the same saved data that is recorded, so it serves as
                // the copy's starting state.
                road.prevRoadState = road.saveRoadData();
                if (ActionManager.Instance != null)
                {
                    ActionManager.Instance.AddAction("[Road] Duplicate Created", ActionManager.ActionType.Create, road.prevRoadState, "Road");
                }
                break;

            case "TextBox":
                TextBoxScript textbox = duplicate.GetComponent<TextBoxScript>();
                if (textbox == null) return;

                textbox.code = textbox.GenerateRandomCode("TextBox", 15); 
                textbox.previousText = textbox.TextBoxField.text;
                string textData = textbox.saveTextBoxData();

                // When saving returns null or empty, only a warning is logged: no action is
                // recorded and prevStateData keeps its previous value.
                if (string.IsNullOrEmpty(textData))
                {
                    Debug.LogWarning("[Duplicate][TextBox] Could not save duplicated textbox data.");
                    break;
                }

                textbox.prevStateData = textData;

                if (ActionManager.Instance != null)
                {
                    ActionManager.Instance.AddAction("[TextBox] Duplicate Created", ActionManager.ActionType.Create, textData, "TextBox");
                }
                break;
        }
    }
}
