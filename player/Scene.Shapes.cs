// The shapes part of the scene: the square and circle shapes with their transform box (eight scale points
// and the rotate handle), the line shape and its points, the text box, and the dimension parts (bracket and label).
// Shapes share their parents with SaveManager: one Transform each.
using System;
using System.Collections.Generic;

public partial class Scene
{
    /// <summary>
    /// Builds the shape side of the drawing. It settles the five parents, reusing SaveManager's and
    /// creating any that are missing, and writes each into both SaveManager and the tool. It gives
    /// the line shape parent its preview line and builds the square, circle, line point, line, text
    /// box, bracket and dimension label prefabs. It adds a drawing tool button for Square, Circle,
    /// Line and Text that calls BeginShapeTool with that kind, then builds the style panel and the
    /// two text panels. Unlike BuildSaving's ?? steps, the prefab slots here are overwritten on
    /// every call.
    /// </summary>
    static partial void BuildShapes(Scene s)
    {
        var ctx = s.DrawingPrefab.GetComponent<WorkspaceContext>();
        var save = s.DrawingPrefab.GetComponent<SaveManager>();
        var tool = ctx.shape;

        // ---- parents: squares and circles share one group (LayerScript hides the group) ----
        var square = save.SquareParent != null ? save.SquareParent : s.GroupedParent("Shapes", "SquareParent");
        // Each parent falls back to a new one only when SaveManager holds none; squares and
        // circles go in the "Shapes" group, and the other three are plain drawing parents.
        var circle = save.CircleParent != null ? save.CircleParent : s.GroupedParent("Shapes", "CircleParent");
        var lines = save.LineShapeParent != null ? save.LineShapeParent : s.DrawingParent("LineShapeParent");
        var texts = save.TextBoxParent != null ? save.TextBoxParent : s.DrawingParent("TextBoxParent");
        var dims = save.DimensionParent != null ? save.DimensionParent : s.DrawingParent("DimensionParent");
        // Chained assignment hands one Transform to both SaveManager and the tool; the dimension
        // parent goes to the dimension tool the same way.
        save.SquareParent = tool.SquareParent = square;
        save.CircleParent = tool.CircleParent = circle;
        save.LineShapeParent = tool.LineParent = lines;
        save.TextBoxParent = tool.TextParent = texts;
        save.DimensionParent = ctx.dimTool.DimensionParent = dims;

        // The line shapes' parent holds the preview line drawn from the last point to the cursor.
        var preview = lines.GetComponent<LineRenderer>() ?? lines.gameObject.AddComponent<LineRenderer>();
        // A LineRenderer already on the parent is reused. Zero positions means the preview draws
        // nothing until points are set; it is 0.5 wide and black at half alpha.
        preview.positionCount = 0;
        preview.startWidth = preview.endWidth = 0.5f;
        preview.startColor = preview.endColor = new Color(0f, 0f, 0f, 0.5f);

        // ---- prefabs ----
        save.SquarePrefab = ShapePrefab(s, "Square", ShapeOutline.Shape.Square_Open);
        // Square and circle come from one builder and differ only in outline kind, both the open
        // variants.
        save.CirclePrefab = ShapePrefab(s, "Circle", ShapeOutline.Shape.Circle_Open);

        // One line point prefab object is shared by the shape tool and SaveManager.
        var point = LinePointPrefab(s);
        tool.PointPrefab = point;
        save.LinePointPrefab = point;
        // The line shape prefab goes only to SaveManager.
        save.LineBasePrefab = LineBasePrefab(s);

        save.TextBoxPrefab = TextBoxPrefab(s);

        // Bracket and label are each given to both the dimension tool and SaveManager.
        var bracket = BracketPrefab(s);
        var label = DimensionLabelPrefab(s);
        ctx.dimTool.BracketPrefab = save.BracketPrefab = bracket;
        ctx.dimTool.TextInputPrefab = save.TextPrefab_Dim = label;

        foreach (var kind in new[] { "Square", "Circle", "Line", "Text" })
            s.DrawingToolButton(kind, tool, nameof(ShapeTool.BeginShapeTool), kind);

        // Each of these three returns early when its component is not in the scene.
        ShapeEditorParts(s);
        TextPresetPanel(s);
        TextEditorPanel(s);
    }

    // ------------------------------------------------------------------ helpers

