/*
 * Plays the player's actions as text commands against a freshly built scene and checks the result
 * in the objects it finds under the SaveManager's parents. Each scene test calls Start, then Run
 * with command strings made from the path constants below, and reads the ActionManager's undo list
 * to see which actions were recorded. Screen pixels map to world units at 1.8 pixels a unit around
 * (960,540), so a 90-pixel drag is 50 units. The rule tests after the divider skip Start: they
 * reset the engine loop and call LineCurveManager and SortingManager on objects they build by
 * hand.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// Shapes, line shapes, text boxes, the text editor and dimensions: the scene as the player builds it,
// driven by the player's commands; then the rules they rest on (curves, preview, arrange).
public class ShapesTests : SceneTest
{
    /// <summary>
    /// Opens with a double quote because the path holds a space; Tools and the type commands close
    /// the quote after the button or field name, as in Tools + "Square\"".
    /// </summary>
    const string Drawing = "\"Main Camera/Untitled";
    const string Tools = "click " + Drawing + "/ToolButtons/";
    const string Editor = "click Canvas/ShapeEditorScript/PropertiesEditor/";

    /// <summary>
    /// Looked up again on each call rather than cached, so it always reads the SaveManager of the
    /// scene Start built for the current test.
    /// </summary>
    static SaveManager Save() => Object.FindFirstObjectByType<SaveManager>();

    /// <summary>
    /// Lists the recorded action names in undo order; the tests only check that a name is present,
    /// not where it sits.
    /// </summary>
    static List<string> Actions() =>
        Object.FindFirstObjectByType<ActionManager>().undoList.Select(a => a.actionName).ToList();

    /// <summary>Places a text box with the shape tool at screen (960,360), world (0,-100).</summary>
    static TextBoxScript PlaceTextBox(Commands c)
    {
        // The shape tool is used here with a single click and no drag; at screen y 360 the world y
        // is (360 - 540) / 1.8 = -100.
        Run(c, Tools + "Text\"", "mouse 960 360", "down", "up", "frames 2");
        return Save().TextBoxParent.GetChild(0).GetComponent<TextBoxScript>();
    }

    [Fact]
    public void SquareIsDrawnSnappedSelectedMovedAndDeleted()
    {
        var (_, c) = Start();
        // The drag runs from world (-33.3, -22.2) to (22.2, 33.3); snapped to the 25-unit grid
        // that becomes -25..25 each way, which is the 50 by 50 square centred on zero checked
        // below.
        Run(c, Tools + "Square\"",
            "mouse 900 500", "down", "mouse 950 550", "mouse 1000 600", "up", "frames 2");

        var square = Save().SquareParent.GetChild(0);
        Assert.Equal(new Vector2(50f, 50f), ((RectTransform)square).sizeDelta);
        Assert.Equal(Vector3.zero, square.localPosition);
        Assert.Contains("[Shape] Create", Actions());
        // Drawing one shape turns the tool off, so the next click selects instead of drawing
        // again.
        Assert.False(Object.FindFirstObjectByType<ShapeTool>().AllowDraw);

        Run(c, "mouse 960 540", "down", "up");
        var shape = square.GetComponent<ShapeScript>();
        Assert.True(shape.selected);
        Assert.True(shape.TransformBox.gameObject.activeSelf);

        // The press starts at the cursor left at (960,540) from the select click; the drag ends 90
        // pixels to the right, which is 50 world units.
        Run(c, "down", "mouse 1010 540", "mouse 1050 540", "up");
        Assert.Equal(new Vector3(50f, 0f, 0f), square.localPosition);
        Assert.Contains("[Shape] Move", Actions());

        Run(c, "key Delete", "frames 1");
        Assert.Equal(0, Save().SquareParent.childCount);
        Assert.Contains("[Shape] Delete Shape", Actions());
    }

    [Fact]
    public void HandlesResizeAndTheRotateHandleTurnsIn15DegreeSteps()
    {
        var (_, c) = Start();
        Run(c, Tools + "Square\"",
            "mouse 900 500", "down", "mouse 1000 600", "up", "frames 2", "mouse 960 540", "down", "up", "frames 2");
        var square = (RectTransform)Save().SquareParent.GetChild(0);

        // The bottom-right handle, dragged out by 25 units each way: the top-left corner stays.
        Run(c, "mouse 1005 495", "down", "mouse 1030 470", "mouse 1050 450", "up", "frames 2");
        Assert.Equal(new Vector2(75f, 75f), square.sizeDelta);
        Assert.Equal(new Vector3(12.5f, -12.5f, 0f), square.localPosition);
        Assert.Contains("[Shape] Resize", Actions());

        // Selected again (a resize hides the rotate handle); the handle sits on the top of the shell around the shape.
        Run(c, "mouse 982 518", "down", "up", "frames 1");
        var button = square.GetComponent<RotationScript>().rotateButton.transform.position;
        // The handle is found in world space and turned back into screen pixels, because its place
        // depends on the shell drawn around the rotated and resized shape.
        var screen = Camera.main.WorldToScreenPoint(button);
        Run(c, "mouse " + screen.x + " " + screen.y, "down", "mouse 1100 560", "frames 1");
        // DeltaAngle brings the Euler angle into -180..180, so a turn past zero reads as a small
        // negative angle rather than one near 360.
        float z = Mathf.DeltaAngle(0f, square.eulerAngles.z);
        Assert.Equal(0f, z % 15f, 3);
        Assert.NotEqual(0f, z);
        Run(c, "up", "frames 1");
        Assert.Contains("[Shape] Rotate", Actions());
    }

    [Fact]
    public void StylePanelSetsWeightTypeColourLockDuplicateAndArrange()
    {
        var (_, c) = Start();
        Run(c, Tools + "Circle\"",
            "mouse 900 500", "down", "mouse 1000 600", "up", "frames 2", "mouse 960 540", "down", "up", "frames 1");
        var shape = Save().CircleParent.GetChild(0).GetComponent<ShapeScript>();
        Assert.Same(shape.gameObject, Object.FindFirstObjectByType<ShapeEditorScript>().CurrentShape);

        // Two clicks: the first opens the line weight list, the second picks its option named 2.
        Run(c, Editor + "ShapeStyles/ShapeStylesTab/LineWeightField", Editor + "ShapeStyles/ShapeStylesTab/LineWeightField/LineWeightOptions/2");
        Assert.Equal(2f, shape.GetOutlineThickness());
        Assert.Contains("[Shape] Style Change", Actions());

        // The colour picker needs Done before the colour reaches the shape's fill.
        Run(c, Editor + "ShapeStyles/ShapeStylesTab/InfilColourField/InfilColour", "click Canvas/ColorSelector/Swatches/Red",
            "click Canvas/ColorSelector/Done");
        Assert.Equal(new Color(0.9f, 0.1f, 0.1f, 1f), shape.Infil.color);

        Run(c, Editor + "TransformTab/LockPosition");
        Assert.True(shape.isLocked);
        Run(c, Editor + "TransformTab/Duplicate", "frames 2");
        Assert.Equal(2, Save().CircleParent.childCount);
        var copy = Save().CircleParent.GetChild(1).GetComponent<ShapeScript>();
        Assert.True(copy.sortingOrder > shape.sortingOrder);

        Run(c, Editor + "TransformTab/BringToFront");
        Assert.True(shape.sortingOrder > copy.sortingOrder);
    }

    [Fact]
    public void LineShapeGetsAPointPerClickAndReturnFinishesIt()
    {
        var (_, c) = Start();
        // The three clicks land at world (-50,0), (0,50) and (50,0); no Return yet, so the line
        // stays under construction.
        Run(c, Tools + "Line\"",
            "mouse 870 540", "down", "up", "mouse 960 630", "down", "up", "mouse 1050 540", "down", "up");

        var line = Save().LineShapeParent.GetComponentInChildren<LineDrawController>();
        Assert.True(line.active);
        // The preview runs from the last point to the cursor.
        var preview = Save().LineShapeParent.GetComponent<LineRenderer>();
        Assert.Equal(2, preview.positionCount);
        Assert.Equal(new Vector3(50f, 0f, 0f), preview.GetPosition(0));

        // The cursor moves before Return, but finishing takes no point from it: the line keeps its
        // three clicked points.
        Run(c, "mouse 1050 450", "key Return", "frames 2");
        Assert.False(line.active);
        Assert.False(line.islooped);
        Assert.Equal(3, line.Points.Count);
        Assert.Equal(new[] { new Vector3(-50f, 0f, 0f), new Vector3(0f, 50f, 0f), new Vector3(50f, 0f, 0f) },
            Enumerable.Range(0, line.lr.positionCount).Select(i => line.lr.GetPosition(i)).ToArray());
        Assert.Contains("[Line Shape] LineShape Created", Actions());
        Assert.Equal(0, preview.positionCount);
    }

    [Fact]
    public void SelectedLineTakesACurveAPointAndDelete()
    {
        var (_, c) = Start();
        Run(c, Tools + "Line\"",
            "mouse 870 540", "down", "up", "mouse 960 630", "down", "up", "mouse 1050 540", "down", "up",
            "mouse 1050 450", "key Return", "frames 2");
        var line = Save().LineShapeParent.GetComponentInChildren<LineDrawController>();

        // Click on the line half way along the first segment: it is selected and shows its points.
        Run(c, "mouse 915 585", "down", "up", "frames 1");
        Assert.True(line.isSelected);
        Assert.True(line.Points[1].GetComponent<UnityEngine.UI.Image>().enabled);

        // Right click on the middle point makes it a curve: the line bends through (0,25).
        Run(c, "mouse 960 630", "down 1", "up 1", "frames 1");
        Assert.True(line.Points[1].GetComponent<LinePointScript>().IsCurvePoint);
        Assert.Contains(new Vector3(0f, 25f, 0f), Enumerable.Range(0, line.lr.positionCount).Select(i => line.lr.GetPosition(i)));

        // P (the line is still selected), then a click near the line inserts a point.
        Assert.True(line.isSelected);
        // The cursor is moved and a frame run before P, so the key is handled with the cursor
        // already in place.
        Run(c, "mouse 1005 450", "frames 1", "key P");
        Assert.True(line.addMode, "add");
        Run(c, "mouse 1005 495", "frames 1", "down", "up", "frames 1");
        Assert.Equal(4, line.Points.Count);

        // The click that placed the point also deselected the line (pen canvas); select it again on its curve.
        Run(c, "mouse 960 585", "down", "up", "frames 1");
        Assert.True(line.isSelected);
        Run(c, "key Delete", "frames 1");
        Assert.Empty(Save().LineShapeParent.GetComponentsInChildren<LineDrawController>());
        Assert.Contains("[LineShape] Delete Shape", Actions());
    }

    [Fact]
    public void TextBoxIsPlacedWithTheGlobalDefaultsAndTypedTextResizesIt()
    {
        var (_, c) = Start();
        var box = PlaceTextBox(c);
        Assert.Equal(10f, box.TextBoxField.textComponent.fontSize);
        Assert.False(box.transfromScript.gameObject.activeSelf);
        Assert.Contains("[TextBox] Create", Actions());
        float emptyWidth = ((RectTransform)box.transform).sizeDelta.x;

        // The type command addresses the box's InputField by full path; the quote again covers the
        // spaces in Main Camera and Text Box 1.
        Run(c, "type " + Drawing + "/Drawing/TextBoxParent/Text Box 1/InputField\" Hello wide world");
        Assert.Equal("Hello wide world", box.TextBoxField.text);
        Assert.True(((RectTransform)box.transform).sizeDelta.x > emptyWidth);
        Assert.Contains("[TextBox] Text Change", Actions());
    }

    [Fact]
    public void TextBoxIsDraggedAndDeleteRemovesTheSelectedBox()
    {
        var (_, c) = Start();
        var box = PlaceTextBox(c);
        Assert.Equal(new Vector3(0f, -100f, 0f), box.transform.localPosition);

        // The press is at the cursor left by PlaceTextBox, (960,360); the drag of 90 pixels moves
        // the box 50 units along x and leaves y at -100.
        Run(c, "down", "mouse 1000 360", "mouse 1050 360", "up", "frames 1");
        Assert.Equal(new Vector3(50f, -100f, 0f), box.transform.localPosition);
        Assert.Contains("[TextBox] Move", Actions());

        Run(c, "mouse 1050 360", "down", "up", "frames 1");
        Assert.True(box.Selected);
        Run(c, "key Delete", "frames 1");
        Assert.Equal(0, Save().TextBoxParent.childCount);
        Assert.Contains("[TextBox] TextBox Deleted", Actions());
    }

    [Fact]
    public void FreeDimensionMeasuresBetweenTwoClicks_TwoBackspacesOnAnEmptyLabelRemoveIt()
    {
        var (_, c) = Start();
        // Screen 870 and 1050 are world -50 and 50; the second click comes a frame after the move
        // so the tool has followed the cursor.
        Run(c, "click Canvas/MenuManager/ToolSelection/DimensionButton",
            "mouse 870 540", "down", "up", "mouse 1050 540", "frames 1", "down", "up", "frames 2");

        var d = Save().DimensionParent.GetComponentsInChildren<DimensionScript>().Single();
        Assert.Equal("Dimension", d.name);
        // 100 units at 14.4 units a metre.
        Assert.Equal("6.94 m", d.Text.GetComponent<TMP_InputField>().text);
        Assert.False(Object.FindFirstObjectByType<DimensionTool>().isDimensionTool);
        Assert.Contains("[Dimension] Create", Actions());

        var field = d.Text.GetComponent<TMP_InputField>();
        // The field is focused and emptied directly rather than through commands, so the two
        // Backspaces below act on an empty label.
        UnityEngine.EventSystems.EventSystem.current.Focus(d.Text);
        field.text = "";
        // One Backspace on an empty label is not enough: the dimension keeps its parent, and only
        // the second removes it.
        Run(c, "frames 1", "key Backspace");
        Assert.NotNull(d.transform.parent);
        Run(c, "key Backspace", "frames 1");
        Assert.Empty(Save().DimensionParent.GetComponentsInChildren<DimensionScript>());
    }

    [Fact]
    public void ClickingTheFirstPointClosesTheLoop_TheToolEndsAndTheLineCanBeSelected()
    {
        var (scene, c) = Start();
        Run(c, Tools + "Line\"",
            "mouse 870 540", "down", "up", "mouse 960 630", "down", "up", "mouse 1050 540", "down", "up",
            "mouse 900 500", "mouse 870 540", "down", "up", "frames 2");

        var line = Save().LineShapeParent.GetComponentInChildren<LineDrawController>();
        Assert.True(line.islooped);
        Assert.False(line.active);
        Assert.Equal(3, line.Points.Count);
        Assert.True(line.GetComponent<SmartLineRenderer>().IsLooped);
        Assert.Contains("[Line Shape] LineShape Created", Actions());
        Assert.False(Object.FindFirstObjectByType<ShapeTool>().LineTool);
        Assert.False(scene.Find<InterfaceManager>().editModeUI.activeSelf);
        Run(c, "mouse 915 585", "down", "up", "frames 1");
        Assert.True(line.isSelected);
    }

    [Fact]
    public void TextEditorBoldIsRecordedAndTheGlobalPresetReachesNewBoxes()
    {
        var (_, c) = Start();
        // The italic preset is set before the box exists, so the check below shows that new boxes
        // take the global setting.
        Run(c, "click Canvas/GlobalTextSettings/SettingsPanel/ToggleButton", "click Canvas/GlobalTextSettings/SettingsPanel/ContentPanel/Italic");
        var box = PlaceTextBox(c);
        Assert.True(box.HasItalic());
        Assert.False(box.HasBold());

        Run(c, "type " + Drawing + "/Drawing/TextBoxParent/Text Box 1/InputField\" Note");
        // Bold is applied after text is typed, and the change goes on the undo list as a style
        // change.
        Run(c, "click Canvas/TextEditor/EditorPanel/Bold", "frames 1");
        Assert.True(box.HasBold());
        Assert.Contains("[TextBox] Style Change", Actions());
    }

    [Fact]
    public void DimensionOnLinePointsFollowsThemAndDeleteRemovesIt()
    {
        var (_, c) = Start();
        Run(c, Tools + "Line\"",
            "mouse 870 540", "down", "up", "mouse 1050 540", "down", "up", "mouse 1050 450", "key Return", "frames 2");
        var line = Save().LineShapeParent.GetComponentInChildren<LineDrawController>();

        Run(c, "click Canvas/MenuManager/ToolSelection/DimensionButton");
        // Choosing the dimension tool shows the line's point markers, which the clicks below can
        // attach to.
        Assert.True(line.Points[0].GetComponent<UnityEngine.UI.Image>().enabled);
        // Both clicks land on the line's points, so the dimension ends are tied to them; 100 units
        // gives the same 6.94 m as the free dimension.
        Run(c, "mouse 870 540", "down", "up", "mouse 1050 540", "frames 1", "down", "up", "frames 2");

        var d = Save().DimensionParent.GetComponentsInChildren<DimensionScript>().Single();
        Assert.Same(line.Points[1].transform, d.AnchorB);
        Assert.Equal("6.94 m", d.Text.GetComponent<TMP_InputField>().text);
        Assert.Contains("[Dimension] Create", Actions());

        // Moving the point by hand and running frames checks that the dimension end follows its
        // anchor each frame.
        line.Points[1].transform.localPosition = new Vector3(94f, 0f, 0f);
        Run(c, "frames 2");
        Assert.Equal(94f, d.B2.transform.position.x, 2);

        string text = d.Text.GetComponent<TMP_InputField>().text;
        // Selected by a direct call so Delete acts on the dimension; Control Z then restores it
        // from the undo list.
        d.Select();
        Run(c, "key Delete", "frames 1");
        Assert.Empty(Save().DimensionParent.GetComponentsInChildren<DimensionScript>());
        // Undone, it comes back with its label (never edited, so there is no earlier text to put back).
        Run(c, "key LeftControl Z", "frames 2");
        Assert.Equal(text, Save().DimensionParent.GetComponentInChildren<DimensionScript>().Text.GetComponent<TMP_InputField>().text);
    }

    // ------------------------------------------------------------------ rules

    static List<GameObject> Points(params Vector3[] at)
    {
        // The nested initializer sets position on the Transform each new GameObject already has;
        // it does not assign a new Transform.
        return at.Select(p => new GameObject("p") { transform = { position = p } }).ToList();
    }

    [Fact]
    public void CurvePointIsTheControlPointOfABezierBetweenItsNeighbours()
    {
        // No scene is built here; the engine loop is reset so the hand-made objects start from an
        // empty world.
        EngineLoop.Reset();
        var pts = Points(new Vector3(0, 0, 0), new Vector3(10, 10, 0), new Vector3(20, 0, 0));
        // The arguments are open (false), not a spline (false), 4, and a test that makes only the
        // middle point a curve point. The five results are t = 0, 0.25, 0.5, 0.75 and 1 of the
        // quadratic, so its ends are the outer points and the control point itself is not on the
        // curve.
        var result = LineCurveManager.ProcessCurveLogic(pts, false, false, 4, go => go == pts[1]);
        Assert.Equal(new Vector3(0, 0, 0), result.First());
        Assert.Equal(new Vector3(20, 0, 0), result.Last());
        // t = 0.5 of the quadratic: half way up to the control point.
        Assert.Contains(new Vector3(10, 5, 0), result);
        Assert.DoesNotContain(new Vector3(10, 10, 0), result);
        Assert.Equal(5, result.Count);
    }

    [Fact]
    public void StraightLoopDoesNotRepeatItsFirstPointAndEndPointsStayCorners()
    {
        EngineLoop.Reset();
        var pts = Points(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 10, 0));
        // Looped with no curve points: three corners come back, with no closing copy of the first
        // point.
        Assert.Equal(3, LineCurveManager.ProcessCurveLogic(pts, true, false, 8, go => false).Count);
        // An end point of an open line is never curved.
        var open = LineCurveManager.ProcessCurveLogic(pts, false, false, 8, go => true);
        Assert.Equal(new Vector3(0, 0, 0), open.First());
        Assert.Equal(new Vector3(10, 10, 0), open.Last());
    }

    [Fact]
    public void SplinePassesThroughEveryPoint()
    {
        EngineLoop.Reset();
        var pts = Points(new Vector3(0, 0, 0), new Vector3(10, 5, 0), new Vector3(20, 0, 0), new Vector3(30, 5, 0));
        // A spline with 5 steps over three segments between four points gives 3 × 5 points plus
        // the final end point, 16 in all.
        var result = LineCurveManager.ProcessCurveLogic(pts, false, true, 5, go => true);
        foreach (var p in pts) Assert.Contains(p.transform.position, result);
        Assert.Equal(3 * 5 + 1, result.Count);
    }

    [Fact]
    public void PreviewIsHiddenOnlyByTheLineThatDrewIt()
    {
        EngineLoop.Reset();
        // A bare cursor whose world position (5,5) is where the preview ends.
        var cursorGo = new GameObject("cursor", typeof(RectTransform), typeof(CursorManager));
        var cm = cursorGo.GetComponent<CursorManager>();
        cm.worldCursor = (RectTransform)cursorGo.transform;
        cm.worldCursor.position = new Vector3(5, 5, 0);
        var preview = new GameObject("preview", typeof(LineRenderer)).GetComponent<LineRenderer>();
        var mine = Points(new Vector3(1, 1, 0));
        var other = Points(new Vector3(9, 9, 0));

        // Passing true with mine draws the two-point preview; passing false with other leaves it,
        // and only false with mine, the list that drew it, clears it.
        LineCurveManager.GeneratePreviewLine(mine, true, cm, preview, false, 8, false, go => false);
        Assert.Equal(2, preview.positionCount);
        LineCurveManager.GeneratePreviewLine(other, false, cm, preview, false, 8, false, go => false);
        Assert.Equal(2, preview.positionCount);
        LineCurveManager.GeneratePreviewLine(mine, false, cm, preview, false, 8, false, go => false);
        Assert.Equal(0, preview.positionCount);
    }

    [Fact]
    public void ArrangeMovesAShapeToTheFrontBackUpAndDown()
    {
        var (_, c) = Start();
        for (int i = 0; i < 3; i++)
            Run(c, Tools + "Circle\"",
                "mouse " + (700 + 200 * i) + " 500", "down", "mouse " + (790 + 200 * i) + " 590", "up", "frames 1");
        // Cast enumerates CircleParent's children in sibling order, which is the order the circles
        // were drawn.
        var shapes = Save().CircleParent.Cast<Transform>().Select(t => t.GetComponent<ShapeScript>()).ToList();
        Assert.Equal(3, shapes.Count);
        var sm = Object.FindFirstObjectByType<SortingManager>();
        int[] Orders() => shapes.Select(s => s.sortingOrder).ToArray();

        sm.MoveToBack(shapes[2].gameObject);
        // After the move to the back, the circle moved holds order 1 and the other two sit one
        // higher at 2 and 3; MoveUp then swaps it with the one at 2.
        Assert.Equal(new[] { 2, 3, 1 }, Orders());
        sm.MoveUp(shapes[2].gameObject);
        Assert.Equal(new[] { 1, 3, 2 }, Orders());
        sm.MoveToFront(shapes[0].gameObject);
        // Moving the first circle from 1 to the front gives it 3 and drops the two above it by one
        // each; MoveDown then swaps it with the one at 2.
        Assert.Equal(new[] { 3, 2, 1 }, Orders());
        sm.MoveDown(shapes[0].gameObject);
        Assert.Equal(new[] { 2, 3, 1 }, Orders());
        // The Canvas order of a shape is checked too, so it is kept in step with the sortingOrder
        // field.
        Assert.Equal(3, shapes[1].GetComponent<Canvas>().sortingOrder);
        // New objects still go on top.
        Assert.True(sm.GetNextSortingOrder() > 3);
    }
}
