using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The undo and redo buttons: bound to ActionManager's history, greyed out when there is nothing
/// to undo or redo.
/// </summary>
public class UndoRedoButtonScript : MonoBehaviour
{
    [Header("Buttons")]
    public Button undoButton;
    public Button redoButton;

    [Header("Icons")]
    public Image undoIcon;
    public Image redoIcon;
    public Color activeColor = Color.white;
    public Color inactiveColor = new Color(1f, 1f, 1f, 0.35f);

    // The ActionManager lives on the drawing canvas, so a new canvas brings a new one. The
    // bound instance is kept so the old event can be released when the next one binds.
    private ActionManager boundManager;

    void OnEnable()
    {
        TryBind();
    }

    void OnDisable()
    {
        Unbind();
    }

    void Update()
    {
        // A closed canvas destroys its ActionManager and a new one takes over Instance; rebind
        // (or grey out) when the bound one is no longer the live one.
        if (boundManager == null && !ReferenceEquals(boundManager, null))
        {
            Unbind();
            OnHistoryChanged();
        }

        if (boundManager != ActionManager.Instance)
        {
            TryBind();
        }
    }

    /// <summary>
    /// Binds to ActionManager.Instance (OnHistoryChanged) once it exists.
    /// </summary>
    public void TryBind()
    {
        ActionManager manager = ActionManager.Instance;

        if (manager != boundManager)
        {
            Unbind();

            if (manager != null)
            {
                boundManager = manager;
                boundManager.OnHistoryChanged += OnHistoryChanged;
            }
        }

        OnHistoryChanged();
    }

    private void Unbind()
    {
        // A destroyed manager still holds its event list, so it is released through the C#
        // reference rather than Unity's null test.
        if (!ReferenceEquals(boundManager, null))
        {
            boundManager.OnHistoryChanged -= OnHistoryChanged;
        }

        boundManager = null;
    }

    /// <summary>
    /// Greys out each button when its list is empty.
    /// </summary>
    public void OnHistoryChanged()
    {
        bool canUndo = boundManager != null && boundManager.CanUndo;
        bool canRedo = boundManager != null && boundManager.CanRedo;

        SetButtonState(undoButton, undoIcon, canUndo);
        SetButtonState(redoButton, redoIcon, canRedo);
    }

    private void SetButtonState(Button button, Image icon, bool active)
    {
        if (button != null)
        {
            button.interactable = active;
        }

        if (icon != null)
        {
            icon.color = active ? activeColor : inactiveColor;
        }
    }

    // Button: undo the last recorded action.
    public void Undo()
    {
        if (boundManager == null) TryBind();
        if (boundManager == null) return;

        boundManager.Undo();
    }

    // Button: redo the last undone action.
    public void Redo()
    {
        if (boundManager == null) TryBind();
        if (boundManager == null) return;

        boundManager.Redo();
    }
}
