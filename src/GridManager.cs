using UnityEngine;

/// <summary>
/// The drawing grid (square lines or dots on a mesh) and snapping of points to it.
/// </summary>
public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Texture offsets of the square and dot grid materials; GridSettings applies the one that
    /// goes with the material it sets.
    /// </summary>
    public static Vector2 Offset_SquareGrid => throw new System.NotImplementedException("#3");
    public static Vector2 Offset_DotGrid => throw new System.NotImplementedException("#3");

    [Header("Grid")]
    public MeshRenderer mshrenderer;
    public GameObject GridLines;
    /// <summary>
    /// Number of grid squares down the drawing (100 / cell size).
    /// </summary>
    public float SquaresY;
    /// <summary>
    /// World size of one grid square.
    /// </summary>
    public float SquareSize;

    [Header("State")]
    public bool GridState = true;
    public bool GridGuide = true;
    public bool isSqaure = true;
    public bool isDot;

    /// <summary>
    /// The last cursor position on the grid.
    /// </summary>
    public Vector3 cursorPos;

    private bool snapEnabled = true;

    public void SnapOn()
    {
        snapEnabled = true;
    }

    public void SnapOFF()
    {
        snapEnabled = false;
    }

    public Vector3 GetMouseWorldPos(bool show_round_coords, bool account_worldspacegroup)
    {
        throw new System.NotImplementedException("#3");
    }

    public Vector3 SnapToGrid(Vector3 position, bool account_worldspacegroup)
    {
        throw new System.NotImplementedException("#3");
    }

    public void SnapToSquareMode()
    {
        throw new System.NotImplementedException("#3");
    }

    public void DefaultSnapMode()
    {
        throw new System.NotImplementedException("#3");
    }

    public void ToggleGrid()
    {
        throw new System.NotImplementedException("#3");
    }

    public void ToggleGuide()
    {
        throw new System.NotImplementedException("#3");
    }

    public void SetGridSquares()
    {
        throw new System.NotImplementedException("#3");
    }

    public void UpdateGrid()
    {
        throw new System.NotImplementedException("#3");
    }

    public void AddGridPoints()
    {
        throw new System.NotImplementedException("#3");
    }

    public void ApplyTextureOffset(Vector2 offset)
    {
        throw new System.NotImplementedException("#3");
    }
}
