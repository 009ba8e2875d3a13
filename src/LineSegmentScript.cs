/*
 * Handles one clickable segment of a line shape whose LineDrawController sits two levels up the
 * hierarchy, with sibling segments sharing the same parent. Hover, selection and drag calls come
 * from outside; they check the selection mode, draw mode and add mode, then update highlights,
 * help text and the pan script's interacting object. Selecting one segment highlights all its
 * siblings and shows the line's points. Dragging locks onto the point nearest the cursor and
 * shifts every point each frame so that point follows the snapped cursor. Update also turns Delete
 * and P key presses into delete and add-point actions for the selected line.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LineSegmentScript : MonoBehaviour
{
    private Transform parent;
    public Image Image;
    public Color highlightCol;
    private ShapeEditorScript shapeEditor;
    public bool isSelected = false;
    private ShapeTool shapetool;
    private LineDrawController lineDrawController;
    private PanScript panScript;
    private ObjectSelectManager objectSelectionManager;
    private GridManager gridmanager;
    private CursorManager cursor;
    private HelperTextScript helpText;
    private PenCanvas pencanvas;
    private SaveManager saveManager;
    private MenuManager menuManager;
    private SelectionManager selectionManager;


    public void Start()
    {
        shapetool = FindFirstObjectByType<ShapeTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        panScript = FindFirstObjectByType<PanScript>();
        objectSelectionManager = FindFirstObjectByType<ObjectSelectManager>();
        gridmanager = FindFirstObjectByType<GridManager>();
        cursor = FindFirstObjectByType<CursorManager>();
        helpText = FindFirstObjectByType<HelperTextScript>();
        pencanvas = FindFirstObjectByType<PenCanvas>();
        saveManager = FindFirstObjectByType<SaveManager>();
        menuManager = FindFirstObjectByType<MenuManager>();
        selectionManager = FindFirstObjectByType<SelectionManager>();
        // The segment's parent is a container whose own parent holds the controller, so the line
        // is reached through the grandparent.
        lineDrawController = transform.parent.transform.parent.GetComponent<LineDrawController>();
        // The subscription is never removed here, so DeselectLine can still be called after this
        // object is destroyed.
        pencanvas.OnPenCanvasLeftClickEvent += DeselectLine;
        parent = gameObject.transform.parent;

    }

    public void SelectLine()
    {
        if (selectionManager.currentMode != SelectionManager.Mode.Select) return;
        // Selection is blocked while points are being added or a shape is being drawn.
        if ((lineDrawController != null && lineDrawController.addMode) || shapetool.DrawMode)
            return;
        if (menuManager != null)
        {
            panScript.InteractingObj = gameObject;
        }
        objectSelectionManager.SetTarget(gameObject);
        shapeEditor.SendShape(transform.parent.transform.parent.gameObject);
        lineDrawController.currentLineSegment = this;
        ToggleClicked(true);
        isSelected = true;
        // Selection highlights every sibling segment and shows the point handles, so the whole
        // line appears selected.
        lineDrawController.SetAllPoints(true);
        if (menuManager != null)
        {
            menuManager.DeselectObjectsExcept(lineDrawController.gameObject);
        }
        helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(helpText.DeleteKey, "Delete Line"),
            new KeyValuePair<Sprite, string>(helpText.Pkey, "Add Point")
        );

    }

    public void DeselectLine()
    {
 
        // Unity's overloaded equality makes a destroyed component compare equal to null, which
        // stops a late pen-canvas event from touching a removed object.
        if (this == null) return;
        if (!isSelected) return;
        ToggleClicked(false);
        isSelected = false;
        // Clears the controller's current segment only if it still points here, so another
        // segment's claim is left alone.
        if (lineDrawController.currentLineSegment == this)
        {
            lineDrawController.currentLineSegment = null;
        }
        
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }
        lineDrawController.SetAllPoints(false);
        helpText.ClearHelpTexts(true);
    }

    public void Hover()
    {
        if ((lineDrawController != null && lineDrawController.addMode) || shapetool.DrawMode)
            return;
        panScript.InteractingObj = gameObject;
        if (!isSelected)
        {
            helpText.AddHelpText(
             new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "Select Line / Move")
         );
        }
        else
        {
            if (lineDrawController.addMode)
            {
                lineDrawController.currentLineSegment = this;
            }
        }
        
        SetAllButtons(true);
    }

    public void HoverExit()
    {
        if (lineDrawController != null && lineDrawController.addMode)
            return;
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }
        // Highlights and help text stay while the line is selected or while the controller holds a
        // current segment.
        if (!isSelected && lineDrawController.currentLineSegment == null)
        {
            SetAllButtons(false);

            helpText.ClearHelpTexts(true);
        }

    }
    private bool isDragging = false;

    public void BeginDrag()
    {
        if (shapetool.DrawMode)
            return;
        if (selectionManager.currentMode != SelectionManager.Mode.Select) return;
        if (lineDrawController != null)
        {
            // A snapshot is taken before any movement so the edit can later be recorded against
            // the earlier shape.
            lineDrawController.prevLineShapeData = lineDrawController.SaveLineShapeData();
            if (lineDrawController.Points.Count > 0)
            {
                // The first point's start position is kept so EndDrag can tell whether the line
                // moved at all.
                prevPos = lineDrawController.Points[0].transform.localPosition;
            }
            // Puts the world cursor on the mouse before measuring, so the nearest point is found
            // from where the drag began.
            cursor.worldCursor.transform.position = gridmanager.GetMouseWorldPos(false, true);
            Vector3 mouseLocalPos = cursor.worldCursor.transform.localPosition;
            Transform closestPoint = null;
            float closestDist = float.MaxValue;

            foreach (var point in lineDrawController.Points)
            {
                float dist = Vector3.Distance(point.transform.localPosition, mouseLocalPos);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestPoint = point.transform;
                }
            }

            // Example: points at local x 0 and 10 with the cursor at 7 give distances 7 and 3, so
            // the second point is locked.
            lockedDragPoint = closestPoint;
        }

        cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
        isDragging = true;
        // Square snapping stays on until EndDrag restores the default mode.
        gridmanager.SnapToSquareMode();
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }
    public void EndDrag()
    {
        isDragging = false;
        lockedDragPoint = null;
        gridmanager.DefaultSnapMode();

        if (lineDrawController != null)
        {
            lineDrawController.UpdateLRButtons(0.1f);
            // An edit is recorded only if the first point ended up somewhere else, so a click with
            // no movement adds nothing.
            if (lineDrawController.Points.Count > 0 && lineDrawController.Points[0].transform.localPosition != prevPos)
            {
                lineDrawController.RecordEditAction();
            }
        }
        cursor.Default();
    }

    public void SetClicked()
    {
        Image.color = highlightCol;
    }

    public void SetHighlight()
    {
        Image.color = highlightCol;
    }
    public void SetDefault()
    {
        Color tempCol = Color.white;
        tempCol.a = 0f;
        Image.color = tempCol;
    }
    /// <summary>
    /// Goes through every child of this segment's parent, itself included, so all segments of the
    /// line change together.
    /// </summary>
    public void SetAllButtons(bool ishightlight)
    {
        if (selectionManager.currentMode != SelectionManager.Mode.Select) return;

        foreach (Transform t in transform.parent.transform)
        {
            LineSegmentScript b = t.gameObject.GetComponent<LineSegmentScript>();
            if (ishightlight)
            {
                b.SetHighlight();
            }
            else
            {
                b.SetDefault();
            }
        }
    }
    private void ToggleClicked(bool ishightlight)
    {
        foreach (Transform t in parent.transform)
        {
            LineSegmentScript b = t.gameObject.GetComponent<LineSegmentScript>();
            if (ishightlight)
            {
                b.SetClicked();
            }
            else
            {
                b.SetDefault();
            }
        }
    }
    private Vector3 prevPos;
    private Transform lockedDragPoint;
    /// <summary>
    /// Key presses are checked by every segment, but only the selected one acts.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete))
        {
            if (isSelected)
            {
                shapeEditor.HideShapeEditor();
                if (saveManager == null)
                {
                    saveManager = FindFirstObjectByType<SaveManager>();
                }
                if (saveManager != null)
                {
                    saveManager.hasUnsavedChanges = true;
                }
                if (panScript.InteractingObj == gameObject)
                {
                    panScript.InteractingObj = null;
                }
                if (lineDrawController != null)
                {
                    // The interacting object is cleared before the controller deletes the line, so
                    // the pan script is not left holding it.
                    lineDrawController.handleDelete();
                }
            }
        }

        if (isDragging && lockedDragPoint != null)
        {
            Vector3 mouseLocalPos = cursor.worldCursor.transform.localPosition;
            // Adding the same offset to every point moves the line rigidly. Example: locked point
            // at (2,0), cursor at (5,1) gives delta (3,1), so each point moves by (3,1) and the
            // locked one lands on the cursor.
            Vector3 delta = mouseLocalPos - lockedDragPoint.localPosition;
            foreach (GameObject point in lineDrawController.Points)
            {
                Vector3 samePos = point.transform.localPosition;
                samePos += delta;
                point.transform.localPosition = samePos;

            }
        }
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (isSelected)
            {
                if (lineDrawController != null)
                {
                    // Turning on add mode also makes the hover, hover-exit and select guards above
                    // ignore this line until the controller clears it.
                    lineDrawController.addMode = true;

                    helpText.AddHelpText(
                        new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "Place"),
                        new KeyValuePair<Sprite, string>(helpText.EnterKey, "Finish")
                    );
                }
            }
        }
    }
    



}
