using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The drainage tab of the toolbar: run preset cards, feature sewer type, and the entry points
/// that start, branch and split runs through the DrainageTool.
/// </summary>
public class DrainsToolbar : MonoBehaviour
{
    [Header("Styles")]
    public DrainPlan.StyleLibrary styleLibrary;

    [Header("Tabs")]
    public bool isCompact;
    public GameObject compactDrainTab;
    public GameObject defaultDrainTab;

    [Header("Features")]
    public DrainPlan.SewerType CurrentFeatureSewerType;

    /// <summary>
    /// Shows or hides the drain tab of the current layout (compact or default). The only caller
    /// passes (true, true); what the second flag selects is not known, so it is not used.
    /// </summary>
    public void SetDrainTabVisible(bool visible, bool immediate)
    {
        GameObject tab = isCompact ? compactDrainTab : defaultDrainTab;
        if (tab != null) tab.SetActive(visible);
    }

    private UIServiceHub app;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    // ── Runs ──────────────────────────────────────────────────────────────

    /// <summary>A preset card's start button: places chambers joined into a run.</summary>
    public void StartRunFromPreset(DrainPlan.RunPreset preset)
    {
        if (preset == null) return;
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        DrainPlan.PlacementType category = preset.category;
        if (category == DrainPlan.PlacementType.None || category == DrainPlan.PlacementType.NodeOnly)
            category = DrainPlan.PlacementType.Chamber;

        DrainPlan.RunPreset runPreset = new DrainPlan.RunPreset(preset.presetName, category, preset.selectedStyle, preset.sewerType, preset.lineConfig)
        {
            chamberColor = preset.chamberColor,
            chamberSizeMM = preset.chamberSizeMM
        };

        app.drainageTool.StartNodePlacement(runPreset);
    }

