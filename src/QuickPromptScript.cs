using TMPro;
using UnityEngine;

/// <summary>
/// The quick prompt shown beside a hovered drainage run.
/// </summary>
public class QuickPromptScript : MonoBehaviour
{
    [Header("Line Prompt")]
    public GameObject linePrompt;
    public TextMeshProUGUI linePromptText;
    [SerializeField] private float promptOffset = 40f;

    [Header("Current")]
    public OverlayLine currentOverlay;

    private void Start()
    {
        if (linePrompt != null) linePrompt.SetActive(false);
    }

    /// <summary>
    /// Shows the prompt for a run beside the hovered point, off the run along its normal, and
    /// names the run's sewer type and what a click does.
    /// </summary>
    public void InitLinePrompts(Vector3 worldPosition, Vector3 direction, OverlayLine overlay)
    {
        if (linePrompt == null || overlay == null) return;

        currentOverlay = overlay;

        lineController line = overlay.GetComponentInParent<lineController>();
        if (linePromptText != null)
        {
            string sewer = line != null ? line.sewerType.ToString() : "Drainage";
            linePromptText.text = $"<b>{sewer} run</b>\n<size=80%>Click to edit run properties</size>";
        }

        Camera cam = Camera.main;
        Vector3 screen = cam != null ? cam.WorldToScreenPoint(worldPosition) : worldPosition;

        Vector2 dir = new Vector2(direction.x, direction.y);
        Vector2 normal = dir.sqrMagnitude > 0.0001f ? new Vector2(-dir.y, dir.x).normalized : Vector2.up;
        // The prompt goes on the upper side of the run (the right side of a vertical one).
        if (normal.y < 0f || (Mathf.Approximately(normal.y, 0f) && normal.x < 0f)) normal = -normal;

        Vector2 target = new Vector2(screen.x, screen.y) + normal * promptOffset;
        target.x = Mathf.Clamp(target.x, 0f, Screen.width);
        target.y = Mathf.Clamp(target.y, 0f, Screen.height);

        // Screen pixels are world space on the overlay canvas.
        linePrompt.transform.position = new Vector3(target.x, target.y, 0f);
        linePrompt.SetActive(true);
    }

    private void Update()
    {
        if (linePrompt == null || !linePrompt.activeSelf) return;

        // The prompt lasts while its run is hovered and untouched: leaving the run, a click, or
        // the run going away hides it.
        bool keep = currentOverlay != null && currentOverlay.ishovering
                    && !Input.GetMouseButtonDown(0) && !Input.GetMouseButtonDown(1);

        if (!keep)
        {
            linePrompt.SetActive(false);
            currentOverlay = null;
        }
    }
}
