/*
 * Builds pedestrian obstacles in three styles and animates their limbs. Create first asks
 * RA26PerformanceCoreV1 for a direct actor. Failing that, it makes a root with a trigger box and
 * takes a pooled visual; if none comes back, it builds one with BuildOrdinaryVisualForPool and
 * registers it. It then notifies KA10NPCSpawnVisualV3. A built visual is a hierarchy of
 * collider-free primitives hung under shoulder and hip pivots, which
 * KosanAdamV0942sPedestrianMotion rotates every frame. Materials are cached per style and part.
 */
using UnityEngine;

public static class KosanAdamV0942sPedestrianFactory
{
    public enum Style { Commuter, Tourist, Walker }
    static readonly string[] styleNames = { "ISE_GIDEN", "TURIST", "YURUYEN" };
    /// <summary>
    /// Indexed by style 0 to 2 and part 0 to 6. Parts 0 to 3 take per-style colours; parts 4 to 6
    /// use one colour for every style.
    /// </summary>
    static readonly Material[,] materials = new Material[3, 7];
    /// <summary>
    /// Static flag, so the route log in Create is written only once, on the first call made while
    /// playing.
    /// </summary>
    static bool directRouteReported;

    /// <summary>
    /// Creates one material per style and part on first use, with a URP Lit, Standard,
    /// Sprites/Default shader fallback. Part 4 colours both the eyes and the shoes.
    /// </summary>
    static Material Mat(int style, int part)
    {
        if (materials[style, part] != null) return materials[style, part];
        Shader shader = Shader.Find("Universal Render Pipeline/Lit"); if (shader == null) shader = Shader.Find("Standard"); if (shader == null) shader = Shader.Find("Sprites/Default");
        Color[] body = { new Color(.20f, .45f, .67f), new Color(.75f, .35f, .49f), new Color(.24f, .58f, .44f) };
        Color[] pants = { new Color(.13f, .19f, .27f), new Color(.30f, .30f, .47f), new Color(.31f, .26f, .21f) };
        Color[] skin = { new Color(.72f, .48f, .32f), new Color(.92f, .68f, .49f), new Color(.64f, .39f, .24f) };
        Color[] hair = { new Color(.13f, .09f, .08f), new Color(.31f, .15f, .08f), new Color(.11f, .10f, .09f) };
        Color[] colors = { body[style], pants[style], skin[style], hair[style], new Color(.09f, .12f, .17f), new Color(.95f, .86f, .66f), new Color(.27f, .31f, .35f) };
        Material m = new Material(shader);
        m.name = "V0942S_Yaya_" + style + "_" + part;
        m.color = colors[part];
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", colors[part]);
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", .09f);
        materials[style, part] = m;
        return m;
    }
    /// <summary>
    /// Creates an empty transform that serves as a pivot: pieces placed under it rotate about its
    /// position.
    /// </summary>
    static Transform Group(Transform parent, string name, Vector3 position)
    {
        GameObject go = new GameObject(name); go.transform.SetParent(parent, false); go.transform.localPosition = position; return go.transform;
    }
    /// <summary>
    /// Creates a primitive child with the given local placement and removes the primitive's own
    /// collider. Object.Destroy takes effect at the end of the frame, not immediately.
    /// </summary>
    static Transform Piece(Transform parent, string name, PrimitiveType primitive, Vector3 position, Vector3 scale, Material material)
    {
        GameObject go = GameObject.CreatePrimitive(primitive); go.name = name; go.transform.SetParent(parent, false);
        go.transform.localPosition = position; go.transform.localScale = scale;
        Collider c = go.GetComponent<Collider>(); if (c != null) Object.Destroy(c);
        Renderer r = go.GetComponent<Renderer>(); if (r != null) { r.sharedMaterial = material; r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; r.receiveShadows = false; }
        return go.transform;
    }
    public static GameObject Create(Style style, Vector3 location)
    {
        // A style value cast from outside 0 to 2 returns null.
        int styleIndex = (int)style; if (styleIndex < 0 || styleIndex >= 3) return null;
        // Prefer the direct pedestrian route; otherwise build a trigger root and attach a
        // pooled or freshly built visual.
        GameObject directActor;
        bool usedDirect = RA26PerformanceCoreV1.TryCreateDirectPedestrian(style, location, out directActor);
        // Logs only in play mode and only once, reporting which route the first call took.
        if (!directRouteReported && Application.isPlaying)
        {
            directRouteReported = true;
            Debug.Log("[RA26 FLOW] PedestrianFactory direct hook reached; first result=" + (usedDirect ? "CUSTOM_NPC" : "STANDARD_PEDESTRIAN"));
        }
        // A direct actor is returned as it is, without the trigger, visual or spawn notification
        // added below.
        if (usedDirect) return directActor;
        GameObject root = new GameObject("V0942S_YAYA_" + styleNames[styleIndex]); root.tag = "Obstacle"; root.transform.position = location;
        BoxCollider trigger = root.AddComponent<BoxCollider>(); trigger.isTrigger = true;
        // Relative to the root, the box covers y -0.625 to 1.425, enclosing the shoes near -0.59
        // and the hat top at 1.345.
        trigger.center = new Vector3(0f, .40f, 0f); trigger.size = new Vector3(.76f, 2.05f, .79f);
        GameObject visual = RA26PerformanceCoreV1.TakeOrdinaryPedestrianVisual(style, root);
        // When no pooled visual comes back, a new one is built under root and registered with
        // RA26PerformanceCoreV1 against that root.
        if (visual == null)
        {
            visual = BuildOrdinaryVisualForPool(style, root.transform);
            RA26PerformanceCoreV1.RegisterOrdinaryPedestrianVisual(style, root, visual);
        }

        KA10NPCSpawnVisualV3.OnPedestrianCreated(root);
        return root;
    }

