/*
 * Drives a layer-visibility panel. Each switch object holds an off child at index 0 and an on
 * child at index 1, and the on child's activeSelf is the only stored toggle state. Toggle methods
 * read a switch, flip it, and set the active flag of the matching containers on the tools reached
 * through app. Group toggles also force their sub-switches to the new value. The reset methods
 * force switches and containers on, and AutoArrangeTabs stacks the three tab panels to fit their
 * active rows.
 */
using UnityEngine;

public class LayerScript : MonoBehaviour
{
    /// <summary>
    /// Tools are reached through this hub; most methods null-check each tool, but ToggleChamberRefs
    /// and ToggleLineRefs need app.drainageTool assigned.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    /// <summary>
    /// The three layer panels are expected under one parent, since AutoArrangeTabs measures only
    /// DrainageLayers' parent for all widths; StackBg receives their summed height.
    /// </summary>
    [Header("Layers/Tabs")]
    public RectTransform DrainageLayers;
    public RectTransform EnvironmentLayers;
    public RectTransform TextLayers;
    public RectTransform StackBg;

    /// <summary>
    /// Every switch needs at least two children, off then on; a null or smaller switch is ignored
    /// on write and reads as off.
    /// </summary>
    [Header("Drainage switches")]
    public GameObject DrainageSwitch;
    public GameObject ChamberSwitch;
    public GameObject LineSwitch;

    [Header("Environment switches")]
    public GameObject EnvironmentSwitch;
    public GameObject PlotsSwitch;
    public GameObject RoadsSwitch;
    public GameObject ShapesSwitch;
    public GameObject LinesShapeSwitch;
    public GameObject BackgroundRefSwitch;

    [Header("Text switches")]
    public GameObject TextSwitch;
    public GameObject ChamberReferencesSwitch;
    public GameObject LineReferencesSwitch;
    public GameObject LineLabelsSwitch;
    public GameObject TextBoxSwitch;
    public GameObject DimensionSwitch;

    /// <summary>
    /// Heights count only active rows, so after rows are shown or hidden, AutoArrangeTabs must be
    /// called again for the stack to match.
    /// </summary>
    void Start()
    {
        AutoArrangeTabs();
    }

    private void SetSwitchState(GameObject switchObj, bool on)
    {
        if (switchObj == null || switchObj.transform.childCount < 2) return;

        var offState = switchObj.transform.GetChild(0).gameObject;
        var onState = switchObj.transform.GetChild(1).gameObject;

        // Exactly one is active
        offState.SetActive(!on);
        onState.SetActive(on);
    }

    /// <summary>
    /// A missing switch reads false, so its toggle always turns the linked container on; for
    /// example, with ChamberSwitch unset, every ToggleChambers call activates dotparent.
    /// </summary>
    private bool GetSwitchState(GameObject switchObj)
    {
        if (switchObj == null || switchObj.transform.childCount < 2) return false;
        var onState = switchObj.transform.GetChild(1).gameObject;
        return onState.activeSelf; // true if “on”
    }

