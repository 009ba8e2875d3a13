using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Places road pieces (straight, bends, T junction, crossroads) in three surface styles, holds
/// the piece being placed or dragged, and swaps a piece to another style. A picked piece follows
/// the cursor as a faded preview; each left click places one and records it, until Return.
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
    /// A piece pinned to a snap point while placing is let go once the cursor is this far from
    /// it, the same distance RoadScript uses for a placed road.
    /// </summary>
    private const float unSnapDistance = 40f;

    private UIServiceHub app;
    private GameObject roadPrefab;

    void Awake()
    {
        // The hub's tool and utility slots follow the bound canvas, so it is kept as it is.
        var hub = FindFirstObjectByType<UIServiceHub>();
        if (hub != null)
        {
            hub.OnReady += OnHubReady;
            Bind(hub);
        }
    }

    void OnDestroy()
    {
        var hub = FindFirstObjectByType<UIServiceHub>();
        if (hub != null) hub.OnReady -= OnHubReady;
    }

    void OnHubReady(UIServiceHub hub) => Bind(hub);

    public void Bind(UIServiceHub hub)
    {
        app = hub;
    }

    /// <summary>
    /// Starts placing the piece named by roadType ("Straight", "T_Junction", "Bend_45", "Bend_90",
    /// "Cross_Road") in the given surface. Called by Toolbar.SetRoadStyle from the road picker.
    /// </summary>
    public void SelectRoad(Toolbar.RoadStyle style, string roadType)
    {
        // Toolbar.RoadStyle declares its members in the same order as RoadToolSelector.RoadStyle.
        GameObject prefab = GetRoadPrefab((RoadToolSelector.RoadStyle)(int)style, roadType);
        if (prefab == null)
        {
            Debug.LogWarning("[RoadTool] No road prefab for " + roadType + " " + style);
            return;
        }

        // A new pick replaces the preview of the previous one.
        RemovePreview();
        roadPrefab = prefab;

        if (!isPlacingRoad)
        {
            isPlacingRoad = true;
            app.interfaceManager.EnterEditMode("Placing Road", false, false, false);
            app.helpText.ClearHelpTexts(true);
            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Place Road]"),
                new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "[Finish]"));
        }
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
    }

    void Update()
    {
        if (!isPlacingRoad || app == null) return;

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
        {
            StopPlacing();
            return;
        }

        Vector3 cursorPos = app.cursor.worldCursor.transform.localPosition;

        // The preview is made again after each placement, so placing goes on until Return.
        if (RoadObj == null)
        {
            CreatePreview(cursorPos);
            return;
        }

        if (canMove)
        {
            TargetPos = cursorPos;
        }
        else if (((Vector2)(cursorPos - TargetPos)).magnitude > unSnapDistance)
        {
            // Pinned by a snap point (SnapPointScript) until the cursor is pulled away.
            UnSnapRoad(true);
        }
        RoadObj.transform.localPosition = TargetPos;

        if (Input.GetMouseButtonDown(0) && app.penCanvas.ishovering && !app.panScript.isPanning)
        {
            PlaceRoad();
        }
    }

    private void CreatePreview(Vector3 position)
    {
        canMove = true;
        TargetPos = position;

        RoadObj = Instantiate(roadPrefab, RoadParent);
        // The prefab name is the saved name that SaveBuildManager loads the piece back by.
        RoadObj.name = roadPrefab.name;
        RoadObj.transform.localPosition = position;
        SetRoadPreview(RoadObj, true);
    }

    private void PlaceRoad()
    {
        GameObject placed = RoadObj;
        app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, true);

        // The placed piece keeps its snapped position but not the snap hold, which is only for the
        // piece being moved.
        UnSnapRoad(false);
        SetRoadPreview(placed, false);
        RoadObj = null;

        RoadScript road = placed.GetComponent<RoadScript>();
        if (string.IsNullOrEmpty(road.code))
        {
            road.code = road.GenerateRandomCode("Road");
        }

        app.saveManager.hasUnsavedChanges = true;
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Road] Create Road", ActionManager.ActionType.Create,
                SaveBuildManagerNamespace.SaveBuildManager.Instance.SaveRoadToJson(road), "Road");
        }
    }

    private void StopPlacing()
    {
        RemovePreview();
        isPlacingRoad = false;
        canMove = false;
        roadPrefab = null;

        app.helpText.ClearHelpTexts(true);
        app.cursor.Default();
        app.interfaceManager.ExitEditMode();
    }

    private void RemovePreview()
    {
        // Only the unplaced preview is held here while placing; placed pieces were let go.
        if (isPlacingRoad && RoadObj != null)
        {
            Destroy(RoadObj);
        }
        RoadObj = null;
    }

    /// <summary>
    /// Releases the held road from the snap point it sits on. byDistance is true when the cursor
    /// pulled it away: the road then jumps back under the cursor, clear of the snap point, and
    /// follows it again (the preview while placing, or the drag while the button is held).
    /// </summary>
    public void UnSnapRoad(bool byDistance)
    {
        if (RoadObj == null) return;

        RoadScript road = RoadObj.GetComponent<RoadScript>();
        if (road == null) return;

        road.isSnapped = false;
        foreach (SnapPointScript snap in road.SnapPoints)
        {
            if (snap == null) continue;
            snap.ColliderOBJ = null;
            snap.CheckSnap = true;
        }
        road.SnapPoints.Clear();

        if (!byDistance) return;

        Vector3 cursorPos = app.cursor.worldCursor.transform.localPosition;
        if (isPlacingRoad)
        {
            canMove = true;
            TargetPos = cursorPos;
            RoadObj.transform.localPosition = cursorPos;
        }
        else if (Input.GetMouseButton(0))
        {
            RoadObj.transform.localPosition = cursorPos;
            // The drag starts again from here; its undo baseline stays the one from before the
            // first drag.
            string prevState = road.prevRoadState;
            road.Drag();
            road.prevRoadState = prevState;
        }
    }

    /// <summary>
    /// Replaces road with the same piece in style and returns the new piece. The new piece takes
    /// the old one's place, size, turn, code and enclosure, and the swap is recorded as an edit.
    /// </summary>
    public GameObject ChangeRoadStyle(GameObject road, RoadToolSelector.RoadStyle style)
    {
        RoadScript oldScript = road.GetComponent<RoadScript>();
        GameObject prefab = GetRoadPrefab(style, GetRoadType(road.name));
        if (oldScript == null || prefab == null)
        {
            Debug.LogWarning("[RoadTool] No road prefab to restyle " + road.name);
            return road;
        }
        if ((int)oldScript.style == (int)style && road.name == prefab.name)
        {
            return road;
        }

        string prevState = oldScript.saveRoadData();

        GameObject newRoad = Instantiate(prefab, road.transform.parent);
        newRoad.name = prefab.name;
        newRoad.transform.SetSiblingIndex(road.transform.GetSiblingIndex());
        newRoad.transform.localPosition = road.transform.localPosition;
        newRoad.transform.rotation = road.transform.rotation;
        newRoad.GetComponent<RectTransform>().sizeDelta = road.GetComponent<RectTransform>().sizeDelta;

        RoadScript newScript = newRoad.GetComponent<RoadScript>();
        newScript.code = oldScript.code;
        newScript.isEnclosed = oldScript.enclosureParent.gameObject.activeSelf;
        newScript.enclosureParent.gameObject.SetActive(newScript.isEnclosed);
        newScript.getRoadStyle();

        // Same code in both states, so undo removes the new piece and rebuilds the old one.
        newScript.prevRoadState = prevState;
        newScript.recordRoadEditAction(null);

        bool wasSelected = oldScript.selected;
        Destroy(road);
        if (wasSelected)
        {
            StartCoroutine(SelectNextFrame(newScript));
        }
        return newRoad;
    }

    /// <summary>
    /// A new piece only takes a selection once its Start has run.
    /// </summary>
    private IEnumerator SelectNextFrame(RoadScript road)
    {
        yield return null;
        if (road != null)
        {
            road.Select();
        }
    }

    /// <summary>
    /// The piece part of a saved road name: "Road_bend_90_B" gives "Road_bend_90".
    /// </summary>
    private string GetRoadType(string roadName)
    {
        if (roadName.EndsWith("_T") || roadName.EndsWith("_D") || roadName.EndsWith("_B"))
        {
            roadName = roadName.Substring(0, roadName.Length - 2);
        }

        switch (roadName)
        {
            case "Road_Straight": return "Straight";
            case "Road_T_Junction": return "T_Junction";
            case "Road_bend_90": return "Bend_90";
            case "Road_bend_45": return "Bend_45";
            case "Cross_Intersection_Road": return "Cross_Road";
            default: return roadName;
        }
    }

    private GameObject GetRoadPrefab(RoadToolSelector.RoadStyle style, string roadType)
    {
        switch (style)
        {
            case RoadToolSelector.RoadStyle.Tarmac:
                switch (roadType)
                {
                    case "Straight": return Straight_Road_T;
                    case "T_Junction": return T_Junction_Road_T;
                    case "Bend_45": return Bend_45_Road_T;
                    case "Bend_90": return Bend_90_Road_T;
                    case "Cross_Road": return Cross_Intersection_Road_T;
                }
                break;
            case RoadToolSelector.RoadStyle.Default:
                switch (roadType)
                {
                    case "Straight": return Straight_Road_D;
                    case "T_Junction": return T_Junction_Road_D;
                    case "Bend_45": return Bend_45_Road_D;
                    case "Bend_90": return Bend_90_Road_D;
                    case "Cross_Road": return Cross_Intersection_Road_D;
                }
                break;
            case RoadToolSelector.RoadStyle.Brick:
                switch (roadType)
                {
                    case "Straight": return Straight_Road_B;
                    case "T_Junction": return T_Junction_Road_B;
                    case "Bend_45": return Bend_45_Road_B;
                    case "Bend_90": return Bend_90_Road_B;
                    case "Cross_Road": return Cross_Intersection_Road_B;
                }
                break;
        }
        return null;
    }

    /// <summary>
    /// A preview is faded to 0.4 and takes no raycasts, so clicks reach the canvas under it; a
    /// placed piece is opaque and clickable.
    /// </summary>
    private void SetRoadPreview(GameObject road, bool preview)
    {
        RoadScript script = road.GetComponent<RoadScript>();
        if (script == null || script.RoadGraphics == null) return;

        foreach (GameObject graphic in script.RoadGraphics)
        {
            if (graphic == null) continue;
            Image image = graphic.GetComponent<Image>();
            if (image == null) continue;
            Color color = image.color;
            color.a = preview ? 0.4f : 1f;
            image.color = color;
            image.raycastTarget = !preview;
        }
    }
}
