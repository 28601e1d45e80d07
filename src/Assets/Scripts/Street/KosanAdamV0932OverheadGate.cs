using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ANLATIM ADACIKLARI VERSION 0.9.6.3 - AS-BUILT HEIGHT MEASUREMENT HOTFIX.
/// Measures the player's current visual height from the humanoid skeleton.
/// </summary>
public static class KosanAdamV0963StableHeight
{
    /// <summary>
    /// Walks up the parent chain from child until it reaches ancestor, summing the world-space
    /// distance between each transform and its parent. It returns -1 if an argument is null, if the
    /// chain reaches a root without meeting ancestor, or if 64 steps pass first. It also returns -1
    /// if the sum is near zero, which includes child being the ancestor itself.
    /// </summary>
    static float ChainLength(Transform child, Transform ancestor)
    {
        if (child == null || ancestor == null) return -1f;
        float total = 0f;
        Transform current = child;
        for (int i = 0; i < 64 && current != null && current != ancestor; i++)
        {
            Transform parent = current.parent; if (parent == null) return -1f;
            total += Vector3.Distance(current.position, parent.position); current = parent;
        }
        // The loop can also end on the step cap, so the result is accepted only when current
        // really is the ancestor.
        return current == ancestor && total > 0.0001f ? total : -1f;
    }

    /// <summary>
    /// Succeeds only for an initialized animator with a valid humanoid avatar that has hips, head
    /// and at least one foot bone. The result is a bone-chain estimate, not a mesh measurement.
    /// </summary>
    public static bool TryMeasure(Animator animator, out float worldMeters)
    {
        worldMeters = 0f;
        if (animator == null || !animator.isInitialized || animator.avatar == null || !animator.avatar.isValid || !animator.avatar.isHuman) return false;
        Transform hips = animator.GetBoneTransform(HumanBodyBones.Hips);
        Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
        Transform leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        Transform rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        if (hips == null || head == null || (leftFoot == null && rightFoot == null)) return false;
        // A missing foot yields -1 from ChainLength, so the Max below falls back to the other leg.
        // If one chain is 0.9 and the other -1, lower is 0.9.
        float upper = ChainLength(head, hips); float leftLower = ChainLength(leftFoot, hips); float rightLower = ChainLength(rightFoot, hips);
        float lower = Mathf.Max(leftLower, rightLower); if (upper <= 0f || lower <= 0f) return false;
        // For example, upper 0.6 and lower 0.9 give (0.6 + 0.9) * 1.06 = 1.59.
        worldMeters = (upper + lower) * 1.06f;
        return worldMeters > 0.1f && worldMeters < 30f && !float.IsNaN(worldMeters) && !float.IsInfinity(worldMeters);
    }
}

public static class KosanAdamV0964RestMeshHeight
{
    /// <summary>
    /// Height is the world-space vertical span of the shared-mesh bounds of enabled mesh and
    /// skinned-mesh renderers under root. These are rest-pose mesh bounds, so animation and
    /// skinning deformation are not reflected. Other renderer types are skipped.
    /// </summary>
    public static bool TryMeasure(GameObject root, out float worldHeight, bool requireActive = false)
    {
        worldHeight = 0f;
        if (root == null) return false;
        // Passing true includes inactive children, so inactive objects count unless requireActive
        // filters them out below.
        Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
        float minimumY = float.PositiveInfinity;
        float maximumY = float.NegativeInfinity;
        bool found = false;
        for (int rendererIndex = 0; rendererIndex < renderers.Length; rendererIndex++)
        {
            Renderer renderer = renderers[rendererIndex];
            if (renderer == null) continue;
            if (!renderer.enabled) continue;
            if (requireActive && !renderer.gameObject.activeInHierarchy) continue;

            Bounds localBounds;
            SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
            if (skinned != null)
            {
                if (skinned.sharedMesh == null) continue;
                localBounds = skinned.sharedMesh.bounds;
            }
            else
            {
                MeshRenderer meshRenderer = renderer as MeshRenderer;
                if (meshRenderer == null) continue;
                MeshFilter filter = meshRenderer.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null) continue;
                localBounds = filter.sharedMesh.bounds;
            }
            // Degenerate or non-finite bounds are skipped so that one broken mesh does not
            // collapse or poison the min/max span.
            if (localBounds.size.sqrMagnitude < 0.0000001f || float.IsNaN(localBounds.size.y) || float.IsInfinity(localBounds.size.y)) continue;

            Vector3 min = localBounds.min;
            Vector3 max = localBounds.max;
            // Each corner index selects min or max per axis from its bits: bit 0 selects x, bit 1
            // selects y and bit 2 selects z. Corner 5 (binary 101) is (max.x, min.y, max.z). All
            // eight corners are transformed, so rotation and scale on the renderer's transform are
            // accounted for.
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 world = renderer.transform.TransformPoint(new Vector3(
                    (corner & 1) == 0 ? min.x : max.x,
                    (corner & 2) == 0 ? min.y : max.y,
                    (corner & 4) == 0 ? min.z : max.z));
                if (float.IsNaN(world.y) || float.IsInfinity(world.y)) continue;
                minimumY = Mathf.Min(minimumY, world.y);
                maximumY = Mathf.Max(maximumY, world.y);
                found = true;
            }
        }
        // found stays false when no renderer contributed a finite corner, and the method then
        // reports failure with worldHeight 0.
        if (!found) return false;
        worldHeight = maximumY - minimumY;
        return worldHeight > 0.08f && worldHeight < 20f && !float.IsNaN(worldHeight) && !float.IsInfinity(worldHeight);
    }
}

