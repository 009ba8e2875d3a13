using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Export mode: the camera view of the drawing, the overlay placed on it (title blocks, legend,
/// logo) and the navigation of the export page.
/// </summary>
public class ExportModeManager : MonoBehaviour
{
    [Header("Camera")]
    public Camera cam;
    public RenderTexture cameraRender;
    public RawImage cameraView;
    public GameObject viewPort;

    [Header("Legend")]
    public GridLayoutGroup legendGLG;

    [Header("Logo")]
    public Image logoIcon;
    public Image logoToggleIcon;

    /// <summary>
    /// True while the pointer is over the export page.
    /// </summary>
    public bool isHovering;

    public void InitExportModeNavigation()
    {
        throw new System.NotImplementedException("#10");
    }

    public void TransferOverlay()
    {
        throw new System.NotImplementedException("#10");
    }
}
