/*
 * Adds up to four solid line quads around the edges of a UI graphic's existing mesh. ModifyMesh
 * measures the bounds of the current vertices and centres each line on its edge, with a length set
 * by the coverage fraction. It pushes the line outward by the offset and appends it after the
 * existing geometry. Top and bottom lines use xCoverage and offsetY, while left and right lines
 * use yCoverage and offsetX. Each property setter stores its value, clamping coverage to 0..1 and
 * thickness to zero or more, and marks the Graphic's vertices dirty so the lines are rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Pool;

[AddComponentMenu("UI/Effects/Divider Line", 83)]
[RequireComponent(typeof(Graphic))]
public class DividerLine : BaseMeshEffect
{
    [SerializeField] private bool lineTop = true;
    [SerializeField] private bool lineBottom = true;
    [SerializeField] private bool lineLeft = true;
    [SerializeField] private bool lineRight = true;

    [SerializeField, Range(0f, 1f)] private float xCoverage = 1f;
    [SerializeField, Range(0f, 1f)] private float yCoverage = 1f;

    [SerializeField] private float thickness = 2f;
    [SerializeField] private float offsetX = 0f;
    [SerializeField] private float offsetY = 0f;
    [SerializeField] private Color lineColor = Color.white;

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        // Helper function to generate a quad (two triangles)
        void AddQuad(Vector3 bl, Vector3 tl, Vector3 tr, Vector3 br)
        {
            // Indices start at the current vertex count, so the new triangles refer to these four
            // vertices and not to earlier ones; the triangles bl-tl-tr and tr-br-bl together cover
            // the quad.
            int startVertexIndex = vh.currentVertCount;

            UIVertex v = UIVertex.simpleVert;
            v.color = lineColor;
            v.position = bl; vh.AddVert(v);
            v.position = tl; vh.AddVert(v);
            v.position = tr; vh.AddVert(v);
            v.position = br; vh.AddVert(v);

            vh.AddTriangle(startVertexIndex, startVertexIndex + 1, startVertexIndex + 2);
            vh.AddTriangle(startVertexIndex + 2, startVertexIndex + 3, startVertexIndex);
        }

        List<UIVertex> verts = CollectionPool<List<UIVertex>, UIVertex>.Get();
        vh.GetUIVertexStream(verts);
        
        // The bounds come from the existing mesh only and are taken before any lines are added. An
        // empty mesh gets no lines.
        Rect bounds = GetVertexBounds(verts);
        int vertCount = verts.Count;
        // The pooled list is only needed for the bounds, so it goes back to the pool before any
        // vertex is added.
        CollectionPool<List<UIVertex>, UIVertex>.Release(verts);
        if (vertCount == 0)
            return;

        float minX = bounds.xMin;
        float maxX = bounds.xMax;
        float minY = bounds.yMin;
        float maxY = bounds.yMax;
 
        // Calculate center and spans
        float centerX = (minX + maxX) * 0.5f;
        float centerY = (minY + maxY) * 0.5f;
        // Example: bounds x from 0 to 100 with xCoverage 0.5 give centerX 50 and spanX 50, so the
        // horizontal lines run from 25 to 75.
        float spanX = (maxX - minX) * xCoverage;
        float spanY = (maxY - minY) * yCoverage;
 
        // Compute horizontal start and end
        float startX = centerX - (spanX * 0.5f);
        float endX = centerX + (spanX * 0.5f);
 
        // Compute vertical start and end
        float startY = centerY - (spanY * 0.5f);
        float endY = centerY + (spanY * 0.5f);


        if (lineTop)
        {
            // With maxY 40, offsetY 2 and thickness 2, the top line covers y 42 to 44. The bottom
            // line mirrors this below minY, so a positive offset moves both lines away from the
            // graphic.
            AddQuad(
                new Vector3(startX, maxY + offsetY, 0),
                new Vector3(startX, maxY + offsetY + thickness, 0),
                new Vector3(endX, maxY + offsetY + thickness, 0),
                new Vector3(endX, maxY + offsetY, 0)
            );
        }

        if (lineBottom)
        {
            AddQuad(
                new Vector3(startX, minY - offsetY - thickness, 0),
                new Vector3(startX, minY - offsetY, 0),
                new Vector3(endX, minY - offsetY, 0),
                new Vector3(endX, minY - offsetY - thickness, 0)
            );
        }

        if (lineLeft)
        {
            // With non-negative offsets, the side lines lie outside minX..maxX while the top and
            // bottom lines stay inside startX..endX, so the lines don't overlap at the corners.
            AddQuad(
                new Vector3(minX - offsetX - thickness, startY, 0),
                new Vector3(minX - offsetX - thickness, endY, 0),
                new Vector3(minX - offsetX, endY, 0),
                new Vector3(minX - offsetX, startY, 0)
            );
        }

        if (lineRight)
        {
            AddQuad(
                new Vector3(maxX + offsetX, startY, 0),
                new Vector3(maxX + offsetX, endY, 0),
                new Vector3(maxX + offsetX + thickness, endY, 0),
                new Vector3(maxX + offsetX + thickness, startY, 0)
            );
        }
    }

    private Rect GetVertexBounds(List<UIVertex> verts)
    {
        // Starting from the extreme float values lets the first vertex set all four limits. The
        // empty-list result is never used, because ModifyMesh returns before reaching it.
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;

        foreach (var v in verts)
        {
            Vector3 pos = v.position;
            minX = Mathf.Min(minX, pos.x);
            maxX = Mathf.Max(maxX, pos.x);
            minY = Mathf.Min(minY, pos.y);
            maxY = Mathf.Max(maxY, pos.y);
        }

        return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    private void MarkGraphicDirty()
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
            graphic.SetVerticesDirty();
    }

    public bool LineTop { get => lineTop; set { lineTop = value; MarkGraphicDirty(); } }
    public bool LineBottom { get => lineBottom; set { lineBottom = value; MarkGraphicDirty(); } }
    public bool LineLeft { get => lineLeft; set { lineLeft = value; MarkGraphicDirty(); } }
    public bool LineRight { get => lineRight; set { lineRight = value; MarkGraphicDirty(); } }

    public float XCoverage
    {
        get => xCoverage;
        set { xCoverage = Mathf.Clamp01(value); MarkGraphicDirty(); }
    }

    public float YCoverage
    {
        get => yCoverage;
        set { yCoverage = Mathf.Clamp01(value); MarkGraphicDirty(); }
    }

    public float Thickness
    {
        get => thickness;
        // Negative values are clamped to zero, which gives quads with no height.
        set { thickness = Mathf.Max(0f, value); MarkGraphicDirty(); }
    }

    public float OffsetX
    {
        get => offsetX;
        set { offsetX = value; MarkGraphicDirty(); }
    }

    public float OffsetY
    {
        get => offsetY;
        set { offsetY = value; MarkGraphicDirty(); }
    }

    public Color LineColor
    {
        get => lineColor;
        set { lineColor = value; MarkGraphicDirty(); }
    }

    /// <summary>
    /// Both values go through the clamping setters, so each is limited to 0..1.
    /// </summary>
    public void SetCoverage(float x, float y)
    {
        XCoverage = x;
        YCoverage = y;
    }
}
