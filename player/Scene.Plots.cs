// The plots, bushes and trees, roads and inserted pictures part of the scene: the plot base and its corner
// points, the bush/tree asset, the 15 road pieces with their snap points, the inserted picture, the plot lock/delete
// prompts, the road picker (RoadToolSelector) and the road style panel (StyleEditor + RoadStyleEditor).
using System;
using System.Collections.Generic;

public partial class Scene
{
    static partial void BuildPlots(Scene s)
    {
        var ctx = s.DrawingPrefab.GetComponent<WorkspaceContext>();
        // Run-time state: the plot's current fill object and its preview line (found from the parent in Awake), the
        // plot being edited, the road being restyled.
        KeepEmpty(typeof(LineGenerator), "meshObject", "ghostlinerenderer");
        KeepEmpty(typeof(PlotManager), "currentplot");
        KeepEmpty(typeof(RoadStyleEditor), "targetRoad");
        var save = s.DrawingPrefab.GetComponent<SaveManager>();

        // ---- plots: the parent holds the preview line (LineGenerator's ghost line) ----
        var plotParent = save.PlotParent != null ? save.PlotParent : s.DrawingParent("PlotParent");
        save.PlotParent = plotParent;
        var ghost = plotParent.GetComponent<LineRenderer>() ?? plotParent.gameObject.AddComponent<LineRenderer>();
        ghost.positionCount = 0;

        var point = PlotPointPrefab(s);
        var plot = PlotPrefab(s);
        var plotTool = ctx.plotTool;
        plotTool.ParentPlots = plotParent;
        plotTool.PointPrefab = point;
        plotTool.PlotPrefab = plot;
        save.PlotBasePrefab = plot;
        save.PointPrefab = point;

        s.DrawingToolButton("Plot", plotTool, nameof(PlotTool.BeginPlotTool));
        PlotPrompts(s);

        // ---- bushes and trees ----
        // FoliageParent sits in the group "Foliage", which LayerScript's environment switch shows and hides.
        var foliage = save.FoliageParent != null ? save.FoliageParent : s.GroupedParent("Foliage", "FoliageParent");
        save.FoliageParent = foliage;
        var asset = AssetPrefab(s);
        var assetTool = ctx.assetTool;
        assetTool.AssetPrefab = asset;
        assetTool.foliageParent = foliage;
        assetTool.Bush = BlankSprite("Bush");
        assetTool.Tree = BlankSprite("Tree");
        assetTool.shadowcol = new Color(0f, 0f, 0f, 0.4f);
        save.AssetPrefab = asset;
        save.BushSprite = assetTool.Bush;
        save.TreeSprite = assetTool.Tree;
        s.DrawingToolButton("Bush", assetTool, nameof(AssetTool.AddBush));
        s.DrawingToolButton("Tree", assetTool, nameof(AssetTool.AddTree));

        // ---- roads ----
        var roadParent = save.RoadParent != null ? save.RoadParent : s.DrawingParent("RoadParent");
        save.RoadParent = roadParent;
        var roadTool = ctx.roadTool;
        roadTool.RoadParent = roadParent;
        roadTool.Straight_Road_T = RoadPrefab(s, "Road_Straight_T", RoadPiece.Straight);
        roadTool.Bend_90_Road_T = RoadPrefab(s, "Road_bend_90_T", RoadPiece.Bend90);
        roadTool.Bend_45_Road_T = RoadPrefab(s, "Road_bend_45_T", RoadPiece.Bend45);
        roadTool.T_Junction_Road_T = RoadPrefab(s, "Road_T_Junction_T", RoadPiece.TJunction);
        roadTool.Cross_Intersection_Road_T = RoadPrefab(s, "Cross_Intersection_Road_T", RoadPiece.Cross);
        roadTool.Straight_Road_D = RoadPrefab(s, "Road_Straight_D", RoadPiece.Straight);
        roadTool.Bend_90_Road_D = RoadPrefab(s, "Road_bend_90_D", RoadPiece.Bend90);
        roadTool.Bend_45_Road_D = RoadPrefab(s, "Road_bend_45_D", RoadPiece.Bend45);
        roadTool.T_Junction_Road_D = RoadPrefab(s, "Road_T_Junction_D", RoadPiece.TJunction);
        roadTool.Cross_Intersection_Road_D = RoadPrefab(s, "Cross_Intersection_Road_D", RoadPiece.Cross);
        roadTool.Straight_Road_B = RoadPrefab(s, "Road_Straight_B", RoadPiece.Straight);
        roadTool.Bend_90_Road_B = RoadPrefab(s, "Road_bend_90_B", RoadPiece.Bend90);
        roadTool.Bend_45_Road_B = RoadPrefab(s, "Road_bend_45_B", RoadPiece.Bend45);
        roadTool.T_Junction_Road_B = RoadPrefab(s, "Road_T_Junction_B", RoadPiece.TJunction);
        roadTool.Cross_Intersection_Road_B = RoadPrefab(s, "Cross_Intersection_Road_B", RoadPiece.Cross);
        // The state slots start empty; the wiring must not fill them.
        roadTool.RoadObj = null;

        RoadSelector(s);
        RoadStylePanel(s);

        // ---- inserted pictures ----
        var imageTool = ctx.insertImageTool;
        imageTool.insertedImageParent = s.DrawingParent("InsertedImageParent");
        imageTool.insertedImagePrefab = InsertedImagePrefab(s);
        s.DrawingToolButton("Picture", imageTool, nameof(InsertImageTool.BeginInsertImageTool));
    }

