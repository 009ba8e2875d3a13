/*
 * These xUnit tests drive the editor scene the way a player would, by feeding scripted command
 * lines (mouse moves, button down/up, key chords, UI clicks by hierarchy path, frame advances) to
 * a Commands runner. They then assert on the scene hierarchy, the selection managers and the undo
 * and redo lists of ActionManager.Instance. The static helpers build fixtures: a square drawn with
 * the shape tool, a straight road, and a silent runner that fails the test if any command prints
 * output. Every test begins with Start(), so no test depends on another test's scene. Some tests
 * also call ActionManager directly, to check the list rules apart from the tools.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Selection tools and undo/redo, through the scene as the player builds it.
public class SelectionTests : SceneTest
{
    /// <summary>Draws a square with the shape tool from screen (900,500) to (1100,700); it lands at world (25,37.5).</summary>
    static ShapeScript DrawSquare(Scene scene, Commands c)
    {
        // The path is quoted because "Main Camera" contains a space. The drag passes through
        // (1000,600), so the square spans screen (900,500) to (1100,700), and the later clicks at
        // (1005,607) fall inside it.
        RunSilent(c, "click \"Main Camera/Untitled/ToolButtons/Square\"",
            "mouse 900 500", "down", "mouse 1000 600", "mouse 1100 700", "up", "frames 2");
        // The newest square is taken as the last child of SquareParent, which assumes that drawing
        // appends the new shape at the end.
        var parent = scene.Hub.shapeTool.SquareParent;
        // Returns the ShapeScript on that child, so callers get the shape's code, transform box
        // and colour without another lookup.
        return parent.GetChild(parent.childCount - 1).GetComponent<ShapeScript>();
    }

    /// <summary>Runs the command lines, none of which may print anything.</summary>
    static void RunSilent(Commands c, params string[] lines) => Assert.Equal("", Run(c, lines));

    /// <summary>
    /// Squares are counted as the direct children of SquareParent, so a deleted or restored square
    /// shows up as a change in this count.
    /// </summary>
    static int Squares(Scene scene) => scene.Hub.shapeTool.SquareParent.childCount;

    /// <summary>Places a straight road from the road picker at screen (x, 300).</summary>
    static void PlaceRoad(Commands c, int x) => RunSilent(c, "click Canvas/RoadToolSelector/DropdownToggle",
        "click Canvas/RoadToolSelector/DropdownContent/Straight", "mouse " + x + " 300", "frames 2", "down", "up", "key Return", "frames 10");

    // ------------------------------------------------------------------ jobs

    [Fact]
    public void BoxSelectDeleteDuplicateZoom()
    {
        var (scene, c) = Start();
        var sm = scene.Hub.selectionManager;
        var square = DrawSquare(scene, c);

        // Box select: the drag covers the square's pivot, so it is selected and its transform box shows.
        RunSilent(c, "click Canvas/SelectionManager/selectionPanel/selectionModeBttn",
            "mouse 800 400", "down", "mouse 1000 600", "mouse 1200 800", "up", "frames 1");
        // This is sequence equality, so the selection must hold exactly the one square and nothing
        // else.
        Assert.Equal(new[] { square.gameObject }, sm.Selected);
        Assert.True(square.TransformBox.gameObject.activeSelf);
        // The zoom-to-selection control is expected to appear as soon as anything is selected.
        Assert.True(scene.Hub.panScript.zoomSelect.activeSelf);

        // A click on the empty canvas deselects and returns to the select tool.
        RunSilent(c, "mouse 300 300", "down", "up", "frames 1");
        Assert.Empty(sm.Selected);
        Assert.False(square.TransformBox.gameObject.activeSelf);
        // The click also drops the box-select mode, so the next drag would not start a marquee
        // unless the mode button is pressed again.
        Assert.Equal(SelectionManager.Mode.Select, sm.currentMode);

        // Box select again and Delete: the square goes, with a Delete record.
        RunSilent(c, "click Canvas/SelectionManager/selectionPanel/selectionModeBttn",
            "mouse 800 400", "down", "mouse 1200 800", "up", "frames 1", "key Delete", "frames 1");
        Assert.Equal(0, Squares(scene));
        // ^1 indexes from the end, so this is the most recent record.
        var last = ActionManager.Instance.undoList[^1];
        Assert.Equal(ActionManager.ActionType.Delete, last.actionType);
        Assert.Equal("Shape", last.objectTag);
        // Undoing the Delete record has to rebuild the square from the record's stored data.
        RunSilent(c, "key LeftControl Z", "frames 1");
        Assert.Equal(1, Squares(scene));

        // Ctrl+D duplicates the clicked square with a new code and a Create record.
        square = scene.Hub.shapeTool.SquareParent.GetChild(0).GetComponent<ShapeScript>();
        RunSilent(c, "mouse 1005 607", "down", "up", "frames 1", "key LeftControl D", "frames 1");
        Assert.Equal(2, Squares(scene));
        var copy = scene.Hub.shapeTool.SquareParent.GetChild(1).GetComponent<ShapeScript>();
        // The copy must get its own code; two shapes with the same code would collide in the
        // history data.
        Assert.NotEqual(square.code, copy.code);
        // The copy is also expected to be offset, so it does not sit exactly on top of the
        // original.
        Assert.NotEqual(square.transform.position, copy.transform.position);
        last = ActionManager.Instance.undoList[^1];
        Assert.Equal(ActionManager.ActionType.Create, last.actionType);
        // The Create record's JSON must name the copy, so undo removes the copy and not the
        // original.
        Assert.Contains(copy.code, last.jsonData);

        // A click on the empty canvas drops the single selection too: Ctrl+D then copies nothing.
        RunSilent(c, "mouse 300 300", "down", "up", "frames 10", "key LeftControl D", "frames 1");
        // This checks the single-object selection on objectSelectManager, which is separate from
        // the SelectionManager list used by box select.
        Assert.Null(scene.Hub.objectSelectManager.Selected);
        Assert.False(copy.TransformBox.gameObject.activeSelf);
        Assert.Equal(2, Squares(scene));

        // Zoom tool: the dragged area fills the view (its width at 16:9), right click zooms out.
        RunSilent(c, "click Canvas/SelectionManager/selectionPanel/zoomModeBttn",
            "mouse 900 500", "down", "mouse 1100 650", "up", "frames 1");
        // The factor 300/540 converts screen pixels to world units at the starting view. Example:
        // the 200 px wide drag gives 200 × 300 / 540 ≈ 111.1 world units.
        float width = (1100 - 900) * 300f / 540f;
        // Dividing by the 16:9 aspect ratio gives the expected size. Example: 111.1 / 1.778 ≈
        // 62.5. The precision is two decimal places.
        Assert.Equal(width / (16f / 9f), Camera.main.orthographicSize, 2);
        // The drag's centre x is 1000, which is 40 px right of the screen centre at 960. That is
        // 40 × 300 / 540 ≈ 22.2 world units, and the pan transform is expected at the negative of
        // that, about -22.2.
        Assert.Equal(-(1000 - 960) * 300f / 540f, scene.Hub.panScript.transform.position.x, 2);
        // "down 1"/"up 1" presses the secondary mouse button, which zooms all the way out rather
        // than stepping.
        RunSilent(c, "mouse 300 300", "down 1", "up 1", "frames 1");
        // Zooming out resets the view to orthographic size 1000, centred at x 0.
        Assert.Equal(1000f, Camera.main.orthographicSize, 2);
        Assert.Equal(0f, scene.Hub.panScript.transform.position.x, 2);
    }

    [Fact]
    public void UndoRedoCreateMoveDelete()
    {
        var (scene, c) = Start();
        var square = DrawSquare(scene, c);
        Vector3 drawn = square.transform.position;

        // Select, drag (a Move edit), delete with the Delete key.
        RunSilent(c, "mouse 1005 607", "down", "up", "frames 1",
            "mouse 1005 607", "down", "mouse 1050 650", "mouse 1100 700", "up", "frames 1");
        Vector3 moved = square.transform.position;
        Assert.NotEqual(drawn, moved);
        RunSilent(c, "key Delete", "frames 1");
        Assert.Equal(0, Squares(scene));
        // The history must hold exactly these three records in this order, with no extra record
        // for the selection clicks.
        Assert.Equal(new[] { ActionManager.ActionType.Create, ActionManager.ActionType.Edit, ActionManager.ActionType.Delete },
            ActionManager.Instance.undoList.ConvertAll(r => r.actionType));

        // After each undo or redo the square may be a rebuilt object, so it is looked up fresh
        // every time instead of kept in a variable.
        ShapeScript Only() => scene.Hub.shapeTool.SquareParent.GetChild(0).GetComponent<ShapeScript>();

        // Keys undo, the buttons redo.
        RunSilent(c, "key LeftControl Z", "frames 1");
        // The first undo reverses the Delete, so the square comes back at its moved position.
        Assert.Equal(moved, Only().transform.position);
        RunSilent(c, "key LeftControl Z", "frames 1");
        // The second undo reverses the Edit and puts the square back where it was drawn.
        Assert.Equal(drawn, Only().transform.position);
        RunSilent(c, "key LeftControl Z", "frames 1");
        // The third undo reverses the Create, so the square is gone again.
        Assert.Equal(0, Squares(scene));

        // The redo button replays the records in the opposite order to the undos: Create, then
        // Edit, then Delete.
        RunSilent(c, "click Canvas/UndoRedoButtonScript/RedoButton");
        Assert.Equal(drawn, Only().transform.position);
        RunSilent(c, "click Canvas/UndoRedoButtonScript/RedoButton");
        Assert.Equal(moved, Only().transform.position);
        RunSilent(c, "click Canvas/UndoRedoButtonScript/RedoButton");
        Assert.Equal(0, Squares(scene));
        // After the last redo the redo list is empty, so the button is disabled.
        Assert.False(scene.Find<UndoRedoButtonScript>().redoButton.interactable);
    }

    // ------------------------------------------------------------------ rules

    [Fact]
    public void ColourPicker_DoneRecordsTheColourOfTheSelectedShape()
    {
        var (scene, c) = Start();
        var square = DrawSquare(scene, c);
        string before = square.GetInfilColourAsHex();
        // Selects the square, opens its infill colour field, picks the red swatch and confirms
        // with Done. Only Done is expected to write the Edit record.
        RunSilent(c, "mouse 1005 607", "down", "up", "frames 1",
            "click Canvas/ShapeEditorScript/PropertiesEditor/ShapeStyles/ShapeStylesTab/InfilColourField/InfilColour",
            "click Canvas/ColorSelector/Swatches/Red", "click Canvas/ColorSelector/Done");
        Assert.NotEqual(before, square.GetInfilColourAsHex());
        Assert.Equal(ActionManager.ActionType.Edit, ActionManager.Instance.undoList[^1].actionType);
        RunSilent(c, "key LeftControl Z", "frames 1");
        // Undo restores the earlier colour on the square that is now child 0 of SquareParent.
        Assert.Equal(before, scene.Hub.shapeTool.SquareParent.GetChild(0).GetComponent<ShapeScript>().GetInfilColourAsHex());
    }

    [Fact]
    public void UndoRedoButtons_GreyOutWhenTheirListIsEmpty()
    {
        var (scene, c) = Start();
        var buttons = scene.Find<UndoRedoButtonScript>();
        var am = ActionManager.Instance;
        // A fresh scene has empty undo and redo lists, so both buttons start disabled.
        Assert.False(buttons.undoButton.interactable);
        Assert.False(buttons.redoButton.interactable);

        // A record with no tag moves between the lists and changes nothing else.
        am.AddAction("test", ActionManager.ActionType.Edit);
        Assert.True(buttons.undoButton.interactable);
        Assert.False(buttons.redoButton.interactable);

        // c.Run is used instead of RunSilent, so any output from these commands is not checked.
        c.Run("click Canvas/UndoRedoButtonScript/UndoButton");
        Assert.Empty(am.undoList);
        Assert.Single(am.redoList);
        Assert.False(buttons.undoButton.interactable);
        Assert.True(buttons.redoButton.interactable);

        // A greyed button takes no click.
        c.Run("click Canvas/UndoRedoButtonScript/UndoButton");
        // The disabled button ignores the click, so the record stays in the redo list and is not
        // moved again.
        Assert.Single(am.redoList);

        // Ctrl+Y redoes the record, moving it back to the undo list, and the button states flip
        // back.
        c.Run("key LeftControl Y");
        Assert.Single(am.undoList);
        Assert.True(buttons.undoButton.interactable);
        Assert.False(buttons.redoButton.interactable);
    }

    [Fact]
    public void Undo_IsRefusedWhileEditModeIsOpen()
    {
        var (scene, c) = Start();
        var am = ActionManager.Instance;
        am.AddAction("test", ActionManager.ActionType.Edit);
        // While edit mode is open, undo must be refused both from the keyboard and from a direct
        // Undo() call.
        scene.Hub.interfaceManager.editModeUI.SetActive(true);

        c.Run("key LeftControl Z");
        am.Undo();
        // Neither attempt moved the record, so it is still in the undo list.
        Assert.Single(am.undoList);

        scene.Hub.interfaceManager.editModeUI.SetActive(false);
        c.Run("frames 1"); // the keys of the last command are released in this frame
        c.Run("key LeftControl Z");
        Assert.Empty(am.undoList);
        Assert.Single(am.redoList);
    }

    [Fact]
    public void NewAction_DropsTheRedoBranch()
    {
        var (scene, c) = Start();
        var am = ActionManager.Instance;
        am.AddAction("a", ActionManager.ActionType.Edit);
        am.Undo();
        Assert.Single(am.redoList);
        // Adding any new record after an undo throws away the redo branch, and the redo button is
        // disabled with it.
        am.AddAction("b", ActionManager.ActionType.Edit);
        Assert.Empty(am.redoList);
        Assert.False(scene.Find<UndoRedoButtonScript>().redoButton.interactable);
    }

    [Fact]
    public void SelectionTools_SwitchModeAndHighlightTheirButton()
    {
        var (scene, c) = Start();
        var sm = scene.Hub.selectionManager;
        c.Run("click Canvas/SelectionManager/selectionPanel/zoomModeBttn");
        Assert.Equal(SelectionManager.Mode.Zoom, sm.currentMode);
        // The active mode's button is tinted with Light_Selected; the others, checked here on the
        // select button, fall back to Light_Inactive.
        Assert.Equal(sm.Light_Selected, sm.zoomModeBttn.colors.normalColor);
        Assert.Equal(sm.Light_Inactive, sm.selectModeBttn.colors.normalColor);
        c.Run("click Canvas/SelectionManager/selectionPanel/rotateModeBttn");
        Assert.Equal(SelectionManager.Mode.Rotate, sm.currentMode);
        c.Run("click Canvas/SelectionManager/selectionPanel/selectionModeBttn");
        // The button named selectionModeBttn switches to the BoxSelect mode, not to Select.
        Assert.Equal(SelectionManager.Mode.BoxSelect, sm.currentMode);
        c.Run("click Canvas/SelectionManager/selectionPanel/selectModeBttn");
        Assert.Equal(SelectionManager.Mode.Select, sm.currentMode);
        Assert.Equal(sm.Light_Selected, sm.selectModeBttn.colors.normalColor);
    }

    [Fact]
    public void DeleteSelected_RecordsABushAsAnAssetDelete()
    {
        var (scene, c) = Start();
        // Places a bush with the asset tool at screen (1400,300). Return confirms the placement,
        // and ten frames let it settle.
        RunSilent(c, "click \"Main Camera/Untitled/ToolButtons/Bush\"", "mouse 1400 300", "frames 1", "down",
            "up", "key Return", "frames 10");
        var foliage = scene.Hub.assetTool.foliageParent;
        Assert.Equal(1, foliage.childCount);

        // The marquee from (400,150) to (1600,950) covers the bush. Delete must then record it
        // under the tag "Asset".
        RunSilent(c, "click Canvas/SelectionManager/selectionPanel/selectionModeBttn",
            "mouse 400 150", "down", "mouse 1600 950", "up", "frames 1", "key Delete", "frames 1");
        Assert.Equal(0, foliage.childCount);
        var last = ActionManager.Instance.undoList[^1];
        Assert.Equal(ActionManager.ActionType.Delete, last.actionType);
        Assert.Equal("Asset", last.objectTag);

        RunSilent(c, "key LeftControl Z", "frames 1");
        Assert.Equal(1, foliage.childCount);
    }

    [Fact]
    public void DeleteSelected_BoxSelectedLineShape_RecordsOneDelete()
    {
        var (scene, c) = Start();
        // Three clicks place the line's three points, and Return finishes the shape.
        RunSilent(c, "click \"Main Camera/Untitled/ToolButtons/Line\"",
            "mouse 600 300", "down", "up", "mouse 700 300", "down", "up", "mouse 700 400", "down", "up", "key Return", "frames 10");
        var lines = scene.Hub.shapeTool.LineParent;
        Assert.Single(lines.GetComponentsInChildren<LineDrawController>());

        // The marquee also selects the line's points; the Delete key must not delete the line once per point.
        RunSilent(c, "click Canvas/SelectionManager/selectionPanel/selectionModeBttn",
            "mouse 500 200", "down", "mouse 800 500", "up", "frames 1", "key Delete", "frames 2");
        Assert.Empty(lines.GetComponentsInChildren<LineDrawController>());
        // Exactly one LineShape Delete record is allowed, even though the marquee also selected
        // each of the line's points.
        Assert.Single(ActionManager.Instance.undoList, r => r.objectTag == "LineShape" && r.actionType == ActionManager.ActionType.Delete);

        RunSilent(c, "key LeftControl Z", "frames 1");
        var restored = Assert.Single(lines.GetComponentsInChildren<LineDrawController>());
        // Undo has to rebuild the whole line, with all three of its points.
        Assert.Equal(3, restored.Points.Count);
    }

    [Fact]
    public void Duplicate_OfARoad_GetsANewCodeAndACreateRecord()
    {
        var (scene, c) = Start();
        PlaceRoad(c, 1300);
        // The click at (1320,315) lands on the road placed at (1300,300), which selects it so that
        // Ctrl+D can copy it.
        RunSilent(c, "mouse 1320 315", "frames 1", "down", "up", "frames 2", "key LeftControl D", "frames 2");
        var roads = scene.Hub.roadTool.RoadParent.GetComponentsInChildren<RoadScript>();
        Assert.Equal(2, roads.Length);
        Assert.NotEqual(roads[0].code, roads[1].code);
        var last = ActionManager.Instance.undoList[^1];
        // Tuple equality checks the record's tag and its type in one assertion.
        Assert.Equal(("Road", ActionManager.ActionType.Create), (last.objectTag, last.actionType));
        // The record must carry the copy's code, so that undoing it removes the copy.
        Assert.Contains(roads[1].code, last.jsonData);

        RunSilent(c, "key LeftControl Z", "frames 1");
        Assert.Single(scene.Hub.roadTool.RoadParent.GetComponentsInChildren<RoadScript>());
    }

    [Fact]
    public void DuplicateButton_CopiesABoxSelectionOfTwoRoads()
    {
        var (scene, c) = Start();
        PlaceRoad(c, 1200);
        PlaceRoad(c, 1400);
        // The marquee from (1100,150) to (1550,450) covers both roads, which were placed at x 1200
        // and x 1400.
        RunSilent(c, "click Canvas/SelectionManager/selectionPanel/selectionModeBttn", "mouse 1100 150", "down", "mouse 1550 450", "up",
            "frames 1", "click Canvas/SelectionManager/selectionPanel/DuplicateButton", "frames 2");
        Assert.Equal(4, scene.Hub.roadTool.RoadParent.GetComponentsInChildren<RoadScript>().Length);
        // This counts every Road Create record in the whole list, including those from the two
        // placements, not only the records written by the duplicate.
        Assert.Equal(4, ActionManager.Instance.undoList.FindAll(r => r.objectTag == "Road" && r.actionType == ActionManager.ActionType.Create).Count);
    }

    [Fact]
    public void DuplicateButton_AfterAClickOnTheEmptyCanvas_CopiesNothing()
    {
        var (scene, c) = Start();
        PlaceRoad(c, 1300);
        // The road is selected first, then a click on the empty canvas at (600,800) must clear
        // that selection before the Duplicate button is pressed.
        RunSilent(c, "mouse 1320 315", "frames 1", "down", "up", "frames 2", "mouse 600 800", "frames 1", "down", "up",
            "frames 2", "click Canvas/SelectionManager/selectionPanel/DuplicateButton", "frames 2");
        Assert.Single(scene.Hub.roadTool.RoadParent.GetComponentsInChildren<RoadScript>());
    }

    [Fact]
    public void OverlayDrawing_OpensAtTheDrawingsZoom()
    {
        var (_, c) = Start();
        RunSilent(c, "click Canvas/MenuManager/NewDrawingButton", "click Canvas/MenuManager/NewDrawingUI/overlaySelectButton",
            "file", "click Canvas/MenuManager/NewDrawingUI/CreateButton", "mouse 960 540", "frames 2");
        // A drawing created with the overlay option is expected to open at orthographic size 300.
        Assert.Equal(300f, Camera.main.orthographicSize);
    }

    [Fact]
    public void DragChamber_MovesItWithItsRun_UndoPutsItBack_RedoMovesItAgain()
    {
        var (scene, c) = Start();
        // Draws a Foul run between the world points (-150,-25) and (25,-25). The chamber named
        // MH02 is at the run's end, (25,-25).
        DrawRun(c, "Foul", (-150, -25), (25, -25));
        Run(c, "down 1", "up 1", "down 1", "up 1");           // the run ends, then placing ends
        var chamber = Chambers(scene).Single(cp => cp.name == "MH02");
        var run = Runs(scene).Single();
        Vector3 before = chamber.transform.localPosition;

        // The drag starts on the chamber at (25,-25) and passes through (75,0) to end at (100,50).
        MouseAt(c, 25, -25);
        Run(c, "down");
        MouseAt(c, 75, 0);
        MouseAt(c, 100, 50);
        Run(c, "up", "frames 1");

        Vector3 after = chamber.transform.localPosition;
        // The chamber must end within one unit of the drop point. Its position is included in the
        // failure message.
        Assert.True(Vector3.Distance(chamber.transform.position, new Vector3(100, 50, 0)) < 1f, chamber.transform.position.ToString());
        // The run's second line-renderer point must follow the chamber, so the pipe stays attached
        // to it.
        Assert.Equal(chamber.transform.position, run.lineRenderer.GetPosition(1));
        var last = ActionManager.Instance.undoList[^1];
        Assert.Equal(("Chamber", ActionManager.ActionType.Move), (last.objectTag, last.actionType));
        // A chamber move also marks the drawing as having unsaved changes.
        Assert.True(scene.Hub.saveManager.hasUnsavedChanges);

        Run(c, "key LeftControl Z", "frames 1");
        Assert.Equal(before, chamber.transform.localPosition);
        // Undo returns the chamber to its old local position, and the run's endpoint follows it
        // there.
        Assert.Equal(chamber.transform.position, run.lineRenderer.GetPosition(1));

        Run(c, "key LeftControl Y", "frames 1");
        // Redo puts the chamber back at the moved position, and the endpoint follows it again.
        Assert.Equal(after, chamber.transform.localPosition);
        Assert.Equal(chamber.transform.position, run.lineRenderer.GetPosition(1));
    }

    [Fact]
    public void UndoRedoButtons_RebindToTheNewDrawingsHistory()
    {
        var (scene, c) = Start();
        var buttons = scene.Find<UndoRedoButtonScript>();
        var old = ActionManager.Instance;
        old.AddAction("test", ActionManager.ActionType.Edit);
        Assert.True(buttons.undoButton.interactable);

        // Creating a new drawing replaces ActionManager.Instance with a new instance.
        RunSilent(c, "click Canvas/MenuManager/NewDrawingButton", "click Canvas/MenuManager/NewDrawingUI/CreateButton");
        // A save prompt may open first; when it does, it is discarded so that the new drawing is
        // created either way.
        if (scene.Find<SaveCheckScript>().SaveCheckUI.activeSelf) RunSilent(c, "click Canvas/SaveCheckScript/SaveCheckUI/DiscardButton");
        RunSilent(c, "frames 2");
        Assert.NotSame(old, ActionManager.Instance);
        // The old instance still holds its record, so a disabled undo button shows the buttons now
        // read the new instance's history.
        Assert.False(buttons.undoButton.interactable);

        ActionManager.Instance.AddAction("test", ActionManager.ActionType.Edit);
        Assert.True(buttons.undoButton.interactable);
        // The click must act on the new instance: its only record moves to the redo list.
        RunSilent(c, "click Canvas/UndoRedoButtonScript/UndoButton");
        Assert.Single(ActionManager.Instance.redoList);
    }
}