public sealed class KosanAdamV07CityScroller : MonoBehaviour
{
    public GameManager gameManager;
    public Transform[] blocks;
    public float segmentLength = 32f;
    public float speed = 10f;
    public float resetBehindZ = -42f;
    public bool previousGroundVisible = true;
    public GameObject originalObstaclePrefab;
    public Color previousCameraBackground = Color.cyan;
    public CameraClearFlags previousCameraClearFlags = CameraClearFlags.Skybox;

    void Update()
    {
        if (gameManager == null || blocks == null || blocks.Length == 0) return;
        if (!gameManager.IsRunning) return;
        // The speed and multiplier are clamped, so blocks never move forward and the multiplier
        // never slows them below the base speed.
        float movement = Mathf.Max(0f,speed) * Mathf.Max(1f, GameManager.WorldSpeedMultiplier) * Time.deltaTime;
        // Blocks are treated as a loop of equal segments. With 4 blocks of 32 the loop length is
        // 128, so a block at z -42.5 wraps to 85.5.
        float wrapLength = segmentLength * blocks.Length;
        for (int i = 0; i < blocks.Length; i++)
        {
            Transform block = blocks[i];
            if (block == null) continue;
            Vector3 p = block.position;
            p.z -= movement;
            while (p.z < resetBehindZ) p.z += wrapLength;
            block.position = p;
        }
    }
}

public sealed class KosanAdamV07ObstacleSkin : MonoBehaviour
{
    public GameObject[] visuals;

    /// <summary>
    /// Activates exactly one randomly chosen visual and deactivates the others. Random.Range with
    /// ints excludes the upper bound, so every index is possible.
    /// </summary>
    void Awake()
    {
        if (visuals == null || visuals.Length == 0) return;
        int selected = Random.Range(0, visuals.Length);
        for (int i = 0; i < visuals.Length; i++)
        {
            if (visuals[i] != null) visuals[i].SetActive(i == selected);
        }
    }

    void Update()
    {
        // Self-destructs once the obstacle has moved behind z -40 in world space.
        if (transform.position.z < -40f) Destroy(gameObject);
    }
}

public sealed class KosanAdamV092AThemeState : MonoBehaviour
{
    public Renderer[] originalRenderers;
    public bool[] originalEnabled;
}