    // ------------------------------------------------------------------ helpers

    static GameObject PlotsButton(string name, Transform parent, UnityEngine.Object target, string method,
        PersistentListenerMode mode = PersistentListenerMode.Void, object arg = null)
        => ImageButton(name, parent, new Vector2(120f, 30f), target, method, mode, arg);

    // ------------------------------------------------------------------ plots

    static GameObject PlotPointPrefab(Scene s)
    {
        var pps = PointPrefab<PlotPointScript>(s, "PlotPoint", "PlotPoint", 2.5f, "SelectPoint", out var button, out var curveGuide);
        pps.bttn = button;
        pps.normalPointColours = ColorBlock.defaultColorBlock;
        pps.CurvePointColours = PointColours(new Color(1f, 0.6f, 0f, 1f));
        pps.Default = BlankSprite("PlotPoint");
        pps.curvePoint = BlankSprite("PlotCurvePoint");
        pps.lineRenderer = curveGuide;
        return pps.gameObject;
    }

    static GameObject PlotPrefab(Scene s)
    {
        var root = s.NewPrefab("Plot", true, typeof(LineRenderer), typeof(LineGenerator), typeof(MeshClickHandler));
        root.tag = "Plot";
        var lg = root.GetComponent<LineGenerator>();
        var lr = root.GetComponent<LineRenderer>();
        lr.positionCount = 0;
        lr.startColor = Color.black;
        lr.endColor = Color.black;
        lg.LR = lr;
        lg.Points = new List<GameObject>();
        lg.material = SpriteMaterial("PlotInfill", new Color(0.85f, 0.92f, 0.8f, 1f));
        lg.default_outline = SpriteMaterial("Default_Outline", Color.black);
        lg.dashed_outline = SpriteMaterial("Dashed_Outline", Color.black);
        lg.dotted_outline = SpriteMaterial("Dotted_Outline", Color.black);
        lr.material = lg.default_outline;
        lg.isDefaultOutline = true;

        var rotate = PlotsButton("RotationButton", root.transform, lg, "StartRotate");
        ((RectTransform)rotate.transform).sizeDelta = new Vector2(4f, 4f);
        rotate.SetActive(false);
        lg.RotationButton = rotate;
        var orbit = SizedImage("RotationOrbit", root.transform, new Vector2(40f, 40f), false);
        orbit.SetActive(false);
        lg.RotationOrbit = orbit.GetComponent<Image>();
        return root;
    }

