/*
 * Loads the recent drawing at filePath when its button is clicked: first it asks the autosave
 * manager for a save file, then it passes the path to the menu and then to the parent
 * recent-drawings list.
 */
using UnityEngine;

public class RDFieldBttn : MonoBehaviour
{
    public string filePath;
    MenuManager menumanager;
    RecentDrawingScript recentdrawingscript;
    AutoSaveManager autosaveManager;

    void Start(){
        menumanager = FindFirstObjectByType<MenuManager>();
        recentdrawingscript = this.GetComponentInParent<RecentDrawingScript>();
        autosaveManager = FindFirstObjectByType<AutoSaveManager>();
    }
    public void LoadDrawing()
    {
        // Each of the three steps is skipped if Start found no such object, so the button still
        // works in scenes that lack a manager.
        if (autosaveManager != null){
            autosaveManager.CreateAutoSaveFile(false);
        }

        if (menumanager != null){
            string[] path = new string[] { filePath };
            menumanager.LoadRecentDrawing(path);
        }
        
        if (recentdrawingscript != null){
            recentdrawingscript.UpdateList(filePath);
        }
    }
}
