/*
 * Keeps the default text formatting (a size string with a "px" suffix, four style flags, a text
 * color and a highlight color) and drives the panel that edits it. Start pushes the stored values
 * into the widgets, and each button handler changes one field and restyles its widget at once, so
 * fields and widgets stay in step. Color editing shares one picker: a click handler records the
 * old color and which target is active, Update copies the picker's live color into that target
 * every frame, and RevertColor or ClosePanel ends the session. Other code reads the results
 * through the Global* properties or GetGlobalFontSize.
 */
using System.Globalization;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class GlobalTextSettings : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] UIServiceHub app;

    [Header("UI Elements")]
    [SerializeField] GameObject settingsPanel;
    [SerializeField] CustomToggle toggleButton;
    [SerializeField] ColorSelector colorPicker;
    [SerializeField] GameObject contentPanel; 
    [SerializeField] TMP_InputField textSizeInput;
    [SerializeField] TextMeshProUGUI boldOption;
    [SerializeField] TextMeshProUGUI italicOption;
    [SerializeField] TextMeshProUGUI underlineOption;
    [SerializeField] TextMeshProUGUI highlightOption;
    [SerializeField] Image textColorPreview;
    [SerializeField] GameObject highlightColorPanel;
    [SerializeField] TextMeshProUGUI tabTitle;


    // Properties to access settings
    public string GlobalFontSize => globalFontSize; 
    public bool GlobalIsBold => globalIsBold;
    public bool GlobalIsItalic => globalIsItalic;
    public bool GlobalIsUnderline => globalIsUnderline;
    public bool GlobalIsHighlight => globalIsHighlight;
    public Color GlobalTextColor => globalTextColor;
    public Color GlobalHighlightColor => globalHighlightColor;


    /// <summary>
    /// These public fields hold the live values that the read-only properties above return;
    /// globalFontSize keeps its unit, e.g. "10px", and GetGlobalFontSize strips it before parsing.
    /// </summary>
    [Header("Global Text Settings")]
    public string globalFontSize = "10px";
    public bool globalIsBold = false;
    public bool globalIsItalic = false;
    public bool globalIsUnderline = false;
    public bool globalIsHighlight = false;
    public Color globalTextColor = Color.black;
    public Color globalHighlightColor = Color.yellow;

    /// <summary>
    /// Color of the active target before the picker opened, restored by RevertColor; it holds one
    /// value only, so opening the picker for the other target overwrites it.
    /// </summary>
    Color previousColor;
    /// <summary>
    /// At most one of these two flags is true: each click handler sets its own flag and clears the
    /// other, and RevertColor and ClosePanel clear them.
    /// </summary>
    bool isTextColorActive = false;
    bool isHighlightColorActive = false;
    /// <summary>
    /// OpenPanel refuses to open while this is false.
    /// </summary>
    bool isEditorReady = true; // Track if editors are ready

    void Start()
    {
        InitializeUI();
    }

    void OnDestroy()
    {
        // 確保任何殘留的協程被停止
        StopAllCoroutines();
    }

    /// <summary>
    /// Starts with the picker hidden and the outer panel visible, then fills every widget from the
    /// current field values.
    /// </summary>
    void InitializeUI()
    {
        // Ensure necessary child objects are set initially
        colorPicker.gameObject.SetActive(false);
        settingsPanel.SetActive(true);
        // Rich text: the second word is drawn in the blue tint.
        tabTitle.text = "Text <color=#0043FF>Preset";

        // Set initial UI state
        isEditorReady = true;
        UpdateUIFromSettings();
    }

    /// <summary>
    /// Content visibility decides the action; closing this way passes false, so the outer settings
    /// panel stays shown.
    /// </summary>
    public void ToggleSettingsPanel()
    {
        if (contentPanel.activeSelf)
        {
            // If panel is open, close it
            ClosePanel(false);
        }
        else
        {
            // If panel is closed, open it
            OpenPanel();
        }
    }

    /// <summary>
    /// Does nothing while the edit prompt is showing or isEditorReady is false; otherwise it shows
    /// the outer panel, hides the shape editor if one exists, shows the content and refreshes it
    /// from the stored settings.
    /// </summary>
    public void OpenPanel()
    {
        // Check for prerequisites before opening the panel
        if (app.tb.EditPrompt.activeSelf || !isEditorReady)
        {
            return;
        }

        StopAllCoroutines(); // Stop all coroutines when the panel is opened
        settingsPanel.SetActive(true); // Always activate settings panel first

        // Hiding the shape editor first keeps it and this panel from being shown together.
        if (app.ShapeEditor != null)
        {
            app.ShapeEditor.HideShapeEditor();
        }

        contentPanel.SetActive(true);
        UpdateUIFromSettings(); // Refresh UI to match current settings

    }

    /// <summary>
    /// With hidePanel false only the content area folds, and nothing happens if it is already
    /// closed; with true the outer settings panel is hidden as well, even when the content was
    /// already closed.
    /// </summary>
    public void ClosePanel(bool hidePanel)
    {
        // Check if the content panel is open or if the panel should be hidden
        if (!contentPanel.activeSelf && !hidePanel)
        {
            // No action needed if panel is already closed and not hiding the panel
            return;
        }

        // Hide or deactivate specific child GameObjects based on the parameter
        if (hidePanel)
        {
            settingsPanel.SetActive(false); // Hide the parent panel
        }

        // Always deactivate child panels
        colorPicker.gameObject.SetActive(false);
        // With the picker hidden and both flags cleared, Update stops writing picker colors into
        // the settings; the last picked color is kept, not reverted.
        isTextColorActive = false;
        isHighlightColorActive = false;

        // Close the content panel regardless
        contentPanel.SetActive(false);
        tabTitle.text = "Text <color=#0043FF>Preset";
    }

    /// <summary>
    /// Copies every stored value into its widget; style buttons go through SetOption so their
    /// colors and the highlight color panel match the flags.
    /// </summary>
    void UpdateUIFromSettings()
    {

        // Set initial text size
        textSizeInput.text = globalFontSize;

        // Set initial colors
        textColorPreview.color = globalTextColor;

        // Set initial style options
        SetOption(globalIsBold, boldOption.gameObject);
        SetOption(globalIsItalic, italicOption.gameObject);
        SetOption(globalIsUnderline, underlineOption.gameObject);
        SetOption(globalIsHighlight, highlightOption.gameObject);

        // Set initial highlight color
        highlightColorPanel.transform.GetChild(0).GetComponent<Image>().color = globalHighlightColor; // Assuming the first child is the preview
    }

    /// <summary>
    /// Normalizes the field to "&lt;number&gt;px" before parsing, so "  14 px" becomes "14px"; the
    /// display gets the suffix even when parsing fails, but the stored size changes only on
    /// success.
    /// </summary>
    public void SetTextSize()
    {
        string cleanText = textSizeInput.text.Replace("px", "").Trim();
        textSizeInput.text = cleanText + "px"; // Ensure "px" is appended back for display

        float fontSize;
        if (float.TryParse(cleanText, out fontSize))
        {
            globalFontSize = textSizeInput.text;
        }
        else
        {
            Debug.LogError("Failed to parse global font size.");
        }
    }

    /// <summary>
    /// Steps up by 2 and snaps to an even integer. The input is rounded first, so RoundToEven only
    /// sees whole numbers: from "11px", 11 + 2 = 13 is odd and becomes 14; from "12px" the result
    /// is also 14.
    /// </summary>
    public void IncreaseSize()
    {
        // If the field holds anything but a number plus "px", the last stored size is used instead.
        float currentSize;
        if (!float.TryParse(textSizeInput.text.Replace("px", "").Trim(), out currentSize))
            currentSize = GetGlobalFontSize();
        int newSize = RoundToEven(Mathf.Round(currentSize) + 2);
        textSizeInput.text = string.Format("{0}px", newSize);
        globalFontSize = textSizeInput.text;
    }

    /// <summary>
    /// Mirror of IncreaseSize, clamped at 0. From "11px", 9 is odd and rounds up to 10, so odd
    /// sizes drop by only 1; from "1px", -1 becomes 0 and from "0px" the clamp turns -2 into 0.
    /// </summary>
    public void DecreaseSize()
    {
        float currentSize;
        if (!float.TryParse(textSizeInput.text.Replace("px", "").Trim(), out currentSize))
            currentSize = GetGlobalFontSize();
        int newSize = Mathf.Max(RoundToEven(Mathf.Round(currentSize) - 2), 0);
        textSizeInput.text = string.Format("{0}px", newSize);
        globalFontSize = textSizeInput.text;
    }

    /// <summary>
    /// An odd result moves to the even neighbor on the side of the original value; with
    /// whole-number input roundedValue equals value, so odd numbers always move up by 1, e.g. 13 to
    /// 14 and -1 to 0 (C# % gives -1 there, which still counts as odd).
    /// </summary>
    private int RoundToEven(float value)
    {
        int roundedValue = Mathf.RoundToInt(value);
        if (roundedValue % 2 != 0)
        {
            roundedValue += (roundedValue > value) ? -1 : 1; // Adjust rounding direction based on closer even value
        }
        return roundedValue;
    }


    /// <summary>
    /// Starts a picker session for the text color, remembering the current color for RevertColor
    /// and placing the picker just left of the content panel.
    /// </summary>
    public void TextColorClick()
    {
        isHighlightColorActive = false; // Ensure any highlight picker state is reset
        isTextColorActive = true;
        previousColor = globalTextColor;
        Vector3 posOverride = GetPickerLeftOfContentPanelPosition(10f, 10f);

        colorPicker.OpenColorPicker(posOverride, globalTextColor, true);
    }

    /// <summary>
    /// Same flow for the highlight color; the preview swatch is refreshed from the stored color
    /// before the picker opens.
    /// </summary>
    public void HighlightColorClick()
    {
        isTextColorActive = false; // Ensure any text picker state is reset
        isHighlightColorActive = true;
        previousColor = globalHighlightColor;
        highlightColorPanel.transform.GetChild(0).GetComponent<Image>().color = globalHighlightColor;
        Vector3 posOverride = GetPickerLeftOfContentPanelPosition(10f, 10f);
        colorPicker.OpenColorPicker(posOverride, globalHighlightColor, true);
    }

    /// <summary>
    /// Restores the color saved when the active session started and ends that session; with neither
    /// flag set it does nothing.
    /// </summary>
    public void RevertColor()
    {
        if (isTextColorActive)
        {
            isTextColorActive = false;
            globalTextColor = previousColor;
            textColorPreview.color = previousColor;
        }
        else if (isHighlightColorActive)
        {
            isHighlightColorActive = false;
            globalHighlightColor = previousColor;
            highlightColorPanel.transform.GetChild(0).GetComponent<Image>().color = previousColor;
        }
    }

    /// <summary>
    /// Live preview: while a target is active and the picker is visible, the picker's selection is
    /// written into the setting and its swatch every frame, so the setting follows the picker
    /// without any confirm step.
    /// </summary>
    void Update()
    {
        if (isTextColorActive && colorPicker.gameObject.activeSelf)
        {
            globalTextColor = colorPicker.selectedCol;
            textColorPreview.color = globalTextColor;
        }
        if (isHighlightColorActive && colorPicker.gameObject.activeSelf)
        {
            globalHighlightColor = colorPicker.selectedCol;
            highlightColorPanel.transform.GetChild(0).GetComponent<Image>().color = globalHighlightColor;
        }

    }

    #region Setting the Texts
    /// <summary>
    /// Each style handler flips its flag and restyles only its own button.
    /// </summary>
    public void BoldClick()
    {
        globalIsBold = !globalIsBold;
        SetOption(globalIsBold, boldOption.gameObject);
    }

    // Text italic
    public void ItalicClick()
    {
        globalIsItalic = !globalIsItalic;
        SetOption(globalIsItalic, italicOption.gameObject);
    }

    // Text underline
    public void UnderlineClick()
    {
        globalIsUnderline = !globalIsUnderline;
        SetOption(globalIsUnderline, underlineOption.gameObject);
    }

    // Highlighting
    public void HighlightClick()
    {
        globalIsHighlight = !globalIsHighlight;
        // The swatch is set before SetOption may reveal the highlight color panel, so the panel
        // appears showing the stored color.
        highlightColorPanel.transform.GetChild(0).GetComponent<Image>().color = globalHighlightColor;
        SetOption(globalIsHighlight, highlightOption.gameObject);
    }

    /// <summary>
    /// Styles the Button on the option's parent: selected options get a dark gray fill with a white
    /// label, unselected ones a transparent fill, a light hover tint and a black label. For the
    /// highlight option it also shows or hides the highlight color panel. A missing option or
    /// Button logs an error and leaves the style unchanged.
    /// </summary>
    void SetOption(bool isSelected, GameObject option)
    {
        if (option == null)
        {
            Debug.LogError("Option GameObject is null");
            return;
        }

        Button button = option.transform.parent.GetComponent<Button>();
        if (button == null)
        {
            Debug.LogError("Button component not found in parent of option GameObject");
            return;
        }

        // ColorBlock is a struct, so this is a copy; the edits take effect only when it is
        // assigned back at the end.
        ColorBlock colors = button.colors;
        TextMeshProUGUI optionTxt = option.GetComponentInChildren<TextMeshProUGUI>();

        if (isSelected)
        {
            // Text is selected
            Color specificColor = new Color(0.2f, 0.2f, 0.2f, 1f);
            colors.normalColor = specificColor;
            colors.selectedColor = specificColor;
            // The hover color is the same gray at half opacity.
            specificColor.a = 0.5f;
            colors.highlightedColor = specificColor;

            if (optionTxt != null)
            {
                optionTxt.color = Color.white;
            }

            if (option == highlightOption.gameObject && highlightColorPanel != null)
            {
                highlightColorPanel.SetActive(true);
            }
        }
        else
        {
            Color colorAlpha = new Color(1, 1, 1, 0);
            Color color = new Color(1, 1, 1, 0.8f);

            // Text is not selected
            colors.normalColor = colorAlpha;
            colors.selectedColor = colorAlpha;
            colors.highlightedColor = color;

            if (optionTxt != null)
            {
                optionTxt.color = Color.black;
            }

            if (option == highlightOption.gameObject && highlightColorPanel != null)
            {
                highlightColorPanel.SetActive(false);
            }

        }

        button.colors = colors;
    }

    //Accessors to retreive Global Text Data
    public float GetGlobalFontSize()
    {
        // Falls back to 16 when the value is blank or does not parse.
        if (string.IsNullOrWhiteSpace(globalFontSize))
        {
            Debug.LogWarning("globalFontSize is empty");
            return 16f;
        }

        // Lower-casing before the Replace strips "PX" or "Px" too, and the invariant culture means
        // "12.5PX" gives 12.5 whatever the system locale.
        var sizeStr = globalFontSize.Trim().ToLower().Replace("px", "").Trim();

        float sizeVal;
        if (float.TryParse(
                sizeStr,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out sizeVal))
        {
            return sizeVal;
        }

        Debug.LogWarning("Failed to parse font size from '" + globalFontSize + "', returning default");
        return 16f;
    }

    #endregion

    /// <summary>
    /// Places the picker so its right edge sits gap units left of the content panel's left edge and
    /// its top sits topOffset below the panel's top, in the local space of the picker's parent; the
    /// pivot terms turn those edges into a pivot position. Example: a picker 200 wide with pivot x
    /// 0.5 gets x = corner x - 10 - 100.
    /// </summary>
    Vector3 GetPickerLeftOfContentPanelPosition(float gap = 10f, float topOffset = 10f)
    {
        var picker = colorPicker.GetComponent<RectTransform>();
        var anchor = contentPanel.GetComponent<RectTransform>();
        var parent = picker.parent as RectTransform;
        // If any of the three rects is missing, the picker keeps its current position.
        if (picker == null || anchor == null || parent == null)
            return colorPicker.transform.localPosition;

        var corners = new Vector3[4];
        anchor.GetWorldCorners(corners); // world-space corners of the anchor
        Vector3 topLeftWorld = corners[1]; // TL  (0:BL, 1:TL, 2:TR, 3:BR)

        Vector2 sp = RectTransformUtility.WorldToScreenPoint(null, topLeftWorld); // overlay => null camera
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, sp, null, out var lp);

        float x = lp.x - gap - picker.rect.width * (1f - picker.pivot.x);
        float y = lp.y - topOffset - picker.rect.height * (1f - picker.pivot.y);

        // The picker keeps its own depth.
        return new Vector3(x, y, colorPicker.transform.localPosition.z);
    }
}
