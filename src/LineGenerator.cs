using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TriangleNet;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;
using SaveBuildManagerNamespace; 

#if UNITY_EDITOR
using UnityEditor; 
#endif

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class LineGenerator : MonoBehaviour
{

    [Header("Unique Code")]
    public string code;
    [Header("")]
    public LineRenderer LR;
    public List<GameObject> Points;
    public Material material;
    public Mesh mesh;
    public GameObject meshObject;
    public LineRenderer ghostlinerenderer;
    [Header("")]
    public Material default_outline;
    public Material dashed_outline;
    public Material dotted_outline;
    private PlotTool plottool;
    private CursorManager cursorManager;
    private PanScript panScript;
    private Toolbar toolbar;
    private PlotManager plotManager;
    private SaveManager saveManager;
    private InterfaceManager InterfaceManager;
    [Header("")]
    public bool active;
    public bool addMode;
    [Header("")]
    public bool isDefaultOutline;
    public bool isDashedOutline;
    public bool isDottedOutline;
    [Header("")]
    public GameObject RotationButton;
    public Image RotationOrbit;
    private GameObject tempSnapPoint;
    private LineRenderer previewLineRenderer;
    [Header("Sorting")]
    public int sortingOrder = 1;

    [SerializeField] public string prevPlotData;
    [SerializeField] public bool isOutline = true;

    public Material CurrentMaterial;
    public bool KeepMeshColour;

    [SerializeField]
    public bool isRotating = false;
    private Vector3 rotationPivot;
    private float startOffsetAngle;
    private float initialRotation;

    private void Awake()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        panScript     = FindFirstObjectByType<PanScript>();
        toolbar       = FindFirstObjectByType<Toolbar>();
        plottool      = FindFirstObjectByType<PlotTool>();
        plotManager   = FindFirstObjectByType<PlotManager>();
        saveManager   = FindFirstObjectByType<SaveManager>();
        InterfaceManager = FindFirstObjectByType<InterfaceManager>();
        ghostlinerenderer = this.gameObject.transform.parent.gameObject.GetComponent<LineRenderer>();
        previewLineRenderer = this.transform.parent.GetComponent<LineRenderer>();
    }
    private void Start() {
        ghostlinerenderer = this.gameObject.transform.parent.gameObject.GetComponent<LineRenderer>();
        if (plottool.PlotCreate)
        {
            active = true;
        }
        if (Points.Count >= 3)
        {
            GenerateMesh();
        }
        PositionRotationButton();
        PositionRotationOrbit();
        MeshRenderer meshRenderer = GetComponentInChildren<MeshRenderer>(true);
        if (meshRenderer != null && meshRenderer.sharedMaterial != null) {
            CurrentMaterial = new Material(meshRenderer.sharedMaterial);
            KeepMeshColour = true;
        }
        ApplySorting(sortingOrder);
    }

    public void Update() {
        if (addMode)
        {
            HandleAddMode();
        }
        else if (tempSnapPoint != null)
        {
            Destroy(tempSnapPoint);
        }   
    }

    public void AddPoint(GameObject point)
    {
        LR.positionCount++;
        Points.Add(point);

        if (Points.Count >= 3)
        {
            GenerateMesh();
            PositionRotationButton();
            PositionRotationOrbit();
        }

        saveManager.hasUnsavedChanges = true;
    }

    public void GenerateMesh()
    {
        StartCoroutine(GenerateMeshCoroutine(0.0f));
        PositionRotationButton();
        PositionRotationOrbit();
    }

    public void GenerateMeshWithDelay(float delay)
    {
        StartCoroutine(GenerateMeshCoroutine(delay));
    }

    public IEnumerator GenerateMeshCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (Points == null || Points.Count < 3)
        {
            Debug.LogWarning("Not enough points to generate a mesh.");
            if (meshObject != null)
            {
                Destroy(meshObject);
                meshObject = null;
            }
            yield break;
        }

        if (meshObject != null)
        {
            var oldR = meshObject.GetComponent<MeshRenderer>();
            if (oldR != null && oldR.sharedMaterial != null)
            {
                if (CurrentMaterial == null)
                {
                    CurrentMaterial = new Material(oldR.sharedMaterial);
                }
                else
                {
                    CurrentMaterial.CopyPropertiesFromMaterial(oldR.sharedMaterial);
                }
                KeepMeshColour = true;
            }
            Destroy(meshObject);
            meshObject = null;
        }

        meshObject = new GameObject("Mesh");
        meshObject.transform.SetParent(transform, false);
        meshObject.transform.localPosition = Vector3.zero;
        meshObject.transform.localRotation = Quaternion.identity;
        meshObject.transform.localScale = Vector3.one;

        MeshFilter mf = meshObject.AddComponent<MeshFilter>();
        MeshRenderer mr = meshObject.AddComponent<MeshRenderer>();
        MeshCollider mc = meshObject.AddComponent<MeshCollider>();

        Material matToUse;
        if (KeepMeshColour && CurrentMaterial != null)
        {
            matToUse = new Material(CurrentMaterial);
        }
        else
        {
            matToUse = new Material(material);
            CurrentMaterial = new Material(matToUse);
            KeepMeshColour = true;
        }
        mr.material = matToUse;
        mr.sortingLayerName = "Shapes";
        mr.sortingOrder = sortingOrder;
        CurrentMaterial = new Material(matToUse);
        KeepMeshColour = true;

        mesh = new Mesh();
        mesh.name = "Plot Mesh";
        mf.mesh = mesh;

        Vector3[] linePositions = new Vector3[LR.positionCount];
        LR.GetPositions(linePositions);

        if (linePositions.Length < 3)
        {
            Debug.LogWarning("The plot LineRenderer does not contain enough positions.");
            Destroy(meshObject);
            meshObject = null;
            yield break;
        }

        List<Vector3> vertices = new List<Vector3>();
        List<TriangleNet.Geometry.Vertex> triangleVertices = new List<TriangleNet.Geometry.Vertex>();
        List<Vector2> vertices2D = new List<Vector2>();

        foreach (Vector3 pos in linePositions)
        {
            Vector3 local = transform.InverseTransformPoint(pos);
            local.z = 0;
            vertices.Add(local);
            triangleVertices.Add(new TriangleNet.Geometry.Vertex(local.x, local.y));
            vertices2D.Add(new Vector2(local.x, local.y));
        }

        if (PolygonValidation.IsShapeBroken(vertices2D))
        {
            Debug.LogWarning("Shape is broken, self-intersecting, or not fully enclosed. Mesh generation aborted.");
            Destroy(meshObject);
            meshObject = null;
            yield break;
        }

        TriangleNet.Geometry.Polygon polygon = new TriangleNet.Geometry.Polygon();
        foreach (var tri in triangleVertices)
        {
            polygon.Add(tri);
        }
        for (int i = 0; i < triangleVertices.Count - 1; i++)
        {
            polygon.Add(new Segment(triangleVertices[i], triangleVertices[i + 1]));
        }
        polygon.Add(new Segment(triangleVertices[triangleVertices.Count - 1], triangleVertices[0]));

        List<int> triangles = new List<int>();
        bool triSuccess = false;
        try
        {
            triSuccess = PerformTriangulation(polygon, vertices, triangles);
        }
        catch (Exception e)
        {
            Debug.LogError("Mesh generation failed: " + e.Message);
        }

        if (!triSuccess || vertices.Count < 3 || triangles.Count < 3)
        {
            Destroy(meshObject);
            meshObject = null;
            yield break;
        }

        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mc.sharedMesh = null;
        mc.sharedMesh = mesh;
        mc.convex = false;
        meshObject.tag = "Plot";
        meshObject.layer = LayerMask.NameToLayer("Mesh");
        MeshClickHandler handler = GetComponent<MeshClickHandler>();
        if (handler != null)
        {
            handler.lineGenerator = this;
        }
        ApplySorting(sortingOrder);
    }

    public void HideMeshDuringPointDrag()
    {
        if (meshObject != null)
        {
            meshObject.SetActive(false);
        }
    }

    public void RestoreMeshAfterPointDrag()
    {
        if (meshObject != null)
        {
            meshObject.SetActive(true);
        }
        GenerateMesh();
    }

    private bool PerformTriangulation(TriangleNet.Geometry.Polygon polygon, List<Vector3> vertices, List<int> triangles)
    {
        ConstraintOptions constraints = new ConstraintOptions { ConformingDelaunay = true };
        QualityOptions quality = new QualityOptions { MinimumAngle = 25 };
        IMesh mesh = new GenericMesher().Triangulate(polygon, constraints, quality);
        Dictionary<TriangleNet.Geometry.Vertex, int> vertexMap = new Dictionary<TriangleNet.Geometry.Vertex, int>();
        foreach (Triangle tri in mesh.Triangles)
        {
            for (int i = 0; i < 3; i++)
            {
                TriangleNet.Geometry.Vertex v = tri.GetVertex(i);
                if (!vertexMap.ContainsKey(v))
                {
                    vertexMap[v] = vertices.Count;
                    vertices.Add(GetTriangleVertexPosition(v));
                }
                triangles.Add(vertexMap[v]);
            }
        }
        return true;
    }

    private Vector3 GetTriangleVertexPosition(TriangleNet.Geometry.Vertex vertex)
    {
        return new Vector3((float)vertex.X, (float)vertex.Y, 0);
    }

    public void OnDrawGizmos()
    {
        if (mesh != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireMesh(mesh, transform.position, transform.rotation, transform.localScale);
        }
    }

    private void LateUpdate()
    {
        // == Curve Generation ==
        List<Vector3> curvedPositions = LineCurveManager.ProcessCurveLogic(
            points: Points,
            closedLoop: true,
            forOffline: false,
            curveSteps: 20,
            isCurveCheck: go => {
                var comp = go.GetComponent<PlotPointScript>();
                return comp != null && comp.IsCurvePoint;
            }
        );

        LR.positionCount = curvedPositions.Count;
        LR.SetPositions(curvedPositions.ToArray());

        // == Preview Line ==
        LineCurveManager.GeneratePreviewLine(
            Points,
            active,
            cursorManager,
            ghostlinerenderer,
            false,
            20,
            addMode,
            go => {
                var comp = go.GetComponent<PlotPointScript>();
                return comp != null && comp.IsCurvePoint;
            }
        );

        if (Points.Count == 0) {
            Destroy(this.gameObject);
            return;
        }

        if (RotationButton.gameObject.activeSelf) {
            float zoom = panScript.CurrentZoom / 100f;
            float baseSize = 4f;
            RotationButton.GetComponent<RectTransform>().sizeDelta = new Vector2(baseSize * zoom, baseSize * zoom);
            RotationButton.transform.rotation = Quaternion.identity;
        }

        if (isRotating) {
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePos.z = 0;
            float currentAngle = Mathf.Atan2(mousePos.y - rotationPivot.y, mousePos.x - rotationPivot.x) * Mathf.Rad2Deg;
            float adjustedAngle = currentAngle - startOffsetAngle;
            float snapStep = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? 1f : 15f;
            float snappedAngle = Mathf.Round(adjustedAngle / snapStep) * snapStep;
            float rotationDelta = snappedAngle - transform.eulerAngles.z;
            if (Mathf.Abs(rotationDelta) > 0.01f)
            {
                transform.RotateAround(rotationPivot, Vector3.forward, rotationDelta);
            }
            RotationOrbit.fillAmount = Mathf.Abs(snappedAngle % 360) / 360f;
            cursorManager.RotateCursor(currentAngle - 90f);
            
            if (Input.GetMouseButtonDown(0)) {
                StopRotate();
            }
        }
    }

    public Vector3 FindClosestPointToWorldMousePos()
    {
        Vector3 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mouseWorldPosition.z = 0;

        Vector3 closestPoint = Vector3.zero;
        closestPoint.z = 0;

        float closestDistance = float.PositiveInfinity;

        foreach (GameObject point in Points)
        {
            Vector3 pointPosition = point.transform.position;

            float distance = Vector3.Distance(mouseWorldPosition, pointPosition);

            pointPosition.z = 0;

            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPoint = pointPosition;
                closestPoint.z = 0;
            }
        }
        closestPoint.z = 0;
        return closestPoint;
    }

    public bool IsOutline() {
        if (LR.enabled) {
            isOutline = true;
        } else {
            isOutline = false;
        }
        return isOutline;
    }

    public void SetOutLine(bool IsOutLine) {
        if (IsOutLine) {
            LR.enabled = true;
            isOutline = true;
        }
        else {
            LR.enabled = false;
            isOutline = false;
        }
    }

    public string GetOutLineColour()
    {
        return ColorUtility.ToHtmlStringRGB(LR.startColor);
    }

    public string GetInfilColour()
    {
        var meshRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null)
        {
            return ColorUtility.ToHtmlStringRGB(meshRenderer.material.color);
        }
        return "";
    }

    public void SetOutLineColourFromHex(string hexCode)
    {
        if (string.IsNullOrWhiteSpace(hexCode))
        {
            LR.startColor = Color.black;
            LR.endColor = Color.black;
            return;
        }

        string parsedHex = hexCode.StartsWith("#") ? hexCode : "#" + hexCode;
        if (ColorUtility.TryParseHtmlString(parsedHex, out Color col))
        {
            LR.startColor = col;
            LR.endColor = col;
        }
        else
        {
            Debug.LogWarning($"Invalid HEX color code: {parsedHex} — defaulting to black.");
            LR.startColor = Color.black;
            LR.endColor = Color.black;
        }
    }


    public void SetInfilColourAndOpacityFromHex(string hexCode, float opacity)
    {
        if (string.IsNullOrWhiteSpace(hexCode)) return;
        string parsedHex = hexCode.StartsWith("#") ? hexCode : "#" + hexCode;
        if (!ColorUtility.TryParseHtmlString(parsedHex, out Color col))
        {
            Debug.LogError("Invalid color hex: " + hexCode);
            return;
        }
        SetInfil(col, opacity);
    }
    public void SetInfil(Color col, float alpha)
    {
        col.a = Mathf.Clamp01(alpha);
        if (CurrentMaterial == null)
        {
            CurrentMaterial = new Material(material);
        }
        CurrentMaterial.color = col;
        KeepMeshColour = true;

        var meshRenderer = GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null)
        {
            Material newMat = new Material(CurrentMaterial);
            meshRenderer.material = newMat;
            CurrentMaterial = newMat;
        }
    }

    public void SetMaterial(float alpha)
    {
        Color col = material.color;
        col.a = alpha;
        material.color = col;
    }

    public string[] GetOutlineType() {
        List<string> outlineTypes = new List<string>();

        bool hasDefaultOutline = false;
        bool hasDashedOutline = false;
        bool hasDottedOutline = false;

        foreach (Material mat in LR.materials) {
            if (mat.name.Contains("Default")) {
                outlineTypes.Add("Default");
                hasDefaultOutline = true;
            } else if (mat.name.Contains("Dashed")) {
                outlineTypes.Add("Dashed");
                hasDashedOutline = true;
            } else if (mat.name.Contains("Dotted")) {
                outlineTypes.Add("Dotted");
                hasDottedOutline = true;
            }
        }

        isDashedOutline = hasDashedOutline;
        isDottedOutline = hasDottedOutline;
        isDefaultOutline = hasDefaultOutline && !hasDashedOutline && !hasDottedOutline;

        return outlineTypes.ToArray();
    }

    public void SetOutlineTypeFromData(string[] outlineData)
    {
        if (outlineData != null && outlineData.Length > 0)
        {
            foreach (string outline in outlineData)
            {
                if (outline.Contains("Default"))
                {
                    SetDefaultOutline();
                }
                else if (outline.Contains("Dashed"))
                {
                    SetDashedOutline();
                }
                else if (outline.Contains("Dotted"))
                {
                    SetDottedOutline();
                }
            }
        }
        else
        {
            Debug.Log("Outline data is not set or is empty.");
        }
    }

    public void SetDefaultOutline() {
        if (isOutline) {
            LR.enabled = true;
        }
        LR.materials = new[] { default_outline };
        isDefaultOutline = true;
        isDashedOutline = false;
        isDottedOutline = false; 
    }

    public void SetDashedOutline() {
        SetOutlineTypeBy(dashed_outline);
        isDefaultOutline = false;
        isDashedOutline = true;
        isDottedOutline = false;
    }

    public void SetDottedOutline() {
        SetOutlineTypeBy(dotted_outline);
        isDefaultOutline = false;
        isDashedOutline = false;
        isDottedOutline = true;
    }

    private void SetOutlineTypeBy(Material material) {
        if (isOutline) {
            LR.enabled = true;
        }
        LR.materials = new[] { default_outline, material };
    }

    private void PositionRotationButton()
    {
        if (Points != null && Points.Count > 0)
        {
            Vector3 rightmostPoint = Points[0].transform.position;

            foreach (GameObject point in Points)
            {
                Vector3 pointPosition = point.transform.position;
                if (pointPosition.x > rightmostPoint.x)
                {
                    rightmostPoint = pointPosition;
                }
            }
            RotationButton.transform.position = rightmostPoint + Vector3.right * 20;
        }
    }

    public void StartRotate()
    {
        if (isRotating) return;
        isRotating = true;
        if (plotManager != null)
        {
            plotManager.LockPlotOption.SetActive(false);
        }

        Vector3 localCentroid = ComputeCentroidLocal();
        Vector3 pivotWorld = transform.TransformPoint(localCentroid);
        if (RotationOrbit != null) {
            RotationOrbit.transform.localPosition = localCentroid;
        }
        pivotWorld.z = 0;
        rotationPivot = pivotWorld;
        initialRotation = transform.eulerAngles.z;

        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = 0;
        float currentAngle = Mathf.Atan2(mousePos.y - rotationPivot.y, mousePos.x - rotationPivot.x) * Mathf.Rad2Deg;
        startOffsetAngle = currentAngle - initialRotation;

        if (RotationButton != null) {
            RotationButton.SetActive(true);
        }
        if (RotationOrbit != null) {
            RotationOrbit.gameObject.SetActive(true);
        }
        if (panScript != null) {
            panScript.InteractingObj = this.gameObject;
        }
        if (saveManager != null)
        {
            saveManager.hasUnsavedChanges = true;
        }

        if (InterfaceManager != null)
        {
            InterfaceManager.ExitMenu(false);
        }
    }

    public void StopRotate()
    {
        RotationButton.SetActive(false);
        RotationOrbit.gameObject.SetActive(false);
        cursorManager.Default();
        isRotating = false;

        if (panScript.InteractingObj == this.gameObject)
        {
            panScript.InteractingObj = null;
        }
        Debug.Log("[Rotate] Stopped.");
    }

    private Vector3 ComputeCentroidLocal()
    {
        Vector3 sum = Vector3.zero;
        foreach (GameObject point in Points)
        {
            sum += point.transform.localPosition;
        }
        return sum / Points.Count;
    }

    private void PositionRotationOrbit()
    {
        if (mesh != null)
        {
            RotationOrbit.transform.localPosition = new Vector3(0, 0, 0);
        }
    }

    private void HandleAddMode()
    {
        if (Points.Count < 2) return;

        Vector3 mouseWorld = GetMouseWorldPosition();

        Vector3 closestPoint = GetClosestPointOnLine(mouseWorld);
        if (closestPoint != Vector3.zero)
        {
            if (!tempSnapPoint) {
                tempSnapPoint = Instantiate(plottool.PointPrefab, transform);
            }
            tempSnapPoint.SetActive(true);
            tempSnapPoint.GetComponent<Image>().raycastTarget = false;
            tempSnapPoint.transform.position = closestPoint;
            previewLineRenderer.positionCount = 2;
            previewLineRenderer.SetPosition(0, mouseWorld);
            previewLineRenderer.SetPosition(1, closestPoint);

            if (Input.GetMouseButtonDown(0))
            {
                int insertIndex = GetTargetIndex(tempSnapPoint.transform.localPosition);
                InsertPoint(closestPoint, insertIndex);
                previewLineRenderer.positionCount = 0;
            }

            if (Input.GetKeyDown(KeyCode.Return) && tempSnapPoint != null)
            {
                Destroy(tempSnapPoint);
                previewLineRenderer.positionCount = 0;
                foreach (GameObject point in Points) {
                    point.GetComponent<Image>().enabled = true;
                }
                addMode = false;
                saveManager.hasUnsavedChanges = true;
            }
        }
        else {
            if (tempSnapPoint) { 
                Destroy(tempSnapPoint);
            }
        }
    }

    private Vector3 GetClosestPointOnLine(Vector3 mouseWorld)
    {
        Vector3 closest = Vector3.zero;
        float minDist = float.MaxValue;

        for (int i = 0; i < Points.Count - 1; i++)
        {
            Vector3 segA = Points[i].transform.position;
            Vector3 segB = Points[i + 1].transform.position;
            Vector3 pt = ProjectPointOnSegment(mouseWorld, segA, segB);
            float dist = Vector3.Distance(mouseWorld, pt);
            if (dist < minDist)
            {
                minDist = dist;
                closest = pt;
            }
        }

        {
            Vector3 segA = Points[Points.Count - 1].transform.position;
            Vector3 segB = Points[0].transform.position;
            Vector3 pt = ProjectPointOnSegment(mouseWorld, segA, segB);
            if (Vector3.Distance(mouseWorld, pt) < minDist)
            {
                closest = pt;
            }
        }
        return closest;
    }

    private Vector3 ProjectPointOnSegment(Vector3 pt, Vector3 segA, Vector3 segB)
    {
        Vector3 segVec = segB - segA;
        float segLen = segVec.magnitude;
        if (segLen < 0.0001f) return segA;

        Vector3 segDir = segVec / segLen;
        float t = Vector3.Dot(pt - segA, segDir);
        t = Mathf.Clamp(t, 0f, segLen);
        return segA + segDir * t;
    }

    private int GetTargetIndex(Vector3 snapPos)
    {
        int targetIndex = -1;
        float minDist = float.MaxValue;

        for (int i = 0; i < Points.Count - 1; i++)
        {
            Vector3 segA = Points[i].transform.localPosition;
            Vector3 segB = Points[i + 1].transform.localPosition;
            Vector3 projPt = ProjectPointOnSegment(snapPos, segA, segB);
            float dist = Vector2.Distance(new Vector2(snapPos.x, snapPos.y), new Vector2(projPt.x, projPt.y));
            if (dist < minDist)
            {
                minDist = dist;
                targetIndex = i;
            }
        }

        {
            Vector3 segA_last = Points[Points.Count - 1].transform.localPosition;
            Vector3 segB_first = Points[0].transform.localPosition;
            Vector3 projPt = ProjectPointOnSegment(snapPos, segA_last, segB_first);
            float distLastToFirst = Vector2.Distance(new Vector2(snapPos.x, snapPos.y), new Vector2(projPt.x, projPt.y));
            if (distLastToFirst < minDist)
            {
                minDist = distLastToFirst;
                targetIndex = Points.Count - 1;
            }
        }

        if (targetIndex == -1)
        {
            Debug.LogError("Failed to find a valid segment for the snap position.");
            Debug.Log("All point positions (local):");
            for (int i = 0; i < Points.Count; i++)
            {
                Vector3 p = Points[i].transform.localPosition;
                Debug.Log($"Point {i} ({Points[i].name}): {p}");
            }
            return -1;
        }

        int insertIndex = (targetIndex == Points.Count - 1) ? 0 : targetIndex + 1;
        Debug.Log($"Target index for snap position: {insertIndex}");
        return insertIndex;
    }
    
    private void InsertPoint(Vector3 newPos, int insertIndex)
    {
        MeshClickHandler meshClickHandler = this.gameObject.GetComponent<MeshClickHandler>();
        if (saveManager == null || meshClickHandler == null) return;

        string beforeState = SaveBuildManagerNamespace.SaveBuildManager.Instance.SavePlotToJson(this, meshClickHandler);

        GameObject instantiatedPoint = Instantiate(plottool.PointPrefab, transform);
        instantiatedPoint.transform.position = newPos;
        Points.Insert(insertIndex, instantiatedPoint);

        addMode = false;

        if (tempSnapPoint)
        {
            Destroy(tempSnapPoint);
        }

        if (ActionManager.Instance != null && saveManager != null)
        {
            var editPayload = new ActionManager.EditPayload
            {
                oldData = beforeState,
                newData = SaveBuildManagerNamespace.SaveBuildManager.Instance.SavePlotToJson(this, meshClickHandler)
            };
            ActionManager.Instance.AddAction("[Plot] Insert Point", ActionManager.ActionType.Edit, JsonUtility.ToJson(editPayload), "Plot");
        }
    }

    private Vector3 GetMouseWorldPosition()
    {
        Vector3 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mouseWorld.z = 0;

        return mouseWorld;
    }
        
    public string GetOutlineOpacity()
    {
        if (LR != null)
        {
            Color c = LR.startColor;
            return c.a.ToString("0.##");
        }
        return "1";
    }

    public void SetOutlineOpacity(string opacityString)
    {
        if (LR != null)
        {
            float val = 1f;
            if (!string.IsNullOrWhiteSpace(opacityString) && float.TryParse(opacityString, out float parsedOpacity))
            {
                val = Mathf.Clamp01(parsedOpacity);
            }
            Color col1 = LR.startColor;
            Color col2 = LR.endColor;
            col1.a = val;
            col2.a = val;
            LR.startColor = col1;
            LR.endColor = col2;
        }
    }

    public string GetInfilOpacity()
    {
        var meshRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null)
        {
            Color col = meshRenderer.material.color;
            return col.a.ToString("0.##");
        }
        return "1";
    }

    public void SetInfilOpacity(string opacityString)
    {
        if (string.IsNullOrWhiteSpace(opacityString))
            opacityString = "1";
        float val = 1f;
        if (!float.TryParse(opacityString, out val))
            val = 1f;
        val = Mathf.Clamp01(val);

        KeepMeshColour = true;
        GenerateMesh();

        StartCoroutine(SetInfilOpacityDelayed(val));

    }

    private IEnumerator SetInfilOpacityDelayed(float opacity)
    {
        yield return new WaitForEndOfFrame();
        var meshRenderer = this.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer == null || meshRenderer.material == null)
            yield break;
        Color col = meshRenderer.material.color;
        col.a = opacity;
        var newMat = new Material(meshRenderer.material);
        newMat.color = col;
        meshRenderer.material = newMat;
        this.CurrentMaterial = newMat;
        this.KeepMeshColour = true;
    }

    public float GetOutlineThickness()
    {
        if (LR != null) {
            return LR.startWidth;
        }
        return 0f;
    }

    public void SetOutlineThickness(float thickness)
    {
        if (LR != null) {
            LR.startWidth = LR.endWidth = Mathf.Max(0f, thickness);
        }
    }

    public void ApplySorting(int order)
    {
        sortingOrder = order;

        var group = GetComponent<SortingGroup>();
        if (group == null) group = gameObject.AddComponent<SortingGroup>();
        group.sortingLayerName = "Shapes";
        group.sortingOrder     = order;

        foreach (var mr in GetComponentsInChildren<MeshRenderer>(true))
        {
            mr.sortingLayerName = "Shapes";
            mr.sortingOrder     = order;
        }
    }

    public string SavePlotData() {
        if (saveManager == null) return null;
        return SaveBuildManagerNamespace.SaveBuildManager.Instance.SavePlotToJson(this, this.gameObject.GetComponent<MeshClickHandler>());
    }

    public void RecordEditAction()
    {
        StartCoroutine(recordActionEndOfFrame());
    }

    private IEnumerator recordActionEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        if (this != null && saveManager != null)
        {
            string newData = SavePlotData();
            if (newData != prevPlotData)
            {
                if (ActionManager.Instance != null)
                {
                    var editPayload = new ActionManager.EditPayload
                    {
                        oldData = prevPlotData,
                        newData = newData
                    };
                    ActionManager.Instance.AddAction("[Plot] Style Change", ActionManager.ActionType.Edit, JsonUtility.ToJson(editPayload), "Plot");
                }
                prevPlotData = newData;
            }
        }
    }

    public string GenerateRandomCode(string prefix, int length = 12) {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        StringBuilder result = new StringBuilder(length);
        System.Random rand = new System.Random();
        for (int i = 0; i < length; i++) {
            result.Append(chars[rand.Next(chars.Length)]);
        }
        return $"{prefix}-{result}";
    }
}
