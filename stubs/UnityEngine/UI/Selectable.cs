// Stand-in for Unity's uGUI selectables (engine not available here): Selectable with its colour
// tint/sprite swap states, Button (onClick on a left click when interactable), Toggle (flips on a
// left click, honours its ToggleGroup), ToggleGroup, Slider (value from the pointer over the
// fill/handle area, moves the fill and handle anchors), Scrollbar, ScrollRect (content moved by
// drag, scroll wheel and normalizedPosition, kept inside the viewport when Clamped or Elastic) and
// the legacy InputField.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>uGUI's property setter: stores the value and says whether it changed.</summary>
    internal static class SetPropertyUtility
    {
        public static bool SetStruct<T>(ref T field, T value) where T : struct
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }

        public static bool SetClass<T>(ref T field, T value) where T : Object
        {
            if (field == value) return false;
            field = value;
            return true;
        }
    }

    // ------------------------------------------------------------------ value types

    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor { get => m_NormalColor; set => m_NormalColor = value; }
        public Color highlightedColor { get => m_HighlightedColor; set => m_HighlightedColor = value; }
        public Color pressedColor { get => m_PressedColor; set => m_PressedColor = value; }
        public Color selectedColor { get => m_SelectedColor; set => m_SelectedColor = value; }
        public Color disabledColor { get => m_DisabledColor; set => m_DisabledColor = value; }
        public float colorMultiplier { get => m_ColorMultiplier; set => m_ColorMultiplier = value; }
        public float fadeDuration { get => m_FadeDuration; set => m_FadeDuration = value; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    m_NormalColor = new Color32(255, 255, 255, 255),
                    m_HighlightedColor = new Color32(245, 245, 245, 255),
                    m_PressedColor = new Color32(200, 200, 200, 255),
                    m_SelectedColor = new Color32(245, 245, 245, 255),
                    m_DisabledColor = new Color32(200, 200, 200, 128),
                    m_ColorMultiplier = 1f,
                    m_FadeDuration = 0.1f,
                };
            }
        }

        public override bool Equals(object obj) => obj is ColorBlock other && Equals(other);

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor &&
                   pressedColor == other.pressedColor && selectedColor == other.selectedColor &&
                   disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier &&
                   fadeDuration == other.fadeDuration;
        }

        public static bool operator ==(ColorBlock point1, ColorBlock point2) => point1.Equals(point2);
        public static bool operator !=(ColorBlock point1, ColorBlock point2) => !point1.Equals(point2);

        public override int GetHashCode() => base.GetHashCode();
    }

    [Serializable]
    public struct Navigation : IEquatable<Navigation>
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }

        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp;
        [SerializeField] private Selectable m_SelectOnDown;
        [SerializeField] private Selectable m_SelectOnLeft;
        [SerializeField] private Selectable m_SelectOnRight;

        public Mode mode { get => m_Mode; set => m_Mode = value; }
        public Selectable selectOnUp { get => m_SelectOnUp; set => m_SelectOnUp = value; }
        public Selectable selectOnDown { get => m_SelectOnDown; set => m_SelectOnDown = value; }
        public Selectable selectOnLeft { get => m_SelectOnLeft; set => m_SelectOnLeft = value; }
        public Selectable selectOnRight { get => m_SelectOnRight; set => m_SelectOnRight = value; }

        public static Navigation defaultNavigation => new Navigation { m_Mode = Mode.Automatic };

        public bool Equals(Navigation other)
        {
            return mode == other.mode && selectOnUp == other.selectOnUp && selectOnDown == other.selectOnDown &&
                   selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
        }
    }

    [Serializable]
    public struct SpriteState : IEquatable<SpriteState>
    {
        [SerializeField] private Sprite m_HighlightedSprite;
        [SerializeField] private Sprite m_PressedSprite;
        [SerializeField] private Sprite m_SelectedSprite;
        [SerializeField] private Sprite m_DisabledSprite;

        public Sprite highlightedSprite { get => m_HighlightedSprite; set => m_HighlightedSprite = value; }
        public Sprite pressedSprite { get => m_PressedSprite; set => m_PressedSprite = value; }
        public Sprite selectedSprite { get => m_SelectedSprite; set => m_SelectedSprite = value; }
        public Sprite disabledSprite { get => m_DisabledSprite; set => m_DisabledSprite = value; }

        public bool Equals(SpriteState other)
        {
            return highlightedSprite == other.highlightedSprite && pressedSprite == other.pressedSprite &&
                   selectedSprite == other.selectedSprite && disabledSprite == other.disabledSprite;
        }
    }

    // ------------------------------------------------------------------ Selectable

    [ExecuteAlways]
    [SelectionBase]
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3,
        }

        protected enum SelectionState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Selected = 3,
            Disabled = 4,
        }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        [NonSerialized] private bool m_EnableCalled;

        protected Selectable() { }

        public static Selectable[] allSelectablesArray
        {
            get
            {
                s_Selectables.RemoveAll(s => (object)s == null || s == null);
                return s_Selectables.ToArray();
            }
        }

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        public Transition transition
        {
            get => m_Transition;
            set { m_Transition = value; OnSetProperty(); }
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set { m_Colors = value; OnSetProperty(); }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set { m_TargetGraphic = value; OnSetProperty(); }
        }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (!SetPropertyUtility.SetStruct(ref m_Interactable, value)) return;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                    EventSystem.current.SetSelectedGameObject(null);
                OnSetProperty();
            }
        }

        public Image image
        {
            get => m_TargetGraphic as Image;
            set => m_TargetGraphic = value;
        }

        [NonSerialized] private bool isPointerInside;
        [NonSerialized] private bool isPointerDown;
        [NonSerialized] private bool hasSelection;

        /// <summary>Interactable, and every CanvasGroup above (up to one that ignores parent
        /// groups) allows interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            Transform t = transform;
            while (t != null)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
                t = t.parent;
            }
            return true;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnEnable()
        {
            if (m_EnableCalled) return;
            base.OnEnable();
            if (!s_Selectables.Contains(this)) s_Selectables.Add(this);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                hasSelection = true;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
            m_EnableCalled = true;
        }

        protected override void OnDisable()
        {
            if (!m_EnableCalled) return;
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
            m_EnableCalled = false;
        }

        protected override void OnCanvasGroupChanged()
        {
            OnSetProperty();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            OnSetProperty();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            OnCanvasGroupChanged();
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, false);
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                if (isPointerDown) return SelectionState.Pressed;
                if (hasSelection) return SelectionState.Selected;
                if (isPointerInside) return SelectionState.Highlighted;
                return SelectionState.Normal;
            }
        }

        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            switch (m_Transition)
            {
                case Transition.ColorTint: StartColorTween(new Color(1f, 1f, 1f, 1f), true); break;
                case Transition.SpriteSwap: DoSpriteSwap(null); break;
            }
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!isActiveAndEnabled) return;

            Color tintColor;
            Sprite transitionSprite;
            switch (state)
            {
                case SelectionState.Highlighted:
                    tintColor = m_Colors.highlightedColor; transitionSprite = m_SpriteState.highlightedSprite; break;
                case SelectionState.Pressed:
                    tintColor = m_Colors.pressedColor; transitionSprite = m_SpriteState.pressedSprite; break;
                case SelectionState.Selected:
                    tintColor = m_Colors.selectedColor; transitionSprite = m_SpriteState.selectedSprite; break;
                case SelectionState.Disabled:
                    tintColor = m_Colors.disabledColor; transitionSprite = m_SpriteState.disabledSprite; break;
                default:
                    tintColor = m_Colors.normalColor; transitionSprite = null; break;
            }

            // Animation transitions do nothing in this stub, and it has no animation triggers at
            // all. In Unity, the Animation transition sets the Animator trigger that is named for
            // the new state.
            switch (m_Transition)
            {
                case Transition.ColorTint: StartColorTween(tintColor * m_Colors.colorMultiplier, instant); break;
                case Transition.SpriteSwap: DoSpriteSwap(transitionSprite); break;
            }
        }

        private void StartColorTween(Color targetColor, bool instant)
        {
            if (m_TargetGraphic == null) return;
            m_TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        private void DoSpriteSwap(Sprite newSprite)
        {
            if (image == null) return;
            image.overrideSprite = newSprite;
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable()) return;
            DoStateTransition(currentSelectionState, false);
        }

        // ---- navigation ----

        public Selectable FindSelectable(Vector3 dir)
        {
            float len = Mathf.Sqrt(dir.x * dir.x + dir.y * dir.y + dir.z * dir.z);
            if (len == 0f) return null;
            dir = new Vector3(dir.x / len, dir.y / len, dir.z / len);
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, new Vector2(localDir.x, localDir.y)));
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable sel in allSelectablesArray)
            {
                if (sel == this || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                RectTransform selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? new Vector3(selRect.rect.center.x, selRect.rect.center.y, 0f) : new Vector3(0f, 0f, 0f);
                Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
                float dot = dir.x * myVector.x + dir.y * myVector.y + dir.z * myVector.z;
                if (dot <= 0f) continue;
                float sq = myVector.x * myVector.x + myVector.y * myVector.y + myVector.z * myVector.z;
                float score = dot / sq;
                if (score > maxScore)
                {
                    maxScore = score;
                    best = sel;
                }
            }
            return best;
        }

        private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return new Vector3(0f, 0f, 0f);
            float m = Math.Max(Math.Abs(dir.x), Math.Abs(dir.y));
            if (m != 0f) dir = new Vector2(dir.x / m, dir.y / m);
            Rect r = rect.rect;
            return new Vector3(r.center.x + r.width * 0.5f * dir.x, r.center.y + r.height * 0.5f * dir.y, 0f);
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnLeft;
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * new Vector3(-1f, 0f, 0f));
            return null;
        }

        public virtual Selectable FindSelectableOnRight()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnRight;
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0) return FindSelectable(transform.rotation * new Vector3(1f, 0f, 0f));
            return null;
        }

        public virtual Selectable FindSelectableOnUp()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnUp;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * new Vector3(0f, 1f, 0f));
            return null;
        }

        public virtual Selectable FindSelectableOnDown()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnDown;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0) return FindSelectable(transform.rotation * new Vector3(0f, -1f, 0f));
            return null;
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        // ---- pointer and selection ----

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => SetFlag(ref isPointerInside, true);

        public virtual void OnPointerExit(PointerEventData eventData) => SetFlag(ref isPointerInside, false);

        public virtual void OnSelect(BaseEventData eventData) => SetFlag(ref hasSelection, true);

        public virtual void OnDeselect(BaseEventData eventData) => SetFlag(ref hasSelection, false);

        private void SetFlag(ref bool flag, bool value)
        {
            flag = value;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
    }

    // ------------------------------------------------------------------ Button

    [AddComponentMenu("UI/Button", 30)]
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        protected Button() { }

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        /// <summary>
        /// This stub gives Button no OnSubmit, so a submit event never presses it. Unity's Button
        /// invokes onClick on submit and briefly shows the pressed state.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    // ------------------------------------------------------------------ Toggle

    [AddComponentMenu("UI/Toggle", 31)]
    [RequireComponent(typeof(RectTransform))]
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler, ICanvasElement
    {
        public enum ToggleTransition
        {
            None = 0,
            Fade = 1,
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;

        [SerializeField] private ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField] private bool m_IsOn;

        protected Toggle() { }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                SetToggleGroup(value, true);
                PlayEffect(true);
            }
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        public virtual void Rebuild(CanvasUpdate executing) { }

        protected override void OnDestroy()
        {
            if (m_Group != null) m_Group.EnsureValidState();
            base.OnDestroy();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            PlayEffect(true);
        }

        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            if (graphic != null)
            {
                bool oldValue = !Mathf.Approximately(graphic.canvasRenderer.GetColor().a, 0f);
                if (m_IsOn != oldValue)
                {
                    m_IsOn = oldValue;
                    Set(!oldValue);
                }
            }
            base.OnDidApplyAnimationProperties();
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (setMemberValue) m_Group = newGroup;
            if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        private void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void PlayEffect(bool instant)
        {
            if (graphic == null) return;
            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        protected override void Start()
        {
            base.Start();
            PlayEffect(true);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        /// <summary>
        /// This stub has no OnSubmit here either. In Unity, a submit event flips the toggle just as
        /// a left click does.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }
    }

    [AddComponentMenu("UI/Toggle Group", 32)]
    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        [NonSerialized] protected List<Toggle> m_Toggles = new List<Toggle>();

        protected ToggleGroup() { }

        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        private void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false;
                else t.SetIsOnWithoutNotify(false);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void EnsureValidState()
        {
            m_Toggles.RemoveAll(t => (object)t == null || t == null);
            if (!m_AllowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }
            var active = new List<Toggle>(ActiveToggles());
            if (active.Count > 1)
            {
                Toggle first = GetFirstActiveToggle();
                foreach (Toggle t in active)
                {
                    if (t == first) continue;
                    t.isOn = false;
                }
            }
        }

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in m_Toggles)
                if (t != null && t.isOn) return true;
            return false;
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            var list = new List<Toggle>();
            foreach (Toggle t in m_Toggles)
                if (t != null && t.isOn) list.Add(t);
            return list;
        }

        public Toggle GetFirstActiveToggle()
        {
            foreach (Toggle t in ActiveToggles()) return t;
            return null;
        }
    }

    // ------------------------------------------------------------------ Slider

    [AddComponentMenu("UI/Slider", 33)]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3,
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        private enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        private Image m_FillImage;
        private RectTransform m_FillContainerRect;
        private RectTransform m_HandleContainerRect;
        private Vector2 m_Offset = new Vector2(0f, 0f);

        protected Slider() { }

        public RectTransform fillRect
        {
            get => m_FillRect;
            set { if (SetPropertyUtility.SetClass(ref m_FillRect, value)) { UpdateCachedReferences(); UpdateVisuals(); } }
        }

        public RectTransform handleRect
        {
            get => m_HandleRect;
            set { if (SetPropertyUtility.SetClass(ref m_HandleRect, value)) { UpdateCachedReferences(); UpdateVisuals(); } }
        }

        public Direction direction
        {
            get => m_Direction;
            set { if (SetPropertyUtility.SetStruct(ref m_Direction, value)) UpdateVisuals(); }
        }

        public float minValue
        {
            get => m_MinValue;
            set { if (SetPropertyUtility.SetStruct(ref m_MinValue, value)) { Set(m_Value); UpdateVisuals(); } }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { if (SetPropertyUtility.SetStruct(ref m_MaxValue, value)) { Set(m_Value); UpdateVisuals(); } }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { if (SetPropertyUtility.SetStruct(ref m_WholeNumbers, value)) { Set(m_Value); UpdateVisuals(); } }
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue)) return 0f;
                return Mathf.InverseLerp(minValue, maxValue, value);
            }
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        protected virtual float stepSize => m_WholeNumbers ? 1f : (maxValue - minValue) * 0.1f;

        public virtual void Rebuild(CanvasUpdate executing) { }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateCachedReferences();
            Set(m_Value, false);
            UpdateVisuals();
        }

        /// <summary>
        /// This stub only redraws here. Unity's Slider also compares the value that the animated
        /// fill or handle now shows with the stored value, and raises onValueChanged when they
        /// differ.
        /// </summary>
        protected override void OnDidApplyAnimationProperties()
        {
            base.OnDidApplyAnimationProperties();
            UpdateVisuals();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (!IsActive()) return;
            UpdateVisuals();
        }

        private void UpdateCachedReferences()
        {
            if (m_FillRect != null && m_FillRect != (RectTransform)transform)
            {
                m_FillImage = m_FillRect.GetComponent<Image>();
                m_FillContainerRect = m_FillRect.parent as RectTransform;
            }
            else
            {
                m_FillRect = null;
                m_FillContainerRect = null;
                m_FillImage = null;
            }

            if (m_HandleRect != null && m_HandleRect != (RectTransform)transform)
                m_HandleContainerRect = m_HandleRect.parent as RectTransform;
            else
            {
                m_HandleRect = null;
                m_HandleContainerRect = null;
            }
        }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) newValue = Mathf.Round(newValue);
            return newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        private Axis axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? Axis.Horizontal : Axis.Vertical;
        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private void UpdateVisuals()
        {
            float nv = normalizedValue;
            if (m_FillContainerRect != null && m_FillRect != null)
            {
                Vector2 amin = new Vector2(0f, 0f), amax = new Vector2(1f, 1f);
                if (m_FillImage != null && m_FillImage.type == Image.Type.Filled)
                {
                    m_FillImage.fillAmount = nv;
                }
                else if (reverseValue)
                {
                    if (axis == Axis.Horizontal) amin.x = 1f - nv; else amin.y = 1f - nv;
                }
                else
                {
                    if (axis == Axis.Horizontal) amax.x = nv; else amax.y = nv;
                }
                m_FillRect.anchorMin = amin;
                m_FillRect.anchorMax = amax;
            }

            if (m_HandleContainerRect != null && m_HandleRect != null)
            {
                Vector2 amin = new Vector2(0f, 0f), amax = new Vector2(1f, 1f);
                float a = reverseValue ? 1f - nv : nv;
                if (axis == Axis.Horizontal) { amin.x = a; amax.x = a; } else { amin.y = a; amax.y = a; }
                m_HandleRect.anchorMin = amin;
                m_HandleRect.anchorMax = amax;
            }
        }

        private void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            RectTransform clickRect = m_HandleContainerRect != null ? m_HandleContainerRect : m_FillContainerRect;
            if (clickRect == null) return;
            Rect r = clickRect.rect;
            float size = axis == Axis.Horizontal ? r.width : r.height;
            if (size <= 0f) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out Vector2 local)) return;
            float along = axis == Axis.Horizontal ? local.x - r.x - m_Offset.x : local.y - r.y - m_Offset.y;
            float val = Mathf.Clamp01(along / size);
            normalizedValue = reverseValue ? 1f - val : val;
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);

            m_Offset = new Vector2(0f, 0f);
            if (m_HandleContainerRect != null &&
                RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera))
            {
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.pressEventCamera, out Vector2 localMousePos))
                    m_Offset = localMousePos;
            }
            else
            {
                UpdateDrag(eventData, eventData.pressEventCamera);
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                base.OnMove(eventData);
                return;
            }
            // This stub always steps the value when the move runs along the slider's axis. Unity's
            // Slider does so only when FindSelectableOnLeft, Right, Up or Down gives null in that
            // direction, and otherwise navigates. Its overrides of those methods give null in
            // Automatic mode along the slider's own axis. So in Unity, an Explicit neighbour set
            // in that direction takes the move instead of the value changing.
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (axis == Axis.Horizontal) Set(reverseValue ? value + stepSize : value - stepSize); else base.OnMove(eventData);
                    break;
                case MoveDirection.Right:
                    if (axis == Axis.Horizontal) Set(reverseValue ? value - stepSize : value + stepSize); else base.OnMove(eventData);
                    break;
                case MoveDirection.Up:
                    if (axis == Axis.Vertical) Set(reverseValue ? value - stepSize : value + stepSize); else base.OnMove(eventData);
                    break;
                case MoveDirection.Down:
                    if (axis == Axis.Vertical) Set(reverseValue ? value + stepSize : value - stepSize); else base.OnMove(eventData);
                    break;
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }

    // ------------------------------------------------------------------ Scrollbar

    [AddComponentMenu("UI/Scrollbar", 34)]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler, ICanvasElement
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3,
        }

        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        /// <summary>
        /// Unity exposes this field as the public numberOfSteps property. In this stub, it can only
        /// come from serialized data.
        /// </summary>
        [SerializeField] private int m_NumberOfSteps;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        private RectTransform m_ContainerRect;
        private Vector2 m_Offset = new Vector2(0f, 0f);

        protected Scrollbar() { }

        public RectTransform handleRect
        {
            get => m_HandleRect;
            set
            {
                m_HandleRect = value;
                UpdateCachedReferences();
                UpdateVisuals();
            }
        }

        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }

        public float value
        {
            get
            {
                float val = m_Value;
                if (m_NumberOfSteps > 1) val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return val;
            }
            set => Set(value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        public float size
        {
            get => m_Size;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Size == v) return;
                m_Size = v;
                UpdateVisuals();
            }
        }

        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual void Rebuild(CanvasUpdate executing) { }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateCachedReferences();
            Set(m_Value, false);
            UpdateVisuals();
        }

        private void UpdateCachedReferences()
        {
            m_ContainerRect = m_HandleRect != null ? m_HandleRect.parent as RectTransform : null;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float currentValue = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == value) return;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        private bool vertical => m_Direction == Direction.BottomToTop || m_Direction == Direction.TopToBottom;
        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private void UpdateVisuals()
        {
            if (m_ContainerRect == null || m_HandleRect == null) return;
            Vector2 amin = new Vector2(0f, 0f), amax = new Vector2(1f, 1f);
            float movement = Mathf.Clamp01(value) * (1f - size);
            float lo = reverseValue ? 1f - movement - size : movement;
            float hi = reverseValue ? 1f - movement : movement + size;
            if (vertical) { amin.y = lo; amax.y = hi; } else { amin.x = lo; amax.x = hi; }
            m_HandleRect.anchorMin = amin;
            m_HandleRect.anchorMax = amax;
        }

        private bool MayDrag(PointerEventData eventData)
        {
            return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData) || m_ContainerRect == null) return;
            m_Offset = new Vector2(0f, 0f);
            if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera) &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.pressEventCamera, out Vector2 local))
            {
                Rect hr = m_HandleRect.rect;
                m_Offset = new Vector2(local.x - (hr.x + hr.width * 0.5f), local.y - (hr.y + hr.height * 0.5f));
            }
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData) || m_ContainerRect == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(m_ContainerRect, eventData.position, eventData.pressEventCamera, out Vector2 local))
                return;
            Rect cr = m_ContainerRect.rect;
            Vector2 handleCorner = new Vector2(local.x - m_Offset.x - cr.x, local.y - m_Offset.y - cr.y);
            float handleLength = vertical ? cr.height * (1f - size) : cr.width * (1f - size);
            if (handleLength <= 0f) return;
            float along = vertical ? handleCorner.y - cr.height * size * 0.5f : handleCorner.x - cr.width * size * 0.5f;
            float v = Mathf.Clamp01(along / handleLength);
            value = reverseValue ? 1f - v : v;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            // This stub only updates the selection state on a press. Unity's Scrollbar also starts
            // a coroutine that keeps stepping the value toward the pointer while the track outside
            // the handle is held. Unity's Scrollbar also overrides OnMove to change the value
            // along its axis, which this stub does not do.
            base.OnPointerDown(eventData);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }

    // ------------------------------------------------------------------ ScrollRect

    [AddComponentMenu("UI/Scroll Rect", 37)]
    [SelectionBase]
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler,
        IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2,
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        /// <summary>
        /// Unity exposes movementType, scrollSensitivity, horizontalScrollbar and verticalScrollbar
        /// as properties. In this stub, they come only from serialized data. The scrollbar
        /// listeners are wired only in OnEnable, whereas Unity's scrollbar setters rewire them at
        /// once.
        /// </summary>
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_PointerStartLocalCursor;
        protected Vector2 m_ContentStartPosition;
        private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;

        // Bounds in the view's local space: min and max corners.
        private Vector2 m_ViewMin, m_ViewMax, m_ContentMin, m_ContentMax;
        private Vector2 m_PrevPosition;
        private Vector2 m_PrevViewMin, m_PrevViewMax, m_PrevContentMin, m_PrevContentMax;
        [NonSerialized] private bool m_HasPrev;

        protected ScrollRect() { }

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public virtual void Rebuild(CanvasUpdate executing) { }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1f;
        public virtual float preferredWidth => -1f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => -1f;
        public virtual float preferredHeight => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => -1;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Horizontal && m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
            if (m_Vertical && m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Dragging = false;
            m_HasPrev = false;
            m_Velocity = new Vector2(0f, 0f);
            base.OnDisable();
        }

        public override bool IsActive() => base.IsActive() && m_Content != null;

        // ---- bounds ----

        protected void UpdateBounds()
        {
            RectTransform vr = viewRect;
            if (vr != null)
            {
                Rect r = vr.rect;
                m_ViewMin = new Vector2(r.x, r.y);
                m_ViewMax = new Vector2(r.x + r.width, r.y + r.height);
            }
            if (m_Content == null || vr == null)
            {
                m_ContentMin = m_ContentMax = new Vector2(0f, 0f);
                return;
            }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = vr.InverseTransformPoint(corners[i]);
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
            }
            m_ContentMin = new Vector2(minX, minY);
            m_ContentMax = new Vector2(maxX, maxY);

            // Content smaller than the view is placed by its pivot, as Unity does.
            float cw = maxX - minX, ch = maxY - minY;
            float vw = m_ViewMax.x - m_ViewMin.x, vh = m_ViewMax.y - m_ViewMin.y;
            Vector2 pivot = m_Content.pivot;
            if (cw < vw)
            {
                float diff = vw - cw;
                m_ContentMin.x -= diff * pivot.x;
                m_ContentMax.x += diff * (1f - pivot.x);
            }
            if (ch < vh)
            {
                float diff = vh - ch;
                m_ContentMin.y -= diff * pivot.y;
                m_ContentMax.y += diff * (1f - pivot.y);
            }
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = new Vector2(0f, 0f);
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Vector2 min = m_ContentMin, max = m_ContentMax;
            if (m_Horizontal)
            {
                min.x += delta.x; max.x += delta.x;
                float maxOffset = m_ViewMax.x - max.x;
                float minOffset = m_ViewMin.x - min.x;
                if (minOffset < -0.001f) offset.x = minOffset;
                else if (maxOffset > 0.001f) offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                min.y += delta.y; max.y += delta.y;
                float maxOffset = m_ViewMax.y - max.y;
                float minOffset = m_ViewMin.y - min.y;
                if (maxOffset > 0.001f) offset.y = maxOffset;
                else if (minOffset < -0.001f) offset.y = minOffset;
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        // ---- normalized position ----

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                float cs = m_ContentMax.x - m_ContentMin.x, vs = m_ViewMax.x - m_ViewMin.x;
                if (cs <= vs || Mathf.Approximately(cs, vs)) return m_ViewMin.x > m_ContentMin.x ? 1f : 0f;
                return (m_ViewMin.x - m_ContentMin.x) / (cs - vs);
            }
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get
            {
                UpdateBounds();
                float cs = m_ContentMax.y - m_ContentMin.y, vs = m_ViewMax.y - m_ViewMin.y;
                if (cs <= vs || Mathf.Approximately(cs, vs)) return m_ViewMin.y > m_ContentMin.y ? 1f : 0f;
                return (m_ViewMin.y - m_ContentMin.y) / (cs - vs);
            }
            set => SetNormalizedPosition(value, 1);
        }

        private void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float cmin = axis == 0 ? m_ContentMin.x : m_ContentMin.y;
            float cs = axis == 0 ? m_ContentMax.x - m_ContentMin.x : m_ContentMax.y - m_ContentMin.y;
            float vmin = axis == 0 ? m_ViewMin.x : m_ViewMin.y;
            float vs = axis == 0 ? m_ViewMax.x - m_ViewMin.x : m_ViewMax.y - m_ViewMin.y;
            float hiddenLength = cs - vs;
            float contentBoundsMinPosition = vmin - value * hiddenLength;
            Vector3 lp = m_Content.localPosition;
            float cur = axis == 0 ? lp.x : lp.y;
            float newLocalPosition = cur + contentBoundsMinPosition - cmin;
            if (Mathf.Abs(cur - newLocalPosition) > 0.01f)
            {
                if (axis == 0) lp.x = newLocalPosition; else lp.y = newLocalPosition;
                m_Content.localPosition = lp;
                if (axis == 0) m_Velocity.x = 0f; else m_Velocity.y = 0f;
                UpdateBounds();
            }
        }

        // ---- events ----

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            UpdateBounds();

            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0f;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0f;
            }

            Vector2 position = m_Content.anchoredPosition;
            position += delta * m_ScrollSensitivity;
            // Unity's OnScroll pulls the position back inside the view only for Clamped; Elastic
            // content may overscroll there and spring back later. This stub pulls it back for both
            // Elastic and Clamped.
            if (m_MovementType != MovementType.Unrestricted)
                position += CalculateOffset(position - m_Content.anchoredPosition);

            SetContentAnchoredPosition(position);
            UpdateBounds();
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Velocity = new Vector2(0f, 0f);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            UpdateBounds();
            m_PointerStartLocalCursor = new Vector2(0f, 0f);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 localCursor))
                return;
            UpdateBounds();
            Vector2 pointerDelta = localCursor - m_PointerStartLocalCursor;
            Vector2 position = m_ContentStartPosition + pointerDelta;
            // Elastic overscroll is not simulated: both Elastic and Clamped keep the content inside.
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            SetContentAnchoredPosition(position);
        }

        protected virtual void LateUpdate()
        {
            // No inertia, deceleration or elastic spring-back runs in this stub, so m_Velocity is
            // only ever reset to zero. Unity's ScrollRect moves the content by velocity and
            // elasticity here in LateUpdate.
            if (m_Content == null) return;
            UpdateBounds();
            Vector2 pos = m_Content.anchoredPosition;
            if (!m_HasPrev || pos != m_PrevPosition || m_ViewMin != m_PrevViewMin || m_ViewMax != m_PrevViewMax ||
                m_ContentMin != m_PrevContentMin || m_ContentMax != m_PrevContentMax)
            {
                UpdateScrollbars();
                if (m_HasPrev) m_OnValueChanged.Invoke(normalizedPosition);
                m_PrevPosition = pos;
                m_PrevViewMin = m_ViewMin; m_PrevViewMax = m_ViewMax;
                m_PrevContentMin = m_ContentMin; m_PrevContentMax = m_ContentMax;
                m_HasPrev = true;
            }
        }

        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar != null)
            {
                float cs = m_ContentMax.x - m_ContentMin.x, vs = m_ViewMax.x - m_ViewMin.x;
                m_HorizontalScrollbar.size = cs > 0f ? Mathf.Clamp01(vs / cs) : 1f;
                m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            }
            if (m_VerticalScrollbar != null)
            {
                float cs = m_ContentMax.y - m_ContentMin.y, vs = m_ViewMax.y - m_ViewMin.y;
                m_VerticalScrollbar.size = cs > 0f ? Mathf.Clamp01(vs / cs) : 1f;
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }
        }
    }

    // ------------------------------------------------------------------ InputField (legacy)

    [AddComponentMenu("UI/Legacy/Input Field", 103)]
    public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class EndEditEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private EndEditEvent m_OnDidEndEdit = new EndEditEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [NonSerialized] private bool m_IsFocused;

        protected InputField() { }

        public Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool isFocused => m_IsFocused;
        public EndEditEvent onEndEdit { get => m_OnDidEndEdit; set => m_OnDidEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public OnValidateInput onValidateInput { get; set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        private void SetText(string value, bool sendCallback)
        {
            string v = value ?? string.Empty;
            if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
            if (m_Text == v) return;
            m_Text = v;
            if (m_TextComponent != null) m_TextComponent.text = v;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(v);
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        /// <summary>
        /// Focus takes effect at once in this stub. In Unity, ActivateInputField only requests
        /// activation, and isFocused becomes true at the next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_IsFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_IsFocused) return;
            m_IsFocused = false;
            m_OnDidEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        /// <summary>
        /// This stub reads no keyboard input, never calls onValidateInput, and has no OnSubmit.
        /// Unity's InputField processes typed characters and editing keys here while it is focused,
        /// and sends onSubmit and onEndEdit when Enter is pressed.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData) { }
    }
}
