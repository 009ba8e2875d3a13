using UnityEngine;

public class MouseScaler : MonoBehaviour
{
    public float smoothTime = 0.1f;
    public float minSclae = 0.1f;
    private PanScript panelPanner;
    private RectTransform rectTransform;
    private float scaleVelocity; // Ref value
    private float targetScale; // this will be what is calcualted
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        panelPanner = FindFirstObjectByType<PanScript>();
        rectTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        targetScale = panelPanner.CurrentZoom;  // raw value
        // Rounding first means the target only changes when the zoom crosses a whole unit, so
        // small zoom jitter does not restart the damping.
        targetScale = Mathf.Round(targetScale); // round it
        float newScale = Mathf.SmoothDamp(rectTransform.localScale.x,
        targetScale/2000, ref scaleVelocity, smoothTime);

        // Applied after damping, so the cursor never shrinks below minSclae even while easing
        // toward a smaller target.
        newScale = Mathf.Max(newScale, minSclae);
        

        rectTransform.localScale = new Vector3(
            newScale,
            newScale,
            rectTransform.localScale.z
        );
    }
}
