// Stand-in for Unity's UnityEngine.EventSystems (engine not available here): UIBehaviour, the
// EventSystem with a built-in mouse input module, event data, raycast results, the handler
// interfaces, ExecuteEvents and EventTrigger.
// Each frame, before the scripts' Update (core's EngineLoop.PointerEvents), the current EventSystem
// sends IUpdateSelectedHandler to the selected object, reads the legacy Input mouse position and
// buttons, raycasts the UI (active Graphics with raycastTarget on a canvas with a GraphicRaycaster,
// topmost first) and sends pointer enter/exit, down, up, click, initialize-potential-drag,
// begin-drag/drag/end-drag, drop and scroll up the parent chain, as Unity's StandaloneInputModule
// does. Navigation events (move/submit/cancel from the keyboard) are not sent.
// For the player: EventSystem.current.SimulateClick(go) sends down, up and click to an object;
// EventSystem.current.Focus(go) selects it (an input field gets OnSelect and starts editing).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    // ------------------------------------------------------------------ UIBehaviour

    /// <summary>Base of the uGUI components: MonoBehaviour messages as protected virtual hooks.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;

        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }

        internal void InternalRectTransformDimensionsChange() => OnRectTransformDimensionsChange();
    }

    // ------------------------------------------------------------------ event data

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
        public virtual bool used => m_Used;
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public EventSystem eventSystem => m_EventSystem;

        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public enum MoveDirection
    {
        Left = 0,
        Up = 1,
        Right = 2,
        Down = 3,
        None = 4,
    }

    public class AxisEventData : BaseEventData
    {
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }

        public AxisEventData(EventSystem eventSystem) : base(eventSystem)
        {
            moveVector = new Vector2(0f, 0f);
            moveDir = MoveDirection.None;
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        private GameObject m_PointerPress;

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int displayIndex { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            eligibleForClick = false;
            pointerId = -1;
            position = new Vector2(0f, 0f);
            delta = new Vector2(0f, 0f);
            pressPosition = new Vector2(0f, 0f);
            clickTime = 0f;
            clickCount = 0;
            scrollDelta = new Vector2(0f, 0f);
            useDragThreshold = true;
            dragging = false;
            button = InputButton.Left;
        }

        public GameObject pointerPress
        {
            get => m_PointerPress;
            set
            {
                if (ReferenceEquals(m_PointerPress, value)) return;
                lastPress = m_PointerPress;
                m_PointerPress = value;
            }
        }

        public Camera enterEventCamera =>
            pointerCurrentRaycast.module == null ? null : pointerCurrentRaycast.module.eventCamera;

        public Camera pressEventCamera =>
            pointerPressRaycast.module == null ? null : pointerPressRaycast.module.eventCamera;

        public bool IsPointerMoving() => delta.x * delta.x + delta.y * delta.y > 0f;

        public bool IsScrolling() => scrollDelta.x * scrollDelta.x + scrollDelta.y * scrollDelta.y > 0f;

        public override string ToString()
        {
            return "<b>Position</b>: " + position + "\n<b>delta</b>: " + delta + "\n<b>button</b>: " + button +
                   "\n<b>pointerEnter</b>: " + pointerEnter + "\n<b>pointerPress</b>: " + pointerPress +
                   "\n<b>pointerDrag</b>: " + pointerDrag + "\n<b>dragging</b>: " + dragging +
                   "\n<b>Current Raycast:</b>\n" + pointerCurrentRaycast;
        }
    }

    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public GameObject gameObject
        {
            get => m_GameObject;
            set => m_GameObject = value;
        }

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public int displayIndex;

        public bool isValid => module != null && gameObject != null;

        public void Clear()
        {
            this = default(RaycastResult);
        }

        public override string ToString()
        {
            if (!isValid) return "";
            return "Name: " + gameObject + "\nmodule: " + module + "\ndistance: " + distance + "\nindex: " + index +
                   "\ndepth: " + depth + "\nworldNormal: " + worldNormal + "\nworldPosition: " + worldPosition +
                   "\nscreenPosition: " + screenPosition + "\nsortingLayer: " + sortingLayer + "\nsortingOrder: " + sortingOrder;
        }
    }

    // ------------------------------------------------------------------ handler interfaces

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    /// <summary>
    /// In Unity this interface declares OnSubmit(BaseEventData); here it is empty, and nothing in
    /// this stub sends submit events.
    /// </summary>
    public interface ISubmitHandler : IEventSystemHandler { }
    /// <summary>
    /// In Unity this interface declares OnCancel(BaseEventData); here it is empty, and nothing in
    /// this stub sends cancel events.
    /// </summary>
    public interface ICancelHandler : IEventSystemHandler { }

    // ------------------------------------------------------------------ ExecuteEvents

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T))
                throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data?.GetType(), typeof(T)));
            return data as T;
        }
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } =
            (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } =
            (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } =
            (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } =
            (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } =
            (h, d) => h.OnInitializePotentialDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } =
            (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } =
            (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } =
            (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDropHandler> dropHandler { get; } =
            (h, d) => h.OnDrop(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IScrollHandler> scrollHandler { get; } =
            (h, d) => h.OnScroll(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } =
            (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<ISelectHandler> selectHandler { get; } =
            (h, d) => h.OnSelect(d);
        /// <summary>
        /// Unity also provides moveHandler, submitHandler and cancelHandler functors; this stub has
        /// none of them, so those events have no ready-made functor for Execute or
        /// ExecuteHierarchy.
        /// </summary>
        public static EventFunction<IDeselectHandler> deselectHandler { get; } =
            (h, d) => h.OnDeselect(d);

        // The components of go that implement T and may receive events (enabled behaviours only).
        private static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                if (!(c is T handler)) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                list.Add(handler);
            }
            return list;
        }

        /// <summary>Calls the handler on every enabled component of target that implements T;
        /// an exception in one is logged and the others still run. True if any handled it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = GetEventList<T>(target);
            for (int i = 0; i < handlers.Count; i++)
            {
                try
                {
                    functor(handlers[i], eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Sends the event to root or the first of its parents that handles it; returns
        /// the object that handled it, or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            if (root == null) return null;
            Transform t = root.transform;
            while (t != null)
            {
                GameObject go = t.gameObject;
                if (Execute(go, eventData, callbackFunction)) return go;
                t = t.parent;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return GetEventList<T>(go).Count > 0;
        }

        /// <summary>root or the first of its parents that can handle T, or null.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            Transform t = root.transform;
            while (t != null)
            {
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
                t = t.parent;
            }
            return null;
        }
    }

    // ------------------------------------------------------------------ EventTrigger

    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        Drop = 6,
        Scroll = 7,
        UpdateSelected = 8,
        Select = 9,
        Deselect = 10,
        Move = 11,
        InitializePotentialDrag = 12,
        BeginDrag = 13,
        EndDrag = 14,
        Submit = 15,
        Cancel = 16,
    }

    /// <summary>Receives every event type and runs the entries wired for it.</summary>
    [AddComponentMenu("Event/Event Trigger")]
    public class EventTrigger : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler,
        IScrollHandler, IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IMoveHandler,
        ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] private List<Entry> m_Delegates;

        protected EventTrigger() { }

        public List<Entry> triggers
        {
            get
            {
                if (m_Delegates == null) m_Delegates = new List<Entry>();
                return m_Delegates;
            }
            set => m_Delegates = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            List<Entry> list = triggers;
            for (int i = 0; i < list.Count; i++)
            {
                Entry e = list[i];
                if (e != null && e.eventID == id && e.callback != null)
                    e.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Execute(EventTriggerType.InitializePotentialDrag, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
        public virtual void OnUpdateSelected(BaseEventData eventData) => Execute(EventTriggerType.UpdateSelected, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        /// <summary>
        /// Unity's EventTrigger also has OnSubmit and OnCancel; with neither here, entries whose
        /// eventID is Submit or Cancel are never run.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);
    }

    // ------------------------------------------------------------------ raycasting

    /// <summary>The UI raycast shared by EventSystem.RaycastAll and GraphicRaycaster.Raycast.</summary>
    internal static class UIRaycasting
    {
        private sealed class Hit
        {
            public RaycastResult result;
            public bool overlay;
            public Canvas root;
            public int layerValue;
            public int order;
            public List<int> path;
        }

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        private static List<int> HierarchyPath(Transform t)
        {
            var path = new List<int>();
            while (t != null)
            {
                path.Add(t.GetSiblingIndex());
                t = t.parent;
            }
            path.Reverse();
            return path;
        }

        // Pre-order comparison: negative when a is drawn before b (b on top).
        private static int ComparePaths(List<int> a, List<int> b)
        {
            int n = Math.Min(a.Count, b.Count);
            for (int i = 0; i < n; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }

        // Topmost first.
        private static int CompareHits(Hit a, Hit b)
        {
            // Unity's EventSystem sorts hits with its own comparer, which looks at the raycasters'
            // camera depth, sortOrderPriority and renderOrderPriority and then at sorting layer,
            // sorting order, depth and distance; this comparison puts overlay canvases first and
            // falls back on the hierarchy path instead, so the order can differ from Unity's, for
            // example between canvases on different cameras.
            if (a.overlay != b.overlay) return a.overlay ? -1 : 1;
            if (a.layerValue != b.layerValue) return b.layerValue.CompareTo(a.layerValue);
            if (a.order != b.order) return b.order.CompareTo(a.order);
            if (a.root == b.root)
            {
                int p = ComparePaths(a.path, b.path);
                if (p != 0) return -p;
            }
            if (a.result.distance != b.result.distance) return a.result.distance.CompareTo(b.result.distance);
            return -ComparePaths(a.path, b.path);
        }

        /// <summary>Graphics under the point, topmost first. With onlyRaycaster set, only the
        /// graphics of that raycaster's canvas.</summary>
        internal static void RaycastGraphics(PointerEventData eventData, List<RaycastResult> results, GraphicRaycaster onlyRaycaster)
        {
            Vector2 pos = eventData.position;
            var hits = new List<Hit>();
            var raycasterOf = new Dictionary<Canvas, GraphicRaycaster>();

            foreach (Graphic g in Graphic.AllGraphics())
            {
                if (!g.raycastTarget || !g.IsActive()) continue;
                Canvas canvas = g.canvas;
                if (canvas == null) continue;

                if (!raycasterOf.TryGetValue(canvas, out GraphicRaycaster gr))
                {
                    gr = canvas.GetComponent<GraphicRaycaster>();
                    if (gr != null && !gr.isActiveAndEnabled) gr = null;
                    raycasterOf[canvas] = gr;
                }
                if (gr == null) continue;
                if (onlyRaycaster != null && gr != onlyRaycaster) continue;

                RectTransform rt = g.rectTransform;
                if (rt == null) continue;
                Camera cam = gr.eventCamera;

                Vector3 graphicForward = rt.rotation * new Vector3(0f, 0f, 1f);
                if (gr.ignoreReversedGraphics)
                {
                    Vector3 viewForward = cam == null ? new Vector3(0f, 0f, 1f) : cam.transform.rotation * new Vector3(0f, 0f, 1f);
                    if (Dot(viewForward, graphicForward) <= 0f) continue;
                }

                if (!RectTransformUtility.RectangleContainsScreenPoint(rt, pos, cam, g.raycastPadding)) continue;

                float distance = 0f;
                Vector3 worldPos;
                if (cam != null)
                {
                    Ray ray = cam.ScreenPointToRay(new Vector3(pos.x, pos.y, 0f));
                    float denom = Dot(graphicForward, ray.direction);
                    if (Mathf.Abs(denom) < 1e-12f) continue;
                    distance = Dot(graphicForward, rt.position - ray.origin) / denom;
                    if (distance < 0f) continue;
                    worldPos = ray.origin + ray.direction * distance;
                }
                else
                {
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, pos, null, out worldPos);
                }

                if (!g.Raycast(pos, cam)) continue;

                Canvas sorting = canvas.SortingCanvas;
                var hit = new Hit
                {
                    overlay = canvas.IsOverlay,
                    root = canvas.rootCanvas,
                    layerValue = Canvas.SortingLayerValue(sorting.sortingLayerName),
                    order = sorting.sortingOrder,
                    path = HierarchyPath(g.transform),
                };
                hit.result = new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = gr,
                    distance = distance,
                    worldPosition = worldPos,
                    worldNormal = rt.rotation * new Vector3(0f, 0f, -1f),
                    screenPosition = pos,
                    displayIndex = eventData.displayIndex,
                    sortingLayer = sorting.sortingLayerID,
                    sortingOrder = sorting.sortingOrder,
                };
                hits.Add(hit);
            }

            // depth: the draw order among the hits (higher drawn later, on top).
            var byDraw = new List<Hit>(hits);
            byDraw.Sort((a, b) => ComparePaths(a.path, b.path));
            // Here depth is only the rank of the hit among this call's hits in hierarchy order,
            // starting at 0; in Unity it is the graphic's absolute draw depth in its canvas, so
            // the numbers differ even where the order agrees.
            for (int i = 0; i < byDraw.Count; i++) byDraw[i].result.depth = i;

            // List.Sort is not stable; the comparison ends on the hierarchy path, which is unique.
            hits.Sort(CompareHits);
            for (int i = 0; i < hits.Count; i++)
            {
                RaycastResult r = hits[i].result;
                r.index = results.Count;
                results.Add(r);
            }
        }
    }

    // ------------------------------------------------------------------ EventSystem

    [DisallowMultipleComponent]
    [AddComponentMenu("Event/Event System")]
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private int m_DragThreshold = 10;

        [NonSerialized] private GameObject m_CurrentSelected;
        [NonSerialized] private bool m_SelectionGuard;
        [NonSerialized] private bool m_Subscribed;

        // The mouse pointers (left, right, middle), kept between frames as the input module does.
        [NonSerialized] private readonly Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();
        private const int kMouseLeftId = -1;
        private const int kMouseRightId = -2;
        private const int kMouseMiddleId = -3;
        private const float kClickInterval = 0.3f;

        protected EventSystem() { }

        public static EventSystem current
        {
            get
            {
                m_EventSystems.RemoveAll(e => (object)e == null || e == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }
        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => m_CurrentSelected;

        /// <summary>
        /// Unity reports whether the application has focus here; in this stub it is always true, so
        /// pointer events are handled regardless of focus.
        /// </summary>
        public bool isFocused => true;
        public bool alreadySelecting => m_SelectionGuard;

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>All UI graphics under the pointer's position, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Only UI graphics are hit in this stub; Unity's RaycastAll also asks every other
            // active raycaster, such as physics raycasters, and sorts all their results together.
            UIRaycasting.RaycastGraphics(eventData, raycastResults, null);
        }

        // ---------------------------------------------------------- lifecycle

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this)) m_EventSystems.Add(this);
            if (!m_Subscribed)
            {
                EngineLoop.PointerEvents += OnPointerEvents;
                m_Subscribed = true;
            }
        }

        protected override void OnDisable()
        {
            if (m_Subscribed)
            {
                EngineLoop.PointerEvents -= OnPointerEvents;
                m_Subscribed = false;
            }
            // Pointer state is dropped, as Unity's module deactivation does.
            foreach (PointerEventData d in m_PointerData.Values)
                HandlePointerExitAndEnter(d, null);
            // On deactivation Unity's input module also deselects the current selection by calling
            // SetSelectedGameObject(null); this stub keeps m_CurrentSelected.
            m_PointerData.Clear();
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            if (m_Subscribed)
            {
                EngineLoop.PointerEvents -= OnPointerEvents;
                m_Subscribed = false;
            }
            m_EventSystems.Remove(this);
            base.OnDestroy();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null)
                SetSelectedGameObject(m_FirstSelected);
        }

        private void OnPointerEvents()
        {
            if (this == null || current != this || !isActiveAndEnabled) return;
            Canvas.UpdateAllRootLayouts();
            LayoutRebuilder.RebuildPending();
            Process();
        }

        // ---------------------------------------------------------- the mouse input module

        private PointerEventData GetPointerData(int id, out bool created)
        {
            created = false;
            if (!m_PointerData.TryGetValue(id, out PointerEventData data))
            {
                data = new PointerEventData(this) { pointerId = id };
                m_PointerData[id] = data;
                created = true;
            }
            return data;
        }

        private void Process()
        {
            // The selected object gets its per-frame update first (input fields read keys here).
            if (m_CurrentSelected != null)
            {
                var data = new BaseEventData(this);
                ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.updateSelectedHandler);
            }

            // Only the mouse is read in this stub; Unity's standalone module handles touches
            // instead whenever there are any.
            Vector3 mp = Input.mousePosition;
            Vector2 pos = new Vector2(mp.x, mp.y);

            PointerEventData left = GetPointerData(kMouseLeftId, out bool created);
            left.Reset();
            if (created) left.position = pos;
            left.delta = pos - left.position;
            left.position = pos;
            left.scrollDelta = Input.mouseScrollDelta;
            left.button = PointerEventData.InputButton.Left;

            var results = new List<RaycastResult>();
            RaycastAll(left, results);
            left.pointerCurrentRaycast = FirstRaycast(results);

            PointerEventData right = GetPointerData(kMouseRightId, out _);
            CopyPointer(left, right);
            right.button = PointerEventData.InputButton.Right;

            PointerEventData middle = GetPointerData(kMouseMiddleId, out _);
            CopyPointer(left, middle);
            middle.button = PointerEventData.InputButton.Middle;

            ProcessPress(left, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            ProcessMove(left);
            ProcessDrag(left);

            ProcessPress(right, Input.GetMouseButtonDown(1), Input.GetMouseButtonUp(1));
            ProcessDrag(right);

            ProcessPress(middle, Input.GetMouseButtonDown(2), Input.GetMouseButtonUp(2));
            ProcessDrag(middle);

            if (left.IsScrolling())
            {
                GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(left.pointerCurrentRaycast.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, left, ExecuteEvents.scrollHandler);
            }
        }

        private static RaycastResult FirstRaycast(List<RaycastResult> results)
        {
            foreach (RaycastResult r in results)
                if (r.gameObject != null) return r;
            return new RaycastResult();
        }

        private static void CopyPointer(PointerEventData from, PointerEventData to)
        {
            to.Reset();
            to.position = from.position;
            to.delta = from.delta;
            to.scrollDelta = from.scrollDelta;
            to.pointerCurrentRaycast = from.pointerCurrentRaycast;
            to.pointerEnter = from.pointerEnter;
        }

        private void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData data)
        {
            GameObject selectHandlerGo = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGo != m_CurrentSelected)
                SetSelectedGameObject(null, data);
        }

        private void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            GameObject currentOverGo = data.pointerCurrentRaycast.gameObject;

            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = new Vector2(0f, 0f);
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;

                DeselectIfSelectionChanged(currentOverGo, data);

                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
                GameObject newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (newPressed == null) newPressed = newClick;

                float time = Time.unscaledTime;
                if (newPressed != null && newPressed == data.lastPress && time - data.clickTime < kClickInterval)
                    data.clickCount = data.clickCount + 1;
                else
                    data.clickCount = 1;
                data.clickTime = time;

                data.pointerPress = newPressed;
                data.rawPointerPress = currentOverGo;
                data.pointerClick = newClick;

                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
                if (data.pointerDrag != null)
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }

            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
                else if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.dropHandler);

                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerClick = null;

                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);

                data.dragging = false;
                data.pointerDrag = null;

                if (currentOverGo != data.pointerEnter)
                {
                    HandlePointerExitAndEnter(data, null);
                    HandlePointerExitAndEnter(data, currentOverGo);
                }
            }
        }

        private void ProcessMove(PointerEventData data)
        {
            // Unity's module gives a null enter target while the cursor is locked with
            // CursorLockMode.Locked and moves the pointer to (-1, -1); this stub ignores the lock
            // state.
            HandlePointerExitAndEnter(data, data.pointerCurrentRaycast.gameObject);
        }

        private void ProcessDrag(PointerEventData data)
        {
            // Unity's module also returns here while the cursor is locked; this stub starts and
            // continues drags whatever the lock state is.
            if (!data.IsPointerMoving() || data.pointerDrag == null) return;

            if (!data.dragging && ShouldStartDrag(data.pressPosition, data.position, m_DragThreshold, data.useDragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }

            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        private static bool ShouldStartDrag(Vector2 pressPos, Vector2 currentPos, float threshold, bool useDragThreshold)
        {
            if (!useDragThreshold) return true;
            Vector2 d = pressPos - currentPos;
            return d.x * d.x + d.y * d.y >= threshold * threshold;
        }

        private static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            Transform t1 = g1.transform;
            while (t1 != null)
            {
                Transform t2 = g2.transform;
                while (t2 != null)
                {
                    if (t1 == t2) return t1.gameObject;
                    t2 = t2.parent;
                }
                t1 = t1.parent;
            }
            return null;
        }

        private void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (GameObject h in data.hovered.ToArray())
                    ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }

            if (data.pointerEnter == newEnterTarget && newEnterTarget != null) return;

            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);

            if (data.pointerEnter != null)
            {
                Transform t = data.pointerEnter.transform;
                while (t != null)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                    t = t.parent;
                }
            }

            data.pointerEnter = newEnterTarget;
            if (newEnterTarget != null)
            {
                Transform t = newEnterTarget.transform;
                while (t != null && t.gameObject != commonRoot)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(t.gameObject);
                    t = t.parent;
                }
            }
        }

        // ---------------------------------------------------------- for the player

        /// <summary>The screen point at the centre of an object's rect (or its position).</summary>
        public static Vector2 ScreenPointOf(GameObject go)
        {
            if (go == null) return new Vector2(0f, 0f);
            RectTransform rt = go.transform as RectTransform;
            Camera cam = null;
            if (rt != null)
            {
                Canvas canvas = go.GetComponentInParent<Canvas>();
                if (canvas != null && !canvas.IsOverlay)
                {
                    Canvas root = canvas.rootCanvas;
                    cam = root.worldCamera != null ? root.worldCamera : Camera.main;
                }
                Rect r = rt.rect;
                Vector3 world = rt.TransformPoint(new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f));
                return RectTransformUtility.WorldToScreenPoint(cam, world);
            }
            cam = Camera.main;
            Vector3 p = go.transform.position;
            return cam != null ? RectTransformUtility.WorldToScreenPoint(cam, p) : new Vector2(p.x, p.y);
        }

        /// <summary>
        /// Clicks an object directly, as the input module does when the pointer is pressed and
        /// released over it: deselects the current selection if the object does not take it, sends
        /// pointer-down up the parent chain, initialize-potential-drag, pointer-up and click to the
        /// handlers found from the object up. button: 0 left, 1 right, 2 middle. Returns true when
        /// a click handler was found.
        /// </summary>
        public bool SimulateClick(GameObject go, int button = 0)
        {
            // Unity's EventSystem has no such method. No raycast is done here, so the object is
            // clicked even when another graphic covers it or it is not a raycast target, and
            // clickCount is always 1.
            if (go == null) return false;
            var data = new PointerEventData(this)
            {
                pointerId = -1 - button,
                button = (PointerEventData.InputButton)button,
            };
            Vector2 screen = ScreenPointOf(go);
            data.position = screen;
            data.pressPosition = screen;

            Canvas canvas = go.GetComponentInParent<Canvas>();
            GraphicRaycaster gr = canvas != null ? canvas.GetComponent<GraphicRaycaster>() : null;
            var rr = new RaycastResult
            {
                gameObject = go,
                module = gr,
                screenPosition = screen,
                worldPosition = go.transform.position,
            };
            data.pointerCurrentRaycast = rr;
            data.pointerPressRaycast = rr;
            data.eligibleForClick = true;
            data.useDragThreshold = true;
            data.clickCount = 1;
            data.clickTime = Time.unscaledTime;

            DeselectIfSelectionChanged(go, data);

            GameObject pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (pressed == null) pressed = click;
            data.pointerPress = pressed;
            data.rawPointerPress = go;
            data.pointerClick = click;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
            if (data.pointerDrag != null)
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);

            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            bool clicked = false;
            if (data.pointerClick != null && data.eligibleForClick)
            {
                // The object may have been deactivated by its own pointer-up; Unity checks again too.
                if (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == data.pointerClick)
                    clicked = ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
            }
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.pointerClick = null;
            data.pointerDrag = null;
            return clicked;
        }

        /// <summary>Selects an object as clicking or tabbing to it would: it gets OnSelect (an
        /// input field starts editing), the previous selection gets OnDeselect.</summary>
        public void Focus(GameObject go)
        {
            SetSelectedGameObject(go, new BaseEventData(this));
        }
    }
}
