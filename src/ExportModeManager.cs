using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Export mode: the camera view of the drawing, the overlay placed on it (title blocks, legend,
/// logo) and the navigation of the export page.
/// </summary>
public class ExportModeManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private UIServiceHub app;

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

    [Header("Navigation")]
    public float zoomStep = 0.1f;

    private Vector3 lastMousePosition;

    /// <summary>
    /// Called by MenuManager each time export mode opens: the page shows what the camera draws
    /// into its render texture, and the page's pan and zoom start from the drawing view.
    /// </summary>
    public void InitExportModeNavigation()
    {
        if (cam == null)
        {
            cam = Camera.main;
        }

        if (cameraView != null)
        {
            cameraView.texture = cameraRender;
            cameraView.gameObject.SetActive(true);
        }

        if (viewPort != null)
        {
            viewPort.SetActive(true);
        }

        // The legend lays its keys out again while the page is edited. TransferOverlay freezes it
        // for an export, and the exporter turns it back on afterwards.
        if (legendGLG != null)
        {
            legendGLG.enabled = true;
        }

        isHovering = false;
        lastMousePosition = Input.mousePosition;
    }

    /// <summary>The export button: the PDF is made in the shape of the camera's render of the page.</summary>
    public void ExportPDF()
    {
        app.PDFExporterScript.BeginPDFExport(new Vector2(cameraRender.width, cameraRender.height));
    }

    /// <summary>
    /// The logo button: a picture picked in the file dialog (MenuManager's picture filter) becomes
    /// the logo on the page and on its toggle. MenuManager.SaveLogo keeps it.
    /// </summary>
    public void ChooseLogo()
    {
        string[] paths = SFB.StandaloneFileBrowser.OpenFilePanel("Select Logo", "", app.menuManager.filters, false);
        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0])) return;

        Texture2D texture = new Texture2D(2, 2);
        if (!texture.LoadImage(System.IO.File.ReadAllBytes(paths[0]))) return;
        logoIcon.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        logoToggleIcon.sprite = logoIcon.sprite;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
    }

    /// <summary>
    /// While the pointer is over the page, the wheel zooms the drawing and a middle-button drag
    /// pans it, so the export can be framed. Nothing moves during a capture.
    /// </summary>
    private void Update()
    {
        Vector3 mouse = Input.mousePosition;
        Vector3 mouseDelta = mouse - lastMousePosition;
        lastMousePosition = mouse;

        if (!isHovering || app == null || app.panScript == null || app.panScript.IsExporting)
        {
            return;
        }

        PanScript pan = app.panScript;

        float scroll = Mathf.Clamp(Input.mouseScrollDelta.y, -2f, 2f);
        if (scroll != 0f && pan.allowZoom)
        {
            float zoom = pan.CurrentZoom * (1f - scroll * zoomStep);
            pan.SetZoom(Mathf.Clamp(zoom, pan.minZoom, pan.maxZoom));
        }

        if (Input.GetMouseButton(2) && mouseDelta != Vector3.zero && cam != null && cameraView != null)
        {
            // Page pixels to world units: the page shows 2 * orthographicSize world units over its
            // height.
            float pageHeight = Mathf.Max(1f, cameraView.rectTransform.rect.height);
            float worldPerPixel = cam.orthographicSize * 2f / pageHeight;
            pan.transform.position += new Vector3(mouseDelta.x, mouseDelta.y, 0f) * worldPerPixel;
        }
    }

    /// <summary>
    /// Copies what is placed on the export page (title blocks, legend, logo: the page's active
    /// children) onto the drawing overlay canvas at the same places relative to the page, with the
    /// overlay sized to the camera's render texture. The exporter renders that overlay over the
    /// capture.
    /// </summary>
    public void TransferOverlay()
    {
        if (app == null || app.menuManager == null || app.menuManager.DrawingOverlay == null || cameraView == null)
        {
            return;
        }

        // The legend keeps the layout it has on the page; its copy must not be laid out again at
        // the export size.
        if (legendGLG != null)
        {
            legendGLG.enabled = false;
        }

        GameObject overlay = app.menuManager.DrawingOverlay;
        RectTransform overlayRect = overlay.GetComponent<RectTransform>();

        foreach (Transform child in overlay.transform)
        {
            Destroy(child.gameObject);
        }

        if (overlayRect != null && cameraRender != null)
        {
            overlayRect.sizeDelta = new Vector2(cameraRender.width, cameraRender.height);
        }

        RectTransform page = cameraView.rectTransform;
        Rect pageRect = page.rect;
        if (pageRect.width <= 0f || pageRect.height <= 0f)
        {
            return;
        }

        Vector3[] corners = new Vector3[4];

        foreach (Transform item in page)
        {
            RectTransform itemRect = item as RectTransform;
            if (itemRect == null || !item.gameObject.activeSelf)
            {
                continue;
            }

            // The item's corners as fractions of the page (0,0 bottom-left to 1,1 top-right).
            itemRect.GetWorldCorners(corners);
            Vector2 min = page.InverseTransformPoint(corners[0]);
            Vector2 max = page.InverseTransformPoint(corners[2]);
            Vector2 anchorMin = new Vector2((min.x - pageRect.xMin) / pageRect.width, (min.y - pageRect.yMin) / pageRect.height);
            Vector2 anchorMax = new Vector2((max.x - pageRect.xMin) / pageRect.width, (max.y - pageRect.yMin) / pageRect.height);

            GameObject copy = Instantiate(item.gameObject, overlay.transform, false);
            copy.name = item.name;

            RectTransform copyRect = copy.GetComponent<RectTransform>();
            copyRect.anchorMin = anchorMin;
            copyRect.anchorMax = anchorMax;
            copyRect.offsetMin = Vector2.zero;
            copyRect.offsetMax = Vector2.zero;
            copyRect.localRotation = Quaternion.identity;
            copyRect.localScale = Vector3.one;
        }
    }
}
