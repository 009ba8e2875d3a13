// The drainage part of the scene: the chamber and channel (Aco) prefabs, the run prefab (lineController and
// centre LineRenderer, with its overlay strip, pipe label and arrow templates), the blind point, the ghost chamber and
// pipe of the preview, the style library (DrainPlan.DefaultStyleLibrary), the sewer colours, the run presets of
// the drains toolbar and the legacy channel placer (DrainageFeature).
using System;

public partial class Scene
{
    static partial void BuildDrainage(Scene s)
    {
        var root = s.DrawingPrefab;
        var ctx = root.GetComponent<WorkspaceContext>();
        var save = root.GetComponent<SaveManager>();
        var tool = ctx.drainageTool;

        // ---- parents, shared with SaveManager (runs first, so chambers lie over their pipes) ----
        tool.lineparent = save.LineParent != null ? save.LineParent : s.DrawingParent("LineParent");
        tool.dotparent = save.DotParent != null ? save.DotParent : s.DrawingParent("DotParent");
        tool.DefectParent = save.DefectParent != null ? save.DefectParent : s.DrawingParent("DefectParent");
        save.DotParent = tool.dotparent;
        save.LineParent = tool.lineparent;
        save.DefectParent = tool.DefectParent;

        // ---- style library and sewer colours ----
        var library = DrainPlan.DefaultStyleLibrary.Create();
        tool.styleLibrary = library;
        var toolbar = s.Find<DrainsToolbar>();
        if (toolbar != null) toolbar.styleLibrary = library;
        tool.FoulColour = new Color(0.85f, 0.1f, 0.1f, 1f);
        tool.StormColour = new Color(0.1f, 0.3f, 0.9f, 1f);
        tool.CombinedColour = new Color(0.55f, 0.2f, 0.65f, 1f);

        // ---- prefabs ----
        var blind = BlindPointPrefab(s);
        save.DotPrefab = ChamberPrefab(s);
        save.AcoPrefab = AcoPrefab(s);
        save.LinePrefab = RunPrefab(s, blind);

        // ---- the ghost chamber and pipe ----
        var preview = ctx.drainPreviewHandler;
        var ghost = Ui("ChamberPreview", preview.transform, typeof(Image));
        ghost.GetComponent<Image>().raycastTarget = false;
        ghost.SetActive(false);
        preview.chamberPreview = (RectTransform)ghost.transform;
        var ghostLine = Obj("LinePreview", preview.transform, typeof(LineRenderer));
        ghostLine.GetComponent<LineRenderer>().positionCount = 0;
        ghostLine.SetActive(false);
        preview.linePreview = ghostLine.GetComponent<LineRenderer>();

        // ---- the legacy channel placer ----
        var feature = Ui("DrainageFeature", root.transform, typeof(DrainageFeature)).GetComponent<DrainageFeature>();
        feature.AcoPrefab = save.AcoPrefab;
        feature.DrainsParent = tool.dotparent;

        if (toolbar != null) RunPresets(toolbar);
    }

