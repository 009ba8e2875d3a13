/*
 * Lets the user drag out a rectangle on the drawing canvas, then fills it with an image file
 * chosen from a file dialog. BeginInsertImageTool arms the tool. While it is armed, Update calls
 * HandleImagePlacement every frame the pointer is over the canvas or a drag is in progress. Mouse
 * down creates the image object at the cursor, dragging resizes it, and release picks and loads
 * the file. EndTool clears the shared flags so Update stops, and CancelTool also destroys an
 * unfinished image. Service references come from the hub through Bind, either during Awake when
 * the global refs are already ready or later through OnReady.
 */
using SFB;
using UnityEngine;
using UnityEngine.UI;

public class InsertImageTool : MonoBehaviour
{
  /// <summary>
  /// Filled only by Bind together with the service fields below; until then Update returns early
  /// because cursorManager and penCanvas are null.
  /// </summary>
  private UIServiceHub app;

  private CursorManager cursorManager;
  private PenCanvas penCanvas;
  private PanScript panScript;
  private InterfaceManager interfaceManager;
  private HelperTextScript helperText;
  private MessagePromptScript prompt;
  private SaveManager saveManager;
  private SortingManager sortingManager;

  [Header("Image Tool")]
  public Transform insertedImageParent;
  public GameObject insertedImagePrefab;
  [Header("Placement")]
  public Vector2 defaultClickSize = new Vector2(240f, 160f);
  public float minimumSize = 12f;
  /// <summary>
  /// Passed to ApplyFromFile as its texture side limit.
  /// </summary>
  public int maxTextureSide = 2048;

  [Header("Runtime")]
  public bool imageToolActive;
  public bool allowDraw;
  public bool drawMode;
  GameObject currentImageObject;
  InsertedImageScript currentImageScript;
  /// <summary>
  /// Anchor corner of the drag, in the cursor's local space; the image's centre and size are
  /// derived from it and the current cursor position.
  /// </summary>
  Vector3 initialPosition;
  Vector3 oppositeCorner;
  /// <summary>
  /// Signed drag extents; their magnitudes are checked against minimumSize on release.
  /// </summary>
  float distanceX;
  float distanceY;
  bool isScaling;

  void Awake()
  {
    // Subscribing and also binding at once covers both orders, whether the hub becomes ready
    // before or after this Awake.
    var tempApp = FindFirstObjectByType<UIServiceHub>();
    if (tempApp != null)
    {
      tempApp.OnReady += OnHubReady;
      if (GlobalRefs.IsReady) Bind(GlobalRefs.App);
    }
  }

  private void OnDestroy()
  {
    var tempApp = FindFirstObjectByType<UIServiceHub>();
    if (tempApp != null) tempApp.OnReady -= OnHubReady;
  }

  private void OnHubReady(UIServiceHub hub) => Bind(hub);

  public void Bind(UIServiceHub hub)
  {
    app = hub;
    cursorManager = hub.cursor;
    penCanvas = hub.penCanvas;
    panScript = hub.panScript;
    interfaceManager = hub.interfaceManager;
    helperText = hub.helpText;
    prompt = hub.prompt;
    saveManager = hub.saveManager;
    sortingManager = SortingManager.Instance != null
        ? SortingManager.Instance
        : FindFirstObjectByType<SortingManager>();
  }

  void Update()
  {
    if (!(allowDraw && imageToolActive))
      return;

    if (cursorManager == null || penCanvas == null)
      return;

    // Leaving the canvas only pauses placement when no drag is in progress. The tool stays armed and
    // resumes when the pointer comes back.
    if (!penCanvas.ishovering && !isScaling)
    {
      drawMode = false;
      return;
    }

    drawMode = true;
    HandleImagePlacement();

    if (drawMode && Input.GetKeyDown(KeyCode.Return))
      CancelTool();

    if (drawMode && Input.GetKeyDown(KeyCode.Escape))
      CancelTool();
  }

  /// <summary>
  /// Refuses to arm without a prefab and parent. Resetting isScaling ensures that the next mouse
  /// press starts a new image.
  /// </summary>
  public void BeginInsertImageTool()
  {
    if (insertedImagePrefab == null || insertedImageParent == null)
    {
      Debug.LogWarning("[InsertImageTool] Missing prefab or parent.");
      prompt?.SendPrompt("Insert Image tool is not set up correctly.", true, true);
      return;
    }

    imageToolActive = true;
    allowDraw = true;
    drawMode = true;
    isScaling = false;

    helperText?.ClearHelpTexts(true);
    helperText.active = true;
    cursorManager?.AddMode(false);
  }

