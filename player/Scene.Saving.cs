// The saving area of the scene: SaveManager's object parents (shared with the tools that create the
// objects) and the prefabs nobody else sets, the line label (defect) prefab, the layer switches, the legend (key
// container, key prefab, resize handle), the title block prefab, the recent-drawing entry prefab and the saved prompt.
using System;

public partial class Scene
{
    /// <summary>
    /// Wires the saving side of the drawing prefab in a fixed order. First come the object parents,
    /// so SaveManager and each creating tool end up with one Transform per kind of object. Next
    /// come the prefabs SaveManager can borrow from the tools, then its own line label prefab and
    /// the saved prompt. Last come the layer switches, legend, title blocks and recent list. The
    /// context's tool fields may be null, and every use of them below is guarded.
    /// </summary>
    static partial void BuildSaving(Scene s)
    {
        var root = s.DrawingPrefab;
        var save = root.GetComponent<SaveManager>();
        var ctx = root.GetComponent<WorkspaceContext>();

        // ── Object parents: one Transform each, shared by the tool that creates the objects and SaveManager ──
        var drain = ctx.drainageTool;
        var shape = ctx.shape;
        var plot = ctx.plotTool;
        var asset = ctx.assetTool;
        var road = ctx.roadTool;
        var dim = ctx.dimTool;

        // Share takes SaveManager's parent first, then the drainage tool's, and makes a new
        // "DotParent" only when both are null. The next line gives the tool that parent if it had
        // none. Example: if save has none and the tool holds X, save gets X and the tool keeps X;
        // if neither has one, one new Transform is made and handed to both.
        save.DotParent = Share(save.DotParent, drain != null ? drain.dotparent : null, () => s.DrawingParent("DotParent"));
        if (drain != null && drain.dotparent == null) drain.dotparent = save.DotParent;
        save.LineParent = Share(save.LineParent, drain != null ? drain.lineparent : null, () => s.DrawingParent("LineParent"));
        if (drain != null && drain.lineparent == null) drain.lineparent = save.LineParent;
        // The defect parent follows the same two steps as the dot and line parents, under the
        // drainage tool's DefectParent field.
        save.DefectParent = Share(save.DefectParent, drain != null ? drain.DefectParent : null, () => s.DrawingParent("DefectParent"));
        if (drain != null && drain.DefectParent == null) drain.DefectParent = save.DefectParent;

        // The plot tool keeps its parent in ParentPlots, and the write-back runs only when the
        // tool exists and has none.
        save.PlotParent = Share(save.PlotParent, plot != null ? plot.ParentPlots : null, () => s.DrawingParent("PlotParent"));
        if (plot != null && plot.ParentPlots == null) plot.ParentPlots = save.PlotParent;

        // Shapes and foliage sit one level down: LayerScript shows and hides their groups.
        save.SquareParent = Share(save.SquareParent, shape != null ? shape.SquareParent : null, () => s.GroupedParent("Shapes", "SquareParent"));
        if (shape != null && shape.SquareParent == null) shape.SquareParent = save.SquareParent;
        // Squares and circles land in the same "Shapes" group, while line shapes and text boxes
        // below are made as plain drawing parents.
        save.CircleParent = Share(save.CircleParent, shape != null ? shape.CircleParent : null, () => s.GroupedParent("Shapes", "CircleParent"));
        if (shape != null && shape.CircleParent == null) shape.CircleParent = save.CircleParent;
        save.LineShapeParent = Share(save.LineShapeParent, shape != null ? shape.LineParent : null, () => s.DrawingParent("LineShapeParent"));
        if (shape != null && shape.LineParent == null) shape.LineParent = save.LineShapeParent;
        save.TextBoxParent = Share(save.TextBoxParent, shape != null ? shape.TextParent : null, () => s.DrawingParent("TextBoxParent"));
        if (shape != null && shape.TextParent == null) shape.TextParent = save.TextBoxParent;

        // Foliage gets its own "Foliage" group; roads and dimensions after it are plain drawing
        // parents.
        save.FoliageParent = Share(save.FoliageParent, asset != null ? asset.foliageParent : null, () => s.GroupedParent("Foliage", "FoliageParent"));
        if (asset != null && asset.foliageParent == null) asset.foliageParent = save.FoliageParent;
        save.RoadParent = Share(save.RoadParent, road != null ? road.RoadParent : null, () => s.DrawingParent("RoadParent"));
        if (road != null && road.RoadParent == null) road.RoadParent = save.RoadParent;
        save.DimensionParent = Share(save.DimensionParent, dim != null ? dim.DimensionParent : null, () => s.DrawingParent("DimensionParent"));
        if (dim != null && dim.DimensionParent == null) dim.DimensionParent = save.DimensionParent;

        // ── Prefabs the tools already hold ──
        if (plot != null)
        {
            // Prefab slots use ??, so a prefab already on SaveManager is kept and the tool's fills
            // only an empty slot; with no plot tool both stay as they were.
            save.PlotBasePrefab = save.PlotBasePrefab ?? plot.PlotPrefab;
            save.PointPrefab = save.PointPrefab ?? plot.PointPrefab;
        }
        if (asset != null)
        {
            // Besides its prefab, the asset tool supplies the bush and tree sprites.
            save.AssetPrefab = save.AssetPrefab ?? asset.AssetPrefab;
            save.BushSprite = save.BushSprite ?? asset.Bush;
            save.TreeSprite = save.TreeSprite ?? asset.Tree;
        }
        if (dim != null)
        {
            // The dimension tool's text input prefab fills SaveManager's dimension text slot.
            save.BracketPrefab = save.BracketPrefab ?? dim.BracketPrefab;
            save.TextPrefab_Dim = save.TextPrefab_Dim ?? dim.TextInputPrefab;
        }
        if (shape != null)
        {
            save.LinePointPrefab = save.LinePointPrefab ?? shape.PointPrefab;
        }
        // Sprites still missing after the asset step, including when there is no asset tool, are
        // filled with named blank sprites.
        if (save.BushSprite == null) save.BushSprite = BlankSprite("Bush");
        if (save.TreeSprite == null) save.TreeSprite = BlankSprite("Tree");

        // ── Line label (defect): a marker on the run, its text box (input field tagged DefectLabel, with the fill)
        //    as a direct child, and the leader line ──
        if (save.DefectPrefab == null)
        {
            // The line label prefab is built only when SaveManager has none: a 6 by 6 marker root
            // tagged LineLabel that carries DefectScript.
            var defect = s.NewPrefab("DefectPrefab", true, typeof(Image), typeof(DefectScript));
            defect.tag = "LineLabel";
            ((RectTransform)defect.transform).sizeDelta = new Vector2(6f, 6f);
            var ds = defect.GetComponent<DefectScript>();
            var box = Ui("Textbox", defect.transform, typeof(Image), typeof(TMP_InputField));
            // The text box is tagged DefectLabel, apart from the root's LineLabel tag, and sits 30
            // units above the marker.
            box.tag = "DefectLabel";
            ((RectTransform)box.transform).localPosition = new Vector3(0f, 30f, 0f);
            var field = box.GetComponent<TMP_InputField>();
            // The field's text component is made as its own child, black at size 8.5.
            field.textComponent = Ui("Text", box.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            field.textComponent.fontSize = 8.5f;
            field.textComponent.color = Color.black;
            // Both DefectScript slots take the same box object, so the box is both the label and
            // its fill.
            ds.Textbox = box;
            ds.TextBoxFill = box;
            // The leader is a LineRenderer on its own child with two positions; no position values
            // are set here.
            var leader = Obj("Leader", defect.transform, typeof(LineRenderer));
            ds.LR = leader.GetComponent<LineRenderer>();
            ds.LR.positionCount = 2;
            save.DefectPrefab = defect;
        }

        // ── The saved prompt ──
        var savedPrompt = Ui("DrawingSavedPrompt", s.Canvas, typeof(DrawingSavedPrompt)).GetComponent<DrawingSavedPrompt>();
        // The saved prompt is built on every call, with no check for an existing one: an Image
        // named Prompt under the prompt object, and its text under that image.
        savedPrompt.Prompt = Ui("Prompt", savedPrompt.transform, typeof(Image));
        savedPrompt.prompt_text = Ui("Text", savedPrompt.Prompt.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

        // These four run after the parents and prefabs above; each looks up its own component and
        // returns early if it is absent.
        BuildLayerSwitches(s);
        BuildLegend(s);
        BuildTitleBlocks(s);
        BuildRecentList(s);
    }

    /// <summary>
    /// Returns the first of three sources in order: the Transform already held, the tool's, then a
    /// new one from make. Because make is a delegate, a new parent object is created only when both
    /// others are null. Example: (null, T, make) returns T and never calls make.
    /// </summary>
    static Transform Share(Transform current, Transform toolParent, Func<Transform> make)
    {
        if (current != null) return current;
        if (toolParent != null) return toolParent;
        return make();
    }

    /// <summary>Each switch: an "Off" child (index 0) and an "On" child (index 1), on at start, in its tab.</summary>
    static void BuildLayerSwitches(Scene s)
    {
        var layers = s.Find<LayerScript>();
        // Without a LayerScript in the scene, no switches or groups are built.
        if (layers == null) return;
        // The layer panel is the content of the View Layers side tab.
        var tabs = s.Find<TabsHandler>();
        // List.Find returns the first tab of type ViewLayers, or null if there is none. The layer
        // panel moves there only when that tab and its content exist, and SetParent with false
        // keeps its local position and size.
        var viewLayers = tabs != null ? tabs.tabs.Find(t => t.tabType == TabsHandler.TabType.ViewLayers) : null;
        if (viewLayers != null && viewLayers.content != null) layers.transform.SetParent(viewLayers.content.transform, false);
        var lt = layers.transform;
        // Each of the four group rects keeps an existing assignment and is created under the layer
        // panel only when missing.
        layers.DrainageLayers = layers.DrainageLayers ?? (RectTransform)Ui("DrainageLayers", lt).transform;
        layers.EnvironmentLayers = layers.EnvironmentLayers ?? (RectTransform)Ui("EnvironmentLayers", lt).transform;
        layers.TextLayers = layers.TextLayers ?? (RectTransform)Ui("TextLayers", lt).transform;
        layers.StackBg = layers.StackBg ?? (RectTransform)Ui("StackBg", lt).transform;

        // A switch is a 200 by 30 button. Its "Off" child is made first and deactivated, and its
        // "On" child stays active, so each switch shows as on when the scene starts.
        GameObject Switch(string name, RectTransform tab)
        {
            var sw = Ui(name, tab, typeof(Image), typeof(Button));
            ((RectTransform)sw.transform).sizeDelta = new Vector2(200f, 30f);
            var off = Ui("Off", sw.transform, typeof(Image));
            off.SetActive(false);
            Ui("On", sw.transform, typeof(Image));
            return sw;
        }

        // The fifteen switches split across the groups: three under drainage, six under
        // environment and six under text.
        layers.DrainageSwitch = Switch("DrainageSwitch", layers.DrainageLayers);
        layers.ChamberSwitch = Switch("ChamberSwitch", layers.DrainageLayers);
        layers.LineSwitch = Switch("LineSwitch", layers.DrainageLayers);
        layers.EnvironmentSwitch = Switch("EnvironmentSwitch", layers.EnvironmentLayers);
        layers.PlotsSwitch = Switch("PlotsSwitch", layers.EnvironmentLayers);
        layers.RoadsSwitch = Switch("RoadsSwitch", layers.EnvironmentLayers);
        layers.ShapesSwitch = Switch("ShapesSwitch", layers.EnvironmentLayers);
        layers.LinesShapeSwitch = Switch("LinesShapeSwitch", layers.EnvironmentLayers);
        layers.BackgroundRefSwitch = Switch("BackgroundRefSwitch", layers.EnvironmentLayers);
        layers.TextSwitch = Switch("TextSwitch", layers.TextLayers);
        layers.ChamberReferencesSwitch = Switch("ChamberReferencesSwitch", layers.TextLayers);
        layers.LineReferencesSwitch = Switch("LineReferencesSwitch", layers.TextLayers);
        layers.LineLabelsSwitch = Switch("LineLabelsSwitch", layers.TextLayers);
        layers.TextBoxSwitch = Switch("TextBoxSwitch", layers.TextLayers);
        layers.DimensionSwitch = Switch("DimensionSwitch", layers.TextLayers);

        // Each switch's button calls its toggle, as the Inspector wiring does.
        void Wire(GameObject sw, string method) =>
            sw.GetComponent<Button>().onClick.AddPersistentListener(layers, method, PersistentListenerMode.Void, null);
        // Listeners are added as persistent Void-mode entries, so each toggle method is called
        // with no argument.
        Wire(layers.DrainageSwitch, nameof(LayerScript.ToggleAllDrainage));
        Wire(layers.ChamberSwitch, nameof(LayerScript.ToggleChambers));
        Wire(layers.LineSwitch, nameof(LayerScript.ToggleLines));
        Wire(layers.EnvironmentSwitch, nameof(LayerScript.ToggleAllEnvironment));
        Wire(layers.PlotsSwitch, nameof(LayerScript.TogglePlots));
        Wire(layers.RoadsSwitch, nameof(LayerScript.ToggleRoads));
        Wire(layers.ShapesSwitch, nameof(LayerScript.ToggleShapes));
        Wire(layers.LinesShapeSwitch, nameof(LayerScript.ToggleShapeLines));
        Wire(layers.BackgroundRefSwitch, nameof(LayerScript.ToggleReferenceImage));
        Wire(layers.TextSwitch, nameof(LayerScript.ToggleAllText));
        Wire(layers.ChamberReferencesSwitch, nameof(LayerScript.ToggleChamberRefs));
        Wire(layers.LineReferencesSwitch, nameof(LayerScript.ToggleLineRefs));
        Wire(layers.LineLabelsSwitch, nameof(LayerScript.ToggleLineLabels));
        // TextBox and Dimensions are the method names as LayerScript declares them; nameof ties
        // each call to an existing member.
        Wire(layers.TextBoxSwitch, nameof(LayerScript.TextBox));
        Wire(layers.DimensionSwitch, nameof(LayerScript.Dimensions));
    }

    /// <summary>The legend: keys in a grid two levels below it, a key prefab, the resize handle, the line icons.</summary>
    static void BuildLegend(Scene s)
    {
        var legend = s.Find<LegendScript>();
        // Without a LegendScript, nothing in the legend is built.
        if (legend == null) return;
        var lrt = (RectTransform)legend.transform;
        lrt.sizeDelta = new Vector2(300f, 200f);

        // The key grid has one fixed column with 280 by 24 cells, so keys stack in a single column
        // inside the 300 by 200 legend.
        var keys = Ui("Keys", lrt, typeof(GridLayoutGroup));
        var krt = (RectTransform)keys.transform;
        krt.sizeDelta = new Vector2(300f, 200f);
        var grid = keys.GetComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(280f, 24f);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 1;
        legend.KeyContainer = krt;

        // The four line style sprites are blank named placeholders.
        legend.DefaultLineSprite = BlankSprite("DefaultLine");
        legend.DashedLineSprite = BlankSprite("DashedLine");
        legend.DottedLineSprite = BlankSprite("DottedLine");
        legend.DashDottedLineSprite = BlankSprite("DashDottedLine");

        var handle = Ui("ResizeHandle", lrt, typeof(Image), typeof(LegendResizeHandle));
        var hrt = (RectTransform)handle.transform;
        // Both anchors at (1, 0) pin the 16 by 16 resize handle to the legend's bottom right
        // corner.
        hrt.anchorMin = hrt.anchorMax = new Vector2(1f, 0f);
        hrt.sizeDelta = new Vector2(16f, 16f);

        // The key: button root (LegendKeyScript reads its colours) whose hover shows the action bar, icon, label field,
        // prompts, action bar with the move and remove buttons.
        var key = s.NewPrefab("LegendKey", true, typeof(Image), typeof(Button), typeof(LegendKeyScript));
        ((RectTransform)key.transform).sizeDelta = new Vector2(280f, 24f);
        var ks = key.GetComponent<LegendKeyScript>();
        // Icon and label sit side by side in the 280 by 24 key: the 20 by 20 icon at -125 and the
        // 240-wide label at 15.
        ks.Icon = Ui("Icon", key.transform, typeof(Image)).GetComponent<Image>();
        Place(ks.Icon.gameObject, -125f, 0f, 20f, 20f);
        var text = Ui("KeyText", key.transform, typeof(TMP_InputField));
        Place(text, 15f, 0f, 240f, 24f);
        var tf = text.GetComponent<TMP_InputField>();
        tf.textComponent = Ui("Text", text.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Place(tf.textComponent.gameObject, 0f, 0f, 240f, 24f);
        ks.KeyText = tf;
        // The above and below prompts start hidden.
        ks.AbovePrompt = Ui("AbovePrompt", key.transform, typeof(Image));
        ks.BelowPrompt = Ui("BelowPrompt", key.transform, typeof(Image));
        ks.AbovePrompt.SetActive(false);
        ks.BelowPrompt.SetActive(false);
        ks.actionBar = Ui("ActionBar", key.transform);
        ks.MoveUpButton = Ui("MoveUpButton", ks.actionBar.transform, typeof(Image), typeof(Button));
        ks.MoveDownButton = Ui("MoveDownButton", ks.actionBar.transform, typeof(Image), typeof(Button));
        var remove = Ui("RemoveButton", ks.actionBar.transform, typeof(Image), typeof(Button));
        var reset = Ui("ResetButton", ks.actionBar.transform, typeof(Image), typeof(Button));
        // The change icon button is hidden and gets no listener here.
        ks.ChangeIconButton = Ui("ChangeIconButton", ks.actionBar.transform, typeof(Image), typeof(Button));
        ks.ChangeIconButton.SetActive(false);
        // The action bar's buttons in a row at the key's right end, over the label, so each takes its own press.
        for (int i = 0; i < ks.actionBar.transform.childCount; i++) Place(ks.actionBar.transform.GetChild(i).gameObject, 30f + 24f * i, 0f, 20f, 20f);
        // Example for the loop above: the bar has five children in creation order (MoveUp,
        // MoveDown, Remove, Reset, ChangeIcon), placed at 30, 54, 78, 102 and 126. childCount
        // counts the hidden ChangeIcon button too. The bar itself then starts hidden.
        ks.actionBar.SetActive(false);
        ks.MoveUpButton.GetComponent<Button>().onClick.AddPersistentListener(ks, nameof(LegendKeyScript.MoveKeyUp), PersistentListenerMode.Void, null);
        ks.MoveDownButton.GetComponent<Button>().onClick.AddPersistentListener(ks, nameof(LegendKeyScript.MoveKeyDown), PersistentListenerMode.Void, null);
        // RemoveKey is the one handler given an argument: the key's root object in Object mode.
        // The move and reset handlers take none.
        remove.GetComponent<Button>().onClick.AddPersistentListener(ks, nameof(LegendKeyScript.RemoveKey), PersistentListenerMode.Object, key);
        reset.GetComponent<Button>().onClick.AddPersistentListener(ks, nameof(LegendKeyScript.ResetLabel), PersistentListenerMode.Void, null);
        // Pointer enter and exit on the key root call Hover and HoverExit.
        Trigger(key, EventTriggerType.PointerEnter, ks, nameof(LegendKeyScript.Hover));
        Trigger(key, EventTriggerType.PointerExit, ks, nameof(LegendKeyScript.HoverExit));
        legend.LegendKeyPrefab = key;
    }

    /// <summary>A title block: header field (first) and content field (second).</summary>
    static void BuildTitleBlocks(Scene s)
    {
        var blocks = s.Find<TitleBlockScript>();
        // Without a TitleBlockScript, there is no block parent and no block prefab.
        if (blocks == null) return;
        // Blocks are stacked by a VerticalLayoutGroup on a 300 by 160 parent under the script's
        // object.
        blocks.BlockParent = Ui("Blocks", blocks.transform, typeof(VerticalLayoutGroup)).transform;
        Place(blocks.BlockParent.gameObject, 0f, 0f, 300f, 160f);

        var block = s.NewPrefab("TitleBlock", true, typeof(Image));
        ((RectTransform)block.transform).sizeDelta = new Vector2(200f, 40f);
        // Header is created before Content, so it is the block's first child; the two 280 by 20
        // fields sit at 10 and -10, putting the header above.
        foreach (var name in new[] { "Header", "Content" })
        {
            var f = Ui(name, block.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            f.textComponent = Ui("Text", f.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            Place(f.gameObject, 0f, name == "Header" ? 10f : -10f, 280f, 20f);
            Place(f.textComponent.gameObject, 0f, 0f, 280f, 20f);
        }
        blocks.BlockPrefab = block;
    }

    /// <summary>A recent-drawing entry: a button that opens its file, labelled with the file name.</summary>
    static void BuildRecentList(Scene s)
    {
        var recent = s.Find<RecentDrawingScript>();
        // Without a RecentDrawingScript, no list is built.
        if (recent == null) return;
        // The list is part of the file menu.
        var im = s.Find<InterfaceManager>();
        // The list moves into the file menu only when InterfaceManager and its FileMenus both
        // exist; false keeps the list's local layout.
        if (im != null && im.FileMenus != null) recent.transform.SetParent(im.FileMenus.transform, false);
        recent.EntryParent = Ui("Entries", recent.transform, typeof(VerticalLayoutGroup)).transform;

        var entry = s.NewPrefab("RecentField", true, typeof(Image), typeof(Button), typeof(RDFieldBttn));
        ((RectTransform)entry.transform).sizeDelta = new Vector2(300f, 30f);
        // The entry's Text child is created with no text set here.
        Ui("Text", entry.transform, typeof(TextMeshProUGUI));
        var rd = entry.GetComponent<RDFieldBttn>();
        // The button calls LoadDrawing in Void mode, so no file name is passed by the listener.
        entry.GetComponent<Button>().onClick.AddPersistentListener(rd, nameof(RDFieldBttn.LoadDrawing), PersistentListenerMode.Void, null);
        recent.RecentFieldPrefab = entry;
    }
}
