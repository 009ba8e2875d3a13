using UnityEngine;

/// <summary>
/// The transform box shown around a selected shape, text box or picture: the eight scale points
/// and the rotate handle. The scale points call the owner's ScalePointScaler and the rotate handle
/// its RotationScript; rotating tells others that the rotate handle is being dragged. The box and
/// its scale points are kept on the owner's rect while the owner is resized.
/// </summary>
public class TransformBoxHandler : MonoBehaviour
{
    [Header("Handles")]
    public Transform scalePointsParent;
    public Transform rotatePromptHandle;

    [Header("State")]
    public bool rotating;

    RotationScript rotationScript;

    void Awake()
    {
        rotationScript = GetComponentInParent<RotationScript>();
    }

    void Update()
    {
        rotating = rotationScript != null && rotationScript.isDragging;
    }

    void LateUpdate()
    {
        // Each handle sits on its anchor (a corner or an edge middle of the box), and the box
        // stretches over the owner, so both are put back on their anchors after a resize.
        KeepOnAnchor(transform as RectTransform);
        if (scalePointsParent == null) return;
        KeepOnAnchor(scalePointsParent as RectTransform);
        foreach (Transform point in scalePointsParent)
        {
            KeepOnAnchor(point as RectTransform);
        }
    }

    static void KeepOnAnchor(RectTransform rt)
    {
        if (rt != null && rt.anchoredPosition != Vector2.zero)
            rt.anchoredPosition = Vector2.zero;
    }
}
