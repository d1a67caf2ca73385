// Stand-in for the Unity engine: Mesh data, MeshFilter and the renderers as data holders (materials, enabled, world bounds); nothing is drawn.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private int[] m_Triangles = new int[0];
        public Bounds bounds;

        public Mesh()
        {
        }

        internal Mesh(Mesh source)
        {
            name = source.name;
            m_Vertices = (Vector3[])source.m_Vertices.Clone();
            m_Normals = (Vector3[])source.m_Normals.Clone();
            m_Triangles = (int[])source.m_Triangles.Clone();
            bounds = source.bounds;
        }

        internal MeshFilter owner;

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                m_Triangles = value == null ? new int[0] : (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex gets the sum of its triangles' area-weighted face normals.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++)
                n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;

        // The first read gives this filter its own copy of a shared mesh, as the engine does.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh && sharedMesh.owner != this)
                {
                    sharedMesh = new Mesh(sharedMesh);
                    sharedMesh.owner = this;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] shared = new Material[0];

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { material = value; }
        }

        // Reading material(s) gives this renderer its own copies of shared materials, as the engine does.
        public Material[] materials
        {
            get
            {
                var mats = (Material[])shared.Clone();
                for (int i = 0; i < mats.Length; i++)
                    if (mats[i] && mats[i].owner != this)
                        mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
                shared = mats;
                return (Material[])mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0) shared = new[] { new Material(Shader.Find("Standard")) { owner = this } };
                return materials[0];
            }
            set
            {
                var mats = shared.Length == 0 ? new Material[1] : (Material[])shared.Clone();
                mats[0] = value;
                shared = mats;
            }
        }

        public Bounds bounds
        {
            get
            {
                Mesh mesh = LocalMesh();
                return mesh ? Collider.WorldBox(transform, mesh.bounds.center, mesh.bounds.size) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal virtual Mesh LocalMesh()
        {
            return null;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh LocalMesh()
        {
            var filter = GetComponent<MeshFilter>();
            return filter ? filter.sharedMesh : null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        internal override Mesh LocalMesh()
        {
            return sharedMesh;
        }
    }

    /// <summary>
    /// Sprite and line renderers use the base LocalMesh, so in this stub their bounds are a
    /// zero-size box at the transform's position. In Unity those bounds cover the sprite or the
    /// line.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }
}
