// Export's part of the scene: export mode (the page with the camera view, the legend, title blocks and
// logo placed on it, the progress prompt), the overlay viewer and the reference picture of the drawing, the map editor,
// and the licence screen. What is not set here is filled by the automatic wiring.

public partial class Scene
{
    /// <summary>
    /// The static partial hook receives the Scene being built and runs this file's Export steps on
    /// that instance.
    /// </summary>
    static partial void BuildExport(Scene s) => s.Export();

    /// <summary>A two-state toggle as GeoMapController reads it: child 0 the "off" visual, child 1 the "on" visual.</summary>
    static GameObject TwoStateToggle(string name, Transform parent, MonoBehaviour target, string method)
    {
        // The root carries the Image and the Button. Its two children are added in order, so "Off"
        // is child 0 and "On" is child 1, the indices the summary says GeoMapController reads.
        var go = Ui(name, parent, typeof(Image), typeof(Button));
        // The "off" visual starts hidden, so a new toggle first shows its "on" state.
        Ui("Off", go.transform, typeof(Image)).SetActive(false);
        Ui("On", go.transform, typeof(Image));
        // Both visuals get the same placement, at -65 on x with a 30 by 30 size, so whichever one
        // is active shows in the same spot.
        foreach (Transform visual in go.transform) Place(visual.gameObject, -65f, 0f, 30f, 30f);
        // With a null target the toggle is built without a click listener. Otherwise the named
        // method on the target is added as a persistent listener, so it is stored with the object
        // and not added at run time.
        if (target != null) go.GetComponent<Button>().onClick.AddPersistentListener(target, method);
        return go;
    }

    /// <summary>
    /// Builds the parts of the export side one after another, with ExportMode first; each step
    /// looks up the managers it fills.
    /// </summary>
    void Export()
    {
        ExportMode();
        ExportProgress();
        ExportOverlays();
        ExportMap();
        ExportLicence();
    }

    // ------------------------------------------------------------------ export mode

