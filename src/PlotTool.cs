/*
 * Runs the mode for drawing a new plot: BeginPlotTool arms it, left-button releases over the
 * canvas add points at the snapped world cursor, right presses remove the last point, and Return
 * ends it. The plot object is instantiated by the first point, named from a running counter and
 * given a generated code and a sorting order. Service references arrive through UIServiceHub's
 * OnReady event, so Bind must run before the tool is used. On finish, a plot with two or fewer
 * points is destroyed and a larger one is recorded as a Create action holding its JSON.
 */
using System.Collections.Generic;
using UnityEngine;
public class PlotTool : MonoBehaviour
{
    private GridManager grid; private CursorManager cursor;
    private Toolbar toolbar;
    private InterfaceManager interfaceManager;
    private GameObject PlotBase;

    [Header("")]
    public bool PlotCreate = false;
    [Header("")]
    public Transform ParentPlots;
    public GameObject PointPrefab;
    public GameObject PlotPrefab;

    [Header("")]
    public LineGenerator currentline;
    public bool isPlotInteract = false;
    private HelperTextScript helperTextScript;
    private PanScript panscript;
    private PenCanvas pencanvas;
    private SortingManager sortingManager;

    /// <summary>
    /// Counter for plot names; it is never reset, so names keep counting across plots.
    /// </summary>
    private int index = 0;


    // expose a public flag so other scripts can know when plotting is active
    public bool isPlotToolActive = false;

    public bool PlotInteractOverride = false;

    private void Awake()
    {
        // If no hub is found, the service fields stay null unless Bind is called directly.
        var hub = FindFirstObjectByType<UIServiceHub>();
        if (hub != null)
            hub.OnReady += OnHubReady;
    }

    private void OnDestroy()
    {
        var hub = FindFirstObjectByType<UIServiceHub>();
        if (hub != null)
            hub.OnReady -= OnHubReady;
    }

    private void OnHubReady(UIServiceHub hub)
    {
        Bind(hub);
    }

    public void Bind(UIServiceHub app)
    {
        cursor = app.cursor;
        grid = app.gridManager;

        toolbar = app.tb;
        helperTextScript = app.helpText;
        panscript = app.panScript;
        pencanvas = app.penCanvas;

        sortingManager = app.sortingManager;
        interfaceManager = app.interfaceManager;
    }

