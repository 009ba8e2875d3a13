/*
 * Wires a preset button so that a click sends the drain style chosen in the Inspector to the given
 * library manager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FeaturePresetOption : MonoBehaviour
{
    [Header("Feature Style (set in Inspector)")]
    public DrainPlan.DrainStyle selectedStyle;

    [Header("UI References")]
    public Image icon;
    public TextMeshProUGUI nameLabel;
    public Button startButton;

    private DrainageLibraryManager libraryManager;

    public void Init(DrainageLibraryManager library)
    {
        libraryManager = library;

        if (startButton != null)
        {
            // Clearing the runtime listeners first keeps repeated Init calls from stacking
            // duplicate handlers.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(() =>
            {
                libraryManager.SendStyleToTool(selectedStyle, true);
            });
        }
    }
}
