/*
 * Drives a floating style and properties panel for whichever canvas object is selected, and tells
 * the object kinds apart only by tag: Plot, Shape, LineShape, LineShapePoint or PlotPoint.
 * SendShape is the entry point. It resets the panel and stores the object in CurrentShape. It then
 * reads that object's colours, line type, thickness, lock and loop state into the UI, resizes the
 * tabs and places the panel beside the object on screen. Button handlers write changes back
 * through the object's own component, mostly taking a state snapshot before and recording an edit
 * action after. Colour edits run in two phases: a handler sets a mode flag and opens the picker,
 * Update streams the picked colour each frame, and RevertColor restores the colour captured at the
 * start.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShapeEditorScript : MonoBehaviour
{
    /// <summary>
    /// Hub through which every handler reaches the style editor, text editor, save, sorting, plot
    /// and selection managers; Start already dereferences it, so it must be assigned before the
    /// component starts.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    [Header("")]
    public GameObject CurrentShape;
    /// <summary>
    /// Colour session flags. SetOutLineColour and SetInfilColour each set one and clear the other,
    /// Update and RevertColor act only on the flagged target, and HideColorPicker clears both.
    /// </summary>
    bool isSetOutline, isSetInfil;

    [Header("Colour Presets")]
    public Color SelectedColour;
    public Color Deselected;
    /// <summary>
    /// Tint for the label and icons of an unselected option; selected options are tinted white
    /// instead.
    /// </summary>
    static readonly Color DefaultGrey = new Color32(111,111,111,255);

    [Header("Style_Content")]
    public ColorSelector ColourPicker;
    /// <summary>
    /// Rows of the style tab. RescaleShapeStyleTab stacks the active ones top to bottom in the
    /// order infill, outline, line type, line weight.
    /// </summary>
    public GameObject InfilColourField, OutlineColField, LineTypeField, LineWeightField;
    public GameObject PropertiesEditor;
    [Header("DropDown_Options")]
    public GameObject LineType_Options;
    public GameObject LineWeight_Options;
    [Header("Text")]
    public TextMeshProUGUI
            Tab_Text, NoLineText
            ;

    /// <summary>
    /// Colour captured when a picker session opens, used by RevertColor. It belongs to whichever
    /// target, outline or infill, was flagged at that moment, so a new session overwrites it.
    /// </summary>
    Color prevcol;
    public TextMeshProUGUI
            line_thickness_Prev
            ,  SetLoopedText
            ;

    [Header("LineType Icons")]
    public Image DefaultLineImage, DashedImage, DottedImage;

    [Header("Line Materials")]
    public Material DefaultLine, DashedLine, DottedLine;

    [Header("LineTypeOptions")]
    public GameObject no_Line_type, default_line_type, dashed_line_type, dotted_line_type;

    [Header("")]
    public Transform lineThicknessOptions;

    [Header("Line Loop Option")]
    public Image LoopIcon;
    /// <summary>
    /// LoopOff is shown while the line is looped and LoopOn while it is open, so the icon always
    /// shows the action the button will take.
    /// </summary>
    public Sprite LoopOn, LoopOff;

    [Header("Tabs")]
    public GameObject TransformTab;
    public Transform Point_properties;
    public RectTransform shapeStylesTab;

    [Header("Transform tab options")]
    public GameObject AddPointBttn, loopButton;

    [Header("")]
    public Image OutLineColour, InfilColour;
    /// <summary>
    /// Controller cached from the last LineShape handled or edited. Update, RevertColor,
    /// SetLooped_LineShape and DeleteLine_LineShape use this cached value without fetching it
    /// again.
    /// </summary>
    private LineDrawController linedrawcontrol;

    [Header("Point_Properties")]
    public CustomToggle NoneCurveToggle, BezierCurveToggle;

    [Header("Lock Position")]
    public Button LockPositionButton;
    public Image LockPosGraphic;
    public TextMeshProUGUI lockPlotText;
    /// <summary>
    /// While an object is locked the button shows UnlockIcon and otherwise LockIcon, so the icon
    /// matches the action a press performs.
    /// </summary>
    public Sprite UnlockIcon, LockIcon;

    /// <summary>
    /// Components cached for the colour session; the plot's LineGenerator is also reused by
    /// RevertColor.
    /// </summary>
    LineGenerator linegen;
    ShapeScript shapeScript;
    /// <summary>
    /// Material instance of a Plot's child mesh. HandlePlot sets it, and Update and RevertColor
    /// write infill colours into it.
    /// </summary>
    private Material currentMaterial;

    [Header("Editor Clamp Area")]
    [SerializeField] private RectTransform Area;

    /// <summary>
    /// Starts with the picker and both dropdowns hidden and tells the style editor to exit, so the
    /// panel begins closed until SendShape opens it.
    /// </summary>
    public void Start()
    {
        ColourPicker.transform.gameObject.SetActive(false);
        LineWeight_Options.SetActive(false);
        LineType_Options.SetActive(false);
        app.styleEditor.ExitStyleEditor();
    }
    /// <summary>
    /// While the picker is open, each frame copies its selected colour into the current object and
    /// into the matching swatch image, so the change previews live. Nothing is recorded here; the
    /// undo snapshot was taken when the session opened.
    /// </summary>
    public void Update()
    {
        // Closing the picker ends the streaming at once, even while the flags stay set until
        // HideColorPicker clears them.
        if (ColourPicker.transform.gameObject.activeSelf && CurrentShape != null)
        {
            Color selectedcol = ColourPicker.selectedCol;

            // Plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                // linegen and currentMaterial come from HandlePlot or from the colour handlers, so
                // they refer to the plot that was last handled.
                if (linegen != null)
                {
                    if (isSetOutline)
                    {
                        // Both ends of the LineRenderer get the same colour, so the outline stays
                        // one solid colour along its length.
                        linegen.LR.startColor = selectedcol;
                        linegen.LR.endColor = selectedcol;
                        OutLineColour.color = selectedcol;
                    }

                    if (isSetInfil)
                    {
                        currentMaterial.color = selectedcol;
                        InfilColour.color = selectedcol;
                    }
                }
            }

            // shape
            else if (CurrentShape.gameObject.tag == "Shape")
            {
                if (shapeScript != null)
                {
                    if (isSetOutline)
                    {
                        shapeScript.SetOutLineColour(selectedcol);
                        OutLineColour.color = selectedcol;
                    }

                    if (isSetInfil)
                    {
                        shapeScript.SetInfilColor(selectedcol);
                        InfilColour.color = selectedcol;
                    }
                }
            }

            // Lineshape
            else if (CurrentShape.gameObject.tag == "LineShape")
            {
                // Line shapes have no infill, so only the outline flag is acted on.
                if (isSetOutline)
                {
                    // set color for line object
                    linedrawcontrol.SetColFromHex("#" + ColorUtility.ToHtmlStringRGBA(selectedcol));

                    // set opacity
                    linedrawcontrol.SetOpacity(selectedcol.a);

                    OutLineColour.color = selectedcol;
                }

            }
        }
    }

    /// <summary>
    /// Opens the panel for a newly selected object. Order matters here. The UI is reset and every
    /// field shown before the tag handler hides what does not apply, and resizing and positioning
    /// run last so they measure the final set of active rows. A null shape is ignored. An unknown
    /// tag still opens the panel with all fields visible and nothing highlighted.
    /// </summary>
    public void SendShape(GameObject shape)
    {
        if (shape == null) return;

        if (ColourPicker != null)
        {
            ColourPicker.currentTarget = shape;
        }

        ResetUI();
        ShowShapeEditor();
        // CurrentShape must be set before the handlers run, because Activate_Transform_Tab
        // switches on its tag.
        CurrentShape = shape;
        Tab_Text.text = "Style Editor";
        // These two steps undo what the previous object's handler hid or highlighted: every row
        // and option is shown again, and all line-type highlights are cleared.
        ShowAllFields();
        SetLineTypeButtonStates();

        switch (shape.tag)
        {
            case "Plot":
                HandlePlot(shape);
                break;
            case "Shape":
                HandleShape(shape);
                break;
            case "LineShape":
                HandleLineShape(shape);
                break;
            case "LineShapePoint":
                HandleLinePoint(shape);
                break;
            case "PlotPoint":
                HandlePlotPoint(shape);
                break;
        }

        // These must follow the handler, because HandleLineShape hides the infill row and the
        // point handlers hide the style content, which changes the heights measured.
        RescaleShapeStyleTab();
        AdjustPropertiesEditorHeight();
        PositionEditorBesideTarget(shape.transform);
    }

    /// <summary>
    /// Fills the panel for a Plot. It caches the LineGenerator and the material of its child mesh,
    /// shows every line type, and reads the colours, lock state, thickness and current line type.
    /// </summary>
    private void HandlePlot(GameObject shape)
    {
        Tab_Text.text = "Edit Plot";
        Activate_Transform_Tab();
        linegen = shape.GetComponent<LineGenerator>();
        var meshRenderer = linegen?.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null)
        {
            // Renderer.material returns the renderer's own material instance, so later infill
            // colour changes affect this plot only.
            currentMaterial = meshRenderer.material;
        }
        DashedImage.transform.parent.gameObject.SetActive(true);
        DottedImage.transform.parent.gameObject.SetActive(true);

        if (linegen != null)
        {
            OutLineColour.color = linegen.LR.startColor;
            // Expects the plot to have a child MeshRenderer, so that currentMaterial holds this
            // plot's material.
            InfilColour.color = currentMaterial.color;
            SetupPlotLockIcon(shape);
            // Thickness is read from the start width; SetOutLineThickness always sets both widths
            // to the same value.
            SetLineThicknessInfo(linegen.LR.startWidth);
            SetLineTypeFromOutline(linegen);
        }
    }

    /// <summary>
    /// Shapes offer only the no-line and solid line types, so dashed and dotted are hidden. Exactly
    /// one of the remaining two is highlighted from IsOutLine, and the thickness display is
    /// refreshed only when an outline exists.
    /// </summary>
    private void HandleShape(GameObject shape)
    {
        Tab_Text.text = "Edit Shape";
        Activate_Transform_Tab();
        dotted_line_type.SetActive(false);
        dashed_line_type.SetActive(false);

        // This local shadows the shapeScript field, which keeps its earlier value. The colour
        // handlers fetch the field again before Update and RevertColor use it.
        ShapeScript shapeScript = shape.GetComponent<ShapeScript>();
        if (shapeScript == null) return;

        OutLineColour.color = shapeScript.GetOutLineColor();
        InfilColour.color = shapeScript.GetInfilColour();
        SetupShapeLockIcon(shapeScript);

        if (shapeScript.IsOutLine())
        {
            SetLineThicknessInfo(shapeScript.GetOutlineThickness());
            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        }
        else
        {
            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
        }
    }

    /// <summary>
    /// Line shapes offer solid, dashed and dotted outlines but neither infill nor a no-line option.
    /// The controller is cached in linedrawcontrol for the colour loop, looping and deletion.
    /// </summary>
    private void HandleLineShape(GameObject shape)
    {
        Tab_Text.text = "Edit Line";
        Activate_Transform_Tab();
        DashedImage.transform.parent.gameObject.SetActive(true);
        DottedImage.transform.parent.gameObject.SetActive(true);
        linedrawcontrol = shape.GetComponent<LineDrawController>();
        if (linedrawcontrol == null) return;

        SetupLoopIcon(linedrawcontrol);
        SetLineColor(linedrawcontrol);
        SetLineThicknessInfo(linedrawcontrol.lr.startWidth);
        SetLineTypeFromLineDraw(linedrawcontrol);
        InfilColourField.SetActive(false);
        no_Line_type.SetActive(false);
    }

    /// <summary>
    /// Points carry no style. The transform tab and the style content are hidden and only the curve
    /// toggles are shown. The toggles are set without firing their callbacks, so opening the panel
    /// does not call SetPointCurve_On or SetPointCurve_None.
    /// </summary>
    private void HandleLinePoint(GameObject shape)
    {
        Tab_Text.text = "Edit Point";
        TransformTab.SetActive(false);
        app.styleEditor.Style_Content.SetActive(false);
        Point_properties.gameObject.SetActive(true);
        // Puts the point properties block at its parent's origin, since no tab sits above it for
        // points.
        Point_properties.transform.localPosition = Vector3.zero;

        LinePointScript script = shape.GetComponent<LinePointScript>();
        if (script == null) return;

        NoneCurveToggle.SetIsOnWithoutNotify(!script.IsCurvePoint);
        BezierCurveToggle.SetIsOnWithoutNotify(script.IsCurvePoint);
    }


    /// <summary>
    /// Works like HandleLinePoint, but reads IsCurvePoint from a plot point's script.
    /// </summary>
    private void HandlePlotPoint(GameObject shape)
    {
        Tab_Text.text = "Edit Point";
        TransformTab.SetActive(false);
        app.styleEditor.Style_Content.SetActive(false);
        Point_properties.gameObject.SetActive(true);
        Point_properties.transform.localPosition = Vector3.zero;

        PlotPointScript script = shape.GetComponent<PlotPointScript>();
        if (script == null) return;

        NoneCurveToggle.SetIsOnWithoutNotify(!script.IsCurvePoint);
        BezierCurveToggle.SetIsOnWithoutNotify(script.IsCurvePoint);
    }

    /// <summary>
    /// Clears all four highlights, then highlights at most one. The no-line option is chosen when
    /// the LineRenderer is disabled; otherwise the first of default, dashed and dotted whose flag
    /// is set. With no flag set, nothing stays highlighted.
    /// </summary>
    private void SetLineTypeFromOutline(LineGenerator linegen)
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (linegen == null || linegen.LR == null) return;
        if (!linegen.LR.enabled)
        {
            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
            return;
        }

        if (linegen.isDefaultOutline)
            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        else if (linegen.isDashedOutline)
            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
        else if (linegen.isDottedOutline)
            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
    }

    /// <summary>
    /// Same scheme for line shapes, but the type comes from the controller as a string. Any value
    /// other than Default, Dashed or Dotted leaves every option unhighlighted.
    /// </summary>
    private void SetLineTypeFromLineDraw(LineDrawController ldc)
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (!ldc.lr.enabled)
        {
            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
            return;
        }

        switch (ldc.GetLineType())
        {
            case "Default":
                SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
                break;
            case "Dashed":
                SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
                break;
            case "Dotted":
                SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
                break;
        }
    }

    private void SetLineColor(LineDrawController ldc)
    {
        OutLineColour.color = ldc.currentColor;
    }

    /// <summary>
    /// The label shows the action the button will take: a looped line shows "Loop Off" together
    /// with the LoopOff sprite.
    /// </summary>
    private void SetupLoopIcon(LineDrawController ldc)
    {
        bool isLooped = ldc.islooped;
        SetLoopedText.text = isLooped ? "Loop Off" : "Loop On";
        LoopIcon.sprite = isLooped ? LoopOff : LoopOn;
    }

    /// <summary>
    /// A plot's lock state lives on its MeshClickHandler. A plot without one leaves the icon and
    /// text as the previous object left them.
    /// </summary>
    private void SetupPlotLockIcon(GameObject shape)
    {
        var mch = shape.GetComponent<MeshClickHandler>();
        if (mch == null) return;

        LockPosGraphic.sprite = mch.islocked ? UnlockIcon : LockIcon;
        lockPlotText.text = mch.islocked ? "Unlock Pos" : "Lock Position";
    }

    private void SetupShapeLockIcon(ShapeScript shapeScript)
    {
        LockPosGraphic.sprite = shapeScript.isLocked ? UnlockIcon : LockIcon;
        lockPlotText.text = shapeScript.isLocked ? "Unlock Pos" : "Lock Position";
    }

    /// <summary>
    /// Shows all four line-type options and clears their highlights, so each object starts from a
    /// neutral state.
    /// </summary>
    private void SetLineTypeButtonStates()
    {
        no_Line_type.SetActive(true);
        default_line_type.SetActive(true);
        dashed_line_type.SetActive(true);
        dotted_line_type.SetActive(true);

        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
    }

    /// <summary>
    /// Sizes the active preset popup to the sum of its active children's heights, then sizes the
    /// properties panel to that sum plus 20 pixels. Children of 40, 60 and 100 pixels, for example,
    /// give a popup of 200 and a panel of 220. Inactive children and children without a
    /// RectTransform add nothing.
    /// </summary>
    private void AdjustPropertiesEditorHeight()
    {
        // If ShapePreset is inactive, RoadPreset is used whatever its own active state.
        GameObject presetPopup = app.styleEditor.ShapePreset.activeSelf ? app.styleEditor.ShapePreset : app.styleEditor.RoadPreset;
        if (presetPopup == null) return;

        float totalHeight = 0f;

        foreach (Transform child in presetPopup.transform)
        {
            if (child.gameObject.activeSelf)
            {
                RectTransform rt = child.GetComponent<RectTransform>();
                if (rt != null)
                    totalHeight += rt.rect.height;
            }
        }

        RectTransform popupRect = presetPopup.GetComponent<RectTransform>();
        if (popupRect != null)
            popupRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);

        float padding = 20f;

        RectTransform editorRect = PropertiesEditor.GetComponent<RectTransform>();
        if (editorRect != null)
            editorRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + padding);
    }

    /// <summary>
    /// Places the panel beside its target in screen space. Plots and line shapes go to
    /// PositionEditorFromPoints with their point lists. Objects without a RectTransform are centred
    /// on their projected position. UI objects use the screen box of their four corners, and the
    /// panel goes right, left or to the roomier side, then is clamped.
    /// </summary>
    private void PositionEditorBesideTarget(Transform targetObject)
    {
        if (targetObject == null || PropertiesEditor == null) return;

        if (targetObject.CompareTag("Plot")) {
            LineGenerator lg = targetObject.GetComponent<LineGenerator>();
            PositionEditorFromPoints(lg != null ? lg.Points : null, targetObject);
            return;
        }

        if (targetObject.CompareTag("LineShape")) {
            LineDrawController ldc = targetObject.GetComponent<LineDrawController>();
            PositionEditorFromPoints(ldc != null ? ldc.Points : null, targetObject);
            return;
        }
        RectTransform editorRect = PropertiesEditor.GetComponent<RectTransform>();
        if (editorRect == null) return;

        Canvas canvas = editorRect.GetComponentInParent<Canvas>();
        if (canvas == null) return;

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        if (canvasRect == null) return;

        // A ScreenSpaceCamera canvas needs its camera for these conversions; for overlay canvases
        // RectTransformUtility expects null.
        Camera cam = (canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
        Camera mainCam = Camera.main;
        if (mainCam == null) return;

        RectTransform targetRect = targetObject.GetComponent<RectTransform>();
        if (targetRect == null)
        {
            // Non-UI targets: the panel is centred on the object's screen position and then only
            // clamped into Area.
            Vector3 screenPoint = mainCam.WorldToScreenPoint(targetObject.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, cam, out Vector2 localPoint);
            editorRect.anchoredPosition = localPoint;
            ClampEditorInsideArea(editorRect);
            return;
        }

        targetRect.GetWorldCorners(fourCornersTemp);

        float minX = float.MaxValue, maxX = float.MinValue;
        float maxY = float.MinValue, minY = float.MaxValue;
        Vector2 screenCenter = Vector2.zero;
        int validCorners = 0;
        for (int i = 0; i < fourCornersTemp.Length; i++)
        {
            Vector3 sp = mainCam.WorldToScreenPoint(fourCornersTemp[i]);
            // Corners behind the camera project with negative z and are skipped so they do not
            // distort the box.
            if (sp.z < 0f) continue;
            screenCenter += new Vector2(sp.x, sp.y);
            minX = Mathf.Min(minX, sp.x);
            maxX = Mathf.Max(maxX, sp.x);
            minY = Mathf.Min(minY, sp.y);
            maxY = Mathf.Max(maxY, sp.y);
            validCorners++;
        }

        // If every corner is behind the camera there is nothing to place beside, and the panel
        // keeps its current position.
        if (validCorners == 0) return;
        screenCenter /= validCorners;

        editorRect.GetWorldCorners(fourCornersTemp);
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
        // so indexes 0 and 2 are opposite corners; their screen distance gives the panel size.
        Vector2 popupBL = RectTransformUtility.WorldToScreenPoint(cam, fourCornersTemp[0]);
        Vector2 popupTR = RectTransformUtility.WorldToScreenPoint(cam, fourCornersTemp[2]);
        float popupWidth = Mathf.Abs(popupTR.x - popupBL.x);
        float popupHeight = Mathf.Abs(popupTR.y - popupBL.y);
        float halfPopupW = popupWidth * 0.5f;
        float halfPopupH = popupHeight * 0.5f;

        // The right side is tried first. It fits if the right edge plus an 80-pixel gap, the full
        // panel width and a 60-pixel margin stay on screen. Example on a 1920-wide screen with a
        // 400-wide panel: maxX 1400 gives 1940, so right fails; minX 600 gives 600-80-400-60 = 60
        // ≥ 0, so left fits.
        bool fitsRight = maxX + 80f + popupWidth + 60f <= Screen.width;
        bool fitsLeft = minX - 80f - popupWidth - 60f >= 0f;

        Vector2 newScreenPos;
        // The panel centre sits 80 pixels plus half its width beyond the chosen edge, level with
        // the target's centre. When neither side fits, the side with more free screen space wins.
        if (fitsRight)
            newScreenPos = new Vector2(maxX + 80f + halfPopupW, screenCenter.y);
        else if (fitsLeft)
            newScreenPos = new Vector2(minX - 80f - halfPopupW, screenCenter.y);
        else
            newScreenPos = Screen.width - maxX >= minX
                ? new Vector2(maxX + 80f + halfPopupW, screenCenter.y)
                : new Vector2(minX - 80f - halfPopupW, screenCenter.y);

        // The centre is then clamped so the whole panel keeps a 60-pixel margin from every screen
        // edge.
        newScreenPos.x = Mathf.Clamp(newScreenPos.x, 60f + halfPopupW, Screen.width - 60f - halfPopupW);
        newScreenPos.y = Mathf.Clamp(newScreenPos.y, 60f + halfPopupH, Screen.height - 60f - halfPopupH);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, newScreenPos, cam, out Vector2 local);
        editorRect.anchoredPosition = local;

        ClampEditorInsideArea(editorRect);
    }

    /// <summary>
    /// Shared scratch arrays that avoid an allocation on every placement; each call overwrites
    /// them, so they must be read straight after they are filled.
    /// </summary>
    private static readonly Vector3[] fourCornersTemp = new Vector3[4];
    private static readonly Vector3[] pointBoundsCorners = new Vector3[4];

    /// <summary>
    /// Builds a screen-space box around the target's points that are in front of the camera, then
    /// tries right, left, above the top edge and finally below the bottom edge, keeping the
    /// 80-pixel gap and 60-pixel margin. With no usable point it centres the panel on the root's
    /// projected position.
    /// </summary>
    private void PositionEditorFromPoints(List<GameObject> points, Transform fallbackRoot)
    {
        if (PropertiesEditor == null || fallbackRoot == null) return;

        RectTransform editorRect = PropertiesEditor.GetComponent<RectTransform>();
        if (editorRect == null) return;

        Canvas canvas = editorRect.GetComponentInParent<Canvas>();
        if (canvas == null) return;

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        if (canvasRect == null) return;

        Camera cam = (canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
        Camera mainCam = Camera.main;
        if (mainCam == null) return;

        Bounds bounds = new Bounds();
        bool hasPoint = false;

        if (points != null)
        {
            for (int i = 0; i < points.Count; i++)
            {
                GameObject point = points[i];
                // Null entries in the point list are skipped, so the box uses only live points.
                if (point == null) continue;

                Vector3 sp = mainCam.WorldToScreenPoint(point.transform.position);
                if (sp.z < 0f) continue;

                if (!hasPoint)
                {
                    // The first point seeds the box at zero size; a default Bounds would pull the
                    // screen origin into the box.
                    bounds = new Bounds(sp, Vector3.zero);
                    hasPoint = true;
                }
                else
                {
                    bounds.Encapsulate(sp);
                }
            }
        }

        if (!hasPoint)
        {
            Vector3 fallbackSP = mainCam.WorldToScreenPoint(fallbackRoot.position);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, fallbackSP, cam, out Vector2 fallbackLocal);
            editorRect.anchoredPosition = fallbackLocal;
            ClampEditorInsideArea(editorRect);
            return;
        }

        // bounds.center drops its z when assigned to a Vector2, leaving the screen position.
        Vector2 boundsCenter = bounds.center;
        float pointMinX = bounds.min.x, pointMaxX = bounds.max.x;
        float pointMaxY = bounds.max.y, pointMinY = bounds.min.y;

        editorRect.GetWorldCorners(pointBoundsCorners);
        Vector2 popupBL = RectTransformUtility.WorldToScreenPoint(cam, pointBoundsCorners[0]);
        Vector2 popupTR = RectTransformUtility.WorldToScreenPoint(cam, pointBoundsCorners[2]);
        float popupWidth = Mathf.Abs(popupTR.x - popupBL.x);
        float popupHeight = Mathf.Abs(popupTR.y - popupBL.y);
        float halfPopupW = popupWidth * 0.5f;
        float halfPopupH = popupHeight * 0.5f;

        bool fitsRight = pointMaxX + 80f + popupWidth + 60f <= Screen.width;
        bool fitsLeft  = pointMinX - 80f - popupWidth - 60f >= 0f;
        // Screen y grows upward, so this check places the panel above the points' highest y. The
        // last branch goes below the lowest y without a fit check and relies on the clamp after
        // it.
        bool fitsBelow = pointMaxY + 80f + popupHeight + 60f <= Screen.height;

        Vector2 newScreenPos;
        if (fitsRight)       newScreenPos = new Vector2(pointMaxX + 80f + halfPopupW, boundsCenter.y);
        else if (fitsLeft)   newScreenPos = new Vector2(pointMinX - 80f - halfPopupW, boundsCenter.y);
        else if (fitsBelow)  newScreenPos = new Vector2(boundsCenter.x, pointMaxY + 80f + halfPopupH);
        else                 newScreenPos = new Vector2(boundsCenter.x, pointMinY - 80f - halfPopupH);

        // The clamp keeps the whole panel 60 pixels inside the screen, whichever branch was taken.
        newScreenPos.x = Mathf.Clamp(newScreenPos.x, 60f + halfPopupW, Screen.width  - 60f - halfPopupW);
        newScreenPos.y = Mathf.Clamp(newScreenPos.y, 60f + halfPopupH, Screen.height - 60f - halfPopupH);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, newScreenPos, cam, out Vector2 local);
        editorRect.anchoredPosition = local;
        ClampEditorInsideArea(editorRect);
    }

    /// <summary>
    /// Shifts the panel so its screen box lies inside Area inset by 80 pixels. On each axis only
    /// one edge is corrected and the low edge wins, so a panel larger than the inset area ends up
    /// aligned left or bottom. Example: area x from 0 to 1000 and panel from 950 to 1150 give
    /// allowed max 920 and shift -230, so the panel moves to 720–920.
    /// </summary>
    private void ClampEditorInsideArea(RectTransform editorRect)
    {
        if (editorRect == null || Area == null) return;

        Canvas canvas = editorRect.GetComponentInParent<Canvas>();
        if (canvas == null) return;

        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        if (canvasRect == null) return;

        Camera cam = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;

        Vector3[] editorCorners = new Vector3[4];
        Vector3[] areaCorners = new Vector3[4];
        editorRect.GetWorldCorners(editorCorners);
        Area.GetWorldCorners(areaCorners);

        Vector2 editorBL = RectTransformUtility.WorldToScreenPoint(cam, editorCorners[0]);
        Vector2 editorTR = RectTransformUtility.WorldToScreenPoint(cam, editorCorners[2]);
        Vector2 areaBL = RectTransformUtility.WorldToScreenPoint(cam, areaCorners[0]);
        Vector2 areaTR = RectTransformUtility.WorldToScreenPoint(cam, areaCorners[2]);

        float allowedMinX = areaBL.x + 80f;
        float allowedMaxX = areaTR.x - 80f;
        float allowedMinY = areaBL.y + 80f;
        float allowedMaxY = areaTR.y - 80f;

        Vector2 shift = Vector2.zero;

        if (editorBL.x < allowedMinX)
            shift.x += allowedMinX - editorBL.x;
        else if (editorTR.x > allowedMaxX)
            shift.x -= editorTR.x - allowedMaxX;

        if (editorBL.y < allowedMinY)
            shift.y += allowedMinY - editorBL.y;
        else if (editorTR.y > allowedMaxY)
            shift.y -= editorTR.y - allowedMaxY;

        // Returning early leaves anchoredPosition exactly as it was when no shift is needed.
        if (shift == Vector2.zero)
            return;

        // The shift is added to the panel pivot's screen position and converted back into
        // canvas-local coordinates, the same space the placement methods write into
        // anchoredPosition.
        Vector2 newScreenPos = RectTransformUtility.WorldToScreenPoint(cam, editorRect.position) + shift;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, newScreenPos, cam, out Vector2 localClamped);
        editorRect.anchoredPosition = localClamped;
    }

    /// <summary>
    /// Returns the panel to its style layout: the style tab's parent is shown, the point properties
    /// are hidden, and the transform tab and add-point button stay hidden until a handler enables
    /// them.
    /// </summary>
    public void ResetUI()
    {
        shapeStylesTab.transform.parent.gameObject.SetActive(true);
        Point_properties.gameObject.SetActive(false);
        TransformTab.SetActive(false);
        AddPointBttn.SetActive(false);
    }

    private void ShowAllFields()
    {
        InfilColourField.SetActive(true);
        OutlineColField.SetActive(true);
        LineTypeField.SetActive(true);
        LineWeightField.SetActive(true);
        no_Line_type.SetActive(true);
        default_line_type.SetActive(true);
        dashed_line_type.SetActive(true);
        dotted_line_type.SetActive(true);
    }

    /// <summary>
    /// Lays the active style rows out from the top and adds up their heights. A row whose
    /// CustomToggle is on, an expanded dropdown, also adds the heights of its active content
    /// children. The total sizes the style tab and places the transform tab directly below it.
    /// Example: three 50-pixel rows plus an open line type list of four 30-pixel options give y =
    /// 270.
    /// </summary>
    public void RescaleShapeStyleTab()
    {
        float y = 0f;
        float x = shapeStylesTab.sizeDelta.x;

        // When the style tab's parent is hidden, nothing is moved or resized.
        if (shapeStylesTab.transform.parent.gameObject.activeSelf)
        {
            foreach (var obj in new[] { InfilColourField, OutlineColField, LineTypeField, LineWeightField })
            {
                if (obj.activeSelf)
                {
                    obj.transform.localPosition = new Vector3(0, -y, 0);
                    y += obj.GetComponent<RectTransform>().sizeDelta.y;

                    var toggle = obj.GetComponent<CustomToggle>();
                    if (toggle != null && toggle.isOn)
                    {
                        // An expanded row must carry a StackSorter whose ContentParent holds the
                        // option children measured here.
                        var ss = toggle.GetComponent<StackSorter>();
                        foreach (Transform child in ss.ContentParent.transform)
                        {
                            if (child.gameObject.activeSelf)
                                y += child.GetComponent<RectTransform>().sizeDelta.y;
                        }
                    }
                }
            }

            shapeStylesTab.sizeDelta = new Vector2(x, y);
            TransformTab.transform.localPosition = new Vector3(0, -y, 0);
        }
    }

    /// <summary>
    /// Shows the thickness with one decimal and highlights each thickness button whose name parses
    /// to that value; every button is made interactive first. Example: 2 displays as "2.0" and
    /// highlights a child named "2". Children whose names do not parse keep their previous colours.
    /// </summary>
    private void SetLineThicknessInfo(float thickness)
    {
        line_thickness_Prev.text = thickness.ToString("F1");

        foreach (Transform child in lineThicknessOptions)
        {
            Button bttn = child.GetComponent<Button>();
            if (bttn == null) continue;

            bttn.interactable = true;

            CanvasGroup cg = child.GetComponent<CanvasGroup>();
            if (cg != null)
            {
                cg.interactable = true;
                cg.blocksRaycasts = true;
                cg.alpha = 1f;
            }

            if (float.TryParse(child.gameObject.name, out float value))
            {
                // Mathf.Approximately absorbs float rounding, so a stored 1.5000001 still matches
                // a button named 1.5.
                bool isMatch = Mathf.Approximately(value, thickness);
                SetLineTypeOptionCol(bttn, isMatch);
            }
        }
    }

    /// <summary>
    /// Marks one option button as selected or not. Its normal colour switches between
    /// SelectedColour and Deselected, and its label and every child image except its own target
    /// graphic are tinted white or grey. Inactive children are included, so hidden icons already
    /// carry the right tint when shown. The thickness buttons use it too.
    /// </summary>
    private void SetLineTypeOptionCol(Button bttn, bool isSelected)
    {
        // ColorBlock is a struct, so it is copied, edited and assigned back; a change to the copy
        // has no effect until the assignment.
        var colors = bttn.colors;
        colors.normalColor = isSelected ? SelectedColour : Deselected;
        bttn.colors = colors;

        Color tint = isSelected ? Color.white : DefaultGrey;


        var tmpInChildren = bttn.GetComponentInChildren<TextMeshProUGUI>(true);
        if (tmpInChildren != null) tmpInChildren.color = tint;

        foreach (var img in bttn.GetComponentsInChildren<Image>(true))
        {
            // The button's own background image is skipped so its transition colours stay under
            // the ColorBlock's control.
            if (img.gameObject == bttn.targetGraphic?.gameObject) continue;
   
            img.color = tint;
        }
    }

    /// <summary>
    /// Does nothing while the edit prompt is showing. Otherwise it closes the text editor, may
    /// initiate the shape styles, and hides the picker, which stops Update from applying colours.
    /// </summary>
    public void ShowShapeEditor(bool initiateShapeStyles = true)
    {
        if (!app.tb.EditPrompt.activeSelf)
        {
            app.textEditor.CloseEditor();
            if (initiateShapeStyles)
            {
                app.styleEditor.InitiateShapeStyles();
            }
            ColourPicker.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Acts only while this object is active in the hierarchy, since StartCoroutine fails on an
    /// inactive object, and only while the panel is shown. It hides the picker and dropdowns and
    /// exits the style editor at once, and clears the colour flags 0.1 seconds later.
    /// </summary>
    public void HideShapeEditor()
    {
        if (!gameObject.activeInHierarchy) return;

        if (PropertiesEditor.gameObject.activeSelf)
        {
            StartCoroutine(HideColorPicker());
            ColourPicker.gameObject.SetActive(false);
            LineWeight_Options.SetActive(false);
            LineType_Options.SetActive(false);
            app.styleEditor.ExitStyleEditor();
        }
    }

    /// <summary>
    /// Hides the picker again after 0.1 seconds and clears both colour flags, which ends the colour
    /// session. WaitForSeconds counts scaled time, so with a time scale of 0 this never finishes.
    /// </summary>
    IEnumerator HideColorPicker()
    {
        yield return new WaitForSeconds(0.1f);
        ColourPicker.transform.gameObject.SetActive(false);
        isSetOutline = false;
        isSetInfil = false;
    }

    /// <summary>
    /// The line type and line weight dropdowns never show together: opening this one closes the
    /// weight list and turns its toggle off without a callback. The toggle lives on the list's
    /// parent, and its arrow is then updated by hand.
    /// </summary>
    public void LineTypeToggle(Toggle toggle)
    {
        if (toggle.isOn)
        {
            LineType_Options.SetActive(true);
            LineWeight_Options.SetActive(false);

            var weightCustomToggle = LineWeight_Options.gameObject.transform.parent.GetComponent<CustomToggle>();
            weightCustomToggle.SetIsOnWithoutNotify(false);
            weightCustomToggle.UpdateArrowRotation();
        }
        else
        {
            LineType_Options.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of LineTypeToggle: opening the weight list closes the line type list and turns its
    /// parent toggle off silently.
    /// </summary>
    public void WeightOptionToggle(Toggle toggle)
    {
        if (toggle.isOn)
        {
            LineWeight_Options.SetActive(true);
            LineType_Options.SetActive(false);

            var typeCustomToggle = LineType_Options.gameObject.transform.parent.GetComponent<CustomToggle>();
            typeCustomToggle.SetIsOnWithoutNotify(false);
            typeCustomToggle.UpdateArrowRotation();
        }
        else
        {
            LineWeight_Options.SetActive(false);
        }
    }

    // style editor btn funcs
    public void SetOutLineColour()
    {
        // Starts an outline colour session. It flags outline mode, stores the object's state in
        // its prev data field for undo, keeps the current colour in prevcol and opens the picker
        // at the object's screen position, seeded with that colour. Update then applies picks
        // every frame.
        if (CurrentShape != null)
        {
            isSetOutline = true;
            isSetInfil = false;

            if (app.saveManager != null)
            {
                app.saveManager.hasUnsavedChanges = true;
            }

            // plot 
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    // get prev plot state
                    linegen.prevPlotData = linegen.SavePlotData();
                    prevcol = linegen.LR.startColor;

                    // Calculate screen position for color picker
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    // WorldToScreenPoint puts the camera distance into z; it is zeroed so the
                    // picker gets a flat screen position.
                    screenPos.z = 0;

                    ColourPicker.OpenColorPicker(screenPos, linegen.LR.startColor, false);
                }
            }

            //shape
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    // get prev shape state
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();

                    // prevcol for undo
                    prevcol = shapeScript.GetOutLineColor();

                    // Calculate screen position for color picker
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    screenPos.z = 0;

                    ColourPicker.OpenColorPicker(screenPos, shapeScript.GetOutLineColor(), false);
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                // The controller is fetched again, so the Update and RevertColor code for line
                // shapes uses the object that opened this session.
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    var prevLineCol = linedrawcontrol.currentColor;
                    prevcol = prevLineCol;
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();  // state before change
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    screenPos.z = 0;
                    ColourPicker.OpenColorPicker(screenPos, prevLineCol, false);
                }
            }
        }

    }

    public void SetInfilColour()
    {

        // Same session set-up as SetOutLineColour, but for infill. Only plots and shapes open the
        // picker, since line shapes have no infill. For a plot, KeepMeshColour is set before the
        // picker opens.
        isSetOutline = false;
        isSetInfil = true;

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        // handle curr  gameobj tag
        if (CurrentShape.gameObject.tag == "Plot")
        {
            linegen = CurrentShape.GetComponent<LineGenerator>();
            if (linegen != null)
            {
                // key changes for undo
                linegen.prevPlotData = linegen.SavePlotData();
                linegen.KeepMeshColour = true;
                MeshRenderer renderer = CurrentShape.GetComponentInChildren<MeshRenderer>();
                if (renderer != null)
                {
                    prevcol = renderer.material.color;

                    // Calculate screen position for color picker
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    screenPos.z = 0;

                    ColourPicker.OpenColorPicker(screenPos, renderer.material.color, false);
                }
            }
            else
            {
                // With no LineGenerator, both flags are cleared so Update applies no colour to
                // this plot.
                isSetInfil = false;
                isSetOutline = false;
            }
        }

        // shape
        if (CurrentShape.gameObject.tag == "Shape")
        {
            shapeScript = CurrentShape.GetComponent<ShapeScript>();
            if (shapeScript != null)
            {
                // get prev shape state
                shapeScript.prevShapeData = shapeScript.SaveShapeData();

                // prevcol for undo
                prevcol = shapeScript.GetInfilColour();

                // Calculate screen position for color picker
                Vector3 screenPos = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                screenPos.z = 0;

                ColourPicker.OpenColorPicker(screenPos, shapeScript.GetInfilColour(), false);
            }

        }

    }

    /// <summary>
    /// Selects the no-line option and hides the outline. Plots and line shapes disable their
    /// LineRenderer. Shapes disable their own Image, then either turn their outline off or disable
    /// the Outline on their infill. Each change sits between a state snapshot and a recorded edit
    /// action, so undo can restore the earlier line.
    /// </summary>
    public void SetNoLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
         
        if (CurrentShape != null)
        {
            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    // track for undomanager [prev data]
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen.LR.enabled = false;

                    linegen.RecordEditAction();
                }
            }

            // Shape
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    // track for undomanager [prev data]
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();

                    if (shapeScript.gameObject.GetComponent<Image>() != null)
                    {
                        shapeScript.gameObject.GetComponent<Image>().enabled = false;
                    }

                    // Shapes draw their outline either through their own outline object or through
                    // an Outline on the infill; the branch picks whichever one exists.
                    if (shapeScript.outline != null)
                    {
                        shapeScript.SetOutLine(false);
                    }
                    else
                    {
                        shapeScript.Infil.GetComponent<Outline>().enabled = false;
                    }

                    // record changes
                    shapeScript.RecordShapeEditAction();
                }
            }


            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    linedrawcontrol.lr.enabled = false;
                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Reverses SetNoLine and selects the solid type. Plot and line renderers are enabled and
    /// switched to default, and a shape's Image and outline are enabled again. Each is snapshotted
    /// before and recorded after.
    /// </summary>
    public void SetDefaultLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }


        if (CurrentShape != null)
        {
            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    // track for undomanager [prev data]
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen = CurrentShape.GetComponent<LineGenerator>();
                    if (linegen != null)
                    {
                        // The renderer is enabled before the type is set, because a plot may have
                        // come from the no-line state.
                        linegen.LR.enabled = true;
                        linegen.SetDefaultOutline();
                        linegen.RecordEditAction();
                    }
                }
            }


            // shape
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    // track for undomanager [prev data]
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();

                    if (shapeScript.gameObject.GetComponent<Image>())
                    {
                        shapeScript.gameObject.GetComponent<Image>().enabled = true;
                    }

                    if (shapeScript.outline != null)
                    {
                        shapeScript.SetOutLine(true);
                    }
                    else
                    {
                        shapeScript.Infil.GetComponent<Outline>().enabled = true;
                    }

                    // record changes
                    shapeScript.RecordShapeEditAction();
                }
            }

            // line shape
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    // key changes for undo
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();

                    // change props
                    linedrawcontrol.lr.enabled = true;

                    linedrawcontrol.SetLineType("Default");

                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Dashed outlines apply to plots and line shapes only; for a Shape just the highlights change,
    /// and HandleShape hides this option for shapes.
    /// </summary>
    public void SetDashedLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }


        if (CurrentShape != null)
        {

            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    // track for undomanager [prev data]
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen.LR.enabled = true;

                    linegen.SetDashedOutline();
                    linegen.RecordEditAction();
                }
            }
            // line shape
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    // key changes for undo
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();

                    // change props
                    linedrawcontrol.lr.enabled = true;

                    // The string must match the values SetLineTypeFromLineDraw checks, or the
                    // option will not be highlighted when the line is reopened.
                    linedrawcontrol.SetLineType("Dashed");

                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Same as SetDashedLine with the dotted type: renderer enabled, type set, edit recorded, and
    /// shapes left unchanged.
    /// </summary>
    public void SetDottedLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }


        if (CurrentShape != null)
        {

            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    // track for undomanager [prev data]
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen.LR.enabled = true;

                    linegen.SetDottedOutline();

                    linegen.RecordEditAction();
                }
            }
            // line shape
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    // key changes for undo
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();

                    // change props
                    linedrawcontrol.lr.enabled = true;

                    linedrawcontrol.SetLineType("Dotted");

                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Cancels a colour session by writing prevcol back into the target chosen by the current
    /// flags, using the components cached when the session opened. Line shapes restore through an
    /// RGBA hex string that carries prevcol's alpha. The flags are not cleared, so while the picker
    /// stays open Update writes the picker's colour again on the next frame.
    /// </summary>
    public void RevertColor()
    {
        Color prev = prevcol;

        if (CurrentShape != null)
        {
            if (app.saveManager != null)
            {
                app.saveManager.hasUnsavedChanges = true;
            }

            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                if (linegen != null)
                {
                    if (isSetOutline)
                    {
                        // revert prevcol
                        linegen.LR.startColor = prev;
                        linegen.LR.endColor = prev;
                        OutLineColour.color = prev;
                    }

                    if (isSetInfil)
                    {
                        // revert prevcol
                        currentMaterial.color = prev;
                        InfilColour.color = prev;
                    }
                }
            }

            // Shape
            if (CurrentShape.gameObject.tag == "Shape")
            {
                if (shapeScript != null)
                {

                    if (isSetOutline)
                    {
                        // revert prevcol
                        shapeScript.SetOutLineColour(prev);
                        OutLineColour.color = prev;
                    }

                    if (isSetInfil)
                    {
                        // revert prevcol
                        shapeScript.SetInfilColor(prev);
                        InfilColour.color = prev;
                    }
                }
            }

            // Lineshape
            if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline)
            {
                linedrawcontrol.SetColFromHex("#" + ColorUtility.ToHtmlStringRGBA(prev));

                OutLineColour.color = prev;

            }
        }
    }

    /// <summary>
    /// Applies a new outline width after refreshing the thickness buttons. Plots get their renderer
    /// enabled and both widths set to the value. Shapes and line shapes pass the value to their own
    /// SetOutlineThickness. Each kind is snapshotted before and recorded after.
    /// </summary>
    public void SetOutLineThickness(float value)
    {
        SetLineThicknessInfo(value);

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }


        if (CurrentShape != null)
        {
            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                // set prev lines state
                linegen.prevPlotData = linegen.SavePlotData();

                linegen = CurrentShape.GetComponent<LineGenerator>();
                {
                    // ensure that the plot shows
                    linegen.LR.enabled = true;
                    linegen.LR.startWidth = value;
                    linegen.LR.endWidth = value;
                    // record changes
                    linegen.RecordEditAction();
                }

            }

            // shape
            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                {
                    // get prev line state
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();

                    shapeScript.SetOutlineThickness(value);

                    // record changes
                    shapeScript.RecordShapeEditAction();
                }

            }

            // line shape
            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    // key changes for undo
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();

                    linedrawcontrol.SetOutlineThickness(value);

                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Runs when the Bezier toggle changes and acts only if it is now on. The None toggle is
    /// cleared silently. A plot point is snapshotted through its parent LineGenerator, converted,
    /// and its mesh rebuilt after 0.1 seconds. A line point is snapshotted through its owning
    /// controller when it has one. If setBezierCheck then returns false the panel is hidden. The
    /// edit is recorded last.
    /// </summary>
    public void SetPointCurve_On()
    {
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        if (BezierCurveToggle.isOn && CurrentShape != null)
        {

            NoneCurveToggle.SetIsOnWithoutNotify(false);

            // Plot point
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                PlotPointScript pts = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                // The LineGenerator is taken from the point's parent transform, so plot points
                // must be direct children of their plot.
                linegen = pts.gameObject.transform.parent.GetComponent<LineGenerator>();
                if (linegen == null)
                {
                    Debug.LogError("Line GEN NULL!");
                }
                if (pts != null && linegen != null)
                {
                    // set prev lines state
                    linegen.prevPlotData = linegen.SavePlotData();

                    pts.SetBezierCurve();
                    pts.linegen.GenerateMeshWithDelay(0.1f);

                    if (!pts.setBezierCheck())
                    {
                        HideShapeEditor();
                    }

                    // record changes
                    linegen.RecordEditAction();
                    return;
                }
            }
            // LineShape Point
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                LinePointScript pts = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (pts != null)
                {
                    // get prev line state
                    LineDrawController draw = null;
                    if (pts.linedrawscript != null)
                    {
                        draw = pts.linedrawscript;
                        draw.prevLineShapeData = draw.SaveLineShapeData();
                    }

                    pts.SetBezierCurve();

                    if (!pts.setBezierCheck())
                    {
                        HideShapeEditor();
                    }

                    // record changes
                    if (draw != null)
                    {
                        draw.RecordEditAction();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirror of SetPointCurve_On for the None toggle: the Bezier toggle is cleared silently, the
    /// curve removed, plot meshes rebuilt after 0.1 seconds, and the edit recorded. No
    /// setBezierCheck follows.
    /// </summary>
    public void SetPointCurve_None()
    {
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        if (NoneCurveToggle.isOn && CurrentShape != null)
        {
            BezierCurveToggle.SetIsOnWithoutNotify(false);
            // Plot point
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                PlotPointScript pts = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                linegen = pts.gameObject.transform.parent.GetComponent<LineGenerator>();
                if (pts != null && linegen != null)
                {
                    // set prev lines state
                    linegen.prevPlotData = linegen.SavePlotData();

                    pts.RemoveBezierCurve();
                    pts.linegen.GenerateMeshWithDelay(0.1f);
                    // record changes
                    linegen.RecordEditAction();
                    return;
                }
            }
            // LineShape Point
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                LinePointScript pts = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (pts != null)
                {
                    // get prev line state
                    LineDrawController draw = null;
                    if (pts.linedrawscript != null)
                    {
                        draw = pts.linedrawscript;
                        draw.prevLineShapeData = draw.SaveLineShapeData();
                    }

                    pts.RemoveBezierCurve();


                    // record changes
                    if (draw != null)
                    {
                        draw.RecordEditAction();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes the selected plot or line point through its script, marks unsaved changes and hides
    /// the panel. Other tags only hide the panel.
    /// </summary>
    public void DeleteLinePoint()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                PlotPointScript pts = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                pts.DeletePoint();
            }
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                var script = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (script != null)
                {
                    script.DeletePoint();
                }
            }

            if (app.saveManager != null)
            {
                app.saveManager.hasUnsavedChanges = true;
            }
            HideShapeEditor();
        }
    }

    /// <summary>
    /// Flips the line's looped flag and updates the label and icon so they offer the opposite
    /// action. It asks the cached controller to refresh its buttons after 0.1 seconds and records
    /// the edit against the snapshot taken first.
    /// </summary>
    public void SetLooped_LineShape()
    {
        if (CurrentShape != null)
        {
            var draw = CurrentShape.gameObject.GetComponent<LineDrawController>();
            if (draw != null)
            {
                draw.prevLineShapeData = draw.SaveLineShapeData();

                if (draw.islooped)
                {
                    draw.islooped = false;
                    SetLoopedText.text = "Loop On";
                    LoopIcon.sprite = LoopOn;
                    linedrawcontrol.UpdateLRButtons(0.1f);
                }
                else
                {
                    draw.islooped = true;
                    SetLoopedText.text = "Loop Off";
                    LoopIcon.sprite = LoopOff;
                    linedrawcontrol.UpdateLRButtons(0.1f);
                }

                // record changes
                draw.RecordEditAction();
            }
            if (app.saveManager != null)
            {
                app.saveManager.hasUnsavedChanges = true;
            }
        }
    }

    /// <summary>
    /// Checks that the current object has a LineDrawController, then deletes through the controller
    /// cached by HandleLineShape and hides the panel. The unsaved flag is set even when nothing was
    /// deleted.
    /// </summary>
    public void DeleteLine_LineShape()
    {
        if (CurrentShape != null && CurrentShape.gameObject.GetComponent<LineDrawController>() != null)
        {
            linedrawcontrol.handleDelete();

            HideShapeEditor();
        }

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

   
    /// <summary>
    /// Plots call the plot manager's LockPlot, and this method leaves their icon unchanged. Shapes
    /// flip their lock here, and the icon and label switch to offer the opposite action.
    /// </summary>
    public void ToggleLockPosition()
    {
        if (CurrentShape != null)
        {
            // plot
            if (CurrentShape.gameObject.tag == "Plot")
            {
                if (app.plotManager != null)
                {
                    app.plotManager.LockPlot();
                }
            }

            // shape
            else if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    if (shapeScript.isLocked)
                    {
                        LockPosGraphic.sprite = LockIcon;
                        lockPlotText.text = "Lock Position";
                        shapeScript.UnlockShape();
                    }

                    else
                    {
                        LockPosGraphic.sprite = UnlockIcon;
                        lockPlotText.text = "Unlock Pos";
                        shapeScript.LockShape();
                    }
                }
            }

            if (app.saveManager != null)
            {
                app.saveManager.hasUnsavedChanges = true;
            }
        }
    }

    /// <summary>
    /// DuplicateObject takes no argument; CurrentShape is only checked for null before the call.
    /// The unsaved flag is set either way.
    /// </summary>
    public void DuplicateShape()
    {
        if (CurrentShape != null && app.objectSelectManager != null)
        {
            app.objectSelectManager.DuplicateObject();
        }
        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// Plots are deleted through their MeshClickHandler. Shapes first record a Delete action
    /// holding a snapshot of their data, then are destroyed. Destroy takes effect at the end of the
    /// frame, so CurrentShape still refers to the object until then. Other tags are ignored.
    /// </summary>
    public void DeleteShape()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                MeshClickHandler mouse = CurrentShape.GetComponent<MeshClickHandler>();
                if (mouse != null)
                {
                    mouse.DeletePlotAction(true); 
                }
            }

            else if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null && ActionManager.Instance != null)
                {
                    ActionManager.Instance.AddAction("[Shape] Delete Shape", ActionManager.ActionType.Delete, shapeScript.SaveShapeData(), "Shape");
                }
                Destroy(CurrentShape.gameObject);
            }
        }

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// points add button
    /// </summary>
    public void AddPoint()
    {
        // Plots get add mode, a mesh rebuild after 0.1 seconds and a MeshClick call. Line shapes
        // are snapshotted before add mode is turned on. The panel is hidden afterwards for every
        // tag.
        if (CurrentShape != null)
        {
            switch (CurrentShape.gameObject.tag)
            {
                case "Plot":
                    linegen = CurrentShape.gameObject.GetComponent<LineGenerator>();
                    MeshClickHandler mouse = CurrentShape.gameObject.GetComponent<MeshClickHandler>();
                    if (linegen != null && mouse != null) {
                        linegen.addMode = true;
                        linegen.GenerateMeshWithDelay(0.1f);
                        mouse.MeshClick(); 
                    }
                    break;
                case "LineShape":
                    var draw = CurrentShape.gameObject.GetComponent<LineDrawController>();
                    if (draw != null)
                    {
                        draw.prevLineShapeData = draw.SaveLineShapeData();
                        draw.addMode = true;
                    }
                    break;
            }
        }
        HideShapeEditor();

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

    }

    /// <summary>
    /// arange tab options
    /// 0. Bring to front
    /// 1. Bring fordwards
    /// 2. Move backwards
    /// 3. Send to back 
    /// </summary>

    public void SetArrange(int arrangeValue)
    {
        // Needs both an object and a sorting manager; values other than 0 to 3 match no case and
        // do nothing.
        if (CurrentShape == null) return;
        if (app.sortingManager == null) return;

        switch (arrangeValue)
        {
            case 0: app.sortingManager.MoveToFront(CurrentShape); break;
            case 1: app.sortingManager.MoveUp(CurrentShape); break;
            case 2: app.sortingManager.MoveDown(CurrentShape); break;
            case 3: app.sortingManager.MoveToBack(CurrentShape); break;
        }

    }

    /// <summary>
    /// Shows the transform tab with only the buttons each kind supports: plots get add-point and
    /// lock, line shapes add-point and loop, shapes lock only. The tab height then becomes the sum
    /// of its active children plus 20 pixels; three 40-pixel rows give 140. It needs CurrentShape
    /// set, which SendShape does before calling the handlers.
    /// </summary>
    private void Activate_Transform_Tab()
    {
        TransformTab.SetActive(true);
        AddPointBttn.SetActive(false);
        LockPositionButton.gameObject.SetActive(false);
        loopButton.gameObject.SetActive(false);

        switch (CurrentShape.gameObject.tag)
        {
            case "Plot":
                AddPointBttn.SetActive(true);
                LockPositionButton.gameObject.SetActive(true);
                break;
            case "LineShape":
                AddPointBttn.SetActive(true);
                loopButton.gameObject.SetActive(true);
                break;
            case "Shape":
                LockPositionButton.gameObject.SetActive(true);
                break;
        }


        // adjust tab size
        float y = 0f;
        // The sum runs after the buttons are toggled, so the height reflects the buttons just
        // shown or hidden.
        foreach (Transform child in TransformTab.transform)
        {
            if (child.gameObject.activeSelf)
            {
                RectTransform rt = child.GetComponent<RectTransform>();
                if (rt != null)
                    y += rt.rect.height;
            }
        }
        y += 20f;

        RectTransform contentRect = TransformTab.GetComponent<RectTransform>();
        contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, y);

    }
}