    /// <summary>PlotManager's lock/unlock prompt (with its delete button) and the delete confirmation.</summary>
    static void PlotPrompts(Scene s)
    {
        var pm = s.Find<PlotManager>();
        var lockOption = PlotsButton("LockPlotOption", pm.transform, pm, "LockPlot");
        pm.lockprompt = UiText("LockPrompt", lockOption.transform, "Lock Plot");
        PlotsButton("DeletePlot", lockOption.transform, pm, "PlotDeletePrompt");
        pm.LockPlotOption = lockOption;

        var check = Ui("PlotDeleteCheck", pm.transform, typeof(Image));
        ((RectTransform)check.transform).sizeDelta = new Vector2(300f, 120f);
        PlotsButton("Confirm", check.transform, pm, "PlotConfirmDelete");
        PlotsButton("Cancel", check.transform, check, "SetActive", PersistentListenerMode.Bool, false);
        pm.PlotDeleteCheck = check;
        pm.unlocked = BlankSprite("Unlocked");
        pm.locked = BlankSprite("Locked");
    }

    // ------------------------------------------------------------------ bushes and trees

    static GameObject AssetPrefab(Scene s)
    {
        var root = s.NewPrefab("Asset", true, typeof(Image), typeof(ShapeScript));
        root.tag = "Asset";
        ((RectTransform)root.transform).sizeDelta = new Vector2(50f, 50f);
        var shape = root.GetComponent<ShapeScript>();
        shape.Infil = root.GetComponent<Image>();
        shape.code = "";
        // As for the shapes: pointer down starts the move, pointer up ends it and selects.
        DragTriggers(root, shape);
        return root;
    }

    // ------------------------------------------------------------------ roads

    enum RoadPiece { Straight, Bend90, Bend45, TJunction, Cross }

    /// <summary>The ends of a piece (100 x 100, centred, so ends fall on the 25-unit grid), where its snap points sit.</summary>
    static Vector2[] RoadEnds(RoadPiece piece)
    {
        switch (piece)
        {
            case RoadPiece.Straight: return new[] { new Vector2(0f, 50f), new Vector2(0f, -50f) };
            case RoadPiece.Bend90: return new[] { new Vector2(0f, -50f), new Vector2(50f, 0f) };
            case RoadPiece.Bend45: return new[] { new Vector2(0f, -50f), new Vector2(35.36f, 35.36f) };
            case RoadPiece.TJunction: return new[] { new Vector2(-50f, 0f), new Vector2(50f, 0f), new Vector2(0f, -50f) };
            default: return new[] { new Vector2(0f, 50f), new Vector2(0f, -50f), new Vector2(-50f, 0f), new Vector2(50f, 0f) };
        }
    }

    static GameObject RoadPrefab(Scene s, string name, RoadPiece piece)
    {
        var root = s.NewPrefab(name, true, typeof(RoadScript), typeof(RotationScript), typeof(RoadSpriteClickHandler));
        root.tag = "Road";
        ((RectTransform)root.transform).sizeDelta = new Vector2(100f, 100f);
        var road = root.GetComponent<RoadScript>();
        road.code = "";

        // The surface: the clickable picture and its hit box.
        var graphic = SizedImage("RoadGraphic", root.transform, new Vector2(100f, 100f), true, typeof(BoxCollider2D));
        graphic.GetComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
        road.RoadGraphics = new List<GameObject> { graphic };
        root.GetComponent<RoadSpriteClickHandler>().FindChildColliders();

        var enclosure = SizedImage("Enclosure", root.transform, new Vector2(104f, 104f), false);
        enclosure.SetActive(false);
        road.enclosureParent = enclosure.transform;
        var outline = SizedImage("Outline", root.transform, new Vector2(102f, 102f), false);
        outline.SetActive(false);
        road.Outline = outline;
        var scalePoints = Ui("ScalePoints", root.transform);
        road.ScalePoints = scalePoints;
        road.Right = (RectTransform)SizedImage("Right", scalePoints.transform, new Vector2(2.5f, 2.5f), false).transform;
        road.Left = (RectTransform)SizedImage("Left", scalePoints.transform, new Vector2(2.5f, 2.5f), false).transform;
        road.Right.localPosition = new Vector3(50f, 0f, 0f);
        road.Left.localPosition = new Vector3(-50f, 0f, 0f);
        road.MovePrompt = Ui("MovePrompt", root.transform);
        road.SnapPoints = new List<SnapPointScript>();

        // Snap points are direct children (SnapPointScript takes its road from the parent).
        int i = 0;
        foreach (var end in RoadEnds(piece))
        {
            var sp = Ui("SnapPoint" + (i++), root.transform, typeof(SnapPointScript), typeof(CircleCollider2D));
            sp.tag = "SnapPoint";
            sp.transform.localPosition = new Vector3(end.x, end.y, 0f);
            // A piece one grid step (25) from a fit still finds the other end.
            sp.GetComponent<CircleCollider2D>().radius = 2f;
            sp.GetComponent<SnapPointScript>().checkRadius = 30f;
            if (road.SnapPoint == null) road.SnapPoint = sp.transform;
        }

        // The rotate handle (RotationScript), as on the shapes.
        var rs = root.GetComponent<RotationScript>();
        var prompt = SizedImage("RotatePrompt", root.transform, new Vector2(120f, 120f), false);
        rs.RotatePrompt = prompt;
        rs.rotateArea = Ui("RotateArea", prompt.transform);
        rs.centrePoint = Ui("CentrePoint", prompt.transform);
        var rotateButton = SizedImage("RotateButton", prompt.transform, new Vector2(8f, 8f), true);
        rs.rotateButton = rotateButton;
        RotateTriggers(rotateButton, rs);

        // A drag of the surface moves the piece; selection and hover come from RoadSpriteClickHandler's own hit
        // test, whose Select (in Update, after the press) resets the cursor, so the move starts with the drag.
        Trigger(root, EventTriggerType.BeginDrag, road, "Drag");
        Trigger(root, EventTriggerType.EndDrag, road, "NoDrag");
        return root;
    }

