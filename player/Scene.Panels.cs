// The panels' part of the scene: the shared colour picker, the chamber properties panel and its connection
// label prefab, the drainage library (category panels with their tiles, search results), the style sprites, the run
// preset editor, the drains toolbar's preset cards, feature buttons, insert-node, connect-pipe and library buttons, the
// run properties panel, the run quick prompt and the sewer colour options (LineOptions). What is not set here is filled
// by the automatic wiring.
using System;
using DrainPlan;

public partial class Scene
{
    /// <summary>
    /// The static partial hook runs Panels on the Scene being built.
    /// </summary>
    static partial void BuildPanels(Scene s) => s.Panels();

    void Panels()
    {
        // The shared picker is built first because the chamber panel, the preset editor and the
        // sewer colour options each take it. The library, editor and options are built before the
        // toolbar, whose buttons call them.
        var picker = PnColorSelector();
        PnStyleSprites();
        PnChamberPanel(picker);
        var library = PnLibrary();
        var editor = PnPresetEditor(picker);
        var lineOptions = PnLineOptions(picker);
        PnDrainsToolbar(editor, library, lineOptions);
        // Run properties and the quick prompt look up their own managers and use nothing built
        // above.
        PnLineProperties();
        PnQuickPrompt();
    }

    // ------------------------------------------------------------------ helpers

    static Image PnImage(string name, Transform parent, Color color, bool raycast = false)
    {
        // Images made here ignore pointer hits unless raycast is passed as true, so decorative
        // parts do not catch clicks meant for what lies beneath them.
        var i = Ui(name, parent, typeof(Image)).GetComponent<Image>();
        i.color = color;
        i.raycastTarget = raycast;
        return i;
    }

    /// <summary>A button whose click calls target.method with one argument, as the Inspector wires it.</summary>
    static Button PnButton(string name, Transform parent, string label, UnityEngine.Object target, string method,
        PersistentListenerMode mode, object argument)
    {
        // The mode decides what reaches the method. Bool with true, for example, calls
        // SetActive(true); Object passes a component; Int passes an enum's number.
        var b = UiButton(name, parent, label);
        b.onClick.AddPersistentListener(target, method, mode, argument);
        return b;
    }

    static TMP_InputField PnInput(string name, Transform parent, string placeholder = null)
    {
        // A placeholder text is added only when one is given. An empty string still adds one, just
        // with no text.
        var field = UiInput(name, parent);
        if (placeholder != null)
        {
            var ph = UiText("Placeholder", field.transform, placeholder);
            field.placeholder = ph;
        }
        return field;
    }

    static Toggle PnToggle(string name, Transform parent, string label, bool on)
    {
        // The toggle's own Image is its target graphic, and the black Checkmark is the graphic
        // shown only while it is on. isOn sets the starting state.
        var go = Ui(name, parent, typeof(Image), typeof(Toggle));
        var check = PnImage("Checkmark", go.transform, Color.black);
        UiText("Label", go.transform, label);
        var toggle = go.GetComponent<Toggle>();
        toggle.targetGraphic = go.GetComponent<Image>();
        toggle.graphic = check;
        toggle.isOn = on;
        return toggle;
    }

    /// <summary>A stepper: the "-" button NAMEDown, the field NAME and the "+" button NAMEUp.</summary>
    static (Button down, TMP_InputField field, Button up) PnStepper(string name, Transform parent)
    {
        // Created in this order so the three sit as siblings down, field, up. "Thickness", for
        // example, gives ThicknessDown, Thickness and ThicknessUp.
        var down = UiButton(name + "Down", parent, "-");
        var field = PnInput(name, parent);
        var up = UiButton(name + "Up", parent, "+");
        return (down, field, up);
    }

    // ------------------------------------------------------------------ colour picker

    /// <summary>The one colour picker every panel shares: preview, hex entry, swatches (the saved sewer colours
    /// among them), Cancel and Done. Closed (inactive) until a panel opens it.</summary>
    ColorSelector PnColorSelector()
    {
        // The picker lives on the scene canvas at 200 by 230, with its preview, hex field, swatch
        // rows and buttons as children.
        var go = Ui("ColorSelector", Canvas, typeof(Image), typeof(ColorSelector));
        Place(go, 0f, 0f, 200f, 230f);
        var cs = go.GetComponent<ColorSelector>();
        cs.colorPreview = PnImage("Preview", go.transform, Color.white);
        cs.hexInput = PnInput("HexInput", go.transform, "Hex");

        var swatches = Ui("Swatches", go.transform).transform;
        // Seven fixed swatches, each a button whose Image carries its colour.
        PnSwatch(cs, swatches, "Black", Color.black);
        PnSwatch(cs, swatches, "White", Color.white);
        PnSwatch(cs, swatches, "Red", new Color(0.9f, 0.1f, 0.1f, 1f));
        PnSwatch(cs, swatches, "Orange", new Color(1f, 0.55f, 0f, 1f));
        PnSwatch(cs, swatches, "Green", new Color(0.1f, 0.65f, 0.2f, 1f));
        PnSwatch(cs, swatches, "Blue", new Color(0.1f, 0.3f, 0.9f, 1f));
        PnSwatch(cs, swatches, "Grey", new Color(0.5f, 0.5f, 0.5f, 1f));

        var drainage = Ui("DrainageSwatches", go.transform).transform;
        // The three drainage swatches start black; the picker keeps their Images in foulSwatch,
        // combinedSwatch and stormSwatch.
        cs.foulSwatch = PnSwatch(cs, drainage, "Foul", Color.black);
        cs.combinedSwatch = PnSwatch(cs, drainage, "Combined", Color.black);
        cs.stormSwatch = PnSwatch(cs, drainage, "Storm", Color.black);

        // Cancel and Done call the picker's methods by name.
        UiButton("Cancel", go.transform, "Cancel", cs, "CancelColorPicker");
        UiButton("Done", go.transform, "Done", cs, "CloseColorPicker");
        go.SetActive(false);
        return cs;
    }

