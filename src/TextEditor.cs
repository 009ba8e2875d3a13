/*
 * Drives a floating text-formatting panel for whichever TMP input field is currently bound,
 * covering font size, bold, italic, underline, text colour and a highlight fill. SendInputField
 * binds a field, picks a screen spot for the panel that avoids screen edges and obstacle rects,
 * opens it, and points an arrow at the target. Every click handler first snapshots undo data
 * through SavePreviousState, then changes the bound field and calls UpdateRelatedComponents so the
 * owning object resizes and records an edit. The input's tag ("TextBox", "ChamberText",
 * "LineText", "DefectLabel", "Dimension") chooses which parent component holds the highlight and
 * the undo history. While the shared colour picker is open, Update copies its colour into the
 * field every frame, and RevertColor restores the colour saved when the picker opened.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextEditor : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private UIServiceHub app;
    /// <summary>
    /// Defaults applied by ApplyGlobalSettingsToInput when a bound field has no text yet.
    /// </summary>
    public GlobalTextSettings globalSettings;

    [Header("UI Elements")]
    public GameObject editorPanel;
    [SerializeField] private ColorSelector colorPicker;
    [SerializeField] private TMP_InputField textSizeInput;
    [SerializeField] private TextMeshProUGUI boldOption;
    [SerializeField] private TextMeshProUGUI italicOption;
    [SerializeField] private TextMeshProUGUI underlineOption;
    [SerializeField] private TextMeshProUGUI highlightOption;
    [SerializeField] private Image textColorPreview;
    [SerializeField] private GameObject highlightColorPanel;
    [SerializeField] private Image highlightColorPreview;

    [Header("Arrows")]
    public GameObject topArrowIndicator;
    public GameObject bottomArrowIndicator;

    public RectTransform topArrowContainer;
    public RectTransform bottomArrowContainer;
    public RectTransform topArrowRect;
    public RectTransform bottomArrowRect;

    [Header("Text Settings")]
    public TMP_InputField currentInputField;
    /// <summary>
    /// The four flags mirror the bound field's style. UpdateUIFromCurrentInput reads them from the
    /// field, and ApplyStyles writes them back as one combined FontStyles value.
    /// </summary>
    public bool isBold;
    public bool isItalic;
    public bool isUnderline;
    public bool isHighlight;

    /// <summary>
    /// Size as shown in the size box. For "ChamberText" fields the text component holds ten times
    /// this value.
    /// </summary>
    public float fontSize = 10f;
    public Color textColor = Color.black;
    public Color highlightColor = Color.yellow;

    /// <summary>
    /// Colour captured when a picker session starts, so RevertColor can put it back.
    /// </summary>
    Color previousColor;
    /// <summary>
    /// At most one of these two flags is set at a time. They tell UpdateColorPickers which target
    /// receives the picker's live colour.
    /// </summary>
    bool isTextColorActive = false;
    bool isHighlightColorActive = false;

    /// <summary>
    /// Clamp range used when a size is typed or stepped. The display in UpdateUIFromCurrentInput
    /// uses a wider 1 to 999 clamp.
    /// </summary>
    private const int MinFontSize = 4;
    private const int MaxFontSize = 600;
    /// <summary>
    /// While false, both OpenEditor and SendInputField return without doing anything.
    /// </summary>
    public bool isEditorReady = true;

    #region Initialization
    /// <summary>
    /// Starts with the panel and the picker hidden.
    /// </summary>
    void Start() { InitializeUI(); }
    /// <summary>
    /// Polls the picker every frame, so colour changes show in the field while the user drags.
    /// </summary>
    void Update() { UpdateColorPickers(); }
    void OnDestroy() { StopAllCoroutines(); }
    private void InitializeUI()
    {
        colorPicker.gameObject.SetActive(false);
        editorPanel.SetActive(false);

        isEditorReady = true;
    }

    /// <summary>
    /// Drops the binding before closing, so later clicks on the style handlers return early.
    /// </summary>
    public void OnDeselect()
    {
        if (currentInputField != null)
        {
            currentInputField = null;
        }
        CloseEditor();
    }
    #endregion

    #region Editor Toggling
    /// <summary>
    /// Opening from here passes a zero position, so the panel stays wherever it last was.
    /// </summary>
    public void ToggleTextEditor()
    {
        if (editorPanel.activeSelf)
        {
            CloseEditor();
        }
        else
        {
            OpenEditor(Vector2.zero);
        }
    }


    /// <summary>
    /// Vector2.zero is treated as "no position", and any other value moves the panel's transform.
    /// </summary>
    public void OpenEditor(Vector2 targetPos)
    {
        if (app.tb.EditPrompt.activeSelf || !isEditorReady)
        {
            return;
        }
        // Stops any coroutines still running on this component before the panel is reused.
        StopAllCoroutines();
        editorPanel.SetActive(true);

        if (app.ShapeEditor != null)
        {
            app.ShapeEditor.HideShapeEditor();
        }

        if (targetPos != Vector2.zero)
        {
            editorPanel.transform.position = targetPos;
        }
        else
        {
            Debug.LogWarning("[Text Editor] Target position not set...");
        }
        UpdateUIFromCurrentInput();
    }

    /// <summary>
    /// Clearing both colour flags stops Update from pushing picker colours into a field after the
    /// panel closes.
    /// </summary>
    public void CloseEditor()
    {
        if (!editorPanel.activeSelf) return;
        colorPicker.gameObject.SetActive(false);
        isTextColorActive = false;
        isHighlightColorActive = false;
        editorPanel.SetActive(false);
    }

    #endregion
    #region Position And Anchoring

    /// <summary>
    /// Positions the editor panel above/below a target RectTransform and binds it to the given input field.
    /// </summary>
    /// <remarks>
    /// This method:
    /// <list type="bullet">
    /// <item>Exits early while the edit prompt is open or the editor is not ready</item>
    /// <item>Calculates screen position using customPos or anchors to text box</item>
    /// <item>Positions top/bottom arrows to point at text box, or hides them for a custom position</item>
    /// <item>Loads font settings from existing text or applies global defaults</item>
    /// </list>
    /// </remarks>
    public void SendInputField(TMP_InputField inputField, RectTransform textBoxRect, List<RectTransform> obstacles = null, Vector2? customPos = null)
    {
        // Same guard as OpenEditor. Returning here keeps the previous field bound.
        if (app.tb.EditPrompt.activeSelf || !isEditorReady)
        {
            return;
        }
        currentInputField = inputField;
        // The picker gets the same field so its own edits target the same input.
        colorPicker.currentInputField = inputField;

        // The placement is computed even when a custom position is supplied, because the fitsAbove
        // result is only discarded later.
        Vector2 cPos = CalculateToScreenPos(textBoxRect, out bool fitsAbove, obstacles);

        // Arrows are suppressed when using a custom position
        bool usePositionCenter = false;
        if (customPos.HasValue)
        {
            cPos = customPos.Value;
            usePositionCenter = true;
        }
        // OpenEditor also refreshes the controls from the field, before the global-settings branch
        // below may overwrite them.
        OpenEditor(cPos);

        // Forces the layout to rebuild now, so the arrow containers have their final widths before
        // the arrow is clamped against them.
        LayoutRebuilder.ForceRebuildLayoutImmediate(
            editorPanel.GetComponent<RectTransform>());

        if (usePositionCenter)
        {
            AlignArrowToCenter();
        }
        else
        {
            AlignArrowToTargetNow(textBoxRect, fitsAbove);
        }


        // Empty or whitespace-only text is treated as a new field and receives the global
        // defaults. Otherwise the panel shows the field's own style.
        if (string.IsNullOrWhiteSpace(currentInputField.text))
        {
            ApplyGlobalSettingsToInput(currentInputField);
        }
        else
        {
            UpdateUIFromCurrentInput();
        }
    }

    /// <summary>
    /// Returns a clamped screen point for the panel centre. It tries candidate offsets in a fixed
    /// order and takes the first that passes IsValidPlacement. fitsAbove is true when the chosen
    /// offset is not below the target, and also on the fallback.
    /// </summary>
    private Vector2 CalculateToScreenPos(RectTransform target, out bool fitsAbove, List<RectTransform> obstacles = null)
    {
        Vector2 targetCenter = RectTransformUtility.WorldToScreenPoint(Camera.main, target.position);

        RectTransform editorRect = editorPanel.GetComponent<RectTransform>();
        // Converts the panel's size to screen pixels using its world scale.
        Vector2 editorSize = editorRect.rect.size * (Vector2)editorRect.lossyScale;

        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        // Buffer zones
        float toolbarWidth = app.drainToolbar.isCompact ? 100f : 240f;
        // The left margin keeps the panel clear of the toolbar: 255 px wide mode, 115 px compact.
        float bufferLeft = toolbarWidth + 15f;
        float bufferRight = 15f;
        float bufferTop = 100f;
        float bufferBottom = 40f;

        // Offset calculations
        float baseOffset = currentInputField != null &&
                           (currentInputField.CompareTag("TextBox") || currentInputField.CompareTag("DefectLabel"))
            ? 50f : 40f;

        // Example: base 50 at minimum zoom gives 80, and at maximum zoom gives 25.
        float scaledOffset = CalculateScaledOffset(baseOffset);
        float horizontalOffset = scaledOffset * 1.5f;

        // Clear at least 0.6 of the target's screen height to avoid stacking on top of tall targets
        float targetScreenHeight = GetTargetScreenHeight(target);
        // Example: scaled offset 80 and a target 200 px tall give a clearance of max(80, 120) =
        // 120.
        float verticalClearance = Mathf.Max(scaledOffset, targetScreenHeight * 0.6f);

        // Obstacles are converted once, before the loop, and reused for every candidate.
        var obstacleRects = ConvertObstaclesToScreenSpace(obstacles);

        foreach (var candidateOffset in GetPreferredOffsets(scaledOffset, verticalClearance, horizontalOffset))
        {
            Vector2 candidateCenter = targetCenter + candidateOffset;
            // Each candidate is the full panel rectangle centred on the offset point.
            Rect candidateRect = new Rect(candidateCenter - (editorSize * 0.5f), editorSize);

            if (IsValidPlacement(candidateRect, bufferLeft, bufferRight, bufferTop, bufferBottom,
                               targetCenter, verticalClearance, obstacleRects))
            {
                // A y offset of zero counts as above.
                fitsAbove = candidateOffset.y >= 0f;
                // The centre is clamped a further 15 px inside the margins. Example: with the full
                // toolbar the x value is at least 270.
                return new Vector2(
                    Mathf.Clamp(candidateCenter.x, bufferLeft + 15f, screenWidth - bufferRight - 15f),
                    Mathf.Clamp(candidateCenter.y, bufferBottom + 15f, screenHeight - bufferTop - 15f)
                );
            }
        }

        // If no candidate passes, the panel is centred on the target and the bottom arrow is used.
        fitsAbove = true;
        Debug.LogWarning("No valid placement found, falling back to center");
        return targetCenter;
    }

    /// <summary>
    /// Scales the gap from target to panel with zoom. zoomFactor is 0 at minZoom and 1 at maxZoom,
    /// so the multiplier runs from 1.6 down to 0.5. Example: base 40 halfway through the zoom range
    /// gives 40 × 1.05 = 42.
    /// </summary>
    private float CalculateScaledOffset(float baseOffset)
    {
        float currentZoom = app.panScript.CurrentZoom;
        // InverseLerp clamps to 0..1, so a zoom outside the configured range still gives a
        // multiplier between 0.5 and 1.6.
        float zoomFactor = Mathf.InverseLerp(app.panScript.minZoom, app.panScript.maxZoom, currentZoom);
        float amplifyingFactor = 1 - zoomFactor;
        return baseOffset * (0.5f + amplifyingFactor * 1.1f);
    }

    /// <summary>
    /// Measures the target's on-screen height from its top-left and bottom-left world corners.
    /// </summary>
    private float GetTargetScreenHeight(RectTransform target)
    {
        Vector3[] corners = new Vector3[4];
        target.GetWorldCorners(corners);
        Vector2 topScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[1]);
        Vector2 bottomScreenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]);
        return Mathf.Abs(topScreenPos.y - bottomScreenPos.y);
    }

    /// <summary>
    /// A null list gives an empty list, and any destroyed or null entry is skipped.
    /// </summary>
    private List<Rect> ConvertObstaclesToScreenSpace(List<RectTransform> obstacles)
    {
        List<Rect> screenRects = new List<Rect>();
        if (obstacles == null) return screenRects;

        Vector3[] corners = new Vector3[4];
        foreach (var obstacle in obstacles)
        {
            if (!obstacle) continue;

            obstacle.GetWorldCorners(corners);
            // Corner 0 is bottom-left and corner 2 is top-right, so each rect spans from the
            // screen minimum to the screen maximum.
            Vector2 screenMin = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]);
            Vector2 screenMax = RectTransformUtility.WorldToScreenPoint(Camera.main, corners[2]);
            screenRects.Add(new Rect(screenMin, screenMax - screenMin));
        }
        return screenRects;
    }

    /// <summary>
    /// Order is priority: directly above, then directly below (pushed 20% further), then the four
    /// diagonals, then diagonals twice as far out. scaledOffset is passed but not read in the body.
    /// </summary>
    private Vector2[] GetPreferredOffsets(float scaledOffset, float verticalClearance, float horizontalOffset)
    {
        return new Vector2[]
        {
            new Vector2(0, verticalClearance),      // Top
            new Vector2(0, -verticalClearance*1.2f),     // Bottom
            new Vector2(horizontalOffset, verticalClearance),    // Top-right
            new Vector2(-horizontalOffset, verticalClearance),   // Top-left
            new Vector2(horizontalOffset, -verticalClearance),   // Bottom-right
            new Vector2(-horizontalOffset, -verticalClearance),  // Bottom-left
            new Vector2(horizontalOffset * 2, verticalClearance),    // Far Top-right
            new Vector2(-horizontalOffset * 2, verticalClearance),   // Far Top-left
            new Vector2(horizontalOffset * 2, -verticalClearance),   // Far Bottom-right
            new Vector2(-horizontalOffset * 2, -verticalClearance)   // Far Bottom-left
        };
    }

    /// <summary>
    /// A candidate passes when it lies fully inside the margins, is far enough vertically from the
    /// target centre, and has no obstacle conflict.
    /// </summary>
    private bool IsValidPlacement(Rect candidateRect,
                                float bufferLeft, float bufferRight,
                                float bufferTop, float bufferBottom,
                                Vector2 targetCenter, float verticalClearance,
                                List<Rect> obstacleRects)
    {
        // Screen bounds check
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;

        if (candidateRect.xMin < bufferLeft ||
            candidateRect.xMax > screenWidth - bufferRight ||
            candidateRect.yMin < bufferBottom ||
            candidateRect.yMax > screenHeight - bufferTop)
        {
            return false;
        }

        // Rejects a candidate whose centre is closer to the target's centre line than 60% of the
        // clearance.
        if (Mathf.Abs(candidateRect.center.y - targetCenter.y) < verticalClearance * 0.6f)
        {
            return false;
        }

        return !HasObstacleConflict(candidateRect, obstacleRects);
    }

    /// <summary>
    /// A conflict is either an overlap or a vertical gap under 10 px. The gap test looks only at y,
    /// so an obstacle far to the side can still reject a candidate lying just above or below its
    /// band.
    /// </summary>
    private bool HasObstacleConflict(Rect candidateRect, List<Rect> obstacleRects)
    {
        foreach (var obstacle in obstacleRects)
        {
            if (candidateRect.Overlaps(obstacle))
            {
                return true;
            }

            // When the two rects share a y band without overlapping, both flags are false and only
            // the overlap test applies.
            bool aboveObstacle = candidateRect.yMax <= obstacle.yMin;
            bool belowObstacle = candidateRect.yMin >= obstacle.yMax;

            if (aboveObstacle || belowObstacle)
            {
                float verticalGap = aboveObstacle
                    ? (obstacle.yMin - candidateRect.yMax)
                    : (candidateRect.yMin - obstacle.yMax);

                if (verticalGap < 10f) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// When the panel sits above the target, the bottom arrow shows and the top one hides, and the
    /// reverse when below. Only the active arrow's x moves, to sit over the target.
    /// </summary>
    private void AlignArrowToTargetNow(RectTransform textBoxRect, bool fitsAbove)
    {
        // The point is taken at the target's pivot position, not at its rect centre.
        Vector2 targetPos = Camera.main.WorldToScreenPoint(textBoxRect.position);

        RectTransform arrowContainer = fitsAbove ? bottomArrowContainer : topArrowContainer;
        RectTransform arrowRect = fitsAbove ? bottomArrowRect : topArrowRect;
        GameObject activeArrow = fitsAbove ? bottomArrowIndicator : topArrowIndicator;
        GameObject inactiveArrow = fitsAbove ? topArrowIndicator : bottomArrowIndicator;

        // Returns before touching either arrow's visibility when the chosen container or rect is
        // unassigned.
        if (arrowContainer == null || arrowRect == null)
        {
            Debug.LogWarning("[ArrowAlign] Missing arrow container or rect.");
            return;
        }

        activeArrow.SetActive(true);
        inactiveArrow.SetActive(false);

        // A null camera is passed, which maps the point as for a screen-space overlay canvas.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            arrowContainer,
            targetPos,
            null,
            out Vector2 localPoint))
        {
            // Calculate dynamic bounds
            float leftMargin = 20f; // Small padding from left edge
            float rightMargin = 20f; // Small padding from right edge
            // Example: a container 200 px wide gives an allowed local x range of -80 to 80, so the
            // arrow never reaches the rounded ends.
            float halfWidth = arrowContainer.rect.width / 2;

            // Calculate allowed horizontal range in container coordinates
            float minX = -halfWidth + leftMargin;
            float maxX = halfWidth - rightMargin;

            // Clamp to dynamic bounds
            float clampedX = Mathf.Clamp(localPoint.x, minX, maxX);

            arrowRect.localPosition = new Vector3(
                clampedX,
                arrowRect.localPosition.y,
                arrowRect.localPosition.z
            );
        }
        else
        {
            Debug.LogWarning("[ArrowAlign] Failed to convert screen point.");
        }
    }

    /// <summary>
    /// A custom position has no target to point at, so both arrows are hidden.
    /// </summary>
    private void AlignArrowToCenter()
    {
        topArrowIndicator.SetActive(false);
        bottomArrowIndicator.SetActive(false);
    }

    private void UpdateColorPickers()
    {
        // Runs only while the picker is visible, so a closed picker leaves the colours alone even
        // if a flag is still set.
        if (isTextColorActive && colorPicker.gameObject.activeSelf)
        {
            textColor = colorPicker.selectedCol;
            textColorPreview.color = textColor;
            if (currentInputField != null)
            {
                currentInputField.textComponent.color = textColor;
            }
        }

        if (isHighlightColorActive && colorPicker.gameObject.activeSelf)
        {
            highlightColor = colorPicker.selectedCol;
            highlightColorPreview.color = highlightColor;
            if (currentInputField != null)
            {
                // No edit is recorded here, because this runs every frame while the picker is
                // open.
                ApplyHighlightColor(highlightColor, false);
            }
        }
    }

    #endregion
    #region Input State Management
    /// <summary>
    /// Loads the panel's state from the bound field and redraws every control. It also marks the
    /// document as having unsaved changes, since OpenEditor calls it on every open.
    /// </summary>
    private void UpdateUIFromCurrentInput()
    {
        if (currentInputField == null) return;

        // The style flags are decoded bit by bit from the field's combined fontStyle mask.
        fontSize = currentInputField.textComponent.fontSize;
        isBold = (currentInputField.textComponent.fontStyle & FontStyles.Bold) != 0;
        isItalic = (currentInputField.textComponent.fontStyle & FontStyles.Italic) != 0;
        isUnderline = (currentInputField.textComponent.fontStyle & FontStyles.Underline) != 0;
        textColor = currentInputField.textComponent.color;

        // The highlight state comes from a tag-specific owner rather than from the text component,
        // so it is read separately.
        UpdateHighlightColor();
        if (currentInputField.CompareTag("DefectLabel")) isHighlight = true;
        // Undoes the ×10 that SetTextSize applies to chamber text. Example: a stored 120 shows as
        // 12.
        if (currentInputField.CompareTag("ChamberText")) fontSize /= 10;

        textColorPreview.color = textColor;
        colorPicker.SetColor(textColor, true);
        UpdateBoldOption();
        UpdateItalicOption();
        UpdateUnderlineOption();
        SetOption(isHighlight, highlightOption.gameObject);
        UpdateHighlightUIState();

        // Whole numbers display without decimals and others with one. Example: 12 shows "12px",
        // and 12.25 shows "12.2px" or "12.3px" depending on how the F1 format rounds.
        float clampedSize = Mathf.Clamp(fontSize, 1f, 999f);
        textSizeInput.text = clampedSize % 1 == 0f
            ? $"{clampedSize:F0}px"
            : $"{clampedSize:F1}px";

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Works out isHighlight and highlightColor from wherever the field's tag keeps its fill. It
    /// starts from false, so an untagged field with no visible Image counts as unhighlighted.
    /// </summary>
    private void UpdateHighlightColor()
    {
        if (currentInputField == null) return;

        isHighlight = false;

        // Chamber text keeps its highlight on the grandparent's Selected object, and that object's
        // active state is the on/off flag.
        if (currentInputField.CompareTag("ChamberText"))
        {
            var parent = currentInputField.transform.parent?.parent?.GetComponent<PropertiesScript>();
            if (parent != null && parent.Selected.activeSelf)
            {
                isHighlight = true;
                highlightColor = parent.Selected.GetComponent<Image>().color;
                highlightColorPreview.color = highlightColor;
            }
        }
        else if (currentInputField.CompareTag("LineText"))
        {
            // Line text reads the flag and colour from its parent ReferenceScript. The preview is
            // updated only when the highlight is on.
            var refScript = currentInputField.transform.parent?.GetComponent<ReferenceScript>();
            if (refScript != null)
            {
                isHighlight = refScript.IsHighlightEnabled;

                if (isHighlight)
                {
                    highlightColor = refScript.HighlightColor;
                    highlightColorPreview.color = highlightColor;
                }
            }
        }
        else if (currentInputField.CompareTag("DefectLabel"))
        {
            // Defect labels always count as highlighted, even when no fill image is found.
            isHighlight = true;
            var defect = currentInputField.transform.parent?.GetComponent<DefectScript>();
            if (defect != null && defect.TextBoxFill != null)
            {
                var image = defect.TextBoxFill.GetComponent<Image>();
                if (image != null)
                {
                    highlightColor = image.color;
                    highlightColorPreview.color = highlightColor;
                }
            }
        }
        else
        {
            // For other tags an Image alpha above 0.01 means on, which matches SetHighlightStyle
            // turning the highlight off by setting alpha to zero.
            var image = currentInputField.GetComponent<Image>();
            if (image != null && image.color.a > 0.01f)
            {
                isHighlight = true;
                highlightColor = image.color;
                highlightColorPreview.color = highlightColor;
            }
        }
    }
    #endregion
    #region Formatting Controls
    /// <summary>
    /// The bold button's caption is itself drawn bold or normal to match the state.
    /// </summary>
    private void UpdateBoldOption()
    {
        boldOption.fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;
        SetOption(isBold, boldOption.gameObject);
    }

    private void UpdateItalicOption()
    {
        italicOption.text = "/";
        SetOption(isItalic, italicOption.gameObject);
    }

    private void UpdateUnderlineOption()
    {
        underlineOption.fontStyle = FontStyles.Underline;
        SetOption(isUnderline, underlineOption.gameObject);
    }

    /// <summary>
    /// Refreshes the captions of all three style buttons after ApplyStyles. Unlike the
    /// Update…Option methods, it does not change the button colours.
    /// </summary>
    private void UpdateFormattingUI()
    {
        boldOption.fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;
        italicOption.text = isItalic ? "/" : "I";
        underlineOption.fontStyle = isUnderline ? FontStyles.Underline : FontStyles.Normal;
    }
    #endregion

    #region Font & Formatting State
    /// <summary>
    /// Takes the size from the size box, not from an argument. The value is clamped to 4..600 and
    /// written to the field. The undo snapshot is taken before parsing, so a failed parse still
    /// leaves a snapshot.
    /// </summary>
    public void SetTextSize(TMP_InputField input, bool recordAction = true)
    {
        if (input == null) return;

        SavePreviousState(input);

        // Accepts input with or without the "px" suffix. Example: " 18px " becomes "18".
        string rawInput = textSizeInput.text.Replace("px", "").Trim();
        textSizeInput.text = rawInput + "px";

        if (!float.TryParse(rawInput, out float size))
        {
            Debug.LogError("Failed to parse font size.");
            return;
        }

        // Example: 2 becomes 4 and 900 becomes 600. The box then shows the clamped value.
        size = Mathf.Clamp(size, MinFontSize, MaxFontSize);
        textSizeInput.text = string.Format("{0}px", size);

        // Special handling for ChamberTags
        if (input.CompareTag("ChamberText") && input.transform.parent.parent.GetComponent<PropertiesScript>() != null)
        {
            // Chamber text is stored ten times larger than displayed. The check requires a
            // PropertiesScript two levels up.
            size *= 10f;
        }

        input.textComponent.fontSize = size;

        // With recordAction false the owner is neither resized nor asked to record an edit.
        if (recordAction)
        {
            UpdateRelatedComponents(input, recordAction);
        }
    }

    public void OnSizeTextInputDone()
    {
        if (currentInputField != null)
        {
            SetTextSize(currentInputField, true);
        }
    }

    /// <summary>
    /// Steps to the next even size above the current one, then applies it through SetTextSize.
    /// Example: 11 → 13 → 14, 12 → 14, and 599 → 601 → 602, clamped to 600.
    /// </summary>
    public void IncreaseSize()
    {
        if (string.IsNullOrWhiteSpace(textSizeInput.text))
            return;

        // Text that is not a number once "px" is stripped changes nothing, as empty text does.
        if (!float.TryParse(textSizeInput.text.Replace("px", "").Trim(), out float rawSize))
            return;
        // Rounding happens before the step, so 10.6 is treated as 11.
        int newSize = RoundToEven(Mathf.Round(rawSize) + 2);
        newSize = Mathf.Clamp(newSize, MinFontSize, MaxFontSize);
        textSizeInput.text = string.Format("{0}px", newSize);

        if (currentInputField != null)
        {
            SetTextSize(currentInputField, true);
        }
    }

    /// <summary>
    /// Steps down to an even size. Example: 11 → 9 → 10 (RoundToEven moves odd values up), and 5 →
    /// 3 → 4.
    /// </summary>
    public void DecreaseSize()
    {
        if (string.IsNullOrWhiteSpace(textSizeInput.text))
            return;

        if (!float.TryParse(textSizeInput.text.Replace("px", "").Trim(), out float rawSize))
            return;
        int newSize = RoundToEven(Mathf.Round(rawSize) - 2);
        newSize = Mathf.Clamp(newSize, MinFontSize, MaxFontSize);
        textSizeInput.text = string.Format("{0}px", newSize);
        if (currentInputField != null)
        {
            SetTextSize(currentInputField, true);
        }
    }

    /// <summary>
    /// Rounds to the nearest integer, and if that is odd moves one step back toward the input
    /// value. Example: 13.4 → 13 → 14, and 12.6 → 13 → 12. An exact odd integer moves up by one.
    /// </summary>
    private int RoundToEven(float value)
    {
        int n = Mathf.RoundToInt(value);
        if (n % 2 != 0)
        {
            n += n > value ? -1 : 1;
        }
        return n;
    }

    /// <summary>
    /// Rebuilds the field's fontStyle from the three flags, so styles not tracked here are cleared.
    /// </summary>
    private void ApplyStyles(TMP_InputField input, bool recordAction)
    {
        if (input == null) return;

        FontStyles fontStyle = FontStyles.Normal;
        fontStyle |= isBold ? FontStyles.Bold : FontStyles.Normal;
        fontStyle |= isItalic ? FontStyles.Italic : FontStyles.Normal;
        fontStyle |= isUnderline ? FontStyles.Underline : FontStyles.Normal;

        input.textComponent.fontStyle = fontStyle;
        UpdateFormattingUI();
        UpdateRelatedComponents(input, recordAction);
    }
    #endregion
    #region Style Modifiers
    /// <summary>
    /// Both helpers set the given flag and reapply all styles at once. The FontStyles argument is
    /// not read.
    /// </summary>
    private void SetFontStyle(ref bool styleFlag, FontStyles style) { styleFlag = true; ApplyStyles(currentInputField, true); }
    private void UnsetFontStyle(ref bool styleFlag, FontStyles style) { styleFlag = false; ApplyStyles(currentInputField, true); }

    /// <summary>
    /// Turns the highlight on or off on the tag-specific fill, then reapplies the text styles. A
    /// transparent highlightColor is replaced by yellow first, so turning on never produces an
    /// invisible fill.
    /// </summary>
    private void SetHighlightStyle(bool active, TMP_InputField input, bool recordAction = true)
    {
        if (input == null) return;

        //Defect label always has highlight
        if (input.CompareTag("DefectLabel")) active = true;

        isHighlight = active;
        if (highlightColor.a <= 0) highlightColor = Color.yellow;

        // Chamber text toggles its Selected object's visibility. The colour is written only when
        // turning on.
        if (input.CompareTag("ChamberText"))
        {
            var parent = input.transform.parent?.parent?.GetComponent<PropertiesScript>();
            if (parent != null)
            {
                parent.Selected.SetActive(active);
                if (active)
                {
                    parent.Selected.GetComponent<Image>().color = highlightColor;
                }
            }
        }
        else if (input.CompareTag("DefectLabel"))
        {
            // Defect labels are forced on above, so this branch only ever enables and colours the
            // fill, making it fully opaque if its alpha is zero.
            var defect = input.transform.parent?.GetComponent<DefectScript>();
            if (defect != null && defect.TextBoxFill != null)
            {
                var image = defect.TextBoxFill.GetComponent<Image>();
                if (image != null)
                {
                    Color h = highlightColor;
                    if (h.a <= 0) h.a = 1f;
                    image.enabled = true;
                    image.color = h;
                }
            }
        }
        else
        {
            // For other tags the Image stays enabled and "off" means an alpha of zero, which
            // UpdateHighlightColor reads back as unhighlighted.
            var image = input.GetComponent<Image>();
            if (image != null)
            {
                image.enabled = true;
                if (active)
                {
                    image.color = highlightColor;
                }
                else
                {
                    Color c = image.color;
                    c.a = 0f;
                    image.color = c;
                }
            }
        }

        ApplyStyles(input, recordAction);
    }

    /// <summary>
    /// Flips the flag, runs the matching apply or remove callback, and repaints the button. The
    /// callbacks use currentInputField rather than a passed field.
    /// </summary>
    private void ToggleStyle(ref bool styleFlag, GameObject option, System.Action applyStyle, System.Action removeStyle)
    {
        styleFlag = !styleFlag;
        if (styleFlag) { applyStyle(); SetOption(true, option); }
        else { removeStyle(); SetOption(false, option); }
    }

    private void SetBold() { SetFontStyle(ref isBold, FontStyles.Bold); }
    private void SetNormal() { UnsetFontStyle(ref isBold, FontStyles.Bold); }
    private void SetItalic() { SetFontStyle(ref isItalic, FontStyles.Italic); }
    private void UnsetItalic() { UnsetFontStyle(ref isItalic, FontStyles.Italic); }
    private void SetUnderline() { SetFontStyle(ref isUnderline, FontStyles.Underline); }
    private void UnsetUnderline() { UnsetFontStyle(ref isUnderline, FontStyles.Underline); }
    private void SetHighlight()
    {
        SetHighlightStyle(true, currentInputField);
    }
    private void UnsetHighlight() { SetHighlightStyle(false, currentInputField); }
    #endregion

    #region Color Application
    /// <summary>
    /// Starts a text-colour picker session. The field's current colour is kept for RevertColor, and
    /// the panel's preview colour is used when no field is bound.
    /// </summary>
    public void TextColorClick()
    {
        isHighlightColorActive = false;
        isTextColorActive = true;
        previousColor = currentInputField?.textComponent.color ?? textColorPreview.color;
        // Takes the undo snapshot before any picker colour reaches the field.
        SavePreviousState(currentInputField);
        PositionColorPicker(textColor, true);
    }

    public void HighlightColorClick()
    {
        isTextColorActive = false;
        isHighlightColorActive = true;
        // The previous highlight colour comes from the cached field, not from the fill image.
        previousColor = highlightColor;
        SavePreviousState(currentInputField);
        PositionColorPicker(highlightColor, false);
    }
    /// <summary>
    /// Opens the picker beside the panel's bottom edge: to the right with a 10 px gap if it fits on
    /// screen, otherwise to the left. The isTextColor argument is not read.
    /// </summary>
    private void PositionColorPicker(Color color, bool isTextColor)
    {
        RectTransform editorRect = editorPanel.GetComponent<RectTransform>();
        RectTransform colorPickerRect = colorPicker.GetComponent<RectTransform>();

        // Get world corners of editor panel
        Vector3[] worldCorners = new Vector3[4];
        // World corners run bottom-left, top-left, top-right, bottom-right.
        editorRect.GetWorldCorners(worldCorners);

        // Get screen coordinates for right/left sides
        Vector2 rightScreenPos = RectTransformUtility.WorldToScreenPoint(
            null, // For screen space overlay canvas
            worldCorners[3] // Bottom-right corner
        );

        Vector2 leftScreenPos = RectTransformUtility.WorldToScreenPoint(
            null,
            worldCorners[0] // Bottom-left corner
        );

        // Calculate required space
        float colorPickerWidth = colorPickerRect.rect.width * colorPickerRect.lossyScale.x;
        float requiredSpace = 10f;

        // Determine available sides
        bool rightAvailable = (rightScreenPos.x + colorPickerWidth + requiredSpace) <= Screen.width;
        Vector2 targetScreenCoord;

        if (rightAvailable)
        {
            // Place to the right
            targetScreenCoord = new Vector2(
                rightScreenPos.x + (colorPickerWidth * 0.5f) + requiredSpace,
                rightScreenPos.y
            );
        }
        else
        {
            // Place to the left
            targetScreenCoord = new Vector2(
                leftScreenPos.x - (colorPickerWidth * 0.5f) - requiredSpace,
                leftScreenPos.y
            );
        }

        // The picker is centred on targetScreenCoord, which is why half its width was added to or
        // subtracted from the edge.
        colorPicker.OpenColorPicker(targetScreenCoord, color, false);
    }

    /// <summary>
    /// Ends the active picker session and restores the colour saved when it started. When neither
    /// flag is set, nothing changes.
    /// </summary>
    public void RevertColor()
    {
        if (isTextColorActive)
        {
            isTextColorActive = false;
            if (currentInputField != null)
            {
                currentInputField.textComponent.color = previousColor;
            }
            textColor = previousColor;
            textColorPreview.color = previousColor;
        }
        else if (isHighlightColorActive)
        {
            // The flag is cleared before restoring, so the next Update does not overwrite the
            // restored colour with the picker's.
            isHighlightColorActive = false;
            ApplyHighlightColorRevert(previousColor);
            highlightColorPreview.color = previousColor;
        }
    }

    /// <summary>
    /// Restores a highlight fill by tag. Line text falls to the last branch, which colours its own
    /// Image. No edit is recorded.
    /// </summary>
    private void ApplyHighlightColorRevert(Color color)
    {
        if (currentInputField == null) return;

        if (currentInputField.CompareTag("ChamberText"))
        {
            var parent = currentInputField.transform.parent?.parent?.GetComponent<PropertiesScript>();
            if (parent != null && parent.Selected != null)
            {
                // Restoring a chamber highlight also makes its Selected object visible.
                parent.Selected.SetActive(true);
                parent.Selected.GetComponent<Image>().color = color;
            }
        }
        else if (currentInputField.CompareTag("DefectLabel"))
        {
            var defect = currentInputField.transform.parent?.GetComponent<DefectScript>();
            if (defect != null && defect.TextBoxFill != null)
            {
                var image = defect.TextBoxFill.GetComponent<Image>();
                if (image != null) image.color = color;
            }
        }
        else
        {
            var image = currentInputField.GetComponent<Image>();
            if (image != null) image.color = color;
        }
    }

    // Specialized highlight color handlers
    private void ApplyHighlightColor(Color color, bool recordAction)
    {
        // Applies a live picker colour to the fill that belongs to the field's tag. Tags not
        // listed fall through to the field's own Image.
        if (currentInputField == null) return;

        switch (currentInputField.tag)
        {
            case "ChamberText":
                ApplyHighlightToChamberText(color, recordAction);
                break;

            case "TextBox":
                ApplyHighlightToTextBox(color, recordAction);
                break;

            case "DefectLabel":
                ApplyHighlightToDefectLabel(color, recordAction);
                break;

            case "Dimension":
                ApplyHighlightToDimension(color, recordAction);
                break;

            default:
                currentInputField.GetComponent<Image>().color = color;
                break;
        }
    }

    /// <summary>
    /// Chamber text keeps the fill on its grandparent's Selected object. That object is activated
    /// so the colour can be seen.
    /// </summary>
    private void ApplyHighlightToChamberText(Color color, bool recordAction)
    {
        var propertiesScript = currentInputField.transform.parent.parent.GetComponent<PropertiesScript>();
        if (propertiesScript != null)
        {
            propertiesScript.Selected.SetActive(true);
            propertiesScript.Selected.GetComponent<Image>().color = color;

            if (recordAction)
                propertiesScript.recordChamberRefStyleAction(currentInputField);
        }
    }

    private void ApplyHighlightToTextBox(Color color, bool recordAction)
    {
        // The colour goes to the field's own Image, but only when the parent has a TextBoxScript.
        var textBox = currentInputField.transform.parent.GetComponent<TextBoxScript>();
        if (textBox != null)
        {
            currentInputField.GetComponent<Image>().color = color;
            if (recordAction)
                textBox.RecordEditAction("[TextBox] Highlight Color Change");
        }
    }

    private void ApplyHighlightToDefectLabel(Color color, bool recordAction)
    {
        var defectScript = currentInputField.transform.parent.GetComponent<DefectScript>();
        if (defectScript != null)
        {
            defectScript.TextBoxFill.GetComponent<Image>().color = color;
            if (recordAction)
                defectScript.RecordLabelEditAction("[LineLabel] Highlight Color change");
        }
    }

    /// <summary>
    /// Dimensions colour the DimensionScript's Text object. No edit is recorded, whatever
    /// recordAction says.
    /// </summary>
    private void ApplyHighlightToDimension(Color color, bool recordAction)
    {
        var dimensionScript = currentInputField.GetComponentInParent<DimensionScript>();
        if (dimensionScript != null)
        {
            dimensionScript.Text.GetComponent<Image>().color = color;
        }
    }
    #endregion
    #region Style button Toggling
    /// <summary>
    /// The three style handlers follow the same order: require a bound field, take an undo
    /// snapshot, then toggle, which applies the style and records the edit.
    /// </summary>
    public void BoldClick()
    {
        if (currentInputField == null) return;
        SavePreviousState(currentInputField);
        ToggleStyle(ref isBold, boldOption.gameObject, SetBold, SetNormal);
    }

    public void ItalicClick()
    {
        if (currentInputField == null) return;
        SavePreviousState(currentInputField);
        ToggleStyle(ref isItalic, italicOption.gameObject, SetItalic, UnsetItalic);
    }

    public void UnderlineClick()
    {
        if (currentInputField == null) return;
        SavePreviousState(currentInputField);
        ToggleStyle(ref isUnderline, underlineOption.gameObject, SetUnderline, UnsetUnderline);
    }
    public void HighlightClick()
    {
        if (currentInputField == null) return;

        // Defect labels cannot lose their highlight, so the button is only forced back to
        // selected. No snapshot or edit is recorded.
        if (currentInputField.CompareTag("DefectLabel"))
        {
            isHighlight = true;
            SetOption(true, highlightOption.gameObject);
            UpdateHighlightUIState();
            return;
        }

        // The preview is refreshed before toggling, so the colour panel shows the colour that
        // SetHighlightStyle will apply.
        SavePreviousState(currentInputField);
        highlightColorPreview.color = highlightColor;

        ToggleStyle(ref isHighlight, highlightOption.gameObject, SetHighlight, UnsetHighlight);
        UpdateHighlightUIState();
    }

    /// <summary>
    /// Shows the highlight colour panel and widens the editor panel while the highlight is on, and
    /// narrows it again when it is off.
    /// </summary>
    private void UpdateHighlightUIState()
    {
        RectTransform editorRect = editorPanel.GetComponent<RectTransform>();

        if (isHighlight)
        {
            highlightColorPanel.SetActive(true);
            editorRect.sizeDelta = new Vector2(217.5f, editorRect.sizeDelta.y);
        }
        else
        {
            highlightColorPanel.SetActive(false);
            editorRect.sizeDelta = new Vector2(202.5f, editorRect.sizeDelta.y);
        }
    }

    #endregion


    #region Post Change Handler

    /// <summary>
    /// After a style or size change, tells the owning component to refit its layout and optionally
    /// record an undo entry. Each tag looks for its owner at a different depth: parent, grandparent
    /// or the field itself.
    /// </summary>
    private void UpdateRelatedComponents(TMP_InputField input, bool recordAction)
    {
        if (input.CompareTag("TextBox"))
        {
            var txtBox = input.transform.parent.GetComponent<TextBoxScript>();
            if (txtBox != null)
            {
                txtBox.UpdateSize();
                if (recordAction) txtBox.RecordEditAction();
            }
        }
        else if (input.CompareTag("ChamberText"))
        {
            var propScript = input.transform.parent.parent.GetComponent<PropertiesScript>();
            if (propScript != null)
            {
                propScript.ResizeRectTransform(false);
                if (recordAction) propScript.recordChamberRefStyleAction(input);
            }
        }
        else if (input.CompareTag("LineText"))
        {
            var refScript = input.transform.parent.GetComponent<ReferenceScript>();
            if (refScript != null)
            {
                refScript.UpdateOverlay();
                if (recordAction) refScript.recordReferenceStyleAction();
            }
        }
        else if (input.CompareTag("DefectLabel"))
        {
            var defectScript = input.transform.parent.GetComponent<DefectScript>();
            if (defectScript != null)
            {
                defectScript.UpdateSize();
                if (recordAction) defectScript.RecordLabelEditAction("[LineLabel] Reference Edit");
            }
        }
        else if (input.CompareTag("Dimension"))
        {
            // Dimensions resize through the field's own TextInputScript, then look upward for a
            // DimensionScript to record the edit.
            var textInput = input.GetComponent<TextInputScript>();
            textInput?.UpdateSize();
            var dimScript = textInput.GetComponentInParent<DimensionScript>();
            if (recordAction && dimScript != null)
            {
                dimScript.RecordEditAction("[Dimension] Edit Reference");
            }
        }
    }

    /// <summary>
    /// Stores undo data on the owner before a change. Only "TextBox" and "DefectLabel" fields save
    /// a snapshot here, and other tags pass through unchanged.
    /// </summary>
    private void SavePreviousState(TMP_InputField input)
    {
        if (input == null)
        {
            return;
        }

        switch (input.tag)
        {
            case "TextBox":
                var txtBox = input.GetComponentInParent<TextBoxScript>();
                if (txtBox != null)
                {
                    txtBox.prevStateData = txtBox.saveTextBoxData();
                }
                break;

            case "DefectLabel":
                var defect = input.GetComponentInParent<DefectScript>();
                if (defect != null)
                {
                    defect.prevLabelData = defect.SaveLabelData();
                }
                break;
        }
    }

    #endregion
    #region Global Settings
    /// <summary>
    /// Binds the field and stamps the global defaults onto it without recording any edit. "TextBox"
    /// fields keep their current font size.
    /// </summary>
    public void ApplyGlobalSettingsToInput(TMP_InputField inputField)
    {
        if (inputField == null || globalSettings == null) return;

        currentInputField = inputField;

        // The size is fed through the size box, so SetTextSize's parsing and clamping (and the ×10
        // for chamber text) apply to the global value.
        if (!inputField.CompareTag("TextBox"))
        {
            textSizeInput.text = globalSettings.GlobalFontSize;
            SetTextSize(inputField, false);
        }

        // The colour is written straight to the component, because ApplyStyles touches only
        // fontStyle.
        textColor = globalSettings.GlobalTextColor;
        textColorPreview.color = textColor;
        inputField.textComponent.color = textColor;

        isBold = globalSettings.GlobalIsBold;
        isItalic = globalSettings.GlobalIsItalic;
        isUnderline = globalSettings.GlobalIsUnderline;
        isHighlight = globalSettings.GlobalIsHighlight;

        highlightColor = globalSettings.GlobalHighlightColor;
        if (highlightColorPanel != null)
        {
            highlightColorPreview.color = highlightColor;
        }

        ApplyStyles(inputField, false);
        // SetHighlightStyle calls ApplyStyles again at its end. For defect labels it forces
        // isHighlight to true whatever the global value.
        SetHighlightStyle(isHighlight, inputField, false);
    }
    #endregion

    #region Button Styling Utilities
    /// <summary>
    /// Repaints a style button as selected or unselected. The button is looked up on the option's
    /// parent, and the caption is recoloured. For the highlight option it also shows or hides the
    /// highlight colour panel.
    /// </summary>
    private void SetOption(bool isSelected, GameObject option)
    {
        if (option == null)
        {
            Debug.LogError("Option GameObject is null");
            return;
        }
        // Logs and returns when the parent has no Button, leaving its colours unchanged.
        var optionButton = option.transform.parent.GetComponent<Button>();
        if (optionButton == null)
        {
            Debug.LogError("Button component not found in parent of option GameObject");
            return;
        }

        // ColorBlock is a struct, so it is changed on a copy and assigned back to the button at
        // the end.
        ColorBlock colors = optionButton.colors;

        // Get text component from option's child
        TextMeshProUGUI buttonText = option.GetComponentInChildren<TextMeshProUGUI>();

        // Define colors using Color32 for precision
        Color32 unselectedOn = new Color32(43, 49, 58, 0);       // #2B313A
        Color32 hoverOn = new Color32(54, 61, 72, 255);         // #363D48
        Color32 pressedOn = new Color32(36, 41, 49, 255);       // #242931

        // Selected states
        Color32 selectedOn = new Color32(67, 76, 90, 255);      // #434C5A
        Color32 selectedHoverOn = new Color32(78, 88, 104, 255);// #4E5868
        Color32 selectedTextOn = Color.white;    // #FFFFFF

        // Unselected text color
        Color32 unselectedTextOn = new Color32(210, 210, 210, 255);  // #d2d2d2

        // Only the normal, selected and hover colours differ between the two states. The pressed
        // colour is the same in both.
        if (isSelected)
        {
            // --- Selected State ---
            colors.normalColor = selectedOn;
            colors.selectedColor = selectedOn;
            colors.highlightedColor = selectedHoverOn;
            colors.pressedColor = pressedOn;

            if (buttonText != null)
                buttonText.color = selectedTextOn;

            // Show highlight color panel for highlight option
            if (option == highlightOption.gameObject && highlightColorPanel != null)
            {
                highlightColorPanel.SetActive(true);
            }
        }
        else
        {
            // --- Unselected State ---
            colors.normalColor = unselectedOn;
            colors.selectedColor = unselectedOn;
            colors.highlightedColor = hoverOn;
            colors.pressedColor = pressedOn;

            if (buttonText != null)
                buttonText.color = unselectedTextOn;

            // Hide highlight color panel for highlight option
            if (option == highlightOption.gameObject && highlightColorPanel != null)
            {
                highlightColorPanel.SetActive(false);
            }
        }

        // A multiplier of 1 shows the block colours as defined, and the short fade keeps toggling
        // responsive.
        colors.colorMultiplier = 1;
        colors.fadeDuration = 0.08f;

        // Apply colors back to button
        optionButton.colors = colors;
    }
    #endregion
}
