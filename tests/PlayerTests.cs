/*
 * Drives the whole player scene through text commands and checks what the user would see. The
 * constructor gets the scene and a Commands runner from Start. Each test then sends mouse, key,
 * click, type, call and frames commands and asserts on components reached through scene.Hub or by
 * hierarchy path. xUnit builds a new PlayerTests for every test, so each fact begins with a
 * freshly built scene. The "jobs" section follows user tasks end to end, and the "rules" section
 * calls single methods directly.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The start: the scene as the player builds it, driven by the player's commands.
public class PlayerTests : SceneTest
{
    /// <summary>
    /// The scene built for this instance; its Hub gives typed access to the managers that the
    /// asserts read.
    /// </summary>
    readonly Scene scene;
    /// <summary>
    /// Runner for the scene's commands: Run(c, ...) sends several in order, and c.Run sends one and
    /// returns its text output, as the last test reads.
    /// </summary>
    readonly Commands c;

    /// <summary>
    /// xUnit runs this before every fact, so nothing carries over between tests in this class.
    /// </summary>
    public PlayerTests()
    {
        // Silences the engine loop's log; it is set before Start so the scene build is quiet too.
        EngineLoop.LogWriter = TextWriter.Null;
        (scene, c) = Start();
    }

    /// <summary>
    /// Finds a GameObject by its slash-separated hierarchy path; names may hold spaces, as in "Main
    /// Camera".
    /// </summary>
    static GameObject Go(string path) => Commands.Find(path);

    // ------------------------------------------------------------------ jobs

    [Fact]
    public void Start_CreatesTheUntitledDrawingBindsTheHubAndSetsTheView()
    {
        // With vSync off, the 60 target frame rate governs, and frame counts in these tests are
        // read as about 60 a second.
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.True(Application.runInBackground);
        var drawing = Go("Main Camera/Untitled");
        Assert.NotNull(drawing);
        // The drawing's WorkspaceContext must be bound both to the hub and to GlobalRefs, and the
        // global pan script must be this drawing's own one, checked by reference.
        Assert.True(scene.Hub.HasContext);
        Assert.True(GlobalRefs.IsReady);
        Assert.Same(drawing.GetComponent<WorkspaceContext>().pan, GlobalRefs.PanScript);
        // Orthographic size 300 gives 300 units for 540 pixels, about 0.556 units a pixel; the pan
        // and snap numbers below rest on this.
        Assert.Equal(300f, scene.Camera.orthographicSize);
        Assert.False(scene.Hub.saveManager.hasUnsavedChanges);
        Assert.True(Go("Canvas/MenuManager/ToolSelection").activeSelf);
        Assert.Equal("Untitled", Go("Canvas/MenuManager/Drawingnametext").GetComponent<TMP_InputField>().text);
        // With no licence stored the licence screen shows and the pill says so.
        var licence = UnityEngine.Object.FindFirstObjectByType<LicenseManager>();
        // Matches any TMP_Text child whose text contains the word, so it passes whichever child
        // carries the pill.
        Assert.Contains(licence.GetComponentsInChildren<TMP_Text>(), t => t.text.Contains("Unlicensed"));
    }

    [Fact]
    public void NewDrawing_AsksWhenUnsaved_CancelKeepsTheOldAndDiscardReplacesIt()
    {
        // Held so the test can see whether the old drawing survives: Cancel must keep it and
        // Discard must destroy it.
        var old = scene.Hub.drawingManager.GetComponentInParent<WorkspaceContext>();
        scene.Hub.saveManager.hasUnsavedChanges = true;

        // Create with unsaved changes goes to the save check instead of replacing at once, and the
        // new-drawing panel is closed while the prompt shows.
        Run(c, "click Canvas/MenuManager/NewDrawingButton", "click Canvas/MenuManager/NewDrawingUI/CreateButton");
        Assert.True(Go("Canvas/SaveCheckScript/SaveCheckUI").activeSelf);
        Assert.False(Go("Canvas/MenuManager/NewDrawingUI").activeSelf);
        c.Run("click Canvas/SaveCheckScript/SaveCheckUI/CancelButton");
        Assert.False(Go("Canvas/SaveCheckScript/SaveCheckUI").activeSelf);
        // Unity's == treats a destroyed object as null, so these checks use == rather than
        // Assert.Null or Assert.NotNull, which test the raw reference.
        Assert.True(old != null);
        Assert.Same(old.save, scene.Hub.saveManager);

        Run(c, "click Canvas/MenuManager/NewDrawingButton", "click Canvas/MenuManager/NewDrawingUI/CreateButton",
            "click Canvas/SaveCheckScript/SaveCheckUI/DiscardButton");
        Assert.True(old == null);
        // The replacement context sits on the same object as the hub's new save manager, is named
        // Untitled, and is the only one under the camera.
        var now = scene.Hub.saveManager.GetComponent<WorkspaceContext>();
        Assert.NotNull(now);
        Assert.Equal("Untitled", now.name);
        Assert.Single(scene.Camera.GetComponentsInChildren<WorkspaceContext>());

        // Save at the prompt writes the old drawing under its file's name; the new one keeps the typed name.
        scene.Hub.saveManager.hasUnsavedChanges = true;
        // The steps run in order: type the new name, queue first.drainage as the next file
        // dialog's answer, press Create, then Save at the prompt, whose dialog takes the queued
        // path.
        Run(c, "click Canvas/MenuManager/NewDrawingButton", "type Canvas/MenuManager/Filename Second Plan",
            "file " + Path.Combine(dataDir, "first.drainage"), "click Canvas/MenuManager/NewDrawingUI/CreateButton",
            "click Canvas/SaveCheckScript/SaveCheckUI/SaveButton");
        Assert.Equal("Second Plan", scene.Hub.menuManager.CurrentDrawing.name);
    }

    [Fact]
    public void View_DragPansWheelAndKeypadZoomWithinLimits()
    {
        var pan = scene.Hub.panScript;
        // Press at the screen centre, wait 10 frames, move by (108, 54) pixels, wait 2 frames and
        // release; the pan moves the same way as the mouse.
        Run(c, "mouse 960 540", "down 0", "frames 10", "mouse 1068 594", "frames 2", "up 0");
        // 108 x 54 pixels at zoom 300 (300 units for 540 pixels).
        Assert.Equal(60f, pan.transform.position.x, 1);
        Assert.Equal(30f, pan.transform.position.y, 1);

        // RightArrow moves the pan's x down from 60; only the direction is checked.
        c.Run("key RightArrow");
        Assert.True(pan.transform.position.x < 60f);

        // Scrolling by -1 zooms out, raising CurrentZoom above 300; KeypadPlus then lowers it by
        // exactly zoomspeed.
        c.Run("scroll -1");
        Assert.True(pan.CurrentZoom > 300f);
        float zoom = pan.CurrentZoom;
        c.Run("key KeypadPlus");
        Assert.Equal(zoom - pan.zoomspeed, pan.CurrentZoom, 2);

        // The middle button pans too.
        Run(c, "call Main Camera/Untitled/Drawing PanScript.Center", "mouse 960 540", "down 2", "frames 10",
            "mouse 906 540", "frames 2", "up 2");
        Assert.Equal(-30f * pan.CurrentZoom / 300f, pan.transform.position.x, 1);

        // A zoom of 5000 is clamped to maxZoom; one frame lets the camera's orthographicSize take
        // it.
        Run(c, "call Main Camera/Untitled/Drawing PanScript.SetZoom 5000", "frames 1");
        Assert.Equal(pan.maxZoom, scene.Camera.orthographicSize);
        c.Run("call Main Camera/Untitled/Drawing PanScript.Center");
        Assert.Equal(Vector3.zero, pan.transform.position);
    }

    [Fact]
    public void GridSettings_ChangeTheGridAndWhatItReports()
    {
        var grid = scene.Hub.gridManager;
        // The three sizes seen here are fine 50, normal 100 and ultra fine 25; the chosen size's
        // button turns non-interactable.
        Assert.Equal(50f, grid.SquareSize);   // fine grid at start
        Run(c, "click Canvas/TabsHandler/GridSettingsTab",
            "click Canvas/TabsHandler/GridSettingsTab/GridOptions/NormalSize");
        Assert.Equal(100f, grid.SquareSize);
        Assert.False(Go("Canvas/TabsHandler/GridSettingsTab/GridOptions/NormalSize").GetComponent<Button>().interactable);
        c.Run("click Canvas/TabsHandler/GridSettingsTab/GridOptions/UltraFineSize");
        Assert.Equal(25f, grid.SquareSize);

        // (1000, 560) lies 40 pixels right of and 20 above the centre, which is (22.22, 11.11) in
        // world units. With 25 squares, whose halves are 12.5, this snaps to (25, 12.5).
        c.Run("mouse 1000 560");
        Assert.Equal(new Vector3(25f, 12.5f, 0f), grid.GetMouseWorldPos(false, true));
        // With snap toggled off, the raw x of 22.22 comes back.
        c.Run("click Canvas/TabsHandler/GridSettingsTab/GridOptions/GridsnapToggle");
        Assert.Equal(22.22f, grid.GetMouseWorldPos(false, true).x, 2);

        // Dot type hides the line object, fades the mesh material to alpha 0 and makes the overlay
        // manager record "Dot".
        c.Run("click Canvas/TabsHandler/GridSettingsTab/GridOptions/DotType");
        Assert.True(grid.isDot);
        Assert.False(grid.GridLines.activeSelf);
        Assert.Equal("Dot", scene.Hub.overlayManager.gridType);
        Assert.Equal(0f, grid.mshrenderer.material.color.a);

        // After a switch back to square type, the show toggle hides both the mesh renderer and the
        // line object, and a second click brings both back.
        Run(c, "click Canvas/TabsHandler/GridSettingsTab/GridOptions/SquareType",
            "click Canvas/TabsHandler/GridSettingsTab/GridOptions/GridShowToggle");
        Assert.False(grid.mshrenderer.enabled);
        Assert.False(grid.GridLines.activeSelf);
        c.Run("click Canvas/TabsHandler/GridSettingsTab/GridOptions/GridShowToggle");
        Assert.True(grid.mshrenderer.enabled);
        Assert.True(grid.GridLines.activeSelf);
    }

    [Fact]
    public void CursorFollowsTheSnappedMouse()
    {
        // The words after the method name are SetGridCursor's arguments; the cursor then follows
        // the mouse at (1000, 560), world x 22.22.
        Run(c, "call Main Camera/Untitled/CursorManager CursorManager.SetGridCursor Add 100 true true Snapped",
            "mouse 1000 560");
        var cursor = scene.Hub.cursor.worldCursor;
        Assert.True(cursor.gameObject.activeSelf);
        Assert.Equal(25f, cursor.position.x, 2);   // 22.2 snapped to the fine grid's half squares
        c.Run("frames 1");   // the coordinates text shows the cursor of the frame before
        // Y reads 0.00 because 11.11 is under half of the fine grid's 25-unit half squares, so it
        // snaps to 0.
        Assert.Equal("X [25.00] Y [0.00]", scene.Hub.tb.TextCoordinates.text);
    }

    [Fact]
    public void NewDrawing_SnapsToItsOwnGrid()
    {
        // A blank new drawing with a started Foul run; the mouse ends at the same (1000, 560), and
        // the new drawing's grid must give the same snapped (25, 0).
        Run(c, "click Canvas/MenuManager/NewDrawingButton", "click Canvas/MenuManager/NewDrawingUI/BlankSelectButton",
            "click Canvas/MenuManager/NewDrawingUI/CreateButton", "click " + Cards + "RunPreset_Foul/Start",
            "mouse 1000 561", "mouse 1000 560", "frames 1");
        Assert.Equal("X [25.00] Y [0.00]", scene.Hub.tb.TextCoordinates.text);
    }

    [Fact]
    public void ChamberLabel_ClickFocusesItsLine_TabMovesToTheNext_TheSymbolStillOpensThePanel()
    {
        // DrawRun lays a Foul run through the world points (25, 0) and (125, 0); after a right
        // click and Return, the first chamber's label is read.
        DrawRun(c, "Foul", (25, 0), (125, 0));
        Run(c, "down 1", "up 1", "key Return");
        var label = Chambers(scene)[0].textProperties;   // its Ref line at (35.64, 14.64)
        // (38, 15) falls on the Ref line at (35.64, 14.64), so the click focuses that field and
        // leaves the chamber panel shut.
        MouseAt(c, 38, 15);
        Run(c, "down", "up");
        Assert.True(label.RefInputField.isFocused);
        Assert.False(Go("Canvas/ChamberPropertiesManager/ChamberPropertiesUI").activeSelf);
        // Two frames follow the Tab before focus is checked on the IL field.
        Run(c, "type " + Commands.PathOf(label.RefInputField.gameObject) + " MH1", "down", "up", "key Tab", "frames 2");
        Assert.True(label.ILInputField.isFocused);
        // With both lines the label stays beyond the symbol: a click on the symbol's middle opens the chamber panel.
        Run(c, "type " + Commands.PathOf(label.ILInputField.gameObject) + " 12.50");
        // A click on an empty spot comes first, then a click on the symbol's centre at (25, 0),
        // the run's first point, which opens the chamber panel.
        ClickAt(c, 200, -150);
        ClickAt(c, 25, 0);
        Assert.True(Go("Canvas/ChamberPropertiesManager/ChamberPropertiesUI").activeSelf);
        // The pass also needs that no script threw during the whole sequence.
        Assert.Equal(0, EngineLoop.ExceptionCount);
    }

    [Fact]
    public void Labels_DragByMouse_ThePipeLabelOpensOnAClick()
    {
        DrawRun(c, "Foul", (25, 0), (125, 0));
        Run(c, "down 1", "up 1", "key Return");
        var label = Chambers(scene)[0].textProperties.transform;
        var pipe = Runs(scene)[0].GetComponentInChildren<ReferenceScript>();
        // The pipe is given a size of 150 and its references are rebuilt before its label is
        // dragged.
        pipe.Size = "150";
        pipe.UpdateReferences(false);
        // Presses at (x, y), moves 6 units right to pass the threshold, then moves (dx, dy)
        // further and releases; only that second move shifts the label.
        void DragBy(float x, float y, float dx, float dy)
        {
            MouseAt(c, x, y);
            c.Run("down");
            // Trace: 6 units × 540 / 300 = 10.8 pixels, just past the 10-pixel threshold.
            MouseAt(c, x + 6, y);   // past the drag threshold (10 pixels): the drag begins here
            MouseAt(c, x + 6 + dx, y + dy);
            c.Run("up");
        }
        DragBy(38, 15, 10, 10);
        Assert.Equal(20.64f, label.position.y, 2);   // from 10.64
        // The pipe label's box moves from x 75 by 10 to 85. A plain click on it afterwards focuses
        // its text and leaves the line panel closed.
        DragBy(75, 12, 10, 0);
        Assert.Equal(85f, pipe.ReferenceBox.position.x, 2);
        MouseAt(c, 85, 12);
        Run(c, "down", "up");
        Assert.True(pipe.PipeReference.isFocused);
        Assert.False(Go("Canvas/LinePropertiesManager/LinePropertiesUI").activeSelf);
    }

    [Fact]
    public void MessagePrompt_ShowsAToastAndHidesItAfterItsTime()
    {
        // SendPrompt shows the toast with the given text; 200 frames at 60 a second is about 3.3
        // s.
        c.Run("call Canvas/MessagePromptScript MessagePromptScript.SendPrompt Saved");
        var toast = Go("Canvas/MessagePromptScript/MessagePrompt");
        Assert.True(toast.activeSelf);
        Assert.Contains("Saved", Go("Canvas/MessagePromptScript/MessagePrompt/prompt").GetComponent<TMP_Text>().text);
        c.Run("frames 200");   // 2.2 s at least
        Assert.False(toast.activeSelf);
    }

    [Fact]
    public void Samples_SaveAndOpenThroughTheFileDialogAndValidateTyping()
    {
        // A unique temp file name keeps runs apart; the file is deleted after the open check.
        string file = Path.Combine(Path.GetTempPath(), "player-sample-" + Guid.NewGuid().ToString("N") + ".txt");
        c.Run("file " + file);
        c.Run("click Canvas/Samples/CanvasSampleSaveFileText");
        // The save sample writes its fixed text to the path answered through the queued dialog.
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(file));

        File.WriteAllText(file, "read back");
        c.Run("file " + file);
        c.Run("click Canvas/Samples/CanvasSampleOpenFileText");
        var output = Go("Canvas/Samples/CanvasSampleOpenFileText/Output").GetComponent<Text>();
        // The open sample fills its output after the click's own frame, so frames run until the
        // text is no longer empty.
        RunUntil(() => output.text != "");
        Assert.Equal("read back", output.text);
        File.Delete(file);

        // The digit field drops letters (a1b2c3 → 123), and the phone field formats ten digits as
        // (555) 123-4567.
        c.Run("type Canvas/Samples/DigitInput a1b2c3");
        Assert.Equal("123", Go("Canvas/Samples/DigitInput").GetComponent<TMP_InputField>().text);
        c.Run("type Canvas/Samples/PhoneInput 5551234567");
        Assert.Equal("(555) 123-4567", Go("Canvas/Samples/PhoneInput").GetComponent<TMP_InputField>().text);
    }

    [Fact]
    public void FocusDrawing_CentresAndFitsWhatIsDrawn()
    {
        // Two empty children of SquareParent act as drawn shapes; FocusDrawing takes its bounds
        // from their positions.
        var parent = scene.Hub.shapeTool.SquareParent;
        new GameObject("A").transform.SetParent(parent, false);
        new GameObject("B").transform.SetParent(parent, false);
        parent.GetChild(0).position = new Vector3(400f, 0f, 0f);
        parent.GetChild(1).position = new Vector3(1000f, 200f, 0f);
        // Trace: x spans 400 to 1000 (600 wide) and y spans 0 to 200, with the centre at (700,
        // 100). The size is 600 / 2 + 50 = 350, and the pan moves to minus the centre.
        c.Run("call Main Camera/Untitled/Drawing PanScript.FocusDrawing");
        Assert.Equal(350f, scene.Camera.orthographicSize);   // half of 600, plus 50
        Assert.Equal(new Vector3(-700f, -100f, 0f), scene.Hub.panScript.transform.position);
    }

    [Fact]
    public void Tabs_OpenOneSidePanelAtATime()
    {
        // Opening the grid tab shows its options and turns the arrow to 90 degrees. Opening
        // another tab closes the first, and clicking the open tab again closes it.
        c.Run("click Canvas/TabsHandler/GridSettingsTab");
        Assert.True(Go("Canvas/TabsHandler/GridSettingsTab/GridOptions").activeSelf);
        Assert.Equal(90f, Go("Canvas/TabsHandler/GridSettingsTab/Arrow").transform.eulerAngles.z, 1);   // CustomToggle's arrow
        c.Run("click Canvas/TabsHandler/ViewLayersTab");
        Assert.False(Go("Canvas/TabsHandler/GridSettingsTab/GridOptions").activeSelf);
        Assert.True(Go("Canvas/TabsHandler/ViewLayersTab/ViewLayersContent").activeSelf);
        c.Run("click Canvas/TabsHandler/ViewLayersTab");
        Assert.False(Go("Canvas/TabsHandler/ViewLayersTab/ViewLayersContent").activeSelf);
    }

    [Fact]
    public void Widgets_DoWhatTheirCodeSays()
    {
        // HoverPrompt: the prompt shows after 1.5 s over the widget and hides on leaving.
        var prompt = Go("Canvas/Widgets/HoverPrompt/Prompt");
        // The widget's screen point, so the mouse can hover over it.
        var at = UnityEngine.EventSystems.EventSystem.ScreenPointOf(Go("Canvas/Widgets/HoverPrompt"));
        c.Run("mouse " + at.x + " " + at.y);
        // 60 frames is about 1.0 s, under the 1.5 s delay; 40 more make about 1.67 s, past it.
        c.Run("frames 60");
        Assert.False(prompt.activeSelf);
        c.Run("frames 40");
        Assert.True(prompt.activeSelf);
        c.Run("mouse 900 500");
        Assert.False(prompt.activeSelf);

        // CustomSlider: typed values snap to its interval and show with its decimals.
        c.Run("type Canvas/Widgets/CustomSlider/Value 0.37");
        // 0.37 lands on 0.4. The later 0.42 also lands on 0.4, so the slider's value does not
        // change, yet the field must still be rewritten to 0.4.
        Assert.Equal(0.4f, Go("Canvas/Widgets/CustomSlider").GetComponent<Slider>().value, 3);
        Assert.Equal("0.4", Go("Canvas/Widgets/CustomSlider/Value").GetComponent<TMP_InputField>().text);
        // A typed value that snaps to the current one still puts the snapped value back in the field.
        c.Run("type Canvas/Widgets/CustomSlider/Value 0.42");
        Assert.Equal("0.4", Go("Canvas/Widgets/CustomSlider/Value").GetComponent<TMP_InputField>().text);

        // InputTabNavigation: Tab and Shift+Tab move between the fields, wrapping round.
        var es = UnityEngine.EventSystems.EventSystem.current;
        c.Run("click Canvas/Widgets/InputTabNavigation/Field1");
        // Both the click and an explicit selection put Field1 first, so Tab starts from a known
        // field.
        es.SetSelectedGameObject(Go("Canvas/Widgets/InputTabNavigation/Field1"));
        c.Run("key Tab");
        Assert.Equal("Field2", es.currentSelectedGameObject.name);
        // Trace: Field2 → Shift+Tab → Field1 → Shift+Tab wraps to Field3.
        Run(c, "key LeftShift Tab", "key LeftShift Tab");
        Assert.Equal("Field3", es.currentSelectedGameObject.name);

        // StackSorter: the target is as tall as its active rows plus the buffer.
        Go("Canvas/Widgets/StackSorter/Content/Row1").SetActive(false);
        // Row1 is switched off first, so only active rows count toward the height; 10 is the
        // buffer passed to SortStack.
        c.Run("call Canvas/Widgets/StackSorter StackSorter.SortStack 10");
        Assert.Equal(70f, ((RectTransform)Go("Canvas/Widgets/StackSorter/Content").transform).sizeDelta.y);

        // FullScreenScript switches the window mode through Screen (its user32 calls only run on Windows).
        // The player starts borderless full screen, as Unity's standalone default.
        Run(c, "call Canvas/FullScreenScript FullScreenScript.ToggleFullScreenMode", "frames 2");
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.True(Go("Canvas/FullScreenScript/Maximise").activeSelf);
        Run(c, "call Canvas/FullScreenScript FullScreenScript.ToggleFullScreenMode", "frames 2");
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.True(Go("Canvas/FullScreenScript/Minimise").activeSelf);

        // MouseScaler scales the world cursor with the zoom (zoom / 2000).
        Run(c, "call Main Camera/Untitled/CursorManager CursorManager.SetGridCursor Add",
            "call Main Camera/Untitled/Drawing PanScript.SetZoom 1000", "frames 120");
        // Trace: zoom 1000 / 2000 = 0.5 local scale.
        Assert.Equal(0.5f, scene.Hub.cursor.worldCursor.localScale.x, 2);

        // PerformanceOverlay shows the frame rate.
        Assert.StartsWith("FPS", Go("Canvas/Widgets/PerformanceOverlay").GetComponent<TMP_Text>().text);
    }

    [Fact]
    public void MeshEffects_OutlineShadowAndDividerAddWhatTheirCodeSays()
    {
        // The Effects graphic: a 100x100 Image quad (6 stream vertices), then CustomOutline, ShadowEffect and
        // DividerLine in turn, rebuilt on Canvas.ForceUpdateCanvases.
        var go = Go("Canvas/Widgets/Effects");
        // Forces the mesh rebuild so builtVertices holds the current stream.
        Canvas.ForceUpdateCanvases();
        var v = go.GetComponent<CanvasRenderer>().builtVertices;
        // Checks one vertex's position to three places and its red and alpha bytes; rgb 0 is black
        // and 255 is white.
        void Is(UIVertex x, float px, float py, byte a, byte rgb = 0)
        {
            Assert.Equal(px, x.position.x, 3);
            Assert.Equal(py, x.position.y, 3);
            Assert.Equal((rgb, a), (x.color.r, x.color.a));
        }
        // Trace: the outline's 9 copies take 6 vertices to 54. The shadow's 25 copies of those 54
        // give 26 × 54 = 1404, and the divider's 4 quads of 6 add 24, for 1428.
        Assert.Equal(54 * 26 + 24, v.Count);

        // CustomOutline: eight black half-alpha copies, each moved from the quad by effectDistance (1,-1) as its
        // side or corner says (top, bottom, left, right, then the corners), the quad itself last: 6 -> 54.
        var outline = v.GetRange(54 * 25, 54);
        // Vertex 48 begins the ninth copy, the quad itself, in full white.
        Is(outline[48], -50f, -50f, 255, 255);
        var moves = new[] { (0, -1), (0, 1), (-1, 0), (1, 0), (-1, -1), (1, -1), (-1, 1), (1, 1) };
        // Each copy's first vertex is the quad's corner (-50, -50) moved by its offset, at alpha
        // 128.
        for (int k = 0; k < 8; k++) Is(outline[k * 6], -50f + moves[k].Item1, -50f + moves[k].Item2, 128);

        // ShadowEffect: 25 copies of those 54 underneath: the primary at -45 degrees x 8, then 2 rings of 12
        // (radius 6, 12) round it; alpha 0.35 x vertex alpha x weight, the weights (1, 12 x 0.45, 12 x 0.15) summing to 1.
        float d = 8f * Mathf.Cos(45f * Mathf.Deg2Rad);
        // Trace: the raw weights sum to 1 + 5.4 + 1.8 = 8.2, so the primary gets about 0.122. That
        // gives 0.35 × 255 × 0.122 ≈ 11 here, and 0.35 × 128 × 0.122 ≈ 5 for the half-alpha
        // outline copy at v[0]. A ring-1 copy gets 0.45 / 8.2 and lands at about 5, moved +6 in x;
        // a ring-2 copy gets 0.15 / 8.2 and lands at about 2, moved +12.
        Is(v[48], -50f + d, -50f - d, 11);
        Is(v[0], -50f + d, -51f - d, 5);
        Is(v[54 + 48], -44f + d, -50f - d, 5);
        Is(v[54 * 13 + 48], -38f + d, -50f - d, 2);

        // DividerLine: four white 2-thick quads along the bounds of all that (outline 1 + shadow d + 12 out).
        float x0 = -51f + d - 12f, x1 = 51f + d + 12f, y0 = -51f - d - 12f, y1 = 51f - d + 12f;
        // The divider's quads begin after the 1404 effect vertices. In each quad, vertices 0 and 2
        // are opposite corners, and the line lies 2 units outside the bound on its own side.
        var lines = v.GetRange(54 * 26, 24);
        Is(lines[0], x0, y1, 255, 255); Is(lines[2], x1, y1 + 2f, 255, 255);   // top
        Is(lines[6], x0, y0 - 2f, 255, 255); Is(lines[8], x1, y0, 255, 255);   // bottom
        Is(lines[12], x0 - 2f, y0, 255, 255); Is(lines[14], x0, y1, 255, 255); // left
        Is(lines[18], x1, y0, 255, 255); Is(lines[20], x1 + 2f, y1, 255, 255); // right
        // Its setters redraw: coverage 0.5 keeps the middle half of the top line.
        go.GetComponent<DividerLine>().XCoverage = 0.5f;
        Canvas.ForceUpdateCanvases();
        // Trace: at coverage 0.5 the top line spans the middle half, so its left end is x0 + (x1 -
        // x0) / 4 = (3·x0 + x1) / 4.
        Is(v[54 * 26], (3f * x0 + x1) / 4f, y1, 255, 255);
    }

    // ------------------------------------------------------------------ rules

    [Fact]
    public void GridManager_DefaultSnapStopsAtHalfSquaresSquareModeAtWholeOnes()
    {
        // Trace for (37, 12): on 25-unit half squares, 37 → 25 and 12 → 0. In square mode on whole
        // 50s, 37 → 50 and 12 → 0.
        var grid = scene.Hub.gridManager;
        var p = new Vector3(37f, 12f, 0f);
        Assert.Equal(new Vector3(25f, 0f, 0f), grid.SnapToGrid(p, false));   // fine grid: 50, halves 25
        grid.SnapToSquareMode();
        Assert.Equal(new Vector3(50f, 0f, 0f), grid.SnapToGrid(p, false));
        // Default snapping is restored before the pan check, so that check uses 25-unit steps.
        grid.DefaultSnapMode();
        // The grid moves with the panned plan.
        scene.Hub.panScript.transform.position = new Vector3(10f, 0f, 0f);
        Assert.Equal(new Vector3(35f, 0f, 0f), grid.SnapToGrid(p, true));
    }

    [Fact]
    public void SaveCheck_WithoutUnsavedChangesAnswersDiscardAtOnce()
    {
        // Nullable, so a callback that never ran would show as null rather than false.
        bool? answer = null;
        bool called = false;
        // With no unsaved changes, the callback runs inside this call with false, and the prompt
        // never opens.
        scene.Hub.saveCheckScript.SetSaveChecker(choice => { called = true; answer = choice; });
        Assert.True(called);
        Assert.False(answer);
        Assert.False(Go("Canvas/SaveCheckScript/SaveCheckUI").activeSelf);
    }

    [Fact]
    public void InterfaceManager_EditModeShowsItsTitleAndButtons()
    {
        var im = scene.Hub.interfaceManager;
        // Title first, then flags that here leave Confirm hidden and show Cancel.
        im.EnterEditMode("Placing Road", false, true, false);
        Assert.True(im.editModeUI.activeSelf);
        Assert.Equal("Placing Road", im.editModeTitle.text);
        Assert.False(im.ConfirmButton.activeSelf);
        Assert.True(im.CancelButton.activeSelf);
        im.ExitEditMode();
        Assert.False(im.editModeUI.activeSelf);
    }

    [Fact]
    public void PenCanvas_LeftClickOnTheEmptyCanvasIsRaisedButADraggedPressIsNot()
    {
        int clicks = 0;
        // Counts clicks on the empty canvas. A press and release at one spot counts; a press
        // dragged 100 pixels before release does not.
        scene.Hub.penCanvas.OnPenCanvasLeftClickEvent += () => clicks++;
        Run(c, "mouse 900 500", "down 0", "up 0");
        Assert.Equal(1, clicks);
        Assert.True(scene.Hub.penCanvas.ishovering);
        Run(c, "down 0", "mouse 1000 500", "up 0");
        Assert.Equal(1, clicks);
    }

    [Fact]
    public void Commands_PathsMayHoldBlanksAndErrorsAreReported()
    {
        // Shows the runner's output forms: dump text, an "error:" prefix for a bad path, and a
        // call result written as "= (x,y)" plus a newline. Here 37,12 is parsed as a vector and
        // snaps to (25, 0).
        Assert.Contains("PenCanvas", c.Run("dump Main Camera/Untitled/Drawing/PenCanvas"));
        Assert.StartsWith("error:", c.Run("click Nowhere/At/All"));
        Assert.Equal("= (25,0)\n", c.Run("call Main Camera/Untitled/GridManager GridManager.SnapToGrid 37,12 false"));
    }
}
