// The shell's part of the scene: the menus and panels that MenuManager, InterfaceManager, SaveCheckScript,
// GridSettings, the overlay grid slider, the help bar, the zoom slider and the toolbar use, and the drawing canvas's
// grid and cursors. What is not set here is filled by the automatic wiring.
using System;

public partial class Scene
{
    /// <summary>
    /// Builds the shell's interface in code and hands each piece to the scene component that uses
    /// it. Each component is looked up with Find, then panels, buttons, inputs and sliders are
    /// created under its transform and stored in its fields. Button clicks are bound as persistent
    /// listeners to methods named by string, so each name must match a method on the target. Shell
    /// handles the menus, file menus, save check, toolbar, overlay slider, grid options, help bar,
    /// zoom slider and message prompt. It then calls ShellTabs, ShellWidgets, ShellSamples and
    /// ShellDrawing in that order; ShellTabs reuses the grid options panel, so it must run after
    /// the grid setup.
    /// </summary>
    static partial void BuildShell(Scene s) => s.Shell();

    // ------------------------------------------------------------------ UI helpers

    /// <summary>A button (Image, Button) with a child "Text" label; onClick calls target.method when given.</summary>
    public static Button UiButton(string name, Transform parent, string label, MonoBehaviour target = null, string method = null)
    {
        // The Image is created with the Button and becomes its targetGraphic, so the button's
        // colour transitions tint this image.
        var go = Ui(name, parent, typeof(Image), typeof(Button));
        // The caption is a child named "Text", so the button's own object holds only the Image and
        // Button.
        UiText("Text", go.transform, label);
        var button = go.GetComponent<Button>();
        button.targetGraphic = go.GetComponent<Image>();
        // Without a target no listener is added; the caller then binds onClick itself, as
        // NewDrawingButton and FileMenuButton do below.
        if (target != null) button.onClick.AddPersistentListener(target, method);
        return button;
    }