    static Image PnSwatch(ColorSelector cs, Transform parent, string name, Color color)
    {
        // The swatch is a button with an empty label whose Image holds the colour. A click passes
        // that Image object itself, in Object mode, to PickSwatch.
        var b = UiButton(name, parent, "");
        var image = b.GetComponent<Image>();
        image.color = color;
        b.onClick.AddPersistentListener(cs, "PickSwatch", PersistentListenerMode.Object, image);
        return image;
    }

    // ------------------------------------------------------------------ style sprites

    /// <summary>A placeholder sprite per style (the art is not here), named after it.</summary>
    void PnStyleSprites()
    {
        var csm = Find<ChamberStyleManager>();
        // Each DrainStyle value except None gets one entry with a blank sprite named after it;
        // Gully, for example, gets a sprite named "Gully". The outfall UI sprite is set on its
        // own.
        foreach (DrainStyle style in Enum.GetValues(typeof(DrainStyle)))
        {
            if (style == DrainStyle.None) continue;
            csm.styleSprites.Add(new ChamberStyleManager.StyleSprite { style = style, chamberSprite = BlankSprite(style.ToString()) });
        }
        csm.UI_Outfall = BlankSprite("UI_Outfall");
    }

    // ------------------------------------------------------------------ chamber panel

    void PnChamberPanel(ColorSelector picker)
    {
        var cpm = Find<ChamberPropertiesManager>();
        // The chamber panel uses the one shared picker.
        cpm.colorSelector = picker;

        // The panel's EventTrigger sends each PointerDown on it to onChamberPropertiesPanelClick.
        var ui = Ui("ChamberPropertiesUI", cpm.transform, typeof(Image), typeof(EventTrigger));
        Place(ui, 0f, 0f, 300f, 200f);
        Trigger(ui, EventTriggerType.PointerDown, cpm, "onChamberPropertiesPanelClick");
        cpm.ChamberPropertiesUI = ui;
        // SetField fills a field by its name, here the panel's RectTransform, where the code does
        // not assign the field directly.
        SetField(cpm, "chamberPropertiesPanel", (RectTransform)ui.transform);
        cpm.panelTitle = UiText("Title", ui.transform, "Chamber Properties");
        // Close passes true to CloseChamberProperties.
        PnButton("Close", ui.transform, "Close", cpm, "CloseChamberProperties", PersistentListenerMode.Bool, true);

        var main = Ui("mainContent", ui.transform);
        cpm.mainContent = main;
        // Reference, IL, style, colour, size, sewer type and actions are all children of
        // mainContent.
        var m = main.transform;

        // Reference and IL, each with its label style button.
        cpm.ReferenceField = PnInput("ReferenceField", m, "");
        cpm.ILField = PnInput("ILField", m, "IL");
        // Both label style buttons are kept as GameObjects, not as Buttons.
        cpm.refStyleBttn = UiButton("RefStyleButton", m, "Style", cpm, "OnRefStyleEditEnter").gameObject;
        cpm.ilStyleBttn = UiButton("ILStyleButton", m, "Style", cpm, "OnDepthStyleEditEnter").gameObject;

        // Style: preview (inside its container), name, change button.
        var style = Ui("Style", m);
        SetField(cpm, "styleContainer", style);
        var previewContainer = Ui("PreviewContainer", style.transform);
        // The style preview has a Shadow and ignores hits; it sits inside its own container beside
        // the name text.
        var preview = Ui("StylePreview", previewContainer.transform, typeof(Image), typeof(Shadow));
        preview.GetComponent<Image>().raycastTarget = false;
        cpm.chamberStylePreview = preview.GetComponent<Image>();
        var textContainer = Ui("TextContainer", style.transform);
        SetField(cpm, "TextContainer", (RectTransform)textContainer.transform);
        cpm.styleTextPreview = UiText("StyleName", textContainer.transform);
        cpm.editStyleBttn = UiButton("EditStyle", style.transform, "Change", cpm, "ChangeNodeStyleClicked");
        // The Change button's label is the first TextMeshProUGUI found under it.
        cpm.editStyleText = cpm.editStyleBttn.GetComponentInChildren<TextMeshProUGUI>();

        // Colour.
        cpm.ChamberColorButton = UiButton("Colour", m, "", cpm, "ChangeChamberColor");
        // ColourPreview is a child of the colour button and starts black. Default calls
        // SetDefaultChamberCol.
        cpm.chamberColorPreview = PnImage("ColourPreview", cpm.ChamberColorButton.transform, Color.black);
        UiButton("DefaultColour", m, "Default", cpm, "SetDefaultChamberCol");

        // Size: the summary, the pencil that opens the entry panel, the size preview.
        var size = Ui("Size", m);
        cpm.SizeField = UiText("SizeField", size.transform);
        // The size entry panel starts hidden, and the Edit button shows it. Apply inside it calls
        // SetChamberSize, and the Edit button's RectTransform is kept as sizeFieldInputBtn.
        var sizePanel = Panel("SizePanel", size.transform, false);
        cpm.sizeFieldPanel = sizePanel;
        var pencil = PnButton("EditSize", size.transform, "Edit", sizePanel, "SetActive", PersistentListenerMode.Bool, true);
        cpm.sizeFieldInputBtn = (RectTransform)pencil.transform;
        cpm.lengthInput = PnInput("Length", sizePanel.transform);
        cpm.widthInput = PnInput("Width", sizePanel.transform);
        UiButton("Apply", sizePanel.transform, "Apply", cpm, "SetChamberSize");
        var sizePreview = Ui("SizePreview", size.transform);
        cpm.styleSizePrevContainer = (RectTransform)sizePreview.transform;
        cpm.styleSizePreviewImage = PnImage("Image", sizePreview.transform, Color.black);

        // Sewer type arrows.
        var sewer = Ui("SewerType", m, typeof(Image), typeof(Outline));
        // The sewer type row keeps its Outline apart from its label. The arrows call
        // SetPreviousSewerType and SetNextSewerType.
        cpm.sewerTypeDDOutline = sewer.GetComponent<Outline>();
        cpm.sewerTypeLabel = UiText("Label", sewer.transform);
        cpm.prevButton = UiButton("Previous", sewer.transform, "<", cpm, "SetPreviousSewerType");
        cpm.nextButton = UiButton("Next", sewer.transform, ">", cpm, "SetNextSewerType");

        // Actions.
        var actions = Ui("Actions", m);
        // The actions container and the Duplicate button's object are stored by field name; Branch
        // and Delete are only wired to their methods.
        SetField(cpm, "actions", actions.transform);
        UiButton("Branch", actions.transform, "Branch", cpm, "AddBranch");
        cpm.editConnectionsButton = UiButton("EditConnections", actions.transform, "Connections", cpm, "onEditConnections");
        SetField(cpm, "duplicateAction", UiButton("Duplicate", actions.transform, "Duplicate", cpm, "DuplicateChamber").gameObject);
        UiButton("Delete", actions.transform, "Delete", cpm, "DeleteChamber");

        // Connection editing: the list of points and Done; the delete prompt.
        var connections = Panel("Connections", ui.transform, true);
        cpm.connectionsPanel = connections;
        var list = Ui("List", connections.transform);
        SetField(cpm, "mainConnectionParent", list.transform);
        UiButton("Done", connections.transform, "Done", cpm, "exitEditConnectionMode");

        // The delete prompt starts hidden and shows the connection's name. Confirm calls
        // deleteConnectionPoint and Cancel calls cancelDeleteConnection.
        var deleteCheck = Panel("DeleteConnectionCheck", ui.transform, false);
        cpm.deleteConnectionCheckUI = deleteCheck;
        cpm.connectionNameLabel = UiText("Name", deleteCheck.transform);
        UiButton("Confirm", deleteCheck.transform, "Delete", cpm, "deleteConnectionPoint");
        UiButton("Cancel", deleteCheck.transform, "Cancel", cpm, "cancelDeleteConnection");

        // The row prefab is built with cpm, so its buttons call this panel's methods.
        SetField(cpm, "connectionLabelPrefab", PnConnectionLabelPrefab(cpm));

        // A click on a chamber (or a channel's Point) opens this panel beside it.
        var save = DrawingPrefab.GetComponent<SaveManager>();
        // Only the Dot and Aco prefabs are scanned, and a null one is skipped. The true argument
        // takes in inactive children too. Each ChamberProperties with a chamberButton gets
        // OnChamberClick on itself, with no argument.
        foreach (var prefab in new[] { save.DotPrefab, save.AcoPrefab })
        {
            if (prefab == null) continue;
            foreach (var cp in prefab.GetComponentsInChildren<ChamberProperties>(true))
                if (cp.chamberButton != null)
                    cp.chamberButton.onClick.AddPersistentListener(cp, "OnChamberClick", PersistentListenerMode.Void);
        }
    }

