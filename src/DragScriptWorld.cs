using UnityEngine;

/// <summary>
/// Added to a dimension's label by DimensionTool so the label can be dragged in world space.
/// DimensionScript puts the label back at the middle of its line every LateUpdate, so nothing
/// calls into this component.
/// </summary>
public class DragScriptWorld : MonoBehaviour
{
}
