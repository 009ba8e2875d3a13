using TMPro;
using UnityEngine;

/// <summary>
/// Opens and closes the menus, the file menus, the context title and the edit-mode bar.
/// </summary>
public class InterfaceManager : MonoBehaviour
{
    /// <summary>
    /// The drop-down and context menus; ExitMenu closes them all.
    /// </summary>
    [Header("Menus")]
    public GameObject[] Menus;
    public GameObject FileMenus;

    [Header("Context View")]
    public GameObject contextView;
    public TextMeshProUGUI contextTitle;
    /// <summary>
    /// The main bars, hidden while an export-mode context view is shown.
    /// </summary>
    public GameObject[] MainUI;

    [Header("Edit Mode")]
    public GameObject editModeUI;
    public TextMeshProUGUI editModeTitle;
    public GameObject ConfirmButton;
    public GameObject CancelButton;
    public GameObject UndoButton;

    [Header("Connect Pipe")]
    public GameObject connectPipeBar;
    public TextMeshProUGUI connectPipeText;

    /// <summary>
    /// Closes the open menus; closeAll also closes the file menus and the line-properties tooltip.
    /// </summary>
    public void ExitMenu(bool closeAll)
    {
        if (Menus != null)
        {
            foreach (GameObject menu in Menus)
            {
                if (menu != null) menu.SetActive(false);
            }
        }

        if (closeAll)
        {
            setFileMenus(false);
            UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
            if (app != null && app.tb != null && app.tb.LinePropertiesToolTipPrompt != null)
            {
                app.tb.LinePropertiesToolTipPrompt.SetActive(false);
            }
        }
    }

    public void setFileMenus(bool open)
    {
        if (FileMenus != null)
        {
            FileMenus.SetActive(open);
        }
    }

    /// <summary>
    /// Shows or hides the context title bar. In export mode the main bars are hidden while it shows.
    /// </summary>
    public void setContextView(bool show, string title = "", bool exportMode = false)
    {
        if (contextView != null)
        {
            contextView.SetActive(show);
        }
        if (contextTitle != null)
        {
            contextTitle.text = show ? title : "";
        }
        if (MainUI != null && (exportMode || !show))
        {
            foreach (GameObject bar in MainUI)
            {
                if (bar != null) bar.SetActive(!show);
            }
        }
    }

    /// <summary>
    /// Shows the edit-mode bar with its title and the buttons asked for.
    /// </summary>
    public void EnterEditMode(string title, bool showConfirm = true, bool showCancel = true, bool showUndo = true)
    {
        ExitMenu(false);
        editModeUI.SetActive(true);
        if (editModeTitle != null) editModeTitle.text = title;
        if (ConfirmButton != null) ConfirmButton.SetActive(showConfirm);
        if (CancelButton != null) CancelButton.SetActive(showCancel);
        if (UndoButton != null) UndoButton.SetActive(showUndo);
    }

    public void ExitEditMode()
    {
        editModeUI.SetActive(false);
        if (editModeTitle != null) editModeTitle.text = "";
        if (connectPipeBar != null) connectPipeBar.SetActive(false);
    }

    /// <summary>
    /// The connect-pipe bar: the chamber the pipe starts from and, once one is under the pointer,
    /// the run it goes to.
    /// </summary>
    public void UpdateConnectPipeBar(ChamberProperties from, lineController line)
    {
        if (connectPipeBar != null) connectPipeBar.SetActive(true);
        if (connectPipeText == null) return;

        if (from == null)
        {
            connectPipeText.text = "Pick the chamber to connect from";
        }
        else if (line == null)
        {
            connectPipeText.text = "From " + from.name + ": pick the run to connect to";
        }
        else
        {
            connectPipeText.text = "From " + from.name + " to " + line.name;
        }
    }

    public void UpdateConnectPipeBarWithLine(ChamberProperties from, lineController line)
    {
        UpdateConnectPipeBar(from, line);
    }
}
