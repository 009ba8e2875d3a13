/*
 * Draws an outline around a UI graphic by stacking recolored, offset copies of its mesh behind it.
 * ModifyMesh reads the triangle stream into a pooled list, runs one shadow pass per enabled side
 * and one per enabled corner, and rebuilds the mesh from that list. Each pass shifts the newest
 * block of vertices and appends an unshifted copy after it, so the original always ends up last
 * and is drawn on top. The public toggles store a flag and ask the Graphic to rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Pool;

[AddComponentMenu("UI/Effects/Custom Outline", 82)]
public class CustomOutline : Shadow
{
    // Flags to enable vertical/horizontal outline placement
    [SerializeField] private bool outlineTop = true;
    [SerializeField] private bool outlineBottom = true;
    [SerializeField] private bool outlineLeft = true;
    [SerializeField] private bool outlineRight = true;

    protected CustomOutline()
    { }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        List<UIVertex> verts = CollectionPool<List<UIVertex>, UIVertex>.Get();
        vh.GetUIVertexStream(verts);

        // Reserves room for seven blocks of the original size before the passes append to the
        // list.
        int neededCapacity = verts.Count * 7;
        if (verts.Capacity < neededCapacity)
            verts.Capacity = neededCapacity;

        // start and end bracket the block the next pass reads, and each pass's appended copy
        // becomes the input of the next one. With all sides on, a six-vertex quad goes through
        // eight passes and ends with 54 vertices, the original being the last six.
        int start = 0;
        int end = verts.Count;

        if (outlineTop)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, 0f, effectDistance.y);
            start = end;
            end = verts.Count;
        }

        if (outlineBottom)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, 0f, -effectDistance.y);
            start = end;
            end = verts.Count;
        }

        if (outlineLeft)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, 0f);
            start = end;
            end = verts.Count;
        }

        if (outlineRight)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, 0f);
            start = end;
            end = verts.Count;
        }

        // Diagonal outlines
        if (outlineTop && outlineLeft)
        {
            // A corner pass runs only when both sides meeting there are enabled, and it offsets on
            // both axes at once.
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, effectDistance.y);
            start = end;
            end = verts.Count;
        }

        if (outlineTop && outlineRight)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, effectDistance.y);
            start = end;
            end = verts.Count;
        }

        if (outlineBottom && outlineLeft)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, -effectDistance.y);
            start = end;
            end = verts.Count;
        }

        if (outlineBottom && outlineRight)
        {
            ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, -effectDistance.y);
            start = end;
            end = verts.Count;
        }

        // Clearing replaces the old mesh rather than adding to it, and the list is released only
        // after it has been read.
        vh.Clear();
        vh.AddUIVertexTriangleStream(verts);
        CollectionPool<List<UIVertex>, UIVertex>.Release(verts);
    }

    // Toggle properties
    public bool OutlineTop
    {
        get => outlineTop;
        set { outlineTop = value; MarkGraphicDirty(); }
    }

    public bool OutlineBottom
    {
        get => outlineBottom;
        set { outlineBottom = value; MarkGraphicDirty(); }
    }

    public bool OutlineLeft
    {
        get => outlineLeft;
        set { outlineLeft = value; MarkGraphicDirty(); }
    }

    public bool OutlineRight
    {
        get => outlineRight;
        set { outlineRight = value; MarkGraphicDirty(); }
    }

    private void MarkGraphicDirty()
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
            graphic.SetVerticesDirty();
    }
}
