// Stand-in for Unity's Mesh and MeshFilter (no renderer here): vertex, index, uv, colour and normal
// arrays kept in memory, with bounds and normals computed from them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Vector2[] _uv2 = new Vector2[0];
        private Color[] _colors = new Color[0];
        private List<int[]> _subMeshes = new List<int[]> { new int[0] };
        private Bounds _bounds;

        public Mesh()
        {
            name = "";
        }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set
            {
                if (value < 0) value = 0;
                while (_subMeshes.Count < value) _subMeshes.Add(new int[0]);
                while (_subMeshes.Count > value) _subMeshes.RemoveAt(_subMeshes.Count - 1);
            }
        }

        public Bounds bounds
        {
            get => _bounds;
            set => _bounds = value;
        }

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                // Replacing the vertices leaves the sub-mesh indices unchecked, even when they now
                // point past the new array; Unity reports an error when the vertex array is
                // smaller than the triangles refer to.
                _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            // Any length is accepted here, as for uv, uv2 and colors; Unity reports an error for
            // an array whose length differs from the vertex count.
            set => _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0];
        }

        public Vector2[] uv
        {
            get => (Vector2[])_uv.Clone();
            set => _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0];
        }

        public Vector2[] uv2
        {
            get => (Vector2[])_uv2.Clone();
            set => _uv2 = value != null ? (Vector2[])value.Clone() : new Vector2[0];
        }

        public Color[] colors
        {
            get => (Color[])_colors.Clone();
            set => _colors = value != null ? (Color[])value.Clone() : new Color[0];
        }

        // All sub-meshes' indices, in order.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in _subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                CheckIndices(value);
                _subMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
                RecalculateBounds();
            }
        }

        private void CheckIndices(IList<int> indices)
        {
            if (indices == null) return;
            if (indices.Count % 3 != 0) throw new ArgumentException("Mesh.triangles: the index count must be a multiple of 3.");
            foreach (int i in indices)
                if (i < 0 || i >= _vertices.Length)
                    throw new ArgumentException("Mesh.triangles: some indices refer to out of bounds vertices.");
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices?.ToArray(); }

        public void SetTriangles(List<int> inTriangles, int submesh) { SetTriangles(inTriangles?.ToArray(), submesh, true); }
        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds) { SetTriangles(inTriangles?.ToArray(), submesh, calculateBounds); }
        public void SetTriangles(int[] inTriangles, int submesh) { SetTriangles(inTriangles, submesh, true); }

        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count) throw new IndexOutOfRangeException("Mesh.SetTriangles: sub-mesh index out of bounds.");
            CheckIndices(inTriangles);
            _subMeshes[submesh] = inTriangles != null ? (int[])inTriangles.Clone() : new int[0];
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= _subMeshes.Count) throw new IndexOutOfRangeException("Mesh.GetTriangles: sub-mesh index out of bounds.");
            return (int[])_subMeshes[submesh].Clone();
        }

        public void Clear() { Clear(true); }

        /// <summary>
        /// keepVertexLayout is ignored, and everything, sub-meshes included, goes back to the empty
        /// state; in Unity the flag decides whether the vertex attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _uv2 = new Vector2[0];
            _colors = new Color[0];
            _subMeshes = new List<int[]> { new int[0] };
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            for (int i = 1; i < _vertices.Length; i++)
            {
                min = Vector3.Min(min, _vertices[i]);
                max = Vector3.Max(max, _vertices[i]);
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed per vertex, then normalised.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var sub in _subMeshes)
            {
                for (int t = 0; t + 2 < sub.Length; t += 3)
                {
                    int a = sub[t], b = sub[t + 1], c = sub[t + 2];
                    Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        private bool _instanced;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set { _sharedMesh = value; _instanced = false; }
        }

        // As in Unity: reading mesh gives this filter its own copy of a shared mesh the first time.
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null) return null;
                if (!_instanced)
                {
                    var copy = new Mesh { name = _sharedMesh.name + " Instance" };
                    copy.vertices = _sharedMesh.vertices;
                    copy.normals = _sharedMesh.normals;
                    copy.uv = _sharedMesh.uv;
                    copy.uv2 = _sharedMesh.uv2;
                    copy.colors = _sharedMesh.colors;
                    copy.subMeshCount = _sharedMesh.subMeshCount;
                    for (int i = 0; i < _sharedMesh.subMeshCount; i++) copy.SetTriangles(_sharedMesh.GetTriangles(i), i, false);
                    copy.bounds = _sharedMesh.bounds;
                    _sharedMesh = copy;
                    _instanced = true;
                }
                return _sharedMesh;
            }
            set { _sharedMesh = value; _instanced = true; }
        }
    }
}
