/*
 * Keeps a translucent chamber and pipe under the cursor while the DrainageTool places drainage.
 * The tool calls UpdatePreview when placing starts, after each placed chamber and when a run ends;
 * it sizes and colours the ghosts from the tool's preset and sets previewActive. Update then moves
 * the ghosts every frame while that flag holds. EndPreview clears the flag and hides both ghosts,
 * and Update calls it itself once the tool's placement type returns to None.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The ghost chamber and run shown under the cursor while drainage is being placed.
/// </summary>
public class DrainagePreviewHandler : MonoBehaviour
{
    [Header("Ghost")]
    public RectTransform chamberPreview;
    public LineRenderer linePreview;
    /// <summary>
    /// Replaces the alpha of both ghost colours, whatever alpha the config or preset colour had.
    /// </summary>
    [Range(0f, 1f)]
    public float previewAlpha = 0.4f;

    private UIServiceHub app;
    /// <summary>
    /// Set only by UpdatePreview and cleared by EndPreview; while it is false, Update leaves the
    /// ghosts alone.
    /// </summary>
    private bool previewActive;
    /// <summary>
    /// Reset to true by EndPreview, so each new placing starts with the chamber ghost allowed.
    /// </summary>
    private bool showChamber = true;

    /// <summary>World units per millimetre, as for the chambers themselves.</summary>
    private const float UnitsPerMM = 14.4f / 1000f;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        // Ghosts left enabled in the scene are hidden, unless UpdatePreview already started the
        // preview before Start ran.
        if (!previewActive) HideAll();
    }

    void Update()
    {
        if (!previewActive) return;
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.drainageTool == null) return;

        DrainageTool tool = app.drainageTool;
        if (tool.placementType == DrainPlan.PlacementType.None)
        {
            // The tool has left placing, so the preview ends here without waiting for a call to
            // EndPreview.
            EndPreview();
            return;
        }

        bool insertMode = tool.placementType == DrainPlan.PlacementType.InsertNode;
        // In insert-node mode the ghost sits on the hovered point of a run while a run is hovered;
        // otherwise it follows the cursor.
        Vector3 position = insertMode && tool.insertNodeLineHovering ? tool.insertNodeHoverPoint : GetCursorPosition();
        position.z = 0f;

        if (chamberPreview != null)
        {
            // The chamber ghost is hidden for blind placement and, in insert-node mode, until a
            // run is hovered; SetActive is called only when the state changes.
            bool show = showChamber && tool.placementType != DrainPlan.PlacementType.Blind && (!insertMode || tool.insertNodeLineHovering);
            if (chamberPreview.gameObject.activeSelf != show) chamberPreview.gameObject.SetActive(show);
            chamberPreview.position = position;
        }

        if (linePreview != null)
        {
            // The ghost pipe runs from the previous chamber of the run to the cursor.
            bool drawing = tool.previousNode != null && !insertMode
                        && tool.placementType != DrainPlan.PlacementType.NodeOnly
                        && tool.placementType != DrainPlan.PlacementType.Blind;
            if (linePreview.gameObject.activeSelf != drawing) linePreview.gameObject.SetActive(drawing);

            if (drawing)
            {
                // The pipe starts at the previous chamber's node object when it has one, otherwise
                // at the chamber itself.
                Vector3 from = tool.previousNode.node != null ? tool.previousNode.node.transform.position : tool.previousNode.transform.position;
                from.z = 0f;
                linePreview.positionCount = 2;
                linePreview.SetPosition(0, from);
                linePreview.SetPosition(1, position);
            }
        }
    }

    /// <summary>Shows or hides the ghost chamber while the preview runs (a hovered run hides it).</summary>
    public void ToggleChamberPreview(bool show)
    {
        showChamber = show;
        // Showing takes effect only while the preview runs; the flag still applies at the next
        // UpdatePreview.
        if (chamberPreview != null) chamberPreview.gameObject.SetActive(show && previewActive);
    }

    /// <summary>
    /// Starts or refreshes the preview: the ghost chamber takes the style being placed (the
    /// hovered run's insert config in insert-node mode), the ghost pipe the preset's pipe.
    /// </summary>
    public void UpdatePreview(PreviewUpdateType updateType)
    {
        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        if (app == null || app.drainageTool == null) return;

        DrainageTool tool = app.drainageTool;
        // With no placement under way nothing is styled, and previewActive stays false.
        if (tool.placementType == DrainPlan.PlacementType.None) return;

        previewActive = true;

        // ChamberOnly and LineOnly restyle just one ghost; Full restyles both.
        if (updateType == PreviewUpdateType.Full || updateType == PreviewUpdateType.ChamberOnly)
            StyleChamber(tool);

        if (updateType == PreviewUpdateType.Full || updateType == PreviewUpdateType.LineOnly)
            StyleLine(tool);

        // Update may hide the chamber again on the next frame if the mode calls for it.
        if (chamberPreview != null) chamberPreview.gameObject.SetActive(showChamber);
    }

    /// <summary>Hides the ghost chamber and pipe until placing starts again.</summary>
    public void EndPreview()
    {
        previewActive = false;
        showChamber = true;
        HideAll();
    }

    private void HideAll()
    {
        if (chamberPreview != null) chamberPreview.gameObject.SetActive(false);
        if (linePreview != null) linePreview.gameObject.SetActive(false);
    }

    private Vector3 GetCursorPosition()
    {
        if (app.cursor != null && app.cursor.worldCursor != null) return app.cursor.worldCursor.position;
        // Without the world cursor, the mouse position is taken through the main camera; Update
        // sets z to 0 either way.
        return Camera.main.ScreenToWorldPoint(Input.mousePosition);
    }

    private void StyleChamber(DrainageTool tool)
    {
        if (chamberPreview == null) return;

        DrainPlan.DrainConfig config = null;
        if (tool.placementType == DrainPlan.PlacementType.InsertNode)
        {
            // In insert-node mode only the hovered run's config is used; without one, the defaults
            // below apply.
            if (tool.hasInsertNodeLineConfig) config = tool.insertNodeCurrentConfig;
        }
        else if (tool.currentPreset != null && tool.styleLibrary != null)
        {
            config = tool.styleLibrary.GetStyle(tool.currentPreset.selectedStyle);
        }

        Vector2 sizeMM = config != null ? config.styleSizeMM : new Vector2(1200f, 1200f);
        Color colour = config != null ? config.styleColor : Color.black;

        // Outside insert-node mode, a preset size other than zero or a colour other than clear
        // replaces the library's value.
        if (tool.placementType != DrainPlan.PlacementType.InsertNode && tool.currentPreset != null)
        {
            if (tool.currentPreset.chamberSizeMM != Vector2.zero) sizeMM = tool.currentPreset.chamberSizeMM;
            if (tool.currentPreset.chamberColor != Color.clear) colour = tool.currentPreset.chamberColor;
        }

        // 1200 mm gives 1200 × 0.0144 = 17.28 world units; a 450 mm chamber gives 6.48.
        chamberPreview.sizeDelta = sizeMM * UnitsPerMM;

        Graphic graphic = chamberPreview.GetComponent<Graphic>();
        if (graphic != null)
        {
            colour.a = previewAlpha;
            graphic.color = colour;
            // The ghost under the cursor does not take pointer raycasts from the canvas UI.
            graphic.raycastTarget = false;
        }
    }

    private void StyleLine(DrainageTool tool)
    {
        if (linePreview == null) return;

        DrainPlan.LineConfig cfg = tool.currentPreset != null ? tool.currentPreset.lineConfig : null;
        // A thickness of zero or less falls back to 2, and a colour with zero alpha falls back to
        // black, before previewAlpha is applied.
        float width = cfg != null && cfg.lineThickness > 0f ? cfg.lineThickness : 2f;
        Color colour = cfg != null && cfg.lineColor.a > 0f ? cfg.lineColor : Color.black;
        colour.a = previewAlpha;

        linePreview.startWidth = width;
        linePreview.endWidth = width;
        linePreview.startColor = colour;
        linePreview.endColor = colour;
    }
}
