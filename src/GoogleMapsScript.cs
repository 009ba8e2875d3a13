using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The map picture under the drawing: fetched for a centre, zoom and map type, shown on Display.
/// </summary>
public class GoogleMapsScript : MonoBehaviour
{
    public enum MapType
    {
        Roadmap,
        Hybrid
    }

    [Header("Display")]
    public RawImage Display;

    [Header("View")]
    public float lat;
    public float lon;
    public int zoom = 17;
    public MapType mapType = MapType.Roadmap;

    [Header("Labels")]
    public bool showAllLabels = true;
    public bool showRoadLabels = true;
    public bool showPOILabels = true;
    public bool showTransitLabels = true;

    [Header("Request")]
    /// <summary>
    /// Picture size in points (the Static Maps limit is 640) and the pixel scale.
    /// </summary>
    public int mapWidth = 640;
    public int mapHeight = 640;
    public int mapScale = 2;

    private const string apiKey = "YOUR_GOOGLE_API_KEY";
    private const string staticMapUrl = "https://maps.googleapis.com/maps/api/staticmap";
    private const string geocodeUrl = "https://maps.googleapis.com/maps/api/geocode/json";

    private UIServiceHub app;

    private void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>
    /// Fetches the map picture for lat, lon, zoom, map type and labels and shows it on Display.
    /// Each picture fetched is cached, and offline the cached picture of this view is shown.
    /// </summary>
    public IEnumerator GetGoogleMap()
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        // Switched off by ToggleMap when the map was closed; a new fetch opens it again.
        enabled = true;

