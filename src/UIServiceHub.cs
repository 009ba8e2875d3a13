/*
 * Keeps scene-wide references to the UI scripts, plus a swappable set of canvas-bound tools,
 * utilities and managers taken from a WorkspaceContext. BindCanvasScripts copies the context's
 * fields into the hub, raises OnReady and then hands the hub to GlobalRefs.Initialise.
 * ClearCanvasScripts nulls that same canvas set. HasContext reports whether any member of that set
 * is still live. Since the hub copies references rather than looking them up later, binding has to
 * happen after the canvas prefab exists.
 */
using UnityEngine;
using System;

public class UIServiceHub : MonoBehaviour
{
    // --- Event to notify warmup logic that hub is ready ---
    public event Action<UIServiceHub> OnReady;

    /// <summary>
    /// Fields under this header and their neighbours up to Tools are set in the Inspector; neither
    /// binding nor clearing touches them.
    /// </summary>
    [Header("Local Scripts")]
    public Toolbar tb;
    public OverlayManager overlayManager;
    public InterfaceManager interfaceManager;
    public MessagePromptScript prompt;
    public LayerScript layerscript;
    public SelectionManager selectionManager;
    public GeoMapController mapManager;
    public RecentDrawingScript recentDrawingManager;
    public GlobalTextSettings globalTextEditor;
    public TextEditor textEditor;
    public ShapeEditorScript ShapeEditor;
    public PDFExporter PDFExporterScript;
    public AutoSaveManager autoSaveManager;
    public TitleBlockScript titleBlockScript;
    public LegendScript legendScript;
    public SaveCheckScript saveCheckScript;
    public ExportModeManager exportManager;
    public GeoMapController geoMapController;
    public HelperTextScript helpText;
    public StyleEditor styleEditor;
    public MenuManager menuManager;
    public DrainsToolbar drainToolbar;
    public QuickPromptScript quickPromptScript;
    public LinePropertiesManager linePropertiesManager;
    public ChamberPropertiesManager chamberPropertiesManager;
    public PlotManager plotManager;
    public LineTypeScript lineTypeScript;
    public GridSettings gridController;
    public TabsHandler tabsHandler;
    public ChamberStyleManager chamberStyleManager;
    public ZoomSlider zoomSlider;
    public PreviewWindowManager previewWindowManager;
    public UpdateManager updateManager;
    public UndoRedoButtonScript undoRedoButtonScript;
    public MenuScript menuScript;
    public SortingManager sortingManager;
    public DrainageLibraryManager drainageLibraryManager;

    [Header("Tools")]
    public DrainageTool drainageTool;
    public DrainagePreviewHandler drainagePreviewHandler;
    public ShapeTool shapeTool;
    public PlotTool plotTool;
    public DimensionTool dimTool;
    public AssetTool assetTool;
    public RoadTool roadTool;
    public InsertImageTool insertImageTool;

    [Header("Utilities")]
    public PanScript panScript;
    public GridManager gridManager;
    public PenCanvas penCanvas;
    public CursorManager cursor;
    public RawImageInput rawImageHandler;
    public GoogleMapsScript googleMapScript;

    [Header("Managers")]
    public SaveManager saveManager;
    public ActionManager actionManager;
    public DrawingManager drawingManager;
    public ObjectSelectManager objectSelectManager;
    public ChambersManager chambersManager;

    /// <summary>
    /// Clears all canvas-bound script references.
    /// Local scripts (menus, managers, prefab references) are unaffected.
    /// </summary>
    public void ClearCanvasScripts()
    {
        // These are the same nineteen fields that BindCanvasScripts assigns and HasContext tests,
        // so after this call HasContext returns false.
        drainageTool = null;
        shapeTool = null;
        plotTool = null;
        dimTool = null;   
        assetTool = null;
        panScript = null;
        gridManager = null;
        penCanvas = null;
        saveManager = null;
        actionManager = null;
        drawingManager = null;
        objectSelectManager = null;
        cursor = null;
        roadTool = null;
        rawImageHandler = null;
        googleMapScript = null;
        drainagePreviewHandler = null;
        chambersManager = null;
        insertImageTool = null;
    }

    /// <summary>
    /// Call this AFTER the canvas prefab has been instantiated and bound to a WorkspaceContext.
    /// Reassigns only the canvas-related references on the hub.
    /// Also fires OnReady so warmup logic can proceed.
    /// </summary>
    public void BindCanvasScripts(WorkspaceContext ctx)
    {
        // Unity's bool conversion treats a destroyed context as false as well, so both null and
        // destroyed contexts are rejected; on this path no field changes and OnReady does not
        // fire.
        if (!ctx)
        {
            Debug.LogError("[UIServiceHub] Bind failed: WorkspaceContext is null.");
            return;
        }

        // Tools
        drainageTool = ctx.drainageTool;
        // Several context fields use shorter names (drainPreviewHandler, shape, pan, grid, pen,
        // save) than the hub fields they fill, so match them by type when adding a new one.
        drainagePreviewHandler = ctx.drainPreviewHandler;
        shapeTool = ctx.shape;
        plotTool = ctx.plotTool;
        dimTool = ctx.dimTool;
        assetTool = ctx.assetTool;

        roadTool = ctx.roadTool;
        // Utilities
        panScript = ctx.pan;
        gridManager = ctx.grid;
        penCanvas = ctx.pen;
        cursor = ctx.cursor;
        // Each value is copied as it stands, so an empty slot on the context leaves the matching
        // hub field null.
        rawImageHandler = ctx.rawImageHandler;
        googleMapScript = ctx.googleMapScript;
        // Managers
        saveManager = ctx.save;
        actionManager = ctx.actionManager;
        drawingManager = ctx.drawingManager;
        objectSelectManager = ctx.objectSelectManager;

        chambersManager = ctx.chambersManager;

        insertImageTool = ctx.insertImageTool;
        
        // Notify all waiters
        OnReady?.Invoke(this);
        // OnReady subscribers run before this line, so they see the freshly bound fields before
        // GlobalRefs is initialised with the hub.
        GlobalRefs.Initialise(this);
    }

    /// <summary>
    /// Optional: tells you if the hub is currently connected to a canvas.
    /// </summary>
    public bool HasContext =>
        drainageTool || shapeTool || plotTool || dimTool || assetTool || insertImageTool ||
        panScript || gridManager || penCanvas ||
        saveManager || actionManager || drawingManager || objectSelectManager ||
        cursor || roadTool ||
        rawImageHandler || googleMapScript || drainagePreviewHandler ||
        chambersManager;
}
