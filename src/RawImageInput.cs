using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Input on the reference picture (RawImage) of the canvas: loads a picture or the first page of
/// a PDF into it, moves and scales it while the overlay is edited, and re-renders the visible part
/// of a PDF page sharper when the view zooms in.
/// </summary>
public class RawImageInput : MonoBehaviour
{
    [Header("Reference Picture")]
    public RawImage referenceImage;
    /// <summary>
    /// A child of the reference picture that shows the sharper render of the visible part of a PDF
    /// page, laid over exactly that part.
    /// </summary>
    public RawImage zoomPatch;

    [Header("PDF")]
    public int pdfDpi = 300;
    /// <summary>
    /// Seconds the view must stay still before the visible part is rendered again.
    /// </summary>
    public float regrabDelay = 0.4f;

    [Header("State")]
    public bool isEditing;
    public string pdfPath;
    public bool isBusy;

    private UIServiceHub app;
    private Vector2 placedSize;
    private Vector3 placedPosition;
    private Rect lastViewUV;
    private float viewChangedTime;
    private Rect patchUV = new Rect(0f, 0f, 1f, 1f);
    private Vector3 lastMousePosition;
    private int pendingLoads;
    private int loadCount;

    private void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    private RawImage Reference
    {
        get
        {
            if (referenceImage == null && app != null && app.drawingManager != null)
            {
                referenceImage = app.drawingManager.overlayImage;
            }
            return referenceImage;
        }
    }