    /// <summary>A text (TextMeshProUGUI) that takes no clicks.</summary>
    public static TextMeshProUGUI UiText(string name, Transform parent, string text = "")
    {
        var t = Ui(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        t.text = text;
        // Turning off raycasts lets clicks pass through the label to the button or field behind
        // it.
        t.raycastTarget = false;
        return t;
    }

    /// <summary>A TMP input field with a text area and its text component.</summary>
    public static TMP_InputField UiInput(string name, Transform parent, string text = "")
    {
        var go = Ui(name, parent, typeof(Image), typeof(TMP_InputField));
        // The field shows its text through a child label inside this "Text Area", which is set as
        // the field's viewport.
        var area = Ui("Text Area", go.transform);
        var label = Ui("Text", area.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // The label ignores raycasts so clicks land on the field's own Image.
        label.raycastTarget = false;
        var field = go.GetComponent<TMP_InputField>();
        field.textViewport = (RectTransform)area.transform;
        field.textComponent = label;
        // The starting text is assigned last, once the field has its textComponent.
        field.text = text;
        return field;
    }

    /// <summary>A slider with its fill and handle.</summary>
    public static Slider UiSlider(string name, Transform parent, float min, float max, float value)
    {
        var go = Ui(name, parent, typeof(Image), typeof(Slider));
        var fillArea = Ui("Fill Area", go.transform);
        var fill = Ui("Fill", fillArea.transform, typeof(Image));
        var handleArea = Ui("Handle Slide Area", go.transform);
        var handle = Ui("Handle", handleArea.transform, typeof(Image));
        var slider = go.GetComponent<Slider>();
        // Fill and handle sit in separate child areas, the usual Slider layout, so the handle
        // moves independently of the fill.
        slider.fillRect = (RectTransform)fill.transform;
        slider.handleRect = (RectTransform)handle.transform;
        // The handle, not the track, gets the slider's colour transitions.
        slider.targetGraphic = handle.GetComponent<Image>();
        // Min and max are set before value so the value is clamped to the final range. If value
        // came first, the zoom slider's 300 would be clamped to the default 0..1 range and end up
        // as 1.
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        return slider;
    }

    /// <summary>
    /// Sets only the anchored position and size; anchors and pivot stay as Ui created them, so x
    /// and y are offsets from the anchor point.
    /// </summary>
    static void Place(GameObject go, float x, float y, float w, float h)
    {
        var rt = (RectTransform)go.transform;
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(w, h);
    }

    /// <summary>
    /// An empty UI object whose active state is fixed at creation; inactive panels stay hidden
    /// until other code activates them.
    /// </summary>
    static GameObject Panel(string name, Transform parent, bool active)
    {
        var go = Ui(name, parent);
        go.SetActive(active);
        return go;
    }

    // ------------------------------------------------------------------ the shell

    void Shell()
    {
        var menu = Find<MenuManager>();
        menu.cam = Camera;
        menu.BlankDrawingPrefab = DrawingPrefab;
        menu.Filename = UiInput("Filename", menu.transform, "Untitled");
        menu.Drawingnametext = UiInput("Drawingnametext", menu.transform);
        menu.NewDrawingUI = Panel("NewDrawingUI", menu.transform, false);
        // Selected is opaque blue, and DeSelected has alpha 0, so it is fully transparent.
        menu.SelectedCol = new Color(0.2f, 0.6f, 1f, 1f);
        menu.DeSelectedCol = new Color(0f, 0f, 0f, 0f);
        // The three drawing-type buttons are children of NewDrawingUI, so they show only while
        // that panel is active.
        menu.BlankSelectButton = UiButton("BlankSelectButton", menu.NewDrawingUI.transform, "Blank", menu, nameof(MenuManager.BlankDrawingSelect));
        menu.MapSelectButton = UiButton("MapSelectButton", menu.NewDrawingUI.transform, "Map", menu, nameof(MenuManager.MapDrawingSelect));
        menu.overlaySelectButton = UiButton("overlaySelectButton", menu.NewDrawingUI.transform, "Overlay", menu, nameof(MenuManager.CustomOverlayDrawingSelect));
        foreach (var b in new[] { menu.BlankSelectButton, menu.MapSelectButton, menu.overlaySelectButton }) b.gameObject.AddComponent<Outline>();
        // Create calls MenuManager.CreateDrawing with no argument.
        UiButton("CreateButton", menu.NewDrawingUI.transform, "Create", menu, nameof(MenuManager.CreateDrawing));
        // The file menu's "New" opens the new-drawing panel.
        UiButton("NewDrawingButton", menu.transform, "New").onClick
            .AddPersistentListener(menu.NewDrawingUI, nameof(GameObject.SetActive), PersistentListenerMode.Bool, true);
        // Of these four panels only the Toolbar starts active.
        menu.ToolSelection = Panel("ToolSelection", menu.transform, false);
        menu.Toolbar = Panel("Toolbar", menu.transform, true);
        menu.DrawingOverlay = Panel("DrawingOverlay", menu.transform, false);
        menu.ExportModeMenu = Panel("ExportModeMenu", menu.transform, false);
        // Export is placed on the Toolbar, so it is visible from the start.
        UiButton("ExportModeButton", menu.Toolbar.transform, "Export", menu, nameof(MenuManager.InitExportMode));

        var im = Find<InterfaceManager>();
        im.FileMenus = Panel("FileMenus", im.transform, false);
        // The listener always passes the constant true in Bool mode, so this button only opens the
        // file menus; nothing bound here closes them.
        UiButton("FileMenuButton", im.transform, "File").onClick
            .AddPersistentListener(im, nameof(InterfaceManager.setFileMenus), PersistentListenerMode.Bool, true);
        // The three file actions sit inside FileMenus and all call MenuManager, not
        // InterfaceManager.
        UiButton("SaveButton", im.FileMenus.transform, "Save", menu, nameof(MenuManager.Save));
        UiButton("SaveAsButton", im.FileMenus.transform, "Save As", menu, nameof(MenuManager.SaveAs));
        UiButton("OpenButton", im.FileMenus.transform, "Open", menu, nameof(MenuManager.Load));
        // The context view, edit-mode panel and pipe bar all start hidden, each with a text child
        // the manager fills in.
        im.contextView = Panel("contextView", im.transform, false);
        im.contextTitle = Ui("contextTitle", im.contextView.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        im.editModeUI = Panel("editModeUI", im.transform, false);
        im.editModeTitle = Ui("editModeTitle", im.editModeUI.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        im.connectPipeBar = Panel("connectPipeBar", im.transform, false);
        im.connectPipeText = UiText("connectPipeText", im.connectPipeBar.transform);
        // MainUI holds a single element, the toolbar panel created above.
        im.MainUI = new[] { menu.Toolbar };

        var check = Find<SaveCheckScript>();
        check.SaveCheckUI = Panel("SaveCheckUI", check.transform, false);
        // This is a second object named "SaveButton", but under SaveCheckUI rather than FileMenus,
        // so the name stays unique within its parent.
        UiButton("SaveButton", check.SaveCheckUI.transform, "Save", check, nameof(SaveCheckScript.Save));
        UiButton("DiscardButton", check.SaveCheckUI.transform, "Don't save", check, nameof(SaveCheckScript.Discard));
        // The three choices call SaveCheckScript's Save, Discard and Cancel, and their panel
        // starts inactive.
        UiButton("CancelButton", check.SaveCheckUI.transform, "Cancel", check, nameof(SaveCheckScript.Cancel));

        var tb = Find<Toolbar>();
        tb.EditPrompt = Panel("EditPrompt", tb.transform, false);
        tb.LinePropertiesToolTipPrompt = Panel("LinePropertiesToolTipPrompt", tb.transform, false);
        tb.TextCoordinates = Ui("TextCoordinates", tb.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // The button is parented to the menu's ToolSelection panel but calls the Toolbar, so it is
        // hidden while ToolSelection is inactive.
        UiButton("DimensionButton", menu.ToolSelection.transform, "Dimension", tb, nameof(Toolbar.SelectDimensionTool));

        var overlay = Find<OverlayManager>();
        // The opacity slider runs from 0 to 1 and starts at 0.95.
        overlay.GridSlider = UiSlider("GridSlider", overlay.transform, 0f, 1f, 0.95f);
        // Void mode calls UpdateGridOpacity with no argument, so the new slider value is not
        // passed in.
        overlay.GridSlider.onValueChanged.AddPersistentListener(overlay, nameof(OverlayManager.UpdateGridOpacity), PersistentListenerMode.Void);

        var grid = Find<GridSettings>();
        // This is the same blue as the menu's SelectedCol.
        grid.Selected = new Color(0.2f, 0.6f, 1f, 1f);
        grid.Disabled = Color.gray;
        // GridOptions starts active and later becomes the GridSettings tab's content in ShellTabs.
        grid.GridOptions = Panel("GridOptions", grid.transform, true);
        grid.NormalSize = UiButton("NormalSize", grid.GridOptions.transform, "Standard", grid, nameof(GridSettings.SetStandardGrid)).gameObject;
        grid.FineSize = UiButton("FineSize", grid.GridOptions.transform, "Fine", grid, nameof(GridSettings.SetFineGrid)).gameObject;
        grid.UltraFineSize = UiButton("UltraFineSize", grid.GridOptions.transform, "Ultra fine", grid, nameof(GridSettings.SetUltraFineGrid)).gameObject;
        grid.SquareType = UiButton("SquareType", grid.GridOptions.transform, "Square", grid, nameof(GridSettings.SetSquareGrid)).gameObject;
        // The square and dot buttons each get an extra "Icon" image child next to their label.
        Ui("Icon", grid.SquareType.transform, typeof(Image));
        grid.DotType = UiButton("DotType", grid.GridOptions.transform, "Dot", grid, nameof(GridSettings.SetDotGrid)).gameObject;
        Ui("Icon", grid.DotType.transform, typeof(Image));
        grid.GridsnapToggle = UiButton("GridsnapToggle", grid.GridOptions.transform, "Snap", grid, nameof(GridSettings.SnapToggle)).gameObject;
        grid.GridShowToggle = UiButton("GridShowToggle", grid.GridOptions.transform, "Grid", grid, nameof(GridSettings.ToggleGrid)).gameObject;
        // The guide toggle shows one of two icons (child 0 and child 1).
        grid.GridGuideToggle = Ui("GridGuideToggle", grid.GridOptions.transform, typeof(Image), typeof(Button));
        grid.GridGuideToggle.GetComponent<Button>().onClick.AddPersistentListener(grid, nameof(GridSettings.ToggleGuide));
        // GuideOff (child 0) starts hidden and GuideOn (child 1) visible, so the toggle first
        // shows the "on" icon.
        Ui("GuideOff", grid.GridGuideToggle.transform, typeof(Image)).SetActive(false);
        Ui("GuideOn", grid.GridGuideToggle.transform, typeof(Image));
        // Both grid materials use the same unlit transparent shader and differ here only by name;
        // no texture is assigned.
        grid.SquareGridMat = new Material(Shader.Find("Unlit/Transparent")) { name = "SquareGrid" };
        grid.DotGridMat = new Material(Shader.Find("Unlit/Transparent")) { name = "DotGrid" };

        var help = Find<HelperTextScript>();
        // HelpBar is an empty child transform.
        help.HelpBar = Ui("HelpBar", help.transform).transform;
        // The help object becomes a 1200 by 40 strip placed 500 units below its anchor point.
        Place(help.gameObject, 0f, -500f, 1200f, 40f);

        var zoom = Find<ZoomSlider>();
        // Zoom runs from 25 to 2000 and starts at 300.
        zoom.Zoomslider = UiSlider("Zoomslider", zoom.transform, 25f, 2000f, 300f);
        // With alpha 0 this image is invisible, but raycastTarget keeps its default, so it still
        // catches pointer events over the slider's area.
        zoom.gameObject.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        // This makes a 40 by 400 vertical strip, 900 units right of the anchor.
        Place(zoom.gameObject, 900f, 0f, 40f, 400f);

        var prompt = Find<MessagePromptScript>();
        // Unlike most panels here, MessagePrompt starts active.
        prompt.MessagePrompt = Panel("MessagePrompt", prompt.transform, true);
        prompt.prompt = Ui("prompt", prompt.MessagePrompt.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();

        // Passing grid lets the GridSettings tab reuse grid.GridOptions instead of getting an
        // empty content object.
        ShellTabs(grid);
        ShellWidgets();
        ShellSamples();
        ShellDrawing();
    }

    /// <summary>The side tabs: a CustomToggle each (with its arrow) and the panel it opens.</summary>
    void ShellTabs(GridSettings grid)
    {
        var tabs = Find<TabsHandler>();
        // One tab is made per TabType value, in the enum's declared order, and appended to
        // tabs.tabs.
        foreach (var type in (TabsHandler.TabType[])Enum.GetValues(typeof(TabsHandler.TabType)))
        {
            var toggleGo = Ui(type + "Tab", tabs.transform, typeof(Image), typeof(CustomToggle));
            var toggle = toggleGo.GetComponent<CustomToggle>();
            toggle.targetGraphic = toggleGo.GetComponent<Image>();
            // Every toggle starts off; none is selected here.
            toggle.isOn = false;
            Ui("Arrow", toggleGo.transform, typeof(Image)).GetComponent<Image>().raycastTarget = false;
            // Only the GridSettings tab reuses an existing panel. The others get a new empty
            // "<type>Content" object, which is left active here.
            var content = type == TabsHandler.TabType.GridSettings ? grid.GridOptions : Ui(type + "Content", tabs.transform);
            // The tab's name is the enum value's name, the same text used in its object names.
            tabs.tabs.Add(new TabsHandler.TabInfo { tabType = type, tabName = type.ToString(), defaultToggle = toggle, content = content });
        }
    }

    /// <summary>The shell's widgets, on the left of the screen.</summary>
    void ShellWidgets()
    {
        // The widgets hang directly under the root Canvas, shifted 800 units left.
        var w = Ui("Widgets", Canvas);
        ((RectTransform)w.transform).anchoredPosition = new Vector2(-800f, 0f);

        // This is built by hand like UiSlider, but it sets no targetGraphic and no value, and it
        // adds a "Value" input child.
        var sliderGo = Ui("CustomSlider", w.transform, typeof(Image), typeof(CustomSlider));
        ((RectTransform)sliderGo.transform).anchoredPosition = new Vector2(0f, 300f);
        var slider = sliderGo.GetComponent<CustomSlider>();
        var fillArea = Ui("Fill Area", sliderGo.transform);
        slider.fillRect = (RectTransform)Ui("Fill", fillArea.transform, typeof(Image)).transform;
        var handleArea = Ui("Handle Slide Area", sliderGo.transform);
        slider.handleRect = (RectTransform)Ui("Handle", handleArea.transform, typeof(Image)).transform;
        slider.minValue = 0f;
        slider.maxValue = 1f;
        UiInput("Value", sliderGo.transform);

        var hover = Ui("HoverPrompt", w.transform, typeof(Image), typeof(HoverPrompt));
        ((RectTransform)hover.transform).anchoredPosition = new Vector2(0f, 150f);
        var hp = hover.GetComponent<HoverPrompt>();
        // The hover prompt's panel starts hidden.
        hp.promptObject = Panel("Prompt", hover.transform, false);

        var tabNav = Ui("InputTabNavigation", w.transform, typeof(InputTabNavigation));
        ((RectTransform)tabNav.transform).anchoredPosition = new Vector2(0f, -150f);
        // The three fields are listed in creation order.
        tabNav.GetComponent<InputTabNavigation>().inputFields = new[]
        {
            UiInput("Field1", tabNav.transform), UiInput("Field2", tabNav.transform), UiInput("Field3", tabNav.transform),
        };

        // Find looks up the child just created by its name, so its TextMeshProUGUI becomes the
        // overlay's text; this relies on no earlier child of w having that name.
        Ui("PerformanceOverlay", w.transform, typeof(TextMeshProUGUI), typeof(PerformanceOverlay))
            .GetComponent<PerformanceOverlay>().text = w.transform.Find("PerformanceOverlay").GetComponent<TextMeshProUGUI>();
        Ui("DisplayTextScript", w.transform, typeof(TextMeshProUGUI), typeof(DisplayTextScript));

        var stack = Ui("StackSorter", w.transform, typeof(StackSorter)).GetComponent<StackSorter>();
        stack.ContentParent = Ui("Content", stack.transform).transform;
        // Target and ContentParent are the same transform.
        stack.Target = stack.ContentParent;
        // Three 100 by 30 rows give the sorter children to work on.
        for (int i = 0; i < 3; i++) Ui("Row" + i, stack.ContentParent).GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 30f);

        var guideParent = Ui("HelpGuideScaler", w.transform, typeof(HelpGuideScaler));
        // helpGuide gets the Image object created as the scaler's child.
        guideParent.GetComponent<HelpGuideScaler>().helpGuide = Ui("HelpGuide", guideParent.transform, typeof(Image));

        // The three effect components share one image, which ignores raycasts.
        var effects = Ui("Effects", w.transform, typeof(Image), typeof(CustomOutline), typeof(ShadowEffect), typeof(DividerLine));
        effects.GetComponent<Image>().raycastTarget = false;
        ((RectTransform)effects.transform).anchoredPosition = new Vector2(0f, -300f);
    }

    /// <summary>The plug-ins' sample scripts (file browser buttons, dropdowns, validated input fields).</summary>
    void ShellSamples()
    {
        var samples = Ui("Samples", Canvas);
        ((RectTransform)samples.transform).anchoredPosition = new Vector2(0f, -450f);
        // The file browser samples and the input fields in a row right of the map editor's down arrow.
        float right = 20f;
        // right starts at 20 and is increased before each use, so the four buttons land at x =
        // 150, 280, 410 and 540, and the two inputs below at 670 and 800.
        foreach (var t in new[] { typeof(CanvasSampleOpenFileText), typeof(CanvasSampleOpenFileTextMultiple),
                                  typeof(CanvasSampleSaveFileText), typeof(CanvasSampleSaveFileImage) })
        {
            var button = UiButton(t.Name, samples.transform, t.Name);
            Place(button.gameObject, right += 130f, 0f, 120f, 30f);
            // The sample component is added by its Type. Each type needs a field named "output"
            // that accepts a UI Text, or GetField returns null and SetValue throws.
            var comp = button.gameObject.AddComponent(t);
            // This uses the legacy UI Text rather than TextMeshPro, to match the field's type.
            var output = Ui("Output", button.transform, typeof(Text)).GetComponent<Text>();
            output.raycastTarget = false;
            t.GetField("output").SetValue(comp, output);
        }

        // The dropdowns and their button side by side, left of the other samples, with room below for the lists.
        var dropdowns = Ui("DropdownSample", samples.transform, typeof(DropdownSample));
        // x starts at -500 and is increased before each use, so the dropdowns sit at -320 and
        // -140, and the Check button takes -500.
        float x = -500f;
        foreach (var name in new[] { "dropdownWithoutPlaceholder", "dropdownWithPlaceholder" })
        {
            var dd = Ui(name, dropdowns.transform, typeof(Image), typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
            Place(dd.gameObject, x += 180f, 0f, 160f, 30f);
            dd.options.Add(new TMP_Dropdown.OptionData("A"));
            dd.options.Add(new TMP_Dropdown.OptionData("B"));
            dd.captionText = UiText("Label", dd.transform);
            // Only dropdownWithPlaceholder continues past this line; the other dropdown gets no
            // placeholder and keeps its default value.
            if (name != "dropdownWithPlaceholder") continue;
            // The placeholder shows while nothing is chosen (value -1).
            dd.placeholder = UiText("Placeholder", dd.transform, "Please select");
            dd.value = -1;
        }
        // Check calls DropdownSample.OnButtonClick on the component attached to the dropdowns'
        // parent.
        var checkButton = UiButton("Button", dropdowns.transform, "Check", dropdowns.GetComponent<DropdownSample>(), nameof(DropdownSample.OnButtonClick));
        Place(checkButton.gameObject, -500f, 0f, 120f, 30f);

        var digits = UiInput("DigitInput", samples.transform);
        // The validators are created at runtime as ScriptableObject instances, one for each field.
        digits.inputValidator = ScriptableObject.CreateInstance<TMPro.TMP_DigitValidator>();
        Place(digits.gameObject, right += 130f, 0f, 120f, 30f);
        var phone = UiInput("PhoneInput", samples.transform);
        phone.inputValidator = ScriptableObject.CreateInstance<TMPro.TMP_PhoneNumberValidator>();
        Place(phone.gameObject, right += 130f, 0f, 120f, 30f);
    }

    /// <summary>The drawing canvas's grid mesh, guide lines, cursors and overlay picture.</summary>
    void ShellDrawing()
    {
        // These objects are added under the DrawingPrefab's plan, not under the shell Canvas.
        var ctx = DrawingPrefab.GetComponent<WorkspaceContext>();
        var plan = ctx.pan.transform;

        // The overlay picture and the grid lie under everything drawn on the plan (first children).
        var overlayImage = Ui("OverlayImage", plan, typeof(RawImage));
        overlayImage.GetComponent<RawImage>().raycastTarget = false;
        // Sibling index 0 puts the overlay first, so UI drawn after it (the grid, then drawn
        // items) appears on top.
        overlayImage.transform.SetSiblingIndex(0);
        ctx.drawingManager.overlayImage = overlayImage.GetComponent<RawImage>();

        var gm = ctx.grid;
        var gridGo = Ui("Grid", plan, typeof(MeshFilter), typeof(MeshRenderer));
        // The grid takes index 1, just above the overlay picture and below everything else on the
        // plan.
        gridGo.transform.SetSiblingIndex(1);
        gm.mshrenderer = gridGo.GetComponent<MeshRenderer>();
        // The renderer gets its own new material, separate from the GridSettings materials, and
        // named SquareGrid.
        gm.mshrenderer.material = new Material(Shader.Find("Unlit/Transparent")) { name = "SquareGrid" };
        // The grid object's size comes from the grid's own width and height.
        gm.GridLines = Ui("GridLines", gridGo.transform);
        ((RectTransform)gridGo.transform).sizeDelta = new Vector2(gm.GridWidth, gm.GridHeight);

        var cursor = ctx.cursor;
        // The world cursor lies on the plan with a MouseScaler; the cursor image is its child, and
        // both ignore raycasts.
        var world = Ui("WorldCursor", plan, typeof(Image), typeof(MouseScaler));
        world.GetComponent<Image>().raycastTarget = false;
        cursor.worldCursor = (RectTransform)world.transform;
        var screenCursor = Ui("CursorImage", world.transform, typeof(Image));
        cursor.cursorImage = screenCursor.GetComponent<Image>();
        cursor.cursorImage.raycastTarget = false;
    }
}
