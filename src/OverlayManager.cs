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

    public void UpdateGridOpacity()
    {
        throw new System.NotImplementedException("#3");
    }

    public void ResetAllOverlays()
    {
        throw new System.NotImplementedException("#10");
    }

    public void CloseOverlayTabs()
    {
        throw new System.NotImplementedException("#10");
    }

    public void RemoveReferenceImage()
    {
        throw new System.NotImplementedException("#10");
    }

    public void SetViewerButtons()
    {
        throw new System.NotImplementedException("#10");
    }

    public void SetOverlayViewer(Texture texture)
    {
        throw new System.NotImplementedException("#10");
    }

    public void ResetOverlayViewer()
    {
        throw new System.NotImplementedException("#10");
    }

    public void ResetImage()
    {
        throw new System.NotImplementedException("#10");
    }

    public void ShowMainUI()
    {
        throw new System.NotImplementedException("#10");
    }

    public void HideMainUI()
    {
        throw new System.NotImplementedException("#10");
    }

    public void Done()
    {
        throw new System.NotImplementedException("#10");
    }
}
