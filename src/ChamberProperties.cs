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

    // ── Chamber behaviour (issue #4) ──────────────────────────────────────

    public void SetChamberStyle(DrainPlan.DrainConfig config, bool keepCurrentSize)
    {
        throw new System.NotImplementedException("#4");
    }

    public void ApplyChamberSize(Vector2 sizeMM)
    {
        throw new System.NotImplementedException("#4");
    }

    public void SetDrainHighlight(bool highlight)
    {
        throw new System.NotImplementedException("#4");
    }

    public void HideRefs()
    {
        throw new System.NotImplementedException("#4");
    }

    public void Deselect(bool silent = false)
    {
        throw new System.NotImplementedException("#4");
    }

    public void DeleteChamber(bool recordAction = true)
    {
        throw new System.NotImplementedException("#4");
    }

    public void SilentDeselectFromProperties()
    {
        throw new System.NotImplementedException("#4");
    }

    public void RepositionReferenceText()
    {
        throw new System.NotImplementedException("#4");
    }

    public void ApplyGlobalReferenceTextPreset()
    {
        throw new System.NotImplementedException("#4");
    }

    public void ApplyGlobalReferenceTextPresetIfEmpty()
    {
        throw new System.NotImplementedException("#4");
    }

    public ActionManager.RunAwareEditPayload CaptureRunAwareEditState()
    {
        throw new System.NotImplementedException("#4");
    }

    public void RecordRunAwareEdit(string actionName)
    {
        throw new System.NotImplementedException("#4");
    }

    public void SetPrimaryLine()
    {
        throw new System.NotImplementedException("#4");
    }

    public void SetRotationPreserveReference(float zRotation)
    {
        throw new System.NotImplementedException("#4");
    }

    public IEnumerator populateOverlaysAfterFrame()
    {
        throw new System.NotImplementedException("#4");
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