/// <summary>
/// V0.9.2.b: weighted catalog selection.  Richer categories ramp up by difficulty level.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV092BObstacleCatalog : MonoBehaviour
{
    [Header("V0.9.2.b legacy - preserved for rollback")]
    public GameObject[] starterObstacles;
    public GameObject[] livelyObstacles;

    [Header("V0.9.2 FULL - spatially constrained")]
    public bool useLaneRules;
    public GameObject[] edgeOnlyObstacles;
    public GameObject[] centerOnlyObstacles;
    public GameObject[] anywhereObstacles;

    /// <summary>
    /// Looked up on the same GameObject in Awake. Until then, or if it is absent, every level-based
    /// choice uses level 1.
    /// </summary>
    private KosanAdamV09ObstacleDirector director;

    void Awake()
    {
        director = GetComponent<KosanAdamV09ObstacleDirector>();
    }

    /// <summary>
    /// Lane 0 is treated as the centre and any other lane as an edge. The lane-specific pool is
    /// tried with a level-dependent chance, then the anywhere pool, then the lane-specific pool
    /// again. The method returns null only if all the pools it tries are empty or hold only nulls.
    /// </summary>
    public GameObject ChoosePrefabForLane(int lane)
    {
        if (!useLaneRules) return ChoosePrefab();
        int level = director != null ? director.Level : 1;
        if (lane != 0)
        {
            // At level 3 or higher an edge lane takes an edge-only prefab 43% of the time, and 53%
            // of the time below that.
            float edgeProbability = level >= 3 ? 0.43f : 0.53f;
            if (Random.value < edgeProbability)
            {
                GameObject edge = Pick(edgeOnlyObstacles);
                if (edge != null) return edge;
            }
        }
        else if (Random.value < (level >= 2 ? 0.48f : 0.23f))
        {
            GameObject center = Pick(centerOnlyObstacles);
            if (center != null) return center;
        }
        GameObject anywhere = Pick(anywhereObstacles);
        if (anywhere != null) return anywhere;
        // This last fallback lets lane rules still produce a prefab when the anywhere pool is
        // empty.
        return Pick(lane == 0 ? centerOnlyObstacles : edgeOnlyObstacles);
    }

    /// <summary>
    /// Used directly when lane rules are off. The chance of drawing from the lively pool rises with
    /// level: 0 at level 1 or lower, 0.28 at level 2, 0.42 at level 3, 0.53 at level 4 and 0.6
    /// above that. If the chosen pool yields nothing, the other pool is tried.
    /// </summary>
    public GameObject ChoosePrefab()
    {
        int level = director != null ? director.Level : 1;
        float livelyProbability = level <= 1 ? 0f : level == 2 ? 0.28f : level == 3 ? 0.42f : level == 4 ? 0.53f : 0.6f;
        bool selectLively = Random.value < livelyProbability;
        GameObject selected = Pick(selectLively ? livelyObstacles : starterObstacles);
        return selected != null ? selected : Pick(selectLively ? starterObstacles : livelyObstacles);
    }

    /// <summary>
    /// Starts at a random index and scans forward with wrap-around, returning the first non-null
    /// entry. With 4 entries and start 2, the order is 2, 3, 0, 1. Null holes therefore never cause
    /// a null result while any real prefab exists.
    /// </summary>
    private static GameObject Pick(GameObject[] prefabs)
    {
        if (prefabs == null || prefabs.Length == 0) return null;
        int start = Random.Range(0, prefabs.Length);
        for (int attempt = 0; attempt < prefabs.Length; attempt++)
        {
            GameObject candidate = prefabs[(start + attempt) % prefabs.Length];
            if (candidate != null) return candidate;
        }
        return null;
    }
}

[DisallowMultipleComponent]
public sealed class KosanAdamV092BPedestrian : MonoBehaviour
{
    public Transform leftArm;
    public Transform rightArm;
    public Transform leftLeg;
    public Transform rightLeg;
    public float gaitFrequency = 8f;
    public float gaitAngle = 21f;

    private Vector3 restPosition;
    private float phase;

    void Awake()
    {
        restPosition = transform.localPosition;
        // The random phase keeps several pedestrians from swinging in lockstep.
        phase = Random.Range(0f, Mathf.PI * 2f);
    }