    /// <summary>
    /// Forces every switch and every layer container on. The reference image is activated only when
    /// it has a texture, so an empty overlay stays hidden.
    /// </summary>
    public void ResetLayerToggles()
    {
        // UI switches
        SetSwitchState(DrainageSwitch, true);
        SetSwitchState(ChamberSwitch, true);
        SetSwitchState(LineSwitch, true);
        SetSwitchState(EnvironmentSwitch, true);
        SetSwitchState(PlotsSwitch, true);
        SetSwitchState(RoadsSwitch, true);
        SetSwitchState(ShapesSwitch, true);
        SetSwitchState(LinesShapeSwitch, true);
        SetSwitchState(BackgroundRefSwitch, true);
        SetSwitchState(TextSwitch, true);
        SetSwitchState(ChamberReferencesSwitch, true);
        SetSwitchState(LineReferencesSwitch, true);
        SetSwitchState(LineLabelsSwitch, true);
        SetSwitchState(TextBoxSwitch, true);
        SetSwitchState(DimensionSwitch, true);

        // Drainage
        if (app.drainageTool != null)
        {
            app.drainageTool.dotparent.gameObject.SetActive(true);
            app.drainageTool.lineparent.gameObject.SetActive(true);
            app.drainageTool.DefectParent.gameObject.SetActive(true);
        }

        // Shapes
        if (app.shapeTool != null)
        {
            // Shapes are shown and hidden through the parent of SquareParent, here and in
            // ToggleShapes and ToggleAllEnvironment.
            app.shapeTool.SquareParent.transform.parent.gameObject.SetActive(true);
            app.shapeTool.LineParent.gameObject.SetActive(true);
            app.shapeTool.TextParent.gameObject.SetActive(true);
        }

        // Plots
        if (app.plotTool != null)
        {
            app.plotTool.ParentPlots.gameObject.SetActive(true);
        }

        // Roads
        if (app.roadTool != null)
        {
            app.roadTool.RoadParent.gameObject.SetActive(true);
        }

        // Foliage
        if (app.assetTool != null)
        {
            // Foliage has no switch of its own; only this reset and ToggleAllEnvironment change
            // it.
            app.assetTool.foliageParent.transform.parent.gameObject.SetActive(true);
        }

        // Reference Image
        if (app.drawingManager != null &&
            app.drawingManager.overlayImage != null &&
            app.drawingManager.overlayImage.texture != null)
        {
            app.drawingManager.overlayImage.gameObject.SetActive(true);
        }

        // Dimensions
        if (app.dimTool != null)
        {
            app.dimTool.DimensionParent.gameObject.SetActive(true);       
        }
    }

    /// <summary>
    /// Turns only the drainage switches and containers back on, leaving the environment and text
    /// layers as they are.
    /// </summary>
    public void ResetDrainageToggle()
    {
        SetSwitchState(DrainageSwitch, true);
        SetSwitchState(ChamberSwitch, true);
        SetSwitchState(LineSwitch, true);

        if (app.drainageTool != null)
        {
            app.drainageTool.dotparent.gameObject.SetActive(true);
            app.drainageTool.lineparent.gameObject.SetActive(true);
            app.drainageTool.DefectParent.gameObject.SetActive(true);
        }
    }

    public void AutoArrangeTabs()
    {
        SetHeightBasedOnChildren(DrainageLayers);
        SetHeightBasedOnChildren(EnvironmentLayers);
        SetHeightBasedOnChildren(TextLayers);

        RectTransform parentRT = DrainageLayers.transform.parent.GetComponent<RectTransform>();

        // Set the position of the drainage layers
        DrainageLayers.transform.localPosition = new Vector2(0, 0);

        // Set the size of the drainage layers
        DrainageLayers.sizeDelta = new Vector2(parentRT.rect.width, DrainageLayers.sizeDelta.y);

        // Adjust the position of the drainage layers so they fit within the parent's bounds
        float widthDifference = parentRT.rect.width - DrainageLayers.sizeDelta.x;
        // sizeDelta.x was just set to the parent's width, so widthDifference works out to 0 and
        // each panel sits at x = 0; for example, a parent width of 300 gives sizeDelta.x 300 and
        // an offset of 0.
        DrainageLayers.transform.localPosition = new Vector2(-widthDifference, 0);

        // Store the initial Y position of the drainage layers for spacing
        float initialY = DrainageLayers.sizeDelta.y;

        // Set the size and position of the environment layers below the drainage layers
        EnvironmentLayers.sizeDelta = new Vector2(parentRT.rect.width, EnvironmentLayers.sizeDelta.y);
        widthDifference = parentRT.rect.width - EnvironmentLayers.sizeDelta.x;
        EnvironmentLayers.transform.localPosition = new Vector2(-widthDifference, -initialY);

        // Store the Y position after placing the environment layers
        float envY = EnvironmentLayers.sizeDelta.y;

        // Set the size and position of the text layers below the environment layers
        TextLayers.sizeDelta = new Vector2(parentRT.rect.width, TextLayers.sizeDelta.y);
        widthDifference = parentRT.rect.width - TextLayers.sizeDelta.x;
        TextLayers.transform.localPosition = new Vector2(-widthDifference, -(initialY + envY));

        // Now set the height of the StackBg based on the total heights
        StackBg.sizeDelta = new Vector2(StackBg.sizeDelta.x, DrainageLayers.sizeDelta.y + EnvironmentLayers.sizeDelta.y + TextLayers.sizeDelta.y);
    }

