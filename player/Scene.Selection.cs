// The selection area of the scene: the selection tool bar (select, rotate, box select, zoom) that SelectionManager
// highlights, with the button that duplicates the selection, the undo and redo buttons that UndoRedoButtonScript greys
// out, and the drawing's marquee (PanScript's zoomSelect) that box select and zoom select draw.

public partial class Scene
{
    static partial void BuildSelection(Scene s) => s.Selection();

    void Selection()
    {
        var sm = Find<SelectionManager>();
        sm.selectionPanel = Ui("selectionPanel", sm.transform);
        sm.SelectSprite = BlankSprite("SelectSprite");
        sm.moveSprite = BlankSprite("moveSprite");

        sm.selectModeBttn = SelectionButton("selectModeBttn", sm.selectionPanel.transform, "Select", sm, nameof(SelectionManager.SelectTool), out sm.SelectIcon);
        // The select button passes true, as the Inspector's bool argument does.
        sm.selectModeBttn.onClick.RemovePersistentListeners();
        sm.selectModeBttn.onClick.AddPersistentListener(sm, nameof(SelectionManager.SelectTool), PersistentListenerMode.Bool, true);
        sm.SelectIcon.sprite = sm.SelectSprite;
        sm.rotateModeBttn = SelectionButton("rotateModeBttn", sm.selectionPanel.transform, "Rotate", sm, nameof(SelectionManager.RotateTool), out sm.rotateIcon);
        sm.selectionModeBttn = SelectionButton("selectionModeBttn", sm.selectionPanel.transform, "Box select", sm, nameof(SelectionManager.SelectionMode), out sm.SelectionModeIcon);
        sm.zoomModeBttn = SelectionButton("zoomModeBttn", sm.selectionPanel.transform, "Zoom", sm, nameof(SelectionManager.ZoomTool), out sm.ZoomIcon);
        UiButton("DuplicateButton", sm.selectionPanel.transform, "Duplicate", sm, nameof(SelectionManager.DuplicateSelected));

        var undo = Find<UndoRedoButtonScript>();
        undo.undoButton = SelectionButton("UndoButton", undo.transform, "Undo", undo, nameof(UndoRedoButtonScript.Undo), out undo.undoIcon);
        undo.redoButton = SelectionButton("RedoButton", undo.transform, "Redo", undo, nameof(UndoRedoButtonScript.Redo), out undo.redoIcon);

        // The marquee on the drawing: hidden until a box or zoom drag starts; it shows nothing itself, so it takes
        // no clicks.
        var pan = DrawingPrefab.GetComponent<WorkspaceContext>().pan;
        var marquee = Ui("zoomSelect", pan.transform, typeof(Image));
        var marqueeImage = marquee.GetComponent<Image>();
        marqueeImage.color = new Color(0.2f, 0.6f, 1f, 0.2f);
        marqueeImage.raycastTarget = false;
        marquee.SetActive(false);
        pan.zoomSelect = marquee;
    }

    /// <summary>A tool button with an "Icon" child image; onClick calls target.method.</summary>
    static Button SelectionButton(string name, Transform parent, string label, MonoBehaviour target, string method, out Image icon)
    {
        var button = UiButton(name, parent, label, target, method);
        icon = Ui("Icon", button.transform, typeof(Image)).GetComponent<Image>();
        icon.raycastTarget = false;
        return button;
    }
}
