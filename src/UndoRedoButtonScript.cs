using UnityEngine;

/// <summary>
/// The undo and redo buttons: bound to ActionManager's history, greyed out when there is nothing
/// to undo or redo. Written by issue #8.
/// </summary>
public class UndoRedoButtonScript : MonoBehaviour
{
    /// <summary>
    /// Binds to ActionManager.Instance (OnHistoryChanged) once it exists.
    /// </summary>
    public void TryBind()
    {
        throw new System.NotImplementedException("#8");
    }
}
