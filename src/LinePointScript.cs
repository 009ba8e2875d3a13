/*
 * A point handle on a line shape: clicks, hovers, drags and the Delete key select it, toggle it as
 * a curve point, move it, or remove it from its parent LineDrawController's Points list. Start
 * caches the scene managers and the parent controller and subscribes Deselect to pen-canvas left
 * clicks, which OnDestroy undoes. Drag snapshots the shape and sets isdragging. Update then moves
 * the point to the world cursor each frame and, for curve points, draws a three-position preview
 * through its neighbours. Drop ends the drag and records a move edit only if the position changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LinePointScript : MonoBehaviour
{
    /// <summary>
    /// Scene references filled in Start; saveManager is looked up again lazily wherever it is still
    /// null.
    /// </summary>
    GridManager grid;
    CursorManager cursor;
    PenCanvas penCanvas;
    DimensionTool dimensiontool;
    ShapeEditorScript shapeEditor;
    HelperTextScript helperTextScript;
    ShapeTool shapetool;
    PanScript panScript;
    Toolbar tb;
    MessagePromptScript messagePromptScript;
    SaveManager saveManager;

    /// <summary>
    /// Set by Select and cleared by Deselect; Update only deletes the point on the Delete key while
    /// this is true.
    /// </summary>
    public bool isSelected;    
    public bool IsCurvePoint;
    /// <summary>
    /// True between Drag and Drop; while true, Update makes the point follow the cursor and Exit
    /// keeps panScript.InteractingObj pointing at this point.
    /// </summary>
    bool isdragging;

    [Header("")]
    public Color selected;
    [Header("")]
    public Button bttn;
    public ColorBlock CurvePointColours;
    public ColorBlock normalPointColours;
    public ColorBlock splinePointColours;
    [Header("Sprites")]
    public Sprite Default;
    public Sprite curvePoint;
    public Sprite splinePoint;
    [Header("LR")]
    public LineRenderer lineRenderer;
    [SerializeField] public LineDrawController linedrawscript;

    private Vector3 prevPos;        // For recording edit action when a point was moved.

    public float Influence = 0.5f;
  
    // Start is called before the first frame update
    public void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        cursor = FindFirstObjectByType<CursorManager>();
        penCanvas = FindFirstObjectByType<PenCanvas>();
        dimensiontool = FindFirstObjectByType<DimensionTool>();
        shapeEditor = FindFirstObjectByType<ShapeEditorScript>();
        helperTextScript = FindFirstObjectByType<HelperTextScript>();
        shapetool = FindFirstObjectByType<ShapeTool>();
        panScript = FindFirstObjectByType<PanScript>();
        tb = FindFirstObjectByType<Toolbar>();
        messagePromptScript = FindFirstObjectByType<MessagePromptScript>();
        saveManager = FindFirstObjectByType<SaveManager>();

        // The point must sit directly under an object whose LineDrawController it belongs to;
        // GetComponent yields null otherwise, which several methods below check for.
        linedrawscript = transform.parent.GetComponent<LineDrawController>(); //this allows the script to instantiate fast and allow all points to be functional

        // Runs after linedrawscript is assigned so that spline mode can be read when choosing the
        // sprite.
        RefreshPointStyle();  

        if (gameObject != null)
        {
            // Any left click on the pen canvas deselects this point; OnDestroy removes the handler
            // again.
            penCanvas.OnPenCanvasLeftClickEvent += Deselect;
        }

        lineRenderer.positionCount = 0;
    }

    public void Update()
    {         // does not allow the point size to shrink beyond a certain point
        if (gameObject.activeSelf)

        { 
          // Size grows with zoom but stays within 2.5 to 15 units, e.g. CurrentZoom 200 gives 5,
          // 50 gives 1.25 and is raised to 2.5, and 1000 gives 25 and is capped at 15.
          float zoom = panScript.CurrentZoom/ 100f;
            float size = 2.5f * zoom;
            size = Mathf.Clamp(size, 2.5f, 15f); 

            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(size, size);
        }

        if (isdragging) //while being dragged
        {
            // Follows the cursor exactly; Drag puts the cursor in snapped follow mode, so the
            // point moves in grid steps.
            gameObject.transform.position = cursor.worldCursor.transform.position;

            if (IsCurvePoint)
            {
                List<GameObject> points = linedrawscript.Points;
                int index = points.IndexOf(gameObject);

                // The preview is previous point, this point, next point; at either end of the list
                // the missing neighbour is replaced by this point, so with four points and index 0
                // the array is [self, self, point 1].
                Vector3[] pts = new Vector3[3];
                if (index > 0)
                {
                    pts[0] = points[index - 1].transform.position;
                }
                else
                {
                    pts[0] = transform.position;
                }

                pts[1] = transform.position;

                if (index < points.Count - 1)
                {
                    pts[2] = points[index + 1].transform.position;
                }
                else
                {
                    pts[2] = transform.position;
                }

                lineRenderer.positionCount = pts.Length;
                lineRenderer.SetPositions(pts);
            }
        }

        // Each selected point reacts to the key on its own, so every point that is selected at the
        // time deletes itself.
        if (Input.GetKeyDown(KeyCode.Delete) && isSelected == true)
        {                                                                       // Delete point on Delete key down.
          DeletePoint();
        }
    }

    public void OnPointSelect()
    {
        // Priority order: connecting while a line is being drawn, then the dimension tool, then
        // ordinary selection.
        if (linedrawscript != null && linedrawscript.active)
        {
            linedrawscript.ConnectToExistingPoint(gameObject);
            return;                                             // Disable other features when its in line drawing mode.
        }

        if (dimensiontool.isDimensionTool == true)
        {
            Color buttonColour = Color.green;
            buttonColour.a = 0.8f;
            ColorBlock cb = gameObject.GetComponent<Button>().colors;
            cb.normalColor = buttonColour;
            gameObject.GetComponent<Button>().colors = cb;

            // ColorBlock is a struct, so the colours are read, changed and written back each time;
            // both normal and selected colour become green at 0.8 alpha.
            ColorBlock cb1 = gameObject.GetComponent<Button>().colors;
            cb1.selectedColor = buttonColour;
            gameObject.GetComponent<Button>().colors = cb1;

            dimensiontool.AddDimension(gameObject, linedrawscript.gameObject.tag);
            return;
        }

        Select(); 
    }

    /// <summary>
    /// The style is refreshed first, then selection is skipped in add, drawing or spline mode. A
    /// right button pressed in this same frame toggles the curve state instead of selecting and
    /// marks the save as dirty.
    /// </summary>
    public void Select(bool deselect_others = true, bool showEditor = true)
    {
        RefreshPointStyle();

        if (linedrawscript != null)
        {
            if ((linedrawscript.addMode == true || linedrawscript.active == true))
            {
                return;
            }
        }

        if (linedrawscript.splineMode == true)      // Disable curve controls when in spline mode.
        {
            return; 
        }

        // GetMouseButtonDown is true only in the frame the right button goes down, which is how a
        // right click on the button reaches this branch.
        if (Input.GetMouseButtonDown(1))
        {
            if (IsCurvePoint)
            {
                RemoveBezierCurve();
            }
            else
            {
                SetBezierCurve();
            }

            if (saveManager == null)
            {
                saveManager = FindFirstObjectByType<SaveManager>();
            }
            if (saveManager != null)
            {
                saveManager.hasUnsavedChanges = true;
            }
            return;
        }        

        linedrawscript.isSelected = false;
        isSelected = true;

        // By default SetAllPoints receives this point and buttons are switched off; with
        // deselect_others false only SetAllButtons(true) runs.
        if (deselect_others == true)
        {
            linedrawscript.SetAllButtons(false);
            linedrawscript.SetAllPoints(false, gameObject);
        }
        else
        {
            linedrawscript.SetAllButtons(true);
        }

        if (helperTextScript != null)
        {
            // The label names what the next right click will do, matching the branch above.
            string curveLabel = IsCurvePoint ? "Remove Curve" : "Create Curve";

            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new KeyValuePair<Sprite, string>(helperTextScript.DeleteKey, "Delete Point"),
                new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, curveLabel)
            });
        }

        // showEditor false lets callers select the point without sending it to the shape editor.
        if (showEditor == true)
        {
            shapeEditor.SendShape(gameObject);
        }        
    }

    /// <summary>
    /// Returns at once for a point that is not selected, so a canvas click only clears help text
    /// and controller state through the point that was selected.
    /// </summary>
    public void Deselect()
    {
        if (isSelected == false)
        {
            return;
        }

        if (helperTextScript != null && isSelected)
        {
            helperTextScript.ClearHelpTexts(true);
        }

        isSelected = false;

        if (linedrawscript != null)
        {
            linedrawscript.SetAllButtons(false);
            linedrawscript.SetAllPoints(false, null);
        }        
    }

    private void OnDestroy()
    {
        // A removed point, or the line shape it belongs to, takes its handler off the pen canvas.
        if (penCanvas != null)
            penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
    }

    /// <summary>
    /// In drawing mode this shows the connect hint and resets the cursor. With the dimension tool
    /// it snaps the second bracket to this point. Otherwise it claims panScript.InteractingObj,
    /// which Exit, Drop and DeletePoint release.
    /// </summary>
    public void Hover()     // When the mouse hovers over the point
    {
        if (linedrawscript != null && linedrawscript.active)
        {
            // The active flag is raised only around AddHelpText and lowered straight after, the
            // same pattern Exit uses.
            helperTextScript.active=true;
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Connect Line")                
            });
            helperTextScript.active=false;
            cursor.Default();                                          // Disable other features when its in line drawing mode.
            return;
        }

        if (dimensiontool.isDimensionTool == true)
        {
            dimensiontool.SnapSecondBracket(this.transform.position);
            return;
        }
        
        panScript.InteractingObj = gameObject;

         if (helperTextScript != null && isSelected == false)
         {
             string curveLabel="";
             if (IsCurvePoint == true)
             {
                 curveLabel = "Remove Curve";
             }
             else
             {
                 curveLabel = "Create Curve";
             }

             helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
             {
                 new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Select Point / [Hold] Move"),
                 new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, curveLabel)
             });
         }
    }

    public void Exit() //when exits point
    {

        // Mirrors Hover: clears the bracket snap, or restores the add cursor and drawing hints, or
        // releases InteractingObj unless a drag is in progress.
        if (dimensiontool.isDimensionTool == true)
        {
            dimensiontool.ClearSecondBracketSnap();
            return;
        }

        if (linedrawscript != null && linedrawscript.active) //show help texts while drawing a new line
        {
            cursor.SetGridCursor(CursorManager.Mode.Add, 100f, true, true, CursorManager.FollowMode.Snapped);

            if (helperTextScript != null)
            {
                helperTextScript.active = true; //Set helper text to active otherwise creating new points will not save the unfinished line
                if (helperTextScript != null)
                {
                    helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
                    {
                        new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Place Point"),
                        new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, "Finish Loop"),
                        new KeyValuePair<Sprite, string>(helperTextScript.EnterKey, "Finish Line"),
                    });
                }
                helperTextScript.active = false;
            }
            return;
        }

        if (panScript.InteractingObj == gameObject && isdragging == false) 
        {
            panScript.InteractingObj = null;
        }

        if (helperTextScript != null && isSelected == false)
        {
            helperTextScript.ClearHelpTexts(true);
        }
    }

    public void Drag()
    {
        if (linedrawscript != null && linedrawscript.active) //dont allow dragging while drawing lines
            return;
        panScript.InteractingObj = gameObject;
        // Local position is stored so Drop can tell whether the point actually moved.
        prevPos = transform.localPosition;

        if (linedrawscript != null)
        {
            linedrawscript.SetLineSegments(false);                              // Disable raycast for other line shapes.

            linedrawscript.SetAllPoints(true, null);
            // The shape is saved before any movement so the state prior to the drag is kept on the
            // controller.
            linedrawscript.prevLineShapeData = linedrawscript.SaveLineShapeData();
        }

        cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
        shapeEditor?.HideShapeEditor();                                         // Hide shape editor when dragging a shape.

        isdragging = true;
        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }
    }

    public void Drop()
    {
        // InteractingObj is released even for a plain click; the early return then means nothing
        // is recorded unless Drag ran first.
        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        if (isdragging == false)
        {
            return;
        }

        isdragging = false;
        cursor.Default();

        // Dragging away and back to the same snapped cell leaves the local position unchanged, so
        // no edit is recorded.
        if (linedrawscript != null && transform.localPosition != prevPos)
        {
            linedrawscript.RecordEditAction("[LineShape] Move Point");                      // Record edit action after the point has been moved.
            prevPos = transform.localPosition;
        }

        lineRenderer.positionCount = 0;

    }

    public void RefreshPointStyle()
    {
        // Spline mode takes precedence over the curve flag, which takes precedence over the
        // default look.
        if (linedrawscript != null && linedrawscript.splineMode == true) {
            SetSplinePointStyle();
        }
        else if (IsCurvePoint)
        {
            SetCurvePointStyle();
        }
        else

        {
            SetDefaultStyle();
        }
    }


   
   
     /// <summary>
     /// The parent controller is fetched here rather than using the cached field. With three or
     /// more points this point is removed, the renderer's position count shrinks to match, an edit
     /// is recorded and the object destroyed. With two or fewer, for example deleting from a
     /// two-point line, the whole case is handed to handleDelete.
     /// </summary>
     public void DeletePoint()
    {

        if (panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        if (saveManager == null)
        {
            saveManager = FindFirstObjectByType<SaveManager>();
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        LineDrawController lineDrawController = GetComponentInParent<LineDrawController>();

        if (lineDrawController != null)
        {
            // The shape is saved before anything changes, in both branches.
            lineDrawController.prevLineShapeData = lineDrawController.SaveLineShapeData();
            if (lineDrawController.Points.Count > 2)
            {
                lineDrawController.Points.Remove(gameObject);
                lineDrawController.lr.positionCount = lineDrawController.Points.Count;
                lineDrawController.RecordEditAction("[LineShape] Delete Point");
                Destroy(gameObject);

            }
            else
            {
              
                lineDrawController.handleDelete();

            }
        }
        // Runs in both branches and also when no controller is found.
        shapeEditor.HideShapeEditor();
    }
    
    
    /// <summary>
    /// Clears the curve flag and look, repositions buttons at the end of the frame, and switches
    /// the right-click hint to creating a curve.
    /// </summary>
    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
        SetDefaultStyle();
        StartCoroutine(updateButtonsWait());
        helperTextScript.ClearHelpTexts(true);
        helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
        {
            new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, "Create Curve")
        });
    }

    /// <summary>
    /// Only sets the flag if setBezierCheck passes; the style is applied only when a controller
    /// exists, and a failed check shows a prompt instead.
    /// </summary>
    public void SetBezierCurve()
    {
        // make curve smooth on first and last joint
        if (setBezierCheck())
        {
            IsCurvePoint = true;

            if (linedrawscript != null)
            {
                if (linedrawscript.splineMode)
                {
                    SetSplinePointStyle();
                }
                else
                {
                    SetCurvePointStyle();
                }
            }

            StartCoroutine(updateButtonsWait());
            helperTextScript.ClearHelpTexts(true);
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, "Remove Curve")
            });
        }
        else
        {
            messagePromptScript.SendPrompt("Unable to create a curve for this point...", true, true);
        }
    }

    /// <summary>
    /// Open lines and loops with three or fewer points always pass. In larger loops, the first two
    /// points cannot both be curves, nor can the last two. For example, in a five-point loop, point
    /// 1 is refused if point 0 is a curve and point 3 is refused if point 4 is. The last/first pair
    /// is not compared.
    /// </summary>
    public bool setBezierCheck()
    {
        bool defaultCheck = false;

        if (linedrawscript == null)
        {
            return defaultCheck;
        }

        if (linedrawscript.islooped && linedrawscript.Points.Count > 3)
        {
            // IndexOf gives -1 if this point is not in the list, in which case no branch matches
            // and the check passes.
            int thisPointIndex = linedrawscript.Points.IndexOf(gameObject);
            int lastIndex = linedrawscript.Points.Count - 1;

            bool firstPointIsCurve = linedrawscript.Points[0].GetComponent<LinePointScript>().IsCurvePoint;
            bool lastPointIsCurve = linedrawscript.Points[lastIndex].GetComponent<LinePointScript>().IsCurvePoint;

            // prevents the two adjacent points to the first point to be a curve point
            if (thisPointIndex == 0 && linedrawscript.Points[1].GetComponent<LinePointScript>().IsCurvePoint)
            {
                return false;
            }
            else if (thisPointIndex == 1 && firstPointIsCurve)
            {
                return false;
            }

            // prevents the two adjacent points to the last point to be a curve point
            if (thisPointIndex == lastIndex && linedrawscript.Points[lastIndex - 1].GetComponent<LinePointScript>().IsCurvePoint)
            {
                return false;
            }
            else if (thisPointIndex == lastIndex - 1 && lastPointIsCurve)
            {
                return false;
            }
            defaultCheck = true;
        }
        else
        {
            defaultCheck = true;
        }

        return defaultCheck;
    }

    IEnumerator updateButtonsWait()
    {
        //wait 1 frame for the point to disappear then update button positions, fixes the issue where points did not delete immediately
        yield return new WaitForEndOfFrame();
        // Runs after the frame has finished rendering.
        linedrawscript.UpdateButtonsToLineRenderer(false);
    }

    public void SetCurvePointStyle()
    {
        bttn.colors = CurvePointColours;
        transform.GetComponent<Image>().sprite = curvePoint;
    }

    public void SetSplinePointStyle()
    {
        // Because of this, refreshing a point in spline mode leaves IsCurvePoint true, and it
        // stays true after spline mode ends unless RemoveBezierCurve clears it.
        IsCurvePoint = true;                             // Force IsCurvePoint to be true to make sure line 6-dof movement works properly.

        bttn.colors = splinePointColours;
        transform.GetComponent<Image>().sprite = splinePoint;
    }

    public void SetDefaultStyle()
    {
        bttn.colors = normalPointColours;
        transform.GetComponent<Image>().sprite = Default;
    }
}
