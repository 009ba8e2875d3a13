/*
 * Makes a LineRenderer act like a clickable, hoverable, draggable and selectable object in a 2D
 * scene, sending each interaction out through UnityEvents. Each frame, Update first gives way to
 * whichever object PanScript has marked as interacting, to open UI and edit mode, and to drawing
 * objects with a strictly higher sorting order under the cursor. It then runs a cheap bounds test
 * followed by a per-segment distance test to decide hover, and walks a mouse-down, drag and
 * mouse-up sequence. While this line holds the mouse it claims PanScript.InteractingObj, and it
 * releases that claim when blocked. Colour changes go either to the material's emission colour or
 * to the vertex colours, and the first colours seen are cached so they can be restored later.
 */
using TMPro;
using TriangleNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(LineRenderer))]
public class SmartLineRenderer : MonoBehaviour
{
    // ─── Inspector ────────────────────────────────────────────────────────────

    [Header("Interaction")]
    [Tooltip("Extra world-space padding added to the line width for hit detection.")]
    public float hitPadding = 0.15f;

    [Tooltip("If true, hit threshold scales with camera zoom so sensitivity stays consistent.")]
    public bool scaleWithZoom = true;

    [Header("Colours")]
    public bool useHighlightColours = true;
    public Color normalColor = Color.black;
    public Color hoverColor = new Color(0.3f, 0.6f, 1f, 0.5f);
    public Color selectedColor = new Color(0.2f, 0.5f, 1f, 1f);

    [Header("Behaviour")]
    [Tooltip("If false, clicking will not auto-select. You can drive selection manually via Select()/Deselect().")]
    public bool autoSelectOnClick = true;

    [Tooltip("If false, dragging is disabled entirely.")]
    public bool draggable = true;

    [Tooltip("Minimum drag distance before a click becomes a drag, avoids accidental moves.")]
    public float dragDeadzone = 0.05f;

    // ─── Read-only state ──────────────────────────────────────────────────────

    public bool IsHovered { get; private set; }
    public bool IsSelected { get; private set; }
    public bool IsDragging { get; private set; }

    // ─── Events ───────────────────────────────────────────────────────────────

    [Header("Events")]
    public UnityEvent OnClick;
    public UnityEvent OnHoverEnter;
    public UnityEvent OnHoverExit;
    public UnityEvent OnSelected;
    public UnityEvent OnDeselected;
    public UnityEvent OnDragBegin;
    public UnityEvent OnDragEnd;
    public UnityEvent<Vector3> OnDragDelta;

    // ─── Private ──────────────────────────────────────────────────────────────

    LineRenderer lr;
    Camera mainCam;
    PanScript panScript;
    InterfaceManager interfaceManager;
    ExportModeManager exportModeManager;
    ShapeScript shapeScript;
    LineDrawController lineDrawController;
    LineGenerator lineGenerator;
    PlotManager plotManager;

    // Performance cache: recomputed only when the line's positions change
    Bounds looseBounds;
    int boundsTimer;
    const int BoundsInterval = 8;

    // Drag tracking
    Vector3 dragStartMouseWorld;
    Vector3 dragLastMouseWorld;
    bool mouseDownOnLine;
    bool dragThresholdMet;

    // Colour cache
    bool colourCached;
    Color cachedStart;
    Color cachedEnd;
    bool _isLooped;

    void Awake()
    {
        lr = GetComponent<LineRenderer>();
        mainCam = Camera.main;
    }

    void Start()
    {
        panScript = FindFirstObjectByType<PanScript>();
        interfaceManager = FindFirstObjectByType<InterfaceManager>();
        exportModeManager = FindFirstObjectByType<ExportModeManager>(FindObjectsInactive.Include);
        shapeScript = GetComponent<ShapeScript>();
        lineDrawController = GetComponent<LineDrawController>();
        lineGenerator = GetComponent<LineGenerator>();
        plotManager = FindFirstObjectByType<PlotManager>();
    }