    /// <summary>A row of the connections list: colour, name, its place on a small map, delete and new-line buttons
    /// (wired to the chamber panel with the row itself as argument).</summary>
    GameObject PnConnectionLabelPrefab(ChamberPropertiesManager cpm)
    {
        var go = NewPrefab("ConnectionLabel", true, typeof(Image), typeof(ConnectionLabel));
        // Each connection row is 220 by 24, with its colour, name, map, Delete and New Line as
        // children.
        Place(go, 0f, 0f, 220f, 24f);
        var label = go.GetComponent<ConnectionLabel>();
        label.colorIndicator = PnImage("Colour", go.transform, Color.white);
        label.nameText = UiText("Name", go.transform);
        var map = Ui("Map", go.transform);
        // The marker sits inside the small Map object, and its RectTransform is kept as
        // positionIndicator.
        label.positionIndicator = (RectTransform)PnImage("Marker", map.transform, Color.black).transform;
        // Object mode passes the row's ConnectionLabel, so each click hands the panel the row it
        // came from.
        label.deleteButton = PnButton("Delete", go.transform, "Delete", cpm, "deleteConnectionCheck", PersistentListenerMode.Object, label);
        PnButton("NewLine", go.transform, "New Line", cpm, "startNewLineFromConnection", PersistentListenerMode.Object, label);
        return go;
    }

