// Stand-in for UnityEngine (graphics): Mesh holding vertex, uv and triangle arrays, with bounds computed from its vertices; MeshFilter.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Vector2[] m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        readonly List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
        public Vector2[] uv2 { get { return (Vector2[])m_UV2.Clone(); } set { m_UV2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        /// <summary>
        /// Always true in this stub, whereas a Unity mesh imported without read/write access, or
        /// uploaded as no longer readable, reports false.
        /// </summary>
        public bool isReadable { get { return true; } }
        readonly List<string> m_BlendShapes = new List<string>();
        public int blendShapeCount { get { return m_BlendShapes.Count; } }

        /// <summary>
        /// Only the shape name is kept here; the weight and delta arrays are ignored, while Unity
        /// stores them as a frame of the shape.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!m_BlendShapes.Contains(shapeName)) m_BlendShapes.Add(shapeName);
        }

        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= m_BlendShapes.Count) throw new System.ArgumentOutOfRangeException("shapeIndex", "Blend shape index out of range");
            return m_BlendShapes[shapeIndex];
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }

        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in m_SubMeshes) all.AddRange(s); return all.ToArray(); }
            // Bounds are left as they were here, whereas assigning triangles in Unity also
            // recalculates the bounds.
            set { m_SubMeshes.Clear(); m_SubMeshes.Add(value != null ? (int[])value.Clone() : new int[0]); }
        }

        public int[] GetTriangles(int submesh) { return (int[])m_SubMeshes[submesh].Clone(); }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Face normals of the triangles, averaged per vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            var tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var a = m_Vertices[tris[i]]; var b = m_Vertices[tris[i + 1]]; var c = m_Vertices[tris[i + 2]];
                var face = Vector3.Cross(b - a, c - a);
                n[tris[i]] += face; n[tris[i + 1]] += face; n[tris[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// Vertices, normals and blend shapes survive this Clear, and keepVertexLayout is ignored,
        /// whereas Unity's Clear removes all vertex data and triangle indices.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0];
            m_SubMeshes.Clear(); m_SubMeshes.Add(new int[0]);
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        internal Mesh Copy()
        {
            var m = new Mesh { name = name + " Instance" };
            m.m_UV = m_UV; m.m_UV2 = m_UV2; m.m_Colors = m_Colors; m.m_Bounds = m_Bounds;
            m.m_SubMeshes.Clear();
            m.m_BlendShapes.AddRange(m_BlendShapes);
            foreach (var s in m_SubMeshes) m.m_SubMeshes.Add(s);
            return m;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        [SerializeField] Mesh m_SharedMesh;
        bool m_Instanced;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; m_Instanced = false; } }

        /// <summary>The filter's own copy of the shared mesh, made on first use, as the engine does.</summary>
        public Mesh mesh
        {
            get
            {
                // The instance made here has the shared mesh's UVs, colours, triangles and bounds
                // but no vertices or normals, whereas Unity's copy holds all of the mesh's data.
                if (!m_Instanced && m_SharedMesh != null) { m_SharedMesh = m_SharedMesh.Copy(); m_Instanced = true; }
                else if (m_SharedMesh == null) { m_SharedMesh = new Mesh(); m_Instanced = true; }
                return m_SharedMesh;
            }
            set { m_SharedMesh = value; m_Instanced = true; }
        }
    }
}
