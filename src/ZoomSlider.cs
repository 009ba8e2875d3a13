using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The zoom slider of the view; PanScript also zooms while the pointer is over it.
/// </summary>
public class ZoomSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Slider Zoomslider;
    public bool isHovering;

    private UIServiceHub app;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        if (Zoomslider != null)
        {
            Zoomslider.onValueChanged.AddListener(OnSliderChanged);
        }
    }

    /// <summary>
    /// The slider follows the view's zoom, however it was changed.
    /// </summary>
    void Update()
    {
        if (Zoomslider == null || app == null || app.panScript == null)
        {
            return;
        }
        PanScript pan = app.panScript;
        Zoomslider.minValue = pan.minZoom;
        Zoomslider.maxValue = pan.maxZoom;
        if (!Mathf.Approximately(Zoomslider.value, pan.CurrentZoom))
        {
            Zoomslider.SetValueWithoutNotify(pan.CurrentZoom);
        }
    }

    void OnSliderChanged(float value)
    {
        if (app != null && app.panScript != null)
        {
            app.panScript.SetZoom(value);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
    }
}