    // ------------------------------------------------------------------ library

    static readonly (DrainCategory category, string display, float height, (string name, string display)[] tiles)[] LibraryTiles =
    {
        (DrainCategory.MH, "Manholes", 160f, new[] { ("MH_Square", "Square Manhole"), ("MH_Circle", "Round Manhole"),
            ("MH_Triangle", "Triangle Manhole"), ("MH_Ringed", "Ringed Manhole") }),
        (DrainCategory.IC, "Inspection Chambers", 160f, new[] { ("IC_Square", "Square Inspection Chamber"),
            ("IC_Circle", "Round Inspection Chamber"), ("IC_Rect", "Rectangular Inspection Chamber") }),
        // SinkGully comes before Sink, since the library finds a style's tile by name prefix.
        (DrainCategory.Inlets, "Inlets", 160f, new[] { ("Gully", "Gully"), ("YardGully", "Yard Gully"),
            ("SinkGully", "Sink Gully"), ("RWP", "Rainwater Pipe"), ("Channel", "Channel") }),
        (DrainCategory.Fixtures, "Fixtures", 200f, new[] { ("SVP", "Soil Vent Pipe"), ("SK", "Sink Connection"),
            ("WC", "WC Connection"), ("Sink", "Sink"), ("Toilet", "Toilet"), ("Bath", "Bath"), ("Shower", "Shower") }),
        (DrainCategory.Storage, "Storage", 120f, new[] { ("SepticTank", "Septic Tank"), ("Soakaway", "Soakaway"),
            ("Attenuation", "Attenuation Tank") }),
        (DrainCategory.ControlnTreatment, "Control & Treatment", 240f, new[] { ("HydroBrake", "Hydro-Brake"),
            ("Interceptor", "Interceptor"), ("ControlChamber", "Control Chamber"), ("PenstockChamber", "Penstock Chamber"),
            ("NoneReturnValve", "Non-Return Valve"), ("OilSeperator", "Oil Separator"), ("GreaseTrap", "Grease Trap"),
            ("CatchPit", "Catch Pit"), ("SiltTrap", "Silt Trap") }),
        (DrainCategory.Terminations, "Terminations", 160f, new[] { ("Outfall", "Outfall"), ("RoddingEye", "Rodding Eye"),
            ("Lamphole", "Lamphole"), ("Point", "Point"), ("Node", "Node") }),
    };

    DrainageLibraryManager PnLibrary()
    {
        var dlm = Find<DrainageLibraryManager>();
        var win = Ui("LibraryWindow", dlm.transform, typeof(Image));
        // The window is 320 by 305 and is hidden at the end, once all its parts are added.
        Place(win, 0f, 0f, 320f, 305f);
        dlm.libraryWindow = win;
        var w = win.transform;
        dlm.windowTitleText = UiText("Title", w, "Drainage Library");
        UiButton("Close", w, "Close", dlm, "CloseLibrary");
        dlm.searchField = PnInput("Search", w, "Search styles");

        // The category dropdown and its buttons (the manager wires the buttons at Start).
        var dropdown = Ui("CategoryDropdown", w, typeof(Image), typeof(CustomToggle));
        // The category dropdown is a CustomToggle with an icon and a label, kept as
        // catagoryDropDownInput.
        dlm.catagoryDropDownInput = dropdown.GetComponent<CustomToggle>();
        dlm.dropdownIcon = PnImage("Icon", dropdown.transform, Color.black);
        dlm.dropdownLabel = UiText("Label", dropdown.transform);
        var categories = Ui("Categories", w);
        dlm.MH_CategoryButton = UiButton("MH", categories.transform, "Manholes");
        dlm.IC_CategoryButton = UiButton("IC", categories.transform, "Inspection Chambers");
        dlm.Inlets_CategoryButton = UiButton("Inlets", categories.transform, "Inlets");
        dlm.Fixtures_CategoryButton = UiButton("Fixtures", categories.transform, "Fixtures");
        dlm.Storage_CategoryButton = UiButton("Storage", categories.transform, "Storage");
        dlm.ControlnTreatment_CategoryButton = UiButton("ControlnTreatment", categories.transform, "Control & Treatment");
        dlm.Termination_CategoryButton = UiButton("Terminations", categories.transform, "Terminations");

        // The category panels with their tiles; MH and IC carry the Filled/Outline buttons.
        var content = Ui("Content", w);
        // For each LibraryTiles entry, a panel named after its category gets that entry's height.
        // ControlnTreatment, with nine tiles, is 240 tall, for example, and Storage, with three,
        // is 120.
        foreach (var (category, display, height, tiles) in LibraryTiles)
        {
            var panel = Ui(category.ToString(), content.transform);
            Place(panel, 0f, 0f, 300f, height);
            // MH and IC get their Filled and Outline buttons before their tiles, so those buttons
            // come first among the panel's children.
            if (category == DrainCategory.MH)
            {
                dlm.MH_FilledButton = PnVariantButton("Filled", panel.transform);
                dlm.MH_OutlineButton = PnVariantButton("Outline", panel.transform);
            }
            else if (category == DrainCategory.IC)
            {
                dlm.IC_FilledButton = PnVariantButton("Filled", panel.transform);
                dlm.IC_OutlineButton = PnVariantButton("Outline", panel.transform);
            }
            foreach (var (name, tileDisplay) in tiles) PnTile(panel.transform, name, category, tileDisplay);
            // Only the Manholes panel starts shown.
            panel.SetActive(category == DrainCategory.MH);
            // Each panel is registered with its category, display name and a blank icon named
            // after the category plus "Icon", for example "MHIcon".
            dlm.categoryPanels.Add(new DrainageLibraryManager.CategoryPanel
            {
                category = category, panel = panel, displayName = display, icon = BlankSprite(category + "Icon")
            });
        }

        // Search results.
        var search = Panel("SearchPanel", w, false);
        dlm.searchPanel = search;
        // The header starts at a count of 0, before any search.
        dlm.searchHeaderText = UiText("Header", search.transform, "Search Results (0)");
        var scroll = Ui("Scroll", search.transform, typeof(ScrollRect));
        dlm.searchScrollView = scroll.GetComponent<ScrollRect>();
        var results = Ui("Results", scroll.transform, typeof(GridLayoutGroup));
        Place(results, 0f, 0f, 300f, 100f);
        var grid = results.GetComponent<GridLayoutGroup>();
        // With 90 by 90 cells and 10 spacing in the 300 wide results area, three cells fit per row
        // (3 × 90 + 2 × 10 = 290); a fourth would need 390.
        grid.cellSize = new Vector2(90f, 90f);
        grid.spacing = new Vector2(10f, 10f);
        dlm.searchGrid = grid;
        dlm.searchResultsContainer = results.transform;
        // The search result prefab is built with the same parts as a library tile.
        dlm.searchResultPrefab = PnTilePrefab();

        // Footer: the hover preview text (placing) or Change/Cancel (changing a chamber's style).
        var footer = Ui("Footer", w);
        dlm.footer = (RectTransform)footer.transform;
        var footerText = Ui("Display", footer.transform);
        dlm.footerDisplayTextContainer = footerText;
        dlm.styleDisplayText = UiText("Text", footerText.transform);
        // The Change and Cancel buttons start hidden, leaving the display text shown. Cancel calls
        // CloseLibrary, the same as the window's Close.
        var buttons = Panel("Buttons", footer.transform, false);
        dlm.footerButtonContainer = buttons;
        dlm.changeStyleButton = UiButton("Change", buttons.transform, "Change", dlm, "ConfirmStyleChange");
        UiButton("Cancel", buttons.transform, "Cancel", dlm, "CloseLibrary");

        win.SetActive(false);
        return dlm;
    }

