using UnityEngine;

/// <summary>
/// The drainage tool of a drawing canvas: places chambers and draws runs between them, branches,
/// blind connections, connect-pipe and insert-node modes. Holds the parents of chambers, runs and
/// labels, the style library and the sewer colours.
/// </summary>
public class DrainageTool : MonoBehaviour
{
    [Header("Placement")]
    public DrainPlan.PlacementType placementType = DrainPlan.PlacementType.None;
    public DrainPlan.StyleLibrary styleLibrary;

    [Header("Parents")]
    public Transform dotparent;
    public Transform lineparent;
    public Transform DefectParent;

    [Header("Sewer Colours")]
    public Color FoulColour;
    public Color StormColour;
    public Color CombinedColour;

    [Header("Nodes")]
    public ChamberProperties currentNode;
    public ChamberProperties previousNode;
    public ChamberProperties branchedNode;
    public bool NodeHovering;
    public bool Branch;

    [Header("Lines")]
    public lineController CurrentLine;
    public lineController CoreLine;

    [Header("Overlay Hover")]
    public OverlayLine FocusedOverlay;
    public OverlayLine hoveredOverlayLine;
    public bool isoverlayhover;

    [Header("Connect Pipe")]
    public ChamberProperties connectFrom;
    public ChamberProperties connectPipeBlindPivot;
    public bool connectPipeLineHovering;
    public Vector3 connectPipeHoverPoint;
    public bool wasConnectPipeBeforeBlind;

    [Header("Insert Node")]
    public OverlayLine insertNodeHoveredOverlay;
    public bool insertNodeLineHovering;
    public Vector3 insertNodeHoverPoint;
    public bool hasInsertNodeLineConfig;
    public DrainPlan.DrainConfig insertNodeCurrentConfig;

    /// <summary>The preset being placed: chamber style, sewer type and pipe settings.</summary>
    [HideInInspector]
    public DrainPlan.RunPreset currentPreset;

    private UIServiceHub app;
    private Transform currentRun;

    // A left click counts only when its press started while placing, so the release of the click
    // that started the tool, or of one that confirmed a blind, places nothing.
    private bool pressStartedPlacing;
    private int lastConnectionFrame = -1;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    void Update()
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        if (app == null) return;

        if (placementType == DrainPlan.PlacementType.InsertNode || placementType == DrainPlan.PlacementType.ConnectPipe)
        {
            if (Input.GetKeyDown(KeyCode.Return)) ExitPlacement();
            return;
        }

        if (!IsPlacingNodes())
        {
            pressStartedPlacing = false;
            return;
        }

        // An undo or redo resets the cursor (ActionManager.Reset); placing takes its cursor back.
        if (app.cursor != null && !app.cursor.gridCursorActive) ShowPlacementState();

        if (Input.GetKeyDown(KeyCode.Return))
        {
            app.helpText.HighlightPrompt(app.helpText.EnterKey, true);
            ExitPlacement();
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            app.helpText.HighlightPrompt(app.helpText.RightMouseButton, true);
            // Right click ends the run being drawn; with no run under way it ends placing.
            if (previousNode != null) EndRun();
            else ExitPlacement();
            return;
        }

        if (Input.GetMouseButtonDown(0))
            pressStartedPlacing = Time.frameCount != lastConnectionFrame && CanPlaceHere();

