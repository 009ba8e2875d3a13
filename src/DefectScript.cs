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

    // ── Label logic ───────────────────────────────────────────────────────

    [Header("Label Size")]
    public Vector2 labelPadding = new Vector2(6f, 4f);
    public Vector2 minLabelSize = new Vector2(20f, 12f);

    /// <summary>
    /// The renderer the label sits on: its pipe lane on a multi-lane run, otherwise the centre
    /// line.
    /// </summary>
    LineRenderer GetTargetRenderer()
    {
        if (drainLC == null) return null;

        if (drainLC.lineCount > 1 && targetLaneIndex >= 0 && drainLC.parallelLines != null &&
            targetLaneIndex < drainLC.parallelLines.Count && drainLC.parallelLines[targetLaneIndex] != null)
        {
            return drainLC.parallelLines[targetLaneIndex];
        }

        LineRenderer centre = drainLC.GetCentreLine();
        return centre != null ? centre : drainLC.GetComponent<LineRenderer>();
    }

    static Vector3 GetWorldPoint(LineRenderer lr, int index)
    {
        Vector3 p = lr.GetPosition(index);
        return lr.useWorldSpace ? p : lr.transform.TransformPoint(p);
    }

    /// <summary>
    /// Puts the label back at its saved segment and position along it. False when the host run,
    /// its renderer or the segment is missing.
    /// </summary>
    public bool RestorePositionOnTargetRenderer()
    {
        LineRenderer lr = GetTargetRenderer();
        if (lr == null || lr.positionCount < 2) return false;
        if (targetSegmentIndex < 0 || targetSegmentIndex >= lr.positionCount - 1) return false;

        Vector3 a = GetWorldPoint(lr, targetSegmentIndex);
        Vector3 b = GetWorldPoint(lr, targetSegmentIndex + 1);
        Vector3 pos = Vector3.Lerp(a, b, Mathf.Clamp01(targetSegmentT));
        pos.z = transform.position.z;
        transform.position = pos;
        UpdateLeaderLine();
        return true;
    }

    /// <summary>
    /// Keeps the label on its run after the run changed: it follows its saved segment and
    /// position; with forceReposition, or when that segment is gone, it moves to the nearest
    /// point of the run and records it.
    /// </summary>
    public void SnapDefectBackToLine(bool forceReposition)
    {
        if (drainLC == null) return;

        if (!forceReposition && RestorePositionOnTargetRenderer()) return;

        CaptureCurrentLinePosition();
        RestorePositionOnTargetRenderer();
    }

    /// <summary>
    /// Records the segment of the host run nearest to the label and its position along it.
    /// </summary>
    public void CaptureCurrentLinePosition()
    {
        if (drainLC != null && drainLC.lineCount <= 1) targetLaneIndex = -1;

        LineRenderer lr = GetTargetRenderer();
        if (lr == null || lr.positionCount < 2) return;

        Vector3 p = transform.position;
        float best = float.MaxValue;
        for (int i = 0; i < lr.positionCount - 1; i++)
        {
            Vector3 a = GetWorldPoint(lr, i);
            Vector3 b = GetWorldPoint(lr, i + 1);
            Vector2 ab = new Vector2(b.x - a.x, b.y - a.y);
            float lenSq = ab.sqrMagnitude;
            float t = lenSq > 0f ? Mathf.Clamp01(Vector2.Dot(new Vector2(p.x - a.x, p.y - a.y), ab) / lenSq) : 0f;
            Vector3 q = Vector3.Lerp(a, b, t);
            float d = new Vector2(p.x - q.x, p.y - q.y).sqrMagnitude;
            if (d < best)
            {
                best = d;
                targetSegmentIndex = i;
                targetSegmentT = t;
            }
        }
    }

    /// <summary>
    /// Fits the text box and its fill to the text, and redraws the leader line.
    /// </summary>
    public void UpdateSize()
    {
        TMP_InputField field = Textbox != null ? Textbox.GetComponentInChildren<TMP_InputField>() : null;
        if (field != null && field.textComponent != null)
        {
            string text = string.IsNullOrEmpty(field.text) ? " " : field.text;
            Vector2 preferred = field.textComponent.GetPreferredValues(text);
            Vector2 size = new Vector2(
                Mathf.Max(minLabelSize.x, preferred.x + labelPadding.x * 2f),
                Mathf.Max(minLabelSize.y, preferred.y + labelPadding.y * 2f));

            RectTransform boxRect = Textbox.GetComponent<RectTransform>();
            if (boxRect != null) boxRect.sizeDelta = size;

            RectTransform fillRect = TextBoxFill != null ? TextBoxFill.GetComponent<RectTransform>() : null;
            if (fillRect != null && fillRect != boxRect) fillRect.sizeDelta = size;
        }

        UpdateLeaderLine();
    }

    void UpdateLeaderLine()
    {
        if (LR == null) return;
        if (LR.positionCount < 2) LR.positionCount = 2;
        LR.SetPosition(0, transform.position);
        if (Textbox != null) LR.SetPosition(1, Textbox.transform.position);
    }

    /// <summary>
    /// Records an edit of the label (text, style, colour) for undo, against the state taken when
    /// the edit began (prevLabelData).
    /// </summary>
    public void RecordLabelEditAction(string actionName)
    {
        if (this == null) return;

        string newData = SaveLabelData();
        if (string.IsNullOrEmpty(newData)) return;

        UIServiceHub app = GlobalRefs.App != null ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        // Without a baseline nothing is recorded; the current state becomes the baseline.
        if (string.IsNullOrEmpty(prevLabelData))
        {
            prevLabelData = newData;
            return;
        }

        if (newData == prevLabelData) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload { oldData = prevLabelData, newData = newData };
            ActionManager.Instance.AddAction(string.IsNullOrEmpty(actionName) ? "[LineLabel] Edit" : actionName,
                ActionManager.ActionType.Edit, JsonUtility.ToJson(payload), "LineLabel");
        }
        prevLabelData = newData;
    }

    /// <summary>The label as its save record (DefectInfo JSON), or null without a save builder.</summary>
    public string SaveLabelData()
    {
        if (SaveBuildManagerNamespace.SaveBuildManager.Instance == null) return null;
        return SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveDefectToJson(this);
    }

    /// <summary>
    /// Removes the label from its run and destroys it; unless silent, the delete can be undone.
    /// </summary>
    public void DeleteDefect(bool silent)
    {
        if (!silent && ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[LineLabel] Delete", ActionManager.ActionType.Delete, SaveLabelData(), "LineLabel");
        }

        if (drainLC != null && drainLC.defects != null)
        {
            drainLC.defects.Remove(this);
        }

        UIServiceHub app = GlobalRefs.App != null ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        Destroy(gameObject);
    }
}
