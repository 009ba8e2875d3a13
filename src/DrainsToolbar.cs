using UnityEngine;

/// <summary>
/// The drainage tab of the toolbar: run preset cards, feature sewer type, and the entry points
/// that start, branch and split runs through the DrainageTool.
/// </summary>
public class DrainsToolbar : MonoBehaviour
{
    [Header("Styles")]
    public DrainPlan.StyleLibrary styleLibrary;

    [Header("Tabs")]
    public bool isCompact;
    public GameObject compactDrainTab;
    public GameObject defaultDrainTab;

    [Header("Features")]
    public DrainPlan.SewerType CurrentFeatureSewerType;

    /// <summary>
    /// Shows or hides the drain tab of the current layout (compact or default). The only caller
    /// passes (true, true); what the second flag selects is not known, so it is not used.
    /// </summary>
    public void SetDrainTabVisible(bool visible, bool immediate)
    {
        GameObject tab = isCompact ? compactDrainTab : defaultDrainTab;
        if (tab != null) tab.SetActive(visible);
    }

    // ── Runs (issue #4) ───────────────────────────────────────────────────

    public void StartRunFromPreset(DrainPlan.RunPreset preset)
    {
        throw new System.NotImplementedException("#4");
    }

    public void InitiateBranchFromNode(ChamberProperties node)
    {
        throw new System.NotImplementedException("#4");
    }

    public DrainPlan.DrainConfig BuildInsertNodeConfigFromLine(lineController line, Vector3 point)
    {
        throw new System.NotImplementedException("#4");
    }

    public void InsertNodeToLineAtPoint(OverlayLine overlay, Vector3 point, bool recordAction)
    {
        throw new System.NotImplementedException("#4");
    }

    public void ConnectPipeHelpPrompts(bool hasStartNode, bool isHoveringLine)
    {
        throw new System.NotImplementedException("#4");
    }

    public void DrainageHelpPrompts(bool show)
    {
        throw new System.NotImplementedException("#4");
    }

    public string GetFeatureSewerTypeText(DrainPlan.SewerType type, bool used)
    {
        throw new System.NotImplementedException("#4");
    }

    // ── Presets (issue #5) ────────────────────────────────────────────────

    public DrainPlan.RunPreset GetRunPresetForSewerType(DrainPlan.SewerType type)
    {
        throw new System.NotImplementedException("#5");
    }

    public DrainPlan.RunPreset BuildDefaultRunPreset(DrainPlan.SewerType type)
    {
        throw new System.NotImplementedException("#5");
    }

    public DrainPlan.LineConfig GetLineConfigForSewerType(DrainPlan.SewerType type)
    {
        throw new System.NotImplementedException("#5");
    }

    public void SavePresets()
    {
        throw new System.NotImplementedException("#5");
    }

    public void EditRunPreset(DrainPlan.RunPreset preset, RunPresetOption option)
    {
        throw new System.NotImplementedException("#5");
    }

    public void CreateNewCustomPreset()
    {
        throw new System.NotImplementedException("#5");
    }
}
