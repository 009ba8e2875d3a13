/*
 * Runs the on-canvas label of a chamber, with two TMP input lines: a reference line and an invert
 * level (IL) line beneath it. Start wires the field events and records baseline texts, font
 * styles, highlight and position. Update moves the label while dragging, clamped to a radius
 * around its parent, and toggles between the lines on Tab or Return. Select and deselect handlers
 * show borders, hand the field to the text editor and claim or release the pan script's
 * interacting object. ResizeRectTransform fits the container to the text through a restartable
 * coroutine. Finished edits, moves and style changes go to ActionManager as JSON undo actions; the
 * switchingInputField flag keeps deselect handlers and undo recording quiet while a line switch
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ActionManager;

/// <summary>
/// Expects a ChamberProperties on a parent unless cmproperties is set first, and both input fields
/// assigned in the inspector; many handlers use cmproperties, panScript or helperTextScript without
/// a null check.
/// </summary>
public class PropertiesScript : MonoBehaviour
{
    /// <summary>
    /// Top line of the label; its height sets the IL line's vertical offset in ResizeCoroutine.
    /// </summary>
    public TMP_InputField RefInputField;
    /// <summary>
    /// Second line; it takes up space only when it has text or desiredActiveField points at it.
    /// </summary>
    public TMP_InputField ILInputField;
    [Header("State")]
    public bool isDragging;
    public bool isHovering;
    public bool isInteracting;
    public bool isRefSelected;
    public bool isILSelected;

    [Header("Current Reference")]
    public string currentReference;
    /// <summary>
    /// Last committed reference text, moved forward by recordReferenceValueAction and
    /// CommitExternalRefChange.
    /// </summary>
    public string previousRef;

    [Header("Current Invert Level")]
    public string currentInvertLevel;
    public string previousIL;

    /// <summary>
    /// Text captured when a line is selected; recordReferenceValueAction uses it as the undo step's
    /// previous text and compares against it.
    /// </summary>
    private string editStartRef;
    private string editStartIL;

    [HideInInspector]
    public ChamberProperties cmproperties;

    [Header("UI HookUp")]
    public GameObject Selected;

    [Header("Previous RefField Style")]
    public Color prevHighlightColor;
    public FontStyles prevRefFontStyles;
    public float prevRefFontSize;
    public Color prevRefFontColor;

    [Header("Previous ILField Style")]
    public FontStyles prevILFontStyles;
    public float prevILFontSize;
    public Color prevILFontColor;

    private CursorManager cursorManager;
    private Vector3 offset;
    private TextEditor textscript;
    private ChamberPropertiesManager propertiesManager;
    private HelperTextScript helperTextScript;
    private DrainageTool dt;
    private PanScript panScript;
    private PenCanvas penCanvas;
    private PlotTool plottool;
    private SelectionManager selectionManager;
    private InterfaceManager InterfaceManager;
    /// <summary>
    /// Added to the wider line's preferred width when the container is sized.
    /// </summary>
    private float padding = 25;
    /// <summary>
    /// World-space radius, around the parent's position, that the dragged label may not leave.
    /// </summary>
    private float maxDistanceFromCenter = 100f;
    /// <summary>
    /// Local position at the last drop; Drop compares against it to decide whether a move is
    /// recorded.
    /// </summary>
    private Vector3 prevRefPos;

    /// <summary>
    /// Handle of the running HandleFieldVisualChange, so NotifyFieldIntent can stop it before
    /// starting another.
    /// </summary>
    private Coroutine tabCoroutine;
    /// <summary>
    /// True while a line switch runs; the deselect handlers, HandleTabNavigation and
    /// recordReferenceValueAction return early while it is set.
    /// </summary>
    private bool switchingInputField;
    private Coroutine resizeCoroutine;
    /// <summary>
    /// Line that should be active; ResizeCoroutine reserves room for the IL line when this is
    /// ILInputField even if it is empty.
    /// </summary>
    private TMP_InputField desiredActiveField;
    private bool prevHighlightEnabled;

    public void Start()
    {
        // Each reference comes from GlobalRefs once it is ready, otherwise from a scene search.
        cursorManager = GlobalRefs.IsReady ? GlobalRefs.Cursor : FindFirstObjectByType<CursorManager>();
        textscript = GlobalRefs.IsReady ? GlobalRefs.TextEditor : FindFirstObjectByType<TextEditor>();

        dt = GlobalRefs.IsReady ? GlobalRefs.DrainageTool : FindFirstObjectByType<DrainageTool>();
        panScript = GlobalRefs.IsReady ? GlobalRefs.PanScript : FindFirstObjectByType<PanScript>();
        penCanvas = GlobalRefs.IsReady ? GlobalRefs.PenCanvas : FindFirstObjectByType<PenCanvas>();
        propertiesManager = GlobalRefs.IsReady ? GlobalRefs.ChamberPropertiesManager : FindFirstObjectByType<ChamberPropertiesManager>();
        helperTextScript = GlobalRefs.IsReady ? GlobalRefs.HelperTextScript : FindFirstObjectByType<HelperTextScript>();
        plottool = GlobalRefs.IsReady ? GlobalRefs.PlotTool : FindFirstObjectByType<PlotTool>();
        selectionManager = GlobalRefs.IsReady ? GlobalRefs.SelectionManager : FindFirstObjectByType<SelectionManager>();
        InterfaceManager = GlobalRefs.IsReady ? GlobalRefs.InterfaceManager : FindFirstObjectByType<InterfaceManager>();
        // cmproperties is hidden from the inspector but public, so it is only looked up here when
        // nothing set it beforehand.
        if (cmproperties == null)
        {
            cmproperties = GetComponentInParent<ChamberProperties>();
        }

        if(cmproperties != null && cmproperties.TextSelected != null)
        {
            Selected = cmproperties.TextSelected;
        }

        // A left-click on the pen canvas ends any interaction with this label through BoxDeselect.
        penCanvas.OnPenCanvasLeftClickEvent += BoxDeselect;

        RefInputField.onSelect.AddListener(_ => RefInputSelect());
        RefInputField.onDeselect.AddListener(_ => RefInputDeselect());
        ILInputField.onSelect.AddListener(_ => ILInputSelect());
        ILInputField.onDeselect.AddListener(_ => ILInputDeselect());

        // A finished edit resizes after the frame and records one undo step for the line that
        // ended.
        RefInputField.onEndEdit.AddListener(_ => {
            ResizeRectTransform(true);
            recordReferenceValueAction(RefInputField);
        });

        ILInputField.onEndEdit.AddListener(_ => {
            ResizeRectTransform(true);
            recordReferenceValueAction(ILInputField);
        });

        // Every keystroke in either line runs OnInputChange, which syncs the chamber and resizes.
        RefInputField.onValueChanged.AddListener(OnInputChange);
        ILInputField.onValueChanged.AddListener(OnInputChange);

        ResizeRectTransform();

        // Baseline so the first drop is compared against the starting position.
        prevRefPos = transform.localPosition;

        // Setting logic for undo/redo initial values
        if (RefInputField.text != string.Empty)
        {
            // An empty field leaves previousRef as it was.
            previousRef = RefInputField.text;
        }

        if (ILInputField.text != string.Empty)
        {
            previousIL = ILInputField.text;
        }

        // Font style baselines are taken from the text components, so the first style change has
        // previous values to record.
        prevRefFontStyles = RefInputField.textComponent.fontStyle;
        prevRefFontSize = RefInputField.textComponent.fontSize;
        prevRefFontColor = RefInputField.textComponent.color;

        prevILFontStyles = ILInputField.textComponent.fontStyle;
        prevILFontSize = ILInputField.textComponent.fontSize;
        prevILFontColor = ILInputField.textComponent.color;

        // The highlight baseline falls back to a clear, disabled highlight when no Image is found.
        if (Selected != null && Selected.TryGetComponent<Image>(out var img))
        {
            prevHighlightColor = img.color;
            prevHighlightEnabled = img.enabled;
        }
        else
        {
            prevHighlightColor = Color.clear;
            prevHighlightEnabled = false;
            Debug.LogWarning("[PropertiesScript] Selected highlight image is missing.");
        }
    }

    public void Update()
    {
        // Dragging is only acted on in the selection manager's Select mode; in any other mode the
        // whole Update returns, Tab handling included.
        if (isDragging)
        {
            if (selectionManager != null &&
                selectionManager.currentMode != SelectionManager.Mode.Select)
            {
                return;
            }

            // On release the flag clears, but the position is still updated once more this frame.
            if (Input.GetMouseButtonUp(0))
            {
                isDragging = false;
            }

            // The mouse point takes the label's own z, so only x and y follow the cursor.
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouseWorldPos.z = transform.position.z;

            // Update position while keeping the offset
            Vector3 newPos;
            Vector3 parentPos = transform.parent.position;
            // offset was taken in Drag, so the point grabbed stays under the cursor.
            newPos = mouseWorldPos + offset;

            // Calculate the vector from the parent to the dragged object
            Vector3 dragDirection = newPos - parentPos;

            // Clamp the distance to maxDistanceFromCenter
            if (dragDirection.magnitude > maxDistanceFromCenter)
            {
                // Recalculate position to be within the variable radius
                newPos = parentPos + dragDirection.normalized * maxDistanceFromCenter;
            }

            // With the parent at the origin and a raw position of (120, 160), the distance is 200,
            // above the 100 limit, so the label is placed at (60, 80).
            gameObject.transform.position = newPos;

        }

        if (isRefSelected || isILSelected)
        {
            // Tab or Return only act while one of the lines is marked selected.
            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return))
            {
                HandleTabNavigation();
            }
        }
    }

    /// <summary>
    /// Shared by both lines' onValueChanged; while one line is focused the other line's placeholder
    /// is hidden.
    /// </summary>
    private void OnInputChange(string newText)
    {
        if (RefInputField.isFocused)
        {
            // Hide ILInputField's placeholder when RefInputField is focused
            ILInputField.placeholder.gameObject.SetActive(false);

        }

        if (ILInputField.isFocused)
        {
            RefInputField.placeholder.gameObject.SetActive(false);
            
        }

        // Syncs the chamber name and borders first, then refits the container to the new text.
        SentToPM();
        ResizeRectTransform();
    }

    /// <summary>
    /// Only a line with non-whitespace text opens the editor; an empty line applies the chamber's
    /// global preset, releases interaction, closes the editor and stops.
    /// </summary>
    public void RefInputSelect()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        // hasInput is read before the preset call, so the empty branch runs on the text as it was
        // at selection.
        bool hasInput = !string.IsNullOrWhiteSpace(RefInputField.text);
        if (!hasInput && cmproperties != null)
        {
            cmproperties.ApplyGlobalReferenceTextPresetIfEmpty();
        }

        if (!hasInput)
        {
            isRefSelected = false;
            desiredActiveField = RefInputField;
            SetInteracting(false);
            textscript?.CloseEditor();
            return;
        }

        desiredActiveField = RefInputField;
        // Baseline for this edit's undo step.
        editStartRef = RefInputField.text;
        isRefSelected = true;
        RefInputField.onFocusSelectAll = true;

        if (cmproperties != null)
        {
            // Clears the chamber's own selection, then re-shows its reference text and borders for
            // editing.
            cmproperties.Deselect(false);
            cmproperties.ReferenceText.SetActive(true);
            cmproperties.Borders.SetActive(true);
        }

        RefInputField.placeholder?.gameObject.SetActive(false);
        ILInputField.placeholder?.gameObject.SetActive(false);

        // Positions the text editor on this line; SendTextToEditor skips empty text.
        SendTextToEditor(RefInputField);
        SetInteracting(true);

        if (helperTextScript != null)
        {
            helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, true);

            if (cmproperties != null && !cmproperties.isdragging)
            {
                helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"));
            }
        }

        if (dt != null)
        {
            // Points the drainage tool at this label's chamber.
            dt.currentNode = cmproperties;
        }


        // The other line's background image turns off after half a second; the deselect handler
        // turns it back on after the same delay.
        StartCoroutine(DisableImageAfterDelay(ILInputField, 0.5f));
        // Closes the chamber properties panel while the label is edited.
        propertiesManager?.CloseChamberProperties(false);
    }

    public void RefInputDeselect()
    {
        // A blur caused by a line switch is ignored, so the switch does not clear selection or
        // interaction state.
        if (switchingInputField) return;
        isRefSelected = false;
        RefInputField.DeactivateInputField();
        // Re-enables the helper text script, which ILInputSelect turns off.
        helperTextScript.active = true;

        // Borders stay if the chamber is selected or the IL line took focus.
        if (cmproperties.Borders != null && cmproperties.isSelected == false && !ILInputField.isFocused) 
        {
            cmproperties.Borders.SetActive(false); 
        }

        SetInteracting(false);
        StartCoroutine(EnableImageAfterDelay(ILInputField, 0.5f));
    }

    /// <summary>
    /// Same flow as RefInputSelect for the IL line, and it also turns the helper text script off
    /// until the line is deselected.
    /// </summary>
    public void ILInputSelect()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        bool hasInput = !string.IsNullOrWhiteSpace(ILInputField.text);
        if (!hasInput && cmproperties != null)
        {
            cmproperties.ApplyGlobalReferenceTextPresetIfEmpty();
        }

        if (!hasInput)
        {
            isILSelected = false;
            desiredActiveField = ILInputField;
            SetInteracting(false);
            if (textscript != null)
            {
                textscript.CloseEditor();
            }
            return;
        }

        desiredActiveField = ILInputField;
        // Baseline for this edit's undo step.
        editStartIL = ILInputField.text;
        isILSelected = true;
        ILInputField.onFocusSelectAll = true;

        if (cmproperties != null)
        {
            cmproperties.Deselect(false);

            if (cmproperties.ReferenceText != null)
            {
                cmproperties.ReferenceText.SetActive(true);
            }

            if (cmproperties.Borders != null)
            {
                cmproperties.Borders.SetActive(true);
            }
        }

        if (RefInputField.placeholder != null)
        {
            RefInputField.placeholder.gameObject.SetActive(false);
        }

        if (ILInputField.placeholder != null)
        {
            ILInputField.placeholder.gameObject.SetActive(false);
        }

        SendTextToEditor(ILInputField);
        SetInteracting(true);

        if (helperTextScript != null)
        {
            helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, true);

            if (cmproperties != null && !cmproperties.isdragging)
            {
                helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"));
            }

            helperTextScript.active = false;
        }

        if (dt != null)
        {
            dt.currentNode = cmproperties;
        }

        StartCoroutine(DisableImageAfterDelay(RefInputField, 0.5f));
        if (propertiesManager != null)
        {
            propertiesManager.CloseChamberProperties(false);
        }

    }

    /// <summary>
    /// Besides the usual release, an empty IL line collapses here so the label shrinks back to one
    /// line.
    /// </summary>
    public void ILInputDeselect()
    {
        if (switchingInputField) return;
        isILSelected = false;
        ILInputField.DeactivateInputField();
        helperTextScript.active = true;
        HandleILDeactivateCollapse();
        if (cmproperties.Borders != null && cmproperties.isSelected == false && !RefInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }

        SetInteracting(false);
        StartCoroutine(EnableImageAfterDelay(RefInputField, 0.5f));
    }

    /// <summary>
    /// Swaps focus to the other line through SwitchToField; if neither line is focused nothing
    /// happens.
    /// </summary>
    private void HandleTabNavigation()
    {
        if (switchingInputField) return;
        if (RefInputField.isFocused)
        {
            desiredActiveField = ILInputField;
            StartCoroutine(SwitchToField(RefInputField, ILInputField));

            return;
        }

        if (ILInputField.isFocused)
        {
            desiredActiveField = RefInputField;

            StartCoroutine(SwitchToField(ILInputField, RefInputField));
            return;
        }

    }

    /// <summary>
    /// A click inside an already focused line moves the caret to the mouse instead of selecting all
    /// the text; an empty line keeps the default behaviour.
    /// </summary>
    public void OnInputSelectWhileFocused()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        TMP_InputField focusedField = null;

        if (RefInputField != null && RefInputField.isFocused)
        {
            focusedField = RefInputField;
        }
        else if (ILInputField != null && ILInputField.isFocused)
        {
            focusedField = ILInputField;
        }

        // No focused field? Bail.
        if (focusedField == null)
        {
            return;
        }

        // No text component or no ACTUAL text? Bail.
        if (focusedField.textComponent == null || focusedField.text.Length == 0)
        {
            return;
        }

        // Clear onFocusSelectAll so the "select all on focus" update is gone
        focusedField.onFocusSelectAll = false;

        SetCharacterCursor(focusedField);
    }

    /// <summary>
    /// Any running resize is stopped before a new one starts, so only the latest request sets the
    /// sizes. Passing true delays the measuring until the frame ends.
    /// </summary>
    public void ResizeRectTransform(bool waitForEndOfFrame = false)
    {
        if (RefInputField == null || ILInputField == null)
        {
            Debug.LogWarning("ResizeRectTransform: RefInputField or ILInputField is not assigned.");
            return;
        }

        // Returns without resizing while either line is inactive in the hierarchy.
        if (!RefInputField.gameObject.activeInHierarchy || !ILInputField.gameObject.activeInHierarchy)
        {
            return;
        }
        // With both lines empty the reference placeholder is shown, so the measured height comes
        // from the placeholder.
        if(string.IsNullOrEmpty(RefInputField.text) && string.IsNullOrEmpty(ILInputField.text))
        {
            RefInputField.placeholder.gameObject.SetActive(true);
        }

        if (resizeCoroutine != null)
        {
            StopCoroutine(resizeCoroutine);
            resizeCoroutine = null;
        }

        resizeCoroutine = StartCoroutine(ResizeCoroutine(waitForEndOfFrame));
    }

    /// <summary>
    /// With a reference size of (80, 20) and an IL line with text of size (120, 18), the container
    /// becomes 145 by 38 and the IL line sits at y = -20. With an empty, unwanted IL line it
    /// becomes 105 by 20, and the IL line gets height 0 at y = 0.
    /// </summary>
    private IEnumerator ResizeCoroutine(bool waitForEndOfFrame)
    {
        if (waitForEndOfFrame)
            yield return new WaitForEndOfFrame();

        if (RefInputField == null || ILInputField == null)
            yield break;

        // Force TMP text layout so preferred values are correct in this frame
        RefInputField.textComponent.ForceMeshUpdate();
        ILInputField.textComponent.ForceMeshUpdate();

        bool refHasText = !string.IsNullOrEmpty(RefInputField.text);
        bool ilHasText = !string.IsNullOrEmpty(ILInputField.text);
        bool ilFocusedOrIntendedToBe = desiredActiveField == ILInputField;

        // An empty reference line is measured by its placeholder, or by zero when the placeholder
        // is not a TextMeshProUGUI.
        Vector2 refPreferred = refHasText
            ? RefInputField.textComponent.GetPreferredValues()
            : (RefInputField.placeholder as TextMeshProUGUI)?.GetPreferredValues() ?? Vector2.zero;

        Vector2 ilPreferred = (ilHasText || ilFocusedOrIntendedToBe)
            ? ILInputField.textComponent.GetPreferredValues()
            : Vector2.zero;

        float width = Mathf.Max(refPreferred.x, ilPreferred.x) + padding;
        float height = (ilHasText || ilFocusedOrIntendedToBe) ? refPreferred.y + ilPreferred.y : refPreferred.y;

        // Resize RefInputField
        RectTransform refRectT = RefInputField.GetComponent<RectTransform>();
        // Only the heights of the lines change; their widths keep their current values.
        refRectT.sizeDelta = new Vector2(refRectT.sizeDelta.x, refPreferred.y);

        // Resize ILInputField
        RectTransform ilRectT = ILInputField.GetComponent<RectTransform>();
        ilRectT.sizeDelta = new Vector2(ilRectT.sizeDelta.x, ilPreferred.y);

        Vector2 ilPos = ilRectT.anchoredPosition;
        ilPos.y = (ilHasText || ilFocusedOrIntendedToBe) ? -refPreferred.y : 0f;
        ilRectT.anchoredPosition = ilPos;

        // Resize whole container
        RectTransform rectT = GetComponent<RectTransform>();
        rectT.sizeDelta = new Vector2(width, height);

        // Reset textArea
        RectTransform textRect = RefInputField.textComponent.rectTransform;
        // Zero offsets make the text area fill the reference field again.
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;

        // The handle is cleared so ResizeRectTransform does not stop a finished coroutine.
        resizeCoroutine = null;
    }

    /// <summary>
    /// A click on a label with any non-whitespace text claims interaction and the plot override and
    /// shows the borders; a blank label releases both.
    /// </summary>
    public void BoxClick()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        bool hasAnyText = !string.IsNullOrWhiteSpace(RefInputField.text) || !string.IsNullOrWhiteSpace(ILInputField.text);
        if (hasAnyText)
        {
            plottool.PlotInteractOverride = true;
            SetInteracting(true);
        }
        else
        {
            plottool.PlotInteractOverride = false;
            SetInteracting(false);
        }

        if (cmproperties != null && cmproperties.Borders != null && hasAnyText)
        {
            cmproperties.Borders.SetActive(true);
        }
        
    }

    /// <summary>
    /// Does nothing unless the label is selected, interacting or dragging; otherwise it releases
    /// pan state, blurs both lines, hides borders and clears help texts.
    /// </summary>
    public void BoxDeselect()
    {
        if (!isRefSelected && !isILSelected && !isInteracting && !isDragging)
        {
            return;
        }
        plottool.PlotInteractOverride = false;

        isDragging = false;
        SetInteracting(false);
        if (panScript != null)
        {
            panScript.InteractingObj = null;
            panScript.isObjectDragging = false;
            panScript.isPanning = false;
        }

        if (RefInputField.isFocused)
        {
            RefInputField.DeactivateInputField();
        }

        if (ILInputField.isFocused)
        {
            ILInputField.DeactivateInputField();
        }

        if (cmproperties != null && cmproperties.Borders != null)
        {
            cmproperties.Borders.SetActive(false);
        }

        if (helperTextScript != null)
        {
            helperTextScript.ClearHelpTexts(true);
        }

    }

    /// <summary>
    /// Starts a drag: claims the pan target, closes menus and the text editor, hides borders and
    /// the selection box, and stores the cursor offset that Update keeps.
    /// </summary>
    public void Drag()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        panScript.InteractingObj = cmproperties.gameObject;
        panScript.isObjectDragging = true;
        panScript.isPanning = false;


        InterfaceManager.ExitMenu(false);
        cursorManager.Default();

        if (textscript != null)
        {
            textscript.CloseEditor();
        }

        if (helperTextScript != null)
        {
            helperTextScript.ClearHelpTexts(true);

        }

        if (cmproperties != null)
        {
            InterfaceManager.ExitMenu(false);
            if (cmproperties.Borders != null)
            {
                cmproperties.Borders.SetActive(false);
            }

            if (cmproperties.selectedBox != null)
            {
                cmproperties.selectedBox.gameObject.SetActive(false);
            }

          
        }

            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mouseWorldPos.z = transform.position.z;
        // Offset from the cursor to the label's position, in world space.
        offset = transform.position - mouseWorldPos;

        if (RefInputField.isFocused)
        {
            RefInputField.DeactivateInputField();
        }

        if (ILInputField.isFocused)
        {
            ILInputField.DeactivateInputField();
        }

        isDragging = true;
    }

    public void Drop()
    {
        // Without an active drag only the pan script's target and drag flag are released.
        if (!isDragging)
        {
            isDragging = false;

            if (panScript != null)
            {
                panScript.InteractingObj = null;
                panScript.isObjectDragging = false;
            }
            return;
        }
        helperTextScript.UnHighlightAll();
        cursorManager.Default();
        isDragging = false;

        if (panScript != null)
        {
            panScript.InteractingObj = null;
            panScript.isObjectDragging = false;
            panScript.isPanning = false;
        }

        // Selected goes through Unity's object-to-bool conversion, which is false for a missing or
        // destroyed object.
        if (!Selected && !isInteracting)
        {
            SetInteracting(false);
        }

        if (RefInputField.isFocused)
        {
            RefInputField.DeactivateInputField();
        }

        if (ILInputField.isFocused)
        {
            ILInputField.DeactivateInputField();
        }

        // Clears the drainage tool's hover flag on every drop that ends a drag.
        dt.NodeHovering = false;
        
        // Only a changed local position records an undo step; the baseline is then moved to the
        // drop point.
        if (transform.localPosition != prevRefPos)
        {
            recordReferencePositionChange();
        }

        prevRefPos = transform.localPosition;

    }

    /// <summary>
    /// In Select mode, shows the borders, turns on the plot override and offers an edit or move
    /// hint unless a line is being edited or the chamber is selected.
    /// </summary>
    public void Hover()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        isHovering = true;

        plottool.PlotInteractOverride = true;
        cmproperties.Borders.SetActive(true);

        if (helperTextScript != null && !cmproperties.isdragging && !isRefSelected && !isILSelected && !cmproperties.isSelected)
        {
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Edit / Move"));
        }
    }

    public void ExitHover() 
    {
        isHovering = false;
        // Borders stay while either line has focus.
        if (!RefInputField.isFocused && !ILInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }

        // The plot override is kept during a drag so plotting stays blocked.
        if (!isDragging)
        {
            plottool.PlotInteractOverride = false;
        }

        if (helperTextScript != null)
        {
            // While editing, help texts are left alone; off the canvas they are cleared; otherwise
            // the canvas's own help returns unless the chamber is selected.
            if (isRefSelected || isILSelected)
            {
                return;
            }

            if (!penCanvas.ishovering)
            {
                helperTextScript.ClearHelpTexts(true);
                return;
            }

            if (!cmproperties.isSelected)
            {
                penCanvas.SetHelpTexts();
            }
        }
    }

    /// <summary>
    /// Claims the pan target on press, before any drag, in Select mode.
    /// </summary>
    public void PotentialDragEvent()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        if (panScript == null || cmproperties == null)
        {
            return;
        }

        panScript.InteractingObj = cmproperties.gameObject;
    }

    /// <summary>
    /// Sets both lines without firing onValueChanged, so SentToPM does not run; each changed line
    /// moves its previous value forward, and the resize waits for the frame end.
    /// </summary>
    public void CommitExternalRefChange(string newRef, string newIL)
    {
        if (newRef != RefInputField.text)
        {
            previousRef = RefInputField.text;
            RefInputField.SetTextWithoutNotify(newRef);
            currentReference = newRef;
        }

        if (newIL != ILInputField.text)
        {
            previousIL = ILInputField.text;
            ILInputField.SetTextWithoutNotify(newIL);
            currentInvertLevel = newIL;
        }

        ResizeRectTransform(true);
    }

    /// <summary>
    /// Like CommitExternalRefChange but previousRef and previousIL stay as they are and the resize
    /// runs at once.
    /// </summary>
    public void CommitExternalRefChangeLive(string newRef, string newIL)
    {
        if (newRef != RefInputField.text)
        {
            RefInputField.SetTextWithoutNotify(newRef);
            currentReference = newRef;
        }

        if (newIL != ILInputField.text)
        {
            ILInputField.SetTextWithoutNotify(newIL);
            currentInvertLevel = newIL;
        }

        ResizeRectTransform();
    }

    /// <summary>
    /// Writes one undo step per finished edit, from the text at selection start to the current
    /// text; a line switch records the line it leaves before it starts. Unchanged text and
    /// end-edits during a switch record nothing. The baseline then moves forward so the next edit
    /// starts from here.
    /// </summary>
    public void recordReferenceValueAction(TMP_InputField input)
    {
        if (switchingInputField)
        {
            return;
        }

        if (input == RefInputField)
        {
            // A line left unchanged since selection records nothing.
            if (input.text == editStartRef) return;
            var payload = new TextPayload
            {
                objectCode = cmproperties.code,
                prevText = editStartRef,
                newText = input.text,
                fieldType = "Reference"
            };

            // With editStartRef "MH1" and the field now "MH2", the step holds prevText "MH1",
            // newText "MH2" and fieldType "Reference".
            ActionManager.Instance?.AddAction("Edit Chamber Reference Text", ActionManager.ActionType.Reference, JsonUtility.ToJson(payload), "Chamber");
            previousRef = input.text;
            editStartRef = input.text;

            Debug.Log("prev Ref set to : " + previousRef);
        }

        else if (input == ILInputField)
        {
            if (input.text == editStartIL) return;

            var payload = new TextPayload
            {
                objectCode = cmproperties.code,
                prevText = editStartIL,
                newText = input.text,
                fieldType = "IL"
            };

            ActionManager.Instance?.AddAction("Edit IL Text", ActionManager.ActionType.Reference, JsonUtility.ToJson(payload), "Chamber");
            previousIL = input.text;
            editStartIL = input.text;
        }
    }

    /// <summary>
    /// Must run before Drop overwrites prevRefPos, since that field supplies the previous position;
    /// both positions are local.
    /// </summary>
    private void recordReferencePositionChange()
    {
        if (ActionManager.Instance != null)
        {
            var data = new ActionManager.MovePayload

            {
                objectCode = cmproperties.code,
                prevPosition = prevRefPos,
                newPosition = transform.localPosition,
            };

            ActionManager.Instance.AddAction("Move Chamber Reference", ActionManager.ActionType.Move, JsonUtility.ToJson(data), "ChamberRef");
        }
    }

    /// <summary>
    /// Compares the given line's font style, size and colour, plus the highlight image, against the
    /// stored baselines; any difference records one Edit action and moves the baselines forward.
    /// </summary>
    public void recordChamberRefStyleAction(TMP_InputField input)
    {
        if (ActionManager.Instance == null)
        {
            return;
        }

        if (input == null || input.textComponent == null || Selected == null)
        {
            return;
        }

        // Selected is refreshed from the chamber first, so the highlight read is the chamber's
        // current one.
        if (cmproperties != null && cmproperties.TextSelected != null)
        {
            Selected = cmproperties.TextSelected;
        }

        if (Selected == null || !Selected.TryGetComponent<Image>(out var img))
        {
            return;
        }

        // Current state 
        bool isRefField = input == RefInputField;

        TMP_Text text = input.textComponent;

        FontStyles currentRefFontStyle = text.fontStyle;
        float currentRefFontSize = text.fontSize;
        Color currentRefFontColor = text.color;

        Color currentHighlightColor = img.color;
        bool currentHighlightEnabled = img.enabled;

        // Previous state 
        FontStyles prevRefFontStyle = isRefField ? prevRefFontStyles : prevILFontStyles;
        float prevRefSize = isRefField ? prevRefFontSize : prevILFontSize;
        Color prevRefColor = isRefField ? prevRefFontColor : prevILFontColor;

        Color prevHighlightCol = prevHighlightColor;
        bool prevHighlightEnab = prevHighlightEnabled;

        // See if there are any actual changes - IF there are none, no Action is recorded
        bool hasChange =

                (prevRefFontStyle != currentRefFontStyle) ||
                (Mathf.Abs(prevRefSize - currentRefFontSize) > Mathf.Epsilon) ||
                (prevRefColor != currentRefFontColor) ||

                (prevHighlightCol != currentHighlightColor) ||
                (prevHighlightEnab != currentHighlightEnabled);

        if (!hasChange)
            return;

        var payload = new TextStylePayload
        {
            objectCode = cmproperties.code,
            fieldType = isRefField ? "Reference" : "IL",

            prevFontStyles = prevRefFontStyle,
            newFontStyles = currentRefFontStyle,

            prevFontSize = prevRefSize,
            newFontSize = currentRefFontSize,

            prevFontColor = prevRefColor,
            newFontColor = currentRefFontColor,

            prevHighlightColor = prevHighlightCol,
            newHighlightColor = currentHighlightColor,

            prevHighlightEnabled = prevHighlightEnab,
            newHighlightEnabled = currentHighlightEnabled
        };

        ActionManager.Instance.AddAction("[Chamber Reference] Text Style Change", ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), "ChamberRef");

        // Set current as prev for next action
        if (isRefField)
        {
            prevRefFontStyles = currentRefFontStyle;
            prevRefFontSize = currentRefFontSize;
            prevRefFontColor = currentRefFontColor;
        }
        else
        {
            // For the IL line the current values go into the IL baselines; the highlight baseline
            // below is shared by both lines.
            prevILFontStyles = currentRefFontStyle;
            prevILFontSize = currentRefFontSize;
            prevILFontColor = currentRefFontColor;
        }

        prevHighlightColor = currentHighlightColor;
        prevHighlightEnabled = currentHighlightEnabled;
    }

    /// <summary>
    /// True when any pointer flag is set or either line has focus.
    /// </summary>
    public bool IsPointerInteractingWithReference()
    {
        return isHovering ||
               isInteracting ||
               isDragging ||
               isRefSelected ||
               isILSelected ||
               (RefInputField != null && RefInputField.isFocused) ||
               (ILInputField != null && ILInputField.isFocused);
    }

    public void syncVariables()
    {
        currentReference = RefInputField.text;
        RefInputField.text = RefInputField.text;

        if (cmproperties != null && !string.IsNullOrEmpty(RefInputField.text))
        {
            // The chamber GameObject is renamed after a non-empty reference text;
            // HandleFieldVisualChange later shows that name in the reference placeholder.
            cmproperties.gameObject.name = RefInputField.text;

        }

        RectTransform rectT = GetComponent<RectTransform>();
        float val = RefInputField.textComponent.GetPreferredValues().x;
        // Scaling for other fontsizes, because just multiplying the preferred value  does not set the correct size
        float fontSize = 10f;
        Vector2 newSizeU = rectT.sizeDelta;
        newSizeU.x = val * fontSize;
        rectT.sizeDelta = newSizeU;
        // Refits the container from the text as it is now.
        ResizeRectTransform();
    }

    /// <summary>
    /// Turns the mouse position into a character index in the field and collapses the selection to
    /// a caret there.
    /// </summary>
    private void SetCharacterCursor(TMP_InputField inputField)
    {
        if (inputField == null || inputField.textComponent == null)
        {
            return;
        }

        TMP_Text textComp = inputField.textComponent;

        // Unity apparently needs this before GetCursorIndexFromPosition()
        // According to the Debugger
        textComp.ForceMeshUpdate();

        // Figure out which Camera to pass in
        // Depnds on what render mode you are using 
        Camera cam;

        if (textComp.canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            // In Overlay mode, no camera needed
            cam = null;
        }
        else
        {
            // In camera or world space, get canvas' camera
            cam = textComp.canvas.worldCamera;
        }

        // Convert mouse to text-space index
        int mousePosIdx = TMP_TextUtilities.GetCursorIndexFromPosition(
            textComp,
            Input.mousePosition,
            cam
        );

        // Clamp just in case
        mousePosIdx = Mathf.Clamp(mousePosIdx, 0, inputField.text.Length);

        // Set the caret + selection to that position
        inputField.caretPosition = mousePosIdx;
        // Anchor and focus both at the caret leave no text selected.
        inputField.selectionAnchorPosition = mousePosIdx;
        inputField.selectionFocusPosition = mousePosIdx;
    }

    /// <summary>
    /// true makes this chamber the pan script's interacting object; false clears the target and the
    /// object-drag flag.
    /// </summary>
    private void SetInteracting(bool value)
    {
        isInteracting = value;

        if (value)
        {
            panScript.InteractingObj = cmproperties.gameObject;
        }
        else
        {
            panScript.InteractingObj = null;
            panScript.isObjectDragging = false;
        }
    }

    public void SentToPM()
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }
        // Runs only when a properties manager exists; then it syncs the text and makes sure the
        // borders are showing.
        if (propertiesManager != null)
        {
            syncVariables();
            if (!cmproperties.Borders.activeSelf)
            {
                cmproperties.Borders.SetActive(true);
            }
        }
    }

    public void SendTextToEditor(TMP_InputField inputfield)
    {
        if (selectionManager != null &&
            selectionManager.currentMode != SelectionManager.Mode.Select)
        {
            return;
        }

        if (textscript == null)
        {
            // The editor reference is searched again when it was not found at Start.
            textscript = FindFirstObjectByType<TextEditor>();
        }

        // Empty text is not sent, so the editor only opens for lines with content.
        if (inputfield.text != string.Empty)
        {
            RectTransform rectToRef = inputfield.gameObject.GetComponent<RectTransform>();
            textscript.SendInputField(inputfield, rectToRef); // send it to the text editor
        }
    }

    private IEnumerator DisableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        // WaitForSeconds uses scaled time, so the delay stretches or stops with Time.timeScale.
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = false;
    }

    private IEnumerator EnableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// Points the label at a target line and restarts the visual change for it, stopping any change
    /// still running.
    /// </summary>
    public void NotifyFieldIntent(TMP_InputField targetField, bool positionEditor = true)
    {
        if (targetField == null) return;

        // Block during enable/deserialize/teardown
        if (!isActiveAndEnabled) return;

        desiredActiveField = targetField;

        if (tabCoroutine != null)
        {
            StopCoroutine(tabCoroutine);
            tabCoroutine = null;
            // The flag is reset along with the handle, so the next run starts from a clear state.
            switchingInputField = false;
        }

        tabCoroutine = StartCoroutine(HandleFieldVisualChange(targetField, positionEditor));
    }

    /// <summary>
    /// Waits two frames, sets the placeholders for the target line, resizes and, when asked, shows
    /// borders and moves the text editor. switchingInputField stays set for the whole run and is
    /// cleared in the finally block.
    /// </summary>
    private IEnumerator HandleFieldVisualChange(TMP_InputField target, bool positionTextEditor = true)
    {
        if (target == null || textscript == null) yield break;
        if (cmproperties == null) yield break;

        switchingInputField = true;
        try
        {
            // Let layout settle 
            yield return null;
            yield return null;

            bool hasRef = !string.IsNullOrEmpty(RefInputField.text);
            bool hasIL = !string.IsNullOrEmpty(ILInputField.text);
            bool hasAny = hasRef || hasIL;

            bool refWantsVisible = target == RefInputField;
            bool ilWantsVisible = target == ILInputField;

            RefInputField.interactable = true;
            ILInputField.interactable = true;

            if (RefInputField.placeholder != null)
            {
                // The reference placeholder appears only when both lines are empty and the
                // reference line is the target, and then it shows the chamber's name.
                bool show = !hasAny && refWantsVisible;
                RefInputField.placeholder.gameObject.SetActive(show);
                if (show)
                {
                    var placeholderTMP = RefInputField.placeholder as TextMeshProUGUI;
                    if (placeholderTMP != null)
                        placeholderTMP.text = cmproperties.gameObject.name;
                }
            }

            if (ILInputField.placeholder != null)
            {
                // The IL placeholder depends only on the IL line being empty and targeted.
                bool show = !hasIL && ilWantsVisible;
                ILInputField.placeholder.gameObject.SetActive(show);
            }

            if (cmproperties.ReferenceText != null)
                cmproperties.ReferenceText.gameObject.SetActive(true);

            ResizeRectTransform(true);

            if (positionTextEditor)
            {
                if (cmproperties.Borders != null)
                    cmproperties.Borders.SetActive(true);

                // The chamber's rect is handed to the editor along with the target line's rect.
                List<RectTransform> rectsToBump = new();
                RectTransform rectToRef = cmproperties.GetComponent<RectTransform>();
                if (rectToRef != null)
                    rectsToBump.Add(rectToRef);

                RectTransform targetRect = target.GetComponent<RectTransform>();
                textscript.SendInputField(target, targetRect, rectsToBump);

                if (helperTextScript != null && !cmproperties.isdragging)
                    helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"));
            }
        }
        finally
        {
            switchingInputField = false;
            tabCoroutine = null;
        }
    }

    /// <summary>
    /// Only an empty IL line collapses: the reference line becomes the desired field so
    /// ResizeCoroutine gives the IL line no room, and its placeholder and background are hidden.
    /// </summary>
    private void HandleILDeactivateCollapse()
    {
        if (ILInputField == null) return;
        if (!string.IsNullOrEmpty(ILInputField.text)) return;

        if (desiredActiveField == ILInputField)
            desiredActiveField = RefInputField;

        ResizeRectTransform(true);

        if (ILInputField.placeholder != null)
            ILInputField.placeholder.gameObject.SetActive(false);

        var img = ILInputField.GetComponent<Image>();
        if (img != null) img.enabled = false;
    }

    private IEnumerator SwitchToField(TMP_InputField from, TMP_InputField to, bool resizeAfter = true)
    {
        // The edit of the line being left ends here, so it is recorded before the switch starts.
        recordReferenceValueAction(from);
        // The flag is set after the recording call, because recordReferenceValueAction returns
        // early while it is set.
        switchingInputField = true;

        if (from == null || to == null)
        {
            switchingInputField = false;
            yield break;
        }

        // Clears the event system's selection before both lines are deactivated.
        if (UnityEngine.EventSystems.EventSystem.current != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        from.DeactivateInputField();
        to.DeactivateInputField();

        // Waits one frame before the target line is activated and selected.
        yield return null;


        to.enabled = true;
        to.interactable = true;

        to.ActivateInputField();
        to.Select();

        // The caret and an empty selection go to the end, so "MH12" gives position 4 and a null
        // text gives 0.
        int end = to.text != null ? to.text.Length : 0;
        to.caretPosition = end;
        to.selectionAnchorPosition = end;
        to.selectionFocusPosition = end;

        desiredActiveField = to;

        if (resizeAfter)
            ResizeRectTransform(true);

        if (textscript != null)
        {
            RectTransform targetRect = to.GetComponent<RectTransform>();
            textscript.SendInputField(to, targetRect);
        }

        // Cleared only at the end, so the deselect events raised by the switch are ignored.
        switchingInputField = false;
    }


}
