/*
 * Builds street obstacles for the left or right lane: two kinds of cart and a bench. Create checks
 * the lane and builds the meshes once per kind and lane through Build. Build fills ten
 * per-material Group buffers with boxes, wheels, rings and a flat panel. Create then makes a root
 * with a trigger box and one child renderer for each non-empty group. Meshes and materials sit in
 * static caches that nothing in this class clears, so every object of the same kind and lane
 * shares them. Group index i matches MatNames[i] and colour c[i] in GetMaterial.
 */
using System.Collections.Generic;
using UnityEngine;

public static class KosanAdamV0942rStreetObstacleFactory
{
    public enum StreetKind { SimitCart, ChestnutCart, StreetBench }
    static readonly string[] Names = { "SIMITCI_ARABASI", "KESTANECI_ARABASI", "BANK_YOLA_PARALEL" };
    static readonly string[] MatNames = { "GOVDE", "AHSAP", "KREM", "TENTE", "METAL", "TEKER", "PIRINC", "TABELA", "YIYECEK", "YIYECEK_ACIK" };
    /// <summary>
    /// Indexed by (int)kind and material id 0 to 9, and filled lazily by GetMaterial.
    /// </summary>
    static Material[,] materialCache = new Material[3, 10];
    /// <summary>
    /// Six slots, one per kind and lane, at index kind * 2 plus 1 for the right lane. Each holds
    /// ten meshes, with null where a group stayed empty.
    /// </summary>
    static Mesh[][] meshCache = new Mesh[6][];