    /// <summary>
    /// Sums rect.height of the direct children whose own activeSelf is true, with no spacing or
    /// padding; an empty or all-inactive layer gets height 0. The foreach casts each child to
    /// RectTransform, so every child must have one.
    /// </summary>
    private void SetHeightBasedOnChildren(RectTransform layer)
    {
        float totalHeight = 0f;

        // Loop through all children and accumulate their heights
        foreach (RectTransform child in layer.transform)
        {
            if (child.gameObject.activeSelf)  // Only consider active children
            {
                totalHeight += child.rect.height;  // Add the height of each child
            }
        }

        // Set the layer's height to the accumulated total height of its children
        layer.sizeDelta = new Vector2(layer.sizeDelta.x, totalHeight);
    }

    // DRAINAGE
    public void ToggleAllDrainage()
    {
        // DefectParent is not changed here, unlike in the reset methods.
        bool isOn = GetSwitchState(DrainageSwitch);
        SetSwitchState(DrainageSwitch, !isOn);
        bool newState = !isOn;

        if (app.drainageTool != null)
        {
            app.drainageTool.dotparent.gameObject.SetActive(newState);
            app.drainageTool.lineparent.gameObject.SetActive(newState);

            // Extra hook: when turning lines ON, rebuild overlays
            if (newState)
            {
                // Passing true includes line controllers on inactive objects, so every line under
                // lineparent is rebuilt.
                foreach (lineController lc in app.drainageTool.lineparent.GetComponentsInChildren<lineController>(true))
                {
                    lc.RebuildOverlays();
                }
            }
        }

        // Sub-switches follow the group whatever each was before; for example, Chamber off and
        // Line on both become on when the group turns on.
        SetSwitchState(ChamberSwitch, newState);
        SetSwitchState(LineSwitch, newState);
    }

    public void ToggleChambers()
    {
        // Only this switch flips. DrainageSwitch keeps its state, so the next ToggleAllDrainage
        // inverts from DrainageSwitch's on child, not from the sub-switches.
        bool isOn = GetSwitchState(ChamberSwitch);
        SetSwitchState(ChamberSwitch, !isOn);

        if (app.drainageTool != null)
            app.drainageTool.dotparent.gameObject.SetActive(!isOn);
    }

    public void ToggleLines()
    {
        bool isOn = GetSwitchState(LineSwitch);
        SetSwitchState(LineSwitch, !isOn);

        if (app.drainageTool != null)
        {
            app.drainageTool.lineparent.gameObject.SetActive(!isOn);

            // Same idea: if we’re turning lines ON here, rebuild overlays
            if (!isOn)
            {
                foreach (lineController lc in app.drainageTool.lineparent.GetComponentsInChildren<lineController>(true))
                {
                    lc.RebuildOverlays();
                }
            }
        }
    }

