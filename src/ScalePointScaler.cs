/*
 * Resizes a rotated UI rectangle from eight handles while keeping the opposite corner or edge
 * fixed. Each On…Drag handler works only in the selection manager's Select mode. It sets exactly
 * one direction flag and calls pointDrag, which stores the mouse position, the starting size and
 * undo snapshots. Update then calls ScaleOBJ every frame for the flag that is set; ScaleOBJ moves
 * the pivot onto the fixed side and sizes the rect from the mouse's offset since the drag began.
 * StopDrag clears the flags, returns the pivot to the centre without shifting the rect and records
 * resize edits, while Hover and ExitHover drive the scale cursor and InteractingObj.
 */
using UnityEngine;
using TMPro;
public class ScalePointScaler : MonoBehaviour
{
    RectTransform rect;
    GridManager grid;
    CursorManager cursorManager;
    DimensionTool dimensiontool;
    Toolbar tb;
    RotationScript rotationscript;
    PanScript panscript;
    InterfaceManager interfaceManager;
    TextBoxScript textboxscript;
    ShapeScript shapeScript;
    RoadScript roadscript;
    SelectionManager selectionmanager;
    ShapeEditorScript shapeeditor;
    [Header("")]
    public Transform TopleftPoint, TopRightPoint, BottomRightPoint, BottomLeftPoint;
    [Header("")]
    public Transform CenterPoint;
    public bool isScaling, isHoveringOverPoint;
    /// <summary>
    /// Size at drag start; StopDrag compares it with the final size so that a text box or shape
    /// resize which changed nothing is not recorded.
    /// </summary>
    Vector2 prevSize;
    /// <summary>
    /// Snapped world mouse position when the drag began; ScaleOBJ measures the drag as the offset
    /// from it.
    /// </summary>
    Vector3 initialLocalPosition;
    /// <summary>
    /// Width and height at drag start; each frame's size is these plus the total mouse offset, so
    /// changes do not compound from frame to frame.
    /// </summary>
    float lastrectx, lastrecty;
    /// <summary>
    /// Smallest allowed width or height; ScaleOBJ resets it every frame to 7.2 for objects tagged
    /// Shape and to 3.6 otherwise.
    /// </summary>
    float minScale = 120 * 0.06f;
    /// <summary>
    /// Makes the text box's autosize and no-wrap settings apply once per drag; StopDrag clears it.
    /// </summary>
    bool istextbox;
    bool TopLeftDragging, TopDragging, TopRightDragging, RightDragging, BottomRightDragging, BottomDragging, BottomLeftDragging, LeftDragging;
    /// <summary>
    /// The handle's angle plus the object's z rotation, set by Hover and passed to the scale
    /// cursor.
    /// </summary>
    float currentangle;
    public void Start()
    {
        tb = FindFirstObjectByType<Toolbar>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        rect = GetComponent<RectTransform>();
        grid = FindFirstObjectByType<GridManager>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        rotationscript = GetComponent<RotationScript>();
        panscript = FindFirstObjectByType<PanScript>();
        selectionmanager = FindFirstObjectByType<SelectionManager>();
        shapeeditor = FindFirstObjectByType<ShapeEditorScript>();
        textboxscript = GetComponent<TextBoxScript>();
        shapeScript = GetComponent<ShapeScript>();
        roadscript = GetComponent<RoadScript>();
        interfaceManager = FindFirstObjectByType<InterfaceManager>();
    }
    public void Update()
    {
        // Each flag passes the pivot of the opposite side, in pivot space where (0,0) is
        // bottom-left. The top-left handle uses (1,0), the bottom-right corner, the top handle
        // uses (0.5,0), the bottom edge, and the right handle uses (0,0.5), the left edge.
        if (TopLeftDragging)
        {
            ScaleOBJ(1f, 0f, true);
        }
        if (TopDragging)
        {
            ScaleOBJ(0.5f, 0f, false);
        }
        if (TopRightDragging)
        {
            ScaleOBJ(0f, 0f, true);
        }
        if (RightDragging)
        {
            ScaleOBJ(0f, 0.5f, false);
        }
        if (BottomRightDragging)
        {
            ScaleOBJ(0f, 1f, true);
        }
        if (BottomDragging)
        {
            ScaleOBJ(0.5f, 1f, false);
        }
        if (BottomLeftDragging)
        {
            ScaleOBJ(1f, 1f, true);
        }
        if (LeftDragging)
        {
            ScaleOBJ(1f, 0.5f, false);
        }
    }
    void ScaleOBJ(float anchorX, float anchorY, bool iscorner)
    {
        minScale = this.gameObject.tag == "Shape" ? 60 * 0.12f : 60 * 0.06f;
        // The scale cursor is refreshed only when no other cursor mode is set and the dimension
        // tool is off.
        if (cursorManager != null && cursorManager.currentMode == CursorManager.Mode.None && dimensiontool.isDimensionTool == false)
        {
            cursorManager.ScaleCursor(currentangle);
        }
        if (this.gameObject.tag == "TextBox" && !istextbox)
        {
            textboxscript.TextBoxField.textComponent.enableAutoSizing = true;
            textboxscript.TextBoxField.textComponent.textWrappingMode = TextWrappingModes.NoWrap;
            istextbox = true;
        }
        isScaling = true;
        // Changing the pivot alone would shift the drawn rect, so the position moves by the pivot
        // change times the scaled size, turned by the z rotation. Example: a 100×50 rect at scale
        // 1 going from pivot (0.5,0.5) to (1,0) moves by (50,-25). From the second frame on, the
        // pivot already matches and the offset is zero.
        Vector2 newAnchor = new Vector2(anchorX - rect.pivot.x, anchorY - rect.pivot.y);
        Vector3 offset = new Vector3(newAnchor.x * rect.rect.width * rect.localScale.x, newAnchor.y * rect.rect.height * rect.localScale.y, 0);
        rect.pivot = new Vector2(anchorX, anchorY);
        offset = Quaternion.Euler(0, 0, transform.eulerAngles.z) * offset;
        rect.position += offset;
        // The mouse offset since drag start is divided by scale and rotated by -z, which expresses
        // it in the object's own axes so that rotated objects resize along their sides.
        Vector3 currentLocalPos = grid.GetMouseWorldPos(unsnapped: false, account_worldspacegroup: true) - initialLocalPosition;
        currentLocalPos.x /= rect.localScale.x;
        currentLocalPos.y /= rect.localScale.y;
        currentLocalPos = Quaternion.Euler(0, 0, -transform.eulerAngles.z) * currentLocalPos;
        if (iscorner)
        {
            // When the fixed corner is on the right or top, moving the mouse left or down must
            // grow the box, so those axes are negated; pivot (0,0) needs no change.
            if (anchorX == 1f && anchorY == 1f)
            {
                currentLocalPos.x *= -1;
                currentLocalPos.y *= -1;
            }
            else if (anchorX == 0f && anchorY == 1f)
            {
                currentLocalPos.y *= -1;
            }
            else if (anchorX == 1f && anchorY == 0f)
            {
                currentLocalPos.x *= -1;
            }
            // Example: a width of 100 at drag start with pivot (0,0) becomes 130 after a 30-unit
            // move right; a 120-unit move left gives -20, which is floored to minScale.
            float x = Mathf.Max(currentLocalPos.x + lastrectx, minScale);
            float y = Mathf.Max(currentLocalPos.y + lastrecty, minScale);
            if (gameObject.CompareTag("Chamber"))
            {
                // Chambers keep the drag-start aspect ratio, and the larger mouse component leads.
                // Example: a 200×100 start (ratio 2) with offset (10,40) lets y lead at 140, so
                // the base is 280 and the result is 280×140.
                float aspectratio = lastrectx / lastrecty;
                float basesidelength = Mathf.Abs(currentLocalPos.x) > Mathf.Abs(currentLocalPos.y) ? x : y * aspectratio;
                x = Mathf.Max(basesidelength, minScale);
                y = Mathf.Max(basesidelength / aspectratio, minScale);
            }
            rect.sizeDelta = new Vector2(x, y);
        }
        else
        {
            // Anchor x of 0.5 means the top or bottom handle, which changes only height; anchor x
            // of 0 or 1 means a side handle, which changes only width. The exact float tests hold
            // because Update passes literal constants.
            if (anchorX == 0.5f)
            {
                if (anchorY == 1f)
                {
                    currentLocalPos.y *= -1;
                }
                float y = Mathf.Max(currentLocalPos.y + lastrecty, minScale);
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, y);
            }
            if (anchorX == 0f || anchorX == 1f)
            {
                if (anchorX == 1f)
                {
                    currentLocalPos.x *= -1;
                }
                float x = Mathf.Max(currentLocalPos.x + lastrectx, minScale);
                rect.sizeDelta = new Vector2(x, rect.sizeDelta.y);
            }
        }
    }
    public void OnTopLeftDrag()
    {
        // Ignored outside Select mode; otherwise every flag but this handle's is cleared, so
        // Update scales along one handle only.
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = true;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        pointDrag();
    }
    public void OnTopDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = true;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        pointDrag();
    }
    public void OnTopRightDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = true;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        pointDrag();
    }
    public void OnRightDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = true;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        pointDrag();
    }
    public void OnBottomRightDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = true;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = false;
        pointDrag();
    }
    public void OnBottomDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = true;
        BottomLeftDragging = false;
        LeftDragging = false;
        pointDrag();
    }
    public void OnBottomLeftDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = true;
        LeftDragging = false;
        pointDrag();
    }
    public void OnLeftDrag()
    {
        if (selectionmanager.currentMode != SelectionManager.Mode.Select) return;
        TopLeftDragging = false;
        TopDragging = false;
        TopRightDragging = false;
        RightDragging = false;
        BottomRightDragging = false;
        BottomDragging = false;
        BottomLeftDragging = false;
        LeftDragging = true;
        pointDrag();
    }

    private void pointDrag()
    {
        // Mouse position and size are captured together, before any pivot change, as the baseline
        // for every later frame of this drag.
        initialLocalPosition = grid.GetMouseWorldPos(unsnapped: false, account_worldspacegroup: true);
        lastrectx = rect.sizeDelta.x;
        lastrecty = rect.sizeDelta.y;
        panscript.InteractingObj = this.gameObject;
        prevSize = this.gameObject.GetComponent<RectTransform>().sizeDelta;

        // Each attached component saves its state before the resize, for the edit action that
        // StopDrag records.
        if (shapeScript != null)
        {
            if (shapeeditor != null) shapeeditor.HideShapeEditor();
            shapeScript.prevShapeData = shapeScript.SaveShapeData();

        }
        if (textboxscript != null)
        {
            textboxscript.prevStateData = textboxscript.saveTextBoxData();
        }
        if (roadscript != null)
        {
            if (shapeeditor != null) shapeeditor.HideShapeEditor();
            roadscript.prevRoadState = roadscript.saveRoadData();
        }
        if (rotationscript != null)
        {
            // The rotate prompt is hidden for the duration of the resize.
            rotationscript.DisableRotate();
        }
    }

    public void StopDrag()
    {

        TopLeftDragging = TopDragging = TopRightDragging = RightDragging = BottomRightDragging = BottomDragging = BottomLeftDragging = LeftDragging = false;
        initialLocalPosition = grid.GetMouseWorldPos(unsnapped: false, account_worldspacegroup: true);
        isScaling = false;
        cursorManager.Default();
        // adjust for pivot change
        AdjustForPivotChange(rect.pivot.x, rect.pivot.y);
        // The position is shifted first, using the pivot the drag left behind, so that restoring
        // the centre pivot leaves the rect where it is; swapping these two steps would give a zero
        // offset and make the rect jump.
        rect.pivot = new Vector2(0.5f, 0.5f);
        if (textboxscript != null)
        {
            // Autosizing was only needed during the drag; afterwards the text box's own font size
            // and size rules are applied again.
            textboxscript.TextBoxField.textComponent.enableAutoSizing = false;
            textboxscript.SetTextFontsize();
            textboxscript.UpdateSize();
            textboxscript.SendToEditor();
            istextbox = false;
            if (prevSize != this.transform.GetComponent<RectTransform>().sizeDelta) textboxscript.RecordEditAction("[TextBox] Resize");
        }
        if (shapeScript != null)
        {
            if (prevSize != this.transform.GetComponent<RectTransform>().sizeDelta) shapeScript.RecordShapeEditAction("[Shape] Resize");
        }
        if (roadscript != null)
        {
            // Roads record a resize even when the size did not change.
            roadscript.recordRoadEditAction("[Road] Resize");
        }
        if (panscript.InteractingObj == this.gameObject) panscript.InteractingObj = null;
    }
    public void Hover(int angle)
    {
        // Handles do nothing while the dimension tool is active.
        if (dimensiontool.isDimensionTool) { return; }
        panscript.InteractingObj = this.gameObject;
        currentangle = angle;
        isHoveringOverPoint = true;
        if (dimensiontool.isDimensionTool == false)
        {
            // Adding the object's rotation makes the cursor point along the handle on a rotated
            // object; for example, a rotation of 30 and a handle angle of 45 give 75.
            currentangle = this.gameObject.transform.rotation.eulerAngles.z;
            currentangle += angle;
            cursorManager.ScaleCursor(currentangle);
        }
    }
    public void ExitHover()
    {
        if (!isScaling && dimensiontool.isDimensionTool == false) cursorManager.Default();
        // While scaling, InteractingObj and the hover flag are kept, so moving off the handle
        // mid-drag does not release the object.
        if (!isScaling)
        {
            if (panscript.InteractingObj == this.gameObject) panscript.InteractingObj = null;
            isHoveringOverPoint = false;
        }
    }
    void AdjustForPivotChange(float anchorX, float anchorY)
    {
        // Same shift as in ScaleOBJ, but toward pivot (0.5,0.5). Example: a 130×50 rect at scale 1
        // with pivot (0,0) moves by (65,25), which is where its centre lies.
        Vector2 pivotDelta = new Vector2(0.5f - anchorX, 0.5f - anchorY);
        Vector3 offset = new Vector3(pivotDelta.x * rect.rect.width * rect.localScale.x, pivotDelta.y * rect.rect.height * rect.localScale.y, 0);
        offset = Quaternion.Euler(0, 0, transform.eulerAngles.z) * offset;
        rect.position += offset;
    }
}
