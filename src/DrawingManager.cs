using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drawing-wide data of the canvas: its info and the overlay picture under the plan.
/// </summary>
public class DrawingManager : MonoBehaviour
{
    public RawImage overlayImage;

    public void GetDrawingInfo()
    {
        throw new System.NotImplementedException("#9");
    }
}