    void Update()
    {
        if (lr == null) return;

        if (panScript != null && panScript.InteractingObj != null && panScript.InteractingObj != gameObject)
            return;

        // Every blocked branch ends any drag, clears hover, resets the press flags and releases
        // the PanScript claim. Without this, a drag started before a UI opened would resume when
        // the UI closed.
        if (ShouldBlockInteraction())
        {
            if (IsDragging) { IsDragging = false; OnDragEnd?.Invoke(); }
            if (IsHovered) TriggerHoverExit();
            mouseDownOnLine = false; dragThresholdMet = false;
            if (panScript != null && panScript.InteractingObj == gameObject)
                panScript.InteractingObj = null;
            return;
        }

        Vector3 mouse = GetMouseWorld();

        if (IsBlockedByHigherDrawingObject(mouse))
        {
            if (IsDragging) { IsDragging = false; OnDragEnd?.Invoke(); }
            if (IsHovered) TriggerHoverExit();
            mouseDownOnLine = false; dragThresholdMet = false;
            if (panScript != null && panScript.InteractingObj == gameObject)
                panScript.InteractingObj = null;
            return;
        }

        RefreshBounds();
        // The bounds test runs first because it is cheap. Its z is set to the bounds centre, so
        // only x and y matter, which matches GetMouseWorld flattening the mouse to z 0.
        bool mouseNear = looseBounds.Contains(new Vector3(mouse.x, mouse.y, looseBounds.center.z))
                      && IsNearLine(mouse);

        // ── Hover ──
        if (mouseNear && !IsHovered) TriggerHoverEnter();
        else if (!mouseNear && IsHovered && !IsDragging) TriggerHoverExit();

        // ── Mouse down ──
        if (Input.GetMouseButtonDown(0))
        {
            // Setting the timer to BoundsInterval makes the next RefreshBounds recompute at once
            // (the pre-increment reaches 9, which is at least 8), so the press is tested against
            // current positions rather than bounds that may be up to seven frames old.
            boundsTimer = BoundsInterval;
            RefreshBounds();
            bool nearNow = looseBounds.Contains(new Vector3(mouse.x, mouse.y, looseBounds.center.z))
                        && IsNearLine(mouse);
            bool blockedByPan = panScript != null
                && panScript.InteractingObj != null
                && panScript.InteractingObj != gameObject;

            // A press only counts when no other object already holds PanScript's claim. Taking the
            // claim here makes other lines and PanScript skip their own handling.
            if (nearNow && !blockedByPan)
            {
                mouseDownOnLine = true;
                dragThresholdMet = false;
                dragStartMouseWorld = mouse;
                dragLastMouseWorld = mouse;
                if (panScript != null) panScript.InteractingObj = gameObject;
            }
        }

        // ── Drag ──
        if (mouseDownOnLine && Input.GetMouseButton(0))
        {
            float dist = Vector3.Distance(mouse, dragStartMouseWorld);

            // If draggable is false, moving past the deadzone never sets dragThresholdMet, so
            // releasing the mouse still counts as a click.
            if (!IsDragging && dist > dragDeadzone && draggable)
            {
                dragThresholdMet = true;
                IsDragging = true;
                OnDragBegin?.Invoke();
            }

            if (IsDragging)
            {
                // The delta is measured from the previous frame's mouse position, not from the
                // drag start, so listeners receive increments to add up. For example, the mouse
                // moves 0.1 then 0.2 and the events carry those two values.
                Vector3 delta = mouse - dragLastMouseWorld;
                if (delta.sqrMagnitude > 0f) OnDragDelta?.Invoke(delta);
                dragLastMouseWorld = mouse;
            }
        }

        // ── Mouse up ──
        if (Input.GetMouseButtonUp(0) && mouseDownOnLine)
        {
            if (IsDragging)
            {
                IsDragging = false;
                OnDragEnd?.Invoke();
            }
            else if (!dragThresholdMet)
            {
                // A click fires only when the press never became a drag, and with
                // autoSelectOnClick on, each click toggles selection.
                OnClick?.Invoke();
                if (autoSelectOnClick)
                {
                    if (IsSelected) Deselect();
                    else Select();
                }
            }

            mouseDownOnLine = false;
            dragThresholdMet = false;
        }


        // ── Click on empty canvas to deselect ──
        if (Input.GetMouseButtonDown(0) && !mouseNear && IsSelected)
            Deselect();
    }

    // ─── Public API ───────────────────────────────────────────────────────────

    public void Select()
    {
        // Select and Deselect do nothing if already in the target state, so their events never
        // fire twice in a row.
        if (IsSelected) return;
        IsSelected = true;
        ApplyColour(selectedColor);
        OnSelected?.Invoke();
    }

    public void Deselect()
    {
        if (!IsSelected) return;
        IsSelected = false;
        // On deselect the colour falls back to hover if the cursor is still on the line, so the
        // line does not flash to normal while hovered.
        ApplyColour(IsHovered ? hoverColor : normalColor);
        OnDeselected?.Invoke();
    }

