// Stand-in for Unity's Mesh and the components that hold one: the data is kept and normals and
// bounds are computed for real; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CullMode { Off, Front, Back }
}

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public override string ToString() { return "Center: " + center + ", Extents: " + extents; }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        int[] m_triangles = new int[0];
        public Rendering.IndexFormat indexFormat;
        public Bounds bounds;

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }
        public int vertexCount { get { return m_vertices.Length; } }

        public void SetVertices(List<Vector3> inVertices) { m_vertices = inVertices.ToArray(); }
        public void SetTriangles(int[] inTriangles, int submesh) { m_triangles = (int[])inTriangles.Clone(); }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_uv = new Vector2[0];
            m_triangles = new int[0];
        }

        /// <summary>Each vertex gets the normalized sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (var v in m_vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateTangents() { }
    }

    public class MeshFilter : Component
    {
        /// <summary>mesh and sharedMesh are one mesh; mesh makes an empty one when none is set, as Unity does.</summary>
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        Material m_material;
        bool m_ownMaterial;
        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return m_material; }
            set { m_material = value; m_ownMaterial = false; }
        }

        /// <summary>On first use the renderer gets its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (!m_ownMaterial && m_material != null)
                {
                    m_material = Instantiate(m_material);
                    m_ownMaterial = true;
                }
                return m_material;
            }
            set { m_material = value; m_ownMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        /// <summary>Copies the mesh as it stands: no bones move it here.</summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.vertices = sharedMesh.vertices;
            mesh.uv = sharedMesh.uv;
            mesh.triangles = sharedMesh.triangles;
            mesh.normals = sharedMesh.normals;
            mesh.bounds = sharedMesh.bounds;
        }
    }
}