    /// <summary>
    /// Loads a PNG or JPEG picture, or the first page of a PDF, as the drawing's reference picture.
    /// </summary>
    public void LoadReferenceImage(string path)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            app?.prompt?.SendPrompt("File not found.", true, true);
            return;
        }

        // A page render still running finishes first; pdfium does one job at a time.
        if (isBusy)
        {
            pendingLoads++;
            StartCoroutine(LoadWhenIdle(path));
            return;
        }

        if (Path.GetExtension(path).ToLowerInvariant() == ".pdf")
        {
            StartCoroutine(LoadPdf(path));
            return;
        }

        Texture2D texture = new Texture2D(2, 2);
        bool loaded = false;
        try
        {
            loaded = texture.LoadImage(File.ReadAllBytes(path));
        }
        catch (IOException e)
        {
            Debug.LogWarning("[RawImageInput] Could not read " + path + ": " + e.Message);
        }

        if (!loaded)
        {
            Destroy(texture);
            app?.prompt?.SendPrompt("Unable to read this image.\n<size=85%>Please choose a PNG, JPEG or PDF file.</size>", true, true);
            return;
        }

        ShowReference(texture, null);
    }

    private IEnumerator LoadWhenIdle(string path)
    {
        while (isBusy)
        {
            yield return null;
        }

        pendingLoads--;
        LoadReferenceImage(path);
    }

    private IEnumerator LoadPdf(string path)
    {
        isBusy = true;
        Texture2D page = null;

        yield return PDFImporter.ConvertPDFToTextureCoroutine(path, pdfDpi, false, tex => page = tex);

        isBusy = false;

        if (page == null)
        {
            ProgressPrompt.SafeHide();
            app?.prompt?.SendPrompt("Unable to read this PDF.", true, true);
            yield break;
        }

        ShowReference(page, path);
    }

    /// <summary>
    /// Puts the texture on the reference picture at its own pixel size, centred where the
    /// picture sits, and marks the drawing as having a custom overlay.
    /// </summary>
    private void ShowReference(Texture2D texture, string sourcePdf)
    {
        RawImage image = Reference;
        if (image == null)
        {
            Debug.LogError("[RawImageInput] No reference picture on this canvas.");
            return;
        }

        // A map under the drawing makes way for the custom picture.
        if (app != null && app.overlayManager != null && app.overlayManager.IsGeoMap && app.mapManager != null)
        {
            app.mapManager.ToggleMap();
        }

        if (image.texture != null && image.texture != texture)
        {
            Destroy(image.texture);
        }

        HidePatch();
        pdfPath = sourcePdf;
        loadCount++;

        image.texture = texture;
        image.uvRect = new Rect(0f, 0f, 1f, 1f);
        Color color = image.color;
        color.a = 1f;
        image.color = color;

        RectTransform rect = image.rectTransform;
        rect.sizeDelta = new Vector2(texture.width, texture.height);
        rect.localScale = Vector3.one;
        rect.localRotation = Quaternion.identity;
        placedSize = rect.sizeDelta;
        placedPosition = rect.localPosition;

        image.gameObject.SetActive(true);
        lastViewUV = new Rect(0f, 0f, 1f, 1f);

        if (app != null && app.overlayManager != null)
        {
            app.overlayManager.IsGeoMap = false;
            app.overlayManager.isCustomMap = true;
            app.overlayManager.isOverlay = true;
            app.overlayManager.SetOverlayViewer(texture);
            app.overlayManager.SetViewerButtons();
        }

        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Removes the picture from the reference picture.
    /// </summary>
    public void ClearReference()
    {
        RawImage image = Reference;
        pdfPath = null;
        loadCount++;
        isEditing = false;
        HidePatch();

        if (image == null) return;

        if (image.texture != null)
        {
            Destroy(image.texture);
        }
        image.texture = null;
        image.uvRect = new Rect(0f, 0f, 1f, 1f);
        image.gameObject.SetActive(false);
    }

    /// <summary>
    /// Puts the reference picture back where and how big it was placed.
    /// </summary>
    public void ResetPlacement()
    {
        RawImage image = Reference;
        if (image == null) return;

        RectTransform rect = image.rectTransform;
        if (placedSize != Vector2.zero)
        {
            rect.sizeDelta = placedSize;
            rect.localPosition = placedPosition;
        }
        rect.localScale = Vector3.one;
        rect.localRotation = Quaternion.identity;
        image.uvRect = new Rect(0f, 0f, 1f, 1f);

        Color color = image.color;
        color.a = 1f;
        image.color = color;

        HidePatch();
        lastViewUV = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>
    /// While editing, a left drag moves the picture and the wheel scales it.
    /// </summary>
    public void SetEditing(bool editing)
    {
        isEditing = editing;
        lastMousePosition = Input.mousePosition;

        if (app != null && app.panScript != null)
        {
            app.panScript.enabled = !editing;
        }
    }

    private void Update()
    {
        RawImage image = Reference;
        if (image == null || image.texture == null || !image.gameObject.activeInHierarchy)
        {
            return;
        }

        if (isEditing)
        {
            EditPicture(image);
            return;
        }

        if (!string.IsNullOrEmpty(pdfPath) && !isBusy && pendingLoads == 0)
        {
            WatchZoom(image);
        }
    }

    private void EditPicture(RawImage image)
    {
        Vector3 mouse = Input.mousePosition;
        Vector3 delta = mouse - lastMousePosition;
        lastMousePosition = mouse;

        Camera cam = Camera.main;
        if (cam == null) return;

        if (Input.GetMouseButton(0) && delta != Vector3.zero)
        {
            // Screen pixels to world units of the orthographic view.
            float worldPerPixel = cam.orthographicSize * 2f / Screen.height;
            image.rectTransform.position += new Vector3(delta.x, delta.y, 0f) * worldPerPixel;
            MarkUnsaved();
        }

        float scroll = Mathf.Clamp(Input.mouseScrollDelta.y, -2f, 2f);
        if (scroll != 0f)
        {
            float factor = 1f + scroll * 0.05f;
            Vector3 scale = image.rectTransform.localScale * factor;
            image.rectTransform.localScale = new Vector3(Mathf.Clamp(scale.x, 0.05f, 20f), Mathf.Clamp(scale.y, 0.05f, 20f), 1f);
            MarkUnsaved();
        }
    }

    /// <summary>
    /// When the view has stayed still on a part of the page, that part is rendered again at the
    /// resolution the zoom needs; a view of (nearly) the whole page drops the sharper part.
    /// </summary>
    private void WatchZoom(RawImage image)
    {
        Camera cam = Camera.main;
        if (cam == null) return;

        Rect view = VisibleUV(image, cam);

        if (!SameRect(view, lastViewUV))
        {
            lastViewUV = view;
            viewChangedTime = Time.time;
            return;
        }

        if (Time.time - viewChangedTime < regrabDelay)
        {
            return;
        }

        if (view.width >= 0.98f && view.height >= 0.98f)
        {
            HidePatch();
            return;
        }

        if (view.width <= 0.001f || view.height <= 0.001f)
        {
            return;
        }

        // Already rendered for this part.
        if (zoomPatch != null && zoomPatch.gameObject.activeSelf && SameRect(view, patchUV))
        {
            return;
        }

        StartCoroutine(Regrab(view));
    }

    private IEnumerator Regrab(Rect uv)
    {
        isBusy = true;
        patchUV = uv;
        int load = loadCount;
        Texture2D region = null;

        yield return PDFImporter.RegrabPdfRegionForRawImage(pdfPath, uv, pdfDpi, tex => region = tex);

        isBusy = false;

        // The picture was removed or replaced while this part was rendered.
        RawImage image = Reference;
        if (region == null || image == null || load != loadCount)
        {
            if (region != null) Destroy(region);
            yield break;
        }

        ShowPatch(image, region, uv);
    }

    private void ShowPatch(RawImage image, Texture2D region, Rect uv)
    {
        if (zoomPatch == null)
        {
            GameObject patchObject = new GameObject("ZoomPatch", typeof(RectTransform), typeof(RawImage));
            patchObject.transform.SetParent(image.transform, false);
            zoomPatch = patchObject.GetComponent<RawImage>();
            zoomPatch.raycastTarget = false;
        }
        else if (zoomPatch.texture != null && zoomPatch.texture != region)
        {
            Destroy(zoomPatch.texture);
        }

        zoomPatch.texture = region;
        RectTransform rect = zoomPatch.rectTransform;
        rect.anchorMin = new Vector2(uv.xMin, uv.yMin);
        rect.anchorMax = new Vector2(uv.xMax, uv.yMax);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        zoomPatch.gameObject.SetActive(true);
    }

    private void HidePatch()
    {
        if (zoomPatch == null) return;

        if (zoomPatch.texture != null)
        {
            Destroy(zoomPatch.texture);
            zoomPatch.texture = null;
        }
        zoomPatch.gameObject.SetActive(false);
        patchUV = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>
    /// The part of the picture the camera sees, as fractions of the picture (0,0 bottom-left),
    /// clamped to the picture.
    /// </summary>
    private static Rect VisibleUV(RawImage image, Camera cam)
    {
        Vector3[] corners = new Vector3[4];
        image.rectTransform.GetWorldCorners(corners);

        float halfHeight = cam.orthographicSize;
        float halfWidth = halfHeight * cam.aspect;
        Vector3 camPos = cam.transform.position;

        float left = Mathf.InverseLerp(corners[0].x, corners[2].x, camPos.x - halfWidth);
        float right = Mathf.InverseLerp(corners[0].x, corners[2].x, camPos.x + halfWidth);
        float bottom = Mathf.InverseLerp(corners[0].y, corners[2].y, camPos.y - halfHeight);
        float top = Mathf.InverseLerp(corners[0].y, corners[2].y, camPos.y + halfHeight);

        return Rect.MinMaxRect(left, bottom, right, top);
    }

    private static bool SameRect(Rect a, Rect b)
    {
        const float e = 0.002f;
        return Mathf.Abs(a.xMin - b.xMin) < e && Mathf.Abs(a.yMin - b.yMin) < e &&
               Mathf.Abs(a.xMax - b.xMax) < e && Mathf.Abs(a.yMax - b.yMax) < e;
    }

    private void MarkUnsaved()
    {
        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }
}