    /// <summary>A Filled/Outline button: the label is the second child of its first child, where the library
    /// recolours it.</summary>
    static Button PnVariantButton(string name, Transform parent)
    {
        // Wrapper is the root's first child, with Icon as its child 0 and the Label as its child
        // 1.
        var go = Ui(name, parent, typeof(Image), typeof(Button));
        var wrapper = Ui("Wrapper", go.transform);
        PnImage("Icon", wrapper.transform, Color.black);
        UiText("Label", wrapper.transform, name);
        var b = go.GetComponent<Button>();
        // The root's Image is the button's target graphic, so its colour reacts to hover and
        // press.
        b.targetGraphic = go.GetComponent<Image>();
        return b;
    }

    static void PnTileParts(GameObject go, StyleSelector selector)
    {
        // Each tile is 60 by 60 on a white background.
        Place(go, 0f, 0f, 60f, 60f);
        go.GetComponent<Image>().color = Color.white;
        // The children come in order: Icon (dark grey), Selected (blue), Pending (light blue). The
        // two frames come later, so they draw over the icon when shown, and both start hidden.
        selector.icon = PnImage("Icon", go.transform, new Color32(45, 47, 52, 255));
        var selected = PnImage("Selected", go.transform, new Color32(36, 107, 204, 255));
        selected.gameObject.SetActive(false);
        selector.selectedFrame = selected.gameObject;
        var pending = PnImage("Pending", go.transform, new Color32(151, 197, 255, 255));
        pending.gameObject.SetActive(false);
        selector.pendingFrame = pending.gameObject;
    }

    static void PnTile(Transform panel, string name, DrainCategory category, string display)
    {
        var go = Ui(name, panel, typeof(Image), typeof(StyleSelector));
        var selector = go.GetComponent<StyleSelector>();
        // Enum.TryParse matches the tile name against the DrainStyle members, case sensitive; a
        // name that matches none sets None. "MH_Square", for example, becomes that style only if
        // DrainStyle has such a member.
        selector.Style = Enum.TryParse(name, out DrainStyle style) ? style : DrainStyle.None;
        selector.Category = category;
        selector.DisplayName = display;
        PnTileParts(go, selector);
    }

    GameObject PnTilePrefab()
    {
        var go = NewPrefab("SearchResult", true, typeof(Image), typeof(StyleSelector));
        // The search result prefab gets the tile parts but no Style, Category or DisplayName.
        PnTileParts(go, go.GetComponent<StyleSelector>());
        return go;
    }

    // ------------------------------------------------------------------ run preset editor