    /// <summary>
    /// Starts drawing a new plot (the plot button on the toolbar). The plot object itself is made
    /// by the first click.
    /// </summary>
    public void BeginPlotTool()
    {
        // A second call while drawing is ignored, so the plot in progress is kept.
        if (PlotCreate)
        {
            return;
        }

        PlotCreate = true;
        isPlotToolActive = true;
        // Clearing this makes the next AddPoint create a fresh plot base.
        currentline = null;

        interfaceManager.EnterEditMode("Drawing Plot", false, false, false);
        helperTextScript.ClearHelpTexts(true);
        helperTextScript.AddHelpText(
            new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "[Add Point]"),
            new KeyValuePair<Sprite, string>(helperTextScript.RightMouseButton, "[Remove Point]"),
            new KeyValuePair<Sprite, string>(helperTextScript.EnterKey, "[Finish Plot]"));
        cursor.SetGridCursor(CursorManager.Mode.Add, 100f, true, true, CursorManager.FollowMode.Snapped);
    }

    public void CreatePlotBase()
    {
        index++;

        PlotBase = Instantiate(PlotPrefab, cursor.worldCursor.transform.localPosition, Quaternion.identity, ParentPlots.transform);
        // Instantiate treats the given position as world space, so the cursor's local position is
        // assigned again here as a local position.
        PlotBase.transform.localPosition = cursor.worldCursor.transform.localPosition;
        currentline = PlotBase.GetComponent<LineGenerator>();

        if (sortingManager != null)
        {
            currentline.sortingOrder = sortingManager.GetNextSortingOrder();
        }

        currentline.code = currentline.GenerateRandomCode("Plot", 12);

        PlotBase.gameObject.name = "Plot " + index.ToString("");
        // Drawn at 0.4 while in progress; EnterKeyDown switches the finished plot to 1.
        currentline.SetMaterial(0.4f);
    }

    public void AddPoint()
    {
        if (PlotCreate)
        {
            if (currentline == null)
            {
                CreatePlotBase();
                isPlotToolActive = true;
            }

            // Parenting to PlotBase is what lets PlotPointScript.Awake find its LineGenerator and
            // mesh handler.
            GameObject pointObj = Instantiate(PointPrefab, cursor.worldCursor.transform.position, Quaternion.identity, PlotBase.transform);
            Vector3 pointObjPos = pointObj.transform.localPosition;
            pointObj.gameObject.GetComponent<RectTransform>().sizeDelta = pointObj.gameObject.GetComponent<RectTransform>().sizeDelta;

            currentline.AddPoint(pointObj);
            // Z is flattened to 0 in the plot's local space after the LineGenerator has received
            // the point.
            pointObjPos.z = 0f;
            pointObj.transform.localPosition = pointObjPos;
        }
    }

    public void RemovePrevPoint()
    {
        if (currentline == null || currentline.Points == null)
        {
            return;
        }
        // The first point is never removed this way.
        if (currentline.Points.Count > 1)
        {
            GameObject pointObj = currentline.Points[currentline.Points.Count - 1].gameObject;

            currentline.Points.Remove(pointObj);
            currentline.LR.positionCount -= 1;
            Destroy(pointObj.gameObject);

            // With two or fewer points left, the mesh object is destroyed instead of rebuilt.
            if (currentline.Points.Count <= 2)
            {
                Destroy(currentline.meshObject.gameObject);
            }
            else
            {
                currentline.GenerateMesh();
            }
        }
    }

    public void CreateBend()
    {
        Debug.Log("Bend Point");
    }

    public void Update()
    {
        if (PlotCreate)
        {
            if (Input.GetMouseButtonDown(0))
            {
                helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, true);
            }

            // Points are added on release rather than press, and only while the canvas is hovered
            // and no pan is in progress, so a pan drag doesn't drop a point.
            if (Input.GetMouseButtonUp(0) && !panscript.isPanning && pencanvas.ishovering)
            {
                AddPoint();
            }
            if (Input.GetMouseButtonDown(1))
            {
                helperTextScript.HighlightPrompt(helperTextScript.RightMouseButton, true);
                RemovePrevPoint();
            }
        }


        if (Input.GetKeyDown(KeyCode.Return) && PlotCreate)
        {
            EnterKeyDown();
        }
    }

    // Centralized exit for Plot mode.
    public void EnterKeyDown()
    {
        // clear active flag
        isPlotToolActive = false;

        helperTextScript.HighlightPrompt(helperTextScript.EnterKey, true);
        interfaceManager.ExitEditMode();
        helperTextScript.ClearHelpTexts(true);

        cursor.Default();

        if (currentline != null)
        {
            currentline.active = false;
            currentline.ghostlinerenderer.positionCount = 0;
            currentline.SetInfil(Color.white, 1f);
            currentline.SetMaterial(1f);

            if(currentline.Points.Count > 0)
            {
                foreach (var p in currentline.Points)
                {
                    // Point handles are hidden once drawing ends; ShowAllPoints and the style
                    // methods turn them back on.
                    p.GetComponent<UnityEngine.UI.Image>().enabled = false;
                }
            }

            // Destroy is deferred, so currentline still looks valid just below this; the point
            // count keeps the create action from being recorded for a discarded plot.
            if (currentline.Points.Count <= 2)
            {
                // Two points or fewer can't form a plot, so it is discarded and, by the check
                // below, not recorded.
                Destroy(currentline.gameObject);
                Debug.Log("Destroyed Plot");
            }

            MeshClickHandler handle = currentline.gameObject.GetComponent<MeshClickHandler>();
            SaveManager saveManager = FindFirstObjectByType<SaveManager>();
            // Only a plot of three or more points is recorded as a Create action holding its JSON.
            if (currentline != null && currentline.Points.Count > 2 && handle != null && saveManager != null &&
                ActionManager.Instance != null && handle != null)
            {
                //Default Command for Create Plot  
                ActionManager.Instance.AddAction("[Plot] Create Plot", ActionManager.ActionType.Create, 
                SaveBuildManagerNamespace.SaveBuildManager.Instance.SavePlotToJson(currentline, handle), "Plot");
            }
        }

        // Resetting both lets the next BeginPlotTool start a new plot.
        PlotCreate = false;
        currentline = null;
    }
}
