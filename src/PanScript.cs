/*
 * Pans and zooms the drawing view by moving this panel and setting the main camera's orthographic
 * size. Update first tracks touch release, even while exporting, and then runs arrow-key panning,
 * mouse-drag panning, wheel and keypad zoom, touch pan and pinch, trackpad pan, and the cursor
 * coordinate readout, in that order. Mouse drags are two-stage: a press starts the CheckDrag
 * coroutine, which later sets isDragging and panelOffset, and HandleMouseInput moves the panel
 * only after that. HandlePanning derives isPanning from any change in position during the frame,
 * and other tools read that flag. LateUpdate passes the final position to shaders, and
 * FocusDrawing fits the view around all placed items.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PanScript : MonoBehaviour
{
  /// <summary>
  /// Camera orthographic size; also the arrow-key pan speed in units per second.
  /// </summary>
  public float CurrentZoom;

  [Header("Bounds Settings")]
  public GameObject Bounds;
  /// <summary>
  /// Both rects are screen-space rectangles computed once in Start; areaBounds serves as the clamp
  /// range for every pan path.
  /// </summary>
  public Rect panelBounds;
  public Rect areaBounds;
  public Vector3 panelOffset;

  [Header("Zoom Parameters")]
  public float zoomspeed = 25f;
  public float minZoom = 25f;
  public float maxZoom = 2000f;

  [Header("Zoom Selection")]
  public GameObject zoomSelect;
  public Camera cam;

  [Header("Touchpad Parameters")]
  public float touchpadPanSpeed = 2.5f;

  [Header("Focus Settings")]
  public float focusSmoothingSpeed = 2000f;

  public GameObject InteractingObj;
  public bool isPanning = false;
  public bool AllowPanOverride = false;
  public bool IsExporting = false;

  /// <summary>
  /// Set when a drag press begins; CheckDrag compares the time elapsed since then with
  /// dragThreshold.
  /// </summary>
  private float dragStartTime = 0f;
  public bool isDragging = false;
  public float dragThreshold = 0.1f;
  public bool isObjectDragging;

  private ZoomSlider zoomslider;
  private UIServiceHub app;

  private Vector3 previousPosition;
  private float ScrollInput;
  private Vector2 touchStart;
  private Vector3 panOrigin;
  private float initialPinchDistance;
  private float initialZoom;

  /// <summary>
  /// Touch state from the previous frame, used to detect the frame on which all fingers lift.
  /// </summary>
  bool wasTouching = false;

  private enum InputType { None, Mouse, Touch }
  private InputType lastInputType = InputType.None;

  /// <summary>
  /// Latch: arrow panning starts only under the conditions in HandlePanning, then continues until
  /// every arrow key is released.
  /// </summary>
  private bool arrowKeysPressed = false;
  bool initialPan = false;
  bool arrowKeysHighlighted;

  [Header("Zoom Control")]
  public bool allowZoom = true;

  void Start()
  {
    InitializeComponents();
    InitializeVariables();
  }

  void Update()
  {
    // Runs before the export check so touch state stays current during export.
    HandleTouchReleaseFix();
    if (IsExporting)
    {
      return;
    }

    HandlePanning();
    HandleMouseInput();
    HandleZoom();
    HandleTouchInput();
    HandleTrackpadGestures();

    UpdateCoordinatesText();

  }

  void LateUpdate()
  {
    Vector3 camPos = transform.position;
    // Set after all movement for the frame so tiling shaders use the final panel position.
    Shader.SetGlobalVector("_TilingOrigin", new Vector4(camPos.x, camPos.y, 0f, 0f));
  }

  void InitializeComponents()
  {
    zoomslider = FindFirstObjectByType<ZoomSlider>();
    cam = Camera.main;
    app = FindFirstObjectByType<UIServiceHub>();
  }

  void InitializeVariables()
  {
    RectTransform panelRectTransform = gameObject.GetComponent<RectTransform>();
    RectTransform areaRectTransform = Bounds.GetComponent<RectTransform>();

    panelBounds = CalculateBounds(panelRectTransform);
    areaBounds = CalculateBounds(areaRectTransform);
  }

  /// <summary>
  /// GetWorldCorners returns bottom-left at index 0 and top-right at index 2; a null camera
  /// converts points as for a screen-space overlay canvas.
  /// </summary>
  Rect CalculateBounds(RectTransform rectTransform)
  {
    Vector3[] corners = new Vector3[4];
    rectTransform.GetWorldCorners(corners);

    Vector2 bottomLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
    Vector2 topRight = RectTransformUtility.WorldToScreenPoint(null, corners[2]);
    return new Rect(bottomLeft.x, bottomLeft.y, topRight.x - bottomLeft.x, topRight.y - bottomLeft.y);
  }

  void HandleTouchReleaseFix()
  {
    bool isTouching = Input.touchCount > 0;

    if (isTouching)
      lastInputType = InputType.Touch;

    if (wasTouching && !isTouching)
    {
      // Clears leftover axis values so mouse deltas produced by the touch do not trigger trackpad
      // panning on the next frame.
      Input.ResetInputAxes();

      isDragging = false;
      isPanning = false;
      panelOffset = Vector2.zero;

      lastInputType = InputType.None; // Reset so mouse can regain control
    }

    wasTouching = isTouching;
  }

  void HandlePanning()
  {
    // Arrow panning may begin only over the canvas with no object being interacted with or
    // dragged.
    if (!arrowKeysPressed && app.penCanvas.ishovering && InteractingObj == null && !isObjectDragging)
    {
      if (Input.GetKey(KeyCode.UpArrow) ||
          Input.GetKey(KeyCode.DownArrow) ||
          Input.GetKey(KeyCode.LeftArrow) ||
          Input.GetKey(KeyCode.RightArrow))
      {
        initialPan = true;
        arrowKeysPressed = true;
      }
    }

    if (initialPan)
    {
      bool isPanningWithArrows = false;

      float currentZoom = CurrentZoom;
      if (Input.GetKey(KeyCode.UpArrow))
      {
        // The panel moves opposite to the arrow so the view moves in the arrow's direction; at
        // zoom 100, one second of holding moves 100 units.
        transform.position -= new Vector3(0, currentZoom * Time.deltaTime, 0);
        isPanningWithArrows = true;
      }
      if (Input.GetKey(KeyCode.DownArrow))
      {
        transform.position += new Vector3(0, currentZoom * Time.deltaTime, 0);
        isPanningWithArrows = true;
      }
      if (Input.GetKey(KeyCode.LeftArrow))
      {
        transform.position += new Vector3(currentZoom * Time.deltaTime, 0f, 0f);
        isPanningWithArrows = true;
      }
      if (Input.GetKey(KeyCode.RightArrow))
      {
        transform.position -= new Vector3(currentZoom * Time.deltaTime, 0f, 0f);
        isPanningWithArrows = true;
      }

      if (isPanningWithArrows)
      {
        if (!arrowKeysHighlighted)
        {
          app.helpText.HighlightPrompt(app.helpText.ArrowButtons, false);
          arrowKeysHighlighted = true;
        }
      }
      else
      {
        if (arrowKeysHighlighted)
        {
          app.helpText.UnHighlightAll();
          arrowKeysHighlighted = false;
        }

        initialPan = false;
        arrowKeysPressed = false;
      }
    }

    // Any position change, whatever its source, counts as panning for that frame; the first such
    // frame closes open menus.
    Vector3 currentPosition = gameObject.transform.position;
    currentPosition.z = 0;
    if (currentPosition != previousPosition)
    {
      previousPosition = gameObject.transform.position;
      previousPosition.z = 0;
      if (!isPanning)
      {
        isPanning = true;
        app.interfaceManager.ExitMenu(false);
      }
    }
    else
    {
      if (isPanning)
      {
        isPanning = false;
      }
    }
  }

  void HandleMouseInput()
  {
    // An active shape tool owns the mouse, so any drag state is dropped.
    if (app != null &&
        app.shapeTool != null &&
        app.shapeTool.AllowDraw &&
        (app.shapeTool.SquareTool == true ||
         app.shapeTool.CircleTool == true ||
         app.shapeTool.LineTool == true ||
         app.shapeTool.TextBox == true)
    )
    {
      isDragging = false;
      isPanning = false;
      panelOffset = Vector2.zero;
      return;
    }

    if (AllowPanOverride || !app.tb.EditPrompt.activeSelf)
    {
      if (app.selectionManager.currentMode == SelectionManager.Mode.Select)
      {
        if (InteractingObj == null && !isObjectDragging)
        {
          // While an object is selected, mouse input never pans.
          if (app.objectSelectManager.Selected != null)
          {
            return;
          }

          // A press only schedules CheckDrag; panning waits until the coroutine sets isDragging.
          if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2))
          {
            if (app.penCanvas.ishovering)
            {
              dragStartTime = Time.time;
              isDragging = false;
              panelOffset = Vector2.zero;
              StartCoroutine(CheckDrag());
            }
          }

          if (Input.GetMouseButton(0) || Input.GetMouseButton(2))
          {
            if (isDragging && InteractingObj == null)
            {
              float zoomDepth = Mathf.Abs(cam.transform.position.z - transform.position.z);
              // panelOffset is the panel position minus the cursor world point at drag start, so
              // the grabbed point stays under the cursor.
              Vector3 worldPosition = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, zoomDepth)) + panelOffset;

              worldPosition.x = Mathf.Clamp(worldPosition.x, areaBounds.xMin, areaBounds.xMax);
              worldPosition.y = Mathf.Clamp(worldPosition.y, areaBounds.yMin, areaBounds.yMax);
              worldPosition.z = 0;

              transform.position = worldPosition;

              Vector3 localPosition = transform.localPosition;
              localPosition.z = 0;
              transform.localPosition = localPosition;
            }
          }
        }
      }
    }

    if (isDragging)
    {
      if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2))
      {
        // The grid cursor is restored while the drainage tool is placing something.
        bool returnToGridCursor = app.drainageTool != null && app.drainageTool.placementType != DrainPlan.PlacementType.None;
                
        // On release the cursor visual is hidden and the selection tool is reselected; the grid
        // cursor comes back only while drainage placement is active.
        app.cursor.HideVisual();
        app.selectionManager.SelectTool(true);

        if (returnToGridCursor)
          app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);

        app.helpText.UnHighlightAll();

        isDragging = false;
        isPanning = false;
        panelOffset = Vector2.zero;
      }
    }
  }

  private void HandleTrackpadGestures()
  {
    // Don't reactivate drag if last input was touch
    if (lastInputType == InputType.Touch)
    {
      if (Mathf.Abs(Input.GetAxis("Mouse X")) > 0.01f || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.01f)
        lastInputType = InputType.Mouse;
      else
        return;
    }

    if (Input.touchCount > 0)
      return;

    bool allowPan = Input.GetMouseButton(2) || Input.GetKey(KeyCode.LeftAlt) || lastInputType == InputType.Mouse;

    if (!allowPan)
      return;

    if (isDragging)
      return;

    float panX = Input.GetAxis("Mouse X");
    float panY = Input.GetAxis("Mouse Y");

    if (Mathf.Abs(panX) < 0.01f && Mathf.Abs(panY) < 0.01f)
      return;

    // The panel moves opposite to the motion; with speed 2.5 a per-frame axis value of 1 at 60 fps
    // moves about 0.42 units.
    Vector3 targetPosition = transform.position - new Vector3(panX, panY, 0f) * touchpadPanSpeed * 10f * Time.deltaTime;
    targetPosition.x = Mathf.Clamp(targetPosition.x, areaBounds.xMin, areaBounds.xMax);
    targetPosition.y = Mathf.Clamp(targetPosition.y, areaBounds.yMin, areaBounds.yMax);
    targetPosition.z = 0;

    transform.position = targetPosition;

    if (!isPanning)
    {
      isPanning = true;
      app.interfaceManager.ExitMenu(false);
    }
  }

  void HandleTouchInput()
  {
    if (InteractingObj != null) return;

    if (Input.touchCount == 1)
    {
      Touch touch = Input.GetTouch(0);

      if (touch.phase == TouchPhase.Began)
      {
        panOrigin = transform.position;
      }
      else if (touch.phase == TouchPhase.Moved)
      {
        Vector2 delta = touch.deltaPosition;
        Vector3 targetPosition = transform.position - new Vector3(delta.x, delta.y, 0) * touchpadPanSpeed * Time.deltaTime;

        targetPosition.x = Mathf.Clamp(targetPosition.x, areaBounds.xMin, areaBounds.xMax);
        targetPosition.y = Mathf.Clamp(targetPosition.y, areaBounds.yMin, areaBounds.yMax);
        targetPosition.z = 0;

        transform.position = targetPosition;
      }
    }
    else if (Input.touchCount == 2)
    {
      Touch touch1 = Input.GetTouch(0);
      Touch touch2 = Input.GetTouch(1);

      // A newly placed finger resets the pinch baseline, so the zoom is always measured relative
      // to that moment.
      if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
      {
        initialPinchDistance = Vector2.Distance(touch1.position, touch2.position);
        initialZoom = CurrentZoom;
      }
      else if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
      {
        // Zoom is inversely proportional to finger spread: a baseline of 200 pixels stretched to
        // 400 halves zoom 800 to 400; Max with 1 avoids dividing by zero.
        float pinchScale = Vector2.Distance(touch1.position, touch2.position) / Mathf.Max(initialPinchDistance, 1f);
        float targetZoom = initialZoom / pinchScale;

        CurrentZoom = Mathf.Clamp(targetZoom, minZoom, maxZoom);
        cam.orthographicSize = CurrentZoom;
      }
    }
  }

  void HandleZoom()
  {
    if (!allowZoom) return;

    // Null safety
    if (app == null || cam == null)
      return;

    if (app.penCanvas == null || zoomslider == null)
      return;
    
    // Zoom is handled only while hovering the canvas or slider. The clamp and camera update then
    // run every frame even without input, so CurrentZoom set elsewhere, for example by
    // TargetCanvas, reaches the camera here.
    bool penCanvasHovering = app.penCanvas.ishovering;
    bool sliderHovering = zoomslider.isHovering;
    
    // Allow zoom only if hovering over either the map area or slider
    if (!penCanvasHovering && !sliderHovering)
      return;

    ScrollInput = Input.mouseScrollDelta.y;

    // Holding a keypad key reaches Zoom, but Zoom acts on keys only on the press frame, so each
    // press gives one step.
    if (Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.KeypadMinus) || ScrollInput != 0f)
    {
      Zoom();
    }

    CurrentZoom = Mathf.Clamp(CurrentZoom, minZoom, maxZoom);
    cam.orthographicSize = CurrentZoom;
  }

  void Zoom()
  {
    float scroll = Mathf.Clamp(Input.mouseScrollDelta.y, -2f, 2f);

    if (scroll == 0f && !Input.GetKeyDown(KeyCode.KeypadPlus) && !Input.GetKeyDown(KeyCode.KeypadMinus))
      return;

    // Wheel steps grow with zoom: with range 25 to 2000 and zoom 1012.5, t is 0.5, 0.5^0.85 is
    // about 0.555, the multiplier is about 0.94 and a step is about 23.6; positive scroll shrinks
    // the size, which zooms in.
    float zoomNormalized = Mathf.InverseLerp(minZoom, maxZoom, CurrentZoom);
    float sublinearBoost = Mathf.Pow(zoomNormalized, 0.85f);
    float zoomMultiplier = Mathf.Lerp(0.25f, 1.5f, sublinearBoost);

    float zoomStep = zoomspeed * zoomMultiplier * -scroll;

    // Keypad presses replace the wheel step with a fixed zoomspeed step.
    if (Input.GetKeyDown(KeyCode.KeypadPlus)) zoomStep = -zoomspeed;
    if (Input.GetKeyDown(KeyCode.KeypadMinus)) zoomStep = zoomspeed;

    CurrentZoom += zoomStep;
    CurrentZoom = Mathf.Clamp(CurrentZoom, minZoom, maxZoom);
    cam.orthographicSize = CurrentZoom;

    HideAllPrompts();
  }


  /// <summary>
  /// Waits 0.1 seconds and then decides whether the press is a pan. Presses on an object other than
  /// a Plot are ignored, and so are presses on a drainage node unless placement is active. A press
  /// already released by then is ignored too.
  /// </summary>
  private IEnumerator CheckDrag()
  {
    yield return new WaitForSeconds(0.1f);

    if (InteractingObj == null || InteractingObj.CompareTag("Plot"))
    {
      if (!app.drainageTool.NodeHovering || app.drainageTool.placementType != DrainPlan.PlacementType.None)
      {
        if (Input.GetMouseButton(2) || Input.GetMouseButton(0))
        {
          Vector3 originalCanvasPos = gameObject.transform.position;

          yield return new WaitUntil(() => Input.GetMouseButton(2) || Input.GetMouseButton(0));

          float zoomDepth = Mathf.Abs(cam.transform.position.z - transform.position.z);
          Vector3 worldPosition = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, zoomDepth));

          // Because the 0.1 second wait matches the default threshold, this usually passes; a
          // release on this frame cancels the drag.
          if (Time.time - dragStartTime >= dragThreshold)
          {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(2))
            {
              isDragging = false;
            }
            else
            {
              isDragging = true;

              if (app.drainageTool.placementType == DrainPlan.PlacementType.None && app.cursor.currentMode != CursorManager.Mode.Pan)
                app.cursor.Pan();

              if (!app.tb.EditPrompt.activeSelf || AllowPanOverride)
              {
                if (Input.GetMouseButton(0))
                {
                  app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, false);
                }
                else if (Input.GetMouseButton(2))
                {
                  app.helpText.HighlightPrompt(app.helpText.MiddleMouseButton, false);
                }
              }
            }

            panelOffset = gameObject.transform.position - worldPosition;

            // Menus close only if the panel moved during the wait.
            if ((originalCanvasPos - transform.position).sqrMagnitude > 0.001f)
            {
              app.interfaceManager.ExitMenu(false);
            }
          }
        }
      }
    }
  }

  void UpdateCoordinatesText()
  {
    if (app.tb != null &&
        app.gridManager != null &&
        app.tb.TextCoordinates != null)
    {
      float xCoord = app.cursor.worldCursor.transform.localPosition.x;
      float yCoord = app.cursor.worldCursor.transform.localPosition.y;

      // Rounds to two decimals, for example 3.14159 to 3.14, before formatting.
      xCoord = Mathf.Round(xCoord * 100f) / 100f;
      yCoord = Mathf.Round(yCoord * 100f) / 100f;

      app.tb.TextCoordinates.text = string.Format("X [{0:F2}] Y [{1:F2}]", xCoord, yCoord);
    }
  }

  public void HideAllPrompts() { app.interfaceManager.ExitMenu(true); }

  public void Center() { gameObject.transform.position = Vector3.zero; }

  /// <summary>
  /// Only sets CurrentZoom; the camera picks it up in HandleZoom.
  /// </summary>
  public void TargetCanvas() { Center(); CurrentZoom = 723; }

  public void FocusOn(GameObject obj, float? yOffset = null)
  {
    if (obj == null) return;

    float offset = yOffset ?? 0f;
    // Moves the panel so the object's position ends at the origin, plus the optional vertical
    // offset. Lerp clamps its factor to 1, and deltaTime times 2000 exceeds 1 at normal frame
    // rates, so the move completes in one call.
    Vector3 target = transform.position - obj.transform.position + new Vector3(0, offset, 0);
    transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * focusSmoothingSpeed);
  }

  public void SetZoom(float zoomAmount)
  {
    CurrentZoom = zoomAmount;
    if (cam == null)
    {
      cam = Camera.main;
    }
    cam.orthographicSize = CurrentZoom;
  }

  public void FocusDrawing()
  {
    // Null parents are skipped when calculating bounds
    Bounds combinedBounds = CalculateBoundsOfChildren(
        app.drainageTool.dotparent,
        app.shapeTool.SquareParent,
        app.shapeTool.CircleParent,
        app.shapeTool.LineParent,
        app.shapeTool.TextParent,
        app.plotTool.ParentPlots,
        app.roadTool.RoadParent,
        app.assetTool.foliageParent);

    // A single child, or none, gives zero size, so the view is not moved.
    if (combinedBounds.size != Vector3.zero) // Only focus if bounds are valid
    {
      GameObject viewAreaObject = new GameObject("ViewAreaTemp");
      viewAreaObject.transform.position = combinedBounds.center;
      BoxCollider collider = viewAreaObject.AddComponent<BoxCollider>();
      collider.size = combinedBounds.size;

      Debug.Log("Created ViewAreaTemp at position: " + combinedBounds.center + " with size: " + combinedBounds.size);

      FocusOn(viewAreaObject);
      CalculateAndSetZoom(combinedBounds);

      Destroy(viewAreaObject); // Cleanup
    }
    else
    {
      Debug.Log("Bounds are invalid or no data available. ViewAreaTemp not created.");
    }
  }

  public Bounds CalculateBoundsOfChildren(params Transform[] parents)
  {
    // The first child found seeds the bounds at its position and later children extend them; only
    // child positions count, not their visual extents.
    Bounds totalBounds = new Bounds(Vector3.zero, Vector3.zero);
    bool boundsInitialized = false;

    foreach (var parent in parents)
    {
      if (parent != null) // Handle null parent gracefully
      {
        foreach (Transform child in parent)
        {
          if (!boundsInitialized)
          {
            totalBounds = new Bounds(child.position, Vector3.zero);
            boundsInitialized = true;
          }
          else
          {
            totalBounds.Encapsulate(child.position);
          }
        }
      }
    }

    return totalBounds;
  }
  private void CalculateAndSetZoom(Bounds bounds)
  {
    // Get the larger dimension (max between x and y) and set it as the zoom size
    float zoomSize = Mathf.Max(bounds.size.x, bounds.size.y) * 0.5f;

    // Add padding
    float padding = 50f;
    zoomSize += padding;

    // Round to the nearest whole number
    zoomSize = Mathf.Round(zoomSize);

    // Clamp the zoom size between 0 and 2000
    zoomSize = Mathf.Clamp(zoomSize, 0f, 2000f);

    // Apply zoom to the camera
    CurrentZoom = zoomSize;

    // If using orthographic camera, set size
    if (cam != null && cam.orthographic)
    {
      cam.orthographicSize = CurrentZoom;
    }
  }
}
