using UnityEngine;

/// <summary>
/// Draws shapes, line shapes and text boxes on the drawing canvas. The Toolbar picks a tool
/// (SquareTool, CircleTool, LineTool or TextBox) and sets AllowDraw and DrawMode; the new objects
/// go under the parents below. The drawing itself (press, drag, release, points of a line shape)
/// is written by issue #6.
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
    /// Ends the current drawing: no tool is active any more and nothing is being drawn.
    /// </summary>
    public void EndDraw()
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