    RunPresetEditorPanel PnPresetEditor(ColorSelector picker)
    {
        // Reuses a RunPresetEditorPanel found in the scene, and otherwise creates one on the
        // canvas.
        var ed = Find<RunPresetEditorPanel>() ?? Ui("RunPresetEditorPanel", Canvas, typeof(RunPresetEditorPanel)).GetComponent<RunPresetEditorPanel>();
        // The picker, the drains toolbar and the style manager are given to the editor by field
        // name.
        SetField(ed, "colorSelector", picker);
        SetField(ed, "drainTb", Find<DrainsToolbar>());
        SetField(ed, "chamberStyleManager", Find<ChamberStyleManager>());

        // The 360 by 520 panel is itself a Button, kept as panelButton.
        var panel = Ui("RunPresetPanel", ed.transform, typeof(Image), typeof(Button));
        Place(panel, 0f, 0f, 360f, 520f);
        ed.runPresetPanel = panel;
        ed.panelButton = panel.GetComponent<Button>();
        var p = panel.transform;

        // Header.
        ed.headerIcon = PnImage("HeaderIcon", p, Color.black);
        ed.runNameField = PnInput("Name", p, "Preset name");
        var sewer = Ui("SewerType", p, typeof(Image));
        SetField(ed, "sewerTypeContainer", (RectTransform)sewer.transform);
        SetField(ed, "sewerTypeText", UiText("Text", sewer.transform));

        // Chamber.
        var chamber = Ui("Chamber", p).transform;
        ed.chamberPreview = PnImage("Preview", chamber, Color.black);
        ed.currentChamberText = UiText("StyleName", chamber);
        ed.changeStyleButton = UiButton("ChangeStyle", chamber, "Change");
        ed.lengthField = PnInput("Length", chamber);
        ed.widthField = PnInput("Width", chamber);
        ed.chamberColorButton = UiButton("ChamberColour", chamber, "", ed, "EditChamberColor");

        // The style pop-up: MH or IC symbols, one button each named after its style.
        var selector = Ui("ChamberStyleSelector", p);
        ed.chamberStyleSelector = selector;
        // MH starts on and IC off, with IC_Styles hidden to match. Each toggle's change calls
        // ToggleMHs or ToggleICs with no argument.
        ed.MH_Toggle = PnToggle("MH", selector.transform, "Manholes", true);
        ed.MH_Toggle.onValueChanged.AddPersistentListener(ed, "ToggleMHs", PersistentListenerMode.Void);
        ed.IC_Toggle = PnToggle("IC", selector.transform, "Inspection Chambers", false);
        ed.IC_Toggle.onValueChanged.AddPersistentListener(ed, "ToggleICs", PersistentListenerMode.Void);
        ed.MH_Styles = Ui("MH_Styles", selector.transform);
        ed.IC_Styles = Ui("IC_Styles", selector.transform);
        // One button for each DrainStyle whose name starts with MH_ or IC_, labelled with
        // underscores turned into spaces, so MH_Square would read "MH Square". Other styles get no
        // button, and these buttons get no listener.
        foreach (DrainStyle style in Enum.GetValues(typeof(DrainStyle)))
        {
            string n = style.ToString();
            if (n.StartsWith("MH_")) UiButton(n, ed.MH_Styles.transform, n.Replace("_", " "));
            else if (n.StartsWith("IC_")) UiButton(n, ed.IC_Styles.transform, n.Replace("_", " "));
        }
        ed.IC_Styles.SetActive(false);
        UiButton("Apply", selector.transform, "Apply", ed, "ApplyStyleSelection");
        UiButton("Cancel", selector.transform, "Cancel", ed, "CancelStyleSelection");

        // Line type dropdown (its first text is the selected type) and its options.
        var lineType = Ui("LineType", p, typeof(Image), typeof(CustomToggle));
        ed.lineTypeDropdown = lineType.GetComponent<CustomToggle>();
        // The label, the dropdown's first text, starts as "Default".
        UiText("Label", lineType.transform, "Default");
        var options = Ui("LineTypeOptions", p);
        ed.lineTypeOptionsParent = options.transform;
        // EventDefined passes the dropdown's own bool on to SetActive, so turning it on shows the
        // options and turning it off hides them.
        ed.lineTypeDropdown.onValueChanged.AddPersistentListener(options, "SetActive", PersistentListenerMode.EventDefined);
        foreach (LineType type in Enum.GetValues(typeof(LineType)))
        {
            if (type == LineType.None) continue;
            // Each LineType except None gets a button that passes its enum value as an int to
            // OnLineTypeSelected, plus a black icon.
            var b = PnButton(type.ToString(), options.transform, type.ToString(), ed, "OnLineTypeSelected", PersistentListenerMode.Int, (int)type);
            PnImage("Icon", b.transform, Color.black);
        }
        options.SetActive(false);

        // Steppers, line colour.
        var line = Ui("Line", p).transform;
        (ed.thicknessDownButton, ed.thicknessField, ed.thicknessUpButton) = PnStepper("Thickness", line);
        (ed.pipeCountDownButton, ed.pipeCountField, ed.pipeCountUpButton) = PnStepper("PipeCount", line);
        // Tuple deconstruction puts each stepper's down button, field and up button into the
        // editor's three fields. The line colour button calls EditLineColor.
        ed.lineColorButton = UiButton("LineColour", line, "", ed, "EditLineColor");

        // Arrows.
        var arrows = Ui("Arrows", p).transform;
        // The arrow style is cycled by the < and > buttons around its icon, followed by the count
        // and size steppers.
        ed.arrowCycle_L = UiButton("ArrowStyleLeft", arrows, "<");
        ed.arrowStyleIcon = PnImage("ArrowStyle", arrows, Color.black);
        ed.arrowCycle_R = UiButton("ArrowStyleRight", arrows, ">");
        (ed.arrowCountDownButton, ed.arrowCountInput, ed.arrowCountUpButton) = PnStepper("ArrowCount", arrows);
        (ed.arrowSizeDownButton, ed.arrowSizeInput, ed.arrowSizeUpButton) = PnStepper("ArrowSize", arrows);

        // Direction.
        var direction = Ui("Direction", p).transform;
        // Downstream starts on and the other two direction toggles start off.
        ed.upstreamToggle = PnToggle("Upstream", direction, "Upstream", false);
        ed.downstreamToggle = PnToggle("Downstream", direction, "Downstream", true);
        ed.noneToggle = PnToggle("None", direction, "None", false);

        // Live preview: the pipe rows (a template the editor copies per pipe) and the arrow beside them.
        var preview = Ui("Preview", p).transform;
        var pipes = Ui("Pipes", preview, typeof(GridLayoutGroup));
        // 300 by 5 cells make each pipe row a thin strip, and the Pipe image inside is the
        // template row.
        pipes.GetComponent<GridLayoutGroup>().cellSize = new Vector2(300f, 5f);
        ed.linePreviewImage = PnImage("Pipe", pipes.transform, Color.black);
        ed.arrowPreviewImage = PnImage("Arrow", preview, Color.black);

        // Footer and prompts.
        ed.saveButton = UiButton("Save", p, "Save");
        // Save, Reset and Close are created without listeners.
        ed.resetButton = UiButton("Reset", p, "Reset");
        ed.cancelButton = UiButton("CloseButton", p, "Close");
        // The background and both prompts start hidden. Cancel on the reset prompt and Back on the
        // save prompt each hide their prompt and then the background. Confirm, Save and Discard
        // call the editor.
        var bg = Panel("PromptBackground", p, false);
        ed.promptbg = bg;
        var reset = Panel("ResetPrompt", p, false);
        ed.resetPrompt = reset;
        UiButton("Confirm", reset.transform, "Reset", ed, "ResetRunPreset");
        var keep = PnButton("Cancel", reset.transform, "Cancel", reset, "SetActive", PersistentListenerMode.Bool, false);
        keep.onClick.AddPersistentListener(bg, "SetActive", PersistentListenerMode.Bool, false);
        var save = Panel("SavePrompt", p, false);
        ed.savePrompt = save;
        UiButton("Save", save.transform, "Save", ed, "SaveRunPreset");
        UiButton("Discard", save.transform, "Discard", ed, "CloseRunPreset");
        var back = PnButton("Back", save.transform, "Back", save, "SetActive", PersistentListenerMode.Bool, false);
        back.onClick.AddPersistentListener(bg, "SetActive", PersistentListenerMode.Bool, false);
        return ed;
    }