        float requestLat = lat;
        float requestLon = lon;
        int requestZoom = zoom;
        MapType requestType = mapType;
        bool road = showAllLabels && showRoadLabels;
        bool poi = showAllLabels && showPOILabels;
        bool transit = showAllLabels && showTransitLabels;
        // The cache is keyed by the label flags as GeoMapController's lookup reads them.
        bool cacheRoad = showRoadLabels;
        bool cachePoi = showPOILabels;
        bool cacheTransit = showTransitLabels;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (app != null && app.mapManager != null &&
                app.mapManager.CheckLocalMapData(requestLat, requestLon, requestZoom, requestType.ToString()))
            {
                ShowMap(Display.texture);
            }
            yield break;
        }

        string url = BuildMapUrl(requestLat, requestLon, requestZoom, requestType, road, poi, transit);

        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("[GoogleMapsScript] Map request failed: " + request.error);

                // The cached picture of this view is still better than none.
                if (app != null && app.mapManager != null &&
                    app.mapManager.CheckLocalMapData(requestLat, requestLon, requestZoom, requestType.ToString()))
                {
                    ShowMap(Display.texture);
                }
                else
                {
                    app?.prompt?.SendPrompt("Unable to load the map.\n<size=85%>Please check your internet and try again.</size>", true, true);
                }
                yield break;
            }

            Texture2D texture = DownloadHandlerTexture.GetContent(request);
            if (texture == null)
            {
                app?.prompt?.SendPrompt("Unable to load the map.", true, true);
                yield break;
            }

            // Cached under the view it was asked for, so that view opens offline.
            if (app != null && app.mapManager != null)
            {
                app.mapManager.SaveCurrentMapImage(
                    requestLat, requestLon, requestZoom, requestType.ToString(),
                    request.downloadHandler.data,
                    cacheRoad, cachePoi, cacheTransit);
            }

            // A newer fetch may have changed the view while this one was on its way, or the map
            // was closed (ToggleMap switches this script off): only the current view is shown.
            if (!enabled || requestLat != lat || requestLon != lon || requestZoom != zoom || requestType != mapType)
            {
                Destroy(texture);
                yield break;
            }

            ShowMap(texture);
        }
    }

    /// <summary>
    /// Looks the address up and moves the map to the first place found.
    /// </summary>
    public IEnumerator SearchLocation(string address)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();

        string url = geocodeUrl + "?address=" + Uri.EscapeDataString(address) + "&key=" + apiKey;

        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("[GoogleMapsScript] Geocoding failed: " + request.error);
                app?.prompt?.SendPrompt("Unable to search at this time.\nPlease check your internet and try again.", true, true);
                yield break;
            }

            GeocodeResponse response = null;
            try
            {
                response = JsonUtility.FromJson<GeocodeResponse>(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[GoogleMapsScript] Unreadable geocoding answer: " + e.Message);
            }

            if (response == null || response.status != "OK" || response.results == null || response.results.Length == 0)
            {
                app?.prompt?.SendPrompt("<b>Address not found.</b>\n<size=85%>Please check the address and try again.</size>", true, true);
                yield break;
            }

            GeocodeResult result = response.results[0];
            lat = result.geometry.location.lat;
            lon = result.geometry.location.lng;
            // Every search starts at zoom 17, as coordinate searches do.
            zoom = 17;

            if (app != null && app.mapManager != null)
            {
                GeoMapController map = app.mapManager;
                if (map.LatitudeInput != null) map.LatitudeInput.text = lat.ToString("F6");
                if (map.LongitudeInput != null) map.LongitudeInput.text = lon.ToString("F6");
                if (map.searchPrompt != null) map.searchPrompt.SetActive(false);
                map.UpdateZoomButtons();
                map.UpdateZoomText();
            }

            app?.prompt?.SendPrompt("Location found!\n<size=85%>" + result.formatted_address + "</size>", true, true);

            if (app != null && app.saveManager != null)
            {
                app.saveManager.hasUnsavedChanges = true;
            }

            yield return GetGoogleMap();
        }
    }

    /// <summary>
    /// The map picture now on Display.
    /// </summary>
    public Texture GetMapAsTexture()
    {
        return Display != null ? Display.texture : null;
    }

    public void MoveUp(float amount)
    {
        Move(amount, 0f);
    }

    public void MoveDown(float amount)
    {
        Move(-amount, 0f);
    }

    public void MoveLeft(float amount)
    {
        Move(0f, -amount);
    }

    public void MoveRight(float amount)
    {
        Move(0f, amount);
    }

    /// <summary>
    /// Sets the alpha of the map picture.
    /// </summary>
    public void SetMapOpacity(float opacity)
    {
        if (Display == null) return;

        Color color = Display.color;
        color.a = opacity;
        Display.color = color;
    }

    private void Move(float latAmount, float lonAmount)
    {
        // Latitude stays within the range the map projection shows; longitude wraps.
        lat = Mathf.Clamp(lat + latAmount, -85f, 85f);
        lon += lonAmount;
        if (lon > 180f) lon -= 360f;
        if (lon < -180f) lon += 360f;

        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        StartCoroutine(GetGoogleMap());
    }

    private void ShowMap(Texture texture)
    {
        if (Display == null || texture == null) return;

        Display.texture = texture;
        Display.uvRect = new Rect(0f, 0f, 1f, 1f);
        Display.gameObject.SetActive(true);

        if (app != null && app.overlayManager != null)
        {
            app.overlayManager.SetOverlayViewer(texture);
        }
    }

    private string BuildMapUrl(float atLat, float atLon, int atZoom, MapType type, bool road, bool poi, bool transit)
    {
        CultureInfo inv = CultureInfo.InvariantCulture;
        string url = staticMapUrl +
                     "?center=" + atLat.ToString("F6", inv) + "," + atLon.ToString("F6", inv) +
                     "&zoom=" + atZoom.ToString(inv) +
                     "&size=" + mapWidth.ToString(inv) + "x" + mapHeight.ToString(inv) +
                     "&scale=" + mapScale.ToString(inv) +
                     "&maptype=" + (type == MapType.Hybrid ? "hybrid" : "roadmap");

        if (!road && !poi && !transit)
        {
            url += "&style=" + Uri.EscapeDataString("element:labels|visibility:off");
        }
        else
        {
            if (!road) url += "&style=" + Uri.EscapeDataString("feature:road|element:labels|visibility:off");
            if (!poi) url += "&style=" + Uri.EscapeDataString("feature:poi|element:labels|visibility:off");
            if (!transit) url += "&style=" + Uri.EscapeDataString("feature:transit|element:labels|visibility:off");
        }

        return url + "&key=" + apiKey;
    }

    /// <summary>
    /// Field names follow the geocoding answer's JSON.
    /// </summary>
    [Serializable]
    private class GeocodeResponse
    {
        public GeocodeResult[] results;
        public string status;
    }

    [Serializable]
    private class GeocodeResult
    {
        public string formatted_address;
        public GeocodeGeometry geometry;
    }

    [Serializable]
    private class GeocodeGeometry
    {
        public GeocodeLocation location;
    }

    [Serializable]
    private class GeocodeLocation
    {
        public float lat;
        public float lng;
    }
}
