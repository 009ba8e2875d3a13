using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reference overlays under the drawing (custom picture or PDF, or the geo map) and the grid
/// opacity slider.
/// </summary>
public class OverlayManager : MonoBehaviour
{
    [Header("State")]
    public bool IsGeoMap;
    public bool isCustomMap;
    public bool isOverlay;

    [Header("Grid")]
    public Slider GridSlider;
    public string gridType;

    [Header("Buttons")]
    public Button OverlayViewerEditButton;
    public Button geoMapOverlayButton;

    [Header("Overlay Viewer")]
    public RawImage OverlayViewer;
    public Button OverlayViewerResetButton;
    public Button OverlayViewerRemoveButton;
    public GameObject[] OverlayTabs = new GameObject[0];
    public GameObject[] MainUI = new GameObject[0];

    /// <summary>
    /// Applies the slider's value as the opacity of the bound canvas's grid.
    /// </summary>
    public void UpdateGridOpacity()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (GridSlider == null || app == null || app.gridManager == null || app.gridManager.mshrenderer == null)
        {
            return;
        }
        Material material = app.gridManager.mshrenderer.material;
        if (material == null)
        {
            return;
        }
        Color color = material.color;
        color.a = GridSlider.value;
        material.color = color;
    }

    /// <summary>
    /// A new canvas starts without overlays: no map, no custom picture or PDF.
    /// </summary>
    public void ResetAllOverlays()
    {
        IsGeoMap = false;
        isCustomMap = false;
        isOverlay = false;
        ResetOverlayViewer();
        CloseOverlayTabs();
    }

    /// <summary>
    /// Closes the overlay side tabs (the reference map panel).
    /// </summary>
    public void CloseOverlayTabs()
    {
        foreach (GameObject tab in OverlayTabs)
        {
            if (tab != null)
            {
                tab.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Takes the custom picture or PDF off the drawing.
    /// </summary>
    public void RemoveReferenceImage()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();

        if (app != null && app.rawImageHandler != null)
        {
            app.rawImageHandler.ClearReference();
        }

        isCustomMap = false;
        isOverlay = IsGeoMap;

        if (!IsGeoMap)
        {
            ResetOverlayViewer();
        }
        SetViewerButtons();

        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Shows the overlay viewer's buttons for what is under the drawing: edit, reset and remove
    /// for a map or custom picture, and the map button as add or remove.
    /// </summary>
    public void SetViewerButtons()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        bool hasOverlay = IsGeoMap || isCustomMap;

        if (OverlayViewerEditButton != null)
        {
            OverlayViewerEditButton.gameObject.SetActive(hasOverlay);
            OverlayViewerEditButton.onClick.RemoveAllListeners();
            OverlayViewerEditButton.onClick.AddListener(() =>
            {
                if (IsGeoMap && app != null && app.mapManager != null)
                {
                    app.mapManager.InitGoogleMapEditor();
                }
                else if (isCustomMap && app != null && app.rawImageHandler != null)
                {
                    CloseOverlayTabs();
                    HideMainUI();
                    app.rawImageHandler.SetEditing(true);
                }
            });
        }

        if (OverlayViewerResetButton != null)
        {
            OverlayViewerResetButton.gameObject.SetActive(isCustomMap);
        }

        if (OverlayViewerRemoveButton != null)
        {
            OverlayViewerRemoveButton.gameObject.SetActive(isCustomMap);
        }

        if (geoMapOverlayButton != null)
        {
            TMPro.TextMeshProUGUI label = geoMapOverlayButton.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            if (label != null)
            {
                label.text = IsGeoMap ? "Remove Map" : "Add Map";
            }

            Image buttonImage = geoMapOverlayButton.GetComponent<Image>();
            if (buttonImage != null && app != null && app.mapManager != null)
            {
                ColorBlock colors = IsGeoMap ? app.mapManager.RemoveColor : app.mapManager.AddColor;
                if (colors.normalColor.a > 0f)
                {
                    buttonImage.color = colors.normalColor;
                }
            }
        }

        if (!hasOverlay && OverlayViewer != null)
        {
            OverlayViewer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the overlay's picture in the overlay viewer.
    /// </summary>
    public void SetOverlayViewer(Texture texture)
    {
        if (OverlayViewer == null)
        {
            return;
        }

        OverlayViewer.texture = texture;
        OverlayViewer.gameObject.SetActive(texture != null);
    }

    public void ResetOverlayViewer()
    {
        if (OverlayViewer == null)
        {
            return;
        }

        OverlayViewer.texture = null;
        OverlayViewer.gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts the reference picture back where and how big it was placed.
    /// </summary>
    public void ResetImage()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.rawImageHandler != null)
        {
            app.rawImageHandler.ResetPlacement();
        }
    }

    public void ShowMainUI()
    {
        foreach (GameObject ui in MainUI)
        {
            if (ui != null)
            {
                ui.SetActive(true);
            }
        }
    }

    public void HideMainUI()
    {
        foreach (GameObject ui in MainUI)
        {
            if (ui != null)
            {
                ui.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ends editing the overlay (the map editor or moving the custom picture): panning comes back
    /// and the viewer shows the overlay as it now is.
    /// </summary>
    public void Done()
    {
        UIServiceHub app = FindFirstObjectByType<UIServiceHub>();

        if (app != null && app.rawImageHandler != null && app.rawImageHandler.isEditing)
        {
            app.rawImageHandler.SetEditing(false);
        }

        if (app != null && app.panScript != null)
        {
            app.panScript.enabled = true;
        }

        ShowMainUI();

        if (IsGeoMap && app != null && app.googleMapScript != null)
        {
            SetOverlayViewer(app.googleMapScript.GetMapAsTexture());
        }

        SetViewerButtons();
    }
}