    /// <summary>The road picker of the toolbar: five piece buttons, style arrows and the content button.</summary>
    static void RoadSelector(Scene s)
    {
        var sel = Add<RoadToolSelector>(s.Canvas);
        var t = sel.transform;
        // A column on the left of the screen (x 280..400, y 530..890), clear of the side widgets, the map editor's left
        // arrow and its column on the right; the list of pieces opens below the toggle.
        ((RectTransform)t).anchoredPosition = new Vector2(-620f, 220f);
        sel.previewImage = SizedImage("PreviewImage", t, new Vector2(40f, 40f), false).GetComponent<Image>();
        ((RectTransform)sel.previewImage.transform).anchoredPosition = new Vector2(0f, 110f);
        sel.contentButton = PlotsButton("ContentButton", t, null, null).GetComponent<Button>();
        sel.prevButton = PlotsButton("PrevButton", t, null, null).GetComponent<Button>();
        sel.nextButton = PlotsButton("NextButton", t, null, null).GetComponent<Button>();
        Place(sel.prevButton.gameObject, 0f, 65f, 120f, 30f);
        Place(sel.contentButton.gameObject, 0f, 30f, 120f, 30f);
        Place(sel.nextButton.gameObject, 0f, -5f, 120f, 30f);
        var toggle = Ui("DropdownToggle", t, typeof(Image), typeof(CustomToggle));
        Place(toggle, 0f, -40f, 120f, 30f);
        toggle.GetComponent<CustomToggle>().targetGraphic = toggle.GetComponent<Image>();
        sel.dropdownToggle = toggle.GetComponent<CustomToggle>();
        var content = Ui("DropdownContent", t);
        ((RectTransform)content.transform).anchoredPosition = new Vector2(0f, -75f);
        // Closed until the toggle opens it.
        content.SetActive(false);
        sel.dropdownContent = content;
        // The toggle opens and closes the list of pieces.
        toggle.GetComponent<CustomToggle>().onValueChanged.AddPersistentListener(content, "SetActive");
        sel.straightButton = PlotsButton("Straight", content.transform, null, null).GetComponent<Button>();
        sel.tJunctionButton = PlotsButton("T_Junction", content.transform, null, null).GetComponent<Button>();
        sel.bend45Button = PlotsButton("Bend_45", content.transform, null, null).GetComponent<Button>();
        sel.bend90Button = PlotsButton("Bend_90", content.transform, null, null).GetComponent<Button>();
        sel.crossRoadButton = PlotsButton("Cross_Road", content.transform, null, null).GetComponent<Button>();
        foreach (Transform piece in content.transform) ((RectTransform)piece).anchoredPosition = new Vector2(0f, -35f * piece.GetSiblingIndex());
        sel.straightIcon = SizedImage("Icon", sel.straightButton.transform, new Vector2(20f, 20f), false).GetComponent<Image>();
        sel.tJunctionIcon = SizedImage("Icon", sel.tJunctionButton.transform, new Vector2(20f, 20f), false).GetComponent<Image>();
        sel.bend45Icon = SizedImage("Icon", sel.bend45Button.transform, new Vector2(20f, 20f), false).GetComponent<Image>();
        sel.bend90Icon = SizedImage("Icon", sel.bend90Button.transform, new Vector2(20f, 20f), false).GetComponent<Image>();
        sel.crossRoadIcon = SizedImage("Icon", sel.crossRoadButton.transform, new Vector2(20f, 20f), false).GetComponent<Image>();
    }