    void Update()
    {
        // At the default frequency of 8 radians per second, one full stride takes 2π/8 ≈ 0.79
        // seconds.
        float swing = Mathf.Sin(Time.time * gaitFrequency + phase);
        // Each arm swings opposite to the leg on the same side, and the left and right limbs
        // mirror each other.
        SetPitch(leftArm, -swing * gaitAngle);
        SetPitch(rightArm, swing * gaitAngle);
        SetPitch(leftLeg, swing * gaitAngle);
        SetPitch(rightLeg, -swing * gaitAngle);
        // Abs(swing) peaks twice per cycle, giving a small bob of up to 0.013 on each step.
        // Because the position is rebuilt from restPosition every frame, other changes to
        // localPosition made after Awake are overwritten.
        transform.localPosition = restPosition + Vector3.up * (0.013f * Mathf.Abs(swing));
    }

    private static void SetPitch(Transform bone, float degrees)
    {
        if (bone != null) bone.localRotation = Quaternion.Euler(degrees, 0f, 0f);
    }
}

/// <summary>
/// V0.9.3.3 - moving head-height crossing.  It is driven by the world's effective
/// scroll speed, so GameManager's acceleration naturally carries it toward the
/// same runner.  A player who is sliding passes beneath it; otherwise the run ends.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider))]
public sealed class KosanAdamV0932OverheadGate : MonoBehaviour
{
    private GameManager game;
    private Transform player;
    private PlayerController controller;
    private float speed;
    private bool checkedCrossing;
    private bool warned;

    /// <summary>
    /// Update does nothing until this has been called with a manager and runner. The speed is made
    /// positive and at least 1, so the gate always moves toward -z.
    /// </summary>
    public void Initialize(GameManager manager, Transform runner, float baseSpeed)
    {
        game = manager;
        player = runner;
        controller = runner != null ? runner.GetComponent<PlayerController>() : null;
        speed = Mathf.Max(1f, Mathf.Abs(baseSpeed));
    }

    void Update()
    {
        if (game == null || !game.IsRunning || player == null) return;
        // Uses the same clamped world multiplier as the street scroller, so the gate keeps pace
        // with scrolling scenery. For example, speed 10 with a multiplier of 1.5 moves it 15 units
        // per second.
        transform.position += Vector3.back * (speed * Mathf.Max(1f, GameManager.WorldSpeedMultiplier) * Time.deltaTime);
        float distance = transform.position.z - player.position.z;
        // The warning fires once, only while the gate is between 0 and 22 units ahead of the
        // player on z.
        if (!warned && distance < 22f && distance > 0f) { warned = true; Debug.Log("[V0933] UST_GECIT_YAKLASIYOR: asagi kaydir / DOWN / S", this); }
        // The crossing is judged only once. Using <= rather than equality still catches a frame
        // that jumps the gate past the player.
        if (!checkedCrossing && distance <= 0.35f)
        {
            checkedCrossing = true;
            // A gate in another lane, 0.85 or more away on x, passes without consequence.
            if (Mathf.Abs(transform.position.x - player.position.x) < 0.85f)
            {
                // A missing PlayerController counts as not sliding, so the run ends.
                bool safe = controller != null && controller.IsSliding;
                Debug.Log("[V0933] GECIT_TEMAS: " + (safe ? "KAYDI_GECTI" : "KAYMA_YOK_CARPISMA"), this);
                if (!safe) game.EndRun();
            }
        }
        // Removes the gate once it is 18 units behind the player.
        if (distance < -18f) Destroy(gameObject);
    }
}

/// <summary>V0.9.3.4 - procedural artwork for the classic barrier and low jump barrier.</summary>
public static class KosanAdamV0934VisibleObstacleFactory
{
    /// <summary>
    /// Materials are shared by every generated obstacle and created lazily by EnsureMaterials on
    /// the first Create call.
    /// </summary>
    private static Material red;
    private static Material yellow;
    private static Material dark;
    private static Material white;
    private static Material orange;
    private static Material brown;
    private static Material timber;
    private static Material teal;
    private static Material slate;
    private static Material black;

