/*
 * Builds the mesh for one of several outline symbols inside this UI element's rect, and answers
 * hit tests and edge-point queries against the same rect. OnPopulateMesh clears the VertexHelper
 * and dispatches on the chosen Shape to a Draw method. Each Draw method combines shared
 * primitives: AddQuad, DrawBoxOutline, DrawRoundedBoxOutline, DrawOval and the internal-circle
 * helpers, which append vertices and triangles indexed from currentVertCount. GetInnerOuterHalves
 * turns the rect, thickness and OutlineMode into inner and outer half-extents, and drawing,
 * IsRaycastLocationValid and TryGetEdgePoint all use it. Several Draw methods overwrite the
 * thickness field for one helper call and then restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// MaskableGraphic renders through a CanvasRenderer, so this attribute makes Unity add one whenever
/// this component is added.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class ShapeOutline : MaskableGraphic, IPointerClickHandler, ICanvasRaycastFilter {
    /// <summary>
    /// Inward keeps the outer edge on the rect and eats thickness inside it. Outward keeps the
    /// inner edge on the rect and grows outside it. Center straddles the rect edge by half the
    /// thickness each way.
    /// </summary>
    public enum OutlineMode { Inward, Center, Outward }
    /// <summary>
    /// Every value has exactly one case in OnPopulateMesh. Unity stores serialized enums as their
    /// integer value, so inserting or reordering values changes which shape existing objects show;
    /// new values belong at the end.
    /// </summary>
    public enum Shape {
        Circle_Open,
        Square_Open,
        Circle_Closed,
        SepticTank,
        Soakaway,
        Gully,
        SinkGully,
        Interceptor,
        HydroBrake,
        Ringed_Circle,
        OilSeparator_Type1,
        AttenuationTank,
        GreaseTrap,
        ChannelDrain,
        ChannelDrainDisplay
    }

    /// <summary>
    /// These fields are set in the Inspector or through the properties below, and they take effect
    /// on the next mesh rebuild.
    /// </summary>
    [Header("Shape Settings")]
    [SerializeField] Shape shape = Shape.Circle_Open;
    [SerializeField] OutlineMode outlineMode = OutlineMode.Center;

    [Header("Appearance")]
    [SerializeField] float thickness = 4f;
    /// <summary>
    /// This is the slice count for full circles and ellipses; rounded corners use an eighth of it,
    /// with a minimum of 6. Only the OutlineSegments setter enforces a minimum of 3; the serialized
    /// value is used as it is.
    /// </summary>
    [SerializeField] int segments = 64;
    /// <summary>
    /// When false, the mesh is left empty and IsRaycastLocationValid rejects every point.
    /// </summary>
    [SerializeField] bool outlineVisible = true;
    /// <summary>
    /// Every vertex gets this colour, except the grease-trap squares, which
    /// DrawFilledInternalSquare always draws black.
    /// </summary>
    [SerializeField] Color outlineColor = Color.black;

    [Header("Interaction")]
    [SerializeField] bool clickInsideFill = false;
    /// <summary>
    /// OnPointerClick invokes this only after re-running the hit test on the click position.
    /// </summary>
    [SerializeField] UnityEvent onClick = new UnityEvent();

    /// <summary>
    /// This is the target tile edge for the AttenuationTank grid. The rect size is divided by it
    /// and rounded to a whole tile count; for example, a width of 400 gives 3.33, so 3 columns of
    /// about 133.3.
    /// </summary>
    [SerializeField] float attenuationTileSize = 120f;

    /// <summary>
    /// Awake fills this from the parent hierarchy. Only DrawSinkGully reads it, to move its circle
    /// over chamber.node.
    /// </summary>
    public ChamberProperties chamber;

    // --- Properties ---
    public UnityEvent OnClick => onClick;

    /// <summary>
    /// Each drawing setter calls SetVerticesDirty, so Unity calls OnPopulateMesh again on the next
    /// canvas update.
    /// </summary>
    public Shape OutlineShape {
        get => shape;
        set { shape = value; SetVerticesDirty(); }
    }

    public float OutlineThickness {
        get => thickness;
        set { thickness = value; SetVerticesDirty(); }
    }

    /// <summary>
    /// Values below 3 are raised to 3. Setting 2, for example, stores 3, so the circle helpers
    /// never divide the turn into fewer than three slices.
    /// </summary>
    public int OutlineSegments {
        get => segments;
        set { segments = Mathf.Max(3, value); SetVerticesDirty(); }
    }

    public bool OutlineVisible {
        get => outlineVisible;
        set { outlineVisible = value; SetVerticesDirty(); }
    }

    public Color OutlineColor {
        get => outlineColor;
        set { outlineColor = value; SetVerticesDirty(); }
    }

    public OutlineMode OutlineDrawMode {
        get => outlineMode;
        set { outlineMode = value; SetVerticesDirty(); }
    }

    /// <summary>
    /// There is no SetVerticesDirty here because the field only affects hit testing, which reads it
    /// on every raycast.
    /// </summary>
    public bool ClickInsideFill {
        get => clickInsideFill;
        set => clickInsideFill = value;
    }

    // --- Unity methods ---
    protected override void Awake() {
        // The Graphic's own colour is made fully transparent; the mesh colours come from
        // outlineColor, which the draw helpers write per vertex.
        color = new Color(0, 0, 0, 0); // Transparent fill
        // With legacy generation off, Unity builds the mesh through the VertexHelper overload of
        // OnPopulateMesh below.
        useLegacyMeshGeneration = false;

        // GetComponentInParent also checks this GameObject itself. When nothing is found, chamber
        // stays null and DrawSinkGully centres its circle on the rect instead.
        chamber = GetComponentInParent<ChamberProperties>();
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        // Clearing first stops geometry from a previous shape or size piling up. An early return
        // then leaves an empty mesh.
        vh.Clear();
        if (!outlineVisible || thickness <= 0f) return;

        switch (shape) {
            case Shape.Circle_Open: DrawOval(vh, false); break;
            case Shape.Circle_Closed: DrawOval(vh, true); break;
            case Shape.Ringed_Circle: DrawRingedCircle(vh); break;
            case Shape.Square_Open: DrawBoxOutline(vh); break;
            case Shape.SepticTank: DrawSepticTank(vh); break;
            case Shape.Soakaway: DrawSoakaway(vh); break;
            case Shape.Gully: DrawGully(vh); break;
            case Shape.SinkGully: DrawSinkGully(vh); break;
            case Shape.Interceptor: DrawInterceptor(vh); break;
            case Shape.HydroBrake: DrawHydroBrake(vh); break;
            case Shape.OilSeparator_Type1: DrawOilSeparatorType1(vh); break;
            case Shape.AttenuationTank: DrawAttenuationCrate(vh); break;
            case Shape.GreaseTrap: DrawGreaseTrap(vh); break;
            case Shape.ChannelDrain: DrawChannelDrain(vh); break;
            case Shape.ChannelDrainDisplay: DrawChannelDrainAlt(vh); break;
        }
    }

    // --- Drawing helpers ---
    void GetInnerOuterHalves(Rect rect, out float innerHalfW, out float innerHalfH, out float outerHalfW, out float outerHalfH) {
        // The two half-extents are computed per axis from the rect and thickness. Example: a
        // 100x60 rect with thickness 4 gives inner 48x28 and outer 52x32 in Center mode, inner
        // 46x26 and outer 50x30 in Inward mode, and inner 50x30 and outer 54x34 in Outward mode.
        // Inner values are floored at 0, so a rect thinner than the band gets a solid fill instead
        // of negative extents.
        var origHalfW = rect.width * 0.5f;
        var origHalfH = rect.height * 0.5f;

        switch (outlineMode) {
            case OutlineMode.Inward:
                outerHalfW = origHalfW;
                outerHalfH = origHalfH;
                innerHalfW = Mathf.Max(origHalfW - thickness, 0);
                innerHalfH = Mathf.Max(origHalfH - thickness, 0);
                break;
            case OutlineMode.Outward:
                innerHalfW = origHalfW;
                innerHalfH = origHalfH;
                outerHalfW = origHalfW + thickness;
                outerHalfH = origHalfH + thickness;
                break;
            default: // Center
                var halfThickness = thickness * 0.5f;
                innerHalfW = Mathf.Max(origHalfW - halfThickness, 0);
                innerHalfH = Mathf.Max(origHalfH - halfThickness, 0);
                outerHalfW = origHalfW + halfThickness;
                outerHalfH = origHalfH + halfThickness;
                break;
        }
    }

    /// <summary>
    /// Draws a rounded box, three hollow circles centred in equal thirds of the width, and two
    /// walls on the third lines. Example: 300x100 gives column width 100 and circle radius min(45,
    /// 40) * 0.5 = 20. The circles sit at xMin + 50, 150 and 250, and the walls at xMin + 100 and
    /// 200.
    /// </summary>
    void DrawOilSeparatorType1(VertexHelper vh) {
        // Outer rounded rectangle
        DrawRoundedBoxOutline(vh, 24f);

        var r = GetPixelAdjustedRect();
        var center = r.center;
        var width = r.width;
        var height = r.height;
        var columns = 3;
        var columnWidth = width / columns;
        var circleRadius = Mathf.Min(columnWidth * 0.45f, height * 0.4f) * 0.5f;
        var left = r.xMin;

        // Draw three hollow circles
        for (var i = 0; i < columns; i++) {
            var cx = left + columnWidth * (i + 0.5f);
            var circleCenter = new Vector2(cx, center.y);
            DrawInternalCircle(vh, circleCenter, circleRadius);
        }

        // Draw vertical dividing walls between the columns (2 walls)
        var t = thickness * 0.7f;
        // The walls run from one full thickness below the top to one above the bottom, are 0.7
        // times thickness wide, and are centred on each column boundary.
        var yTop = r.yMax - thickness;
        var yBottom = r.yMin + thickness;

        for (var i = 1; i < columns; i++) {
            var xPos = left + columnWidth * i;
            var topLeft = new Vector2(xPos - t * 0.5f, yTop);
            var bottomRight = new Vector2(xPos + t * 0.5f, yBottom);
            AddQuad(vh, topLeft, bottomRight, outlineColor);
        }
    }

    /// <summary>
    /// Draws a box with two hollow circles, each kept 50 units in from its side. Example: 300x100
    /// gives usableHalfWidth (300 - 100 - 8) / 2 = 96 and a height limit of 40. The radius is then
    /// min(96, 40) * 0.5 = 20, with centres at xMin + 70 and xMax - 70. Very small rects still get
    /// a radius of at least 1.
    /// </summary>
    void DrawSepticTank(VertexHelper vh) {
        DrawBoxOutline(vh);
        var r = GetPixelAdjustedRect();
        var center = r.center;
        var width = r.width;
        var height = r.height;
        var paddingDiameter = 50f;
        var paddingInBetween = 8f;
        var usableHalfWidth = (width - paddingDiameter * 2f - paddingInBetween) * 0.5f;
        var heightFraction = 0.40f;
        var heightLimited = height * heightFraction;
        var circleRadius = Mathf.Max(Mathf.Min(usableHalfWidth, heightLimited), 2f) * 0.5f;
        var leftX = r.xMin + paddingDiameter + circleRadius;
        var rightX = r.xMax - paddingDiameter - circleRadius;
        var leftCenter = new Vector2(leftX, center.y);
        var rightCenter = new Vector2(rightX, center.y);
        DrawInternalCircle(vh, leftCenter, circleRadius);
        DrawInternalCircle(vh, rightCenter, circleRadius);
    }

    /// <summary>
    /// Draws a grid with a fixed 36-unit target tile. The column count is floor(width / 36), at
    /// least 1, and the tile is stretched so the columns fill the width exactly. Rows use the same
    /// tile, so the grid may not reach the top. Example: 200x100 gives 5 columns, a 40-unit tile
    /// and 2 rows.
    /// </summary>
    void DrawSoakaway(VertexHelper vh) {
        var r = GetPixelAdjustedRect();
        var tileSize = 36f;
        var t = 5f;
        var dividerThickness = 5f;
        var width = r.width;
        var height = r.height;
        var columns = Mathf.FloorToInt(width / tileSize);
        columns = Mathf.Max(columns, 1);
        var tile = width / columns;
        var rows = Mathf.FloorToInt(height / tile);
        rows = Mathf.Max(rows, 1);
        var left = r.xMin;
        var right = r.xMax;
        var bottom = r.yMin;
        var top = r.yMax;
        var half = dividerThickness * 0.5f;
        var gap = t;
        var color = outlineColor;

        // The bound is inclusive, so lines are drawn on both outer edges as well: 6 vertical lines
        // for 5 columns. Each line stops 5 units short of the opposite edges.
        for (var i = 0; i <= columns; i++) {
            var vx = left + i * tile;
            var topLeft = new Vector2(vx - half, bottom + gap);
            var bottomRight = new Vector2(vx + half, top - gap);
            AddQuad(vh, topLeft, bottomRight, color);
        }

        // The horizontal lines start at yMin and repeat every tile. In the 200x100 example they
        // sit at yMin + 0, 40 and 80, and nothing is drawn at the top edge.
        for (var j = 0; j <= rows; j++) {
            var hy = bottom + j * tile;
            var topLeft = new Vector2(left + gap, hy + half);
            var bottomRight = new Vector2(right - gap, hy - half);
            AddQuad(vh, topLeft, bottomRight, color);
        }

        // DrawBoxOutline reads the thickness field through GetInnerOuterHalves, so the field is
        // swapped to 5 for that one call. It must be restored, or the stored setting would change
        // for every later rebuild and hit test.
        var oldT = thickness;
        thickness = t;
        DrawBoxOutline(vh);
        thickness = oldT;
    }

    /// <summary>
    /// Draws a box with evenly spaced vertical bars filling the inner width. Each bar is thickness
    /// wide. The outer margin is 1.5 times thickness, and the gap between bars is 1.2 times that
    /// margin.
    /// </summary>
    void DrawGully(VertexHelper vh) {
        DrawBoxOutline(vh);
        var r = GetPixelAdjustedRect();
        var pivot = r.center;
        GetInnerOuterHalves(r, out var innerW, out var innerH, out _, out _);
        var desiredLineThickness = thickness;
        var desiredLineSpacingHorizontal = 1.5f;
        var desiredLineSpacingVertical = 1.2f;
        var spacingH = desiredLineThickness * desiredLineSpacingHorizontal;
        var spacingV = spacingH * desiredLineSpacingVertical;
        // n bars, n - 1 gaps and two margins must fit in 2 * innerW, which solves to this floor.
        // Example: Center mode, 100x60 and thickness 4 give innerW 48, margin 6 and gap 7.2. That
        // yields floor((96 - 12 + 7.2) / 11.2) = 8 bars, spanning 94.4 units centred on the pivot.
        var lineCount = Mathf.FloorToInt(
            ((innerW * 2f) - (2f * spacingH) + spacingV)
            / (desiredLineThickness + spacingV)
        );
        lineCount = Mathf.Max(lineCount, 1);
        var totalWidth = (lineCount * desiredLineThickness) + ((lineCount - 1) * spacingV) + (2f * spacingH);
        var leftmostXStart = pivot.x - totalWidth * 0.5f + spacingH;
        var yTop = pivot.y + innerH;
        var yBottom = pivot.y - innerH;
        var lineColor = outlineColor;
        var halfLineWidth = desiredLineThickness * 0.5f;

        for (var i = 0; i < lineCount; i++) {
            var verticalLinePos = leftmostXStart + i * (desiredLineThickness + spacingV) + halfLineWidth;
            // Bar centres snap to whole local units, so neighbouring gaps can differ by one unit.
            // In the example, the first centre at pivot.x - 39.2 becomes -39 when pivot.x is 0.
            verticalLinePos = Mathf.Round(verticalLinePos);
            var topLeft = new Vector2(verticalLinePos - halfLineWidth, yTop);
            var bottomRight = new Vector2(verticalLinePos + halfLineWidth, yBottom);
            AddQuad(vh, topLeft, bottomRight, lineColor);
        }
    }

    /// <summary>
    /// Draws a U-shape open at the top, plus a hollow circle. The side walls run from the outer to
    /// the inner x and stop 0.35 times thickness below the outer top. The bottom slab spans the
    /// full outer width. The circle radius is 0.75 of the smaller inner half-extent, kept between
    /// 1.6 times thickness and that half-extent minus thickness.
    /// </summary>
    void DrawSinkGully(VertexHelper vh) {
        var r = GetPixelAdjustedRect();
        var pivot = r.center;
        GetInnerOuterHalves(r, out var innerRadiusX, out var innerRadiusY, out var outerRadiusX, out var outerRadiusY);

        var leftOuterX = pivot.x - outerRadiusX;
        var rightOuterX = pivot.x + outerRadiusX;
        var bottomOuterY = pivot.y - outerRadiusY;
        var leftInnerX = pivot.x - innerRadiusX;
        var rightInnerX = pivot.x + innerRadiusX;
        var bottomInnerY = pivot.y - innerRadiusY;
        var drawColor = outlineColor;
        var topY = pivot.y + outerRadiusY;
        var concreteThickness = thickness * 0.35f;
        AddQuad(vh, new Vector2(leftOuterX, topY - concreteThickness), new Vector2(leftInnerX, bottomInnerY), drawColor);
        AddQuad(vh, new Vector2(rightInnerX, topY - concreteThickness), new Vector2(rightOuterX, bottomInnerY), drawColor);
        AddQuad(vh, new Vector2(leftOuterX, bottomInnerY), new Vector2(rightOuterX, bottomOuterY), drawColor);

        var referenceRadius = Mathf.Min(innerRadiusX, innerRadiusY);
        var circleRadius = referenceRadius * 0.75f;
        circleRadius = Mathf.Clamp(circleRadius, thickness * 1.6f, referenceRadius - thickness);
        Vector2 localCenter = pivot;

        // When a chamber node exists, the circle is centred on the node's world position,
        // converted into this rect's local space with z dropped.
        if (chamber != null && chamber.node != null) {
            var world = chamber.node.transform.position;
            var local3 = rectTransform.InverseTransformPoint(world);
            localCenter = new Vector2(local3.x, local3.y);
        }

        // The centre is clamped so the whole circle stays inside the inner box. Example:
        // innerRadiusX 40 with a radius of 20 around pivot.x 0 limits x to between -20 and 20.
        localCenter.x = Mathf.Clamp(localCenter.x, pivot.x - innerRadiusX + circleRadius, pivot.x + innerRadiusX - circleRadius);
        localCenter.y = Mathf.Clamp(localCenter.y, pivot.y - innerRadiusY + circleRadius, pivot.y + innerRadiusY - circleRadius);
        DrawInternalCircle(vh, localCenter, circleRadius);
    }

    /// <summary>
    /// Draws a box with one hollow circle pushed toward the right inner edge. Example: inner 48x28
    /// and thickness 4 give a radius of 28 * 0.55 = 15.4 and a margin of 5.6. The offset is then 48
    /// - 15.4 - 5.6 = 27, so the circle's right edge sits 5.6 inside the inner edge.
    /// </summary>
    void DrawInterceptor(VertexHelper vh) {
        DrawBoxOutline(vh);
        var r = GetPixelAdjustedRect();
        var center = r.center;
        GetInnerOuterHalves(r, out var innerRadiusX, out var innerRadiusY, out _, out _);
        var referenceRadius = Mathf.Min(innerRadiusX, innerRadiusY);
        var circleRadius = referenceRadius * 0.55f;
        circleRadius = Mathf.Clamp(circleRadius, thickness * 1.6f, referenceRadius - thickness);
        var margin = thickness * 1.4f;
        var offsetX = (innerRadiusX - circleRadius) - margin;
        var localCenter = new Vector2(center.x + offsetX, center.y);
        DrawInternalCircle(vh, localCenter, circleRadius);
    }

    /// <summary>
    /// Draws an open ellipse, a thin vertical bar across the full inner height, and a wider,
    /// shorter bar on the same centre line. Example: inner 48x28 and thickness 4 give a 1.6-wide
    /// bar spanning ±28. The wider bar is 4.8 wide and min(21, 48) = 21 tall, spanning ±10.5.
    /// </summary>
    void DrawHydroBrake(VertexHelper vh) {
        DrawOval(vh, false);
        var r = GetPixelAdjustedRect();
        var center = r.center;
        GetInnerOuterHalves(r, out var innerRadiusX, out var innerRadiusY, out _, out _);
        var drawColor = outlineColor;
        var halfRadiusY = Mathf.Min(innerRadiusX, innerRadiusY);
        // The floor of 1 keeps the thin bar visible when thickness is small.
        var barThickness = Mathf.Max(1f, thickness * 0.4f);
        AddQuad(vh, new Vector2(center.x - barThickness * 0.5f, center.y + innerRadiusY), new Vector2(center.x + barThickness * 0.5f, center.y - innerRadiusY), drawColor);
        var lollipopThickness = thickness * 1.2f;
        var safeDiameterY = halfRadiusY * 0.75f;
        safeDiameterY = Mathf.Min(safeDiameterY, innerRadiusY * 2f - thickness * 2f);
        var lollipopTop = center.y + safeDiameterY * 0.5f;
        var lollipopBottom = center.y - safeDiameterY * 0.5f;
        AddQuad(vh, new Vector2(center.x - lollipopThickness * 0.5f, lollipopTop), new Vector2(center.x + lollipopThickness * 0.5f, lollipopBottom), drawColor);
    }

    /// <summary>
    /// Draws four straight bands that stop radius short of each outer corner, then fills each
    /// corner with a quarter arc. The radius is capped at 45% of the smaller outer half-extent; for
    /// example, outer 52x32 caps a requested 24 at 14.4. The arc's inner radius is radius minus
    /// thickness, floored at 0.
    /// </summary>
    void DrawRoundedBoxOutline(VertexHelper vh, float radius) {
        var r = GetPixelAdjustedRect();
        var center = r.center;
        GetInnerOuterHalves(r, out var innerX, out var innerY, out var outerX, out var outerY);
        var maxRadius = Mathf.Min(outerX, outerY) * 0.45f;
        radius = Mathf.Clamp(radius, 0f, maxRadius);
        var innerRadius = Mathf.Max(radius - thickness, 0f);
        var col = outlineColor;
        var leftOuter = center.x - outerX;
        var rightOuter = center.x + outerX;
        var topOuter = center.y + outerY;
        var bottomOuter = center.y - outerY;
        var leftInner = center.x - innerX;
        var rightInner = center.x + innerX;
        var topInner = center.y + innerY;
        var bottomInner = center.y - innerY;
        AddQuad(vh, new Vector2(leftOuter + radius, topOuter), new Vector2(rightOuter - radius, topInner), col);
        AddQuad(vh, new Vector2(leftOuter + radius, bottomInner), new Vector2(rightOuter - radius, bottomOuter), col);
        AddQuad(vh, new Vector2(leftOuter, topOuter - radius), new Vector2(leftInner, bottomOuter + radius), col);
        AddQuad(vh, new Vector2(rightInner, topOuter - radius), new Vector2(rightOuter, bottomOuter + radius), col);
        // Angles run counter-clockwise from +x: 90 to 180 is top-left, 0 to 90 top-right, -90 to 0
        // bottom-right, and 180 to 270 bottom-left.
        DrawRoundedCornerOutline(vh, new Vector2(leftOuter + radius, topOuter - radius), radius, innerRadius, 90f, 180f);
        DrawRoundedCornerOutline(vh, new Vector2(rightOuter - radius, topOuter - radius), radius, innerRadius, 0f, 90f);
        DrawRoundedCornerOutline(vh, new Vector2(rightOuter - radius, bottomOuter + radius), radius, innerRadius, -90f, 0f);
        DrawRoundedCornerOutline(vh, new Vector2(leftOuter + radius, bottomOuter + radius), radius, innerRadius, 180f, 270f);
    }

    void DrawRoundedCornerOutline(VertexHelper vh, Vector2 cornerCenter, float outerRadius, float innerRadius, float startDeg, float endDeg) {
        // Integer division sets the slice count. For example, segments 64 gives 8 slices and
        // segments 32 gives 4, which is raised to 6.
        var corners = Mathf.Max(6, segments / 8);
        var startRad = startDeg * Mathf.Deg2Rad;
        var deltaRad = (endDeg * Mathf.Deg2Rad - startRad) / corners;

        for (var i = 0; i < corners; i++) {
            var a0 = startRad + deltaRad * i;
            var a1 = startRad + deltaRad * (i + 1);
            var o0 = cornerCenter + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * outerRadius;
            var o1 = cornerCenter + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * outerRadius;
            var i0 = cornerCenter + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * innerRadius;
            var i1 = cornerCenter + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * innerRadius;
            // The index is captured before the four vertices are added, so the triangles below
            // refer to exactly these vertices. Every mesh helper in this class follows the same
            // pattern.
            var idx = vh.currentVertCount;
            vh.AddVert(i0, outlineColor, Vector2.zero);
            vh.AddVert(o0, outlineColor, Vector2.zero);
            vh.AddVert(o1, outlineColor, Vector2.zero);
            vh.AddVert(i1, outlineColor, Vector2.zero);
            // The two triangles (inner0, outer0, outer1) and (outer1, inner1, inner0) together
            // cover the slice between the arcs.
            vh.AddTriangle(idx, idx + 1, idx + 2);
            vh.AddTriangle(idx + 2, idx + 3, idx);
        }
    }

    /// <summary>
    /// Draws a rounded box, two black filled squares centred in each half, and one divider between
    /// the halves. Example: 200x100 gives a square size of min(68, 62) = 62, centred at xMin + 50
    /// and xMin + 150.
    /// </summary>
    void DrawGreaseTrap(VertexHelper vh) {
        DrawRoundedBoxOutline(vh, 12f);
        var r = GetPixelAdjustedRect();
        var center = r.center;
        var width = r.width;
        var height = r.height;
        var columns = 2;
        var columnWidth = width / columns;
        var left = r.xMin;
        var squareSize = Mathf.Min(columnWidth * 0.68f, height * 0.62f);

        for (var i = 0; i < columns; i++) {
            var cx = left + columnWidth * (i + 0.5f);
            var squareCenter = new Vector2(cx, center.y);
            DrawFilledInternalSquare(vh, squareCenter, squareSize);
        }

        var t = thickness * 0.7f;
        var yTop = r.yMax - thickness;
        var yBottom = r.yMin + thickness;
        var xDivider = left + columnWidth;
        AddQuad(vh,
            new Vector2(xDivider - t * 0.5f, yTop),
            new Vector2(xDivider + t * 0.5f, yBottom),
            outlineColor);
    }

    /// <summary>
    /// Draws only a grid of small bars, with no outline. Rows come from the height: bar height is
    /// stretched to at most 1.25 times the base and the gaps are shared out. Columns follow from
    /// the final bar width, and their spacing is stretched so the outer columns meet the side
    /// walls. Example: height 20 leaves 18.79 units, which gives 7 rows of about 2.02 with gaps of
    /// 0.78.
    /// </summary>
    void DrawChannelDrain(VertexHelper vh) {
        var r = GetPixelAdjustedRect();
        var width = r.width;
        var height = r.height;

        if (width <= 0f || height <= 0f) return;

        var drawColor = outlineColor;
        var baseTileSize = 1.2f * 1.44f;
        var baseWallThickness = baseTileSize * 0.4f;
        var heightSpacingBase = baseTileSize * 0.45f;
        var heightSpacingWall = baseWallThickness * 0.55f;
        // This grows with width: 288 gives 10, and anything below 28.8 gives 1. The side walls
        // scale with its square root.
        var minPadding = Mathf.Max(1f, width / 28.8f);
        var heightPadding = baseTileSize * 0.35f;
        var sideWallThickness = baseWallThickness * 0.9f * Mathf.Sqrt(minPadding);
        var availableHeight = height - heightPadding * 2f;
        var availableWidth = width - sideWallThickness * 2f;
        if (availableHeight <= 0f || availableWidth <= 0f) return;
        // n rows and n - 1 gaps must fit the available height, which gives floor((h + gap) / (tile
        // + gap)).
        var tempRows = Mathf.FloorToInt((availableHeight + heightSpacingBase) / (baseTileSize + heightSpacingBase));
        tempRows = Mathf.Max(tempRows, 1);
        var heightSpacing = heightSpacingBase;
        var tileHeight = baseTileSize;

        // A single row takes the available height, capped at 1.25 times the base. If less than the
        // base is available, the bar shrinks to fit.
        if (tempRows == 1) {
            tileHeight = Mathf.Min(availableHeight, baseTileSize * 1.25f);
        } else {
            var denom = (heightSpacingBase * (tempRows - 1));
            var candidate = (availableHeight - denom) / tempRows;
            var maxTile = baseTileSize * 1.25f;
            tileHeight = Mathf.Clamp(candidate, baseTileSize, maxTile);
            // The gap is recomputed so the rows fill the available height exactly. When the
            // minimum bar height already overflows, the gap is floored at 0.
            heightSpacing = (availableHeight - tempRows * tileHeight) / (tempRows - 1);
            heightSpacing = Mathf.Max(heightSpacing, 0f);
        }

        var tileWidth = tileHeight * 0.4f;
        var totalHeight = tempRows * tileHeight + (tempRows - 1) * heightSpacing;
        // anchorY is the middle of the top row; it is chosen so the whole block is centred
        // vertically on the rect.
        var anchorY = r.center.y + totalHeight * 0.5f - tileHeight * 0.5f;
        var gapFactorVertical = 0.55f;
        heightSpacingWall = tileWidth * gapFactorVertical;
        // The side walls and column gap are recomputed from the final bar width, replacing the
        // earlier estimates based on the base size.
        sideWallThickness = tileWidth * 0.9f * Mathf.Sqrt(minPadding);
        availableWidth = width - sideWallThickness * 2f;
        if (availableWidth <= 0f) return;
        var tempColumns = Mathf.FloorToInt((availableWidth + heightSpacingWall) / (tileWidth + heightSpacingWall));
        tempColumns = Mathf.Max(tempColumns, 1);
        var spacingX = 0f;

        // With a single column, the spacing stays 0 and the bar sits against the left wall.
        if (tempColumns > 1) {
            var occupiedWidth = tempColumns * tileWidth;
            spacingX = (availableWidth - occupiedWidth) / (tempColumns - 1);
        }

        var left = r.xMin + sideWallThickness;

        for (var row = 0; row < tempRows; row++) {
            // yTop here is the row's middle line; each quad runs from yCenter (its top edge) down
            // to yBottom.
            var yTop = anchorY - row * (tileHeight + heightSpacing);
            var yCenter = yTop + tileHeight * 0.5f;
            var yBottom = yTop - tileHeight * 0.5f;

            for (var col = 0; col < tempColumns; col++) {
                var xLeft = left + col * (tileWidth + spacingX);
                var xRight = xLeft + tileWidth;
                AddQuad(vh, new Vector2(xLeft, yCenter), new Vector2(xRight, yBottom), drawColor);
            }
        }
    }

    /// <summary>
    /// Draws a box outline and a grid of bars, with every size scaled by unit = min(width / 288,
    /// height / 28.8). Example: a 288x28.8 rect gives unit 1 and a border 1.4 thick. The margins
    /// are 6.22 at the sides and 6.05 top and bottom, leaving an inner height of 16.704.
    /// </summary>
    void DrawChannelDrainAlt(VertexHelper vh) {
        var r = GetPixelAdjustedRect();
        var width = r.width;
        var height = r.height;

        if (width <= 0f || height <= 0f) return;

        var drawColor = outlineColor;
        var rawTileWidth = width / 288f;
        var rawTileHeight = height / 28.8f;
        var unit = Mathf.Min(rawTileWidth, rawTileHeight);
        var wallBaseline = 1.4f;
        var wallUnit = wallBaseline * unit;
        // The floor of 0.1 keeps the border from vanishing on very small rects.
        wallUnit = Mathf.Max(wallUnit, 0.1f);
        var originalThickness = thickness;
        // DrawBoxOutline reads the thickness field, so it is swapped to the scaled wall width for
        // that call and restored straight after.
        thickness = wallUnit;
        DrawBoxOutline(vh);
        thickness = originalThickness;
        var tileHeight = 17.28f * unit;
        var tileWidth = 6.912f * unit;
        var tileCornerSize = tileWidth * 0.55f;
        var heightSpacing = tileHeight * 0.45f;
        var sideWallMargin = Mathf.Max(wallUnit * 2.4f, tileWidth * 0.9f);
        var topBottomMargin = Mathf.Max(wallUnit * 2.4f, tileHeight * 0.35f);
        var innerWidth = width - sideWallMargin * 2f;
        var innerHeight = height - topBottomMargin * 2f;
        if (innerWidth <= 0f || innerHeight <= 0f) return;
        // In the 288x28.8 example, floor((16.704 + 7.776) / (17.28 + 7.776)) is 0, which is raised
        // to 1 row.
        var rows = Mathf.FloorToInt((innerHeight + heightSpacing) / (tileHeight + heightSpacing));
        rows = Mathf.Max(rows, 1);
        var spacingY = heightSpacing;

        if (rows > 1) {
            // With several rows, bar height fills the inner height and is clamped to 17.28 to 21.6
            // units. Bar width, corner size and gap are then derived from it.
            tileHeight = Mathf.Clamp((innerHeight - heightSpacing * (rows - 1)) / rows, 17.28f * unit, 21.6f * unit);
            tileWidth = tileHeight * 0.4f;
            tileCornerSize = tileWidth * 0.55f;
            heightSpacing = tileHeight * 0.45f;
            spacingY = heightSpacing;
        } else {
            // A single row shrinks to the inner height. In the example that gives 16.704 tall and
            // 6.68 wide.
            tileHeight = Mathf.Min(tileHeight, innerHeight);
            tileWidth = tileHeight * 0.4f;
        }

        var totalHeight = rows * tileHeight + (rows - 1) * spacingY;
        var anchorY = r.center.y + totalHeight * 0.5f - tileHeight * 0.5f;
        tileCornerSize = tileWidth * 0.55f;
        sideWallMargin = Mathf.Max(wallUnit * 2.4f, tileWidth * 0.9f);
        innerWidth = width - sideWallMargin * 2f;
        if (innerWidth <= 0f) return;
        // Continuing the example: the side margin becomes 6.01 and the inner width 275.97. That
        // gives floor(279.648 / 10.356) = 27 columns, spaced about 3.68 apart.
        var columns = Mathf.FloorToInt((innerWidth + tileCornerSize) / (tileWidth + tileCornerSize));
        columns = Mathf.Max(columns, 1);
        var spacingX = 0f;

        if (columns > 1) {
            var occupiedWidth = columns * tileWidth;
            spacingX = (innerWidth - occupiedWidth) / (columns - 1);
        }

        var left = r.xMin + sideWallMargin;

        for (var row = 0; row < rows; row++) {
            var yTop = anchorY - row * (tileHeight + spacingY);
            var yCenter = yTop + tileHeight * 0.5f;
            var yBottom = yTop - tileHeight * 0.5f;

            for (var col = 0; col < columns; col++) {
                var xLeft = left + col * (tileWidth + spacingX);
                var xRight = xLeft + tileWidth;
                AddQuad(vh, new Vector2(xLeft, yCenter), new Vector2(xRight, yBottom), drawColor);
            }
        }
    }

    /// <summary>
    /// size is the full edge length. The square is filled black whatever outlineColor is.
    /// </summary>
    void DrawFilledInternalSquare(VertexHelper vh, Vector2 center, float size) {
        var half = size * 0.5f;
        var black = Color.black;
        AddQuad(vh, new Vector2(center.x - half, center.y + half), new Vector2(center.x + half, center.y - half), black);
    }

    /// <summary>
    /// Draws a box border, then divides the rect into a grid of tiles. Each tile gets four corner
    /// L-markers, four axis bars stopping short of the centre, and a ring at the centre. Example:
    /// 360x240 with a tile size of 120 gives 3x2 tiles of 120x120.
    /// </summary>
    void DrawAttenuationCrate(VertexHelper vh) {
        var r = GetPixelAdjustedRect();
        var width = r.width;
        var height = r.height;
        var drawColor = outlineColor;
        var tileThickness = thickness;
        var dividerThickness = Mathf.Max(2f, thickness * 0.9f);
        var halfDivider = dividerThickness * 0.5f;
        var left = r.xMin;
        var right = r.xMax;
        var bottom = r.yMin;
        var top = r.yMax;
        // Columns are clamped to 1 to 12 and rows to 1 to 8. Tiles are then stretched to fill the
        // rect exactly.
        var columns = Mathf.Clamp(Mathf.RoundToInt(width / attenuationTileSize), 1, 12);
        var rows = Mathf.Clamp(Mathf.RoundToInt(height / attenuationTileSize), 1, 8);
        var tileWidth = width / columns;
        var tileHeight = height / rows;
        var oldThickness = thickness;
        thickness = tileThickness;
        DrawBoxOutline(vh);
        thickness = oldThickness;
        var innerLeft = left + tileThickness;
        var innerRight = right - tileThickness;
        var innerBottom = bottom + tileThickness;
        var innerTop = top - tileThickness;

        // Dividers start at index 1 so the outer border is not drawn twice. They span only the
        // area inside the border.
        for (var col = 1; col < columns; col++) {
            var x = left + col * tileWidth;
            var topLeft = new Vector2(x - halfDivider, innerTop);
            var bottomRight = new Vector2(x + halfDivider, innerBottom);
            AddQuad(vh, topLeft, bottomRight, drawColor);
        }

        for (var row = 1; row < rows; row++) {
            var y = bottom + row * tileHeight;
            var topLeft = new Vector2(innerLeft, y + halfDivider);
            var bottomRight = new Vector2(innerRight, y - halfDivider);
            AddQuad(vh, topLeft, bottomRight, drawColor);
        }

        for (var rowIndex = 0; rowIndex < rows; rowIndex++) {
            for (var colIndex = 0; colIndex < columns; colIndex++) {
                var tileLeft = left + colIndex * tileWidth;
                var tileRight = tileLeft + tileWidth;
                var tileBottom = bottom + rowIndex * tileHeight;
                var tileTop = tileBottom + tileHeight;
                var tileCenterX = tileLeft + tileWidth * 0.5f;
                var tileCenterY = tileBottom + tileHeight * 0.5f;

                // The marker inset is the larger of 1.4 times thickness and 8% of the tile. For
                // example, thickness 4 with a 120 tile gives max(5.6, 9.6) = 9.6.
                var wallInsetX = Mathf.Max(tileThickness * 1.4f, tileWidth * 0.08f);
                var wallInsetY = Mathf.Max(tileThickness * 1.4f, tileHeight * 0.08f);
                var wallLeft = tileLeft + wallInsetX;
                var wallRight = tileRight - wallInsetX;
                var wallBottom = tileBottom + wallInsetY;
                var wallTop = tileTop - wallInsetY;
                var markerThickness = dividerThickness;
                var halfMarkerThickness = markerThickness * 0.5f;
                // The spoke is 24% of the shorter tile side, clamped between 3 times thickness and
                // 32%. Example: a 120 tile with thickness 4 and a 3.6 divider gives a spoke of
                // 28.8 and a centre clearance of 28.8 + 1.44 = 30.24.
                var spokeLength = Mathf.Min(tileWidth, tileHeight) * 0.24f;
                spokeLength = Mathf.Clamp(spokeLength, thickness * 3f, Mathf.Min(tileWidth, tileHeight) * 0.32f);
                var diagonalOffset = spokeLength + markerThickness * 0.4f;
                // Top-left corner marker
                AddQuad(vh, new Vector2(wallLeft, wallTop), new Vector2(tileCenterX - diagonalOffset, wallTop - markerThickness), drawColor);
                AddQuad(vh, new Vector2(wallLeft, wallTop), new Vector2(wallLeft + markerThickness, tileCenterY + diagonalOffset), drawColor);
                // Top-right corner marker
                AddQuad(vh, new Vector2(tileCenterX + diagonalOffset, wallTop), new Vector2(wallRight, wallTop - markerThickness), drawColor);
                AddQuad(vh, new Vector2(wallRight - markerThickness, wallTop), new Vector2(wallRight, tileCenterY + diagonalOffset), drawColor);
                // Bottom-left corner marker
                AddQuad(vh, new Vector2(wallLeft, wallBottom + markerThickness), new Vector2(tileCenterX - diagonalOffset, wallBottom), drawColor);
                AddQuad(vh, new Vector2(wallLeft, tileCenterY - diagonalOffset), new Vector2(wallLeft + markerThickness, wallBottom), drawColor);
                // Bottom-right corner marker
                AddQuad(vh, new Vector2(tileCenterX + diagonalOffset, wallBottom + markerThickness), new Vector2(wallRight, wallBottom), drawColor);
                AddQuad(vh, new Vector2(wallRight - markerThickness, tileCenterY - diagonalOffset), new Vector2(wallRight, wallBottom), drawColor);
                // Axis indicators
                AddQuad(vh, new Vector2(wallLeft, tileCenterY + halfMarkerThickness), new Vector2(tileCenterX - diagonalOffset, tileCenterY - halfMarkerThickness), drawColor);
                AddQuad(vh, new Vector2(tileCenterX + diagonalOffset, tileCenterY + halfMarkerThickness), new Vector2(wallRight, tileCenterY - halfMarkerThickness), drawColor);
                AddQuad(vh, new Vector2(tileCenterX - halfMarkerThickness, wallTop), new Vector2(tileCenterX + halfMarkerThickness, tileCenterY + diagonalOffset), drawColor);
                AddQuad(vh, new Vector2(tileCenterX - halfMarkerThickness, tileCenterY - diagonalOffset), new Vector2(tileCenterX + halfMarkerThickness, wallBottom), drawColor);
                // Target ring visual
                DrawInternalCircleLowSegment(vh, new Vector2(tileCenterX, tileCenterY), spokeLength, 28);
            }
        }
    }

    /// <summary>
    /// This matches DrawInternalCircle but takes its own slice count, clamped to 8 to 32, instead
    /// of the segments field. The band runs inward from radius by thickness; when radius is no
    /// larger than thickness, the inner radius is 0 and the ring becomes a filled disc.
    /// </summary>
    void DrawInternalCircleLowSegment(VertexHelper vh, Vector2 center, float radius, int segmentCount) {
        var outerR = radius;
        var innerR = Mathf.Max(outerR - thickness, 0f);
        segmentCount = Mathf.Clamp(segmentCount, 8, 32);
        var angleStep = (Mathf.PI * 2) / segmentCount;

        for (var i = 0; i < segmentCount; ++i) {
            var a0 = i * angleStep;
            var a1 = (i + 1) * angleStep;
            var outerP0 = center + new Vector2(Mathf.Cos(a0) * outerR, Mathf.Sin(a0) * outerR);
            var outerP1 = center + new Vector2(Mathf.Cos(a1) * outerR, Mathf.Sin(a1) * outerR);
            var innerP0 = center + new Vector2(Mathf.Cos(a0) * innerR, Mathf.Sin(a0) * innerR);
            var innerP1 = center + new Vector2(Mathf.Cos(a1) * innerR, Mathf.Sin(a1) * innerR);
            var idx = vh.currentVertCount;
            vh.AddVert(innerP0, outlineColor, Vector2.zero);
            vh.AddVert(outerP0, outlineColor, Vector2.zero);
            vh.AddVert(outerP1, outlineColor, Vector2.zero);
            vh.AddVert(innerP1, outlineColor, Vector2.zero);
            vh.AddTriangle(idx, idx + 1, idx + 2);
            vh.AddTriangle(idx + 2, idx + 3, idx);
        }
    }

    /// <summary>
    /// radius is the outer edge, and the band extends thickness inward from it. OutlineMode is not
    /// applied, and the slice count is the segments field.
    /// </summary>
    void DrawInternalCircle(VertexHelper vh, Vector2 center, float radius) {
        var outerR = radius;
        var innerR = Mathf.Max(outerR - thickness, 0f);
        var step = (Mathf.PI * 2) / segments;

        for (var i = 0; i < segments; ++i) {
            var a0 = i * step;
            var a1 = (i + 1) * step;
            var outerP0 = center + new Vector2(Mathf.Cos(a0) * outerR, Mathf.Sin(a0) * outerR);
            var outerP1 = center + new Vector2(Mathf.Cos(a1) * outerR, Mathf.Sin(a1) * outerR);
            var innerP0 = center + new Vector2(Mathf.Cos(a0) * innerR, Mathf.Sin(a0) * innerR);
            var innerP1 = center + new Vector2(Mathf.Cos(a1) * innerR, Mathf.Sin(a1) * innerR);
            var idx = vh.currentVertCount;
            vh.AddVert(innerP0, outlineColor, Vector2.zero);
            vh.AddVert(outerP0, outlineColor, Vector2.zero);
            vh.AddVert(outerP1, outlineColor, Vector2.zero);
            vh.AddVert(innerP1, outlineColor, Vector2.zero);
            vh.AddTriangle(idx, idx + 1, idx + 2);
            vh.AddTriangle(idx + 2, idx + 3, idx);
        }
    }

    /// <summary>
    /// Draws an ellipse from the rect's half-extents: either a band between the inner and outer
    /// ellipses, or a solid disc out to the outer ellipse.
    /// </summary>
    void DrawOval(VertexHelper vh, bool fillCenter) {
        var r = GetPixelAdjustedRect();
        var center = r.center;
        GetInnerOuterHalves(r, out var innerX, out var innerY, out var outerX, out var outerY);
        var step = (Mathf.PI * 2) / segments;

        // For the filled case, the loop runs to segments inclusive, so the last rim vertex repeats
        // angle 2π and closes the fan. The triangle at step i joins the centre with rim vertices i
        // and i + 1, giving segments triangles in all.
        if (fillCenter) {
            var centerIdx = vh.currentVertCount;
            vh.AddVert(center, outlineColor, Vector2.zero);

            for (var i = 0; i <= segments; ++i) {
                var a = i * step;
                var p = center + new Vector2(Mathf.Cos(a) * outerX, Mathf.Sin(a) * outerY);
                vh.AddVert(p, outlineColor, Vector2.zero);
                if (i > 0) vh.AddTriangle(centerIdx, centerIdx + i, centerIdx + i + 1);
            }
        } else {
            for (var i = 0; i < segments; ++i) {
                var a0 = i * step;
                var a1 = (i + 1) * step;
                var outerP0 = center + new Vector2(Mathf.Cos(a0) * outerX, Mathf.Sin(a0) * outerY);
                var outerP1 = center + new Vector2(Mathf.Cos(a1) * outerX, Mathf.Sin(a1) * outerY);
                var innerP0 = center + new Vector2(Mathf.Cos(a0) * innerX, Mathf.Sin(a0) * innerY);
                var innerP1 = center + new Vector2(Mathf.Cos(a1) * innerX, Mathf.Sin(a1) * innerY);
                var idx = vh.currentVertCount;
                vh.AddVert(innerP0, outlineColor, Vector2.zero);
                vh.AddVert(outerP0, outlineColor, Vector2.zero);
                vh.AddVert(outerP1, outlineColor, Vector2.zero);
                vh.AddVert(innerP1, outlineColor, Vector2.zero);
                vh.AddTriangle(idx, idx + 1, idx + 2);
                vh.AddTriangle(idx + 2, idx + 3, idx);
            }
        }
    }

    /// <summary>
    /// Draws an open ellipse band plus a concentric circle inside it. The circle's radius is the
    /// smaller inner half-extent minus 0.6 times thickness, but at least 1.5 times thickness.
    /// Example: inner 48x28 and thickness 4 give 25.6, a 2.4 gap inside the band on the short axis.
    /// </summary>
    void DrawRingedCircle(VertexHelper vh) {
        DrawOval(vh, false);
        var r = GetPixelAdjustedRect();
        var center = r.center;
        GetInnerOuterHalves(r, out var innerRadiusX, out var innerRadiusY, out _, out _);
        var referenceRadius = Mathf.Min(innerRadiusX, innerRadiusY);
        var extraGap = thickness * 0.6f;
        var circleRadius = referenceRadius - extraGap;
        circleRadius = Mathf.Max(circleRadius, thickness * 1.5f);
        DrawInternalCircle(vh, center, circleRadius);
    }

    /// <summary>
    /// The top and bottom bands span the full outer width. The side bands fill only between the
    /// inner top and bottom, so no corner is covered twice.
    /// </summary>
    void DrawBoxOutline(VertexHelper vh) {
        var r = GetPixelAdjustedRect();
        var pivot = r.center;
        GetInnerOuterHalves(r, out float innerX, out float innerY, out float outerX, out float outerY);
        var leftOuter = pivot.x - outerX;
        var rightOuter = pivot.x + outerX;
        var topY = pivot.y + outerY;
        var bottomY = pivot.y - outerY;
        var leftInner = pivot.x - innerX;
        var rightInner = pivot.x + innerX;
        var topInner = pivot.y + innerY;
        var bottomInner = pivot.y - innerY;
        var col = outlineColor;
        AddQuad(vh, new Vector2(leftOuter, topY), new Vector2(rightOuter, topInner), col);
        AddQuad(vh, new Vector2(leftOuter, bottomInner), new Vector2(rightOuter, bottomY), col);
        AddQuad(vh, new Vector2(leftOuter, topInner), new Vector2(leftInner, bottomInner), col);
        AddQuad(vh, new Vector2(rightInner, topInner), new Vector2(rightOuter, bottomInner), col);
    }

    /// <summary>
    /// Vertices go top-left, top-right, bottom-right, bottom-left from the x and y of the two
    /// points. Callers sometimes pass bottom-left and top-right instead; the quad then covers the
    /// same rectangle with the opposite winding.
    /// </summary>
    void AddQuad(VertexHelper vh, Vector2 topLeft, Vector2 bottomRight, Color color) {
        var idx = vh.currentVertCount;
        vh.AddVert(new Vector3(topLeft.x, topLeft.y), color, Vector2.zero);
        vh.AddVert(new Vector3(bottomRight.x, topLeft.y), color, Vector2.zero);
        vh.AddVert(new Vector3(bottomRight.x, bottomRight.y), color, Vector2.zero);
        vh.AddVert(new Vector3(topLeft.x, bottomRight.y), color, Vector2.zero);
        vh.AddTriangle(idx, idx + 1, idx + 2);
        vh.AddTriangle(idx + 2, idx + 3, idx);
    }

    // --- ICanvasRaycastFilter ---
    public bool IsRaycastLocationValid(Vector2 sp, Camera cam) {
        // Unity calls this to filter raycasts. It returns true only for points on the outline
        // band, or anywhere inside the outer edge when clickInsideFill is set. A hidden outline
        // never takes hits.
        if (!outlineVisible) return false;

        // cam is null for screen-space overlay canvases, which this utility accepts. The result is
        // in the same local space the mesh uses.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, cam, out var localPos);
        var rect = GetPixelAdjustedRect();
        var pivot = rect.center;
        var relative = localPos - pivot;

        GetInnerOuterHalves(
            rect,
            out var innerRadiusX, out var innerRadiusY,
            out var outerRadiusX, out var outerRadiusY
        );

        // Only Circle_Open uses the elliptical test. Every other shape, Circle_Closed included,
        // falls through to the box test below.
        if (shape == Shape.Circle_Open) {
            // Use outer ellipse for hit test:
            var normX = relative.x / outerRadiusX;
            // Example: with outer 52x32, the point (26, 16) gives 0.25 + 0.25 = 0.5, which is
            // inside.
            var normY = relative.y / outerRadiusY;
            var dist = normX * normX + normY * normY;
            if (dist > 1f) return false;

            // Past this point clickInsideFill is false. If an inner half-extent has collapsed to
            // 0, the band fills the whole ellipse, so any point inside it counts.
            if (clickInsideFill) return true;

            // Only allow hits on the ring:
            if (innerRadiusX <= 0f || innerRadiusY <= 0f) return true;
            var normXin = relative.x / innerRadiusX;
            var normYin = relative.y / innerRadiusY;
            var distIn = normXin * normXin + normYin * normYin;
            // Example: with inner 48x28, the point (30, 0) gives 0.39, which lies in the hole and
            // is rejected.
            return distIn >= 1f;
        }

        // Both the outer and inner checks compare per-axis distances from the centre. The inner
        // check is strict, so a point exactly on the inner edge counts as a hit.
        if (Mathf.Abs(relative.x) > outerRadiusX || Mathf.Abs(relative.y) > outerRadiusY) return false;
        if (clickInsideFill) return true;

        return !(Mathf.Abs(relative.x) < innerRadiusX && Mathf.Abs(relative.y) < innerRadiusY);
    }

    // --- IPointerClickHandler ---
    public void OnPointerClick(PointerEventData eventData) {
        // The click position is tested again, so onClick fires only for points that pass the same
        // band or fill rule.
        if (IsRaycastLocationValid(eventData.position, eventData.pressEventCamera))
            onClick?.Invoke();
    }

    // --- Utility: Edge point & normal in ring ---
    public bool TryGetEdgePoint(Vector3 worldDir, out Vector3 worldPoint, out Vector3 worldNormal) {
        // Casts a ray from the rect centre along worldDir, projected into the rect's plane, and
        // returns where it crosses the outer edge plus the outward normal, both in world space.
        // Returns false when the projected direction is nearly zero, which includes a direction
        // along the rect's own normal.
        worldPoint = Vector3.zero;
        worldNormal = Vector3.zero;
        var rect = GetPixelAdjustedRect();
        var pivot = rect.center;
        var localDir3 = rectTransform.InverseTransformDirection(worldDir);
        var d = new Vector2(localDir3.x, localDir3.y);
        // The squared-magnitude threshold of 1e-6 means any local direction shorter than 0.001 is
        // rejected before normalising.
        if (d.sqrMagnitude < 1e-6f) return false;
        d.Normalize();

        GetInnerOuterHalves(
            rect,
            out var innerRadiusX, out var innerRadiusY,
            out var outerRadiusX, out var outerRadiusY
        );

        Vector2 finalOffset;
        Vector2 normal;
        float t;

        switch (shape) {
            // 1. circular ring/blob: find where a ray exits the ELLIPSE or circle
            case Shape.Circle_Open:
            case Shape.Circle_Closed:
                // A zero component of d gives an infinite float here, so that axis drops out of
                // the sum below. Example: d = (1,0) with outer halves 60 x 40 gives t = 60 and a
                // hit at (60,0).
                var tx = outerRadiusX / Mathf.Abs(d.x);
                var ty = outerRadiusY / Mathf.Abs(d.y);
                // The ray length solves (x/a)² + (y/b)² = 1 along d, so the hit point lies on
                // the outer ellipse in every direction.
                t = 1f / Mathf.Sqrt(1f / (tx * tx) + 1f / (ty * ty));
                finalOffset = d * t;
                // The normal follows the gradient of the ellipse equation, (x / a², y / b²),
                // normalised. Continuing the example, the hit at (60, 0) gives the normal (1, 0).
                normal = new Vector2(finalOffset.x / (outerRadiusX * outerRadiusX), finalOffset.y / (outerRadiusY * outerRadiusY)).normalized;
                break;

            // 2. all others: use rectangle logic
            default:
                // The nearer of the two axis crossings wins. Example: d = (0.8, 0.6) with outer
                // 52x32 gives 65 against 53.3, so the hit lands on the top side at (42.7, 32) with
                // normal (0, 1). Ties go to the top or bottom side.
                var tx2 = outerRadiusX / Mathf.Abs(d.x);
                var ty2 = outerRadiusY / Mathf.Abs(d.y);
                if (tx2 < ty2) {
                    finalOffset = d * tx2;
                    normal = new Vector2(Mathf.Sign(d.x), 0f);
                } else {
                    finalOffset = d * ty2;
                    normal = new Vector2(0f, Mathf.Sign(d.y));
                }
                break;
        }

        // Output to world
        var localHit = pivot + finalOffset;
        var worldPt = rectTransform.TransformPoint(localHit);
        // The point and the normal both have z set to 0 after conversion, so callers get results
        // on the world z = 0 plane.
        worldPt.z = 0f;
        worldPoint = worldPt;
        // TransformDirection keeps scale, so the normal is normalised again after the conversion.
        var worldN = rectTransform.TransformDirection(normal).normalized;
        worldN.z = 0f;
        worldNormal = worldN;
        return true;
    }
}
