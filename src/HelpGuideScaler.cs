using UnityEngine;

/// <summary>
/// Scales the help guide uniformly to fit its parent, rechecking each frame and resizing only when
/// the parent's size changes.
/// </summary>
public class HelpGuideScaler : MonoBehaviour
{
    public GameObject helpGuide;
    private RectTransform parentRect;
    private RectTransform helpGuideRect;
    private Vector2 previousParentSize;
    public float paddingFactor = 0.9f; // 10% padding

    void OnEnable()
    {
        // Get the parent container that defines our bounds
        parentRect = helpGuide.transform.parent as RectTransform;
        helpGuideRect = helpGuide.GetComponent<RectTransform>();

        ResizeHelpGuide();
        // Stored after resizing so the first Update does not resize again.
        previousParentSize = parentRect.rect.size;
    }

    void Update()
    {
        Vector2 currentParentSize = parentRect.rect.size;

        if (!Mathf.Approximately(currentParentSize.x, previousParentSize.x) ||
            !Mathf.Approximately(currentParentSize.y, previousParentSize.y))
        {
            ResizeHelpGuide();
            previousParentSize = currentParentSize;
        }
    }

    void ResizeHelpGuide()
    {
        Debug.Log("Resizing HelpGuide to fit parent...");

        if (parentRect == null || helpGuideRect == null)
            return;

        Vector2 parentSize = parentRect.rect.size;
        // sizeDelta equals the real size only when the anchors are not stretched; a zero component
        // makes the matching scale infinite, so Min picks the other axis.
        Vector2 guideSize = helpGuideRect.sizeDelta; // intrinsic size

        // Calculate the scale factor
        float scaleX = (parentSize.x * paddingFactor) / guideSize.x;
        // Example: parent 800x600, guide 1000x500, padding 0.9 gives 0.72 and 1.08; Min takes
        // 0.72.
        float scaleY = (parentSize.y * paddingFactor) / guideSize.y;

        // Use uniform scaling so aspect ratio is preserved
        float uniformScale = Mathf.Min(scaleX, scaleY);

        // Clamp the scale to a reasonable range
        uniformScale = Mathf.Clamp(uniformScale, 0.5f, 1f);

        // Apply scale
        helpGuide.transform.localScale = new Vector3(uniformScale, uniformScale, uniformScale);
    }
}
