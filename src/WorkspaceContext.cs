using UnityEngine;

//for each canvas prefab, put this on the root object
//helps us find the other scripts without a lot of reference assigning
public class WorkspaceContext : MonoBehaviour
{
    /// <summary>
    /// Every slot here is copied onto UIServiceHub by BindCanvasScripts, so adding one means adding
    /// the matching hub field, bind line, clear line and HasContext term.
    /// </summary>
    [Header("Tools")]
    public DrainageTool drainageTool;
    public ShapeTool shape;
    public PlotTool plotTool;
    public DimensionTool dimTool;
    public AssetTool assetTool;
    public RoadTool roadTool;
    public InsertImageTool insertImageTool;

    [Header("Utilties")]
    public PanScript pan;
    public GridManager grid;
    public PenCanvas pen;
    public CursorManager cursor;
    public DrainagePreviewHandler drainPreviewHandler;
    public RawImageInput rawImageHandler;
    public GoogleMapsScript googleMapScript;

    [Header("Managers")]
    public SaveManager save;
    public ActionManager actionManager;
    public DrawingManager drawingManager;
    public ObjectSelectManager objectSelectManager;
    public ChambersManager chambersManager;
}
