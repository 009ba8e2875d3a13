using System.Collections;
using UnityEngine;

public class TileCaptureSystem : MonoBehaviour
{
    [SerializeField]
    private UIServiceHub app;

    
    // ─────────────────────────────────────────────────────────────────────────
    //  DEVICE TIER — evaluated once, drives all quality decisions
    // ─────────────────────────────────────────────────────────────────────────
    private bool IsLowEndDevice()
    {
        // Values are in megabytes: under 1 GB video memory or at most 4 GB system memory counts as
        // low-end.
        return SystemInfo.graphicsMemorySize < 1024
         || SystemInfo.systemMemorySize <= 4096;
    }

    // ─────────────────────────────────────────────────────────────────────────
    //  CAPTURE ULTRA
    //
    //  Strategy: render the current view as a grid of tiles with a separate
    //  capture camera and stitch them into the final texture.
    //
    //  Device tier and content size gate the output width and tile grid:
    //    Low-end  -> 1536 wide, 2x2 tiles
    //    Otherwise-> 4096 to 12288 wide, clamped to 8192
    // ─────────────────────────────────────────────────────────────────────────
    public IEnumerator CaptureUltra(
        System.Action<float> onProgress,
        System.Action<Texture2D, int, int> onComplete)
    {
        // ── Setup ─────────────────────────────────────────────────────────────
        PanScript pan = app.panScript;
        Camera previewCam = app.exportManager.cam;
        RectTransform br = pan.GetComponent<RectTransform>();

        float currentZoom = pan.CurrentZoom;
       
        Vector3 Position = br.position;
        
        GameObject captureCameraObject = new GameObject("PDF Tile Capture Camera");
        Camera captureCamera = captureCameraObject.AddComponent<Camera>();
        // A separate camera is used so changing its size and position never disturbs the preview
        // camera; it is disabled so it only renders when Render is called.
        captureCamera.CopyFrom(previewCam);
        captureCamera.targetTexture = null;
        captureCamera.enabled = false;
       
        bool prevAllowZoom = pan.allowZoom;
        bool prevAllowPanOverride = pan.AllowPanOverride;
        bool prevIsExporting = pan.IsExporting;

        // Zoom is locked during capture because the tile layout is fixed from CurrentZoom at the
        // start.
        pan.IsExporting = true;
        pan.allowZoom = false;
        pan.AllowPanOverride = true;

        // ── Resolution decision ───────────────────────────────────────────────
        // Calculate what fraction of a 2560x1440 screen the content occupies.
        // Small content  -> smaller output, renders fast.
        // Large content  -> higher output resolution, more tiles.
        float viewHalfH = currentZoom;
        // CurrentZoom is treated as the orthographic half-height, so the capture covers exactly
        // the visible view.
        float viewHalfW = viewHalfH * captureCamera.aspect;
        Vector2 viewCentre = new Vector2(
            -Position.x,
            -Position.y
        );

        float viewWidth = viewHalfW * 2f;
        float viewHeight = viewHalfH * 2f;
        float screenW = 2560f;
        float screenH = 1440f;

        // contentFraction: 0 = tiny, 1 = fills whole screen at export zoom
        // Clamped 0-1 for resolution calculation purposes.
        float contentFraction = Mathf.Clamp01(viewWidth / screenW * (viewHeight / screenH));
        
        // ── VRAM query ────────────────────────────────────────────────────────
        int vram = SystemInfo.graphicsMemorySize; // MB
        // A video memory size of zero or less means it could not be read, so the low-end path is
        // taken.
        bool lowEnd = (vram <= 0) || IsLowEndDevice();

        // ── Tile and resolution decision ──────────────────────────────────────

        int finalWidth; int tilesX; int tilesY;

        if (lowEnd)
        {
            // Hard ceiling for low-end VRAM regardless of content size.
            finalWidth = 1536; tilesX = 2; tilesY = 2;
        }
        else if (contentFraction < 0.25f)
        {
            // Very small content — mid-res 2x2 grid.
            finalWidth = 4096; tilesX = 2; tilesY = 2;
        }
        else if (contentFraction < 0.6f)
        {
            // Medium content — wide 3x2 grid.
            finalWidth = 6144; tilesX = 3; tilesY = 2;
        }
        else
        {
            // Large content — full tiled capture at the VRAM ceiling.
            int resolutionCap = vram < 2048 ? 6144 : vram < 4096 ? 8192 : 12288;
            // With the VRAM caps, 4 GB or more gives 12288 wide, which the 8192 clamp below
            // reduces to 8192.
            if (resolutionCap <= 6144) { finalWidth = 6144; tilesX = 4; tilesY = 2; }
            else if (resolutionCap <= 8192) { finalWidth = 8192; tilesX = 4; tilesY = 2; }
            else { finalWidth = 12288; tilesX = 6; tilesY = 3; }
        }

        // Height follows the view's aspect ratio, e.g. 8192 wide on a 16:9 view gives 4608 high.
        int finalHeight = Mathf.RoundToInt(finalWidth * (viewHeight / viewWidth));

        // ── Pre-flight clamp ──────────────────────────────────────────────────
        int maxTexDimension = lowEnd ? 2048 : 8192;

        if (finalWidth > maxTexDimension)
        {
            float s = (float)maxTexDimension / finalWidth;
            finalWidth = Mathf.RoundToInt(finalWidth * s);
            finalHeight = Mathf.RoundToInt(finalHeight * s);
        }

        Debug.Log($"[TileCapture] LowEnd:{lowEnd} VRAM:{vram}MB | " +
              $"Fraction:{contentFraction:P0} | Output:{finalWidth}x{finalHeight} @ {tilesX}x{tilesY}");

        // ── Build output texture ──────────────────────────────────────────────
        // Calculate tile dimensions from total orthographicSize (full vertical),
        // not half-height.
        float tileW = viewWidth / tilesX;
        float tileH = viewHeight / tilesY;
        float tileHalfH = tileH * 0.5f; // half is what the camera needs

        captureCamera.orthographicSize = tileHalfH;

        int captureWidth = finalWidth / tilesX;
        int captureHeight = finalHeight / tilesY;

        // Clamp capture size to GPU texture limit
        int gpuTexLimit = lowEnd ? 1024 : 4096; // conservative per-capture limit
        // Example: 8192×4608 on 4×2 tiles gives 2048×2304 per tile, within 4096; a low-end 1536 on
        // 2×2 gives 768, within 1024.
        if (captureWidth > gpuTexLimit || captureHeight > gpuTexLimit)
        {
            float s = gpuTexLimit / (float)Mathf.Max(captureWidth, captureHeight);
            finalWidth = Mathf.RoundToInt(finalWidth * s);
            finalHeight = Mathf.RoundToInt(finalHeight * s);
            // Recomputed from the scaled size so the tiles still tile the final texture exactly.
            captureWidth = finalWidth / tilesX;
            captureHeight = finalHeight / tilesY;
        }

        Texture2D finalTexture = new Texture2D(finalWidth, finalHeight, TextureFormat.RGB24, false);

        int totalTiles = tilesX * tilesY;
        int currentTile = 0;

        // ─────────────────────────────────────────────────────────────────────
        //  TILE CAPTURE LOOP
        // ─────────────────────────────────────────────────────────────────────
        int antiAliasLevel = lowEnd ? 1 : 8;
        for (int row = 0; row < tilesY; row++)
        {
            for (int col = 0; col < tilesX; col++)
            {
                // Move camera to the centre of this tile
                float tx = viewCentre.x - viewHalfW + (col + 0.5f) * tileW;
                // Row 0 is the top of the view, so y steps downward from the top edge.
                float ty = viewCentre.y + viewHalfH - (row + 0.5f) * tileH;

                Vector3 cp = previewCam.transform.position;
                // Shifts from the preview camera's position by the tile's offset from the view
                // centre, keeping the preview's z and depth.
                cp.x += tx - viewCentre.x;
                cp.y += ty - viewCentre.y;
                captureCamera.transform.position = cp;
                captureCamera.transform.rotation = previewCam.transform.rotation;

                Texture2D rendered = Capture(captureCamera, captureWidth, captureHeight,
                        antiAliasLevel);

                // Stitch into final texture
                // Row 0 is the top row, while texture y starts at the bottom,
                // so the row index is flipped.
                int px = col * captureWidth;
                int py = (tilesY - 1 - row) * captureHeight;
                finalTexture.SetPixels(px, py, rendered.width, rendered.height, rendered.GetPixels());
                // Each tile's texture is destroyed right after stitching so only one tile is held
                // in memory at a time.
                Destroy(rendered);

                currentTile++;
                onProgress?.Invoke((float)currentTile / totalTiles);
                // Yielding between tiles lets the progress UI update and spreads the GPU work
                // across frames.
                yield return null; // yield between tiles, never mid-render
            }
        }

        // Apply uploads all stitched pixels to the GPU in one step after the last tile.
        finalTexture.Apply();

        // ── Restore ───────────────────────────────────────────────────────────
        pan.allowZoom = prevAllowZoom;
        pan.AllowPanOverride = prevAllowPanOverride;
        pan.IsExporting = prevIsExporting;

        Destroy(captureCameraObject);
        // The caller owns finalTexture and must destroy it when done.
        onComplete?.Invoke(finalTexture, finalWidth, finalHeight);
    }

    // ─────────────────────────────────────────────────────────────────────────
    //  SINGLE TILE CAPTURE
    // ─────────────────────────────────────────────────────────────────────────
    private Texture2D Capture(Camera cam, int width, int height, int antiAliasLevel = 8)
    {
        RenderTexture rt = new RenderTexture(width, height, 24);
        rt.antiAliasing = antiAliasLevel;

        cam.targetTexture = rt;
        // Render draws into rt immediately, so ReadPixels below reads this tile's frame.
        cam.Render();

        RenderTexture.active = rt;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        // Clearing the targets before Release keeps the camera and active target from pointing at
        // a freed texture.
        cam.targetTexture = null;
        RenderTexture.active = null;

        rt.Release();
        Destroy(rt);

        return tex;
    }
}