    // ENVIRONMENT
    public void ToggleAllEnvironment()
    {
        bool isOn = GetSwitchState(EnvironmentSwitch);
        SetSwitchState(EnvironmentSwitch, !isOn);

        bool newState = !isOn;
        SetSwitchState(PlotsSwitch, newState);
        SetSwitchState(RoadsSwitch, newState);
        SetSwitchState(ShapesSwitch, newState);
        SetSwitchState(LinesShapeSwitch, newState);
        SetSwitchState(BackgroundRefSwitch, newState);

        if (app.roadTool != null)
            app.roadTool.RoadParent.gameObject.SetActive(newState);

        // All four tools must exist or none of the layers below changes, while the switches
        // above have already flipped.
        if (app.shapeTool != null && app.plotTool != null && app.assetTool != null && app.drawingManager != null)
        {
            // Roads are handled above, outside this check.
            app.shapeTool.SquareParent.transform.parent.gameObject.SetActive(newState);
            app.shapeTool.LineParent.gameObject.SetActive(newState);
            app.plotTool.ParentPlots.gameObject.SetActive(newState);
            app.assetTool.foliageParent.transform.parent.gameObject.SetActive(newState);

            // Handle overlayImage specially: only turn it on if there is an image texture
            if (app.drawingManager.overlayImage.texture != null)
            {
                app.drawingManager.overlayImage.gameObject.SetActive(newState);
            } 
        }
    }

    /// <summary>
    /// Each single environment toggle flips only its own switch and container; EnvironmentSwitch is
    /// unchanged, and a missing tool still flips the switch.
    /// </summary>
    public void TogglePlots()
    {
        bool isOn = GetSwitchState(PlotsSwitch);
        SetSwitchState(PlotsSwitch, !isOn);

        if (app.plotTool != null)
            app.plotTool.ParentPlots.gameObject.SetActive(!isOn);
    }

    public void ToggleRoads()
    {
        bool isOn = GetSwitchState(RoadsSwitch);
        SetSwitchState(RoadsSwitch, !isOn);

        if (app.roadTool != null)
            app.roadTool.RoadParent.gameObject.SetActive(!isOn);
    }

    public void ToggleShapes()
    {
        bool isOn = GetSwitchState(ShapesSwitch);
        SetSwitchState(ShapesSwitch, !isOn);

        if (app.shapeTool != null)
            app.shapeTool.SquareParent.transform.parent.gameObject.SetActive(!isOn);
    }

    public void ToggleShapeLines()
    {
        bool isOn = GetSwitchState(LinesShapeSwitch);
        SetSwitchState(LinesShapeSwitch, !isOn);

        if (app.shapeTool != null)
            app.shapeTool.LineParent.gameObject.SetActive(!isOn);
    }

    /// <summary>
    /// Without a texture, only the switch flips and the image object keeps its current active
    /// state.
    /// </summary>
    public void ToggleReferenceImage()
    {
        bool isOn = GetSwitchState(BackgroundRefSwitch);
        SetSwitchState(BackgroundRefSwitch, !isOn);

        if (app.drawingManager != null &&
            app.drawingManager.overlayImage != null &&
            app.drawingManager.overlayImage.texture != null)
        {
            app.drawingManager.overlayImage.gameObject.SetActive(!isOn);
        }
    }
    // TEXT
    public void ToggleAllText()
    {
        // Sets the five text switches to the group's new value. Then, only when shapeTool,
        // drainageTool and dimTool all exist, it applies that value to chamber references, line
        // overlays, defect labels, shape texts and dimensions.
        bool isOn = GetSwitchState(TextSwitch);
        SetSwitchState(TextSwitch, !isOn);

        bool newState = !isOn;
        SetSwitchState(ChamberReferencesSwitch, newState);
        SetSwitchState(LineReferencesSwitch, newState);
        SetSwitchState(LineLabelsSwitch, newState);
        SetSwitchState(TextBoxSwitch, newState);
        SetSwitchState(DimensionSwitch, newState);

        if (app.shapeTool != null && app.drainageTool != null && app.dimTool != null)
        {
            // Chamber refs (show only if text layer is on AND the ref has text)
            foreach (Transform parent in app.drainageTool.dotparent)
            {
                if (!parent) continue;

                // Checks the chamber object itself, then its descendants, for ChamberProperties.
                var chamberProps = parent.GetComponent<ChamberProperties>() ??
                                   parent.GetComponentInChildren<ChamberProperties>();
                if (chamberProps != null && chamberProps.ReferenceText != null)
                {
                    // Either field having text is enough: with an empty reference and an IL of
                    // 1.2, turning text on shows the reference, while with both fields empty it
                    // stays hidden even when turning on.
                    bool hasContent = !string.IsNullOrEmpty(chamberProps.ReferenceInputField.text) ||
                                      !string.IsNullOrEmpty(chamberProps.ILInputField.text);

                    chamberProps.ReferenceText.gameObject.SetActive(newState && hasContent);
                }
            }

            // Line overlays (ref + label)
            foreach (AddOverlayToLineRenderer addOverlay in app.drainageTool.lineparent.GetComponentsInChildren<AddOverlayToLineRenderer>(true))
            {
                // Each line's overlays, including those on inactive objects, take the group value.
                addOverlay.SetOverlaysActive(newState);
            }

            // Drainage debris labels
            app.drainageTool.DefectParent.gameObject.SetActive(newState);

            // Shape texts
            app.shapeTool.TextParent.gameObject.SetActive(newState);

            // Dimensions
            app.dimTool.DimensionParent.gameObject.SetActive(newState);
        }
    }

