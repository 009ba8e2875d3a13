/*
 * Turns mouse input into hover, select and deselect calls on a RoadScript by testing the cursor
 * against a list of 2D colliders. Each frame, Update first raycasts the UI through the
 * EventSystem. A hit whose object or any ancestor carries a listed tag blocks the road and
 * deselects it on click, while another hit on the UI layer only blocks. Hits on this object or its
 * children are ignored. Pen canvas left clicks arrive through its event and deselect the road
 * unless the cursor is over UI or over the road.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class RoadSpriteClickHandler : MonoBehaviour
{
    /// <summary>
    /// Tags that, on a hit object or any of its ancestors, block this road; "Road" is included, so
    /// another road's objects block this one.
    /// </summary>
    private static readonly HashSet<string> roadBlockingTags = new HashSet<string>
    {
        "Plot",
        "Chamber",
        "Shape",
        "TextBox",
        "LineShape",
        "ChamberText",
        "Asset",
        "Aco",
        "Legend",
        "Dimension",
        "Road",
        "LineText",
        "DefectLabel",
        "LineShapePoint",
        "PlotPoint",
        "ChamberRef",
        "LineRef",
        "LineLabel",
        "LineSegment"
    };

    [Header("Road")]
    [SerializeField] private RoadScript road;
    [Header("Road Hitboxes")]
    [Tooltip("Add every Collider2D that forms the clickable road area.")]
    [SerializeField] private List<Collider2D> roadColliders = new List<Collider2D>();

    private PenCanvas penCanvas;
    private Camera targetCamera;
    /// <summary>
    /// Last hover state, so Hover and HoverExit fire only on a change and not every frame.
    /// </summary>
    private bool isHovering;
    private int uiLayer;
    /// <summary>
    /// Reused for every raycast, so no new list is created per frame.
    /// </summary>
    private readonly List<RaycastResult> uiRaycastResults = new List<RaycastResult>();

    private enum PointerBlockType
    {
        None,
        UI,
        TaggedObject
    }

    void Awake()
    {
        if (road == null) road = GetComponent<RoadScript>();
        targetCamera = Camera.main;
        RemoveNullColliders();
        uiLayer = LayerMask.NameToLayer("UI");
    }

    void Start()
    {
        penCanvas = FindFirstObjectByType<PenCanvas>();
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent += HandleDeselect;
        }
    }

    /// <summary>
    /// Hover is updated every frame, but a click is handled only on the frame the left button goes
    /// down. A UI block ignores the click, and a tagged-object block only deselects. Otherwise
    /// HandleClick selects when the cursor is over the road.
    /// </summary>
    void Update()
    {
        if (road == null)
        {
            return;
        }

        // Block if any road-special ancestor is in the pointer's UI raycast stack;
        // otherwise fall through and let Unity colliders decide.
        PointerBlockType blockType = GetPointerBlockType();
        bool overRoad = (blockType == PointerBlockType.None) && IsMouseOverRoad();

        HandleHover(overRoad);

        if (!Input.GetMouseButtonDown(0)) return;
        if (blockType == PointerBlockType.UI) return;
        if (blockType == PointerBlockType.TaggedObject)
        {
            if (road.selected) road.Deselect();
            return;
        }

        HandleClick(overRoad);
    }

    /// <summary>
    /// Fetches Camera.main again if it was missing earlier. Null or disabled colliders and those in
    /// inactive hierarchies are skipped, and the first overlap returns true.
    /// </summary>
    private bool IsMouseOverRoad()
    {
        if (targetCamera == null)
        {
            targetCamera = Camera.main;
            if (targetCamera == null)
            {
                return false;
            }
        }

        Vector3 mouseWorld = targetCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector2 point = new Vector2(mouseWorld.x, mouseWorld.y);

        foreach (Collider2D roadCollider in roadColliders)
        {
            if (roadCollider == null || !roadCollider.enabled || !roadCollider.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (roadCollider.OverlapPoint(point))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A tagged hit returns at once even after an earlier UI-layer hit, and UI is returned only
    /// when no tagged hit exists. Without an EventSystem nothing blocks.
    /// </summary>
    private PointerBlockType GetPointerBlockType()
    {
        if (EventSystem.current == null)
        {
            return PointerBlockType.None;
        }

        PointerEventData eventData = new PointerEventData(EventSystem.current)
        {
            position = Input.mousePosition
        };

        uiRaycastResults.Clear();
        EventSystem.current.RaycastAll(eventData, uiRaycastResults);

        bool sawUiObject = false;
        foreach (RaycastResult result in uiRaycastResults)
        {
            if (result.gameObject == null) continue;
            Transform t = result.gameObject.transform;
            if (t == transform || t.IsChildOf(transform)) continue;

            if (HasRoadBlockingTag(t)) return PointerBlockType.TaggedObject;
            if (IsOnUILayer(t)) sawUiObject = true;
        }

        return sawUiObject ? PointerBlockType.UI : PointerBlockType.None;
    }

    /// <summary>
    /// Walks up the parents, so any child of a UI-layer object counts as UI.
    /// </summary>
    private bool IsOnUILayer(Transform target)
    {
        for (Transform t = target; t != null; t = t.parent)
        {
            if (t.gameObject.layer == uiLayer) return true;
        }
        return false;
    }

    private bool HasRoadBlockingTag(Transform target)
    {
        for (Transform currentTarget = target; currentTarget != null; currentTarget = currentTarget.parent)
        {
            if (roadBlockingTags.Contains(currentTarget.tag))
            {
                return true;
            }
        }

        return false;
    }

    private void HandleHover(bool overRoad)
    {
        if (overRoad && !isHovering)
        {
            isHovering = true;
            road.Hover();
        }
        else if (!overRoad && isHovering)
        {
            isHovering = false;
            road.HoverExit();
        }
    }

    private void HandleClick(bool overRoad)
    {
        if (overRoad)
        {
            road.Select();
        }
    }

    /// <summary>
    /// Runs on the pen canvas left-click event. Unlike Update, it deselects on a tagged hit without
    /// checking selected, since Deselect ignores an unselected road.
    /// </summary>
    private void HandleDeselect()
    {
        if (road == null)
        {
            return;
        }

        PointerBlockType blockType = GetPointerBlockType();
        if (blockType == PointerBlockType.UI) return;
        if (blockType == PointerBlockType.TaggedObject)
        {
            road.Deselect();
            return;
        }
        if (IsMouseOverRoad()) return;

        road.Deselect();
    }

    /// <summary>
    /// Replaces the list with every Collider2D on this object and its children, including inactive
    /// ones.
    /// </summary>
    [ContextMenu("Find Child Colliders")]
    public void FindChildColliders()
    {
        roadColliders.Clear();

        Collider2D[] childColliders = GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D childCollider in childColliders)
        {
            if (childCollider != null)
            {
                roadColliders.Add(childCollider);
            }
        }
    }

    [ContextMenu("Remove Missing Colliders")]
    public void RemoveNullColliders()
    {
        roadColliders.RemoveAll(roadCollider => roadCollider == null);
    }

    // If the object gets disabled, fire HoverExit so the help text doesn't hang.
    void OnDisable()
    {
        if (isHovering && road != null) road.HoverExit();
        isHovering = false;
    }

    /// <summary>
    /// Unsubscribes so the pen canvas event no longer calls into this destroyed handler.
    /// </summary>
    void OnDestroy()
    {
        if (penCanvas != null)
        {
            penCanvas.OnPenCanvasLeftClickEvent -= HandleDeselect;
        }
    }
}
