/*
 * Keeps one progress popup reachable from anywhere. Awake records the instance and hides its
 * window. The static Safe calls forward to that instance, so callers need no reference to it. Show
 * sets the message, opens the window and then passes the value and detail to UpdateProgress, which
 * later calls repeat.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The progress bar popup of long jobs (PDF export and import). The Safe* calls do nothing when
/// no prompt is in the scene.
/// </summary>
public class ProgressPrompt : MonoBehaviour
{
    public static ProgressPrompt Instance { get; private set; }

    [Header("Prompt")]
    public GameObject promptWindow;
    public TextMeshProUGUI messageText;
    public TextMeshProUGUI detailText;
    public Image progressFill;

    /// <summary>
    /// The progress last shown, 0 to 1.
    /// </summary>
    public float progress;

    private void Awake()
    {
        // The last prompt to wake becomes Instance. A destroyed prompt compares equal to null in
        // Unity, so the Safe calls then do nothing.
        Instance = this;

        if (promptWindow != null)
        {
            promptWindow.SetActive(false);
        }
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
        if (messageText != null)
        {
            messageText.text = message;
        }

        if (promptWindow != null)
        {
            promptWindow.SetActive(true);
        }

        // The first value goes through the same clamping and text update as every later one.
        UpdateProgress(progress, detail);
    }

    public void UpdateProgress(float progress, string detail)
    {
        // Image.fillAmount works in 0 to 1, so 1.3 becomes 1 and -0.2 becomes 0.
        this.progress = Mathf.Clamp01(progress);

        if (progressFill != null)
        {
            progressFill.fillAmount = this.progress;
        }

        if (detailText != null)
        {
            detailText.text = detail;
        }
    }

    public void Hide()
    {
        // The bar and texts keep their last values until the next Show overwrites them.
        if (promptWindow != null)
        {
            promptWindow.SetActive(false);
        }
    }
}
