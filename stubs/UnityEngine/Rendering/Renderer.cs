// Stand-in for Unity's renderers (no renderer here: nothing is drawn): Renderer, MeshRenderer and
// LineRenderer keep their settings, materials and sorting, and compute their world bounds from the
// mesh or line points and the Transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            // Through SortingLayer.NameToID, an unknown name is registered as a new layer and
            // used; Unity has only the layers set up in the project and does not add one for an
            // unknown name.
            set => sortingLayerID = SortingLayer.NameToID(value);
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

        // The shape in the renderer's local space, or null when there is none (bounds then sit at the position).
        internal virtual bool GetLocalBounds(out Bounds local) { local = default(Bounds); return false; }

        // True when the shape's points are already world positions (LineRenderer.useWorldSpace).
        internal virtual bool BoundsInWorldSpace => false;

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
    }

    public class MeshRenderer : Renderer
    {

        internal override bool GetLocalBounds(out Bounds local)
        {
            var filter = GetComponent<MeshFilter>();
            Mesh m = filter != null ? filter.sharedMesh : null;
            if (m == null) { local = default(Bounds); return false; }
            local = m.bounds;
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
            // Every axis, z included, is padded by half the larger width times widthMultiplier:
            // startWidth 1, endWidth 3 and multiplier 0.5 give 0.75 on each side; Unity instead
            // takes the bounds from the line geometry it builds.
            float half = Mathf.Max(startWidth, endWidth) * widthMultiplier * 0.5f;
            Vector3 pad = new Vector3(half, half, half);
            min -= pad;
            max += pad;
            local = new Bounds((min + max) * 0.5f, max - min);
            return true;
        }
    }
}
