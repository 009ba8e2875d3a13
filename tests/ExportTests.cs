/*
 * Tests export, picture and PDF overlays, map drawings and licence handling by driving a built
 * scene with text commands (click, type, call, file, mouse) and stepping frames until the
 * interface reaches an expected state. The constructor starts a local web server and points
 * WEB_STANDIN_URL at it. Dispose stops the server and puts the variable and network reachability
 * back, so no test leaks its settings into the next. Two helpers write a minimal one-page PDF by
 * hand and read a PDF back through PDFImporter, so export output and PDF overlays can be checked
 * end to end.
 */
using System;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WebServices;
using Xunit;

// Export: export mode and PDF export, picture and PDF overlays, map drawings and the licence screen, with the
// outside servers answered by the web stand-in (stubs/WebServices) on a free loopback port.
public class ExportTests : SceneTest
{
    /// <summary>
    /// Kept so Dispose can restore the variable; if it was unset this is null, and setting null
    /// removes the variable again.
    /// </summary>
    readonly string oldWebUrl;
    readonly StandInServer web;

    public ExportTests()
    {
        oldWebUrl = Environment.GetEnvironmentVariable("WEB_STANDIN_URL");
        // Port 0 lets the system pick a free port, and BaseUrl reports the one actually bound, so
        // no fixed port can clash.
        web = StandInServer.Start(0);
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", web.BaseUrl.TrimEnd('/'));
        // Reachability is static engine state that some tests switch to NotReachable, so every
        // test starts online.
        EngineLoop.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public override void Dispose()
    {
        // The server is stopped first, then the shared state is restored, and the base teardown
        // runs last.
        web.Dispose();
        EngineLoop.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Environment.SetEnvironmentVariable("WEB_STANDIN_URL", oldWebUrl);
        base.Dispose();
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>A one-page PDF of the given page size (points) with a filled square.</summary>
    static string WritePdf(string path, int width, int height)
    {
        // PDF page operators: set the fill colour to RGB (0,0,1), then fill a 200 by 200 rectangle
        // whose corner is at (100,100).
        string content = "0 0 1 rg 100 100 200 200 re f";
        // Objects are numbered by array index plus one, so the references 2 0 R, 3 0 R and 4 0 R
        // only hold while this order is kept.
        string[] objs =
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Contents 4 0 R /Resources << >> >>",
            "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
        };
        var sb = new StringBuilder("%PDF-1.4\n");
        // Each object's start is recorded before it is appended; with ASCII text, sb.Length is the
        // byte offset. The first object starts at 9, the length of "%PDF-1.4\n".
        var offsets = new int[objs.Length];
        for (int i = 0; i < objs.Length; i++)
        {
            offsets[i] = sb.Length;
            sb.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n");
        }
        // Byte offset of the cross-reference table, written after startxref so a reader can find
        // it.
        int xref = sb.Length;
        // The table covers objects 0 to 4 (count objs.Length + 1 = 5). Entry 0 is the required
        // free head with generation 65535.
        sb.Append("xref\n0 ").Append(objs.Length + 1).Append("\n0000000000 65535 f \n");
        // Each entry must be exactly 20 bytes: a 10-digit offset (9 becomes 0000000009), a 5-digit
        // generation, n, and a space plus newline ending.
        foreach (int o in offsets) sb.Append(o.ToString("D10")).Append(" 00000 n \n");
        // /Size matches the table's five entries, and /Root points at the catalog, object 1.
        sb.Append("trailer\n<< /Size ").Append(objs.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        // ASCII encoding keeps every offset computed from character counts valid as a byte offset.
        File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
        return path;
    }

    /// <summary>Page 0 of the PDF rendered through pdfium (PDFImporter) at 72 dpi: one pixel per point.</summary>
    static Texture2D ReadPdf(string path)
    {
        Texture2D page = null;
        bool finished = false;
        // Coroutines need a MonoBehaviour to run on, so a throwaway object carries one.
        var host = new GameObject("PdfReader").AddComponent<ReaderHost>();
        // The callback stores the rendered page, and Wrap raises the flag only after the import
        // coroutine has fully finished.
        host.StartCoroutine(Wrap(PDFImporter.ConvertPDFToTextureCoroutine(path, 72, false, t => page = t), () => finished = true));
        RunUntil(() => finished);
        // Null if the importer never called back with a texture.
        return page;
    }

    /// <summary>
    /// Empty component whose only job is to host the import coroutine.
    /// </summary>
    class ReaderHost : MonoBehaviour { }

    /// <summary>
    /// Yielding the inner enumerator makes Unity run it as a nested coroutine to the end before
    /// after is called.
    /// </summary>
    static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator inner, Action after)
    {
        yield return inner;
        after();
    }

    /// <summary>
    /// The device id defaults to this machine's, so the store accepts the licence unless uid says
    /// otherwise. The next validation date uses a two-digit day/month/year format with the
    /// invariant culture, so the separator is always '/'.
    /// </summary>
    static LicenseStore.LocalLicense License(string type, DateTime next, string uid = null) => new LicenseStore.LocalLicense
    {
        licenseKey = "ABCD-1234-EFGH-5678",
        uniqueIdentifier = uid ?? SystemInfo.deviceUniqueIdentifier,
        licenseType = type,
        activationDate = "2026-01-01",
        nextValidationDate = next.ToString("dd/MM/yy", System.Globalization.CultureInfo.InvariantCulture),
    };

    // ------------------------------------------------------------------ jobs

    [Fact]
    public void Export_WritesAOnePagePdfOfTheCaptureAndLeavesExportMode()
    {
        var (scene, c) = Start();
        var menu = scene.Hub.menuManager;
        // In export mode the main camera draws into cameraViewTexture, which the export view
        // shows.
        Run(c, ExportMode);
        Assert.True(menu.ExportModeMenu.activeSelf);
        Assert.Same(menu.cameraViewTexture, Camera.main.targetTexture);
        Assert.Same(scene.Hub.exportManager.cameraRender, scene.Hub.exportManager.cameraView.texture);
        Assert.Equal(4, scene.Hub.titleBlockScript.blocks.Count);

        string pdf = Path.Combine(dataDir, "plan.pdf");
        // The file command sets the path the next save dialog returns.
        c.Run("file " + pdf);
        c.Run("click Canvas/MenuManager/ExportModeManager/ExportButton");
        // The export runs over several frames behind the progress prompt, which is open straight
        // after the click.
        Assert.True(ProgressPrompt.Instance.promptWindow.activeSelf);
        RunUntil(() => !ProgressPrompt.Instance.promptWindow.activeSelf);

        Assert.False(menu.ExportModeMenu.activeSelf);
        // Leaving export mode hands the camera back to the screen.
        Assert.Null(Camera.main.targetTexture);
        Assert.Equal(1f, ProgressPrompt.Instance.progress);
        string text = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
        Assert.StartsWith("%PDF-1.4", text);
        // /DCTDecode marks a JPEG image stream, so the capture is embedded as JPEG.
        Assert.Contains("/Filter /DCTDecode", text);
        Assert.Contains("/MediaBox [0 0 842 474]", text);

        // A PDF reader (pdfium) opens it: one page of 842 x 474 points.
        Texture2D page = ReadPdf(pdf);
        // At 72 dpi one pixel is one point, so the texture size must equal the MediaBox.
        Assert.NotNull(page);
        Assert.Equal(842, page.width);
        Assert.Equal(474, page.height);
    }

    [Fact]
    public void OverlayDrawing_ShowsAPdfsFirstPageAtItsPageSizeAndSharpensOnZoom()
    {
        var (scene, c) = Start();
        // 595 by 842 points is an A4 page.
        c.Run("file " + WritePdf(Path.Combine(dataDir, "a4.pdf"), 595, 842));
        c.Run("call Canvas/MenuManager MenuManager.CreateOverlayDrawing");
        var picture = scene.Hub.drawingManager.overlayImage;
        // The texture alone is not enough; the handler must also have finished its work.
        RunUntil(() => picture.texture != null && !scene.Hub.rawImageHandler.isBusy);

        // A4 at 300 dpi.
        Assert.Equal(2479, picture.texture.width);
        Assert.Equal(3508, picture.texture.height);
        Assert.True(picture.gameObject.activeSelf);
        var overlays = scene.Hub.overlayManager;
        Assert.True(overlays.isCustomMap);
        Assert.Same(picture.texture, overlays.OverlayViewer.texture);
        Assert.True(overlays.OverlayViewerRemoveButton.gameObject.activeSelf);

        // Zoomed in on the middle of the page, the visible part is rendered again and laid over it.
        c.Run("call Main Camera/Untitled/Drawing PanScript.SetZoom 300");
        var patch = scene.Hub.rawImageHandler.zoomPatch;
        RunUntil(() => patch.gameObject.activeSelf && patch.texture != null);
        // Anchors strictly inside 0 to 1 on both axes show the patch covers only part of the page,
        // not all of it.
        Assert.True(patch.rectTransform.anchorMin.x > 0f && patch.rectTransform.anchorMax.x < 1f);
        Assert.True(patch.rectTransform.anchorMin.y > 0f && patch.rectTransform.anchorMax.y < 1f);

        // Removing the overlay must also hide the zoom patch and clear the custom-map flag.
        Run(c, "click Canvas/OverlayManager/ReferenceMapTabButton",
            "click Canvas/OverlayManager/ReferenceMapTab/OverlayViewerRemoveButton");
        Assert.Null(picture.texture);
        Assert.False(picture.gameObject.activeSelf);
        Assert.False(overlays.isCustomMap);
        Assert.False(patch.gameObject.activeSelf);
    }

    [Fact]
    public void MapDrawing_SearchesMovesZoomsAndOpensFromTheCacheOffline()
    {
        var (scene, c) = Start();
        c.Run("call Canvas/MenuManager MenuManager.CreateMapDrawing");
        var maps = scene.Hub.googleMapScript;
        var map = scene.Hub.mapManager;
        Assert.True(scene.Hub.overlayManager.IsGeoMap);
        Assert.True(map.googleMapEditor.activeSelf);
        // The map first needs its initial picture before a search is made.
        RunUntil(() => maps.Display.texture != null);

        Run(c, "type Canvas/GeoMapController/SearchPrompt/AddressTab/AddressField 10 Downing Street",
            "type Canvas/GeoMapController/SearchPrompt/AddressTab/PostCodeField SW1A 2AA",
            "type Canvas/GeoMapController/SearchPrompt/AddressTab/CountryField United Kingdom",
            "call Canvas/GeoMapController GeoMapController.SearchAddress");
        // Waits for both the new latitude and at least three server requests, because the search
        // is served by more than one call.
        RunUntil(() => Math.Abs(maps.lat - 51.503396f) < 1e-4f && web.RequestCount >= 3);
        // A second cache entry and a 1280-wide picture show the found place was fetched and
        // stored.
        RunUntil(() => map.cachedMapDict.Count >= 2 && maps.Display.texture.width == 1280);
        Assert.Equal(-0.12764f, maps.lon, 4);
        Assert.Equal(1280, maps.Display.texture.width);

        c.Run("call Canvas/GeoMapController GeoMapController.ZoomIn");
        // ZoomIn moves from 17 to 18 while the label reads 2, so the label is not the raw zoom
        // level.
        Assert.Equal(18, maps.zoom);
        Assert.Equal("Map Zoom: 2", map.zoomDisplayText.text);
        c.Run("call Canvas/GeoMapController GeoMapController.MoveUp");
        // At zoom 18 one MoveUp adds 0.00025 degrees of latitude, checked to five decimals.
        Assert.Equal(51.503396f + 0.00025f, maps.lat, 5);
        c.Run("call Canvas/GeoMapController GeoMapController.SetHybrid");
        Assert.Equal(GoogleMapsScript.MapType.Hybrid, maps.mapType);
        RunUntil(() => System.Linq.Enumerable.Any(map.cachedMapDict.Values, v => v.MapType == "Hybrid" && v.ZoomFactor == 18));
        // The cache index is written to disk, not only kept in memory.
        Assert.True(File.Exists(Path.Combine(dataDir, "mapCacheIndex.json")));

        // Offline, the map closes and opens again from the cache of this view.
        c.Run("call Canvas/GeoMapController GeoMapController.ToggleMap");
        Assert.False(scene.Hub.overlayManager.IsGeoMap);
        EngineLoop.InternetReachability = NetworkReachability.NotReachable;
        // The picture is cleared so the assertion below proves it was loaded again, here from the
        // cache, because the network is off.
        maps.Display.texture = null;
        c.Run("call Canvas/GeoMapController GeoMapController.ToggleMap");
        Assert.True(scene.Hub.overlayManager.IsGeoMap);
        Assert.NotNull(maps.Display.texture);
    }

    [Fact]
    public void MapDrawing_CoordinateSearchStartsAtZoom17FromTheCacheOfItsPlaceOffline()
    {
        var (scene, c) = Start();
        c.Run("call Canvas/MenuManager MenuManager.CreateMapDrawing");
        var maps = scene.Hub.googleMapScript;
        var map = scene.Hub.mapManager;
        Run(c, "click Canvas/GeoMapController/SearchPrompt/CoordinatesTabButton",
            "type Canvas/GeoMapController/SearchPrompt/CoordinatesTab/LatitudeInput 51.5",
            "type Canvas/GeoMapController/SearchPrompt/CoordinatesTab/LongitudeInput -0.1",
            "click Canvas/GeoMapController/SearchPrompt/SearchButton");
        // The coordinate search caches a picture of the place at zoom 17.
        RunUntil(() => System.Linq.Enumerable.Any(map.cachedMapDict.Values, v => v.Latitude == 51.5f && v.ZoomFactor == 17));

        // Offline, a zoom with no cached picture, then the search again: the place's cached picture at zoom 17.
        EngineLoop.InternetReachability = NetworkReachability.NotReachable;
        // Offline, zooming in has no cached picture at 18, and the search then returns to the
        // cached zoom-17 view.
        Run(c, "click Canvas/GeoMapController/GoogleMapEditor/ZoomInBttn", "click Canvas/GeoMapController/SearchPrompt/SearchButton");
        Assert.Equal(17, maps.zoom);

        // Online, zoomed in to the end, the search starts at zoom 17 and zooming in works again.
        EngineLoop.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Two zoom-ins from 17 reach 19, where zooming in is turned off.
        Run(c, "click Canvas/GeoMapController/GoogleMapEditor/ZoomInBttn", "click Canvas/GeoMapController/GoogleMapEditor/ZoomInBttn");
        Assert.Equal(19, maps.zoom);
        Assert.False(map.ZoomInBttn.interactable);
        // A new search resets the zoom to 17, which turns zooming in back on.
        c.Run("click Canvas/GeoMapController/SearchPrompt/SearchButton");
        Assert.Equal(17, maps.zoom);
        Assert.True(map.ZoomInBttn.interactable);
    }

    [Fact]
    public void Licence_ActivationIsRefusedByTheLicenceServerAndTheScreenStaysLocked()
    {
        var (scene, c) = Start();
        // With no stored licence the licence screen is open at startup.
        var lm = scene.Find<LicenseManager>();
        Assert.True(lm.LicenseUI.activeSelf);
        Assert.Contains("Unlicensed", lm.licenseStatusText.text);

        c.Run("click Canvas/LicenseManager/LicenseUI/WelcomeScreen/EnterKeyButton");
        Assert.True(lm.LicenseTab.activeSelf);
        // Typed a key at a time (one per frame); only letters and digits are taken, in groups of four.
        UnityEngine.EventSystems.EventSystem.current.Focus(lm.licenseKeyInput.gameObject);
        // The hyphen, space and exclamation mark are dropped, letters are raised to capitals, and
        // a hyphen is put after every fourth character, giving ABCD-1234-EFGH-5678.
        foreach (char ch in "abcd-1234efgh 5678!")
        {
            lm.licenseKeyInput.SimulateTyping(ch.ToString());
            // One frame per character lets the field's change handling run after each keystroke.
            EngineLoop.RunFrame();
        }
        EngineLoop.RunFrame();
        Assert.Equal("ABCD-1234-EFGH-5678", lm.licenseKeyInput.text);
        Assert.Equal("Looks valid - Ready to activate", lm.formatCheckPrompt.text);

        c.Run("click Canvas/LicenseManager/LicenseUI/LicenseTab/ActivateButton");
        // Waits until the button is usable again and the prompt shows the server's answer.
        RunUntil(() => lm.activateBttn.interactable && lm.formatCheckPrompt.text != "Looks valid - Ready to activate");
        Assert.Equal("License key not found...", lm.formatCheckPrompt.text);
        Assert.True(lm.LicenseUI.activeSelf);
        Assert.False(lm.isActive);
        // A refused key is never written to the store.
        Assert.False(LicenseStore.Exists());
    }

    // ------------------------------------------------------------------ rules and error paths

    [Fact]
    public void Licence_DueRecheckIsRefusedAndTheStoredLicenceIsCleared()
    {
        // A next validation date of yesterday makes the recheck due at startup.
        LicenseStore.Save(License("Monthly", DateTime.Today.AddDays(-1)));
        var (scene, c) = Start();
        var lm = scene.Find<LicenseManager>();
        RunUntil(() => !lm.CheckingLicensePrompt.activeSelf);
        Assert.Contains("License key invalid.", lm.CheckResponseText.text);
        Assert.False(LicenseStore.Exists());
        Assert.False(lm.logo.activeSelf);
        Assert.False(lm.isActive);
    }

    [Fact]
    public void Licence_ExpiredTrialShowsItsScreenAndClearsTheLicence()
    {
        // A trial whose validation date is today counts as expired without waiting on the server.
        LicenseStore.Save(License("Trial", DateTime.Today));
        var (scene, _) = Start();
        var lm = scene.Find<LicenseManager>();
        Assert.True(lm.LicenseUI.activeSelf);
        Assert.Contains("Trial Expired", lm.WelcomeTextInfo.text);
        Assert.Null(LicenseStore.Load());
    }

    [Fact]
    public void Licence_OfflineShowsTheRetryScreenAndRetryChecksAgain()
    {
        LicenseStore.Save(License("Yearly", DateTime.Today));
        // The scene is built without Start, and reachability is switched off before the test
        // waits, so the startup check finds no network.
        var scene = Scene.Build();
        var c = new Commands(scene);
        EngineLoop.InternetReachability = NetworkReachability.NotReachable;
        var lm = scene.Find<LicenseManager>();
        RunUntil(() => lm.NoInternetUI.activeSelf);
        Assert.True(LicenseStore.Exists());

        c.Run("click Canvas/LicenseManager/NoInternetUI/RetryButton");
        // After 90 frames the offline retry has given up with its message.
        EngineLoop.RunFrames(90);
        Assert.Contains("Unable to connect", lm.noInternetResponseText.text);

        EngineLoop.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        c.Run("click Canvas/LicenseManager/NoInternetUI/RetryButton");
        // Online, the retry reaches the server; the stored licence is removed and the offline
        // screen closes.
        RunUntil(() => !LicenseStore.Exists());
        Assert.False(lm.NoInternetUI.activeSelf);
    }

    [Fact]
    public void Licence_StoredLicenceWithoutADateIsRefreshedAndTheRefusalLocks()
    {
        var stored = License("Monthly", DateTime.Today);
        // An empty date forces a server refresh instead of a local date check.
        stored.nextValidationDate = "";
        LicenseStore.Save(stored);
        var (scene, _) = Start();
        var lm = scene.Find<LicenseManager>();
        // Exact match: this refusal text has no trailing dots, unlike the one after manual
        // activation.
        RunUntil(() => lm.formatCheckPrompt.text == "License key not found");
        Assert.True(lm.LicenseUI.activeSelf);
        Assert.False(lm.isActive);
    }

    [Fact]
    public void LicenseStore_ReadsNothingFromAnotherMachineOrAnUnreadableFile()
    {
        LicenseStore.Save(License("Monthly", DateTime.Today.AddMonths(1)));
        Assert.Equal("ABCD-1234-EFGH-5678", LicenseStore.Load().licenseKey);
        // Takes the first file in the data folder, relying on the store having written the only
        // file there.
        string file = Directory.GetFiles(dataDir)[0];

        // The same licence encrypted for another device id.
        File.WriteAllText(file, LicenseCrypto.Encrypt(JsonUtility.ToJson(License("Monthly", DateTime.Today)), "another-device"));
        Assert.True(LicenseStore.Exists());
        Assert.Null(LicenseStore.Load());

        // Unreadable content also gives null rather than an exception.
        File.WriteAllText(file, "not a licence");
        Assert.Null(LicenseStore.Load());

        LicenseStore.Delete();
        // A second Delete on a missing file must not throw.
        LicenseStore.Delete();
        Assert.False(LicenseStore.Exists());
        Assert.Null(LicenseStore.Load());
    }

    [Fact]
    public void Licence_StoredLicenceOfAnotherDeviceLocksWithoutAsking()
    {
        LicenseStore.Save(License("Monthly", DateTime.Today.AddMonths(1), "another-device"));
        var (scene, _) = Start();
        var lm = scene.Find<LicenseManager>();
        Assert.True(lm.LicenseUI.activeSelf);
        Assert.Contains("Device not recognized", lm.licenseStatusText.text);
        // No request was made, so a foreign device's licence is refused locally.
        Assert.Equal(0, web.RequestCount);
    }

    [Fact]
    public void Map_AddressTheGazetteerDoesNotKnowLeavesTheMapWhereItIs()
    {
        var (scene, c) = Start();
        c.Run("call Canvas/MenuManager MenuManager.CreateMapDrawing");
        var maps = scene.Hub.googleMapScript;
        RunUntil(() => maps.Display.texture != null);
        // The search coroutine is started directly, bypassing the search prompt.
        maps.StartCoroutine(maps.SearchLocation("Nowhere Lane ZZ9 9ZZ Atlantis"));
        RunUntil(() => scene.Hub.prompt.prompt.text.Contains("Address not found"));
        // The latitude stays 0 and the zoom stays 17, so a failed lookup moves nothing.
        Assert.Equal(0f, maps.lat);
        Assert.Equal(17, maps.zoom);
    }

    [Fact]
    public void Map_UseMyLocationAsksOnceAndCentresOnTheNetworksPlace()
    {
        var (scene, c) = Start();
        c.Run("call Canvas/MenuManager MenuManager.CreateMapDrawing");
        var maps = scene.Hub.googleMapScript;
        var map = scene.Hub.mapManager;
        c.Run("call Canvas/GeoMapController GeoMapController.TryPromptForLocation");
        Assert.True(map.LocationPrompt.activeSelf);
        c.Run("click Canvas/GeoMapController/LocationPrompt/AlwaysAllowButton");
        Assert.False(map.LocationPrompt.activeSelf);
        // Always-allow is stored in PlayerPrefs under AllowLocation as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("AllowLocation", 0));
        // The location comes from the local server's answer.
        RunUntil(() => Math.Abs(maps.lat - 51.507351f) < 1e-4f);
        Assert.Equal(-0.127758f, maps.lon, 4);

        // Allowed always: the next request goes straight to the network's place.
        c.Run("call Canvas/GeoMapController GeoMapController.TryPromptForLocation");
        // With the stored permission the prompt is skipped.
        Assert.False(map.LocationPrompt.activeSelf);
    }

    [Fact]
    public void Export_TransferOverlayCopiesThePageItemsAndFreezesTheLegend()
    {
        var (scene, c) = Start();
        Run(c, ExportMode);
        var emm = scene.Hub.exportManager;
        emm.TransferOverlay();
        var overlay = scene.Hub.menuManager.DrawingOverlay.transform;
        // The legend's grid layout is turned off so the copied legend keeps its current
        // arrangement.
        Assert.False(emm.legendGLG.enabled);
        Assert.NotNull(overlay.Find("LegendScript"));
        Assert.NotNull(overlay.Find("TitleBlockScript"));
        Assert.NotNull(overlay.Find("Logo"));
        var logo = (RectTransform)overlay.Find("Logo");
        // The overlay takes the 1920 by 1080 page size.
        Assert.Equal(new Vector2(1920f, 1080f), ((RectTransform)overlay).sizeDelta);
        // The logo's anchors lie in the right half and reach into the upper half.
        Assert.True(logo.anchorMin.x > 0.5f && logo.anchorMax.y > 0.5f);

        // Cancelling the save dialog leaves export mode and turns the legend layout back on.
        Run(c, "file", "click Canvas/MenuManager/ExportModeManager/ExportButton");
        RunUntil(() => !scene.Hub.menuManager.ExportModeMenu.activeSelf);
        Assert.True(emm.legendGLG.enabled);
    }

    [Fact]
    public void Logo_ChosenAndSaved_IsTheLogoAfterARestart()
    {
        var (_, c) = Start();
        string png = Path.Combine(dataDir, "logo.png");
        // A 64 by 32 PNG, so its width identifies it after the restart.
        File.WriteAllBytes(png, new Texture2D(64, 32).EncodeToPNG());
        Run(c, ExportMode);
        Run(c, "file " + png, "click Canvas/MenuManager/ExportModeManager/ChooseLogoButton",
            "click Canvas/MenuManager/ExportModeManager/SaveLogoButton");

        // A second Start builds a fresh scene, so the logo can only come from what was saved.
        var (scene, c2) = Start();
        Run(c2, ExportMode);
        Assert.Equal(64, scene.Hub.exportManager.logoIcon.sprite.texture.width);
        // The toggle button shows the very same sprite as the logo.
        Assert.Same(scene.Hub.exportManager.logoIcon.sprite, scene.Hub.exportManager.logoToggleIcon.sprite);
    }

    [Fact]
    public void Overlay_PictureLoadsAtItsPixelSizeAndAnUnreadableFileIsRefused()
    {
        var (scene, c) = Start();
        var tex = new Texture2D(40, 30);
        string png = Path.Combine(dataDir, "pic.png");
        File.WriteAllBytes(png, tex.EncodeToPNG());
        c.Run("file " + png);
        c.Run("call Canvas/Toolbar Toolbar.AddReferenceImage");
        var picture = scene.Hub.drawingManager.overlayImage;
        Assert.Equal(40, picture.texture.width);
        // The picture is sized to its pixels, 40 by 30.
        Assert.Equal(new Vector2(40f, 30f), picture.rectTransform.sizeDelta);
        Assert.True(scene.Hub.overlayManager.isCustomMap);

        // Edit: a left drag moves the picture while panning is off; reset puts it back; done ends editing.
        var hub = scene.Hub;
        Run(c, "click Canvas/OverlayManager/ReferenceMapTabButton",
            "click Canvas/OverlayManager/ReferenceMapTab/OverlayViewerEditButton");
        Assert.True(hub.rawImageHandler.isEditing);
        Assert.False(hub.panScript.enabled);
        Assert.False(hub.menuManager.Toolbar.activeSelf);
        Vector3 placed = picture.rectTransform.position;
        // The drag moves the mouse 108 pixels to the right; the check only requires more than one
        // pixel of movement.
        Run(c, "mouse 900 500", "down", "mouse 1008 500", "up");
        Assert.True(picture.rectTransform.position.x > placed.x + 1f);
        c.Run("click Canvas/OverlayManager/DoneButton");
        Assert.False(hub.rawImageHandler.isEditing);
        Assert.True(hub.panScript.enabled);
        Assert.True(hub.menuManager.Toolbar.activeSelf);
        Run(c, "click Canvas/OverlayManager/ReferenceMapTabButton",
            "click Canvas/OverlayManager/ReferenceMapTab/OverlayViewerResetButton");
        // Reset restores the exact position from before editing.
        Assert.Equal(placed, picture.rectTransform.position);

        string bad = Path.Combine(dataDir, "bad.jpg");
        File.WriteAllText(bad, "not a picture");
        c.Run("file " + bad);
        c.Run("call Canvas/Toolbar Toolbar.AddReferenceImage");
        Assert.Contains("Unable to read this image", scene.Hub.prompt.prompt.text);
        // The refused file leaves the earlier 40-pixel picture in place.
        Assert.Equal(40, picture.texture.width);
    }
}