        if (Input.GetMouseButtonUp(0))
        {
            bool place = pressStartedPlacing && CanPlaceHere() && (app.panScript == null || !app.panScript.isPanning);
            pressStartedPlacing = false;

            if (place)
            {
                app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, true);
                PlaceNode(GetPlacementPosition());
            }
        }
    }

    // ── Placement and runs ────────────────────────────────────────────────

    /// <summary>
    /// Creates a chamber of the config's style under the chamber parent (a channel comes with its
    /// wrapper, and the Point is returned), gives it a new code and names it by the drawing's rule.
    /// </summary>
    public ChamberProperties CreateNode(Vector3 position, DrainPlan.DrainConfig config)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        SaveManager saveManager = app != null && app.saveManager != null ? app.saveManager : FindFirstObjectByType<SaveManager>();

        bool isChannel = config != null && config.drainStyle == DrainPlan.DrainStyle.Channel;
        GameObject prefab = isChannel ? saveManager.AcoPrefab : saveManager.DotPrefab;

        position.z = 0f;
        GameObject obj = Instantiate(prefab, position, Quaternion.identity, dotparent);
        Vector3 local = obj.transform.localPosition;
        local.z = 0f;
        obj.transform.localPosition = local;
        if (!obj.activeSelf) obj.SetActive(true);

        ChamberProperties cp;
        if (isChannel)
        {
            AcoScript aco = obj.GetComponent<AcoScript>();
            aco.EnsurePointVisible();
            cp = aco.Point;
            obj.tag = "Aco";
        }
        else
        {
            cp = obj.GetComponent<ChamberProperties>();
            obj.tag = "Chamber";
        }

        cp.code = cp.GenerateRandomString();
        cp.linecode = string.Empty;
        cp.blindlinecode = string.Empty;
        cp.line = null;
        cp.LineControllers.Clear();
        if (config != null) cp.sewerType = config.sewerType;
        cp.SetChamberStyle(config, false);

        obj.name = SaveBuildManagerNamespace.SaveBuildManager.GenerateObjectName(dotparent, cp.drainStyle);

        if (saveManager != null) saveManager.hasUnsavedChanges = true;
        return cp;
    }

    /// <summary>
    /// Starts placing with a preset: each left click on the canvas places a chamber, joined to the
    /// previous one by a run unless the preset places single nodes. Shows the ghost chamber and
    /// the help prompts.
    /// </summary>
    public void StartNodePlacement(DrainPlan.RunPreset preset)
    {
        if (preset == null) return;
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        // A junction still being chosen on a run is given up.
        if (FocusedOverlay != null) FocusedOverlay.CancelBlindPreviewOnly();

        currentPreset = preset;
        placementType = IsNodePlacement(preset.category) ? preset.category : DrainPlan.PlacementType.Chamber;

        previousNode = null;
        currentNode = null;
        CurrentLine = null;
        CoreLine = null;
        currentRun = null;
        Branch = false;
        branchedNode = null;
        FocusedOverlay = null;
        connectFrom = null;
        connectPipeBlindPivot = null;
        wasConnectPipeBeforeBlind = false;
        pressStartedPlacing = false;

        ShowPlacementState();
    }

    /// <summary>
    /// Turns a chamber into a plain connection point where runs combine: no symbol, no label and
    /// no clicks of its own.
    /// </summary>
    public void MakeNodeConnectionPoint(ChamberProperties chamber)
    {
        if (chamber == null) return;

        chamber.isCombineNode = true;

        if (chamber.ChamberImage != null)
        {
            chamber.ChamberImage.enabled = false;
            chamber.ChamberImage.raycastTarget = false;
        }
        if (chamber.chamberButton != null) chamber.chamberButton.interactable = false;
        if (chamber.eventTrigger != null) chamber.eventTrigger.enabled = false;
        if (chamber.ReferenceText != null) chamber.ReferenceText.SetActive(false);
    }

    /// <summary>
    /// Ends the run being drawn on a blind point of another run: the blind point sits on the
    /// chosen lane and joins that run's chambers, and a new pipe runs from the previous chamber
    /// (or the connect-pipe start) to it. Recorded for undo. Placing then carries on with a new run.
    /// </summary>
    public void CreateBlindConnection(OverlayLine overlay, Vector3 logicalPosition, int laneIndex)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        lineController core = overlay != null ? overlay.GetComponentInParent<lineController>() : CoreLine;
        ChamberProperties from = wasConnectPipeBeforeBlind && connectPipeBlindPivot != null ? connectPipeBlindPivot : previousNode;

        if (core != null && from != null)
        {
            logicalPosition.z = 0f;
            Vector3 visualPosition = GetLanePoint(core, logicalPosition, laneIndex);

            DrainPlan.DrainConfig blindConfig = new DrainPlan.DrainConfig
            {
                drainStyle = DrainPlan.DrainStyle.None,
                sewerType = core.sewerType,
                styleColor = Color.black,
                styleSizeMM = new Vector2(200f, 200f),
                scaleMode = DrainPlan.ScaleMode.Fixed
            };

            ChamberProperties blind = CreateNode(visualPosition, blindConfig);
            blind.ChamberBlind = true;
            blind.blindTargetLane = laneIndex;
            blind.blindLogicalPosition = logicalPosition;
            blind.blindTargetCoreLineCode = core.code;
            blind.linecode = core.code;
            blind.line = core;

            // The blind point joins the run it sits on, between the chambers either side of it.
            core.dots.Insert(GetInsertIndex(core, logicalPosition), blind);
            blind.LineControllers.Add(core);

            lineController pipe = ConnectNodes(from, blind, currentPreset);
            pipe.blindline = true;
            blind.blindlinecode = pipe.code;

            core.RebuildOverlays();
            RecordNodeCreated(blind, pipe, "[Chamber] Blind Connection Created");
        }

        DrainPlan.PlacementType resume = wasConnectPipeBeforeBlind
            ? DrainPlan.PlacementType.ConnectPipe
            : (currentPreset != null && IsNodePlacement(currentPreset.category) ? currentPreset.category : DrainPlan.PlacementType.Chamber);

        EndRun();

        wasConnectPipeBeforeBlind = false;
        connectFrom = null;
        connectPipeBlindPivot = null;
        FocusedOverlay = null;
        CoreLine = null;
        hoveredOverlayLine = null;
        connectPipeLineHovering = false;
        isoverlayhover = false;
        placementType = resume;
        lastConnectionFrame = Time.frameCount;

        ShowPlacementState();
    }

    // ── Helpers ───────────────────────────────────────────────────────────

    /// <summary>Snapped cursor, a full preview with the ghost chamber, and the drainage help prompts.</summary>
    private void ShowPlacementState()
    {
        if (app == null) return;

        app.cursor.SetGridCursor(CursorManager.Mode.None, modeFollow: CursorManager.FollowMode.Snapped);
        if (app.drainagePreviewHandler != null)
        {
            app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.Full);
            app.drainagePreviewHandler.ToggleChamberPreview(true);
        }
        if (app.drainToolbar != null) app.drainToolbar.DrainageHelpPrompts(true);
    }

    private bool IsPlacingNodes()
    {
        return IsNodePlacement(placementType);
    }

    private static bool IsNodePlacement(DrainPlan.PlacementType type)
    {
        return type == DrainPlan.PlacementType.Chamber || type == DrainPlan.PlacementType.Feature
            || type == DrainPlan.PlacementType.Tank || type == DrainPlan.PlacementType.Line
            || type == DrainPlan.PlacementType.NodeOnly;
    }

    /// <summary>
    /// A click places a chamber only on the open canvas: not over a chamber, a run or a label,
    /// and not while another object is being handled.
    /// </summary>
    private bool CanPlaceHere()
    {
        if (NodeHovering || isoverlayhover) return false;
        if (app.penCanvas != null && !app.penCanvas.ishovering) return false;
        if (app.panScript != null && app.panScript.InteractingObj != null) return false;
        return true;
    }

    private Vector3 GetPlacementPosition()
    {
        Vector3 position = app.cursor != null && app.cursor.worldCursor != null
            ? app.cursor.worldCursor.position
            : Camera.main.ScreenToWorldPoint(Input.mousePosition);
        position.z = 0f;
        return position;
    }

    /// <summary>Places one chamber of the preset and joins it to the previous one.</summary>
    private void PlaceNode(Vector3 position)
    {
        ChamberProperties created = CreateNode(position, BuildNodeConfig(currentPreset));

        lineController newLine = null;
        if (previousNode != null && placementType != DrainPlan.PlacementType.NodeOnly)
        {
            newLine = ConnectNodes(previousNode, created, currentPreset);
            CurrentLine = newLine;
        }

        RecordNodeCreated(created, newLine, created.GetComponentInParent<AcoScript>() != null ? "[Aco] Created" : "[Chamber] Created");

        currentNode = created;
        // Single nodes stand alone; otherwise the next chamber continues the run from this one.
        previousNode = placementType == DrainPlan.PlacementType.NodeOnly ? null : created;

        if (app.drainagePreviewHandler != null) app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.Full);
    }

    /// <summary>A new config holding the same settings, which can be changed without changing the original.</summary>
    public static DrainPlan.DrainConfig CopyConfig(DrainPlan.DrainConfig source)
    {
        return new DrainPlan.DrainConfig
        {
            drainStyle = source.drainStyle,
            sewerType = source.sewerType,
            placementType = source.placementType,
            styleColor = source.styleColor,
            styleSizeMM = source.styleSizeMM,
            DisplaySizemm = source.DisplaySizemm,
            scaleMode = source.scaleMode,
            routingMode = source.routingMode,
            useCustomNodePosition = source.useCustomNodePosition,
            nodeLocalPosition = source.nodeLocalPosition
        };
    }

    /// <summary>
    /// The chamber config for a preset: the library entry of its style, with the preset's sewer
    /// type and, where set, its own colour and size.
    /// </summary>
    private DrainPlan.DrainConfig BuildNodeConfig(DrainPlan.RunPreset preset)
    {
        DrainPlan.DrainStyle style = preset != null ? preset.selectedStyle : DrainPlan.DrainStyle.MH_Square_Filled;
        DrainPlan.DrainConfig library = styleLibrary != null ? styleLibrary.GetStyle(style) : null;

        // The library holds each entry under its own style, so a copy of it has this style.
        DrainPlan.DrainConfig config = library != null ? CopyConfig(library) : new DrainPlan.DrainConfig
        {
            drainStyle = style,
            styleColor = Color.black,
            styleSizeMM = new Vector2(1200f, 1200f)
        };

        if (preset != null)
        {
            if (preset.sewerType != DrainPlan.SewerType.None && preset.sewerType != DrainPlan.SewerType.Auto)
                config.sewerType = preset.sewerType;
            if (preset.chamberColor != Color.clear) config.styleColor = preset.chamberColor;
            if (preset.chamberSizeMM != Vector2.zero) config.styleSizeMM = preset.chamberSizeMM;
        }

        return config;
    }

    /// <summary>
    /// Joins two chambers by a new run (LinePrefab) in the current run container, styled by the
    /// preset's pipe settings and coloured by sewer type.
    /// </summary>
    private lineController ConnectNodes(ChamberProperties from, ChamberProperties to, DrainPlan.RunPreset preset)
    {
        SaveManager saveManager = app.saveManager != null ? app.saveManager : FindFirstObjectByType<SaveManager>();

        DrainPlan.SewerType sewer = preset != null ? preset.sewerType : from.sewerType;
        if (sewer == DrainPlan.SewerType.None || sewer == DrainPlan.SewerType.Auto) sewer = from.sewerType;

        if (currentRun == null) currentRun = CreateRun();

        GameObject lineObj = Instantiate(saveManager.LinePrefab, currentRun);
        lineObj.transform.localPosition = Vector3.zero;
        lineObj.transform.localRotation = Quaternion.identity;
        lineObj.transform.localScale = Vector3.one;
        if (!lineObj.activeSelf) lineObj.SetActive(true);
        lineObj.name = from.gameObject.name + "-" + to.gameObject.name;

        lineController lc = lineObj.GetComponent<lineController>();
        lc.code = from.GenerateRandomString();
        lc.sewerType = sewer;
        lc.isbranched = Branch && from == branchedNode;
        lc.dots.Clear();
        lc.dots.Add(from);
        lc.dots.Add(to);

        DrainPlan.LineConfig cfg = preset != null && preset.lineConfig != null ? preset.lineConfig : new DrainPlan.LineConfig
        {
            lineThickness = 2f,
            lineColor = Color.black,
            numberOfPipes = 1,
            direction = DrainPlan.Direction.Downstream,
            arrowCount = 1,
            arrowSize = 7.5f
        };

        lc.ApplyPipeStyle(cfg.lineThickness > 0f ? cfg.lineThickness : 2f, cfg.lineType, GetSewerColour(sewer, cfg),
            Mathf.Max(1, cfg.numberOfPipes), cfg.direction, cfg.arrowType, Mathf.Max(1, cfg.arrowCount),
            cfg.arrowSize > 0f ? cfg.arrowSize : 7.5f);

        foreach (ChamberProperties dot in lc.dots)
        {
            if (!dot.LineControllers.Contains(lc)) dot.LineControllers.Add(lc);
            if (dot.line == null)
            {
                dot.line = lc;
                dot.linecode = lc.code;
            }
        }

        lc.RebuildOverlays();
        return lc;
    }

    /// <summary>
    /// Foul, storm and combined runs take the drawing's sewer colours; other runs, or a sewer
    /// colour never set, take the preset's pipe colour.
    /// </summary>
    private Color GetSewerColour(DrainPlan.SewerType sewer, DrainPlan.LineConfig cfg)
    {
        Color colour = cfg != null ? cfg.lineColor : Color.black;

        switch (sewer)
        {
            case DrainPlan.SewerType.Foul: if (FoulColour.a > 0f) colour = FoulColour; break;
            case DrainPlan.SewerType.Storm: if (StormColour.a > 0f) colour = StormColour; break;
            case DrainPlan.SewerType.Combined: if (CombinedColour.a > 0f) colour = CombinedColour; break;
        }

        if (colour.a <= 0f) colour = Color.black;
        return colour;
    }

    /// <summary>A new run container under the line parent, named RunNN by the drawing's rule.</summary>
    private Transform CreateRun()
    {
        int index = 1;
        foreach (Transform child in lineparent)
        {
            if (child.name.StartsWith("Run")) index++;
        }

        string name = $"Run{index:00}";
        while (lineparent.Find(name) != null) name = $"Run{++index:00}";

        GameObject run = new GameObject(name);
        run.transform.SetParent(lineparent, false);
        run.transform.localPosition = Vector3.zero;
        return run.transform;
    }

    /// <summary>Records the new chamber, with the run that reached it, as one undoable create.</summary>
    private void RecordNodeCreated(ChamberProperties created, lineController newLine, string actionName)
    {
        if (ActionManager.Instance == null || SaveBuildManagerNamespace.SaveBuildManager.Instance == null) return;

        SaveBuildManagerNamespace.SaveBuildManager sbm = SaveBuildManagerNamespace.SaveBuildManager.Instance;
        ActionManager.RunAwareDotPayload payload = new ActionManager.RunAwareDotPayload
        {
            dotJson = sbm.SaveDotToJson(created.gameObject, false)
        };

        if (newLine != null)
        {
            payload.lineJsons.Add(sbm.SaveLineToJson(newLine));
            Transform run = newLine.transform.parent;
            payload.lineRunNames.Add(run != null ? run.name : string.Empty);
            payload.lineRunTypes.Add(newLine.sewerType);
            if (run != null) payload.runContainerLocalPosition = run.localPosition;
        }

        bool isChannel = created.GetComponentInParent<AcoScript>() != null;
        ActionManager.Instance.AddAction(actionName, ActionManager.ActionType.Create, JsonUtility.ToJson(payload), isChannel ? "Aco" : "Chamber");
    }

    /// <summary>Ends the run being drawn; placing goes on and the next click starts a new run.</summary>
    private void EndRun()
    {
        previousNode = null;
        CurrentLine = null;
        currentRun = null;
        Branch = false;
        branchedNode = null;

        if (app != null && app.drainagePreviewHandler != null)
            app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.Full);
    }

    /// <summary>Stops placing: no ghost, default cursor, prompts cleared.</summary>
    private void ExitPlacement()
    {
        EndRun();
        placementType = DrainPlan.PlacementType.None;
        currentNode = null;
        connectFrom = null;
        if (app.interfaceManager != null && app.interfaceManager.connectPipeBar != null) app.interfaceManager.connectPipeBar.SetActive(false);
        hasInsertNodeLineConfig = false;
        insertNodeLineHovering = false;
        insertNodeHoveredOverlay = null;
        pressStartedPlacing = false;

        if (app.drainagePreviewHandler != null) app.drainagePreviewHandler.EndPreview();
        app.cursor.Default();
        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);
    }

    /// <summary>The point of the given lane nearest the logical (centre-line) position.</summary>
    private Vector3 GetLanePoint(lineController core, Vector3 logicalPosition, int laneIndex)
    {
        System.Collections.Generic.List<LineRenderer> lanes = core.GetAllActiveLines();
        if (core.lineCount <= 1 || laneIndex < 0 || laneIndex >= lanes.Count || lanes[laneIndex] == null)
            return logicalPosition;

        LineRenderer lane = lanes[laneIndex];
        lineController.ClosestPointOnLine(lane, logicalPosition, false, out _, out Vector3 best, out _);
        best.z = 0f;
        return best;
    }

    /// <summary>Where a point on the centre line falls in the run's chamber order.</summary>
    private int GetInsertIndex(lineController core, Vector3 logicalPosition)
    {
        LineRenderer centre = core.lineRenderer;
        if (centre == null || centre.positionCount < 2) return Mathf.Max(0, core.dots.Count - 1);

        lineController.ClosestPointOnLine(centre, logicalPosition, false, out int bestSegment, out _, out _);
        return Mathf.Min(bestSegment + 1, core.dots.Count);
    }
}