    /// <summary>The chamber label (Ref and IL lines, borders and highlight) and the symbol's parts, shared by a
    /// chamber and a channel's Point.</summary>
    static ChamberProperties ChamberBody(GameObject go)
    {
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(17.28f, 17.28f);
        var image = go.GetComponent<Image>();
        image.color = Color.black;
        var button = go.GetComponent<Button>();
        button.targetGraphic = image;
        var trigger = go.GetComponent<EventTrigger>();

        var cp = go.GetComponent<ChamberProperties>();
        cp.chamberButton = button;
        cp.ChamberImage = image;
        cp.VisualGraphic = image;
        cp.eventTrigger = trigger;
        cp.chamberColor = Color.black;
        cp.ChamberSelectedColor = new Color(1f, 0.8f, 0f, 1f);

        var node = Ui("Node", rt, typeof(Image));
        ((RectTransform)node.transform).sizeDelta = new Vector2(2f, 2f);
        node.GetComponent<Image>().raycastTarget = false;
        node.GetComponent<Image>().enabled = false;
        cp.node = node.GetComponent<Image>();

        // The symbol's outline: hit-tested only while connections are edited.
        var outline = Ui("Outline", rt, typeof(ShapeOutline));
        ((RectTransform)outline.transform).sizeDelta = rt.sizeDelta;
        var shape = outline.GetComponent<ShapeOutline>();
        shape.raycastTarget = false;
        shape.OutlineVisible = false;
        cp.shapeRenderer = shape;

        var box = Ui("SelectedBox", rt, typeof(Image));
        box.GetComponent<Image>().raycastTarget = false;
        box.SetActive(false);
        cp.selectedBox = box;

        foreach (var name in new[] { "AttachPointA", "AttachPointB" })
        {
            var ap = Ui(name, rt, typeof(Image));
            ap.GetComponent<Image>().raycastTarget = false;
            ap.GetComponent<Image>().enabled = false;
            if (name == "AttachPointA") cp.AttachPointA = ap; else cp.AttachPointB = ap;
        }

        // The label: the Ref line over the IL line, beyond the symbol's top-right corner from its bottom-left one.
        // PropertiesScript sizes it and sets the IL line under the Ref line; an empty IL line has no height.
        var label = Ui("ReferenceText", rt, typeof(PropertiesScript));
        ((RectTransform)label.transform).pivot = Vector2.zero;
        ((RectTransform)label.transform).sizeDelta = new Vector2(40f, 8f);
        ((RectTransform)label.transform).localPosition = new Vector3(10.64f, 10.64f, 0f);
        var ps = label.GetComponent<PropertiesScript>();
        ps.cmproperties = cp;
        ps.RefInputField = LabelField("RefInputField", "Ref", label.transform, 8f, ps);
        ps.ILInputField = LabelField("ILInputField", "IL", label.transform, 0f, ps);
        var borders = Ui("Borders", label.transform, typeof(Image));
        borders.GetComponent<Image>().raycastTarget = false;
        borders.SetActive(false);
        var selected = Ui("TextSelected", label.transform, typeof(Image));
        selected.GetComponent<Image>().raycastTarget = false;
        selected.GetComponent<Image>().color = Color.yellow;
        selected.SetActive(false);
        ps.Selected = selected;

        cp.textProperties = ps;
        cp.ReferenceInputField = ps.RefInputField;
        cp.ILInputField = ps.ILInputField;
        cp.ReferenceText = label;
        cp.Borders = borders;
        cp.TextSelected = selected;
        return cp;
    }

