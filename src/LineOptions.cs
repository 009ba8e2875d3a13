/*
 * Manages the three drainage line colours (foul, combined, storm) and the panel that edits them.
 * Start loads each colour from PlayerPrefs, or uses the inspector default when no key is saved. It
 * then pushes each colour to its button, icon and any DrainageTool. While a picker is open, Update
 * copies the selector's colour into the matching field every frame and refreshes that line's
 * buttons. The save handlers store the current colour as an RGBA hex string, the revert handlers
 * restore the hard default, and ApplyToProject recolours lines already drawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineOptions : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;
    /// <summary>
    /// None is the first member, so activePicker starts as None and Update does nothing until a
    /// picker is opened.
    /// </summary>
    private enum LineType { None, Foul, Combined, Storm }


    // PlayerPrefs keys
    const string FoulColorKey     = "FoulColor";
    const string CombinedColorKey = "CombinedColor";
    const string StormColorKey    = "StormColor";

    [Header("Runtime Colours")]
    public Color FoulLine;
    public Color CombinedLine;
    public Color StormLine;

    [Header("Default Colours")]
    public Color DefaultFoul;
    public Color DefaultCombined;
    public Color DefaultStorm;

    [Header("UI Elements")]
    public Button FoulLineColorBttn,  CombinedLineColorBttn,  StormLineColorBttn;
    /// <summary>
    /// These buttons save the current colour through SaveDefault and are enabled only while it
    /// differs from the last saved one.
    /// </summary>
    public Button FoulDefaultBttn,    CombinedDefaultBttn,    StormDefaultBttn;
    /// <summary>
    /// These restore the hard default and are enabled only while the current colour differs from
    /// it.
    /// </summary>
    public Button ResetFoulButton,    ResetCombinedButton,    ResetStormButton;
    public Image  FoulLineIcon,       CombinedLineIcon,       StormLineIcon;
    public ColorSelector colorSelector;

    [Header("")]
    public GameObject lineOptionsPrompt;
#region private Fields
    /// <summary>
    /// Colours last loaded or saved per line; UpdateUI compares against them to decide whether
    /// saving is possible.
    /// </summary>
    private Color prevFoulLine, prevCombinedLine, prevStormLine;
    

    private LineType activePicker;
    /// <summary>
    /// Position handed to the colour selector whenever a picker opens.
    /// </summary>
    private Vector2  pickerPos = new Vector2(-160, 110);
#endregion
    // ─────────────────────────────────────────────────────────────────────
    #region Unity Lifecycle
    void Start()
    {
        FoulLine = PlayerPrefs.HasKey(FoulColorKey) ? GetSavedColor(FoulColorKey) : DefaultFoul;
        // The loaded colour counts as the saved one, so the save button starts disabled.
        prevFoulLine = FoulLine;
        CombinedLine = PlayerPrefs.HasKey(CombinedColorKey) ? GetSavedColor(CombinedColorKey) : DefaultCombined;
        prevCombinedLine = CombinedLine;
        StormLine = PlayerPrefs.HasKey(StormColorKey) ? GetSavedColor(StormColorKey) : DefaultStorm;
        prevStormLine = StormLine;

        // Right after loading, each runtime colour equals its saved copy, so there is nothing to
        // save yet.
        FoulDefaultBttn.interactable = false;
        CombinedDefaultBttn.interactable = false;
        StormDefaultBttn.interactable = false;
        ResetFoulButton.interactable  = !FoulLine.Equals(DefaultFoul);
        ResetCombinedButton.interactable = !CombinedLine.Equals(DefaultCombined);
        ResetStormButton.interactable = !StormLine.Equals(DefaultStorm);

        // Pushes the loaded colours to the buttons, icons and DrainageTool before any picker
        // opens.
        ApplyColour(LineType.Foul);
        ApplyColour(LineType.Combined);
        ApplyColour(LineType.Storm);
    }

    void Update()
    {
        // activePicker is not cleared when the selector hides, so the activeSelf check is what
        // stops the field from tracking the selector after it closes.
        if (activePicker == LineType.None || !colorSelector.gameObject.activeSelf) return;

        // Polled every frame rather than event driven, so ApplyColour also runs every frame while
        // the selector is shown.
        Color current = colorSelector.selectedCol;
        switch (activePicker)
        {
            case LineType.Foul:
                FoulLine = current;
                UpdateUI(LineType.Foul, FoulLine, prevFoulLine, DefaultFoul);
                break;
            case LineType.Combined:
                CombinedLine = current;
                UpdateUI(LineType.Combined, CombinedLine, prevCombinedLine, DefaultCombined);
                break;
            case LineType.Storm:
                StormLine = current;
                UpdateUI(LineType.Storm, StormLine, prevStormLine, DefaultStorm);
                break;
        }
    }
    #endregion
    // ─────────────────────────────────────────────────────────────────────
    #region Main Line Options UI Methods
    public void OpenLineColorOptions()
    {
        if (lineOptionsPrompt == null)
            return;

        lineOptionsPrompt.SetActive(true);
        
        if (app.penCanvas != null)
        {
            // Clicking the pen canvas closes the panel; closeLineOptions removes this handler
            // again.
            app.penCanvas.OnPenCanvasLeftClickEvent += closeLineOptions;
        }
    }
    public void closeLineOptions()
    {
        if (lineOptionsPrompt == null)
            return;
        if(app.penCanvas!=null)
        {
            // Unsubscribing stops later canvas clicks from calling this method once the panel is
            // hidden.
            app.penCanvas.OnPenCanvasLeftClickEvent-=closeLineOptions;
        }
        lineOptionsPrompt.SetActive(false);
    }
    // ─────────────────────────────────────────────────────────────────────
    // Shared UI refresh – called every frame while a picker is open.
    private void UpdateUI(LineType type, Color runtime, Color saved, Color hardDefault)
    {
        ApplyColour(type);

        // canSave drives the save buttons and canRevert drives the reset buttons, so save is
        // enabled only when the colour differs from the saved one and reset only when it differs
        // from the hard default.
        bool canSave = !runtime.Equals(saved);
        // Example: hard default red and saved red, picker moved to blue, so both are true and save
        // and reset are enabled; moving back to red disables both.
        bool canRevert = !runtime.Equals(hardDefault);

        switch (type)
        {
            case LineType.Foul:
                FoulDefaultBttn.interactable = canSave;
                ResetFoulButton.interactable = canRevert;
                break;
            case LineType.Combined:
                CombinedDefaultBttn.interactable = canSave;
                ResetCombinedButton.interactable = canRevert;
                break;
            case LineType.Storm:
                StormDefaultBttn.interactable = canSave;
                ResetStormButton.interactable = canRevert;
                break;
        }
    }

    // Set the button colours
    private void ApplyColour(LineType type)
    {
        Button            btn;
        Image             icon;
        Color             col;
        System.Action<Color> applyToTool;

        switch (type)
        {
            // Each case picks that line's button, icon, colour and a setter on the first
            // DrainageTool found; with no DrainageTool in the scene only the UI changes.
            case LineType.Foul:     btn = FoulLineColorBttn;     icon = FoulLineIcon;     col = FoulLine;     applyToTool = c => { var t = Object.FindFirstObjectByType<DrainageTool>(); if (t != null) t.FoulColour     = c; }; break;
            case LineType.Combined: btn = CombinedLineColorBttn; icon = CombinedLineIcon; col = CombinedLine; applyToTool = c => { var t = Object.FindFirstObjectByType<DrainageTool>(); if (t != null) t.CombinedColour = c; }; break;
            case LineType.Storm:    btn = StormLineColorBttn;    icon = StormLineIcon;    col = StormLine;    applyToTool = c => { var t = Object.FindFirstObjectByType<DrainageTool>(); if (t != null) t.StormColour    = c; }; break;
            // None has no button or icon, so nothing is applied.
            default: return;
        }

        ColorBlock cb = btn.colors;
        Color setColour = col;
        // Highlighted and disabled states share the colour at 0.7 alpha, so (1,0,0,1) shows as
        // (1,0,0,0.7); the normal and selected states and the icon keep full alpha.
        setColour.a = 0.7f;
        cb.normalColor       = col;
        cb.highlightedColor  = setColour;
        cb.selectedColor     = col;
        cb.disabledColor     = setColour;
        btn.colors           = cb;
        icon.color           = col;

        applyToTool(col);
    }

    // ── Open picker handlers ──────────────────────────────────────────────
    public void SetFoulLineCol()     => OpenPicker(LineType.Foul,     FoulLine);
    public void SetCombinedLineCol() => OpenPicker(LineType.Combined, CombinedLine);
    public void SetStormLineCol()    => OpenPicker(LineType.Storm,    StormLine);

    private void OpenPicker(LineType type, Color start)
    {
        // Update reads this to know which field to feed from the selector.
        activePicker = type;
        colorSelector.OpenColorPicker(pickerPos, start, true);
    }

    // ── Save defaults ─────────────────────────────────────────────────────
    public void SetDefaultFoulLine() => SaveDefault(LineType.Foul,     FoulLine,     FoulColorKey,     ref prevFoulLine,     FoulDefaultBttn,     "Foul Color Saved");
    public void SetDefaultCombinedLine() => SaveDefault(LineType.Combined, CombinedLine, CombinedColorKey, ref prevCombinedLine, CombinedDefaultBttn, "Combined Color Saved");
    public void SetDefaultStormLine() => SaveDefault(LineType.Storm,    StormLine,    StormColorKey,    ref prevStormLine,    StormDefaultBttn,    "Storm Color Saved");

    private void SaveDefault(LineType type, Color runtime, string key, ref Color prev, Button btn, string msg)
    {
        // Stored as RRGGBBAA hex, which GetSavedColor reads back by adding a '#' prefix.
        PlayerPrefs.SetString(key, GetColString(runtime));
        PlayerPrefs.Save();
        // prev is the ref'd field, so later UpdateUI calls compare against the newly saved colour;
        // the save button is disabled because the two now match.
        prev = runtime;

        app.prompt.SendPrompt(msg,true,true);
        btn.interactable = false;
        if (colorSelector != null) colorSelector.ApplyDrainageColors();
    }

    // ── Revert to hard-coded defaults ─────────────────────────────────────
    public void RevertFoulLine()     => Revert(LineType.Foul,     DefaultFoul,     "Foul Color Reverted");
    public void RevertCombinedLine() => Revert(LineType.Combined, DefaultCombined, "Combined Color Reverted");
    public void RevertStormLine()    => Revert(LineType.Storm,    DefaultStorm,    "Storm Color Reverted");

    private void Revert(LineType type, Color hardDefault, string promptMsg)
    {
        // Clearing the picker stops Update from writing the selector's colour back over the
        // default on the next frame if the selector is still open.
        activePicker = LineType.None;

        switch (type)
        {
            case LineType.Foul:
                FoulLine = hardDefault;
                ResetFoulButton.interactable = false;
                FoulDefaultBttn.interactable = true;
                break;
            case LineType.Combined:
                CombinedLine = hardDefault;
                ResetCombinedButton.interactable = false;
                CombinedDefaultBttn.interactable = true;
                break;
            case LineType.Storm:
                StormLine = hardDefault;
                ResetStormButton.interactable = false;
                StormDefaultBttn.interactable = true;
                break;
        }

        // Updates the button, icon and DrainageTool only; lines already drawn change when
        // ApplyToProject runs.
        ApplyColour(type);
        app.prompt.SendPrompt(promptMsg,true,true);
    }
    #endregion
    // ─────────────────────────────────────────────────────────────────────
    #region Helpers
    private Color GetSavedColor(string key)
    {
        string hex = PlayerPrefs.GetString(key);
        // ToHtmlStringRGBA writes no '#', and TryParseHtmlString reads hex only after one, hence
        // the prefix; the success result is not checked.
        ColorUtility.TryParseHtmlString("#" + hex, out Color col);
        return col;
    }

    private string GetColString(Color c) => ColorUtility.ToHtmlStringRGBA(c);
    #endregion
    // ─────────────────────────────────────────────────────────────────────
    #region Content methods
    public void ApplyToProject()
    {
        // Runs sit in run containers under lineparent; lines of other sewer types are left
        // unchanged.
        foreach (lineController lc in app.drainageTool.lineparent.GetComponentsInChildren<lineController>(true))
        {
            // The sewer type carried by each lineController picks which runtime colour it gets.
            DrainPlan.SewerType type = lc.sewerType;

            if (type == DrainPlan.SewerType.Foul)
            {
                SetLineColour(lc, FoulLine);
            }
            else if (type == DrainPlan.SewerType.Combined)
            {
                SetLineColour(lc, CombinedLine);
            }
            else if (type == DrainPlan.SewerType.Storm)
            {
                SetLineColour(lc, StormLine);
            }
        }
    }
    private void SetLineColour(lineController lc, Color col)
    {
        // Controllers without a LineRenderer are skipped rather than recoloured.
        if (lc == null || lc.lineRenderer == null) return;
        // Stored on the run as well, which its overlay eases the drawn colour back to.
        lc.SetColor(col);
    }
    #endregion
}
