// Stand-in for Unity's UnityEngine.Material and UnityEngine.MaterialPropertyBlock (engine not available here):
// nothing is drawn; properties set by name or id (Shader.PropertyToID) are kept and read back. color is the
// "_Color" property and mainTexture "_MainTex". A colour never set reads as white for "_Color" (the shader
// default of Unity's standard shaders) and as clear otherwise; an unset float, int or vector reads as zero.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class MaterialProperties
    {
        internal readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> Floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Matrix4x4> Matrices = new Dictionary<string, Matrix4x4>();
        internal readonly Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();

        internal MaterialProperties() { }

        internal MaterialProperties(MaterialProperties other) { CopyFrom(other); }

        internal void CopyFrom(MaterialProperties other)
        {
            Clear();
            foreach (var kv in other.Colors) Colors[kv.Key] = kv.Value;
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Vectors) Vectors[kv.Key] = kv.Value;
            foreach (var kv in other.Matrices) Matrices[kv.Key] = kv.Value;
            foreach (var kv in other.Textures) Textures[kv.Key] = kv.Value;
        }

        internal void Clear()
        {
            Colors.Clear();
            Floats.Clear();
            Vectors.Clear();
            Matrices.Clear();
            Textures.Clear();
        }

        internal bool IsEmpty
        {
            get { return Colors.Count + Floats.Count + Vectors.Count + Matrices.Count + Textures.Count == 0; }
        }

        internal bool Has(string name)
        {
            return Colors.ContainsKey(name) || Floats.ContainsKey(name) || Vectors.ContainsKey(name)
                || Matrices.ContainsKey(name) || Textures.ContainsKey(name);
        }

        internal Color GetColor(string name)
        {
            Color c;
            if (Colors.TryGetValue(name, out c)) return c;
            Vector4 v;
            if (Vectors.TryGetValue(name, out v)) return v;
            return name == "_Color" ? Color.white : Color.clear;
        }

        internal Vector4 GetVector(string name)
        {
            Vector4 v;
            if (Vectors.TryGetValue(name, out v)) return v;
            Color c;
            if (Colors.TryGetValue(name, out c)) return c;
            return Vector4.zero;
        }

        internal float GetFloat(string name)
        {
            float f;
            return Floats.TryGetValue(name, out f) ? f : 0f;
        }

        internal Texture GetTexture(string name)
        {
            Texture t;
            return Textures.TryGetValue(name, out t) ? t : null;
        }

        internal Matrix4x4 GetMatrix(string name)
        {
            Matrix4x4 m;
            return Matrices.TryGetValue(name, out m) ? m : Matrix4x4.identity;
        }

        internal void SetColor(string name, Color value) { Colors[name] = value; Vectors.Remove(name); }
        internal void SetVector(string name, Vector4 value) { Vectors[name] = value; Colors.Remove(name); }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private int m_RenderQueue = -1;
        private readonly HashSet<string> m_Keywords = new HashSet<string>();
        internal MaterialProperties m_Properties = new MaterialProperties();

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            m_Properties = new MaterialProperties(source.m_Properties);
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        // -1 means "the shader's queue" in Unity; the stand-in reports the geometry queue (2000) for it.
        public int renderQueue
        {
            get { return m_RenderQueue < 0 ? 2000 : m_RenderQueue; }
            set { m_RenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name) { return m_Properties.Has(name); }
        public bool HasProperty(int nameID) { return m_Properties.Has(Shader.NameOfID(nameID)); }

        public void SetColor(string name, Color value) { m_Properties.SetColor(name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOfID(nameID), value); }
        public Color GetColor(string name) { return m_Properties.GetColor(name); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOfID(nameID)); }

        public void SetVector(string name, Vector4 value) { m_Properties.SetVector(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOfID(nameID), value); }
        public Vector4 GetVector(string name) { return m_Properties.GetVector(name); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOfID(nameID)); }

        public void SetFloat(string name, float value) { m_Properties.Floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOfID(nameID), value); }
        public float GetFloat(string name) { return m_Properties.GetFloat(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOfID(nameID)); }

        // Unity keeps ints as floats in materials.
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetTexture(string name, Texture value) { m_Properties.Textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOfID(nameID), value); }
        public Texture GetTexture(string name) { return m_Properties.GetTexture(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOfID(nameID)); }

        public void SetMatrix(string name, Matrix4x4 value) { m_Properties.Matrices[name] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { SetMatrix(Shader.NameOfID(nameID), value); }
        public Matrix4x4 GetMatrix(string name) { return m_Properties.GetMatrix(name); }
        public Matrix4x4 GetMatrix(int nameID) { return GetMatrix(Shader.NameOfID(nameID)); }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat) { m_Properties.CopyFrom(mat.m_Properties); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();

        public bool isEmpty { get { return m_Properties.IsEmpty; } }

        public void Clear() { m_Properties.Clear(); }

        public void SetColor(string name, Color value) { m_Properties.SetColor(name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOfID(nameID), value); }
        public Color GetColor(string name) { return m_Properties.GetColor(name); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOfID(nameID)); }

        public void SetVector(string name, Vector4 value) { m_Properties.SetVector(name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOfID(nameID), value); }
        public Vector4 GetVector(string name) { return m_Properties.GetVector(name); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.NameOfID(nameID)); }

        public void SetFloat(string name, float value) { m_Properties.Floats[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOfID(nameID), value); }
        public float GetFloat(string name) { return m_Properties.GetFloat(name); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOfID(nameID)); }

        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        public void SetTexture(string name, Texture value) { m_Properties.Textures[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOfID(nameID), value); }
        public Texture GetTexture(string name) { return m_Properties.GetTexture(name); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOfID(nameID)); }
    }
}
