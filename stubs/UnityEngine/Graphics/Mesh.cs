// Stand-in for UnityEngine.Mesh (Unity engine): mesh data, bounds, normals and tangents computed for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds vertex attributes and one index array per sub-mesh, taking in and handing out copies.
    /// Setting triangles recomputes the axis-aligned bounds from the current vertices. Normals and
    /// tangents change only when their Recalculate methods run, and tangents read the stored
    /// normals, so RecalculateNormals has to run first.
    /// </summary>
    public sealed class Mesh : Object
    {
        // Arrays are replaced, never changed in place, so a memberwise copy of a mesh is safe.
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector4[] m_tangents = new Vector4[0];
        private Vector2[] m_uv = new Vector2[0];
        private Color[] m_colors = new Color[0];
        private int[][] m_subMeshes = { new int[0] };

        public Bounds bounds { get; set; }

        public int vertexCount => m_vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set => m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_normals.Clone();
            set => m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector4[] tangents
        {
            get => (Vector4[])m_tangents.Clone();
            set => m_tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_uv.Clone();
            set => m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_colors.Clone();
            set => m_colors = value == null ? new Color[0] : (Color[])value.Clone();
        }

        /// <summary>All triangles of all sub-meshes; setting it makes one sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] sub in m_subMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                m_subMeshes = new[] { value == null ? new int[0] : (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => m_subMeshes.Length;
            set
            {
                var subs = new int[Math.Max(0, value)][];
                for (int i = 0; i < subs.Length; i++)
                {
                    subs[i] = i < m_subMeshes.Length ? m_subMeshes[i] : new int[0];
                }
                m_subMeshes = subs;
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();

        public void SetColors(Color[] inColors) => colors = inColors;

        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channel 0 is kept, so UVs for any other channel are silently dropped, whereas
            // Unity stores them in its extra UV sets.
            if (channel == 0)
            {
                uv = uvs?.ToArray();
            }
        }

        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(submesh), "Failed setting triangles. Submesh index is out of bounds.");
            }
            var subs = (int[][])m_subMeshes.Clone();
            // Indices are stored without checking them against vertexCount, whereas Unity rejects
            // triangles that reference vertices past the end.
            subs[submesh] = inTriangles == null ? new int[0] : (int[])inTriangles.Clone();
            m_subMeshes = subs;
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds = true)
        {
            SetTriangles(inTriangles?.ToArray(), submesh, calculateBounds);
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(submesh), "Failed getting triangles. Submesh index is out of bounds.");
            }
            return (int[])m_subMeshes[submesh].Clone();
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_normals = new Vector3[0];
            m_tangents = new Vector4[0];
            m_uv = new Vector2[0];
            m_colors = new Color[0];
            m_subMeshes = new[] { new int[0] };
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_vertices[0];
            Vector3 max = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        /// <summary>Area-weighted face normals summed per vertex.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[m_vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                Vector3 n = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                result[a] += n;
                result[b] += n;
                result[c] += n;
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            m_normals = result;
        }

        /// <summary>Tangents from the positions, normals and first UV set (w = handedness).</summary>
        public void RecalculateTangents()
        {
            int n = m_vertices.Length;
            var tan = new Vector3[n];
            var bitan = new Vector3[n];
            int[] tris = triangles;
            bool hasUv = m_uv.Length == n;
            for (int i = 0; hasUv && i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                Vector3 e1 = m_vertices[b] - m_vertices[a];
                Vector3 e2 = m_vertices[c] - m_vertices[a];
                Vector2 d1 = m_uv[b] - m_uv[a];
                Vector2 d2 = m_uv[c] - m_uv[a];
                float det = d1.x * d2.y - d2.x * d1.y;
                float r = Mathf.Abs(det) < 1e-12f ? 0f : 1f / det;
                Vector3 t = (e1 * d2.y - e2 * d1.y) * r;
                Vector3 bt = (e2 * d1.x - e1 * d2.x) * r;
                tan[a] += t; tan[b] += t; tan[c] += t;
                bitan[a] += bt; bitan[b] += bt; bitan[c] += bt;
            }
            var result = new Vector4[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 normal = i < m_normals.Length ? m_normals[i] : Vector3.zero;
                Vector3 t = tan[i] - normal * Vector3.Dot(normal, tan[i]);
                if (t.sqrMagnitude < 1e-12f)
                {
                    t = Vector3.Cross(normal, Vector3.up).sqrMagnitude > 1e-12f ? Vector3.Cross(Vector3.up, normal) : Vector3.right;
                }
                t = t.normalized;
                float w = Vector3.Dot(Vector3.Cross(normal, t), bitan[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_tangents = result;
        }

        internal void CopyFrom(Mesh other)
        {
            m_vertices = other.m_vertices;
            m_normals = other.m_normals;
            m_tangents = other.m_tangents;
            m_uv = other.m_uv;
            m_colors = other.m_colors;
            m_subMeshes = other.m_subMeshes;
            bounds = other.bounds;
        }

        /// <summary>A unit cube centred on the origin (24 vertices, 12 triangles), as Unity's built-in cube.</summary>
        internal static Mesh CreateUnitCube(string meshName = "Cube")
        {
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 n in dirs)
            {
                Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 v = Vector3.Cross(n, u);
                int start = verts.Count;
                verts.Add((n - u - v) * 0.5f);
                verts.Add((n + u - v) * 0.5f);
                verts.Add((n + u + v) * 0.5f);
                verts.Add((n - u + v) * 0.5f);
                uvs.Add(new Vector2(0f, 0f));
                uvs.Add(new Vector2(1f, 0f));
                uvs.Add(new Vector2(1f, 1f));
                uvs.Add(new Vector2(0f, 1f));
                tris.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
            }
            var mesh = new Mesh { name = meshName };
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            return mesh;
        }
    }
}
