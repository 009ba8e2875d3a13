// Stand-in for Unity's Shader and Material (no renderer here): a shader is a name, a material is a
// plain store of named colours, floats, vectors, textures and keywords that nothing draws with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> idsByName = new Dictionary<string, int>();
        private static readonly List<string> namesById = new List<string>();
        private static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, float> globalFloats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();

        public int maximumLOD = 600;

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        public bool isSupported => true;

        // Any shader name is found: the stand-in has no shader assets to miss.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return new Shader(name);
        }

        public static int PropertyToID(string name)
        {
            name = name ?? "";
            lock (idsByName)
            {
                if (!idsByName.TryGetValue(name, out int id))
                {
                    id = namesById.Count;
                    namesById.Add(name);
                    idsByName[name] = id;
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (idsByName)
            {
                return id >= 0 && id < namesById.Count ? namesById[id] : "";
            }
        }

        public static void SetGlobalVector(string name, Vector4 value) { globalVectors[name] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobalVector(IDToName(nameID), value); }
        public static Vector4 GetGlobalVector(string name) { return globalVectors.TryGetValue(name, out var v) ? v : Vector4.zero; }
        public static Vector4 GetGlobalVector(int nameID) { return GetGlobalVector(IDToName(nameID)); }
        public static void SetGlobalFloat(string name, float value) { globalFloats[name] = value; }
        public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToName(nameID), value); }
        public static float GetGlobalFloat(string name) { return globalFloats.TryGetValue(name, out var v) ? v : 0f; }
        public static float GetGlobalFloat(int nameID) { return GetGlobalFloat(IDToName(nameID)); }
        public static void SetGlobalColor(string name, Color value) { globalColors[name] = value; }
        public static void SetGlobalColor(int nameID, Color value) { SetGlobalColor(IDToName(nameID), value); }
        public static Color GetGlobalColor(string name) { return globalColors.TryGetValue(name, out var v) ? v : new Color(0f, 0f, 0f, 0f); }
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

        public int renderQueue
        {
            get => _renderQueue < 0 ? 2000 : _renderQueue;
            set => _renderQueue = value;
        }

        public int passCount => 1;
        public bool enableInstancing { get; set; }
        public string[] shaderKeywords
        {
            get { var a = new string[keywords.Count]; keywords.CopyTo(a); return a; }
            set { keywords.Clear(); if (value != null) foreach (var k in value) keywords.Add(k); }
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

        // The stand-in has no shader source: a property counts as present once set, and the
        // properties every common 2D shader declares are always present.
        public bool HasProperty(string name)
        {
            if (name == null) return false;
            return name == "_Color" || name == "_MainTex" || colors.ContainsKey(name) || floats.ContainsKey(name)
                || vectors.ContainsKey(name) || textures.ContainsKey(name);
        }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToName(nameID)); }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
        public Color GetColor(string name)
        {
            if (colors.TryGetValue(name, out var c)) return c;
            if (name == "_Color") return new Color(1f, 1f, 1f, 1f);
            return new Color(0f, 0f, 0f, 0f);
        }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
        public float GetFloat(string name) { return floats.TryGetValue(name, out var f) ? f : 0f; }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }

        public void SetInt(string name, int value) { floats[name] = value; }
        public void SetInt(int nameID, int value) { SetInt(Shader.IDToName(nameID), value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return GetInt(Shader.IDToName(nameID)); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public int GetInteger(string name) { return GetInt(name); }

        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
        public Vector4 GetVector(string name) { return vectors.TryGetValue(name, out var v) ? v : Vector4.zero; }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToName(nameID)); }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out var t) ? t : null; }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }

        public void SetTextureScale(string name, Vector2 value) { textureScales[name] = value; }
        public Vector2 GetTextureScale(string name) { return textureScales.TryGetValue(name, out var v) ? v : new Vector2(1f, 1f); }
        public void SetTextureOffset(string name, Vector2 value) { textureOffsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return textureOffsets.TryGetValue(name, out var v) ? v : Vector2.zero; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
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
