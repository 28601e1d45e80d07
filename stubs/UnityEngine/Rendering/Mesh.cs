// Stand-in for the Unity engine: UnityEngine.Mesh (real vertex, normal, uv and index data with bounds; unit primitives for CreatePrimitive).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        readonly List<int[]> subMeshes = new List<int[]>();
        Bounds box;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// This is always true here. In Unity, a mesh imported without Read/Write enabled reports
        /// false.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => verts.Length;
        public int subMeshCount => subMeshes.Count;
        public Bounds bounds { get => box; set => box = value; }

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => SetVertices(new List<Vector3>(value ?? new Vector3[0])); }
        /// <summary>
        /// Normals and uvs of any length are kept here. Unity logs an error and rejects an array
        /// whose length differs from the vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        // All submeshes' indices in one array; assigning makes a single submesh and recalculates the bounds.
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (int[] s in subMeshes) all.AddRange(s); return all.ToArray(); }
            set
            {
                if (!ValidIndices(value ?? new int[0])) return;
                subMeshes.Clear();
                subMeshes.Add((int[])(value ?? new int[0]).Clone());
                RecalculateBounds();
            }
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            var next = inVertices.ToArray();
            foreach (int[] s in subMeshes) foreach (int i in s) if (i >= next.Length)
                    { Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array."); return; }
            verts = next;
        }
        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();
        /// <summary>
        /// Only channel 0 is kept, and other channels are dropped without a message. Unity stores
        /// several UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> inUVs) { if (channel == 0) uvs = inUVs.ToArray(); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh > subMeshes.Count || (submesh == subMeshes.Count && submesh != 0))
            { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            int[] indices = triangles.ToArray();
            if (!ValidIndices(indices)) return;
            if (submesh == subMeshes.Count) subMeshes.Add(indices); else subMeshes[submesh] = indices;
            if (calculateBounds) RecalculateBounds();
        }

        bool ValidIndices(int[] indices)
        {
            if (indices.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return false; }
            foreach (int i in indices)
                if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + verts.Length); return false; }
            if (indexFormat == IndexFormat.UInt16 && verts.Length > 65536) { Debug.LogError("Failed setting triangles. The vertex count exceeds the 16-bit index format; use IndexFormat.UInt32."); return false; }
            return true;
        }

        public uint GetIndexCount(int submesh) => (uint)Sub(submesh).Length;
        /// <summary>
        /// This is always Triangles here, whatever the mesh. Unity returns the topology the submesh
        /// was set with, such as lines or points.
        /// </summary>
        public MeshTopology GetTopology(int submesh) { Sub(submesh); return MeshTopology.Triangles; }
        int[] Sub(int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
            return subMeshes[submesh];
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (Vector3 v in verts)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            box = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Area-weighted face normals summed at each vertex (split vertices keep hard edges).
        public void RecalculateNormals()
        {
            var sum = new Vector3[verts.Length];
            foreach (int[] s in subMeshes)
                for (int t = 0; t + 2 < s.Length; t += 3)
                {
                    Vector3 n = Vector3.Cross(verts[s[t + 1]] - verts[s[t]], verts[s[t + 2]] - verts[s[t]]);
                    sum[s[t]] += n; sum[s[t + 1]] += n; sum[s[t + 2]] += n;
                }
            for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
            norms = sum;
        }

        // Tangents feed normal mapping only; nothing here reads them, so none are kept.
        public void RecalculateTangents() { }

        internal void CopyFrom(Mesh other)
        {
            verts = (Vector3[])other.verts.Clone(); norms = (Vector3[])other.norms.Clone(); uvs = (Vector2[])other.uvs.Clone();
            subMeshes.Clear(); foreach (int[] s in other.subMeshes) subMeshes.Add((int[])s.Clone());
            indexFormat = other.indexFormat; box = other.box;
        }

        // The built-in primitives with Unity's sizes: cube 1, sphere diameter 1, capsule and cylinder 1 wide and 2 high,
        // plane 10 x 10 on XZ, quad 1 x 1 on XY facing -Z.
        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (primitives.TryGetValue(type, out Mesh cached) && cached) return cached;
            var v = new List<Vector3>(); var uv = new List<Vector2>(); var tris = new List<int>();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (Vector3 n in new[] { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left })
                    {
                        Vector3 a = Mathf.Abs(n.y) > 0.5f ? Vector3.forward : Vector3.up, b = Vector3.Cross(n, a);
                        Quad(v, uv, tris, n * 0.5f, a * 0.5f, b * 0.5f);
                    }
                    break;
                case PrimitiveType.Quad: Quad(v, uv, tris, Vector3.zero, Vector3.up * 0.5f, Vector3.right * 0.5f); break;
                case PrimitiveType.Plane:
                    for (int z = 0; z <= 10; z++) for (int x = 0; x <= 10; x++) { v.Add(new Vector3(5f - x, 0f, 5f - z)); uv.Add(new Vector2(x / 10f, z / 10f)); }
                    for (int z = 0; z < 10; z++) for (int x = 0; x < 10; x++) { int i = z * 11 + x; tris.AddRange(new[] { i, i + 11, i + 1, i + 1, i + 11, i + 12 }); }
                    break;
                // Sphere, capsule and cylinder are turned from a short profile with 24 segments.
                // Their vertex counts and vertex layout therefore differ from Unity's built-in
                // meshes.
                default:
                    var profile = new List<Vector2>();
                    if (type == PrimitiveType.Cylinder)
                        profile.AddRange(new[] { new Vector2(0f, -1f), new Vector2(0.5f, -1f), new Vector2(0.5f, -1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0f, 1f) });
                    else
                        for (int i = 0; i <= 16; i++)
                        {
                            float a = Mathf.PI * i / 16f;
                            var p = new Vector2(0.5f * Mathf.Sin(a), -0.5f * Mathf.Cos(a));
                            if (type != PrimitiveType.Capsule) profile.Add(p);
                            else { if (i <= 8) profile.Add(p - new Vector2(0f, 0.5f)); if (i >= 8) profile.Add(p + new Vector2(0f, 0.5f)); }
                        }
                    Lathe(v, uv, tris, profile, 24);
                    break;
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(v); mesh.SetUVs(0, uv); mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            return primitives[type] = mesh;
        }

        static void Quad(List<Vector3> v, List<Vector2> uv, List<int> tris, Vector3 centre, Vector3 up, Vector3 right)
        {
            int i = v.Count;
            v.Add(centre - right - up); v.Add(centre + right - up); v.Add(centre + right + up); v.Add(centre - right + up);
            uv.Add(new Vector2(0f, 0f)); uv.Add(new Vector2(1f, 0f)); uv.Add(new Vector2(1f, 1f)); uv.Add(new Vector2(0f, 1f));
            tris.AddRange(new[] { i, i + 2, i + 1, i, i + 3, i + 2 });
        }

        // A surface of revolution about Y from a (radius, height) profile, bottom to top.
        static void Lathe(List<Vector3> v, List<Vector2> uv, List<int> tris, List<Vector2> profile, int segments)
        {
            int start = v.Count, ring = segments + 1;
            for (int p = 0; p < profile.Count; p++)
                for (int s = 0; s <= segments; s++)
                {
                    float a = 2f * Mathf.PI * s / segments;
                    v.Add(new Vector3(profile[p].x * Mathf.Cos(a), profile[p].y, profile[p].x * Mathf.Sin(a)));
                    uv.Add(new Vector2((float)s / segments, (float)p / (profile.Count - 1)));
                }
            for (int p = 0; p + 1 < profile.Count; p++)
                for (int s = 0; s < segments; s++)
                {
                    int i = start + p * ring + s, up = i + ring;
                    tris.AddRange(new[] { i, up, i + 1, i + 1, up, up + 1 });
                }
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }
}
