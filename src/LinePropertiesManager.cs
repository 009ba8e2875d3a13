using TMPro;
using UnityEngine;

/// <summary>
/// The run properties panel, opened from a run's overlay.
/// </summary>
public class LinePropertiesManager : MonoBehaviour
{
    [SerializeField]
    private UIServiceHub app;

    public GameObject LineProperiesUI;

    [Header("Current")]
    public OverlayLine CurrentOverlay;
    public lineController CurrentLine;
    public Vector3 CurrentPoint;

    [Header("Fields")]
    public TextMeshProUGUI sewerTypeText;
    public TextMeshProUGUI referenceText;
    public TextMeshProUGUI lineDetailsText;

    [Header("Pipe Reference")]
    public TMP_InputField sizeInput;
    public TMP_InputField materialInput;
    public TMP_InputField lengthInput;
    public ReferenceScript CurrentReference;

    [Header("Layout")]
    [SerializeField] private float panelGap = 60f;

    private PenCanvas subscribedCanvas;

    private void Start()
    {
        if (sizeInput != null) sizeInput.onEndEdit.AddListener(OnSizeEndEdit);
        if (materialInput != null) materialInput.onEndEdit.AddListener(OnMaterialEndEdit);
        if (lengthInput != null) lengthInput.onEndEdit.AddListener(OnLengthEndEdit);
    }

    /// <summary>
    /// Opens the panel for the clicked run segment, beside the clicked point on the side away from
    /// the run, and fills it with the run's values.
    /// </summary>
    public void InitLineProperties(OverlayLine overlay, Vector3 point, Vector3 direction)
    {
        if (overlay == null || LineProperiesUI == null) return;

        // Only one panel at a time: the chamber panel closes and its chamber is deselected.
        if (app != null && app.chamberPropertiesManager != null &&
            app.chamberPropertiesManager.ChamberPropertiesUI != null &&
            app.chamberPropertiesManager.ChamberPropertiesUI.activeSelf)
        {
            app.chamberPropertiesManager.CloseChamberProperties(true);
        }

        // Opening on another segment first commits the pipe reference edited so far and deselects it.
        CommitReference();
        if (CurrentOverlay != null && CurrentOverlay != overlay) CurrentOverlay.Deselect();

        CurrentOverlay = overlay;
        CurrentLine = overlay.GetComponentInParent<lineController>();
        CurrentPoint = point;
        CurrentReference = overlay.BindedRef != null ? overlay.BindedRef.GetComponent<ReferenceScript>() : null;

        FillFields();

        LineProperiesUI.SetActive(true);
        PositionPanel(point, direction);

        // A left click on the empty canvas closes the panel; the handler is removed again on close
        // so repeated opens do not stack subscriptions.
        if (subscribedCanvas == null && app != null && app.penCanvas != null)
        {
            subscribedCanvas = app.penCanvas;
            subscribedCanvas.OnPenCanvasLeftClickEvent += CloseLineProperties;
        }
    }

    public void CloseLineProperties()
    {
        CommitReference();

        if (subscribedCanvas != null)
        {
            subscribedCanvas.OnPenCanvasLeftClickEvent -= CloseLineProperties;
            subscribedCanvas = null;
        }

        CurrentOverlay = null;
        CurrentLine = null;
        CurrentReference = null;

        if (LineProperiesUI != null) LineProperiesUI.SetActive(false);
    }

    // ── Pipe reference ("150Ø  PVC  12m") ─────────────────────────────────

    public void OnSizeEndEdit(string value) => EditReference(value, null, null);
    public void OnMaterialEndEdit(string value) => EditReference(null, value, null);
    public void OnLengthEndEdit(string value) => EditReference(null, null, value);

    /// <summary>
    /// A panel edit shows on the run's label at once. The values from before the first edit are
    /// kept, and the whole session becomes one undo step when the panel commits it.
    /// </summary>
    private void EditReference(string size, string material, string length)
    {
        if (CurrentReference == null) return;

        CurrentReference.SnapshotPrevValuesOnce();

        // The size is entered without its Ø, which the label adds.
        if (size != null) CurrentReference.Size = size.Trim().TrimEnd('Ø').Trim();
        if (material != null) CurrentReference.Material = material.Trim();
        if (length != null) CurrentReference.Length = length.Trim();

        CurrentReference.UpdateReferences(false);
        FillFields();
    }

    /// <summary>
    /// Ends the panel's edit session of the pipe reference: the label is parsed and recorded for
    /// undo as the in-place editor does, without opening the text editor.
    /// </summary>
    private void CommitReference()
    {
        ReferenceScript reference = CurrentReference;
        if (reference == null || reference.isBeingDeleted) return;

        // Nothing was edited from the panel when the label still shows the recorded values.
        if (reference.Size == reference.prevSize && reference.Material == reference.prevMaterial &&
            reference.Length == reference.prevLength) return;

        reference.OnInputFieldEndEdit(openTextEditor: false);
    }

    private void FillFields()
    {
        if (CurrentLine == null) return;

        if (sewerTypeText != null)
            sewerTypeText.text = $"{CurrentLine.sewerType} run";

        if (referenceText != null)
        {
            // An empty pipe reference shows a placeholder, so the row never collapses.
            string text = CurrentReference != null && CurrentReference.PipeReference != null ? CurrentReference.PipeReference.text : "";
            referenceText.text = string.IsNullOrWhiteSpace(text) ? "No pipe reference" : text;
        }

        if (CurrentReference != null)
        {
            if (sizeInput != null) sizeInput.SetTextWithoutNotify(CurrentReference.Size ?? "");
            if (materialInput != null) materialInput.SetTextWithoutNotify(CurrentReference.Material ?? "");
            if (lengthInput != null) lengthInput.SetTextWithoutNotify(CurrentReference.Length ?? "");
        }

        if (lineDetailsText != null)
        {
            string pipes = CurrentLine.lineCount == 1 ? "1 pipe" : $"{CurrentLine.lineCount} pipes";
            lineDetailsText.text = $"{CurrentLine.lineType}  •  {CurrentLine.lineThickness:0.##}px  •  {pipes}  •  {CurrentLine.direction}";
        }
    }

    /// <summary>
    /// The panel sits panelGap pixels from the clicked point, along the run's normal (the side
    /// facing up, or right for a vertical run), and is kept inside the screen.
    /// </summary>
    private void PositionPanel(Vector3 point, Vector3 direction)
    {
        RectTransform panelRT = LineProperiesUI.GetComponent<RectTransform>();
        Camera cam = Camera.main;
        if (panelRT == null || cam == null) return;

        Vector3 screen = cam.WorldToScreenPoint(point);

        Vector2 dir = new Vector2(direction.x, direction.y);
        Vector2 normal = dir.sqrMagnitude > 0.0001f ? new Vector2(-dir.y, dir.x).normalized : Vector2.up;
        if (normal.y < 0f || (Mathf.Approximately(normal.y, 0f) && normal.x < 0f)) normal = -normal;

        float halfW = panelRT.rect.width * 0.5f;
        float halfH = panelRT.rect.height * 0.5f;

        Vector2 target = new Vector2(screen.x, screen.y) + normal * (panelGap + Mathf.Max(halfW, halfH) * 0.5f);
        target.x = Mathf.Clamp(target.x, halfW, Screen.width - halfW);
        target.y = Mathf.Clamp(target.y, halfH, Screen.height - halfH);

        // Screen pixels are world space on the overlay canvas.
        panelRT.position = new Vector3(target.x, target.y, 0f);
    }
}
