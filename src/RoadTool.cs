using UnityEngine;

/// <summary>
/// Places road pieces (straight, bends, T junction, crossroads) in three surface styles, holds
/// the piece being placed or dragged, and swaps a piece to another style. Placing, unsnapping and
/// restyling are written by issue #7.
/// </summary>
public class RoadTool : MonoBehaviour
{
    [Header("Parent")]
    public Transform RoadParent;

    [Header("Tarmac")]
    public GameObject Straight_Road_T;
    public GameObject Bend_90_Road_T;
    public GameObject Bend_45_Road_T;
    public GameObject T_Junction_Road_T;
    public GameObject Cross_Intersection_Road_T;

    [Header("Default")]
    public GameObject Straight_Road_D;
    public GameObject Bend_90_Road_D;
    public GameObject Bend_45_Road_D;
    public GameObject T_Junction_Road_D;
    public GameObject Cross_Intersection_Road_D;

    [Header("Brick")]
    public GameObject Straight_Road_B;
    public GameObject Bend_90_Road_B;
    public GameObject Bend_45_Road_B;
    public GameObject T_Junction_Road_B;
    public GameObject Cross_Intersection_Road_B;

    [Header("State")]
    public GameObject RoadObj;
    public bool isPlacingRoad;
    public bool canMove;
    public Vector3 TargetPos;

    /// <summary>
    /// Releases the held road from the snap point it sits on.
    /// </summary>
    public void UnSnapRoad(bool byDistance)
    {
        throw new System.NotImplementedException("#7");
    }

    /// <summary>
    /// Replaces road with the same piece in style and returns the new piece.
    /// </summary>
    public GameObject ChangeRoadStyle(GameObject road, RoadToolSelector.RoadStyle style)
    {
        throw new System.NotImplementedException("#7");
    }
}
