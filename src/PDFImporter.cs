/*
 * Renders the first page of a PDF through the native pdfium library into Unity Texture2D objects,
 * either as a whole page or as a zoomed sub-region at higher resolution. Each public coroutine
 * initialises pdfium, loads the document and page, works out a bitmap size from the page size in
 * points, the rotation and a DPI, renders into a native BGRA bitmap, and frees every native handle
 * in its own finally block. A private copy coroutine turns the native buffer into a Texture2D: it
 * swaps colour channels, flips rows for Unity's bottom-up layout and yields every few rows to keep
 * frames responsive. Results come back only through callbacks, and ProgressPrompt shows progress
 * throughout.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class PDFImporter
{
    /// <summary>
    /// Upper bound for either texture side; the code always takes the smaller of this and
    /// SystemInfo.maxTextureSize, so a device with a lower limit wins.
    /// </summary>
    private const int PreferredMaxTextureSize = 4096;

    /// <summary>
    /// Each public coroutine calls this before any other pdfium call and pairs it with
    /// FPDF_DestroyLibrary in its finally block, after the page and document are closed.
    /// </summary>
    [DllImport("pdfium")]
    private static extern void FPDF_InitLibrary();

    [DllImport("pdfium")]
    private static extern void FPDF_DestroyLibrary();

    [DllImport("pdfium")]
    private static extern IntPtr FPDF_LoadDocument(string file_path, IntPtr password);

    [DllImport("pdfium")]
    private static extern IntPtr FPDF_LoadPage(IntPtr document, int page_index);

    [DllImport("pdfium")]
    private static extern void FPDF_ClosePage(IntPtr page);

    [DllImport("pdfium")]
    private static extern void FPDF_CloseDocument(IntPtr document);

    [DllImport("pdfium")]
    private static extern float FPDF_GetPageWidth(IntPtr page);

    [DllImport("pdfium")]
    private static extern float FPDF_GetPageHeight(IntPtr page);

    /// <summary>
    /// Used only as a fallback when the loaded page reports a width or height of 1 point or less.
    /// </summary>
    [DllImport("pdfium")]
    private static extern bool FPDF_GetPageSizeByIndex(IntPtr document, int page_index, out double width, out double height);

    [DllImport("pdfium")]
    private static extern int FPDFPage_GetRotation(IntPtr page);

    /// <summary>
    /// The code always passes alpha 1, so the bitmap holds 4 bytes per pixel in B,G,R,A order,
    /// which every copy loop below assumes.
    /// </summary>
    [DllImport("pdfium")]
    private static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

    [DllImport("pdfium")]
    private static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    [DllImport("pdfium")]
    private static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);

    /// <summary>
    /// Bytes per row; it can be larger than width*4, so row offsets are always computed from the
    /// stride and not from the width.
    /// </summary>
    [DllImport("pdfium")]
    private static extern int FPDFBitmap_GetStride(IntPtr bitmap);

    /// <summary>
    /// start_x/start_y and size_x/size_y place a page image of that size inside the bitmap, and
    /// anything outside the bitmap is clipped; RegrabPdfRegionForRawImage relies on this to render
    /// a window of a larger virtual page.
    /// </summary>
    [DllImport("pdfium")]
    private static extern void FPDF_RenderPageBitmap(
        IntPtr bitmap,
        IntPtr page,
        int start_x,
        int start_y,
        int size_x,
        int size_y,
        int rotate,
        int flags);

    /// <summary>
    /// Renders page 0 at the given DPI, capped to the texture limit, and hands the texture to
    /// callback, or null on any failure. Each yield return null gives the prompt a frame to redraw
    /// between steps.
    /// </summary>
    public static IEnumerator ConvertPDFToTextureCoroutine(
        string pdfPath,
        int dpi = 300,
        bool highQuality = false,
        Action<Texture2D> callback = null)
    {
        if (!File.Exists(pdfPath))
        {
            ProgressPrompt.Instance.Show("PDF file not found.", 0f, "<b>0%</b>");
            callback?.Invoke(null);
            yield break;
        }

        ProgressPrompt.Instance.Show("Starting PDF conversion...", 0f, "<b>0%</b>");

        FPDF_InitLibrary();
        // The library is already initialised at this point, so the try/finally below must start
        // before any further early exit for FPDF_DestroyLibrary to run.
        yield return null;

        IntPtr pdfDoc = IntPtr.Zero;
        IntPtr pdfPage = IntPtr.Zero;
        IntPtr bitmap = IntPtr.Zero;

        // Handles start as IntPtr.Zero so the finally block releases only what was actually
        // created, on the success path and on each yield break.
        try
        {
            ProgressPrompt.Instance.UpdateProgress(0.1f, "Loading PDF document... <b>10%</b>");
            pdfDoc = FPDF_LoadDocument(pdfPath, IntPtr.Zero);

            if (pdfDoc == IntPtr.Zero)
            {
                ProgressPrompt.Instance.UpdateProgress(0.1f, "Unable to load PDF document. <b>10%</b>");
                callback?.Invoke(null);
                yield break;
            }

            yield return null;

            ProgressPrompt.Instance.UpdateProgress(0.2f, "Loading first page... <b>20%</b>");
            pdfPage = FPDF_LoadPage(pdfDoc, 0);

            if (pdfPage == IntPtr.Zero)
            {
                ProgressPrompt.Instance.UpdateProgress(0.2f, "Unable to load first page. <b>20%</b>");
                callback?.Invoke(null);
                yield break;
            }

            yield return null;

            float pageWidth = FPDF_GetPageWidth(pdfPage);
            float pageHeight = FPDF_GetPageHeight(pdfPage);

            // Falls back to the size by index and then to a fixed 612x792 point size, so the DPI
            // maths never starts from a zero or tiny page.
            if (pageWidth <= 1f || pageHeight <= 1f)
            {
                if (FPDF_GetPageSizeByIndex(pdfDoc, 0, out double fallbackWidth, out double fallbackHeight))
                {
                    pageWidth = (float)fallbackWidth;
                    pageHeight = (float)fallbackHeight;
                }
                else
                {
                    pageWidth = 612f;
                    pageHeight = 792f;
                }
            }

            int rotation = FPDFPage_GetRotation(pdfPage);
            // pdfium reports rotation as 0..3 quarter turns, so 1 and 3 are the sideways cases
            // where the rendered width and height swap.
            bool rotated90 = rotation == 1 || rotation == 3;

            ProgressPrompt.Instance.UpdateProgress(
                0.3f,
                $"PDF page loaded. Rotation: {rotation * 90}°. <b>30%</b>");
            yield return null;

            if (highQuality)
            {
                // For example, 300 DPI becomes 750 DPI here.
                dpi = Mathf.RoundToInt(dpi * 2.5f);
                ProgressPrompt.Instance.UpdateProgress(
                    0.4f,
                    $"High quality mode enabled. DPI increased to {dpi}. <b>40%</b>");
                yield return null;
            }

            // Swapping for 90/270 degree pages makes the bitmap match the upright rendered page
            // and not the unrotated media box.
            float effectiveWidth = rotated90 ? pageHeight : pageWidth;
            float effectiveHeight = rotated90 ? pageWidth : pageHeight;

            // Points are 1/72 inch, so a 612x792 page at 300 DPI gives 2550x3300 pixels.
            int renderWidth = Mathf.Max(1, Mathf.RoundToInt(effectiveWidth * dpi / 72f));
            int renderHeight = Mathf.Max(1, Mathf.RoundToInt(effectiveHeight * dpi / 72f));

            int safeMaxSize = Mathf.Min(SystemInfo.maxTextureSize, PreferredMaxTextureSize);

            // Scales both sides by the same factor to keep aspect: 612x792 at 750 DPI gives
            // 6375x8250, scale min(0.642, 0.496)=0.496, giving 3165x4096 with a 4096 cap.
            if (renderWidth > safeMaxSize || renderHeight > safeMaxSize)
            {
                float scale = Mathf.Min(
                    safeMaxSize / (float)renderWidth,
                    safeMaxSize / (float)renderHeight);

                renderWidth = Mathf.Max(1, Mathf.RoundToInt(renderWidth * scale));
                renderHeight = Mathf.Max(1, Mathf.RoundToInt(renderHeight * scale));
            }

            ProgressPrompt.Instance.UpdateProgress(
                0.55f,
                $"Rendering full page {renderWidth} x {renderHeight}... <b>55%</b>");

            bitmap = FPDFBitmap_Create(renderWidth, renderHeight, 1);
            if (bitmap == IntPtr.Zero)
            {
                ProgressPrompt.Instance.UpdateProgress(0.55f, "Failed to create bitmap. <b>55%</b>");
                callback?.Invoke(null);
                yield break;
            }

            // Passing the page rotation makes pdfium draw the page upright into the swapped-size
            // bitmap.
            FPDF_RenderPageBitmap(
                bitmap,
                pdfPage,
                0,
                0,
                renderWidth,
                renderHeight,
                rotation,
                0);

            yield return null;

            Texture2D finalTex = null;
            // The nested coroutine runs to completion before the next line, and its result comes
            // back through the lambda into finalTex, which stays null if the buffer could not be
            // read.
            yield return ConvertBitmapToTextureCoroutine(
                bitmap,
                renderWidth,
                renderHeight,
                tex => finalTex = tex);

            if (finalTex != null)
            {
                UnityEngine.Debug.Log(
                    $"[PDFImporter] Full load complete. Final texture={finalTex.width}x{finalTex.height}");
            }

            callback?.Invoke(finalTex);
            ProgressPrompt.Instance.UpdateProgress(1f, "PDF conversion complete. <b>100%</b>");
        }
        finally
        {
            if (bitmap != IntPtr.Zero)
                FPDFBitmap_Destroy(bitmap);

            if (pdfPage != IntPtr.Zero)
                FPDF_ClosePage(pdfPage);

            if (pdfDoc != IntPtr.Zero)
                FPDF_CloseDocument(pdfDoc);

            FPDF_DestroyLibrary();
        }
    }

    /// <summary>
    /// Copies the native BGRA bitmap into a new RGBA32 texture of width x height, reporting
    /// progress as it goes; callback gets null if the buffer pointer is zero. After delivering the
    /// texture it waits 0.15 s and hides the shared prompt.
    /// </summary>
    private static IEnumerator ConvertBitmapToTextureCoroutine(
        IntPtr bitmap,
        int width,
        int height,
        Action<Texture2D> callback)
    {
        IntPtr buffer = FPDFBitmap_GetBuffer(bitmap);
        if (buffer == IntPtr.Zero)
        {
            ProgressPrompt.SafeShow("Failed to retrieve image data.", 0f, "<b>0%</b>");
            callback?.Invoke(null);
            yield break;
        }

        int stride = FPDFBitmap_GetStride(bitmap);
        // The copy uses stride*height bytes, so padding bytes at the end of each row are included
        // and then skipped by indexing.
        int srcSize = stride * height;

        byte[] src = new byte[srcSize];
        Marshal.Copy(buffer, src, 0, srcSize);

        byte[] outPixels = new byte[width * height * 4];

        ProgressPrompt.SafeShow("Extracting image from PDF...", 0f, "<b>0%</b>");
        // Yields once every 10, 20 or 50 rows depending on height, so a 3300-row page yields about
        // 66 times and taller renders yield less often.
        int chunkSize = height < 1000 ? 10 : (height < 3000 ? 20 : 50);

        for (int y = 0; y < height; y++)
        {
            // pdfium rows run top-down and Unity texture data runs bottom-up, so output row y
            // reads source row height-1-y.
            int srcRow = (height - 1 - y) * stride;
            int dstRow = y * width * 4;

            for (int x = 0; x < width; x++)
            {
                int srcIndex = srcRow + x * 4;
                int dstIndex = dstRow + x * 4;

                // Reorders B,G,R,A into R,G,B,A; alpha keeps its place.
                outPixels[dstIndex + 0] = src[srcIndex + 2];
                outPixels[dstIndex + 1] = src[srcIndex + 1];
                outPixels[dstIndex + 2] = src[srcIndex + 0];
                outPixels[dstIndex + 3] = src[srcIndex + 3];
            }

            if (y % chunkSize == 0)
            {
                // Progress is the finished row over the last row index; the height<=1 guard avoids
                // dividing by zero.
                float percent = height <= 1 ? 1f : (float)y / (height - 1);
                ProgressPrompt.SafeUpdate(percent, $"<b>{Mathf.RoundToInt(percent * 100f)}%</b> extracting image...");
                yield return null;
            }
        }

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
        tex.LoadRawTextureData(outPixels);
        tex.Apply(false, false);

        ProgressPrompt.SafeUpdate(1f, "<b>100%</b> extraction complete.");
        callback?.Invoke(tex);

        // The short delay keeps the 100% message visible before the prompt is hidden.
        yield return new WaitForSeconds(0.15f);
        ProgressPrompt.Instance.Hide();
    }

    /// <summary>
    /// Works out which part of the PDF plane an orthographic camera sees, then re-renders only that
    /// part at a raised DPI. The result carries the texture plus the UV scale and offset the caller
    /// needs to map it back onto the plane.
    /// </summary>
    public static IEnumerator RegrabAtZoom(
        string pdfPath,
        Camera cam,
        Renderer pdfRenderer,
        int baseDpi,
        Action<RegrabResult> callback)
    {
        // These defaults mean a full page with no texture, and they are what callback gets on
        // every failure path below.
        RegrabResult result = new RegrabResult
        {
            texture = null,
            uvScale = Vector2.one,
            uvOffset = Vector2.zero,
            isFullPage = true
        };

        if (string.IsNullOrEmpty(pdfPath) || !File.Exists(pdfPath))
        {
            ProgressPrompt.Instance.Show("PDF file not found.", 0f, "<b>0%</b>");
            callback?.Invoke(result);
            yield break;
        }

        if (cam == null || pdfRenderer == null)
        {
            UnityEngine.Debug.LogError("[PDFImporter] RegrabAtZoom failed: missing camera or renderer.");
            callback?.Invoke(result);
            yield break;
        }

        // World-space bounding box of the renderer; only its x and y extents are used, so the
        // plane is read as lying in the XY plane.
        Bounds planeBounds = pdfRenderer.bounds;

        // orthographicSize is half the visible height, and multiplying by aspect gives half the
        // visible width.
        float orthoSize = cam.orthographicSize;
        float halfWidth = orthoSize * cam.aspect;

        Vector3 camPos = cam.transform.position;

        float camLeft = camPos.x - halfWidth;
        float camRight = camPos.x + halfWidth;
        float camBottom = camPos.y - orthoSize;
        float camTop = camPos.y + orthoSize;

        // InverseLerp clamps to 0..1, so a view past the plane edge is cut to it: bounds x -5..5
        // and view x -2..2 give U 0.3..0.7.
        float uvLeft = Mathf.InverseLerp(planeBounds.min.x, planeBounds.max.x, camLeft);
        float uvRight = Mathf.InverseLerp(planeBounds.min.x, planeBounds.max.x, camRight);
        float uvBottom = Mathf.InverseLerp(planeBounds.min.y, planeBounds.max.y, camBottom);
        float uvTop = Mathf.InverseLerp(planeBounds.min.y, planeBounds.max.y, camTop);

        // One percent of margin on each side, so 0.3..0.7 becomes 0.29..0.71, a width of 0.42.
        float padUV = 0.01f;

        uvLeft = Mathf.Clamp01(uvLeft - padUV);
        uvRight = Mathf.Clamp01(uvRight + padUV);
        uvBottom = Mathf.Clamp01(uvBottom - padUV);
        uvTop = Mathf.Clamp01(uvTop + padUV);

        float regionW = uvRight - uvLeft;
        float regionH = uvTop - uvBottom;

        // A region this thin means the view barely or never overlaps the plane, so the default
        // result is returned without rendering.
        if (regionW <= 0.001f || regionH <= 0.001f)
        {
            callback?.Invoke(result);
            yield break;
        }

        // When the view covers nearly the whole plane, a normal full-page render at baseDpi is
        // used, and pdfium is initialised only inside that call.
        if (regionW >= 0.95f && regionH >= 0.95f)
        {
            yield return ConvertPDFToTextureCoroutine(
                pdfPath,
                baseDpi,
                false,
                tex =>
                {
                    result.texture = tex;
                    result.uvScale = Vector2.one;
                    result.uvOffset = Vector2.zero;
                    result.isFullPage = true;
                });

            callback?.Invoke(result);
            yield break;
        }

        ProgressPrompt.Instance.Show("Re-grabbing PDF at current zoom...", 0f, "<b>0%</b>");
        yield return null;

        FPDF_InitLibrary();

        IntPtr pdfDoc = IntPtr.Zero;
        IntPtr pdfPage = IntPtr.Zero;
        IntPtr bitmap = IntPtr.Zero;

        try
        {
            ProgressPrompt.Instance.UpdateProgress(0.15f, "Loading PDF... <b>15%</b>");
            pdfDoc = FPDF_LoadDocument(pdfPath, IntPtr.Zero);

            if (pdfDoc == IntPtr.Zero)
            {
                callback?.Invoke(result);
                yield break;
            }

            pdfPage = FPDF_LoadPage(pdfDoc, 0);

            if (pdfPage == IntPtr.Zero)
            {
                callback?.Invoke(result);
                yield break;
            }

            float pageWidth = FPDF_GetPageWidth(pdfPage);
            float pageHeight = FPDF_GetPageHeight(pdfPage);

            if (pageWidth <= 1f || pageHeight <= 1f)
            {
                if (FPDF_GetPageSizeByIndex(pdfDoc, 0, out double w, out double h))
                {
                    pageWidth = (float)w;
                    pageHeight = (float)h;
                }
                else
                {
                    pageWidth = 612f;
                    pageHeight = 792f;
                }
            }

            int rotation = FPDFPage_GetRotation(pdfPage);
            bool rotated90 = rotation == 1 || rotation == 3;
            int safeMaxSize = Mathf.Min(SystemInfo.maxTextureSize, PreferredMaxTextureSize);

            // The needed DPI grows as the region shrinks: baseDpi 300 over a width of 0.42 gives
            // about 714, and it is held between baseDpi and six times baseDpi.
            float dpiX = baseDpi / regionW;
            float dpiY = baseDpi / regionH;
            float neededDpi = Mathf.Max(dpiX, dpiY);
            neededDpi = Mathf.Clamp(neededDpi, baseDpi, baseDpi * 6f);

            float fullWidthPx = (rotated90 ? pageHeight : pageWidth) * neededDpi / 72f;
            float fullHeightPx = (rotated90 ? pageWidth : pageHeight) * neededDpi / 72f;

            // The whole page is still rendered, so the texture cap applies to the full page and
            // limits how much zoom detail the crop can gain.
            if (fullWidthPx > safeMaxSize || fullHeightPx > safeMaxSize)
            {
                float scaleDown = Mathf.Min(safeMaxSize / fullWidthPx, safeMaxSize / fullHeightPx);
                fullWidthPx *= scaleDown;
                fullHeightPx *= scaleDown;
            }

            int renderWidth = Mathf.Max(1, Mathf.RoundToInt(fullWidthPx));
            int renderHeight = Mathf.Max(1, Mathf.RoundToInt(fullHeightPx));

            ProgressPrompt.Instance.UpdateProgress(
                0.35f,
                $"Rendering boosted page {renderWidth} x {renderHeight}... <b>35%</b>");

            bitmap = FPDFBitmap_Create(renderWidth, renderHeight, 1);
            if (bitmap == IntPtr.Zero)
            {
                callback?.Invoke(result);
                yield break;
            }

            FPDF_RenderPageBitmap(
                bitmap,
                pdfPage,
                0,
                0,
                renderWidth,
                renderHeight,
                rotation,
                0);

            yield return null;

            // Each crop range keeps at least one pixel and stays inside the bitmap.
            int cropLeft = Mathf.Clamp(Mathf.RoundToInt(uvLeft * renderWidth), 0, renderWidth - 1);
            int cropRight = Mathf.Clamp(Mathf.RoundToInt(uvRight * renderWidth), cropLeft + 1, renderWidth);

            int cropTopV = Mathf.Clamp(Mathf.RoundToInt(uvBottom * renderHeight), 0, renderHeight - 1);
            int cropBottomV = Mathf.Clamp(Mathf.RoundToInt(uvTop * renderHeight), cropTopV + 1, renderHeight);

            // The bitmap is top-down while UV v is bottom-up: with 4096 rows and v 0.29..0.71,
            // rows 1188..2908 in v become a top-down start row of 4096-2908=1188.
            int cropY = renderHeight - cropBottomV;

            int cropWidth = Mathf.Max(1, cropRight - cropLeft);
            int cropHeight = Mathf.Max(1, cropBottomV - cropTopV);

            Texture2D subTex = null;

            yield return ExtractSubRegionCoroutine(
                bitmap,
                renderWidth,
                renderHeight,
                cropLeft,
                cropY,
                cropWidth,
                cropHeight,
                tex => subTex = tex);

            result.texture = subTex;
            // Scale is the region size and offset its lower-left corner in the plane's UV space,
            // so a caller can place the sub-texture over that area.
            result.uvScale = new Vector2(regionW, regionH);
            result.uvOffset = new Vector2(uvLeft, uvBottom);
            result.isFullPage = false;

            callback?.Invoke(result);
        }
        finally
        {
            if (bitmap != IntPtr.Zero)
                FPDFBitmap_Destroy(bitmap);

            if (pdfPage != IntPtr.Zero)
                FPDF_ClosePage(pdfPage);

            if (pdfDoc != IntPtr.Zero)
                FPDF_CloseDocument(pdfDoc);

            FPDF_DestroyLibrary();
        }
    }

    /// <summary>
    /// Copies a clipW x clipH window starting at top-down row clipY and column clipX of the native
    /// BGRA bitmap into a new RGBA32 texture. Rows are flipped inside the window and channels
    /// swapped the same way as in the full-page copy.
    /// </summary>
    private static IEnumerator ExtractSubRegionCoroutine(
        IntPtr bitmap,
        int fullWidth,
        int fullHeight,
        int clipX,
        int clipY,
        int clipW,
        int clipH,
        Action<Texture2D> callback)
    {
        IntPtr buffer = FPDFBitmap_GetBuffer(bitmap);
        if (buffer == IntPtr.Zero)
        {
            ProgressPrompt.SafeShow("Failed to get bitmap buffer.", 0f, "<b>0%</b>");
            callback?.Invoke(null);
            yield break;
        }

        int stride = FPDFBitmap_GetStride(bitmap);
        byte[] src = new byte[stride * fullHeight];
        Marshal.Copy(buffer, src, 0, src.Length);

        byte[] outPixels = new byte[clipW * clipH * 4];
        int chunkSize = clipH < 1000 ? 10 : (clipH < 3000 ? 20 : 50);

        for (int row = 0; row < clipH; row++)
        {
            int srcY = clipY + row;
            // The first source row of the window becomes the last output row, turning the top-down
            // crop into Unity's bottom-up order.
            int dstY = (clipH - 1 - row);

            for (int x = 0; x < clipW; x++)
            {
                int srcPx = (srcY * stride) + ((clipX + x) * 4);
                int dstPx = (dstY * clipW + x) * 4;

                outPixels[dstPx + 0] = src[srcPx + 2];
                outPixels[dstPx + 1] = src[srcPx + 1];
                outPixels[dstPx + 2] = src[srcPx + 0];
                outPixels[dstPx + 3] = src[srcPx + 3];
            }

            if (row % chunkSize == 0)
            {
                float percent = clipH <= 1 ? 1f : (float)row / (clipH - 1);
                ProgressPrompt.SafeUpdate(percent, $"<b>{Mathf.RoundToInt(percent * 100f)}%</b> extracting region...");
                yield return null;
            }
        }

        Texture2D tex = new Texture2D(clipW, clipH, TextureFormat.RGBA32, false, false);
        tex.LoadRawTextureData(outPixels);
        tex.Apply(false, false);

        ProgressPrompt.SafeUpdate(1f, "<b>100%</b> region extracted.");
        callback?.Invoke(tex);

        yield return new WaitForSeconds(0.15f);
        ProgressPrompt.Instance.Hide();
    }

    /// <summary>
    /// Result of RegrabAtZoom: the texture, plus the UV size and lower-left corner of the plane
    /// area it covers, and whether it is a whole-page render.
    /// </summary>
    public struct RegrabResult
    {
        public Texture2D texture;
        public Vector2 uvScale;
        public Vector2 uvOffset;
        public bool isFullPage;
    }

    /// <summary>
    /// Renders only the area given by uvRect, with a bottom-left origin in page UV, straight into a
    /// bitmap sized to the texture cap. It does this by drawing a larger virtual page offset so the
    /// wanted area lands in the bitmap; callback gets the texture or null.
    /// </summary>
    public static IEnumerator RegrabPdfRegionForRawImage(
        string pdfPath,
        Rect uvRect,
        int baseDpi,
        Action<Texture2D> callback)
    {
        if (!File.Exists(pdfPath))
        {
            ProgressPrompt.SafeShow("PDF file not found.", 0f, "<b>0%</b>");
            callback?.Invoke(null);
            yield break;
        }

        // Origins are clamped into 0..1 and sizes to at least 0.001, then the right and top edges
        // are clamped again, so a rect running past the page is cut at the edge.
        uvRect.x = Mathf.Clamp01(uvRect.x);
        uvRect.y = Mathf.Clamp01(uvRect.y);
        uvRect.width = Mathf.Clamp(uvRect.width, 0.001f, 1f);
        uvRect.height = Mathf.Clamp(uvRect.height, 0.001f, 1f);

        float right = Mathf.Clamp01(uvRect.x + uvRect.width);
        float top = Mathf.Clamp01(uvRect.y + uvRect.height);
        float actualUvWidth = right - uvRect.x;
        float actualUvHeight = top - uvRect.y;

        // A request covering at least 98% in both directions is served by the normal full-page
        // render, passing the same callback through.
        if (actualUvWidth >= 0.98f && actualUvHeight >= 0.98f)
        {
            yield return ConvertPDFToTextureCoroutine(pdfPath, baseDpi, false, callback);
            yield break;
        }

        ProgressPrompt.SafeShow("Re-grabbing PDF at current zoom...", 0f, "<b>0%</b>");
        yield return null;

        FPDF_InitLibrary();

        IntPtr pdfDoc = IntPtr.Zero;
        IntPtr pdfPage = IntPtr.Zero;
        IntPtr bitmap = IntPtr.Zero;

        try
        {
            ProgressPrompt.SafeUpdate(0.15f, "Loading PDF... <b>15%</b>");
            pdfDoc = FPDF_LoadDocument(pdfPath, IntPtr.Zero);

            if (pdfDoc == IntPtr.Zero)
            {
                UnityEngine.Debug.LogError("[PDFImporter] Failed to load PDF document.");
                callback?.Invoke(null);
                yield break;
            }

            pdfPage = FPDF_LoadPage(pdfDoc, 0);

            if (pdfPage == IntPtr.Zero)
            {
                UnityEngine.Debug.LogError("[PDFImporter] Failed to load PDF page.");
                callback?.Invoke(null);
                yield break;
            }

            float pageWidth = FPDF_GetPageWidth(pdfPage);
            float pageHeight = FPDF_GetPageHeight(pdfPage);

            if (pageWidth <= 1f || pageHeight <= 1f)
            {
                if (FPDF_GetPageSizeByIndex(pdfDoc, 0, out double w, out double h))
                {
                    pageWidth = (float)w;
                    pageHeight = (float)h;
                }
                else
                {
                    pageWidth = 612f;
                    pageHeight = 792f;
                }
            }

            int rotation = FPDFPage_GetRotation(pdfPage);
            bool rotated90 = rotation == 1 || rotation == 3;
            int safeMaxSize = Mathf.Min(SystemInfo.maxTextureSize, PreferredMaxTextureSize);

            // Keep the aspect of the captured UV region so it does not stretch back.
            float cropPointsW = actualUvWidth * (rotated90 ? pageHeight : pageWidth);
            float cropPointsH = actualUvHeight * (rotated90 ? pageWidth : pageHeight);
            // Max(1) keeps the divisor positive for a very flat region.
            float cropAspect = cropPointsW / Mathf.Max(1f, cropPointsH);

            int outputWidth;
            int outputHeight;

            // The longer side gets the full cap: a 306x198 point crop (aspect 1.545) with a 4096
            // cap gives 4096x2650.
            if (cropAspect >= 1f)
            {
                outputWidth = safeMaxSize;
                outputHeight = Mathf.Max(1, Mathf.RoundToInt(outputWidth / cropAspect));
            }
            else
            {
                outputHeight = safeMaxSize;
                outputWidth = Mathf.Max(1, Mathf.RoundToInt(outputHeight * cropAspect));
            }

            // Map cropped UV area back into a virtual full-page bitmap.
            // This makes the cropped render start from the correct full-page area.
            int fullVirtualWidth = Mathf.Max(1, Mathf.RoundToInt(outputWidth / actualUvWidth));
            int fullVirtualHeight = Mathf.Max(1, Mathf.RoundToInt(outputHeight / actualUvHeight));

            // Continuing that example with U from 0.25 and width 0.5: the virtual width is
            // 4096/0.5=8192 and startX is -2048, so columns 2048..6143 of the virtual page fill
            // the bitmap.
            int startX = -Mathf.RoundToInt(uvRect.x * fullVirtualWidth);

            // V counts up from the bottom and the bitmap counts rows down from the top, so the
            // offset uses 1-top: top 0.75 and virtual height 10600 give startY -2650.
            int startY = -Mathf.RoundToInt((1f - top) * fullVirtualHeight);

            UnityEngine.Debug.Log(
                $"[PDFImporter] Regrab region UV=({uvRect.x:F3},{uvRect.y:F3},{actualUvWidth:F3},{actualUvHeight:F3}) " +
                $"output={outputWidth}x{outputHeight} virtualFull={fullVirtualWidth}x{fullVirtualHeight} " +
                $"start=({startX},{startY}) rotation={rotation}");

            ProgressPrompt.SafeUpdate(
                0.35f,
                $"Rendering zoom region {outputWidth} x {outputHeight}... <b>35%</b>");

            bitmap = FPDFBitmap_Create(outputWidth, outputHeight, 1);
            if (bitmap == IntPtr.Zero)
            {
                UnityEngine.Debug.LogError("[PDFImporter] Failed to create zoom bitmap.");
                callback?.Invoke(null);
                yield break;
            }

            // The render is sized to the virtual page and shifted by the negative start, and
            // pdfium clips it to the output bitmap, so only the requested region is drawn, at full
            // resolution.
            FPDF_RenderPageBitmap(
                bitmap,
                pdfPage,
                startX,
                startY,
                fullVirtualWidth,
                fullVirtualHeight,
                rotation,
                0);

            yield return null;

            Texture2D tex = null;

            // The bitmap is exactly the output size, so the plain full-bitmap copy yields the
            // cropped region with no further clipping.
            yield return ConvertBitmapToTextureCoroutine(
                bitmap,
                outputWidth,
                outputHeight,
                t => tex = t);

            if (tex != null)
            {
                UnityEngine.Debug.Log(
                    $"[PDFImporter] Regrab complete. Final zoom texture = {tex.width}x{tex.height}");
            }
            else
            {
                UnityEngine.Debug.LogWarning("[PDFImporter] Regrab returned null texture after render.");
            }

            callback?.Invoke(tex);
        }
        finally
        {
            if (bitmap != IntPtr.Zero)
                FPDFBitmap_Destroy(bitmap);

            if (pdfPage != IntPtr.Zero)
                FPDF_ClosePage(pdfPage);

            if (pdfDoc != IntPtr.Zero)
                FPDF_CloseDocument(pdfDoc);

            FPDF_DestroyLibrary();
        }
    }
}