    public static GameObject BuildOrdinaryVisualForPool(Style style, Transform parent)
    {
        int styleIndex = (int)style;
        // Returns null for a bad style or a null parent. Otherwise the visual sits at the parent's
        // origin with identity rotation and unit scale.
        if (styleIndex < 0 || styleIndex >= 3 || parent == null) return null;
        GameObject root = new GameObject("RA26_ORDINARY_VISUAL");
        root.transform.SetParent(parent, false);
        root.transform.localPosition = Vector3.zero;
        root.transform.localRotation = Quaternion.identity;
        root.transform.localScale = Vector3.one;
        Transform body = Group(root.transform, "Yuruyus_Govdesi", Vector3.zero);
        Material bodyMat = Mat(styleIndex, 0), pantsMat = Mat(styleIndex, 1), skinMat = Mat(styleIndex, 2), hairMat = Mat(styleIndex, 3), eyeMat = Mat(styleIndex, 4);
        Piece(body, "Ceket", PrimitiveType.Cube, new Vector3(0f, .51f, 0f), new Vector3(.53f, .63f, .32f), bodyMat);
        Piece(body, "Boyun", PrimitiveType.Cube, new Vector3(0f, .87f, 0f), new Vector3(.16f, .16f, .15f), skinMat);
        Piece(body, "Bas", PrimitiveType.Sphere, new Vector3(0f, 1.05f, 0f), new Vector3(.39f, .43f, .35f), skinMat);
        Piece(body, "Sac", PrimitiveType.Sphere, new Vector3(0f, 1.225f, .013f), new Vector3(.39f, .17f, .36f), hairMat);
        for (int side = -1; side <= 1; side += 2)
            Piece(body, "Goz_" + side, PrimitiveType.Sphere, new Vector3(side * .080f, 1.067f, -.168f), new Vector3(.034f, .037f, .020f), eyeMat);
        // Each accessory belongs to one style; parts 5 and 6 use the shared colours.
        if (style == Style.Tourist)
        {
            Piece(body, "Sirt_Cantasi", PrimitiveType.Cube, new Vector3(0f, .49f, .25f), new Vector3(.38f, .48f, .19f), Mat(styleIndex, 6));
            Piece(body, "Sapka", PrimitiveType.Cube, new Vector3(0f, 1.30f, 0f), new Vector3(.46f, .09f, .45f), Mat(styleIndex, 5));
        }
        if (style == Style.Walker)
        {
            // A grey waist band for the walker style.
            Piece(body, "Kemer", PrimitiveType.Cube, new Vector3(0f, .19f, 0f), new Vector3(.51f, .08f, .34f), Mat(styleIndex, 6));
        }
        if (style == Style.Commuter)
            Piece(body, "Omuz_Cantasi", PrimitiveType.Cube, new Vector3(-.41f, .34f, .02f), new Vector3(.19f, .32f, .32f), Mat(styleIndex, 6));
        Transform[] leg = new Transform[2], arm = new Transform[2];
        // Part 0 is the left side, at negative x. Arms pivot at the shoulder (y .73) and legs at
        // the hip (y .19), and the pieces hang below, so rotating a pivot swings the whole limb.
        // The shoes reuse the eye material.
        for (int part = 0; part < 2; part++)
        {
            float side = part == 0 ? -1f : 1f;
            arm[part] = Group(body, part == 0 ? "Sol_Kol" : "Sag_Kol", new Vector3(side * .320f, .73f, 0f));
            Piece(arm[part], "Kol", PrimitiveType.Cube, new Vector3(side * .045f, -.22f, 0f), new Vector3(.18f, .43f, .20f), bodyMat);
            Piece(arm[part], "El", PrimitiveType.Sphere, new Vector3(side * .045f, -.46f, 0f), new Vector3(.18f, .18f, .18f), skinMat);
            leg[part] = Group(body, part == 0 ? "Sol_Bacak" : "Sag_Bacak", new Vector3(side * .145f, .19f, 0f));
            Piece(leg[part], "Pantolon", PrimitiveType.Cube, new Vector3(0f, -.33f, 0f), new Vector3(.22f, .62f, .24f), pantsMat);
            Piece(leg[part], "Ayakkabi", PrimitiveType.Cube, new Vector3(0f, -.69f, -.075f), new Vector3(.23f, .18f, .36f), eyeMat);
        }
        KosanAdamV0942sPedestrianMotion motion = root.AddComponent<KosanAdamV0942sPedestrianMotion>();
        // Speed and phase offset rise with style: commuter 5.4 at 0, tourist 6.05 at 1.18 and
        // walker 6.7 at 2.36 radians, so the styles walk out of step.
        motion.Initialize(body, arm[0], arm[1], leg[0], leg[1], 5.4f + styleIndex * 0.65f, styleIndex * 1.18f);
        return root;
    }
}

