using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages two cursors: a world-space visual cursor for in-world gameplay and a screen-space visual cursor for floating elements.
/// </summary>
public class CursorManager : MonoBehaviour
{
    [Header("Cursor References")]
    public Image cursorImage;                  // Screen-space cursor for interface
    public RectTransform worldCursor;         // World-space cursor for in-world interaction

    [Header("Sprites")]
    public Sprite addCursor;
    public Sprite panCursor;
    public Sprite moveCursor;
    public Sprite zoomCursor;
    public Sprite scaleCursor;
    public Sprite rotateCursor;
    public Sprite dimensionCursor;
    public Sprite pointCursor;

    public Mode currentMode = Mode.None;          // Current active cursor mode
    public FollowMode followMode = FollowMode.None;  // Follow in-game mouse only has effect in world space visual cursor

    private GridManager grid;                     // Optional grid reference
    public bool gridCursorActive = false;         // Is grid cursor enabled?
    private Vector2 gridCursorSize = new Vector2(100f, 100f); // Grid cursor size
    private Mode prevMode;           // Cursor mode stored by ShowVisual, restored by HideVisual
    private FollowMode prevFollowMode;           // Does the cursor follow the in game mouse pos, store this value
    private readonly Vector2 defaultPivot = new Vector2(0.5f, 0.5f);

    public enum FollowMode
    {
        None,
        Snapped,        // Follow the mouse position snapped to the grid
        Unsnapped       // Follow the mouse position without snapping
    }

    public enum Mode
    {
        None,
        Add,
        Pan,
        Move,
        Zoom,
        Scale,
        Rotate,
        Dimension,
        Point,
        // Add more cursor sprites and support readily!
    }
    private void Awake()
    {
        // The grid is optional. Without it, Update falls back to Camera.main, and the immediate
        // placement in SetGridCursor and ShowVisual is skipped.
        grid = FindFirstObjectByType<GridManager>(); // Find grid if exists
        HideWorldCursor();                            // Start hidden
        Cursor.visible = true;                        // Start system cursor visible
    }

    private void Update()
    {
        // Update world cursor position if follow mode enabled
        if (followMode != FollowMode.None)
        {
            // The first argument is true only in Unsnapped mode. The fallback needs a camera
            // tagged MainCamera.
            Vector3 worldPos = grid != null
                ? grid.GetMouseWorldPos(followMode == FollowMode.Unsnapped, true)
                : Camera.main.ScreenToWorldPoint(Input.mousePosition);

            // A world z of 0 does not give a local z of 0 under a parent offset in depth, so the
            // local position is flattened as well below.
            worldPos.z = 0f;
            worldCursor.position = worldPos;

            // Flatten the local position to 2D (drops local z)
            Vector2 localPos = worldCursor.localPosition;
            worldCursor.transform.localPosition = localPos;
        }
    }

    // -------------------------------
    // GRID CURSOR
    // -------------------------------
    /// <summary>
    /// Enable grid cursor which follows the mouse.
    /// </summary>
    public void SetGridCursor(Mode mode = Mode.None, float size = 100f, bool autoScale = true, bool showMouseCursor = true, FollowMode modeFollow = FollowMode.Snapped)
    {
        // This state lasts until ClearGridCursor or Default. While gridCursorActive is set,
        // HideVisual comes back to it.
        followMode = modeFollow;
        gridCursorSize = new Vector2(size, size);
        gridCursorActive = true;

        currentMode = mode;

       // Update size, pivot, scale
        worldCursor.sizeDelta = gridCursorSize;
        worldCursor.rotation = Quaternion.identity; 
        // The Dimension cursor is anchored at its bottom centre, so the sprite rises above the
        // point. Other modes centre on it.
        if (mode == Mode.Dimension) // bottom centre
            worldCursor.pivot = new Vector2(0.5f, 0f);
        else
            worldCursor.pivot = defaultPivot;

        // Ensure world cursor is visible so MouseScaler can work
        if (!worldCursor.gameObject.activeSelf)
            worldCursor.gameObject.SetActive(true);

        // Immediately snap to grid
        if (grid != null && followMode != FollowMode.None)
        {
            Vector3 pos = grid.GetMouseWorldPos(followMode == FollowMode.Unsnapped, true);
            pos.z = 0f;
            worldCursor.position = pos;
        }

        // Without a MouseScaler the current scale is kept. With one, turning autoScale off fixes
        // the scale at 0.2.
        MouseScaler scaler = worldCursor.GetComponent<MouseScaler>();
        if (scaler != null)
        {
            scaler.enabled = autoScale;
            if (!autoScale)
                worldCursor.localScale = new Vector3(0.2f, 0.2f, 0.2f); // standard scale
        }

        // Update screen cursor
        if (mode == Mode.None)
        {
            cursorImage.enabled = false;
            cursorImage.sprite = null;
        }
        else
        {
            SetCursorSprite(mode);              // properly sets sprite
            cursorImage.enabled = true;         // then show it
        }
        // The system pointer is hidden only for Pan, Zoom, Rotate and Scale.
        ApplyCursorVisibility();
    }

