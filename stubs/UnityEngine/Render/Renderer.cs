// Stand-in for Unity's UnityEngine.Renderer and its kinds (MeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer, ParticleSystemRenderer) (engine not available here): nothing is drawn; each keeps what is set on
// it. `material` gives the renderer its own copy of its shared material the first time it is read (named
// "<name> (Instance)"; an Instantiate clone makes its own copy in turn); a material assigned through `material`
// is used as given; a renderer with no material gets a fresh "Default-Material" instance. `bounds` is the world
// box around the local bounds (the MeshFilter's mesh for a MeshRenderer, the points of a LineRenderer, a unit cube
// otherwise) placed by the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material m_Material;
        private MaterialProperties m_PropertyBlock;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public Material material
        {
            get
            {
                if (m_Material == null || !ReferenceEquals(m_Material.m_Owner, this))
                {
                    Material copy = m_Material != null ? new Material(m_Material) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
                    copy.name = copy.name + " (Instance)";
                    copy.m_Owner = this;
                    m_Material = copy;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                if (value != null && value.m_Owner == null) value.m_Owner = this;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_PropertyBlock = properties == null ? null : new MaterialProperties(properties.m_Properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.m_Properties.CopyFrom(m_PropertyBlock ?? new MaterialProperties());
        }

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
    }

    public sealed class LineRenderer : Renderer
    {
        // Unity's default line: two points one unit apart along z.
        private List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, Vector3.forward };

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
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