    /// <summary>
    /// Gathers the geometry for one material in parallel vertex, normal and UV lists plus a
    /// triangle index list, and Build turns them into a Mesh.
    /// </summary>
    sealed class Group
    {
        private readonly List<Vector3> vertices = new List<Vector3>();
        private readonly List<Vector3> normals = new List<Vector3>();
        private readonly List<Vector2> uv = new List<Vector2>();
        private readonly List<int> tris = new List<int>();
        public bool Any { get { return vertices.Count > 0; } }
        /// <summary>
        /// Appends four vertices sharing one flat normal and two triangles, (a,b,c) and (a,c,d), so
        /// the corners must be given in order around the quad. The UVs map a to (0,0), b to (0,1),
        /// c to (1,1) and d to (1,0), stretching the whole texture over each quad.
        /// </summary>
        private void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
        {
            int start = vertices.Count;
            vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
            for (int i = 0; i < 4; i++) normals.Add(normal);
            uv.Add(new Vector2(0f, 0f)); uv.Add(new Vector2(0f, 1f)); uv.Add(new Vector2(1f, 1f)); uv.Add(new Vector2(1f, 0f));
            tris.Add(start); tris.Add(start + 1); tris.Add(start + 2); tris.Add(start); tris.Add(start + 2); tris.Add(start + 3);
        }
        /// <summary>
        /// Makes an axis-aligned box centred on (x,y,z) with full sizes width, height and length.
        /// It uses six separate quads (24 vertices) so that each face keeps its own hard normal.
        /// </summary>
        public void Box(float x, float y, float z, float width, float height, float length)
        {
            float minX = x - width * .5f, maxX = x + width * .5f, minY = y - height * .5f, maxY = y + height * .5f, minZ = z - length * .5f, maxZ = z + length * .5f;
            Quad(new Vector3(minX, minY, minZ), new Vector3(minX, maxY, minZ), new Vector3(maxX, maxY, minZ), new Vector3(maxX, minY, minZ), Vector3.back);
            Quad(new Vector3(maxX, minY, maxZ), new Vector3(maxX, maxY, maxZ), new Vector3(minX, maxY, maxZ), new Vector3(minX, minY, maxZ), Vector3.forward);
            Quad(new Vector3(minX, minY, maxZ), new Vector3(minX, maxY, maxZ), new Vector3(minX, maxY, minZ), new Vector3(minX, minY, minZ), Vector3.left);
            Quad(new Vector3(maxX, minY, minZ), new Vector3(maxX, maxY, minZ), new Vector3(maxX, maxY, maxZ), new Vector3(maxX, minY, maxZ), Vector3.right);
            Quad(new Vector3(minX, maxY, minZ), new Vector3(minX, maxY, maxZ), new Vector3(maxX, maxY, maxZ), new Vector3(maxX, maxY, minZ), Vector3.up);
            Quad(new Vector3(minX, minY, maxZ), new Vector3(minX, minY, minZ), new Vector3(maxX, minY, minZ), new Vector3(maxX, minY, maxZ), Vector3.down);
        }
        /// <summary>
        /// Makes a single quad in the plane at depth z, facing -Z. It is used for the sign panel,
        /// which carries the texture.
        /// </summary>
        public void Front(float x, float y, float z, float width, float height)
        {
            float minX = x - width * .5f, maxX = x + width * .5f, minY = y - height * .5f, maxY = y + height * .5f;
            Quad(new Vector3(minX, minY, z), new Vector3(minX, maxY, z), new Vector3(maxX, maxY, z), new Vector3(maxX, minY, z), Vector3.back);
        }
        /// <summary>
        /// Makes a flat disc in the plane at x, built from 12 segments around the centre. The
        /// normal points away from x = 0, so a wheel at x = -0.68 faces -X and one at 0.68 faces
        /// +X.
        /// </summary>
        public void Wheel(float x, float y, float z, float radius)
        {
            float side = x < 0f ? -1f : 1f; int seg = 12;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i * Mathf.PI * 2f / seg, a1 = (i + 1) * Mathf.PI * 2f / seg;
                Vector3 center = new Vector3(x, y, z);
                Vector3 p0 = new Vector3(x, y + radius * Mathf.Sin(a0), z + radius * Mathf.Cos(a0));
                Vector3 p1 = new Vector3(x, y + radius * Mathf.Sin(a1), z + radius * Mathf.Cos(a1));
                Quad(center, p0, p1, center, Vector3.right * side);
            }
        }
        /// <summary>
        /// Makes a horizontal flat ring at height y with 12 segments, each a quad spanning inner to
        /// outer radius and facing up. For example, outer .138 and inner .079 leave a hole of
        /// radius .079.
        /// </summary>
        public void Ring(float x, float y, float z, float outer, float inner)
        {
            int seg = 12;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i * Mathf.PI * 2f / seg, a1 = (i + 1) * Mathf.PI * 2f / seg;
                Vector3 o0 = new Vector3(x + outer * Mathf.Cos(a0), y, z + outer * Mathf.Sin(a0));
                Vector3 o1 = new Vector3(x + outer * Mathf.Cos(a1), y, z + outer * Mathf.Sin(a1));
                Vector3 i0 = new Vector3(x + inner * Mathf.Cos(a0), y, z + inner * Mathf.Sin(a0));
                Vector3 i1 = new Vector3(x + inner * Mathf.Cos(a1), y, z + inner * Mathf.Sin(a1));
                Quad(i0, o0, o1, i1, Vector3.up);
            }
        }
        public Mesh Build(string title)
        {
            Mesh m = new Mesh(); m.name = title;
            // 16-bit indices can address only 65535 vertices, so a larger mesh switches to 32-bit
            // indices.
            if (vertices.Count > 65535) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            m.SetVertices(vertices); m.SetNormals(normals); m.SetUVs(0, uv); m.SetTriangles(tris, 0, true); m.RecalculateBounds(); return m;
        }
    }

    /// <summary>
    /// Fills the ten per-material groups for one kind and lane. Group i is later drawn with
    /// material i, so the index picks both the MatNames entry and the colour. An empty group yields
    /// a null slot in the returned array.
    /// </summary>
    static Mesh[] Build(StreetKind kind, int lane)
    {
        Group[] groups = new Group[10]; for (int i = 0; i < groups.Length; i++) groups[i] = new Group();
        if (kind == StreetKind.StreetBench)
        {
            // For lane -1, side is -1, which moves the backrest slats, back panel and brass rail
            // to negative x. This mirrors the bench between lanes while the legs stay at both
            // ±.32.
            float side = lane < 0f ? -1f : 1f;
            // Metal legs, a slatted wooden seat and backrest, and a brass top rail.
            groups[4].Box(-side * .32f, -.26f, -.82f, .09f, .65f, .09f);
            groups[4].Box(-side * .32f, -.26f, .82f, .09f, .65f, .09f);
            groups[4].Box(side * .32f, -.26f, -.82f, .09f, .65f, .09f);
            groups[4].Box(side * .32f, -.26f, .82f, .09f, .65f, .09f);
            for (int p = 0; p < 3; p++) groups[1].Box(0f, -.03f + p * .08f, 0f, .77f, .075f, 2.05f);
            for (int p = 0; p < 3; p++) groups[1].Box(side * .43f, .22f + p * .20f, 0f, .10f, .15f, 2.05f);
            groups[4].Box(side * .36f, .13f, 0f, .095f, 1.18f, 2.05f);
            groups[4].Box(0f, .24f, -.94f, .84f, .07f, .08f);
            groups[4].Box(0f, .24f, .94f, .84f, .07f, .08f);
            groups[6].Box(side * .43f, .61f, 0f, .13f, .05f, 2.10f);
        }
        else
        {
            // Both street carts share the cart body, supports, wheels, striped roof and
            // menu sign; they differ only in the snacks laid out on the deck.
            groups[4].Box(0f, -.42f, 0f, 1.25f, .12f, 1.66f);
            groups[0].Box(0f, -.03f, 0f, 1.20f, .62f, 1.55f);
            groups[1].Box(0f, .33f, 0f, 1.28f, .14f, 1.64f);
            // side runs -1 then 1, placing two roof posts and two wheels on each side, four of
            // each in all.
            for (int side = -1; side <= 1; side += 2)
            {
                float sideMid = side * .56f;
                groups[4].Box(sideMid, .84f, -.63f, .055f, 1.32f, .060f);
                groups[4].Box(sideMid, .84f, .63f, .055f, 1.32f, .060f);
                for (int rear = -1; rear <= 1; rear += 2) groups[5].Wheel(side * .68f, -.43f, rear * .52f, .25f);
            }
            groups[2].Box(0f, 1.57f, 0f, 1.46f, .10f, 1.85f);
            // Seven stripes run from x = -0.57 to 0.57. C# remainder keeps the sign, so -3 % 2 is
            // -1: odd strips of either sign go to group 2, while -2, 0 and 2 go to group 3.
            for (int strip = -3; strip <= 3; strip++)
            {
                // Alternating awning and cream stripes across the roof.
                float x = strip * .19f;
                groups[strip % 2 == 0 ? 3 : 2].Box(x, 1.65f, 0f, .185f, .090f, 1.86f);
            }
            groups[4].Box(0f, 1.12f, -.86f, 1.27f, .41f, .09f);
            // The panel sits at z -0.918, just in front of the board's front face at -0.86 - 0.045
            // = -0.905, so the board does not hide it.
            groups[7].Front(0f, 1.12f, -.918f, 1.16f, .32f);
            groups[6].Box(0f, .34f, -.82f, 1.27f, .07f, .06f);
            groups[4].Box(0f, .46f, 0f, 1.07f, .08f, 1.15f);
            if (kind == StreetKind.SimitCart)
            {
                // A three by three grid of flat rings on the deck.
                for (int cx = -1; cx <= 1; cx++)
                    for (int cz = -1; cz <= 1; cz++)
                        groups[8].Ring(cx * .28f, .53f, cz * .32f, .138f, .079f);
            }
            else
            {
                // A five by three grid of snack boxes in two alternating shades.
                for (int cx = -2; cx <= 2; cx++)
                    for (int cz = -1; cz <= 1; cz++)
                        groups[((cx + cz) % 2) == 0 ? 8 : 9].Box(cx * .18f, .55f, cz * .30f, .13f, .18f, .17f);
                groups[4].Box(-.36f, .48f, -.48f, .18f, .13f, .16f);
                groups[4].Box(.36f, .48f, -.48f, .18f, .13f, .16f);
            }
            groups[6].Box(0f, -.22f, -.80f, 1.22f, .07f, .05f);
        }
        // Mesh names combine kind, lane and material name, e.g. V0942r_SimitCart_-1_GOVDE, so each
        // cached mesh is distinct.
        Mesh[] meshes = new Mesh[10]; for (int i = 0; i < meshes.Length; i++) if (groups[i].Any) meshes[i] = groups[i].Build("V0942r_" + kind + "_" + lane + "_" + MatNames[i]);
        return meshes;
    }
    /// <summary>
    /// Tries the URP shaders first, then built-in ones, then Sprites/Default. The colour is written
    /// both to color and, where present, to _BaseColor, which URP shaders read.
    /// </summary>
    static Material MakeMaterial(string title, Color color, bool unlit)
    {
        Shader shader = Shader.Find(unlit ? "Universal Render Pipeline/Unlit" : "Universal Render Pipeline/Lit");
        if (shader == null) shader = Shader.Find(unlit ? "Unlit/Texture" : "Standard");
        if (shader == null) shader = Shader.Find("Sprites/Default");
        Material m = new Material(shader); m.name = title; m.color = color; if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", color); if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", .18f); return m;
    }
    /// <summary>
    /// Returns the cached material for a kind and group id, creating it on first use; id indexes
    /// both the colour array and MatNames. Only the chestnut cart changes the wood, red and roast
    /// colours. The simit cart and bench share the other set but still get separate cache entries.
    /// </summary>
    static Material GetMaterial(StreetKind kind, int id)
    {
        int kindIndex = (int)kind;
        if (materialCache[kindIndex, id] != null) return materialCache[kindIndex, id];
        Color wood = kind == StreetKind.ChestnutCart ? new Color(.43f, .23f, .13f) : new Color(.72f, .10f, .09f);
        Color red = kind == StreetKind.ChestnutCart ? new Color(.83f, .43f, .13f) : new Color(.8f, .12f, .10f);
        Color roast = kind == StreetKind.ChestnutCart ? new Color(.39f, .18f, .075f) : new Color(.86f, .53f, .16f);
        Color amber = new Color(.71f, .39f, .14f);
        Color[] c = { wood, new Color(.57f, .33f, .14f), new Color(.97f, .89f, .72f), red, new Color(.19f, .24f, .25f), new Color(.085f, .09f, .10f), new Color(.85f, .68f, .31f), Color.white, roast, amber };
        Material m = MakeMaterial("V0942r_" + kind + "_" + MatNames[id], c[id], id == 7);
        // Group 7 is the sign panel. It gets an unlit shader and, if Resources finds one, a
        // texture chosen by kind, set on whichever of _BaseMap or _MainTex the shader has. Without
        // a texture the panel stays plain white.
        if (id == 7)
        {
            string file = kind == StreetKind.SimitCart ? "Simit" : "Kestane"; Texture2D tex = Resources.Load<Texture2D>("KosanAdam/V0942r/" + file);
            if (tex != null) { if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", tex); if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", tex); }
        }
        materialCache[kindIndex, id] = m; return m;
    }
    // Builds an obstacle for lane -1 or 1 at the given position, with a trigger collider
    // and one child renderer per material group.
    public static GameObject Create(StreetKind kind, int lane, Vector3 position)
    {
        // Only lanes -1 and 1 are accepted; any other value returns null before anything is built.
        if (lane != -1 && lane != 1) return null;
        // For example, ChestnutCart (1) in lane 1 gives 1 * 2 + 1 = 3, and StreetBench in lane -1
        // gives 4.
        int index = (int)kind * 2 + (lane > 0 ? 1 : 0);
        if (meshCache[index] == null) meshCache[index] = Build(kind, lane);
        GameObject root = new GameObject("V0942R_" + Names[(int)kind] + (lane < 0 ? "_SOL" : "_SAG"));
        root.transform.position = position; root.tag = "Obstacle";
        // The trigger size depends on kind. The cart trigger is centred at y .76 with height 2.68,
        // spanning y -0.58 to 2.10.
        BoxCollider trigger = root.AddComponent<BoxCollider>(); trigger.isTrigger = true;
        if (kind == StreetKind.StreetBench)
        {
            trigger.center = new Vector3(0f, -.01f, 0f);
            trigger.size = new Vector3(.96f, 1.13f, 2.13f);
        }
        else
        {
            trigger.center = new Vector3(0f, .76f, 0f);
            trigger.size = new Vector3(1.48f, 2.68f, 1.91f);
        }
        // When TrySimit returns true for a simit cart, the root is returned with its trigger but
        // without the cached child renderers.
        if (kind == StreetKind.SimitCart && KA10IstiklalRefineV1.TrySimit(root)) return root; Mesh[] meshes = meshCache[index];
        // Children use sharedMesh and sharedMaterial, so every instance draws the same cached mesh
        // and material. Shadow casting and receiving are turned off on each.
        for (int p = 0; p < meshes.Length; p++) if (meshes[p] != null) { GameObject go = new GameObject("Art_" + MatNames[p]); go.transform.SetParent(root.transform, false); go.AddComponent<MeshFilter>().sharedMesh = meshes[p]; MeshRenderer r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = GetMaterial(kind, p); r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false; }
        return root;
    }
}
