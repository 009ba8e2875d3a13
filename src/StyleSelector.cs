using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A tile of the drainage library. Its GameObject is named after the style it places (or, for
/// MH and IC symbols, after the style without its _Filled/_Outline suffix).
/// </summary>
public class StyleSelector : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Style")]
    public DrainPlan.DrainStyle Style = DrainPlan.DrainStyle.None;
    public DrainPlan.DrainCategory Category;
    public string DisplayName = "";

    [Header("Visuals")]
    public Image icon;
    public GameObject selectedFrame;
    public GameObject pendingFrame;

    [Header("Selection Colours")]
    public Color selectedColor = new Color32(36, 107, 204, 255);      // 246BCC
    public Color currentSizeColor = new Color32(108, 108, 108, 255);  // 6C6C6C

    private DrainageLibraryManager library;
    private bool isSearchResult;

    private void OnEnable()
    {
        // Tiles register while shown, so the library refreshes only the tiles on screen; a panel
        // that opens later registers its tiles as they activate.
        library = DrainageLibraryManager.Instance != null
            ? DrainageLibraryManager.Instance
            : FindFirstObjectByType<DrainageLibraryManager>();

        if (library != null) library.RegisterSelector(this);
    }

    private void OnDisable()
    {
        if (library != null) library.UnregisterSelector(this);
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }

    /// <summary>Turns this tile into a search result for the given style.</summary>
    public void SetSearchResult(DrainPlan.DrainStyle style, string displayName, DrainPlan.DrainCategory category, Sprite sprite, Color iconColor)
    {
        isSearchResult = true;
        Style = style;
        DisplayName = displayName;
        Category = category;
        if (icon != null)
        {
            icon.sprite = sprite;
            icon.color = iconColor;
        }
    }

    // ── Library tile behaviour ────────────────────────────────────────────

    /// <summary>
    /// MH and IC tiles place the filled or the outline form of their symbol, following the
    /// library's variant buttons. Other tiles keep their one style.
    /// </summary>
    public void RefreshVariant(bool isOutlineMode)
    {
        if (Category != DrainPlan.DrainCategory.MH && Category != DrainPlan.DrainCategory.IC) return;

        // A library tile is named after the symbol; a search result carries a full style name, so
        // its suffix is dropped first.
        string baseName = isSearchResult
            ? Style.ToString().Replace("_Filled", "").Replace("_Outline", "")
            : gameObject.name;

        string suffix = isOutlineMode ? "_Outline" : "_Filled";
        // A tile whose name is already a full style (or no style) keeps what it has.
        if (!System.Enum.TryParse(baseName + suffix, out DrainPlan.DrainStyle variant)) return;

        Style = variant;

        if (icon != null)
        {
            var styleManager = FindFirstObjectByType<ChamberStyleManager>();
            Sprite sprite = styleManager != null ? styleManager.GetSpriteForStyle(variant, false) : null;
            if (sprite != null) icon.sprite = sprite;
        }
    }

    /// <summary>
    /// Marks the tile of the chosen style. In a style change the chamber's own style is marked in
    /// grey when the chamber has a custom size, since picking it again still resets that size.
    /// </summary>
    public void SetSelected(bool isSelected, bool isCurrentlySelected)
    {
        if (selectedFrame == null) return;

        selectedFrame.SetActive(isSelected);

        Image frame = selectedFrame.GetComponent<Image>();
        if (frame != null) frame.color = isCurrentlySelected ? currentSizeColor : selectedColor;
    }

    public void SetPendingSelected(bool isPending)
    {
        if (pendingFrame != null) pendingFrame.SetActive(isPending);
    }

    /// <summary>
    /// Back to a plain library tile when a search is cleared: its variant follows the library
    /// again.
    /// </summary>
    public void SetAsNormalLibraryItem()
    {
        isSearchResult = false;
        if (library != null) RefreshVariant(library.IsOutlineMode());
    }

    // ── Pointer ───────────────────────────────────────────────────────────

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
        if (library == null || Style == DrainPlan.DrainStyle.None) return;

        library.SelectStyle(Style);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (library == null || Style == DrainPlan.DrainStyle.None) return;

        library.ShowStylePreview(Style, DisplayName);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (library == null) return;

        library.ShowDefaultStylePreview();
    }
}
