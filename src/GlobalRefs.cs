using UnityEngine;

/// <summary>
/// GlobalRefs gives any script easy access to commonly-needed managers without having to search for them manually.
/// Instead of repeatedly doing things like FindFirstObjectByType<CursorManager>() or checking whether a manager exists in the scene, you now have a shared global location that stores these references in one place.
/// </summary>
public static class GlobalRefs
{
    /// <summary>
    /// These fields are null until Initialise runs, and IsReady tells callers when it has. Being
    /// static, they outlive scene loads until reassigned.
    /// </summary>
    public static UIServiceHub App;
    public static CursorManager Cursor;
    public static TextEditor TextEditor;
    public static DrainageTool DrainageTool;
    public static PanScript PanScript;
    public static PenCanvas PenCanvas;
    public static ChamberPropertiesManager ChamberPropertiesManager;
    public static HelperTextScript HelperTextScript;
    public static PlotTool PlotTool;
    public static SelectionManager SelectionManager;
    public static ChamberStyleManager ChamberStyleManager;
    public static RoadTool RoadTool;
    public static ActionManager ActionManager;
    public static SortingManager SortingManager;
    public static InterfaceManager InterfaceManager;
    public static bool IsReady { get; private set; }

    public static void Initialise(UIServiceHub app)
    {
        App = app;
        Cursor = app.cursor;
        TextEditor = app.textEditor;
        DrainageTool = app.drainageTool;
        PanScript = app.panScript;
        PenCanvas = app.penCanvas;
        ChamberPropertiesManager = app.chamberPropertiesManager;
        HelperTextScript = app.helpText;
        PlotTool = app.plotTool;
        SelectionManager = app.selectionManager;
        ChamberStyleManager = app.chamberStyleManager;
        // The hub has no RoadTool field, so it is found by a scene search, and only when
        // drainageTool is set. Otherwise it stays null.
        RoadTool = app.drainageTool != null ? FindFromApp<RoadTool>() : null;
        ActionManager = app.actionManager;
        SortingManager = app.sortingManager;
        InterfaceManager = app.interfaceManager;
        // This is set last, after every reference is assigned. Nothing here ever sets it back to
        // false.
        IsReady = true;
    }

    private static T FindFromApp<T>() where T : UnityEngine.Object
    {
        // This returns the first active object of type T in loaded scenes, or null if there is
        // none.
        return Object.FindFirstObjectByType<T>();
    }
}
