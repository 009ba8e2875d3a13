using UnityEngine;

/// <summary>
/// On a dimension's label: the invisible Area rectangle laid over the label. Moving the label is
/// written by issue #6.
/// </summary>
public class MoveObject : MonoBehaviour
{
    public GameObject Area;
}
