using UnityEngine;

/// <summary>
/// The ghost chamber and run shown under the cursor while drainage is being placed.
/// </summary>
public class DrainagePreviewHandler : MonoBehaviour
{
    public void ToggleChamberPreview(bool show)
    {
        throw new System.NotImplementedException("#4");
    }

    public void UpdatePreview(PreviewUpdateType updateType)
    {
        throw new System.NotImplementedException("#4");
    }

    public void EndPreview()
    {
        throw new System.NotImplementedException("#4");
    }
}