    // ------------------------------------------------------------------ drains toolbar: cards, features, buttons

    void PnDrainsToolbar(RunPresetEditorPanel editor, DrainageLibraryManager library, LineOptions lineOptions)
    {
        var tb = Find<DrainsToolbar>();
        tb.runPresetEditor = editor;

        // The drainage part sets the toolbar's Inspector list of run presets; the toolbar builds a card for each.
        var tab = tb.defaultDrainTab != null ? tb.defaultDrainTab : Ui("defaultDrainTab", tb.transform);
        tb.defaultDrainTab = tab;
        tb.runPresetOptionParent = Ui("RunPresetOptions", tab.transform).transform;
        tb.runPresetOptionPrefab = PnPresetCardPrefab();
        // The create-preset icon is a blank sprite named "CreatePreset".
        tb.createPresetIcon = BlankSprite("CreatePreset");

        var features = Ui("FeaturePresets", tab.transform);
        tb.featurePresetParent = features.transform;
        // One FeaturePresetOption for each of these five styles, using its own Image as the icon
        // and the style's name as the label. Its Place button gets no listener.
        foreach (var style in new[] { DrainStyle.Gully, DrainStyle.RWP, DrainStyle.SVP, DrainStyle.RoddingEye, DrainStyle.Channel })
        {
            var go = Ui(style.ToString(), features.transform, typeof(Image), typeof(FeaturePresetOption));
            var feature = go.GetComponent<FeaturePresetOption>();
            feature.selectedStyle = style;
            feature.icon = go.GetComponent<Image>();
            feature.nameLabel = UiText("Name", go.transform, style.ToString());
            feature.startButton = UiButton("Start", go.transform, "Place");
        }

        // Insert Node and Connect Pipe call the toolbar, Library opens the library window, and
        // Sewer Colours opens the line colour options.
        UiButton("InsertNodeButton", tab.transform, "Insert Node", tb, "StartInsertNode");
        UiButton("ConnectPipeButton", tab.transform, "Connect Pipe", tb, "StartConnectPipe");
        UiButton("LibraryButton", tab.transform, "Library", library, "OpenLibrary");
        UiButton("SewerColoursButton", tab.transform, "Sewer Colours", lineOptions, "OpenLineColorOptions");
    }

