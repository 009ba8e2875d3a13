/*
 * Drives one clickable overlay segment of a drawn drainage line: it handles hover, click,
 * selection and deletion of the line, and lets the user project a blind connection point onto the
 * line's parallel lanes. Each frame, Update recolours every LineRenderer of the parent
 * lineController (a pulse while hovered, a short flash after a click, a brighter colour while
 * selected), follows the mouse for insert-node and blind previews, and reacts to mouse buttons and
 * the Delete key. Hover and click handlers read and write shared state on the DrainageTool
 * (placementType, FocusedOverlay, hover points), so sibling overlays and the tool coordinate
 * through it. A blind goes through FindClosest, then UpdateBlindPointPosition every frame, then
 * ConfirmBlind or CancelBlind.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UIServiceHub;

/// <summary>
/// Script handle overlap line sections of the drainage plan. The script also handles instances when the cursor hovers over the line segments,
/// enabling special visual interactions with the cursor requiring the drainageTool script.
/// In addition, this script also handles the blind element's interaction on the line.
/// </summary>
public class OverlayLine : MonoBehaviour
{
    /// <summary>
    /// Service hub found in Start; most handlers reach the drainage tool, cursor, help text and
    /// managers through it.
    /// </summary>
    private UIServiceHub app;
    /// <summary>
    /// Parent controller, resolved lazily by EnsureLineRefs; its active lines are what the colour
    /// effects change, and its lane projection drives blind and connection snapping.
    /// </summary>
    private lineController lineController;
    /// <summary>
    /// Start subscribes Deselect to its left-click event, and its ishovering flag decides whether
    /// help text is cleared or handed back to it.
    /// </summary>
    private PenCanvas pencanvas;

    [Header("Line")]
    public LineRenderer Line;
    [HideInInspector]
    public GameObject lineobj;

    [Header("Blind Point")]
    public GameObject BlindPoint_Prefab; // blind prefab attached to cursor. The projected part of the blind connection.
    /// <summary>
    /// FindClosest destroys and recreates this each time the blind starts; CancelBlindPreviewOnly
    /// and CancelBlind destroy it.
    /// </summary>
    public GameObject blindPoint_; // instance of the blind prefab when blind is initialized

    public Vector3 Blindpos; // position of the blind prefab instance
    public bool isblindactive; // if the line is currently the line where the bling is projected towards, for blind interaction


    [Header("actions")]

    public bool ishovering; 
    [Header("Line Hover Prompt")]
    [SerializeField]
    private float linePromptDelay = 0.1f;

    [Header("Parallel Blind Target")]
    [SerializeField]
    private int selectedBlindLane = -1;
    
    public int SelectedBlindLane => selectedBlindLane;

    [SerializeField]
    private Vector3 selectedBlindLogicalPosition;

    [SerializeField]
    private Vector3 selectedBlindVisualPosition;

    public Vector3 SelectedBlindLogicalPosition => selectedBlindLogicalPosition;
    public Vector3 SelectedBlindVisualPosition => selectedBlindVisualPosition;

    /// <summary>
    /// While true and the tool is in InsertNode mode, UpdateInsertNodeHoverProjection follows the
    /// mouse along the line every frame.
    /// </summary>
    private bool isInsertNodeHovering; 

    [Header("Selection / Overlay")]
    public bool isSelected;// used when line attributes panel is open
    public GameObject OverlayGlow;
    public Button OverlayBttn;
    public Color SelectedColor;
    public Color DisabledColor;

    [Header("References")]
    public GameObject BindedRef;
    /// <summary>
    /// Cached lookup; UpdateBindedRefOverlay searches BindedRef's children, while Deselect looks on
    /// BindedRef itself.
    /// </summary>
    private ReferenceScript refScript;

    private int nearestPointIndex1;
    private int nearestPointIndex2;

    /// <summary>
    /// Stops the click that started the blind from also counting as its confirmation in the same
    /// frame; ClearBlindJustActivated clears it one frame later.
    /// </summary>
    private bool blindJustActivated = false; // for blind activation

    /// <summary>
    /// Non-null while the prompt delay is pending, so StartLinePromptHover does not start a second
    /// wait.
    /// </summary>
    private Coroutine linePromptRoutine;
    private bool linePromptShowing;
    private Vector3 linePromptWorldPos;


    [Header("Line Visual FX")]
    private float linePulseTime = 0f;
    private const float linePulseSpeed = 2.5f; // hover blink speed when mouse hovers the line
    /// <summary>
    /// The pulse value lies in 0..1, so the hover colour multiplier moves between 1.0 and 1.5 times
    /// the base colour.
    /// </summary>
    private const float linePulseIntensity = 0.5f;

    private bool lineFlashActive = false;
    private float lineFlashTimer = 0f;
    /// <summary>
    /// Over this time the colour eases from 1.8 times the base colour back to the base colour.
    /// </summary>
    private const float lineFlashDuration = 0.12f; // explosion effect duration when confirming an action

    /// <summary>
    /// Yields every non-null active line of the parent controller, so all LineRenderers drawn for
    /// the same pipe change colour together; it yields nothing when the controller cannot be found.
    /// </summary>
    private IEnumerable<LineRenderer> GetTargetLines()
    {
        EnsureLineRefs();

        if (lineController == null)
            yield break;

        foreach (var line in lineController.GetAllActiveLines())
        {
            if (line != null)
                yield return line;
        }
    }

    /// <summary>
    /// Resolves references first because ResetVisualState needs Line and the controller to restore
    /// the base colour.
    /// </summary>
    private void OnEnable()
    {
        EnsureLineRefs();
        ResetVisualState();
    }

    /// <summary>
    /// Stops the prompt delay and the blind activation coroutine and drops the interaction flags;
    /// colours and tool state are not touched here.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        isSelected = false;
        ishovering = false;
        isInsertNodeHovering = false;
        isblindactive = false;
    }

    /// <summary>
    /// Looks up the service hub and pen canvas, takes the button from OverlayGlow, resets the
    /// visuals, then subscribes Deselect to pen canvas clicks.
    /// </summary>
    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        pencanvas = FindFirstObjectByType<PenCanvas>();

        EnsureLineRefs();

        if (OverlayGlow != null)
            OverlayBttn = OverlayGlow.GetComponent<Button>();

        ResetVisualState();
        // Every subscribed overlay runs Deselect on a canvas left click; the early returns in
        // Deselect keep a hovered or blind-active overlay from being deselected by that click.
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;
    }

    /// <summary>
    /// Runs the visuals first, then the blind preview, then the Delete key, then hover snapping for
    /// the drainage tool.
    /// </summary>
    void Update()
    {
        // Runs before UpdateInsertNodeHoverProjection, so its reset of the button colour is
        // overridden by that method's SetHighlighted in the same frame.
        HandleFocusHighlight();
        UpdateLineVisuals();
        UpdateInsertNodeHoverProjection();

        // While a blind is active, a missing instance is recreated by FindClosest; otherwise it
        // follows the mouse along the lanes.
        if (isblindactive)
        {
            if (blindPoint_ == null)
            {
                // snap when the blind activates 
                FindClosest();
            }
            else
            {
                UpdateBlindPointPosition();

                // The activating click still reads as a button press in its own frame, so confirm
                // and cancel wait for the next frame.
                if (!blindJustActivated)
                {
                    if (Input.GetMouseButtonDown(0))
                        ConfirmBlind();

                    if (Input.GetMouseButtonDown(1))
                        CancelBlind();
                }
            }
        }

        // Returns after deleting so nothing below runs for a segment that has just been removed.
        if (isSelected && Input.GetKeyDown(KeyCode.Delete))
        {
            DeleteLine();
            return;
        }

        // Per-frame snapping of the tool cursor onto this line while it is hovered.
        if (ishovering && app != null && app.drainageTool != null)
        {
            var tool = app.drainageTool;

            // In ConnectPipe with no start chosen, the line cannot be a target, so any hover claim
            // this overlay holds on the tool is cleared.
            if (tool.placementType == DrainPlan.PlacementType.ConnectPipe && tool.connectFrom == null)
            {
                tool.connectPipeLineHovering = false;

                if (tool.hoveredOverlayLine == this)
                    tool.hoveredOverlayLine = null;

                return;
            }

            // True for ConnectPipe once connectFrom is set, or for any other drawing mode except
            // Blind and None once previousNode is set; false for the branch's source line while no
            // current line exists. For example, placementType ConnectPipe with connectFrom set on
            // a different line gives true.
            bool canSnapToLine = !(IsSourceLineForCurrentBranch() && tool.CurrentLine == null)
                              && ((tool.placementType == DrainPlan.PlacementType.ConnectPipe && tool.connectFrom != null)
                              || (tool.placementType != DrainPlan.PlacementType.Blind && tool.placementType != DrainPlan.PlacementType.ConnectPipe && tool.placementType != DrainPlan.PlacementType.None && tool.previousNode != null));

            if (canSnapToLine && TryGetClosestConnectionPointOnLine(out Vector3 hoverPoint))
            {
                tool.connectPipeLineHovering = true;
                tool.connectPipeHoverPoint = hoverPoint;
                tool.hoveredOverlayLine = this;

                // Setting follow mode to None before moving the cursor keeps it on the snapped
                // point instead of tracking the mouse.
                app.cursor.followMode = CursorManager.FollowMode.None;
                app.cursor.worldCursor.position = hoverPoint;
            }

            if (tool.placementType == DrainPlan.PlacementType.ConnectPipe
                && tool.connectFrom != null
                && lineController != null)
            {
                // Refreshes the connect-pipe bar every frame with this line as the target.
                app.interfaceManager?.UpdateConnectPipeBarWithLine(tool.connectFrom, lineController);
            }
        }
    }

    /// <summary>
    /// Resolves missing references from the parents and logs an error each time it is called while
    /// one is still missing; lineobj is refreshed whenever the controller is known.
    /// </summary>
    private void EnsureLineRefs()
    {
        if (lineController == null)
        {
            lineController = GetComponentInParent<lineController>();

            if (lineController == null)
                Debug.LogError($"[OverlayLine:{name}] Could not find lineController in parents.");
        }

        if (Line == null)
        {
            Line = GetComponentInParent<LineRenderer>();

            if (Line == null)
                Debug.LogError($"[OverlayLine:{name}] Could not find LineRenderer in parents.");
        }

        if (lineController != null)
            lineobj = lineController.gameObject;
    }


    /// <summary>
    /// On click actions for when mouse moves over the overlay line segments
    /// </summary>
    public void Click()
    {
        // While environment tools are in use, clicks on the line do nothing.
        if (app.tb.isUsingEnvironmentTools())
            return;

        StopAllLineEffects();

        DrainageTool tool = app.drainageTool;

        // Insert node uses the raw geometric closest point on the LineRenderer, not the lane
        // projection.
        if (tool.placementType == DrainPlan.PlacementType.InsertNode)
        {
            if (TryGetClosestPointOnLine(out Vector3 insertPoint))
            {
                StopAllLineEffects();
                app.drainToolbar.InsertNodeToLineAtPoint(this, insertPoint, true);
            }

            return;
        }

        if (tool.placementType == DrainPlan.PlacementType.ConnectPipe
            && tool.connectFrom == null)
        {
            return;
        }

        // Once a blind is active, clicks are handled by Update through ConfirmBlind and
        // CancelBlind.
        if (isblindactive)
            return;

        bool isConnectModeSnap = tool.placementType == DrainPlan.PlacementType.ConnectPipe && tool.connectFrom != null;

        // A hovered node takes precedence, so the blind can only start when no node is under the
        // cursor.
        if (!tool.NodeHovering)
        {
            // Reduces to previousNode being set or connect-mode snapping, since connect-mode
            // snapping already implies a placement type other than None.
            if ((tool.placementType != DrainPlan.PlacementType.None || tool.previousNode != null)
                && (tool.previousNode != null || isConnectModeSnap))
            {
                // The line a branch starts from cannot be its own target, so the hover claim is
                // dropped and the chamber preview comes back.
                if (IsSourceLineForCurrentBranch() && tool.CurrentLine == null)
                {
                    tool.connectPipeLineHovering = false;
                    tool.connectPipeHoverPoint = Vector3.zero;

                    if (tool.hoveredOverlayLine == this)
                        tool.hoveredOverlayLine = null;

                    ishovering = false;
                    tool.isoverlayhover = false;

                    app.drainagePreviewHandler.ToggleChamberPreview(true);
                    return;
                }

                // Records whether the blind came from ConnectPipe so CancelBlind can return to
                // that mode.
                tool.wasConnectPipeBeforeBlind = isConnectModeSnap;

                if (isConnectModeSnap)
                    tool.connectPipeBlindPivot = tool.connectFrom;

                // FindClosest runs before the flag is set so the instance exists when Update next
                // runs; the one-frame guard keeps this click from confirming.
                FindClosest();
                isblindactive = true;
                blindJustActivated = true;
                StartCoroutine(ClearBlindJustActivated());

                // Switches the tool into Blind mode; CoreLine and FocusedOverlay tell the tool
                // which line and overlay own the blind.
                tool.placementType = DrainPlan.PlacementType.Blind;
                tool.CoreLine = lineController;
                tool.FocusedOverlay = this;

                app.cursor.AddMode(false);
                app.drainagePreviewHandler.ToggleChamberPreview(false);
                app.helpText.AddHelpText(
                    new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Confirm Connection"),
                    new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Cancel")
                );

                return;
            }
        }

        // Selection runs only when no placement is active and the selection manager is in Select
        // mode.
        if (tool.placementType == DrainPlan.PlacementType.None && app.selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            app.menuManager.DeselectObjectsExcept(this.gameObject);

            Vector3 mouseWorld = GetMousePosition();
            mouseWorld.z = 0f;

            Vector3 snappedPoint = mouseWorld;

            // Prefers the lane-projected point and falls back to the raw mouse position; the
            // nearest segment's direction is passed with it to the properties panel.
            if (TryGetClosestConnectionPointOnLine(mouseWorld, out Vector3 closestPoint))
                snappedPoint = closestPoint;

            Vector3 direction = GetClosestLineDirection(snappedPoint);

            app.linePropertiesManager.InitLineProperties(this, snappedPoint, direction);
            PlayClickFlash();
            isSelected = true;
        }
    }

    /// <summary>
    /// On deselect actions when the mouse deselects the overlay line 
    /// </summary>
    public void Deselect()
    {
        // Unity's overloaded equality lets a call on a destroyed component return here.
        if (this == null || !gameObject || !gameObject.activeInHierarchy)
            return;

        if (lineController == null)
            return;
        // A hovered or blind-active overlay keeps its state, so the click that lands on this
        // overlay does not deselect it.
        if (ishovering)
            return;
        if (isblindactive)
            return;

        StopAllLineEffects();
        Unhighlight();

        if (OverlayBttn != null)
        {
            ColorBlock colors = OverlayBttn.colors;
            colors.normalColor = DisabledColor;
            OverlayBttn.colors = colors;
        }


        if (isblindactive)
            CancelBlind();

        // An overlay that was not selected only restores the help text.
        if (!isSelected)
        {
            app.helpText.active = true;

            if (!pencanvas.ishovering)
                app.helpText.ClearHelpTexts(true);
            else
                pencanvas.SetHelpTexts();

            return;
        }

        app.helpText.active = true;
        isSelected = false;


        // Releases the pan script's interaction target when it points at this overlay.
        var pan = FindFirstObjectByType<PanScript>();
        if (pan != null && pan.InteractingObj != null && pan.InteractingObj == this.gameObject)
            pan.InteractingObj = null;

        if (!pencanvas.ishovering)
            app.helpText.ClearHelpTexts(true);
        else
            pencanvas.SetHelpTexts();

        // Toggles the bound reference, caching its script on first use.
        if (BindedRef != null)
        {
            if (refScript == null)
                refScript = BindedRef.GetComponent<ReferenceScript>();

            if (refScript != null && refScript.gameObject)
                refScript.ToggleReference();
        }
    }

    /// <summary>
    /// On hover actions when the mouse hovers over a line
    /// </summary>
    public void PipeHover()
    {
        DrainageTool tool = app.drainageTool;

        if (tool == null)
            return;

        if (app.tb.isUsingEnvironmentTools())
            return;

        // While the line properties panel is open, hovering does nothing and any pending prompt is
        // cancelled.
        if (app.linePropertiesManager != null &&
            app.linePropertiesManager.LineProperiesUI != null &&
            app.linePropertiesManager.LineProperiesUI.activeSelf)
        {
            CancelLinePromptHover();
            return;
        }

        if (IsHoveringReference())
        {
            CancelLinePromptHover();
            return;
        }


        // b is the controller this overlay belongs to, used below to compare with the tool's
        // current line.
        EnsureLineRefs();
        lineController b = this.lineController;
        if (b == null)
            return;

        // Same source-line rule as Click, with the highlight removed as well.
        if (IsSourceLineForCurrentBranch() && tool.CurrentLine == null)
        {
            tool.connectPipeLineHovering = false;
            tool.connectPipeHoverPoint = Vector3.zero;

            if (tool.hoveredOverlayLine == this)
                tool.hoveredOverlayLine = null;

            ishovering = false;
            tool.isoverlayhover = false;

            app.drainagePreviewHandler.ToggleChamberPreview(true);
            Unhighlight();
            return;
        }

        // Insert-node hover sets isInsertNodeHovering instead of ishovering, so Update keeps
        // following the mouse; the chamber preview updates only when a config can be built from
        // the line at that point.
        if (tool.placementType == DrainPlan.PlacementType.InsertNode)
        {
            isInsertNodeHovering = true;

            if (TryGetClosestPointOnLine(out Vector3 previewPoint))
            {
                tool.insertNodeLineHovering = true;
                tool.insertNodeHoverPoint = previewPoint;
                tool.insertNodeHoveredOverlay = this;

                DrainPlan.DrainConfig previewConfig = app.drainToolbar.BuildInsertNodeConfigFromLine(lineController, previewPoint);
                if (previewConfig != null)
                {
                    tool.insertNodeCurrentConfig = previewConfig;
                    tool.hasInsertNodeLineConfig = true;

                    app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.ChamberOnly);
                }

                app.cursor.ShowVisual(CursorManager.Mode.Add, true);
                app.cursor.followMode = CursorManager.FollowMode.None;
                app.cursor.worldCursor.position = previewPoint;
            }
            app.helpText.active = true;

            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Insert Node"),
                new KeyValuePair<Sprite, string>(app.helpText.Rkey, "Match / Reset Rotation"),
                new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "Exit")
            );
            app.helpText.active = false;
            SetHighlighted();
            return;
        }

        ishovering = true;
        tool.isoverlayhover = true;

        // In Blind mode, hovering another overlay moves the blind focus to this one.
        if (tool.placementType == DrainPlan.PlacementType.Blind)
        {
            if (tool.FocusedOverlay != this)
                SwitchBlindFocus();

            app.cursor.followMode = CursorManager.FollowMode.Unsnapped;
            app.cursor.ShowVisual(CursorManager.Mode.Add, true);
            SetHighlighted();
            return;
        }

        // A selected overlay keeps its panel state and shows no hover prompts.
        if (isSelected)
            return;

        if (tool.FocusedOverlay == this && tool.placementType != DrainPlan.PlacementType.None)
            return;
        // ConnectPipe needs connectFrom and other modes need previousNode; for example, in
        // ConnectPipe with connectFrom null this block is skipped.
        if (!IsSourceLineForCurrentBranch() &&
            (tool.placementType == DrainPlan.PlacementType.ConnectPipe ? tool.connectFrom != null : tool.previousNode != null))
        {
            if (TryGetClosestConnectionPointOnLine(out Vector3 connectVisualPoint))
            {
                tool.connectPipeLineHovering = true;
                tool.connectPipeHoverPoint = connectVisualPoint;
                tool.hoveredOverlayLine = this;

                app.cursor.ShowVisual(CursorManager.Mode.Add, true);
                app.cursor.followMode = CursorManager.FollowMode.None;
                app.cursor.worldCursor.position = connectVisualPoint;
            }
            app.drainagePreviewHandler.ToggleChamberPreview(false);

            if (!tool.NodeHovering)
            {
                app.helpText.active = true;
                app.helpText.AddHelpText(
                   new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Connect To Line"),
                   new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Cancel")
                );
                app.helpText.active = false;
            }

            if (tool.placementType == DrainPlan.PlacementType.ConnectPipe && tool.connectFrom != null)
            {
                app.interfaceManager?.UpdateConnectPipeBarWithLine(tool.connectFrom, b);
            }
        }

        // While drawing, hovering a different line offers a connection; hovering the line being
        // drawn does nothing more.
        if (tool.placementType != DrainPlan.PlacementType.None && tool.CurrentLine != null)
        {
            if (tool.CurrentLine == b)
                return;

            app.cursor.ShowVisual(CursorManager.Mode.Add, true);
            app.cursor.followMode = CursorManager.FollowMode.Unsnapped;
            app.drainagePreviewHandler.ToggleChamberPreview(false);

            if (!tool.NodeHovering)
            {
                app.helpText.active = true;
                app.helpText.AddHelpText(
                    new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Connect To Line")
                );
            }
        }

        // With no placement active, shows select prompts and starts the delayed quick prompt
        // unless the edit mode UI is open.
        if (tool.placementType == DrainPlan.PlacementType.None)
        {
            app.helpText.active = true;
            app.helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select"),
            new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Properties")
        );
            app.helpText.active = false;

            if (app.interfaceManager != null &&
                app.interfaceManager.editModeUI != null &&
                !app.interfaceManager.editModeUI.activeSelf)
            {
                StartLinePromptHover();
            }
        }


        SetHighlighted();
    }

    /// <summary>
    /// Undoes the hover per mode: insert node, blind, connect pipe, other placements, or none.
    /// </summary>
    public void ExitPipeHover()
    {
        DrainageTool tool = app.drainageTool;
        if (tool == null)
            return;

        ishovering = false;
        tool.isoverlayhover = false;

        CancelLinePromptHover();

        if (tool.placementType == DrainPlan.PlacementType.InsertNode)
        {
            // Clears the insert-node hover claim only if this overlay still holds it, so an
            // overlay the mouse has since entered keeps its claim.
            isInsertNodeHovering = false;

            tool.hasInsertNodeLineConfig = false;

            if (tool.insertNodeHoveredOverlay == this)
            {
                tool.insertNodeLineHovering = false;
                tool.insertNodeHoverPoint = Vector3.zero;
                tool.insertNodeHoveredOverlay = null;
            }

            Unhighlight();
            app.cursor.ShowVisual(CursorManager.Mode.Add);
            app.cursor.followMode = CursorManager.FollowMode.Unsnapped;
            return;
        }

        // The focused blind overlay stays marked as hovered after the mouse leaves, keeping its
        // pulse, its highlight and its protection from Deselect.
        if (tool.placementType == DrainPlan.PlacementType.Blind)
        {
            if (tool.FocusedOverlay == this)
            {
                ishovering = true;
                tool.isoverlayhover = true;

                app.cursor.followMode = CursorManager.FollowMode.Unsnapped;
                app.cursor.ShowVisual(CursorManager.Mode.Add);
                SetHighlighted();
            }
            return;
        }

        tool.connectPipeLineHovering = false;

        if (tool.hoveredOverlayLine == this)
            tool.hoveredOverlayLine = null;
        if (isSelected)
            return;

        EnsureLineRefs();
        lineController controller = this.lineController;

        if (controller == null)
            return;

        // In Combine mode, highlight and cursor are left as they are.
        if (tool.placementType == DrainPlan.PlacementType.Combine)
        {
            return;
        }

        // Restores the snapped grid cursor and the connect bar with no target line.
        if (tool.placementType == DrainPlan.PlacementType.ConnectPipe)
        {
            Unhighlight();

            app.cursor.SetGridCursor(CursorManager.Mode.Add, modeFollow: CursorManager.FollowMode.Snapped);
            app.drainagePreviewHandler.ToggleChamberPreview(true);
            app.drainToolbar.ConnectPipeHelpPrompts(tool.connectFrom != null, false);
            app.interfaceManager?.UpdateConnectPipeBar(tool.connectFrom, null);
            return;
        }

        Unhighlight();

        // Other placement modes hide the cursor visual and return to the snapped grid; the drawing
        // prompts return unless this is the line being drawn.
        if (tool.placementType != DrainPlan.PlacementType.None)
        {
            app.cursor.HideVisual();
            app.cursor.SetGridCursor(CursorManager.Mode.None, modeFollow: CursorManager.FollowMode.Snapped);
            app.drainagePreviewHandler.ToggleChamberPreview(true);

            if (tool.CurrentLine != controller)
                app.drainToolbar.DrainageHelpPrompts(true);

            return;
        }

        if (!pencanvas.ishovering)
            app.helpText.ClearHelpTexts(true);
        else
            pencanvas.SetHelpTexts();
    }


    /// <summary>
    /// Clears only this overlay's blind preview and leaves the tool's placement type and cursor
    /// alone; SwitchBlindFocus uses it on the previous overlay and ConfirmBlind uses it before
    /// creating the connection.
    /// </summary>
    public void CancelBlindPreviewOnly()
    {
        isblindactive = false;
        blindJustActivated = false;

        ishovering = false;
        linePromptShowing = false;

        selectedBlindLane = -1;
        selectedBlindLogicalPosition = Vector3.zero;
        selectedBlindVisualPosition = Vector3.zero;

        if (blindPoint_ != null)
        {
            UnityEngine.Object.Destroy(blindPoint_);
            blindPoint_ = null;
        }

        Blindpos = Vector3.zero;

        StopAllLineEffects();
        ResetOverlayGlow();
        Unhighlight();
    }

    /// <summary>
    /// Prefers the controller's LineColor, then the LineRenderer's start colour, then white.
    /// </summary>
    private Color GetBaseColor()
    {
        EnsureLineRefs();

        if (lineController != null)
            return lineController.LineColor;

        if (Line != null)
            return Line.startColor;

        return Color.white;
    }

    /// <summary>
    /// Does nothing while selected so the selected colour stays; otherwise it stops flash and pulse
    /// and sets every line back to the base colour at once.
    /// </summary>
    private void StopAllLineEffects()
    {
        if (Line == null)
            return;

        if (isSelected)
            return;

        lineFlashActive = false;
        ishovering = false;
        linePulseTime = 0f;

        Color baseColor = GetBaseColor();
        foreach (var line in GetTargetLines())
        {
            line.startColor = baseColor;
            line.endColor = baseColor;
        }
    }

    /// <summary>
    /// Runs each frame and overwrites the button's normal colour: SelectedColor for the focused
    /// overlay in Blind mode or an overlay with an active blind, DisabledColor otherwise.
    /// </summary>
    private void HandleFocusHighlight()
    {
        DrainageTool tool = app?.drainageTool;

        if (tool == null || OverlayBttn == null)
            return;

        bool isFocused = tool.FocusedOverlay == this &&
                         tool.placementType == DrainPlan.PlacementType.Blind;

        ColorBlock colors = OverlayBttn.colors;
        colors.normalColor = (isFocused || isblindactive) ? SelectedColor : DisabledColor;
        OverlayBttn.colors = colors;
    }

    /// <summary>
    /// For line visuals when hovered, clicked, or selected
    /// </summary>
    private void UpdateLineVisuals()
    {
        if (Line == null)
            return;

        Color baseColor = GetBaseColor();

        if (isSelected)
        {
            Color selectedColor = baseColor * 1.25f;
            foreach (var line in GetTargetLines())
            {
                line.startColor = selectedColor;
                line.endColor = selectedColor;
            }
            return;
        }

        if (lineFlashActive)
        {
            lineFlashTimer += Time.deltaTime;
            // With t as elapsed over duration, halfway (t 0.5) gives Lerp(1.8 times base, base,
            // 0.5), which is 1.4 times the base colour.
            float t = lineFlashTimer / lineFlashDuration;

            if (t >= 1f)
            {
                lineFlashActive = false;
                foreach (var line in GetTargetLines())
                {
                    line.startColor = baseColor;
                    line.endColor = baseColor;
                }
            }
            else
            {
                Color flashed = Color.Lerp(baseColor * 1.8f, baseColor, t);
                foreach (var line in GetTargetLines())
                {
                    line.startColor = flashed;
                    line.endColor = flashed;
                }
            }
            return;
        }

        Color target = baseColor;

        if (ishovering)
        {
            linePulseTime += Time.deltaTime * linePulseSpeed;
            float pulse = (Mathf.Sin(linePulseTime) + 1f) * 0.5f;
            float amount = 1f + pulse * linePulseIntensity;
            target = baseColor * amount;
        }

        // An idle segment leaves the shared lines to a sibling that is hovered, selected or
        // flashing.
        if (!ishovering && SiblingOwnsLineVisuals())
            return;

        // Moves about deltaTime times 8 of the way each frame; at 60 frames per second that is
        // roughly 13 percent, so colours ease rather than jump.
        Color blended = Color.Lerp(Line.startColor, target, Time.deltaTime * 8f);
        foreach (var line in GetTargetLines())
        {
            line.startColor = blended;
            line.endColor = blended;
        }
    }

    /// <summary>
    /// Checks every OverlayLine under the same controller; any other one that is hovered, selected
    /// or flashing counts.
    /// </summary>
    private bool SiblingOwnsLineVisuals()
    {
        if (lineController == null)
            return false;

        foreach (var other in lineController.GetComponentsInChildren<OverlayLine>())
        {
            if (other != this && (other.ishovering || other.isSelected || other.lineFlashActive))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Restarts the flash timer; UpdateLineVisuals runs and ends the effect.
    /// </summary>
    private void PlayClickFlash()
    {
        if (Line == null)
            return;

        lineFlashActive = true;
        lineFlashTimer = 0f;
    }

    /// <summary>
    /// Sets the selected colour even when the overlay is selected, unlike Unhighlight.
    /// </summary>
    public void SetHighlighted()
    {
        if (OverlayBttn == null) return;

        ColorBlock colors = OverlayBttn.colors;
        colors.normalColor = SelectedColor;
        OverlayBttn.colors = colors;
    }

    /// <summary>
    /// Leaves a selected overlay's highlight in place.
    /// </summary>
    public void Unhighlight()
    {
        if (OverlayBttn == null) return;
        if (isSelected) return;

        ColorBlock colors = OverlayBttn.colors;
        colors.normalColor = DisabledColor;
        OverlayBttn.colors = colors;
    }

    /// <summary>
    /// Sets the disabled colour regardless of selection.
    /// </summary>
    private void ResetOverlayGlow()
    {
        if (OverlayBttn == null)
        return;

        ColorBlock colors = OverlayBttn.colors;
        colors.normalColor = DisabledColor;
        OverlayBttn.colors = colors;
    }

    /// <summary>
    /// blind ports activated for a new lane (each line contains 2 blind ports, where both ports are dependent)
    /// instantiate the blind for the new selected lane, and destroy the old blind for previously initated blind lane
    /// </summary>
    void SwitchBlindFocus()
    {
        DrainageTool tool = app.drainageTool;

        if (tool.FocusedOverlay != null && tool.FocusedOverlay != this)
            tool.FocusedOverlay.CancelBlindPreviewOnly();

        FindClosest();
        isblindactive = true;

        ishovering = true;
        tool.FocusedOverlay = this;
        tool.CoreLine = lineController;
        tool.placementType = DrainPlan.PlacementType.Blind;

        app.cursor.AddMode(false);
        app.drainagePreviewHandler.ToggleChamberPreview(false);

        app.helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Confirm Connection"),
            new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Cancel")
        );
    }

    /// <summary>
    /// Retrieves the blind position based on the mouse input position, and moves towards the overlay line
    /// </summary>
    private void UpdateBlindPointPosition()
    {
        EnsureLineRefs();

        if (lineController == null)
            return;

        Vector3 mousePos = GetMousePosition();
        mousePos.z = 0f;

        if (!lineController.TryGetClosestParallelLaneProjection(mousePos,out lineController.ParallelLaneProjection projection))
            return;

        if (!IsBlindProjectionAllowed(projection.logicalPosition))
            return;

        selectedBlindLane = projection.laneIndex;
        selectedBlindVisualPosition = ForceZ0(projection.visualPosition);
        selectedBlindLogicalPosition = ForceZ0(projection.logicalPosition);
        Blindpos = selectedBlindVisualPosition;

        if (blindPoint_ != null)
        {
            blindPoint_.transform.position = selectedBlindVisualPosition;

            // After setting the world position, the local z is zeroed so the instance sits on its
            // parent's plane.
            Vector3 pos = blindPoint_.transform.localPosition;
            pos.z = 0f;
            blindPoint_.transform.localPosition = pos;
        }

        // Stores the indices of the lane segment the projection landed on and the point after it.
        nearestPointIndex1 = projection.laneSegmentIndex;
        nearestPointIndex2 = projection.laneSegmentIndex + 1;
    }

    /// <summary>
    /// Rejects logical positions closer than a safety distance to the line's first or last chamber;
    /// the distance shrinks to a quarter near a linear port.
    /// </summary>
    private bool IsBlindProjectionAllowed(Vector3 logicalPosition)
    {
        EnsureLineRefs();

        if (lineController == null || lineController.dots == null || lineController.dots.Count < 2)
            return false;

        ChamberProperties startDot = lineController.dots[0];
        ChamberProperties endDot = lineController.dots[lineController.dots.Count - 1];

        if (startDot == null || endDot == null)
            return false;

        // Uses the chamber's node transform when it has one, otherwise the chamber's own
        // transform.
        Vector3 startPos = startDot.node != null ? startDot.node.transform.position : startDot.transform.position;
        Vector3 endPos = endDot.node != null ? endDot.node.transform.position : endDot.transform.position;

        startPos.z = 0f;
        endPos.z = 0f;
        logicalPosition.z = 0f;

        float originalEndpointSafetyDistance = 7.2f;
        bool startNearLinearPort = IsNearAnyLinearPort(startDot, logicalPosition);
        bool endNearLinearPort = IsNearAnyLinearPort(endDot, logicalPosition);

        // Worked example: with the distance of 7.2, a point 5 away from the start chamber is
        // rejected, but if the start chamber uses linear ports and the point is within 15 of an
        // attach point, the limit becomes 1.8 and the point is accepted.
        float startSafetyDistance = startNearLinearPort
            ? originalEndpointSafetyDistance * 0.25f
            : originalEndpointSafetyDistance;

        float endSafetyDistance = endNearLinearPort
            ? originalEndpointSafetyDistance * 0.25f
            : originalEndpointSafetyDistance;

        float distanceToStart = Vector3.Distance(logicalPosition, startPos);
        float distanceToEnd = Vector3.Distance(logicalPosition, endPos);

        return distanceToStart >= startSafetyDistance &&
            distanceToEnd >= endSafetyDistance;
    }

    /// <summary>
    /// True when the chamber uses linear ports and the flattened point lies within 15 of attach
    /// point A or B; chambers of other routing modes always give false.
    /// </summary>
    private bool IsNearAnyLinearPort(ChamberProperties dot, Vector3 worldPosition)
    {
        if (dot == null || !DotUsesLinearPorts(dot))
            return false;

        worldPosition.z = 0f;

        if (dot.AttachPointA != null)
        {
            Vector3 aPos = dot.AttachPointA.transform.position;
            aPos.z = 0f;

            if (Vector3.Distance(worldPosition, aPos) <= 15f)
                return true;
        }

        if (dot.AttachPointB != null)
        {
            Vector3 bPos = dot.AttachPointB.transform.position;
            bPos.z = 0f;

            if (Vector3.Distance(worldPosition, bPos) <= 15f)
                return true;
        }

        return false;
    }

    /// <summary>
    /// When the user clicks on the overlay line, create a blind connection between the line that the blind is projected towards and the node that initally called the blind function.
    /// Finalized the overlay line lane and the blind tool placement state
    /// </summary>
    private void ConfirmBlind()
    {
        DrainageTool tool = app.drainageTool;
        if (!isblindactive)
            return;

        if (tool.NodeHovering)
            return;

        if (selectedBlindLane < 0)
            return;

        // The lane and position are copied first because CancelBlindPreviewOnly resets them to -1
        // and zero.
        Vector3 confirmedLogicalPosition = selectedBlindLogicalPosition;
        confirmedLogicalPosition.z = 0f;

        int confirmedLane = selectedBlindLane;

        CancelBlindPreviewOnly();
        tool.CreateBlindConnection(this, confirmedLogicalPosition, confirmedLane);
        // Marks the plan as having unsaved changes after the connection is created.
        app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Cancel the blind line hovering. Return to normal
    /// </summary>
    private void CancelBlind()
    {
        StopAllLineEffects();
        ResetOverlayGlow();
        isblindactive = false;

        if (blindPoint_ != null)
            UnityEngine.Object.Destroy(blindPoint_);
        app.cursor.Default();
       app.drainageTool.FocusedOverlay = null;


        if (app.drainageTool.wasConnectPipeBeforeBlind)
        {
            app.drainageTool.wasConnectPipeBeforeBlind = false;

            app.drainageTool.placementType = DrainPlan.PlacementType.ConnectPipe;
            app.cursor.SetGridCursor(CursorManager.Mode.None, modeFollow: CursorManager.FollowMode.Snapped);
            return;
        }
            app.drainageTool.placementType = DrainPlan.PlacementType.None;

        if (app.drainagePreviewHandler != null)
            app.drainagePreviewHandler.EndPreview();
    }

    private bool IsLinearPortEndpoint(Vector3 worldPoint)
    {
        if (lineController == null || lineController.dots == null)
            return false;

        worldPoint.z = 0f;

        float distanceSqToleranceMeters = 0.05f * 0.05f;

        foreach (var dot in lineController.dots)
        {
            if (dot == null)
                continue;

            if (!DotUsesLinearPorts(dot))
                continue;

            if (dot.AttachPointA != null)
            {
                Vector3 aWorld = dot.AttachPointA.transform.position;
                aWorld.z = 0f;

                float distSq = (aWorld - worldPoint).sqrMagnitude;
                if (distSq <= distanceSqToleranceMeters)
                    return true;
            }

            if (dot.AttachPointB != null)
            {
                Vector3 bWorld = dot.AttachPointB.transform.position;
                bWorld.z = 0f;

                float distSq = (bWorld - worldPoint).sqrMagnitude;
                if (distSq <= distanceSqToleranceMeters)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Looks up the chamber's style in the tool's style library; any missing link gives false.
    /// </summary>
    private bool DotUsesLinearPorts(ChamberProperties dot)
    {
        if (dot == null)
            return false;

        // Finds the hub itself when Start has not set it yet.
        if (app == null)
            app = FindFirstObjectByType<UIServiceHub>();

        DrainPlan.StyleLibrary library =
            app != null && app.drainageTool != null
            ? app.drainageTool.styleLibrary
            : null;

        if (library == null)
            return false;

        DrainPlan.DrainConfig config = library.GetStyle(dot.drainStyle);
        if (config == null)
            return false;

        return config.routingMode == DrainPlan.ChamberRoutingMode.LinearPorts;
    }

    /// <summary>
    /// Initializes blind state when the user firsts clicks on the blind (or trigger an overlay line hover expecting a blind connection)
    /// </summary>
    public void FindClosest()
    {
        EnsureLineRefs();

        if (blindPoint_ != null)
        {
            UnityEngine.Object.Destroy(blindPoint_);
            blindPoint_ = null;
        }

        if (BlindPoint_Prefab == null)
        {
            Debug.LogError($"[OverlayLine:{name}] BlindPoint_Prefab is not assigned.");
            return;
        }

        if (lineController == null)
        {
            Debug.LogError($"[OverlayLine:{name}] lineController is missing.");
            return;
        }

        Vector3 mousePos = GetMousePosition();
        mousePos.z = 0f;

        blindPoint_ = UnityEngine.Object.Instantiate(
        BlindPoint_Prefab,
        mousePos,
        Quaternion.identity,
        app.drainageTool.dotparent.transform
    );

        app.drainageTool.FocusedOverlay = this;

        if (!lineController.TryGetClosestParallelLaneProjection(mousePos,out var projection))
            return;

        selectedBlindLane = projection.laneIndex;
        selectedBlindVisualPosition = ForceZ0(projection.visualPosition);
        selectedBlindLogicalPosition = ForceZ0(projection.logicalPosition);

        nearestPointIndex1 = projection.laneSegmentIndex;
        nearestPointIndex2 = projection.laneSegmentIndex + 1;
        Blindpos = selectedBlindVisualPosition;

        if (blindPoint_ != null)
        {
            blindPoint_.transform.position = selectedBlindVisualPosition;

            Vector3 pos = blindPoint_.transform.localPosition;
            pos.z = 0f;
            blindPoint_.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Waits exactly one frame, which is enough for Update to skip the activating click.
    /// </summary>
    private IEnumerator ClearBlindJustActivated()
    {
        yield return null;
        blindJustActivated = false;
    }
    /// <summary>
    /// Re-reads the reference script from BindedRef's children.
    /// </summary>
    public void UpdateBindedRefOverlay()
    {
        if (BindedRef != null)
        {
            refScript = BindedRef.GetComponentInChildren<ReferenceScript>();
        }
    }

    /// <summary>
    /// Screen-space overlay canvases take a null camera in RectangleContainsScreenPoint; camera and
    /// world-space canvases use their camera or the main camera.
    /// </summary>
    private bool IsHoveringReference()
    {
        if (BindedRef == null)
            return false;

        var refScript = BindedRef.GetComponentInChildren<ReferenceScript>();
        if (refScript == null || refScript.ReferenceBox == null)
            return false;

        Canvas c = refScript.ReferenceBox.GetComponentInParent<Canvas>();
        Camera cam = null;

        if (c != null)
        {
            if (c.renderMode == RenderMode.ScreenSpaceCamera ||
                c.renderMode == RenderMode.WorldSpace)
            {
                cam = c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        return RectTransformUtility.RectangleContainsScreenPoint(
            refScript.ReferenceBox,
            Input.mousePosition,
            cam
        );
    }

    /// <summary>
    /// Starts the delayed prompt unless the mouse is over the reference box or a wait is already
    /// pending.
    /// </summary>
    private void StartLinePromptHover()
    {
        if (IsHoveringReference())
            return;

        if (linePromptRoutine != null)
            return;

        linePromptRoutine = StartCoroutine(LinePromptHoverRoutine());
    }

    /// <summary>
    /// Stops a pending wait so the prompt is not shown after the hover ends.
    /// </summary>
    private void CancelLinePromptHover()
    {
        if (linePromptRoutine != null)
        {
            StopCoroutine(linePromptRoutine);
            linePromptRoutine = null;
        }

        if (linePromptShowing)
        {
            linePromptShowing = false;
        }
    }

    /// <summary>
    /// After the delay, every condition is checked again because hover, panels and tool mode can
    /// change during the wait.
    /// </summary>
    private IEnumerator LinePromptHoverRoutine()
    {
        yield return new WaitForSeconds(linePromptDelay);

        // Cleared before the checks so a later hover can start a new wait even when this one exits
        // early.
        linePromptRoutine = null;

        if (app.tb.isUsingEnvironmentTools())
            yield break;

        if (!ishovering)
            yield break;

        if (app.linePropertiesManager != null &&
            app.linePropertiesManager.LineProperiesUI != null &&
            app.linePropertiesManager.LineProperiesUI.activeSelf)
            yield break;

        if (IsHoveringReference())
            yield break;

        DrainageTool tool = app?.drainageTool;
        if (tool == null)
            yield break;

        if (tool.placementType != DrainPlan.PlacementType.None)
            yield break;

        if (app.interfaceManager != null &&
            app.interfaceManager.editModeUI != null &&
            app.interfaceManager.editModeUI.activeSelf)
            yield break;

        if (!TryGetClosestConnectionPointOnLine(out Vector3 linePoint))
            yield break;

        linePoint.z = 0f;
        linePromptWorldPos = linePoint;

        linePromptShowing = true;
        ShowLineHoverPrompt(linePromptWorldPos);
    }

    /// <summary>
    /// No prompt is shown while another object is selected; the prompt is aligned with the nearest
    /// segment's direction.
    /// </summary>
    private void ShowLineHoverPrompt(Vector3 worldPos)
    {
        if (app?.quickPromptScript == null)
            return;

        if (app.objectSelectManager.Selected != null)
            return;


        Vector3 direction = GetClosestLineDirection(worldPos);
        app.quickPromptScript.InitLinePrompts(worldPos, direction, this);
    }

    /// <summary>
    /// During a branch, the source chamber is branchedNode, or previousNode when that is null; this
    /// line is the source if its dots contain that chamber or the chamber's line is this
    /// controller.
    /// </summary>
    private bool IsSourceLineForCurrentBranch()
    {
        if (app == null || app.drainageTool == null || lineController == null)
            return false;

        var tool = app.drainageTool;

        if (!tool.Branch)
            return false;

        ChamberProperties bsourceDot = tool.branchedNode != null ? tool.branchedNode : tool.previousNode;
        if (bsourceDot == null)
            return false;

        if (lineController.dots != null && lineController.dots.Contains(bsourceDot))
            return true;

        if (bsourceDot.line == lineController)
            return true;

        return false;
    }

    /// <summary>
    /// Per-frame version of PipeHover's insert-node branch, so the preview and cursor follow the
    /// mouse along the line.
    /// </summary>
    private void UpdateInsertNodeHoverProjection()
    {
        if (app == null || app.drainageTool == null)
            return;

        var tool = app.drainageTool;
        if (tool.placementType != DrainPlan.PlacementType.InsertNode)
            return;

        if (!isInsertNodeHovering)
            return;

        if (!TryGetClosestPointOnLine(out Vector3 point))
            return;

        tool.insertNodeLineHovering = true;
        tool.insertNodeHoverPoint = point;
        tool.insertNodeHoveredOverlay = this;

        DrainPlan.DrainConfig previewConfig = app.drainToolbar.BuildInsertNodeConfigFromLine(lineController, point);
        if (previewConfig != null)
        {
            tool.insertNodeCurrentConfig = previewConfig;
            tool.hasInsertNodeLineConfig = true;

            app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.ChamberOnly);
        }

        app.cursor.ShowVisual(CursorManager.Mode.Add, true);
        app.cursor.followMode = CursorManager.FollowMode.None;
        app.cursor.worldCursor.position = point;

        SetHighlighted();
    }

    /// <summary>
    /// Projects the point onto each non-degenerate segment, clamped to its ends, and returns the
    /// unit direction of the nearest one. For segments (0,0)-(10,0) and (10,0)-(10,10) with point
    /// (11,5), distances are about 5.1 and 1, giving (0,1).
    /// </summary>
    private Vector3 GetClosestLineDirection(Vector3 worldPos)
    {
        if (Line == null || Line.positionCount < 2)
            return Vector3.right;

        float bestDist = float.MaxValue;
        Vector3 bestDir = Vector3.right;

        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 a = Line.GetPosition(i);
            Vector3 b = Line.GetPosition(i + 1);
            a.z = 0f;
            b.z = 0f;

            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len <= Mathf.Epsilon)
                continue;

            Vector3 dir = ab / len;
            float t = Mathf.Clamp(Vector3.Dot(worldPos - a, dir), 0f, len);
            Vector3 closest = a + dir * t;

            float d = Vector3.Distance(worldPos, closest);
            if (d < bestDist)
            {
                bestDist = d;
                bestDir = dir;
            }
        }

        return bestDir;
    }

    /// <summary>
    /// Clears every interaction flag and coroutine, sets the lines to the base colour and the
    /// button to the disabled colour; the final StopAllLineEffects runs with isSelected already
    /// false.
    /// </summary>
    public void ResetVisualState()
    {
        StopAllCoroutines();

        isSelected = false;
        ishovering = false;
        isblindactive = false;
        blindJustActivated = false;
        isInsertNodeHovering = false;

        lineFlashActive = false;
        lineFlashTimer = 0f;
        linePulseTime = 0f;

        if (Line != null)
        {
            Color baseColor = GetBaseColor();
            foreach (var line in GetTargetLines())
            {
                line.startColor = baseColor;
                line.endColor = baseColor;
            }
        }

        if (OverlayBttn != null)
        {
            ColorBlock colors = OverlayBttn.colors;
            colors.normalColor = DisabledColor;
            OverlayBttn.colors = colors;
        }

        StopAllLineEffects();
    }

    /// <summary>
    /// Converts the screen mouse position to world space through the main camera and flattens z.
    /// </summary>
    private Vector3 GetMousePosition()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = 0f;
        return mousePos;
    }
    private Vector3 ForceZ0(Vector3 v)
    {
        v.z = 0f;
        return v;
    }
    private float DistanceToLineSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float lenSq = ab.magnitude;

        if (lenSq <= Mathf.Epsilon)
            return Vector3.Distance(p, a);

        Vector3 dir = ab / lenSq;
        float t = Vector3.Dot(p - a, dir);

        if (t <= 0f)
            return Vector3.Distance(p, a);

        if (t >= lenSq)
            return Vector3.Distance(p, b);

        Vector3 closest = a + t * dir;
        return Vector3.Distance(p, closest);
    }

    /// <summary>
    /// delete the line selected under edit mode when delete key is pressed
    /// </summary>
    public void DeleteLine()
    {
        StopAllLineEffects();
        ResetOverlayGlow();

        if (refScript != null)
            refScript.CommitReferenceBeforeDelete();

        if (app?.tb?.LinePropertiesToolTipPrompt != null)
            app.tb.LinePropertiesToolTipPrompt.SetActive(false);

        app.saveManager.hasUnsavedChanges = true;

        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);
        app.interfaceManager.ExitMenu(false);

        if (lineController != null)
        {
            lineController.RemoveLineSegment(gameObject, true);
            return;
        }

        Debug.LogWarning($"[OverlayLine:{name}] DeleteLine called but lineController is null.");
    }

    /// <summary>
    /// Retrieves the closest mouse position from a line (for mouse click interactions)
    /// </summary>
    private bool TryGetClosestPointOnLine(out Vector3 closestPoint)
    {
        closestPoint = Vector3.zero;

        if (Line == null || Line.positionCount < 2)
            return false;

        Vector3 mouse = GetMousePosition();
        float bestDist = float.MaxValue;
        Vector3 bestPoint = mouse;

        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 a = Line.GetPosition(i);
            Vector3 b = Line.GetPosition(i + 1);
            a.z = 0f;
            b.z = 0f;

            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len <= Mathf.Epsilon)
                continue;

            Vector3 dir = ab / len;
            float t = Mathf.Clamp(Vector3.Dot(mouse - a, dir), 0f, len);
            Vector3 candidate = a + dir * t;

            float dist = Vector3.Distance(mouse, candidate);
            if (dist < bestDist)
            {
                bestDist = dist;
                bestPoint = candidate;
            }
        }

        bestPoint.z = 0f;
        closestPoint = bestPoint;
        return true;
    }

    /// <summary>
    /// Prefers the controller's parallel lane projection and falls back to the raw LineRenderer
    /// geometry when projection fails.
    /// </summary>
    public bool TryGetClosestConnectionPointOnLine(Vector3 worldPosition, out Vector3 visualPosition)
    {
        visualPosition = Vector3.zero;

        EnsureLineRefs();
        if (lineController == null)
            return false;

        worldPosition.z = 0f;

        if (lineController.TryGetClosestParallelLaneProjection(worldPosition, out var projection))
        {
            visualPosition = ForceZ0(projection.visualPosition);
            return true;
        }

        return TryGetClosestPointOnLine(worldPosition, out visualPosition);
    }

    /// <summary>
    /// Same search as the mouse-based overload, but for a given world position.
    /// </summary>
    private bool TryGetClosestPointOnLine(Vector3 worldPosition, out Vector3 closestPoint)
    {
        closestPoint = Vector3.zero;

        if (Line == null || Line.positionCount < 2)
            return false;

        worldPosition.z = 0f;

        float bestDist = float.MaxValue;
        Vector3 bestPoint = worldPosition;

        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 a = Line.GetPosition(i);
            Vector3 b = Line.GetPosition(i + 1);
            a.z = 0f;
            b.z = 0f;

            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len <= Mathf.Epsilon)
                continue;

            Vector3 dir = ab / len;
            float t = Mathf.Clamp(Vector3.Dot(worldPosition - a, dir), 0f, len);
            Vector3 candidate = a + dir * t;

            float dist = Vector3.Distance(worldPosition, candidate);
            if (dist < bestDist)
            {
                bestDist = dist;
                bestPoint = candidate;
            }
        }

        bestPoint.z = 0f;
        closestPoint = bestPoint;
        return true;
    }

    /// <summary>
    /// Convenience form that projects the current mouse position.
    /// </summary>
    public bool TryGetClosestConnectionPointOnLine(out Vector3 visualPosition)
    {
        return TryGetClosestConnectionPointOnLine(
            GetMousePosition(),
            out visualPosition);
    }
}
