/*
 * Runs the properties panel for one selected chamber node. It shows the node's reference and IL
 * text, colour, drawing style, size and sewer type, and has a separate mode for editing the nodes
 * that lie inside the chamber's footprint. InitChamberProperties loads every field from the chosen
 * node into CurrentChamber, which all the other handlers read and change. Text reaches the node on
 * every keystroke and becomes one undoable action at end-edit. Style edits snapshot the old state
 * first and either restyle the node in place or replace it when the style enters or leaves
 * Channel, finishing one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static ActionManager;
using static ChamberProperties;
using DrainPlan;
using static DrainPlan.DrainConfig;

public class ChamberPropertiesManager : MonoBehaviour
{
    /// <summary>
    /// Side of the node that CalculatePanelPosition placed the panel on.
    /// CalculateColorPickerPosition reads it so the colour picker opens further out on that same
    /// side instead of covering the node.
    /// </summary>
    public enum PropertiesPanelSide
    {
        Left,
        Right
    }

    /// <summary>
    /// Shared scratch buffer for GetWorldCorners in CalculatePanelPosition and GetScreenRect.
    /// Because it is static, each call overwrites it, and its contents are only meaningful inside
    /// the method that just filled it.
    /// </summary>
    private static readonly Vector3[] fourCornersTemp = new Vector3[4];

    /// <summary>
    /// Order used by the next and previous sewer-type arrows, wrapping at both ends. Auto is not in
    /// the list, so the arrows can move a chamber off Auto but never back onto it.
    /// </summary>
    static readonly DrainPlan.SewerType[] CycleableSewerTypes = new[]
    {
        DrainPlan.SewerType.Foul,
        DrainPlan.SewerType.Storm,
        DrainPlan.SewerType.Combined,
        DrainPlan.SewerType.Custom1,
        DrainPlan.SewerType.Custom2,
        DrainPlan.SewerType.Custom3
    };

    /// <summary>
    /// Hub through which every other manager is reached, including the line panel, text editor,
    /// drainage tool, toolbar, save manager and pan/zoom script. Most methods dereference it
    /// directly, so it must be assigned in the inspector.
    /// </summary>
    [SerializeField]
    private UIServiceHub app;
    [Header("Current")]
    public ChamberProperties CurrentChamber;
    [Header("Pages")]
    public GameObject ChamberPropertiesUI;
    public GameObject mainContent;
    public GameObject connectionsPanel;

    [Header("Flags")]
    public bool ishovering_Chamberproperties;
    public bool chamberColorMode;

    [Header("Chamber Properties")]
    public TMP_InputField ReferenceField;
    public TMP_InputField ILField;

    public Image chamberStylePreview;
    public TextMeshProUGUI styleTextPreview;

    [Header("Edit style button")]
    public Button editStyleBttn;
    public TextMeshProUGUI editStyleText;

    [Header("sprites")]
    public Sprite acoSprite;

    [Header("Colour")]
    public Button ChamberColorButton;
    public Image chamberColorPreview;
    public ColorSelector colorSelector;

    [Header("Size")]
    public TextMeshProUGUI SizeField;
    public TMP_InputField lengthInput;
    public TMP_InputField widthInput;

    [Space(10)]
    public RectTransform styleSizePrevContainer;
    public Image styleSizePreviewImage;

    [SerializeField]
    private RectTransform TextContainer;

    [Header("Panel Title")]
    public TextMeshProUGUI panelTitle;

    [Header("Panel Layout")]
    [SerializeField] private RectTransform chamberPropertiesPanel;
    /// <summary>
    /// Heights given to chamberPropertiesPanel by ApplyBlindChamberEditRules. The blind height is
    /// used when the style button and style container are hidden for a blind chamber.
    /// </summary>
    [SerializeField] private float normalPanelHeight = 200f;
    [SerializeField] private float blindPanelHeight = 140f;
    [SerializeField] private GameObject styleContainer;

    [Header("Style tab")]
    public GameObject sizeFieldPanel;
    public RectTransform sizeFieldInputBtn;

    [Header("Connections Tab")]
    public Button editConnectionsButton;

    [Header("Delete Connection Panel")]
    public GameObject deleteConnectionCheckUI;
    public TextMeshProUGUI connectionNameLabel;

    [Header("Sewer Type DropDown")]
    public Outline sewerTypeDDOutline;
    public TextMeshProUGUI sewerTypeLabel;
    public Button nextButton;
    public Button prevButton;

    [Header("text style buttons")]
    public GameObject refStyleBttn;
    public GameObject ilStyleBttn;
    [Header("Actions")]
    [SerializeField] private Transform actions;

    [SerializeField] private GameObject duplicateAction;

    /// <summary>
    /// Set while SetChamberStyle is swapping the node for a new one. It stops
    /// CloseChamberProperties from running ApplyStyleChanges in the middle of the swap, and is
    /// cleared again by applyStyleNextFrame, ApplyStyleChanges or an in-place restyle.
    /// </summary>
    private bool suppressStyleApplyOnClose = false;
    /// <summary>
    /// State for connection editing. chambersWithin holds the nodes found inside the target's
    /// footprint. prevChamberColors keeps each highlighted node's ChamberSelectedColor so
    /// exitEditConnectionMode can restore it. activeConnectionLabels holds the label instances,
    /// which are destroyed on entry and on exit.
    /// </summary>
    private List<ChamberProperties> chambersWithin = new List<ChamberProperties>();
    private Dictionary<ChamberProperties, Color> prevChamberColors = new();
    private readonly List<GameObject> activeConnectionLabels = new();

    private PropertiesPanelSide currentPanelSide;

    // Track the field's "before" value per edit session
    string refEditStart;
    string ilEditStart;

    /// <summary>
    /// While true, the onValueChanged handlers return at once. This keeps programmatic writes to
    /// the fields, at panel load and at end-edit commit, from being pushed to the node a second
    /// time.
    /// </summary>
    private bool suppressEdit = false;

    /// <summary>
    /// prevConfig and prevAcoPos are captured by editChamberStyle and used by ExitEditStyle to
    /// revert. SetChamberStyle treats a prevAcoPos of Vector3.zero as "no wrapper position saved".
    /// </summary>
    private DrainPlan.DrainConfig prevConfig;
    private Vector3 prevAcoPos;
    /// <summary>
    /// Zoom state saved when connection editing starts. exitEditConnectionMode falls back to a
    /// minimum zoom of 25 and a zoom of 1000 when these are still zero.
    /// </summary>
    private float prevZoom, prevMinZoom;

    [SerializeField] private GameObject connectionLabelPrefab;
    [SerializeField] private Transform mainConnectionParent;
    /// <summary>
    /// tempCode holds the code of the node awaiting delete confirmation, between
    /// deleteConnectionCheck and deleteConnectionPoint. isEdittingConnections blocks
    /// CloseChamberProperties and lets Return leave the mode.
    /// </summary>
    string tempCode;
    bool isEdittingConnections;


    /// <summary>
    /// Flash settings: alpha moves between flashMin and flashMax. With flashSpeed 2,
    /// PingPong(Time.time * 2, 1) completes one low-high-low cycle every second.
    /// </summary>
    Coroutine flashRoutine;
    Button flashTargetButton;
    float flashMin = 0.5f;
    float flashMax = 1f;
    float flashSpeed = 2f;

    public void Start()
    {

        // The panel starts hidden. The listeners wired below split text editing into three parts:
        // select captures the starting value, value change updates the node live, and end-edit
        // records the undo action.
        ChamberPropertiesUI.SetActive(false);


        ishovering_Chamberproperties = false;
        ReferenceField.onValueChanged.AddListener(onRefFieldChange);
        ILField.onValueChanged.AddListener(OnILFieldChange);

        ReferenceField.onSelect.AddListener(referenceSelect);   // focus
        ILField.onSelect.AddListener(ILSelect);

        ReferenceField.onEndEdit.AddListener(RefEndEdit);
        ILField.onEndEdit.AddListener(ILEndEdit);

        connectionsPanel.gameObject.SetActive(false);
    }
    // Update is called once per frame
    public void Update()
    {
        //check for open colour picker
        if (colorSelector.gameObject.activeSelf && chamberColorMode && CurrentChamber != null)
        {
            // While the picker is open in chamber colour mode, its current colour is applied to
            // the node and the preview swatch every frame. This gives a live preview with no
            // confirm step needed for it to show.
            Color selectedColour = colorSelector.selectedCol;
            SetColourButton(selectedColour);
            SetColour(CurrentChamber, selectedColour);
        }

        // The colour polling above runs even with the panel hidden. All keyboard handling below
        // needs the panel to be shown.
        if (!ChamberPropertiesUI.activeSelf) return;

        // Tab swaps focus between the Reference and IL fields, or between length and width, but
        // only when one of those four fields already has focus. The node's text properties are
        // told which text field now has focus.
        if (Input.GetKeyDown(KeyCode.Tab) && IsPropertiesPanelFieldFocused())
        {
            bool handled = false;

            if (ReferenceField.isFocused)
            {
                ILField.ActivateInputField();
                ReferenceField.DeactivateInputField();
                if (CurrentChamber != null)
                {
                    var ppTab = CurrentChamber.textProperties;
                    if (ppTab != null) ppTab.NotifyFieldIntent(ppTab.ILInputField, false);
                }
                handled = true;
            }
            else if (ILField.isFocused)
            {
                ReferenceField.ActivateInputField();
                ILField.DeactivateInputField();
                if (CurrentChamber != null)
                {
                    var ppTab = CurrentChamber.textProperties;
                    if (ppTab != null) ppTab.NotifyFieldIntent(ppTab.RefInputField, false);
                }
                handled = true;
            }

            // The size pair is only checked when neither text field had focus, so a single Tab
            // press moves focus at most once.
            if (!handled)
            {
                if (lengthInput.isFocused)
                {
                    widthInput.ActivateInputField();
                    lengthInput.DeactivateInputField();
                }
                else if (widthInput.isFocused)
                {
                    lengthInput.ActivateInputField();
                    widthInput.DeactivateInputField();
                }
            }
        }

        // Return commits the typed length and width while the size sub-panel is open.
        if (sizeFieldPanel != null && sizeFieldPanel.activeSelf && Input.GetKeyDown(KeyCode.Return))
        {
            SetChamberSize();
        }

        // Return also leaves connection-edit mode. This check is independent of the size check
        // above, so Return in both states does both.
        if (isEdittingConnections && Input.GetKeyDown(KeyCode.Return))
        {
            exitEditConnectionMode();
        }
    }

    public void InitChamberProperties(ChamberProperties chamber)
    {
        // A null chamber is ignored. Otherwise the panel is fully repopulated even if it is
        // already open for another node.
        if (chamber == null) return;

        // Close Line Properties if it's open — only one panel at a time
        if (app.linePropertiesManager != null && app.linePropertiesManager.LineProperiesUI.activeSelf)
        {
            app.linePropertiesManager.CloseLineProperties();
        }

        CurrentChamber = chamber;
        ChamberProperties chamberProperties = chamber.GetComponent<ChamberProperties>();
        if (chamberProperties == null) return;

        // The size, connections and delete-confirm sub-views are reset so that opening the panel
        // always lands on the main view.
        sizeFieldPanel.SetActive(false);
        connectionsPanel.SetActive(false);
        deleteConnectionCheckUI.SetActive(false);
        ishovering_Chamberproperties = true;

        // The position is computed only when the panel was hidden. Selecting another chamber while
        // the panel is open reuses its current spot.
        if (!ChamberPropertiesUI.activeSelf)
        {
            ChamberPropertiesUI.SetActive(true);
            mainContent.SetActive(true);

            Vector3 targetPos = CalculatePanelPosition(chamber);
            ChamberPropertiesUI.GetComponent<RectTransform>().position = targetPos;
        }
        chamberColorMode = false;
        colorSelector.gameObject.SetActive(false);
        // The node's text is copied in without firing change listeners, so opening the panel never
        // writes back into the node or changes the style-button state through the handlers.
        suppressEdit = true;
        ReferenceField.SetTextWithoutNotify(chamberProperties.ReferenceInputField.text);
        ILField.SetTextWithoutNotify(chamberProperties.ILInputField.text);
        suppressEdit = false;
        UpdateTextStyleButtonVisibility();

        // The Reference placeholder shows the node's GameObject name and is visible only while the
        // field is blank. Updatereference renames non-simple nodes to their reference, so the
        // placeholder usually echoes the last non-blank reference.
        var placeholderRef = ReferenceField.placeholder as TextMeshProUGUI;
        if (placeholderRef != null)
        {
            placeholderRef.text = chamberProperties.gameObject.name;
            placeholderRef.gameObject.SetActive(string.IsNullOrWhiteSpace(ReferenceField.text));
        }

        var placeholderIL = ILField.placeholder as TextMeshProUGUI;
        if (placeholderIL != null)
        {
            // IL placeholder is "IL" legend; make sure it's not something else
            if (string.IsNullOrWhiteSpace(placeholderIL.text))
                placeholderIL.text = "IL";
            placeholderIL.gameObject.SetActive(string.IsNullOrWhiteSpace(ILField.text));
        }

        // Focus goes to the Reference field after a short delay through ActivateRefInput. Its
        // onSelect then runs referenceSelect and captures the starting value for undo.
        StartCoroutine(ActivateRefInput());

        SetColourButton(chamberProperties.chamberColor);

        setupChamberStyleFields(chamberProperties);

        // Only styled nodes get the drain highlight; DrainStyle.None nodes are left as they are.
        if (chamberProperties.drainStyle != DrainPlan.DrainStyle.None)
            chamberProperties.SetDrainHighlight(true);

        // The blind and connect-pipe rules run last, so their visibility and interactable settings
        // win over anything set above.
        ApplyBlindChamberEditRules(chamberProperties);

    }

    public void CloseChamberProperties(bool deselectChamber = false)
    {
        // Does nothing while connection editing is active; exitEditConnectionMode has to run
        // first.
        if (isEdittingConnections) return;

        chamberColorMode = false;
        CollapseILEmptyIfNeeded(positionTextEditor: false);

        // Finishes any style session by lifting run-aware suppression and recording the edit. This
        // is skipped while a node replacement is pending, because applyStyleNextFrame records it
        // instead.
        if (!suppressStyleApplyOnClose) ApplyStyleChanges();

        ishovering_Chamberproperties = false;
        if (colorSelector.gameObject.activeSelf) colorSelector.gameObject.SetActive(false);

        // Only when asked does closing also drop the selection. Otherwise CurrentChamber stays set
        // after the panel hides.
        if (deselectChamber && CurrentChamber != null)
        {
            CurrentChamber.SilentDeselectFromProperties();
            CurrentChamber = null;
        }

        ChamberPropertiesUI.SetActive(false);
        app.drainageLibraryManager.isChangingStyle = false;
    }

    private Vector3 CalculatePanelPosition(ChamberProperties chamber)
    {
        // The target's screen bounds come from the main camera. For nodes inside an AcoScript
        // wrapper, the wrapper's rect is used so the panel clears the whole unit.
        Camera cam = Camera.main;
        RectTransform targetRT = chamber.GetComponent<RectTransform>();

        AcoScript acoScript = chamber.GetComponentInParent<AcoScript>();
        if (acoScript != null) targetRT = acoScript.GetComponent<RectTransform>();

        RectTransform panelRT = ChamberPropertiesUI.GetComponent<RectTransform>();
        if (targetRT == null || panelRT == null) return panelRT.position;

        Canvas canvas = panelRT.GetComponentInParent<Canvas>();
        if (canvas == null) return panelRT.position;

        Camera uiCam = (canvas.renderMode == RenderMode.WorldSpace) ? canvas.worldCamera : null;
        RectTransform canvasRT = canvas.GetComponent<RectTransform>();

        float screenW = Screen.width;
        float screenH = Screen.height;

        // ---- Compute target bounds in screen space ----
        targetRT.GetWorldCorners(fourCornersTemp);

        // Min/max start at the opposite extremes so the first projected corner sets all four
        // bounds. The centre is the average of the four projected corners.
        float targetLeft = float.MaxValue;
        float targetRight = float.MinValue;
        float targetBottom = float.MaxValue;
        float targetTop = float.MinValue;
        Vector2 targetCenterScreen = Vector2.zero;

        for (int i = 0; i < 4; i++)
        {
            Vector2 sp = cam.WorldToScreenPoint(fourCornersTemp[i]);
            targetCenterScreen += sp;
            targetLeft = Mathf.Min(targetLeft, sp.x);
            targetRight = Mathf.Max(targetRight, sp.x);
            targetBottom = Mathf.Min(targetBottom, sp.y);
            targetTop = Mathf.Max(targetTop, sp.y);
        }

        targetCenterScreen /= 4f;

        // ---- Panel world size (screen space) ----
        panelRT.GetWorldCorners(WorldToUIPositioner.Corners);

        // GetWorldCorners returns the corners in the order bottom-left, top-left, top-right,
        // bottom-right, so corners 0 and 2 are opposite diagonals. Their difference gives the
        // panel's on-screen width and height.
        Vector2 panelLeftScreen = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[0]);
        Vector2 panelRightScreen = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[2]);

        float panelScreenW = Mathf.Abs(panelRightScreen.x - panelLeftScreen.x);
        float panelScreenH = Mathf.Abs(panelRightScreen.y - panelLeftScreen.y);

        float halfW = panelScreenW * 0.5f;
        float halfH = panelScreenH * 0.5f;

        Vector2 targetScreen = Vector2.zero;

        // ---- GAP (world-scale aware) ----
        const float horizontalGap = 120f; // tweak here

        // ---------- Try RIGHT ----------
        float desiredRightX = targetRight + horizontalGap + halfW;
        // The panel goes to the right when its centre, 120px past the target's right edge plus
        // half its width, still leaves 80px before the screen edge. Example: screen 1920, target
        // right edge 1500, panel 400 wide gives a centre of 1820, whose right edge plus margin is
        // 2100, so it does not fit.
        bool rightFits = desiredRightX + halfW + 80f <= screenW;

        currentPanelSide = PropertiesPanelSide.Right;

        if (rightFits)
        {
            // Snap relative to the selected chamber/aco (clean, stable)
            targetScreen.x = desiredRightX;
            currentPanelSide = PropertiesPanelSide.Right;
        }
        else
        {
            // ---------- Fallback: LEFT ----------
            float desiredLeftX = targetLeft - horizontalGap - halfW;

            // Left fallback, continuing the example: target left edge 1400 gives 1400 - 120 - 200
            // = 1080. That is above the floor of 80 + 200 = 280, so 1080 is used. The floor only
            // applies when the left side is also short of room.
            targetScreen.x = Mathf.Max(desiredLeftX, (80f + halfW)); // safe clamp only if needed
            currentPanelSide = PropertiesPanelSide.Left;
        }

        // Vertical always centered on target, but clamped to screen
        float desiredY = targetCenterScreen.y;
        // The vertical centre follows the target's centre but keeps 250px plus half the panel
        // height clear of both the top and bottom edges.
        targetScreen.y = Mathf.Clamp(desiredY, 250f + halfH, screenH - 250f - halfH);

        // Convert to world
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            canvasRT,
            targetScreen,
            uiCam,
            out Vector3 worldPos
        );

        return worldPos;
    }
    /// <summary>
    /// The picker is centred one gap beyond the panel's outer edge on the side the panel chose. The
    /// gap is 20% of the panel's screen width, so a 400px-wide panel gives 80px. Only the vertical
    /// position is clamped, to keep the picker's full height on screen.
    /// </summary>
    private Vector3 CalculateColorPickerPosition()
    {
        RectTransform panelRT = ChamberPropertiesUI.GetComponent<RectTransform>();
        RectTransform pickerRT = colorSelector.GetComponent<RectTransform>();

        Canvas canvas = panelRT.GetComponentInParent<Canvas>();
        Camera uiCam = (canvas.renderMode == RenderMode.WorldSpace) ? canvas.worldCamera : null;
        RectTransform canvasRT = canvas.GetComponent<RectTransform>();

        // Panel screen rect
        Rect panelRect = GetScreenRect(panelRT, uiCam);

        float pickerW = pickerRT.rect.width;
        float pickerH = pickerRT.rect.height;

        float screenW = Screen.width;
        float screenH = Screen.height;

        // ---- Proportional offset ----
        // 20% of panel width
        float gap = panelRect.width * 0.2f;

        float desiredX;
        if (currentPanelSide == PropertiesPanelSide.Right)
        {
            // Panel is on right → color picker goes RIGHT of panel
            desiredX = panelRect.xMax + gap + (pickerW * 0.5f);
        }
        else
        {
            // Panel is on left → color picker goes LEFT of panel
            desiredX = panelRect.xMin - gap - (pickerW * 0.5f);
        }

        // ---- Vertical alignment (centered on panel) ----
        float desiredY = panelRect.center.y;
        // Clamp to screen
        desiredY = Mathf.Clamp(
            desiredY,
            pickerH * 0.5f,
            screenH - pickerH * 0.5f
        );

        Vector2 targetScreen = new Vector2(desiredX, desiredY);

        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            canvasRT,
            targetScreen,
            uiCam,
            out Vector3 worldPos
        );

        return worldPos;
    }

    /// <summary>
    /// Projects all four world corners and takes their min and max. The result is an axis-aligned
    /// screen rect that still bounds a rotated or scaled RectTransform.
    /// </summary>
    private static Rect GetScreenRect(RectTransform rt, Camera cam)
    {
        rt.GetWorldCorners(fourCornersTemp);

        float minX = float.MaxValue;
        float minY = float.MaxValue;
        float maxX = float.MinValue;
        float maxY = float.MinValue;

        for (int i = 0; i < 4; i++)
        {
            Vector2 sp = RectTransformUtility.WorldToScreenPoint(
                cam,
                fourCornersTemp[i]
            );

            minX = Mathf.Min(minX, sp.x);
            minY = Mathf.Min(minY, sp.y);
            maxX = Mathf.Max(maxX, sp.x);
            maxY = Mathf.Max(maxY, sp.y);
        }

        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }

    public void onChamberPropertiesPanelClick()
    {
        // Clicking the panel background closes the floating text editor.
        app.textEditor.CloseEditor();
    }

    private bool IsPropertiesPanelFieldFocused()
    {
        // Unassigned fields count as unfocused, so Update's Tab handling runs only when a real
        // field has focus.
        return ((this.ReferenceField != null && this.ReferenceField.isFocused) || (
            this.ILField != null && this.ILField.isFocused) || (
            this.lengthInput != null && this.lengthInput.isFocused) || (
            this.widthInput != null && this.widthInput.isFocused));
    }


    void referenceSelect(string value)
    {
        if (CurrentChamber == null) return;

        // The value at focus time becomes the undo "before" text. A blank field applies the global
        // text preset, but ApplyGlobalPresetIfLiveTextEmpty only does so when both the reference
        // and the IL are blank.
        refEditStart = ReferenceField.text;
        if (string.IsNullOrWhiteSpace(ReferenceField.text))
            ApplyGlobalPresetIfLiveTextEmpty();

        // The node's PropertiesScript is told this field is now the one being edited. Tab and
        // collapse in this class send false to the same call when moving intent away.
        var pp = CurrentChamber.GetComponent<PropertiesScript>();
        if (pp != null) pp.NotifyFieldIntent(pp.RefInputField, true);
    }

    void ILSelect(string value)
    {
        if (CurrentChamber == null) return;

        ilEditStart = ILField.text;
        if (string.IsNullOrWhiteSpace(ILField.text))
            ApplyGlobalPresetIfLiveTextEmpty();

        var pp = CurrentChamber.GetComponent<PropertiesScript>();
        if (pp != null) pp.NotifyFieldIntent(pp.ILInputField, true);
    }

    void onRefFieldChange(string value)
    {
        // Runs on every keystroke. The text goes to the live text target, which is the Point node
        // for an AcoScript unit, so the drawing updates while typing; no undo entry is made here.
        if (suppressEdit) return;

        UpdateTextStyleButtonVisibility();
        var target = GetLiveTextTarget();
        if (target != null) Updatereference(value, target.gameObject);
    }

    void OnILFieldChange(string value)
    {
        if (suppressEdit) return;

        UpdateTextStyleButtonVisibility();
        var target = GetLiveTextTarget();
        if (target != null) UpdateIL(value, target.gameObject);
    }

    /// <summary>
    /// Records one undo action per edit session. Nothing is recorded when the committed value
    /// equals the value captured at focus.
    /// </summary>
    void RefEndEdit(string value)
    {
        if (CurrentChamber == null) return;

        // ignore no-op
        if (value == refEditStart) return;

        // Both the Reference and IL edits use ActionType.Reference and are told apart by
        // fieldType. The payload stores the before and after text, keyed by the node's code, and
        // is serialised with JsonUtility.
        var payload = new ActionManager.TextPayload
        {
            objectCode = CurrentChamber.code,
            prevText = refEditStart,
            newText = value,
            fieldType = "Reference"
        };
        ActionManager.Instance.AddAction(
            "Edit Chamber Reference",
            ActionManager.ActionType.Reference,
            JsonUtility.ToJson(payload),
            "Chamber"
        );

        // The final value is written to CurrentChamber itself under suppressEdit. refEditStart
        // then becomes the committed value, so a repeated end-edit without changes records nothing
        // more.
        suppressEdit = true;
        Updatereference(value, CurrentChamber.gameObject);
        suppressEdit = false;
        refEditStart = value;
        UpdateTextStyleButtonVisibility();
    }

    void ILEndEdit(string value)
    {
        if (CurrentChamber == null) return;
        // Same undo rule as RefEndEdit: an unchanged IL value records nothing.
        if (value == ilEditStart) return;

        var payload = new ActionManager.TextPayload
        {
            objectCode = CurrentChamber.code,
            prevText = ilEditStart,
            newText = value,
            fieldType = "IL"
        };
        ActionManager.Instance.AddAction(
            "Edit Chamber IL",
            ActionManager.ActionType.Reference,
            JsonUtility.ToJson(payload),
            "Chamber"
        );

        suppressEdit = true;
        UpdateIL(value, CurrentChamber.gameObject);
        suppressEdit = false;
        ilEditStart = value;
        UpdateTextStyleButtonVisibility();
    }


    IEnumerator ActivateRefInput()
    {
        // Waits 0.1 seconds, applies the global preset if the reference is still blank, then
        // focuses the field.
        yield return new WaitForSeconds(0.1f);
        if (CurrentChamber != null && string.IsNullOrWhiteSpace(ReferenceField.text))
            ApplyGlobalPresetIfLiveTextEmpty();
        ReferenceField.ActivateInputField();
    }

    public void Updatereference(string newref, GameObject chamber)
    {
        if (chamber == null) return;

        ChamberProperties properties = chamber.GetComponent<ChamberProperties>();
        if (properties == null || properties.textProperties == null) return;

        // Captured before the commit: true only when the node's reference and IL were both blank.
        // Together with isNowNonEmpty below, this detects the first time the label gets any text.
        bool wasEmpty = string.IsNullOrWhiteSpace(properties.ReferenceInputField.text)
                     && string.IsNullOrWhiteSpace(properties.ILInputField.text);

        // Channel-style nodes, nodes under an AcoScript and Aco-tagged nodes keep their GameObject
        // name. Other nodes are renamed to any non-blank reference; blanking the reference leaves
        // the last name in place.
        bool isSimpleNode = properties.drainStyle == DrainPlan.DrainStyle.Channel ||
                            properties.GetComponentInParent<AcoScript>() != null ||
                            properties.CompareTag("Aco");

        if (!isSimpleNode && !string.IsNullOrWhiteSpace(newref))
            chamber.gameObject.name = newref;

        // Keep in-memory properties and live TMP in lockstep while typing.
        properties.textProperties.CommitExternalRefChangeLive(newref, properties.ILInputField.text);

        bool isNowNonEmpty = !string.IsNullOrWhiteSpace(newref)
                      || !string.IsNullOrWhiteSpace(properties.ILInputField.text);

        // On the first empty-to-text transition, the reference text object is shown, given the
        // global preset and resized to fit. Later keystrokes only go through
        // CommitExternalRefChangeLive.
        if (wasEmpty && isNowNonEmpty)
        {
            properties.ReferenceText.SetActive(true);
            properties.ApplyGlobalReferenceTextPreset();
            properties.textProperties.ResizeRectTransform(true);
        }
    }

    /// <summary>
    /// Mirrors Updatereference for the IL line, passing the node's current reference with the new
    /// IL. It never renames the node.
    /// </summary>
    public void UpdateIL(string newIL, GameObject chamber)
    {
        if (chamber == null) return;

        ChamberProperties properties = chamber.GetComponent<ChamberProperties>();
        if (properties == null || properties.textProperties == null) return;

        bool wasEmpty = string.IsNullOrWhiteSpace(properties.ReferenceInputField.text)
                     && string.IsNullOrWhiteSpace(properties.ILInputField.text);

        // Keep in-memory properties and live TMP in lockstep while typing.
        properties.textProperties.CommitExternalRefChangeLive(properties.ReferenceInputField.text, newIL);

        bool isNowNonEmpty = !string.IsNullOrWhiteSpace(properties.ReferenceInputField.text)
                          || !string.IsNullOrWhiteSpace(newIL);

        if (wasEmpty && isNowNonEmpty)
        {
            properties.ReferenceText.SetActive(true);
            properties.ApplyGlobalReferenceTextPreset();
            properties.textProperties.ResizeRectTransform(true);
        }
    }

    /// <summary>
    /// Opens the text styling for the node's reference line; the IL line below works the same way.
    /// Both need CurrentChamber and its textProperties.
    /// </summary>
    public void OnRefStyleEditEnter()
    {
        if (CurrentChamber == null) return;
        CurrentChamber.textProperties.RefInputSelect();
    }

    public void OnDepthStyleEditEnter()
    {
        if (CurrentChamber == null) return;
        CurrentChamber.textProperties.ILInputSelect();
    }

    public void DeleteChamber()
    {
        if (CurrentChamber == null) return;

        // The panel is hidden and the node deselected before it is deleted, so no panel code runs
        // against a node that is being removed.
        ishovering_Chamberproperties = false;
        ChamberPropertiesUI.SetActive(false);

        ChamberProperties chamberProperties = CurrentChamber.GetComponent<ChamberProperties>();
        chamberProperties.isSelected = false;
        chamberProperties.Deselect();

        chamberProperties.DeleteChamber();
    }


    /// <summary>
    /// The blind check runs on CurrentChamber and again after resolving the real chamber. A chamber
    /// found through an AcoScript's Point goes through the same test. Channel-style chambers
    /// duplicate their whole AcoScript parent; all others duplicate the chamber's own object.
    /// </summary>
    public void DuplicateChamber()
    {
        // Get UIServiceHub to access objectSelectManager
        UIServiceHub uiServiceHub = FindFirstObjectByType<UIServiceHub>();
        if (uiServiceHub == null || uiServiceHub.objectSelectManager == null)
        {
            Debug.LogWarning("[ChamberProperties] Cannot duplicate chamber. ObjectSelectManager not found.");
            return;
        }

        // Check if we have a current chamber from ChamberProperties panel
        if (CurrentChamber == null)
        {
            Debug.LogWarning("[ChamberProperties] Cannot duplicate chamber. No current chamber.");
            return;
        }

        if (IsBlindChamber(CurrentChamber))
        {
            return;
        }

        // Use the current chamber from CurrentChamberProperties panel
        GameObject selectedObject = CurrentChamber.gameObject;

        if (selectedObject == null)
        {
            Debug.LogWarning("[ChamberProperties] Cannot duplicate chamber. No object selected.");
            return;
        }

        // Check if selected object is a chamber
        var acoScript = selectedObject.GetComponent<AcoScript>();
        ChamberProperties chamber = null;

        // When the selected object is itself an AcoScript wrapper with a Point, the Point is
        // treated as the chamber.
        if (acoScript != null && acoScript.Point != null)
        {
            chamber = acoScript.Point;
        }
        else
        {
            chamber = selectedObject.GetComponent<ChamberProperties>();
        }

        if (chamber == null)
        {
            Debug.LogWarning("[ChamberProperties] Selected object is not a chamber.");
            return;
        }

        if (IsBlindChamber(chamber))
        {
            return;
        }

        if (chamber.drainStyle == DrainPlan.DrainStyle.Channel)
        {
            AcoScript acoS = chamber.GetComponentInParent<AcoScript>();
            if (acoS != null)
            {
                selectedObject = acoS.gameObject;
            }
        }
        else
        {
            selectedObject = chamber.gameObject;

        }

        // Duplicate using objectSelectManager
        uiServiceHub.objectSelectManager.DuplicateObject(selectedObject);
    }

    public void ChangeChamberColor()
    {
        if (CurrentChamber == null || colorSelector == null) return;

        if (IsBlindChamber(CurrentChamber))
        {
            return;
        }

        // The picker position is computed from the panel's screen rect and flattened to z = 0.
        var acoChambRT = CalculateColorPickerPosition();
        acoChambRT.z = 0;

        var chamber = CurrentChamber.GetComponent<ChamberProperties>();

        // The drain highlight is removed before the picker opens, and the picker starts from the
        // node's chamberColor.
        chamber.SetDrainHighlight(false);

        Color col = Color.black;
        if (chamber != null)
        {
            col = chamber.chamberColor;
        }

        // Aco-tagged nodes take their starting colour from the wrapper's graphic instead of
        // chamberColor, matching where SetColour writes for them.
        if (CurrentChamber.gameObject.tag == "Aco")
        {
            AcoScript acoScript = chamber.GetComponentInParent<AcoScript>();
            if (acoScript != null)
            {
                col = acoScript.graphic.color;
            }

        }

        colorSelector.OpenColorPicker(acoChambRT, col);
        // Colour mode makes Update stream the picker's colour into the node every frame until the
        // panel closes or reopens.
        chamberColorMode = true;
        app.saveManager.hasUnsavedChanges = true;
    }

    public void SetChamberColour()
    {
        if (CurrentChamber == null) return;

        // Applies the picker's current colour once, using the same path Update uses during the
        // live preview.
        SetColour(CurrentChamber, colorSelector.selectedCol);
    }

    public void AddBranch()
    {
        StartCoroutine(AddBranchFromChamber());
    }

    private IEnumerator AddBranchFromChamber()
    {
        // Branches start from the Point of an AcoScript unit, not from the wrapper.
        var branchTarget = CurrentChamber;
        if (branchTarget != null)
        {
            var acoScript = branchTarget.GetComponentInParent<AcoScript>();
            if (acoScript != null && acoScript.Point != null)
                branchTarget = acoScript.Point;
        }

        if (branchTarget == null)
            yield break;

        // The panel is closed first, which also applies pending style edits. After one frame the
        // toolbar starts the branch tool from the resolved node.
        CloseChamberProperties();
        yield return null;
        app.drainToolbar.InitiateBranchFromNode(branchTarget);
    }

    private void SetColour(ChamberProperties chamberProperties, Color color)
    {
        // Nodes without a chamberButton are left unchanged.
        if (chamberProperties.chamberButton == null) return;

        // When the current chamber is Aco-tagged, only the wrapper graphic is recoloured and
        // chamberColor is not updated. Other nodes get both the button's normal colour and
        // chamberColor.
        if (CurrentChamber.gameObject.tag == "Aco")
        {
            AcoScript acoScript = chamberProperties.GetComponentInParent<AcoScript>();
            if (acoScript != null)
            {
                acoScript.graphic.color = color;
            }
        }
        else
        {
            ColorBlock colours = chamberProperties.chamberButton.colors;
            colours.normalColor = color;
            chamberProperties.chamberButton.colors = colours;
            chamberProperties.chamberColor = color;
        }
    }

    public void editChamberStyle()
    {
        // Switches the panel to the style library view. This happens before the null check, so a
        // null chamber still leaves mainContent hidden.
        mainContent.gameObject.SetActive(false);
        app.drainageLibraryManager.isChangingStyle = true;

        ChamberProperties chamberProperties = CurrentChamber;

        if (chamberProperties == null)
        {
            UnityEngine.Debug.LogWarning("[Chamber Properties] current Chamber is null!");
            return;
        }

        if (app.textEditor != null && app.textEditor.editorPanel.activeSelf)
        {
            app.textEditor.CloseEditor();
        }

        chamberProperties.HideRefs();

        // The run-aware "before" state is captured only if none is pending, so repeated style
        // changes in one session keep the earliest state. Recording stays suppressed until
        // ApplyStyleChanges or applyStyleNextFrame.
        if (CurrentChamber.prevRunAwareEdit == null
            || string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
        {
            CurrentChamber.prevRunAwareEdit =
                CurrentChamber.CaptureRunAwareEditState();
        }
        CurrentChamber.suppressRunAwareEdit = true;

        // Snapshot used by ExitEditStyle to restore the style, colour, size, sewer type and scale
        // mode.
        prevConfig = new DrainPlan.DrainConfig
        {
            drainStyle = chamberProperties.drainStyle,
            styleColor = chamberProperties.chamberColor,
            styleSizeMM = chamberProperties.chamberSize,
            sewerType = chamberProperties.sewerType,
            scaleMode = chamberProperties.scaleMode
        };

        // A channel node's parent is its wrapper. Its position is kept so a revert can rebuild the
        // channel in the same place.
        if (chamberProperties.drainStyle == DrainPlan.DrainStyle.Channel)
            prevAcoPos = chamberProperties.transform.parent.transform.position;

        setupChamberStyleFields(chamberProperties);
    }

    public void ExitEditStyle()
    {
        mainContent.SetActive(true);
        ChamberProperties chamberProperties = CurrentChamber;

        if (chamberProperties == null)
        {
            UnityEngine.Debug.LogWarning("[Chamber Properties] current Chamber is null!");
            return;
        }

        // Reverts to the snapshot. For a channel snapshot, SetChamberStyle returns without change
        // if the node is still a channel. If it was replaced by a non-channel node, a channel is
        // rebuilt at the saved wrapper position and then given the old colour.
        if (prevConfig != null)
        {
            if (prevConfig.drainStyle == DrainPlan.DrainStyle.Channel)
            {
                SetChamberStyle(DrainPlan.DrainStyle.Channel, false, restoreAcoPos: true);
                if (CurrentChamber != null)
                {
                    AcoScript acoScript = CurrentChamber.GetComponentInParent<AcoScript>();
                    if (acoScript != null)
                        acoScript.graphic.color = prevConfig.styleColor;
                    CurrentChamber.chamberColor = prevConfig.styleColor;
                }
            }
            else
            {
                chamberProperties.SetChamberStyle(prevConfig, false);
            }
            UpdateStylePreview(prevConfig.drainStyle);
        }
    }

    public void ApplyStyleChanges()
    {
        if (mainContent != null) mainContent.SetActive(true);

        if (CurrentChamber != null)
        {
            // Ends the style session: recording resumes and one run-aware edit is logged, but only
            // if a "before" state was captured by editChamberStyle or SetChamberStyle.
            CurrentChamber.suppressRunAwareEdit = false;

            if (CurrentChamber.prevRunAwareEdit != null
                && !string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
            {
                CurrentChamber.RecordRunAwareEdit("[Chamber Style Changed]");
            }

            suppressStyleApplyOnClose = false;
        }
    }

    private IEnumerator RepositionReferenceAfterStyleChange(ChamberProperties chamber)
    {
        // Let the style/layout/container size settle first.
        yield return null;

        // The chamber may have been destroyed during the frame that was skipped.
        if (chamber == null) yield break;

        chamber.RepositionReferenceText();
    }

    public void ChangeNodeStyleClicked()
    {
        if (CurrentChamber == null)
        {
            UnityEngine.Debug.LogWarning("Current Chamber is null!");
            return;
        }

        if (IsBlindChamber(CurrentChamber))
        {
            return;
        }

        // The library is reached through its static instance here, although other methods use
        // app.drainageLibraryManager.
        if (DrainageLibraryManager.Instance == null)
        {
            UnityEngine.Debug.LogWarning("DrainageLibraryManager instance not found!");
            return;
        }

        app.textEditor.CloseEditor();
        // Tell the library to open, passing the current style so it can highlight it
        DrainageLibraryManager.Instance.OpenLibrary(CurrentChamber.drainStyle);
    }

    public void selectStyle(DrainPlan.DrainStyle style)
    {
        if (CurrentChamber == null) return;
        // Picking a style in the library only records it and updates the preview. SetChamberStyle
        // does the actual rebuild.
        // A change into or out of Channel is not recorded here, because SetChamberStyle needs the
        // current style to decide whether to build or remove the channel wrapper.
        var selectedProps = CurrentChamber.GetComponent<ChamberProperties>();
        // Example: from SepticTank, picking Interceptor gives false == false, so the style is
        // stored. From Channel, picking SepticTank gives true == false, so drainStyle stays
        // Channel while the preview shows SepticTank.
        if ((selectedProps.drainStyle == DrainPlan.DrainStyle.Channel) == (style == DrainPlan.DrainStyle.Channel))
            selectedProps.drainStyle = style;
        UpdateStylePreview(style);
        app.saveManager.hasUnsavedChanges = true;
    }

    public void SetChamberStyle(DrainPlan.DrainStyle style, bool keepSizeSame = false, bool restoreAcoPos = false)
    {
        if (CurrentChamber == null) return;

        var chamberProperties = CurrentChamber.GetComponent<ChamberProperties>();
        if (chamberProperties == null) return;

        DrainConfig config = null;

        // Library styles come from the toolbar's style library, and a missing entry aborts with a
        // warning. None uses a built-in config: black, 200×200 mm, Fixed scale, keeping the
        // chamber's sewer type.
        if (style != DrainStyle.None)
        {
            config = app.drainToolbar.styleLibrary.GetStyle(style);
            if (config == null)
            {
                UnityEngine.Debug.LogWarning($"[ChamberPropertiesManager] No style config found for {style}");
                return;
            }
        }
        else
        {
            config = new DrainPlan.DrainConfig
            {
                drainStyle = DrainPlan.DrainStyle.None,
                styleColor = Color.black,
                styleSizeMM = new Vector2(200f, 200f),
                sewerType = CurrentChamber.sewerType,
                scaleMode = DrainPlan.ScaleMode.Fixed
            };
        }

        Color col = config.styleColor;
        SetColourButton(col);

        // A copy is used so that later changes, such as keepSizeSame overwriting the size, never
        // touch the shared library config.
        DrainPlan.DrainConfig localConfig = new DrainPlan.DrainConfig
        {
            drainStyle = config.drainStyle,
            styleColor = col,
            styleSizeMM = config.styleSizeMM,
            sewerType = config.sewerType,
            scaleMode = config.scaleMode,
            DisplaySizemm = config.DisplaySizemm,
            useCustomNodePosition = config.useCustomNodePosition,
            nodeLocalPosition = config.nodeLocalPosition
        };

        // 🔹 Channel creation
        if (style == DrainPlan.DrainStyle.Channel)
        {
            // Switching from channel → channel: nothing to rebuild.
            if (CurrentChamber.drainStyle == DrainPlan.DrainStyle.Channel)
                return;

            DrainPlan.DrainConfig channelConfig = app.drainToolbar.styleLibrary.GetStyle(DrainPlan.DrainStyle.Channel);

            // CreateNode places the node under a new wrapper, its parent, which takes the old
            // node's rotation.
            ChamberProperties newchamber = app.drainageTool.CreateNode(CurrentChamber.transform.position, channelConfig);

            GameObject acoWrapper = newchamber.transform.parent.gameObject;
            acoWrapper.transform.rotation = CurrentChamber.transform.rotation;

            // When reverting, the wrapper goes back to its saved position, and the node is placed
            // back at the old chamber's world position inside it.
            if (restoreAcoPos && prevAcoPos != Vector3.zero)
            {
                acoWrapper.transform.position = prevAcoPos;
                newchamber.transform.position = CurrentChamber.transform.position;
            }

            // 🔹 Keep all chamber references & text
            newchamber.code = CurrentChamber.code;
            newchamber.ReferenceInputField.text = CurrentChamber.ReferenceInputField.text;
            newchamber.ILInputField.text = CurrentChamber.ILInputField.text;

            newchamber.LineControllers = new List<lineController>(CurrentChamber.LineControllers);
            foreach (lineController lc in CurrentChamber.LineControllers)
            {
                // In each connected line, the old chamber's slot in dots is pointed at the new
                // node so the line stays attached. The new node's primary line is the old
                // chamber's primary line.
                int index = lc.dots.IndexOf(CurrentChamber);
                if (index >= 0)
                {
                    lc.dots[index] = newchamber;
                    if (newchamber.line == null && lc == CurrentChamber.line)
                    {
                        newchamber.line = lc;
                    }
                }
            }

            // Takes the "before" state now if none is pending, so the swap is recorded as one edit
            // against the node's state before replacement.
            if (CurrentChamber.prevRunAwareEdit == null
                || string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
            {
                CurrentChamber.prevRunAwareEdit = CurrentChamber.CaptureRunAwareEditState();
            }
            newchamber.prevRunAwareEdit = CurrentChamber.prevRunAwareEdit;

            // New container isn't placed in the run yet. Suppress until applyStyleNextFrame.
            newchamber.suppressRunAwareEdit = true;

            // The old chamber's line lists are emptied before DeleteChamber(false), so it no
            // longer refers to lines now held by the new node.
            CurrentChamber.LineControllers.Clear();
            CurrentChamber.line = null;

            // Keeps a close during the swap from applying the style against the node being
            // removed. CurrentChamber then switches to the new node, and the edit is recorded a
            // frame later.
            suppressStyleApplyOnClose = true;
            CurrentChamber.DeleteChamber(false);
            CurrentChamber = newchamber;
            StartCoroutine(applyStyleNextFrame());
        }

        // 🔹 Leaving channel: style is becoming non-channel
        else if (CurrentChamber.drainStyle == DrainPlan.DrainStyle.Channel && style != DrainPlan.DrainStyle.Channel)
        {
            // Leaving Channel builds a plain node from the local config at the old node's
            // position, with the old node's rotation, code, text and line links.
            DrainPlan.DrainConfig newStyle = localConfig;
            ChamberProperties newchamber = app.drainageTool.CreateNode(CurrentChamber.transform.position, newStyle);

            // Copy rotation
            newchamber.transform.rotation = CurrentChamber.transform.rotation;

            // Copy chamber references and text
            newchamber.code = CurrentChamber.code;
            newchamber.ReferenceInputField.text = CurrentChamber.ReferenceInputField.text;
            newchamber.ILInputField.text = CurrentChamber.ILInputField.text;
            // The line list is copied before the endpoint loop below, so the new node owns the
            // same lines as their endpoints are rewritten.
            newchamber.LineControllers = new List<lineController>(CurrentChamber.LineControllers);
            if (CurrentChamber.prevRunAwareEdit == null
                || string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
            {
                CurrentChamber.prevRunAwareEdit = CurrentChamber.CaptureRunAwareEditState();
            }
            newchamber.prevRunAwareEdit = CurrentChamber.prevRunAwareEdit;

            // New container isn't placed in the run yet. Suppress until applyStyleNextFrame.
            newchamber.suppressRunAwareEdit = true;

            // Update all line endpoints
            foreach (lineController lc in CurrentChamber.LineControllers)
            {
                int index = lc.dots.IndexOf(CurrentChamber);
                if (index >= 0)
                {
                    lc.dots[index] = newchamber;
                    if (newchamber.line == null && lc == CurrentChamber.line)
                    {
                        newchamber.line = lc;
                    }
                }
            }

            // Remove old channel wrapper
            suppressStyleApplyOnClose = true;
            CurrentChamber.isSelected = false;
            CurrentChamber.SetDrainHighlight(false);
            CurrentChamber.Deselect();
            Destroy(CurrentChamber.transform.parent.gameObject);
            CurrentChamber.LineControllers.Clear();
            CurrentChamber.line = null;

            // Finish switching to the new chamber
            CurrentChamber = newchamber;
            StartCoroutine(applyStyleNextFrame());
        }

        // 🔹 Normal chamber → chamber style change
        else
        {
            // A normal restyle happens in place on the same node. keepSizeSame swaps the library
            // size for the node's current chamberSize.
            if (keepSizeSame) localConfig.styleSizeMM = CurrentChamber.chamberSize;

            chamberProperties.SetChamberStyle(localConfig, false);
            // Clear old selection
            if (chamberProperties.selectedBox != null) chamberProperties.selectedBox.gameObject.SetActive(false);

            // Let the new style layout settle before repositioning its text.
            StartCoroutine(RepositionReferenceAfterStyleChange(chamberProperties));

            // The size field is refreshed after the restyle. Fixed-scale styles that define a
            // DisplaySizemm show that size, while the inputs keep the real chamberSize.
            if (CurrentChamber != null)
            {
                Vector2 actualSizeMM = CurrentChamber.chamberSize;

                DrainPlan.DrainConfig cfg = app.drainToolbar.styleLibrary.GetStyle(CurrentChamber.drainStyle);
                Vector2 displayOverrideMM = Vector2.zero;
                bool allowScaleForDisplay = AllowScaling(CurrentChamber.drainStyle);

                if (!allowScaleForDisplay && cfg != null && cfg.DisplaySizemm != Vector2.zero)
                {
                    displayOverrideMM = cfg.DisplaySizemm;
                }

                UpdateSizeField(actualSizeMM, displayOverrideMM);
            }
            app.saveManager.hasUnsavedChanges = true;
            suppressStyleApplyOnClose = false;
        }
    }


    IEnumerator applyStyleNextFrame()
    {
        // Waits one frame for the new node to settle into its run before recording resumes.
        yield return null;

        if (CurrentChamber == null) yield break;

        // The new container is in the run now. Resume edit recording
        // and record the structural change if there was anything beyond
        // placement.
        CurrentChamber.suppressRunAwareEdit = false;
        if (CurrentChamber.prevRunAwareEdit != null
            && !string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
        {
            CurrentChamber.RecordRunAwareEdit("[Chamber Style Changed]");
        }

        // The swap is complete. The new node is shown unhighlighted and deselected.
        suppressStyleApplyOnClose = false;
        CurrentChamber.SetDrainHighlight(false);
        CurrentChamber.Deselect();
    }
    private void UpdateSizeField(Vector2 actualSizeMM, Vector2 displayOverrideMM = default)
    {
        // Examples: 600×450 gives "600×450mm"; 1200×900 gives "1.2×0.9m" (one decimal from 1000
        // mm); 12000×8000 gives "12×8m" (whole metres from 10000 mm).
        string FormatSizePair(float x, float y)
        {
            float largest = Mathf.Max(x, y);
            if (largest >= 10000f)
                return $"{x / 1000f:F0}×{y / 1000f:F0}m";
            if (largest >= 1000f)
                return $"{x / 1000f:F1}×{y / 1000f:F1}m";
            return $"{Mathf.RoundToInt(x)}×{Mathf.RoundToInt(y)}mm";
        }

        // A non-zero override changes only the summary label. The length and width inputs always
        // show the real size, rounded to whole millimetres.
        Vector2 shownSizeMM = (displayOverrideMM != Vector2.zero) ? displayOverrideMM : actualSizeMM;

        if (SizeField != null)
            SizeField.text = FormatSizePair(shownSizeMM.x, shownSizeMM.y);

        if (lengthInput != null)
            lengthInput.text = $"{Mathf.RoundToInt(actualSizeMM.x)}mm";

        if (widthInput != null)
            widthInput.text = $"{Mathf.RoundToInt(actualSizeMM.y)}mm";

        // After both blocks, the size edit button is interactable only for a non-blind chamber
        // whose style allows scaling.
        if (sizeFieldInputBtn != null && CurrentChamber != null)
        {
            bool allowScaling = AllowScaling(CurrentChamber.drainStyle);
            var btn = sizeFieldInputBtn.GetComponent<UnityEngine.UI.Button>();
            if (btn != null) btn.interactable = allowScaling;
        }
        // Disable EDIT pencil for non-scalable styles AND blind chambers
        if (sizeFieldInputBtn != null && CurrentChamber != null)
        {
            bool allowScaling = !IsBlindChamber(CurrentChamber)
                             && AllowScaling(CurrentChamber.drainStyle);
            var btn = sizeFieldInputBtn.GetComponent<UnityEngine.UI.Button>();
            if (btn != null) btn.interactable = allowScaling;
        }
    }

    public void SetChamberSize()
    {
        if (lengthInput == null && widthInput == null) return;
        if (CurrentChamber == null) return;
        // Blind chambers and connect-pipe points cannot be resized. For them the size panel also
        // stays open.
        if (IsRestrictedPoint(CurrentChamber))
            return;
        if (sizeFieldPanel != null)
        {
            if (sizeFieldPanel.activeSelf)
                sizeFieldPanel.SetActive(false);
        }

        // For fixed-scale styles, the panel closes without applying the typed values.
        if (!AllowScaling(CurrentChamber.drainStyle))
        {
            return; // style is fixed, keep visual size based on display override
        }

        // Everything except digits, dots and commas is stripped before parsing, so "450mm" becomes
        // 450. Text that will not parse gives 0 for that side.
        string cleanedL = System.Text.RegularExpressions.Regex.Replace(lengthInput.text, @"[^\d.,]", "");
        string cleanedW = System.Text.RegularExpressions.Regex.Replace(widthInput.text, @"[^\d.,]", "");

        float length = float.TryParse(cleanedL, out float l) ? l : 0f;
        float width = float.TryParse(cleanedW, out float w) ? w : 0f;
        Vector2 newSizeMM = new Vector2(length, width);

        ChamberProperties chamberProperties = CurrentChamber.GetComponent<ChamberProperties>();
        if (chamberProperties != null)
        {
            chamberProperties.ApplyChamberSize(newSizeMM);
        }
        // The field is refreshed with no display override, so it shows the values just applied.
        UpdateSizeField(newSizeMM);
    }

    public void onEditConnections()
    {
        if (CurrentChamber == null)
        {
            Debug.LogWarning("[Chamber properties] No active chamber!");
            return;
        }
        // Blind chambers and connect-pipe points have no connection editing.
        if (IsRestrictedPoint(CurrentChamber))
            return;

        // Leftovers from any earlier session are cleared before a new one is built.
        foreach (GameObject o in activeConnectionLabels)
        {
            Destroy(o);
        }

        activeConnectionLabels.Clear();
        prevChamberColors.Clear();
        chambersWithin.Clear();

        ChamberProperties target = CurrentChamber;

        app.interfaceManager.ExitMenu(false);

        // The current zoom and minimum zoom are saved for exitEditConnectionMode. The view focuses
        // on the node, or on its AcoScript wrapper, with a minimum zoom of 14 before
        // setZoomToTarget fits it.
        prevZoom = app.panScript.CurrentZoom;
        prevMinZoom = app.panScript.minZoom;

        GameObject focusTarget = target.gameObject;
        AcoScript acoForFocus = target.GetComponentInParent<AcoScript>();
        if (acoForFocus != null) focusTarget = acoForFocus.gameObject;
        app.panScript.FocusOn(focusTarget);

        app.panScript.minZoom = 14;

        setZoomToTarget(target);

        // The mode locks zooming, hides the zoom slider and switches selection to editConnections
        // until exitEditConnectionMode undoes these.
        isEdittingConnections = true;
        app.interfaceManager.EnterEditMode("Editing Node Connections");
        app.selectionManager.currentMode = SelectionManager.Mode.editConnections;
        app.panScript.allowZoom = false;
        app.zoomSlider.Zoomslider.gameObject.SetActive(false);
        app.helpText.ClearHelpTexts(true);
        app.prompt.SendPrompt("Edit the positions of all nodes within this chamber...", true);


        // The target's own button and raycasts are switched off so its graphic does not take
        // clicks meant for the highlighted nodes inside it.
        target.HideRefs();
        target.SetDrainHighlight(true);
        target.chamberButton.interactable = false;
        target.selectedBox?.gameObject?.SetActive(false);

        if (target.VisualGraphic != null)
        {
            if (target.ChamberImage != null) // Only disable raycast if it's actually an Image
                target.ChamberImage.raycastTarget = false;

            if (target.shapeRenderer != null)
            {
                target.shapeRenderer.raycastTarget = false;
                target.shapeRenderer.ClickInsideFill = false;
            }
        }

        setupConnectionsTab(target);
    }

    public void exitEditConnectionMode()
    {
        connectionsPanel.SetActive(false);
        app.interfaceManager.ExitEditMode();

        // Zero means nothing was saved, so fixed fallbacks are used.
        app.panScript.minZoom = (prevMinZoom == 0f) ? 25f : prevMinZoom;
        app.panScript.SetZoom((prevZoom == 0f) ? 1000f : prevZoom);

        app.panScript.allowZoom = true;
        app.zoomSlider.Zoomslider.gameObject.SetActive(true);

        app.selectionManager.currentMode = SelectionManager.Mode.Select;
        isEdittingConnections = false;

        // The target's button and raycasts are restored, but its drag node is disabled whatever
        // setupConnectionsTab set it to.
        if (CurrentChamber)
        {
            CurrentChamber.SetDrainHighlight(false);

            // Re-enable standard chamber features
            CurrentChamber.chamberButton.interactable = true;
            if (CurrentChamber.VisualGraphic != null)
            {
                if (CurrentChamber.ChamberImage != null)
                    CurrentChamber.ChamberImage.raycastTarget = true;

                if (CurrentChamber.shapeRenderer != null)
                {
                    CurrentChamber.shapeRenderer.raycastTarget = true;
                    CurrentChamber.shapeRenderer.ClickInsideFill = true; // Restore standard hit area
                }
            }
            CurrentChamber.node.enabled = false;
        }

        // 2. Restore the colors of all the bystander chambers that were highlighted
        foreach (var item in prevChamberColors)
        {
            if (item.Key != null)
            {
                // Set the background color back
                item.Key.ChamberSelectedColor = item.Value;

                //KeepOutline  would wrongly put a box around every previous connector point and label
                item.Key.SetDrainHighlight(false);

                // DrainStyle.None nodes had their trigger and image turned on for editing in
                // setupConnectionsTab. They are turned off again here so they return to being
                // hidden points.
                if (item.Key.drainStyle == DrainPlan.DrainStyle.None)
                {
                    // Turn off any outline/glow the chamber itself might have
                    ChamberProperties chamberProperties = item.Key;
                    chamberProperties.SetDrainHighlight(false);
                    // Disable the editing interactivity again
                    var trigger = chamberProperties.eventTrigger;
                    if (trigger != null) trigger.enabled = false;

                    // Disable the editing raycast again
                    if (chamberProperties.VisualGraphic != null)
                    {
                        if (chamberProperties.ChamberImage != null)
                        {
                            chamberProperties.ChamberImage.raycastTarget = false;
                            chamberProperties.ChamberImage.enabled = false;
                        }
                    }
                }
            }
        }

        // Labels are destroyed and all session lists cleared, so a later exit or entry starts
        // empty.
        foreach (GameObject o in activeConnectionLabels)
        {
            Destroy(o);
        }

        activeConnectionLabels.Clear();
        // 3. Clear the dictionary so we don't accidentally reset them again
        prevChamberColors.Clear();
        chambersWithin.Clear();
    }

    private void setupConnectionsTab(ChamberProperties target)
    {
        if (!target) return;

        ChamberPropertiesUI.SetActive(true);

        // Check for ACO wrapper FIRST before changing target
        AcoScript acoScript = target.GetComponentInParent<AcoScript>();

        // Determine the actual target and panel position target
        ChamberProperties actualTarget = target;
        // Without an AcoScript, the target is its own search area. With one, the Point becomes the
        // real target and the search area is PointArea, or the wrapper if PointArea is missing,
        // with the Point excluded.
        RectTransform panelPositionTarget = target.GetComponent<RectTransform>();

        if (acoScript != null)
        {
            // For ACO chambers, use the Point chamber as the actual target
            if (acoScript.Point != null)
            {
                actualTarget = acoScript.Point;
            }

            // Use the ACO wrapper for panel positioning
            if (acoScript.PointArea != null)
            {
                panelPositionTarget = acoScript.PointArea.GetComponent<RectTransform>();
            }
            else
            {
                panelPositionTarget = acoScript.GetComponent<RectTransform>();
            }
            acoScript.EnsurePointVisible(); // Make point visible while editing connections
        }

        PositionConnectionPanel(actualTarget);
        connectionsPanel.SetActive(true);

        if (acoScript != null)
        {
            chambersWithin = GetChambersWithinArea(panelPositionTarget, actualTarget);
        }
        else
        {
            chambersWithin = GetChambersWithinArea(target.GetComponent<RectTransform>());
        }

        // Highlight colours are used in order and wrap, so a seventh inner node gets the first
        // colour again.
        Color[] distinctColors = new Color[]
        {
            new Color(0.95f, 0.30f, 0.30f),//red
            new Color(1.00f, 0.65f, 0.20f),//Orange
            new Color(0.20f, 0.80f, 0.40f),//Green
            new Color(1.00f, 1.00f, 0.30f), // Yellow
            new Color(0.90f, 0.20f, 0.90f), // Magenta
            new Color(1.00f, 0.50f, 0.50f)  // Pinkish red
        };

        bool actEdit = true;

        var style = actualTarget.drainStyle;
        // Soakaway and SepticTank targets get their drag node disabled and no "Main" label. Every
        // other style keeps the node enabled.
        if (style == DrainPlan.DrainStyle.Soakaway || style == DrainPlan.DrainStyle.SepticTank)
        {
            actEdit = false;
        }

        if (actualTarget.node != null)
        {
            // Disable node ONLY for non-draggable styles; keep it enabled for all others (Move_Only, Move_Scale).
            actualTarget.node.enabled = actEdit;
        }

        //first lets add main point section
        //only do this if its a chamber since its the main point.
        if (connectionLabelPrefab && mainConnectionParent && actEdit)
        {
            GameObject obj = Instantiate(connectionLabelPrefab, mainConnectionParent);
            ConnectionLabel csl = obj.GetComponent<ConnectionLabel>();
            if (csl != null)
            {
                csl.deleteButton.gameObject.SetActive(false); //remove delete button
                string name = "Main";
                csl.Initialize(actualTarget.ChamberSelectedColor, name, Vector2.zero, actualTarget.code);
            }
            activeConnectionLabels.Add(obj);
        }

        int colorIndex = 0;
        foreach (var chamber in chambersWithin)
        {
            // Only plain DrainStyle.None nodes are highlighted and labelled. Styled nodes inside
            // the area and the target itself are skipped.
            if (chamber == null || chamber == actualTarget || chamber.drainStyle != DrainPlan.DrainStyle.None)
            {
                continue;
            }

            // The original colour is stored before the highlight, so exit can restore it.
            prevChamberColors[chamber] = chamber.ChamberSelectedColor;

            Color highlightCol = distinctColors[colorIndex % distinctColors.Length];
            colorIndex++;

            chamber.ChamberSelectedColor = highlightCol;

            chamber.gameObject.SetActive(true);
            chamber.SetDrainHighlight(true);

            var trigger = chamber.eventTrigger;
            if (trigger != null) trigger.enabled = true;

            // Standard Chamber Setup
            if (chamber.VisualGraphic != null && chamber.ChamberImage != null)
            {
                chamber.ChamberImage.raycastTarget = true;
                chamber.ChamberImage.enabled = true;
            }

            if (connectionLabelPrefab && mainConnectionParent)
            {
                GameObject obj = Instantiate(connectionLabelPrefab, mainConnectionParent);
                ConnectionLabel csl = obj.GetComponent<ConnectionLabel>();

                if (csl != null)
                {
                    // The label offset is the world offset scaled into label space. Example: a
                    // delta of (1.44, -0.72) gives (1.44 / 14.4 × 100, -0.72 / 14.4 × 100) = (10,
                    // -5).
                    Vector2 delta = chamber.transform.position - actualTarget.transform.position;
                    float ui_to_world = 14.4f;
                    Vector2 uiSpaceDelta = (delta / ui_to_world) * 100f;

                    csl.Initialize(chamber.ChamberSelectedColor, chamber.name, uiSpaceDelta, chamber.code);
                }
                activeConnectionLabels.Add(obj);
            }
        }
        // Ensure point remains visible after connections tab is set up
        if (acoScript != null)
        {
            acoScript.EnsurePointVisible();
        }
    }

    public List<ChamberProperties> GetChambersWithinArea(RectTransform areaRT, ChamberProperties excludeTarget = null)
    {
        List<ChamberProperties> results = new List<ChamberProperties>();

        if (areaRT == null || app == null || app.drainageTool == null) return results;

        Vector3[] corners = new Vector3[4];
        areaRT.GetWorldCorners(corners);
        Vector3 center = (corners[0] + corners[2]) * 0.5f;
        // Each corner is pushed 0.05 world units outward along its diagonal from the centre. This
        // slightly enlarges the area so nodes lying right on the edge still count.
        for (int i = 0; i < 4; i++) corners[i] += (corners[i] - center).normalized * 0.05f;

        // Only direct children of the drainage tool's dot parent that carry ChamberProperties are
        // tested, using their world position.
        foreach (Transform child in app.drainageTool.dotparent.transform)
        {
            if (child == null) continue;

            ChamberProperties c = child.GetComponent<ChamberProperties>();
            if (c == null) continue;

            if (excludeTarget != null && c == excludeTarget) continue;

            if (IsPointInPolygon(child.position, corners))
            {
                results.Add(c);
            }
        }
        return results;
    }

    private bool IsPointInPolygon(Vector2 p, Vector3[] poly)
    {
        // Even-odd ray test: counts the polygon edges that straddle p's height and lie to its
        // right, ignoring z. Example: unit square with p at (0.5, 0.5); the edges at x=0 and x=1
        // straddle, only x=1 is to the right, so the count is 1 and p is inside.
        int count = 0;
        for (int i = 0; i < poly.Length; i++)
        {
            Vector3 a = poly[i];
            Vector3 b = poly[(i + 1) % poly.Length];

            if ((a.y > p.y) != (b.y > p.y))
            {
                float xIntersect = (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x;
                if (p.x < xIntersect) count++;
            }
        }
        return (count % 2) == 1;
    }

    public void deleteConnectionCheck(ConnectionLabel connectionLabelScript)
    {
        // Opens the delete confirmation, remembers the node's code in tempCode and flashes that
        // node's button so the user can see which point is meant.
        string connectionDeletePointName =
            string.IsNullOrEmpty(connectionLabelScript.nameText.text)
                ? "Unkown"
                : connectionLabelScript.nameText.text;

        deleteConnectionCheckUI.SetActive(true);
        connectionNameLabel.text = connectionDeletePointName;
        tempCode = connectionLabelScript.chamberCode;

        // KEY PART: flash the checkmark of the decided connection point
        ChamberProperties targetChamber =
            app.actionManager.FindChamberByCode(tempCode);

        if (targetChamber != null && targetChamber.chamberButton != null)
        {
            StartFlash(targetChamber.chamberButton);
        }
    }

    public void cancelDeleteConnection()
    {
        deleteConnectionCheckUI.SetActive(false);
        StopFlash();
    }

    public void deleteConnectionPoint()
    {
        deleteConnectionCheckUI.SetActive(false);

        // Use the MODEL, not the UI label
        string chamberCode = tempCode; // from deleteConnectionCheck

        ChamberProperties targetChamber =
            app.actionManager.FindChamberByCode(chamberCode);

        if (targetChamber != null)
        {
            // THIS kills all lines tied to the chamber
            targetChamber.DeleteChamber();
        }

        StopFlash();

        // Clean up UI labels for this chamber
        for (int i = mainConnectionParent.childCount - 1; i >= 0; i--)
        {
            var child = mainConnectionParent.GetChild(i);
            var label = child.GetComponent<ConnectionLabel>();

            if (label != null && label.chamberCode == tempCode)
            {
                Destroy(child.gameObject);
            }
        }

        tempCode = null;
    }

    public void startNewLineFromConnection(ConnectionLabel connectionLabelScript)
    {
        // Branches from a connection label start at the labelled node, or at its AcoScript's
        // Point, using the same toolbar entry as AddBranch.
        if (connectionLabelScript == null) return;

        string chamberCode = connectionLabelScript.chamberCode;

        // Resolve the intended ACO/Channel chamber
        ChamberProperties chamber = app.actionManager.FindChamberByCode(chamberCode);
        if (chamber == null) return;

        // Ensure we target the Point chamber of an ACO
        AcoScript acoScript = chamber.GetComponentInParent<AcoScript>();
        if (acoScript != null && acoScript.Point != null)
        {
            chamber = acoScript.Point;
        }

        // Activate the main branching tool logic
        app.drainToolbar.InitiateBranchFromNode(chamber);
    }

    void setZoomToTarget(ChamberProperties chamber)
    {
        if (!chamber || !Camera.main)
            return;

        Camera cam = Camera.main;

        RectTransform chamberRT = chamber.GetComponent<RectTransform>();

        // If this chamber is part of an ACO, use the whole ACO footprint instead
        AcoScript acoScript = chamber.GetComponentInParent<AcoScript>();
        if (acoScript != null)
        {
            RectTransform acoRT = acoScript.GetComponent<RectTransform>();
            if (acoRT != null)
                chamberRT = acoRT;
        }

        if (!chamberRT)
            return;

        // ---- World-space target size ----
        Vector3 min = chamberRT.TransformPoint(new Vector3(-chamberRT.rect.width / 2f, chamberRT.rect.height / 2f, 0));
        Vector3 max = chamberRT.TransformPoint(new Vector3(chamberRT.rect.width / 2f, -chamberRT.rect.height / 2f, 0));

        float targetWorldWidth = Mathf.Abs(max.x - min.x);   // X = width
        float targetWorldHeight = Mathf.Abs(max.y - min.y);  // Y = height
        float halfW = targetWorldWidth * 0.5f;
        float halfH = targetWorldHeight * 0.5f;

        // ---- Screen & panel size ----
        float screenW = Screen.width;
        float screenH = Screen.height;
        float screenAspect = screenW / screenH;

        RectTransform panelRT = ChamberPropertiesUI.GetComponent<RectTransform>();
        // The panel width is expressed as a fraction of screen height, like the aspect ratio, so
        // the two can be subtracted. The remaining space is floored at 0.05 to avoid dividing by a
        // tiny or negative number.
        float panelWidthNorm = panelRT.rect.width / screenH;

        // padding around item
        float verticalPadding = halfH * 1.25f;
        float availableHalfW = (screenAspect - panelWidthNorm);
        if (availableHalfW < 0.05f)
            availableHalfW = 0.05f;

        float horizontalPadding = halfW / availableHalfW;

        // need to see both width and height with padding
        float requiredHalfSize = Mathf.Max(verticalPadding, horizontalPadding);

        // Example on 1920×1080 with a 400-wide panel: aspect 1.778, panel 0.370, remaining 1.407.
        // A 40×20 target gives vertical 12.5 and horizontal 20/1.407 = 14.21, so the zoom is 14.21
        // × 2.35 ≈ 33.4. Small targets clamp to 14, large ones to 80.
        double calcZoom = requiredHalfSize * 2.35f;
        calcZoom = Mathf.Clamp((float)calcZoom, 14, 80);

        // Focus the specific chamber (or the ACO wrapper) and zoom the UI scale
        app.panScript.SetZoom((float)calcZoom);
        app.panScript.FocusOn(acoScript != null ? acoScript.gameObject : chamber.gameObject);

    }


    private void PositionConnectionPanel(ChamberProperties target)
    {
        if (!target || !Camera.main)
            return;

        RectTransform panelRT = ChamberPropertiesUI.GetComponent<RectTransform>();
        if (panelRT == null)
            return;

        RectTransform targetRT = target.GetComponent<RectTransform>();
        Transform targetTransform = target.transform;

        AcoScript acoScript = target.GetComponentInParent<AcoScript>();
        if (acoScript != null)
        {
            RectTransform acoRT = acoScript.GetComponent<RectTransform>();
            if (acoRT != null)
            {
                targetRT = acoRT;
                targetTransform = acoScript.transform;
            }
        }

        if (targetRT == null)
            return;

        float screenW = Screen.width;
        float screenH = Screen.height;

        float panelW = panelRT.rect.width;
        float panelH = panelRT.rect.height;

        float edgePad = 40f;
        const float horizontalGap = 90f; // tweak here

        Vector3[] corners = new Vector3[4];
        targetRT.GetWorldCorners(corners);

        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;

        for (int i = 0; i < corners.Length; i++)
        {
            Vector3 sp = Camera.main.WorldToScreenPoint(corners[i]);

            minX = Mathf.Min(minX, sp.x);
            maxX = Mathf.Max(maxX, sp.x);
            minY = Mathf.Min(minY, sp.y);
            maxY = Mathf.Max(maxY, sp.y);
        }

        float centerY = (minY + maxY) * 0.5f;

        // Example: screen 1920, panel 300 wide, target x from 1600 to 1700. The right position
        // 1940 overflows with the 40px pad, and the left position 1360 fits (1360 - 150 - 40 ≥ 0),
        // so the left is used. When neither side fits, the right position is clamped onto the
        // screen.
        float rightTargetX = maxX + horizontalGap + panelW * 0.5f;
        float leftTargetX = minX - horizontalGap - panelW * 0.5f;

        bool fitsRight = rightTargetX + (panelW * 0.5f) + edgePad <= screenW;
        bool fitsLeft = leftTargetX - (panelW * 0.5f) - edgePad >= 0f;

        float targetScreenX;

        if (fitsRight)
        {
            targetScreenX = rightTargetX;
        }
        else if (fitsLeft)
        {
            targetScreenX = leftTargetX;
        }
        else
        {
            // Keep panel visible on screen while still honoring gap as best as possible
            targetScreenX = Mathf.Clamp(
                rightTargetX,
                panelW * 0.5f + edgePad,
                screenW - panelW * 0.5f - edgePad
            );
        }

        float targetScreenY = Mathf.Clamp(
            centerY,
            panelH * 0.5f + edgePad,
            screenH - panelH * 0.5f - edgePad
        );

        // The screen point is assigned straight to the panel's world position.
        panelRT.position = new Vector3(targetScreenX, targetScreenY, 0f);
    }

    bool AllowScaling(DrainPlan.DrainStyle drainStyle)
    {
        // None never scales, and styles missing from the library are treated as scalable.
        // Otherwise anything but Fixed scale mode can be resized.
        if (drainStyle == DrainPlan.DrainStyle.None) return false;

        var cfg = app.drainToolbar.styleLibrary.GetStyle(drainStyle);
        if (cfg == null) return true;

        return cfg.scaleMode != DrainPlan.ScaleMode.Fixed;
    }

    bool IsBlindChamber(ChamberProperties chamber)
    {
        return chamber != null && chamber.ChamberBlind;
    }

    bool IsConnectPipePoint(ChamberProperties chamber)
    {
        // A connect-pipe point is an unstyled node that is not blind. Together with blind
        // chambers, these are the restricted points that lose size, colour, connections and
        // duplicate actions.
        return chamber != null
            && chamber.drainStyle == DrainPlan.DrainStyle.None
            && !chamber.ChamberBlind;
    }

    bool IsRestrictedPoint(ChamberProperties chamber)
    {
        return IsBlindChamber(chamber) || IsConnectPipePoint(chamber);
    }

    void ApplyBlindChamberEditRules(ChamberProperties chamber)
    {
        if (chamber == null) return;

        bool isBlindChamber = IsBlindChamber(chamber);
        bool isConnectPipePoint = IsConnectPipePoint(chamber);
        bool isRestrictedPoint = isBlindChamber || isConnectPipePoint;
        // A blind chamber loses everything below, including style editing. A connect-pipe point
        // keeps style editing but loses the rest. The style label dims to 0.45 alpha when style
        // editing is hidden.
        bool showStyleEdit = !isBlindChamber;
        bool showMainButtons = !isRestrictedPoint;

        if (editStyleBttn != null)
            editStyleBttn.gameObject.SetActive(showStyleEdit);

        if (styleContainer != null)
            styleContainer.SetActive(showStyleEdit);

        if (ChamberColorButton != null)
            ChamberColorButton.gameObject.SetActive(showMainButtons);

        if (editConnectionsButton != null)
            editConnectionsButton.gameObject.SetActive(showMainButtons);

        if (sizeFieldInputBtn != null)
            sizeFieldInputBtn.gameObject.SetActive(showMainButtons);

        if (duplicateAction != null)
            duplicateAction.SetActive(showMainButtons);

        if (sizeFieldPanel != null && !showMainButtons)
            sizeFieldPanel.SetActive(false);

        if (lengthInput != null)
            lengthInput.interactable = showMainButtons;

        if (widthInput != null)
            widthInput.interactable = showMainButtons;

        if (editStyleText != null)
            editStyleText.alpha = showStyleEdit ? 1f : 0.45f;

        // The panel shrinks to blindPanelHeight only for blind chambers. Dividers are refreshed
        // after the button visibility changes.
        SetChamberPropertiesPanelHeight(isBlindChamber ? blindPanelHeight : normalPanelHeight);
        RefreshActionDividerLines();
    }

    void RefreshActionDividerLines()
    {
        if (actions == null) return;

        // Each active child with a DividerLine gets a left line only if an earlier active child
        // with a divider came before it. Example: A active, B inactive, C active gives A no line
        // and C a line.
        bool previousActiveFound = false;

        for (int i = 0; i < actions.childCount; i++)
        {
            Transform child = actions.GetChild(i);
            if (child == null || !child.gameObject.activeSelf) continue;

            DividerLine divider = child.GetComponent<DividerLine>();
            if (divider == null) divider = child.GetComponentInChildren<DividerLine>(true);
            if (divider == null) continue;

            divider.LineLeft = previousActiveFound;
            previousActiveFound = true;
        }
    }

    void SetChamberPropertiesPanelHeight(float height)
    {
        if (chamberPropertiesPanel == null) return;

        var size = chamberPropertiesPanel.sizeDelta;
        size.y = height;
        chamberPropertiesPanel.sizeDelta = size;
    }

    void UpdateTextStyleButtonVisibility()
    {
        if (refStyleBttn != null)
            refStyleBttn.SetActive(!string.IsNullOrWhiteSpace(ReferenceField.text));

        if (ilStyleBttn != null)
            ilStyleBttn.SetActive(!string.IsNullOrWhiteSpace(ILField.text));
    }

    public void SetDefaultChamberCol()
    {
        if (CurrentChamber == null) return;

        ChamberProperties chamberProperties = CurrentChamber.GetComponent<ChamberProperties>();
        Button button = chamberProperties.chamberButton;

        // Resets the node to black. ColorBlock is a struct, so it is changed and assigned back.
        // The button is then toggled off and on so it reapplies its colour state straight away.
        ColorBlock colours = button.colors;
        colours.normalColor = Color.black;
        button.colors = colours;
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);

        SetColourButton(Color.black);
        chamberProperties.chamberColor = Color.black;

    }

    void SetColourButton(Color col)
    {
        // True when there is no chamber or the chamber is not blind. Toilet, Sink and blind
        // chambers then force the colour button off. Every call marks the save as having unsaved
        // changes.
        bool isBlindChamber = CurrentChamber == null || !IsBlindChamber(CurrentChamber);

        if (ChamberColorButton != null)
        {
            ChamberColorButton.interactable = isBlindChamber;
        }

        if (chamberColorPreview != null)
        {
            chamberColorPreview.color = col;
        }
        
        if (CurrentChamber != null)
        {
            if (CurrentChamber.drainStyle == DrainPlan.DrainStyle.Toilet ||
                CurrentChamber.drainStyle == DrainPlan.DrainStyle.Sink ||
                IsBlindChamber(CurrentChamber))
            {
                if (ChamberColorButton != null)
                    ChamberColorButton.interactable = false;
            }
        }
        app.saveManager.hasUnsavedChanges = true;
    }

    void setupChamberStyleFields(ChamberProperties cm)
    {

        UpdateStylePreview(cm.drainStyle);

        if (cm != null)
        {
            Vector2 actualSizeMM = cm.chamberSize;
            Vector2 displayOverrideMM = Vector2.zero;

            // Fixed-scale styles with a DisplaySizemm show that size in the summary only, and
            // cm.chamberSize stays unchanged.
            if (!AllowScaling(cm.drainStyle))
            {
                var cfg = app.drainToolbar.styleLibrary.GetStyle(cm.drainStyle);
                if (cfg != null && cfg.DisplaySizemm != Vector2.zero)
                {
                    displayOverrideMM = cfg.DisplaySizemm;
                    // IMPORTANT: do NOT change cm.chamberSize here.
                    // Keep the override only for what the player sees.
                }
            }

            UpdateSizeField(actualSizeMM, displayOverrideMM);

            // The library's highlight is synced to the node's style, and then the sewer type label
            // is refreshed.
            app.drainageLibraryManager.SelectStyleInLibrary(cm.drainStyle);
        }

        SetUpSewerTypeDropDown();
    }

    void SetUpSewerTypeDropDown()
    {
        if (CurrentChamber == null) return;

        // Keep the label visible for every chamber. Only the outline toggles —
        // it lights up only when the sewer type is not Auto.
        UpdateSewerTypeLabelAndOutline();
    }

    void UpdateSewerTypeLabelAndOutline()
    {
        DrainPlan.SewerType current = CurrentChamber.sewerType;

        // The label is always shown. The outline is off for Auto; otherwise it takes the line
        // colour for that sewer type, or white when no line config exists.
        sewerTypeLabel.text = app.drainToolbar.GetFeatureSewerTypeText(current, used: true);

        if (sewerTypeDDOutline != null)
        {
            if (current == DrainPlan.SewerType.Auto)
            {
                sewerTypeDDOutline.enabled = false;
            }
            else
            {
                sewerTypeDDOutline.enabled = true;
                DrainPlan.LineConfig lineConfig = app.drainToolbar.GetLineConfigForSewerType(current);
                sewerTypeDDOutline.effectColor = lineConfig != null
                    ? lineConfig.lineColor
                    : Color.white;
            }
        }
    }



    int GetCurrentSewerTypeIndex()
    {
        for (int i = 0; i < CycleableSewerTypes.Length; i++)
        {
            if (CycleableSewerTypes[i] == CurrentChamber.sewerType) return i;
        }
        // A type outside the cycle, such as Auto, counts as index 0. From Auto, Next gives Storm
        // and Previous gives Custom3, since (0 - 1 + 6) % 6 = 5.
        return 0; // fallback to Foul for unknown/Auto-shared state
    }

    public void SetNextSewerType()
    {
        int currentIndex = GetCurrentSewerTypeIndex();
        int nextIndex = (currentIndex + 1) % CycleableSewerTypes.Length;
        SetSewerType(CycleableSewerTypes[nextIndex]);
    }

    public void SetPreviousSewerType()
    {
        int currentIndex = GetCurrentSewerTypeIndex();
        int prevIndex = (currentIndex - 1 + CycleableSewerTypes.Length) % CycleableSewerTypes.Length;
        SetSewerType(CycleableSewerTypes[prevIndex]);
    }

    void SetSewerType(DrainPlan.SewerType type)
    {
        // Only the chamber's field and the panel label change here. Lines and undo history are not
        // touched in this method.
        CurrentChamber.sewerType = type;
        UpdateSewerTypeLabelAndOutline();
    }

    void UpdateStylePreview(DrainPlan.DrainStyle style)
    {
        if (styleTextPreview == null || chamberStylePreview == null) return;

        // Get the Image's RectTransform (this is what we'll resize)
        RectTransform imageRT = chamberStylePreview.rectTransform;
        RectTransform containerRT = imageRT.parent as RectTransform;

        // --- Pick sprite ---
        Sprite sprite = app.chamberStyleManager.GetSpriteForStyle(style);
        Vector2 baseImageSize;
        switch (style)
        {
            case DrainPlan.DrainStyle.Channel:
                sprite = acoSprite;
                baseImageSize = new Vector2(20f, 14f); // Channel base size
                SetMainPreviewContainerWidth(containerRT, 25f);
                break;
            case DrainPlan.DrainStyle.None:
                baseImageSize = new Vector2(8f, 8f);
                SetMainPreviewContainerWidth(containerRT, 18f);
                break;
            case DrainPlan.DrainStyle.SepticTank:
            case DrainPlan.DrainStyle.Soakaway:
            case DrainPlan.DrainStyle.Attenuation:
                baseImageSize = new Vector2(21f, 12f);
                SetMainPreviewContainerWidth(containerRT, 25f);
                break;
            case DrainPlan.DrainStyle.OilSeperator:
            case DrainPlan.DrainStyle.GreaseTrap:
                baseImageSize = new Vector2(18f, 12f);
                SetMainPreviewContainerWidth(containerRT, 25f);
                break;
            case DrainPlan.DrainStyle.Interceptor:
                baseImageSize = new Vector2(20f, 12f);
                SetMainPreviewContainerWidth(containerRT, 18f);
                break;
            case DrainPlan.DrainStyle.HydroBrake:
                baseImageSize = new Vector2(15f, 15f);
                SetMainPreviewContainerWidth(containerRT, 18f);
                break;
            default:
                baseImageSize = new Vector2(12f, 12f);
                SetMainPreviewContainerWidth(containerRT, 18f);
                break;
        }

        if (sprite != null) chamberStylePreview.sprite = sprite;

        // --- Correct size to Image: use sizeDelta (UI-space), NOT localScale ---
        imageRT.sizeDelta = baseImageSize;

        // --- Color & shadow logic ---
        Color displayColor = Color.black;
        if (CurrentChamber != null)
        {
            displayColor = CurrentChamber.chamberColor;
            if (style == DrainPlan.DrainStyle.Channel)
            {
                var acoScript = CurrentChamber.GetComponentInParent<AcoScript>();
                if (acoScript != null && acoScript.graphic != null)
                    displayColor = acoScript.graphic.color;
            }
        }

        // Alpha is forced to 1 so a transparent node colour still shows in the preview. The shadow
        // appears only for near-white colours, above 0.95 in all three channels, to keep them
        // visible.
        displayColor.a = 1f;
        chamberStylePreview.color = displayColor;

        Shadow previewShadow = chamberStylePreview.GetComponent<Shadow>();
        if (previewShadow != null)
        {
            bool isWhite = displayColor.r > 0.95f && displayColor.g > 0.95f && displayColor.b > 0.95f;
            previewShadow.enabled = isWhite;
        }

        // --- Style name ---
        string styleClean = style.ToString();
        // Example: a style named "Grease_Trap_Filled" would show as "Grease Trap".
        styleClean = styleClean.Replace("_Outline", "").Replace("_Filled", "");
        styleTextPreview.text = styleClean.Replace("_", " ");

        // --- Size preview container: just mirror the Image ---
        if (styleSizePrevContainer != null && styleSizePreviewImage != null && sprite != null)
        {
            styleSizePreviewImage.sprite = sprite;
            styleSizePreviewImage.preserveAspect = true;

            styleSizePreviewImage.color = displayColor;

            // STEP 1: Match the main preview image size
            RectTransform imgRT = styleSizePreviewImage.rectTransform;
            // The size preview is 25% larger than the main preview and scaled down to at most 25
            // high and 67.5 wide. Example: Channel 20×14 gives 25×17.5, and the container becomes
            // max(35, 45) × 35.
            Vector2 scaledImageSize = baseImageSize;

            // --- increase by 25% ---
            scaledImageSize *= 1.25f;

            // --- clamp to max allowed ---
            float maxHeight = 25f;
            float maxWidth = 67.5f;

            if (scaledImageSize.y > maxHeight)
            {
                float k = maxHeight / Mathf.Max(scaledImageSize.y, 0.0001f);
                scaledImageSize *= k;
            }

            if (scaledImageSize.x > maxWidth)
            {
                float k = maxWidth / Mathf.Max(scaledImageSize.x, 0.0001f);
                scaledImageSize *= k;
            }

            imgRT.sizeDelta = scaledImageSize;

            // STEP 2: Container width only

            float containerW = Mathf.Max(35f, scaledImageSize.x + 20f); // container width only

            styleSizePrevContainer.sizeDelta = new Vector2(containerW, 35f); // height fixed at 35
        }
    }

    void SetMainPreviewContainerWidth(RectTransform container, float width)
    {
        if (container == null) return;

        Vector2 size = container.sizeDelta;
        
        size.x = width;
        container.sizeDelta = size;

        if (TextContainer != null)
        {
            Vector2 pos = TextContainer.anchoredPosition;
            // The style text sits 5 units past the container, so a width of 25 puts it at x = 30.
            pos.x = width + 5f;
            TextContainer.anchoredPosition = pos;
        }
    }

    private ChamberProperties GetLiveTextTarget()
    {
        if (CurrentChamber == null) return null;

        // Live text belongs to an AcoScript's Point when there is one, otherwise to
        // CurrentChamber.
        var owner = CurrentChamber.GetComponentInParent<AcoScript>();
        if (owner != null && owner.Point != null)
            return owner.Point;

        return CurrentChamber;
    }

    private void ApplyGlobalPresetIfLiveTextEmpty()
    {
        var target = GetLiveTextTarget();
        if (target == null) return;

        // A missing field counts as empty. The preset is applied only when both lines are empty,
        // so existing styling is never overwritten.
        bool refEmpty = target.ReferenceInputField == null || string.IsNullOrWhiteSpace(target.ReferenceInputField.text);
        bool ilEmpty = target.ILInputField == null || string.IsNullOrWhiteSpace(target.ILInputField.text);
        if (!refEmpty || !ilEmpty) return;

        target.ApplyGlobalReferenceTextPreset();
    }


    #region Start Stop Flash button

    public void StartFlash(Button btn)
    {
        flashTargetButton = btn;
        if (flashTargetButton == null) return;

        // A running flash is stopped before the new one starts, so only one coroutine changes the
        // alpha at a time.
        if (flashRoutine != null)
            StopCoroutine(flashRoutine);

        flashRoutine = StartCoroutine(FlashRoutine());
    }

    public void StopFlash()
    {
        if (flashRoutine != null)
            StopCoroutine(flashRoutine);

        flashRoutine = null;

        if (flashTargetButton == null) return;

        // Restores full alpha on the last flashed button after stopping.
        SetButtonAlpha(1f); // restore normal visibility
    }

    IEnumerator FlashRoutine()
    {
        while (true)
        {
            // Example with flashSpeed 2: at 0.25 s, PingPong gives 0.5 and the alpha is 0.75; at
            // 0.5 s it is 1.0; at 1.0 s it is back to 0.5. The loop runs until StopFlash stops it.
            float t = Mathf.PingPong(Time.time * flashSpeed, 1f);
            float a = Mathf.Lerp(flashMin, flashMax, t);

            SetButtonAlpha(a);
            yield return null;
        }
    }

    void SetButtonAlpha(float a)
    {
        if (flashTargetButton == null) return;

        // Sets the alpha of the button's normal colour
        var colors = flashTargetButton.colors;
        var c = colors.normalColor;
        c.a = a;
        colors.normalColor = c;
        flashTargetButton.colors = colors;
    }

    #endregion

    void CollapseILEmptyIfNeeded(bool positionTextEditor = true)
    {
        if (CurrentChamber == null)
            return;

        // Only an empty IL field is collapsed. Focus leaves IL and the node's text properties are
        // pointed back at the reference field.
        if (!string.IsNullOrEmpty(ILField.text))
            return;

        ILField.DeactivateInputField();

        var pp = CurrentChamber.textProperties;
        if (pp != null)
            pp.NotifyFieldIntent(pp.RefInputField, false);
    }
}