    void ExportMode()
    {
        var menu = Find<MenuManager>();
        var emm = Find<ExportModeManager>();
        var hubApp = Hub;
        // The drawing overlay panel is created inactive only when its slot is empty; the end of
        // this method turns it into a canvas.
        if (menu.ExportModeMenu == null) menu.ExportModeMenu = Panel("ExportModeMenu", menu.transform, false);
        if (menu.DrawingOverlay == null) menu.DrawingOverlay = Panel("DrawingOverlay", menu.transform, false);

        // The manager's own object is the export menu, so it is active exactly while export mode is open
        // (SmartLineRenderer and the legend keys read its own active state).
        Object.DestroyImmediate(menu.ExportModeMenu);
        // Whatever object was in the ExportModeMenu slot has just been destroyed, so the slot ends
        // up holding only the manager's own object.
        menu.ExportModeMenu = emm.gameObject;
        // With false, the manager keeps its local layout values when it is moved under
        // MenuManager, instead of keeping its world position.
        emm.transform.SetParent(menu.transform, false);
        // MenuManager is already moved to the top edge, so the page goes back by as much to the middle of the screen.
        ((RectTransform)emm.transform).anchoredPosition = -((RectTransform)menu.transform).anchoredPosition;
        // For example, with MenuManager at (0, 500), the negated offset puts the page at (0, -500)
        // relative to it, which is the screen's middle. The object then starts hidden, matching
        // export mode being closed.
        emm.gameObject.SetActive(false);

        // A 1920 by 1080 target with a 24-bit depth buffer. The one texture goes to MenuManager
        // and to the manager, along with the scene camera, so both refer to the same capture.
        var render = new RenderTexture(1920, 1080, 24) { name = "ExportCameraRender" };
        menu.cameraViewTexture = render;
        emm.cameraRender = render;
        emm.cam = Camera;

        var viewer = Ui("ExportViewer", emm.transform);
        // The viewer, its viewport and the camera picture are each 1600 by 900. That is the 16:9
        // shape of the 1920 by 1080 texture at five sixths of its size, so the capture is scaled
        // evenly.
        Place(viewer, 0f, 0f, 1600f, 900f);
        menu.ExportViewer = viewer;
        emm.viewPort = Ui("ViewPort", viewer.transform, typeof(Image));
        Place(emm.viewPort, 0f, 0f, 1600f, 900f);
        // Alpha 0 makes the viewport's image invisible while its Image component stays on the
        // object.
        emm.viewPort.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        emm.cameraView = Ui("CameraView", emm.viewPort.transform, typeof(RawImage)).GetComponent<RawImage>();
        Place(emm.cameraView.gameObject, 0f, 0f, 1600f, 900f);
        // The camera picture takes no pointer hits, so clicks on it pass to the graphics beneath
        // it.
        emm.cameraView.raycastTarget = false;

        // What is placed on the page: the legend (bottom right), the title blocks (bottom left) and the logo (top
        // right). TransferOverlay copies the page's children onto the drawing overlay for the export.
        var page = emm.cameraView.transform;
        // The legend and the title blocks are moved onto the page only when the scene has them.
        // With false they keep their local layout before a new position is set.
        var legend = Find<LegendScript>();
        if (legend != null)
        {
            legend.transform.SetParent(page, false);
            ((RectTransform)legend.transform).anchoredPosition = new Vector2(620f, -330f);
            // On the 1600 by 900 page, whose edges lie at ±800 and ±450, the position (620, -330)
            // is towards the bottom right. legendGLG is filled only when the legend has a
            // KeyContainer.
            if (legend.KeyContainer != null) emm.legendGLG = legend.KeyContainer.GetComponent<GridLayoutGroup>();
        }
        var blocks = Find<TitleBlockScript>();
        if (blocks != null)
        {
            blocks.transform.SetParent(page, false);
            // (-600, -350) puts the 300 by 160 title blocks near the page's bottom left corner.
            Place(blocks.gameObject, -600f, -350f, 300f, 160f);
        }
        var logo = Ui("Logo", page, typeof(Image));
        // (700, 380) puts the 160 by 80 logo near the top right, just inside the page's 800 and
        // 450 edges.
        Place(logo, 700f, 380f, 160f, 80f);
        emm.logoIcon = logo.GetComponent<Image>();
        // The logo starts with a generated blank sprite. The toggle icon is then given that very
        // sprite object, so both show the same picture at first.
        emm.logoIcon.sprite = BlankSprite("Thicc Lines");
        // The logo toggle is a child of the manager and not of the page, so it is not among the
        // page children that are carried over for the export.
        var toggle = Ui("LogoToggle", emm.transform, typeof(Image));
        emm.logoToggleIcon = toggle.GetComponent<Image>();
        emm.logoToggleIcon.sprite = emm.logoIcon.sprite;

        // Exit and Save logo call MenuManager; Export and Logo call the manager. The row loop
        // below starts at index 1, so with the children added here the viewer at index 0 is
        // skipped. The logo toggle lands at x -690 and each button 110 further right (-580, -470,
        // -360, -250), all at y 470.
        UiButton("ExitExportButton", emm.transform, "Exit", menu, nameof(MenuManager.ExitExportMode));
        UiButton("ExportButton", emm.transform, "Export", emm, nameof(ExportModeManager.ExportPDF));
        UiButton("ChooseLogoButton", emm.transform, "Logo", emm, nameof(ExportModeManager.ChooseLogo));
        UiButton("SaveLogoButton", emm.transform, "Save logo", menu, nameof(MenuManager.SaveLogo));
        // The logo toggle and the buttons in a row above the page.
        for (int i = 1; i < emm.transform.childCount; i++) Place(emm.transform.GetChild(i).gameObject, -800f + 110f * i, 470f, 100f, 30f);

        // The overlay canvas that the exporter renders over the capture.
        var overlay = menu.DrawingOverlay;
        // Canvas and CanvasScaler are added only when missing, so running the build again does not
        // stack a second copy of either.
        if (overlay.GetComponent<Canvas>() == null) overlay.AddComponent<Canvas>();
        if (overlay.GetComponent<CanvasScaler>() == null) overlay.AddComponent<CanvasScaler>();
        // 1920 by 1080 is the render texture's size, so the overlay canvas and the capture have
        // the same dimensions.
        Place(overlay, 0f, 0f, 1920f, 1080f);
    }

    void ExportProgress()
    {
        // The prompt component sits on its own host under the scene canvas; the window, both texts
        // and the bar are nested below it.
        var host = Ui("ProgressPrompt", Canvas, typeof(ProgressPrompt));
        var pp = host.GetComponent<ProgressPrompt>();
        pp.promptWindow = Panel("PromptWindow", host.transform, false);
        // The window is built inactive and sized 500 by 140, so no prompt shows until something
        // opens it.
        Place(pp.promptWindow, 0f, 0f, 500f, 140f);
        pp.messageText = UiText("Message", pp.promptWindow.transform);
        pp.detailText = UiText("Detail", pp.promptWindow.transform);
        var bar = Ui("ProgressBar", pp.promptWindow.transform, typeof(Image));
        pp.progressFill = Ui("Fill", bar.transform, typeof(Image)).GetComponent<Image>();
        // A Filled image draws only the share set by fillAmount, from 0 to 1. Starting at 0 the
        // bar is empty; 0.5 would show half of it.
        pp.progressFill.type = Image.Type.Filled;
        pp.progressFill.fillAmount = 0f;
    }

