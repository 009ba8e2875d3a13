/*
 * Drives one card in a list of run presets, either bound to a preset or acting as the trailing
 * card that creates a new one. Init or InitCreateNew sets the toolbar, the data and the mode, then
 * rewires the buttons so clicks call back into the toolbar. RefreshUI repaints the label, icon
 * tint and shadow from the preset and does nothing in CreateNew mode. The hover methods change
 * only the shadow's alpha and offset and keep its color.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RunPresetOption : MonoBehaviour
{
    [Header("Data")]
    public DrainPlan.RunPreset presetData;

    public enum PresetOptionMode
    {
        Preset,
        CreateNew
    }

    public PresetOptionMode mode;
    /// <summary>
    /// Assigned by Init or InitCreateNew; the button listeners call the toolbar through it.
    /// </summary>
    private DrainsToolbar drainsToolbar;

    [Header("UI References")]
    public Image icon;
    public TextMeshProUGUI nameLabel;
    public Button startButton;
    public Button editButton;
    public Shadow shadowEffect;

    /// <summary>
    /// Standard setup for a regular preset
    /// </summary>
    public void Init(DrainsToolbar toolbar, DrainPlan.RunPreset preset)
    {
        drainsToolbar = toolbar;
        presetData = preset;
        mode = PresetOptionMode.Preset;

        RefreshUI();

        // 1) Start Run action
        if (startButton != null)
        {
            // Clearing first stops a re-initialized card from calling the toolbar twice per click
            // or with an earlier preset.
            startButton.onClick.RemoveAllListeners();
            // The lambda reads the presetData field at click time, so the preset from the latest
            // Init is the one started.
            startButton.onClick.AddListener(() => drainsToolbar.StartRunFromPreset(presetData));
        }

        // 2) Edit controller action
        if (editButton != null)
        {
            // Re-shown here because InitCreateNew hides it, in case the same card is reused for a
            // regular preset.
            editButton.gameObject.SetActive(true);
            editButton.onClick.RemoveAllListeners();
            editButton.onClick.AddListener(() => drainsToolbar.EditRunPreset(presetData, this));
        }
    }

    /// <summary>
    /// Special setup for the final "Create New" card
    /// </summary>
    public void InitCreateNew(DrainsToolbar toolbar, Sprite createIcon)
    {
        drainsToolbar = toolbar;
        presetData = null;
        mode = PresetOptionMode.CreateNew;

        if (nameLabel != null) nameLabel.text = "Create New Preset";
        if (icon != null) {
            icon.sprite = createIcon;
            icon.color = Color.white; // Give it a neutral color
            SetShadowEffectColor(Color.white);
        }

        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(() => drainsToolbar.CreateNewCustomPreset());
        }
        // Hide the gear/edit button for the "Create New" option
        if (editButton != null) editButton.gameObject.SetActive(false);
    }

    public void RefreshUI()
    {
        if (mode != PresetOptionMode.Preset || presetData == null) return;
        if (nameLabel != null) nameLabel.text = presetData.presetName;
        if (icon != null) {
            icon.color = presetData.lineConfig.lineColor;
            SetShadowEffectColor(presetData.lineConfig.lineColor);
        }
    }

    public void OnNewRunBttnHover(){
        if (shadowEffect == null) return;
        // Hover raises alpha from 0.085 to 0.25, and the CreateNew card gets a larger offset, 1.4
        // against 1.2.
        setShadowEffect(0.25f, mode == PresetOptionMode.CreateNew ? 1.4f : 1.2f);
    }

    public void OnNewRunBttnHoverExit(){
        if (shadowEffect == null) return;
        setShadowEffect(0.085f, 1f);
    }
    
    /// <summary>
    /// Keeps the shadow's current RGB and replaces only alpha; the offset is mirrored so the shadow
    /// falls right and down, e.g. 1.2 gives (1.2, -1.2).
    /// </summary>
    private void setShadowEffect(float alpha, float effectDistance){
        Color effectCol = shadowEffect.effectColor;
        effectCol.a = alpha;
        shadowEffect.effectColor = effectCol;
        shadowEffect.effectDistance = new Vector2(effectDistance, -effectDistance);
    }

    private void SetShadowEffectColor(Color targetCol){
        if (shadowEffect == null) return;
        // Sets the resting state that OnNewRunBttnHoverExit also restores: the given color with
        // alpha 0.085 and a (1, -1) offset.
        targetCol.a = 0.085f;
        shadowEffect.effectColor = targetCol;
        shadowEffect.effectDistance = new Vector2(1f, -1f);
    }
}
