/*
 * Builds a stylised tram as a root GameObject with a trigger BoxCollider and one child renderer
 * per colour group. EnsureMaterials fills a static array of ten materials, and BuildMeshes fills
 * ten Batch accumulators with boxes, a front plate and wheels, turning each into one Mesh. Mesh
 * index i is drawn with material i. Both arrays are static and built lazily on the first Create
 * call, so every later tram shares the same Mesh and Material instances.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// v9.4.2j — Estetik kırmızı klasik tramvay üretimi.
/// Bordo/krem taban, geniş cam seritler, ön destinasyon levhası gerçek meshtir.
/// Pencere ayrı renk grupları ile verilir.
/// </summary>
public static class KosanAdamV0942jTramFactory
{
    /// <summary>
    /// Holds ten entries, and position i is the material for batch i in BuildMeshes, so the order
    /// of the array literal below must match the batch indices.
    /// </summary>
    static Material[] materials;
    /// <summary>
    /// Filled lazily by Create and shared by every tram through sharedMesh, so editing one of these
    /// meshes changes all trams.
    /// </summary>
    static Mesh[] cachedMeshes;

    /// <summary>
    /// Tries URP Lit, then Standard, then Sprites/Default, so the material still gets a shader
    /// outside URP. Colour is written through m.color and also through _BaseColor, the property URP
    /// shaders read; the smoothness of 0.16 applies only to shaders that expose _Smoothness.
    /// </summary>
    static Material Make(string name, Color color)
    {
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null) shader = Shader.Find("Standard");
        if (shader == null) shader = Shader.Find("Sprites/Default");
        Material m = new Material(shader);
        m.name = "V0942j_Tram_" + name;
        m.color = color;
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", color);
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.16f);
        return m;
    }

    static void EnsureMaterials()
    {
        // Unity's overloaded equality makes a destroyed Material compare equal to null, so the
        // array is rebuilt if its first entry was destroyed, not only on first use.
        if (materials != null && materials.Length == 10 && materials[0] != null) return;
        materials = new[]
        {
            Make("Bordo", new Color(0.68f, 0.075f, 0.070f)),
            Make("Kirmizi", new Color(0.86f, 0.12f, 0.09f)),
            Make("Krem", new Color(0.95f, 0.87f, 0.67f)),
            Make("Pirinç", new Color(0.89f, 0.67f, 0.28f)),
            Make("Pencere", new Color(0.09f, 0.25f, 0.27f)),
            Make("Metal", new Color(0.20f, 0.22f, 0.23f)),
            Make("Tekerlek", new Color(0.08f, 0.09f, 0.10f)),
            Make("Fener", new Color(1f, 0.94f, 0.66f)),
            Make("Ahsap", new Color(0.37f, 0.20f, 0.11f)),
            Make("Guzergah", Color.white)
        };

        // Only index 9 is textured; if this Resources texture is missing, that material stays a
        // lit white material.
        Texture2D route = Resources.Load<Texture2D>("KosanAdam/V0942j/TramDestination");
        if (route != null)
        {
            Material destination = materials[9];
            Shader unlit = Shader.Find("Universal Render Pipeline/Unlit");
            if (unlit == null) unlit = Shader.Find("Unlit/Texture");
            // If neither unlit shader is found, the material keeps its lit shader but still
            // receives the texture and the white tint.
            if (unlit != null) destination.shader = unlit;
            if (destination.HasProperty("_BaseMap")) destination.SetTexture("_BaseMap", route);
            if (destination.HasProperty("_MainTex")) destination.SetTexture("_MainTex", route);
            // The white tint lets the texture show its own colours instead of being multiplied by
            // another colour.
            destination.color = Color.white;
            if (destination.HasProperty("_BaseColor")) destination.SetColor("_BaseColor", Color.white);
        }
    }

    /// <summary>
    /// Accumulates vertices, normals, UVs and triangle indices for one mesh in tram-local space,
    /// then emits them all at once through Mesh.
    /// </summary>
    sealed class Batch
    {
        readonly List<Vector3> points = new List<Vector3>();
        readonly List<Vector3> normals = new List<Vector3>();
        readonly List<Vector2> uvs = new List<Vector2>();
        readonly List<int> indices = new List<int>();

        public bool HasGeometry => points.Count > 0;

        /// <summary>
        /// Adds four vertices with normal n and two triangles a-b-c and a-c-d, so corners must be
        /// given in order around the quad. Each quad gets UVs from 0 to 1 on both axes, which lets
        /// a texture cover the whole Front plate. No vertices are shared between quads, so faces
        /// shade flat.
        /// </summary>
        void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 n)
        {
            int i = points.Count;
            points.Add(a); points.Add(b); points.Add(c); points.Add(d);
            for (int k = 0; k < 4; k++) normals.Add(n);
            uvs.Add(new Vector2(0, 0)); uvs.Add(new Vector2(0, 1)); uvs.Add(new Vector2(1, 1)); uvs.Add(new Vector2(1, 0));
            indices.Add(i); indices.Add(i + 1); indices.Add(i + 2); indices.Add(i); indices.Add(i + 2); indices.Add(i + 3);
        }

        /// <summary>
        /// Builds an axis-aligned box centred on (x, y, z) with full width w, height h and depth d,
        /// using six separate quads (24 vertices). For example, x=0 and w=1.76 put the side faces
        /// at -0.88 and 0.88.
        /// </summary>
        public void Box(float x, float y, float z, float w, float h, float d)
        {
            float l = x - w * .5f, r = x + w * .5f, b = y - h * .5f, t = y + h * .5f, n = z - d * .5f, f = z + d * .5f;
            Quad(new Vector3(l, b, n), new Vector3(l, t, n), new Vector3(r, t, n), new Vector3(r, b, n), Vector3.back);
            Quad(new Vector3(r, b, f), new Vector3(r, t, f), new Vector3(l, t, f), new Vector3(l, b, f), Vector3.forward);
            Quad(new Vector3(l, b, f), new Vector3(l, t, f), new Vector3(l, t, n), new Vector3(l, b, n), Vector3.left);
            Quad(new Vector3(r, b, n), new Vector3(r, t, n), new Vector3(r, t, f), new Vector3(r, b, f), Vector3.right);
            Quad(new Vector3(l, t, n), new Vector3(l, t, f), new Vector3(r, t, f), new Vector3(r, t, n), Vector3.up);
            Quad(new Vector3(l, b, f), new Vector3(l, b, n), new Vector3(r, b, n), new Vector3(r, b, f), Vector3.down);
        }

        /// <summary>
        /// A single quad in the plane z that faces -z, used for the destination plate.
        /// </summary>
        public void Front(float x, float y, float z, float w, float h)
        {
            float l = x - w * .5f, r = x + w * .5f, b = y - h * .5f, t = y + h * .5f;
            Quad(new Vector3(l, b, z), new Vector3(l, t, z), new Vector3(r, t, z), new Vector3(r, b, z), Vector3.back);
        }

        /// <summary>
        /// Builds a disc in the YZ plane from 12 slices. In each slice, the first Quad repeats the
        /// centre as its first and last corner, which gives one fan triangle plus one zero-area
        /// triangle. The second Quad is the rim strip from x to the cap, with a radial normal. The
        /// cap lies depth away from x, away from the centre line: x=0.88 with depth 0.09 puts it at
        /// 0.97. Only this outer face is capped.
        /// </summary>
        public void Wheel(float x, float y, float z, float radius, float depth)
        {
            const int segments = 12;
            for (int s = 0; s < segments; s++)
            {
                float a0 = Mathf.PI * 2f * s / segments;
                float a1 = Mathf.PI * 2f * (s + 1) / segments;
                float y0 = y + Mathf.Sin(a0) * radius, z0 = z + Mathf.Cos(a0) * radius;
                float y1 = y + Mathf.Sin(a1) * radius, z1 = z + Mathf.Cos(a1) * radius;
                // An x of exactly 0 counts as the negative side.
                float side = x + (x > 0f ? depth : -depth);
                Vector3 normal = x > 0f ? Vector3.right : Vector3.left;
                Quad(new Vector3(side, y, z), new Vector3(side, y0, z0), new Vector3(side, y1, z1), new Vector3(side, y, z), normal);
                Quad(new Vector3(x, y0, z0), new Vector3(side, y0, z0), new Vector3(side, y1, z1), new Vector3(x, y1, z1), new Vector3(0, Mathf.Sin(a0), Mathf.Cos(a0)));
            }
        }

        public Mesh Mesh(string name)
        {
            Mesh m = new Mesh { name = name };
            // 16-bit indices cannot address more than 65536 vertices, so larger batches switch to
            // 32-bit indices.
            if (points.Count > 65535) m.indexFormat = IndexFormat.UInt32;
            m.SetVertices(points); m.SetNormals(normals); m.SetUVs(0, uvs); m.SetTriangles(indices, 0, true);
            m.RecalculateBounds();
            return m;
        }
    }

    /// <summary>
    /// Each of the ten batches collects every part of one colour group, indexed the same way as
    /// materials. Loops over side = -1 and 1 multiply their offsets by side, which mirrors each
    /// part and pushes it outward at both ends or on both flanks. A batch with no geometry leaves a
    /// null entry, which Create skips.
    /// </summary>
    static Mesh[] BuildMeshes()
    {
        Batch[] b = new Batch[10];
        for (int i = 0; i < b.Length; i++) b[i] = new Batch();

        // Gerçek klasik tramvay oranı: yüksek ahşap/metal gövde, geniş cam şeritler, iki tekerlek bloğu.
        b[0].Box(0f, 1.18f, 0f, 1.76f, 2.48f, 4.64f); // bordo gövde
        b[1].Box(0, .63f, -2.35f, 1.77f, 1.05f, .1f); b[1].Box(0, .63f, 2.35f, 1.77f, 1.05f, .1f); // kırmızı altlık
        b[2].Box(0, 2.54f, 0, 1.85f, .18f, 4.8f); b[0].Box(0, 2.76f, 0, 1.66f, .18f, 4.77f); // krem beylik ve bordo çatı
        b[2].Box(0, .20f, 0, 1.82f, .16f, 4.76f);
        b[3].Box(0, 1.11f, -2.41f, 1.72f, .095f, .055f); b[3].Box(0, .43f, -2.41f, 1.72f, .075f, .055f);
        b[3].Box(0, 1.11f, 2.41f, 1.72f, .095f, .055f); b[3].Box(0, .43f, 2.41f, 1.72f, .075f, .055f);

        // Ön / arka cam ve ayrıntı. Yan cam ayrı renge gönderilir; pencereler delik değil dikdörtgen kutudur.
        foreach (int side in new[] { -1, 1 })
        {
            // The end faces sit at z = -2.39 and 2.39; the growing side-scaled offsets below stack
            // the glass, divider, lamps and bumpers further out.
            float zz = side * 2.39f;
            b[2].Box(0, 1.93f, zz, 1.6f, 1.1f, .1f);
            b[4].Box(0, 1.93f, zz + side * .058f, 1.43f, .92f, .045f);
            b[3].Box(0, 1.93f, zz + side * .09f, .04f, .98f, .025f);
            b[2].Box(0, 2.39f, zz, 1.75f, .12f, .11f);
            b[5].Box(0, 2.67f, zz + side * .085f, 1.52f, .38f, .09f); // destinasyon girintisi
            b[7].Box(0, .96f, zz + side * .11f, 0.32f, .26f, .09f); // fenerler
            b[3].Box(0, .96f, zz + side * .18f, .42f, .065f, .065f);
            b[3].Box(-.68f, .29f, zz + side * .12f, .22f, .10f, .10f); b[3].Box(.68f, .29f, zz + side * .12f, .22f, .10f, .10f); // tampon
            b[5].Box(0, -.14f, zz + side * .18f, 1.85f, .15f, .24f);
        }

        // Ön destinasyon levhası.
        b[9].Front(0, 2.66f, -2.511f, 1.41f, .31f);
        foreach (int side in new[] { -1, 1 })
        {
            // The flanks sit at x = ±0.906, and each part below adds a side-scaled offset so it
            // sits outside the panel.
            float x = side * .906f;
            // Ayrı pencere katmanı: koyu cam, krem pervaz ve pirinç ayraç. Küçük z farkı koplanarite titremesini önler.
            b[2].Box(x, 1.94f, 0, .07f, 1.12f, 4.50f);
            for (int i = 0; i < 4; i++)
            {
                // The four window centres are at z = -1.64, -0.55, 0.54 and 1.63.
                float z0 = -1.64f + i * 1.09f;
                b[4].Box(x + side * .041f, 1.94f, z0, .045f, .91f, .89f);
                b[3].Box(x + side * .074f, 1.94f, z0, .025f, .055f, .91f);
                b[8].Box(x + side * .069f, 1.46f, z0, .032f, .075f, .93f);
            }
            b[3].Box(x + side * .080f, 2.48f, 0, .045f, .075f, 4.63f); // beylik çizgisi
            b[2].Box(x + side * .100f, .88f, 0, .035f, .14f, 4.65f);
            b[3].Box(x + side * .110f, .44f, 0, .04f, .055f, 4.70f);
            b[8].Box(x + side * .08f, .94f, -.55f, .04f, .95f, .055f);
            b[3].Box(x + side * .11f, 1.08f, -.77f, .06f, .22f, .055f); // kapı kolu
            b[5].Box(x + side * .05f, -.05f, 0, .09f, .22f, 4.6f);
            foreach (float z in new[] { -1.62f, -.54f, .54f, 1.62f })
            {
                // Places four wheels per flank; the smaller batch 3 disc sits slightly further out
                // to act as a hub on each wheel face.
                b[6].Wheel(side * .880f, -.27f, z, .31f, .09f);
                b[3].Wheel(side * .990f, -.27f, z, .10f, .025f);
            }
        }

        // Kavisli çatı şeritleri ve klasik pantograf paketi.
        for (int k = -2; k <= 2; k++)
        {
            float x = k * .295f;
            // The rise falls linearly from the centre: k=0 gives 0.12, k=±1 gives 0.06 and k=±2
            // gives 0, so the five strips form a stepped arch.
            float rise = .12f * (1f - Mathf.Abs(k) / 2f);
            b[2].Box(x, 2.87f + rise, 0f, .32f, .13f, 4.55f);
        }
        b[5].Box(0, 3.12f, .05f, .11f, .42f, .14f);
        b[5].Box(0, 3.42f, -.22f, .08f, .68f, .09f);
        b[3].Box(0, 3.71f, -.39f, .77f, .09f, .10f);
        b[3].Box(0, 3.27f, -1.45f, .3f, .1f, .26f);
        for (int i = -2; i <= 2; i++) b[5].Box(i * .34f, -.05f, -2.5f, .08f, .29f, .08f);
        b[3].Box(0, -.16f, -2.52f, 1.8f, .1f, .1f);

        Mesh[] meshes = new Mesh[b.Length];
        for (int i = 0; i < b.Length; i++) if (b[i].HasGeometry) meshes[i] = b[i].Mesh("V0942j_TramMesh_" + i);
        return meshes;
    }

    public static GameObject Create(Vector3 origin)
    {
        EnsureMaterials();
        GameObject root = new GameObject("V0942J_NOSTALJIK_KIRMIZI_TRAMVAY_ORTA_SERIT");
        // The 0.88 scale also shrinks the collider, to a world size of about 1.53 by 6.6 by 4.4.
        // Assigning a tag not defined in the project's tag list throws at runtime.
        root.transform.position = origin; root.transform.localScale = Vector3.one * .88f; root.tag = "Obstacle";
        BoxCollider c = root.AddComponent<BoxCollider>(); c.isTrigger = true; c.center = new Vector3(0, 1.3f, 0); c.size = new Vector3(1.74f, 7.5f, 5f);
        // Uses the same destroyed-object check as EnsureMaterials, so the meshes are built once
        // and reused by later calls.
        if (cachedMeshes == null || cachedMeshes.Length != 10 || cachedMeshes[0] == null) cachedMeshes = BuildMeshes();
        for (int i = 0; i < cachedMeshes.Length; i++)
        {
            if (cachedMeshes[i] == null) continue;
            // Passing worldPositionStays false keeps the child at the root's local origin, which
            // matches the tram-local coordinates the meshes were built in.
            GameObject go = new GameObject("Tram_Batched_" + i); go.transform.SetParent(root.transform, false);
            MeshFilter f = go.AddComponent<MeshFilter>(); f.sharedMesh = cachedMeshes[i];
            // Materials come from the shared array, so all trams share one material per colour
            // group; shadow casting and receiving are both off.
            MeshRenderer r = go.AddComponent<MeshRenderer>(); r.sharedMaterial = materials[i]; r.shadowCastingMode = ShadowCastingMode.Off; r.receiveShadows = false;
        }
        return root;
    }
}