    RunPresetOption PnPresetCardPrefab()
    {
        // Each preset card is 120 by 40. Its Shadow is kept as shadowEffect, Start and Edit are
        // created without listeners, and pointer enter and exit go to the two hover methods.
        var go = NewPrefab("RunPresetOption", true, typeof(Image), typeof(RunPresetOption), typeof(Shadow), typeof(EventTrigger));
        Place(go, 0f, 0f, 120f, 40f);
        var option = go.GetComponent<RunPresetOption>();
        option.icon = go.GetComponent<Image>();
        option.nameLabel = UiText("Name", go.transform);
        option.startButton = UiButton("Start", go.transform, "Start");
        option.editButton = UiButton("Edit", go.transform, "Edit");
        option.shadowEffect = go.GetComponent<Shadow>();
        Trigger(go, EventTriggerType.PointerEnter, option, "OnNewRunBttnHover");
        Trigger(go, EventTriggerType.PointerExit, option, "OnNewRunBttnHoverExit");
        return option;
    }

    // ------------------------------------------------------------------ run properties, quick prompt

    void PnLineProperties()
    {
        var lpm = Find<LinePropertiesManager>();
        var ui = Ui("LinePropertiesUI", lpm.transform, typeof(Image));
        // The run properties panel is 260 by 120, kept in LineProperiesUI, and starts hidden after
        // its texts, inputs and Close button are added.
        Place(ui, 0f, 0f, 260f, 120f);
        lpm.LineProperiesUI = ui;
        lpm.sewerTypeText = UiText("SewerType", ui.transform);
        lpm.referenceText = UiText("Reference", ui.transform);
        lpm.lineDetailsText = UiText("Details", ui.transform);
        lpm.sizeInput = PnInput("Size", ui.transform, "Size");
        lpm.materialInput = PnInput("Material", ui.transform, "Material");
        lpm.lengthInput = PnInput("Length", ui.transform, "Length");
        UiButton("Close", ui.transform, "Close", lpm, "CloseLineProperties");
        ui.SetActive(false);
    }

    void PnQuickPrompt()
    {
        var qp = Find<QuickPromptScript>();
        var prompt = Ui("LinePrompt", qp.transform, typeof(Image));
        Place(prompt, 0f, 0f, 160f, 40f);
        // The line prompt takes no pointer hits, so it does not block clicks on what lies beneath;
        // it starts hidden.
        prompt.GetComponent<Image>().raycastTarget = false;
        qp.linePrompt = prompt;
        qp.linePromptText = UiText("Text", prompt.transform);
        prompt.SetActive(false);
    }

    // ------------------------------------------------------------------ sewer colours

    /// <summary>The sewer colour options (LineOptions): a row per sewer with its colour button and icon, save as
    /// default and revert, and Apply to recolour the drawing's runs. The defaults are the drainage tool's colours.</summary>
    LineOptions PnLineOptions(ColorSelector picker)
    {
        // Reuses a LineOptions found in the scene, and otherwise creates one on the canvas, then
        // gives it the shared picker.
        var lo = Find<LineOptions>() ?? Ui("LineOptions", Canvas, typeof(LineOptions)).GetComponent<LineOptions>();
        lo.colorSelector = picker;
        // The true argument also finds a DrainageTool on an inactive object. Its foul, combined
        // and storm colours become the defaults.
        var tool = DrawingPrefab.GetComponentInChildren<DrainageTool>(true);
        lo.DefaultFoul = tool.FoulColour;
        lo.DefaultCombined = tool.CombinedColour;
        lo.DefaultStorm = tool.StormColour;

        var prompt = Ui("LineOptionsPrompt", lo.transform, typeof(Image));
        Place(prompt, 0f, 0f, 260f, 160f);
        lo.lineOptionsPrompt = prompt;
        var p = prompt.transform;

        var foul = Ui("Foul", p).transform;
        // Each sewer row has the same four parts: a colour button, an icon, Save (the default) and
        // Revert, each calling its own LineOptions method.
        lo.FoulLineColorBttn = UiButton("Colour", foul, "Foul", lo, "SetFoulLineCol");
        lo.FoulLineIcon = PnImage("Icon", foul, Color.black);
        lo.FoulDefaultBttn = UiButton("SaveDefault", foul, "Save", lo, "SetDefaultFoulLine");
        lo.ResetFoulButton = UiButton("Revert", foul, "Revert", lo, "RevertFoulLine");

        var combined = Ui("Combined", p).transform;
        lo.CombinedLineColorBttn = UiButton("Colour", combined, "Combined", lo, "SetCombinedLineCol");
        lo.CombinedLineIcon = PnImage("Icon", combined, Color.black);
        lo.CombinedDefaultBttn = UiButton("SaveDefault", combined, "Save", lo, "SetDefaultCombinedLine");
        lo.ResetCombinedButton = UiButton("Revert", combined, "Revert", lo, "RevertCombinedLine");

        var storm = Ui("Storm", p).transform;
        lo.StormLineColorBttn = UiButton("Colour", storm, "Storm", lo, "SetStormLineCol");
        lo.StormLineIcon = PnImage("Icon", storm, Color.black);
        lo.StormDefaultBttn = UiButton("SaveDefault", storm, "Save", lo, "SetDefaultStormLine");
        lo.ResetStormButton = UiButton("Revert", storm, "Revert", lo, "RevertStormLine");

        // Apply to Project calls ApplyToProject and Close calls closeLineOptions. The whole prompt
        // starts hidden.
        UiButton("Apply", p, "Apply to Project", lo, "ApplyToProject");
        UiButton("Close", p, "Close", lo, "closeLineOptions");
        prompt.SetActive(false);
        return lo;
    }
}
