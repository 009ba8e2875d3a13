using System.IO;
using UnityEngine;

/// <summary>
/// Writes auto-save copies of the open drawing: every autoSaveInterval seconds while it has
/// unsaved changes, and before it is replaced by a new or opened drawing. The copies go to
/// persistentDataPath/AutoSave, one file per drawing name.
/// </summary>
public class AutoSaveManager : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Auto-save")]
    public float autoSaveInterval = 120f;
    public string lastAutoSavePath;

    float timer;
    bool isRunning;

    /// <summary>
    /// Starts the timer for a new drawing.
    /// </summary>
    public void Initialize()
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        timer = 0f;
        isRunning = true;
    }

    void Update()
    {
        if (!isRunning) return;

        timer += Time.deltaTime;
        if (timer >= autoSaveInterval)
        {
            timer = 0f;
            CreateAutoSaveFile(false);
        }
    }

    /// <summary>
    /// Writes the auto-save of the open drawing if it has changes not yet auto-saved; with
    /// showPrompt the user is told where it went.
    /// </summary>
    public void CreateAutoSaveFile(bool showPrompt = true)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        SaveManager saveManager = app != null ? app.saveManager : null;
        if (saveManager == null) return;

        string path = GetAutoSavePath();
        if (!saveManager.WriteAutoSave(path)) return;

        lastAutoSavePath = path;
        Debug.Log("[AutoSaveManager] Auto-saved to " + path);

        if (showPrompt && app.prompt != null)
        {
            app.prompt.SendPrompt("Auto-saved to\n" + path, false, false);
        }
    }

    string GetAutoSavePath()
    {
        string drawingName = app.menuManager != null ? app.menuManager.GetEffectiveDrawingName() : "Untitled";
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            drawingName = drawingName.Replace(c, '_');
        }
        return Path.Combine(Application.persistentDataPath, "AutoSave", drawingName + "_autosave.drainage");
    }
}
