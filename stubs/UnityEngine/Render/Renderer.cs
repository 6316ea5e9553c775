// Stand-in for Unity's UnityEngine.Renderer and its kinds (MeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer, ParticleSystemRenderer) (engine not available here): nothing is drawn; each keeps what is set on
// it. `material` gives the renderer its own copy of its shared material the first time it is read (named
// "<name> (Instance)"); a renderer with no material gets a fresh "Default-Material" instance. `bounds` is the world
// box around the local bounds (the MeshFilter's mesh for a MeshRenderer, the sprite for a SpriteRenderer, a unit
// cube otherwise) placed by the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        private Material m_OwnedInstance;   // the copy this renderer made (slot 0), if any
        private MaterialProperties m_PropertyBlock;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isVisible { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }

        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_OwnedInstance = null;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_OwnedInstance = null; }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                Material current = m_Materials[0];
                if (current == null || !ReferenceEquals(current, m_OwnedInstance))
                {
                    Material copy = current != null ? new Material(current) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
                    copy.name = copy.name + " (Instance)";
                    m_Materials[0] = copy;
                    m_OwnedInstance = copy;
                }
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_OwnedInstance = value;
            }
        }

        public Material[] materials
        {
            get
            {
                if (m_Materials.Length > 0) { Material first = material; }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_PropertyBlock = properties == null ? null : new MaterialProperties(properties.m_Properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (m_PropertyBlock == null) dest.Clear();
            else dest.m_Properties.CopyFrom(m_PropertyBlock);
        }

        public bool HasPropertyBlock() { return m_PropertyBlock != null && !m_PropertyBlock.IsEmpty; }

        internal virtual Bounds LocalBounds { get { return new Bounds(Vector3.zero, Vector3.one); } }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                Bounds world = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(m.MultiplyPoint3x4(c + corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                MeshFilter filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                if (filter != null && filter.sharedMesh != null) return filter.sharedMesh.bounds;
                return base.LocalBounds;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        internal override Bounds LocalBounds
        {
            get
            {
                if (sprite == null) return new Bounds();
                float ppu = sprite.pixelsPerUnit > 0f ? sprite.pixelsPerUnit : 100f;
                Rect r = sprite.rect;
                Vector2 size = new Vector2(r.width / ppu, r.height / ppu);
                Vector2 pivot = sprite.pivot / ppu;
                return new Bounds(new Vector3(size.x / 2f - pivot.x, size.y / 2f - pivot.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        private List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                if (value < 0) value = 0;
                while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Count) throw new ArgumentOutOfRangeException(nameof(index));
            return m_Positions[index];
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count) throw new ArgumentOutOfRangeException(nameof(index));
            m_Positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }

        internal override Bounds LocalBounds
        {
            get
            {
                if (m_Positions.Count == 0) return new Bounds();
                Bounds b = new Bounds(m_Positions[0], Vector3.zero);
                foreach (Vector3 p in m_Positions) b.Encapsulate(p);
                return b;
            }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public void Clear() { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
