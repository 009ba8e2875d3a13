/*
 * Snaps the road that parents this point onto another SnapPoint collider within checkRadius. While
 * CheckSnap is set, each frame scans overlapping 2D colliders, and a match moves the parent so
 * this point sits on the other one, marks the road snapped and registers this point on it. Only
 * the road RoadTool currently holds is moved.
 */
using UnityEngine;

public class SnapPointScript : MonoBehaviour
{
    private RoadTool RT;
    private RoadScript RoadScript;
    public float checkRadius = 1f;
    public GameObject ColliderOBJ;
    public bool CheckSnap;

    void Start()
    {
        RT = FindFirstObjectByType<RoadTool>();
        RoadScript = transform.parent.GetComponent<RoadScript>();
        CheckSnap = true;
    }

    void Update()
    {
        if (CheckSnap)
        {
            Collider2D[] snapPointHit = Physics2D.OverlapCircleAll(transform.position, checkRadius);

            foreach (Collider2D col in snapPointHit)
            {
                // Once isSnapped is set, later hits in the same scan are ignored.
                if (col.CompareTag("SnapPoint") && col.gameObject != this.gameObject && !RoadScript.isSnapped)
                {
                    ColliderOBJ = col.gameObject;
                    SnapToObject();
                }
            }
        }
    }

    void SnapToObject()
    {
        if (ColliderOBJ != null && RT.RoadObj == transform.parent.gameObject)
        {
            CheckSnap = false;
            RoadScript.isSnapped = true;
            if (!RoadScript.SnapPoints.Contains(this))
                RoadScript.SnapPoints.Add(this);

            // Parent at (5,0) and point at (6,0) give offset (-1,0); another point at (10,2) puts
            // the parent at (9,2), leaving this point on (10,2).
            Vector3 offset = transform.parent.position - transform.position;
            Vector3 newRoadPosition = ColliderOBJ.transform.position + offset;
            transform.parent.transform.position = newRoadPosition;

            // While placing, RoadTool keeps the new position as its target; otherwise dragging
            // stops.
            if (RT.isPlacingRoad)
            {
                RT.canMove = false;
                RT.TargetPos = newRoadPosition;
            }
            else
            {
                
                RoadScript.Dragging = false;
                
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, checkRadius);
    }
}
