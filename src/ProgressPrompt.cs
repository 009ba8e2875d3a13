using UnityEngine;

/// <summary>
/// The progress bar popup of long jobs (PDF export and import). The Safe* calls do nothing when
/// no prompt is in the scene.
/// </summary>
public class ProgressPrompt : MonoBehaviour
{
    public static ProgressPrompt Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public static void SafeShow(string message, float progress, string detail)
    {
        if (Instance != null)
        {
            Instance.Show(message, progress, detail);
        }
    }

    public static void SafeUpdate(float progress, string detail)
    {
        if (Instance != null)
        {
            Instance.UpdateProgress(progress, detail);
        }
    }

    public static void SafeHide()
    {
        if (Instance != null)
        {
            Instance.Hide();
        }
    }

    public void Show(string message, float progress, string detail)
    {
        throw new System.NotImplementedException("#10");
    }

    public void UpdateProgress(float progress, string detail)
    {
        throw new System.NotImplementedException("#10");
    }

    public void Hide()
    {
        throw new System.NotImplementedException("#10");
    }
}