    public static GameObject CreateClassic(int variant, Vector3 location)
    {
        EnsureMaterials();
        // Any int maps to 0, 1 or 2. For example, -4 becomes 4 % 3 = 1, which gives the crate
        // variant.
        variant = Mathf.Abs(variant) % 3;
        // The shared trigger box spans y from 0.19 - 0.69 = -0.50 to 0.88 relative to the root,
        // whichever variant is built.
        GameObject root = MakeRoot(variant == 0 ? "V0934_YOL_CALISMASI_BARIYERI" : variant == 1 ? "V0934_YUK_KASALARI" : "V0934_BUYUK_COP_KONTEYNERI", location, new Vector3(0f,0.19f,0f), new Vector3(1.55f,1.38f,.88f));
        if (variant == 0)
        {
            Cube(root.transform,"Kirmizi_Calisma_Kalkani",new Vector3(0,.22f,0),new Vector3(1.55f,1.18f,.70f),red);
            Cube(root.transform,"Beyaz_Ust_Reflektor",new Vector3(0,.60f,-.372f),new Vector3(1.48f,.21f,.06f),white);
            Cube(root.transform,"Beyaz_Orta_Reflektor",new Vector3(0,.08f,-.372f),new Vector3(1.48f,.21f,.06f),white);
            Cube(root.transform,"Yan_Cerceve_Sol",new Vector3(-.74f,.18f,-.37f),new Vector3(.07f,1.26f,.06f),dark);
            Cube(root.transform,"Yan_Cerceve_Sag",new Vector3(.74f,.18f,-.37f),new Vector3(.07f,1.26f,.06f),dark);
        }
        else if (variant == 1)
        {
            Cube(root.transform,"Alt_Ahsap_Sandik",new Vector3(0,-.07f,0),new Vector3(1.48f,.81f,.82f),brown);
            Cube(root.transform,"Ust_Ahsap_Sandik",new Vector3(0,.58f,0),new Vector3(1.23f,.51f,.79f),timber);
            Cube(root.transform,"Alt_Koyu_Cerceve",new Vector3(0,-.07f,-.43f),new Vector3(1.49f,.13f,.05f),dark);
            Cube(root.transform,"Ust_Koyu_Cerceve",new Vector3(0,.58f,-.42f),new Vector3(1.24f,.11f,.05f),dark);
            Cube(root.transform,"Ahsap_Yatay_Kusak",new Vector3(0,.20f,-.45f),new Vector3(1.43f,.11f,.07f),timber);
            Cube(root.transform,"Kose_Sol",new Vector3(-.64f,-.08f,-.45f),new Vector3(.12f,.79f,.06f),timber);
            Cube(root.transform,"Kose_Sag",new Vector3(.64f,-.08f,-.45f),new Vector3(.12f,.79f,.06f),timber);
        }
        else
        {
            Cube(root.transform,"Konteyner_Govde",new Vector3(0,.13f,0),new Vector3(1.55f,1.20f,.87f),teal);
            Cube(root.transform,"Kapak",new Vector3(0,.78f,.01f),new Vector3(1.57f,.14f,.88f),slate);
            Cube(root.transform,"Koyu_On_Panel",new Vector3(0,.19f,-.455f),new Vector3(1.23f,.68f,.05f),slate);
            Cube(root.transform,"Metal_Tutamak",new Vector3(0,.50f,-.488f),new Vector3(.62f,.09f,.09f),white);
            Cube(root.transform,"Koyu_Dikey_Serit_Sol",new Vector3(-.61f,.13f,-.46f),new Vector3(.11f,1.19f,.06f),dark);
            Cube(root.transform,"Koyu_Dikey_Serit_Sag",new Vector3(.61f,.13f,-.46f),new Vector3(.11f,1.19f,.06f),dark);
        }
        return root;
    }

    public static GameObject CreateLow(Vector3 location)
    {
        EnsureMaterials();
        // This trigger spans y from -0.15 - 0.34 = -0.49 to 0.19, which is lower than the classic
        // box.
        GameObject root = MakeRoot("V0934_ALCAK_ZIPLANABILIR_BARIYER", location, new Vector3(0,-.15f,0), new Vector3(1.55f,.68f,.86f));
        Cube(root.transform,"Turuncu_Alcak_Govde",new Vector3(0,-.21f,0),new Vector3(1.53f,.55f,.80f),orange);
        Cube(root.transform,"Beyaz_Ust_Uyari",new Vector3(0,.105f,-.01f),new Vector3(1.54f,.13f,.80f),white);
        Cube(root.transform,"Siyah_On_Bant",new Vector3(0,-.21f,-.422f),new Vector3(1.49f,.15f,.045f),black);
        Cube(root.transform,"Yukari_Sol_Ok",new Vector3(-.18f,-.10f,-.452f),new Vector3(.13f,.30f,.04f),white,Quaternion.Euler(0,0,-43));
        Cube(root.transform,"Yukari_Sag_Ok",new Vector3(.18f,-.10f,-.452f),new Vector3(.13f,.30f,.04f),white,Quaternion.Euler(0,0,43));
        return root;
    }

