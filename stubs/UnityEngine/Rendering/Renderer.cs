// Stand-in for the Unity engine: UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer, LODGroup, LOD (plain: draw nothing; real bounds).
using UnityEngine.Rendering;

// They hold materials and settings; bounds come from the mesh (or line points) and the transform.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        [System.NonSerialized] bool ownsFirstMaterial;

        /// <summary>
        /// This is only a flag here, because nothing is drawn either way; in Unity it turns drawing
        /// of the renderer on and off.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        /// <summary>
        /// These three values are fixed here: no static batching, no lightmap and no property
        /// block, whatever the scene holds. Unity reports the renderer's actual state.
        /// </summary>
        public bool isPartOfStaticBatch => false;
        public int lightmapIndex => -1;
        public int realtimeLightmapIndex => -1;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public bool HasPropertyBlock() => false;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; ownsFirstMaterial = false; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        // As in Unity, reading gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null || ownsFirstMaterial) return shared;
                var copy = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = copy; ownsFirstMaterial = true;
                return copy;
            }
            set { sharedMaterial = value; ownsFirstMaterial = true; }
        }

        // The world-space box around the local bounds.
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => LocalBounds is Bounds local ? WorldBox(transform, local) : new Bounds(transform.position, Vector3.zero);
        internal virtual Bounds? LocalBounds => null;
        internal static Bounds WorldBox(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++) b.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return b;
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
        internal override Bounds? LocalBounds { get { Mesh m = GetComponent<MeshFilter>()?.sharedMesh; return m != null ? m.bounds : (Bounds?)null; } }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool updateWhenOffscreen { get; set; }
        internal override Bounds? LocalBounds => m_Mesh != null ? m_Mesh.bounds : (Bounds?)null;
        // No bones here: the baked mesh is the shared mesh as it stands.
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null) throw new System.ArgumentNullException(nameof(mesh));
            if (m_Mesh != null) mesh.CopyFrom(m_Mesh);
        }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public int numCornerVertices { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount
        {
            get => m_Positions.Length;
            set { var next = new Vector3[Mathf.Max(0, value)]; System.Array.Copy(m_Positions, next, Mathf.Min(next.Length, m_Positions.Length)); m_Positions = next; }
        }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
        internal override Bounds WorldBounds()
        {
            if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
            var b = new Bounds(useWorldSpace ? m_Positions[0] : transform.TransformPoint(m_Positions[0]), Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(useWorldSpace ? p : transform.TransformPoint(p));
            b.Expand(widthMultiplier);
            return b;
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; fadeTransitionWidth = 0f; this.renderers = renderers; }
    }

    public class LODGroup : Component
    {
        [SerializeField] LOD[] m_LODs = new LOD[0];
        [System.NonSerialized] int forced = -1;
        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        public void SetLODs(LOD[] lods) => m_LODs = lods == null ? new LOD[0] : (LOD[])lods.Clone();
        /// <summary>
        /// The index is only stored, so unlike Unity it forces no LOD level to be the one drawn.
        /// </summary>
        public void ForceLOD(int index) => forced = index;
    }
}
