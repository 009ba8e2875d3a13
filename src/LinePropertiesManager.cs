using UnityEngine;

/// <summary>
/// The run properties panel, opened from a run's overlay.
/// </summary>
public class LinePropertiesManager : MonoBehaviour
{
    public GameObject LineProperiesUI;

    public void InitLineProperties(OverlayLine overlay, Vector3 point, Vector3 direction)
    {
        throw new System.NotImplementedException("#5");
    }

    public void CloseLineProperties()
    {
        if (LineProperiesUI != null) LineProperiesUI.SetActive(false);
    }
}
