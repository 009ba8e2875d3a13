/*
 * Displays FPS from a frame time eased 10% per frame toward the unscaled delta.
 */
using UnityEngine;
using TMPro;

public class PerformanceOverlay : MonoBehaviour
{
    public TMP_Text text;
    float deltaTime;
    void Update()
    {
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;
        text.text = string.Format("FPS: {0:0}", fps);
    }
}