    // ------------------------------------------------------------------ overlays (reference picture, viewer)

    void ExportOverlays()
    {
        // Works on the WorkspaceContext of the drawing prefab, reaching its drawing manager, pan,
        // map script and raw image handler through it.
        var ctx = DrawingPrefab.GetComponent<WorkspaceContext>();
        var dm = ctx.drawingManager;
        // The overlay picture is created only when the drawing manager has none; an existing one
        // is reused as it is.
        if (dm.overlayImage == null)
        {
            var img = Ui("OverlayImage", ctx.pan.transform, typeof(RawImage));
            img.GetComponent<RawImage>().raycastTarget = false;
            // Sibling index 0 makes the picture the pan's first child, and Unity UI draws earlier
            // siblings behind later ones.
            img.transform.SetSiblingIndex(0);
            dm.overlayImage = img.GetComponent<RawImage>();
        }
        var picture = dm.overlayImage;
        ((RectTransform)picture.transform).sizeDelta = new Vector2(2560f, 2560f);
        // New or already present, the picture is given a 2560 by 2560 size and starts hidden.
        picture.gameObject.SetActive(false);

        // The map and the custom picture share the reference picture of the canvas.
        ctx.googleMapScript.Display = picture;
        ctx.rawImageHandler.referenceImage = picture;
        // The zoom patch is a child of the picture, so it moves and scales with it. It takes no
        // hits and starts hidden.
        var patch = Ui("ZoomPatch", picture.transform, typeof(RawImage));
        patch.GetComponent<RawImage>().raycastTarget = false;
        patch.SetActive(false);
        ctx.rawImageHandler.zoomPatch = patch.GetComponent<RawImage>();

        var om = Find<OverlayManager>();
        var map = Find<GeoMapController>();
        // The reference map tab is the only entry in OverlayTabs, and its viewer starts hidden.
        var tab = Panel("ReferenceMapTab", om.transform, false);
        om.OverlayTabs = new[] { tab };
        om.OverlayViewer = Ui("OverlayViewer", tab.transform, typeof(RawImage)).GetComponent<RawImage>();
        om.OverlayViewer.gameObject.SetActive(false);
        // Edit is created without a listener. Reset and Remove call OverlayManager, Add Map
        // toggles the map on GeoMapController, and the picture button calls the Toolbar.
        om.OverlayViewerEditButton = UiButton("OverlayViewerEditButton", tab.transform, "Edit");
        om.OverlayViewerResetButton = UiButton("OverlayViewerResetButton", tab.transform, "Reset", om, nameof(OverlayManager.ResetImage));
        om.OverlayViewerRemoveButton = UiButton("OverlayViewerRemoveButton", tab.transform, "Remove", om, nameof(OverlayManager.RemoveReferenceImage));
        om.geoMapOverlayButton = UiButton("geoMapOverlayButton", tab.transform, "Add Map", map, nameof(GeoMapController.ToggleMap));
        UiButton("AddReferenceImageButton", tab.transform, "Add picture or PDF", Find<Toolbar>(), nameof(Toolbar.AddReferenceImage));
        // Done sits on the manager itself, outside the tab, so it shows whether or not the tab is
        // open.
        UiButton("DoneButton", om.transform, "Done", om, nameof(OverlayManager.Done));
        // The side tab's button (TabsHandler's tabs open their panels the same way).
        UiButton("ReferenceMapTabButton", om.transform, "Reference map").onClick.AddPersistentListener(tab, "SetActive", PersistentListenerMode.Bool, true);

        var menu = Find<MenuManager>();
        // MainUI holds MenuManager's toolbar and tool selection as they stand when this step runs.
        om.MainUI = new[] { menu.Toolbar, menu.ToolSelection };
    }

    // ------------------------------------------------------------------ the map editor