    /// <summary>
    /// The style panel: RoadStyleEditor reads its ShapeEditorScript from StyleEditor's own object, so StyleEditor
    /// sits on the ShapeEditorScript object; its road preset carries RoadStyleEditor.
    /// </summary>
    static void RoadStylePanel(Scene s)
    {
        var shapeEditor = s.Find<ShapeEditorScript>();
        var styleEditor = s.Find<StyleEditor>();
        if (styleEditor == null || styleEditor.gameObject != shapeEditor.gameObject)
        {
            if (styleEditor != null) UnityEngine.Object.DestroyImmediate(styleEditor.gameObject);
            styleEditor = shapeEditor.gameObject.AddComponent<StyleEditor>();
        }

        styleEditor.LinetypeToggle = shapeEditor.LineTypeField.GetComponent<Toggle>();
        styleEditor.LineThicknessToggle = shapeEditor.LineWeightField.GetComponent<Toggle>();
        var ui = Ui("StyleEditorUI", styleEditor.transform);
        ((RectTransform)ui.transform).sizeDelta = new Vector2(300f, 200f);
        styleEditor.StyleEditorUI = ui;
        var preset = Ui("RoadPreset", ui.transform, typeof(RoadStyleEditor));
        styleEditor.RoadPreset = preset;
        var rse = preset.GetComponent<RoadStyleEditor>();
        rse.styleEditor = styleEditor;
        rse.DefaultBttn = PlotsButton("DefaultBttn", preset.transform, rse, "SetStyleDefault", PersistentListenerMode.Bool, true).GetComponent<Button>();
        rse.TarmacButton = PlotsButton("TarmacButton", preset.transform, rse, "SetStyleTarmac", PersistentListenerMode.Bool, true).GetComponent<Button>();
        rse.BrickButton = PlotsButton("BrickButton", preset.transform, rse, "SetStyleBrick", PersistentListenerMode.Bool, true).GetComponent<Button>();
        var toggle = Ui("EncloseToggle", preset.transform, typeof(Image), typeof(Toggle));
        var tg = toggle.GetComponent<Toggle>();
        tg.targetGraphic = toggle.GetComponent<Image>();
        tg.onValueChanged.AddPersistentListener(rse, "ToggleEnclose", PersistentListenerMode.Void);
        rse.EncloseToggle = tg;
        rse.targetRoad = null;
    }

    // ------------------------------------------------------------------ inserted pictures

    static GameObject InsertedImagePrefab(Scene s)
    {
        var root = s.NewPrefab("Inserted Image", true, typeof(RawImage), typeof(InsertedImageScript),
            typeof(ScalePointScaler), typeof(RotationScript));
        var img = root.GetComponent<InsertedImageScript>();
        img.rawImage = root.GetComponent<RawImage>();
        img.code = "";
        // As for the shapes: pointer down starts the move, pointer up ends it and selects; and their transform box.
        DragTriggers(root, img);
        img.TransformBox = TransformBox(root);
        // The picture shows and hides its box itself (NoDrag, Drag, Deselect); its rotate prompt goes with the box, shown
        // on the pointer up that selects it, as a shape's Select does.
        var rs = root.GetComponent<RotationScript>();
        rs.RotatePrompt.transform.SetParent(img.TransformBox.transform, false);
        Trigger(root, EventTriggerType.PointerUp, rs, "EnableRotate");
        return root;
    }
}
