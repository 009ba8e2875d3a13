using UnityEngine;

/// <summary>
/// On a dimension's label: the invisible Area rectangle laid over the label. DimensionTool and
/// DimensionScript place and size the Area together with the label.
/// </summary>
public class MoveObject : MonoBehaviour
{
    public GameObject Area;
}