    /// <summary>
    /// Starts a new run from an existing chamber: the next click places a chamber joined to it.
    /// The run takes the last preset placed, or the chamber's own style and sewer type.
    /// </summary>
    public void InitiateBranchFromNode(ChamberProperties node)
    {
        if (node == null) return;
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        DrainageTool tool = app.drainageTool;
        DrainPlan.RunPreset preset = tool.currentPreset;

        if (preset == null)
        {
            DrainPlan.DrainStyle style = node.drainStyle;
            if (style == DrainPlan.DrainStyle.None || style == DrainPlan.DrainStyle.Channel || style == DrainPlan.DrainStyle.Point)
                style = DrainPlan.DrainStyle.MH_Square_Filled;

            preset = new DrainPlan.RunPreset("Branch", DrainPlan.PlacementType.Chamber, style, node.sewerType, new DrainPlan.LineConfig
            {
                lineType = DrainPlan.LineType.Default,
                lineThickness = 2f,
                lineColor = Color.black,
                numberOfPipes = 1,
                direction = DrainPlan.Direction.Downstream,
                arrowType = DrainPlan.ArrowType.Default,
                arrowCount = 1,
                arrowSize = 7.5f
            });
        }

        StartRunFromPreset(preset);

        tool.Branch = true;
        tool.branchedNode = node;
        tool.previousNode = node;
        tool.currentNode = node;

        if (app.drainagePreviewHandler != null) app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.Full);
    }

    /// <summary>
    /// The chamber a node inserted into the run at the point would get: the style of the run's
    /// nearest chamber (a manhole for a plain point or channel) with the run's sewer type.
    /// </summary>
    public DrainPlan.DrainConfig BuildInsertNodeConfigFromLine(lineController line, Vector3 point)
    {
        if (line == null || styleLibrary == null) return null;

        ChamberProperties nearest = null;
        float best = float.MaxValue;
        foreach (ChamberProperties dot in line.dots)
        {
            if (dot == null || dot.ChamberBlind) continue;
            float dist = Vector3.Distance(dot.transform.position, point);
            if (dist < best)
            {
                best = dist;
                nearest = dot;
            }
        }

        DrainPlan.DrainStyle style = nearest != null ? nearest.drainStyle : DrainPlan.DrainStyle.MH_Square_Filled;
        if (style == DrainPlan.DrainStyle.None || style == DrainPlan.DrainStyle.Channel || style == DrainPlan.DrainStyle.Point)
            style = DrainPlan.DrainStyle.MH_Square_Filled;

        DrainPlan.DrainConfig library = styleLibrary.GetStyle(style);
        if (library == null) return null;

        DrainPlan.DrainConfig config = DrainageTool.CopyConfig(library);
        config.sewerType = line.sewerType;
        return config;
    }

    /// <summary>
    /// Splits the run at the point with a new chamber: the run keeps the chambers before it and a
    /// new run, in the same style, takes the chambers after it. Recorded for undo as one edit.
    /// </summary>
    public void InsertNodeToLineAtPoint(OverlayLine overlay, Vector3 point, bool recordAction)
    {
        if (overlay == null) return;
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        lineController left = overlay.GetComponentInParent<lineController>();
        if (left == null || left.dots.Count < 2 || left.lineRenderer == null) return;

        SaveBuildManagerNamespace.SaveBuildManager sbm = SaveBuildManagerNamespace.SaveBuildManager.Instance;
        string originalJson = sbm != null ? sbm.SaveLineToJson(left) : null;

        point.z = 0f;
        lineController.ClosestPointOnLine(left.lineRenderer, point, true, out int segment, out _, out _);

        ChamberProperties node = app.drainageTool.CreateNode(point, BuildInsertNodeConfigFromLine(left, point));
        node.sewerType = left.sewerType;

        List<ChamberProperties> after = left.dots.GetRange(segment + 1, left.dots.Count - segment - 1);
        left.dots.RemoveRange(segment + 1, after.Count);
        left.dots.Add(node);

        lineController right = CreateLineLike(left, node.GenerateRandomString());
        right.dots.Add(node);
        right.dots.AddRange(after);

        // Each part is named after its end chambers, as a new run is.
        if (after.Count > 0 && after[after.Count - 1] != null)
            right.gameObject.name = node.gameObject.name + "-" + after[after.Count - 1].gameObject.name;
        if (left.dots[0] != null)
            left.gameObject.name = left.dots[0].gameObject.name + "-" + node.gameObject.name;

        foreach (ChamberProperties dot in after)
        {
            if (dot == null) continue;

            dot.LineControllers.Remove(left);
            if (!dot.LineControllers.Contains(right)) dot.LineControllers.Add(right);
            if (dot.line == left)
            {
                dot.line = right;
                dot.linecode = right.code;
            }
            if (dot.ChamberBlind && dot.blindTargetCoreLineCode == left.code)
                dot.blindTargetCoreLineCode = right.code;
        }

        node.LineControllers.Add(left);
        node.LineControllers.Add(right);
        node.line = left;
        node.linecode = left.code;

        left.RebuildOverlays();
        right.RebuildOverlays();

        if (recordAction && sbm != null && ActionManager.Instance != null)
        {
            Transform run = left.transform.parent;
            ActionManager.InsertNodeSplitPayload payload = new ActionManager.InsertNodeSplitPayload
            {
                insertedDotJson = sbm.SaveDotToJson(node.gameObject, false),
                originalLineBeforeJson = originalJson,
                leftLineAfterJson = sbm.SaveLineToJson(left),
                rightLineAfterJson = sbm.SaveLineToJson(right),
                runContainerName = run != null ? run.name : string.Empty,
                runType = left.sewerType,
                runContainerLocalPosition = run != null ? run.localPosition : Vector3.zero
            };
            ActionManager.Instance.AddAction("[Line] Insert Node", ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), "Line");
        }

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>The insert-node button: a click on a run splits it with a new chamber.</summary>
    public void StartInsertNode()
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        DrainageTool tool = app.drainageTool;
        // A junction still being chosen on a run is given up.
        if (tool.FocusedOverlay != null) tool.FocusedOverlay.CancelBlindPreviewOnly();
        tool.FocusedOverlay = null;
        tool.placementType = DrainPlan.PlacementType.InsertNode;
        tool.previousNode = null;
        tool.CurrentLine = null;
        tool.hasInsertNodeLineConfig = false;
        tool.insertNodeLineHovering = false;

        app.cursor.SetGridCursor(CursorManager.Mode.Add, modeFollow: CursorManager.FollowMode.Unsnapped);
        if (app.drainagePreviewHandler != null)
        {
            // The ghost shows only while a run is hovered, in the style the node would take there.
            app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.ChamberOnly);
            app.drainagePreviewHandler.ToggleChamberPreview(true);
        }

        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);
        app.helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Insert Node"),
            new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "Exit"));
    }

    /// <summary>The connect-pipe button: a click on a chamber picks the start, a click on a run joins them.</summary>
    public void StartConnectPipe()
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        DrainageTool tool = app.drainageTool;
        tool.placementType = DrainPlan.PlacementType.ConnectPipe;
        tool.connectFrom = null;
        tool.previousNode = null;
        tool.CurrentLine = null;

        app.cursor.SetGridCursor(CursorManager.Mode.Add, modeFollow: CursorManager.FollowMode.Snapped);
        ConnectPipeHelpPrompts(false, false);
        app.interfaceManager?.UpdateConnectPipeBar(null, null);
    }

    /// <summary>Prompts for connect-pipe mode: pick a start chamber, then a chamber or a run.</summary>
    public void ConnectPipeHelpPrompts(bool hasStartNode, bool isHoveringLine)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);

        if (!hasStartNode)
        {
            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select Start Node"),
                new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "Exit"));
            return;
        }

        app.helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, isHoveringLine ? "Connect To Line" : "Connect To Node"),
            new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Cancel"),
            new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "Exit"));
    }

    /// <summary>Prompts while placing: left click places, right click ends the run, Return exits.</summary>
    public void DrainageHelpPrompts(bool show)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);
        if (!show) return;

        app.helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Place Chamber"),
            new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "End Run"),
            new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "Exit"));
    }

    /// <summary>
    /// The label of a sewer type: its name, with Auto shown as the type chosen by the style and
    /// the custom types numbered. The used flag is not needed for the text.
    /// </summary>
    public string GetFeatureSewerTypeText(DrainPlan.SewerType type, bool used)
    {
        switch (type)
        {
            case DrainPlan.SewerType.Auto: return "Auto";
            case DrainPlan.SewerType.None: return "None";
            case DrainPlan.SewerType.Custom1: return "Custom 1";
            case DrainPlan.SewerType.Custom2: return "Custom 2";
            case DrainPlan.SewerType.Custom3: return "Custom 3";
            default: return type.ToString();
        }
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    /// <summary>A new run beside the source, in the same container and pipe style, with no chambers yet.</summary>
    private lineController CreateLineLike(lineController source, string code)
    {
        SaveManager saveManager = app.saveManager != null ? app.saveManager : FindFirstObjectByType<SaveManager>();

        GameObject lineObj = Instantiate(saveManager.LinePrefab, source.transform.parent);
        lineObj.transform.localPosition = source.transform.localPosition;
        if (!lineObj.activeSelf) lineObj.SetActive(true);

        lineController lc = lineObj.GetComponent<lineController>();
        lc.code = code;
        lc.sewerType = source.sewerType;
        lc.lineSpacing = source.lineSpacing;
        lc.dots.Clear();

        lc.ApplyPipeStyle(source.lineThickness, source.lineType, source.LineColor, source.lineCount, source.direction,
            source.arrowType, source.arrowCount, source.ArrowSize);
        return lc;
    }

    // ── Presets ───────────────────────────────────────────────────────────

    [Header("Run Presets")]
    public List<DrainPlan.RunPreset> runPresets = new List<DrainPlan.RunPreset>();
    public RunPresetOption runPresetOptionPrefab;
    public Transform runPresetOptionParent;
    public Sprite createPresetIcon;
    public RunPresetEditorPanel runPresetEditor;

    [Header("Feature Presets")]
    public Transform featurePresetParent;

    // The presets are kept with the program's other settings, as one JSON list.
    const string RunPresetsKey = "RunPresets";

    static readonly DrainPlan.SewerType[] DefaultPresetTypes =
    {
        DrainPlan.SewerType.Foul,
        DrainPlan.SewerType.Storm,
        DrainPlan.SewerType.Combined
    };

    static readonly DrainPlan.SewerType[] CustomPresetTypes =
    {
        DrainPlan.SewerType.Custom1,
        DrainPlan.SewerType.Custom2,
        DrainPlan.SewerType.Custom3
    };

    [System.Serializable]
    private class RunPresetList
    {
        public List<DrainPlan.RunPreset> presets = new List<DrainPlan.RunPreset>();
    }

    private readonly List<RunPresetOption> presetOptions = new List<RunPresetOption>();

    void Awake()
    {
        LoadPresets();
        BuildPresetOptions();
        InitFeatureOptions();
    }

    /// <summary>
    /// Saved presets replace the Inspector's list; with neither, the foul, storm and combined
    /// defaults are built.
    /// </summary>
    private void LoadPresets()
    {
        if (PlayerPrefs.HasKey(RunPresetsKey))
        {
            RunPresetList saved = null;
            try
            {
                saved = JsonUtility.FromJson<RunPresetList>(PlayerPrefs.GetString(RunPresetsKey));
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"[DrainsToolbar] Saved run presets could not be read: {e.Message}");
            }

            if (saved != null && saved.presets != null && saved.presets.Count > 0)
                runPresets = saved.presets.FindAll(p => p != null && p.lineConfig != null);
        }

        if (runPresets == null) runPresets = new List<DrainPlan.RunPreset>();

        if (runPresets.Count == 0)
        {
            foreach (DrainPlan.SewerType type in DefaultPresetTypes)
                runPresets.Add(BuildDefaultRunPreset(type));
        }
    }

    /// <summary>
    /// One card per preset, then the create-new card while a custom sewer type is still free.
    /// </summary>
    private void BuildPresetOptions()
    {
        if (runPresetOptionPrefab == null || runPresetOptionParent == null) return;

        foreach (RunPresetOption option in presetOptions)
        {
            if (option != null) Destroy(option.gameObject);
        }
        presetOptions.Clear();

        foreach (DrainPlan.RunPreset preset in runPresets)
        {
            RunPresetOption option = Instantiate(runPresetOptionPrefab, runPresetOptionParent);
            option.gameObject.name = $"RunPreset_{preset.sewerType}";
            option.Init(this, preset);
            presetOptions.Add(option);
        }

        if (GetFreeCustomSewerType() != DrainPlan.SewerType.None)
        {
            RunPresetOption createOption = Instantiate(runPresetOptionPrefab, runPresetOptionParent);
            createOption.gameObject.name = "RunPreset_CreateNew";
            createOption.InitCreateNew(this, createPresetIcon);
            presetOptions.Add(createOption);
        }
    }

    /// <summary>The quick feature buttons send their style to the library's placement.</summary>
    private void InitFeatureOptions()
    {
        if (featurePresetParent == null) return;

        DrainageLibraryManager library = DrainageLibraryManager.Instance != null
            ? DrainageLibraryManager.Instance
            : FindFirstObjectByType<DrainageLibraryManager>();
        if (library == null) return;

        foreach (FeaturePresetOption option in featurePresetParent.GetComponentsInChildren<FeaturePresetOption>(true))
            option.Init(library);
    }

    private DrainPlan.SewerType GetFreeCustomSewerType()
    {
        foreach (DrainPlan.SewerType type in CustomPresetTypes)
        {
            if (GetRunPresetForSewerType(type) == null) return type;
        }
        return DrainPlan.SewerType.None;
    }

    /// <summary>The first preset of the sewer type, or null when there is none.</summary>
    public DrainPlan.RunPreset GetRunPresetForSewerType(DrainPlan.SewerType type)
    {
        if (runPresets == null) return null;
        return runPresets.Find(p => p != null && p.sewerType == type);
    }

    /// <summary>
    /// The built-in preset of a sewer type: square manholes joined by one plain downstream pipe
    /// in the sewer's colour, with the style's own chamber colour and size (clear and zero mean
    /// "not set"). Auto and None are no sewer of their own, so they have none.
    /// </summary>
    public DrainPlan.RunPreset BuildDefaultRunPreset(DrainPlan.SewerType type)
    {
        if (type == DrainPlan.SewerType.None || type == DrainPlan.SewerType.Auto) return null;

        DrainPlan.LineConfig lineConfig = new DrainPlan.LineConfig
        {
            lineType = DrainPlan.LineType.Default,
            lineThickness = 2f,
            lineColor = GetDefaultSewerColour(type),
            numberOfPipes = 1,
            direction = DrainPlan.Direction.Downstream,
            arrowType = DrainPlan.ArrowType.Default,
            arrowCount = 1,
            arrowSize = 7.5f
        };

        return new DrainPlan.RunPreset(GetFeatureSewerTypeText(type, false), DrainPlan.PlacementType.Chamber,
            DrainPlan.DrainStyle.MH_Square_Filled, type, lineConfig);
    }

    /// <summary>The pipe settings of the sewer type's preset, else of its built-in preset.</summary>
    public DrainPlan.LineConfig GetLineConfigForSewerType(DrainPlan.SewerType type)
    {
        DrainPlan.RunPreset preset = GetRunPresetForSewerType(type);
        if (preset != null && preset.lineConfig != null) return preset.lineConfig;

        DrainPlan.RunPreset builtin = BuildDefaultRunPreset(type);
        return builtin != null ? builtin.lineConfig : null;
    }

    public void SavePresets()
    {
        RunPresetList list = new RunPresetList { presets = runPresets };
        PlayerPrefs.SetString(RunPresetsKey, JsonUtility.ToJson(list));
        PlayerPrefs.Save();
    }

    /// <summary>A card's edit button: the drain tab makes way for the preset editor.</summary>
    public void EditRunPreset(DrainPlan.RunPreset preset, RunPresetOption option)
    {
        if (preset == null || runPresetEditor == null) return;

        // The editor shows the tab again when it closes.
        SetDrainTabVisible(false, true);
        runPresetEditor.OpenRunPreset(preset, option);
    }

    /// <summary>
    /// The create-new card: a preset for the next free custom sewer type, saved at once and
    /// opened in the editor.
    /// </summary>
    public void CreateNewCustomPreset()
    {
        DrainPlan.SewerType type = GetFreeCustomSewerType();
        if (type == DrainPlan.SewerType.None) return;

        DrainPlan.RunPreset preset = BuildDefaultRunPreset(type);
        runPresets.Add(preset);
        SavePresets();
        BuildPresetOptions();

        RunPresetOption option = presetOptions.Find(o => o != null && o.presetData == preset);
        EditRunPreset(preset, option);
    }

    /// <summary>
    /// The saved foul, storm and combined colours (LineOptions keeps them as RGBA hex without
    /// '#'), else the line options' defaults; custom sewers start grey.
    /// </summary>
    private Color GetDefaultSewerColour(DrainPlan.SewerType type)
    {
        string key = null;
        switch (type)
        {
            case DrainPlan.SewerType.Foul: key = "FoulColor"; break;
            case DrainPlan.SewerType.Storm: key = "StormColor"; break;
            case DrainPlan.SewerType.Combined: key = "CombinedColor"; break;
        }

        if (key != null && PlayerPrefs.HasKey(key) &&
            ColorUtility.TryParseHtmlString("#" + PlayerPrefs.GetString(key), out Color saved))
            return saved;

        LineOptions options = FindFirstObjectByType<LineOptions>(FindObjectsInactive.Include);
        if (options != null)
        {
            Color fallback = Color.clear;
            switch (type)
            {
                case DrainPlan.SewerType.Foul: fallback = options.DefaultFoul; break;
                case DrainPlan.SewerType.Storm: fallback = options.DefaultStorm; break;
                case DrainPlan.SewerType.Combined: fallback = options.DefaultCombined; break;
            }
            if (fallback.a > 0f) return fallback;
        }

        return new Color(0.45f, 0.45f, 0.45f, 1f);
    }
}
