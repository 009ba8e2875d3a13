using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A channel (ACO) drain: the wrapper graphic, its transform box and the Point chamber that runs
/// attach to.
/// </summary>
public class AcoScript : MonoBehaviour
{
    [Header("Connection Point")]
    public ChamberProperties Point;
    public GameObject PointArea;

    [Header("Visuals")]
    public Graphic graphic;
    public GameObject transformBox;

    /// <summary>Makes the Point chamber visible (it may start inactive).</summary>
    public void EnsurePointVisible()
    {
        if (Point != null && !Point.gameObject.activeSelf)
            Point.gameObject.SetActive(true);
    }
}
