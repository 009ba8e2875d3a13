using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws shapes, line shapes and text boxes on the drawing canvas. The Toolbar picks a tool
/// (SquareTool, CircleTool, LineTool or TextBox) through BeginShapeTool, which sets AllowDraw; the
/// new objects go under the parents below. A square or circle is drawn from press to release, a
/// line shape gets a point on each click, and a text box is placed by one click.
/// </summary>
public class ShapeTool : MonoBehaviour
{
    [Header("Parents")]
    public Transform SquareParent;
    public Transform CircleParent;
    public Transform LineParent;
    public Transform TextParent;

    [Header("Prefabs")]
    public GameObject PointPrefab;

    [Header("Tools")]
    public bool SquareTool;
    public bool CircleTool;
    public bool LineTool;
    public bool TextBox;

    [Header("State")]
    public bool AllowDraw;
    public bool DrawMode;
    public bool ishovering;

    /// <summary>
    /// Shape anchor size, scaled with the grid count by GridSettings (0.04 × squares).
    /// </summary>
    public float AnchorFloat;

    /// <summary>
    /// The line shape being drawn, if any.
    /// </summary>
    [HideInInspector] public LineDrawController lineCurrentLine;

    /// <summary>
    /// A square or circle smaller than this on either side when the button is released is
    /// discarded, so a plain click on the canvas makes no shape.
    /// </summary>
    private const float minShapeSize = 1f;

    UIServiceHub app;
    GameObject currentShape;
    Vector3 drawStartLocal;
    int shapeIndex = 0;
    int lineIndex = 0;
    int textIndex = 0;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>
    /// The tool buttons of the toolbar: "Square", "Circle", "Line" or "Text" picks that tool and
    /// lets the next press on the canvas draw with it.
    /// </summary>
    public void BeginShapeTool(string tool)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        CancelCurrentDrawing();
        ClearTool();

        switch (tool)
        {
            case "Square": SquareTool = true; break;
            case "Circle": CircleTool = true; break;
            case "Line": LineTool = true; break;
            case "Text": TextBox = true; break;
            default:
                Debug.LogWarning("[ShapeTool] Unknown tool: " + tool);
                return;
        }
        AllowDraw = true;

        app.menuManager?.DeselectAllObjects();
        app.interfaceManager.EnterEditMode(tool == "Line" ? "Drawing Line" : tool == "Text" ? "Placing Text" : "Drawing Shape", false, false, false);
        app.cursor.SetGridCursor(CursorManager.Mode.Add, 100f, true, true, CursorManager.FollowMode.Snapped);

