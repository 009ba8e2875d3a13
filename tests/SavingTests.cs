/*
 * Exercises saving and loading through the scene; each test calls Start itself, and persistence
 * tests call it a second time so only data written to files or PlayerPrefs carries over. Files are
 * chosen by queuing a path with the "file" command before pressing a File menu button. Saved files
 * are read back as Serializablelist JSON and checked field by field, or for a save-open-save round
 * trip compared as whole normalised JSON. Later tests cover cancelled dialogs, bad files, legacy
 * conversion, layer switches, the legend and title blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DataModels;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Saving: save and open drawings, autosave and the recent list, the quit guard, layers, legend, title blocks.
public class SavingTests : SceneTest
{
    // ------------------------------------------------------------------ helpers

    static SaveManager Save(Scene scene) => scene.Hub.saveManager;

    /// <summary>A line label (defect) with no host run, as a loaded file brings it in.</summary>
    static GameObject AddLabel(string text, Vector3 pos)
    {
        // Built with an empty run code, so the label has no host run; its id is "LBL-" plus the
        // text, so labels with different texts get different ids.
        var info = new DefectInfo(text, pos, new Vector3(0f, 30f, 0f), true, false, false, true, "#FFFF00", 1f,
            "#000000", 1f, 10f, "", "LBL-" + text, -1, 0, 0f);
        // Uses the same SaveBuildManager call that loading uses.
        return SaveBuildManager.Instance.InstantiateDefectFromInfo(info);
    }

    /// <summary>
    /// Parses a saved file with JsonUtility into the same Serializablelist type the program writes.
    /// </summary>
    static Serializablelist Read(string path) => JsonUtility.FromJson<Serializablelist>(File.ReadAllText(path));

    // ------------------------------------------------------------------ jobs

    [Fact]
    public void Save_WritesTheDrawingRecordAndClearsTheUnsavedFlag()
    {
        var (scene, c) = Start();
        AddLabel("Crack", new Vector3(100f, 50f, 0f));
        scene.Hub.titleBlockScript.ImportBlock("Client", "Acme", true);
        // Marked unsaved so the flag's clearing by Save can be checked.
        Save(scene).hasUnsavedChanges = true;
        string path = Path.Combine(dataDir, "plan.drainage");

        c.Run("file " + path);
        Run(c, FileMenu("SaveButton"));

        var data = Read(path);
        // The file records the current version and a save time, and the label lands in the first
        // drawing's defect list. The drawing name becomes the file name without .drainage.
        Assert.Equal(SaveManager.CurrentSaveVersion, data.saveVersion);
        Assert.False(string.IsNullOrEmpty(data.lastSaved));
        Assert.Equal("Crack", data.Drawinging[0].defects.Single().text);
        Assert.Contains(data.TitleBlocks, b => b.headerText == "Client" && b.contentText == "Acme");
        Assert.False(Save(scene).hasUnsavedChanges);
        Assert.Equal("plan", scene.Hub.menuManager.Drawingnametext.text);
    }

    [Fact]
    public void Open_RebuildsEveryKindOnANewCanvasAndSavesTheSameRecords()
    {
        var (scene, c) = Start();
        scene.Hub.panScript.InteractingObj = null;
        // A run drawn with the tool: three chambers, two pipes.
        Run(c, "click " + Cards + "RunPreset_Foul/Start");
        // Three clicks give three chambers joined by two pipes in one run, and Escape ends the
        // drawing.
        foreach (var (x, y) in new[] { (700, 540), (960, 540), (1200, 700) }) Run(c, $"mouse {x} {y}", "down", "up");
        c.Run("key Escape");
        // This run's code links the label made in AddAllEnvironmentKinds to it.
        var run = Save(scene).LineParent.GetComponentsInChildren<lineController>()[0];
        AddAllEnvironmentKinds(run.code);
        scene.Hub.titleBlockScript.ImportBlock("Surveyor", "J. Smith", false);
        scene.Hub.legendScript.ConfigureLegend(false);
        c.Run("frames 5");

        string first = Path.Combine(dataDir, "first.drainage");
        c.Run("file " + first);
        Run(c, FileMenu("SaveAsButton"));
        var a = Read(first);
        // The record counts must match the drawn run: 3 dots, 2 lines, 1 run.
        Assert.Equal(3, a.Dots.Count);
        Assert.Equal(2, a.Lines.Count);
        Assert.Single(a.Runs);
        // One key for the foul line style, one for the manhole style, one each for bush and tree.
        Assert.Equal(4, a.Legend.keys.Count);

        // A blank drawing replaces the canvas and 40 frames pass, so the open that follows must
        // rebuild everything on a new canvas; the empty DotParent shows the old chambers are gone.
        Run(c, "call Canvas/MenuManager MenuManager.CreateBlankDrawing", "frames 40");
        Assert.Empty(Save(scene).DotParent.GetComponentsInChildren<ChamberProperties>());

        c.Run("file " + first);
        Run(c, FileMenu("OpenButton"));
        Run(c, "frames 60");
        // After opening, the path, the 4 legend keys and the name "first" come back, and the label
        // is linked into its run's defects list again through the run code.
        Assert.Equal(first, Save(scene).currentFilePath);
        Assert.Equal(4, scene.Hub.legendScript.LegendList.Count);
        Assert.Equal("first", scene.Hub.menuManager.CurrentDrawing.name);
        var label = Save(scene).DefectParent.GetComponentInChildren<DefectScript>();
        Assert.Equal("Root ingress", label.Textbox.GetComponent<TMP_InputField>().text);
        Assert.Contains(label, Save(scene).LineParent.GetComponentsInChildren<lineController>().First(l => l.code == run.code).defects);

        string second = Path.Combine(dataDir, "second.drainage");
        c.Run("file " + second);
        Run(c, FileMenu("SaveAsButton"));
        // Saving the opened drawing must give the same records as the first save, apart from the
        // time and file name that Normalised blanks.
        Assert.Equal(Normalised(a), Normalised(Read(second)));
        Assert.Equal(0, EngineLoop.ExceptionCount);
    }

    /// <summary>The records without the save time and the file name.</summary>
    static string Normalised(Serializablelist data)
    {
        // Changes the passed record in place; callers do not use it afterwards.
        data.lastSaved = "";
        data.Drawinging[0].filename = "";
        return JsonUtility.ToJson(data, true);
    }

    static void AddAllEnvironmentKinds(string runCode)
    {
        // Builds one of each environment kind through SaveBuildManager, as a load does, plus a
        // label hosted by the given run.
        var sbm = SaveBuildManager.Instance;
        sbm.InstantiatePlotFromInfo(new PlotInfo("P1", "Plot", Vector3.zero, Vector3.zero, new System.Collections.Generic.List<PlotPointInfo>
            { new PlotPointInfo(Vector3.zero, false), new PlotPointInfo(new Vector3(100, 0, 0), false), new PlotPointInfo(new Vector3(100, 100, 0), false) },
            false, true, "#000000", "1", "#00FF00", "0.5", new[] { "Default" }, 2f, 3));
        sbm.InstantiateShapeFromInfo(new ShapeInfo("S1", "Square", 4, "Square", new Vector3(200, 0, 0), new Vector3(50, 50, 0), Vector3.zero, true, "#000000", "1", 2f, "#FF0000", "0.5"));
        sbm.InstantiateShapeFromInfo(new ShapeInfo("C1", "Circle", 5, "Circle", new Vector3(300, 0, 0), new Vector3(40, 40, 0), Vector3.zero, true, "#000000", "1", 2f, "#0000FF", "0.5"));
        sbm.InstantiateLineShapeFromInfo(new LineShapeInfo("Line", "L1", false, false, 2f, "Default", "#000000", 1f, new System.Collections.Generic.List<PointInfo>
            { new PointInfo(new Vector3(0, 200, 0), false), new PointInfo(new Vector3(100, 250, 0), false) }, 6));
        sbm.InstantiateTextBoxFromInfo(new TextBoxInfo("T1", "Hello", new Vector3(-200, 0, 0), new Vector3(80, 20, 0), Vector3.zero, true, false, false, false, "#FFFFFF", 0f, "#000000", 1f, 12f));
        sbm.InstantiateAssetFromInfo(new AssetInfo("Bush", new Vector3(-300, 100, 0), new Vector3(40, 40, 0), Vector3.zero, false, "B1", 7));
        sbm.InstantiateAssetFromInfo(new AssetInfo("Tree", new Vector3(-300, 200, 0), new Vector3(60, 60, 0), Vector3.zero, false, "TR1", 8));
        sbm.InstantiateAssetFromInfo(new AssetInfo("Road_Straight_T", new Vector3(0, -300, 0), new Vector3(100, 50, 0), Vector3.zero, false, "R1", 1));
        sbm.InstantiateDimensionFromInfo(new DimensionInfo("Dimension", new Vector3(0, 300, 0), new System.Collections.Generic.List<PosSizeinfo>
        {
            new PosSizeinfo("B1", "x", Vector3.zero, new Vector3(2, 10, 0), Vector3.zero),
            new PosSizeinfo("B2", "x", new Vector3(100, 0, 0), new Vector3(2, 10, 0), Vector3.zero),
            new PosSizeinfo("Line", "x", new Vector3(50, 0, 0), new Vector3(100, 2, 0), Vector3.zero),
            new PosSizeinfo("Text", "1.00m", new Vector3(50, 10, 0), new Vector3(40, 12, 0), Vector3.zero)
        }, 8f, "", "D1"));
        // This label holds runCode, so after a load it belongs to that run; the last 0.5 is its
        // place along the run, as the line label test shows with 0.25.
        sbm.InstantiateDefectFromInfo(new DefectInfo("Root ingress", new Vector3(-100, 0, 0), new Vector3(0, 30, 0), true, false, false, true,
            "#FFFF00", 1f, "#000000", 1f, 10f, runCode, "LBL-1", -1, 0, 0.5f));
    }

    [Fact]
    public void AutoSave_OnItsTimer_WritesNothingWhileNothingChanges()
    {
        var (scene, c) = Start();
        var auto = scene.Hub.autoSaveManager;
        // Trace: 130 frames at 60 a second is about 2.17 s, past the 2 s interval, so each
        // 130-frame wait spans a timer tick.
        auto.autoSaveInterval = 2f;             // the Inspector's 120 s, shortened
        DrawRun(c, "Foul", (-200, -25), (0, -25));
        // The drawn and ended run gives the first tick a change to write.
        c.Run("key Return");
        c.Run("frames 130");
        Assert.True(File.Exists(auto.lastAutoSavePath));

        // The file is deleted so any second write would show; nothing changes between the ticks,
        // so none appears.
        File.Delete(auto.lastAutoSavePath);
        Thread.Sleep(1000);                     // the save time written moves on
        c.Run("frames 130");
        Assert.False(File.Exists(auto.lastAutoSavePath));
    }

    [Fact]
    public void AutoSaveAndRecentList_AreKeptAcrossARestart()
    {
        var (scene, c) = Start();
        var auto = scene.Hub.autoSaveManager;
        Save(scene).hasUnsavedChanges = true;
        c.Run("frames 1");
        // Writes at once instead of waiting for the timer, one frame after the drawing is marked
        // unsaved.
        auto.CreateAutoSaveFile(false);
        Assert.True(File.Exists(auto.lastAutoSavePath));

        // Nothing new since: no second write. ClearAutoSaveFlag drops the pending change.
        File.Delete(auto.lastAutoSavePath);
        // A second call with no change since then leaves the deleted file missing.
        auto.CreateAutoSaveFile(false);
        Assert.False(File.Exists(auto.lastAutoSavePath));

        string path = Path.Combine(dataDir, "recent.drainage");
        c.Run("file " + path);
        // The save puts the file on the recent list, which the next Start reads back.
        Run(c, FileMenu("SaveButton"));

        (scene, c) = Start();
        Run(c, OpenFileMenu);
        // Exactly one entry, holding the full path and showing the name without extension.
        var entry = scene.Hub.recentDrawingManager.GetComponentsInChildren<RDFieldBttn>().Single();
        Assert.Equal(Path.GetFullPath(path), entry.filePath);
        Assert.Equal("recent", entry.GetComponentInChildren<TMP_Text>().text);

        // The entry opens its drawing.
        c.Run("click " + Commands.PathOf(entry.gameObject));
        c.Run("frames 5");
        Assert.Equal("recent", scene.Hub.menuManager.CurrentDrawing.name);
        Assert.Equal(Path.GetFullPath(path), Save(scene).currentFilePath);
    }

    [Fact]
    public void ExportLogo_IsKeptInPlayerPrefsAcrossARestart()
    {
        var (scene, c) = Start();
        // An 8x4 texture gives a width to check after the restart.
        var tex = new Texture2D(8, 4);
        var logo = Sprite.Create(tex, new Rect(0, 0, 8, 4), Vector2.zero);
        logo.name = "CompanyLogo";
        scene.Hub.exportManager.logoIcon.sprite = logo;
        // SaveLogo stores the sprite under the PlayerPrefs key LogoImage. After the restart,
        // LoadLogo rebuilds it, and the icon and toggle icon share one sprite.
        c.Run("call Canvas/MenuManager MenuManager.SaveLogo");
        Assert.True(PlayerPrefs.HasKey("LogoImage"));

        (scene, c) = Start();
        c.Run("call Canvas/MenuManager MenuManager.LoadLogo");
        Assert.Equal(8, scene.Hub.exportManager.logoIcon.sprite.texture.width);
        Assert.Same(scene.Hub.exportManager.logoIcon.sprite, scene.Hub.exportManager.logoToggleIcon.sprite);
    }

    [Fact]
    public void QuitGuard_AsksWithUnsavedChanges_CancelKeepsOpen_SaveGoesOnToQuit()
    {
        var (scene, c) = Start();
        int quitAttempts = 0;
        // Counts each quit request the application sees and lets it through by returning true.
        Func<bool> counter = () => { quitAttempts++; return true; };
        Save(scene).hasUnsavedChanges = true;
        try
        {
            // With unsaved changes the quit is held: c.Quit stays false and the save check opens.
            c.Run("quit");
            Assert.False(c.Quit);
            var check = scene.Hub.saveCheckScript;
            Assert.True(check.SaveCheckUI.activeSelf);

            // Cancel: after 5 frames no quit has been requested.
            check.Cancel();
            c.Run("frames 5");
            Assert.False(EngineLoop.QuitRequested);

            c.Run("quit");
            Assert.False(c.Quit);
            Assert.True(check.SaveCheckUI.activeSelf);
            // Subscribed only now, so the attempts counted come from the quit that follows the
            // Save choice.
            Application.wantsToQuit += counter;
            string path = Path.Combine(dataDir, "beforequit.drainage");
            c.Run("file " + path);
            // Save writes to the queued path, clears the flag, then asks to quit again.
            check.Save();
            c.Run("frames 3");
            // The drawing is saved, then the quit is asked again (the program's own kill after 1 s ends it).
            Assert.True(File.Exists(path));
            Assert.False(Save(scene).hasUnsavedChanges);
            Assert.True(quitAttempts > 0);
        }
        finally
        {
            // Unsubscribed in finally so the counter does not outlive this test even when an
            // assert fails.
            Application.wantsToQuit -= counter;
            // The prompt flag is static: the killed program never clears it; the next test starts clean.
            typeof(MenuManager).GetField("quitPromptShown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }
    }

    // ------------------------------------------------------------------ rules and error paths

    [Fact]
    public void Save_CancelledDialogSavesNothing_ASavedDrawingIsWrittenWithoutAsking()
    {
        var (scene, c) = Start();
        Save(scene).hasUnsavedChanges = true;
        // "file" with no path answers the dialog as cancelled: nothing is written and the flag
        // stays set.
        Run(c, "file");
        Run(c, FileMenu("SaveButton"));
        Assert.True(Save(scene).hasUnsavedChanges);
        Assert.Empty(Directory.GetFiles(dataDir, "*.drainage"));

        // A path without an extension is saved with .drainage added.
        string path = Path.Combine(dataDir, "named");
        c.Run("file " + path);
        Run(c, FileMenu("SaveButton"));
        Assert.True(File.Exists(path + ".drainage"));

        File.Delete(path + ".drainage");
        Save(scene).hasUnsavedChanges = true;
        // The drawing now has a path, so Save writes there without asking.
        Run(c, FileMenu("SaveButton"));
        Assert.True(File.Exists(path + ".drainage"));
        // No queued answers remain, so the third save took none from the dialog queue.
        Assert.Equal(0, SFB.StandaloneFileBrowser.QueuedAnswerCount);
    }

    [Fact]
    public void LineLabel_FollowsItsRunAndSnapsToTheNearestSegment()
    {
        var (scene, c) = Start();
        scene.Hub.panScript.InteractingObj = null;
        Run(c, "click " + Cards + "RunPreset_Foul/Start");
        // Two clicks at the same screen height make a horizontal one-segment run, which keeps the
        // projections below easy to trace.
        foreach (var (x, y) in new[] { (700, 540), (960, 540) }) Run(c, $"mouse {x} {y}", "down", "up");
        c.Run("key Return");
        var run = Save(scene).LineParent.GetComponentsInChildren<lineController>().Single();
        // The label is tied to the run at 0.25 along it; its given position of Vector3.zero is
        // replaced once frames run.
        var label = SaveBuildManager.Instance.InstantiateDefectFromInfo(new DefectInfo("Crack", Vector3.zero, new Vector3(0, 30, 0), false, false, false, true,
            "#FFFF00", 1f, "#000000", 1f, 10f, run.code, "LBL-2", -1, 0, 0.25f)).GetComponent<DefectScript>();
        c.Run("frames 5");
        var lr = run.GetCentreLine();
        Vector3 a = lr.GetPosition(0), b = lr.GetPosition(1);
        // Its x is a.x + 0.25 × (b.x - a.x).
        Assert.Equal(Vector3.Lerp(a, b, 0.25f).x, label.transform.position.x, 3);

        // The run moves: the label keeps its place along it.
        lr.SetPosition(1, b + new Vector3(0, 100, 0));
        // The end point moved 100 up; snapping without recording keeps the stored 0.25, so y = a.y
        // + 0.25 × 100.
        label.SnapDefectBackToLine(false);
        Assert.Equal(Vector3.Lerp(a, b + new Vector3(0, 100, 0), 0.25f).y, label.transform.position.y, 3);

        // Moved off the run, it snaps to the nearest point and records it.
        label.transform.position = Vector3.Lerp(a, b, 0.75f) + new Vector3(0, -40, 0);
        lr.SetPosition(1, b);
        label.SnapDefectBackToLine(true);
        Assert.Equal(0.75f, label.GetTargetSegmentT(), 2);
        Assert.Equal(Vector3.Lerp(a, b, 0.75f).y, label.transform.position.y, 3);

        // Its first style edit in the text editor is recorded.
        var field = label.GetComponentInChildren<TMPro.TMP_InputField>();
        // SendInputField hands the field to the text editor; after BoldClick and one frame, the
        // last undo entry is an Edit tagged LineLabel.
        scene.Hub.textEditor.SendInputField(field, (RectTransform)field.transform);
        scene.Hub.textEditor.BoldClick();
        c.Run("frames 1");
        Assert.Equal(("LineLabel", ActionManager.ActionType.Edit), (scene.Hub.actionManager.undoList.Last().objectTag, scene.Hub.actionManager.undoList.Last().actionType));

        // Deleting removes the label from its run's defects and records an undo entry named
        // "[LineLabel] Delete".
        label.DeleteDefect(false);   // as box select and Delete call it
        c.Run("frames 1");
        Assert.Empty(run.defects);
        Assert.Equal("[LineLabel] Delete", scene.Hub.actionManager.undoList.Last().actionName);
    }

    [Fact]
    public void Load_MissingOrUnreadableFile_GivesAMessageAndLeavesTheCanvas()
    {
        var (scene, c) = Start();
        string junk = Path.Combine(dataDir, "junk.drainage");
        File.WriteAllText(junk, "this is not a drawing");
        var canvas = scene.Hub.menuManager.CurrentDrawing;

        // A missing path gives a "Could not find" prompt message.
        Save(scene).LoadDrawing(Path.Combine(dataDir, "missing.drainage"), true);
        c.Run("frames 1");
        Assert.Contains("Could not find", scene.Hub.prompt.prompt.text);

        // After an unreadable file and 200 frames, the hub still has a context and the same canvas
        // is current. The file never enters the recent list.
        Save(scene).LoadDrawing(junk, true);
        c.Run("frames 200");
        Assert.True(scene.Hub.HasContext);
        Assert.Same(canvas, scene.Hub.menuManager.CurrentDrawing);
        Assert.Empty(scene.Hub.recentDrawingManager.GetComponentsInChildren<RDFieldBttn>(true));
    }

    [Theory]
    [InlineData("1.3", true)]
    [InlineData(null, true)]
    [InlineData("2.0", false)]
    public void Load_LegacyVersion_GoesThroughTheLegacyConversion(string version, bool legacy)
    {
        var (scene, c) = Start();
        scene.Hub.panScript.InteractingObj = null;
        Run(c, "click " + Cards + "RunPreset_Foul/Start");
        foreach (var (x, y) in new[] { (700, 540), (960, 540) }) Run(c, $"mouse {x} {y}", "down", "up");
        c.Run("key Escape");
        string path = Path.Combine(dataDir, "legacy.drainage");
        c.Run("file " + path);
        Run(c, FileMenu("SaveButton"));

        // An old file: old chamber type names, direction in arrowflip.
        var data = Read(path);
        // An empty version is written as "", while null drops the key from the JSON entirely, so
        // the load sees a file without the field.
        data.saveVersion = version ?? "";
        // The old forms are "FMH.Circle" as the chamber type and "true" in arrowflip. The drawn
        // run saved a filled square and Downstream, so only a conversion can change them.
        data.Dots[0].chambertype = "FMH.Circle";
        data.Lines[0].arrowflip = "true";
        string json = JsonUtility.ToJson(data);
        // JsonUtility writes "saveVersion":"" for an empty string; this Replace relies on that
        // exact text with the comma after it.
        if (version == null) json = json.Replace("\"saveVersion\":\"\",", "");
        File.WriteAllText(path, json);

        Run(c, "call Canvas/MenuManager MenuManager.CreateBlankDrawing", "frames 40");
        Save(scene).LoadDrawing(path, false);
        c.Run("frames 5");

        // The loaded version is kept as read, and is "" when the key is missing.
        Assert.Equal(version ?? "", Save(scene).loadedFileVersion);
        // Chamber and line are found by their saved codes; the blank canvas before the load held
        // none of its own.
        var chamber = Save(scene).DotParent.GetComponentsInChildren<ChamberProperties>().First(cp => cp.code == data.Dots[0].code);
        var line = Save(scene).LineParent.GetComponentsInChildren<lineController>().First(l => l.code == data.Lines[0].code);
        // Trace: "1.3" and a missing version count as legacy and give a filled circle and
        // Upstream; "2.0" keeps the saved filled square and Downstream.
        Assert.Equal(legacy ? DrainPlan.DrainStyle.MH_Circle_Filled : DrainPlan.DrainStyle.MH_Square_Filled, chamber.drainStyle);
        Assert.Equal(legacy ? DrainPlan.Direction.Upstream : DrainPlan.Direction.Downstream, line.direction);
    }

    [Fact]
    public void Layers_LineLabelsToggleHidesLabels_ResetShowsAll()
    {
        var (scene, c) = Start();
        AddLabel("A", Vector3.zero);
        var layers = scene.Hub.layerscript;

        // The View Layers side tab opens the panel; its switch hides the line labels.
        c.Run("click Canvas/TabsHandler/ViewLayersTab");
        // Opening the tab makes the layer panel active in the hierarchy, so its switches can take
        // clicks.
        Assert.True(layers.gameObject.activeInHierarchy);
        // Turning the line labels switch off deactivates DefectParent. ResetLayerToggles turns it
        // back on and makes the switch's child 1 active again.
        c.Run("click " + Commands.PathOf(layers.LineLabelsSwitch));
        Assert.False(Save(scene).DefectParent.gameObject.activeSelf);

        layers.ResetLayerToggles();
        Assert.True(Save(scene).DefectParent.gameObject.activeSelf);
        Assert.True(layers.LineLabelsSwitch.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void Layers_EnvironmentSwitchHidesAndShowsTheRoadsWithItsRoadsSwitch()
    {
        var (scene, c) = Start();
        var layers = scene.Hub.layerscript;
        c.Run("click Canvas/TabsHandler/ViewLayersTab");
        // The environment switch also turns off the roads switch's child 1 and hides RoadParent; a
        // second click shows the roads again.
        c.Run("click " + Commands.PathOf(layers.EnvironmentSwitch));
        Assert.False(layers.RoadsSwitch.transform.GetChild(1).gameObject.activeSelf);
        Assert.False(Save(scene).RoadParent.gameObject.activeSelf);
        c.Run("click " + Commands.PathOf(layers.EnvironmentSwitch));
        Assert.True(Save(scene).RoadParent.gameObject.activeSelf);
    }

    [Fact]
    public void Layers_LineReferencesAndTextSwitches_ReachEveryRunOfARunContainer()
    {
        var (scene, c) = Start();
        // Three points make a run container with more than one run, and both switches must reach
        // each of those runs.
        DrawRun(c, "Foul", (-200, -25), (0, -25), (200, -25));
        Run(c, "down 1", "up 1", "key Return");

        c.Run("click Canvas/TabsHandler/ViewLayersTab");
        c.Run("click " + Commands.PathOf(scene.Hub.layerscript.LineReferencesSwitch));
        // The references switch hides each run overlay's bound reference. The text switch hides
        // the overlay object itself, so that check also searches inactive children.
        Assert.All(Runs(scene), lc => Assert.False(lc.GetComponentInChildren<OverlayLine>().BindedRef.activeSelf));
        c.Run("click " + Commands.PathOf(scene.Hub.layerscript.TextSwitch));
        Assert.All(Runs(scene), lc => Assert.False(lc.GetComponentInChildren<OverlayLine>(true).gameObject.activeSelf));
    }

    [Fact]
    public void Legend_KeysMoveRemoveResizeAndLoadBack()
    {
        var (scene, c) = Start();
        var legend = scene.Hub.legendScript;
        // The legend lives on the export page.
        Run(c, ExportMode);
        Assert.True(legend.gameObject.activeInHierarchy);
        var data = new LegendScript.LegendSaveData();
        // Three style keys with no custom labels; LoadSaveData builds them in list order.
        foreach (var name in new[] { "Foul", "Storm", "Manhole" })
            data.keys.Add(new LegendScript.LegendKeyData { category = "Style", key = name, iconName = "", iconColour = "#000000FF", defaultLabel = name, label = name, hasCustomLabel = false });
        legend.LoadSaveData(data);
        c.Run("frames 2");
        Assert.Equal(new[] { "Foul", "Storm", "Manhole" }, legend.LegendList.Select(k => k.name));

        var first = legend.LegendList[0].GetComponent<LegendKeyScript>();
        // MoveKeyDown swaps Foul with Storm both in LegendList and in sibling order.
        first.MoveKeyDown();
        c.Run("frames 1");
        Assert.Equal(new[] { "Storm", "Foul", "Manhole" }, legend.LegendList.Select(k => k.name));
        Assert.Equal(0, legend.LegendList[0].transform.GetSiblingIndex());

        // Editing the key text marks a custom label. RemoveKey then drops the key at index 2,
        // which is Manhole.
        first.KeyText.text = "Foul sewer";
        Assert.True(first.HasCustomLabel);
        first.RemoveKey(legend.LegendList[2]);
        c.Run("frames 1");

        // Resize by the handle: drag 50 right and 30 down.
        var handle = legend.GetComponentInChildren<LegendResizeHandle>();
        // One event moves from (100, 100) to (150, 70): +50 in x and 30 down in screen y. The size
        // must end at 350 by 230.
        var e = new PointerEventData(EventSystem.current) { position = new Vector2(100, 100) };
        handle.OnPointerDown(e);
        e.position = new Vector2(150, 70);
        handle.OnDrag(e);
        handle.OnPointerUp(e);
        Assert.Equal(new Vector2(350f, 230f), ((RectTransform)legend.transform).sizeDelta);

        // A save and reload keep the order, the custom text and its flag; ResetLabel then restores
        // the default label, Foul.
        var saved = legend.GetSaveData();
        legend.LoadSaveData(saved);
        c.Run("frames 1");
        Assert.Equal(new[] { "Storm", "Foul" }, legend.LegendList.Select(k => k.name));
        var key = legend.LegendList[1].GetComponent<LegendKeyScript>();
        Assert.Equal("Foul sewer", key.KeyText.text);
        Assert.True(key.HasCustomLabel);
        key.ResetLabel();
        Assert.Equal("Foul", key.KeyText.text);
    }

    [Fact]
    public void Legend_ChamberKeysHaveTheirIcon_ARunDrawnLaterGetsItsKey_ARemovedKeyStaysRemoved()
    {
        var (scene, c) = Start();
        var legend = scene.Hub.legendScript;
        DrawRun(c, "Foul", (-200, -25), (0, -25));
        c.Run("key Return");
        Run(c, ExportMode);
        c.Run("frames 2");
        var manhole = legend.LegendList.Single(k => k.name == "Manhole").GetComponent<LegendKeyScript>();
        // The Foul run's filled square manholes give the manhole key its icon sprite.
        Assert.Equal("MH_Square_Filled", manhole.Icon.sprite.name);

        // The key's action bar shows while the mouse is over it; its remove button removes it.
        var at = EventSystem.ScreenPointOf(manhole.gameObject);
        // Hovering shows the action bar and leaving hides it; the mouse hovers again before the
        // remove button is clicked.
        c.Run("mouse " + at.x + " " + at.y);
        Assert.True(manhole.actionBar.activeSelf);
        c.Run("mouse 960 500");
        Assert.False(manhole.actionBar.activeSelf);
        c.Run("mouse " + at.x + " " + at.y);
        Run(c, "click \"" + Commands.PathOf(manhole.actionBar) + "/RemoveButton\"", "frames 2",
            "click Canvas/MenuManager/ExportModeManager/ExitExportButton");

        // A Combined run drawn after the removal adds its own keys. The removed key stays out,
        // while the combined run's outlined manhole key comes in with its own icon.
        DrawRun(c, "Combined", (-200, 100), (0, 100));
        c.Run("key Return");
        Run(c, ExportMode);
        c.Run("frames 2");
        // The removed key (filled square manholes) stays out; the combined run's outlined manholes get theirs.
        Assert.Equal(new[] { "Foul Drain", "Combined Drain", "Manhole" }, legend.LegendList.Select(k => k.name));
        Assert.Equal("MH_Square_Outline", legend.LegendList[2].GetComponent<LegendKeyScript>().Icon.sprite.name);
    }

    [Fact]
    public void TitleBlocks_DefaultsOnceAndReplacedByALoadedDrawing()
    {
        var (scene, c) = Start();
        var blocks = scene.Hub.titleBlockScript;
        // Called twice, yet the four default blocks appear only once.
        scene.Hub.menuManager.LoadDefaults();
        scene.Hub.menuManager.LoadDefaults();
        Assert.Equal(new[] { "Site Address", "Client", "Revision", "Date" }, blocks.GetBlockData().Select(b => b.headerText));

        // SetBlockData replaces every block with the one passed, as a loaded drawing does.
        blocks.SetBlockData(new System.Collections.Generic.List<BlockData> { new BlockData("Job", "42") });
        c.Run("frames 1");
        Assert.Equal("Job=42", string.Join(";", blocks.GetBlockData().Select(b => b.headerText + "=" + b.contentText)));
        // The first block's input field is non-interactable after the replacement.
        Assert.False(blocks.blocks[0].GetComponentInChildren<TMP_InputField>(true).interactable);
    }
}