    /// <summary>
    /// This ends grid mode and hides both cursors. Unlike Default, it leaves the rotation as it is.
    /// </summary>
    public void ClearGridCursor()
    {
        followMode = FollowMode.None;
        gridCursorActive = false;
        currentMode = Mode.None;
        worldCursor.pivot = defaultPivot;

        HideWorldCursor();

        Cursor.visible = true;
    }

    // -------------------------------
    // VISUAL CURSOR
    // -------------------------------
    /// <summary>
    /// Switch to visual cursor (screen-space or in-world) for UI or pointer icons.
    /// </summary>
    public void ShowVisual(Mode mode, bool hideMouse = true, float size = 100f, Vector2? pivot = null)
    {
        // record prev state
        prevMode = currentMode;
        // A second ShowVisual before HideVisual stores the first visual mode here, and HideVisual
        // then restores that mode.
        prevFollowMode = followMode;

        currentMode = mode;


        if (!worldCursor.gameObject.activeSelf)
            worldCursor.gameObject.SetActive(true);

        // Enable follow and set size
        followMode = FollowMode.Unsnapped;
        worldCursor.sizeDelta = new Vector2(size, size);

        // Enable MouseScaler
        MouseScaler scaler = worldCursor.GetComponent<MouseScaler>();
        if (scaler != null)
            scaler.enabled = true;

        // Update pivot and rotation AFTER follow is on
        worldCursor.rotation = Quaternion.identity;
        worldCursor.pivot = pivot ?? defaultPivot;

        // Snap to current mouse pos immediately
        if (grid != null)
        {
            // Passing true gives the unsnapped position, matching the Unsnapped follow mode set
            // above.
            Vector3 pos = grid.GetMouseWorldPos(true, true);
            pos.z = 0f;
            worldCursor.position = pos;
        }
        cursorImage.enabled = true;
        SetCursorSprite(mode);
        ApplyCursorVisibility();
    }


    public void HideVisual()
    {
        cursorImage.enabled = false;
        cursorImage.sprite = null;

        // With no grid cursor, everything returns to None. With one, the mode and follow saved by
        // ShowVisual come back.
        currentMode = gridCursorActive ? prevMode : Mode.None;
        followMode = gridCursorActive ? prevFollowMode : FollowMode.None;

        // Hide world cursor if no active grid cursor
        worldCursor.gameObject.SetActive(gridCursorActive); // only stays visible if grid mode is active
        worldCursor.pivot = gridCursorActive && currentMode == Mode.Dimension ? new Vector2(0.5f, 0f) : defaultPivot;
        worldCursor.rotation = Quaternion.identity;
        if (gridCursorActive)
            worldCursor.sizeDelta = gridCursorSize;

        // Restore previous grid cursor sprite if active
        if (gridCursorActive && currentMode != Mode.None)
            SetCursorSprite(currentMode);

        ApplyCursorVisibility();

    }

    // -------------------------------
    // HELPERS
    // -------------------------------
    private void SetCursorSprite(Mode mode)
    {
        // For None or an unlisted mode, the image is disabled and the sprite is left as it was.
        switch (mode)
        {
            case Mode.Add: cursorImage.sprite = addCursor; break;
            case Mode.Pan: cursorImage.sprite = panCursor; break;
            case Mode.Move: cursorImage.sprite = moveCursor; break;
            case Mode.Zoom: cursorImage.sprite = zoomCursor; break;
            case Mode.Scale: cursorImage.sprite = scaleCursor; break;
            case Mode.Rotate: cursorImage.sprite = rotateCursor; break;
            case Mode.Dimension: cursorImage.sprite = dimensionCursor; break;
            case Mode.Point: cursorImage.sprite = pointCursor; break;
            default: cursorImage.enabled = false; return;
        }
        cursorImage.enabled = true;
    }

