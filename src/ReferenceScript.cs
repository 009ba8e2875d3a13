/*
 * Drives a draggable label on a pipe line that shows "Size Material Length" in a TextMeshPro input
 * field, with a backing panel sized to fit the text. Start caches scene managers and records the
 * current values and style as baselines. An edit ends in OnInputFieldEndEdit, which parses the
 * text into Size, Material and Length, rebuilds the text and records an undo action when the
 * values differ from the baselines. Drag starts a move, Update moves the box inside the bound
 * overlay each frame, and Drop records a position action if it moved. Style baselines are
 * refreshed after recording or after ApplyGlobalTextStyle, so later diffs catch only new changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ReferenceScript : MonoBehaviour
{


    [Header("Input")]
    public TMP_InputField PipeReference;

    [Header("Binded Dots")]
    public GameObject dot1;
    public GameObject dot2;

    [Header("References")]
    public string Size;
    public string Material;
    public string Length;

    [Header("Previous")]
    public string prevSize = "";
    public string prevMaterial = "";
    public string prevLength = "";

    [Header("Overlay & Visuals")]
    public RectTransform ReferenceBox;
    public GameObject BindedOverlay;
    public GameObject Border;

    private RectTransform overlayRect;
    /// <summary>
    /// World-space gap between the box and the pointer at drag start, added back each frame so the
    /// box keeps its grip point instead of jumping under the cursor.
    /// </summary>
    private Vector3 offset;
    /// <summary>
    /// Camera chosen in Drag and reused by Update, so every frame of the drag measures the pointer
    /// in the same space.
    /// </summary>
    private Camera dragCam;
    /// <summary>
    /// Local position before the current drag; Drop compares against it to decide whether a move
    /// happened.
    /// </summary>
    private Vector3 prevRefPos;
    private bool isDragging = false;
    private bool isSelected = false;

    public bool IsHighlightEnabled = false;

    [Header("Drag & Snap Settings")]
    [Tooltip("World units to lift the reference above the overlay on start/update")]
    public float startLift = 12f;
    [Tooltip("Extra horizontal slack (world units) when clamping inside overlay")]
    public float extraW = 10f;
    [Tooltip("Extra vertical slack (world units) when clamping inside overlay")]
    public float extraH = 30f;
    [Tooltip("World‐space threshold to auto‐snap back to center axis")]
    public float snapThreshold = 5f;
    [SerializeField]
    private Vector2 _paddingMultiplier = new Vector2(0.2f, 0.1f);

    public Color HighlightColor = Color.yellow;

    [Header("Previous Style")]
    public FontStyles prevFontStyles;
    public float     prevFontSize;
    public Color     prevFontColor;
    public bool      prevHighlightActive;
    public Color     prevHighlightColor;

    private TextEditor textscript;
    PanScript           pannerscript;
    DrainageTool        draintool;
    SelectionManager    selectionmanager;
    LinePropertiesManager linePropertiesmanger;
    PenCanvas           canvas;
    SaveManager         saveManager;
    [SerializeField] private lineController lc;

    public bool isRestoring = false;
    public bool isBeingDeleted = false;

    [HideInInspector] public Vector3? PendingLegacyWorldPos;

    /// <summary>
    /// Makes SnapshotPrevValuesOnce capture baselines only once per edit; OnInputFieldEndEdit
    /// clears it.
    /// </summary>
    private bool panelEditSnapshotTaken = false;

    private void Start()
    {
        if (BindedOverlay != null)
            overlayRect = BindedOverlay.GetComponent<RectTransform>();

        textscript = FindFirstObjectByType<TextEditor>();
        pannerscript = FindFirstObjectByType<PanScript>();
        draintool = FindFirstObjectByType<DrainageTool>();
        linePropertiesmanger = FindFirstObjectByType<LinePropertiesManager>();
        canvas = FindFirstObjectByType<PenCanvas>();
        selectionmanager = FindFirstObjectByType<SelectionManager>();
        saveManager = FindFirstObjectByType<SaveManager>();

        // The owning line controller sits three levels up: the parent of this object's
        // grandparent. The record methods read lc.code, so this lookup must resolve.
        lc = transform.parent.parent.transform.parent.GetComponent<lineController>();

        prevRefPos = ReferenceBox.localPosition;
        // A left click on the canvas ends selection, so clicking away from the label stops
        // editing.
        canvas.OnPenCanvasLeftClickEvent += OnDeselect;
        PipeReference.onValueChanged.AddListener(_ => { ResizeRectTransform(); });
        // Ending an edit parses the typed text, rebuilds it and records the change.
        PipeReference.onEndEdit.AddListener(_ => OnInputFieldEndEdit(openTextEditor: true));
        // Stays read-only until OnClick, so hovering or dragging cannot type into it.
        PipeReference.readOnly = true;
        ResizeRectTransform();
        
        // Baselines start equal to the loaded values, so ending an edit without changes records
        // nothing.
        prevSize = Size;
        prevMaterial = Material;
        prevLength = Length;

        // Previous Font snapshot to color and style
        prevFontStyles = PipeReference.textComponent.fontStyle;
        prevFontSize   = PipeReference.textComponent.fontSize;
        prevFontColor = PipeReference.textComponent.color;
        prevHighlightActive = PipeReference.GetComponent<Image>().enabled;
        prevHighlightColor = PipeReference.GetComponent<Image>().color;
    }

    void Update()
    {
        if (isDragging)
        {
            // Outside Select mode the frame is skipped while isDragging stays set, so the box
            // neither moves nor drops until the mode returns.
            if (selectionmanager.currentMode != SelectionManager.Mode.Select)
                return;

            if (Input.GetMouseButtonUp(0))
            {
                Drop();
            }
            else
            {
                // 1) Compute raw world‐pos
                Vector3 rawPos = PointerPosition(dragCam) + offset;
                rawPos.z = 0f;
                // 2) Clamp & snap it inside the overlay
                ReferenceBox.position = ClampAndSnapToOverlay(rawPos);
            }
        }
    }

    /// <summary>
    /// The mouse in the canvas's space: through cam, or in screen pixels for an overlay canvas
    /// (null cam).
    /// </summary>
    private static Vector3 PointerPosition(Camera cam)
    {
        // For an overlay canvas the raw screen pixel position is used directly, matching the
        // canvas's own space; z is zeroed either way.
        Vector3 pointer = cam != null ? cam.ScreenToWorldPoint(Input.mousePosition) : Input.mousePosition;
        pointer.z = 0f;
        return pointer;
    }

    public void Drag()
    {
        if (!HasReference()) return;
        if (selectionmanager.currentMode != SelectionManager.Mode.Select)
            return;

        prevRefPos = ReferenceBox.localPosition;

        // Only start a drag if pressing on the reference itself (or its children)
        Canvas rootCanvas = ReferenceBox.GetComponentInParent<Canvas>();
        Camera cam = (rootCanvas.renderMode == RenderMode.ScreenSpaceCamera || rootCanvas.renderMode == RenderMode.WorldSpace)
            ? (rootCanvas.worldCamera ?? Camera.main)
            : null;
        if (!RectTransformUtility.RectangleContainsScreenPoint(ReferenceBox, Input.mousePosition, cam))
            return;

        Vector3 pointerWorld = PointerPosition(cam);
        // Example: box at (100,50) and pointer at (90,40) gives offset (10,10).
        offset = ReferenceBox.position - pointerWorld;
        offset.z = 0f;
        dragCam = cam;
        isDragging = true;
        // Flags the drainage tool while dragging; Drop clears it.
        draintool.NodeHovering = true;
    }

    public void Drop()
    {
        isDragging = false;
        draintool.NodeHovering = false;
        // A press and release without movement records no action.
        if (ReferenceBox.localPosition != prevRefPos)
        {
            recordReferencePositionAction();
        }
        prevRefPos = ReferenceBox.localPosition;
        OnDeselect();
    }
    public void OnClick()
    {
        if (!HasReference()) return;
        if (selectionmanager.currentMode != SelectionManager.Mode.Select)
            return;
        isSelected = true;
        // Enables and focuses the field for typing and hands it to the shared text editor for
        // styling.
        PipeReference.enabled = true;
        PipeReference.readOnly = false;
        PipeReference.ActivateInputField();

        RectTransform itemRect = PipeReference.GetComponent<RectTransform>();
        textscript.SendInputField(PipeReference, itemRect);
    }

    public void OnDeselect()
    {
        // Returns early when not selected, so the many canvas clicks that reach here do nothing.
        if (!isSelected) return;

        PipeReference.enabled = false;
        PipeReference.readOnly = true;
        isSelected = false;
        Border.SetActive(false);

        if (textscript != null) // Text editor closing
            textscript.CloseEditor();
    }


    public void Hover()
    {
        if (!HasReference()) return;
        // While selected, hovering leaves the border and the panner's interacting object
        // untouched.
        if (!isSelected)
        {
            pannerscript.InteractingObj = gameObject;
            Border.SetActive(true); // Declaring the text has been Hovered
        }
    }

    public void HoverExit()
    {
        // The border and interacting object stay while dragging, even when the pointer slips off
        // the label.
        if (!isSelected && !isDragging)
        {
            pannerscript.InteractingObj = null;
            Border.SetActive(false); // Declaring the text has been unHovered
        }
    }

    public void UpdateOverlay()
    {
        // Skips auto-positioning while a saved layout is restored.
        if (isRestoring) return; // Skip auto-positioning while restoring a saved layout

        if (BindedOverlay != null)
            overlayRect = BindedOverlay.GetComponent<RectTransform>();

        if (overlayRect == null)
            return;

        // An empty label is parked startLift units above its parent's origin.
        if ((PipeReference == null || string.IsNullOrWhiteSpace(PipeReference.text)) && !isRestoring)
            ReferenceBox.localPosition = Vector3.up * startLift;

        ResizeRectTransform();
    }

    public void ResizeRectTransform()
    {
        if (PipeReference.textComponent == null)
            return;

        // Forces a mesh and canvas rebuild so GetRenderedValues reflects text changed this frame
        // rather than the previous layout.
        PipeReference.textComponent.havePropertiesChanged = true;
        PipeReference.textComponent.ForceMeshUpdate();
        Canvas.ForceUpdateCanvases();

        Vector2 textSize = PipeReference.textComponent.GetRenderedValues(false);

        // Example: font size 20 with multiplier (0.2, 0.1) gives paddingX 20×0.2×1.6 = 6.4 and
        // paddingY 20×0.1×1.4 = 2.8, so text 100×20 becomes a box of 106.4×22.8.
        float padding = PipeReference.textComponent.fontSize;
        float paddingX = padding * _paddingMultiplier.x * 1.6f; // Horizontal padding
        float paddingY = padding * _paddingMultiplier.y * 1.4f; // Vertical padding

        Vector2 newSize = new Vector2(textSize.x + paddingX, textSize.y + paddingY);

        // Clamp to at least one text line high
        float minHeight = Mathf.Max(newSize.y, 10f);

        // Stretch the first child and its children over the input field
        if (PipeReference.transform.GetChild(0) is RectTransform phRt)
        {
            phRt.anchorMin = Vector2.zero;
            phRt.anchorMax = Vector2.one;
            phRt.offsetMin = Vector2.zero;
            phRt.offsetMax = Vector2.zero;

            foreach (RectTransform child in phRt)
            {
                child.anchorMin = Vector2.zero;
                child.anchorMax = Vector2.one;
                child.offsetMin = Vector2.zero;
                child.offsetMax = Vector2.zero;
            }
        }

        ReferenceBox.sizeDelta = new Vector2(newSize.x, minHeight);
        // Runs after every resize, so interactivity always follows whether the text is empty.
        ToggleReference();
    }

    public void ToggleReference()
    {
        bool hasValue = (PipeReference != null && !string.IsNullOrWhiteSpace(PipeReference.text));

        Image panelImg = ReferenceBox.GetComponent<Image>();
        if (panelImg != null)
        {
            panelImg.enabled = hasValue;
            panelImg.raycastTarget = hasValue;
        }

        PipeReference.interactable = hasValue;

        // The text graphic never takes raycasts, so pointer events land on the panel graphics, and
        // only while there is text.
        foreach (var graphic in ReferenceBox.GetComponentsInChildren<Graphic>(true))
        {

            if (graphic == PipeReference.textComponent) // The text
            {
                graphic.raycastTarget = false;
            }
            else
            {
                graphic.raycastTarget = hasValue;
            }
        }

        // Clearing the text also ends any drag, selection, hover ownership and border, so an empty
        // label cannot remain active.
        if (!hasValue)
        {
            isDragging = false;

            if (isSelected)
                OnDeselect();

            if (pannerscript != null && pannerscript.InteractingObj == gameObject)
                pannerscript.InteractingObj = null;

            if (Border != null)
                Border.SetActive(false);
        }
    }

    public void UpdateReferences(bool openTextEditor = true)
    {
        List<string> parts = new List<string>();

        // Example: Size "110", Material "PVC", Length "12m" gives "110Ø  PVC  12m", joined with
        // two spaces; a blank part is left out along with its separator.
        if (!string.IsNullOrWhiteSpace(Size))     parts.Add(Size + "Ø");
        if (!string.IsNullOrWhiteSpace(Material)) parts.Add(Material);
        if (!string.IsNullOrWhiteSpace(Length))   parts.Add(Length);

        PipeReference.text = string.Join("  ", parts);
        ResizeRectTransform();

        if (openTextEditor)
        {
            RectTransform itemRect = PipeReference.gameObject.GetComponent<RectTransform>();
            textscript?.SendInputField(PipeReference, itemRect);
        }

        if (saveManager != null)
            saveManager.hasUnsavedChanges = true;
    }

    // Parses a single-line "Size Material Length" string.
    public void ParsePipeReferenceInput()
    {
        // Splits on single spaces; the empty tokens left by the two-space separator are skipped
        // below.
        string[] tokens = PipeReference.text?.Split(' ') ?? new string[0];

        string newSize = "";
        string newMaterial = "";
        string newLength = "";

        foreach (var token in tokens)
        {
            if (string.IsNullOrWhiteSpace(token)) continue;
            string tkTrimmed = token.Trim();

            // Example: "110Ø" sets Size to "110"; "~12m" strips to "12m", starts with a digit and
            // becomes Length "~12m" with its prefix kept; "PVC" becomes Material. A later token of
            // the same kind overwrites an earlier one, so "PVC steel" yields Material "steel".
            if (tkTrimmed.EndsWith("Ø"))
            {
                // Diameter
                newSize = tkTrimmed.TrimEnd('Ø');
            }
            else
            {
                // Strip common prefix operators, then decide by content:
                // digit start → length, otherwise → material
                string stripped = tkTrimmed.TrimStart('~', '≈', '<', '>', '≤', '≥');
                if (stripped.Length > 0 && char.IsDigit(stripped[0]))
                    newLength = tkTrimmed;
                else
                    newMaterial = tkTrimmed;
            }
        }

        // Assign the parsed components to your public fields
        Size     = newSize;
        Material = newMaterial;
        Length   = newLength;
    }

    public void OnInputFieldEndEdit(bool openTextEditor = true)
    {
        // While the label is being deleted, edits are neither parsed nor recorded, so
        // CommitReferenceBeforeDelete's restored values stay as set.
        if (isBeingDeleted) return;

        ResizeRectTransform();

        if (string.IsNullOrWhiteSpace(PipeReference.text))
        {
            Image panelImg = PipeReference.GetComponent<Image>();
            if (panelImg != null)
                panelImg.enabled = false;
        }

        // Order matters: parse the typed text, rebuild it in normal form, then diff against the
        // baselines.
        ParsePipeReferenceInput();
        UpdateReferences(openTextEditor);
        recordReferenceValueAction();
        panelEditSnapshotTaken = false;
    }

    public void recordReferenceValueAction()
    {
        // Only a real value produces an action.
        if (string.IsNullOrEmpty(Size) && string.IsNullOrEmpty(Material) && string.IsNullOrEmpty(Length))
            return;

        if ((prevSize != Size || prevMaterial != Material || prevLength != Length)
            && ActionManager.Instance != null)
        {
            var data = new ActionManager.lineReferencePayload
            {
                objectCode = lc.code,
                referenceName = gameObject.name,
                prevSize = prevSize,
                prevMaterial = prevMaterial,
                prevLength = prevLength,
                newSize = Size,
                newMaterial = Material,
                newLength = Length
            };
            ActionManager.Instance.AddAction("[Line Reference] Value Change", ActionManager.ActionType.Reference, JsonUtility.ToJson(data), "Line");
            // Baselines advance only after an action is recorded, so the next diff starts from
            // these values.
            prevSize = Size;
            prevMaterial = Material;
            prevLength = Length;
        }
    }

    public void recordReferencePositionAction()
    {
        if (ActionManager.Instance != null)
        {
            var data = new ActionManager.MovePayload
            {
                objectCode = lc.code,
                referenceName = gameObject.name,
                prevPosition = prevRefPos,
                newPosition = ReferenceBox.localPosition
            };

            // Position actions store local positions, which is the space
            // ReferenceBox.localPosition is read and compared in.
            ActionManager.Instance.AddAction("[Line Reference] Position Change", ActionManager.ActionType.Move, JsonUtility.ToJson(data), "LineRef");
        }
    }


    public void recordReferenceStyleAction()
    {
        // Current vals
        var tmp = PipeReference.textComponent;
        var panelImg = PipeReference.GetComponent<UnityEngine.UI.Image>();

        FontStyles curStyles = tmp.fontStyle;
        float   curSize   = tmp.fontSize;
        Color   curColor  = tmp.color;
        Color   curHLCol  = panelImg.color;
        bool    curHLAct  = panelImg.enabled;

        // Highlight toggles are text-style actions only while that field is
        // focused in the text editor.
        bool hlTransExpected = prevHighlightActive != curHLAct
                            && textscript != null
                            && textscript.currentInputField == PipeReference;

        // Only record if something actually changed
        var changed = new System.Collections.Generic.List<string>();
        if (prevFontStyles != curStyles) changed.Add($"FontStyle: {prevFontStyles}→{curStyles}");
        // Font size uses an epsilon comparison; the other properties use exact equality.
        if (Mathf.Abs(prevFontSize - curSize) > Mathf.Epsilon) changed.Add($"FontSize: {prevFontSize}→{curSize}");
        if (prevFontColor != curColor)      changed.Add($"FontColor: {ColorUtility.ToHtmlStringRGBA(prevFontColor)}→{ColorUtility.ToHtmlStringRGBA(curColor)}");
        if (prevHighlightColor != curHLCol) changed.Add($"HighlightColor: {ColorUtility.ToHtmlStringRGBA(prevHighlightColor)}→{ColorUtility.ToHtmlStringRGBA(curHLCol)}");
        if (hlTransExpected)                changed.Add($"HighlightActive: {prevHighlightActive}→{curHLAct}");

        // Nothing is recorded when no property changed, and the baselines then stay as they are.
        if (changed.Count == 0 || ActionManager.Instance == null)
            return;

        var data = new ActionManager.TextStylePayload
        {
            objectCode            = lc.code,
            referenceName         = gameObject.name,
            prevFontStyles        = prevFontStyles,
            newFontStyles         = curStyles,
            prevFontSize          = prevFontSize,
            newFontSize           = curSize,
            prevFontColor         = prevFontColor,
            newFontColor          = curColor,
            prevHighlightEnabled  = prevHighlightActive,
            newHighlightEnabled   = curHLAct,
            prevHighlightColor    = prevHighlightColor,
            newHighlightColor     = curHLCol
        };
        ActionManager.Instance.AddAction(
            "[Line Reference] Style Change",
            ActionManager.ActionType.Edit,
            JsonUtility.ToJson(data), "LineRef"
        );

        // Update baselines
        prevFontStyles   = curStyles;
        prevFontSize     = curSize;
        prevFontColor    = curColor;
        prevHighlightActive = curHLAct;
        prevHighlightColor = curHLCol;
    }

    public bool IsHighlight()
    {
        var panelImg = PipeReference.GetComponent<UnityEngine.UI.Image>();
        // A highlight counts only if its image is enabled and not fully transparent.
        return panelImg.enabled && panelImg.color.a > 0f;
    }

    public string GetHighlightColAsHex()
    {
        var img = PipeReference.GetComponent<UnityEngine.UI.Image>();
        // Uses RGB only, so alpha is dropped from the hex string.
        return "#" + ColorUtility.ToHtmlStringRGB(img.color);
    }
    public string GetTextColAsHex()
    {
        return "#" + ColorUtility.ToHtmlStringRGB(PipeReference.textComponent.color);
    }

     public void SetHighlightColFromHex(string hex)
    {
        // An unparsable string leaves the color unchanged.
        if (ColorUtility.TryParseHtmlString(hex, out Color col))
        {
            var img = PipeReference.GetComponent<UnityEngine.UI.Image>();
            img.color = col;
        }
    }
    private bool HasReference()
    {
        return PipeReference != null && !string.IsNullOrWhiteSpace(PipeReference.text);
    }

    private Vector3 ClampAndSnapToOverlay(Vector3 worldPos)
    {
        if (overlayRect == null)
            return worldPos;

        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. The axes below
        // come from the edges, so clamping follows a rotated overlay.
        overlayRect.GetWorldCorners(corners);

        // Compute center, local X‐axis, local Y‐axis
        Vector3 center     = (corners[0] + corners[2]) * 0.5f;
        Vector3 localXAxis = (corners[3] - corners[0]).normalized; 
        Vector3 localYAxis = (corners[1] - corners[0]).normalized; 

        // Half‐width and half‐height from center to the two side edges
        float halfW = Vector3.Distance(corners[0], corners[3]) * 0.5f;
        float halfH = Vector3.Distance(corners[0], corners[1]) * 0.5f;

        // Example: a 200×40 overlay gives halfW 100 and halfH 20; with extraW 10 and extraH 30,
        // the box may sit up to ±110 along the overlay's X and ±50 along its Y from the center.
        float maxDX = halfW + extraW;
        float maxDY = halfH + extraH;

        Vector3 deltaWorld = worldPos - center;
        float rawX = Vector3.Dot(deltaWorld, localXAxis);
        float rawY = Vector3.Dot(deltaWorld, localYAxis);

        float clampX = Mathf.Clamp(rawX, -maxDX, +maxDX);
        float clampY = Mathf.Clamp(rawY, -maxDY, +maxDY);

        // Example: with snapThreshold 5, a clamped Y of 3 becomes 0 and lands on the center line;
        // a Y of 6 is kept.
        if (Mathf.Abs(clampY) < snapThreshold)
            clampY = 0f;

        return center + localXAxis * clampX + localYAxis * clampY;
    }

    public void SnapshotPrevValuesOnce()
    {
        // Only the first call per edit sets the baselines, so repeated calls keep the values from
        // before the edit began.
        if (panelEditSnapshotTaken) return;
        prevSize = Size;
        prevMaterial = Material;
        prevLength = Length;
        panelEditSnapshotTaken = true;
    }
    public void CommitReferenceBeforeDelete()
    {
        // Set first, so any later OnInputFieldEndEdit returns early and does not record the
        // restored values.
        isBeingDeleted = true;

        // Reverts to the last recorded values, discarding edits that were never recorded.
        Size       = prevSize;
        Material   = prevMaterial;
        Length     = prevLength;

        // Reconstruct PipeReference and resize the panel, but don’t open the editor
        UpdateReferences(false);
        Debug.Log($"Commiting reference before delete. Size: {Size} | Material: {Material} | Length: {Length}");
    }

    public void ApplyGlobalTextStyle(GlobalTextSettings global)
    {
        if (PipeReference == null || PipeReference.textComponent == null || global == null)
            return;

        // 1) Grab our TMP and highlight‐image
        var tmp = PipeReference.textComponent;
        var img = PipeReference.GetComponent<UnityEngine.UI.Image>();

        // 2) Font size
        float computedSize = global.GetGlobalFontSize();
        tmp.fontSize = computedSize;

        // 3) Styles
        FontStyles styles = FontStyles.Normal;
        if (global.GlobalIsBold)      styles |= FontStyles.Bold;
        if (global.GlobalIsItalic)    styles |= FontStyles.Italic;
        if (global.GlobalIsUnderline) styles |= FontStyles.Underline;
        tmp.fontStyle = styles;

        // 4) Text color
        tmp.color = global.GlobalTextColor;

        // 5) “Highlight” is just the Image panel behind it:
        //    we toggle its presence under the TMP and color it.
        if (img != null)
        {
            // Global highlight state fully overrides this label's enabled flag and color.
            img.enabled     = global.GlobalIsHighlight;
            img.color       = global.GlobalHighlightColor;
        }

        // 6) Re‐compute geometry & mesh so everything lines up
        tmp.havePropertiesChanged = true;
        tmp.ForceMeshUpdate();
        Canvas.ForceUpdateCanvases();
        ResizeRectTransform();

        // 7) Snapshot these as “baseline” so later diffs only catch single‐point tweaks:
        prevFontSize        = tmp.fontSize;
        prevFontStyles      = tmp.fontStyle;
        prevFontColor       = tmp.color;
        prevHighlightActive = (img != null && img.enabled);
        prevHighlightColor  = (img != null ? img.color : Color.clear);
    }
}
