using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drawing-wide data of the canvas: its info and the overlay picture under the plan.
/// </summary>
public class DrawingManager : MonoBehaviour
{
    public RawImage overlayImage;

    /// <summary>
    /// Called when the canvas is bound: finds the overlay picture under the plan if it was not set,
    /// and keeps it hidden until a picture is put in it.
    /// </summary>
    public void GetDrawingInfo()
    {
        if (overlayImage == null)
        {
            WorkspaceContext ctx = GetComponentInParent<WorkspaceContext>();
            overlayImage = ctx != null ? ctx.GetComponentInChildren<RawImage>(true) : null;
        }
        if (overlayImage != null && overlayImage.texture == null)
        {
            overlayImage.gameObject.SetActive(false);
        }
    }
}
