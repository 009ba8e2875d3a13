using UnityEngine;

/// <summary>
/// Writes auto-save copies of the open drawing.
/// </summary>
public class AutoSaveManager : MonoBehaviour
{
    public void Initialize()
    {
        throw new System.NotImplementedException("#9");
    }

    public void CreateAutoSaveFile(bool showPrompt = true)
    {
        throw new System.NotImplementedException("#9");
    }
}
