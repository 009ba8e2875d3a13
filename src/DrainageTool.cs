using UnityEngine;

/// <summary>
/// The drainage tool of a drawing canvas: places chambers and draws runs between them, branches,
/// blind connections, connect-pipe and insert-node modes. Holds the parents of chambers, runs and
/// labels, the style library and the sewer colours.
/// </summary>
public class DrainageTool : MonoBehaviour
{
    [Header("Placement")]
    public DrainPlan.PlacementType placementType = DrainPlan.PlacementType.None;
    public DrainPlan.StyleLibrary styleLibrary;

    [Header("Parents")]
    public Transform dotparent;
    public Transform lineparent;
    public Transform DefectParent;

    [Header("Sewer Colours")]
    public Color FoulColour;
    public Color StormColour;
    public Color CombinedColour;

    [Header("Nodes")]
    public ChamberProperties currentNode;
    public ChamberProperties previousNode;
    public ChamberProperties branchedNode;
    public bool NodeHovering;
    public bool Branch;

    [Header("Lines")]
    public lineController CurrentLine;
    public lineController CoreLine;

    [Header("Overlay Hover")]
    public OverlayLine FocusedOverlay;
    public OverlayLine hoveredOverlayLine;
    public bool isoverlayhover;

    [Header("Connect Pipe")]
    public ChamberProperties connectFrom;
    public ChamberProperties connectPipeBlindPivot;
    public bool connectPipeLineHovering;
    public Vector3 connectPipeHoverPoint;
    public bool wasConnectPipeBeforeBlind;

    [Header("Insert Node")]
    public OverlayLine insertNodeHoveredOverlay;
    public bool insertNodeLineHovering;
    public Vector3 insertNodeHoverPoint;
    public bool hasInsertNodeLineConfig;
    public DrainPlan.DrainConfig insertNodeCurrentConfig;

    // ── Placement and runs (issue #4) ─────────────────────────────────────

    public ChamberProperties CreateNode(Vector3 position, DrainPlan.DrainConfig config)
    {
        throw new System.NotImplementedException("#4");
    }

    public void StartNodePlacement(DrainPlan.RunPreset preset)
    {
        throw new System.NotImplementedException("#4");
    }

    public void MakeNodeConnectionPoint(ChamberProperties chamber)
    {
        throw new System.NotImplementedException("#4");
    }

    public void CreateBlindConnection(OverlayLine overlay, Vector3 logicalPosition, int laneIndex)
    {
        throw new System.NotImplementedException("#4");
    }
}
