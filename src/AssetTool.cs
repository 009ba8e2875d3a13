/*
 * Places bush and tree sprites at a grid-snapped cursor. AddBush or AddTree picks the asset type
 * and puts the cursor into snapped grid mode. Each frame Update then spawns a shadow-tinted
 * preview under foliageParent and moves it with the world cursor. A left click commits the
 * preview, records a create action and clears the reference, so the next frame spawns a fresh
 * preview and placing continues until Return cancels. The managers come from UIServiceHub through
 * Bind, which must run before any Add method, Update or cancel uses them.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssetTool : MonoBehaviour
{
    private HelperTextScript helperScript;
    private InterfaceManager interfaceManager;

    private CursorManager cursorManager;

    [Header("")]
    public GameObject AssetPrefab;

    public Sprite Bush;

    public Sprite Tree;

    [Header("Groups")]
    public Transform foliageParent;

    [Header("")]
    public Color shadowcol;

    [Header("Current")]
    public GameObject _object;

    /// <summary>
    /// None means no tool is active, and Update returns at once.
    /// </summary>
    public AssetType currentAsset = AssetType.None;
    public bool isInCreateMode = false;
    /// <summary>
    /// This flag is true only while PlaceObject runs, and ResetPreview and a commit clear it.
    /// </summary>
    private bool isPlacingObject = false;

    private SortingManager sortingManager; // will be bound

    void Awake()
    {
        // Bind runs only once the hub raises OnReady, and only if a hub is found here; otherwise
        // the manager fields stay null.
        var hub = UnityEngine.Object.FindFirstObjectByType<UIServiceHub>();
        if (hub != null) hub.OnReady += OnHubReady;
    }

    void OnDestroy()
    {
        var hub = UnityEngine.Object.FindFirstObjectByType<UIServiceHub>();
        if (hub != null) hub.OnReady -= OnHubReady;
    }

    void OnHubReady(UIServiceHub hub) => Bind(hub);

    public void Bind(UIServiceHub app)
    {
        cursorManager = app.cursor;
        helperScript = app.helpText;
        interfaceManager = app.interfaceManager;
        // This uses the singleton if it is set and otherwise searches the scene. It may still be
        // null, in which case PlaceObject skips sorting.
        sortingManager = SortingManager.Instance != null
            ? SortingManager.Instance
            : Object.FindFirstObjectByType<SortingManager>();
    }

    public void AddBush()
    {
        // The old preview is discarded first, so switching from bush to tree makes the next Update
        // spawn a preview with the new sprite.
        ResetPreview();
        currentAsset = AssetType.Bush;
        isInCreateMode = true;
        cursorManager.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
    }

    public void AddTree()
    {
        ResetPreview();
        currentAsset = AssetType.Tree;
        isInCreateMode = true;
        cursorManager.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
    }

    void Update()
    {
        if (currentAsset == AssetType.None) return;

        // Return ends the whole placing mode, not just the current preview.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            CancelPlacement();
            return;
        }

        // A null preview means nothing is spawned yet or the last one was committed, so a new one
        // is spawned.
        if (_object == null)
        {
            if (!isPlacingObject)
                PlaceObject(currentAsset);
        }
        else
        {
            // The cursor's local position, not its world position, is copied every frame.
            _object.transform.localPosition = cursorManager.worldCursor.transform.localPosition;

            if (Input.GetMouseButtonDown(0))
            {
                helperScript.HighlightPrompt(helperScript.LeftMouseButton, true);

                var img = _object.GetComponent<Image>();
                // White removes the shadow tint, and turning the raycast target on lets the placed
                // asset receive UI pointer events.
                img.color = Color.white;
                img.raycastTarget = true;

                ShapeScript shape = _object.GetComponent<ShapeScript>();
                // The creation is recorded only when both the action manager and a ShapeScript
                // exist. Otherwise the asset is placed without a record.
                if (ActionManager.Instance != null && shape != null)
                {
                    ActionManager.Instance.AddAction(
                        "[Asset] Create Asset",
                        ActionManager.ActionType.Create,
                        shape.SaveShapeData(),
                        "Asset"
                    );
                }

                // Dropping the reference leaves the committed object in the scene.
                _object = null;
                isPlacingObject = false;
            }
        }
    }

    private void ResetPreview()
    {
        if (_object != null)
        {
            Destroy(_object);
            _object = null;
        }
        isPlacingObject = false;
    }

    private void CancelPlacement()
    {
        ResetPreview();
        currentAsset = AssetType.None;
        isInCreateMode = false;
        cursorManager.Default();
        interfaceManager.ExitEditMode();
    }

    private void PlaceObject(AssetType type)
    {
        isPlacingObject = true;

        _object = Instantiate(AssetPrefab, foliageParent);
        _object.transform.localPosition = cursorManager.worldCursor.transform.localPosition;
        _object.name = type.ToString();

        var img = _object.GetComponent<Image>();
        img.sprite = GetSprite(type);
        img.color = shadowcol;
        // The preview is kept out of UI raycasts while it follows the cursor.
        img.raycastTarget = false;
        SetAssetSize(type);

        ShapeScript shape = _object.GetComponent<ShapeScript>();
        if (shape != null && sortingManager != null)
        {
            // Each spawned preview takes a fresh order from the sorting manager.
            int order = sortingManager.GetNextSortingOrder();
            shape.ApplySorting(order);
        }

        isPlacingObject = false;
    }

    private Sprite GetSprite(AssetType type)
    {
        switch (type)
        {
            case AssetType.Bush: return Bush;
            case AssetType.Tree: return Tree;
            // None, or any other type, gives a null sprite.
            default: return null;
        }
    }

    private void SetAssetSize(AssetType type)
    {
        if (_object == null) return;

        RectTransform rt = _object.GetComponent<RectTransform>();

        // A bush is 50×50 and a tree is 75×75, and other types keep the prefab's size.
        switch (type)
        {
            case AssetType.Bush:
                rt.sizeDelta = new Vector2(50f, 50f);
                break;
            case AssetType.Tree:
                rt.sizeDelta = new Vector2(75f, 75f);
                break;
        }
    }
    public enum AssetType
    {
        None,
        Bush,
        Tree
    }
}
