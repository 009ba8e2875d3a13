using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tile of the drainage library. Its GameObject is named after the style it places (or, for
/// MH and IC symbols, after the style without its _Filled/_Outline suffix).
/// </summary>
public class StyleSelector : MonoBehaviour
{
    [Header("Style")]
    public DrainPlan.DrainStyle Style = DrainPlan.DrainStyle.None;
    public DrainPlan.DrainCategory Category;
    public string DisplayName = "";

    [Header("Visuals")]
    public Image icon;

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    /// <summary>Turns this tile into a search result for the given style.</summary>
    public void SetSearchResult(DrainPlan.DrainStyle style, string displayName, DrainPlan.DrainCategory category, Sprite sprite, Color iconColor)
    {
        Style = style;
        DisplayName = displayName;
        Category = category;
        if (icon != null)
        {
            icon.sprite = sprite;
            icon.color = iconColor;
        }
    }

    // ── Library tile behaviour (issue #5) ─────────────────────────────────

    public void RefreshVariant(bool isOutlineMode)
    {
        throw new System.NotImplementedException("#5");
    }

    public void SetSelected(bool isSelected, bool isCurrentlySelected)
    {
        throw new System.NotImplementedException("#5");
    }

    public void SetPendingSelected(bool isPending)
    {
        throw new System.NotImplementedException("#5");
    }

    public void SetAsNormalLibraryItem()
    {
        throw new System.NotImplementedException("#5");
    }
}