    /// <summary>A line of the chamber label: its background (hidden while the other line is edited) and its text, which
    /// fills it, take the clicks that focus it, and a drag begun on it moves the label; an empty label takes its size
    /// from the hint. It spans the label's width from the label's top edge down.</summary>
    static TMP_InputField LabelField(string name, string hint, Transform parent, float height, PropertiesScript ps)
    {
        var go = Ui(name, parent, typeof(Image), typeof(TMP_InputField));
        Trigger(go, EventTriggerType.BeginDrag, ps, "Drag");
        Trigger(go, EventTriggerType.EndDrag, ps, "Drop");
        var rt = (RectTransform)go.transform;
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = Vector2.one;
        rt.pivot = new Vector2(0.5f, 1f);
        rt.sizeDelta = new Vector2(0f, height);
        rt.anchoredPosition = Vector2.zero;
        var field = go.GetComponent<TMP_InputField>();
        var text = Ui("Text", go.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        text.fontSize = 6f;
        text.color = Color.black;
        Stretch(text.gameObject);
        var placeholder = Ui("Placeholder", go.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        placeholder.fontSize = 6f;
        placeholder.raycastTarget = false;
        placeholder.text = hint;
        field.textComponent = text;
        field.placeholder = placeholder;
        return field;
    }

    /// <summary>The chamber (DotPrefab): a symbol that takes clicks and drags, tagged Chamber.</summary>
    static GameObject ChamberPrefab(Scene s)
    {
        var go = s.NewPrefab("Chamber", true, typeof(Image), typeof(Button), typeof(EventTrigger), typeof(ChamberProperties));
        go.tag = "Chamber";
        var cp = ChamberBody(go);
        // Pointer down starts moving the chamber, pointer up drops it (and records the move).
        Trigger(go, EventTriggerType.PointerDown, cp, "Drag");
        Trigger(go, EventTriggerType.PointerUp, cp, "Drop");
        return go;
    }

    /// <summary>The channel (AcoPrefab): the wrapper graphic with its transform box and the Point chamber that runs
    /// attach to (inactive until placed).</summary>
    static GameObject AcoPrefab(Scene s)
    {
        var go = s.NewPrefab("Aco", true, typeof(Image), typeof(Button), typeof(AcoScript));
        go.tag = "Aco";
        ((RectTransform)go.transform).sizeDelta = new Vector2(14.4f, 2.16f);
        var image = go.GetComponent<Image>();
        image.color = Color.black;
        go.GetComponent<Button>().targetGraphic = image;
        var aco = go.GetComponent<AcoScript>();
        aco.graphic = image;

        var point = Ui("Point", go.transform, typeof(Image), typeof(Button), typeof(EventTrigger), typeof(ChamberProperties));
        ChamberBody(point);
        point.SetActive(false);
        aco.Point = point.GetComponent<ChamberProperties>();
        aco.PointArea = Ui("PointArea", go.transform);
        var box = Ui("TransformBox", go.transform);
        box.SetActive(false);
        aco.transformBox = box;
        return go;
    }

    /// <summary>The blind point OverlayLine slides along a run while a junction is chosen.</summary>
    static GameObject BlindPointPrefab(Scene s)
    {
        var go = s.NewPrefab("BlindPoint", true, typeof(Image));
        ((RectTransform)go.transform).sizeDelta = new Vector2(3f, 3f);
        go.GetComponent<Image>().color = Color.black;
        go.GetComponent<Image>().raycastTarget = false;
        return go;
    }

    /// <summary>
    /// The run (LinePrefab): lineController and the centre LineRenderer on the root; the child "Overlay" builds the
    /// overlay strip (AddOverlayToLineRenderer) and the flow arrows (ArrowLineRenderer). The strip (OverlayLine, its
    /// button and hover trigger, with the pipe label "Reference" inside) and the arrow are inactive templates under
    /// "Templates", so that their references to the run's own line are copied with each run.
    /// </summary>
    static GameObject RunPrefab(Scene s, GameObject blindPoint)
    {
        var go = s.NewPrefab("Line", true, typeof(LineRenderer), typeof(lineController));
        var lr = go.GetComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.startWidth = 2f;
        lr.endWidth = 2f;
        lr.positionCount = 0;
        var lc = go.GetComponent<lineController>();
        lc.lineRenderer = lr;
        lc.lineSpacing = 1f;

        var overlayHolder = Ui("Overlay", go.transform, typeof(AddOverlayToLineRenderer), typeof(ArrowLineRenderer));
        var templates = Ui("Templates", go.transform);
        templates.SetActive(false);

        // ---- the overlay strip ----
        var strip = Ui("OverlayStrip", templates.transform, typeof(Image), typeof(Button), typeof(EventTrigger), typeof(OverlayLine));
        var stripImage = strip.GetComponent<Image>();
        stripImage.color = new Color(1f, 1f, 1f, 0.01f);
        var stripButton = strip.GetComponent<Button>();
        stripButton.targetGraphic = stripImage;
        var overlay = strip.GetComponent<OverlayLine>();
        overlay.Line = lr;
        overlay.lineobj = go;
        overlay.BlindPoint_Prefab = blindPoint;
        overlay.OverlayGlow = strip;
        overlay.OverlayBttn = stripButton;
        overlay.SelectedColor = new Color(1f, 0.8f, 0f, 0.35f);
        overlay.DisabledColor = new Color(1f, 1f, 1f, 0.01f);
        stripButton.onClick.AddPersistentListener(overlay, "Click", PersistentListenerMode.Void);
        Trigger(strip, EventTriggerType.PointerEnter, overlay, "PipeHover");
        Trigger(strip, EventTriggerType.PointerExit, overlay, "ExitPipeHover");

        // ---- the pipe label ----
        var reference = Ui("Reference", strip.transform, typeof(ReferenceScript));
        var rs = reference.GetComponent<ReferenceScript>();
        // A drag begun on it moves it (ReferenceScript drops it on release), a click opens it for editing.
        Trigger(reference, EventTriggerType.BeginDrag, rs, "Drag");
        Trigger(reference, EventTriggerType.PointerClick, rs, "OnClick");
        var refBox = Ui("Box", reference.transform, typeof(Image));
        refBox.GetComponent<Image>().color = Color.white;
        ((RectTransform)refBox.transform).sizeDelta = new Vector2(30f, 10f);
        var pipeRef = Ui("PipeReference", refBox.transform, typeof(Image), typeof(TMP_InputField));
        var pipeField = pipeRef.GetComponent<TMP_InputField>();
        var textArea = Ui("TextArea", pipeRef.transform);
        var pipeText = Ui("Text", textArea.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        pipeText.fontSize = 6f;
        pipeText.color = Color.black;
        pipeField.textComponent = pipeText;
        pipeField.textViewport = (RectTransform)textArea.transform;
        pipeRef.GetComponent<Image>().enabled = false;
        var border = Ui("Border", refBox.transform, typeof(Image));
        border.GetComponent<Image>().raycastTarget = false;
        border.SetActive(false);
        rs.PipeReference = pipeField;
        rs.ReferenceBox = (RectTransform)refBox.transform;
        rs.Border = border;
        rs.BindedOverlay = strip;
        rs.dot1 = strip;
        rs.dot2 = strip;
        overlay.BindedRef = reference;

        // ---- the flow arrow ----
        var arrow = Ui("Arrow", templates.transform, typeof(Image));
        arrow.GetComponent<Image>().raycastTarget = false;
        arrow.GetComponent<Image>().color = Color.black;

        var creator = overlayHolder.GetComponent<AddOverlayToLineRenderer>();
        creator.lineRenderer = lr;
        creator.overlayPrefab = strip;
        creator.referencePrefab = reference;
        var arrows = overlayHolder.GetComponent<ArrowLineRenderer>();
        arrows.lineRenderer = lr;
        arrows.lc = lc;
        arrows.arrowPrefab = arrow;
        lc.arrowlinerenderer = arrows;
        return go;
    }

    /// <summary>The drains toolbar's run presets, as its Inspector list held them: a foul, a storm and a combined
    /// (two-pipe) run. The toolbar makes a card for each, whose start button calls StartRunFromPreset.</summary>
    static void RunPresets(DrainsToolbar toolbar)
    {
        toolbar.runPresets.Clear();
        toolbar.runPresets.Add(new DrainPlan.RunPreset("Foul Run", DrainPlan.PlacementType.Chamber,
            DrainPlan.DrainStyle.MH_Square_Filled, DrainPlan.SewerType.Foul, RunLine(new Color(0.85f, 0.1f, 0.1f, 1f), 1)));
        toolbar.runPresets.Add(new DrainPlan.RunPreset("Storm Run", DrainPlan.PlacementType.Chamber,
            DrainPlan.DrainStyle.MH_Circle_Filled, DrainPlan.SewerType.Storm, RunLine(new Color(0.1f, 0.3f, 0.9f, 1f), 1)));
        toolbar.runPresets.Add(new DrainPlan.RunPreset("Combined Run", DrainPlan.PlacementType.Chamber,
            DrainPlan.DrainStyle.MH_Square_Outline, DrainPlan.SewerType.Combined, RunLine(new Color(0.55f, 0.2f, 0.65f, 1f), 2)));
    }

    static DrainPlan.LineConfig RunLine(Color colour, int pipes)
    {
        return new DrainPlan.LineConfig
        {
            lineType = DrainPlan.LineType.Default,
            lineThickness = 2f,
            lineColor = colour,
            numberOfPipes = pipes,
            direction = DrainPlan.Direction.Downstream,
            arrowType = DrainPlan.ArrowType.Default,
            arrowCount = 1,
            arrowSize = 7.5f
        };
    }
}
