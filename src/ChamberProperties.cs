using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A chamber (or the Point of a channel) on the drainage plan: its identity, the runs it sits on,
/// its style, size and colour, and the label (Ref and IL) beside it.
/// </summary>
public class ChamberProperties : MonoBehaviour
{
    [Header("Identity")]
    public string code;
    public string linecode;
    public string blindlinecode;
    public string blindTargetCoreLineCode;

    [Header("Style")]
    public DrainPlan.DrainStyle drainStyle = DrainPlan.DrainStyle.None;
    public DrainPlan.SewerType sewerType;
    public DrainPlan.ScaleMode scaleMode;
    public Vector2 chamberSize;
    public Color chamberColor = Color.black;
    public Color ChamberSelectedColor;

    [Header("State")]
    public bool ChamberBlind;
    public bool Branchpoint;
    public bool isBend;
    public bool isCombineNode;
    public bool isSelected;
    public bool isdragging;
    public bool suppressRunAwareEdit;

    [Header("Blind")]
    public int blindTargetLane = -1;
    public Vector3 blindLogicalPosition;

    [Header("Lines")]
    public lineController line;
    public List<lineController> LineControllers = new List<lineController>();

    [Header("Reference Label")]
    public PropertiesScript textProperties;
    public TMP_InputField ReferenceInputField;
    public TMP_InputField ILInputField;
    public GameObject ReferenceText;
    public GameObject Borders;
    public GameObject TextSelected;

    [Header("Visuals")]
    public Button chamberButton;
    public Image ChamberImage;
    public Graphic VisualGraphic;
    public ShapeOutline shapeRenderer;
    public EventTrigger eventTrigger;
    public Image node;
    public GameObject selectedBox;
    public GameObject AttachPointA;
    public GameObject AttachPointB;

    [HideInInspector]
    public ActionManager.RunAwareEditPayload prevRunAwareEdit;

    // ── Chamber behaviour ─────────────────────────────────────────────────

    /// <summary>World units per millimetre: the drawing has 14.4 units to the metre.</summary>
    private const float UnitsPerMM = 14.4f / 1000f;

    /// <summary>
    /// Applies a style: the symbol (the style's sprite), colour, scale mode, node position and,
    /// unless the current size is kept, the style's size. A missing config (a style the library
    /// does not hold, such as None) gives a plain black connection point. The sewer type is left
    /// as it is.
    /// </summary>
    public void SetChamberStyle(DrainPlan.DrainConfig config, bool keepCurrentSize)
    {
        if (config == null)
        {
            config = new DrainPlan.DrainConfig
            {
                drainStyle = DrainPlan.DrainStyle.None,
                styleColor = Color.black,
                styleSizeMM = new Vector2(200f, 200f),
                scaleMode = DrainPlan.ScaleMode.Fixed
            };
        }

        drainStyle = config.drainStyle;
        scaleMode = config.scaleMode;

        Color colour = config.styleColor;
        if (colour.a <= 0f) colour = Color.black;
        chamberColor = colour;

        if (ChamberImage != null) ChamberImage.color = colour;
        if (VisualGraphic != null && VisualGraphic != ChamberImage) VisualGraphic.color = colour;
        if (shapeRenderer != null) shapeRenderer.OutlineColor = colour;
        if (chamberButton != null)
        {
            ColorBlock colours = chamberButton.colors;
            colours.normalColor = colour;
            chamberButton.colors = colours;
        }

        // A plain point is an invisible connection; every other style shows its symbol.
        bool plainPoint = drainStyle == DrainPlan.DrainStyle.None;
        if (ChamberImage != null)
        {
            ChamberImage.enabled = !plainPoint;
            ChamberImage.raycastTarget = !plainPoint;
        }
        if (eventTrigger != null && plainPoint) eventTrigger.enabled = false;
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (ChamberImage != null && app != null && app.chamberStyleManager != null)
            ChamberImage.sprite = app.chamberStyleManager.GetSpriteForStyle(drainStyle);

        if (!keepCurrentSize || chamberSize == Vector2.zero)
        {
            Vector2 size = config.styleSizeMM != Vector2.zero ? config.styleSizeMM : new Vector2(200f, 200f);
            ApplyChamberSize(size);
        }

        if (node != null)
            node.transform.localPosition = config.useCustomNodePosition ? (Vector3)config.nodeLocalPosition : Vector3.zero;

        if (config.routingMode == DrainPlan.ChamberRoutingMode.LinearPorts)
        {
            float half = chamberSize.x * UnitsPerMM * 0.5f;
            if (AttachPointA != null) AttachPointA.transform.localPosition = new Vector3(-half, 0f, 0f);
            if (AttachPointB != null) AttachPointB.transform.localPosition = new Vector3(half, 0f, 0f);
        }

        RepositionReferenceText();
    }

