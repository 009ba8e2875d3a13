using UnityEngine;

/// <summary>
/// The drawing grid (square lines or dots on a mesh) and snapping of points to it.
/// </summary>
public class GridManager : MonoBehaviour
{
    /// <summary>
    /// Texture offsets of the square and dot grid materials; GridSettings applies the one that
    /// goes with the material it sets. The dot texture is drawn at its tile centre, so it is moved
    /// half a tile to put the dots on the square grid's corners.
    /// </summary>
    public static Vector2 Offset_SquareGrid => Vector2.zero;
    public static Vector2 Offset_DotGrid => new Vector2(0.5f, 0.5f);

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
    /// <summary>
    /// World height the grid covers (100 m at 100 units a metre), and its width.
    /// </summary>
    public float GridHeight = 10000f;
    public float GridWidth = 10000f;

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
    /// <summary>
    /// Square mode steps in whole squares; the default mode also stops halfway along them.
    /// </summary>
    private bool squareMode;
    private Transform worldSpaceGroup;

    void Awake()
    {
        WorkspaceContext ctx = GetComponentInParent<WorkspaceContext>();
        if (ctx != null && ctx.pan != null)
        {
            worldSpaceGroup = ctx.pan.transform;
        }
        if (SquaresY <= 0f)
        {
            SquaresY = 200f;
        }
        SetGridSquares();
    }

    public void SnapOn()
    {
        snapEnabled = true;
    }

    public void SnapOFF()
    {
        snapEnabled = false;
    }

    /// <summary>
    /// The mouse on the drawing plane (z 0). unsnapped gives the raw position; otherwise
    /// it is snapped to the grid while snapping is on. The result is kept in cursorPos.
    /// </summary>
    public Vector3 GetMouseWorldPos(bool unsnapped, bool account_worldspacegroup)
    {
        Camera cam = Camera.main;
        Vector3 mouse = Input.mousePosition;
        Vector3 world = cam != null ? cam.ScreenToWorldPoint(new Vector3(mouse.x, mouse.y, 0f)) : mouse;
        world.z = 0f;

        if (!unsnapped && snapEnabled)
        {
            world = SnapToGrid(world, account_worldspacegroup);
        }

        cursorPos = world;
        return world;
    }

    /// <summary>
    /// The nearest grid point. With account_worldspacegroup the grid moves with the panned plan,
    /// so the point is snapped in the plan's own coordinates.
    /// </summary>
    public Vector3 SnapToGrid(Vector3 position, bool account_worldspacegroup)
    {
        float step = SnapStep();
        if (step <= 0f)
        {
            return position;
        }

        Vector3 origin = account_worldspacegroup && worldSpaceGroup != null ? worldSpaceGroup.position : Vector3.zero;
        Vector3 local = position - origin;
        local.x = Mathf.Round(local.x / step) * step;
        local.y = Mathf.Round(local.y / step) * step;
        Vector3 snapped = origin + local;
        snapped.z = position.z;
        return snapped;
    }

    float SnapStep()
    {
        return squareMode ? SquareSize : SquareSize * 0.5f;
    }

    public void SnapToSquareMode()
    {
        squareMode = true;
    }

    public void DefaultSnapMode()
    {
        squareMode = false;
    }

    /// <summary>
    /// Shows or hides the grid after GridState changed; the guide lines come back with a square grid.
    /// </summary>
    public void ToggleGrid()
    {
        if (mshrenderer != null)
        {
            mshrenderer.enabled = GridState;
        }
        if (GridLines != null)
        {
            GridLines.SetActive(GridState && isSqaure);
        }
    }

    /// <summary>
    /// Shows or hides the guide lines after GridGuide changed (only while the grid shows).
    /// </summary>
    public void ToggleGuide()
    {
        if (GridLines != null)
        {
            GridLines.SetActive(GridGuide && GridState);
        }
    }

    /// <summary>
    /// The square size from the number of squares down the grid.
    /// </summary>
    public void SetGridSquares()
    {
        if (SquaresY > 0f)
        {
            SquareSize = GridHeight / SquaresY;
        }
    }

    /// <summary>
    /// Tiles the grid material once per square.
    /// </summary>
    public void UpdateGrid()
    {
        if (mshrenderer == null || mshrenderer.material == null || SquareSize <= 0f)
        {
            return;
        }
        mshrenderer.material.mainTextureScale = new Vector2(GridWidth / SquareSize, GridHeight / SquareSize);
    }

    /// <summary>
    /// Builds the grid mesh: one quad over the grid area whose texture coordinates count squares,
    /// so the grid texture repeats once per square.
    /// </summary>
    public void AddGridPoints()
    {
        if (mshrenderer == null || SquareSize <= 0f)
        {
            return;
        }
        MeshFilter filter = mshrenderer.GetComponent<MeshFilter>();
        if (filter == null)
        {
            return;
        }

        float halfW = GridWidth * 0.5f;
        float halfH = GridHeight * 0.5f;
        float u = GridWidth / SquareSize;
        float v = GridHeight / SquareSize;
        Mesh mesh = filter.mesh != null ? filter.mesh : new Mesh();
        mesh.Clear();
        mesh.vertices = new[]
        {
            new Vector3(-halfW, -halfH, 0f), new Vector3(halfW, -halfH, 0f),
            new Vector3(halfW, halfH, 0f), new Vector3(-halfW, halfH, 0f),
        };
        mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(u, 0f), new Vector2(u, v), new Vector2(0f, v) };
        mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        filter.mesh = mesh;
    }

    public void ApplyTextureOffset(Vector2 offset)
    {
        if (mshrenderer != null && mshrenderer.material != null)
        {
            mshrenderer.material.mainTextureOffset = offset;
        }
    }
}