        if (app.helpText != null)
        {
            app.helpText.ClearHelpTexts(true);
            if (LineTool)
                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Place Point"),
                                         new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Finish Loop"),
                                         new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "Finish Line"));
            else if (TextBox)
                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Place Text"));
            else
                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Hold] Draw Shape"));
        }
    }

    void Update()
    {
        if (!AllowDraw) return;
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.cursor == null) return;

        if (SquareTool || CircleTool)
            HandleShapeDraw();
        else if (LineTool)
            HandleLineDraw();
        else if (TextBox)
            HandleTextBoxPlace();
    }

    // ------------------------------------------------------------------ squares and circles

    /// <summary>
    /// Press starts the shape at the snapped cursor, dragging spans it from there to the cursor,
    /// and release finishes it.
    /// </summary>
    void HandleShapeDraw()
    {
        if (currentShape == null && Input.GetMouseButtonDown(0) && app.penCanvas.ishovering)
        {
            GameObject prefab = SquareTool ? app.saveManager.SquarePrefab : app.saveManager.CirclePrefab;
            Transform parent = SquareTool ? SquareParent : CircleParent;
            if (prefab == null || parent == null) return;

            DrawMode = true;
            drawStartLocal = parent.InverseTransformPoint(app.cursor.worldCursor.transform.position);
            drawStartLocal.z = 0f;

            currentShape = Instantiate(prefab, parent);
            shapeIndex++;
            currentShape.name = (SquareTool ? "Square " : "Circle ") + shapeIndex;
            currentShape.transform.localPosition = drawStartLocal;
            currentShape.transform.localRotation = Quaternion.identity;
            currentShape.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            return;
        }

        if (currentShape == null) return;

        SpanShape();

        if (Input.GetMouseButtonUp(0))
        {
            FinishShape();
        }
    }

    void SpanShape()
    {
        Transform parent = currentShape.transform.parent;
        Vector3 current = parent.InverseTransformPoint(app.cursor.worldCursor.transform.position);
        current.z = 0f;

        // The shape's pivot is its centre, so it sits half way between the press and the cursor.
        Vector3 centre = (drawStartLocal + current) * 0.5f;
        Vector2 size = new Vector2(Mathf.Abs(current.x - drawStartLocal.x), Mathf.Abs(current.y - drawStartLocal.y));

        currentShape.transform.localPosition = centre;
        currentShape.GetComponent<RectTransform>().sizeDelta = size;
    }

    void FinishShape()
    {
        GameObject shape = currentShape;
        currentShape = null;

        Vector2 size = shape.GetComponent<RectTransform>().sizeDelta;
        if (size.x < minShapeSize || size.y < minShapeSize)
        {
            // Too small to be meant: the tool stays picked for another try.
            Destroy(shape);
            DrawMode = false;
            return;
        }

        ShapeScript shapeScript = shape.GetComponent<ShapeScript>();
        if (shapeScript != null)
        {
            if (app.sortingManager != null)
                shapeScript.ApplySorting(app.sortingManager.GetNextSortingOrder());

            if (string.IsNullOrEmpty(shapeScript.code))
                shapeScript.code = shapeScript.GenerateRandomCode(shape.tag, 15);

            string data = shapeScript.SaveShapeData();
            shapeScript.prevShapeData = data;
            if (ActionManager.Instance != null)
                ActionManager.Instance.AddAction("[Shape] Create", ActionManager.ActionType.Create, data, "Shape");
        }

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        EndDraw();
    }

    // ------------------------------------------------------------------ line shapes

    /// <summary>
    /// Each left click on the canvas adds a point; the first one makes the line. A right click is
    /// finished by the line itself (LineDrawController.LateUpdate), Return finishes it here.
    /// </summary>
    void HandleLineDraw()
    {
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            FinishLine();
            return;
        }

        // A point is added on release and only over the empty canvas, so a click on a point of
        // the line (which connects or closes it) adds none.
        if (Input.GetMouseButtonUp(0) && app.penCanvas.ishovering && !app.panScript.isPanning)
        {
            if (lineCurrentLine == null)
                CreateLineBase();
            if (lineCurrentLine == null) return;

            GameObject point = Instantiate(PointPrefab, app.cursor.worldCursor.transform.position, Quaternion.identity, lineCurrentLine.transform);
            lineCurrentLine.AddPoint(point);
        }
    }

    void CreateLineBase()
    {
        GameObject prefab = app.saveManager.LineBasePrefab;
        if (prefab == null || LineParent == null) return;

        DrawMode = true;
        GameObject line = Instantiate(prefab, LineParent);
        lineIndex++;
        line.name = "Line Shape " + lineIndex;
        line.transform.localPosition = Vector3.zero;
        line.transform.localRotation = Quaternion.identity;

        lineCurrentLine = line.GetComponent<LineDrawController>();
        lineCurrentLine.active = true;
        lineCurrentLine.code = lineCurrentLine.GenerateRandomCode("LineShape", 12);
        if (app.sortingManager != null)
            lineCurrentLine.sortingOrder = app.sortingManager.GetNextSortingOrder();
    }

    /// <summary>
    /// Return ends the line as it is (open). A line with fewer than two points is dropped.
    /// </summary>
    void FinishLine()
    {
        LineDrawController line = lineCurrentLine;
        if (line != null)
        {
            line.OnEditExit();
            if (line.Points.Count < 2)
            {
                Destroy(line.gameObject);
            }
            else if (ActionManager.Instance != null)
            {
                line.setupLineCreateAction();
            }
            if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        }
        EndDraw();
    }

    // ------------------------------------------------------------------ text boxes

    /// <summary>
    /// A click on the canvas places a text box at the snapped cursor with the global text
    /// defaults, ready for typing.
    /// </summary>
    void HandleTextBoxPlace()
    {
        if (!Input.GetMouseButtonUp(0) || !app.penCanvas.ishovering || app.panScript.isPanning) return;

        GameObject prefab = app.saveManager.TextBoxPrefab;
        if (prefab == null || TextParent == null) return;

        GameObject box = Instantiate(prefab, TextParent);
        textIndex++;
        box.name = "Text Box " + textIndex;
        box.transform.position = app.cursor.worldCursor.transform.position;
        Vector3 local = box.transform.localPosition;
        local.z = 0f;
        box.transform.localPosition = local;
        box.transform.localRotation = Quaternion.identity;

        TextBoxScript textBox = box.GetComponent<TextBoxScript>();
        if (textBox != null)
        {
            if (string.IsNullOrEmpty(textBox.code))
                textBox.code = textBox.GenerateRandomCode("TextBox", 15);
            textBox.ApplyGlobalTextDefaults(app.globalTextEditor);
            textBox.previousText = textBox.TextBoxField.text;

            string data = textBox.saveTextBoxData();
            textBox.prevStateData = data;
            if (ActionManager.Instance != null)
                ActionManager.Instance.AddAction("[TextBox] Create", ActionManager.ActionType.Create, data, "TextBox");
        }

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        EndDraw();

        // Focused after the tool has ended, so the box takes the typing straight away.
        if (textBox != null)
        {
            textBox.TextBoxField.ActivateInputField();
        }
    }

    // ------------------------------------------------------------------ common

    /// <summary>
    /// Ends the tool (a shape placed, a line shape finished): the cursor, the edit bar, the help
    /// texts and the select tool come back.
    /// </summary>
    public void EndDraw()
    {
        ClearTool();
        app.cursor.Default();
        app.interfaceManager.ExitEditMode();
        if (app.helpText != null) app.helpText.ClearHelpTexts(true);
        app.selectionManager?.SelectTool(true);
    }

    /// <summary>
    /// Drops a square or circle that is still being spanned when another tool is picked.
    /// </summary>
    void CancelCurrentDrawing()
    {
        if (currentShape != null)
        {
            Destroy(currentShape);
            currentShape = null;
        }
        if (lineCurrentLine != null)
        {
            FinishLine();
        }
    }

    /// <summary>
    /// No tool is active any more and nothing is being drawn.
    /// </summary>
    void ClearTool()
    {
        SquareTool = false;
        CircleTool = false;
        LineTool = false;
        TextBox = false;
        AllowDraw = false;
        DrawMode = false;
        lineCurrentLine = null;
    }
}
