/*
 * Drives the chamber panel, drainage library, run preset editor, run labels and sewer colour
 * options the way a player would. Each case calls Start for a fresh scene and a command runner,
 * then sends text commands (click, type, key, mouse, down/up, frames, call) that act on objects
 * found by hierarchy path. The assertions read the components and the hub's managers afterwards.
 * PlaceFromLibrary and OpenPanel chain those commands into the usual place-then-select path, so
 * most chamber cases begin from a chamber chosen through the UI. The frames commands matter:
 * several panels only open, close or rebuild after frames have run.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The chamber panel, the drainage library, run presets, labels and sewer colours, through the scene as the
// player builds it. Screen (960,540) is world (0,0); a pixel is 0.56 world units; the grid snaps to 25.
public class PanelsTests : SceneTest
{
    /// <summary>
    /// Prefixes for hierarchy paths given to Commands.Find and the click/type commands; they must
    /// match the object names in the built scene exactly, since every lookup is by name.
    /// </summary>
    const string Panel = "Canvas/ChamberPropertiesManager/ChamberPropertiesUI/";
    const string Main = Panel + "mainContent/";
    const string Lib = "Canvas/DrainageLibraryManager/LibraryWindow/";
    const string Tab = "Canvas/DrainsToolbar/defaultDrainTab/";
    const string Editor = "Canvas/RunPresetEditorPanel/RunPresetPanel/";
    const string Picker = "Canvas/ColorSelector/";
    const string Options = "Canvas/LineOptions/LineOptionsPrompt/";

    /// <summary>
    /// At resolves a path and takes one component from it; Active reads activeSelf, which looks
    /// only at the object's own flag, not at whether its parents are active too.
    /// </summary>
    static T At<T>(string path) where T : Component => Commands.Find(path).GetComponent<T>();
    static bool Active(string path) => Commands.Find(path).activeSelf;

    /// <summary>Places one chamber of a library tile at a world point and ends placing.</summary>
    static ChamberProperties PlaceFromLibrary(Scene scene, Commands c, string category, string tile, float x, float y)
    {
        // Opens the library from the default drains tab, shows the category's Content group, arms
        // placement with the tile, drops it at the world point and ends placing with Return. The
        // result is the last entry of Chambers, so the helper relies on a newly placed chamber
        // coming last.
        c.Run("click " + Tab + "LibraryButton");
        c.Run("click " + Lib + "Categories/" + category);
        c.Run("click " + Lib + "Content/" + category + "/" + tile);
        ClickAt(c, x, y);
        c.Run("key Return");
        return Chambers(scene).Last();
    }

    static void OpenPanel(Commands c, ChamberProperties cp)
    {
        // The path from PathOf is quoted so the command reads the whole path as a single argument.
        c.Run("click \"" + Commands.PathOf(cp.gameObject) + "\"");
        // Ten frames give the panel time to open and place itself before any assertion looks at
        // it.
        c.Run("frames 10");
    }

    // ------------------------------------------------------------------ jobs

    [Fact]
    public void ChamberPanel_ClickOpensBesideIt_EditsRenameResizeRecolourRestyleAndDelete()
    {
        var (scene, c) = Start();
        var cp = PlaceFromLibrary(scene, c, "MH", "MH_Circle", 0, 0);
        // The MH_Circle tile places the filled variant of the style; the Filled/Outline toggle
        // tested further down decides which variant a tile stands for.
        Assert.Equal(DrainPlan.DrainStyle.MH_Circle_Filled, cp.drainStyle);
        OpenPanel(c, cp);

        Assert.True(Active(Panel));
        // The chamber is at world (0,0), which is screen x 960, so a panel x above 1010 puts it
        // more than 50 pixels to the chamber's right.
        Assert.True(Commands.Find(Panel).transform.position.x > 960f + 50f);   // on the chamber's right
        Assert.Equal(cp, scene.Hub.chamberPropertiesManager.CurrentChamber);

        // Typing into the panel's Reference and IL fields renames the chamber object and copies
        // the text into the chamber's own label fields; each field adds its own named undo entry.
        c.Run("type " + Main + "ReferenceField MH7");
        c.Run("type " + Main + "ILField 12.50");
        Assert.Equal("MH7", cp.name);
        Assert.Equal("MH7", cp.ReferenceInputField.text);
        Assert.Equal("12.50", cp.ILInputField.text);
        Assert.Contains(scene.Hub.actionManager.undoList, r => r.actionName == "Edit Chamber Reference");
        Assert.Contains(scene.Hub.actionManager.undoList, r => r.actionName == "Edit Chamber IL");

        // On the label: the Ref line edited (focus, caret, Backspace) and left by Tab is one undo step.
        string refLine = "click \"" + Commands.PathOf(cp.ReferenceInputField.gameObject) + "\"";
        // Backspace at the caret removes the trailing 7 of MH7, leaving MH. The press and release
        // at (300,300) then click away from the label before the text is read.
        Run(c, refLine, refLine, "key Backspace", "key Tab", "frames 5", "mouse 300 300", "down", "up", "frames 10");
        Assert.Equal("MH", cp.ReferenceInputField.text);
        Run(c, "key LeftControl Z", "frames 3");
        // After one undo both values are checked together: the reference is back to MH7 and the
        // earlier IL edit is untouched, so only the label edit was undone.
        Assert.Equal(("MH7", "12.50"), (cp.ReferenceInputField.text, cp.ILInputField.text));
        OpenPanel(c, cp);

        c.Run("click " + Main + "Size/EditSize");
        // Length carries an mm suffix and Width does not; both end up as 900, so the unit suffix
        // is accepted on entry.
        c.Run("type " + Main + "Size/SizePanel/Length 900mm");
        c.Run("type " + Main + "Size/SizePanel/Width 900");
        c.Run("click " + Main + "Size/SizePanel/Apply");
        Assert.Equal(new Vector2(900f, 900f), cp.chamberSize);
        // The size field shows length × width with a multiplication sign and the mm unit.
        Assert.Equal("900×900mm", At<TextMeshProUGUI>(Main + "Size/SizeField").text);

        var before = cp.sewerType;
        // Next moves the sewer type on by one; only the change is checked, not which type follows.
        c.Run("click " + Main + "SewerType/Next");
        Assert.NotEqual(before, cp.sewerType);

        // Colour: a swatch shows live; Cancel goes back; a typed hex and Done keeps it.
        c.Run("click " + Main + "Colour");
        Assert.True(Active(Picker));
        c.Run("click " + Picker + "Swatches/Red");
        // The swatch is applied while the picker is still open, before Done or Cancel.
        Assert.Equal("E61A1A", cp.GetChamberColorAsHexCode());
        c.Run("click " + Picker + "Cancel");
        // Cancel puts back the colour the chamber had when the picker opened, black here.
        Assert.Equal("000000", cp.GetChamberColorAsHexCode());
        Assert.False(Active(Picker));
        c.Run("click " + Main + "Colour");
        c.Run("type " + Picker + "HexInput 00FF00");
        c.Run("click " + Picker + "Done");
        Assert.Equal("00FF00", cp.GetChamberColorAsHexCode());

        // Style through the library: pick, then confirm.
        c.Run("click " + Main + "Style/EditStyle");
        // When the library is opened from the chamber panel's style button, it shows the footer
        // with a Change button; a tile click then only marks the tile as Pending.
        Assert.True(Active(Lib + "Footer/Buttons"));
        c.Run("click " + Lib + "Categories/IC");
        c.Run("click " + Lib + "Content/IC/IC_Square");
        Assert.True(Active(Lib + "Content/IC/IC_Square/Pending"));
        c.Run("click " + Lib + "Footer/Buttons/Change");
        // Change applies the pending style; three frames let the chamber rebuild before its style
        // and the panel text are read.
        c.Run("frames 3");
        Assert.Equal(DrainPlan.DrainStyle.IC_Square_Filled, cp.drainStyle);
        Assert.Equal("IC Square", At<TextMeshProUGUI>(Main + "Style/TextContainer/StyleName").text);
        Assert.True(Active(Panel));

        c.Run("click " + Main + "Actions/Delete");
        c.Run("frames 2");
        Assert.Empty(Chambers(scene));
        // Delete removes the chamber and also closes the panel, which has nothing left to show.
        Assert.False(Active(Panel));
    }

    [Fact]
    public void ChamberPanel_PickerOpen_SelectingAnotherChamberKeepsItsColour()
    {
        var (scene, c) = Start();
        var first = PlaceFromLibrary(scene, c, "MH", "MH_Circle", 0, 0);
        var second = PlaceFromLibrary(scene, c, "MH", "MH_Square", 200, 0);
        OpenPanel(c, first);
        c.Run("click " + Main + "Colour");
        c.Run("click " + Picker + "Swatches/Red");
        // Selecting the second chamber while the picker is open on the first must neither cancel
        // the red preview on the first nor carry it over to the second.
        OpenPanel(c, second);

        Assert.Equal("E61A1A", first.GetChamberColorAsHexCode());
        Assert.Equal("000000", second.GetChamberColorAsHexCode());
    }

    [Fact]
    public void ChamberPanel_ChannelStyle_RebuildsTheChamberAndRepointsItsRuns()
    {
        var (scene, c) = Start();
        // A two-point Foul run from (-100,0) to (100,0); the down/up pair and Return end drawing,
        // and the chamber at the far end is named MH02.
        DrawRun(c, "Foul", (-100, 0), (100, 0));
        Run(c, "down 1", "up 1", "key Return");
        var second = Chambers(scene).Single(cp => cp.name == "MH02");
        OpenPanel(c, second);

        c.Run("click " + Main + "Style/EditStyle");
        c.Run("click " + Lib + "Categories/Inlets");
        c.Run("click " + Lib + "Content/Inlets/Channel");
        c.Run("click " + Lib + "Footer/Buttons/Change");
        c.Run("frames 3");

        // The channel style replaces the chamber with a new point under an AcoScript, so the new
        // object comes from CurrentChamber; the old reference no longer points at a live object.
        var point = scene.Hub.chamberPropertiesManager.CurrentChamber;
        Assert.Equal(DrainPlan.DrainStyle.Channel, point.drainStyle);
        Assert.NotNull(point.GetComponentInParent<AcoScript>());
        Assert.Equal(second.code, point.code);
        // The run's dot list must now hold the new point in place of the old chamber, and the code
        // carries over from it.
        Assert.Contains(point, Runs(scene).Single().dots);
        Assert.False(second);   // the old chamber is gone
    }

    [Fact]
    public void ChamberPanel_DuplicateOfAChannelAfterAPan_LandsOnIt()
    {
        var (scene, c) = Start();
        var point = PlaceFromLibrary(scene, c, "Inlets", "Channel", 0, 0);
        var channel = point.GetComponentInParent<AcoScript>().transform;
        MouseAt(c, 100, -100);
        // RightArrow pans with the mouse resting at (100,-100); the duplicate is compared against
        // the channel's position after the pan.
        Run(c, "key RightArrow", "frames 2");   // the plan moves with the pan
        OpenPanel(c, point);
        c.Run("click " + Main + "Actions/Duplicate");
        // Single, taken over the AcoScripts other than the original, shows that Duplicate made
        // exactly one new channel.
        var copy = scene.Hub.drainageTool.dotparent.GetComponentsInChildren<AcoScript>().Single(a => a.transform != channel);
        Assert.Equal(channel.position, copy.transform.position);
    }

    [Fact]
    public void ChamberPanel_EditConnections_LabelsThePointsInside_AndDeletesOneAfterItsPrompt()
    {
        var (scene, c) = Start();
        var chamber = PlaceFromLibrary(scene, c, "MH", "MH_Square", 0, 0);
        // A plain point (no style, fixed 200 mm size) at world (2,1), close to the square chamber
        // at the origin, which the connections list is expected to show as inside it.
        var point = scene.Hub.drainageTool.CreateNode(new Vector3(2f, 1f, 0f), new DrainPlan.DrainConfig
        {
            drainStyle = DrainPlan.DrainStyle.None, styleSizeMM = new Vector2(200f, 200f), scaleMode = DrainPlan.ScaleMode.Fixed
        });
        OpenPanel(c, chamber);

        c.Run("click " + Main + "Actions/EditConnections");
        c.Run("frames 2");
        Assert.True(Active(Panel + "Connections"));
        var labels = Commands.Find(Panel + "Connections/List").GetComponentsInChildren<ConnectionLabel>();
        // The first row is the chamber itself, shown as Main and without a delete button; the
        // point's row carries the point's code.
        Assert.Equal(new[] { "Main", point.name }, labels.Select(l => l.nameText.text).ToArray());
        Assert.False(labels[0].deleteButton.gameObject.activeSelf);
        Assert.Equal(point.code, labels[1].chamberCode);

        // Both rows are named ConnectionLabel(Clone), so the point's row is clicked directly.
        UnityEngine.EventSystems.EventSystem.current.SimulateClick(labels[1].deleteButton.gameObject);
        c.Run("frames 1");
        // Delete only opens a confirmation naming the point; nothing is removed until Confirm.
        Assert.True(Active(Panel + "DeleteConnectionCheck"));
        Assert.Equal(point.name, At<TextMeshProUGUI>(Panel + "DeleteConnectionCheck/Name").text);
        c.Run("click " + Panel + "DeleteConnectionCheck/Confirm");
        c.Run("frames 2");
        // After Confirm the point object is destroyed and only the Main row is left in the list.
        Assert.False(point);
        Assert.Single(Commands.Find(Panel + "Connections/List").GetComponentsInChildren<ConnectionLabel>());

        c.Run("click " + Panel + "Connections/Done");
        Assert.False(Active(Panel + "Connections"));
        // Done closes the connections view and puts the selection manager back into Select mode.
        Assert.Equal(SelectionManager.Mode.Select, scene.Hub.selectionManager.currentMode);
    }

    [Fact]
    public void Library_TilePlacesItsStyle_FeatureButtonToo_HoverShowsThePreview()
    {
        var (scene, c) = Start();
        c.Run("click " + Tab + "LibraryButton");
        Assert.True(Active(Lib));
        c.Run("click " + Lib + "Categories/Storage");
        // Choosing a category shows only its own Content group; the MH group is hidden.
        Assert.True(Active(Lib + "Content/Storage"));
        Assert.False(Active(Lib + "Content/MH"));

        // OnPointerEnter is called directly with null event data; the footer preview text starts
        // with the style's name in bold rich text.
        At<StyleSelector>(Lib + "Content/Storage/Soakaway").OnPointerEnter(null);
        Assert.StartsWith("<b>Soakaway</b>", At<TextMeshProUGUI>(Lib + "Footer/Display/Text").text);

        c.Run("click " + Lib + "Content/Storage/Soakaway");
        // Clicking a tile closes the library and arms node-only placement, so the next click drops
        // a single chamber of that style.
        Assert.False(Active(Lib));
        Assert.Equal(DrainPlan.PlacementType.NodeOnly, scene.Hub.drainageTool.placementType);
        ClickAt(c, 0, 0);
        c.Run("key Return");
        Assert.Equal(DrainPlan.DrainStyle.Soakaway, Chambers(scene).Single().drainStyle);

        // The Gully feature preset on the drains tab starts placement directly, without going
        // through the library.
        c.Run("click " + Tab + "FeaturePresets/Gully/Start");
        ClickAt(c, 150, 100);
        c.Run("key Return");
        Assert.Equal(DrainPlan.DrainStyle.Gully, Chambers(scene).Last().drainStyle);
    }

    [Fact]
    public void RunPresets_EditedAndSaved_CardShowsIt_AndItIsThereAfterARestart()
    {
        var (scene, c) = Start();
        // The cards come in a fixed order: the three built-in sewer presets, then the CreateNew
        // card.
        Assert.Equal(new[] { "RunPreset_Foul", "RunPreset_Storm", "RunPreset_Combined", "RunPreset_CreateNew" },
            Enumerable.Range(0, Commands.Find(Cards).transform.childCount)
                .Select(i => Commands.Find(Cards).transform.GetChild(i).name).ToArray());

        c.Run("click " + Cards + "RunPreset_Foul/Edit");
        Assert.True(Active(Editor));
        // The preset editor hides the default drains tab while it is open, and Save brings the tab
        // back.
        Assert.False(Active(Tab));
        c.Run("type " + Editor + "Name Foul Main");
        c.Run("click " + Editor + "Line/PipeCountUp");
        // One step up from the default single pipe gives two pipe objects in the preview, before
        // anything is saved.
        Assert.Equal(2, Commands.Find(Editor + "Preview/Pipes").transform.childCount);   // live preview
        c.Run("click " + Editor + "LineType");
        c.Run("click " + Editor + "LineTypeOptions/Dashed");
        c.Run("click " + Editor + "Direction/Upstream");
        c.Run("click " + Editor + "Chamber/ChangeStyle");
        c.Run("click " + Editor + "ChamberStyleSelector/IC");
        c.Run("click " + Editor + "ChamberStyleSelector/IC_Styles/IC_Circle_Filled");
        c.Run("click " + Editor + "ChamberStyleSelector/Apply");
        c.Run("click " + Editor + "Line/LineColour");
        c.Run("click " + Picker + "Swatches/Green");
        c.Run("click " + Picker + "Done");
        c.Run("click " + Editor + "Save");

        Assert.False(Active(Editor));
        Assert.True(Active(Tab));
        Assert.Equal("Foul Main", At<TextMeshProUGUI>(Cards + "RunPreset_Foul/Name").text);

        // A second Start stands for a restart; the preset read from the new scene shows that name,
        // pipe count, line type, direction and chamber style were all saved.
        var (scene2, c2) = Start();
        var preset = scene2.Find<DrainsToolbar>().GetRunPresetForSewerType(DrainPlan.SewerType.Foul);
        Assert.Equal("Foul Main", preset.presetName);
        Assert.Equal(2, preset.lineConfig.numberOfPipes);
        Assert.Equal(DrainPlan.LineType.Dashed, preset.lineConfig.lineType);
        Assert.Equal(DrainPlan.Direction.Upstream, preset.lineConfig.direction);
        Assert.Equal(DrainPlan.DrainStyle.IC_Circle_Filled, preset.selectedStyle);
        Assert.Equal("Foul Main", At<TextMeshProUGUI>(Cards + "RunPreset_Foul/Name").text);

        // Unsaved edits ask first; reset (after its prompt) brings the built-in preset back.
        c2.Run("click " + Cards + "RunPreset_Foul/Edit");
        c2.Run("type " + Editor + "Name Something Else");
        c2.Run("click " + Editor + "Chamber/ChangeStyle");
        c2.Run("click " + Editor + "ChamberStyleSelector/MH");
        c2.Run("click " + Editor + "ChamberStyleSelector/MH_Styles/MH_Square_Filled");
        c2.Run("click " + Editor + "ChamberStyleSelector/Apply");
        c2.Run("click " + Editor + "CloseButton");
        Assert.True(Active(Editor + "SavePrompt"));
        c2.Run("click " + Editor + "SavePrompt/Discard");
        // Discard drops the unsaved name and style, so the saved values stay and the chamber size
        // is still set.
        Assert.Equal("Foul Main", preset.presetName);
        Assert.Equal(DrainPlan.DrainStyle.IC_Circle_Filled, preset.selectedStyle);
        Assert.NotEqual(Vector2.zero, preset.chamberSizeMM);
        c2.Run("click " + Cards + "RunPreset_Foul/Edit");
        c2.Run("click " + Editor + "Reset");
        Assert.True(Active(Editor + "ResetPrompt"));
        c2.Run("click " + Editor + "ResetPrompt/Confirm");
        // Reset, once confirmed, rebuilds the built-in preset: the name Foul and a single pipe.
        Assert.Equal("Foul", preset.presetName);
        Assert.Equal(1, preset.lineConfig.numberOfPipes);
    }

    [Fact]
    public void Labels_HoverShowsTheQuickPrompt_ClickOpensRunProperties_DeleteRemovesTheSegment()
    {
        var (scene, c) = Start();
        // The run lies on y = -25, a grid line given the snap of 25, so the points land where they
        // are drawn.
        DrawRun(c, "Foul", (-100, -25), (25, -25));
        Run(c, "down 1", "up 1", "key Return");
        var overlay = Runs(scene).Single().GetComponentInChildren<OverlayLine>();

        // The overlay's world position is turned into screen pixels and rounded before being given
        // to the mouse command.
        var screen = Camera.main.WorldToScreenPoint(overlay.transform.position);
        // Starting off the run makes the next move a fresh hover; twenty frames let the quick
        // prompt appear.
        c.Run("mouse 960 900");   // off the run, then onto it
        c.Run($"mouse {Mathf.Round(screen.x)} {Mathf.Round(screen.y)}");
        c.Run("frames 20");
        Assert.True(Active("Canvas/QuickPromptScript/LinePrompt"));
        Assert.Contains("Foul run", At<TextMeshProUGUI>("Canvas/QuickPromptScript/LinePrompt/Text").text);

        // Clicking the overlay opens run properties for that overlay and hides the hover prompt.
        c.Run("click \"" + Commands.PathOf(overlay.gameObject) + "\"");
        Assert.True(Active("Canvas/LinePropertiesManager/LinePropertiesUI"));
        Assert.False(Active("Canvas/QuickPromptScript/LinePrompt"));
        Assert.Equal(overlay, scene.Hub.linePropertiesManager.CurrentOverlay);
        Assert.Equal("Foul run", At<TextMeshProUGUI>("Canvas/LinePropertiesManager/LinePropertiesUI/SewerType").text);

        // The pipe reference entered in the panel shows on the run's label, one undo step on close.
        Run(c, "type Canvas/LinePropertiesManager/LinePropertiesUI/Size 150",
            "type Canvas/LinePropertiesManager/LinePropertiesUI/Material PVC",
            "type Canvas/LinePropertiesManager/LinePropertiesUI/Length 12m");
        var reference = overlay.BindedRef.GetComponent<ReferenceScript>();
        // The label joins the size with a Ø sign, the material and the length, separated by two
        // spaces.
        Assert.Equal("150Ø  PVC  12m", reference.PipeReference.text);
        c.Run("click Canvas/LinePropertiesManager/LinePropertiesUI/Close");
        Assert.False(Active("Canvas/LinePropertiesManager/LinePropertiesUI"));
        // Three field edits end up as a single undo entry, written when the panel closes.
        Assert.Single(scene.Hub.actionManager.undoList, r => r.actionName == "[Line Reference] Value Change");
        Assert.Equal(("150", "PVC", "12m"), (reference.Size, reference.Material, reference.Length));

        // With the only segment selected, Delete removes the whole run.
        Run(c, "key Delete", "frames 2");
        Assert.Empty(Runs(scene));
    }

    [Fact]
    public void RunProperties_ClickOnAnotherSegment_DeselectsTheFirst_DeleteRemovesOnlyTheSecond()
    {
        var (scene, c) = Start();
        DrawRun(c, "Foul", (-200, -25), (0, -25), (200, -25));
        Run(c, "down 1", "up 1", "key Return");

        // Clicks at the midpoints of the two segments; the second click must deselect the first
        // segment.
        ClickAt(c, -100, -25);
        ClickAt(c, 100, -25);
        Run(c, "key Delete", "frames 2");
        // Only the second segment is deleted, so the run keeps MH01 and MH02 and the segment
        // between them.
        Assert.Equal(new[] { "MH01", "MH02" }, Runs(scene).Single().dots.Select(d => d.name).ToArray());
    }

    [Fact]
    public void SewerColours_PickSaveAsDefaultAndRevert()
    {
        var (scene, c) = Start();
        c.Run("click " + Tab + "SewerColoursButton");
        Assert.True(Active(Options));
        c.Run("click " + Options + "Foul/Colour");
        c.Run("click " + Picker + "Swatches/Green");
        c.Run("click " + Picker + "Done");
        // Done sets the drainage tool's Foul colour to exactly the Green swatch's colour.
        Assert.Equal(At<UnityEngine.UI.Image>(Picker + "Swatches/Green").color, scene.Hub.drainageTool.FoulColour);

        c.Run("click " + Options + "Foul/SaveDefault");
        // SaveDefault stores the colour as RGBA hex under the FoulColor key and paints the
        // picker's Foul swatch to match. That swatch is compared as RGB only, so alpha is left out
        // of the check.
        Assert.Equal(ColorUtility.ToHtmlStringRGBA(scene.Hub.drainageTool.FoulColour), PlayerPrefs.GetString("FoulColor"));
        Assert.Equal(ColorUtility.ToHtmlStringRGB(scene.Hub.drainageTool.FoulColour),
            ColorUtility.ToHtmlStringRGB(At<UnityEngine.UI.Image>(Picker + "DrainageSwatches/Foul").color));

        var lineOptions = scene.Find<LineOptions>();
        c.Run("click " + Options + "Foul/Revert");
        // Revert sets the Foul colour back to the default held by LineOptions, not to the saved
        // preference.
        Assert.Equal(lineOptions.DefaultFoul, scene.Hub.drainageTool.FoulColour);
    }

    // ------------------------------------------------------------------ rules

    [Fact]
    public void LibrarySearch_RanksByNameThenKeyword_AndClearingRestoresTheCategories()
    {
        var (scene, c) = Start();
        c.Run("click " + Tab + "LibraryButton");
        c.Run("type " + Lib + "Search soak");
        var results = Commands.Find(Lib + "SearchPanel/Scroll/Results").GetComponentsInChildren<StyleSelector>();
        // Soak matches Soakaway by name, which ranks it first; the header counts the results
        // shown.
        Assert.Equal(DrainPlan.DrainStyle.Soakaway, results.First().Style);
        Assert.Equal($"Search Results ({results.Length})", At<TextMeshProUGUI>(Lib + "SearchPanel/Header").text);

        // The search text is cleared through a direct set_text call before the next query is
        // typed.
        c.Run("call " + Lib + "Search TMP_InputField.set_text \"\"");
        c.Run("type " + Lib + "Search tank");   // keyword: the storage styles
        results = Commands.Find(Lib + "SearchPanel/Scroll/Results").GetComponentsInChildren<StyleSelector>();
        Assert.Contains(results, r => r.Style == DrainPlan.DrainStyle.Attenuation);
        Assert.Contains(results, r => r.Style == DrainPlan.DrainStyle.SepticTank);
        // Tank matches only by keyword, and every match is a Storage style.
        Assert.All(results, r => Assert.Equal(DrainPlan.DrainCategory.Storage, r.Category));

        c.Run("call " + Lib + "Search TMP_InputField.set_text \"\"");
        c.Run("frames 2");
        Assert.False(Active(Lib + "SearchPanel"));
        Assert.True(Active(Lib + "Content/MH"));
        // An empty query hides the search panel and shows the categories again; includeInactive
        // shows that no result tiles are left behind, not even hidden ones.
        Assert.Empty(Commands.Find(Lib + "SearchPanel/Scroll/Results").GetComponentsInChildren<StyleSelector>(true));
    }

    [Fact]
    public void LibraryVariant_OutlineSwitchesTheSymbolTiles()
    {
        var (scene, c) = Start();
        c.Run("click " + Tab + "LibraryButton");
        // The Outline and Filled toggles swap the style each symbol tile places, while the tile
        // keeps its name.
        c.Run("click " + Lib + "Content/MH/Outline");
        Assert.Equal(DrainPlan.DrainStyle.MH_Square_Outline, At<StyleSelector>(Lib + "Content/MH/MH_Square").Style);
        c.Run("click " + Lib + "Content/MH/Filled");
        Assert.Equal(DrainPlan.DrainStyle.MH_Square_Filled, At<StyleSelector>(Lib + "Content/MH/MH_Square").Style);
    }

    [Fact]
    public void SizeEntry_FixedStylesKeepTheirSize()
    {
        var (scene, c) = Start();
        var cp = PlaceFromLibrary(scene, c, "Inlets", "RWP", 0, 0);
        var size = cp.chamberSize;
        OpenPanel(c, cp);
        // RWP has a fixed size, so its size button is disabled.
        Assert.False(At<UnityEngine.UI.Button>(Main + "Size/EditSize").interactable);
        c.Run("call " + Main + "Size/SizePanel/Length TMP_InputField.set_text 900");
        // Setting the length and calling SetChamberSize directly, bypassing the disabled button,
        // still leaves the size as it was.
        c.Run("call Canvas/ChamberPropertiesManager ChamberPropertiesManager.SetChamberSize");
        Assert.Equal(size, cp.chamberSize);
    }

    [Fact]
    public void ColourPicker_RefusesABadHex()
    {
        var (scene, c) = Start();
        var picker = scene.Find<ColorSelector>();
        // The picker is opened from code at a screen point with red selected, without a chamber
        // behind it.
        picker.OpenColorPicker(new Vector3(500f, 500f, 0f), Color.red);
        c.Run("frames 1");
        c.Run("type " + Picker + "HexInput nothex");
        // A string that is not hex leaves the selected colour as it was, and the field shows
        // FF0000 again.
        Assert.Equal(Color.red, picker.selectedCol);
        Assert.Equal("FF0000", picker.hexInput.text);
    }

    [Fact]
    public void Presets_CustomTypesRunOut_AndAutoHasNoPreset()
    {
        var (scene, c) = Start();
        var toolbar = scene.Find<DrainsToolbar>();
        for (int i = 1; i <= 3; i++)
        {
            c.Run("click " + Cards + "RunPreset_CreateNew/Start");
            c.Run("click " + Editor + "Save");
            // Each save through the CreateNew card takes the next custom sewer type, Custom1 to
            // Custom3.
            Assert.NotNull(toolbar.GetRunPresetForSewerType((DrainPlan.SewerType)Enum.Parse(typeof(DrainPlan.SewerType), "Custom" + i)));
        }
        c.Run("frames 1");
        Assert.DoesNotContain(Commands.Find(Cards).GetComponentsInChildren<RunPresetOption>(),
            o => o.mode == RunPresetOption.PresetOptionMode.CreateNew);
        // With the custom types used up, the CreateNew card is gone, leaving six cards: three
        // built-in and three custom.
        Assert.Equal(6, Commands.Find(Cards).GetComponentsInChildren<RunPresetOption>().Length);

        // Auto has no preset and no line config, while the default Foul preset takes its line
        // colour from the drainage tool's Foul colour.
        Assert.Null(toolbar.BuildDefaultRunPreset(DrainPlan.SewerType.Auto));
        Assert.Null(toolbar.GetLineConfigForSewerType(DrainPlan.SewerType.Auto));
        Assert.Equal(scene.Hub.drainageTool.FoulColour, toolbar.BuildDefaultRunPreset(DrainPlan.SewerType.Foul).lineConfig.lineColor);
    }
}