    void ExportMap()
    {
        var map = Find<GeoMapController>();
        var t = map.transform;
        // The map editor and its prompts show over the other panels (its up arrow lies in the top edge's band).
        t.SetSiblingIndex(t.parent.childCount - 1);

        // Both tabs live in the search prompt. The address tab starts shown and the coordinates
        // tab hidden, the same state the Address button sets.
        map.searchPrompt = Panel("SearchPrompt", t, false);
        map.AddressTab = Panel("AddressTab", map.searchPrompt.transform, true);
        map.CoordinatesTab = Panel("CoordinatesTab", map.searchPrompt.transform, false);
        map.AddressField = UiInput("AddressField", map.AddressTab.transform);
        map.PostCodeField = UiInput("PostCodeField", map.AddressTab.transform);
        map.CityField = UiInput("CityField", map.AddressTab.transform);
        map.CountryField = UiInput("CountryField", map.AddressTab.transform);
        // Search and Use my location are children of the prompt, not of a tab, so they stay
        // visible on either tab.
        var search = UiButton("SearchButton", map.searchPrompt.transform, "Search", map, nameof(GeoMapController.SearchAddress));
        var useMyLocation = UiButton("UseMyLocationButton", map.searchPrompt.transform, "Use my location", map, nameof(GeoMapController.TryPromptForLocation));
        map.LatitudeInput = UiInput("LatitudeInput", map.CoordinatesTab.transform);
        map.LongitudeInput = UiInput("LongitudeInput", map.CoordinatesTab.transform);
        // A CustomOutline is added to each field in this list.
        foreach (var f in new[] { map.AddressField, map.PostCodeField, map.CountryField, map.LatitudeInput, map.LongitudeInput })
            f.gameObject.AddComponent<CustomOutline>();
        // The address and coordinates tabs' buttons; the prompt in the middle of the screen, its parts in a column.
        foreach (var (tab, other, label, x) in new[] { (map.AddressTab, map.CoordinatesTab, "Address", -80f),
                                                       (map.CoordinatesTab, map.AddressTab, "Coordinates", 80f) })
        {
            // Button names come from the tab names, giving AddressTabButton and
            // CoordinatesTabButton. Each shows its own tab and then hides the other, in that
            // listener order.
            var tabButton = UiButton(tab.name + "Button", map.searchPrompt.transform, label);
            tabButton.onClick.AddPersistentListener(tab, "SetActive", PersistentListenerMode.Bool, true);
            tabButton.onClick.AddPersistentListener(other, "SetActive", PersistentListenerMode.Bool, false);
            Place(tabButton.gameObject, x, 130f, 150f, 30f);
            // Each tab's children are stacked 40 apart from y 90: the four address fields at 90,
            // 50, 10 and -30, and the two coordinate fields at 90 and 50.
            for (int i = 0; i < tab.transform.childCount; i++) Place(tab.transform.GetChild(i).gameObject, 0f, 90f - 40f * i, 300f, 30f);
        }
        Place(map.searchPrompt, 0f, -500f, 320f, 320f);
        // Search and Use my location sit side by side at x -80 and 80, below the fields.
        Place(search.gameObject, -80f, -90f, 150f, 30f);
        Place(useMyLocation.gameObject, 80f, -90f, 150f, 30f);

        // The editor panel starts hidden, and Done closes it through GeoMapController.
        map.googleMapEditor = Panel("GoogleMapEditor", t, false);
        var ed = map.googleMapEditor.transform;
        // The four arrows are created first, so they are the editor's children 0 to 3; the column
        // layout below relies on that order.
        map.upArrow = (RectTransform)UiButton("UpArrow", ed, "^", map, nameof(GeoMapController.MoveUp)).transform;
        map.downArrow = (RectTransform)UiButton("DownArrow", ed, "v", map, nameof(GeoMapController.MoveDown)).transform;
        map.leftArrow = (RectTransform)UiButton("LeftArrow", ed, "<", map, nameof(GeoMapController.MoveLeft)).transform;
        map.rightArrow = (RectTransform)UiButton("RightArrow", ed, ">", map, nameof(GeoMapController.MoveRight)).transform;
        map.hybridMapButton = UiButton("HybridMapButton", ed, "Hybrid", map, nameof(GeoMapController.SetHybrid));
        map.RoadMapButton = UiButton("RoadMapButton", ed, "Road map", map, nameof(GeoMapController.SetRoadMap));
        // Road map and zoom out both start not interactable.
        map.RoadMapButton.interactable = false;
        map.ZoomInBttn = UiButton("ZoomInBttn", ed, "+", map, nameof(GeoMapController.ZoomIn));
        map.ZoomOutBttn = UiButton("ZoomOutBttn", ed, "-", map, nameof(GeoMapController.ZoomOut));
        map.ZoomOutBttn.interactable = false;
        map.zoomDisplayText = UiText("ZoomDisplayText", ed);
        UiButton("CloseEditorButton", ed, "Done", map, nameof(GeoMapController.CloseGoogleMapEditor));

        // The opacity slider passes itself to SetMapOpacity.
        var sliderGo = Ui("OpacitySlider", ed, typeof(Image), typeof(CustomSlider));
        // The slider gets Fill and Handle children and a range of 0 to 1, starting at 1.
        var slider = sliderGo.GetComponent<CustomSlider>();
        slider.fillRect = (RectTransform)Ui("Fill", sliderGo.transform, typeof(Image)).transform;
        slider.handleRect = (RectTransform)Ui("Handle", sliderGo.transform, typeof(Image)).transform;
        slider.minValue = 0f;
        slider.maxValue = 1f;
        slider.value = 1f;
        // Object mode passes the slider object itself to SetMapOpacity on each change, not the
        // float value.
        slider.onValueChanged.AddPersistentListener(map, nameof(GeoMapController.SetMapOpacity), PersistentListenerMode.Object, slider);
        map.OpacitySlider = slider;
        // Each label toggle is built by TwoStateToggle: child 0 is off, child 1 is on, and a click
        // calls the matching Toggle_ method.
        map.AllLabelsToggle = TwoStateToggle("AllLabelsToggle", ed, map, nameof(GeoMapController.Toggle_AllLabels));
        map.RoadLabelsToggle = TwoStateToggle("RoadLabelsToggle", ed, map, nameof(GeoMapController.Toggle_RoadLabels));
        map.POILabelsToggle = TwoStateToggle("POILabelsToggle", ed, map, nameof(GeoMapController.Toggle_POILabels));
        map.TransitLabelsToggle = TwoStateToggle("TransitLabelsToggle", ed, map, nameof(GeoMapController.Toggle_TransitLabels));
        // The open editor's controls (all but the arrows, which sit at the map's edges; the label toggles last) take a
        // column of their own on the right, clear of the panels along the top edge.
        Place(map.googleMapEditor, 640f, -500f, 160f, 300f);
        // Starting at 4 skips the arrows. With the fifteen children added here, i = 4 (Hybrid)
        // goes to y 120 and each next one 40 lower, down to i = 14 (the transit labels toggle) at
        // -280.
        for (int i = 4; i < ed.childCount; i++) Place(ed.GetChild(i).gameObject, 0f, 120f - 40f * (i - 4), 160f, 30f);
        Place(slider.fillRect.gameObject, 0f, 0f, 0f, 0f);
        // The fill is given zero size and the handle a width of 10.
        Place(slider.handleRect.gameObject, 0f, 0f, 10f, 0f);

        // The location prompt has Allow once and Always allow side by side at x -80 and 80, both
        // built without listeners.
        map.LocationPrompt = Panel("LocationPrompt", t, false);
        map.AllowOnceButton = UiButton("AllowOnceButton", map.LocationPrompt.transform, "Allow once");
        map.AlwaysAllowButton = UiButton("AlwaysAllowButton", map.LocationPrompt.transform, "Always allow");
        Place(map.LocationPrompt, 0f, -500f, 320f, 100f);
        Place(map.AllowOnceButton.gameObject, -80f, 0f, 150f, 30f);
        Place(map.AlwaysAllowButton.gameObject, 80f, 0f, 150f, 30f);
        // The update prompt is an empty panel and starts hidden.
        map.updatePrompt = Panel("UpdatePrompt", t, false);
        // Each colour block starts from Unity's defaults with only normalColor changed: light blue
        // for adding, light red for removing.
        map.AddColor = ColorBlock.defaultColorBlock;
        map.AddColor.normalColor = new Color(0f, 0.66f, 1f);
        map.RemoveColor = ColorBlock.defaultColorBlock;
        map.RemoveColor.normalColor = new Color(1f, 0.38f, 0.38f);
    }

