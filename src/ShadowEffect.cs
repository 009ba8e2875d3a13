/*
 * Draws a soft drop shadow under a UI graphic by emitting extra tinted copies of its triangles
 * behind the originals. ModifyMesh reads the triangle stream, BuildShadowOffsets fills the
 * index-aligned offsets and weights lists, and AddShadowVertices appends one shifted copy per
 * entry with alpha scaled by its weight. The original vertices go last so they draw on top.
 * Direction comes from a static angle shared by instances or a per-instance one; changing the
 * static value rebuilds nothing until Refresh or another call marks the graphic's vertices dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
[DisallowMultipleComponent]
[RequireComponent(typeof(Graphic))]
public class ShadowEffect : BaseMeshEffect
{
    [Header("Direction")]
    [SerializeField]
    private bool useGlobalDirection = true;

    [SerializeField]
    private float localDirectionDegrees = -45f;

    /// <summary>
    /// Shared by every instance with useGlobalDirection set; -45 degrees points right and down.
    /// </summary>
    public static float GlobalDirectionDegrees = -45f;

    [Header("Shadow")]
    [SerializeField]
    private Color shadowColor = new Color(0f, 0f, 0f, 0.35f);

    [SerializeField]
    private float distance = 8f;

    [SerializeField]
    private float softness = 12f;

    [SerializeField, Range(0f, 1f)]
    private float opacity = 1f;

    [Header("Quality")]
    [SerializeField, Range(1, 4)]
    private int quality = 2;

    /// <summary>
    /// Scratch lists reused across rebuilds; offsets and weights always have the same count.
    /// </summary>
    private readonly List<UIVertex> vertices =
        new List<UIVertex>();

    private readonly List<Vector2> offsets =
        new List<Vector2>();

    private readonly List<float> weights =
        new List<float>();

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        vertices.Clear();
        vh.GetUIVertexStream(vertices);

        if (vertices.Count == 0)
        {
            return;
        }

        BuildShadowOffsets();

        // Capacity covers every shadow copy plus the original, e.g. 6 vertices with 25 offsets
        // reserves 156.
        List<UIVertex> shadowVertices =
            new List<UIVertex>(
                vertices.Count * (offsets.Count + 1)
            );

        for (int i = 0; i < offsets.Count; i++)
        {
            AddShadowVertices(
                shadowVertices,
                offsets[i],
                weights[i]
            );
        }

        // Added last so the source graphic renders above its shadow copies.
        shadowVertices.AddRange(vertices);

        vh.Clear();
        vh.AddUIVertexTriangleStream(shadowVertices);
    }

    private void BuildShadowOffsets()
    {
        offsets.Clear();
        weights.Clear();

        float degrees =
            useGlobalDirection
                ? GlobalDirectionDegrees
                : localDirectionDegrees;

        float radians =
            degrees * Mathf.Deg2Rad;

        Vector2 primaryOffset =
            new Vector2(
                Mathf.Cos(radians),
                Mathf.Sin(radians)
            ) * distance;

        // Near-zero softness yields one hard shadow with full weight, and normalization is
        // skipped.
        if (softness <= 0.01f)
        {
            offsets.Add(primaryOffset);
            weights.Add(1f);
            return;
        }

        // Quality 2 gives 2 rings of 12 samples, so 1 + 24 = 25 offsets, each a full copy of the
        // mesh.
        int rings = quality;
        int sampleCount = quality * 6;

        offsets.Add(primaryOffset);
        weights.Add(1f);

        for (int ring = 1; ring <= rings; ring++)
        {
            float ringT =
                ring / (float)rings;

            float ringRadius =
                softness * ringT;

            // Inner rings count more: with 2 rings the first gets 0.45 and the outer 0.15, against
            // 1 for the primary offset.
            float ringWeight =
                Mathf.Lerp(
                    0.75f,
                    0.15f,
                    ringT
                );

            for (
                int sample = 0;
                sample < sampleCount;
                sample++
            )
            {
                float angle =
                    sample /
                    (float)sampleCount *
                    Mathf.PI *
                    2f;

                Vector2 sampleOffset =
                    new Vector2(
                        Mathf.Cos(angle),
                        Mathf.Sin(angle)
                    ) * ringRadius;

                offsets.Add(
                    primaryOffset +
                    sampleOffset
                );

                weights.Add(
                    ringWeight
                );
            }
        }

        // Scales the weights to sum to 1 so the copies' alphas together equal shadowColor.a times
        // opacity whatever the sample count; in the example the raw sum is 1 + 12·0.45 + 12·0.15 =
        // 8.2.
        NormalizeWeights();
    }

    private void NormalizeWeights()
    {
        float totalWeight = 0f;

        for (int i = 0; i < weights.Count; i++)
        {
            totalWeight += weights[i];
        }

        if (totalWeight <= 0f)
        {
            return;
        }

        for (int i = 0; i < weights.Count; i++)
        {
            weights[i] /= totalWeight;
        }
    }

    private void AddShadowVertices(
        List<UIVertex> output,
        Vector2 offset,
        float weight
    )
    {
        float shadowAlpha =
            shadowColor.a *
            opacity *
            weight;

        for (int i = 0; i < vertices.Count; i++)
        {
            UIVertex vertex =
                vertices[i];

            vertex.position.x += offset.x;
            vertex.position.y += offset.y;

            // Vertex alpha is stored as a byte, so it is brought to 0–1 before scaling;
            // transparent source pixels stay transparent in the shadow.
            float scaledAlpha =
                (vertex.color.a / 255f) *
                shadowAlpha;

            // Only the shadow color's RGB is used, replacing the vertex's own tint.
            vertex.color =
                new Color(
                    shadowColor.r,
                    shadowColor.g,
                    shadowColor.b,
                    scaledAlpha
                );

            output.Add(vertex);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Marking vertices dirty on enable and disable makes the graphic rebuild with or without
        // the shadow, since ModifyMesh returns early when inactive.
        SetDirty();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SetDirty();
    }

    private void SetDirty()
    {
        if (graphic != null)
        {
            graphic.SetVerticesDirty();
        }
    }

    public void Refresh()
    {
        SetDirty();
    }
}