/// <summary>
/// Drives a walk cycle on the five transforms passed to Initialize. A null limb is skipped, and a
/// null torso stops the whole update.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0942sPedestrianMotion : MonoBehaviour
{
    public Transform torso, leftArm, rightArm, leftLeg, rightLeg;
    public float cycleSpeed = 6f, strideAngle = 20f, armAngle = 17f;
    float phase;
    Vector3 torsoBase;
    float startPhase;
    /// <summary>
    /// Records the torso's current local position as the rest point that bouncing and
    /// RestartForPool return to. offset serves as both the starting phase and the restart phase.
    /// </summary>
    public void Initialize(Transform body, Transform lArm, Transform rArm, Transform lLeg, Transform rLeg, float speed, float offset)
    { torso = body; leftArm = lArm; rightArm = rArm; leftLeg = lLeg; rightLeg = rLeg; cycleSpeed = speed; phase = offset; startPhase = offset; torsoBase = torso != null ? torso.localPosition : Vector3.zero; }

    // Pool reuse returns every child joint to its neutral pose.
    public void RestartForPool()
    {
        phase = startPhase;
        if (torso != null) { torso.localPosition = torsoBase; torso.localRotation = Quaternion.identity; }
        if (leftArm != null) leftArm.localRotation = Quaternion.identity;
        if (rightArm != null) rightArm.localRotation = Quaternion.identity;
        if (leftLeg != null) leftLeg.localRotation = Quaternion.identity;
        if (rightLeg != null) rightLeg.localRotation = Quaternion.identity;
    }
    void Update()
    {
        if (torso == null) return;
        // phase is in radians; at cycleSpeed 6, one full stride takes 2π / 6 ≈ 1.05 s.
        phase += Time.deltaTime * cycleSpeed;
        float stride = Mathf.Sin(phase);
        // The absolute sine peaks twice per stride, giving one lift per step of up to .025.
        float bounce = Mathf.Abs(Mathf.Sin(phase)) * .025f;
        torso.localPosition = torsoBase + Vector3.up * bounce;
        // Yaw uses half the phase, so there is one sway of up to 2.5 degrees per full stride; roll
        // follows stride, up to 1.5 degrees.
        torso.localRotation = Quaternion.Euler(0f, Mathf.Sin(phase * .5f) * 2.5f, stride * 1.5f);
        // The legs swing opposite each other, and each arm swings opposite the leg on its own
        // side. At phase π/2, stride is 1: left leg +20°, right leg -20°, left arm -17°, right arm
        // +17°.
        if (leftLeg != null) leftLeg.localRotation = Quaternion.Euler(stride * strideAngle, 0f, 0f);
        if (rightLeg != null) rightLeg.localRotation = Quaternion.Euler(-stride * strideAngle, 0f, 0f);
        if (leftArm != null) leftArm.localRotation = Quaternion.Euler(-stride * armAngle, 0f, -4f);
        if (rightArm != null) rightArm.localRotation = Quaternion.Euler(stride * armAngle, 0f, 4f);
    }
}

/// <summary>
/// Has three public fields and no methods, so any values it holds are set and read by other
/// scripts.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0950cTreeState : MonoBehaviour
{
    public GameObject previousLeafCanopy;
    public bool previouslyActive;
    public GameObject newVisualRoot;
}
