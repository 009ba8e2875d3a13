using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The zoom slider of the view; PanScript also zooms while the pointer is over it.
/// </summary>
public class ZoomSlider : MonoBehaviour
{
    public Slider Zoomslider;
    public bool isHovering;
}