    static GameObject ShapesImage(string name, Transform parent, Vector2 size, bool raycast, Color color)
    {
        // SizedImage's image gets the given colour.
        var go = SizedImage(name, parent, size, raycast);
        go.GetComponent<Image>().color = color;
        return go;
    }

    /// <summary>Stretches rt over its parent (anchors 0..1, no offsets).</summary>
    static void Stretch(GameObject go)
    {
        var rt = (RectTransform)go.transform;
        // With anchors spanning 0..1, a zero sizeDelta and zero anchoredPosition, the rect matches
        // its parent's exactly.
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>Each scale point: its anchor on the box, its drag handler, and the direction of its resize cursor.</summary>
    static readonly (string name, Vector2 anchor, string drag, int angle)[] ScalePoints =
    {
        ("TopLeft", new Vector2(0f, 1f), "OnTopLeftDrag", 135),
        ("Top", new Vector2(0.5f, 1f), "OnTopDrag", 90),
        ("TopRight", new Vector2(1f, 1f), "OnTopRightDrag", 45),
        ("Right", new Vector2(1f, 0.5f), "OnRightDrag", 0),
        ("BottomRight", new Vector2(1f, 0f), "OnBottomRightDrag", -45),
        ("Bottom", new Vector2(0.5f, 0f), "OnBottomDrag", -90),
        ("BottomLeft", new Vector2(0f, 0f), "OnBottomLeftDrag", -135),
        ("Left", new Vector2(0f, 0.5f), "OnLeftDrag", 180),
    };

    /// <summary>
    /// The transform box on root (a shape, text box ...): eight scale points calling root's ScalePointScaler (and,
    /// with a ShapeScript, its dimension point handlers), and the rotate prompt with its button for RotationScript.
    /// </summary>
    static TransformBoxHandler TransformBox(GameObject root)
    {
        // Precondition: root carries ScalePointScaler and RotationScript, which are used without
        // checks. ShapeScript is optional and decides whether point handlers are added.
        // ShapePrefab and TextBoxPrefab call this after their components exist.
        var sps = root.GetComponent<ScalePointScaler>();
        var shape = root.GetComponent<ShapeScript>();
        var rs = root.GetComponent<RotationScript>();

        var box = Ui("TransformBox", root.transform, typeof(TransformBoxHandler));
        Stretch(box);
        var handler = box.GetComponent<TransformBoxHandler>();
        var pointsParent = Ui("ScalePoints", box.transform);
        Stretch(pointsParent);
        // The handler keeps the points' parent.
        handler.scalePointsParent = pointsParent.transform;

        // The angle is the resize cursor direction in degrees, 0 for Right and stepping by 45,
        // e.g. TopRight 45 and Left 180; Hover receives it as an Int.
        foreach (var (name, anchor, drag, angle) in ScalePoints)
        {
            // Each point is a 4 by 4 white image with raycast on, anchored at its anchor on the
            // box with zero offset, so TopLeft sits on the box's top left corner and Top on the
            // middle of the top edge.
            var p = ShapesImage(name, pointsParent.transform, new Vector2(4f, 4f), true, Color.white);
            var prt = (RectTransform)p.transform;
            prt.anchorMin = prt.anchorMax = anchor;
            prt.anchoredPosition = Vector2.zero;
            var b = p.AddComponent<Button>();
            b.targetGraphic = p.GetComponent<Image>();
            // A press starts the point's own drag handler on ScalePointScaler, a release calls
            // StopDrag, and enter and exit drive the hover.
            Trigger(p, EventTriggerType.PointerDown, sps, drag);
            Trigger(p, EventTriggerType.PointerUp, sps, "StopDrag");
            Trigger(p, EventTriggerType.PointerEnter, sps, "Hover", PersistentListenerMode.Int, angle);
            Trigger(p, EventTriggerType.PointerExit, sps, "ExitHover");
            if (shape != null)
            {
                // Only roots with a ShapeScript get these: click calls SelectPoint and enter calls
                // pointHover, both with the point object as Object argument.
                Trigger(p, EventTriggerType.PointerClick, shape, "SelectPoint", PersistentListenerMode.Object, p);
                Trigger(p, EventTriggerType.PointerEnter, shape, "pointHover", PersistentListenerMode.Object, p);
                Trigger(p, EventTriggerType.PointerExit, shape, "pointHoverExit");
            }
            // Only the four corners are stored on ScalePointScaler; the edge points reach it only
            // through their triggers.
            switch (name)
            {
                case "TopLeft": sps.TopleftPoint = p.transform; break;
                case "TopRight": sps.TopRightPoint = p.transform; break;
                case "BottomRight": sps.BottomRightPoint = p.transform; break;
                case "BottomLeft": sps.BottomLeftPoint = p.transform; break;
            }
        }
        // CenterPoint is an empty child of the box.
        sps.CenterPoint = Ui("CenterPoint", box.transform).transform;

        // The rotate prompt: a shell around the object with the rotate button on its top edge.
        var prompt = ShapesImage("RotatePrompt", root.transform, new Vector2(120f, 120f), false, new Color(0f, 0.5f, 1f, 0.1f));
        // Shown by EnableRotate when the object is selected.
        prompt.SetActive(false);
        // The 120 by 120 translucent prompt takes no raycasts. Inside it are an empty RotateArea,
        // a 3 by 3 centre point, and an 8 by 8 rotate button with a 6 by 6 black icon; the button
        // is the only part with raycast on.
        var area = Ui("RotateArea", prompt.transform);
        var centre = ShapesImage("CentrePoint", prompt.transform, new Vector2(3f, 3f), false, Color.white);
        var button = ShapesImage("RotateButton", prompt.transform, new Vector2(8f, 8f), true, Color.white);
        ShapesImage("Icon", button.transform, new Vector2(6f, 6f), false, Color.black);
        // RotateTriggers attaches the button's events to the RotationScript.
        RotateTriggers(button, rs);
        rs.RotatePrompt = prompt;
        rs.rotateArea = area;
        rs.centrePoint = centre;
        rs.rotateButton = button;
        // The same button transform goes to the handler as its rotate prompt handle.
        handler.rotatePromptHandle = button.transform;
        return handler;
    }

    // ------------------------------------------------------------------ squares and circles

    static GameObject ShapePrefab(Scene s, string name, ShapeOutline.Shape kind)
    {
        // The shape root is a 100 by 100 UI object with its own Canvas and GraphicRaycaster, plus
        // the shape, rotation and scaling scripts TransformBox reads.
        var root = s.NewPrefab(name, true, typeof(Canvas), typeof(GraphicRaycaster), typeof(ShapeScript),
            typeof(RotationScript), typeof(ScalePointScaler));
        root.tag = "Shape";
        ((RectTransform)root.transform).sizeDelta = new Vector2(100f, 100f);
        var ss = root.GetComponent<ShapeScript>();
        ss.code = "";

        // The infill is white at zero alpha but keeps raycast on and covers the whole shape, so
        // the interior takes clicks while looking empty. The outline above it has raycast off, so
        // it does not block them.
        var infil = ShapesImage("Infil", root.transform, Vector2.zero, true, new Color(1f, 1f, 1f, 0f));
        Stretch(infil);
        ss.Infil = infil.GetComponent<Image>();

        var outline = Ui("Outline", root.transform, typeof(ShapeOutline));
        Stretch(outline);
        var so = outline.GetComponent<ShapeOutline>();
        so.OutlineShape = kind;
        so.raycastTarget = false;
        ss.outline = so;

        // Drag triggers go on the root for ShapeScript.
        DragTriggers(root, ss);

        // The transform box is built last, once ShapeScript exists, so its scale points also get
        // ShapeScript's point handlers.
        ss.TransformBox = TransformBox(root);
        return root;
    }

    // ------------------------------------------------------------------ line shapes

    static GameObject LinePointPrefab(Scene s)
    {
        // PointPrefab builds the point root with LinePointScript and returns its button and curve
        // guide LineRenderer through out arguments.
        var lps = PointPrefab<LinePointScript>(s, "LinePoint", "LineShapePoint", 5f, "OnPointSelect", out var button, out var curveGuide);
        lps.bttn = button;
        // Normal points use Unity's default colour block; curve points are tinted orange and
        // spline points blue through PointColours.
        lps.normalPointColours = ColorBlock.defaultColorBlock;
        lps.CurvePointColours = PointColours(new Color(1f, 0.6f, 0f, 1f));
        lps.splinePointColours = PointColours(new Color(0.3f, 0.6f, 1f, 1f));
        lps.Default = BlankSprite("LinePoint");
        lps.curvePoint = BlankSprite("LineCurvePoint");
        lps.splinePoint = BlankSprite("LineSplinePoint");
        // The curve guide from PointPrefab becomes the point's lineRenderer.
        lps.lineRenderer = curveGuide;
        // The controller is the point's parent, which Start reads; the prefab has none.
        lps.linedrawscript = null;
        return lps.gameObject;
    }

    static GameObject LineBasePrefab(Scene s)
    {
        // The line shape root holds the LineRenderer that draws the shape, its LineDrawController
        // and a SmartLineRenderer.
        var root = s.NewPrefab("LineShape", true, typeof(LineRenderer), typeof(LineDrawController), typeof(SmartLineRenderer));
        root.tag = "LineShape";
        var ldc = root.GetComponent<LineDrawController>();
        var lr = root.GetComponent<LineRenderer>();
        // The line starts with zero positions, 1 wide and black, with the "Default_Line" material.
        // The controller's point list starts empty and isDefault starts true.
        lr.positionCount = 0;
        lr.startWidth = lr.endWidth = 1f;
        lr.startColor = lr.endColor = Color.black;
        lr.material = SpriteMaterial("Default_Line", Color.white);
        ldc.lr = lr;
        ldc.Points = new List<GameObject>();
        ldc.code = "";
        ldc.isDefault = true;
        return root;
    }

    // ------------------------------------------------------------------ text boxes

    static TMP_InputField ShapesInputField(GameObject go, float fontSize, string placeholder)
    {
        // The dimension label root already carries a TMP_InputField, so it is reused; other
        // callers get a new one.
        var field = go.GetComponent<TMP_InputField>() ?? go.AddComponent<TMP_InputField>();
        // A stretched "Text Area" viewport holds the text and the placeholder, both stretched over
        // it.
        var viewport = Ui("Text Area", go.transform);
        Stretch(viewport);
        var text = Ui("Text", viewport.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Stretch(text.gameObject);
        text.fontSize = fontSize;
        text.color = Color.black;
        // Text and placeholder have raycast off, so presses reach the field's own graphic.
        text.raycastTarget = false;
        var ph = Ui("Placeholder", viewport.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Stretch(ph.gameObject);
        ph.fontSize = fontSize;
        ph.text = placeholder;
        // The placeholder is black at half alpha, at the same size as the text.
        ph.color = new Color(0f, 0f, 0f, 0.5f);
        ph.raycastTarget = false;
        field.textViewport = (RectTransform)viewport.transform;
        field.textComponent = text;
        field.placeholder = ph;
        return field;
    }

    static GameObject TextBoxPrefab(Scene s)
    {
        // The 120 by 40 root's transparent image keeps raycast on and is the Button's target
        // graphic, so the whole box takes presses while invisible.
        var root = s.NewPrefab("TextBox", true, typeof(Image), typeof(Button), typeof(TextBoxScript),
            typeof(ScalePointScaler), typeof(RotationScript));
        root.tag = "TextBox";
        ((RectTransform)root.transform).sizeDelta = new Vector2(120f, 40f);
        var img = root.GetComponent<Image>();
        img.color = new Color(1f, 1f, 1f, 0f);
        img.raycastTarget = true;
        root.GetComponent<Button>().targetGraphic = img;
        var tbs = root.GetComponent<TextBoxScript>();
        tbs.code = "";

        // The field itself takes no clicks: the root handles them and focuses it (TextBoxClick).
        var fieldGo = ShapesImage("InputField", root.transform, Vector2.zero, false, new Color(1f, 1f, 0f, 0f));
        // The field is stretched over the root; its image is transparent yellow with raycast off,
        // and it carries the same TextBox tag as the root.
        Stretch(fieldGo);
        fieldGo.tag = "TextBox";
        // Text is size 32 with "Text Box" as placeholder; ending the edit calls OnTextEndEdit with
        // no argument.
        var field = ShapesInputField(fieldGo, 32f, "Text Box");
        field.onEndEdit.AddPersistentListener(tbs, "OnTextEndEdit", PersistentListenerMode.Void);
        tbs.TextBoxField = field;

        // A blue border stretched over the box starts hidden.
        var border = ShapesImage("Border", root.transform, Vector2.zero, false, new Color(0f, 0.5f, 1f, 1f));
        Stretch(border);
        border.SetActive(false);
        tbs.border = border;

        // Click, press, release, enter and exit on the root each call their TextBoxScript handler.
        Trigger(root, EventTriggerType.PointerClick, tbs, "TextBoxClick");
        Trigger(root, EventTriggerType.PointerDown, tbs, "TextBoxDrag");
        Trigger(root, EventTriggerType.PointerUp, tbs, "TextBoxDrop");
        Trigger(root, EventTriggerType.PointerEnter, tbs, "Hover");
        Trigger(root, EventTriggerType.PointerExit, tbs, "HoverExit");

        // The text box has no ShapeScript, so its scale points get only the ScalePointScaler drag
        // and hover triggers.
        tbs.transfromScript = TransformBox(root);
        // Shown when the box is selected.
        tbs.transfromScript.gameObject.SetActive(false);
        return root;
    }

    // ------------------------------------------------------------------ dimensions

    static GameObject BracketPrefab(Scene s)
    {
        // A 1 by 10 black image tagged Dimension, with raycast on so it takes presses.
        var root = s.NewPrefab("Bracket", true, typeof(Image), typeof(DimensionHandler));
        root.tag = "Dimension";
        ((RectTransform)root.transform).sizeDelta = new Vector2(1f, 10f);
        var img = root.GetComponent<Image>();
        img.color = Color.black;
        img.raycastTarget = true;
        var dh = root.GetComponent<DimensionHandler>();
        // A press calls Select, and the event system's Deselect event calls Deselect.
        Trigger(root, EventTriggerType.PointerDown, dh, "Select");
        Trigger(root, EventTriggerType.Deselect, dh, "Deselect");
        Trigger(root, EventTriggerType.PointerEnter, dh, "Hover");
        Trigger(root, EventTriggerType.PointerExit, dh, "HoverExit");
        return root;
    }

    static GameObject DimensionLabelPrefab(Scene s)
    {
        // The label root is itself the input field: 60 by 20, with a transparent image that keeps
        // raycast on and becomes the field's target graphic.
        var root = s.NewPrefab("DimensionText", true, typeof(Image), typeof(TMP_InputField), typeof(TextInputScript), typeof(MoveObject));
        root.tag = "Dimension";
        ((RectTransform)root.transform).sizeDelta = new Vector2(60f, 20f);
        var img = root.GetComponent<Image>();
        img.color = new Color(1f, 1f, 1f, 0f);
        img.raycastTarget = true;
        // Size 14 text with an empty placeholder.
        var field = ShapesInputField(root, 14f, "");
        field.targetGraphic = img;
        var tis = root.GetComponent<TextInputScript>();
        tis.inputField = field;
        tis.moveobj = root.GetComponent<MoveObject>();
        var border = ShapesImage("Border", root.transform, Vector2.zero, false, new Color(0f, 0.5f, 1f, 1f));
        Stretch(border);
        // The border is stretched over the label.
        tis.border = border;
        // Select, deselect and end of edit call TextInputScript in Void mode, so no string reaches
        // these handlers.
        field.onSelect.AddPersistentListener(tis, "Select", PersistentListenerMode.Void);
        field.onDeselect.AddPersistentListener(tis, "Deselect", PersistentListenerMode.Void);
        field.onEndEdit.AddPersistentListener(tis, "SendToTextEditor", PersistentListenerMode.Void);
        return root;
    }

    // ------------------------------------------------------------------ text preset panel

    /// <summary>An option of a panel: a Button with the option's text as its child (SetOption styles the Button).</summary>
    static TextMeshProUGUI ShapesOption(string name, Transform parent, UnityEngine.Object target, string method, string label)
    {
        // A 30 by 30 transparent image button calling target.method; what is returned is its child
        // label text.
        var go = ImageButton(name, parent, new Vector2(30f, 30f), target, method);
        go.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        return UiText("Text", go.transform, label);
    }

    /// <summary>GlobalTextSettings' panel: size field, bold/italic/underline/highlight options, colour previews.</summary>
    static void TextPresetPanel(Scene s)
    {
        var gts = s.Find<GlobalTextSettings>();
        // Without GlobalTextSettings, no panel is built.
        if (gts == null) return;
        // The colour picker is the scene's one ColorSelector (the panels' part makes it; the wiring hands it on).
        var panel = Ui("SettingsPanel", gts.transform);
        var content = Ui("ContentPanel", panel.transform);
        ((RectTransform)content.transform).sizeDelta = new Vector2(300f, 200f);
        // The 300 by 200 content panel starts hidden. The shared style controls go into it with
        // SetTextSize on the size field, and the returned highlight preview is discarded.
        content.SetActive(false);
        TextStyleControls(content.transform, gts, "SetTextSize", out _);
        var title = Ui("TabTitle", panel.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var toggle = Ui("ToggleButton", panel.transform, typeof(Image), typeof(CustomToggle)).GetComponent<CustomToggle>();
        // The toggle's image is its target graphic; a value change calls ToggleSettingsPanel with
        // no argument.
        toggle.targetGraphic = toggle.GetComponent<Image>();
        toggle.onValueChanged.AddPersistentListener(gts, nameof(GlobalTextSettings.ToggleSettingsPanel), PersistentListenerMode.Void);
        SetField(gts, "toggleButton", toggle);

        // The panel parts are handed to gts by field name through SetField.
        SetField(gts, "settingsPanel", panel);
        SetField(gts, "contentPanel", content);
        SetField(gts, "tabTitle", title);
    }

    /// <summary>The text style controls GlobalTextSettings and TextEditor share, under parent and set on target: the
    /// size field (its end of edit calls sizeMethod), the colour preview, the highlight colour panel with its preview
    /// (returned), and the bold, italic, underline and highlight options.</summary>
    static void TextStyleControls(Transform parent, MonoBehaviour target, string sizeMethod, out Image highlightPreview)
    {
        // The size field is a 60 by 30 white image holding a size 14 input field; its end of edit
        // calls sizeMethod on target with no argument.
        var sizeGo = ShapesImage("TextSize", parent, new Vector2(60f, 30f), true, Color.white);
        var sizeField = ShapesInputField(sizeGo, 14f, "");
        sizeField.onEndEdit.AddPersistentListener(target, sizeMethod, PersistentListenerMode.Void);
        // The black 30 by 30 text colour preview calls TextColorClick; the yellow highlight
        // preview inside its own panel calls HighlightColorClick.
        var colour = ShapesImage("TextColour", parent, new Vector2(30f, 30f), true, Color.black);
        colour.AddComponent<Button>().onClick.AddPersistentListener(target, "TextColorClick", PersistentListenerMode.Void);
        var highlightPanel = Ui("HighlightColourPanel", parent);
        var hlPreview = ShapesImage("Preview", highlightPanel.transform, new Vector2(30f, 30f), true, Color.yellow);
        hlPreview.AddComponent<Button>().onClick.AddPersistentListener(target, "HighlightColorClick", PersistentListenerMode.Void);
        highlightPreview = hlPreview.GetComponent<Image>();

        // The same field names are set on either target, so GlobalTextSettings and TextEditor
        // receive these parts under identical names.
        SetField(target, "textSizeInput", sizeField);
        // Each option's label is its initial (B, I, U, H), and the stored value is that label text
        // from ShapesOption.
        SetField(target, "boldOption", ShapesOption("Bold", parent, target, "BoldClick", "B"));
        SetField(target, "italicOption", ShapesOption("Italic", parent, target, "ItalicClick", "I"));
        SetField(target, "underlineOption", ShapesOption("Underline", parent, target, "UnderlineClick", "U"));
        SetField(target, "highlightOption", ShapesOption("Highlight", parent, target, "HighlightClick", "H"));
        SetField(target, "textColorPreview", colour.GetComponent<Image>());
        SetField(target, "highlightColorPanel", highlightPanel);
    }

    /// <summary>TextEditor's panel: size field, bold/italic/underline/highlight options, colour previews, arrows.</summary>
    static void TextEditorPanel(Scene s)
    {
        var te = s.Find<TextEditor>();
        // Without a TextEditor, no panel is built.
        if (te == null) return;
        var panel = Ui("EditorPanel", te.transform);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(320f, 40f);
        te.editorPanel = panel;
        // Here the size field calls OnSizeTextInputDone, and the highlight preview is kept on the
        // editor.
        TextStyleControls(panel.transform, te, "OnSizeTextInputDone", out var highlightPreview);
        SetField(te, "highlightColorPreview", highlightPreview);
        // Two arrow containers each hold a 10 by 10 white indicator; the editor keeps both the
        // indicator objects and their rects.
        var top = Ui("TopArrowContainer", panel.transform);
        var bottom = Ui("BottomArrowContainer", panel.transform);
        te.topArrowContainer = (RectTransform)top.transform;
        te.bottomArrowContainer = (RectTransform)bottom.transform;
        te.topArrowIndicator = ShapesImage("TopArrow", top.transform, new Vector2(10f, 10f), false, Color.white);
        te.bottomArrowIndicator = ShapesImage("BottomArrow", bottom.transform, new Vector2(10f, 10f), false, Color.white);
        te.topArrowRect = (RectTransform)te.topArrowIndicator.transform;
        te.bottomArrowRect = (RectTransform)te.bottomArrowIndicator.transform;
    }

    // ------------------------------------------------------------------ style panel

    /// <summary>
    /// The style panel (ShapeEditorScript): its fields stacked in the styles tab, the line type options (each a Button
    /// holding its icon or text), the weight options named after their width, the transform tab and the line materials.
    /// </summary>
    static void ShapeEditorParts(Scene s)
    {
        var editor = s.Find<ShapeEditorScript>();
        // Without a ShapeEditorScript, no style panel is built.
        if (editor == null) return;
        // The three line materials are named sprite materials, all white.
        editor.DefaultLine = SpriteMaterial("Default_Line", Color.white);
        editor.DashedLine = SpriteMaterial("Dashed_Line", Color.white);
        editor.DottedLine = SpriteMaterial("Dotted_Line", Color.white);

        // A 220 by 300 properties panel holds the tab text, the styles and the 220 by 120 styles
        // tab.
        var panel = Ui("PropertiesEditor", editor.transform);
        ((RectTransform)panel.transform).sizeDelta = new Vector2(220f, 300f);
        editor.PropertiesEditor = panel;
        editor.Tab_Text = Ui("TabText", panel.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var styles = Ui("ShapeStyles", panel.transform);
        var tab = Ui("ShapeStylesTab", styles.transform);
        ((RectTransform)tab.transform).sizeDelta = new Vector2(220f, 120f);
        editor.shapeStylesTab = (RectTransform)tab.transform;

        // Each field is a 220 by 30 row under the styles tab.
        GameObject Field(string name)
        {
            var f = Ui(name, tab.transform);
            ((RectTransform)f.transform).sizeDelta = new Vector2(220f, 30f);
            return f;
        }
        editor.InfilColourField = Field("InfilColourField");
        // The infill and outline swatches are 20 by 20 buttons, white and black, calling
        // SetInfilColour and SetOutLineColour.
        var infil = ShapesImage("InfilColour", editor.InfilColourField.transform, new Vector2(20f, 20f), true, Color.white);
        infil.AddComponent<Button>().onClick.AddPersistentListener(editor, "SetInfilColour", PersistentListenerMode.Void);
        editor.InfilColour = infil.GetComponent<Image>();
        editor.OutlineColField = Field("OutlineColField");
        var outline = ShapesImage("OutLineColour", editor.OutlineColField.transform, new Vector2(20f, 20f), true, Color.black);
        outline.AddComponent<Button>().onClick.AddPersistentListener(editor, "SetOutLineColour", PersistentListenerMode.Void);
        editor.OutLineColour = outline.GetComponent<Image>();

        // Each of the line type and weight fields is the toggle that opens its list of options.
        GameObject Opener(string name, string options, string method)
        {
            // Makes the field, a hidden options list under it, a CustomToggle whose target graphic
            // is a new Image on the field, and a StackSorter pointed at the list. A value change
            // passes the toggle itself as Object argument. Only the list is returned.
            var field = Field(name);
            var list = Ui(options, field.transform);
            list.SetActive(false);
            var toggle = field.AddComponent<CustomToggle>();
            toggle.targetGraphic = field.AddComponent<Image>();
            field.AddComponent<StackSorter>().ContentParent = list.transform;
            toggle.onValueChanged.AddPersistentListener(editor, method, PersistentListenerMode.Object, toggle);
            return list;
        }
        var typeOptions = Opener("LineTypeField", "LineTypeOptions", nameof(ShapeEditorScript.LineTypeToggle));
        // The field is recovered as the options list's parent.
        editor.LineTypeField = typeOptions.transform.parent.gameObject;
        editor.LineType_Options = typeOptions;
        GameObject TypeOption(string name, string method) =>
            ImageButton(name, typeOptions.transform, new Vector2(200f, 25f), editor, method);
        // The first option shows the text "None"; the other three carry a 60 by 4 black icon.
        editor.no_Line_type = TypeOption("NoLine", "SetNoLine");
        editor.NoLineText = Ui("Text", editor.no_Line_type.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        editor.NoLineText.text = "None";
        editor.default_line_type = TypeOption("DefaultLine", "SetDefaultLine");
        editor.DefaultLineImage = ShapesImage("Icon", editor.default_line_type.transform, new Vector2(60f, 4f), false, Color.black).GetComponent<Image>();
        editor.dashed_line_type = TypeOption("DashedLine", "SetDashedLine");
        editor.DashedImage = ShapesImage("Icon", editor.dashed_line_type.transform, new Vector2(60f, 4f), false, Color.black).GetComponent<Image>();
        editor.dotted_line_type = TypeOption("DottedLine", "SetDottedLine");
        editor.DottedImage = ShapesImage("Icon", editor.dotted_line_type.transform, new Vector2(60f, 4f), false, Color.black).GetComponent<Image>();

        var weights = Opener("LineWeightField", "LineWeightOptions", nameof(ShapeEditorScript.WeightOptionToggle));
        editor.LineWeightField = weights.transform.parent.gameObject;
        // The weight field's "Weight" text is the thickness preview.
        editor.line_thickness_Prev = UiText("Weight", editor.LineWeightField.transform);
        editor.LineWeight_Options = weights;
        editor.lineThicknessOptions = weights.transform;
        // Six 200 by 25 options are named by their width in the invariant culture, so 0.5 is
        // always "0.5" whatever the locale. Each passes that width as a Float to
        // SetOutLineThickness.
        foreach (float w in new[] { 0.5f, 1f, 2f, 3f, 4f, 6f })
            ImageButton(w.ToString(System.Globalization.CultureInfo.InvariantCulture), weights.transform, new Vector2(200f, 25f),
                editor, "SetOutLineThickness", PersistentListenerMode.Float, w);

        var transformTab = Ui("TransformTab", panel.transform);
        editor.TransformTab = transformTab;
        GameObject TabButton(string name, string method, PersistentListenerMode mode = PersistentListenerMode.Void, object arg = null) =>
            ImageButton(name, transformTab.transform, new Vector2(200f, 25f), editor, method, mode, arg);
        // The transform tab's buttons are 200 by 25 and call the editor; the loop and lock buttons
        // also get an icon and a text.
        editor.AddPointBttn = TabButton("AddPoint", "AddPoint");
        editor.loopButton = TabButton("Loop", "SetLooped_LineShape");
        editor.LoopIcon = ShapesImage("Icon", editor.loopButton.transform, new Vector2(10f, 10f), false, Color.black).GetComponent<Image>();
        editor.SetLoopedText = Ui("Text", editor.loopButton.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        var lockButton = TabButton("LockPosition", "ToggleLockPosition");
        editor.LockPositionButton = lockButton.GetComponent<Button>();
        editor.LockPosGraphic = ShapesImage("Icon", lockButton.transform, new Vector2(10f, 10f), false, Color.black).GetComponent<Image>();
        editor.lockPlotText = Ui("Text", lockButton.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        TabButton("Duplicate", "DuplicateShape");
        TabButton("Delete", "DeleteShape");
        // The four arrange buttons pass 0 to 3 to SetArrange: front, forward, backward, back.
        TabButton("BringToFront", "SetArrange", PersistentListenerMode.Int, 0);
        TabButton("BringForward", "SetArrange", PersistentListenerMode.Int, 1);
        TabButton("SendBackward", "SetArrange", PersistentListenerMode.Int, 2);
        TabButton("SendToBack", "SetArrange", PersistentListenerMode.Int, 3);

        // An empty container for point properties.
        var pointProps = Ui("PointProperties", panel.transform);
        editor.Point_properties = pointProps.transform;
    }
}
