using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TabsHandler : MonoBehaviour
{
	/// <summary>
	/// Supplies the pen canvas whose left-click event is detached in OnDestroy.
	/// </summary>
	[SerializeField] private UIServiceHub app;

	[Header("Compact Mode Toggle")]
	public bool isCompact = false;

	[Header("Container for all content in compact mode")]
	public Transform compactContents;

	[Header("All Tabs")]
	public List<TabInfo> tabs = new();
	public TabInfo activeTab;
	/// <summary>
	/// Tab types hidden by the last SetTabVisibility call; rebuilt from scratch on each call rather
	/// than merged.
	/// </summary>
	private HashSet<TabType> disabledTabs = new();

	public enum TabType
	{
		TextPreset,
		ViewLayers,
		GridSettings,
		ReferenceMap
	}

	[Serializable]
	public class TabInfo
	{
		public TabType tabType;
		public string tabName;

		[Header("Toggles")]
		public CustomToggle defaultToggle;
		public CustomToggle compactToggle;

		[Header("Shared Content")]
		public GameObject content;

		[Header("Optional Compact UI")]
		public GameObject compactTitleBar;
	}

	void Start()
	{
		for (int i = 0; i < tabs.Count; i++)
		{
			// The lambdas read tabs[idx] when they fire, so they act on whatever TabInfo sits at
			// that index at click time. The toggle's new value is ignored: any change toggles the
			// tab open or closed.
			int idx = i;
			var tab = tabs[i];

			if (tab.defaultToggle != null)
				tab.defaultToggle.onValueChanged.AddListener(_ => OnTabToggle(tabs[idx]));
			if (tab.compactToggle != null)
				tab.compactToggle.onValueChanged.AddListener(_ => OnTabToggle(tabs[idx]));
		}

		// Also closes every tab and clears activeTab, so the UI always starts with nothing open.
		ApplyCurrentLayout();
	}

	private void OnDestroy()
	{
		if (app != null && app.penCanvas != null)
		{
			app.penCanvas.OnPenCanvasLeftClickEvent -= OnPenCanvasLeftClick;
		}
	}

	public void OnPenCanvasLeftClick()
	{
		if (activeTab != null)
		{
			CloseActiveTab();
		}
	}

	/// <summary>
	/// Sets which tabs are visible. Any tab not in the visible list gets disabled.
	/// </summary>
	public void SetTabVisibility(IEnumerable<TabType> visibleTabs)
	{
		// Passing an empty sequence disables every tab. Contains is re-enumerated for each tab, so
		// visibleTabs should be safe to enumerate repeatedly.
		disabledTabs.Clear();
		foreach (var tab in tabs)
		{
			if (!visibleTabs.Contains(tab.tabType))
				disabledTabs.Add(tab.tabType);
		}
		ApplyTabVisibility();
	}

	public void SetModeCompact(bool compact)
	{
		// Skipping an unchanged mode avoids closing an open tab for nothing, since
		// ApplyCurrentLayout closes all tabs.
		if (isCompact == compact) return;
		isCompact = compact;
		ApplyCurrentLayout();
		// Must follow ApplyCurrentLayout so positions and width are computed from the toggles of
		// the new mode.
		RepositionTabsFromRight();
		UpdateTabsContainerWidth();
	}

	void ApplyCurrentLayout()
	{
		foreach (var tab in tabs)
		{
			if (tab.content == null) continue;

			// Determine target parent
			Transform targetParent;
			if (isCompact)
				targetParent = compactContents != null ? compactContents : transform;
			else
				targetParent = tab.defaultToggle != null ? tab.defaultToggle.transform : transform;

			// Passing false keeps the content's local position, size and scale, which the lines
			// below then reset for the new parent.
			tab.content.transform.SetParent(targetParent, false);

			// Reset layout-critical properties only
			var rt = tab.content.transform as RectTransform;
			if (rt != null)
			{
				var pos = rt.anchoredPosition;
				// Default mode drops the content 20 units below its toggle, and compact mode puts
				// it at the container's origin.
				pos.y = isCompact ? 0 : -20;
				rt.anchoredPosition = pos;
				rt.localScale = Vector3.one;

				// Match width: expand in compact, revert to toggle width in default
				if (isCompact)
				{
					var w = rt.sizeDelta;
					w.x = 100;
					rt.sizeDelta = w;
				}
				else if (tab.defaultToggle != null)
				{
					var toggleRt = tab.defaultToggle.transform as RectTransform;
					if (toggleRt != null)
					{
						var w = rt.sizeDelta;
						w.x = toggleRt.rect.width;
						rt.sizeDelta = w;
					}
				}
			}

			// Hide compact title bar by default
			if (tab.compactTitleBar != null)
				tab.compactTitleBar.SetActive(false);
		}

		// CloseAllTabs picks toggles by isCompact, so after a mode switch it resets only the new
		// mode's toggles. It does not clear activeTab, hence the next line.
		CloseAllTabs();
		activeTab = null;
	}

	void ApplyTabVisibility()
	{
		foreach (var tab in tabs)
		{
			bool visible = !disabledTabs.Contains(tab.tabType);
			if (tab.defaultToggle != null)
				tab.defaultToggle.gameObject.SetActive(visible);
			if (tab.compactToggle != null)
				tab.compactToggle.gameObject.SetActive(visible);

			// Closing here keeps activeTab from pointing at a tab whose toggles are hidden.
			if (!visible && activeTab == tab)
				CloseActiveTab();
		}

		RepositionTabsFromRight();
		UpdateTabsContainerWidth();
	}

	void RepositionTabsFromRight()
	{
		float offset = 0;
		// Walks from the last tab, right-anchoring each visible toggle left of those after it.
		// With widths 80, 60, 100 for tabs 0 to 2, tab 2 sits at x 0, tab 1 at -100 and tab 0 at
		// -160.
		for (int i = tabs.Count - 1; i >= 0; i--)
		{
			var tab = tabs[i];
			CustomToggle toggle = isCompact ? tab.compactToggle : tab.defaultToggle;
			// activeSelf skips toggles hidden by ApplyTabVisibility, so hidden tabs leave no gap.
			if (toggle == null || !toggle.gameObject.activeSelf) continue;

			var rt = toggle.transform as RectTransform;
			if (rt == null) continue;

			rt.anchoredPosition = new Vector2(-offset, rt.anchoredPosition.y);
			offset += rt.rect.width;
		}
	}

	void UpdateTabsContainerWidth()
	{
		float totalWidth = 0;
		foreach (var tab in tabs)
		{
			CustomToggle toggle = isCompact ? tab.compactToggle : tab.defaultToggle;
			if (toggle == null || !toggle.gameObject.activeSelf) continue;

			var rt = toggle.transform as RectTransform;
			if (rt == null) continue;

			// Same toggles as RepositionTabsFromRight, so with widths 80, 60 and 100 the container
			// becomes 240 wide and fits the row exactly.
			totalWidth += rt.rect.width;
		}

		var tabsRect = transform as RectTransform;
		if (tabsRect == null) return;

		var size = tabsRect.sizeDelta;
		size.x = totalWidth;
		tabsRect.sizeDelta = size;
	}

	/// <summary>
	/// Called by toggles when their value changes.
	/// </summary>
	public void OnTabToggle(TabInfo tab)
	{
		if (tab == null || tab.content == null) return;

		// If this tab is already active, close it
		if (tab == activeTab)
		{
			CloseActiveTab();
			return;
		}

		// Close any currently active tab
		CloseAllTabs();

		// Open the new tab
		tab.content.SetActive(true);

		// Update outline state
		if (isCompact)
		{
			if (tab.compactToggle != null)
			{
				var outline = tab.compactToggle.GetComponent<CustomOutline>();
				// A false OutlineTop marks the open tab; CloseActiveTab and CloseAllTabs set it
				// back to true.
				if (outline != null)
					outline.OutlineTop = false;
			}
		}
		else
		{
			if (tab.defaultToggle != null)
			{
				var outline = tab.defaultToggle.GetComponent<CustomOutline>();
				if (outline != null)
					outline.OutlineTop = false;
			}
		}

		// Update toggle states without triggering events
		if (tab.defaultToggle != null)
			tab.defaultToggle.SetIsOnWithoutNotify(true);
		if (tab.compactToggle != null)
			tab.compactToggle.SetIsOnWithoutNotify(true);

		activeTab = tab;
	}

	void CloseActiveTab()
	{
		// Only the current mode's toggle is reset. The content and title bar are hidden whichever
		// mode is active.
		if (activeTab == null) return;

		if (isCompact)
		{
			if (activeTab.compactToggle != null)
			{
				activeTab.compactToggle.SetIsOnWithoutNotify(false);
				activeTab.compactToggle.UpdateArrowRotation();
				var outline = activeTab.compactToggle.GetComponent<CustomOutline>();
				if (outline != null) outline.OutlineTop = true;
			}
		}
		else
		{
			if (activeTab.defaultToggle != null)
			{
				activeTab.defaultToggle.SetIsOnWithoutNotify(false);
				activeTab.defaultToggle.UpdateArrowRotation();
				var outline = activeTab.defaultToggle.GetComponent<CustomOutline>();
				if (outline != null) outline.OutlineTop = true;
			}
		}

		if (activeTab.content != null)
			activeTab.content.SetActive(false);

		if (activeTab.compactTitleBar != null)
			activeTab.compactTitleBar.SetActive(false);

		activeTab = null;
	}

	void CloseAllTabs()
	{
		// Hides every tab but leaves activeTab unchanged, so callers must clear or replace it
		// afterwards.
		foreach (var tab in tabs)
		{
			if (isCompact)
			{
				if (tab.compactToggle != null)
				{
					tab.compactToggle.SetIsOnWithoutNotify(false);
					var outline = tab.compactToggle.GetComponent<CustomOutline>();
					if (outline != null) outline.OutlineTop = true;
				}
			}
			else
			{
				if (tab.defaultToggle != null)
				{
					tab.defaultToggle.SetIsOnWithoutNotify(false);
					var outline = tab.defaultToggle.GetComponent<CustomOutline>();
					if (outline != null) outline.OutlineTop = true;
				}
			}

			if (tab.content != null)
				tab.content.SetActive(false);

			if (tab.compactTitleBar != null)
				tab.compactTitleBar.SetActive(false);
		}
	}
}
