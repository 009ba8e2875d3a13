/*
 * Draws a freehand polyline while the left mouse button is held, taking each point from the world
 * cursor's position instead of the raw mouse. A press clears the list and starts a new stroke.
 * Each frame the button stays down appends one point and copies the whole list into a LineRenderer
 * that Start adds at runtime.
 */
using UnityEngine;
using System.Collections.Generic;

public class LineDrawer : MonoBehaviour
{
    public Material lineMaterial; 

    private LineRenderer lineRenderer;
    private List<Vector3> linePositions;
    private GridManager grid;
    private CursorManager cursor;

    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        cursor = FindFirstObjectByType<CursorManager>();
        // The renderer is created here rather than in the scene, so lineMaterial must already be
        // set when Start runs.
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.material = lineMaterial;
        lineRenderer.startWidth = 2f;
        lineRenderer.endWidth = 2f; 
        linePositions = new List<Vector3>();
    }

    void Update()
    {
        HandleInput();
    }

    void HandleInput()
    {
        if (Input.GetMouseButtonDown(0)) 
        {
            StartDrawing();
        }
        else if (Input.GetMouseButton(0)) 
        {
            ContinueDrawing();
        }
        else if (Input.GetMouseButtonUp(0)) 
        {
            StopDrawing();
        }
    }

    void StartDrawing()
    {
        Vector3 pos = GetMousePosition(); 
        linePositions.Clear();
        linePositions.Add(pos);
        lineRenderer.positionCount = linePositions.Count;
        lineRenderer.SetPositions(linePositions.ToArray()); 
    }

    void ContinueDrawing()
    {
        Vector3 pos = GetMousePosition();
        // A point is added every held frame even if the cursor has not moved, so holding still
        // adds repeated points.
        linePositions.Add(pos);

        lineRenderer.positionCount = linePositions.Count;
        lineRenderer.SetPositions(linePositions.ToArray());
    }

    void StopDrawing()
    {
    }

    Vector3 GetMousePosition()
    {
        return cursor.worldCursor.transform.position;
    }
}
