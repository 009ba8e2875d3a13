using System.Collections;
using UnityEngine;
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

    public IEnumerator GetGoogleMap()
    {
        throw new System.NotImplementedException("#10");
    }

    public IEnumerator SearchLocation(string address)
    {
        throw new System.NotImplementedException("#10");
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
        throw new System.NotImplementedException("#10");
    }

    public void MoveDown(float amount)
    {
        throw new System.NotImplementedException("#10");
    }

    public void MoveLeft(float amount)
    {
        throw new System.NotImplementedException("#10");
    }

    public void MoveRight(float amount)
    {
        throw new System.NotImplementedException("#10");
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
}
