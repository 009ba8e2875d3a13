using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Hands out the sorting orders of new objects on the "Shapes" layer and arranges an object
/// against the others (front, up, down, back).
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

    /// <summary>
    /// Puts target above every other object on the layer.
    /// </summary>
    public void MoveToFront(GameObject target)
    {
        List<GameObject> stack = GetStack(target);
        if (stack == null) return;
        stack.Remove(target);
        stack.Add(target);
        Reorder(stack);
    }

    /// <summary>
    /// Swaps target with the object just above it.
    /// </summary>
    public void MoveUp(GameObject target)
    {
        List<GameObject> stack = GetStack(target);
        if (stack == null) return;
        int index = stack.IndexOf(target);
        if (index >= stack.Count - 1) return;
        stack[index] = stack[index + 1];
        stack[index + 1] = target;
        Reorder(stack);
    }

    /// <summary>
    /// Swaps target with the object just below it.
    /// </summary>
    public void MoveDown(GameObject target)
    {
        List<GameObject> stack = GetStack(target);
        if (stack == null) return;
        int index = stack.IndexOf(target);
        if (index <= 0) return;
        stack[index] = stack[index - 1];
        stack[index - 1] = target;
        Reorder(stack);
    }

    /// <summary>
    /// Puts target below every other object on the layer.
    /// </summary>
    public void MoveToBack(GameObject target)
    {
        List<GameObject> stack = GetStack(target);
        if (stack == null) return;
        stack.Remove(target);
        stack.Insert(0, target);
        Reorder(stack);
    }

    /// <summary>
    /// Every object sorted on the "Shapes" layer (shapes and assets, line shapes, plots and
    /// pictures), lowest order first; null when target is not one of them. Equal orders keep
    /// the order in which the objects were found.
    /// </summary>
    List<GameObject> GetStack(GameObject target)
    {
        if (target == null || GetOrder(target) == null) return null;

        List<KeyValuePair<GameObject, int>> found = new List<KeyValuePair<GameObject, int>>();
        foreach (ShapeScript s in FindObjectsByType<ShapeScript>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            found.Add(new KeyValuePair<GameObject, int>(s.gameObject, s.sortingOrder));
        foreach (LineDrawController l in FindObjectsByType<LineDrawController>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            found.Add(new KeyValuePair<GameObject, int>(l.gameObject, l.sortingOrder));
        foreach (LineGenerator g in FindObjectsByType<LineGenerator>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            found.Add(new KeyValuePair<GameObject, int>(g.gameObject, g.sortingOrder));
        foreach (InsertedImageScript i in FindObjectsByType<InsertedImageScript>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            found.Add(new KeyValuePair<GameObject, int>(i.gameObject, i.sortingOrder));

        List<GameObject> stack = found.Select((kv, n) => new { kv.Key, kv.Value, n })
            .OrderBy(e => e.Value).ThenBy(e => e.n).Select(e => e.Key).Distinct().ToList();
        return stack.Contains(target) ? stack : null;
    }

    /// <summary>
    /// Gives the stack the orders 1, 2, 3 ... from the bottom up, and new objects the next one.
    /// </summary>
    void Reorder(List<GameObject> stack)
    {
        for (int i = 0; i < stack.Count; i++)
            ApplyOrder(stack[i], i + 1);
        nextSortingOrder = Mathf.Max(nextSortingOrder, stack.Count + 1);
    }

    static int? GetOrder(GameObject go)
    {
        ShapeScript s = go.GetComponent<ShapeScript>();
        if (s != null) return s.sortingOrder;
        LineDrawController l = go.GetComponent<LineDrawController>();
        if (l != null) return l.sortingOrder;
        LineGenerator g = go.GetComponent<LineGenerator>();
        if (g != null) return g.sortingOrder;
        InsertedImageScript i = go.GetComponent<InsertedImageScript>();
        if (i != null) return i.sortingOrder;
        return null;
    }

    static void ApplyOrder(GameObject go, int order)
    {
        ShapeScript s = go.GetComponent<ShapeScript>();
        if (s != null) { s.ApplySorting(order); return; }
        LineDrawController l = go.GetComponent<LineDrawController>();
        if (l != null) { l.ApplySorting(order); return; }
        LineGenerator g = go.GetComponent<LineGenerator>();
        if (g != null) { g.ApplySorting(order); return; }
        InsertedImageScript i = go.GetComponent<InsertedImageScript>();
        if (i != null) i.ApplySorting(order);
    }
}
