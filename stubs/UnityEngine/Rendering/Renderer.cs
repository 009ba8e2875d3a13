// Stand-in for Unity's renderers (no renderer here: nothing is drawn): Renderer, MeshRenderer,
// SpriteRenderer and LineRenderer keep their settings, materials and sorting, and compute their
// world bounds from the mesh, sprite or line points and the Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private int _sortingLayerID;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public int rendererPriority { get; set; }
        public bool receiveShadows { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;

        public int sortingLayerID
        {
            get => _sortingLayerID;
            set => _sortingLayerID = value;
        }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(_sortingLayerID);
            set => _sortingLayerID = SortingLayer.NameToID(value);
        }

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0) _sharedMaterials = new Material[1];
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
        }

        // As in Unity: reading material swaps the shared material for this renderer's own copy the first
        // time (the copy is named "... (Instance)"); setting it is setting the shared material.
        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0 || _sharedMaterials[0] == null) return null;
                Instance(0);
                return _sharedMaterials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _sharedMaterials.Length; i++)
                    if (_sharedMaterials[i] != null) Instance(i);
                return (Material[])_sharedMaterials.Clone();
            }
            set => sharedMaterials = value;
        }

        private void Instance(int i)
        {
            var source = _sharedMaterials[i];
            if (ReferenceEquals(source.m_Owner, this)) return;
            var copy = new Material(source) { name = source.name + " (Instance)" };
            copy.m_Owner = this;
            _sharedMaterials[i] = copy;
        }

        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(_sharedMaterials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        // The shape in the renderer's local space, or null when there is none (bounds then sit at the position).
        internal virtual bool GetLocalBounds(out Bounds local) { local = default(Bounds); return false; }

        // True when the shape's points are already world positions (LineRenderer.useWorldSpace).
        internal virtual bool BoundsInWorldSpace => false;

        public Bounds localBounds
        {
            get { return GetLocalBounds(out Bounds b) ? b : new Bounds(Vector3.zero, Vector3.zero); }
        }

        public Bounds bounds
        {
            get
            {
                if (!GetLocalBounds(out Bounds local)) return new Bounds(transform.position, Vector3.zero);
                if (BoundsInWorldSpace) return local;
                return TransformBounds(transform, local);
            }
        }

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            Vector3 wmin = Vector3.zero, wmax = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                var w = t.TransformPoint(corner);
                if (i == 0) { wmin = w; wmax = w; }
                else { wmin = Vector3.Min(wmin, w); wmax = Vector3.Max(wmax, w); }
            }
            return new Bounds((wmin + wmax) * 0.5f, wmax - wmin);
        }

        // Visible when enabled, active and inside the view of an enabled camera.
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (var cam in Camera.allCameras)
                {
                    if (!cam.orthographic) return true;
                    Vector3 c = cam.transform.position;
                    float halfH = cam.orthographicSize, halfW = halfH * cam.aspect;
                    if (b.max.x >= c.x - halfW && b.min.x <= c.x + halfW && b.max.y >= c.y - halfH && b.min.y <= c.y + halfH)
                        return true;
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }

        internal override bool GetLocalBounds(out Bounds local)
        {
            var filter = GetComponent<MeshFilter>();
            Mesh m = filter != null ? filter.sharedMesh : null;
            if (m == null) { local = default(Bounds); return false; }
            local = m.bounds;
            return true;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite _sprite;
        private Vector2 _size;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;
        public SpriteTileMode tileMode { get; set; } = SpriteTileMode.Continuous;
        public SpriteMaskInteraction maskInteraction { get; set; } = SpriteMaskInteraction.None;
        public float adaptiveModeThreshold { get; set; } = 0.5f;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                if (value != null && drawMode == SpriteDrawMode.Simple) _size = SpriteSize(value);
            }
        }

        private static Vector2 SpriteSize(Sprite s)
        {
            return new Vector2(s.rect.width / s.pixelsPerUnit, s.rect.height / s.pixelsPerUnit);
        }

        // Simple mode draws the sprite at its own size; sliced and tiled draw it at size.
        public Vector2 size
        {
            get => drawMode == SpriteDrawMode.Simple && _sprite != null ? SpriteSize(_sprite) : _size;
            set => _size = value;
        }

        internal override bool GetLocalBounds(out Bounds local)
        {
            if (_sprite == null) { local = default(Bounds); return false; }
            Bounds sb = _sprite.bounds;
            Vector3 center = sb.center;
            Vector3 extentSize = sb.size;
            if (drawMode != SpriteDrawMode.Simple)
            {
                Vector2 pivotNorm = new Vector2(_sprite.rect.width > 0 ? _sprite.pivot.x / _sprite.rect.width : 0.5f,
                                                _sprite.rect.height > 0 ? _sprite.pivot.y / _sprite.rect.height : 0.5f);
                center = new Vector3((0.5f - pivotNorm.x) * _size.x, (0.5f - pivotNorm.y) * _size.y, center.z);
                extentSize = new Vector3(Mathf.Abs(_size.x), Mathf.Abs(_size.y), extentSize.z);
            }
            if (flipX) center.x = -center.x;
            if (flipY) center.y = -center.y;
            local = new Bounds(center, extentSize);
            return true;
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public Vector2 textureScale { get; set; } = new Vector2(1f, 1f);
        public float shadowBias { get; set; } = 0.5f;
        public bool generateLightingData { get; set; }

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                if (value < 0) value = 0;
                if (value == _positions.Length) return;
                Array.Resize(ref _positions, value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
                throw new ArgumentOutOfRangeException(nameof(index), $"LineRenderer.SetPosition index {index} out of bounds (positionCount {_positions.Length})");
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= _positions.Length)
                throw new ArgumentOutOfRangeException(nameof(index), $"LineRenderer.GetPosition index {index} out of bounds (positionCount {_positions.Length})");
            return _positions[index];
        }

        // Sets the first positions from the array; positionCount is unchanged, as in Unity.
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(positions, _positions, n);
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, n);
            return n;
        }

        public void Simplify(float tolerance) { }

        // A flat strip along the points, widths lerped from start to end.
        public void BakeMesh(Mesh mesh, bool useTransform = false) { BakeMesh(mesh, null, useTransform); }

        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform = false)
        {
            if (mesh == null) return;
            mesh.Clear();
            int n = _positions.Length;
            if (n < 2) return;
            var verts = new Vector3[n * 2];
            var tris = new List<int>();
            for (int i = 0; i < n; i++)
            {
                Vector3 p = _positions[i];
                Vector3 dir = i < n - 1 ? _positions[i + 1] - p : p - _positions[i - 1];
                Vector3 side = new Vector3(-dir.y, dir.x, 0f).normalized;
                float t = n > 1 ? i / (float)(n - 1) : 0f;
                float half = Mathf.Lerp(startWidth, endWidth, t) * widthMultiplier * 0.5f;
                verts[i * 2] = p + side * half;
                verts[i * 2 + 1] = p - side * half;
                if (i < n - 1)
                {
                    int a = i * 2;
                    tris.Add(a); tris.Add(a + 2); tris.Add(a + 1);
                    tris.Add(a + 1); tris.Add(a + 2); tris.Add(a + 3);
                }
            }
            mesh.vertices = verts;
            mesh.triangles = tris.ToArray();
        }

        internal override bool BoundsInWorldSpace => useWorldSpace;

        internal override bool GetLocalBounds(out Bounds local)
        {
            if (_positions.Length == 0) { local = default(Bounds); return false; }
            Vector3 min = _positions[0], max = _positions[0];
            for (int i = 1; i < _positions.Length; i++)
            {
                min = Vector3.Min(min, _positions[i]);
                max = Vector3.Max(max, _positions[i]);
            }
            float half = Mathf.Max(startWidth, endWidth) * widthMultiplier * 0.5f;
            Vector3 pad = new Vector3(half, half, half);
            min -= pad;
            max += pad;
            local = new Bounds((min + max) * 0.5f, max - min);
            return true;
        }
    }
}