    public void NotifyColourChanged(Color realColour)
    {
        // Because the cache is overwritten, a later RestoreNormalColour restores this colour
        // instead of the one first read from the renderer.
        normalColor = realColour;

        // Update cache too, so ApplyColour(normalColor) comparisons remain correct
        cachedStart = realColour;
        cachedEnd = realColour;
        colourCached = true;

        if (IsSelected) ApplyColour(selectedColor);
        else if (IsHovered) ApplyColour(hoverColor);
        else ApplyColour(normalColor);
    }

    // ─── Private helpers ──────────────────────────────────────────────────────

    void TriggerHoverEnter()
    {
        // Hover only recolours unselected lines, so the selected colour wins over hover.
        IsHovered = true;
        if (useHighlightColours && !IsSelected) ApplyColour(hoverColor);
        OnHoverEnter?.Invoke();
    }

    void TriggerHoverExit()
    {
        IsHovered = false;
        if (useHighlightColours && !IsSelected) ApplyColour(normalColor);
        OnHoverExit?.Invoke();
    }

    void ApplyColour(Color c)
    {
        // With useHighlightColours off, Select, hover and NotifyColourChanged change state and
        // fire events but leave the colours alone.
        if (!useHighlightColours || lr == null) return;

        // The cache is filled from the renderer only on the first recolour after a clear, so it
        // keeps the pre-highlight colours until RestoreNormalColour empties it.
        if (!colourCached)
        {
            cachedStart = lr.startColor;
            cachedEnd = lr.endColor;
            colourCached = true;
        }

        // ── Emissive spline path ──
        if (lr.material != null && lr.material.IsKeywordEnabled("_EMISSION"))
        {
            lr.material.SetColor("_EmissionColor", c);
        }
        else
        {
            // ── Standard vertex colour path ──
            lr.startColor = c;
            lr.endColor = c;
        }
    }

    public void RestoreNormalColour()
    {
        // Restoring writes vertex colours only and then clears the cache, so the next ApplyColour
        // reads the renderer afresh.
        if (!colourCached) return;
        lr.startColor = cachedStart;
        lr.endColor = cachedEnd;
        colourCached = false;
    }

    bool IsNearLine(Vector3 mouse)
    {
        float threshold = GetThreshold();
        int count = lr.positionCount;

        // Segments run between consecutive points. With fewer than two points the loop body never
        // runs and the line cannot be hit.
        for (int i = 0; i < count - 1; i++)
        {
            if (DistToSegment(mouse, lr.GetPosition(i), lr.GetPosition(i + 1)) <= threshold)
                return true;
        }

        // When IsLooped is set, the closing segment from the last point back to the first is
        // tested as well.
        if (_isLooped && count > 1)
        {
            if (DistToSegment(mouse, lr.GetPosition(count - 1), lr.GetPosition(0)) <= threshold)
                return true;
        }

        return false;
    }

    float GetThreshold()
    {
        // Without zoom scaling the threshold is half the width plus hitPadding plus 0.5. With
        // startWidth 0.2 and hitPadding 0.15 that gives 0.1 + 0.15 + 0.5 = 0.75.
        if (!scaleWithZoom || panScript == null)
            return lr.startWidth * 0.5f + hitPadding + 0.5f;

        float zoom = panScript.CurrentZoom;
        // The zoom position in the min to max range maps linearly onto an extra margin from 0.1 to
        // 3. At the midpoint t is 0.5, zoomExtra is 1.55, and with the figures above the threshold
        // is 1.8.
        float t = Mathf.InverseLerp(panScript.minZoom, panScript.maxZoom, zoom);
        float zoomExtra = Mathf.Lerp(0.1f, 3f, t);
        return lr.startWidth * 0.5f + hitPadding + zoomExtra;
    }

    float DistToSegment(Vector3 pt, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        // Although named lenSq, this holds the plain length. It is squared on the next use, so the
        // projection divides by the squared length.
        float lenSq = ab.magnitude;
        if (lenSq < 0.0001f) return Vector3.Distance(pt, a);
        // The projection is clamped to the segment ends. From a (0,0) to b (4,0), the point (2,3)
        // gives t = 8/16 = 0.5 and distance 3. The point (6,1) gives t = 24/16 = 1.5, clamped to
        // 1, so the distance is √5 ≈ 2.24 to b.
        float t = Mathf.Clamp01(Vector3.Dot(pt - a, ab) / (lenSq * lenSq));
        return Vector3.Distance(pt, a + ab * t);
    }