    // ------------------------------------------------------------------ the licence screen

    void ExportLicence()
    {
        var lm = Find<LicenseManager>();
        var t = lm.transform;

        // LicenseUI starts hidden. Inside it the welcome screen is active and the licence tab
        // inactive, and the Enter license key button swaps the two.
        lm.LicenseUI = Panel("LicenseUI", t, false);
        var ui = lm.LicenseUI.transform;
        lm.WelcomeScreen = Panel("WelcomeScreen", ui, true);
        // The welcome text uses a TextMeshPro bold tag.
        lm.WelcomeTextInfo = UiText("WelcomeTextInfo", lm.WelcomeScreen.transform, "<b>Welcome to DrainPlan</b>");
        lm.LicenseTab = Panel("LicenseTab", ui, false);
        var enter = UiButton("EnterKeyButton", lm.WelcomeScreen.transform, "Enter license key");
        enter.onClick.AddPersistentListener(lm.LicenseTab, "SetActive", PersistentListenerMode.Bool, true);
        enter.onClick.AddPersistentListener(lm.WelcomeScreen, "SetActive", PersistentListenerMode.Bool, false);

        lm.licenseKeyInput = UiInput("LicenseKeyInput", lm.LicenseTab.transform);
        // Clicking back into the key field keeps what is typed (the caret goes to the end).
        lm.licenseKeyInput.onFocusSelectAll = false;
        // Both input listeners use Void mode, so HandleLicenseKeyInputFormat and OnKeyEndEdit run
        // with no argument instead of receiving the field's text.
        lm.licenseKeyInput.onValueChanged.AddPersistentListener(lm, nameof(LicenseManager.HandleLicenseKeyInputFormat), PersistentListenerMode.Void);
        lm.licenseKeyInput.onEndEdit.AddPersistentListener(lm, nameof(LicenseManager.OnKeyEndEdit), PersistentListenerMode.Void);
        // The format check row holds an icon and the prompt text, laid out horizontally, and
        // starts hidden.
        var check = Ui("FormatCheck", lm.LicenseTab.transform, typeof(Image), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
        check.SetActive(false);
        Ui("Icon", check.transform, typeof(Image));
        lm.formatCheckPrompt = UiText("FormatCheckPrompt", check.transform);
        // Activate calls ValidateLicenseKey. It gets a BusyButton, its label is the first
        // TextMeshProUGUI found under it, and a spinner panel is added to it as a hidden child.
        lm.activateBttn = UiButton("ActivateButton", lm.LicenseTab.transform, "Activate", lm, nameof(LicenseManager.ValidateLicenseKey));
        lm.activateBttbUI = lm.activateBttn.gameObject.AddComponent<BusyButton>();
        lm.activateButtonText = lm.activateBttn.GetComponentInChildren<TextMeshProUGUI>();
        lm.activateBttnSpinner = Panel("Spinner", lm.activateBttn.transform, false);

        // The checking prompt holds the response text in its own container, a hidden loading icon,
        // and a Close button that hides the whole prompt.
        lm.CheckingLicensePrompt = Panel("CheckingLicensePrompt", t, false);
        lm.TextresponseContainer = (RectTransform)Ui("TextresponseContainer", lm.CheckingLicensePrompt.transform).transform;
        lm.CheckResponseText = UiText("CheckResponseText", lm.TextresponseContainer);
        lm.LoadingIcon = Panel("LoadingIcon", lm.CheckingLicensePrompt.transform, false);
        lm.checkPromptCloseBttn = UiButton("CloseButton", lm.CheckingLicensePrompt.transform, "Close").gameObject;
        lm.checkPromptCloseBttn.GetComponent<Button>().onClick.AddPersistentListener(lm.CheckingLicensePrompt, "SetActive", PersistentListenerMode.Bool, false);

        // The no-internet panel starts hidden. Its Retry button calls RetryInternet and also gets
        // a BusyButton.
        lm.NoInternetUI = Panel("NoInternetUI", t, false);
        lm.noInternetResponseText = UiText("NoInternetResponseText", lm.NoInternetUI.transform);
        var retry = UiButton("RetryButton", lm.NoInternetUI.transform, "Retry", lm, nameof(LicenseManager.RetryInternet));
        lm.retryBttnUI = retry.gameObject.AddComponent<BusyButton>();

        // The licence pill's background and outline come from one object; the indicator and both
        // status texts are its children.
        var pill = Ui("LicensePill", t, typeof(Image), typeof(Outline));
        lm.pillBackground = pill.GetComponent<Image>();
        lm.pillOutline = pill.GetComponent<Outline>();
        lm.pillIndicator = Ui("Indicator", pill.transform, typeof(Image)).GetComponent<Image>();
        lm.licenseStatusText = UiText("LicenseStatusText", pill.transform);
        lm.licenseStateInfoText = UiText("LicenseStateInfoText", pill.transform);
        // The logo is a hidden panel directly under the licence manager.
        lm.logo = Panel("Logo", t, false);
    }
}
