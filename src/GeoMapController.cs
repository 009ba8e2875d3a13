/*
 * Runs the map overlay editor: turning the geo-map overlay on and off, taking an address or
 * coordinates, panning, zooming, choosing the map type and label toggles, and keeping an on-disk
 * cache of downloaded map images. Each map change writes its settings onto app.googleMapScript
 * (lat, lon, zoom, mapType, label flags) and then starts that script's GetGoogleMap coroutine.
 * Most of these paths first pass CanLoadMap, which allows the load when the device is online or
 * when a cached image exists for the current settings. The cache is a dictionary keyed by an MD5
 * hash of those settings, mirrored to a JSON index and to PNG files under persistentDataPath.
 * Start loads the index, SaveCurrentMapImage adds entries and evicts the oldest past 300, and
 * CheckLocalMapData reads an image back into the display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;
using System.IO;

/// <summary>
/// Most members reach the map script, overlay manager and prompt through app, and nothing here
/// checks app itself for null, so it must be assigned in the inspector.
/// </summary>
public class GeoMapController : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Label Toggles")]
    public GameObject AllLabelsToggle;
    public GameObject RoadLabelsToggle;
    public GameObject POILabelsToggle;
    public GameObject TransitLabelsToggle;

    [Header("Tabs")]
    public GameObject AddressTab;
    public GameObject CoordinatesTab;

    [Header("Address Search Fields")]
    public GameObject searchPrompt;
    public TMP_InputField AddressField;
    public TMP_InputField PostCodeField;
    public TMP_InputField CityField;
    public TMP_InputField CountryField;

    [Header("Coordinate Inputs")]
    public TMP_InputField LongitudeInput;
    public TMP_InputField LatitudeInput;

    [Header("Editor UI")]
    public CustomSlider OpacitySlider;

    [Header("Google Map Editor")]
    public GameObject googleMapEditor;
    /// <summary>
    /// AdjustCameraSizeAndArrows moves these arrows to the screen-space midpoints of the overlay
    /// image's four edges.
    /// </summary>
    public RectTransform upArrow;
    public RectTransform downArrow;
    public RectTransform leftArrow;
    public RectTransform rightArrow;

    [Header("Map Controls")]
    public Button hybridMapButton;
    public Button RoadMapButton;
    public Button ZoomInBttn;
    public Button ZoomOutBttn;
    public TextMeshProUGUI zoomDisplayText;

    [Header("Button Colors")]
    public ColorBlock AddColor;
    public ColorBlock RemoveColor;

    [Header("Location Prompt")]
    public GameObject LocationPrompt;
    /// <summary>
    /// TryPromptForLocation clears and reattaches listeners on these buttons each time it shows the
    /// prompt.
    /// </summary>
    public Button AllowOnceButton;
    public Button AlwaysAllowButton;
    /// <summary>
    /// A stored value of 1 means the user chose "always allow", and TryPromptForLocation then skips
    /// the prompt.
    /// </summary>
    private const string LocationPrefKey = "AllowLocation";
    private const string LocationPrefOnceUsedKey = "LocationUsedOnce";

    [Header("Update Prompt")]
    public GameObject updatePrompt;

    // Cache index
    public Dictionary<string, MapImageData> cachedMapDict = new();
    /// <summary>
    /// EnforceCacheLimit deletes the oldest entries, and their PNG files, while the dictionary
    /// holds more than this many.
    /// </summary>
    private const int MaxCachedImages = 300;
    /// <summary>
    /// Holds the pending debounced reload so that DelayedReload can cancel it and restart the 0.2
    /// second wait.
    /// </summary>
    private Coroutine mapReloadCoroutine;
    private const string CacheFolderName = "MapCache";
    /// <summary>
    /// PNG files in this folder are named by cache key plus ".png".
    /// </summary>
    private string CacheFolderPath => Path.Combine(Application.persistentDataPath, CacheFolderName);
    private const string CacheIndexFile = "mapCacheIndex.json";
    /// <summary>
    /// The JSON index sits directly in persistentDataPath, beside the image folder rather than
    /// inside it.
    /// </summary>
    private string CacheIndexPath => Path.Combine(Application.persistentDataPath, CacheIndexFile);

    /// <summary>
    /// Legacy files are removed first, then the dictionary is reset and refilled from the index, so
    /// the cache starts out holding only entries whose PNG files still exist.
    /// </summary>
    void Start()
    {
        DeleteLegacyMapCache();

        searchPrompt.SetActive(false);
        googleMapEditor.SetActive(false);

        cachedMapDict = new Dictionary<string, MapImageData>();
        LoadCacheIndex();

        zoomDisplayText.text = "Map Zoom";
    }

    /// <summary>
    /// Works as a switch on overlayManager.IsGeoMap: the first branch opens the geo map and the
    /// editor, and the second closes both.
    /// </summary>
    public void ToggleMap()
    {
        if (app.googleMapScript == null || app.panScript == null)
            return;

        if (!app.overlayManager.IsGeoMap)
        {
            // Offline → do not open Geo Map
            if (!CanLoadMap(true))
            {
                // Offline with no cached image for the map script's current settings: CanLoadMap
                // has already shown its prompt, so the tabs close and nothing is enabled.
                app.overlayManager.CloseOverlayTabs();
                return;
            }

            // A custom reference image is removed before the geo map turns on, so only one overlay
            // source is active.
            if (app.overlayManager.isCustomMap)
                app.overlayManager.RemoveReferenceImage();

            app.googleMapScript.Display.gameObject.SetActive(true);
            app.googleMapScript.enabled = true;

            app.overlayManager.IsGeoMap = true;
            app.overlayManager.isCustomMap = false;
            app.overlayManager.isOverlay = true;
            app.overlayManager.SetViewerButtons();

            // The request runs on the map script's own component, so its lifetime is tied to that
            // component rather than to this controller.
            app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());
            InitGoogleMapEditor();

            searchPrompt.SetActive(true);
            app.overlayManager.SetOverlayViewer(app.googleMapScript.GetMapAsTexture());

            app.prompt.SendPrompt("<b>Welcome to Google Maps!</b>\n" +
                                  "<size=95%>Enter an address or coordinates to begin.</size>", false, false);
        }
        else
        {
            // Turn OFF GeoMap editor
            app.googleMapScript.Display.gameObject.SetActive(false);
            app.googleMapScript.enabled = false;

            // The close path clears IsGeoMap and isOverlay but leaves isCustomMap as it is, then
            // resets the viewer and image before closing tabs.
            app.overlayManager.IsGeoMap = false;
            app.overlayManager.isOverlay = false;
            app.overlayManager.SetViewerButtons();
            app.overlayManager.ResetOverlayViewer();
            app.overlayManager.ResetImage();

            app.overlayManager.CloseOverlayTabs();
        }
    }


    /// <summary>
    /// Reverses the visible part of InitGoogleMapEditor: it hides the search prompt and editor,
    /// restores the main UI, and hands completion to the overlay manager.
    /// </summary>
    public void CloseGoogleMapEditor()
    {
        searchPrompt.SetActive(false);

        googleMapEditor.SetActive(false);
        app.overlayManager.ShowMainUI();
        app.overlayManager.Done();
    }

    /// <summary>
    /// Clears the selection mode so taps don't select scene items while editing. The camera and UI
    /// framing steps run only when both drawingManager and panScript exist, but the zoom label is
    /// refreshed either way.
    /// </summary>
    public void InitGoogleMapEditor()
    {
        googleMapEditor.SetActive(true);
        app.overlayManager.CloseOverlayTabs();

        if (app.selectionManager != null)
            app.selectionManager.currentMode = SelectionManager.Mode.None;

        if (app.drawingManager != null && app.panScript != null)
        {
            Camera.main.backgroundColor = Color.white;

            AddressField.ActivateInputField();
            app.overlayManager.HideMainUI();

            app.panScript.FocusOn(app.drawingManager.overlayImage.gameObject);
            // Camera panning is switched off while the editor is open, so the user moves the map
            // with the arrow buttons instead of dragging the view.
            app.panScript.enabled = false;

            RectTransform target = app.drawingManager.overlayImage.GetComponent<RectTransform>();
            // Sizing runs as a coroutine because it needs the image's world corners after this
            // frame's layout and FocusOn have been applied.
            StartCoroutine(AdjustCameraSizeAndArrows(target));
        }

        UpdateZoomText();
    }

    /// <summary>
    /// Waits for the end of the frame, then frames the overlay image with the orthographic camera
    /// and places the four arrows on its edges. It returns at once if the target was destroyed
    /// meanwhile.
    /// </summary>
    private IEnumerator AdjustCameraSizeAndArrows(RectTransform target)
    {
        yield return new WaitForEndOfFrame();
        if (target == null)
            yield break;

        Vector3[] corners = new Vector3[4];
        target.GetWorldCorners(corners);

        // GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
        // bottom-right, so 0→3 spans the width and 0→1 spans the height.
        float imageWidth = Vector3.Distance(corners[0], corners[3]);
        float imageHeight = Vector3.Distance(corners[0], corners[1]);

        float targetSize = imageHeight / 2f * 1.1f;

        float cameraAspect = Camera.main.aspect;
        // In landscape, half the width divided by the aspect is the size needed to fit the image
        // horizontally. In portrait, half the width is used directly.
        if (cameraAspect > 1f)
            targetSize = Mathf.Max(targetSize, imageWidth / cameraAspect / 2f);
        else
            targetSize = Mathf.Max(targetSize, imageWidth / 2f);

        // Example: a 2000 high, 3000 wide image at aspect 1.6 gives 1100 (height) against 937.5
        // (width), so 1100 is kept and the camera size becomes 1200. A 1500 high image gives 825,
        // which is clamped up to 1000, so the size becomes 1100.
        targetSize = Mathf.Clamp(targetSize, 1000f, 1500f);
        Camera.main.orthographicSize = targetSize + 100f;

        target.GetWorldCorners(corners);

        // Screen positions are taken after the camera size changes, so the arrows match the new
        // framing.
        Vector3 bl = Camera.main.WorldToScreenPoint(corners[0]);
        Vector3 tl = Camera.main.WorldToScreenPoint(corners[1]);
        Vector3 tr = Camera.main.WorldToScreenPoint(corners[2]);
        Vector3 br = Camera.main.WorldToScreenPoint(corners[3]);

        upArrow.position = (tl + tr) / 2;
        downArrow.position = (bl + br) / 2;
        leftArrow.position = (tl + bl) / 2;
        rightArrow.position = (tr + br) / 2;

        // Keeps the pan script's zoom value in step with the camera size set here.
        if (app.panScript != null)
            app.panScript.CurrentZoom = Camera.main.orthographicSize;
    }

    /// <summary>
    /// With the stored preference set, the location request starts immediately. Otherwise the
    /// prompt is shown: "Allow once" requests without storing anything, and "Always allow" stores 1
    /// first. Listeners are removed before being added, so reopening the prompt doesn't stack
    /// duplicate handlers.
    /// </summary>
    public void TryPromptForLocation()
    {
        if (PlayerPrefs.GetInt(LocationPrefKey, 0) == 1)
        {
            StartCoroutine(RequestIPGeolocation());
            return;
        }

        LocationPrompt.SetActive(true);
        AllowOnceButton.onClick.RemoveAllListeners();
        AllowOnceButton.onClick.AddListener(() =>
        {
            LocationPrompt.SetActive(false);
            StartCoroutine(RequestIPGeolocation());
        });

        AlwaysAllowButton.onClick.RemoveAllListeners();
        AlwaysAllowButton.onClick.AddListener(() =>
        {
            LocationPrompt.SetActive(false);
            PlayerPrefs.SetInt(LocationPrefKey, 1);
            StartCoroutine(RequestIPGeolocation());
        });
    }

    /// <summary>
    /// Posts an empty JSON object to the geolocation endpoint and reads back an estimated latitude
    /// and longitude. On success it fills the coordinate inputs and loads the map through
    /// SetLatLong.
    /// </summary>
    private IEnumerator RequestIPGeolocation()
    {
        string apiKey = "YOUR_GOOGLE_API_KEY";
        string url = $"https://www.googleapis.com/geolocation/v1/geolocate?key={apiKey}";

        string jsonBody = "{}";

        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        // On a connection or HTTP error the failure is logged and shown, and the coordinate inputs
        // are left untouched.
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Geolocation API request failed: " + request.error);
            app.prompt.SendPrompt(
                "Unable to get your location at this time.\n" +
                "Please check your internet and try again.",
                true, true);
            yield break;
        }

        string json = request.downloadHandler.text;
        GeoLocationResponse response;
        try
        {
            // JsonUtility maps the reply onto GeoLocationResponse by field name. A parse exception
            // is reported through the prompt and ends the request.
            response = JsonUtility.FromJson<GeoLocationResponse>(json);
        }
        catch
        {
            Debug.LogError("Failed to parse location data.");
            app.prompt.SendPrompt(
                "Something went wrong while processing your location.\n" +
                "Please try again later.",
                true, true);
            yield break;
        }

        Debug.Log($"Estimated IP Location: Lat={response.location.lat}, Lon={response.location.lng}");

        // Values are written with six decimals and then parsed back by SetLatLong, so a located
        // position takes the same path as typed coordinates, including the reset to zoom 17.
        LatitudeInput.text = response.location.lat.ToString("F6");
        LongitudeInput.text = response.location.lng.ToString("F6");

        app.prompt.SendPrompt($"Location found!\n" +
                              $"Latitude: {response.location.lat:F6}\n" +
                              $"Longitude: {response.location.lng:F6}", false, true);

        searchPrompt.SetActive(false);
        SetLatLong();
    }

    /// <summary>
    /// Debounces reloads: each call stops any pending routine and starts a new one, so several
    /// label toggles within 0.2 seconds produce one GetGoogleMap request.
    /// </summary>
    void DelayedReload()
    {
        if (mapReloadCoroutine != null)
            StopCoroutine(mapReloadCoroutine);

        mapReloadCoroutine = StartCoroutine(DelayedReloadRoutine());
    }

    IEnumerator DelayedReloadRoutine()
    {
        yield return new WaitForSeconds(0.2f);

        // The reload is dropped if the geo map was closed or the map script disappeared during the
        // wait.
        if (!app.overlayManager.IsGeoMap || app.googleMapScript == null)
            yield break;

        // Do not reload if offline and not cached
        if (!CanLoadMap(showPrompt: false))
            yield break;

        app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());
    }

    /// <summary>
    /// Validates the active tab's fields, flashing and focusing the missing ones, then starts an
    /// address search or a coordinate load. City is never required. Example: with only Country
    /// filled, none of the four branches match, so the search runs with the city and country text
    /// alone.
    /// </summary>
    public void SearchAddress()
    {
        if (app.googleMapScript == null)
            return;

        if (AddressTab.activeSelf)
        {
            bool addressNonEmpty = !string.IsNullOrWhiteSpace(AddressField.text);
            bool postalNonEmpty = !string.IsNullOrWhiteSpace(PostCodeField.text);
            bool countryNonEmpty = !string.IsNullOrWhiteSpace(CountryField.text);

            if (!addressNonEmpty && !postalNonEmpty && !countryNonEmpty)
            {
                FlashOutline(AddressField);
                FlashOutline(PostCodeField);
                FlashOutline(CountryField);
                AddressField.ActivateInputField();

                app.prompt.SendPrompt(
                    "<b>Please enter:</b>\n" +
                    "<size=85%>• Street Address" +
                    "\n• Postal Code" +
                    "\n• Country</size>",
                    true, false
                );
                return;
            }
            else if (addressNonEmpty && !postalNonEmpty && !countryNonEmpty)
            {
                FlashOutline(PostCodeField);
                FlashOutline(CountryField);
                PostCodeField.ActivateInputField();

                app.prompt.SendPrompt(
                    "<b>Please enter:</b>\n" +
                    "<size=85%>• Postal Code" +
                    "\n• Country</size>",
                    true, false
                );
                return;
            }
            else if (addressNonEmpty && postalNonEmpty && !countryNonEmpty)
            {
                FlashOutline(CountryField);
                CountryField.ActivateInputField();

                app.prompt.SendPrompt(
                    "<b>Please enter:</b>\n" +
                    "<size=85%>• Country</size>",
                    true, false
                );
                return;
            }
            else if (!addressNonEmpty && postalNonEmpty)
            {
                FlashOutline(AddressField);
                AddressField.ActivateInputField();

                app.prompt.SendPrompt(
                    "<b>Please enter:</b>\n" +
                    "<size=85%>• Street Address</size>",
                    true, false
                );
                return;
            }

            // Fields are joined with spaces and runs of whitespace collapsed. For example, "10
            // Main St", an empty city, an empty postcode and "X" give "10 Main St   X", which
            // becomes "10 Main St X".
            string fullAddress = AddressField.text + " " + CityField.text + " " + PostCodeField.text + " " + CountryField.text;
            fullAddress = Regex.Replace(fullAddress, @"\s+", " ").Trim();

            app.prompt.SendPrompt("<b>Searching by address...</b>", true, false);
            app.googleMapScript.StartCoroutine(app.googleMapScript.SearchLocation(fullAddress));
            return;
        }

        if (CoordinatesTab.activeSelf)
        {
            bool latNonEmpty = !string.IsNullOrWhiteSpace(LatitudeInput.text);
            bool lonNonEmpty = !string.IsNullOrWhiteSpace(LongitudeInput.text);

            if (!latNonEmpty || !lonNonEmpty)
            {
                if (!latNonEmpty) FlashOutline(LatitudeInput);
                if (!lonNonEmpty) FlashOutline(LongitudeInput);

                app.prompt.SendPrompt(
                    "<b>Please enter:</b>\n" +
                    "<size=85%>• Latitude" +
                    "\n• Longitude</size>",
                    true, false
                );
                return;
            }

            SetLatLong();
        }
    }

    /// <summary>
    /// Parses both inputs, applies them with zoom reset to 17, and loads the map. If CanLoadMap
    /// refuses, the previous lat, lon and zoom are restored, so a failed attempt leaves the map
    /// script unchanged. Unparsable input stops before any state is touched.
    /// </summary>
    public void SetLatLong()
    {
        if (app.googleMapScript == null)
            return;

        if (!float.TryParse(LatitudeInput.text, out float lat) ||
            !float.TryParse(LongitudeInput.text, out float lon))
        {
            app.prompt.SendPrompt(
                "Please input valid numbers for both Latitude & Longitude.",
                false, true
            );
            return;
        }

        var prevLat = app.googleMapScript.lat;
        var prevLon = app.googleMapScript.lon;
        var prevZoom = app.googleMapScript.zoom;

        app.googleMapScript.lat = lat;
        app.googleMapScript.lon = lon;

        app.googleMapScript.zoom = 17;

        // Do not load if offline AND no cached entry
        if (!CanLoadMap(showPrompt: true))
        {
            app.googleMapScript.lat = prevLat;
            app.googleMapScript.lon = prevLon;
            app.googleMapScript.zoom = prevZoom;
            return;
        }

        // After the reset to zoom 17, zoom-in is enabled and zoom-out disabled, and the label
        // reads "Map Zoom: 1".
        UpdateZoomButtons();
        UpdateZoomText();

        app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());
        app.prompt.SendPrompt($"Searching for {lat}, {lon}", true, true);
    }

    /// <summary>
    /// Tints the field's CustomOutline pink for 1.2 seconds. It does nothing if the field or its
    /// outline is missing. The reset restores a fixed light grey rather than the outline's previous
    /// color.
    /// </summary>
    private void FlashOutline(TMP_InputField inputField)
    {
        if (inputField == null)
            return;

        CustomOutline outline = inputField.GetComponent<CustomOutline>();
        if (outline == null)
            return;

        Color highlightColor = new Color(1.0f, 0.796f, 0.796f);
        Color normalColor = new Color(0.961f, 0.961f, 0.961f);

        outline.effectColor = highlightColor;
        StartCoroutine(ResetOutlineAfterDelay(outline, normalColor, 1.2f));
    }

    private IEnumerator ResetOutlineAfterDelay(CustomOutline outline, Color normalColor, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The outline may have been destroyed during the wait, hence the check before restoring
        // its color.
        if (outline != null)
            outline.effectColor = normalColor;
    }

    /// <summary>
    /// Used only by the four Move methods. Besides existing, the map script must be active and
    /// enabled, which ToggleMap sets when the geo map opens.
    /// </summary>
    private bool IsMapScriptValid()
    {
        if (app.googleMapScript == null)
        {
            Debug.LogWarning("[MapManager] app.googleMapScript is null.");
            return false;
        }

        if (app.googleMapScript.gameObject == null)
        {
            Debug.LogWarning("[MapManager] mapscript's GameObject has been destroyed.");
            return false;
        }

        if (!app.googleMapScript.isActiveAndEnabled)
        {
            Debug.LogWarning("[MapManager] app.googleMapScript is disabled or inactive.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Each Move method takes its step from CalculateMoveAmount at the current zoom and hands it to
    /// the map script. Offline panning without a cached image for the current view is silently
    /// ignored (no prompt).
    /// </summary>
    public void MoveUp()
    {
        if (!IsMapScriptValid()) return;
        if (!CanLoadMap(showPrompt: false)) return;

        float amount = CalculateMoveAmount(app.googleMapScript.zoom);
        app.googleMapScript.MoveUp(amount);
    }

    public void MoveDown()
    {
        if (!IsMapScriptValid()) return;
        if (!CanLoadMap(showPrompt: false)) return;

        float amount = CalculateMoveAmount(app.googleMapScript.zoom);
        app.googleMapScript.MoveDown(amount);
    }

    public void MoveLeft()
    {
        if (!IsMapScriptValid()) return;
        if (!CanLoadMap(showPrompt: false)) return;

        float amount = CalculateMoveAmount(app.googleMapScript.zoom);
        app.googleMapScript.MoveLeft(amount);
    }

    public void MoveRight()
    {
        if (!IsMapScriptValid()) return;
        if (!CanLoadMap(showPrompt: false)) return;

        float amount = CalculateMoveAmount(app.googleMapScript.zoom);
        app.googleMapScript.MoveRight(amount);
    }

    public void ZoomIn()
    {
        if (app.googleMapScript == null)
            return;

        // Zoom is kept within 17 to 19. These bounds match UpdateZoomButtons and the 1–3 label in
        // UpdateZoomText.
        if (app.googleMapScript.zoom >= 19)
            return;

        // Block zoom if offline and the current map isn't cached
        if (!CanLoadMap(showPrompt: true))
            return;

        // The zoom changes only after CanLoadMap passes, so a refused attempt leaves the level and
        // the buttons as they were.
        app.googleMapScript.zoom += 1;
        app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());

        UpdateZoomButtons();
        UpdateZoomText();
    }

    public void ZoomOut()
    {
        if (app.googleMapScript == null)
            return;

        if (app.googleMapScript.zoom <= 17)
            return;

        // Block zoom if offline and the current map isn't cached
        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.zoom -= 1;
        app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());

        UpdateZoomButtons();
        UpdateZoomText();
    }

    /// <summary>
    /// Zoom-in is enabled below 19, and zoom-out above 17.
    /// </summary>
    public void UpdateZoomButtons()
    {
        if (app.googleMapScript == null) return;

        ZoomInBttn.interactable = app.googleMapScript.zoom < 19;
        ZoomOutBttn.interactable = app.googleMapScript.zoom > 17;
    }

    public void UpdateZoomText()
    {
        if (app.googleMapScript == null || zoomDisplayText == null) return;

        // Maps zoom 17, 18 and 19 to steps 1, 2 and 3. Any other level is clamped into that range,
        // so 20 would still read 3.
        int currentStep = Mathf.Clamp(app.googleMapScript.zoom - 16, 1, 3);
        zoomDisplayText.text = $"Map Zoom: {currentStep}";
    }

    /// <summary>
    /// The button for the active map type is disabled and the other enabled, so the pair always
    /// shows which type is selected. The map reloads immediately rather than through DelayedReload.
    /// </summary>
    public void SetHybrid()
    {
        if (app.googleMapScript == null) return;

        // Block switching to hybrid if offline and the current map isn't cached
        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.mapType = GoogleMapsScript.MapType.Hybrid;
        hybridMapButton.interactable = false;
        RoadMapButton.interactable = true;

        app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());
    }

    public void SetRoadMap()
    {
        if (app.googleMapScript == null) return;

        // Block switching to roadmap if offline and the current map isn't cached
        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.mapType = GoogleMapsScript.MapType.Roadmap;
        hybridMapButton.interactable = true;
        RoadMapButton.interactable = false;

        app.googleMapScript.StartCoroutine(app.googleMapScript.GetGoogleMap());
    }

    /// <summary>
    /// The new state is the inverse of the master toggle's "on" visual. The master writes all four
    /// label flags and all four visuals, then reloads through the debounce.
    /// </summary>
    public void Toggle_AllLabels()
    {
        if (app.googleMapScript == null) return;

        // The state is read before the CanLoadMap check, so a refusal changes neither the flags
        // nor the visuals.
        bool isOn = !AllLabelsToggle.transform.GetChild(1).gameObject.activeSelf;

        // Block if offline and the current map isn't cached
        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.showAllLabels = isOn;
        app.googleMapScript.showRoadLabels = isOn;
        app.googleMapScript.showPOILabels = isOn;
        app.googleMapScript.showTransitLabels = isOn;

        SetCustomToggle(AllLabelsToggle, isOn);
        SetCustomToggle(RoadLabelsToggle, isOn);
        SetCustomToggle(POILabelsToggle, isOn);
        SetCustomToggle(TransitLabelsToggle, isOn);

        DelayedReload();
    }

    public void Toggle_RoadLabels()
    {
        if (app.googleMapScript == null) return;

        bool isOn = !RoadLabelsToggle.transform.GetChild(1).gameObject.activeSelf;

        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.showRoadLabels = isOn;
        SetCustomToggle(RoadLabelsToggle, isOn);

        // Changing any single label, on or off, also forces the master flag and its visual on.
        if (!app.googleMapScript.showAllLabels)
        {
            app.googleMapScript.showAllLabels = true;
            SetCustomToggle(AllLabelsToggle, true);
        }

        DelayedReload();
    }

    public void Toggle_POILabels()
    {
        if (app.googleMapScript == null) return;

        bool isOn = !POILabelsToggle.transform.GetChild(1).gameObject.activeSelf;

        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.showPOILabels = isOn;
        SetCustomToggle(POILabelsToggle, isOn);

        if (!app.googleMapScript.showAllLabels)
        {
            app.googleMapScript.showAllLabels = true;
            SetCustomToggle(AllLabelsToggle, true);
        }

        DelayedReload();
    }

    public void Toggle_TransitLabels()
    {
        if (app.googleMapScript == null) return;

        bool isOn = !TransitLabelsToggle.transform.GetChild(1).gameObject.activeSelf;

        if (!CanLoadMap(showPrompt: true))
            return;

        app.googleMapScript.showTransitLabels = isOn;
        SetCustomToggle(TransitLabelsToggle, isOn);

        if (!app.googleMapScript.showAllLabels)
        {
            app.googleMapScript.showAllLabels = true;
            SetCustomToggle(AllLabelsToggle, true);
        }

        DelayedReload();
    }

    /// <summary>
    /// Requires at least two children. Child 0 shows when off and child 1 when on, so exactly one
    /// is active after each call.
    /// </summary>
    public void SetCustomToggle(GameObject toggleGO, bool isOn)
    {
        toggleGO.transform.GetChild(0).gameObject.SetActive(!isOn);
        toggleGO.transform.GetChild(1).gameObject.SetActive(isOn);
    }

    /// <summary>
    /// Without a map script the opacity change is skipped, but the project is still marked as
    /// having unsaved changes.
    /// </summary>
    public void SetMapOpacity(Slider slider)
    {
        app.googleMapScript?.SetMapOpacity(slider.value);
        app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Step size by zoom: 19 or above gives 0.0001, 18 gives 0.00025, and everything below,
    /// including 17, gives 0.00075.
    /// </summary>
    private float CalculateMoveAmount(int zoom)
    {
        if (zoom >= 19) return 0.0001f;
        if (zoom == 18) return 0.00025f;
        return 0.00075f;
    }

    /// <summary>
    /// The caller must start this as a coroutine. After half a second it marks the overlay as the
    /// geo map, shows the edit button, feeds the current map texture to the viewer, and syncs the
    /// four toggle visuals from the map script's flags.
    /// </summary>
    public IEnumerator InitGoogleMapsTab()
    {
        yield return new WaitForSeconds(0.5f);

        app.overlayManager.IsGeoMap = true;
        app.overlayManager.isCustomMap = false;
        app.overlayManager.OverlayViewerEditButton.gameObject.SetActive(true);

        app.overlayManager.SetOverlayViewer(app.googleMapScript.GetMapAsTexture());

        SetCustomToggle(AllLabelsToggle, app.googleMapScript.showAllLabels);
        SetCustomToggle(RoadLabelsToggle, app.googleMapScript.showRoadLabels);
        SetCustomToggle(POILabelsToggle, app.googleMapScript.showPOILabels);
        SetCustomToggle(TransitLabelsToggle, app.googleMapScript.showTransitLabels);
    }

    /// <summary>
    /// After half a second, clears the geo-map flag and refreshes the viewer buttons. It does not
    /// disable the map script or its display.
    /// </summary>
    public IEnumerator DisableGoogleMapsTab()
    {
        yield return new WaitForSeconds(0.5f);
        app.overlayManager.IsGeoMap = false;
        app.overlayManager.SetViewerButtons();
    }

    /// <summary>
    /// After half a second, switches the overlay flags to the custom map and refreshes the viewer
    /// buttons.
    /// </summary>
    public IEnumerator InitCustomMapTab()
    {
        yield return new WaitForSeconds(0.5f);

        app.overlayManager.IsGeoMap = false;
        app.overlayManager.isCustomMap = true;
        app.overlayManager.SetViewerButtons();
    }

    /// <summary>
    /// Relabels and recolors the overlay button, and clears IsGeoMap so that the next ToggleMap
    /// runs its opening branch.
    /// </summary>
    public void SetReconnectButton()
    {
        app.overlayManager.geoMapOverlayButton
            .GetComponentInChildren<TextMeshProUGUI>().text = "Reconnect Map";
        app.overlayManager.geoMapOverlayButton.GetComponent<Image>().color =
            new Color(0, 0.66f, 1);

        app.overlayManager.IsGeoMap = false;
    }

    /// <summary>
    /// Builds the key from the arguments plus the label flags currently on the map script, not from
    /// parameters. On a hit it loads the PNG into a new texture and shows it. An index entry whose
    /// file is gone is removed and the index rewritten before returning false.
    /// </summary>
    public bool CheckLocalMapData(float lat, float lon, int zoom, string mapType)
    {
        string key = GenerateCacheKey(
            lat, lon, zoom, mapType,
            app.googleMapScript.showRoadLabels,
            app.googleMapScript.showPOILabels,
            app.googleMapScript.showTransitLabels
        );

        if (!cachedMapDict.TryGetValue(key, out MapImageData data))
            return false;

        string fullPath = Path.Combine(CacheFolderPath, data.fileName);
        if (!File.Exists(fullPath))
        {
            cachedMapDict.Remove(key);
            SaveCacheIndex();
            return false;
        }

        byte[] bytes = File.ReadAllBytes(fullPath);
        // The 2×2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGB24, false);
        tex.LoadImage(bytes);
        // Passing true as the second argument releases the CPU-side pixel copy once the texture is
        // uploaded.
        tex.Apply(false, true);

        app.googleMapScript.Display.texture = tex;
        return true;
    }

    /// <summary>
    /// Writes the PNG under its key's file name and records or replaces the index entry with a
    /// fresh timestamp. Saving the same settings again overwrites both the file and the entry. If
    /// the write fails, nothing is added.
    /// </summary>
    public void SaveCurrentMapImage(
        float lat,
        float lon,
        int zoom,
        string mapType,
        byte[] pngData,
        bool showRoad,
        bool showPOI,
        bool showTransit)
    {
        Directory.CreateDirectory(CacheFolderPath);

        string key = GenerateCacheKey(lat, lon, zoom, mapType, showRoad, showPOI, showTransit);
        string fileName = key + ".png";
        string fullPath = Path.Combine(CacheFolderPath, fileName);

        try
        {
            File.WriteAllBytes(fullPath, pngData);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[GeoMapController] Failed to write map image: " + e.Message);
            return;
        }

        cachedMapDict[key] = new MapImageData
        {
            key = key,
            Latitude = lat,
            Longitude = lon,
            ZoomFactor = zoom,
            MapType = mapType,
            showRoadLabels = showRoad,
            showPOILabels = showPOI,
            showTransitLabels = showTransit,
            fileName = fileName,
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        };

        // Eviction runs before the index is written, so the saved index reflects the trimmed set.
        EnforceCacheLimit();
        SaveCacheIndex();
    }

    /// <summary>
    /// JsonUtility cannot serialize a dictionary, so the values are copied into a list inside
    /// MapDataWrapper. Write failures are only logged.
    /// </summary>
    private void SaveCacheIndex()
    {
        try
        {
            var wrapper = new MapDataWrapper(new List<MapImageData>(cachedMapDict.Values));
            string json = JsonUtility.ToJson(wrapper, true);
            File.WriteAllText(CacheIndexPath, json);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[GeoMapController] Failed to save cache index: " + e.Message);
        }
    }

    /// <summary>
    /// Entries whose PNG no longer exists are skipped, but the index file is not rewritten here. If
    /// reading or parsing throws, the index is deleted and the cache emptied, while the PNG files
    /// stay on disk.
    /// </summary>
    private void LoadCacheIndex()
    {
        if (!File.Exists(CacheIndexPath))
            return;

        try
        {
            string json = File.ReadAllText(CacheIndexPath);
            var data = JsonUtility.FromJson<MapDataWrapper>(json);

            cachedMapDict.Clear();

            foreach (var v in data.MapDataList)
            {
                string path = Path.Combine(CacheFolderPath, v.fileName);
                if (File.Exists(path))
                    cachedMapDict[v.key] = v;
            }
        }
        catch
        {
            File.Delete(CacheIndexPath);
            cachedMapDict.Clear();
        }
    }

    private void EnforceCacheLimit()
    {
        while (cachedMapDict.Count > MaxCachedImages)
        {
            // Each pass sorts all entries by Unix-seconds timestamp and removes the oldest file
            // and entry, repeating until the count is back to the limit.
            var oldest = cachedMapDict.Values.OrderBy(v => v.timestamp).First();
            string file = Path.Combine(CacheFolderPath, oldest.fileName);

            if (File.Exists(file))
                File.Delete(file);

            cachedMapDict.Remove(oldest.key);
        }
    }

    /// <summary>
    /// Hashes a text form of every setting that changes the image, giving a fixed-length file name.
    /// Example: 51.5, -0.12, 17, "Hybrid", true, false, true gives
    /// "51.50000_-0.12000_17_Hybrid_True_False_True", whose MD5 becomes 32 lowercase hex
    /// characters.
    /// </summary>
    private string GenerateCacheKey(
        float lat,
        float lon,
        int zoom,
        string mapType,
        bool road,
        bool poi,
        bool transit)
    {
        // Rounding to five decimals means positions that differ only beyond the fifth decimal
        // share a cache entry.
        string latStr = lat.ToString("F5");
        string lonStr = lon.ToString("F5");

        string raw = $"{latStr}_{lonStr}_{zoom}_{mapType}_{road}_{poi}_{transit}";

        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(raw));
            return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
        }
    }

    [Serializable]
    private class MapDataWrapper
    {
        /// <summary>
        /// JsonUtility needs a named field to hold the list, which is why the index is wrapped in
        /// this class.
        /// </summary>
        public List<MapImageData> MapDataList;
        public MapDataWrapper(List<MapImageData> l) => MapDataList = l;
    }

    [Serializable]
    public class MapImageData
    {
        /// <summary>
        /// key is also the file name stem (fileName = key + ".png"), and timestamp is in Unix
        /// seconds for oldest-first eviction.
        /// </summary>
        public string key;

        public float Latitude;
        public float Longitude;
        public int ZoomFactor;
        public string MapType;

        public bool showRoadLabels;
        public bool showPOILabels;
        public bool showTransitLabels;

        public string fileName;
        public long timestamp;
    }

    [Serializable]
    public class GeoLocationResponse
    {
        /// <summary>
        /// Field names match the JSON reply so that JsonUtility can fill them. accuracy is parsed
        /// but not read here.
        /// </summary>
        public GeoLocation location;
        public int accuracy;
    }

    [Serializable]
    public class GeoLocation
    {
        public float lat;
        public float lng;
    }

    /// <summary>
    /// Removes cachedMapData.json and its ".tmp" sibling from persistentDataPath if they exist.
    /// Neither file is read anywhere here; the current index is mapCacheIndex.json. Failures are
    /// only logged.
    /// </summary>
    private void DeleteLegacyMapCache()
    {
        string jsonPath = Path.Combine(Application.persistentDataPath, "cachedMapData.json");
        string tmpPath = jsonPath + ".tmp";

        try
        {
            if (File.Exists(jsonPath))
            {
                Debug.Log("[GeoMapController] Deleting legacy map cache JSON.");
                File.Delete(jsonPath);
            }

            if (File.Exists(tmpPath))
                File.Delete(tmpPath);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[GeoMapController] Failed to delete legacy map cache: " + e.Message);
        }
    }

    /// <summary>
    /// Any reachability other than NotReachable counts as online and returns true without looking
    /// at the cache. Offline, it checks the cache for the map script's current settings. A hit also
    /// replaces the displayed texture as a side effect. showPrompt only decides whether a miss is
    /// announced.
    /// </summary>
    private bool CanLoadMap(bool showPrompt = true)
    {
        // Online?
        if (Application.internetReachability != NetworkReachability.NotReachable)
            return true;

        if (app.googleMapScript == null)
            return false;

        bool cached = CheckLocalMapData(
            app.googleMapScript.lat,
            app.googleMapScript.lon,
            app.googleMapScript.zoom,
            app.googleMapScript.mapType.ToString()
        );

        if (!cached && showPrompt)
        {
            app.prompt.SendPrompt(
                "No internet connection.\n" +
                "<size=85%>No cached map available for this location.</size>",
                true, true
            );
        }

        return cached;
    }
}
