/*
 * Runs the drainage style picker window in two modes. In Place mode, choosing a style starts node
 * placement on the drainage tool with a run preset built from the toolbar's sewer type. In
 * ChangeStyle mode, a pending choice is confirmed onto the chamber open in the chamber properties
 * panel. Category panels, a filled/outline variant switch and a scored text search all feed one
 * selection state (currentStyle, pendingChangeStyle, originalChangeStyle), which RefreshSelection
 * pushes to every selector added through RegisterSelector. Category changes and search updates
 * resize the window from the active content height plus fixed header, search bar and footer
 * heights, and search results are spawned selectors that are destroyed when the query is cleared.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DrainageLibraryManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last instance to wake wins and other scripts can reach the manager
    /// without a reference.
    /// </summary>
    public static DrainageLibraryManager Instance;

    [Header("Window")]
    public GameObject libraryWindow;
    public TextMeshProUGUI windowTitleText;
    public GameObject footerButtonContainer;
    public GameObject footerDisplayTextContainer;
    public RectTransform footer;
    /// <summary>
    /// Footer height used in Place mode, where the footer shows preview text; ResizeLibraryWindow
    /// adds it to the window height.
    /// </summary>
    public float footerHeightDefault = 32.5f;
    /// <summary>
    /// Footer height used in ChangeStyle mode, where the footer holds the confirm button.
    /// </summary>
    public float footerHeightConfirm = 40f;

    [Header("Search")]
    public TMP_InputField searchField;
    public GameObject searchPanel;
    public ScrollRect searchScrollView;
    public Transform searchResultsContainer;
    public TextMeshProUGUI searchHeaderText;
    public GridLayoutGroup searchGrid;
    public GameObject searchResultPrefab;

    [Header("Category Buttons")]
    public Button MH_CategoryButton;
    public Button IC_CategoryButton;
    public Button Inlets_CategoryButton;
    public Button Fixtures_CategoryButton;
    public Button Storage_CategoryButton;
    public Button ControlnTreatment_CategoryButton;
    public Button Termination_CategoryButton;

    [Header("Varient Buttons")]
    public Button MH_FilledButton;
    public Button MH_OutlineButton;
    public Button IC_FilledButton;
    public Button IC_OutlineButton;

    [Header("Dropdown UI")]
    public CustomToggle catagoryDropDownInput;
    public TextMeshProUGUI dropdownLabel;
    public Image dropdownIcon;
    public Sprite listIcon;

    [Header("Category Panels")]
    public List<CategoryPanel> categoryPanels = new();

    [Header("styleDisplayText")]
    public TextMeshProUGUI styleDisplayText;

    [Header("action")]
    public Button changeStyleButton;

    [Header("Quick Add")]
    public int quickAddLimit = 12;

    [SerializeField]
    private UIServiceHub app;

    /// <summary>
    /// Style the chamber had when the ChangeStyle window was opened; None while in Place mode.
    /// </summary>
    private DrainPlan.DrainStyle originalChangeStyle = DrainPlan.DrainStyle.None;
    /// <summary>
    /// Style picked but not yet confirmed in ChangeStyle mode; None means nothing to confirm and
    /// keeps the change button disabled.
    /// </summary>
    private DrainPlan.DrainStyle pendingChangeStyle = DrainPlan.DrainStyle.None;
    /// <summary>
    /// True when the chamber's current size differs from its style's default size, which lets
    /// re-picking the original style count as a real change.
    /// </summary>
    private bool originalStyleHasCustomSize;

    /// <summary>
    /// Selectors refreshed on every variant or selection change; RegisterSelector keeps it free of
    /// duplicates.
    /// </summary>
    private readonly List<StyleSelector> selectors = new();
    /// <summary>
    /// Selectors spawned for the current search; ClearSearchItems destroys and empties them before
    /// each rebuild.
    /// </summary>
    private readonly List<StyleSelector> searchItems = new();
    /// <summary>
    /// Styles added through AddQuickStyle, unique and capped at quickAddLimit.
    /// </summary>
    private readonly List<DrainPlan.DrainStyle> quickAddStyles = new();

    public enum LibraryMode
    {
        Place,
        ChangeStyle
    }

    private LibraryMode libraryMode = LibraryMode.Place;
    private DrainPlan.DrainStyle currentStyle = DrainPlan.DrainStyle.None;
    private DrainPlan.DrainCategory currentCategory = DrainPlan.DrainCategory.MH;
    /// <summary>
    /// Category to return to when the search field is cleared, because BuildSearchResults
    /// overwrites currentCategory with MH while a query is shown.
    /// </summary>
    private DrainPlan.DrainCategory lastCategoryBeforeSearch;
    private bool pinned;
    private bool isOutlineMode = false;
    /// <summary>
    /// Public flag that makes SendStyleToTool apply styles to the current chamber and makes
    /// CloseLibrary rebuild the chamber properties panel.
    /// </summary>
    public bool isChangingStyle = false;
    /// <summary>
    /// Saved anchoring from before DockTopRight, restored by RestoreDock; only valid while isDocked
    /// is true.
    /// </summary>
    private Vector2 originalAnchoredPos;
    private Vector2 originalAnchorMin;
    private Vector2 originalAnchorMax;
    private Vector2 originalPivot;
    private bool isDocked;
    public bool IsPinned => pinned;

    [Serializable]
    public class CategoryPanel
    {
        public DrainPlan.DrainCategory category;
        public GameObject panel;
        public string displayName;
        public Sprite icon;
    }

    private void Awake() => Instance = this;

    /// <summary>
    /// Wires the search field, the variant buttons and the category buttons, then applies the
    /// starting variant colours and artwork. Missing buttons are skipped, but app is used without a
    /// check.
    /// </summary>
    private void Start()
    {
        if (searchField != null)
            searchField.onValueChanged.AddListener(UpdateSearch);

        // The MH and IC variant buttons share one isOutlineMode flag, so switching in either
        // category switches both.
        if (MH_FilledButton != null)
            MH_FilledButton.onClick.AddListener(() => SetVariantMode(false));

        if (MH_OutlineButton != null)
            MH_OutlineButton.onClick.AddListener(() => SetVariantMode(true));

        if (IC_FilledButton != null)
            IC_FilledButton.onClick.AddListener(() => SetVariantMode(false));

        if (IC_OutlineButton != null)
            IC_OutlineButton.onClick.AddListener(() => SetVariantMode(true));

        if (MH_CategoryButton != null)
            MH_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.MH));

        if (IC_CategoryButton != null)
            IC_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.IC));

        if (Inlets_CategoryButton != null)
            Inlets_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.Inlets));

        if (Fixtures_CategoryButton != null)
            Fixtures_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.Fixtures));

        if (Storage_CategoryButton != null)
            Storage_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.Storage));

        if (ControlnTreatment_CategoryButton != null)
            ControlnTreatment_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.ControlnTreatment));

        if (Termination_CategoryButton != null)
            Termination_CategoryButton.onClick.AddListener(() => SetCategory(DrainPlan.DrainCategory.Terminations));

        // A left click on the pen canvas closes the library, which in ChangeStyle mode also
        // rebuilds the chamber properties panel.
        app.penCanvas.OnPenCanvasLeftClickEvent += CloseLibrary;
        UpdateVariantButtons();
        UpdateSelectorVariants();
    }

    /// <summary>
    /// Adds a selector once, but always refreshes its artwork to the current filled/outline mode,
    /// even when it was already registered.
    /// </summary>
    public void RegisterSelector(StyleSelector selector)
    {
        if (!selectors.Contains(selector))
        {
            selectors.Add(selector);
        }

        selector.RefreshVariant(isOutlineMode);
    }

    public void UnregisterSelector(StyleSelector selector)
    {
        selectors.Remove(selector);
    }

    /// <summary>
    /// Acts as a toggle: when the window is already open it closes and returns; otherwise it opens
    /// in Place mode with the selection, search and change-style state reset.
    /// </summary>
    public void OpenLibrary()
    {
        if (libraryWindow.activeSelf)
        {
            CloseLibrary();
            return;
        }

        libraryMode = LibraryMode.Place;

        libraryWindow.SetActive(true);
        // Runs right after activation, so the window's rect is live when its width and height are
        // read for placement.
        PositionLibraryBesideDrainToolbar();
        if (windowTitleText != null)
            windowTitleText.text = "Drainage Library";

        if (footerButtonContainer != null)
            footerButtonContainer.SetActive(false);

        if (footerDisplayTextContainer != null)
            footerDisplayTextContainer.SetActive(true);

        // Clears the change-style state that an earlier ChangeStyle session may have left, so
        // Place mode starts with no highlight and isChangingStyle cannot redirect the next pick
        // onto a chamber.
        currentStyle = DrainPlan.DrainStyle.None;
        originalChangeStyle = DrainPlan.DrainStyle.None;
        pendingChangeStyle = DrainPlan.DrainStyle.None;
        isChangingStyle = false;

        if (searchField != null)
            searchField.text = "";

        // Both branches reapply currentCategory, which rebuilds the panel, resizes the window and
        // clears the search field.
        if (currentCategory == DrainPlan.DrainCategory.MH)
        {
            SetCategory(DrainPlan.DrainCategory.MH);
        }
        else
        {
            SetCategory(currentCategory);
        }
        // Runs after SetCategory, whose RefreshSelection would otherwise keep any leftover
        // highlight.
        ClearSelection();
        ShowDefaultStylePreview();
    }

    /// <summary>
    /// Opens the window in ChangeStyle mode for the chamber in the properties panel, placed over
    /// that panel, with the chamber's current style preselected and nothing pending.
    /// </summary>
    public void OpenLibrary(DrainPlan.DrainStyle style)
    {
        libraryMode = LibraryMode.ChangeStyle;
        libraryWindow.SetActive(true);

        // The window takes the properties panel's local position, raised by 40% of the panel's
        // height; for example, a 500-unit-tall panel at y 0 puts the window at y 200.
        RectTransform libraryRect = libraryWindow.GetComponent<RectTransform>();
        RectTransform chamberPropertiesRect = app.chamberPropertiesManager.ChamberPropertiesUI.GetComponent<RectTransform>();
        Vector3 windowPos = chamberPropertiesRect.localPosition;

        if (libraryRect != null && chamberPropertiesRect != null)
        {
            float height = chamberPropertiesRect.rect.height * 0.4f;
            windowPos.y = windowPos.y + height;
        }
        libraryWindow.transform.localPosition = windowPos;

        // The panel's rect is read before it is closed, so the position above is taken from the
        // open panel.
        app.chamberPropertiesManager.CloseChamberProperties(false);

        if (windowTitleText != null)
            windowTitleText.text = "Change Style";

        if (footerButtonContainer != null)
            footerButtonContainer.SetActive(true);

        if (footerDisplayTextContainer != null)
            footerDisplayTextContainer.SetActive(false);

        currentStyle = style;
        originalChangeStyle = style;
        pendingChangeStyle = DrainPlan.DrainStyle.None;

        // With no current chamber, originalStyleHasCustomSize keeps whatever value an earlier
        // session left.
        if(app.chamberPropertiesManager.CurrentChamber != null)
        {
            Vector2 currentSize = app.chamberPropertiesManager.CurrentChamber.chamberSize;
            originalStyleHasCustomSize = StyleSizeIsCustom(style, currentSize);
        }

        // Runs while pendingChangeStyle is None, so the change button starts disabled until a
        // different style is picked.
        UpdateChangeButtonState();
        // Set before SelectStyleInLibrary, so any SendStyleToTool call from here on targets the
        // chamber instead of starting placement.
        isChangingStyle = true;

        if (searchField != null)
            searchField.text = "";

        SelectStyleInLibrary(currentStyle);

    }

    /// <summary>
    /// In ChangeStyle mode, rebuilds the chamber properties panel that OpenLibrary(style) closed,
    /// then clears the flag so Place mode behaves normally.
    /// </summary>
    public void CloseLibrary()
    {
        if(isChangingStyle)
        {
            app.chamberPropertiesManager.InitChamberProperties(app.chamberPropertiesManager.CurrentChamber);
            isChangingStyle = false;
        }

        libraryWindow.SetActive(false);
    }

    /// <summary>
    /// Shows only the panel for the chosen category, styles the dropdown label and icon, resizes
    /// the window to that panel's height, and refreshes buttons and highlights. In ChangeStyle mode
    /// any pending pick is dropped first, since the panel it came from is being replaced.
    /// </summary>
    public void SetCategory(DrainPlan.DrainCategory category)
    {
        if (libraryMode == LibraryMode.ChangeStyle)
        {
            pendingChangeStyle = DrainPlan.DrainStyle.None;
        }

        currentCategory = category;
        // Stays 0 when no CategoryPanel matches, which leaves the window at header, search bar and
        // footer height only.
        float libraryHeight = 0f;

        foreach (var c in categoryPanels)
        {
            if (c.panel != null)
                c.panel.SetActive(c.category == category);

            if (c.category == category)
            {
                if (dropdownLabel != null)
                    dropdownLabel.text = c.displayName;

                // Icon width in UI units: 10 by default, 17 for Storage and 15 for
                // ControlnTreatment. The label's left offset follows it, so Storage gives 17 + 7.5
                // = 24.5.
                float iconWidth = 10f;
                if (category == DrainPlan.DrainCategory.Storage)
                    iconWidth = 17f;

                if (category == DrainPlan.DrainCategory.ControlnTreatment)
                    iconWidth = 15f;
                
                if (dropdownIcon != null && c.icon != null)
                {
                    dropdownIcon.sprite = c.icon;

                    RectTransform iconRect = dropdownIcon.GetComponent<RectTransform>();
                    if (iconRect != null)
                    {
                        Vector2 size = iconRect.sizeDelta;
                        size.x = iconWidth;
                        iconRect.sizeDelta = size;
                    }

                    // The Fixtures icon is left white; every other category icon is tinted dark
                    // grey (45, 47, 52).
                    dropdownIcon.color = category == DrainPlan.DrainCategory.Fixtures ? Color.white : (Color)new Color32(45, 47, 52, 255);
                }

                if (dropdownLabel != null)
                {
                    RectTransform textRect = dropdownLabel.GetComponent<RectTransform>();
                    if (textRect != null)
                    {
                        Vector2 offsetMin = textRect.offsetMin;
                        offsetMin.x = iconWidth + 7.5f;
                        textRect.offsetMin = offsetMin;
                    }
                }

                // The active panel's own height becomes the window's content height.
                libraryHeight = c.panel.GetComponent<RectTransform>().sizeDelta.y;
            }
        }

        ResizeLibraryWindow(libraryHeight);

        if (catagoryDropDownInput != null)
                catagoryDropDownInput.isOn = false;

        UpdateSelectorVariants();
        // Set before the search field is cleared. If clearing raises onValueChanged, the
        // UpdateSearch listener restores lastCategoryBeforeSearch, so it must already name the
        // category chosen here rather than an older one.
        lastCategoryBeforeSearch = category;
        searchField.text = "";

        UpdateCategoryButtons(category);
        UpdateChangeButtonState();
        RefreshSelection();

        if (libraryMode == LibraryMode.Place)
        {
            ShowDefaultStylePreview();
        }
    }

    /// <summary>
    /// Maps a category to its button field; categories without a button return null, and callers
    /// skip them.
    /// </summary>
    private Button GetCategoryButton(DrainPlan.DrainCategory category)
    {
        switch (category)
        {
            case DrainPlan.DrainCategory.MH: return MH_CategoryButton;
            case DrainPlan.DrainCategory.IC: return IC_CategoryButton;
            case DrainPlan.DrainCategory.Inlets: return Inlets_CategoryButton;
            case DrainPlan.DrainCategory.Fixtures: return Fixtures_CategoryButton;
            case DrainPlan.DrainCategory.Storage: return Storage_CategoryButton;
            case DrainPlan.DrainCategory.ControlnTreatment: return ControlnTreatment_CategoryButton;
            case DrainPlan.DrainCategory.Terminations: return Termination_CategoryButton;
            default: return null;
        }
    }

    /// <summary>
    /// Disables the active category's button, except for MH, which stays clickable while active. MH
    /// is also the category that BuildSearchResults switches to while a query shows "All
    /// Categories".
    /// </summary>
    private void UpdateCategoryButtons(DrainPlan.DrainCategory activeCategory)
    {
        DrainPlan.DrainCategory[] categories =
        {
            DrainPlan.DrainCategory.MH,
            DrainPlan.DrainCategory.IC,
            DrainPlan.DrainCategory.Inlets,
            DrainPlan.DrainCategory.Fixtures,
            DrainPlan.DrainCategory.Storage,
            DrainPlan.DrainCategory.ControlnTreatment,
            DrainPlan.DrainCategory.Terminations
        };

        foreach (var category in categories)
        {
            Button button = GetCategoryButton(category);
            if (button == null)
                continue;

            bool shouldStayDisabled = category == activeCategory && activeCategory != DrainPlan.DrainCategory.MH;
            button.interactable = !shouldStayDisabled;
        }
    }

    public DrainPlan.DrainCategory GetCurrentCategory()
    {
        return currentCategory;
    }

    /// <summary>
    /// Switches every selector between filled and outline artwork. In ChangeStyle mode the pending
    /// pick is dropped, because it named the other variant.
    /// </summary>
    public void SetVariantMode(bool outline)
    {
        isOutlineMode = outline;

        if (libraryMode == LibraryMode.ChangeStyle)
        {
            pendingChangeStyle = DrainPlan.DrainStyle.None;
        }

        UpdateVariantButtons();
        UpdateSelectorVariants();
        UpdateChangeButtonState();
        RefreshSelection();

    }

    public bool IsOutlineMode() => isOutlineMode;

    private void UpdateSelectorVariants()
    {
        foreach (var selector in selectors)
        {
            selector.RefreshVariant(isOutlineMode);
        }
    }

    private void UpdateVariantButtons()
    {
        bool filledActive = !isOutlineMode;
        bool outlineActive = isOutlineMode;

        ApplyVariantButtonStyle(MH_FilledButton, filledActive);
        ApplyVariantButtonStyle(MH_OutlineButton, outlineActive);
        ApplyVariantButtonStyle(IC_FilledButton, filledActive);
        ApplyVariantButtonStyle(IC_OutlineButton, outlineActive);
    }

    /// <summary>
    /// Paints a variant button blue with a white label when active, or white with a black label
    /// when not. Every ColorBlock state gets the same colour, so hovering or pressing does not
    /// change the look.
    /// </summary>
    private void ApplyVariantButtonStyle(Button btn, bool active)
    {
        if (!btn) return;

        Color activeBg = new Color(0.16f, 0.46f, 0.84f, 1f);
        Color inactiveBg = Color.white;

        Color activeFg = Color.white;
        Color inactiveFg = Color.black;

        Color bg = active ? activeBg : inactiveBg;
        Color fg = active ? activeFg : inactiveFg;

        var colors = btn.colors;
        colors.normalColor = bg;
        colors.highlightedColor = bg;
        colors.pressedColor = bg;
        colors.selectedColor = bg;
        btn.colors = colors;

        // The label is expected at the second child of the button's first child; other layouts
        // keep the background change and skip the label colour.
        Transform wrapper = btn.transform.childCount > 0 ? btn.transform.GetChild(0) : null;
        if (wrapper == null) return;

        if (wrapper.childCount > 1)
        {
            var label = wrapper.GetChild(1).GetComponent<TextMeshProUGUI>();
            if (label)
                label.color = fg;
        }
    }

    /// <summary>
    /// Applies the pending style, or falls back to the original style when nothing is pending.
    /// Reapplying the original sends it to the chamber unchanged; None on both sides does nothing.
    /// </summary>
    public void ConfirmStyleChange()
    {
        DrainPlan.DrainStyle styleToSend = pendingChangeStyle != DrainPlan.DrainStyle.None
            ? pendingChangeStyle
            : originalChangeStyle;

        if (styleToSend == DrainPlan.DrainStyle.None) return;

        SendStyleToTool(styleToSend, false);
    }

    /// <summary>
    /// In ChangeStyle mode this only records the pick and updates the highlight and change button.
    /// In Place mode it highlights the style and starts placement at once.
    /// </summary>
    public void SelectStyle(DrainPlan.DrainStyle style)
    {
        if (libraryMode == LibraryMode.ChangeStyle)
        {
            // Re-picking the original style counts as a change only when the chamber has a custom
            // size; in that case the pick becomes pending and can be confirmed.
            if (style == originalChangeStyle && !originalStyleHasCustomSize)
            {
                // clears preview highlight
                pendingChangeStyle = DrainPlan.DrainStyle.None;
            }
            else
            {
                // keeps normal selection highlight only
                pendingChangeStyle = style;
            }

            currentStyle = style;
            UpdateChangeButtonState();
            RefreshSelection();
            return;
        }

        currentStyle = style;
        RefreshSelection();

        SendStyleToTool(style, false);
    }

    /// <summary>
    /// Turns off both highlight states on every registered selector without touching currentStyle.
    /// </summary>
    private void ClearSelection()
    {
        foreach (var s in selectors)
        {
            s.SetSelected(false, false);
        }
    }
    /// <summary>
    /// Sets two highlight layers on every selector. In Place mode only the exact currentStyle is
    /// selected. In ChangeStyle mode the original style is always marked, with its second flag set
    /// only when its size is custom, and the pending style gets a separate pending highlight unless
    /// it repeats an unmodified original.
    /// </summary>
    private void RefreshSelection()
    {
        foreach (var selector in selectors)
        {
            bool isExactSelected = false;
            bool isPendingSelected = false;
            bool isCurrentlySelected = false;

            if (libraryMode == LibraryMode.ChangeStyle)
            {
                isExactSelected = SelectorMatchesExactStyle(selector, originalChangeStyle);
                isCurrentlySelected = isExactSelected && originalStyleHasCustomSize;
                isPendingSelected =
                    pendingChangeStyle != DrainPlan.DrainStyle.None &&
                                        (pendingChangeStyle != originalChangeStyle || originalStyleHasCustomSize) &&
                                        SelectorMatchesExactStyle(selector, pendingChangeStyle);
            }
            else
            {
                isExactSelected = SelectorMatchesExactStyle(selector, currentStyle);
            }

            selector.SetSelected(isExactSelected, isCurrentlySelected);
            selector.SetPendingSelected(isPendingSelected);
        }
    }

    /// <summary>
    /// A style of None never matches, so nothing is highlighted while no style is chosen.
    /// </summary>
    private bool SelectorMatchesExactStyle(StyleSelector selector, DrainPlan.DrainStyle style)
    {
        if (selector == null || style == DrainPlan.DrainStyle.None)
            return false;

        return selector.Style == style;
    }

    public DrainPlan.DrainStyle GetCurrentStyle()
    {
        return currentStyle;
    }

    /// <summary>
    /// Listener for the search field. A non-blank query hides every category panel and shows ranked
    /// results; a blank one destroys the results and restores the last category.
    /// </summary>
    public void UpdateSearch(string query)
    {
        bool hasQuery = !string.IsNullOrWhiteSpace(query);

        // Once the first keystroke has switched currentCategory to MH, later keystrokes skip this,
        // so the category remembered before the search survives.
        if (hasQuery && currentCategory != DrainPlan.DrainCategory.MH)
            lastCategoryBeforeSearch = currentCategory;

        searchPanel.SetActive(hasQuery);

        foreach (var c in categoryPanels)
        {
            if (c.panel != null)
                c.panel.SetActive(!hasQuery && c.category == currentCategory);
        }

        if (hasQuery)
        {
            BuildSearchResults(query.ToLower());
        }
        else
        {
            // Restores the normal look of the library selectors, which the search may have
            // changed.
            ClearSearchItems();

            foreach (var selector in selectors)
            {
                selector.SetVisible(true);
                selector.SetAsNormalLibraryItem();
            }

            // Both branches yield lastCategoryBeforeSearch, so the category shown before the
            // search comes back.
            DrainPlan.DrainCategory restoreCategory = lastCategoryBeforeSearch != DrainPlan.DrainCategory.MH
                ? lastCategoryBeforeSearch
                : DrainPlan.DrainCategory.MH;
            SetCategory(restoreCategory);

            // Snap back to the restored category's panel height
            foreach (var c in categoryPanels)
            {
                if (c.category == restoreCategory && c.panel != null)
                {
                    ResizeLibraryWindow(c.panel.GetComponent<RectTransform>().sizeDelta.y);
                    break;
                } 
            }

            UpdateCategoryButtons(restoreCategory);
        }
    }

    /// <summary>
    /// Rebuilds the result grid: scores every library selector against the lowercased query, sorts
    /// by score, and spawns one result per selector whose object name parses to a style. The
    /// category dropdown is relabelled "All Categories" while results show.
    /// </summary>
    private void BuildSearchResults(string query)
    {
        ClearSearchItems();

        // 1. Switch back to MH Category
        currentCategory = DrainPlan.DrainCategory.MH;
        UpdateCategoryButtons(DrainPlan.DrainCategory.MH);

        if (dropdownLabel != null)
        {
            dropdownLabel.text = "All Categories";
        }

        if (dropdownIcon != null)
        {
            dropdownIcon.sprite = listIcon;
        }

        // 2. Reset scroll to top always before rebuilding results
        if (searchScrollView != null)
            searchScrollView.verticalNormalizedPosition = 1f;

        // Includes inactive panels, so every category is searched, not only the visible one.
        StyleSelector[] allSelectors =
            libraryWindow.GetComponentsInChildren<StyleSelector>(true);

        var chamberStyleManager = UnityEngine.Object.FindFirstObjectByType<ChamberStyleManager>();

        List<(StyleSelector selector, int score)> matches = new();

        // Track names to avoid adding the same style twice from different panels
        HashSet<string> addedNames = new();

        foreach (StyleSelector selector in allSelectors)
        {
            // Skip selectors already inside the search results container
            if (selector.transform.parent == searchResultsContainer)
                continue;

            string objectName = selector.gameObject.name;
            if (addedNames.Contains(objectName)) continue;

            addedNames.Add(objectName);

            int score = GetMatchScore(selector, query);

            if (score > 0)
                matches.Add((selector, score));
        }

        // Highest score first; List.Sort is not stable, so selectors with equal scores can come
        // out in any order.
        matches.Sort((a, b) => b.score.CompareTo(a.score));

        if (searchHeaderText != null)
            searchHeaderText.text = $"Search Results ({matches.Count})";

        foreach (var match in matches)
        {
            StyleSelector selector = match.selector;
            string originalName = selector.gameObject.name;

            DrainPlan.DrainStyle parsedStyle = DrainPlan.DrainStyle.None;

            // An MH or IC object name that is not a style on its own is retried with the current
            // variant suffix; for example, "MH_Square" in outline mode is tried as
            // "MH_Square_Outline".
            if (!Enum.TryParse(originalName, out parsedStyle) || parsedStyle == DrainPlan.DrainStyle.None)
            {
                // Try variant suffix as fallback for symbol-based styles
                if (selector.Category == DrainPlan.DrainCategory.MH || selector.Category == DrainPlan.DrainCategory.IC)
                {
                    string suffix = isOutlineMode ? "_Outline" : "_Filled";
                    Enum.TryParse(originalName + suffix, out parsedStyle);
                }
            }

            if (parsedStyle != DrainPlan.DrainStyle.None)
            {
                GameObject obj = Instantiate(searchResultPrefab, searchResultsContainer);
                StyleSelector newSelector = obj.GetComponent<StyleSelector>();

                // The result sprite comes from the first ChamberStyleManager found in the scene,
                // or null if none exists. Outfall instead uses the UI_Outfall sprite from app's
                // style manager.
                var searchSprite = chamberStyleManager?.GetSpriteForStyle(parsedStyle, false);

                if (parsedStyle == DrainPlan.DrainStyle.Outfall)
                    searchSprite = app.chamberStyleManager.UI_Outfall;
                
                Color iconColor = Color.white;
                // The result keeps the source selector's icon tint, or white when the source has
                // no icon.
                if (selector.icon != null) iconColor = selector.icon.color;

                newSelector.SetSearchResult(parsedStyle, selector.DisplayName, selector.Category, searchSprite, iconColor);
                searchItems.Add(newSelector);
            }
        }

        ResizeSearchPanel();
    }

    /// <summary>
    /// Ranks a selector against a lowercased query. An exact display or object name scores a flat
    /// 1000. Otherwise prefix, substring, category, subsequence and keyword-map matches add up. For
    /// "gul" against display name "yard gully", object "yardgully", category "inlets": 300 + 60 +
    /// 40, plus 60 as half the "gully" key's terms, plus 40 for the "gully" term under "inlet",
    /// gives 500, then 50 - 10 characters adds 40 for 540.
    /// </summary>
    private int GetMatchScore(StyleSelector selector, string query)
    {
        string objectName = selector.gameObject.name.ToLower();
        string displayName = selector.DisplayName.ToLower();
        string category = selector.Category.ToString().ToLower();

        int score = 0;

        if (displayName == query || objectName == query) return 1000;
        // A prefix hit outranks a mere substring hit, and display-name hits outrank object-name
        // hits at each level.
        if (displayName.StartsWith(query)) score += 500;
        else if (objectName.StartsWith(query)) score += 400;

        if (displayName.Contains(query)) score += 300;
        else if (objectName.Contains(query)) score += 200;

        if (category.Contains(query)) score += 150;

        if (FuzzyMatch(displayName, query)) score += 60;
        if (FuzzyMatch(objectName, query)) score += 40;

        // A query that is itself a keyword key adds the full term score.
        if (keywordMap.TryGetValue(query, out var terms))
        {
            score += ScoreKeywordTerms(terms, displayName, objectName, category);
        }

        foreach (var pair in keywordMap)
        {
            // Keys that merely start with the query add half their term score, so partially typed
            // keywords still rank related styles.
            if (pair.Key.StartsWith(query) && pair.Key != query)
            {
                score += ScoreKeywordTerms(pair.Value, displayName, objectName, category) / 2;
            }

            // Any keyword term containing the query adds 40 when the selector's names or category
            // contain that term's key.
            foreach (string term in pair.Value)
            {
                var t = term.ToLower();
                if (t.StartsWith(query) || t.Contains(query))
                {
                    if (displayName.Contains(pair.Key) || objectName.Contains(pair.Key) || category.Contains(pair.Key))
                        score += 40;
                }
            }
        }

        // The length bonus only lifts selectors that already matched, favouring shorter display
        // names; names of 50 or more characters get nothing.
        if (score > 0)
            score += Mathf.Max(0, 50 - displayName.Length);

        return score;
    }

    /// <summary>
    /// Sums weighted substring hits for each lowercased term: 120 for the category, 100 for the
    /// display name and 80 for the style's object name. For example, the term "inlets" against
    /// category "inlets" scores 120.
    /// </summary>
    private int ScoreKeywordTerms(List<string> terms, string displayName, string styleName, string category)
    {
        int score = 0;

        foreach (string rawTerm in terms)
        {
            string term = rawTerm.ToLower();

            if (category.Contains(term)) score += 120;
            if (displayName.Contains(term)) score += 100;
            if (styleName.Contains(term)) score += 80;
        }

        return score;
    }

    /// <summary>
    /// Reports whether the query's characters appear in order within source, gaps allowed. "mhl"
    /// matches "manhole" through m, h and l; an empty query always matches.
    /// </summary>
    private bool FuzzyMatch(string source, string query)
    {
        int queryIndex = 0;

        foreach (char c in source)
        {
            if (queryIndex < query.Length && c == query[queryIndex])
            {
                queryIndex++;
            }
        }

        return queryIndex == query.Length;
    }

    /// <summary>
    /// Each spawned result is removed from selectors before its object is destroyed, so later
    /// refresh loops do not keep a destroyed entry.
    /// </summary>
    private void ClearSearchItems()
    {
        foreach (StyleSelector item in searchItems)
        {
            if (item != null)
            {
                UnregisterSelector(item);
                Destroy(item.gameObject);
            }
        }

        searchItems.Clear();

        if (searchHeaderText != null)
            searchHeaderText.text = "Search Results (0)";
    }

    /// <summary>
    /// Sizes the results container so the scroll view covers all rows, while the window itself uses
    /// a fixed 88.5 content height. With a 300-wide grid, 90-wide cells and 10 spacing, (300 + 10)
    /// / (90 + 10) floors to 3 columns, so 7 results need 3 rows.
    /// </summary>
    private void ResizeSearchPanel()
    {
        if (searchPanel == null) return;

        int count = searchItems.Count;

        if (searchHeaderText != null)
            searchHeaderText.text = $"Search Results ({count})";

        if (searchGrid != null)
        {
            int columns = Mathf.Max(1, Mathf.FloorToInt(
                (searchGrid.GetComponent<RectTransform>().rect.width + searchGrid.spacing.x)
                / (searchGrid.cellSize.x + searchGrid.spacing.x)));

            int rows = Mathf.CeilToInt((float)count / columns);

            // Rows times cell height plus the gaps between rows; 3 rows of 90 with 10 spacing give
            // 290, and the container adds 10 for 300.
            float resultsHeight = rows * searchGrid.cellSize.y + Mathf.Max(0, rows - 1) * searchGrid.spacing.y;

            RectTransform container = searchResultsContainer.GetComponent<RectTransform>();
            container.sizeDelta = new Vector2(container.sizeDelta.x, resultsHeight + 10f);
        }

        float searchPanelHeight = 88.5f;

        RectTransform panel = searchPanel.GetComponent<RectTransform>();
        panel.sizeDelta = new Vector2(panel.sizeDelta.x, searchPanelHeight);

        ResizeLibraryWindow(searchPanelHeight);
    }

    /// <summary>
    /// Returns false without changing anything when the style is already listed or the list is
    /// full.
    /// </summary>
    public bool AddQuickStyle(DrainPlan.DrainStyle style)
    {
        if (quickAddStyles.Contains(style))
            return false;

        if (quickAddStyles.Count >= quickAddLimit)
            return false;

        quickAddStyles.Add(style);
        return true;
    }

    public void RemoveQuickStyle(DrainPlan.DrainStyle style)
    {
        quickAddStyles.Remove(style);
    }

    /// <summary>
    /// Returns the live list, so changes made by callers alter the stored quick styles.
    /// </summary>
    public List<DrainPlan.DrainStyle> GetQuickStyles() => quickAddStyles;

    //sending to drainage tool
    public void SendStyleToTool(DrainPlan.DrainStyle style, bool isQuickAdd = false)
    {
        if (isChangingStyle && !isQuickAdd)
        {
            // CloseLibrary runs while isChangingStyle is still true, so it rebuilds the properties
            // panel and clears the flag; the panel is then rebuilt again for the current chamber.
            app.chamberPropertiesManager.SetChamberStyle(style, false, false);
            CloseLibrary();
            app.chamberPropertiesManager.InitChamberProperties(app.chamberPropertiesManager.CurrentChamber);
            return;
        }

        var sewerType = app.drainToolbar.CurrentFeatureSewerType;
        
        // An Auto or None toolbar setting takes the style's own configured sewer type, and falls
        // back to Foul when the style has none or is unconfigured.
        if (sewerType is DrainPlan.SewerType.Auto or DrainPlan.SewerType.None)
        {
            var config = app.drainToolbar.styleLibrary.GetStyle(style);
            if (config != null && config.sewerType is not (DrainPlan.SewerType.Auto or DrainPlan.SewerType.None))
            {
                sewerType = config.sewerType;
            }
            else
            {
                sewerType = DrainPlan.SewerType.Foul;
            }
        }

        // One last safety net — if still invalid, bail early with a clear error
        if (sewerType is DrainPlan.SewerType.None or DrainPlan.SewerType.Auto)
        {
            Debug.LogError($"[DrainageLibrary] Could not resolve valid sewer type for style {style}.");
            return;
        }

        var preset = app.drainToolbar.GetRunPresetForSewerType(sewerType);

        // If no preset found for that sewer type, build a default one

        if (preset == null)
        {
            Debug.LogWarning($"[DrainageLibrary] No preset found for {sewerType}, falling back to default.");
            preset = app.drainToolbar.BuildDefaultRunPreset(sewerType);
        }

        if (preset == null)
        {
            Debug.LogError($"[DrainageLibrary] Could not build fallback preset for {sewerType}. Style: {style}");
            return;
        }

        // Override preset with exact style selected in library
        var modifiedPreset = new DrainPlan.RunPreset(
            preset.presetName,
            DrainPlan.PlacementType.NodeOnly,
            style,
            preset.sewerType,
            preset.lineConfig
        );

        modifiedPreset.chamberSizeMM = preset.chamberSizeMM;
        modifiedPreset.chamberColor = preset.chamberColor;

        app.drainageTool.StartNodePlacement(modifiedPreset);
        // Drawing with the shape tool is turned off while node placement runs.
        if (app.shapeTool) app.shapeTool.AllowDraw = false;
        app.layerscript?.ResetDrainageToggle();

        CloseLibrary();
    }

    /// <summary>
    /// Puts the window 20 units right of the drain toolbar tab, compact or default, measured from
    /// the parent's left edge. The calculation treats the parent's centre as the anchor and assumes
    /// a centred pivot. With a 1920-wide parent, a 60-wide tab and a 320-wide window: -960 + 60 +
    /// 20 + 160 = -720.
    /// </summary>
    private void PositionLibraryBesideDrainToolbar()
    {
        RectTransform libraryRect = libraryWindow.GetComponent<RectTransform>();
        RectTransform parentRect = libraryRect.parent as RectTransform;

        if (libraryRect == null || parentRect == null || app == null || app.drainToolbar == null)
            return;

        RectTransform toolbarRect = null;

        if (app.drainToolbar.isCompact && app.drainToolbar.compactDrainTab != null)
        {
            toolbarRect = app.drainToolbar.compactDrainTab.GetComponent<RectTransform>();
        }
        else if (app.drainToolbar.defaultDrainTab != null)
        {
            toolbarRect = app.drainToolbar.defaultDrainTab.GetComponent<RectTransform>();
        }

        if (toolbarRect == null)
            return;

        float gap = 20f;

        float drainTabWidth = toolbarRect.rect.width;

        float canvasLeftEdge = -parentRect.rect.width * 0.5f;
        float libraryWidth = libraryRect.rect.width;

        float libraryX = canvasLeftEdge + drainTabWidth + gap + libraryWidth * 0.5f;

        // Half the window's height as anchored y, which places its bottom edge on the anchor line
        // under a centred pivot.
        float libraryY = libraryRect.rect.height * 0.5f;

        libraryRect.anchoredPosition = new Vector2(libraryX, libraryY);
    }

    /// <summary>
    /// Saves the current anchors, pivot and position, then pins the window's top-right corner 10
    /// units inside the parent's. The isDocked guard keeps a second call from overwriting the saved
    /// values with the docked ones.
    /// </summary>
    public void DockTopRight()
    {
        if (isDocked) return;

        RectTransform rect = libraryWindow.GetComponent<RectTransform>();
        if (!rect) return;

        originalAnchoredPos = rect.anchoredPosition;
        originalAnchorMin = rect.anchorMin;
        originalAnchorMax = rect.anchorMax;
        originalPivot = rect.pivot;

        // Move to top-right
        rect.anchorMin = new Vector2(1, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(1, 1);
        rect.anchoredPosition = new Vector2(-10, -10);

        isDocked = true;
    }

    /// <summary>
    /// Puts back exactly what DockTopRight saved; does nothing unless docked.
    /// </summary>
    public void RestoreDock()
    {
        if (!isDocked) return;

        RectTransform rect = libraryWindow.GetComponent<RectTransform>();
        if (!rect) return;

        rect.anchorMin = originalAnchorMin;
        rect.anchorMax = originalAnchorMax;
        rect.pivot = originalPivot;
        rect.anchoredPosition = originalAnchoredPos;

        isDocked = false;
    }

    /// <summary>
    /// Sets the window height to 32.5 header + 40 search bar + content + footer, and shows the
    /// footer part for the current mode. Content of 200 in Place mode with a 32.5 footer gives 305.
    /// </summary>
    private void ResizeLibraryWindow(float contentHeight)
    {
        RectTransform rect = libraryWindow?.GetComponent<RectTransform>();
        if (rect == null) return;

        bool isConfirmMode = libraryMode == LibraryMode.ChangeStyle;

        float footerHeight = isConfirmMode
            ? footerHeightConfirm
            : footerHeightDefault;

        if (footerButtonContainer != null)
            footerButtonContainer.SetActive(isConfirmMode);

        if (footerDisplayTextContainer != null)
            footerDisplayTextContainer.SetActive(!isConfirmMode);

       if (footer != null)
            footer.sizeDelta = new Vector2(footer.sizeDelta.x, footerHeight);
       

       float headerHeight    = 32.5f;
       float searchBarHeight = 40f;

        rect.sizeDelta = new Vector2(
            rect.sizeDelta.x,
            headerHeight + searchBarHeight + contentHeight + footerHeight
        );
    }

    /// <summary>
    /// Puts panel beside target at the target's height: on the right with spacing when it fits
    /// inside the canvas's right edge, otherwise on the left. On a 1920-wide canvas, a 100-wide
    /// target at x 700 with a 300-wide panel needs 1060 &gt; 960, so the panel goes left at 650 -
    /// 10 - 150 = 490.
    /// </summary>
    public static void PlaceBeside(RectTransform target, RectTransform panel, RectTransform canvas, float spacing = 10f)
    {
        float canvasRightEdge = canvas.rect.width * 0.5f;

        float targetRightX = target.localPosition.x + (target.rect.width * 0.5f);
        float targetLeftX = target.localPosition.x - (target.rect.width * 0.5f);
        float panelWidth = panel.rect.width;

        float xPos;

        if (targetRightX + spacing + panelWidth <= canvasRightEdge)
        {
            xPos = targetRightX + spacing + (panelWidth * 0.5f);
        }
        else
        {
            xPos = targetLeftX - spacing - (panelWidth * 0.5f);
        }

        float yPos = target.localPosition.y;
        panel.localPosition = new Vector3(xPos, yPos, 0f);
    }

    /// <summary>
    /// Compares the chamber's size with the style library's default size for that style, per axis,
    /// using Mathf.Approximately. A style missing from the library never counts as custom.
    /// </summary>
    private bool StyleSizeIsCustom(DrainPlan.DrainStyle style, Vector2 currentSizeMM)
    {
        var config = app.drainToolbar.styleLibrary.GetStyle(style);
        if (config == null)
            return false;

        Vector2 defaultSizeMM = config.styleSizeMM;

        return !Mathf.Approximately(defaultSizeMM.x, currentSizeMM.x) ||
               !Mathf.Approximately(defaultSizeMM.y, currentSizeMM.y);
    }

    private void UpdateChangeButtonState()
    {
        if (changeStyleButton != null)
        {
            changeStyleButton.interactable = (pendingChangeStyle != DrainPlan.DrainStyle.None);
        }
    }
    /// <summary>
    /// Brings the library to a style's category and variant, then highlights it one frame later.
    /// None resets to filled MH with nothing selected.
    /// </summary>
    public void SelectStyleInLibrary(DrainPlan.DrainStyle style)
    {
        currentStyle = style;

        if (style == DrainPlan.DrainStyle.None)
        {
            isOutlineMode = false;
            UpdateVariantButtons();
            UpdateSelectorVariants();
            SetCategory(DrainPlan.DrainCategory.MH);
            ClearSelection();
            UpdateChangeButtonState();
            return;
        }

        string styleName = style.ToString();

        // The variant is taken from the style name's suffix; styles without one leave the current
        // mode as it is.
        if (styleName.EndsWith("_Outline"))
        {
            SetVariantMode(true);
        }
        else if (styleName.EndsWith("_Filled"))
        {
            SetVariantMode(false);
        }

        StyleSelector selector = FindSelectorForStyle(style);

        if (selector != null)
        {
            SetCategory(selector.Category);
        }

        // Deferred so the highlight is applied after SetCategory has activated the target panel.
        StartCoroutine(SelectStyleNextFrame());
    }

    private IEnumerator SelectStyleNextFrame()
    {
        yield return null; // wait one frame for UI activation / layout

        RefreshSelection();
    }

    /// <summary>
    /// Matches the first library selector whose object name is a prefix of the style name, so
    /// "MH_Square_Outline" finds a selector named "MH_Square".
    /// </summary>
    public StyleSelector FindSelectorForStyle(DrainPlan.DrainStyle style)
    {
        string styleName = style.ToString();

        // Find selector in library, NOT search results
        return libraryWindow.GetComponentsInChildren<StyleSelector>(true)
            .FirstOrDefault(s =>
                styleName.StartsWith(s.gameObject.name) &&
                s.transform.parent != searchResultsContainer);
    }

    private const string DefaultStyleFooterText = "Select a style\n<color=#6C6C6C><size=70%>Hover over a style to preview details</size></color>";
    /// <summary>
    /// In Place mode, resets the footer preview to the prompt text; rich text is enabled so its
    /// colour and size tags render.
    /// </summary>
    public void ShowDefaultStylePreview()
    {
        if (libraryMode != LibraryMode.Place)
            return;

        if (styleDisplayText == null)
            return;

        styleDisplayText.richText = true;

        styleDisplayText.text = DefaultStyleFooterText;
    }

    /// <summary>
    /// Fills the footer with a bold name, a short description, a coloured sewer type and a size.
    /// The caller's display name is preferred over the name derived from the enum. ChangeStyle mode
    /// shows no preview, because the footer then holds the confirm button.
    /// </summary>
    public void ShowStylePreview(DrainPlan.DrainStyle style, string fallbackDisplayName = "")
    {
        if (libraryMode != LibraryMode.Place)
            return;

        if (styleDisplayText == null)
            return;

        styleDisplayText.richText = true;

        var config =
            app != null &&
            app.drainToolbar != null &&
            app.drainToolbar.styleLibrary != null
                ? app.drainToolbar.styleLibrary.GetStyle(style)
                : null;

        string displayName = !string.IsNullOrWhiteSpace(fallbackDisplayName)
            ? fallbackDisplayName
            : GetCleanStyleName(style);

        string description = GetStyleDescription(style);
        string sewerTypeText = GetSewerTypeText(config);
        string sizeText = GetDisplaySizeText(config);

        styleDisplayText.text =
            $"<b>{displayName}</b>\n" +
            $"<color=#6C6C6C><size=80%>{description}</size></color>\n" +
            $"<color=#246BCC><size=80%>{sewerTypeText}</size></color>" +
            $"<color=#6C6C6C><size=80%>  •  {sizeText}</size></color>";
    }

    /// <summary>
    /// A missing config, Auto and None all show "Auto"; unlisted sewer types show their enum name.
    /// </summary>
    private string GetSewerTypeText(DrainPlan.DrainConfig config)
    {
        if (config == null)
            return "Auto";

        return config.sewerType switch
        {
            DrainPlan.SewerType.Foul => "Foul",
            DrainPlan.SewerType.Storm => "Storm",
            DrainPlan.SewerType.Combined => "Combined",
            DrainPlan.SewerType.Auto => "Auto",
            DrainPlan.SewerType.None => "Auto",
            _ => config.sewerType.ToString()
        };
    }

    /// <summary>
    /// Prefers DisplaySizemm and falls back to styleSizeMM when it is zero. Equal sides show one
    /// rounded figure, such as "450mm"; unequal sides show both, such as "600 x 450mm"; a zero size
    /// or missing config shows "Auto size".
    /// </summary>
    private string GetDisplaySizeText(DrainPlan.DrainConfig config)
    {
        if (config == null)
            return "Auto size";

        Vector2 size = config.DisplaySizemm != Vector2.zero
            ? config.DisplaySizemm
            : config.styleSizeMM;

        if (size == Vector2.zero)
            return "Auto size";

        if (Mathf.Approximately(size.x, size.y))
            return $"{Mathf.RoundToInt(size.x)}mm";

        return $"{Mathf.RoundToInt(size.x)} x {Mathf.RoundToInt(size.y)}mm";
    }

    /// <summary>
    /// Drops the variant suffix and turns underscores into spaces, so "MH_Square_Outline" becomes
    /// "MH Square".
    /// </summary>
    private string GetCleanStyleName(DrainPlan.DrainStyle style)
    {
        return style.ToString()
            .Replace("_Filled", "")
            .Replace("_Outline", "")
            .Replace("_", " ");
    }

    /// <summary>
    /// Both variants share one description because the suffix is stripped first; unlisted names get
    /// the generic text.
    /// </summary>
    private string GetStyleDescription(DrainPlan.DrainStyle style)
    {
        string name = style.ToString()
            .Replace("_Filled", "")
            .Replace("_Outline", "");

        return name switch
        {
            "MH_Square" => "Square manhole cover style.",
            "MH_Circle" => "Round manhole cover style.",
            "MH_Triangle" => "Triangular manhole cover style.",
            "MH_Ringed" => "Engineering-style manhole symbol.",

            "IC_Square" => "Square inspection chamber symbol.",
            "IC_Circle" => "Round inspection chamber symbol.",
            "IC_Rect" => "Rectangular inspection chamber symbol.",

            "Gully" => "Road/surface water gully.",
            "YardGully" => "Yard/garden gully symbol.",
            "RWP" => "Roof rainwater pipe connection.",
            "Channel" => "Linear surface water drain.",

            "SVP" => "Soil vent pipe symbol.",
            "SinkGully" => "Sink waste gully symbol.",
            "Sink" => "Sink fixture symbol.",
            "Toilet" => "Toilet fixture symbol.",
            "Bath" => "Bath fixture symbol.",
            "Shower" => "Shower fixture symbol.",
            "SK" => "Sink or kitchen waste connection.",
            "WC" => "Toilet foul drainage connection.",

            "Outfall" => "Headwall discharge point.",
            "RoddingEye" => "Rodding and cleaning access.",
            "Point" => "Simple connection point.",
            "Node" => "Basic drainage connection node.",

            "HydroBrake" => "Restricts discharge rate.",
            "Interceptor" => "Separates flow contaminants.",
            "ControlChamber" => "Controls or treats flow.",
            "PenstockChamber" => "Controls or isolates flow.",
            "NoneReturnValve" => "Prevents drainage backflow.",

            "OilSeperator" => "Separates oil from surface water.",
            "GreaseTrap" => "Traps grease before foul drainage.",
            "CatchPit" => "Collects silt and debris.",
            "SiltTrap" => "Traps silt and sediment.",
            "SepticTank" => "Foul drainage treatment tank.",
            "Soakaway" => "Disperses water into ground.",
            "Attenuation" => "Stores and controls stormwater.",

            "None" => "No drainage style selected.",

            _ => "Drainage style node."
        };
    }

    /// <summary>
    /// Maps lowercase search words to related terms that GetMatchScore looks for in a selector's
    /// category, display name and object name. A query equal to a key scores the terms in full, a
    /// key that extends the query scores half, and a term containing the query adds 40 when the
    /// names contain its key.
    /// </summary>
    private static readonly Dictionary<string, List<string>> keywordMap = new()
    {
        // chambers / manholes
        { "chamber", new List<string> { "MH", "manhole", "inspection" } },
        { "manhole", new List<string> { "MH" } },
        { "inspection", new List<string> { "IC", "MH" } },

        // gullies / inlets
        { "inlet", new List<string> { "Inlets", "gully", "kerb" } },
        { "gully", new List<string> { "Inlets" } },
        { "fixture", new List<string> { "Fixtures", "trap", "gulley" } },

        // storage
        { "storage", new List<string> { "Storage", "tank", "attenuation" } },
        { "tank", new List<string> { "Storage", "attenuation" } },
        { "attenuation", new List<string> { "Storage" } },

        // control / treatment
        { "control", new List<string> { "ControlnTreatment", "hydrobrake", "vortex", "separator" } },
        { "treatment", new List<string> { "ControlnTreatment", "separator", "interceptor" } },
        { "hydrobrake", new List<string> { "ControlnTreatment" } },
        { "vortex", new List<string> { "ControlnTreatment" } },

        // termination
        { "termination", new List<string> { "Terminations", "outfall", "headwall" } },
        { "outfall", new List<string> { "Terminations" } },
        { "headwall", new List<string> { "Terminations" } },

        // pipes / vents
        { "stack", new List<string> { "SVP", "RWP", "pipe", "vent" } },
        { "pipe", new List<string> { "SVP", "RWP", "stack" } },
        { "vent", new List<string> { "SVP", "vent" } },
        { "rain", new List<string> { "RWP", "rainwater", "surface" } },
        { "rainwater", new List<string> { "RWP" } },
        { "soil", new List<string> { "SVP", "soil" } },
        { "foul", new List<string> { "SVP", "foul", "MH" } },
        { "surface", new List<string> { "RWP", "Inlets", "surface" } },

        // catch pits / silt
        { "catchpit", new List<string> { "MH", "catchpit", "sump" } },
        { "sump", new List<string> { "MH", "catchpit", "sump" } },

        // treatment systems
        { "interceptor", new List<string> { "ControlnTreatment", "oil", "separator" } },
        { "oil", new List<string> { "ControlnTreatment", "interceptor" } },
        { "separator", new List<string> { "ControlnTreatment" } },
        { "soakaway", new List<string> { "Storage", "Terminations", "soakaway" } },

        // extras
        { "kerb", new List<string> { "Inlets", "kerb" } },
        { "drain", new List<string> { "Inlets", "Fixtures", "MH" } },
        { "access", new List<string> { "MH", "IC", "access" } },
        { "round", new List<string> { "Circle", "round" } },
        { "square", new List<string> { "Square" } },
        { "triangle", new List<string> { "Triangle" } },
        { "ring", new List<string> { "Ringed", "ring" } }
    };
}
