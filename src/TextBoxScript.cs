/*
 * Makes a TMP input field act as a text box on a canvas that can be selected, edited, dragged and
 * deleted. Start caches the RectTransform and the UIServiceHub. It also subscribes Deselect to
 * pen-canvas left clicks and hooks every text change to UpdateSize and SendToEditor. A click
 * selects and focuses the field, a hold-drag moves the box with the world cursor until the mouse
 * is released, and Update handles Delete and the keys that resize the box. Text changes, moves,
 * style edits and deletion go to ActionManager as JSON, using snapshots from saveTextBoxData. The
 * isDeleting flag stops resizing and editor updates once deletion starts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most methods reach other tools through the cached app, so they throw if called before Start has
/// found a UIServiceHub.
/// </summary>
public class TextBoxScript : MonoBehaviour
{
    /// <summary>
    /// The code field is the identifier placed in text-change payloads. Start fills it with the
    /// prefix "TextBox-" and 15 random characters only when it is empty.
    /// </summary>
    [Header("")]
    public string code;
    [Header("")]
    public TMP_InputField TextBoxField;

    [Header("Transfrom Script")]
    public TransformBoxHandler transfromScript;
    [Header("")]
    public bool Selected;
    /// <summary>
    /// isEditing is set on click or drag and cleared only when this object releases
    /// panScript.InteractingObj.
    /// </summary>
    public bool isEditing; 
    public bool isHovering; 
    [Header("")]
    public GameObject border;

    /// <summary>
    /// DragPoint holds the world-cursor local position taken when a drag starts.
    /// </summary>
    Vector3 DragPoint;
    bool isdragging = false;
    RectTransform rectTransform;
    /// <summary>
    /// The pivot is restored from OriginalPivot when a drag finishes.
    /// </summary>
    Vector3 OriginalPivot;
    UIServiceHub app;
    /// <summary>
    /// PreviousPosition is compared with the position at drop to decide whether a Move action is
    /// recorded.
    /// </summary>
    Vector3 PreviousPosition;

    /// <summary>
    /// prevStateData is the JSON baseline that RecordEditAction compares against. It is set when a
    /// drag starts and after each recorded edit.
    /// </summary>
    [SerializeField] public string prevStateData;
    /// <summary>
    /// previousText is the text at the last committed edit. It feeds the Text Change payload, and
    /// DeleteTextBox restores it before taking a snapshot.
    /// </summary>
    [SerializeField] public string previousText;
    bool isDeleting;

    public void Start()
    {
        isDeleting = false;
        //initial settings
        rectTransform = GetComponent<RectTransform>();
        OriginalPivot = rectTransform.pivot;
        app = FindFirstObjectByType<UIServiceHub>();
        
        // This runs before the value-change listeners are added, so app must already be resolved
        // here. OnDestroy removes the handler again.
        app.penCanvas.OnPenCanvasLeftClickEvent += Deselect;

        if (TextBoxField.text != string.Empty)
            UpdateSize();

        // Only an empty code is replaced, so a box that already has a code keeps it.
        if (code == string.Empty)
            code = GenerateRandomCode("TextBox", 15);

        //Auto resize when text changes
        TextBoxField.onValueChanged.AddListener((_) => UpdateSize());

        //Send to TextEdit when value changes
        TextBoxField.onValueChanged.AddListener((_) => SendToEditor());

        // This gives OnTextEndEdit its baseline for detecting a change.
        previousText = TextBoxField.text;
    }

    // ********************* ================================ TEXTBOX CLICK =========================== ************************
    public void SendToEditor()
    {
        // Setting the text during deletion raises onValueChanged, and this return keeps the
        // closing editor from receiving the field.
        if (isDeleting) return;

        // The field is forwarded only when the editor exists and the text is non-empty, along with
        // an empty list of extra RectTransforms.
        if (app.textEditor != null)  
            if(!string.IsNullOrEmpty(TextBoxField.text)) 
                app.textEditor.SendInputField(TextBoxField, TextBoxField.gameObject.GetComponent<RectTransform>(), new List<RectTransform>());
    }

    /// <summary>
    /// With empty text the font size comes from the placeholder, rounded to a whole number. If the
    /// placeholder is not a TextMeshProUGUI, the size becomes 0.
    /// </summary>
    public void SetTextFontsize()
    {
        if (TextBoxField.text != string.Empty)
            AdjustFontSizeToFit();
        else
        {
            var placeholder = TextBoxField.placeholder as TextMeshProUGUI;
            TextBoxField.textComponent.fontSize = Mathf.RoundToInt(placeholder?.fontSize ?? 0);
        }
    }

    /// <summary>
    /// TMP auto-sizing is switched on just long enough for ForceMeshUpdate to compute a best fit
    /// between 4 and 150. That result is then locked in as a rounded fixed size. For example, a
    /// start of 36 fitted to 52.3 ends as 52.
    /// </summary>
    void AdjustFontSizeToFit()
    {
        TextMeshProUGUI textMesh = TextBoxField.textComponent as TextMeshProUGUI;

        float minSize = 4f; // Minimum font size
        float maxSize = 150f; // --- MAX FONT SIZE
        // originalSize keeps the size from before auto-sizing. It is the fallback when the fitted
        // size falls outside 4 to 150.
        float fittedSize = textMesh.fontSize; // Starting point
        float originalSize = fittedSize;

        // Enable auto-sizing temporarily
        textMesh.enableAutoSizing = true;
        textMesh.fontSizeMin = minSize;
        textMesh.fontSizeMax = maxSize;

        // Force update to let TMP calculate best fit size
        textMesh.ForceMeshUpdate();

        fittedSize = textMesh.fontSize; // Get the adjusted font size

        // Disable auto-sizing to lock in the size
        textMesh.enableAutoSizing = false;
        textMesh.fontSize = Mathf.RoundToInt(fittedSize);

        // Ensure it's at least min size & not exceed max size
        if (textMesh.fontSize < minSize || textMesh.fontSize > maxSize)
            textMesh.fontSize = Mathf.RoundToInt(originalSize);
    }

    /// <summary>
    /// The RectTransform is sized to the text's preferred size plus margins scaled by font size. At
    /// font size 40 the margins are left 6, right 2.4, top 2 and bottom 2, so the width is the
    /// preferred width + 8.4 and the height is the preferred height + 4.
    /// </summary>
    public void UpdateSize()
    {
        if (isDeleting) return;

        if (TextBoxField == null || TextBoxField.textComponent == null)
            return;

        TMP_Text textMesh = TextBoxField.textComponent;
        TMP_Text placeholderMesh = TextBoxField.placeholder as TMP_Text;
        string textContent = TextBoxField.text;
        string textContentWithFix = textContent;

        float fontSize = textMesh.fontSize;
        float rightMargin = fontSize * 0.06f; // ( 1 / 16 ) enough space for the text cursor /|
        float leftMargin = fontSize * 0.15f; // ( 1 / 6 ) space for the rounded edges}===
        float topMargin = fontSize * 0.05f;
        float botMargin = fontSize * 0.05f;

        // Forcing a canvas update first makes GetPreferredValues measure against the current
        // layout.
        Canvas.ForceUpdateCanvases();
        float textWidth, textHeight;

        // Empty text is measured as the literal "Text Box" using the text component's own font
        // size. This keeps an empty box about as wide as its placeholder.
        if (string.IsNullOrEmpty(textContent))
        {
            //Placehodler size
            string placeholderText = "Text Box";
            Vector2 placeholderSize = textMesh.GetPreferredValues(placeholderText);
            textWidth = placeholderSize.x;
            textHeight = placeholderSize.y;
        }
        else
        {
           
            // whitespace fix
            if (char.IsWhiteSpace(textContent[textContent.Length - 1]))
                textContentWithFix += "I";

            // When the text ends in whitespace, an "I" is appended for measuring only. This makes
            // the trailing space count in the width: "Hi " is measured as "Hi I".
            Vector2 textSize = textMesh.GetPreferredValues(textContentWithFix);
            textWidth = textSize.x;
            textHeight = textSize.y;
        }

        // Add margin to the RectTransform
        float newWidth = textWidth + leftMargin + rightMargin;
        float newHeight = textHeight + topMargin + botMargin;
        // The size is applied to this object's RectTransform, which wraps the input field.
        GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, newHeight);

        // Apply margin to the text inside
        textMesh.margin = new Vector4(leftMargin, topMargin, rightMargin, botMargin
            );

        
        // The text rect and every viewport child are stretched to zero offsets, so the margins
        // alone inset the text from the box edges.
        RectTransform textRect = textMesh.GetComponent<RectTransform>();
        textRect.offsetMin = Vector2.zero; // Bottom-left
        textRect.offsetMax = Vector2.zero; // Top-right

        // Also adjust RectTransform of text viewport for full stretch
        foreach (RectTransform child in TextBoxField.textViewport.transform)
        {
            RectTransform childRect = child.GetComponent<RectTransform>();
            if (childRect != null)
            {
                childRect.offsetMin = Vector2.zero; // Bottom-left
                childRect.offsetMax = Vector2.zero; // Top-right
            }
        }
    }
    /// <summary>
    /// Each side of the placeholder gets a horizontal margin of one sixth of its font size, for
    /// example 6 at size 36. This method is not called from Start or UpdateSize.
    /// </summary>
    public void PlaceHolderMargins() // Margin for the placeholder = Seems like text input cannot shrink to bigger width text?
    {
        TMP_Text placeholderMesh = TextBoxField.placeholder.GetComponent<TextMeshProUGUI>();

        float fontSize = placeholderMesh.fontSize;
        float horizontalMargins = fontSize / 6f; // ( 1 / 6 ) space for the rounded edges {===}

        placeholderMesh.margin = new Vector4(horizontalMargins, 0, horizontalMargins, 0
            );
    }

    // ********************* ================================ TEXTBOX CLICK =========================== ************************
    public void TextBoxClick() // All Child should ref the logic from the main container
    {
        // Clicks are ignored while drawing, while dragging, or while the edit prompt is open.
        if (app.shapeTool.DrawMode || isdragging || app.tb.EditPrompt.gameObject.activeSelf) return;

        // A click on a box that is already selected places the caret under the mouse. A first
        // click selects all of the text instead.
        var wasSelected = Selected;

        app.panScript.InteractingObj = gameObject; // Tells the panscript , ( Do not allow to pan while object is interacted )
        isEditing = true;
        app.objectSelectManager.SetTarget(gameObject);
        Selected = true;
        border.SetActive(true);
        transfromScript.gameObject.SetActive(true);
        transfromScript.rotatePromptHandle.gameObject.SetActive(true);
        SendToEditor();

        // The caret is placed only when there is text and a text component. Otherwise
        // onFocusSelectAll makes activation select everything.
        if (wasSelected && TextBoxField.textComponent != null && TextBoxField.text.Length > 0)
        {
            TextBoxField.onFocusSelectAll = false; //ActivateInputField() will by default select all text

            // We need to place the cursor at the mousist being clicked
            PlaceCaretAtMousePosition();
        }
        else
            TextBoxField.onFocusSelectAll = true;

        TextBoxField.ActivateInputField();

        //Deselect all other text box if there are any
        foreach (Transform t in transform.parent)
        {
            // Every sibling under the parent is treated as a text box. A sibling without
            // TextBoxScript would make this call throw.
            if (t.gameObject != this.gameObject)
                t.GetComponent<TextBoxScript>().Deselect();
        }

        //Show Helptext
        app.menuManager.DeselectObjectsExcept(gameObject);

        if (app.helpText != null && !app.shapeTool.DrawMode)
            app.helpText.AddHelpText
            (
              new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "Delete"),
              new KeyValuePair<Sprite, string>(app.helpText.Duplicate, "Duplicate")
              );
    }

    /// <summary>
    /// The early returns make repeated calls harmless, such as pen-canvas clicks while another box
    /// is selected. Returning during a drag means a drop must clear isdragging before it calls this
    /// method.
    /// </summary>
    public void Deselect()
    {
        if (isdragging) return;
        if (!Selected) return;

        if (app.panScript != null && app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
            isEditing = false;
        }

        // The box is resized on deselect so it matches any text typed while it was focused.
        UpdateSize();
        border.SetActive(false);
        transfromScript.gameObject.SetActive(false);
        TextBoxField.DeactivateInputField();
        Selected = false;

        // Only reset global target if this is the currently selected object
        if (app.objectSelectManager != null && app.objectSelectManager.Selected == gameObject)
        {
            app.objectSelectManager.Selected = null;
        }

        // The help texts are cleared whenever the box is deselected.
        app.helpText.ClearHelpTexts();
    }

    // ********************* ================================ TEXTBOX DRAGGING =========================== ************************
    public void TextBoxDrag()
    {
        // A drag begins only outside draw mode and while the edit prompt is hidden. A second call
        // during a drag does nothing.
        if (app.shapeTool.DrawMode || app.tb.EditPrompt.gameObject.activeSelf)
            return;

        if (isdragging) return;

        if (app.panScript != null)
        {
            app.panScript.InteractingObj = gameObject;
            isEditing = true;
        }

        // The position and the full JSON snapshot are taken before moving. FinishTextBoxDrag and
        // RecordEditAction then compare against them.
        PreviousPosition = transform.localPosition;
        prevStateData = saveTextBoxData();

        // Cursor & It's hide to avoid users seeing original transfromBox sizing change
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100, true, true, CursorManager.FollowMode.Snapped);
        if (transfromScript != null)
            transfromScript.gameObject.SetActive(false);

        // Any open menu is closed and the text editor shuts when the drag starts, so neither stays
        // on screen during the move.
        app.interfaceManager.ExitMenu(false);
        isdragging = true;
        DragPoint = app.cursor.worldCursor.transform.localPosition; 
        app.helpText.ClearHelpTexts();

        if (TextBoxField.isFocused)
            TextBoxField.DeactivateInputField();

        // Menu Reopen logic
        app.textEditor.CloseEditor();
    }

    /// <summary>
    /// The drop is ignored while the left button is still held. Update also finishes the drag on
    /// button release, and the isdragging check in FinishTextBoxDrag makes a second call do
    /// nothing.
    /// </summary>
    public void TextBoxDrop()
    {
        if (!isdragging) return;
        if (Input.GetMouseButton(0)) return;

        FinishTextBoxDrag();
    }

    /// <summary>
    /// isdragging must be cleared before Deselect is called at the end, because Deselect returns at
    /// once while a drag is in progress.
    /// </summary>
    private void FinishTextBoxDrag()
    {
        if (!isdragging) return;
        isdragging = false;

        if (app.panScript != null && app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
            isEditing = false;
        }
        rectTransform.pivot = OriginalPivot;
        app.cursor.Default();
        // Nothing is recorded if the box ends where it started. Otherwise RecordEditAction
        // compares the new JSON with the snapshot taken at drag start.
        if (transform.localPosition != PreviousPosition)
            RecordEditAction("[TextBox] Move");
        Deselect();
    }

    /// <summary>
    /// Hovering shows the border and a help hint, except in draw mode or while the edit prompt is
    /// open.
    /// </summary>
    public void Hover()
    {
        if (app.shapeTool.DrawMode || app.tb.EditPrompt.gameObject.activeSelf) return;

        isHovering = true;

        if (!border.activeSelf)
            border.SetActive(true);

        if (app.helpText != null && !app.shapeTool.DrawMode)
            app.helpText.AddHelpText
                ( new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select / [Hold] Move"));
    }

    /// <summary>
    /// The hover state is kept while dragging or rotating. When the pointer leaves, the help texts
    /// go back to the pen canvas if it is hovered and are cleared otherwise.
    /// </summary>
    public void HoverExit()
    {
        if (isdragging) return;
        if (transfromScript != null && transfromScript.rotating) return;
        isHovering = false;

        if (!Selected)
            border.SetActive(false);

        if (app.helpText != null && !app.shapeTool.DrawMode && !Selected)
        {
            if (!app.penCanvas.ishovering)
                app.helpText.ClearHelpTexts();
            else
                app.penCanvas.SetHelpTexts();
        }
    }

    /// <summary>
    /// A Reference action holding code, the old text and the new text is added only when the text
    /// differs from previousText. previousText is updated in every case, even when there is no
    /// ActionManager.
    /// </summary>
    public void OnTextEndEdit()
    {
        UpdateSize();
        SendToEditor();

        if (TextBoxField.text != previousText)
            if (ActionManager.Instance != null)
            {
                var payload = new ActionManager.TextPayload
                {
                    objectCode = this.code,
                    prevText = this.previousText,
                    newText = TextBoxField.text
                };
                ActionManager.Instance.AddAction("[TextBox] Text Change",
                     ActionManager.ActionType.Reference ,JsonUtility.ToJson(payload), "TextBox");
            }

        previousText = TextBoxField.text;
    }


    private void PlaceCaretAtMousePosition()
    {
        if (TextBoxField == null || TextBoxField.textComponent == null) return;

        TMP_Text textComponent = TextBoxField.textComponent;

        // Force update the text mesh to get accurate character positions
        textComponent.ForceMeshUpdate();

        // Screen Space Overlay canvases take a null camera for this lookup, and other render modes
        // use the canvas world camera.
        Camera cam = textComponent.canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : textComponent.canvas.worldCamera;
        int characterIndex = TMP_TextUtilities.GetCursorIndexFromPosition(textComponent, Input.mousePosition, cam);

        // The index is clamped to 0 through the text length, which keeps the caret inside the
        // text.
        characterIndex = Mathf.Clamp(characterIndex, 0, TextBoxField.text.Length);

        // Set caret, selection anchor, and selection focus
        TextBoxField.caretPosition = characterIndex;
        // Setting the anchor and focus to the caret index collapses any selection, leaving a bare
        // caret.
        TextBoxField.selectionAnchorPosition = characterIndex;
        TextBoxField.selectionFocusPosition = characterIndex;
    }

    // ********************* ================================ INPUT LOGIC =================================== ************************
    public void Update()
    {
        // A click selects the box with its whole text selected, and then Delete removes the box.
        // Once a caret is placed in the text, Delete removes the next character instead.
        if (Input.GetKeyDown(KeyCode.Delete) && Selected && (!TextBoxField.isFocused
            || Mathf.Abs(TextBoxField.selectionAnchorPosition - TextBoxField.selectionFocusPosition) == TextBoxField.text.Length))
            DeleteTextBox();

        // Update Textbox
        if(TextBoxField.isFocused)
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.KeypadEnter))
            UpdateSize();

        // While dragging, the box follows the world cursor every frame, and releasing the button
        // here ends the drag even without a drop event.
        if (isdragging)
        {
            transform.position = app.cursor.worldCursor.transform.position;
            if (Input.GetMouseButtonUp(0))
                FinishTextBoxDrag();
        }
    }

    /// <summary>
    /// Deselect runs first so the pan script and the select manager no longer point at this object.
    /// The pen-canvas handler is then removed.
    /// </summary>
    private void OnDestroy()
    {  
        Deselect();
        UnsubscribeFromPenCanvasEvent();
    }

    void UnsubscribeFromPenCanvasEvent()
    {
        if (app.penCanvas != null)
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
    }

  

    /// <summary>
    /// HasBold, HasItalic and HasUnderline each test a single flag of the text component's
    /// fontStyle.
    /// </summary>
    public bool HasBold()
    {
        return TextBoxField.textComponent.fontStyle.HasFlag(FontStyles.Bold);
    }
    public bool HasItalic()
    {
        return TextBoxField.textComponent.fontStyle.HasFlag(FontStyles.Italic);
    }

    public bool HasUnderline()
    {
        return TextBoxField.textComponent.fontStyle.HasFlag(FontStyles.Underline);
    }

    /// <summary>
    /// The box counts as highlighted only when the field has an Image with non-zero alpha. With no
    /// Image, the answer is false.
    /// </summary>
    public bool HasHighlight()
    {
        bool is_highlighted = false;

        var image = TextBoxField.gameObject.GetComponent<Image>();
        if (image != null)
        {
            if (image.color.a == 0)
            {
                is_highlighted = false;
            }
            else
            {
                is_highlighted = true;
            }
        } 

        return is_highlighted;
    }

    /// <summary>
    /// Only RGB is written, so alpha is lost: an opaque or transparent yellow both give "#FFFF00".
    /// The field must have an Image for this to work.
    /// </summary>
    public string GetHighlightColasHex()
    {
        string hexColor = ColorUtility.ToHtmlStringRGB(TextBoxField.gameObject.GetComponent<Image>().color);
        return "#" + hexColor;
    }
    /// <summary>
    /// On a parse failure the current color stays as it was and an error is logged.
    /// </summary>
    public void SetHighlightColFromHex(string hexColor)
    {
        if (ColorUtility.TryParseHtmlString(hexColor, out Color color))
        {
            TextBoxField.gameObject.GetComponent<Image>().color = color;
        }
        else
        {
            Debug.LogError("Failed to parse hex color: " + hexColor); // Handle invalid input
        }
    }

    public string GetHexColor()
    {
         string hexColor = ColorUtility.ToHtmlStringRGB(TextBoxField.textComponent.color);
         return "#" + hexColor;
    }

    public float GetTextAlpha()
    {
        return TextBoxField.textComponent.color.a;
    }

    public float GetFontSize()
    {
        return TextBoxField.textComponent.fontSize;
    }

    /// <summary>
    /// isDeleting is set before the text is reset, so the onValueChanged listeners return early.
    /// The text reverts to the last committed value, so the Delete snapshot holds that text, and
    /// the destroy then runs OnDestroy.
    /// </summary>
    public void DeleteTextBox()
    {
        isDeleting = true;
        TextBoxField.text = previousText;

        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[TextBox] TextBox Deleted" ,ActionManager.ActionType.Delete, saveTextBoxData(), "TextBox");

        app.textEditor.CloseEditor();
        Destroy(gameObject);
    }

    //// ============ ACTION / UNDO+REDO SYSTEM ============

    public string saveTextBoxData()
    {

        // Ensure 'app' and 'SaveManager' is resolved (Used whhen older projects are used)
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        // null is returned when the hub, its saveManager or SaveBuildManager.Instance is missing.
        if (app == null || app.saveManager == null)
        {
            return null;
        }


        if (SaveBuildManagerNamespace.SaveBuildManager.Instance == null)
        {
            return null;
        }

        return SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveTextBoxToJson(this);
    }


    /// <summary>
    /// This records an Edit action holding the old and new JSON snapshots when they differ,
    /// labelled "[TextBox] Style Change" unless customLabel is given. With an empty baseline it
    /// only stores the snapshot and records nothing. prevStateData moves to the new snapshot even
    /// when there is no ActionManager.
    /// </summary>
    public void RecordEditAction(string customLabel = null)
    {
        if (this != null) // Will Be Null When ActionManager.Undo() or Redo() destroys the Object
        {
            if (app.saveManager != null)
            {
                string newData = saveTextBoxData();

                if (string.IsNullOrEmpty(prevStateData))
                {
                    Debug.Log($"[TextBox] Skipped recording action! 'prevStateData' is empty!");
                    prevStateData = newData;
                    return;
                }

                if (newData != prevStateData)
                {
                    if (ActionManager.Instance != null)
                    {
                        var payload = new ActionManager.EditPayload
                        {
                            oldData = prevStateData,
                            newData = newData
                        };

                        string defaultMessage = "[TextBox] Style Change";
                        if (!string.IsNullOrEmpty(customLabel))
                        {
                            defaultMessage = customLabel;
                        }
                        ActionManager.Instance.AddAction(defaultMessage, ActionManager.ActionType.Edit,
                            JsonUtility.ToJson(payload), "TextBox");
                    }    
                        prevStateData = newData;
                    return;
                }

                Debug.Log($"[ActionManager] No data change detected! \n prevData: {prevStateData}\n\n NewData: {newData}");
            }
        }

    }

    /// <summary>
    /// The result is the prefix, a dash, and length characters drawn from 62 letters and digits,
    /// for example "TextBox-" followed by 15 characters.
    /// </summary>
    public string GenerateRandomCode(string prefix, int length = 15)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        System.Text.StringBuilder sb = new System.Text.StringBuilder(length);
        System.Random random = new System.Random();

        for (int i = 0; i < length; i++)
        {
            sb.Append(chars[random.Next(chars.Length)]);
        }

        return $"{prefix}-{sb.ToString()}";
    }

    /// <summary>
    /// The style is rebuilt from Normal, so bold, italic and underline all follow the settings
    /// exactly. Turning off the highlight keeps the RGB and sets alpha to 0, which HasHighlight
    /// reads as no highlight. UpdateSize runs last because the size and style changes alter the
    /// measured text.
    /// </summary>
    public void ApplyGlobalTextDefaults(GlobalTextSettings settings, bool applyFontSize = true)
    {
        if (settings == null) return;

        TMP_InputField field = this.TextBoxField;
        if (field == null) return;

        // 1. Font Size
        if (applyFontSize)
        {
            field.textComponent.fontSize = settings.GetGlobalFontSize();
        }

        // 2. Styles
        FontStyles style = FontStyles.Normal;
        if (settings.GlobalIsBold) style |= FontStyles.Bold;
        if (settings.GlobalIsItalic) style |= FontStyles.Italic;
        if (settings.GlobalIsUnderline) style |= FontStyles.Underline;
        field.textComponent.fontStyle = style;

        // 3. Text Color
        field.textComponent.color = settings.GlobalTextColor;

        // 4. Highlight Color
        Image img = field.GetComponent<Image>();
        if (img != null)
        {
            if (settings.GlobalIsHighlight)
                img.color = settings.GlobalHighlightColor;
            else
                img.color = new Color(img.color.r, img.color.g, img.color.b, 0f); // Transparent if disabled
        }

        // 5. Update Size (Crucial!)
        UpdateSize();
    }
}
