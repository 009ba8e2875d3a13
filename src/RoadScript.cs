/*
 * Makes a placed road an interactive object on the drawing that can be selected, moved, restyled
 * and deleted, and records its changes for undo. Pointer input arrives from outside through
 * Select, Hover, HoverExit, Drag and NoDrag. The UIServiceHub found at startup gives access to the
 * selection mode, tools, cursor, help text and pan state that gate each of these. Drag stores a
 * JSON snapshot in prevRoadState, Update moves the road with the cursor while Dragging is set, and
 * NoDrag compares a fresh snapshot against the stored one to record an Edit action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SaveBuildManagerNamespace;
using System.Linq;


public class RoadScript : MonoBehaviour
{
    public enum RoadStyle
    {
        Tarmac,
        Default,
        Brick
    }

    /// <summary>
    /// One generator shared by all instances and used only by GenerateRandomCode.
    /// </summary>
    private static readonly System.Random rng = new();

    [Header("")]
    public string code;
    public RoadStyle style;
    /// <summary>
    /// The pivot NoDrag restores after a drag; Drag sets the same centre value while dragging.
    /// </summary>
    private Vector2 OriginalPivot = new Vector2(0.5f, 0.5f);
    UIServiceHub app;
    [Header("")]
    public GameObject ScalePoints;
    public GameObject Outline;
    public Button button;
    [Header("ScalePoints")]
    public RectTransform Right;
    public RectTransform Left;
    [Header("")]
    public Transform SnapPoint;
    /// <summary>
    /// Set by Select and cleared by Deselect; Update acts on the Delete key only while this is
    /// true, and Deselect does nothing while it is false.
    /// </summary>
    public bool selected;
    /// <summary>
    /// True from Drag until NoDrag; while it is set, Update moves the road with the cursor.
    /// </summary>
    public bool Dragging;
    [Header("")]
    public bool PlotDrawMode;
    [Header("")]
    public List<GameObject> RoadGraphics;
    public GameObject MovePrompt;
    [Header("")]
    public bool isRotating;
    public bool isEnclosed;
    [Header("")]
    public bool isSnapped;
    public List<SnapPointScript> SnapPoints;

    [Header("Enclosure")]
    public Transform enclosureParent;

    [SerializeField]
    public bool suppressClick = false;

    /// <summary>
    /// Cursor position from the previous frame of a drag, so each Update applies only the change
    /// since then.
    /// </summary>
    private Vector3 DragPoint;
    RectTransform recttransform;
    RotationScript rotateScript;

    [SerializeField]
    public string prevRoadState;

    private void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>
    /// Keeps a code that is already set; otherwise it generates one such as "Road-" followed by 15
    /// random letters or digits.
    /// </summary>
    public void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        recttransform = gameObject.GetComponent<RectTransform>();
        rotateScript = GetComponent<RotationScript>();
        // Disable the control markers first
        if (ScalePoints != null)
        {
            ScalePoints.SetActive(false);
        }

        // GENERATE CODE

        if (string.IsNullOrEmpty(code))
        {
            code = GenerateRandomCode("Road");
        }



        // Hidden until Select shows it.
        MovePrompt.SetActive(false);
        getRoadStyle();
    }

    /// <summary>
    /// Starts a drag when the road is in select mode and no road is being placed, or whenever
    /// app.tb's EditPrompt is active. It acts only while the left button is held and shape draw
    /// mode is off. The state is captured before any movement so NoDrag can record the whole move
    /// as one undoable edit.
    /// </summary>
    public void Drag()
    {
        if (app.selectionManager.currentMode == SelectionManager.Mode.Select && !app.roadTool.isPlacingRoad || app.tb.EditPrompt.gameObject.activeSelf)
        {
            app.roadTool.RoadObj = this.gameObject;
            if (Input.GetMouseButton(0) && !app.shapeTool.DrawMode)
            {
                // SAVE PREVIOUS STATE       
                prevRoadState = saveRoadData();

                app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
                app.ShapeEditor.HideShapeEditor();
                app.panScript.InteractingObj = gameObject;
                app.panScript.isObjectDragging = true;
                Dragging = true;
                DragPoint = app.cursor.worldCursor.transform.localPosition;
                // Centre pivot for the drag; NoDrag restores OriginalPivot afterwards.
                gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
                // Rotation handles are off during a drag; Select turns them back on.
                rotateScript.DisableRotate();

                app.helpText.ClearHelpTexts(true);

                // ensure saveManager is set
                if (app.saveManager == null)
                {
                    app.saveManager = GameObject.FindFirstObjectByType<SaveManager>();
                }
                if (app.saveManager != null)
                {
                    app.saveManager.hasUnsavedChanges = true;
                }
            }
        }

    }

    /// <summary>
    /// Ends a drag. It releases the pan state, unsnaps a snapped road, and restores the cursor and
    /// pivot. It then records a "[Road] Move" edit, which recordRoadEditAction skips if the JSON
    /// matches Drag's snapshot.
    /// </summary>
    public void NoDrag()
    {
        if (app.panScript.InteractingObj == this.gameObject)
        {
            app.panScript.InteractingObj = null;
        }
        if (app.panScript.isObjectDragging) { app.panScript.isObjectDragging = false; }
        if (isSnapped)
        {
            app.roadTool.UnSnapRoad(false);
            isSnapped = false;

        }

        Dragging = false;
        app.cursor.Default();
        recttransform.pivot = OriginalPivot;
        app.roadTool.RoadObj = null;

        recordRoadEditAction("[Road] Move");
    }



    /// <summary>
    /// After a suppressed click it returns without selecting. Otherwise it selects only in select
    /// mode, with no shape drawing, drain placement, road placement or edit prompt active. It makes
    /// this road the selection target and has the menu manager deselect other objects. It shows the
    /// outline, scale points, move prompt and rotation handles, and opens the style editor.
    /// </summary>
    public void Select()
    {
        if (suppressClick)
        {
            suppressClick = false;
            return;
        }

        // Only allow selection when in Edit mode
        if (app.selectionManager != null && app.selectionManager.currentMode == SelectionManager.Mode.Select &&
            !app.shapeTool.DrawMode && app.drainageTool.placementType == DrainPlan.PlacementType.None
            && !app.roadTool.isPlacingRoad && !app.tb.EditPrompt.gameObject.activeSelf)
        {

            app.interfaceManager.ExitMenu(false);

            // Enable the control markers
            if (ScalePoints != null)
            {
                ScalePoints.SetActive(true);
            }

            app.objectSelectManager.SetTarget(gameObject);
            selected = true;
            app.cursor.Default();
            app.panScript.InteractingObj = gameObject;

            if (app.menuManager != null)
            {
                app.menuManager.DeselectObjectsExcept(gameObject);
            }

            Outline.gameObject.SetActive(true);
            if (app.helpText != null) app.helpText.AddHelpText(new[]
            {
                new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "Delete Road"),
                new KeyValuePair<Sprite, string>(app.helpText.Duplicate, "Duplicate Road")
            });
            rotateScript.EnableRotate();
            MovePrompt.gameObject.SetActive(true);
            EditRoadStyle();
        }
    }

    /// <summary>
    /// Does nothing unless selected, so repeated calls from RoadSpriteClickHandler and OnDestroy
    /// have no further effect. The pan state's interacting object is cleared only if it still
    /// refers to this road.
    /// </summary>
    public void Deselect()
    {
        if (selected)
        {
            if (app.panScript != null && app.panScript.InteractingObj == this.gameObject)
            {
                app.panScript.InteractingObj = null;
            }
            if (ScalePoints != null) { ScalePoints.SetActive(false); }

            selected = false;
            Outline.gameObject.SetActive(false);
            if (app.helpText != null) app.helpText.ClearHelpTexts(true);
            rotateScript.DisableRotate();
            MovePrompt.gameObject.SetActive(false);

        }
    }

    /// <summary>
    /// Adds the Select / Move hint only for an unselected road in select mode, outside road
    /// placement and the edit prompt.
    /// </summary>
    public void Hover()
    {
        if (app.selectionManager != null && !app.roadTool.isPlacingRoad && !app.tb.EditPrompt.gameObject.activeSelf && app.selectionManager.currentMode == SelectionManager.Mode.Select && app.helpText != null && !selected && !app.roadTool.isPlacingRoad)
        {
            // Show appropriate help text for sprite-based road
            app.helpText.AddHelpText(new[]
            {
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select / Move")
            });
        }
    }

    public void HoverExit()
    {
        // While the pen canvas is hovered, its own help texts replace the road's instead of
        // everything being cleared.
        if (app.helpText != null && !selected && !app.roadTool.isPlacingRoad)
        {
            //if pen canvas is hovering it will show chamber draw mode, else will clear help texts
            if (!app.penCanvas.ishovering)
            {
                app.helpText.ClearHelpTexts(true);
            }
            else
                app.penCanvas.SetHelpTexts();
        }
    }

    public void EditRoadStyle()
    {
        app.styleEditor.InitiateRoadStyles(gameObject);
    }

    public void Update()
    {
        if (ScalePoints != null && ScalePoints.gameObject.activeSelf)
        {
            // Scale handles grow with zoom: at CurrentZoom 200, zoom is 2 and each handle becomes
            // 5 by 5.
            float zoom = app.panScript.CurrentZoom / 100.0f;
            float pointsize = 2.5f;
            Right.sizeDelta = new Vector2(pointsize * zoom, pointsize * zoom);
            Left.sizeDelta = new Vector2(pointsize * zoom, pointsize * zoom);
        }

        if (Input.GetKeyDown(KeyCode.Delete) && selected)
        {
            DeleteRoad();
        }

        //drag while holding
        if (Dragging)
        {
            // Moves by the cursor's change since the last frame, then stores the new position; a
            // cursor going from (10,0) to (13,4) moves the road by (3,4).
            Vector3 movement = app.cursor.worldCursor.transform.localPosition - DragPoint;

            transform.localPosition += movement;
            DragPoint = app.cursor.worldCursor.transform.localPosition;
            // A Pan cursor is switched back to default while a drag is in progress.
            if (app.cursor != null && app.cursor.currentMode == CursorManager.Mode.Pan)
            {
                app.cursor.Default();
            }
        }


        if (!Dragging && !app.roadTool.isPlacingRoad && isSnapped)
        {
            // Distance uses only x and y; a cursor offset of (30,30) gives about 42.4, above 40,
            // so the road is unsnapped.
            float dist = ((Vector2)(app.cursor.worldCursor.transform.localPosition - transform.localPosition)).magnitude;
            if (dist > 40f) app.roadTool.UnSnapRoad(true);
        }
    }

    /// <summary>
    /// Closes the style editor and marks unsaved changes. It records the road's full JSON with its
    /// tag as a Delete action before destroying it, and OnDestroy then deselects it.
    /// </summary>
    public void DeleteRoad()
    {
        app.styleEditor.ExitStyleEditor();

        // Mark unsaved changes when road is deleted
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        // add action
        app.actionManager.AddAction("[Road] Delete", ActionManager.ActionType.Delete, saveRoadData(), tag);
        app.ShapeEditor.HideShapeEditor();
        Destroy(gameObject);
    }

    /// <summary>
    /// Style comes only from the object name's suffix: "_D" gives Default, "_B" gives Brick,
    /// anything else Tarmac, so "Road_B" becomes Brick.
    /// </summary>
    public void getRoadStyle()
    {
        style = RoadStyle.Tarmac;
        string name = gameObject.name;
        if (name.EndsWith("_D"))
        {
            style = RoadStyle.Default;
        }
        else if (name.EndsWith("_B"))
        {
            style = RoadStyle.Brick;
        }
    }

    public void SetEnclosed(bool flag)
    {
        //save prev state
        prevRoadState = saveRoadData();
        if (flag)
        {
            isEnclosed = true;
            enclosureParent.gameObject.SetActive(true);
        }
        else
        {
            isEnclosed = false;
            enclosureParent.gameObject.SetActive(false);
        }
        recordRoadEditAction(null);
    }

    /// <summary>
    /// Returns the road's JSON from SaveBuildManager, or null when the hub has no SaveManager.
    /// </summary>
    public string saveRoadData()
    {
        if (app.saveManager != null)
        {
            SaveBuildManager.Instance.SaveRoadToJson(this);
            return SaveBuildManager.Instance.SaveRoadToJson(this);
        }
        return null;
    }

    /// <summary>
    /// Takes a new snapshot and, only if it differs from prevRoadState, records an Edit action
    /// holding both, then makes the new snapshot the baseline. A custom label replaces the default,
    /// which for tag Road is "[Road] Style Change". Without a SaveManager it only logs a warning.
    /// </summary>
    public void recordRoadEditAction(string _customLabel = null)
    {
        if (app.saveManager != null)
        {
            // SAVE NEW STATE
            string temp_road_data = saveRoadData();
            string road_type = gameObject.tag;
            string label = string.Format("[{0}]", road_type) + " Style Change";
            if (!string.IsNullOrEmpty(_customLabel))
            {
                label = _customLabel;
            }

            // Record style action if there was a change
            if (temp_road_data != prevRoadState)
            {
                if (app.actionManager != null)
                {
                    ActionManager.EditPayload editPayload = new ActionManager.EditPayload
                    {
                        oldData = prevRoadState,
                        newData = temp_road_data
                    };
                    app.actionManager.AddAction(label, ActionManager.ActionType.Edit, JsonUtility.ToJson(editPayload), road_type);
                }
                prevRoadState = temp_road_data;
            }
        }
        else
        {
            Debug.LogWarning("Save Manager is Null!");
        }
    }

    /// <summary>
    /// Builds the prefix, a hyphen and length characters drawn from 62 letters and digits; prefix
    /// "Road" with the default length gives 20 characters, and length 0 gives "Road-".
    /// </summary>
    public string GenerateRandomCode(string prefix, int length = 15)
    {
        string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        System.Text.StringBuilder sb = new(length);

        for (int i = 0; i < length; i++)
        {
            sb.Append(chars[rng.Next(chars.Length)]);
        }

        return $"{prefix}-{sb.ToString()}";
    }

    /// <summary>
    /// Clears the selection UI and help text if the road is destroyed while selected.
    /// </summary>
    void OnDestroy()
    {
        Deselect();
    }

}
