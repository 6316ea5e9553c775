// Stand-in for Unity's UnityEngine.Material and UnityEngine.MaterialPropertyBlock (engine not available here):
// nothing is drawn; properties set by name or id (Shader.PropertyToID) are kept and read back. color is the
// "_Color" property. A colour never set reads as white for "_Color" (the default of Unity's standard shaders) and
// as clear otherwise; an unset float reads as zero.
using System.Collections.Generic;

namespace UnityEngine
{
    // The properties of a material or a property block. Never changed in place once handed to a renderer, so a
    // renderer and its Instantiate clone may share one.
    internal sealed class MaterialProperties
    {
        internal readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> Floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Matrix4x4> Matrices = new Dictionary<string, Matrix4x4>();

        internal MaterialProperties() { }

        internal MaterialProperties(MaterialProperties other) { CopyFrom(other); }

        internal void CopyFrom(MaterialProperties other)
        {
            Colors.Clear();
            Floats.Clear();
            Vectors.Clear();
            Matrices.Clear();
            foreach (var kv in other.Colors) Colors[kv.Key] = kv.Value;
            foreach (var kv in other.Floats) Floats[kv.Key] = kv.Value;
            foreach (var kv in other.Vectors) Vectors[kv.Key] = kv.Value;
            foreach (var kv in other.Matrices) Matrices[kv.Key] = kv.Value;
        }

        internal Color GetColor(string name)
        {
            Color c;
            if (Colors.TryGetValue(name, out c)) return c;
            return name == "_Color" ? Color.white : Color.clear;
        }

        internal float GetFloat(string name)
        {
            float f;
            return Floats.TryGetValue(name, out f) ? f : 0f;
        }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private List<string> m_Keywords = new List<string>();
        private MaterialProperties m_Properties = new MaterialProperties();
        internal Renderer m_Owner;   // the renderer that made this copy through Renderer.material

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Properties = new MaterialProperties(source.m_Properties);
            m_Keywords.AddRange(source.m_Keywords);
            name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) { m_Properties.Colors[name] = value; }
        public Color GetColor(string name) { return m_Properties.GetColor(name); }

        public void SetFloat(string name, float value) { m_Properties.Floats[name] = value; }
        public float GetFloat(string name) { return m_Properties.GetFloat(name); }

        public void SetVector(string name, Vector4 value) { m_Properties.Vectors[name] = value; }

        public void SetMatrix(string name, Matrix4x4 value) { m_Properties.Matrices[name] = value; }

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties m_Properties = new MaterialProperties();

        public void SetColor(string name, Color value) { m_Properties.Colors[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOfID(nameID), value); }
        public Color GetColor(int nameID) { return m_Properties.GetColor(Shader.NameOfID(nameID)); }

        public void SetFloat(int nameID, float value) { m_Properties.Floats[Shader.NameOfID(nameID)] = value; }
        public float GetFloat(int nameID) { return m_Properties.GetFloat(Shader.NameOfID(nameID)); }
    }
}
