using UnityEngine;

/// <summary>
/// Hands out the sorting orders of new objects on the "Shapes" layer and arranges an object
/// against the others (front, up, down, back). The arranging is written by issue #6.
/// </summary>
public class SortingManager : MonoBehaviour
{
    public static SortingManager Instance { get; private set; }

    private int nextSortingOrder = 1;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Each call returns a higher order than the one before, so a new object sits above the
    /// objects placed before it.
    /// </summary>
    public int GetNextSortingOrder()
    {
        return nextSortingOrder++;
    }

    public void MoveToFront(GameObject target)
    {
        throw new System.NotImplementedException("#6");
    }

    public void MoveUp(GameObject target)
    {
        throw new System.NotImplementedException("#6");
    }

    public void MoveDown(GameObject target)
    {
        throw new System.NotImplementedException("#6");
    }

    public void MoveToBack(GameObject target)
    {
        throw new System.NotImplementedException("#6");
    }
}
