using UnityEngine;

/// <summary>
/// Added to a dimension's label by DimensionTool so the label can be dragged in world space.
/// The dragging is written by issue #6.
/// </summary>
public class DragScriptWorld : MonoBehaviour
{
}
