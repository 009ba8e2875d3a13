using UnityEngine;

/// <summary>
/// Opens and closes the menus, the file menus, the context title and the edit-mode bar.
/// </summary>
public class InterfaceManager : MonoBehaviour
{
    [Header("Edit Mode")]
    public GameObject editModeUI;

    public void ExitMenu(bool closeAll)
    {
        throw new System.NotImplementedException("#3");
    }

    public void setFileMenus(bool open)
    {
        throw new System.NotImplementedException("#3");
    }

    public void setContextView(bool show, string title = "", bool exportMode = false)
    {
        throw new System.NotImplementedException("#3");
    }

    public void EnterEditMode(string title, bool showConfirm = true, bool showCancel = true, bool showUndo = true)
    {
        throw new System.NotImplementedException("#3");
    }

    public void ExitEditMode()
    {
        throw new System.NotImplementedException("#3");
    }

    public void UpdateConnectPipeBar(ChamberProperties from, lineController line)
    {
        throw new System.NotImplementedException("#3");
    }

    public void UpdateConnectPipeBarWithLine(ChamberProperties from, lineController line)
    {
        throw new System.NotImplementedException("#3");
    }
}
