/*
 * Exports the current drawing as a single-page PDF. A coroutine asks a TileCaptureSystem for a
 * high-resolution texture, renders the drawing overlay canvas with a temporary camera and
 * alpha-blends it onto that texture, encodes the result as a JPEG under persistentDataPath, asks
 * the user for a save path, and then writes a minimal PDF by hand that embeds the JPEG bytes
 * directly. Canvas, scaler and layer state changed for the overlay render are cached first and
 * restored in a finally block. The optional callback receives the saved path, or null when
 * capture, the save dialog or PDF writing does not succeed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using SFB;
using TMPro;

/// <summary>
/// MonoBehaviour that owns the export coroutines, so StartCoroutine and Destroy run on this
/// component; every step reaches the rest of the app through the app hub.
/// </summary>
public class PDFExporter : MonoBehaviour
{
    /// <summary>
    /// Hub for the export manager, menu manager and prompt service; ApplyOverlayFromCanvas skips
    /// the overlay entirely when it is null.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    [Header("UI Progress References")]
    public GameObject progressPrompt;
    public TextMeshProUGUI progressText;

    [Header("Optional Canvas/Object")]
    public GameObject targetObject;

    public void Start()
    {
        // Hides the assigned prompt object at startup; a missing reference is simply skipped.
        if (progressPrompt != null)
        {
            progressPrompt.SetActive(false);
        }
    }

    /// <summary>
    /// Returns immediately; the export runs as a coroutine so capture, layout and UI updates can
    /// span frames, and the result arrives through onComplete.
    /// </summary>
    public void BeginPDFExport(Vector2 aspectRatio, Action<string> onComplete = null)
    {
        StartCoroutine(GenerateHighQualityPDF(aspectRatio, onComplete));
    }

    private IEnumerator GenerateHighQualityPDF(Vector2 aspectRatio, Action<string> onComplete)
    {
        ProgressPrompt.SafeShow("Preparing High Quality Export", 0f, "Detecting hardware...");

        // Gives the prompt one frame to appear before the scene search and capture start.
        yield return null;

        // Searched on every export; when none exists the export ends with a null result and export
        // mode is left as it was.
        TileCaptureSystem tileCapture = FindFirstObjectByType<TileCaptureSystem>();

        if (tileCapture == null)
        {
            Debug.LogError("[HQ Export] TileCaptureSystem not found.");
            ProgressPrompt.SafeHide();
            onComplete?.Invoke(null);
            yield break;
        }

        // Filled by the capture completion callback through the closure below; if the capture
        // never reports a texture it stays null and the check after the capture ends the export.
        Texture2D finalTexture = null;
        int capturedWidth = 0;
        int capturedHeight = 0;

        ProgressPrompt.SafeUpdate(0.15f, "Capturing tiles...");

        // Capture progress 0..1 is mapped onto 0.15..0.7 of the bar; progress 0.5 shows the bar at
        // 0.425 with the label "Capturing... 50%".
        yield return StartCoroutine(
            tileCapture.CaptureUltra(
                (progress) =>
                {
                    ProgressPrompt.SafeUpdate(
                        Mathf.Lerp(0.15f, 0.7f, progress),
                        $"Capturing... {Mathf.RoundToInt(progress * 100f)}%"
                    );
                },
                (tex, w, h) =>
                {
                    finalTexture = tex;
                    capturedWidth = w;
                    capturedHeight = h;

                }
            )
        );

        if (finalTexture == null)
        {
            Debug.LogError("[HQ Export] Texture capture failed.");
            ProgressPrompt.SafeHide();
            onComplete?.Invoke(null);
            yield break;
        }

        // Blends the drawing overlay into finalTexture in place; if any required reference is
        // missing it returns without changes and the export continues without the overlay.
        yield return StartCoroutine(
            ApplyOverlayFromCanvas(finalTexture, capturedWidth, capturedHeight)
        );

        ProgressPrompt.SafeUpdate(0.75f, "Encoding image...");
        yield return null;

        // The fixed file name means each export overwrites the previous temporary JPEG; CreatePDF
        // reads it back and deletes it after a successful write.
        string tempImagePath = Path.Combine(
            Application.persistentDataPath,
            "exportHQ.jpg"
        );

        // Quality drops as width grows: 12288 px or wider gives 85, 8192 to 12287 gives 90,
        // anything narrower keeps 100; a 10000-px-wide capture encodes at 90.
        int jpegQuality = capturedWidth >= 12288 ? 85
                        : capturedWidth >= 8192 ? 90
                        : 100;

        Debug.Log($"[PDFExporter] JPEG quality: {jpegQuality} for {capturedWidth}x{capturedHeight}");

        byte[] imageBytes = finalTexture.EncodeToJPG(jpegQuality);
        File.WriteAllBytes(tempImagePath, imageBytes);

        // Released once its JPEG bytes are on disk; later steps use only the file and the saved
        // width and height.
        Destroy(finalTexture);

        ProgressPrompt.SafeUpdate(0.85f, "Preparing save dialog...");
        yield return null;

        string filePath = GetPDFSavePath();

        // An empty or null path means the dialog was cancelled: the prompt is hidden, the legend
        // layout group re-enabled and export mode exited before reporting null.
        if (string.IsNullOrEmpty(filePath))
        {
            ProgressPrompt.SafeHide();

            if (app.exportManager.legendGLG != null)
            {
                app.exportManager.legendGLG.enabled = true;
            }

            if (app.menuManager != null)
            {
                app.menuManager.ExitExportMode();
            }

            onComplete?.Invoke(null);
            yield break;
        }

        ProgressPrompt.SafeUpdate(0.9f, "Generating PDF...");
        yield return null;

        // CreatePDF shows the success or failure prompt and exits export mode itself, so this
        // method only finishes the progress display.
        bool success = CreatePDF(
            tempImagePath,
            filePath,
            capturedWidth,
            capturedHeight,
            aspectRatio
        );

        if (success)
        {
            ProgressPrompt.SafeUpdate(1f, "Export complete");
            // Keeps the "Export complete" state visible for half a second before the prompt is
            // hidden; on failure the prompt hides at once.
            yield return new WaitForSeconds(0.5f);
        }

        ProgressPrompt.SafeHide();
        onComplete?.Invoke(success ? filePath : null);
    }

    /// <summary>
    /// Renders the drawing overlay canvas offscreen at the camera render size and blends it onto
    /// finalTexture. Any missing reference, layer or zero size ends it without touching the
    /// texture.
    /// </summary>
    private IEnumerator ApplyOverlayFromCanvas(
        Texture2D finalTexture,
        int capturedWidth,
        int capturedHeight)
    {
        if (finalTexture == null)
            yield break;

        yield return null;

        if (app == null)
            yield break;

        if (app.exportManager == null)
            yield break;

        if (app.menuManager == null)
        {
            yield break;
        }

        if (app.exportManager.cameraRender == null)
        {
            yield break;
        }

        GameObject overlayRootObject = app.menuManager.DrawingOverlay;
        if (overlayRootObject == null)
        {
            yield break;
        }

        Canvas overlayCanvas = overlayRootObject.GetComponent<Canvas>();
        if (overlayCanvas == null)
        {
            yield break;
        }

        RectTransform overlayRoot = overlayRootObject.GetComponent<RectTransform>();

        // The temp camera culls by this layer, so the project must define a layer with this exact
        // name; otherwise NameToLayer returns -1 and the overlay is skipped with an error.
        int overlayLayer = LayerMask.NameToLayer("ExportOverlay");
        if (overlayLayer < 0)
        {
            Debug.LogError("[PDFExporter] Missing GameObject layer: ExportOverlay. Add it in Project Settings > Tags and Layers.");
            yield break;
        }

        // The overlay renders at the size of cameraRender, not the captured size;
        // CompositeOverlayScaled later stretches it across the captured texture.
        int overlayWidth = app.exportManager.cameraRender.width;
        int overlayHeight = app.exportManager.cameraRender.height;

        if (overlayWidth <= 0 || overlayHeight <= 0)
        {
            yield break;
        }

        GameObject camObj = null;
        RenderTexture rt = null;
        Texture2D overlayTex = null;

        // Everything the render changes is captured here so the finally block can put the canvas
        // back exactly as it was.
        RenderMode previousMode = overlayCanvas.renderMode;
        Camera previousCamera = overlayCanvas.worldCamera;
        float previousPlaneDistance = overlayCanvas.planeDistance;
        bool previousOverrideSorting = overlayCanvas.overrideSorting;
        string previousSortingLayerName = overlayCanvas.sortingLayerName;
        int previousSortingOrder = overlayCanvas.sortingOrder;
        bool previousOverlayActive = overlayRootObject.activeSelf;

        // Cached for the whole hierarchy, inactive children included, because SetLayerRecursively
        // overwrites every one of them.
        var previousLayers = CacheLayers(overlayRootObject);

        // Cache CanvasScaler settings
        var scaler = overlayCanvas.GetComponent<CanvasScaler>();
        // Placeholders only; these are restored solely when a scaler exists, the same condition
        // under which they are read.
        CanvasScaler.ScaleMode originalScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        Vector2 originalReferenceResolution = Vector2.zero;
        float originalMatchValue = 0f;

        if (scaler != null)
        {
            originalScaleMode = scaler.uiScaleMode;
            originalReferenceResolution = scaler.referenceResolution;
            originalMatchValue = scaler.matchWidthOrHeight;
        }

        // Yields inside this try are allowed because there is no catch; the finally block restores
        // state and destroys the temporary camera and render texture once the render step
        // completes or throws.
        try
        {
            // Hide overlay while configuring so it does not flash in the real UI.
            overlayRootObject.SetActive(false);

            // HQ temp camera
            camObj = new GameObject("TempOverlayCam");
            Camera overlayCam = camObj.AddComponent<Camera>();

            // Clearing to transparent black leaves untouched pixels at alpha 0, so the compositor
            // skips them and the captured image shows through.
            overlayCam.clearFlags = CameraClearFlags.SolidColor;
            overlayCam.backgroundColor = Color.clear;
            overlayCam.orthographic = true;
            overlayCam.cullingMask = 1 << overlayLayer;
            // The wide near/far range around the camera keeps the canvas placed at planeDistance 1
            // inside the clip volume.
            overlayCam.nearClipPlane = -1000f;
            overlayCam.farClipPlane = 1000f;
            overlayCam.allowHDR = false;
            overlayCam.allowMSAA = false;

            // ARGB32 keeps the alpha channel for the readback; no depth buffer, antialiasing or
            // mipmaps, so the texture holds one sample per pixel at exactly the overlay size.
            rt = new RenderTexture(
                overlayWidth,
                overlayHeight,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Default
            );
            rt.antiAliasing = 1;
            rt.useMipMap = false;
            rt.autoGenerateMips = false;
            rt.Create();

            overlayCam.targetTexture = rt;

            // Temporarily make the overlay renderable by the temp camera.
            overlayCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            // Applied once before TransferOverlay so that call runs with the canvas already bound
            // to the temp camera at sorting order 5000 on the UI layer.
            overlayCanvas.worldCamera = overlayCam;
            overlayCanvas.planeDistance = 1f;
            overlayCanvas.overrideSorting = true;
            overlayCanvas.sortingLayerName = "UI";
            overlayCanvas.sortingOrder = 5000;

            // Force HQ canvas size to match final export resolution.
            if (scaler != null)
            {
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Reference resolution matches the render texture size so the canvas scales
                // against the export target rather than the live screen setup.
                scaler.referenceResolution = new Vector2(overlayWidth, overlayHeight);
                scaler.matchWidthOrHeight = 0.5f;
            }

            app.exportManager.TransferOverlay();

            // Force all overlay UI settings after TransferOverlay runs.
            overlayCanvas.renderMode = RenderMode.ScreenSpaceCamera;
            overlayCanvas.worldCamera = overlayCam;
            overlayCanvas.planeDistance = 1f;
            overlayCanvas.overrideSorting = true;
            overlayCanvas.sortingLayerName = "UI";
            overlayCanvas.sortingOrder = 5000;

            if (scaler != null)
            {
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(overlayWidth, overlayHeight);
                scaler.matchWidthOrHeight = 0.5f;
            }

            // Render-texture cameras only render what the temp camera culls.
            // Keep the RectTransform layers too, not just the Canvas objects.
            SetLayerRecursively(overlayRootObject, overlayLayer);

            // Activated only after layers and render settings are in place.
            overlayRootObject.SetActive(true);

            Canvas.ForceUpdateCanvases();

            if (overlayRoot != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(overlayRoot);
            }

            // Give UI one frame to resolve anchors/layout before rendering.
            yield return null;

            // A rebuild after the frame and another after WaitForEndOfFrame pick up layout changes
            // made during that frame before the single manual render.
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();
            Canvas.ForceUpdateCanvases();

            // Draws once into rt on demand; the camera has no other use and is destroyed in
            // finally.
            overlayCam.Render();

            // ReadPixels copies from the active render texture, so rt is made active first; both
            // sizes match, so the full rect maps one to one.
            RenderTexture.active = rt;

            overlayTex = new Texture2D(
                overlayWidth,
                overlayHeight,
                TextureFormat.RGBA32,
                false
            );

            overlayTex.ReadPixels(
                new Rect(0, 0, overlayWidth, overlayHeight),
                0,
                0
            );

            // The second false keeps the texture readable, which GetPixels32 in the compositor
            // needs.
            overlayTex.Apply(false, false);

            RenderTexture.active = null;
            overlayCam.targetTexture = null;
        }
        finally
        {
            // Cleared again here in case the try block stopped between activating rt and clearing
            // it.
            RenderTexture.active = null;

            if (overlayRootObject != null)
            {
                // The overlay is turned off first and only set back to its cached active state at
                // the end, after layers and canvas settings are restored.
                overlayRootObject.SetActive(false);
            }

            // Restore ALL canvas state
            if (overlayCanvas != null)
            {
                overlayCanvas.renderMode = previousMode;
                overlayCanvas.worldCamera = previousCamera;
                overlayCanvas.planeDistance = previousPlaneDistance;
                overlayCanvas.overrideSorting = previousOverrideSorting;
                overlayCanvas.sortingLayerName = previousSortingLayerName;
                overlayCanvas.sortingOrder = previousSortingOrder;
            }

            // Restore CanvasScaler
            if (scaler != null)
            {
                scaler.uiScaleMode = originalScaleMode;
                scaler.referenceResolution = originalReferenceResolution;
                scaler.matchWidthOrHeight = originalMatchValue;
            }

            // Restores every cached object's layer; entries whose objects have since been
            // destroyed are skipped.
            RestoreLayers(previousLayers);

            if (overlayRootObject != null)
            {
                overlayRootObject.SetActive(previousOverlayActive);
            }

            if (rt != null)
            {
                // Release frees the GPU surface before the RenderTexture object itself is
                // destroyed.
                rt.Release();
                Destroy(rt);
            }

            if (camObj != null)
            {
                Destroy(camObj);
            }
        }

        yield return null;

        // overlayTex stays null if the render step threw, in which case finalTexture is left
        // unchanged.
        if (overlayTex != null)
        {
            CompositeOverlayScaled(finalTexture, overlayTex);
            Destroy(overlayTex);
        }

        yield return null;
    }
    /// <summary>
    /// Alpha-blends overlayTex over baseTex in place, sampling the overlay by nearest neighbour so
    /// the two sizes need not match. Both pixel arrays are row-major from the bottom row, indexed y
    /// * width + x.
    /// </summary>
    private void CompositeOverlayScaled(Texture2D baseTex, Texture2D overlayTex)
    {
        int baseW = baseTex.width;
        int baseH = baseTex.height;

        int overlayW = overlayTex.width;
        int overlayH = overlayTex.height;

        Color32[] basePixels = baseTex.GetPixels32();
        Color32[] overlayPixels = overlayTex.GetPixels32();

        for (int y = 0; y < baseH; y++)
        {
            // Rows map end to end: y 0 hits overlay row 0 and the last base row hits the last
            // overlay row. With baseH 4 and overlayH 2, y 1 gives round(1/3) = 0 and y 2 gives
            // round(2/3) = 1. A one-row base maps to row 0, avoiding a divide by zero.
            int oy = Mathf.Clamp(
                Mathf.RoundToInt((baseH <= 1 ? 0f : (float)y / (baseH - 1)) * (overlayH - 1)),
                0,
                overlayH - 1
            );

            for (int x = 0; x < baseW; x++)
            {
                // Columns use the same end-to-end mapping as rows.
                int ox = Mathf.Clamp(
                    Mathf.RoundToInt((baseW <= 1 ? 0f : (float)x / (baseW - 1)) * (overlayW - 1)),
                    0,
                    overlayW - 1
                );

                int oi = oy * overlayW + ox;
                Color32 op = overlayPixels[oi];

                // Alpha 0 or 1 counts as transparent and leaves the base pixel untouched, which
                // covers the cleared background of the overlay render.
                if (op.a <= 1)
                    continue;

                int bi = y * baseW + x;

                Color32 bp = basePixels[bi];

                // Per-channel "over" blend with the result forced opaque; overlay red 255 at alpha
                // 128 over base red 0 gives 255 * 0.502 ≈ 128.
                float a = op.a / 255f;
                float inv = 1f - a;

                basePixels[bi] = new Color32(
                    (byte)Mathf.RoundToInt(op.r * a + bp.r * inv),
                    (byte)Mathf.RoundToInt(op.g * a + bp.g * inv),
                    (byte)Mathf.RoundToInt(op.b * a + bp.b * inv),
                    255
                );
            }
        }

        // Written back in one call and uploaded, keeping the texture readable for the later JPEG
        // encode.
        baseTex.SetPixels32(basePixels);
        baseTex.Apply(false, false);
    }
    /// <summary>
    /// Opens the native save dialog filtered to .pdf with the cleaned drawing name as the default;
    /// the empty directory argument leaves the start folder to the dialog.
    /// </summary>
    private string GetPDFSavePath()
    {
        var extensions = new[] {
            new ExtensionFilter("PDF Files", "pdf")
        };

        string defaultFileName = GetSafeDrawingName() + ".pdf";
        

        return StandaloneFileBrowser.SaveFilePanel(
            "Save High Quality PDF",
            "",
            defaultFileName,
            extensions
        );
    }

    /// <summary>
    /// Writes a one-page PDF by hand: catalog, pages tree, page, an image XObject holding the JPEG
    /// bytes unchanged through DCTDecode, and a content stream that draws it. Returns true with a
    /// success prompt; any exception exits export mode, picks a message and returns false.
    /// </summary>
    private bool CreatePDF(
        string imagePath,
        string pdfPath,
        int imgWidth,
        int imgHeight,
        Vector2 aspectRatio
    )
    {
        try
        {
            byte[] imageBytes = File.ReadAllBytes(imagePath);
            int imageLength = imageBytes.Length;

            // The page takes the image aspect with the long side fixed at 842 points: 4000x2000
            // gives an 842x421 page, and 3000x4000 gives round(631.5) = 632 wide by 842 high.
            float imageAspect = (float)imgWidth / imgHeight;

            int pdfWidth;
            int pdfHeight;

            if (imageAspect >= 1f)
            {
                pdfWidth = 842;
                pdfHeight = Mathf.RoundToInt(842f / imageAspect);
            }
            else
            {
                pdfHeight = 842;
                pdfWidth = Mathf.RoundToInt(842f * imageAspect);
            }

            // Because the page already has the image's aspect, both scales nearly match and the
            // offsets are 0 or one point from rounding; for 4000x2000, sc = 0.2105 and the image
            // fills 842x421 at 0,0.
            float scaleX = (float)pdfWidth / imgWidth;
            float scaleY = (float)pdfHeight / imgHeight;
            float sc = Mathf.Min(scaleX, scaleY);

            int drawW = Mathf.RoundToInt(imgWidth * sc);
            int drawH = Mathf.RoundToInt(imgHeight * sc);

            int offsetX = (pdfWidth - drawW) / 2;
            int offsetY = (pdfHeight - drawH) / 2;

            using (FileStream fs = new FileStream(
                pdfPath,
                FileMode.Create,
                FileAccess.Write
            ))
            using (BinaryWriter writer = new BinaryWriter(
                fs,
                Encoding.ASCII
            ))
            {
                // Byte position of each object header, objects 1 to 5 in order, read from
                // fs.Position just before the header is written; the xref table depends on these
                // exact positions.
                List<long> offsets = new List<long>();

                // Each line goes out as raw ASCII bytes ending in a bare LF, so byte counts and
                // offsets are predictable.
                void WriteLine(string line)
                {
                    writer.Write(
                        Encoding.ASCII.GetBytes(line + "\n")
                    );
                }

                WriteLine("%PDF-1.4");

                offsets.Add(fs.Position);
                WriteLine("1 0 obj");
                WriteLine("<< /Type /Catalog /Pages 2 0 R >>");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                WriteLine("2 0 obj");
                WriteLine("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                WriteLine("3 0 obj");
                WriteLine("<< /Type /Page /Parent 2 0 R " +
                          "/Resources << /XObject << /Im1 4 0 R >> >>");
                WriteLine($"/MediaBox [0 0 {pdfWidth} {pdfHeight}] " +
                          "/Contents 5 0 R >>");
                WriteLine("endobj");

                offsets.Add(fs.Position);
                WriteLine("4 0 obj");
                WriteLine($"<< /Type /XObject /Subtype /Image " +
                          $"/Width {imgWidth} /Height {imgHeight} " +
                          $"/ColorSpace /DeviceRGB");
                // /Length must equal the JPEG byte count exactly, since readers use it to find the
                // end of the stream.
                WriteLine($"/BitsPerComponent 8 " +
                          $"/Filter /DCTDecode /Length {imageLength} >>");
                WriteLine("stream");

                writer.Write(imageBytes, 0, imageBytes.Length);

                // The leading newline puts endstream on its own line after the binary data.
                WriteLine("\nendstream");
                WriteLine("endobj");

                offsets.Add(fs.Position);

                // cm scales the unit image square to drawW by drawH and moves it to the offset; q
                // and Q save and restore the graphics state around Do.
                string content =
                    $"q {drawW} 0 0 {drawH} {offsetX} {offsetY} cm /Im1 Do Q";

                byte[] contentBytes = Encoding.ASCII.GetBytes(content);

                WriteLine("5 0 obj");
                WriteLine($"<< /Length {contentBytes.Length} >>");
                WriteLine("stream");
                writer.Write(contentBytes, 0, contentBytes.Length);
                WriteLine("\nendstream");
                WriteLine("endobj");

                long xrefPos = fs.Position;

                WriteLine("xref");
                // The subsection starts at object 0 and has six entries, the free entry plus five
                // objects; each entry is a 10-digit offset, a 5-digit generation and a flag,
                // padded with a space so that with the LF it is 20 bytes.
                WriteLine($"0 {offsets.Count + 1}");
                WriteLine("0000000000 65535 f ");

                foreach (long objOffset in offsets)
                {
                    WriteLine(
                        objOffset.ToString("D10") + " 00000 n "
                    );
                }

                WriteLine("trailer");
                WriteLine(
                    $"<< /Size {offsets.Count + 1} /Root 1 0 R >>"
                );
                // Holds the byte offset of the xref keyword, captured before the table was
                // written.
                WriteLine("startxref");
                WriteLine(xrefPos.ToString());
                WriteLine("%%EOF");
            }
            // Runs only after the using blocks have closed the file, so the PDF is complete before
            // the success prompt appears.
            app.menuManager.ExportName = Path.GetFileName(pdfPath);
            if (File.Exists(imagePath))
            {
                File.Delete(imagePath);
            }
            app.prompt.SendPrompt($"'{app.menuManager.ExportName}' saved successfully!", true, true);
            app.exportManager.legendGLG.enabled = true;
            app.menuManager.ExitExportMode();
            Debug.Log($"PDF generated: {pdfPath}");
            return true;
        }
        catch (Exception ex)
        {
            app.menuManager.ExitExportMode();
            Debug.LogWarning($"PDF generation failed: {ex.Message}");
            if (app.prompt != null)
            {
                // Message text decides the prompt: a message containing "Sharing violation" gets
                // the file-is-open hint, any other failure gets the generic one.
                if (ex.Message.Contains("Sharing violation"))
                {
                    app.prompt.SendPrompt("Failed to save PDF: The file is currently open. Please close it and try again.", false, true);
                }
                else
                {
                    app.prompt.SendPrompt("PDF generation failed. Please try again.", false, true);
                }
            }

            return false;
        }
    }
    /// <summary>
    /// Maps the root and every descendant, inactive ones included, to its current layer; a null
    /// root gives an empty map.
    /// </summary>
    private Dictionary<GameObject, int> CacheLayers(GameObject root)
    {
        Dictionary<GameObject, int> layers = new Dictionary<GameObject, int>();

        if (root == null)
            return layers;

        Transform[] transforms = root.GetComponentsInChildren<Transform>(true);

        for (int i = 0; i < transforms.Length; i++)
        {
            layers[transforms[i].gameObject] = transforms[i].gameObject.layer;
        }

        return layers;
    }

    /// <summary>
    /// Puts back each cached layer; keys that compare equal to null, as destroyed Unity objects do,
    /// are skipped.
    /// </summary>
    private void RestoreLayers(Dictionary<GameObject, int> layers)
    {
        if (layers == null)
            return;

        foreach (KeyValuePair<GameObject, int> pair in layers)
        {
            if (pair.Key != null)
            {
                pair.Key.layer = pair.Value;
            }
        }
    }
    /// <summary>
    /// Sets the layer on root and every descendant, inactive ones included, by recursing through
    /// the transform children.
    /// </summary>
    private void SetLayerRecursively(GameObject root, int layer)
    {
        if (root == null)
            return;

        root.layer = layer;

        foreach (Transform child in root.transform)
        {
            if (child != null)
                SetLayerRecursively(child.gameObject, layer);
        }
    }

    /// <summary>
    /// Falls back to "Untitled" when the text is missing or blank; invalid filename characters are
    /// removed before trimming, so a name made only of such characters becomes empty and the
    /// default file name is just ".pdf".
    /// </summary>
    private string GetSafeDrawingName()
    {
        string name = app.menuManager?.Drawingnametext?.text;

        if (string.IsNullOrWhiteSpace(name))
            name = "Untitled";

        // Remove invalid filename characters.
        foreach (char c in Path.GetInvalidFileNameChars())
            name = name.Replace(c.ToString(), "");

        return name.Trim();
    }
}