    /// <summary>Stores the size in millimetres and sizes the symbol to match (14.4 units a metre).</summary>
    public void ApplyChamberSize(Vector2 sizeMM)
    {
        chamberSize = sizeMM;

        RectTransform rect = GetComponent<RectTransform>();
        if (rect != null) rect.sizeDelta = sizeMM * UnitsPerMM;

        if (selectedBox != null)
        {
            RectTransform box = selectedBox.GetComponent<RectTransform>();
            if (box != null) box.sizeDelta = sizeMM * UnitsPerMM;
        }

        if (shapeRenderer != null) shapeRenderer.rectTransform.sizeDelta = sizeMM * UnitsPerMM;

        RepositionReferenceText();

        foreach (lineController lc in LineControllers)
        {
            if (lc != null) lc.RebuildOverlays();
        }
    }

    /// <summary>Shows or hides the selection box around the symbol, in the selected colour.</summary>
    public void SetDrainHighlight(bool highlight)
    {
        if (selectedBox == null) return;

        selectedBox.SetActive(highlight);
        if (highlight && ChamberSelectedColor.a > 0f)
        {
            Image box = selectedBox.GetComponent<Image>();
            if (box != null) box.color = ChamberSelectedColor;
        }
    }

    /// <summary>Hides the label's edit borders, and the label itself while it holds no text.</summary>
    public void HideRefs()
    {
        if (Borders != null) Borders.SetActive(false);

        if (ReferenceText != null)
        {
            bool hasContent = (ReferenceInputField != null && !string.IsNullOrEmpty(ReferenceInputField.text))
                           || (ILInputField != null && !string.IsNullOrEmpty(ILInputField.text));
            if (!hasContent) ReferenceText.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the selection state and highlight. A silent deselect leaves the label as it is.
    /// </summary>
    public void Deselect(bool silent = false)
    {
        isSelected = false;
        isdragging = false;
        SetDrainHighlight(false);

        if (!silent) HideRefs();
    }

    /// <summary>
    /// Removes the chamber: each run lets go of it (a run left with fewer than two chambers goes,
    /// together with a blind point it ended on), and the chamber's root (the channel wrapper for a
    /// channel point) is destroyed. Recorded for undo with the runs it sat on.
    /// </summary>
    public void DeleteChamber(bool recordAction = true)
    {
        if (recordAction && ActionManager.Instance != null && SaveBuildManagerNamespace.SaveBuildManager.Instance != null)
        {
            // The chamber and its runs are captured as for an edit, and recorded as a delete.
            ActionManager.RunAwareEditPayload captured = CaptureRunAwareEditState();
            ActionManager.RunAwareDotPayload payload = new ActionManager.RunAwareDotPayload
            {
                dotJson = captured.oldDotJson,
                runContainerLocalPosition = captured.runContainerLocalPosition,
                lineJsons = captured.lineJsons,
                lineRunNames = captured.lineRunNames,
                lineRunTypes = captured.lineRunTypes
            };

            bool isChannel = GetComponentInParent<AcoScript>() != null;
            ActionManager.Instance.AddAction(isChannel ? "[Aco] Deleted" : "[Chamber] Deleted", ActionManager.ActionType.Delete,
                JsonUtility.ToJson(payload), isChannel ? "Aco" : "Chamber");
        }

        foreach (lineController lc in LineControllers.ToArray())
        {
            if (lc == null) continue;

            lc.dots.Remove(this);
            if (lc.dots.Count < 2)
                lc.RemoveLineSegment(lc.gameObject, false);
            else
                lc.RebuildOverlays();
        }

        LineControllers.Clear();
        line = null;

        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        AcoScript aco = GetComponentInParent<AcoScript>();
        GameObject root = aco != null ? aco.gameObject : gameObject;
        Destroy(root);
    }

    /// <summary>
    /// The chamber's button: with no placement under way and the select tool on, a click selects
    /// the chamber and opens the chamber panel beside it; in connect-pipe mode it picks the start.
    /// </summary>
    public void OnChamberClick()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.chamberPropertiesManager == null) return;
        if (app.drainageTool != null && app.drainageTool.placementType == DrainPlan.PlacementType.ConnectPipe)
        {
            // In connect-pipe mode the click picks the chamber the pipe starts from.
            app.drainageTool.connectFrom = this;
            app.drainToolbar.ConnectPipeHelpPrompts(true, false);
            app.interfaceManager?.UpdateConnectPipeBar(this, null);
            return;
        }
        if (app.drainageTool != null && app.drainageTool.placementType != DrainPlan.PlacementType.None) return;
        if (app.selectionManager != null && app.selectionManager.currentMode != SelectionManager.Mode.Select) return;

        if (app.menuManager != null) app.menuManager.DeselectObjectsExcept(gameObject);
        isSelected = true;
        app.chamberPropertiesManager.InitChamberProperties(this);
    }

