using TMPro;
using UnityEngine;

/// <summary>
/// The main tool bar: picks the active drawing tool and holds the prompts shown over the canvas.
/// </summary>
public class Toolbar : MonoBehaviour
{
    /// <summary>
    /// Same member order as RoadToolSelector.RoadStyle, which is cast to this by number.
    /// </summary>
    public enum RoadStyle
    {
        Tarmac,     //0
        Default,   //1
        Brick    //2
    }

    [Header("Prompts")]
    public GameObject EditPrompt;
    public GameObject LinePropertiesToolTipPrompt;

    [Header("Coordinates")]
    public TextMeshProUGUI TextCoordinates;

    /// <summary>
    /// Asks for a PNG, JPEG or PDF file and puts it (a PDF's first page) under the drawing as its
    /// reference picture.
    /// </summary>
    public void AddReferenceImage()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.rawImageHandler == null)
        {
            return;
        }

        var extensions = new[] {
            new SFB.ExtensionFilter("Image or PDF Files", "png", "jpg", "jpeg", "pdf")
        };
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Add Reference Image", "", extensions, false);
        if (paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
        {
            return;
        }

        app.rawImageHandler.LoadReferenceImage(paths[0]);
    }

    /// <summary>
    /// True while a tool that draws the surroundings (plots, roads, dimensions, bushes and trees,
    /// pictures, shapes, line shapes, text boxes) is in use, so drainage objects ignore clicks.
    /// </summary>
    public bool isUsingEnvironmentTools()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app == null)
        {
            return false;
        }

        if (app.plotTool != null && (app.plotTool.isPlotToolActive || app.plotTool.PlotCreate)) return true;
        if (app.roadTool != null && app.roadTool.isPlacingRoad) return true;
        if (app.dimTool != null && app.dimTool.isDimensionTool) return true;
        if (app.assetTool != null && app.assetTool.isInCreateMode) return true;
        if (app.insertImageTool != null && app.insertImageTool.imageToolActive) return true;
        if (app.shapeTool != null && app.shapeTool.AllowDraw &&
            (app.shapeTool.SquareTool || app.shapeTool.CircleTool || app.shapeTool.LineTool || app.shapeTool.TextBox))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The road picker's choice: the road tool starts placing that piece in that surface.
    /// </summary>
    public void SetRoadStyle(RoadStyle style, string roadType)
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.roadTool == null)
        {
            return;
        }
        app.roadTool.SelectRoad(style, roadType);
    }

    /// <summary>
    /// The dimension button: the dimension tool takes the next two points or clicks, with every
    /// pickable point shown, the edit bar up and the dimension cursor.
    /// </summary>
    public void SelectDimensionTool()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.dimTool == null)
        {
            return;
        }

        app.menuManager?.DeselectAllObjects();
        app.dimTool.ResetDimensionToolState();
        app.dimTool.isDimensionTool = true;
        app.dimTool.ShowAllPoints();
        app.interfaceManager.EnterEditMode("Dimension Tool", false, false, false);
        app.cursor.Dimension(true);
    }
}