    void RefreshBounds()
    {
        // The bounds are rebuilt only on every eighth call, or sooner when the timer is preset. An
        // empty line keeps the previous bounds.
        if (++boundsTimer < BoundsInterval) return;
        boundsTimer = 0;

        int count = lr.positionCount;
        if (count == 0) return;

        Vector3 min = lr.GetPosition(0);
        Vector3 max = min;
        for (int i = 1; i < count; i++)
        {
            Vector3 p = lr.GetPosition(i);
            min = Vector3.Min(min, p);
            max = Vector3.Max(max, p);
        }

        // The box grows by twice the pad on each axis. With width 0.2 and hitPadding 0.15 the pad
        // is 1.35, so each axis grows by 2.7, keeping it wider than the hit threshold at low zoom.
        float pad = lr.startWidth + hitPadding + 1f;
        looseBounds = new Bounds((min + max) * 0.5f, (max - min) + Vector3.one * pad * 2f);
    }
    public bool IsLooped
    {
        get => _isLooped;
        set => _isLooped = value;
    }

    Vector3 GetMouseWorld()
    {
        // Camera.main is looked up again if the cached camera is gone, for example after a scene
        // change.
        if (mainCam == null) mainCam = Camera.main;
        Vector3 mouse = mainCam.ScreenToWorldPoint(Input.mousePosition);
        mouse.z = 0f;
        return mouse;
    }

    // Blocks interaction while any UI is open
    bool ShouldBlockInteraction()
    {
        // The manager is searched for again, including inactive objects, on every call until one
        // is found.
        if (exportModeManager == null)
            exportModeManager = FindFirstObjectByType<ExportModeManager>(FindObjectsInactive.Include);

        if (exportModeManager != null)
        {
            // Interaction is blocked while the export manager's own object is active or any of its
            // views is showing, and otherwise while the edit-mode panel is active.
            bool exportActive = exportModeManager.gameObject.activeInHierarchy
                             || exportModeManager.gameObject.activeSelf;

            bool modalOpen = exportModeManager.viewPort != null
                          && exportModeManager.viewPort.activeInHierarchy;

            bool cameraOpen = exportModeManager.cameraView != null
                           && exportModeManager.cameraView.gameObject.activeInHierarchy;

            if (exportActive || modalOpen || cameraOpen) return true;
        }

        // Edit mode active
        if (interfaceManager != null
            && interfaceManager.editModeUI != null
            && interfaceManager.editModeUI.activeSelf)
            return true;

        return false;
    }
    // ─── Sorting order blocking ───────────────────────────────────────────────

    int GetOwnSortingOrder()
    {
        return GetEffectiveSortingOrder(gameObject);
    }

