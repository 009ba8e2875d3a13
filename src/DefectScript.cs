using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label (defect) placed on a drainage run: a marker on the run, a text box joined to it by a
/// leader line, and the lane, segment and position along the segment it sits at.
/// </summary>
public class DefectScript : MonoBehaviour
{
    [Header("Identity")]
    public string code;

    [Header("Parts")]
    public GameObject Textbox;
    public GameObject TextBoxFill;
    public LineRenderer LR;

    [Header("Host Run")]
    public lineController drainLC;
    public int targetLaneIndex = -1;
    public int targetSegmentIndex;
    public float targetSegmentT;

    [HideInInspector]
    public string prevLabelData;

    // ── Host run and position on it ───────────────────────────────────────

    public void SetDrainLC(lineController lc)
    {
        drainLC = lc;
    }

    /// <summary>Code of the host run, or an empty string without one.</summary>
    public string saveLinecode()
    {
        return drainLC != null ? drainLC.code : string.Empty;
    }

    public void RestoreLinePositionData(int laneIndex, int segmentIndex, float segmentT)
    {
        targetLaneIndex = laneIndex;
        targetSegmentIndex = segmentIndex;
        targetSegmentT = segmentT;
    }

    public int GetTargetLane()
    {
        return targetLaneIndex;
    }

    public int GetTargetSegmentIndex()
    {
        return targetSegmentIndex;
    }

    public float GetTargetSegmentT()
    {
        return targetSegmentT;
    }

    // ── Colours as "#RRGGBB" (the loader parses them as they are) ─────────

    public string GetBoxColourAsHex()
    {
        Image fill = TextBoxFill != null ? TextBoxFill.GetComponent<Image>() : null;
        return "#" + ColorUtility.ToHtmlStringRGB(fill != null ? fill.color : Color.white);
    }

    public string GetTextColorAsHex()
    {
        TMP_InputField field = Textbox != null ? Textbox.GetComponentInChildren<TMP_InputField>() : null;
        Color color = field != null && field.textComponent != null ? field.textComponent.color : Color.black;
        return "#" + ColorUtility.ToHtmlStringRGB(color);
    }

    // ── Label logic (issue #9) ────────────────────────────────────────────

    public bool RestorePositionOnTargetRenderer()
    {
        throw new System.NotImplementedException("#9");
    }

    public void SnapDefectBackToLine(bool forceReposition)
    {
        throw new System.NotImplementedException("#9");
    }

    public void CaptureCurrentLinePosition()
    {
        throw new System.NotImplementedException("#9");
    }

    public void UpdateSize()
    {
        throw new System.NotImplementedException("#9");
    }

    public void RecordLabelEditAction(string actionName)
    {
        throw new System.NotImplementedException("#9");
    }

    public string SaveLabelData()
    {
        throw new System.NotImplementedException("#9");
    }

    public void DeleteDefect(bool recordAction)
    {
        throw new System.NotImplementedException("#9");
    }
}
