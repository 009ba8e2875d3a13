using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Asks whether to save the current drawing before it is replaced or the app quits. The answer
/// is true for save, false for discard and null for cancel.
/// </summary>
public class SaveCheckScript : MonoBehaviour
{
    [Header("Prompt")]
    public GameObject SaveCheckUI;
    public TextMeshProUGUI PromptText;

    private Action<bool?> pendingChoice;
    private UIServiceHub app;

    void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>
    /// With unsaved changes the prompt opens and the answer comes from its buttons (Save, Discard,
    /// Cancel). With none there is nothing to lose, so the callback runs at once as a discard.
    /// </summary>
    public void SetSaveChecker(Action<bool?> onChoice)
    {
        if (app == null)
        {
            app = FindFirstObjectByType<UIServiceHub>();
        }

        bool unsaved = app != null && app.saveManager != null && app.saveManager.hasUnsavedChanges;
        if (!unsaved)
        {
            SaveCheckUI.SetActive(false);
            pendingChoice = null;
            onChoice?.Invoke(false);
            return;
        }

        pendingChoice = onChoice;
        if (PromptText != null)
        {
            PromptText.text = "Save changes to the current drawing?";
        }
        SaveCheckUI.SetActive(true);
    }

    public void Save()
    {
        Answer(true);
    }

    public void Discard()
    {
        Answer(false);
    }

    public void Cancel()
    {
        Answer(null);
    }

    void Answer(bool? choice)
    {
        SaveCheckUI.SetActive(false);
        Action<bool?> callback = pendingChoice;
        pendingChoice = null;
        callback?.Invoke(choice);
    }
}
