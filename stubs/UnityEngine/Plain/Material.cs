// Stand-in for UnityEngine.Material and UnityEngine.MaterialPropertyBlock (Unity engine): property values and keywords kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    // Values are kept by Shader.PropertyToID id; a name is turned into its id. Colors and vectors share one table, as in Unity.
    public class Material : Object
    {
        Shader m_Shader;
        int m_CustomRenderQueue = -1;
        internal Dictionary<int, float> floats = new Dictionary<int, float>();
        internal Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal Dictionary<int, Vector4> textureST = new Dictionary<int, Vector4>();
        internal HashSet<string> keywords = new HashSet<string>();
        [System.NonSerialized] internal Renderer instanceOwner;

        internal Material() { }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            floats = new Dictionary<int, float>(source.floats);
            vectors = new Dictionary<int, Vector4>(source.vectors);
            textures = new Dictionary<int, Texture>(source.textures);
            textureST = new Dictionary<int, Vector4>(source.textureST);
            keywords = new HashSet<string>(source.keywords);
            name = source.name;
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        /// <summary>
        /// Gives -1 until a queue is set, whereas Unity's getter returns the shader's queue when
        /// the material has none of its own.
        /// </summary>
        public int renderQueue { get => m_CustomRenderQueue; set => m_CustomRenderQueue = value; }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// True only for a name that a value was set for, whereas Unity asks the material's shader.
        /// In Unity, a shader property with no value set still counts, and a value set for a name
        /// the shader lacks does not.
        /// </summary>
        public bool HasProperty(int nameID) => floats.ContainsKey(nameID) || vectors.ContainsKey(nameID) || textures.ContainsKey(nameID);
        public bool HasFloat(string name) => floats.ContainsKey(Shader.PropertyToID(name));
        public bool HasFloat(int nameID) => floats.ContainsKey(nameID);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        public void SetFloat(string name, float value) => floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var v) ? v : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public int GetInt(int nameID) => (int)GetFloat(nameID);
        public void SetVector(string name, Vector4 value) => vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => vectors.TryGetValue(nameID, out var v) ? v : default;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) { var v = GetVector(nameID); return new Color(v.x, v.y, v.z, v.w); }
        public void SetTexture(string name, Texture value) => textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => textures.TryGetValue(nameID, out var t) ? t : null;

        // Tiling (xy) and offset (zw) of a texture property.
        public void SetTextureScale(string name, Vector2 value) { var st = TextureST(name); textureST[Shader.PropertyToID(name)] = new Vector4(value.x, value.y, st.z, st.w); }
        public void SetTextureOffset(string name, Vector2 value) { var st = TextureST(name); textureST[Shader.PropertyToID(name)] = new Vector4(st.x, st.y, value.x, value.y); }
        Vector4 TextureST(string name) => textureST.TryGetValue(Shader.PropertyToID(name), out var v) ? v : new Vector4(1, 1, 0, 0);
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, float> floats = new Dictionary<int, float>();
        internal Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal MaterialPropertyBlock Copy() => new MaterialPropertyBlock
        {
            floats = new Dictionary<int, float>(floats), vectors = new Dictionary<int, Vector4>(vectors), textures = new Dictionary<int, Texture>(textures)
        };
        public void Clear() { floats.Clear(); vectors.Clear(); textures.Clear(); }

        public void SetFloat(string name, float value) => floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public void SetVector(string name, Vector4 value) => vectors[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => vectors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => vectors[nameID] = new Vector4(value.r, value.g, value.b, value.a);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => vectors.TryGetValue(nameID, out var v) ? new Color(v.x, v.y, v.z, v.w) : default;
        public void SetTexture(string name, Texture value) => textures[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => textures[nameID] = value;
    }
}
