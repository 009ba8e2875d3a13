/*
 * Lets the user rotate a UI object about the z axis by dragging a handle, and draws a square hover
 * shell around it. UI events call EnableRotate to show the prompt, RotateHover and RotateHoverExit
 * to highlight it, and RotateDrag and RotateDrop to bracket a drag. Between those two calls,
 * Update turns the object toward the cursor every frame. RotateDrag snapshots any attached shape,
 * text box or road component so that RotateDrop can record an undoable edit. While the prompt is
 * active, the shell and handle are resized every frame from the object's size and the pan zoom.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RotationScript : MonoBehaviour
{
    [Header("RotationUI")]
    public GameObject RotatePrompt;
    public GameObject rotateArea;
    public GameObject centrePoint;
    public GameObject rotateButton;

    [Header("Settings")]
    [Tooltip("How far (in UI units) above the top of the object the handle sits when idle.")]
    public float buttonOffset = 20f;
    [Tooltip("Max extra distance (including zoom) the handle can move up.")]
    public float maxButtonOffset = 50f;
    public float maxShellSize = 200f;
    [Tooltip("Min/max size of the rotate button.")]
    public float minButtonSize = 8f;
    public float maxButtonSize = 60f;
    [Header("")]
    public bool isHovering = false;
    public bool isDragging = false;
    /// <summary>
    /// Lower clamp for the shell's side length; it has no initialiser, so it is 0 unless set in the
    /// inspector.
    /// </summary>
    public float minShellSize;
    Quaternion targetRotation;
    Image RotateShell;
    /// <summary>
    /// True only between RotateDrag and RotateDrop; Update rotates the object only while it is set.
    /// </summary>
    bool rotateDragging;
    float prevRotation;
    HelperTextScript helpText;
    ActionManager actionManager;
    PanScript panScript;
    MessagePromptScript messagePrompt;
    CursorManager cursorManager;
    ShapeScript shapeScript;
    TextBoxScript textBoxScript;
    RoadScript roadScript;
    UIServiceHub app;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        helpText = FindFirstObjectByType<HelperTextScript>();
        actionManager = FindFirstObjectByType<ActionManager>();
        panScript = FindFirstObjectByType<PanScript>();
        messagePrompt = FindFirstObjectByType<MessagePromptScript>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        shapeScript = gameObject.GetComponent<ShapeScript>();
        textBoxScript = gameObject.GetComponent<TextBoxScript>();
        roadScript = gameObject.GetComponent<RoadScript>();
        // RotateShell must be fetched before SetShellOpacity, which reads its colour; all rotation
        // UI then starts hidden, with the shell at the idle opacity of 0.1.
        RotateShell = RotatePrompt.GetComponent<Image>();
        SetShellOpacity(0.1f);
        RotateShell.enabled = false;
        RotatePrompt.SetActive(false);
        centrePoint.SetActive(false);
        targetRotation = transform.rotation;
    }

    void Update()
    {
        if (rotateDragging)
        {
            Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // The cursor is flattened onto z = 0 so the direction from the object's position is
            // purely 2D.
            mouseWorldPos.z = 0f;
            Vector3 dir = mouseWorldPos - transform.position;
            // Angle such that object top points toward cursor.
            // Object's +Y axis points up when rotation = 0, so subtract 90 degrees.
            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90f;
            // Holding either Shift key gives 1° steps; otherwise the angle snaps to 15°.
            float snapStep = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 1f : 15f;
            float snappedAngle = Mathf.Round(angle / snapStep) * snapStep;
            // Atan2 returns -180..180, so the raw angle spans -270..90, and DeltaAngle folds it
            // back into -180..180. Example: atan2 of -170 gives -260, which snaps to -255 and
            // folds to 105.
            snappedAngle = Mathf.DeltaAngle(0f, snappedAngle);
            // Rounding again strips float error left by the snap and fold, so the applied and
            // displayed angles are whole degrees.
            snappedAngle = Mathf.Round(snappedAngle);
            targetRotation = Quaternion.Euler(0f, 0f, snappedAngle);
            transform.rotation = targetRotation;
            rotateArea.transform.rotation = targetRotation;
            // The rotate area turns with the object, but the button's world rotation is reset so
            // it stays upright on screen.
            rotateButton.transform.rotation = Quaternion.identity;
            // The prompt shows the negated angle, so a cursor straight to the right of the object
            // (raw -90) reads 90°.
            messagePrompt.SendPrompt((-(snappedAngle)).ToString("0") + "°", true, true);
            cursorManager.RotateCursor(snappedAngle);
        }
        // keep the hover shell sized to the object + zoom
        if (RotatePrompt.activeSelf) UpdateShellAndButton();
    }

    public void EnableRotate()
    {
        RotatePrompt.SetActive(true);
        // The rotate area is aligned with the object's current rotation; the shell stays hidden
        // until a drag starts.
        rotateArea.transform.rotation = transform.rotation;
        RotateShell.enabled = false;
        centrePoint.SetActive(false);
        UpdateShellAndButton();
    }

    public void DisableRotate()
    {
        // Deactivating only when the prompt is active makes repeated calls harmless;
        // ScalePointScaler calls this at the start of every resize drag.
        if (RotatePrompt != null && RotatePrompt.gameObject.activeSelf)
        {
            RotatePrompt.SetActive(false);
        }
        return;
    }

    public void RotateDrag()
    {
        prevRotation = transform.rotation.eulerAngles.z;
        // Claiming InteractingObj marks this object as the one being manipulated; the drop and
        // hover-exit handlers release it only if it still points here.
        panScript.InteractingObj = gameObject;
        // record edit action
        if (shapeScript != null) shapeScript.prevShapeData = shapeScript.SaveShapeData();
        // These snapshots hold the state before rotation, and the matching Record calls in
        // RotateDrop turn them into one undo step.
        if (textBoxScript != null) textBoxScript.prevStateData = textBoxScript.saveTextBoxData();
        if (roadScript != null) roadScript.prevRoadState = roadScript.saveRoadData();
        if (app != null) app.textEditor.CloseEditor();
        isDragging = true;
        rotateDragging = true;
        RotateShell.enabled = true;
        centrePoint.SetActive(true);
        SetShellOpacity(0.25f);
        PositionButtonOnShellEdge();
        app.ShapeEditor.HideShapeEditor();
        helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.Shift, "Rotate Smooth"));
        // The Shift hint is added first, then helper text is switched off until RotateDrop turns
        // it back on.
        helpText.active = false;
    }

    public void RotateDrop()
    {
        isDragging = false;
        if (panScript.InteractingObj == gameObject) panScript.InteractingObj = null;
        rotateDragging = false;
        SetShellOpacity(0.1f);
        RotateShell.enabled = false;
        centrePoint.SetActive(false);
        helpText.active = true;
        messagePrompt.ClearPrompt();
        cursorManager.Default();
        // Run once more so the shell and button match the final rotation, the object size and the
        // current zoom.
        UpdateShellAndButton();
        if (shapeScript != null) shapeScript.RecordShapeEditAction("[Shape] Rotate");
        if (textBoxScript != null) textBoxScript.RecordEditAction("[TextBox] Rotate");
        if (roadScript != null) roadScript.recordRoadEditAction("[Road] Rotate");
    }

    public void RotateHover()
    {
        // Hover events are ignored mid-drag, so crossing the handle's edge while rotating neither
        // dims the shell nor releases InteractingObj.
        if (isDragging)
        {
            return;
        }
        panScript.InteractingObj = gameObject;
        isHovering = true;
        SetShellOpacity(0.25f);
        helpText.AddHelpText(new KeyValuePair<Sprite, string>(helpText.LeftMouseButton, "[Rotate]"));
    }

    public void RotateHoverExit()
    {
        if (isDragging)
        {
            return;
        }
        if (panScript.InteractingObj == gameObject) panScript.InteractingObj = null;
        isHovering = false;
        SetShellOpacity(0.1f);
        helpText.ClearHelpTexts(true);
    }

    // --- helpers ---

    private void SetShellOpacity(float opacity)
    {
        // Color is a struct, so it is copied, changed and assigned back; the alpha cannot be set
        // on RotateShell.color in place.
        Color c = RotateShell.color;
        c.a = opacity;
        RotateShell.color = c;
    }

    // Sizes the shell to enclose the object + zoom and places the rotate button on the top edge
    private void UpdateShellAndButton()
    {
        RectTransform shellRect = RotatePrompt.GetComponent<RectTransform>();
        RectTransform objRect = GetComponent<RectTransform>();
        float objSize = Mathf.Max(objRect.sizeDelta.x, objRect.sizeDelta.y);
        float zoomScale = panScript.CurrentZoom / 10f;
        // The shell is a square built from the larger side. Example: a 100×60 object at
        // CurrentZoom 50 gives zoomScale 5 and a side of 100 + 20 + 5 = 125, under the default cap
        // of 200.
        float shellSize = Mathf.Clamp(objSize + 20f + zoomScale, minShellSize, maxShellSize);
        shellRect.sizeDelta = new Vector2(shellSize, shellSize);
        // Button size follows zoom only: CurrentZoom 50 gives 2, which is raised to the default
        // minimum of 8, while CurrentZoom 500 gives 20.
        float buttonSize = Mathf.Clamp(zoomScale * 0.4f, minButtonSize, maxButtonSize);
        rotateButton.GetComponent<RectTransform>().sizeDelta = new Vector2(buttonSize, buttonSize);
        PositionButtonOnShellEdge();
    }

    // Anchors the button to the shell's top edge so it stays aligned with the shell as it resizes with zoom.
    private void PositionButtonOnShellEdge()
    {
        RectTransform shellRect = RotatePrompt.GetComponent<RectTransform>();
        RectTransform btnRect = rotateButton.GetComponent<RectTransform>();
        btnRect.anchorMin = new Vector2(0.5f, 1f);
        btnRect.anchorMax = new Vector2(0.5f, 1f);
        btnRect.pivot = new Vector2(0.5f, 0.5f);
        // Top-centre anchors with a zero position put the button's centre exactly on the shell's
        // top edge at any shell size.
        btnRect.anchoredPosition = Vector2.zero;
        RectTransform icon = rotateButton.transform.Find("Icon")?.GetComponent<RectTransform>();
        // The child named Icon, if present, is kept at 75% of the button, for example 15 for a
        // 20-unit button.
        if (icon != null) icon.sizeDelta = btnRect.sizeDelta * 0.75f;
    }

    private void OnDestroy()
    {
        rotateDragging = false;
    }
}
