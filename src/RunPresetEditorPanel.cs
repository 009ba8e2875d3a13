/*
 * Drives an editor panel for one run preset. OpenRunPreset snapshots the preset as JSON, fills
 * every chamber, line, arrow and direction control from it, then builds a baseline from the
 * populated UI for change detection. While the panel is open, the controls hold the edited state:
 * field text, the buttons' normal colours, the dropdown label, toggle states and a few private
 * arrow fields. BuildPresetFromUI reads them back into a fresh copy. SaveRunPreset writes that
 * copy over the live preset and persists it through the toolbar; otherwise CloseRunPreset rolls
 * the live preset back to the snapshot, which also undoes style choices that ApplyStyleSelection
 * wrote into it directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DrainPlan;
using System.Linq;

public class RunPresetEditorPanel : MonoBehaviour
{
    [Header("Run Preset Panel Root")]
    public GameObject runPresetPanel;
    public Button panelButton;

    [Header("Run Preset UI References")]
    public Image headerIcon;
    public TMP_InputField runNameField;
    
    [Header("Sewer Type Display")]
    [SerializeField] private RectTransform sewerTypeContainer;
    [SerializeField] private TextMeshProUGUI sewerTypeText;

    [Header("UX Colours")]
    public Color normalBg = new Color(0.878f, 0.867f, 0.867f, 1f);
    public Color hoverBg = new Color(0.749f, 0.737f, 0.737f, 1f);
    public Color blue = new Color(0.141f, 0.580f, 1f, 1f);

    [Header("Chamber Settings")]
    public Image chamberPreview;
    public TextMeshProUGUI currentChamberText;
    public Button changeStyleButton;
    public TMP_InputField lengthField;
    public TMP_InputField widthField;
    public Button chamberColorButton;
    [SerializeField] DrainsToolbar drainTb;
    [SerializeField] ChamberStyleManager chamberStyleManager;
    [SerializeField] ColorSelector colorSelector;

    [Header("Chamber Style Selector")]
    public GameObject chamberStyleSelector;
    [Space(5)]
    public Toggle MH_Toggle;
    public Toggle IC_Toggle;
    [Space(5)]
    public GameObject MH_Styles;
    public GameObject IC_Styles;
    /// <summary>
    /// Style clicked in the selector but not yet applied; null means nothing has been picked.
    /// ApplyStyleSelection commits it, and both apply and cancel clear it.
    /// </summary>
    private DrainStyle? pendingSelectedStyle = null;

    [Header("Line Settings")]
    public CustomToggle lineTypeDropdown;
    public Transform lineTypeOptionsParent;

    [Space(20)]
    [Header("Line Settings: Steppers")]
    public Button thicknessUpButton;
    public Button thicknessDownButton;
    public Button pipeCountUpButton;
    public Button pipeCountDownButton;

    [Space(20)]
    public TMP_InputField thicknessField;

    [Space(20)]
    public TMP_InputField pipeCountField;
    public Button lineColorButton;

    [Space(20)]
    public Image arrowStyleIcon;
    public Button arrowCycle_L;
    public Button arrowCycle_R;

    [Space(5)]
    public TMP_InputField arrowCountInput;

    /// <summary>
    /// Live arrow count, kept within 1–9 by every path that writes it. BuildPresetFromUI reads this
    /// value, not the input text.
    /// </summary>
    private int arrowCount = 1; 
    public Button arrowCountUpButton;
    public Button arrowCountDownButton;

    [Space(5)]
    public TMP_InputField arrowSizeInput;
    /// <summary>
    /// Live arrow size. Every writer clamps it to minArrowSize..maxArrowSize and snaps it to
    /// multiples of arrowSizeInterval, so 7.3 becomes 7.5.
    /// </summary>
    private float arrowSizeValue = 7.5f;

    private float minArrowSize = 2f;
    private float maxArrowSize = 25f;
    private float arrowSizeInterval = 0.5f;
    public Button arrowSizeUpButton;
    public Button arrowSizeDownButton;

    [Space(5)]
    public Toggle upstreamToggle;
    public Toggle downstreamToggle;
    public Toggle noneToggle;

    [Header("Line Preview")]
    public Image linePreviewImage;

    public Image arrowPreviewImage;

    [Header("line type sprites")]
    public Sprite defaultLine;
    public Sprite dashedLine;
    public Sprite dottedLine;
    public Sprite hybridLine;

    [Header("arrow type sprites")]
    public Sprite defaultArrow;
    public Sprite doubleArrow;
    public Sprite solidArrow;

    [Header("Footer Buttons")]
    public Button saveButton;
    public Button resetButton;
    public Button cancelButton;

    [Header("prompts")]
    public GameObject promptbg;
    public GameObject resetPrompt;
    public GameObject savePrompt;

    [Header("Currently Editing Preset: ")]
    public RunPreset currentRunPreset;
    private RunPresetOption currentRunPresetOption;
    /// <summary>
    /// Choose which button and preview Update copies the colour picker into. Each Edit*Color method
    /// sets exactly one of them to true.
    /// </summary>
    private bool settingChamberColor = false;
    private bool settingLineColor = false;
    /// <summary>
    /// Arrow type currently shown. The cycle buttons and SyncArrowUIFromPreset write it, and
    /// BuildPresetFromUI copies it into the saved preset.
    /// </summary>
    private ArrowType currentArrowType; 
    /// <summary>
    /// Preset built from the freshly populated UI at open or reset. HasPresetChanged compares
    /// against it.
    /// </summary>
    private RunPreset initialRunPreset;
    /// <summary>
    /// JSON of the preset as it was opened. CloseRunPreset overwrites the live preset with it, so
    /// while it is non-null, edits are discarded on close.
    /// </summary>
    private string openedPresetJson;

    /// <summary>
    /// Hides the panel and wires every control to its handler once. The numeric text fields have
    /// their onEndEdit listeners cleared before adding, so only these handlers reformat the text;
    /// the arrow inputs are added to without clearing.
    /// </summary>
    public void Start()
    {
        if (runPresetPanel) runPresetPanel.SetActive(false);

        panelButton.onClick.AddListener(CollapseDropdowns);
        if (saveButton) saveButton.onClick.AddListener(SaveRunPreset);
        if (resetButton) resetButton.onClick.AddListener(OnResetPresetClick);
        if (cancelButton) cancelButton.onClick.AddListener(OnCloseButtonClick);
        if(lengthField != null)
        {
            lengthField.onEndEdit.RemoveAllListeners();
            lengthField.onEndEdit.AddListener(OnLengthEndEdit);
        }

        if (widthField != null)
        {
            widthField.onEndEdit.RemoveAllListeners();
            widthField.onEndEdit.AddListener(OnWidthEndEdit);
        }

        if (changeStyleButton) changeStyleButton.onClick.AddListener(OpenChamberStyleSelector);

        // Each toggle passes itself so OnDirectionToggleChanged can tell which one changed; the
        // bool argument is ignored.
        if (upstreamToggle) upstreamToggle.onValueChanged.AddListener(_ => OnDirectionToggleChanged(upstreamToggle));
        if (downstreamToggle) downstreamToggle.onValueChanged.AddListener(_ => OnDirectionToggleChanged(downstreamToggle));
        if (noneToggle) noneToggle.onValueChanged.AddListener(_ => OnDirectionToggleChanged(noneToggle));

        // The steppers share AdjustNumericField, and the suffix argument also picks the clamp
        // range: "px" means thickness 0.5–5, empty means an integer pipe count 1–5.
        if (thicknessUpButton)
            thicknessUpButton.onClick.AddListener(() => AdjustNumericField(thicknessField, 0.5f, "px"));

        if (thicknessDownButton)
            thicknessDownButton.onClick.AddListener(() => AdjustNumericField(thicknessField, -0.5f, "px"));

        if (pipeCountUpButton)
            pipeCountUpButton.onClick.AddListener(() => AdjustNumericField(pipeCountField, 1f, ""));

        if (pipeCountDownButton)
            pipeCountDownButton.onClick.AddListener(() => AdjustNumericField(pipeCountField, -1f, ""));

        if(thicknessField)
        {
            thicknessField.onEndEdit.RemoveAllListeners();
            thicknessField.onEndEdit.AddListener((input) => OnNumericFieldEndEdit(thicknessField, "px"));
        }

        if(pipeCountField)
        {
            pipeCountField.onEndEdit.RemoveAllListeners();
            pipeCountField.onEndEdit.AddListener((input) => OnNumericFieldEndEdit(pipeCountField, ""));
        }

        // The style buttons inside MH_Styles and IC_Styles are hooked once here. Their listeners
        // only record a pending choice.
        chamberStyleSelector?.SetActive(false);
        HookChamberOptionButtons();

        // The left button passes +1 and the right passes -1, stepping forward and backward through
        // the ArrowType values.
        if (arrowCycle_L != null)
            arrowCycle_L.onClick.AddListener(() => CycleArrowStyle(1));

        if (arrowCycle_R != null)
            arrowCycle_R.onClick.AddListener(() => CycleArrowStyle(-1));

        if (arrowCountInput != null)
            arrowCountInput.onEndEdit.AddListener(OnArrowCountInputChanged);

        if (arrowCountUpButton != null)
            arrowCountUpButton.onClick.AddListener(() => ChangeArrowCount(1));

        if (arrowCountDownButton != null)
            arrowCountDownButton.onClick.AddListener(() => ChangeArrowCount(-1));

        if(arrowSizeInput != null)
        {
            arrowSizeInput.onEndEdit.AddListener(OnArrowSizeInputChanged);
        }

        if(arrowSizeUpButton != null)
        {
            arrowSizeUpButton.onClick.AddListener(() => ChangeArrowSize(arrowSizeInterval));
        }

        if(arrowSizeDownButton != null)
        {
            arrowSizeDownButton.onClick.AddListener(() => ChangeArrowSize(-arrowSizeInterval));
        }

        settingChamberColor = false;
        settingLineColor = false;
    }

    /// <summary>
    /// Polls each frame for two things. Tab or Return moves focus between the length and width
    /// fields in either direction. While the colour picker is open, its selected colour is copied
    /// into whichever target the Edit*Color methods chose. BuildPresetFromUI reads colours from the
    /// buttons' normal colour, so this copying is what makes a picked colour part of the saved
    /// preset.
    /// </summary>
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return))
        {
            if (lengthField != null && lengthField.isFocused)
            {
                widthField?.ActivateInputField();
            }
            else if (widthField != null && widthField.isFocused)
            {
                lengthField?.ActivateInputField();
            }
        }
        
        if (colorSelector != null && colorSelector.gameObject.activeSelf)
        {
            if (settingChamberColor)
            {
                Color newColor = colorSelector.selectedCol;
                SetButtonColor(chamberColorButton, newColor);
                chamberPreview.color = newColor;
            }

            if (settingLineColor)
            {
                Color newColor = colorSelector.selectedCol;
                SetButtonColor(lineColorButton, newColor);
                if (linePreviewImage != null)
                    linePreviewImage.color = newColor;
            }
        }
    }

    /// <summary>
    /// Opens the runpreset editor 
    /// </summary>
    /// <param name="preset">selected run preset</param>
    /// <param name="presetOption">peset tab game obect</param>
    public void OpenRunPreset(RunPreset preset, RunPresetOption presetOption)
    {
        // The snapshot is taken before any UI call can touch the preset, so CloseRunPreset can
        // restore exactly this state.
        currentRunPresetOption = presetOption;
        currentRunPreset = preset;
        openedPresetJson = preset != null ? JsonUtility.ToJson(preset) : null;

        if (runPresetPanel) runPresetPanel.SetActive(true);

        if (runNameField) runNameField.text = preset.presetName;
        if (headerIcon) headerIcon.color = preset.lineConfig.lineColor;

        UpdateSewerTypeLabel();

        // The chamber preview is filled only when the toolbar has a style library.
        // ApplyChamberSettings also writes the length and width fields and the chamber colour
        // button.
        if (chamberPreview && drainTb.styleLibrary)
        {
            ApplyChamberSettings(preset.selectedStyle);
        }

        ApplyPresetColoursToUI(preset);
        UpdateLineTypeDropdownLabel();
        HighlightOption(lineTypeOptionsParent, currentRunPreset.lineConfig.lineType);
        SyncDirectionUI(currentRunPreset.lineConfig.direction);
        SyncArrowUIFromPreset(currentRunPreset);

        // The displayed thickness is clamped to 0.5–10 and the pipe count to 1–19.
        // BuildPresetFromUI applies its own clamps when it reads these fields back.
        if (thicknessField)
            thicknessField.text = $"{Mathf.Clamp(currentRunPreset.lineConfig.lineThickness, 0.50f, 10f)}px";

        if (pipeCountField)
            pipeCountField.text = $"{Mathf.Clamp(currentRunPreset.lineConfig.numberOfPipes, 1, 19)}";
        
        UpdateLinePreview();
        // The baseline is built last, after every control is populated. It therefore passes
        // through the same parsing and clamping as later builds, and an untouched panel compares
        // equal in HasPresetChanged.
        initialRunPreset = BuildPresetFromUI();
    }

    /// <summary>
    /// Shows close prompt 
    /// </summary>
    private void OnCloseButtonClick()
    {
        // Does nothing unless all three prompt objects exist. With unsaved changes it shows the
        // save prompt over the background instead of closing; otherwise the panel closes at once.
        if (promptbg == null || savePrompt == null || resetPrompt == null) return;

        if (HasPresetChanged())
        {
            promptbg.SetActive(true);
            savePrompt.SetActive(true);
            resetPrompt.SetActive(false);
        }
        else
        {
            CloseRunPreset();
        }
    }

    /// <summary>
    /// Closes the run pre set editor and resets closes off other window and resets the focus of currentRunPreset and currentRunPresetOption
    /// </summary>
    public void CloseRunPreset()
    {
        // Hides the prompts, style selector, panel and colour picker, shows the drain tab again
        // and collapses the line-type dropdown.
        if(promptbg != null && savePrompt != null)
        {
            savePrompt.SetActive(false);
            promptbg.SetActive(false);
        }

        if (chamberStyleSelector) chamberStyleSelector.SetActive(false);
        if (runPresetPanel) runPresetPanel.SetActive(false);

        drainTb.SetDrainTabVisible(true, true);
        CollapseDropdowns();

        if (colorSelector != null && colorSelector.gameObject.activeSelf)
            colorSelector.CloseColorPicker();

        // Rolls the live preset back to the opening snapshot, undoing direct writes such as
        // ApplyStyleSelection's. SaveRunPreset clears the snapshot first, so a saved preset is
        // kept. The option tab is then refreshed to show the restored values.
        if (currentRunPreset != null && openedPresetJson != null)
        {
            JsonUtility.FromJsonOverwrite(openedPresetJson, currentRunPreset);
            currentRunPresetOption?.RefreshUI();
        }
        openedPresetJson = null;

        currentRunPreset = null;
        currentRunPresetOption = null;
    }

    /// <summary>
    /// Handles the chamber(length) input edit
    /// </summary>
    /// <param name="input">the new input</param>
    private void OnLengthEndEdit(string input)
    {
        // Only the preview is resized here. The preset gets the size when BuildPresetFromUI reads
        // both fields at save, clamped to 100–1200 mm. Example: typing "450" rewrites the field to
        // "450mm" and previews 450 against the width field's current value, which counts as 0 if
        // that field does not parse.
        if(TryParseMM(input, out float val))
        {
            lengthField.text = $"{val}mm"; 
            Vector2 size = new Vector2(val, GetValueFromField(widthField));
            ApplyChamberPreviewSize(size);
        }
        else
        {
            Debug.LogWarning("[RunPresetEditor] Invalid length input");
        }
    }

    /// <summary>
    /// Handles the chamber(width) input edit
    /// </summary>
    /// <param name="input">the new input</param>
    private void OnWidthEndEdit(string input)
    {
        // Mirror of OnLengthEndEdit with the axes swapped. Invalid text is only logged and stays
        // in the field.
        if(TryParseMM(input, out float val))
        {
            widthField.text = $"{val}mm"; 
            Vector2 size = new Vector2(GetValueFromField(lengthField), val);
            ApplyChamberPreviewSize(size);
        }
        else
        {
            Debug.LogWarning("[RunPresetEditor] Invalid width input");
        }
    }

    /// <summary>
    /// Handles enabling color edit for the chamber
    /// </summary>
    public void EditChamberColor()
    {
        // Opens the picker 150 units to the right of the button, starting from the button's normal
        // colour. Update then copies the picked colour back into the button and the chamber
        // preview.
        settingChamberColor = true;
        settingLineColor = false;
        
        Vector3 spawnPos = chamberColorButton.transform.position; 
        spawnPos.x += 150;
        Color currentColor = chamberColorButton.colors.normalColor;
        colorSelector.OpenColorPicker(spawnPos, currentColor, false);
    }

    /// <summary>
    /// Handles enabling color edit for the line
    /// </summary>
    public void EditLineColor()
    {
        // Same as EditChamberColor, but targets the line button and line preview, and opens the
        // picker 300 units to the right of the button.
        settingChamberColor = false;
        settingLineColor = true;

        Vector3 spawnPos = lineColorButton.transform.position; 
        spawnPos.x += 300;
        Color currentColor = lineColorButton.colors.normalColor;
        colorSelector.OpenColorPicker(spawnPos, currentColor, false);
    }

    /// <summary>
    /// Handles selecting a line type by its index
    /// </summary>
    public void OnLineTypeSelected(int typeIndex)
    {
        // Rejects integers that are not LineType values. The label text set next is what
        // BuildPresetFromUI and UpdateLinePreview parse back, so it must match an enum name. The
        // dropdown closes after a valid choice.
        if (!System.Enum.IsDefined(typeof(LineType), typeIndex))
        {
            Debug.LogWarning($"[RunPresetEditor] Invalid LineType index: {typeIndex}");
            return;
        }

        LineType selectedType = (LineType)typeIndex;
        UpdateLineTypeDropdownLabel(selectedType);
        HighlightOption(lineTypeOptionsParent, selectedType);
        UpdateLinePreview();
        lineTypeDropdown.isOn = false;
    }

    /// <summary>
    /// Steps through ArrowType in Enum.GetValues order and wraps at both ends. With three values,
    /// index 2 plus 1 becomes 0 and index 0 minus 1 becomes 2. Only the icon and the arrow preview
    /// sprite change; the saved type comes from currentArrowType.
    /// </summary>
    private void CycleArrowStyle(int direction)
    {
        ArrowType[] arrowStyles = (ArrowType[])System.Enum.GetValues(typeof(ArrowType));
        int currentIndex = System.Array.IndexOf(arrowStyles, currentArrowType);

        currentIndex += direction;
        if (currentIndex < 0) currentIndex = arrowStyles.Length - 1;
        if (currentIndex >= arrowStyles.Length) currentIndex = 0;

        currentArrowType = arrowStyles[currentIndex];

        setArrowType(currentArrowType);
    }

    private void setArrowType(ArrowType type)
    {
        // The default sprite is the fallback for any type not listed in the switch.
        Sprite icon = defaultArrow;

        switch (type)
        {
            case ArrowType.Default: icon = defaultArrow; break;
            case ArrowType.Double: icon = doubleArrow; break;
            case ArrowType.Solid: icon = solidArrow; break;
        }

        if (arrowStyleIcon != null)
            arrowStyleIcon.sprite = icon;

        if (arrowPreviewImage != null)
        {
            var preview = arrowPreviewImage;
            if (preview != null)
                preview.sprite = icon;
        }
    }

    private void OnArrowCountInputChanged(string value)
    {
        // Non-numeric text is ignored and left in the field. Otherwise the value is clamped to 1–9
        // (12 becomes 9, 0 becomes 1) and the field is rewritten without raising onEndEdit again.
        if(!int.TryParse(value, out int newCount)) return;

        int arrowCountMin = 1;
        int arrowCountMax = 9;
        newCount = Mathf.Clamp(newCount, arrowCountMin, arrowCountMax);
        arrowCount = newCount;

        if(arrowCountInput != null)
        {
            arrowCountInput.SetTextWithoutNotify(arrowCount.ToString());
        }
    }

    /// <summary>
    /// Stepper path for the arrow count, clamped to the same 1–9 as typed input.
    /// </summary>
    private void ChangeArrowCount(int count)
    {
        arrowCount += count;
        arrowCount = Mathf.Clamp(arrowCount, 1, 9);

        if(arrowCountInput != null)
        {
            arrowCountInput.SetTextWithoutNotify(arrowCount.ToString());
        }
    }

    private void OnArrowSizeInputChanged(string value)
    {
        // Unparseable text is replaced by the last valid size instead of being left in place.
        if (!float.TryParse(value, out float newSize))
        {
            arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));
            return;
        }

        // Clamps, then snaps to the 0.5 grid: 7.3 is 14.6 steps, which rounds to 15, giving 7.5;
        // 30 becomes 25. The "0.##" format drops trailing zeros, so 8 shows as "8".
        newSize = Mathf.Clamp(newSize, minArrowSize, maxArrowSize);
        newSize = Mathf.Round(newSize / arrowSizeInterval) * arrowSizeInterval;
        arrowSizeValue = newSize;

        arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));
    }

    /// <summary>
    /// Adds one interval, then clamps and re-snaps. So 25 plus 0.5 stays 25, and an off-grid value
    /// is pulled back onto the grid.
    /// </summary>
    private void ChangeArrowSize(float delta)
    {
        arrowSizeValue += delta;
        arrowSizeValue = Mathf.Clamp(arrowSizeValue, minArrowSize, maxArrowSize);
        arrowSizeValue = Mathf.Round(arrowSizeValue / arrowSizeInterval) * arrowSizeInterval;

        arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));
    }

    /// <summary>
    /// Makes the three direction toggles act as a radio group, and ignores events for a toggle
    /// turning off. The toggle turning on becomes non-interactable, so it cannot be switched off
    /// directly. The other two are turned off without notification, which avoids re-entering this
    /// handler, and are made clickable again. The preview is redrawn afterwards.
    /// </summary>
    public void OnDirectionToggleChanged(Toggle changedToggle)
    {
        if (changedToggle == null) return;

        if (changedToggle.isOn)
        {
            changedToggle.interactable = false;

            if (changedToggle == upstreamToggle)
            {
                downstreamToggle?.SetIsOnWithoutNotify(false);
                downstreamToggle.interactable = true;

                noneToggle?.SetIsOnWithoutNotify(false);
                noneToggle.interactable = true;
            }
            else if (changedToggle == downstreamToggle)
            {
                upstreamToggle?.SetIsOnWithoutNotify(false);
                upstreamToggle.interactable = true;

                noneToggle?.SetIsOnWithoutNotify(false);
                noneToggle.interactable = true;
            }
            else if (changedToggle == noneToggle)
            {
                upstreamToggle?.SetIsOnWithoutNotify(false);
                upstreamToggle.interactable = true;

                downstreamToggle?.SetIsOnWithoutNotify(false);
                downstreamToggle.interactable = true;
            }

            UpdateLinePreview();
        }
    }

    /// <summary>
    /// Opens the selector on the tab that matches the current style's name prefix, "MH" or "IC";
    /// any other name leaves the tabs as they were. With no preset the name is empty, so no tab
    /// changes and no style button is marked as selected.
    /// </summary>
    private void OpenChamberStyleSelector()
    {
        if (chamberStyleSelector == null) return;

        chamberStyleSelector.SetActive(true);

        string currentStyleName = currentRunPreset != null ? currentRunPreset.selectedStyle.ToString() : "";

        if (currentStyleName.StartsWith("MH"))
        {
            MH_Toggle.SetIsOnWithoutNotify(true);
            IC_Toggle.SetIsOnWithoutNotify(false);
            MH_Styles.SetActive(true);
            IC_Styles.SetActive(false);
            MH_Toggle.interactable = false;
            IC_Toggle.interactable = true;
        }
        else if (currentStyleName.StartsWith("IC"))
        {
            IC_Toggle.SetIsOnWithoutNotify(true);
            MH_Toggle.SetIsOnWithoutNotify(false);
            IC_Styles.SetActive(true);
            MH_Styles.SetActive(false);
            IC_Toggle.interactable = false;
            MH_Toggle.interactable = true;
        }

        HighlightSelectedStyle(currentStyleName);
    }

    /// <summary>
    /// Tab handler that keeps exactly one of MH and IC active. Turning MH on swaps the visible
    /// style grid and locks the MH toggle. If MH gets turned off, it is switched back on without
    /// notification, so both tabs can never be off.
    /// </summary>
    public void ToggleMHs()
    {
        if (MH_Toggle.isOn)
        {
            IC_Toggle.SetIsOnWithoutNotify(false);
            MH_Styles.SetActive(true);
            IC_Styles.SetActive(false);

            MH_Toggle.interactable = false;
            IC_Toggle.interactable = true;
        }
        else
        {
            MH_Toggle.SetIsOnWithoutNotify(true);
        }
    }

    /// <summary>
    /// Counterpart of ToggleMHs for the IC tab.
    /// </summary>
    public void ToggleICs()
    {
        if (IC_Toggle.isOn)
        {
            MH_Toggle.SetIsOnWithoutNotify(false);
            IC_Styles.SetActive(true);
            MH_Styles.SetActive(false);
            
            IC_Toggle.interactable = false;
            MH_Toggle.interactable = true;
        }
        else
        {
            IC_Toggle.SetIsOnWithoutNotify(true);
        }
    }

    private void HookChamberOptionButtons()
    {
        HookButtonsInContainer(MH_Styles.transform);
        HookButtonsInContainer(IC_Styles.transform);
    }

    /// <summary>
    /// Wires every child that has a Button to record its style. The child's GameObject name is
    /// parsed as a DrainStyle, so names must match enum members exactly, since this TryParse is
    /// case-sensitive. Clicking a child whose name does not parse has no effect. styleName is
    /// declared inside the loop, so each closure captures its own name.
    /// </summary>
    private void HookButtonsInContainer(Transform container)
    {
        if (container == null) return;

        foreach (Transform child in container)
        {
            Button btn = child.GetComponent<Button>();
            if (btn == null) continue;

            string styleName = child.name;
            btn.onClick.AddListener(() =>
            {
                if (System.Enum.TryParse<DrainStyle>(styleName, out DrainStyle style))
                {
                    pendingSelectedStyle = style; // temp storage
                    HighlightSelectedStyle(styleName);
                }
            });
        }
    }

    private void HighlightSelectedStyle(string styleName)
    {
        HighlightInContainer(MH_Styles.transform, styleName);
        HighlightInContainer(IC_Styles.transform, styleName);
    }

    /// <summary>
    /// Paints the child whose name matches styleName (case-insensitive) as selected and disables it
    /// so it cannot be clicked again. Every other button gets the neutral look and is re-enabled.
    /// Children lacking either a Button or an Image are skipped.
    /// </summary>
    private void HighlightInContainer(Transform container, string styleName)
    {
        if (container == null) return;

        foreach (Transform child in container)
        {
            Button btn = child.GetComponent<Button>();
            Image img = child.GetComponent<Image>();
            if (btn == null || img == null) continue;

            bool isSelected = string.Equals(child.name, styleName, System.StringComparison.OrdinalIgnoreCase);

            ColorBlock colors = btn.colors;

            if (isSelected)
            {
                Color32 selectedBg = new Color32(208, 229, 255, 255);     // D0E5FF
                Color32 darkerBlue = new Color32(151, 197, 255, 255);     // 97C5FF

                img.color = selectedBg;
                colors.normalColor = selectedBg;
                colors.highlightedColor = darkerBlue;
                colors.selectedColor = darkerBlue;
                colors.disabledColor = selectedBg;
                btn.interactable = false;
            }
            else
            {
                Color32 normalBg = new Color32(245, 245, 245, 255);       // F5F5F5
                Color32 lighterGrey = new Color32(229, 229, 229, 255);    // E5E5E5

                img.color = Color.white;
                colors.normalColor = normalBg;
                colors.highlightedColor = lighterGrey;
                colors.selectedColor = lighterGrey;
                colors.disabledColor = normalBg;
                btn.interactable = true;
            }

            btn.colors = colors;
        }
    }

    /// <summary>
    /// Drops the pending pick; the preset and preview keep the previously applied style.
    /// </summary>
    public void CancelStyleSelection()
    {
        pendingSelectedStyle = null;
        chamberStyleSelector.SetActive(false);
    }

    /// <summary>
    /// Writes the pending style straight into the live preset and resets its size to zero and its
    /// colour to clear. ApplyChamberSettings and ApplyPresetColoursToUI treat those values as "use
    /// the style's defaults", so the new style's size and colour appear. Because the live preset
    /// itself changes, closing without saving relies on the snapshot to undo it.
    /// </summary>
    public void ApplyStyleSelection()
    {
        if (pendingSelectedStyle.HasValue)
        {
            DrainStyle style = pendingSelectedStyle.Value;

            if (currentRunPreset != null)
            {
                currentRunPreset.selectedStyle = style;
                currentRunPreset.chamberSizeMM = Vector2.zero;
                currentRunPreset.chamberColor = Color.clear;
            }

            ApplyChamberSettings(style);
            ApplyPresetColoursToUI(currentRunPreset);
        }

        chamberStyleSelector.SetActive(false);
        pendingSelectedStyle = null;
    }

    /// <summary>
    /// This is the reset prompt to enable for the reset
    /// </summary>
    private void OnResetPresetClick()
    {
        // Needs both the background and the reset prompt. Shows the reset confirmation and hides
        // the save prompt.
        if(promptbg == null)
        {
            return;
        }

        if(resetPrompt == null)
        {
            return;
        }

        promptbg.SetActive(true);
        resetPrompt.SetActive(true);
        savePrompt.SetActive(false);
    }

    /// <summary>
    /// Handles resetting the preset options to the builtin defaults, output to basedefaults
    /// </summary>
    public void ResetRunPreset()
    {
        if (currentRunPreset == null) return;

        if (promptbg != null && resetPrompt != null)
        {
            resetPrompt.SetActive(false);
            promptbg.SetActive(false);
        }

        // Defaults come from the toolbar for this preset's sewer type, and sewerType itself is
        // kept. If no default is produced, the preset is left unchanged, though the prompt has
        // already closed.
        RunPreset builtin = drainTb.BuildDefaultRunPreset(currentRunPreset.sewerType);
        if (builtin == null) return;

        currentRunPreset.presetName = builtin.presetName;
        currentRunPreset.selectedStyle = builtin.selectedStyle;
        currentRunPreset.chamberSizeMM = builtin.chamberSizeMM;
        currentRunPreset.chamberColor = builtin.chamberColor;
        currentRunPreset.lineConfig = builtin.lineConfig;
        // Re-taking the snapshot makes the reset state the one CloseRunPreset restores, so a reset
        // is kept even if the panel is closed without saving.
        openedPresetJson = JsonUtility.ToJson(currentRunPreset);

        ApplyChamberSettings(currentRunPreset.selectedStyle);
        ApplyPresetColoursToUI(currentRunPreset);
        UpdateLineTypeDropdownLabel(currentRunPreset.lineConfig.lineType);
        HighlightOption(lineTypeOptionsParent, currentRunPreset.lineConfig.lineType);
        SyncDirectionUI(currentRunPreset.lineConfig.direction);
        SyncArrowUIFromPreset(currentRunPreset);

        if (runNameField) runNameField.text = currentRunPreset.presetName;

        // The display clamps here are 0.5–5 px and 1–5 pipes, the same ranges BuildPresetFromUI
        // uses.
        if (thicknessField) thicknessField.text = $"{Mathf.Clamp(currentRunPreset.lineConfig.lineThickness, 0.50f, 5f)}px";
        if (pipeCountField) pipeCountField.text = $"{Mathf.Clamp(currentRunPreset.lineConfig.numberOfPipes, 1, 5)}";

        UpdateLinePreview();
        // New baseline, so the reset values count as unchanged for HasPresetChanged.
        initialRunPreset = BuildPresetFromUI();
    }

    /// <summary>
    /// Handles saving the current preset, overriding saved presets 
    /// </summary>
    public void SaveRunPreset()
    {
        // Nothing happens when no preset is being edited, because BuildPresetFromUI then returns
        // null.
        RunPreset updatedPreset = BuildPresetFromUI();
        if (updatedPreset == null) return;

        string json = JsonUtility.ToJson(updatedPreset);
        // Overwriting through JSON keeps the same RunPreset object, so anything already
        // referencing it sees the saved values. The snapshot is cleared next so CloseRunPreset
        // does not roll them back.
        JsonUtility.FromJsonOverwrite(json, currentRunPreset);
        openedPresetJson = null;

        currentRunPresetOption?.RefreshUI();

        // Persists through the toolbar before the panel closes.
        drainTb.SavePresets();

        CloseRunPreset();
    }

    /// <summary>
    /// Creates a new chamber preset from the current content within the editor
    /// </summary>
    /// <returns>the runpreset from the selected preset</returns>
    private RunPreset BuildPresetFromUI()
    {
        // Returns null when nothing is being edited. The JSON round trip gives a copy whose
        // serialized fields are independent of the live preset, so fields the UI does not drive,
        // such as sewerType, carry over unchanged.
        if (currentRunPreset == null) return null;

        // perform a DEEP copy
        RunPreset updatedPreset = JsonUtility.FromJson<RunPreset>(JsonUtility.ToJson(currentRunPreset));

        if (runNameField) updatedPreset.presetName = runNameField.text;

        // Chamber size comes from the field text, clamped per axis to 100–1200 mm. Unparseable
        // text reads as 0 and is raised to 100.
        Vector2 chamberSize = new Vector2(GetValueFromField(lengthField), GetValueFromField(widthField));
        chamberSize.x = Mathf.Clamp(chamberSize.x, 100f, 1200f);
        chamberSize.y = Mathf.Clamp(chamberSize.y, 100f, 1200f);

        updatedPreset.chamberSizeMM = chamberSize;
        // Colours are read from the buttons' normal colour. The copying in Update and the calls to
        // ApplyPresetColoursToUI keep that colour current.
        updatedPreset.chamberColor = chamberColorButton.colors.normalColor;
        updatedPreset.lineConfig.lineColor = lineColorButton.colors.normalColor;

        // Thickness is kept to 0.5–5 and pipe count to 1–5. For example, "7px" saves 5, and a pipe
        // text of "2.9" truncates to 2.
        updatedPreset.lineConfig.lineThickness = Mathf.Clamp(GetNumericFieldValue(thicknessField), 0.5f, 5f);
        updatedPreset.lineConfig.numberOfPipes = Mathf.Clamp((int)GetNumericFieldValue(pipeCountField), 1, 5);

        if (lineTypeDropdown != null)
        {
            var ddSelectedLabel = lineTypeDropdown.GetComponentInChildren<TextMeshProUGUI>();
            // The line type is taken from the dropdown label text. If that text does not parse,
            // the copied value stays.
            if (ddSelectedLabel != null && System.Enum.TryParse<LineType>(ddSelectedLabel.text, out var type))
            {
                updatedPreset.lineConfig.lineType = type;
            }
        }

        updatedPreset.lineConfig.arrowType = currentArrowType;
        updatedPreset.lineConfig.arrowCount = arrowCount;
        updatedPreset.lineConfig.arrowSize = arrowSizeValue;
        
        // Direction follows the first toggle found on; if none is on, it is None.
        if (upstreamToggle && upstreamToggle.isOn)
            updatedPreset.lineConfig.direction = Direction.Upstream;
        else if (downstreamToggle && downstreamToggle.isOn)
            updatedPreset.lineConfig.direction = Direction.Downstream;
        else
            updatedPreset.lineConfig.direction = Direction.None;

        return updatedPreset;
    }

    /// <summary>
    /// This is a UX indication of the currently editing preset's sewer type
    /// </summary>
    private void UpdateSewerTypeLabel()
    {
        // The badge uses the line colour as its background, with black or white text chosen by
        // contrast. ForceMeshUpdate makes preferredWidth reflect the new text before the container
        // is sized to it plus 12 units of padding, and the layout rebuild applies that width
        // immediately.
        if (sewerTypeContainer == null || sewerTypeText == null || currentRunPreset == null)
            return;

        Image bg = sewerTypeContainer.GetComponent<Image>();
        if (bg != null)
        {
            bg.color = currentRunPreset.lineConfig.lineColor;
            sewerTypeText.color = GetContrastingTextColor(bg.color);
        }

        sewerTypeText.text = $"{currentRunPreset.sewerType.ToString()}";
        sewerTypeText.text += $" Preset";
        sewerTypeText.ForceMeshUpdate();
        float padding = 12f;
        float preferredWidth = sewerTypeText.preferredWidth + padding;
        
        Vector2 size = sewerTypeContainer.sizeDelta;
        size.x = preferredWidth;
        sewerTypeContainer.sizeDelta = size;

        LayoutRebuilder.ForceRebuildLayoutImmediate(sewerTypeContainer);
    }

    /// <summary>
    /// Check wether or not the currnet preset has been modified
    /// </summary>
    /// <returns></returns>
    private bool HasPresetChanged()
    {
        // Without a baseline it reports no change. Both sides are built by BuildPresetFromUI, so
        // parsing and clamping are identical and only real edits to the controls differ. The
        // comparison is between the two serialized JSON strings.
        if (initialRunPreset == null) return false;
        
        RunPreset currentState = BuildPresetFromUI();
        if (currentState == null) return false;

        string initialJson = JsonUtility.ToJson(initialRunPreset);
        string currentJson = JsonUtility.ToJson(currentState);

        return !string.Equals(initialJson, currentJson);
    }

    /// <summary>
    /// Determines wether or not the UX indicators(sewertype text)'s text color should be black or not, this is done for readability. 
    /// </summary>
    /// <param name="bg">background color</param>
    /// <returns>the approriate color for thee text</returns>
    private Color GetContrastingTextColor(Color bg)
    {
        // Weighted brightness of the background on a 0–1 scale, with a cut-off of 0.6. Pure yellow
        // (1,1,0) gives 0.886 and gets black text; pure blue (0,0,1) gives 0.114 and gets white.
        float luminance = 0.299f * bg.r + 0.587f * bg.g + 0.114f * bg.b;
        return luminance > 0.6f ? Color.black : Color.white;
    }

    /// <summary>
    /// Applies chamber settings such as style, size, color, etc
    /// </summary>
    /// <param name="style">selected drain style</param>
    private void ApplyChamberSettings(DrainStyle style)
    {
        // Returns without changes if the preview, toolbar or style library is missing, or if the
        // style has no config or no sprite.
        if (!chamberPreview || drainTb == null || drainTb.styleLibrary == null)
            return;

        DrainConfig config = drainTb.styleLibrary.GetStyle(style);
        Sprite sprite = chamberStyleManager.GetSpriteForStyle(style);

        if (config == null || sprite == null)
        {
            Debug.LogWarning($"[RunPresetEditor] Unable to fetch chamber config or sprite for style: {style}");
            return;
        }

        // A zero size, or a colour with zero alpha, in the preset means the style's defaults are
        // used; ApplyStyleSelection sets both values to force this.
        Vector2 sizeToUse = currentRunPreset != null && currentRunPreset.chamberSizeMM != Vector2.zero
            ? currentRunPreset.chamberSizeMM
            : config.styleSizeMM;

        Color colorToUse = currentRunPreset != null && currentRunPreset.chamberColor.a > 0
            ? currentRunPreset.chamberColor
            : config.styleColor;

        chamberPreview.sprite = sprite;
        chamberPreview.color = colorToUse;
        ApplyChamberPreviewSize(sizeToUse);

        UpdateChamberText(style);

        // The fields are written with an "mm" suffix, which TryParseMM and GetValueFromField strip
        // again.
        if (lengthField) lengthField.text = $"{sizeToUse.x}mm";
        if (widthField) widthField.text = $"{sizeToUse.y}mm";

        if (chamberColorButton != null)
        {
            ColorBlock colors = chamberColorButton.colors;
            colors.normalColor = colorToUse;
            colors.highlightedColor = colorToUse;
            colors.selectedColor = colorToUse;
            colors.pressedColor = colorToUse;
            colors.disabledColor = colorToUse;
            chamberColorButton.colors = colors;
        }
    }

    /// <summary>
    /// A UX function which updates the current chamber drain text to match the correct separation/style: e.g, SizeMH, CurveMH, etc 
    /// </summary>
    /// <param name="style">the selected drain style</param>
    private void UpdateChamberText(DrainStyle style)
    {
        // Style names without an underscore are shown as they are. Otherwise the first two parts
        // split on '_' become a bold name and a grey size tag, and any further parts are dropped.
        string fullName = style.ToString();
        string[] parts = fullName.Split('_');
        if (parts.Length < 2)
        {
            currentChamberText.text = fullName;
            return;
        }

        string namePart = parts[0];     // "Long"
        string sizePart = parts[1];     // "MH"

        string styled = $"<b>{namePart}</b> <size=70%>|</size><color=#3A3A3A> {sizePart}</color>";
        currentChamberText.text = styled;
    }

    /// <summary>
    /// Applies proper chamber preview size 
    /// </summary>
    /// <param name="styleSizeMM">default size of the selected style</param>
    private void ApplyChamberPreviewSize(Vector2 styleSizeMM)
    {
        // The preview keeps the chamber's aspect ratio. The longer side maps linearly from 8 units
        // at 300 mm or less to 32 at 1200 mm or more, and the result is then scaled down to fit
        // 26. Example (600, 300): 600 is a third of the way from 300 to 1200, giving 16, so the
        // preview is 16 × 8. Example (1200, 600): 32 × 16, scaled by 26/32 to 26 × 13.
        float maxDimension = Mathf.Max(styleSizeMM.x, styleSizeMM.y);
        float maxPreviewSize = Mathf.Lerp(8f, 32f, Mathf.InverseLerp(300f, 1200f, maxDimension));

        float scaleX = styleSizeMM.x / maxDimension;
        float scaleY = styleSizeMM.y / maxDimension;

        float width = maxPreviewSize * scaleX;
        float height = maxPreviewSize * scaleY;

        float maxTotalSize = Mathf.Max(width, height); // assume square container
        if (maxTotalSize > 26f)
        {
            float clampScale = 26f / maxTotalSize;
            width *= clampScale;
            height *= clampScale;
        }

        chamberPreview.rectTransform.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// Attempts to parse mm size for chamber size in mm
    /// </summary>
    /// <param name="input">selected size input</param>
    /// <param name="value">the size value</param>
    /// <returns></returns>
    private bool TryParseMM(string input, out float value)
    {
        // Strips every "mm" and the surrounding spaces, so "450mm" and " 450 mm " both parse to
        // 450.
        return float.TryParse(input.Replace("mm", "").Trim(), out value);
    }

    /// <summary>
    /// Extracts value from a given fields inputs 
    /// Main purpose if to extract chamber sizes
    /// </summary>
    /// <param name="field">the inputfield selected</param>
    /// <returns> float value which is expressed in mm</returns>
    private float GetValueFromField(TMP_InputField field)
    {
        // A null field or unparseable text reads as 0; callers either clamp it or pass it on.
        if (field == null) return 0f;

        string text = field.text.Replace("mm", "").Trim();
        if (!float.TryParse(text, out float val)) return 0f;

        return val;
    }

    /// <summary>
    /// Applies colour UI for both chamber & line
    /// </summary>
    /// <param name="preset">the changed/reset preset </param>
    private void ApplyPresetColoursToUI(RunPreset preset)
    {
        // A transparent chamber colour falls back to the style's colour, or to grey when the
        // library has no entry for the style. The line colour is used exactly as stored.
        Color chamberColor = preset.chamberColor.a > 0
            ? preset.chamberColor
            : drainTb.styleLibrary.GetStyle(preset.selectedStyle)?.styleColor ?? Color.gray;

        Color lineColor = preset.lineConfig.lineColor;

        SetButtonColor(chamberColorButton, chamberColor);
        SetButtonColor(lineColorButton, lineColor);

        if (linePreviewImage != null)
        {
            linePreviewImage.color = lineColor;
        }

        if (currentRunPresetOption != null)
        {
            currentRunPresetOption.RefreshUI();
        }
    }

    /// <summary>
    /// A helper function in order to assign a color to a button, this sets it's normal color, pressing control, etc
    /// </summary>
    /// <param name="button">the button to set</param>
    /// <param name="color">the color for the button</param>
    private void SetButtonColor(Button button, Color color)
    {
        // All five tint states get the same colour, so the button shows it in every interaction
        // state. normalColor is the one later read back as the chosen colour.
        if (button == null) return;

        ColorBlock colors = button.colors;
        colors.normalColor = color;
        colors.highlightedColor = color;
        colors.selectedColor = color;
        colors.pressedColor = color;
        colors.disabledColor = color;
        button.colors = colors;
    }

    /// <summary>
    /// Updates the UX for the currnet line type dropdowns text
    /// </summary>
    /// <param name="overrideValue">line type to show instead of the current preset's</param>
    private void UpdateLineTypeDropdownLabel(LineType? overrideValue = null)
    {
        if (lineTypeDropdown == null) return;

        // Shows the override if one is given, otherwise the live preset's line type, otherwise
        // Default. The label also serves as the stored state for the line type.
        var selected = overrideValue ?? (currentRunPreset?.lineConfig.lineType ?? LineType.Default);

        string label = selected.ToString();
        var selectionLabel = lineTypeDropdown.GetComponentInChildren<TextMeshProUGUI>();
        if (selectionLabel != null)
        {
            selectionLabel.text = label;
        }
    }

    /// <summary>
    /// Works for any enum. Each child whose name parses to TEnum and equals activeType is styled
    /// active: blue, white text and icon, not interactable. Other parsed children get the neutral
    /// look with black text and are re-enabled. The icon is the first Image in the child's
    /// hierarchy other than the child's own Image, because GetComponentsInChildren includes the
    /// child itself.
    /// </summary>
    private void HighlightOption<TEnum>(Transform container, TEnum activeType) where TEnum : struct, System.Enum
    {
        if (container == null) return;

        foreach (Transform child in container)
        {
            Button btn = child.GetComponent<Button>();
            if (btn == null) continue;

            // Match child name to enum
            if (!System.Enum.TryParse<TEnum>(child.name, out TEnum type)) continue;

            bool isActive = EqualityComparer<TEnum>.Default.Equals(type, activeType);

            TextMeshProUGUI label = child.GetComponentInChildren<TextMeshProUGUI>();

            Image[] icons = child.GetComponentsInChildren<Image>();
            Image iconImage = null;

            foreach (var img in icons)
            {
                if (img.gameObject != child.gameObject)
                {
                    iconImage = img;
                    break;
                }
            }

            ColorBlock colors = btn.colors;

            if (isActive)
            {
                colors.normalColor = blue;
                colors.highlightedColor = blue;
                colors.disabledColor = blue;
                btn.interactable = false;

                if (label) label.color = Color.white;
                if (iconImage) iconImage.color = Color.white;
            }
            else
            {
                colors.normalColor = normalBg;
                colors.highlightedColor = hoverBg;
                colors.disabledColor = normalBg;
                btn.interactable = true;

                if (label) label.color = Color.black;
                if (iconImage) iconImage.color = Color.black;
            }

            btn.colors = colors;
        }
    }

    /// <summary>
    /// Syncs direction UI
    /// </summary>
    /// <param name="dir">direction type</param>
    private void SyncDirectionUI(Direction dir)
    {
        // Sets the toggles without notification, so OnDirectionToggleChanged does not fire, and
        // applies the same rule that handler uses of locking the active toggle.
        bool isUpstream = dir == Direction.Upstream;
        bool isDownstream = dir == Direction.Downstream;
        bool isNone = dir == Direction.None;

        upstreamToggle?.SetIsOnWithoutNotify(isUpstream);
        downstreamToggle?.SetIsOnWithoutNotify(isDownstream);
        noneToggle?.SetIsOnWithoutNotify(isNone);

        if (upstreamToggle) upstreamToggle.interactable = !isUpstream;
        if (downstreamToggle) downstreamToggle.interactable = !isDownstream;
        if (noneToggle) noneToggle.interactable = !isNone;
    }

    /// <summary>
    /// Syncs arrow UI elements regarding arrow count, style, and size
    /// </summary>
    /// <param name="preset"></param>
    private void SyncArrowUIFromPreset(RunPreset preset)
    {
        if (preset == null) return;

        // Loads type, count and size with the same limits the arrow handlers use. For example, a
        // stored size of 30 becomes 25, and 3.2 becomes 3.
        currentArrowType = preset.lineConfig.arrowType;
        setArrowType(currentArrowType);

        arrowCount = Mathf.Clamp(preset.lineConfig.arrowCount, 1, 9);
        if (arrowCountInput != null)
        {
            arrowCountInput.SetTextWithoutNotify(arrowCount.ToString());
        }

        arrowSizeValue = Mathf.Clamp(preset.lineConfig.arrowSize, minArrowSize, maxArrowSize);
        arrowSizeValue = Mathf.Round(arrowSizeValue / arrowSizeInterval) * arrowSizeInterval;
        if (arrowSizeInput != null)
        {
            arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));
        }

        UpdateLinePreview();
    }

    private void CollapseDropdowns()
    {
        // Closes the dropdown without raising its change event and hides the option list. The
        // panel's background button calls this on click.
        if (lineTypeDropdown)lineTypeDropdown.SetIsOnWithoutNotify(false);

        if (lineTypeOptionsParent) lineTypeOptionsParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Helper function for running the +/- line thickness and pipe count number
    /// </summary>
    /// <param name="field">the selected input field</param>
    /// <param name="delta">the change value</param>
    /// <param name="suffix">px which is the user notation</param>
    private void AdjustNumericField(TMP_InputField field, float delta, string suffix)
    {
        if (field == null) return;

        // Example: "4.5px" plus 0.5 gives "5px", and a further step stays at 5; a pipe count of
        // "5" plus 1 stays "5". Unparseable text counts as 0, so a pipe step up gives 1. Pipe
        // counts are written as integers, thickness with its suffix.
        float val = GetNumericFieldValue(field) + delta;

        if (suffix == "px")
        {
            val = Mathf.Clamp(val, 0.5f, 5f);
        }
        else
        {
            val = Mathf.Clamp(val, 1, 5);
        }

        field.text = suffix == "" ? $"{(int)val}" : $"{val}{suffix}";
        UpdateLinePreview();
    }

    /// <summary>
    /// Helper function for the input field edits for line thickness and pipe count number
    /// </summary>
    /// <param name="field">the selected input field</param>
    /// <param name="suffix">px which is the user notation</param>
    private void OnNumericFieldEndEdit(TMP_InputField field, string suffix)
    {
        if (field == null) return;

        // Same parse, clamp and reformat as the steppers, but without a delta. Typing "9" in the
        // thickness field becomes "5px", and "0" pipes becomes "1".
        float val = GetNumericFieldValue(field);
        
        if (suffix == "px")
        {
            val = Mathf.Clamp(val, 0.5f, 5f);
        }
        else
        {
            val = Mathf.Clamp(val, 1, 5);
        }

        field.text = suffix == "" ? $"{(int)val}" : $"{val}{suffix}";
        UpdateLinePreview();
    }

    /// <summary>
    /// Extracts the numeric values from the input fields: thickness, pipe count
    /// </summary>
    /// <param name="field">the selected input field</param>
    /// <returns></returns>
    private float GetNumericFieldValue(TMP_InputField field)
    {
        if (field == null) return 0f;

        // Strips only "px". The pipe count field has no suffix, so its plain text parses directly.
        string text = field.text.Replace("px", "").Trim();
        if (!float.TryParse(text, out float val)) return 0f;

        return val;
    }

    /// <summary>
    /// Updates the UX for line types
    /// </summary>
    private void UpdateLinePreview()
    {
        // Rebuilds the line preview entirely from the controls: line type from the dropdown label,
        // direction from the toggles, arrow sprite from currentArrowType, and pipe count and
        // thickness from their field text.
        LineType currentType = LineType.Default;
        if (lineTypeDropdown != null)
        {
            var selectionLabel = lineTypeDropdown.GetComponentInChildren<TextMeshProUGUI>();
            if (selectionLabel != null && System.Enum.TryParse<LineType>(selectionLabel.text, out var parsed))
            {
                currentType = parsed;
            }
        }

        if (linePreviewImage == null) return;
        linePreviewImage.sprite = GetLineSprite(currentType);

        // Dotted sprites are tiled and the others nine-sliced. The multiplier sets how densely
        // each sprite is drawn.
        if (currentType == LineType.Dotted)
        {
            linePreviewImage.type = Image.Type.Tiled;
            linePreviewImage.pixelsPerUnitMultiplier = 10f;
        }
        else
        {
            linePreviewImage.type = Image.Type.Sliced;
            linePreviewImage.pixelsPerUnitMultiplier = 5f;
        }

        Direction currentDirection = Direction.None;
        if (upstreamToggle != null && upstreamToggle.isOn)
            currentDirection = Direction.Upstream;

        else if (downstreamToggle != null && downstreamToggle.isOn)
            currentDirection = Direction.Downstream;

        if (arrowPreviewImage != null)
        {
            if (currentDirection == Direction.None)
            {
                arrowPreviewImage.enabled = false;
            }
            else
            {
                arrowPreviewImage.enabled = true;
                arrowPreviewImage.sprite = GetArrowSprite(currentArrowType);

                // Upstream flips the arrow 180° about Z; downstream uses the sprite's own
                // orientation.
                arrowPreviewImage.rectTransform.localRotation = 
                    currentDirection == Direction.Upstream ? Quaternion.Euler(0, 0, 180f) : Quaternion.identity;
            }
        }

        Transform previewParent = linePreviewImage.transform.parent;
        // The sizing that follows only happens when the template's parent has a GridLayoutGroup.
        if (previewParent == null) return;

        var layout = previewParent.GetComponent<GridLayoutGroup>();
        if (layout == null) return;

        int lineCount = 1;
        // The pipe count is parsed as an integer, so text such as "2.5" falls back to 1.
        if (pipeCountField != null && int.TryParse(pipeCountField.text, out var parsedCount))
            lineCount = Mathf.Clamp(parsedCount, 1, 5);

        float requestedThickness = 2.5f;
        // The field thickness is doubled into preview units and kept within 1.8–6, so "1px" draws
        // 2 and "4px" draws 6; if it does not parse, 2.5 is used. Spacing starts at 35% of that
        // thickness, with a minimum of 0.4.
        if (thicknessField != null && float.TryParse(thicknessField.text.Replace("px", "").Trim(), out var parsedThickness))
            requestedThickness = Mathf.Clamp(parsedThickness * 2f, 1.8f, 6f);

        float lineThickness = requestedThickness;
        float spacing = Mathf.Max(0.4f, lineThickness * 0.35f);

        // include spacing, or else lines will be pixelated when reaching the limit. original visible window is 300px
        if ((lineCount * lineThickness) + ((lineCount - 1) * spacing) > 12f)
        {
            // When the stack exceeds 12 units, spacing shrinks first, down to 0.4, and then
            // thickness, down to 1.8. Example with 5 pipes at 6: 30 + 4 × 2.1 = 38.4. Spacing
            // becomes 0.4, which still gives 31.6, so thickness becomes (12 − 1.6) / 5 = 2.08,
            // totalling exactly 12. With 2 pipes at 2, the total is 4.7 and nothing changes.
            if (lineCount > 1)
            {
                spacing = Mathf.Clamp((12f - (lineCount * lineThickness)) / (lineCount - 1), 0.4f, spacing);
            }

            if ((lineCount * lineThickness) + ((lineCount - 1) * spacing) > 12f)
            {
                lineThickness = (12f - ((lineCount - 1) * spacing)) / lineCount;
                lineThickness = Mathf.Max(1.8f, lineThickness);
            }
        }

        // Apply sizing in general. 
        layout.cellSize = new Vector2(layout.cellSize.x, lineThickness);
        layout.spacing = new Vector2(layout.spacing.x, spacing);

        // Clean old pipes (everything except the template)
        foreach (Transform child in previewParent)
        {
            // Destroy takes effect at the end of the frame, so removing children while iterating
            // the parent does not disturb this loop. The template itself is kept.
            if (child != linePreviewImage.transform)
                Destroy(child.gameObject);
        }

        linePreviewImage.gameObject.SetActive(true);

        // Spawn required pipes (total = lineCount)
        for (int i = 1; i < lineCount; i++)
        {
            // The template counts as the first pipe. Clones copy its current sprite, colour and
            // image settings and are named PipePreview_2 upward.
            var clone = Instantiate(linePreviewImage.gameObject, previewParent);
            clone.name = $"PipePreview_{i + 1}";
        }
    }

    /// <summary>
    /// Mapper for the linetype 
    /// </summary>
    /// <param name="type">the selected line style</param>
    /// <returns></returns>
    private Sprite GetLineSprite(LineType type)
    {
        // Any type not listed, including Default, maps to the plain line sprite.
        switch (type)
        {
            case LineType.Dashed: return dashedLine;
            case LineType.Dotted: return dottedLine;
            case LineType.Hybrid: return hybridLine;
            default: return defaultLine; 
        }
    }

    /// <summary>
    /// Mapper for the arrow type
    /// </summary>
    /// <param name="type">the selected arrow type</param>
    /// <returns></returns>
    private Sprite GetArrowSprite(ArrowType type)
    {
        // Any type not listed, including Default, maps to the default arrow sprite.
        switch (type)
        {
            case ArrowType.Double: return doubleArrow;
            case ArrowType.Solid: return solidArrow;
            default: return defaultArrow;
        }
    }
}