    /// <summary>
    /// Shows chamber references only when switching to on and the chamber has reference or IL text;
    /// switching off hides every reference found.
    /// </summary>
    public void ToggleChamberRefs()
    {
        bool isOn = GetSwitchState(ChamberReferencesSwitch);
        SetSwitchState(ChamberReferencesSwitch, !isOn);

        foreach (Transform parent in app.drainageTool.dotparent)
        {
            if (!parent) continue;

            var chamberProps = parent.GetComponent<ChamberProperties>() ??
                               parent.GetComponentInChildren<ChamberProperties>();
            if (chamberProps != null && chamberProps.ReferenceText != null)
            {
                bool hasContent = !string.IsNullOrEmpty(chamberProps.ReferenceInputField.text) ||
                                  !string.IsNullOrEmpty(chamberProps.ILInputField.text);

                chamberProps.ReferenceText.gameObject.SetActive(!isOn && hasContent);
            }
        }
    }

    public void ToggleLineRefs()
    {
        // The new state is computed once and applied to every bound reference.
        // GetComponentInChildren is called without includeInactive, so a line that is inactive in
        // the hierarchy, for example while lineparent is hidden, yields no OverlayLine and keeps
        // its reference state.
        bool refState = !GetSwitchState(LineReferencesSwitch);
        SetSwitchState(LineReferencesSwitch, refState);

        foreach (lineController lc in app.drainageTool.lineparent.GetComponentsInChildren<lineController>(true))
        {
            OverlayLine overlayLine = lc.GetComponentInChildren<OverlayLine>();
            if (overlayLine == null)
                continue;

            // Only lines with a bound reference are affected
            if (overlayLine.BindedRef != null)
            {
                overlayLine.BindedRef.SetActive(refState);
            }
        }
    }

    /// <summary>
    /// Line labels are shown through DefectParent, the same object that ToggleAllText and both
    /// reset methods activate.
    /// </summary>
    public void ToggleLineLabels()
    {
        bool isOn = GetSwitchState(LineLabelsSwitch);
        SetSwitchState(LineLabelsSwitch, !isOn);

        if (app.drainageTool != null)
            app.drainageTool.DefectParent.gameObject.SetActive(!isOn);
    }

    /// <summary>
    /// TextBox and Dimensions follow the same flip pattern for the shape text parent and the
    /// dimension parent; each leaves TextSwitch unchanged.
    /// </summary>
    public void TextBox()
    {
        bool isOn = GetSwitchState(TextBoxSwitch);
        SetSwitchState(TextBoxSwitch, !isOn);

        if (app.shapeTool != null)
            app.shapeTool.TextParent.gameObject.SetActive(!isOn);
    }

    public void Dimensions()
    {
        bool isOn = GetSwitchState(DimensionSwitch);
        SetSwitchState(DimensionSwitch, !isOn);

        if (app.dimTool != null)
            app.dimTool.DimensionParent.gameObject.SetActive(!isOn);
    }
}