    private static GameObject MakeRoot(string name, Vector3 location, Vector3 center, Vector3 size)
    {
        // Assigning a tag that is not defined in the project's tag settings throws in Unity, so
        // "Obstacle" must exist there.
        GameObject root = new GameObject(name); root.tag = "Obstacle"; root.transform.position = location; root.transform.localScale = Vector3.one;
        // The root's trigger is the only collider left on the obstacle, because Cube strips the
        // colliders from every child.
        BoxCollider col = root.AddComponent<BoxCollider>(); col.isTrigger = true; col.center = center; col.size = size;
        return root;
    }
    private static void Cube(Transform parent,string name,Vector3 localPosition,Vector3 localScale,Material material)
    { Cube(parent,name,localPosition,localScale,material,Quaternion.identity); }
    private static void Cube(Transform parent,string name,Vector3 localPosition,Vector3 localScale,Material material,Quaternion rotation)
    {
        GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cube); o.name = name; o.transform.SetParent(parent,false);
        o.transform.localPosition = localPosition; o.transform.localScale = localScale; o.transform.localRotation = rotation;
        // Destroy is deferred until the end of the frame, so disabling the collider first stops
        // the primitive's collider from acting during that frame.
        Collider c = o.GetComponent<Collider>(); if (c != null) { c.enabled = false; Object.Destroy(c); }
        Renderer r = o.GetComponent<Renderer>(); if (r != null) r.sharedMaterial = material;
    }
    private static Material NewMat(string name, Color color)
    {
        // Tries URP Lit, then Standard, then Sprites/Default, so the same code works in built-in
        // and URP projects.
        Shader shader = Shader.Find("Universal Render Pipeline/Lit"); if (shader == null) shader = Shader.Find("Standard"); if (shader == null) shader = Shader.Find("Sprites/Default");
        // URP Lit reads _BaseColor rather than the main color, so both are set when the property
        // exists.
        Material m = new Material(shader); m.name = name; m.color = color; if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", color); return m;
    }
    private static void EnsureMaterials()
    {
        // Only red is checked, on the basis that all the materials below are assigned together in
        // one call.
        if (red != null) return;
        red = NewMat("V0934_BariyerKirmizi", new Color(.83f,.09f,.06f)); yellow = NewMat("V0934_IkazSari", new Color(1,.72f,.05f)); dark = NewMat("V0934_KoyuMetal", new Color(.16f,.20f,.23f));
        white = NewMat("V0934_BeyazIsaret", new Color(.94f,.96f,.94f)); orange = NewMat("V0934_ZiplaTuruncu", new Color(.98f,.35f,.04f)); brown = NewMat("V0934_SandikKahve", new Color(.49f,.25f,.11f));
        timber = NewMat("V0934_Ahsap", new Color(.67f,.41f,.20f)); teal = NewMat("V0934_KonteynerYesil", new Color(.08f,.31f,.30f)); slate = NewMat("V0934_KonteynerKapak", new Color(.23f,.29f,.34f)); black = NewMat("V0934_Siyah", new Color(.10f,.11f,.12f));
    }
}

public sealed class KosanAdamV0942cStreetState : MonoBehaviour
{
    public GameObject previousV0942Root;
    public bool previousWasActive;
}

/// <summary>
/// V0.9.4.3: exact render-state ledger for returning from V0.9.4.2.j to the normal street.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0942jStreetState : MonoBehaviour
{
    /// <summary>
    /// The list is initialised empty so callers can add renderers without a null check.
    /// </summary>
    public List<Renderer> previouslyVisible = new List<Renderer>();
    public List<bool> wasEnabled = new List<bool>();
}
