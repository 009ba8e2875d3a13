using UnityEngine;

/// <summary>
/// The quick prompt shown beside a hovered drainage run.
/// </summary>
public class QuickPromptScript : MonoBehaviour
{
    public void InitLinePrompts(Vector3 worldPosition, Vector3 direction, OverlayLine overlay)
    {
        throw new System.NotImplementedException("#5");
    }
}