    bool IsBlockedByHigherDrawingObject(Vector3 mouseWorld)
    {
        // Only objects with a strictly higher effective sorting order can block. Equal orders
        // never block, so two lines at the same order both keep their hits.
        int myOrder = GetOwnSortingOrder();

        // ── Text boxes and assets ──
        TextBoxScript[] texts = FindObjectsByType<TextBoxScript>(FindObjectsSortMode.None);
        foreach (TextBoxScript script in texts)
        {
            if (script == null || script.gameObject == gameObject) continue;
            if (!script.gameObject.activeInHierarchy) continue;
            if (GetEffectiveSortingOrder(script.gameObject) <= myOrder) continue;
            if (IsMouseInsideRectTransform(script.GetComponent<RectTransform>())) return true;
        }

        // Shapes tagged Asset are checked first with their rectangles, then untagged shapes in a
        // second pass.
        ShapeScript[] shapes = FindObjectsByType<ShapeScript>(FindObjectsSortMode.None);
        foreach (ShapeScript script in shapes)
        {
            if (script == null || script.gameObject == gameObject) continue;
            if (!script.gameObject.activeInHierarchy) continue;
            if (!script.gameObject.CompareTag("Asset")) continue;
            if (GetEffectiveSortingOrder(script.gameObject) <= myOrder) continue;
            if (IsMouseInsideRectTransform(script.GetComponent<RectTransform>())) return true;
        }

        // Shapes
        shapes = FindObjectsByType<ShapeScript>(FindObjectsSortMode.None);
        foreach (ShapeScript script in shapes)
        {
            if (script == null || script.gameObject == gameObject) continue;
            if (!script.gameObject.activeInHierarchy) continue;
            if (script.gameObject.CompareTag("Asset")) continue;
            if (GetEffectiveSortingOrder(script.gameObject) <= myOrder) continue;
            if (IsMouseInsideRectTransform(script.GetComponent<RectTransform>())) return true;
        }

        // ── Lines ──
        LineDrawController[] drawnLines = FindObjectsByType<LineDrawController>(FindObjectsSortMode.None);
        foreach (LineDrawController script in drawnLines)
        {
            if (script == null || script.gameObject == gameObject) continue;
            if (!script.gameObject.activeInHierarchy) continue;
            if (GetEffectiveSortingOrder(script.gameObject) <= myOrder) continue;

            // Only block against lines whose centre corridor covers the mouse —
            // NOT the rectangle, so lines that merely overlap a larger shape
            // bounding box don't steal hits from this line.
            SmartLineRenderer otherSlr = script.GetComponent<SmartLineRenderer>();
            // The other line's own IsNearLine is used, so its zoom-scaled threshold and loop
            // closure apply, rather than its rectangle.
            if (otherSlr != null && otherSlr.IsMouseNearLineForBlocking(mouseWorld))
                return true;
        }

        LineGenerator[] generators = FindObjectsByType<LineGenerator>(FindObjectsSortMode.None);
        foreach (LineGenerator script in generators)
        {
            if (script == null || script.gameObject == gameObject) continue;
            if (!script.gameObject.activeInHierarchy) continue;
            if (GetEffectiveSortingOrder(script.gameObject) <= myOrder) continue;

            // For a generator, a hit on its mesh (via PlotManager) blocks first. Otherwise its
            // renderer is tested with a fixed threshold built from this object's hitPadding, with
            // no zoom scaling and no loop closure.
            if (plotManager != null && plotManager.IsPointInMesh(mouseWorld, script))
                return true;

            LineRenderer targetLr = script.LR;
            if (targetLr != null && IsNearRenderer(targetLr, mouseWorld))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Lets another line's blocking check ask this line for a hit using this line's own threshold
    /// and loop setting.
    /// </summary>
    public bool IsMouseNearLineForBlocking(Vector3 mouseWorld)
    {
        return IsNearLine(mouseWorld);
    }

    bool IsNearRenderer(LineRenderer targetLr, Vector3 mouseWorld)
    {
        if (targetLr == null) return false;

        float threshold = targetLr.startWidth * 0.5f + hitPadding + 0.5f;
        int count = targetLr.positionCount;

        for (int i = 0; i < count - 1; i++)
        {
            if (DistToSegment(mouseWorld, targetLr.GetPosition(i), targetLr.GetPosition(i + 1)) <= threshold)
                return true;
        }

        return false;
    }

    int GetEffectiveSortingOrder(GameObject obj)
    {
        // The order is taken from the first match in this sequence: LineDrawController,
        // LineGenerator, ShapeScript, a Canvas on the object or a parent, a Renderer, and finally
        // 0. So a line with a controller reports the controller's order, not its renderer's.
        if (obj == null) return 0;

        LineDrawController lineController = obj.GetComponent<LineDrawController>();
        if (lineController != null) return lineController.sortingOrder;

        LineGenerator lineGen = obj.GetComponent<LineGenerator>();
        if (lineGen != null) return lineGen.sortingOrder;

        ShapeScript shape = obj.GetComponent<ShapeScript>();
        if (shape != null) return shape.sortingOrder;

        Canvas canvas = obj.GetComponent<Canvas>();
        if (canvas == null) canvas = obj.GetComponentInParent<Canvas>();
        if (canvas != null) return canvas.sortingOrder;

        Renderer rend = obj.GetComponent<Renderer>();
        if (rend != null) return rend.sortingOrder;

        return 0;
    }

    bool IsMouseInsideRectTransform(RectTransform rt)
    {
        if (rt == null) return false;

        Canvas canvas = rt.GetComponentInParent<Canvas>();
        Camera uiCamera = null;

        // Screen-space overlay canvases need a null camera for the screen-point test. Other modes
        // use the canvas camera, falling back to the cached main camera.
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            uiCamera = canvas.worldCamera != null ? canvas.worldCamera : mainCam;
        }

        return RectTransformUtility.RectangleContainsScreenPoint(rt, Input.mousePosition, uiCamera);
    }
}
