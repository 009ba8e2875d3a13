/*
 * Drives a built scene through typed command lines (mouse moves, button presses, keys, clicks on
 * named objects, queued file-dialog answers, frame steps) and then checks the objects under the
 * save manager's parents and the undo list. Each test first calls Start and stores the scene and
 * its Commands in the fields that Run, Press, DragMouse, Records and the drawing helpers read, so
 * no helper may be used before that. World points become pixels through ScreenAt, and every undo
 * record is flattened to a "name/type/tag" string to compare against. The picture tests answer the
 * file dialog with a small PNG written to the temp folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Plots, bushes and trees, roads and inserted pictures, through the player's scene and commands.
// Screen to plan: the camera shows 600 units over 1080 pixels, so world = (screen - (960, 540)) / 1.8, and the grid
// cursor snaps to 25 units. The work stays in the lower middle of the screen, clear of the panels.
public class PlotsTests : SceneTest
{
    /// <summary>
    /// The string opens a quoted object path whose first segment holds a space. Each use closes the
    /// quote after its last segment: Tools + "Plot\"" gives click "Main
    /// Camera/Untitled/ToolButtons/Plot", read as one argument.
    /// </summary>
    const string Drawing = "\"Main Camera/Untitled";
    const string Tools = "click " + Drawing + "/ToolButtons/";

    /// <summary>
    /// Set by Start in each test. Every helper below reads these two fields, so they are null until
    /// then.
    /// </summary>
    Scene scene;
    Commands c;

    /// <summary>
    /// Forwards to the base Run with this test's Commands, so any line whose output contains
    /// "error:" fails the test.
    /// </summary>
    void Run(params string[] lines) => Run(c, lines);

    /// <summary>
    /// The two frames after the move let the new cursor position be seen before the button goes
    /// down. The two frames after the release let the click be handled before the next assert.
    /// Button 1 is the right button in the tests below.
    /// </summary>
    void Press(float x, float y, int button = 0) => Run("mouse " + x + " " + y, "frames 2", "down " + button, "up " + button, "frames 2");

    /// <summary>
    /// Holds the button for holdFrames frames before moving. The plot drag passes 10 so the hold
    /// outlasts the 0.1 s after which the plot takes over from the pan.
    /// </summary>
    void DragMouse(float x0, float y0, float x1, float y1, int holdFrames = 2)
    {
        Run("mouse " + x0 + " " + y0, "down", "frames " + holdFrames);
        // Moves in four equal steps of two frames each; from (800,300) to (1000,400) it visits
        // (850,325), (900,350), (950,375) and (1000,400). The 4f keeps the fractions, since int
        // division i / 4 would give 0 for the first three steps.
        for (int i = 1; i <= 4; i++) Run("mouse " + (x0 + (x1 - x0) * i / 4f) + " " + (y0 + (y1 - y0) * i / 4f), "frames 2");
        Run("up", "frames 2");
    }

    /// <summary>
    /// The tests treat Last() of this array as the most recent action.
    /// </summary>
    string[] Records() => scene.Hub.actionManager.undoList.Select(r => r.actionName + "/" + r.actionType + "/" + r.objectTag).ToArray();

    /// <summary>Draws a plot through the plot tool: one left press per corner (world units), then Return.</summary>
    LineGenerator DrawPlot(params Vector2[] corners)
    {
        // The closing quote ends the Tools path opened by Drawing.
        Run(Tools + "Plot\"");
        foreach (var p in corners)
        {
            var s = ScreenAt(p.x, p.y);
            Press(s.x, s.y);
        }
        // Return finishes the outline. With fewer than three corners the plot is discarded.
        Run("key Return", "frames 3");
        // LastOrDefault returns the newest plot, or null if there is none. After a discarded
        // outline it returns an earlier plot, not null.
        return scene.Hub.saveManager.PlotParent.GetComponentsInChildren<LineGenerator>().LastOrDefault();
    }

    /// <summary>
    /// Adds each triangle's signed area, half the 2D cross product of its two edges from the first
    /// vertex, ignoring z. For (0,0),(100,0),(0,100) that is (100·100 − 0·0)/2 = 5000.
    /// Counter-clockwise triangles count positive, so a total equal to the outline's area also
    /// shows the winding.
    /// </summary>
    static float MeshArea(Mesh mesh)
    {
        var v = mesh.vertices;
        var t = mesh.triangles;
        float area = 0f;
        // Three indices per triangle.
        for (int i = 0; i < t.Length; i += 3)
            area += ((v[t[i + 1]].x - v[t[i]].x) * (v[t[i + 2]].y - v[t[i]].y) - (v[t[i + 2]].x - v[t[i]].x) * (v[t[i + 1]].y - v[t[i]].y)) / 2f;
        return area;
    }

    // ------------------------------------------------------------------ plots

    [Fact]
    public void PlotTool_AddsCornersRemovesTheLastOnRightClick_ReturnFinishes_ClickSelects_DragMoves()
    {
        (scene, c) = Start();
        Run(Tools + "Plot\"");
        // The fifth corner, (150,50), is the stray one that the right click below removes.
        foreach (var p in new[] { new Vector2(-25, -125), new Vector2(75, -125), new Vector2(75, -25), new Vector2(25, -75), new Vector2(150, 50) })
        {
            var s = ScreenAt(p.x, p.y);
            Press(s.x, s.y);
        }
        Press(900, 500, 1);                      // the right click takes the stray last corner away
        var last = ScreenAt(-25, -25);
        Press(last.x, last.y);
        Run("key Return", "frames 3");

        // Point positions are local to the plot, measured from its first corner (-25,-125), so
        // world (75,-125) becomes (100,0).
        var plot = scene.Hub.saveManager.PlotParent.GetComponentInChildren<LineGenerator>();
        Assert.Equal("Plot 1", plot.name);
        Assert.Equal(new[] { new Vector3(0, 0), new Vector3(100, 0), new Vector3(100, 100), new Vector3(50, 50), new Vector3(0, 100) },
            plot.Points.Select(p => p.transform.localPosition).ToArray());
        Assert.False(scene.Hub.plotTool.PlotCreate);
        Assert.Equal("[Plot] Create Plot/Create/Plot", Records().Last());
        // The outline is not self-crossing, so it gets a fill mesh, the part the click handler
        // selects through.
        Assert.NotNull(plot.meshObject);

        // A click inside selects it (lock prompt, corner handles); a held drag moves it on the grid.
        var inside = ScreenAt(0, -110);
        Press(inside.x, inside.y);
        Assert.True(plot.GetComponent<MeshClickHandler>().IsSelected);
        Assert.True(scene.Find<PlotManager>().LockPlotOption.activeSelf);
        Assert.True(plot.Points.All(p => p.GetComponent<Image>().enabled));
        Run("frames 12");
        Press(300, 300);                                         // the empty canvas deselects it
        Assert.False(plot.GetComponent<MeshClickHandler>().IsSelected);
        // Pressed and held, the plot takes the pan (after 0.1 s) and is moved instead.
        DragMouse(inside.x, inside.y, inside.x + 90, inside.y + 45, 10);
        Assert.Equal(new Vector3(25, -100), plot.transform.localPosition);
        Assert.Equal("[Plot] Move Plot/Edit/Plot", Records().Last());

        // Return after two corners discards that plot and records nothing for it.
        DrawPlot(new Vector2(-25, -175), new Vector2(75, -175));
        Assert.Single(scene.Hub.saveManager.PlotParent.GetComponentsInChildren<LineGenerator>());
        // The last record is still the move, because the discarded outline was never recorded.
        Assert.Equal("[Plot] Move Plot/Edit/Plot", Records().Last());
    }

    [Fact]
    public void Plot_ConcaveOutlineFillsItsOwnArea_SelfCrossingOneIsRefused()
    {
        (scene, c) = Start();
        var concave = DrawPlot(new Vector2(-25, -125), new Vector2(75, -125), new Vector2(75, -25), new Vector2(25, -75), new Vector2(-25, -25));
        var mesh = concave.meshObject.GetComponent<MeshFilter>().mesh;
        Assert.Equal(9, mesh.triangles.Length);                 // 5 corners, 3 triangles, none across the notch
        Assert.Equal(7500f, MeshArea(mesh), 1);                 // 100 x 100 less the 2500 notch; counter-clockwise

        // The edges (-150,-150)→(-50,-50) and (-50,-150)→(-150,-50) cross at (-100,-100).
        var bowTie = DrawPlot(new Vector2(-150, -150), new Vector2(-50, -50), new Vector2(-50, -150), new Vector2(-150, -50));
        // The corners are kept even though no fill is made.
        Assert.Equal(4, bowTie.Points.Count);
        Assert.Null(bowTie.meshObject);                         // PolygonValidation.IsShapeBroken: no fill
    }

    [Fact]
    public void Plot_CornerDragsCurvesAndDeletes()
    {
        (scene, c) = Start();
        var plot = DrawPlot(new Vector2(-25, -125), new Vector2(75, -125), new Vector2(75, -25), new Vector2(-25, -25));
        var inside = ScreenAt(0, -100);
        Press(inside.x, inside.y);
        var corner = ScreenAt(75, -125);
        // Plus 45 and minus 45 pixels is +25 and −25 world units, so the corner goes to world
        // (100,-150). Relative to the origin (-25,-125) that is (125,-25).
        DragMouse(corner.x, corner.y, corner.x + 45, corner.y - 45);
        Assert.Equal(new Vector3(125, -25), plot.Points[1].transform.localPosition);
        Assert.Equal("[Plot] Move Point/Edit/Plot", Records().Last());

        var top = ScreenAt(75, -25);
        Press(top.x, top.y, 1);                                  // a right press makes a curve point
        Assert.True(plot.Points[2].GetComponent<PlotPointScript>().IsCurvePoint);
        Run("frames 12");
        Assert.True(plot.LR.positionCount > 10);                // the curve is drawn in steps

        Press(300, 300);                                         // the empty canvas clears the corner selection
        Press(inside.x, inside.y);
        var left = ScreenAt(-25, -25);
        // World (-25,-25) is the corner stored locally as (0,100), which the Delete below removes.
        Press(left.x, left.y);
        Run("key Delete", "frames 2");
        Assert.Equal(3, plot.Points.Count);
        Assert.DoesNotContain(plot.Points, p => p.transform.localPosition == new Vector3(0, 100));
    }

    [Fact]
    public void Plot_WeightIsUndoneAndRedone_CtrlDCopiesTheClickedPlot()
    {
        (scene, c) = Start();
        DrawPlot(new Vector2(-25, -125), new Vector2(75, -125), new Vector2(75, -25), new Vector2(-25, -25));
        var inside = ScreenAt(0, -100);
        Press(inside.x, inside.y);
        const string weight = "click Canvas/ShapeEditorScript/PropertiesEditor/ShapeStyles/ShapeStylesTab/LineWeightField";
        Run(weight, weight + "/LineWeightOptions/3", "frames 2");
        // Looked up anew at each call, so the asserts read whatever plot sits under PlotParent
        // after the undo and the redo.
        LineGenerator Plot() => scene.Hub.saveManager.PlotParent.GetComponentInChildren<LineGenerator>();
        // Undo takes the thickness back to 1, its value before option 3 was picked.
        Run("key LeftControl Z", "frames 2");
        Assert.Equal(1f, Plot().GetOutlineThickness());
        Run("key LeftControl Y", "frames 2");
        Assert.Equal(3f, Plot().GetOutlineThickness());

        // The click that selects a plot reaches the canvas too; the plot stays the one Ctrl+D copies.
        Press(300, 300);
        Press(inside.x, inside.y);
        Run("key LeftControl D", "frames 2");
        // Ctrl+D copies the plot, and the copy is recorded as a create.
        Assert.Equal(2, scene.Hub.saveManager.PlotParent.GetComponentsInChildren<LineGenerator>().Length);
        Assert.EndsWith("/Create/Plot", Records().Last());
    }

    [Fact]
    public void Plot_RotatesIn15DegreeSteps_AddPointInserts_LockUnlock_DeleteAsksFirst()
    {
        (scene, c) = Start();
        var plot = DrawPlot(new Vector2(-25, -125), new Vector2(75, -125), new Vector2(75, -25), new Vector2(-25, -25));
        var inside = ScreenAt(0, -100);
        Press(inside.x, inside.y);

        Run("frames 2", "click Canvas/ShapeEditorScript/PropertiesEditor/TransformTab/AddPoint");
        Assert.True(plot.addMode);
        // Lies between corners 1 (100,0) and 2 (100,100), so the new point becomes index 2 at
        // local (100,50).
        var edge = ScreenAt(75, -75);                              // the middle of the right edge
        Press(edge.x, edge.y);
        Assert.Equal(5, plot.Points.Count);
        Assert.Equal(new Vector3(100, 50), plot.Points[2].transform.localPosition);
        Assert.Equal("[Plot] Insert Point/Edit/Plot", Records().Last());

        var handler = plot.GetComponent<MeshClickHandler>();
        // The same button locks, then unlocks. While locked, the corner scripts are switched off.
        Run("click Canvas/PlotManager/LockPlotOption");
        Assert.True(handler.islocked);
        Assert.True(plot.Points.All(p => !p.GetComponent<PlotPointScript>().enabled));
        Run("click Canvas/PlotManager/LockPlotOption");
        Assert.False(handler.islocked);
        Assert.True(plot.Points.All(p => p.GetComponent<PlotPointScript>().enabled));

        Press(inside.x, inside.y);
        // The plot's path holds its name, "Plot 1", so the quote opened by Drawing closes after
        // the button name. The two mouse moves afterwards turn the plot while it follows the
        // cursor.
        Run("mouse 1200 300", "click " + Drawing + "/Drawing/PlotParent/Plot 1/RotationButton\"", "mouse 1300 450", "frames 2", "mouse 1310 470", "frames 2");
        Assert.True(plot.isRotating);
        Run("down", "up", "frames 2");
        Assert.False(plot.isRotating);
        float z = plot.transform.eulerAngles.z;
        Assert.NotEqual(0f, z);
        // eulerAngles is a float, so it is rounded before the test for a multiple of 15.
        Assert.Equal(0f, Mathf.Round(z) % 15f);

        Press(inside.x, inside.y);
        Run("key Delete", "frames 1");
        // Delete only opens the prompt. The plot goes once Confirm is clicked.
        Assert.True(scene.Find<PlotManager>().PlotDeleteCheck.activeSelf);
        Assert.True(plot != null);                                // asked, not yet deleted
        Run("click Canvas/PlotManager/PlotDeleteCheck/Confirm", "frames 2");
        Assert.True(plot == null);
        Assert.Equal("[Plot] Delete Plot/Delete/Plot", Records().Last());
    }

    // ------------------------------------------------------------------ bushes and trees

    [Fact]
    public void BushesAndTrees_PreviewFollows_EachClickPlaces_ReturnEnds_SelectMoveDelete()
    {
        (scene, c) = Start();
        var foliage = scene.Hub.saveManager.FoliageParent;
        // Pixel (800,300) is world (-88.9,-133.3). The nearest 25-unit grid point is (-100,-125),
        // where the preview sits.
        Run(Tools + "Bush\"", "mouse 800 300", "frames 2");
        var preview = foliage.GetChild(0);
        Assert.Equal(new Vector3(-100, -125), preview.localPosition);
        // The preview catches no raycasts, so presses pass through it to the canvas.
        Assert.False(preview.GetComponent<Image>().raycastTarget);
        // Two bushes are placed, at pixels 800 and 900, then Return ends the tool. The tree at
        // pixel 1100 is world (77.8,-133.3), snapped to (75,-125).
        Run("down", "up", "mouse 900 300", "frames 2", "down", "up", "key Return", "frames 2");
        Run(Tools + "Tree\"", "mouse 1100 300", "frames 2", "down", "up", "key Return", "frames 2");

        Assert.Equal(new[] { "Bush", "Bush", "Tree" }, foliage.Cast<Transform>().Select(t => t.name).ToArray());
        Assert.Equal(new Vector3(75, -125), foliage.GetChild(2).localPosition);
        Assert.Equal(new Vector2(75, 75), ((RectTransform)foliage.GetChild(2)).sizeDelta);
        Assert.Equal(3, Records().Count(r => r == "[Asset] Create Asset/Create/Asset"));
        Assert.False(scene.Hub.assetTool.isInCreateMode);

        // Starts on the tree and moves 45 pixels each way, which is 25 world units, so the tree
        // goes to (100,-100) and is selected.
        DragMouse(1100, 300, 1145, 345);
        Assert.Equal(new Vector3(100, -100), foliage.GetChild(2).localPosition);
        Assert.True(foliage.GetChild(2).GetComponent<ShapeScript>().selected);
        Assert.Equal("[Shape] Move/Edit/Asset", Records().Last());

        // Pixel (800,300) is the first bush. Pressing it selects that bush for the Delete.
        Press(800, 300);
        Run("key Delete", "frames 2");
        Assert.Equal(2, foliage.childCount);
        Assert.Equal("[Asset] Delete Shape/Delete/Asset", Records().Last());
    }

    // ------------------------------------------------------------------ roads

    [Fact]
    public void Roads_PickPlaceSnapMoveUnsnapRotateRestyleEncloseDelete()
    {
        (scene, c) = Start();
        var roads = scene.Hub.saveManager.RoadParent;
        Press(340, 720);                                          // the picker's toggle opens its list: Straight
        Press(340, 685);
        Assert.True(scene.Hub.roadTool.isPlacingRoad);
        // Pixel (780,315) is world (-100,-125), where the first straight piece is placed.
        Press(780, 315);
        Run("mouse 780 450", "frames 3");                        // 25 off the first piece's end: snaps onto it
        // Cursor at world (-100,-50); the snap pulls the piece to (-100,-25), onto the first
        // piece's end.
        Assert.Equal(new Vector3(-100, -25), scene.Hub.roadTool.RoadObj.transform.localPosition);
        Run("down", "up", "key Return", "frames 2");
        Assert.False(scene.Hub.roadTool.isPlacingRoad);
        Assert.Equal(new[] { "Road_Straight_D", "Road_Straight_D" }, roads.Cast<Transform>().Select(t => t.name).ToArray());
        Assert.Equal(2, Records().Count(r => r == "[Road] Create Road/Create/Road"));
        var second = roads.GetChild(1).GetComponent<RoadScript>();

        // Dragging holds it on the snap point until the cursor is 40 away, then it follows.
        Run("mouse 780 495", "frames 2", "down", "frames 2", "mouse 800 495", "frames 2", "mouse 820 495", "frames 2");
        Assert.Equal(new Vector3(-100, -25), second.transform.localPosition);
        // At pixel 900 (world -33.3) the cursor is 67 units from the snap point, so the piece
        // follows. It is released at pixel 1050, world x 50.
        Run("mouse 900 495", "frames 2", "mouse 1050 495", "frames 2", "up", "frames 2");
        Assert.Equal(new Vector3(50, -25), second.transform.localPosition);
        Assert.False(second.isSnapped);
        Assert.Equal("[Road] Move/Edit/Road", Records().Last());

        Press(1050, 495);                                         // select: the rotate handle sits above it
        // Pixel (1050,630) is world (50,25), 50 above the road's centre at (50,-25). The drag ends
        // at world (150,-25), straight to its right, so the piece turns to 270°.
        DragMouse(1050, 630, 1230, 495);
        Assert.Equal(270f, second.transform.eulerAngles.z, 1);
        Assert.Equal("[Road] Rotate/Edit/Road", Records().Last());

        Press(1050, 495);
        Run("click Canvas/ShapeEditorScript/StyleEditorUI/RoadPreset/BrickButton", "frames 2");
        // The restyle gives a new object at the same place in the list, so child 1 is read again.
        // Code and rotation carry over from the old one.
        var brick = roads.GetChild(1).GetComponent<RoadScript>();
        Assert.Equal("Road_Straight_B", brick.name);
        Assert.Equal(RoadScript.RoadStyle.Brick, brick.style);
        Assert.Equal(second.code, brick.code);
        Assert.Equal(270f, brick.transform.eulerAngles.z, 1);
        Assert.Equal("[Road] Style Change/Edit/Road", Records().Last());
        Run("click Canvas/ShapeEditorScript/StyleEditorUI/RoadPreset/EncloseToggle", "frames 2");
        Assert.True(brick.isEnclosed && brick.enclosureParent.gameObject.activeSelf);

        // The brick piece is still selected, so Delete removes it and leaves the first piece.
        Run("key Delete", "frames 2");
        Assert.Equal(1, roads.childCount);
        Assert.Equal("[Road] Delete/Delete/Road", Records().Last());
    }

    [Fact]
    public void Roads_PickerStylesAndPieces_RestyleKeepsTheCodeAndRecordsBothPieces()
    {
        (scene, c) = Start();
        var roads = scene.Hub.saveManager.RoadParent;
        // NextButton moves the picker's style and the dropdown picks the piece. The names asserted
        // below carry the style letter at their ends.
        Run("click Canvas/RoadToolSelector/NextButton", "click Canvas/RoadToolSelector/DropdownToggle", "click Canvas/RoadToolSelector/DropdownContent/T_Junction");
        Press(780, 315);
        Run("click Canvas/RoadToolSelector/NextButton", "click Canvas/RoadToolSelector/DropdownToggle", "click Canvas/RoadToolSelector/DropdownContent/Bend_90");
        Press(1140, 315);
        Run("key Return", "frames 2");
        Assert.Equal(new[] { "Road_T_Junction_B", "Road_bend_90_T" }, roads.Cast<Transform>().Select(t => t.name).ToArray());
        Assert.Equal(3, roads.GetChild(0).GetComponent<RoadScript>().GetComponentsInChildren<SnapPointScript>().Length);

        var tool = scene.Hub.roadTool;
        var road = roads.GetChild(1).gameObject;
        string code = road.GetComponent<RoadScript>().code;
        // Called directly. It returns the object that now stands for the road.
        var restyled = tool.ChangeRoadStyle(road, RoadToolSelector.RoadStyle.Default);
        Run("frames 2");
        Assert.Equal("Road_bend_90_D", restyled.name);
        // Asking for the style the road already has returns the same object.
        Assert.Same(restyled, tool.ChangeRoadStyle(restyled, RoadToolSelector.RoadStyle.Default));   // same style: kept

        // The restyle's record is an edit whose old and new data are AssetInfo JSON, both with the
        // same code.
        var edit = JsonUtility.FromJson<ActionManager.EditPayload>(scene.Hub.actionManager.undoList.Last().jsonData);
        Assert.Equal("Road_bend_90_T", JsonUtility.FromJson<DataModels.AssetInfo>(edit.oldData).name);
        Assert.Equal("Road_bend_90_D", JsonUtility.FromJson<DataModels.AssetInfo>(edit.newData).name);
        Assert.Equal(code, JsonUtility.FromJson<DataModels.AssetInfo>(edit.newData).code);
    }

    // ------------------------------------------------------------------ pictures

    static string Png()
    {
        // An 8-by-6 texture with one known red pixel at (3,2), checked after the round trip
        // through the delete record.
        var tex = new Texture2D(8, 6);
        tex.SetPixel(3, 2, Color.red);
        // A fixed name, so each call overwrites the same file.
        string path = Path.Combine(Path.GetTempPath(), "plots-test-picture.png");
        File.WriteAllBytes(path, tex.EncodeToPNG());
        return path;
    }

    /// <summary>A drag from (x0,y0) to (x1,y1) with the Picture tool, the dialog answering with Png(); the picture.</summary>
    InsertedImageScript DragPicture(float x0, float y0, float x1, float y1)
    {
        // The file line queues the answer the next dialog gets.
        Run(Tools + "Picture\"", "file " + Png());
        // The drag passes its midpoint before the end, and one frame runs before the release.
        Run("mouse " + x0 + " " + y0, "down", "mouse " + (x0 + x1) / 2 + " " + (y0 + y1) / 2, "mouse " + x1 + " " + y1,
            "frames 1", "up", "frames 2");
        return scene.Hub.insertImageTool.insertedImageParent.GetComponentInChildren<InsertedImageScript>();
    }

    [Fact]
    public void Picture_DragSetsTheFrame_FileDialogGivesThePicture_SelectMoveOpacityDelete()
    {
        (scene, c) = Start();
        // 180 by 90 pixels is 100 by 50 world units, the frame size asserted below.
        var picture = DragPicture(800, 300, 980, 390);
        Assert.Equal(8, picture.rawImage.texture.width);
        Assert.Equal("plots-test-picture.png", picture.imageName);
        Assert.Equal(100f, ((RectTransform)picture.transform).sizeDelta.x, 2);
        Assert.Equal(50f, ((RectTransform)picture.transform).sizeDelta.y, 2);
        Assert.False(scene.Hub.insertImageTool.imageToolActive);

        Vector3 before = picture.transform.localPosition;
        // Starts at the frame's centre and moves 45 pixels each way, so the picture moves 25 world
        // units each way.
        DragMouse(890, 345, 935, 390);
        Assert.True(picture.selected);
        Assert.Equal(before + new Vector3(25, 25), picture.transform.localPosition);
        Assert.Equal("[Image] Move/Edit/InsertedImage", Records().Last());

        Run("call " + Drawing + "/Drawing/InsertedImageParent/Inserted Image\" InsertedImageScript.SetOpacity 0.5");
        Assert.Equal(0.5f, picture.rawImage.color.a, 3);
        Run("key Delete", "frames 2");
        Assert.True(picture == null);
        Assert.Equal("[Image] Delete/Delete/InsertedImage", Records().Last());
        var back = new Texture2D(2, 2);                             // the delete's record holds the picture's pixels
        back.LoadImage(System.Convert.FromBase64String(JsonUtility.FromJson<DataModels.InsertedImageInfo>(scene.Hub.actionManager.undoList.Last().jsonData).imageBase64));
        // GetPixels32 is row by row from the bottom left, so pixel (3,2) of an 8-wide image is at
        // 2·8+3 = 19. LoadImage resizes the 2×2 texture to the decoded size.
        Assert.Equal(new Color32(255, 0, 0, 255), back.GetPixels32()[2 * 8 + 3]);
    }

    [Fact]
    public void Picture_DragEndingOverItsOwnFrame_OpensTheDialogAndTakesTheDraggedSize()
    {
        (scene, c) = Start();
        // Dragged up-left, 100 pixels each way. The frame still takes the dragged extent, 100/1.8
        // ≈ 55.6 units a side.
        var picture = DragPicture(1200, 400, 1100, 300);
        Assert.Equal(8, picture.rawImage.texture.width);
        Assert.Equal(100 / 1.8f, ((RectTransform)picture.transform).sizeDelta.x, 2);
        Assert.Equal(100 / 1.8f, ((RectTransform)picture.transform).sizeDelta.y, 2);
        Assert.False(scene.Hub.insertImageTool.imageToolActive);
    }

    [Fact]
    public void Picture_SelectedShowsItsTransformBox_CornerResizes_RotateHandleTurns()
    {
        (scene, c) = Start();
        var picture = DragPicture(800, 300, 980, 390);
        Press(890, 345);
        Assert.True(picture.TransformBox.gameObject.activeInHierarchy);
        // 90 by 45 pixels is 50 by 25 world units, so 100×50 grows to 150×75.
        DragMouse(980, 390, 1070, 435);                           // the top right corner: 50 and 25 further
        Assert.Equal(150f, ((RectTransform)picture.transform).sizeDelta.x, 2);
        Assert.Equal(75f, ((RectTransform)picture.transform).sizeDelta.y, 2);

        Press(935, 368);
        var handle = picture.GetComponent<RotationScript>().rotateButton.transform.position;
        // The handle's world position is turned into the pixel to press.
        var from = ScreenAt(handle.x, handle.y);
        DragMouse(from.x, from.y, 1200, 368);                     // to the right of the middle: top points right
        Assert.Equal(270f, picture.transform.eulerAngles.z, 1);
    }

    [Fact]
    public void Picture_ShortDragTakesTheDefaultSize_CancelledDialogLeavesNothing_EscapeEndsTheTool()
    {
        (scene, c) = Start();
        var parent = scene.Hub.insertImageTool.insertedImageParent;
        Run(Tools + "Picture\"", "file " + Png());
        // A press without a drag gives the 240×160 default frame.
        Press(800, 300);
        Assert.Equal(new Vector2(240, 160), ((RectTransform)parent.GetChild(0)).sizeDelta);

        // A bare file line queues an empty answer, a cancelled dialog, so nothing is added. The
        // next assert checks that the answer was used up.
        Run(Tools + "Picture\"", "file");
        Press(1300, 250);
        Run("frames 2");
        Assert.Equal(1, parent.childCount);
        Assert.Equal(0, SFB.StandaloneFileBrowser.QueuedAnswerCount);

        // With no answer queued the tool stays active until Escape.
        Run(Tools + "Picture\"", "mouse 1300 250", "frames 2");
        Assert.True(scene.Hub.insertImageTool.imageToolActive);
        Run("key Escape", "frames 2");
        Assert.False(scene.Hub.insertImageTool.imageToolActive);
    }

    [Fact]
    public void Picture_DragReleasedOffTheCanvas_StillOpensTheDialogAndLeavesNoPlaceholder()
    {
        (scene, c) = Start();
        var parent = scene.Hub.insertImageTool.insertedImageParent;
        Run(Tools + "Picture\"", "file " + Png());
        // The release is over a toolbar button, off the canvas.
        Run("mouse 800 300", "down", "mouse 1300 550", "mouse 1770 810", "frames 1", "up", "frames 2");   // released over the Square button
        Press(800, 300);
        Assert.Equal(1, parent.childCount);
        Assert.Equal(8, parent.GetComponentInChildren<InsertedImageScript>().rawImage.texture.width);
        Assert.False(scene.Hub.insertImageTool.imageToolActive);
    }
}
