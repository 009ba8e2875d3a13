/*
 * Drives a scene through input commands to check drainage drawing. Each test gets a scene and a
 * Commands object from Start, then draws with clicks, mouse moves, keys and calls. It then checks
 * the chambers, the runs, the drainage tool's placement state and the undo list. Chambers are
 * named by a style prefix and a count (MH01, MH02, ...) and runs sit under containers named Run01,
 * Run02, ..., so the asserts find them by these names. Steps that change the scene outside input,
 * such as Undo, Redo or DeleteChamber, are followed by EngineLoop.RunFrames before anything is
 * checked.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Drainage runs and chambers: draw a run from a preset card, branch from a chamber, connect onto a run,
// insert a node, then the rules these rest on. Screen (960,540) is world (0,0); a pixel is 0.56 world units.
public class DrainageTests : SceneTest
{
    /// <summary>
    /// Object path prefix of the chambers, so a call command can name one; the branch test passes
    /// MH01 this way.
    /// </summary>
    const string Dots = "Main Camera/Untitled/Drawing/DotParent/";

    /// <summary>
    /// Single throws when no chamber, or more than one, has the name, so a missing or duplicated
    /// name fails the test at the lookup.
    /// </summary>
    static ChamberProperties Chamber(Scene scene, string name) => Chambers(scene).Single(cp => cp.name == name);

    /// <summary>A Foul run from (-250,100) to (250,100), then a new run's first chamber at (-150,-100) and a click onto
    /// the first run at (-125,100): the blind junction starts. Returns the first run.</summary>
    static lineController StartBlindConnection(Scene scene, Commands c)
    {
        DrawRun(c, "Foul", (-250, 100), (250, 100));
        // A right click ends the first run, so the next click starts a new run instead of
        // extending MH01-MH02.
        Run(c, "down 1", "up 1");
        // Exactly one run, MH01 to MH02, exists at this point; Single fails otherwise.
        var core = Runs(scene).Single();

        ClickAt(c, -150, -100);                // MH03, the start of the new run
        MouseAt(c, -125, 100);                  // onto the first run: its strip takes the hover
        Run(c, "down", "up");                   // Click: the blind junction starts
        return core;
    }

    [Fact]
    public void DrawRun_FromThePresetCard_ChambersJoinedByRunsWithStripLabelAndArrows()
    {
        var (scene, c) = Start();
        // Three points give three chambers and two segments, each segment its own lineController.
        DrawRun(c, "Foul", (-150, -25), (25, -25), (200, 100));
        Run(c, "down 1", "up 1");

        Assert.Equal(new[] { "MH01", "MH02", "MH03" }, Chambers(scene).Select(cp => cp.name).ToArray());
        var runs = Runs(scene);
        Assert.Equal(2, runs.Length);
        // Both segments share one run container, because no right click came between the points.
        Assert.All(runs, lc => Assert.Equal("Run01", lc.transform.parent.name));
        Assert.Equal(new[] { "MH01", "MH02" }, runs[0].dots.Select(d => d.name).ToArray());
        Assert.Equal(new[] { "MH02", "MH03" }, runs[1].dots.Select(d => d.name).ToArray());
        Assert.Equal(DrainPlan.SewerType.Foul, runs[0].sewerType);
        Assert.Equal(scene.Hub.drainageTool.FoulColour, runs[0].LineColor);
        Assert.Equal(2, runs[0].lineRenderer.positionCount);
        // The segment's second line point lies exactly on MH02, so the line ends at the chamber's
        // centre.
        Assert.Equal(Chamber(scene, "MH02").transform.position, runs[0].lineRenderer.GetPosition(1));
        foreach (var lc in runs)
        {
            // Every segment carries an overlay line bound to a label holding a ReferenceScript,
            // and exactly one flow arrow.
            var overlay = lc.GetComponentInChildren<OverlayLine>();
            Assert.NotNull(overlay);
            Assert.NotNull(overlay.BindedRef.GetComponent<ReferenceScript>());
            Assert.Single(lc.arrowlinerenderer.arrows);
        }
        // Each placed chamber records its own undo entry: three chambers, three entries.
        Assert.Equal(3, scene.Hub.actionManager.undoList.Count(r => r.actionName == "[Chamber] Created"));
        // After the right click, placing stays in Chamber mode with no previous node, ready for a
        // fresh run.
        Assert.Equal(DrainPlan.PlacementType.Chamber, scene.Hub.drainageTool.placementType);
        Assert.Null(scene.Hub.drainageTool.previousNode);
    }

    [Fact]
    public void DrawRun_TwoPipePreset_GivesTwoLanesPerRun()
    {
        var (scene, c) = Start();
        // No right click or Return follows, so the asserts see the runs while placing is still
        // under way.
        DrawRun(c, "Combined", (-200, -75), (-25, -75), (150, -75));

        var runs = Runs(scene);
        Assert.Equal(3, Chambers(scene).Length);
        Assert.Equal(2, runs.Length);
        foreach (var lc in runs)
        {
            Assert.Equal(2, lc.lineCount);
            Assert.Equal(2, lc.parallelLines.Count);
            Assert.Equal(lc.parallelLines, lc.GetAllActiveLines());
            Assert.False(lc.lineRenderer.enabled);
            // The lanes lie either side of the centre line, one lane spacing (1.5 x thickness) apart.
            float a = lc.parallelLines[0].GetPosition(0).y, b = lc.parallelLines[1].GetPosition(0).y;
            // A 3-unit gap at 1.5 x thickness means a thickness of 2 here, and the next assert
            // puts the centre line halfway between the lanes.
            Assert.Equal(3f, Mathf.Abs(a - b), 3);
            Assert.Equal(lc.lineRenderer.GetPosition(0).y, (a + b) / 2f, 3);
        }
    }

    [Fact]
    public void Branch_FromAChamber_StartsANewRunJoinedToIt()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-150, -25), (25, -25));
        // Return ends placing altogether, unlike the right click, which only ends the run.
        c.Run("key Return");
        Assert.Equal(DrainPlan.PlacementType.None, scene.Hub.drainageTool.placementType);

        // The branch is started from the chamber's object through the toolbar, not by a click on
        // the chamber.
        c.Run("call Canvas/DrainsToolbar DrainsToolbar.InitiateBranchFromNode \"" + Dots + "MH01\"");
        ClickAt(c, -150, -175);

        // The only run holding MH03 is the branch, which starts at MH01 rather than at MH02.
        var branch = Runs(scene).Single(lc => lc.dots.Any(d => d.name == "MH03"));
        Assert.Equal(new[] { "MH01", "MH03" }, branch.dots.Select(d => d.name).ToArray());
        Assert.True(branch.isbranched);
        // A branch gets its own run container, Run02, rather than joining Run01.
        Assert.Equal("Run02", branch.transform.parent.name);
        Assert.Contains(branch, Chamber(scene, "MH01").LineControllers);
        // MH01 now lists two runs: its first segment and the branch.
        Assert.Equal(2, Chamber(scene, "MH01").LineControllers.Count);
    }

    [Fact]
    public void ConnectOntoARun_ClickOnTheRunThenConfirm_EndsThePipeOnABlindPoint()
    {
        var (scene, c) = Start();
        var core = StartBlindConnection(scene, c);
        // The click onto the run has put the tool in Blind mode; the junction is not placed until
        // the confirm click.
        Assert.Equal(DrainPlan.PlacementType.Blind, scene.Hub.drainageTool.placementType);
        // The mouse slides along the run to x -110, one unit off its line, before confirming.
        MouseAt(c, -110, 101);
        Run(c, "down", "up");                   // confirm

        var blind = Chambers(scene).Single(cp => cp.ChamberBlind);
        Assert.Equal(3, core.dots.Count);
        // The blind point is inserted into the run, so its dots become MH01, the blind point,
        // MH02.
        Assert.Same(blind, core.dots[1]);
        // The blind point records the run's code, and the one below checks that it sits on the
        // run's line to three decimals.
        Assert.Equal(core.code, blind.linecode);
        Assert.Equal(0f, blind.transform.position.y - core.lineRenderer.GetPosition(0).y, 3);
        var pipe = Runs(scene).Single(lc => lc.blindline);
        Assert.Equal(new[] { "MH03", blind.name }, pipe.dots.Select(d => d.name).ToArray());
        // The blind point also records the code of the pipe that ends on it, so it is tied to both
        // lines.
        Assert.Equal(pipe.code, blind.blindlinecode);
        // The run has ended on the other run; placing goes on with a new run.
        Assert.Equal(DrainPlan.PlacementType.Chamber, scene.Hub.drainageTool.placementType);
        Assert.Null(scene.Hub.drainageTool.previousNode);
        // Blind points are not counted as chambers: only MH01 to MH03 are.
        Assert.Equal(3, Chambers(scene).Count(cp => !cp.ChamberBlind));
    }

    [Fact]
    public void ConnectPipe_ChamberThenARunOfAnother_JoinsThemAtABlindPoint()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-250, 100), (250, 100));
        c.Run("key Return");
        DrawRun(c, "Storm", (-150, -100), (150, -100));
        c.Run("key Return");

        // Connect-pipe mode joins an existing chamber to another run without drawing a new run
        // first.
        Run(c, "click Canvas/DrainsToolbar/defaultDrainTab/ConnectPipeButton");
        ClickAt(c, -150, -100);                 // MH03: the start chamber
        ClickAt(c, -125, 100);                  // onto the Foul run: the blind junction starts
        // The panel names the start chamber and the target run by that run's two end chambers.
        Assert.Equal("From MH03 to MH01-MH02", scene.Find<InterfaceManager>().connectPipeText.text);
        MouseAt(c, -110, 101);
        Run(c, "down", "up");                   // confirm

        var blind = Chambers(scene).Single(cp => cp.ChamberBlind);
        Assert.Same(blind, Runs(scene)[0].dots[1]);
        var pipe = Runs(scene).Single(lc => lc.blindline);
        Assert.Equal(new[] { "MH03", blind.name }, pipe.dots.Select(d => d.name).ToArray());
        // Unlike drawing a run, connect-pipe mode stays on after the confirm click until Return
        // ends it.
        Assert.Equal(DrainPlan.PlacementType.ConnectPipe, scene.Hub.drainageTool.placementType);
        c.Run("key Return");
        Assert.Equal(DrainPlan.PlacementType.None, scene.Hub.drainageTool.placementType);
    }

    [Fact]
    public void InsertNode_ClickOnARun_SplitsItIntoTwoRunsSharingTheNewChamber()
    {
        var (scene, c) = Start();
        DrawRun(c, "Storm", (-250, 25), (250, 25));
        c.Run("key Return");

        Run(c, "click Canvas/DrainsToolbar/defaultDrainTab/InsertNodeButton");
        // The mouse first rests off the run and then moves onto it at y 26, one unit off its line.
        MouseAt(c, -140, -100);
        MouseAt(c, -140, 26);
        // Hovering over the run sets the insert configuration and shows the chamber preview before
        // any click.
        Assert.True(scene.Hub.drainageTool.hasInsertNodeLineConfig);
        Assert.True(scene.Hub.drainagePreviewHandler.chamberPreview.gameObject.activeSelf);
        Run(c, "down", "up");

        var runs = Runs(scene);
        Assert.Equal(2, runs.Length);
        // The inserted chamber takes the next count, MH03, though it sits between MH01 and MH02.
        var inserted = Chambers(scene).Single(cp => cp.name == "MH03");
        // The run MH01-MH02 is split in two at MH03, and the sewer type carries over to the new
        // part.
        Assert.Equal(new[] { "MH01", "MH03" }, runs[0].dots.Select(d => d.name).ToArray());
        Assert.Equal(new[] { "MH03", "MH02" }, runs[1].dots.Select(d => d.name).ToArray());
        Assert.Equal(2, inserted.LineControllers.Count);
        Assert.Equal(DrainPlan.SewerType.Storm, runs[1].sewerType);
        // The insertion is the last undo entry, so one undo reverts it.
        Assert.Equal("[Line] Insert Node", scene.Hub.actionManager.undoList.Last().actionName);
    }

    // ── rules ──────────────────────────────────────────────────────────────

    [Fact]
    public void CreateNode_NamesChambersByStylePrefixAndCount()
    {
        var (scene, c) = Start();
        var tool = scene.Hub.drainageTool;
        var lib = tool.styleLibrary;
        // Counts are kept per prefix. MH02 follows MH01 even though IC01 came between them, and
        // different MH styles share one count.
        Assert.Equal("MH01", tool.CreateNode(new Vector3(0, 0), lib.GetStyle(DrainPlan.DrainStyle.MH_Circle_Filled)).name);
        Assert.Equal("IC01", tool.CreateNode(new Vector3(50, 0), lib.GetStyle(DrainPlan.DrainStyle.IC_Rect_Outline)).name);
        Assert.Equal("MH02", tool.CreateNode(new Vector3(100, 0), lib.GetStyle(DrainPlan.DrainStyle.MH_Square_Outline)).name);
        Assert.Equal("G01", tool.CreateNode(new Vector3(150, 0), lib.GetStyle(DrainPlan.DrainStyle.Gully)).name);
        // A Channel style node is checked through its parent, named Channel01 and tagged Aco,
        // rather than through its own name.
        var channel = tool.CreateNode(new Vector3(200, 0), lib.GetStyle(DrainPlan.DrainStyle.Channel));
        Assert.Equal("Channel01", channel.transform.parent.name);
        Assert.Equal("Aco", channel.transform.parent.tag);
        // Size follows the style: 1200 mm is 17.28 units at 14.4 units a metre.
        var mh = Chamber(scene, "MH01");
        Assert.Equal(17.28f, mh.GetComponent<RectTransform>().sizeDelta.x, 3);
        // The chamber size itself stays in millimetres; only the RectTransform is in world units.
        Assert.Equal(new Vector2(1200f, 1200f), mh.chamberSize);
    }

    [Fact]
    public void StyleLibrary_HoldsOneConfigPerStyleButNone()
    {
        var lib = DrainPlan.DefaultStyleLibrary.Create();
        // Every value of the enum is checked. None has no config, and every other style has a
        // config of its own style with a positive width.
        foreach (DrainPlan.DrainStyle style in System.Enum.GetValues(typeof(DrainPlan.DrainStyle)))
        {
            // The style name is the failure message, so a failing style is named in the output.
            var cfg = lib.GetStyle(style);
            if (style == DrainPlan.DrainStyle.None) Assert.Null(cfg);
            else Assert.True(cfg != null && cfg.drainStyle == style && cfg.styleSizeMM.x > 0f, style.ToString());
        }
    }

    [Fact]
    public void ShortRun_GetsNoArrows()
    {
        var (scene, c) = Start();
        c.Run("click " + Cards + "RunPreset_Foul/Start");
        c.Run("call \"Main Camera/Untitled/GridManager\" GridManager.SnapOFF");
        ClickAt(c, -150, -25);
        ClickAt(c, -125, -25);                  // 25 units: arrows
        ClickAt(c, -115, -25);                  // 10 units: shorter than 15, none
        var runs = Runs(scene);
        Assert.Single(runs[0].arrowlinerenderer.arrows);
        Assert.Empty(runs[1].arrowlinerenderer.arrows);
    }

    [Fact]
    public void RightClick_EndsTheRun_NextClickStartsANewRun()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-150, -25), (25, -25));
        Run(c, "down 1", "up 1");
        // These two clicks make MH03 and MH04 as a new run, started by the click after the right
        // click.
        ClickAt(c, -150, -125);
        ClickAt(c, 25, -125);

        var runs = Runs(scene);
        Assert.Equal(2, runs.Length);
        // The new run gets its own container, Run02.
        Assert.Equal(new[] { "Run01", "Run02" }, runs.Select(lc => lc.transform.parent.name).ToArray());
        // No run joins MH02 to MH03, so the right click broke the chain between the two runs.
        Assert.DoesNotContain(runs, lc => lc.dots.Any(d => d.name == "MH02") && lc.dots.Any(d => d.name == "MH03"));

        // A right click with no run under way ends placing.
        Run(c, "down 1", "up 1", "down 1", "up 1");
        // The first of the two right clicks ended the MH03-MH04 run, so the second found none
        // under way and placing is off.
        Assert.Equal(DrainPlan.PlacementType.None, scene.Hub.drainageTool.placementType);
        Assert.False(scene.Hub.drainagePreviewHandler.chamberPreview.gameObject.activeSelf);
    }

    [Fact]
    public void Undo_OfAPlacedChamber_RemovesItAndItsRun()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-150, -25), (25, -25));
        c.Run("key Return");
        // One undo takes back the last placed chamber, MH02, together with the run that reached
        // it, and keeps MH01.
        scene.Hub.actionManager.Undo();
        EngineLoop.RunFrames(2);

        Assert.Equal(new[] { "MH01" }, Chambers(scene).Select(cp => cp.name).ToArray());
        Assert.Empty(Runs(scene));
        // MH01 no longer lists the removed run, so no dangling reference is left behind.
        Assert.Empty(Chamber(scene, "MH01").LineControllers);

        scene.Hub.actionManager.Redo();
        EngineLoop.RunFrames(2);
        Assert.Equal(2, Chambers(scene).Length);
        var run = Runs(scene).Single();
        // The restored run's dots match the chambers by code and in order, and it returns to its
        // old container.
        Assert.Equal(Chambers(scene).Select(cp => cp.code), run.dots.Select(d => d.code));
        Assert.Equal("Run01", run.transform.parent.name);
    }

    [Fact]
    public void DeleteChamber_InTheMiddle_RemovesBothRunsAndRecordsIt()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-150, -25), (25, -25), (200, -25));
        c.Run("key Return");
        // MH02 joins both segments, so deleting it removes both runs and leaves MH01 and MH03
        // unjoined.
        Chamber(scene, "MH02").DeleteChamber();
        EngineLoop.RunFrames(1);

        Assert.Equal(new[] { "MH01", "MH03" }, Chambers(scene).Select(cp => cp.name).ToArray());
        Assert.Empty(Runs(scene));
        Assert.Equal("[Chamber] Deleted", scene.Hub.actionManager.undoList.Last().actionName);

        // Undone, it comes back under its own name, not one counted from the chambers left.
        c.Run("key LeftControl Z");
        // The key shortcut is used here, not actionManager.Undo. Names are compared sorted, so
        // only the set of chambers is checked.
        Assert.Equal(new[] { "MH01", "MH02", "MH03" }, Chambers(scene).Select(cp => cp.name).OrderBy(n => n).ToArray());
        Assert.Equal(2, Runs(scene).Length);
    }

    [Fact]
    public void Undo_WhileDrawing_TheNextClickPlacesUnderTheMouse()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-150, -25), (25, -25));
        // Undo comes while the run is still being drawn, with no Return or right click first.
        c.Run("key LeftControl Z");
        ClickAt(c, 200, -25);
        // The undone MH02 at x 25 is gone, and the new chamber lands at 200, where the click was,
        // next to MH01 at -150.
        Assert.Equal(new[] { -150f, 200f }, Chambers(scene).Select(cp => cp.transform.position.x).OrderBy(x => x).ToArray());
    }

    [Fact]
    public void LegacyAco_SelectAco_QRotates_ClickPlaces_ReturnStops()
    {
        var (scene, c) = Start();
        var feature = scene.Find<DrainageFeature>();
        // SelectAco is called directly on the DrainageFeature object, and the ghost is checked
        // after 15 frames.
        c.Run("call \"Main Camera/Untitled/DrainageFeature\" DrainageFeature.SelectAco");
        c.Run("frames 15");
        Assert.NotNull(feature.Obj);
        Assert.Equal("Aco(ghost)", feature.Obj.name);
        // Each Q press turns the ghost by 45 degrees about z.
        c.Run("key Q");
        Assert.Equal(45f, feature.Obj.transform.eulerAngles.z, 2);
        MouseAt(c, -150, -100);
        Run(c, "down", "up");

        // The placed object, named Aco, sits under the chamber parent beside the ghost, and its
        // image is fully opaque.
        var placed = scene.Hub.drainageTool.dotparent.Find("Aco");
        Assert.NotNull(placed);
        Assert.True(placed.GetComponent<AcoScript>().Point.gameObject.activeSelf);
        Assert.Equal(1f, placed.GetComponent<UnityEngine.UI.Image>().color.a);
        // Return ends Aco placing and removes the ghost from the chamber parent.
        Run(c, "key Return", "frames 1");
        Assert.False(feature.isPlacingObject);
        Assert.Null(scene.Hub.drainageTool.dotparent.Find("Aco(ghost)"));
    }

    [Fact]
    public void RemoveLineSegment_FreesItsChambersDropsTheEmptyRunAndUndoRestoresIt()
    {
        var (scene, c) = Start();
        // The run is drawn leftwards, from -150 to -300.
        DrawRun(c, "Foul", (-150, -25), (-300, -25));
        c.Run("key Return");
        var lc = Runs(scene).Single();
        string code = lc.code;
        var label = lc.GetComponentInChildren<ReferenceScript>();
        // The label gets a size and is redrawn before its box is dragged, so the undo must bring
        // back both text and offset.
        label.Size = "150";
        label.UpdateReferences(false);
        label.ReferenceBox.localPosition += new Vector3(20, 15, 0);   // the pipe label dragged aside
        Vector3 moved = label.ReferenceBox.localPosition;

        // The segment is removed through its overlay line object, as a click on the line would
        // address it.
        lc.RemoveLineSegment(lc.GetComponentInChildren<OverlayLine>().gameObject, true);
        EngineLoop.RunFrames(1);
        Assert.Empty(Runs(scene));
        // With its only segment gone, the run's container Run01 is dropped as well.
        Assert.Null(scene.Hub.drainageTool.lineparent.Find("Run01"));
        Assert.All(Chambers(scene), cp => Assert.Empty(cp.LineControllers));
        Assert.Equal("[Line] Delete Segment", scene.Hub.actionManager.undoList.Last().actionName);

        // Undo brings back the same run code, chambers and container.
        scene.Hub.actionManager.Undo();
        EngineLoop.RunFrames(2);
        var restored = Runs(scene).Single();
        Assert.Equal(code, restored.code);
        Assert.Equal(new[] { "MH01", "MH02" }, restored.dots.Select(d => d.name).ToArray());
        Assert.Equal("Run01", restored.transform.parent.name);
        // The label box keeps its dragged offset after the undo.
        Assert.Equal(moved, restored.GetComponentInChildren<ReferenceScript>().ReferenceBox.localPosition);
    }

    [Fact]
    public void ApplySewerColoursToProject_RecoloursTheRunsInTheirRunContainers()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-150, -25), (-300, -25));
        c.Run("key Return");
        // The mouse rests away from the run while the colours are applied.
        MouseAt(c, -150, -150);
        var options = scene.Find<LineOptions>();
        options.FoulLine = Color.green;

        // Engine exceptions are counted before and after, so an error thrown during the apply or
        // the five frames fails the test.
        int before = EngineLoop.ExceptionCount;
        options.ApplyToProject();
        c.Run("frames 5");
        var lc = Runs(scene).Single();
        Assert.Equal(before, EngineLoop.ExceptionCount);
        Assert.Equal(Color.green, lc.LineColor);
        // Both the run's colour field and its line renderer take the new colour.
        Assert.Equal(Color.green, lc.lineRenderer.startColor);
    }

    [Fact]
    public void ConnectOntoARun_TooCloseToAnEndChamber_TheJunctionStaysAtItsLastAllowedPoint()
    {
        var (scene, c) = Start();
        var core = StartBlindConnection(scene, c);
        MouseAt(c, -246, 100);                 // 4 units from MH01: nearer than the 7.2 allowed
        Run(c, "down", "up");

        var blind = Chambers(scene).Single(cp => cp.ChamberBlind);
        // The junction stays at x -125, where the click onto the run put it; the tolerance is
        // whole units.
        Assert.Equal(-125f, blind.transform.position.x, 0);
        // At least 7.2 units from MH01, the first dot of the run.
        Assert.True(Vector3.Distance(blind.transform.position, core.dots[0].transform.position) >= 7.2f);
    }

    [Fact]
    public void PipeLabel_ClickTypeThenCanvasClick_ParsesTheTextIntoSizeMaterialLength()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-100, -25), (25, -25));
        // The run is ended and placing stopped before the run is clicked for its panel.
        Run(c, "down 1", "up 1", "key Return");
        ClickAt(c, -37.5f, -25);                // the run: its panel gives the label a text
        // A size is typed into the run's panel and the panel closed, so the pipe label has a text
        // to click on.
        Run(c, "type Canvas/LinePropertiesManager/LinePropertiesUI/Size 150", "click Canvas/LinePropertiesManager/LinePropertiesUI/Close");
        var pipe = Runs(scene)[0].GetComponentInChildren<ReferenceScript>();
        // At y -13 the click is 12 units above the run, on its label.
        ClickAt(c, -37.5f, -13);                // the label
        // One typed string holds size, material and length, separated by spaces.
        Run(c, "type " + Commands.PathOf(pipe.PipeReference.gameObject) + " 300Ø Iron 7m");
        ClickAt(c, 200, 150);                   // the empty canvas
        // The Ø is dropped from the size, the m stays on the length, and the field is read-only
        // once the canvas click ends editing.
        Assert.Equal(("300", "Iron", "7m", true), (pipe.Size, pipe.Material, pipe.Length, pipe.PipeReference.readOnly));
    }
}
