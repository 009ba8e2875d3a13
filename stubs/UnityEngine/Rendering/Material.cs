// Stand-in for Unity's Shader and Material (no renderer here): a shader is a name, a material is a
// plain store of named colours, floats, vectors, textures and keywords that nothing draws with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // Any shader name is found: the stand-in has no shader assets to miss.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Each call builds a new Shader object, so two finds of the same name give different
            // instances; Unity returns the one loaded shader for a name, so its results compare
            // equal.
            return new Shader(name);
        }

        /// <summary>
        /// The vector is only recorded in a static dictionary that no member here reads, and no
        /// material takes it up; in Unity a global vector feeds every shader that declares that
        /// property.
        /// </summary>
        public static void SetGlobalVector(string name, Vector4 value) { globalVectors[name] = value; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private Shader _shader;
        private int _renderQueue = -1;

        // The renderer whose Renderer.material access made this copy (not copied by Instantiate).
        [NonSerialized] internal Renderer m_Owner;

        public Material(Shader shader)
        {
            _shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            name = source != null ? source.name : "";
            if ((object)source != null) CopyPropertiesFromMaterial(source);
        }

        public Shader shader
        {
            get => _shader;
            set => _shader = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name)
        {
            if (colors.TryGetValue(name, out var c)) return c;
            if (name == "_Color") return new Color(1f, 1f, 1f, 1f);
            return new Color(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out var t) ? t : null; }

        public void SetTextureScale(string name, Vector2 value) { textureScales[name] = value; }
        public Vector2 GetTextureScale(string name) { return textureScales.TryGetValue(name, out var v) ? v : new Vector2(1f, 1f); }
        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return textureOffsets.TryGetValue(name, out var v) ? v : Vector2.zero; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material source)
        {
            if ((object)source == null) return;
            _shader = source._shader;
            _renderQueue = source._renderQueue;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
            foreach (var kv in source.textureScales) textureScales[kv.Key] = kv.Value;
            foreach (var kv in source.textureOffsets) textureOffsets[kv.Key] = kv.Value;
            foreach (var k in source.keywords) keywords.Add(k);
        }
    }
}
