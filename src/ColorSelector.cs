using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The shared colour picker. It is open while its GameObject is active; owners read selectedCol
/// while it is open.
/// </summary>
public class ColorSelector : MonoBehaviour
{
    [Header("Colour")]
    public Color selectedCol = Color.white;

    [Header("Targets")]
    public TMP_InputField currentInputField;
    public GameObject currentTarget;

    [Header("Picker Panel")]
    public Image colorPreview;
    public TMP_InputField hexInput;

    [Header("Drainage Swatches")]
    public Image foulSwatch;
    public Image combinedSwatch;
    public Image stormSwatch;

    // The colour the picker was opened with, which Cancel goes back to.
    private Color openedCol = Color.white;

    /// <summary>
    /// Opens the picker at a position (screen pixels, which is world space on the overlay canvas,
    /// or the local position when local is set) starting from the given colour.
    /// </summary>
    public void OpenColorPicker(Vector3 position, Color color, bool local = false)
    {
        if (local) transform.localPosition = position;
        else transform.position = position;
        gameObject.SetActive(true);
        SetColor(color, false);
        openedCol = color;
    }

    /// <summary>
    /// Closes the picker. With the style panel open, the colour it gave the selected shape, line
    /// shape or plot is one edit.
    /// </summary>
    public void CloseColorPicker()
    {
        gameObject.SetActive(false);

        StyleEditor styles = FindFirstObjectByType<StyleEditor>();
        if (currentTarget == null || styles == null || !styles.StyleEditorUI.activeInHierarchy) return;
        if (currentTarget.TryGetComponent(out ShapeScript shape)) shape.RecordShapeEditAction();
        else if (currentTarget.TryGetComponent(out LineDrawController line)) line.RecordEditAction();
        else if (currentTarget.TryGetComponent(out LineGenerator plot)) plot.RecordEditAction();
    }

    public void SetColor(Color color, bool notify)
    {
        selectedCol = color;
        if (colorPreview != null) colorPreview.color = color;
        if (hexInput != null) hexInput.SetTextWithoutNotify(ColorUtility.ToHtmlStringRGB(color));
    }

    // ── Picker panel ──────────────────────────────────────────────────────

    private void Start()
    {
        if (hexInput != null) hexInput.onEndEdit.AddListener(OnHexEndEdit);
        ApplyDrainageColors();
    }

    /// <summary>
    /// A typed hex colour (with or without '#') is picked; anything else puts the field back to
    /// the current colour. The alpha of the current colour is kept.
    /// </summary>
    public void OnHexEndEdit(string hex)
    {
        string clean = string.IsNullOrEmpty(hex) ? "" : hex.Trim();
        if (!clean.StartsWith("#")) clean = "#" + clean;

        if (clean.Length == 7 && ColorUtility.TryParseHtmlString(clean, out Color color))
        {
            color.a = selectedCol.a;
            SetColor(color, true);
        }
        else
        {
            SetColor(selectedCol, false);
        }
    }

    /// <summary>Picks the colour of a swatch (the drainage swatches or any other).</summary>
    public void PickSwatch(Image swatch)
    {
        if (swatch == null) return;
        SetColor(swatch.color, true);
    }

    /// <summary>
    /// Goes back to the colour the picker was opened with. The owners copy selectedCol only while
    /// the picker is open, so it closes at the end of the frame, after they have read it.
    /// </summary>
    public void CancelColorPicker()
    {
        SetColor(openedCol, true);
        if (gameObject.activeInHierarchy) StartCoroutine(CloseAtEndOfFrame());
        else CloseColorPicker();
    }

    private IEnumerator CloseAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        CloseColorPicker();
    }

    /// <summary>
    /// The drainage swatches show the saved foul, combined and storm colours (LineOptions keeps
    /// them in PlayerPrefs as RGBA hex without '#'), else the drainage tool's current ones.
    /// </summary>
    public void ApplyDrainageColors()
    {
        DrainageTool tool = FindFirstObjectByType<DrainageTool>();

        SetSwatch(foulSwatch, "FoulColor", tool != null ? tool.FoulColour : Color.black);
        SetSwatch(combinedSwatch, "CombinedColor", tool != null ? tool.CombinedColour : Color.black);
        SetSwatch(stormSwatch, "StormColor", tool != null ? tool.StormColour : Color.black);
    }

    private static void SetSwatch(Image swatch, string key, Color fallback)
    {
        if (swatch == null) return;

        Color color = fallback;
        if (PlayerPrefs.HasKey(key) && ColorUtility.TryParseHtmlString("#" + PlayerPrefs.GetString(key), out Color saved))
            color = saved;

        swatch.color = color;
    }
}