  void HandleImagePlacement()
  {
    if (Input.GetMouseButtonDown(0))
    {
      // A press that lands while the view is panning does not start an image.
      if (panScript != null && panScript.isPanning)
        return;

      initialPosition = cursorManager.worldCursor.transform.localPosition;
      distanceX = 0f;
      distanceY = 0f;

      // The object starts at zero size so nothing is visible until the cursor moves.
      currentImageObject = Instantiate(insertedImagePrefab, initialPosition, Quaternion.identity, insertedImageParent);
      currentImageObject.name = "Inserted Image";

      currentImageScript = currentImageObject.GetComponent<InsertedImageScript>();
      if (currentImageScript == null)
        currentImageScript = currentImageObject.AddComponent<InsertedImageScript>();

      RectTransform rt = currentImageObject.GetComponent<RectTransform>();
      rt.localPosition = initialPosition;
      rt.sizeDelta = Vector2.zero;

      RawImageSetup(currentImageObject);

      if (sortingManager != null)
      {
        int sortOrder = sortingManager.GetNextSortingOrder();
        currentImageScript.ApplySorting(sortOrder);
      }

      helperText?.HighlightPrompt(helperText.LeftMouseButton, false);
      isScaling = true;
    }

    if (Input.GetMouseButton(0) && isScaling && currentImageObject != null)
    {
      oppositeCorner = cursorManager.worldCursor.transform.localPosition;

      // The image is centred between both corners, and the size uses absolute values, so any drag
      // direction works: a drag from (0,0) to (100,-40) gives centre (50,-20) and size (100,40).
      Vector3 delta = oppositeCorner - initialPosition;
      currentImageObject.transform.localPosition = initialPosition + (delta * 0.5f);
      currentImageObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));

      distanceX = delta.x;
      distanceY = delta.y;
    }

    if (Input.GetMouseButtonUp(0) && isScaling)
    {
      helperText?.UnHighlightAll();
      isScaling = false;

      if (currentImageObject == null)
      {
        EndTool();
        return;
      }

      RectTransform rt = currentImageObject.GetComponent<RectTransform>();
      // A click or thin drag, for example 100 by 5 with minimumSize 12, becomes a 240 by 160 image
      // centred on the press point.
      if (Mathf.Abs(distanceX) < minimumSize || Mathf.Abs(distanceY) < minimumSize)
      {
        rt.sizeDelta = defaultClickSize;
        rt.localPosition = initialPosition;
      }

      // The file dialog opens only after release; a cancelled dialog or load failure removes the
      // placeholder and ends the tool.
      if (!TryPickAndApplyImage())
      {
        Destroy(currentImageObject);
        currentImageObject = null;
        currentImageScript = null;
        EndTool();
        return;
      }

      saveManager.hasUnsavedChanges = true;
      prompt?.SendPrompt("Image inserted", true, true);
      // References are cleared before EndTool so a later CancelTool cannot destroy the finished
      // image.
      currentImageObject = null;
      currentImageScript = null;
      EndTool();
    }
  }

  /// <summary>
  /// Returns false when there is no image script, when the dialog returns nothing, or when
  /// ApplyFromFile throws; only the thrown case shows a prompt.
  /// </summary>
  bool TryPickAndApplyImage()
  {
    if (currentImageScript == null)
      return false;

    var extensions = new[]
        {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg"),
            new ExtensionFilter("PNG", "png"),
            new ExtensionFilter("JPG", "jpg", "jpeg")
        };

    // Multi-select is off, so only result[0] is used.
    string[] result = StandaloneFileBrowser.OpenFilePanel("Select Image", "", extensions, false);
    if (result == null || result.Length == 0 || string.IsNullOrEmpty(result[0]))
      return false;

    try
    {
      currentImageScript.ApplyFromFile(result[0], maxTextureSide);
      return true;
    }
    catch (System.Exception e)
    {
      Debug.LogError("[InsertImageTool] Failed to insert image: " + e.Message);
      prompt?.SendPrompt("Unable to insert image.", true, true);
      return false;
    }
  }

  /// <summary>
  /// Makes the image fully opaque and hit-testable by pointer raycasts; objects without a RawImage
  /// are left as they are.
  /// </summary>
  void RawImageSetup(GameObject imageObject)
  {
    RawImage raw = imageObject.GetComponent<RawImage>();
    if (raw == null)
      return;

    Color c = raw.color;
    c.a = 1f;
    raw.color = c;
    raw.raycastTarget = true;
  }

  /// <summary>
  /// Only resets state and UI; it never destroys the current object, so callers decide that first.
  /// </summary>
  void EndTool()
  {
    imageToolActive = false;
    allowDraw = false;
    drawMode = false;
    isScaling = false;

    helperText?.ClearHelpTexts(true);
    cursorManager?.Default();

    if (interfaceManager != null)
      interfaceManager.ExitEditMode();
  }

  /// <summary>
  /// Used by Return and Escape in Update; it discards any image still being dragged before ending
  /// the tool.
  /// </summary>
  public void CancelTool()
  {
    if (currentImageObject != null)
    {
      Destroy(currentImageObject);
      currentImageObject = null;
      currentImageScript = null;
    }

    EndTool();
  }
}