    private void HideWorldCursor()
    {
        worldCursor.gameObject.SetActive(false);
        cursorImage.enabled = false;
        cursorImage.sprite = null;
    }



    // -------------------------------
    // CURSOR MODE EXAMPLES
    // -------------------------------
    // Example implementation for move mode

    public void Move()
    {
        ShowVisual(Mode.Move, hideMouse: false);
    }

    public void AddMode(bool hideMouse = false)
    {
        ShowVisual(Mode.Add, hideMouse: hideMouse);
    }

    public void Pan()
    {
        ShowVisual(Mode.Pan, hideMouse: true);
    }

    public void Zoom()
    {
        ShowVisual(Mode.Zoom, hideMouse: true, size: 200f, pivot: new Vector2(0.15f, 0.85f));
    }


    /// <summary>
    /// The rotation is set after ShowVisual, because ShowVisual resets it to identity. The angle is
    /// in degrees about z; 90 gives a quarter turn.
    /// </summary>
    public void RotateCursor(float angle)
    {
        ShowVisual(Mode.Rotate, hideMouse: true, size: 70f);
        worldCursor.rotation = Quaternion.Euler(0, 0, angle);
    }

    /// <summary>
    /// This is set after ShowVisual for the same reason: ShowVisual resets the rotation to
    /// identity.
    /// </summary>
    public void ScaleCursor(float angle)
    {
        ShowVisual(Mode.Scale, hideMouse: true, size: 70f);
        worldCursor.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    /// <summary>
    /// Passing false changes nothing.
    /// </summary>
    public void Dimension(bool showGridCursor)
    {
        // Default dimension cursor behaviour
        if (showGridCursor)
        {
            SetGridCursor(
                CursorManager.Mode.Dimension,
                size: 140f,
                autoScale: true,
                showMouseCursor: true,
                modeFollow: CursorManager.FollowMode.Snapped
            );
        }
    }





    /// <summary>
    /// This is a full reset, including rotation and pivot, and it also ends grid mode.
    /// </summary>
    public void Default()
    {

        // Reset everything fully
        gridCursorActive = false;
        followMode = FollowMode.None;
        currentMode = Mode.None;
        worldCursor.rotation = Quaternion.identity;
        worldCursor.pivot = defaultPivot;     // restore default pivot

        HideWorldCursor();
        Cursor.visible = true;               // show real mouse cursor
    }

    /// <summary>
    /// Reset visual cursor only (does not affect logic like pivot or follow)
    /// </summary>
    public void ResetVisualOnly()
    {
        // Pivot, follow mode and size are left unchanged. Without an active grid cursor the image
        // stays hidden.
        cursorImage.enabled = false;
        cursorImage.sprite = null;
        worldCursor.rotation = Quaternion.Euler(0f, 0f, 0f); // reset rotation only

        if (gridCursorActive)
            SetCursorSprite(currentMode); // keep last assigned mode
    }




    // -------------------------------
    // APPLY CURSOR VISIBILITY
    // -------------------------------
    private void ApplyCursorVisibility()
    {
        // These four modes replace the system pointer with the world cursor. Every other mode
        // keeps it visible.
        Cursor.visible = !(
            currentMode == Mode.Pan ||
            currentMode == Mode.Zoom ||
            currentMode == Mode.Rotate ||
            currentMode == Mode.Scale
            );
    }

    /// <summary>
    /// Sync cursor visuals to current project state. Useful after project save/load
    /// where tool state changes indirectly (e.g. Help Mode toggle) without ClearGridCursor/SetGridCursor being called.
    /// </summary>
    public void RefreshCursorState()
    {
        // With no mode active, both cursors are hidden and the system pointer is shown.
        if (currentMode == Mode.None)
        {
            HideWorldCursor();
            Cursor.visible = true;
            return;
        }

        // Re-show world cursor if a cursor mode is active
        if (ShouldShowWorldCursor())
        {
            if (!worldCursor.gameObject.activeSelf)
                worldCursor.gameObject.SetActive(true);

            cursorImage.enabled = true;
            SetCursorSprite(currentMode);
        }

        ApplyCursorVisibility();
    }


    private bool ShouldShowWorldCursor()
    {
        return currentMode != Mode.None;
    }



}