    // ── Moving ────────────────────────────────────────────────────────────

    private UIServiceHub dragApp;
    private Vector3 dragOffset;
    private Vector3 dragStartLocal;

    /// <summary>The transform a move shifts: a channel's wrapper for its Point, else the chamber.</summary>
    private Transform MoveRoot()
    {
        AcoScript aco = GetComponentInParent<AcoScript>();
        return aco != null ? aco.transform : transform;
    }

    /// <summary>
    /// Pointer down: in select mode with no placement under way, starts moving the chamber with the
    /// snapped cursor, keeping the grab offset.
    /// </summary>
    public void Drag()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.gridManager == null) return;
        if (!Input.GetMouseButton(0)) return;
        if (app.drainageTool != null && app.drainageTool.placementType != DrainPlan.PlacementType.None) return;
        if (app.selectionManager != null && app.selectionManager.currentMode != SelectionManager.Mode.Select) return;
        if (app.panScript != null && app.panScript.InteractingObj != null && app.panScript.InteractingObj != gameObject) return;

        dragApp = app;
        Transform root = MoveRoot();
        dragStartLocal = root.localPosition;
        dragOffset = root.position - app.gridManager.GetMouseWorldPos(false, true);
        dragOffset.z = 0f;
        isdragging = true;

        if (app.panScript != null) app.panScript.InteractingObj = gameObject;
        if (app.cursor != null) app.cursor.SetGridCursor(CursorManager.Mode.Move, 100, true, false, CursorManager.FollowMode.Snapped);
    }

    private void Update()
    {
        if (!isdragging || dragApp == null || dragApp.gridManager == null) return;

        Transform root = MoveRoot();
        Vector3 target = dragApp.gridManager.GetMouseWorldPos(false, true) + dragOffset;
        target.z = root.position.z;
        if (target == root.position) return;

        root.position = target;
        foreach (lineController lc in LineControllers)
        {
            if (lc != null) lc.RebuildOverlays();
        }
    }

    /// <summary>Pointer up: ends the move and records it for undo when the chamber really moved.</summary>
    public void Drop()
    {
        if (!isdragging) return;
        isdragging = false;

        UIServiceHub app = dragApp != null ? dragApp : FindFirstObjectByType<UIServiceHub>();
        dragApp = null;
        if (app == null) return;

        if (app.panScript != null && app.panScript.InteractingObj == gameObject) app.panScript.InteractingObj = null;
        if (app.cursor != null) app.cursor.Default();

        Vector3 newLocal = MoveRoot().localPosition;
        if (newLocal == dragStartLocal) return;

        ActionManager.MovePayload payload = new ActionManager.MovePayload
        {
            objectCode = code,
            prevPosition = dragStartLocal,
            newPosition = newLocal
        };
        ActionManager am = app.actionManager != null ? app.actionManager : ActionManager.Instance;
        if (am != null) am.AddAction("[Chamber] Move", ActionManager.ActionType.Move, JsonUtility.ToJson(payload), "Chamber");

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>Deselects without touching the properties panel, which is closing itself.</summary>
    public void SilentDeselectFromProperties()
    {
        Deselect(true);
        HideRefs();
    }

    /// <summary>Puts the label just beyond the symbol's top-right corner, upright.</summary>
    public void RepositionReferenceText()
    {
        if (ReferenceText == null) return;

        RectTransform rect = GetComponent<RectTransform>();
        Vector2 half = rect != null ? rect.sizeDelta * 0.5f : Vector2.zero;

        RectTransform label = ReferenceText.GetComponent<RectTransform>();
        if (label == null) return;

        label.localPosition = new Vector3(half.x + 2f, half.y + 2f, 0f);
        label.localRotation = Quaternion.Inverse(transform.localRotation);
    }

    /// <summary>Gives both label lines the drawing's global text style.</summary>
    public void ApplyGlobalReferenceTextPreset()
    {
        GlobalTextSettings global = FindFirstObjectByType<GlobalTextSettings>();
        if (global == null) return;

        foreach (TMP_InputField field in new[] { ReferenceInputField, ILInputField })
        {
            if (field == null || field.textComponent == null) continue;

            TMP_Text text = field.textComponent;
            text.fontSize = global.GetGlobalFontSize();

            FontStyles styles = FontStyles.Normal;
            if (global.GlobalIsBold) styles |= FontStyles.Bold;
            if (global.GlobalIsItalic) styles |= FontStyles.Italic;
            if (global.GlobalIsUnderline) styles |= FontStyles.Underline;
            text.fontStyle = styles;
            text.color = global.GlobalTextColor;
        }

        if (TextSelected != null)
        {
            TextSelected.SetActive(global.GlobalIsHighlight);
            Image img = TextSelected.GetComponent<Image>();
            if (img != null) img.color = global.GlobalHighlightColor;
        }
    }

    /// <summary>The global text style is given only to a label that holds no text yet.</summary>
    public void ApplyGlobalReferenceTextPresetIfEmpty()
    {
        bool empty = (ReferenceInputField == null || string.IsNullOrEmpty(ReferenceInputField.text))
                  && (ILInputField == null || string.IsNullOrEmpty(ILInputField.text));
        if (empty) ApplyGlobalReferenceTextPreset();
    }

    /// <summary>The chamber and the runs it sits on, as the "before" of a run-aware edit.</summary>
    public ActionManager.RunAwareEditPayload CaptureRunAwareEditState()
    {
        ActionManager.RunAwareEditPayload payload = new ActionManager.RunAwareEditPayload();
        SaveBuildManagerNamespace.SaveBuildManager sbm = SaveBuildManagerNamespace.SaveBuildManager.Instance;
        if (sbm == null) return payload;

        payload.oldDotJson = sbm.SaveDotToJson(gameObject, false);

        foreach (lineController lc in LineControllers)
        {
            if (lc == null) continue;

            string json = sbm.SaveLineToJson(lc);
            if (payload.lineJsons.Contains(json)) continue;

            payload.lineJsons.Add(json);
            Transform run = lc.transform.parent;
            payload.lineRunNames.Add(run != null ? run.name : string.Empty);
            payload.lineRunTypes.Add(sewerType);
            if (payload.lineRunNames.Count == 1 && run != null) payload.runContainerLocalPosition = run.localPosition;
        }

        return payload;
    }

    /// <summary>
    /// Records the edit against the captured "before" state, unless suppressed, nothing was
    /// captured or nothing changed. The capture is used up.
    /// </summary>
    public void RecordRunAwareEdit(string actionName)
    {
        if (suppressRunAwareEdit) return;
        if (prevRunAwareEdit == null || string.IsNullOrEmpty(prevRunAwareEdit.oldDotJson)) return;

        SaveBuildManagerNamespace.SaveBuildManager sbm = SaveBuildManagerNamespace.SaveBuildManager.Instance;
        if (sbm == null || ActionManager.Instance == null) return;

        ActionManager.RunAwareEditPayload payload = prevRunAwareEdit;
        prevRunAwareEdit = null;

        payload.newDotJson = sbm.SaveDotToJson(gameObject, false);
        if (payload.newDotJson == payload.oldDotJson) return;

        ActionManager.Instance.AddAction(actionName, ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), "Chamber");
    }

    /// <summary>
    /// Chooses the main run: the one named by linecode if the chamber is on it, else the first
    /// run it is on. linecode follows the choice.
    /// </summary>
    public void SetPrimaryLine()
    {
        lineController chosen = null;

        foreach (lineController lc in LineControllers)
        {
            if (lc != null && lc.code == linecode && lc.dots.Contains(this)) { chosen = lc; break; }
        }

        if (chosen == null)
        {
            foreach (lineController lc in LineControllers)
            {
                if (lc != null && lc.dots.Contains(this)) { chosen = lc; break; }
            }
        }

        line = chosen;
        if (chosen != null) linecode = chosen.code;
    }

    /// <summary>Turns the chamber (or its channel) to z degrees, keeping its label upright.</summary>
    public void SetRotationPreserveReference(float zRotation)
    {
        AcoScript aco = GetComponentInParent<AcoScript>();
        Transform root = aco != null ? aco.transform : transform;
        root.localRotation = Quaternion.Euler(0f, 0f, zRotation);

        if (ReferenceText != null)
            ReferenceText.transform.rotation = Quaternion.identity;

        foreach (lineController lc in LineControllers)
        {
            if (lc != null) lc.RebuildOverlays();
        }
    }

    /// <summary>Redraws the runs of this chamber once the frame's moves have landed.</summary>
    public IEnumerator populateOverlaysAfterFrame()
    {
        yield return new WaitForEndOfFrame();

        foreach (lineController lc in LineControllers)
        {
            if (lc != null) lc.RebuildOverlays();
        }
    }

    // ── Identity and lookups ──────────────────────────────────────────────

    private static readonly System.Random codeRandom = new System.Random();

    public string GenerateRandomString()
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        System.Text.StringBuilder result = new System.Text.StringBuilder(12);
        for (int i = 0; i < 12; i++)
        {
            result.Append(chars[codeRandom.Next(chars.Length)]);
        }
        return result.ToString();
    }

    /// <summary>Position of this chamber in its primary line's dots, or -1 without one.</summary>
    public int GetIndexOnLine()
    {
        if (line == null || line.dots == null) return -1;
        return line.dots.IndexOf(this);
    }

    // ── Colours as hex (RGB, no '#'; the setters take either form) ────────

    public string GetChamberColorAsHexCode()
    {
        return ColorUtility.ToHtmlStringRGB(chamberColor);
    }

    public void SetChamberColorWithHex(string hex, float opacity)
    {
        if (!TryParseHex(hex, out Color color)) return;
        color.a = opacity;
        chamberColor = color;
        if (chamberButton != null)
        {
            ColorBlock colours = chamberButton.colors;
            colours.normalColor = color;
            chamberButton.colors = colours;
        }
    }

    public string GetRefColourAsHex()
    {
        TMP_Text text = ReferenceInputField != null ? ReferenceInputField.textComponent : null;
        return text != null ? ColorUtility.ToHtmlStringRGB(text.color) : ColorUtility.ToHtmlStringRGB(Color.black);
    }

    public string GetILColourAsHex()
    {
        TMP_Text text = ILInputField != null ? ILInputField.textComponent : null;
        return text != null ? ColorUtility.ToHtmlStringRGB(text.color) : ColorUtility.ToHtmlStringRGB(Color.black);
    }

    public void SetRefColourFromHex(string hex)
    {
        SetTextColourFromHex(ReferenceInputField, hex);
    }

    public void SetILColourFromHex(string hex)
    {
        SetTextColourFromHex(ILInputField, hex);
    }

    public string GethighlightColAsHex()
    {
        Image img = TextSelected != null ? TextSelected.GetComponent<Image>() : null;
        return img != null ? ColorUtility.ToHtmlStringRGB(img.color) : ColorUtility.ToHtmlStringRGB(Color.white);
    }

    public float GetHighlightColOpacity()
    {
        Image img = TextSelected != null ? TextSelected.GetComponent<Image>() : null;
        return img != null ? img.color.a : 1f;
    }

    /// <summary>Sets the highlight's RGB; its alpha is kept.</summary>
    public void SetHighlightColFromHex(string hex)
    {
        Image img = TextSelected != null ? TextSelected.GetComponent<Image>() : null;
        if (img == null || !TryParseHex(hex, out Color color)) return;
        color.a = img.color.a;
        img.color = color;
    }

    public bool isHighlight()
    {
        return TextSelected != null && TextSelected.activeSelf;
    }

    // ── Label font styles ─────────────────────────────────────────────────

    public bool IsRefBold() { return HasStyle(ReferenceInputField, FontStyles.Bold); }
    public bool IsILBold() { return HasStyle(ILInputField, FontStyles.Bold); }
    public bool IsRefItalic() { return HasStyle(ReferenceInputField, FontStyles.Italic); }
    public bool IsILItalic() { return HasStyle(ILInputField, FontStyles.Italic); }
    public bool IsRefUnderline() { return HasStyle(ReferenceInputField, FontStyles.Underline); }
    public bool IsILUnderline() { return HasStyle(ILInputField, FontStyles.Underline); }

    private static bool HasStyle(TMP_InputField field, FontStyles style)
    {
        return field != null && field.textComponent != null && (field.textComponent.fontStyle & style) == style;
    }

    /// <summary>Sets the text's RGB; its alpha is kept.</summary>
    private static void SetTextColourFromHex(TMP_InputField field, string hex)
    {
        if (field == null || field.textComponent == null || !TryParseHex(hex, out Color color)) return;
        color.a = field.textComponent.color.a;
        field.textComponent.color = color;
    }

    private static bool TryParseHex(string hex, out Color color)
    {
        color = Color.black;
        if (string.IsNullOrEmpty(hex)) return false;
        return ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out color);
    }
}
