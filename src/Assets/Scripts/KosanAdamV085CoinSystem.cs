/*
 * Spawns, pools, scores and shows collectible coins for a lane runner, building every mesh,
 * material and sound in code at run time. A host calls Initialize first; it records the manager,
 * the player and the player's starting height, and starts the pool when pooling is enabled.
 * SpawnForObstacle and the two rescue spawners choose a height and lane and hand off to
 * CreateCoin, which reuses an idle pooled coin or builds a new one. A coin reports back through
 * RegisterPickup, which updates counters, the HUD, sound and a pickup effect, and through
 * V2ReleaseCoin, which returns it to the pool. Update ages pooled effects and recycles them after
 * 0.9 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class KosanAdamV085CoinSystem : MonoBehaviour
{
    /// <summary>
    /// Each chance is clamped to 0..1 where it is read, so an out-of-range value set from code acts
    /// as 0 or 1.
    /// </summary>
    [Header("Coin Distribution")]
    [Range(0f, 1f)] public float coinChance = 0.72f;
    [Range(0f, 1f)] public float largeCoinChance = 0.15f;
    [Range(0f, 1f)] public float overObstacleChance = 0.35f;
    public int normalCoinPoints = 10;
    public int largeCoinPoints = 50;

    /// <summary>
    /// With pooling off, every coin and effect is built new and destroyed after use. With it on,
    /// they are parked under one pool root and reused, up to the idle caps below.
    /// </summary>
    [Header("RA26 V2 - Coin + Pickup Effect Pool")]
    [Tooltip("Disable to compare the original per-spawn creation path without uninstalling scripts.")]
    public bool enableV2Pooling = true;
    [Range(0, 40)] public int v2PrewarmNormalCoins = 16;
    [Range(0, 20)] public int v2PrewarmLargeCoins = 5;
    [Range(0, 24)] public int v2PrewarmPickupEffects = 8;
    /// <summary>
    /// Idle caps limit only how many parked objects are kept. A returned coin or effect that would
    /// exceed its cap is destroyed rather than stored.
    /// </summary>
    [Min(0)] public int v2MaxIdleNormalCoins = 48;
    [Min(0)] public int v2MaxIdleLargeCoins = 16;
    [Min(0)] public int v2MaxIdleEffects = 24;
    public bool v2PeriodicStats;

    /// <summary>
    /// Normal and large coins have separate stacks because their collider radius and disc size
    /// differ and are never rebuilt on reuse.
    /// </summary>
    private readonly Stack<KosanAdamV085Coin> v2NormalIdle = new Stack<KosanAdamV085Coin>();
    private readonly Stack<KosanAdamV085Coin> v2LargeIdle = new Stack<KosanAdamV085Coin>();
    /// <summary>
    /// Holds every coin currently handed out by CreateCoin. V2ReleaseCoin accepts only members, so
    /// a coin released twice or built without pooling is turned away.
    /// </summary>
    private readonly HashSet<KosanAdamV085Coin> v2Leased = new HashSet<KosanAdamV085Coin>();
    private readonly Stack<V2Effect> v2EffectIdle = new Stack<V2Effect>();
    /// <summary>
    /// Effects currently playing. Update advances their age and moves them back to the idle stack
    /// when they expire.
    /// </summary>
    private readonly List<V2Effect> v2EffectActive = new List<V2Effect>(16);
    private Transform v2PoolParent;
    private Coroutine v2Warmup;
    /// <summary>
    /// True only while V2WarmupGradually is running; it is cleared in the coroutine's finally
    /// block.
    /// </summary>
    private bool v99Prewarming;
    private bool v2Initialized;
    private Camera v2Camera;
    private KosanAdamV0933CameraFocus cachedLargeCoinFocus;
    private int v2CoinBuilt;
    private int v2CoinReused;
    private int v2CoinReturned;
    private int v2EffectBuilt;
    private int v2EffectReused;
    private int v2EffectReturned;
    private float v2NextLog;

    /// <summary>
    /// Reports prewarming only while this component is active and pooling is on, so a disabled
    /// system never reads as busy.
    /// </summary>
    public bool V99IsPrewarming => isActiveAndEnabled && enableV2Pooling && v99Prewarming;

    private GameManager gameManager;
    private Transform player;
    /// <summary>
    /// Height of the player at Initialize. Every coin height below is an offset from this value,
    /// not from the player's current position.
    /// </summary>
    private float playerGroundY;
    private int count;
    private int pickedNormal;
    private int pickedLarge;
    private TMP_Text coinHud;

    // Visuals are created in code so no imported asset/material is required.
    private Material goldMaterial;
    private Material accentMaterial;
    private Material starMaterial;
    private Material sparkleMaterial;
    private AudioSource pickupAudio;
    private AudioClip pickupChime;
    private KosanAdamV090Music ka10AudioSettings;

    public int PickedCount => count;
    public int PickedNormal => pickedNormal;
    public int PickedLarge => pickedLarge;
    private TMP_FontAsset popupFont;
    private static Mesh starFrontMesh;
    private static Mesh starBackMesh;

    /// <summary>
    /// Clears the three pickup counters and refreshes the HUD without touching the pools, materials
    /// or audio.
    /// </summary>
    public void V992ResetPracticeCounters()
    {
        count = 0;
        pickedNormal = 0;
        pickedLarge = 0;
        UpdateHud();
    }

    /// <summary>
    /// Must run before any spawn call, because every spawner returns early while gameManager or
    /// player is null. Materials, audio and HUD are created only once, so calling it again resets
    /// the counters and player reference but reuses the existing assets.
    /// </summary>
    public void Initialize(GameManager manager, Transform playerTransform, TMP_Text existingScoreLabel)
    {
        gameManager = manager;
        ka10AudioSettings = GetComponent<KosanAdamV090Music>();
        player = playerTransform;
        // A null player gives a ground height of 0, but spawning stays blocked anyway because
        // player is also checked there.
        playerGroundY = playerTransform != null ? playerTransform.position.y : 0f;
        count = 0;
        pickedNormal = 0;
        pickedLarge = 0;
        popupFont = existingScoreLabel != null ? existingScoreLabel.font : null;

        EnsureMaterials();
        EnsureAudio();
        EnsureHud(existingScoreLabel);
        UpdateHud();
        // Building the pool root here lets the warmup coroutine below find it. Otherwise the
        // coroutine's loop would stop on its first pass.
        if (enableV2Pooling)
        {
            V2EnsurePool();
        }
        // The coroutine handle guards against starting a second warmup if Initialize is called
        // again while one is still running.
        if (enableV2Pooling && v2Warmup == null)
        {
            v2Warmup = StartCoroutine(V2WarmupGradually());
        }
    }

    /// <summary>
    /// Places at most one coin per obstacle. The coin goes either over the hazard in its own lane
    /// or at ground level in one of the other lanes. Lanes are indexed -1, 0 and 1, and laneSpacing
    /// converts a lane difference into an x offset.
    /// </summary>
    public void SpawnForObstacle(GameObject obstacleObject, int obstacleLane, float laneSpacing)
    {
        if (gameManager == null || !gameManager.IsRunning || obstacleObject == null || player == null)
        {
            return;
        }

        // With coinChance 0.72, about 28 percent of obstacles get no coin at all.
        if (Random.value > Mathf.Clamp01(coinChance))
        {
            return;
        }

        // The size roll and the over-or-beside roll are independent, so a large coin can land in
        // either route.
        bool large = Random.value < Mathf.Clamp01(largeCoinChance);
        bool over = Random.value < Mathf.Clamp01(overObstacleChance);
        // Obstacle metadata can forbid the overhead route. Without the component, the overhead
        // route stays allowed, subject to the default height limit below.
        KosanAdamV092FullObstacleInfo info = obstacleObject.GetComponent<KosanAdamV092FullObstacleInfo>();
        if (info != null && !info.allowCoinAbove)
        {
            over = false;
        }

        // Without a collider, the top of the obstacle is taken as one unit above its pivot.
        Collider obstacleCollider = obstacleObject.GetComponent<Collider>();
        float obstacleTop = obstacleCollider != null
            ? obstacleCollider.bounds.max.y
            : obstacleObject.transform.position.y + 1f;

        // Keep this generic and memory-light. The first route is directly above the
        // hazard; its height is capped by the same generated obstacle contract.
        float topCoinY = Mathf.Max(playerGroundY + 0.95f, obstacleTop + 0.28f);
        // Example: with ground 0 and no metadata, the limit is 1.4. An obstacle top of 1.2 gives
        // topCoinY = max(0.95, 1.48) = 1.48, which is above 1.4, so the coin falls back to the
        // ground route. Metadata limits below 0.6 are raised to 0.6.
        float topCoinLimit = playerGroundY + (info != null ? Mathf.Max(0.6f, info.maximumCoinHeightAbovePlayer) : 1.4f);
        if (topCoinY > topCoinLimit)
        {
            over = false;
        }

        int lane = obstacleLane;
        float y;
        if (over)
        {
            y = topCoinY;
        }
        else
        {
            // Only the two non-occupied lanes form the ground route; the
            // obstacle lane is filled by the loft route.
            int[] safeRouteLanes = { -1, -1 };
            int safeRouteCount = 0;
            // Collects the lanes other than the obstacle's. For obstacleLane 0 this yields -1 and
            // 1. For obstacleLane 1 it yields -1 and 0.
            for (int candidateLane = -1; candidateLane <= 1; candidateLane++)
            {
                if (candidateLane != obstacleLane)
                {
                    safeRouteLanes[safeRouteCount++] = candidateLane;
                }
            }
            // Random.Range with int arguments excludes the upper bound, so this picks index 0 or 1
            // with equal odds.
            lane = safeRouteLanes[Random.Range(0, safeRouteCount)];
            y = playerGroundY + 0.15f;
        }

        Vector3 pos = obstacleObject.transform.position;
        // Shifts sideways by whole lanes from the obstacle. Example: obstacle lane 1, chosen lane
        // -1, spacing 2 gives x - 4.
        pos.x = obstacleObject.transform.position.x + (lane - obstacleLane) * laneSpacing;
        pos.y = y;
        // The coin travels at the obstacle's absolute speed so it keeps pace with it. An obstacle
        // without an Obstacle component gets a speed of 10.
        CreateCoin(pos, obstacleObject.GetComponent<Obstacle>() != null ? Mathf.Abs(obstacleObject.GetComponent<Obstacle>().speed) : 10f, large);
    }

    /// <summary>
    /// Places a coin at a fixed 0.48 above ground, keeping the caller's x and z. It returns null
    /// while the game is not running or before Initialize.
    /// </summary>
    public Transform SpawnRescueCoin(Vector3 position, float movementSpeed, bool large)
    {
        if (gameManager == null || !gameManager.IsRunning || player == null)
        {
            return null;
        }

        position.y = playerGroundY + 0.48f;
        return CreateCoin(position, movementSpeed, large);
    }

    /// <summary>
    /// Like SpawnRescueCoin, but it keeps the caller's height within a band and marks the coin so
    /// it can be collected while the player is airborne.
    /// </summary>
    public Transform SpawnRescueJumpCoin(Vector3 position, float movementSpeed, bool large)
    {
        if (gameManager == null || !gameManager.IsRunning || player == null)
        {
            return null;
        }

        // The mutual-assist coin prefers the normal floor line. When a flying
        // sweeper has moved the player upward, the same bounded vertical range
        // used by obstacle-adjacent coins lets the pickup layer gather one.
        float runnerAssistTop = playerGroundY + 1.55f;
        // Example with ground 0: a requested y of 2.3 becomes 1.55, and 0.2 becomes 0.48.
        position.y = Mathf.Clamp(position.y, playerGroundY + 0.48f, runnerAssistTop);
        Transform coin = CreateCoin(position, movementSpeed, large);
        if (coin != null)
        {
            KosanAdamV085Coin coinBehaviour = coin.GetComponent<KosanAdamV085Coin>();
            if (coinBehaviour != null)
            {
                // The flag is set after CreateCoin has configured the coin, so the setting made
                // here is the one that stays in effect.
                coinBehaviour.AllowAirborneAssist = true;
            }
        }

        return coin;
    }

    /// <summary>
    /// Returns the coin's transform, taken from the pool when pooling is enabled. It falls back to
    /// a freshly built, non-pooled coin if the pool cannot supply one.
    /// </summary>
    private Transform CreateCoin(Vector3 pos, float moveSpeed, bool large)
    {
        if (!enableV2Pooling)
        {
            return CreateCoinLegacy(pos, moveSpeed, large);
        }

        // Makes sure the pool root exists when spawning starts without Initialize having built it.
        V2EnsurePool();
        Stack<KosanAdamV085Coin> idle = large ? v2LargeIdle : v2NormalIdle;
        KosanAdamV085Coin coin = null;
        while (idle.Count > 0 && coin == null)
        {
            // Destroyed scene objects may be present if their subsystem was
            // disabled after a reset. Reject only the stale entry; never the
            // outer CoinSystem owner that owns this pool root.
            coin = idle.Pop();
        }

        // An empty stack means a new coin is built. It is already parented under the pool root and
        // inactive, so it is set up below exactly like a reused one.
        if (coin == null)
        {
            coin = V2BuildCoin(large);
        }
        else
        {
            v2CoinReused++;
        }

        // A coin built here is not added to v2Leased, so V2ReleaseCoin later refuses it.
        if (coin == null)
        {
            return CreateCoinLegacy(pos, moveSpeed, large);
        }

        Transform t = coin.transform;
        // Detaches the coin from the pool root so it moves in world space, independent of this
        // object's transform.
        t.SetParent(null, false);
        t.position = pos;
        t.rotation = Quaternion.identity;
        // Configure runs while the coin is still inactive, so its points, speed and owner are set
        // before it is shown or collected.
        coin.Configure(gameManager, this, player, large ? largeCoinPoints : normalCoinPoints, moveSpeed);
        coin.SetLargeKind(large);
        // Registering the lease before activation lets V2ReleaseCoin accept this coin from the
        // moment it becomes active.
        v2Leased.Add(coin);
        coin.gameObject.SetActive(true);
        return t;
    }

    /// <summary>
    /// Builds one complete coin: a trigger sphere, the coin behaviour, three stacked discs and two
    /// stars. Both the non-pooled path and V2BuildCoin use it.
    /// </summary>
    private Transform CreateCoinLegacy(Vector3 pos, float moveSpeed, bool large)
    {
        GameObject coin = new GameObject(large ? "V093_BuyukAltin" : "V093_Altin");
        coin.transform.position = pos;

        // The trigger is larger on large coins (1.02 against 0.75), so they are easier to collect.
        SphereCollider trigger = coin.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = large ? 1.02f : 0.75f;

        KosanAdamV085Coin behaviour = coin.AddComponent<KosanAdamV085Coin>();
        behaviour.Configure(gameManager, this, player, large ? largeCoinPoints : normalCoinPoints, moveSpeed);
        behaviour.SetLargeKind(large);

        // Layout along local z: the gold body at 0, the lighter centre discs at ±0.068, and the
        // stars at ±0.144 so they sit in front of the discs on both faces.
        float diameter = large ? 1.6f : 0.9f;
        CreateDisc(coin.transform, "GoldDisc", diameter, goldMaterial, 0f);
        CreateDisc(coin.transform, "GoldCenterFront", diameter * 0.66f, accentMaterial, -0.068f);
        CreateDisc(coin.transform, "GoldCenterBack", diameter * 0.66f, accentMaterial, 0.068f);
        CreateStar(coin.transform, "EmbossedStarFront", diameter, -0.144f, true);
        CreateStar(coin.transform, "EmbossedStarBack", diameter, 0.144f, false);
        return coin.transform;
    }

    // ---------------------------------------------------------- V2 pooling runtime

    private void V2EnsurePool()
    {
        // Lazily creates the pool root once. Later calls return immediately.
        if (v2PoolParent != null)
        {
            return;
        }

        GameObject root = new GameObject("RA26_V2_COIN_AND_EFFECT_POOL");
        // The root is a child of this object, so parked coins and effects are destroyed together
        // with this component's GameObject.
        root.transform.SetParent(transform, false);
        root.transform.localPosition = Vector3.zero;
        v2PoolParent = root.transform;
        v2Initialized = true;
        v2NextLog = Time.unscaledTime + 15f;
    }

    /// <summary>
    /// Creates one parked coin for the pool. It is built through the legacy path at the origin with
    /// a placeholder speed, because CreateCoin configures real values on lease.
    /// </summary>
    private KosanAdamV085Coin V2BuildCoin(bool large)
    {
        Transform t = CreateCoinLegacy(Vector3.zero, 1f, large);
        if (t == null)
        {
            return null;
        }

        KosanAdamV085Coin coin = t.GetComponent<KosanAdamV085Coin>();
        if (coin == null)
        {
            Destroy(t.gameObject);
            return null;
        }

        // Parking under the pool root and deactivating keeps the idle coin out of the scene. The
        // caller decides whether to push it onto a stack.
        t.SetParent(v2PoolParent, false);
        coin.gameObject.SetActive(false);
        v2CoinBuilt++;
        return coin;
    }

    /// <summary>
    /// Builds pooled objects one per frame before a run starts. Each count is clamped to its idle
    /// cap, so with the defaults it builds 16 normal coins, 5 large coins and 8 effects over 29
    /// frames.
    /// </summary>
    private IEnumerator V2WarmupGradually()
    {
        v99Prewarming = true;
        try
        {
            int normal = Mathf.Clamp(v2PrewarmNormalCoins, 0, Mathf.Max(0, v2MaxIdleNormalCoins));
            int large = Mathf.Clamp(v2PrewarmLargeCoins, 0, Mathf.Max(0, v2MaxIdleLargeCoins));
            int effects = Mathf.Clamp(v2PrewarmPickupEffects, 0, Mathf.Max(0, v2MaxIdleEffects));
            int budget = normal + large + effects;
            // Loop indexes are split into three bands: below normal for normal coins, then large
            // coins, then effects. The stack-count checks skip creation when an earlier path has
            // already filled a stack.
            for (int i = 0; i < budget; i++)
            {
                // Warmup stops as soon as a run is live, pooling is switched off, or the pool root
                // is gone. Anything still missing is built on demand by CreateCoin or
                // V2PickupEffect.
                if (!enableV2Pooling || v2PoolParent == null || (gameManager != null && gameManager.IsRunning))
                {
                    break;
                }

                // One object per frame keeps the increased V099 recovery
                // clearance out of the gameplay frame path.
                if (i < normal)
                {
                    if (v2NormalIdle.Count < normal)
                    {
                        KosanAdamV085Coin coin = V2BuildCoin(false);
                        if (coin != null) v2NormalIdle.Push(coin);
                    }
                }
                else if (i < normal + large)
                {
                    if (v2LargeIdle.Count < large)
                    {
                        KosanAdamV085Coin coin = V2BuildCoin(true);
                        if (coin != null) v2LargeIdle.Push(coin);
                    }
                }
                else if (v2EffectIdle.Count < effects)
                {
                    V2Effect effect = V2BuildEffect();
                    if (effect != null) v2EffectIdle.Push(effect);
                }

                yield return null;
            }

            v2Warmup = null;
        }
        finally
        {
            // Clearing the flag in finally also clears it when the loop exits early through the
            // break.
            v99Prewarming = false;
        }
    }

    /// <summary>
    /// Returns true when the coin was taken back, either parked or destroyed because its idle stack
    /// is full. Returns false for coins this pool did not lease, including any coin released a
    /// second time.
    /// </summary>
    internal bool V2ReleaseCoin(KosanAdamV085Coin coin)
    {
        if (!enableV2Pooling || !v2Initialized || coin == null || !v2Leased.Remove(coin))
        {
            return false;
        }

        bool large = coin.IsLargeCoin;
        coin.MarkReturned();
        coin.gameObject.SetActive(false);
        // The coin is parked under the root and its local pose is reset, so the next lease starts
        // from a clean transform before CreateCoin sets the world pose.
        coin.transform.SetParent(v2PoolParent, false);
        coin.transform.localPosition = Vector3.zero;
        coin.transform.localRotation = Quaternion.identity;
        Stack<KosanAdamV085Coin> idle = large ? v2LargeIdle : v2NormalIdle;
        // Example: with 16 large coins already idle and a cap of 16, the returning large coin is
        // destroyed instead of stacked.
        int max = Mathf.Max(0, large ? v2MaxIdleLargeCoins : v2MaxIdleNormalCoins);
        if (idle.Count < max && v2PoolParent != null)
        {
            idle.Push(coin);
        }
        else
        {
            Destroy(coin.gameObject);
        }

        v2CoinReturned++;
        return true;
    }

    /// <summary>
    /// Builds one inactive sparkle-plus-score-text effect under the pool root. It returns null if
    /// the root does not exist.
    /// </summary>
    private V2Effect V2BuildEffect()
    {
        if (v2PoolParent == null)
        {
            return null;
        }

        // All required components are added before SetActive(false), so Awake
        // never sees a partially-added pooled renderer/text member.
        GameObject effect = new GameObject("RA26_V2_AltinToplama_Efekti");
        effect.SetActive(false);
        effect.transform.SetParent(v2PoolParent, false);
        ParticleSystem particles = effect.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        main.playOnAwake = false;
        main.loop = false;
        main.duration = 0.22f;
        main.startLifetime = 0.42f;
        main.startSpeed = 2.3f;
        main.startColor = new Color(1f, 0.83f, 0.24f, 1f);
        main.gravityModifier = 0.15f;
        main.maxParticles = 24;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        ParticleSystem.EmissionModule emission = particles.emission;
        // Emission by rate is zero, so particles appear only from the explicit Emit burst on each
        // pickup.
        emission.rateOverTime = 0f;
        ParticleSystem.ShapeModule shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.25f;
        ParticleSystemRenderer renderer = effect.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.sharedMaterial = sparkleMaterial;

        // The score text is a child raised 0.65 units above the burst. Update moves it further up
        // while the effect plays.
        GameObject popup = new GameObject("Puan_Artisi");
        popup.transform.SetParent(effect.transform, false);
        popup.transform.localPosition = new Vector3(0f, 0.65f, 0f);
        popup.transform.localScale = Vector3.one * 0.18f;
        TextMeshPro text = popup.AddComponent<TextMeshPro>();
        if (popupFont != null)
        {
            text.font = popupFont;
        }
        text.fontSize = 5f;
        text.alignment = TextAlignmentOptions.Center;

        v2EffectBuilt++;
        return new V2Effect { root = effect, particles = particles, popup = popup.transform, text = text };
    }

    /// <summary>
    /// Shows the pickup burst and "+points" text using a pooled effect. It falls back to the
    /// non-pooled coroutine when no effect can be obtained.
    /// </summary>
    private void V2PickupEffect(Vector3 position, int points)
    {
        V2EnsurePool();
        V2Effect effect = null;
        // Skips idle entries whose GameObject has been destroyed, and keeps popping until a live
        // one is found or the stack is empty.
        while (v2EffectIdle.Count > 0 && effect == null)
        {
            effect = v2EffectIdle.Pop();
            if (effect != null && effect.root == null)
            {
                effect = null;
            }
        }

        if (effect == null)
        {
            effect = V2BuildEffect();
        }
        else
        {
            v2EffectReused++;
        }

        if (effect == null)
        {
            StartCoroutine(ShowPickupEffect(position, points));
            return;
        }

        effect.root.transform.position = position;
        effect.root.transform.rotation = Quaternion.identity;
        // Resets the text height, because Update moved the popup upward during the effect's
        // previous use.
        effect.popup.localPosition = new Vector3(0f, 0.65f, 0f);
        effect.text.text = "+" + points;
        effect.text.color = points >= largeCoinPoints ? new Color(1f, 0.96f, 0.4f) : new Color(1f, 0.83f, 0.18f);
        effect.text.alpha = 1f;
        ParticleSystem.MainModule main = effect.particles.main;
        main.startSize = points >= largeCoinPoints ? 0.14f : 0.1f;
        effect.age = 0f;
        effect.root.SetActive(true);
        // Clearing first removes any leftover particles from the last use, so only this burst is
        // visible.
        effect.particles.Clear(true);
        effect.particles.Play(true);
        // Large pickups get 22 particles and normal ones get 14, both within maxParticles of 24.
        effect.particles.Emit(points >= largeCoinPoints ? 22 : 14);
        v2EffectActive.Add(effect);
    }

    /// <summary>
    /// Drives the pooled effects each frame and, when enabled in debug builds, logs pool counters
    /// every 15 unscaled seconds.
    /// </summary>
    private void Update()
    {
        // Effects age on the game's own delta, GameManager.Rc4Delta, rather than Time.deltaTime.
        float dt = GameManager.Rc4Delta;
        if (v2EffectActive.Count > 0 && v2Camera == null)
        {
            v2Camera = Camera.main;
        }

        // Walking backwards lets RemoveAt drop the current entry without skipping the one after
        // it.
        for (int i = v2EffectActive.Count - 1; i >= 0; i--)
        {
            V2Effect effect = v2EffectActive[i];
            if (effect == null || effect.root == null)
            {
                v2EffectActive.RemoveAt(i);
                continue;
            }

            effect.age += dt;
            // After 0.9 seconds the effect is stopped, cleared, parked and either stacked or
            // destroyed, depending on the idle cap.
            if (effect.age >= 0.9f)
            {
                effect.particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                effect.root.SetActive(false);
                effect.root.transform.SetParent(v2PoolParent, false);
                if (v2EffectIdle.Count < Mathf.Max(0, v2MaxIdleEffects))
                {
                    v2EffectIdle.Push(effect);
                }
                else
                {
                    Destroy(effect.root);
                }
                v2EffectReturned++;
                v2EffectActive.RemoveAt(i);
                continue;
            }

            // At 1.1 units per second the text rises about 1 unit over the 0.9-second life, and it
            // is turned to face the main camera.
            effect.popup.position += Vector3.up * (1.1f * dt);
            if (v2Camera != null)
            {
                effect.popup.rotation = v2Camera.transform.rotation;
            }
            // Linear fade: at age 0.45 the alpha is 0.5, and it reaches 0 at 0.9.
            effect.text.alpha = Mathf.Clamp01(1f - effect.age / 0.9f);
        }

        if (Debug.isDebugBuild && v2PeriodicStats && enableV2Pooling && Time.unscaledTime >= v2NextLog)
        {
            v2NextLog = Time.unscaledTime + 15f;
            Debug.Log($"[RA26 V2 POOL] coins made={v2CoinBuilt} reused={v2CoinReused} released={v2CoinReturned} live={v2Leased.Count} idle(n/b)={v2NormalIdle.Count}/{v2LargeIdle.Count} | fx made={v2EffectBuilt} reused={v2EffectReused} released={v2EffectReturned} active={v2EffectActive.Count}", this);
        }
    }

    /// <summary>
    /// Called once per collected coin. A coin counts as large when its points are at least
    /// largeCoinPoints, so with default values only 50-point coins count as large.
    /// </summary>
    public void RegisterPickup(int points, Vector3 worldPosition)
    {
        count++;
        // The camera focus component is looked up only until one is found. Later large pickups
        // reuse the cached reference.
        if (points >= largeCoinPoints)
        {
            pickedLarge++;
            if (cachedLargeCoinFocus == null)
            {
                cachedLargeCoinFocus = FindFirstObjectByType<KosanAdamV0933CameraFocus>();
            }
            if (cachedLargeCoinFocus != null)
            {
                cachedLargeCoinFocus.NotifyLargeCoin();
            }
        }
        else
        {
            pickedNormal++;
        }
        UpdateHud();

        if (pickupAudio != null && pickupChime != null)
        {
            pickupAudio.pitch = points >= largeCoinPoints ? 1.25f : 1f;
            float pickupVolume = ka10AudioSettings != null
                ? ka10AudioSettings.EffectsVolume
                : PlayerPrefs.GetFloat("KA_V090_EffectsVolume", 1f);
            // The effects volume comes from the music component when present, otherwise from the
            // saved preference, defaulting to 1. Near-zero values skip playback entirely.
            pickupVolume = Mathf.Clamp01(pickupVolume);
            if (pickupVolume > 0.0001f)
            {
                // The scale multiplies the source's base volume of 0.55. Example: a large coin at
                // full effects volume plays at 0.85 of that level, with pitch 1.25.
                pickupAudio.PlayOneShot(pickupChime, (points >= largeCoinPoints ? 0.85f : 0.6f) * pickupVolume);
            }
        }

        if (enableV2Pooling)
        {
            V2PickupEffect(worldPosition, points);
            return;
        }

        StartCoroutine(ShowPickupEffect(worldPosition, points));
    }

    /// <summary>
    /// Creates the three coin materials and the sparkle material once. The goldMaterial check makes
    /// repeat calls do nothing.
    /// </summary>
    private void EnsureMaterials()
    {
        if (goldMaterial != null)
        {
            return;
        }

        // Tries URP Lit, then Simple Lit, then the built-in Standard shader, then Sprites/Default,
        // using the first shader that is found.
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null)
        {
            shader = Shader.Find("Universal Render Pipeline/Simple Lit");
        }
        if (shader == null)
        {
            shader = Shader.Find("Standard");
        }
        if (shader == null)
        {
            shader = Shader.Find("Sprites/Default");
        }

        goldMaterial = new Material(shader);
        accentMaterial = new Material(shader);
        starMaterial = new Material(shader);
        SetColor(goldMaterial, new Color(0.96f, 0.52f, 0.045f, 1f));
        SetColor(accentMaterial, new Color(1f, 0.83f, 0.15f, 1f));
        SetColor(starMaterial, new Color(1f, 0.98f, 0.62f, 1f));

        Shader particleShader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
        if (particleShader == null)
        {
            particleShader = Shader.Find("Particles/Standard Unlit");
        }
        if (particleShader == null)
        {
            particleShader = Shader.Find("Sprites/Default");
        }

        // The sparkle material is left white so the particle start colour alone decides the tint.
        sparkleMaterial = new Material(particleShader);
        if (sparkleMaterial.HasProperty("_BaseColor"))
        {
            sparkleMaterial.SetColor("_BaseColor", Color.white);
        }
        if (sparkleMaterial.HasProperty("_Color"))
        {
            sparkleMaterial.SetColor("_Color", Color.white);
        }
    }

    /// <summary>
    /// Writes the colour to both _BaseColor (URP) and _Color (built-in) whenever present, so the
    /// same code tints whichever shader was found. It also sets metallic 0.65 and smoothness 0.75
    /// when those properties exist.
    /// </summary>
    private static void SetColor(Material material, Color color)
    {
        if (material.HasProperty("_BaseColor"))
        {
            material.SetColor("_BaseColor", color);
        }
        if (material.HasProperty("_Color"))
        {
            material.SetColor("_Color", color);
        }
        if (material.HasProperty("_Metallic"))
        {
            material.SetFloat("_Metallic", 0.65f);
        }
        if (material.HasProperty("_Smoothness"))
        {
            material.SetFloat("_Smoothness", 0.75f);
        }
    }

    /// <summary>
    /// Built once and shared by every coin disc in every instance of this component.
    /// </summary>
    private static Mesh coinDiscCylinderMesh;

    // A true coin cylinder keeps both faces visible
    // while preserving the same coin diameter and the entire gameplay path.
    private static Mesh GetCoinDiscCylinderMesh()
    {
        if (coinDiscCylinderMesh != null)
        {
            return coinDiscCylinderMesh;
        }

        // 20 segments give 86 vertices: a centre plus 21 ring points for each cap, and 42 side
        // points. They also give 240 indices: 60 per cap and 120 for the side quads.
        const int SEGMENTS = 20;
        Vector3[] vertices = new Vector3[86];
        Vector3[] normals = new Vector3[86];
        Vector2[] uvs = new Vector2[86];
        int[] triangles = new int[240];
        int v = 0;
        int t = 0;
        // The cylinder has radius 0.5 and spans y from -1 to 1, so a scale equal to the diameter
        // on x and z gives that exact diameter.
        int topCenter = v;
        vertices[v] = Vector3.up;
        normals[v] = Vector3.up;
        uvs[v++] = new Vector2(0.5f, 0.5f);
        int topRing = v;
        for (int i = 0; i <= SEGMENTS; i++)
        {
            float a = i * Mathf.PI * 2f / SEGMENTS;
            float x = Mathf.Cos(a), z = Mathf.Sin(a);
            vertices[v] = new Vector3(x * .5f, 1f, z * .5f);
            normals[v] = Vector3.up;
            uvs[v++] = new Vector2(.5f + x * .5f, .5f + z * .5f);
        }
        // The top cap is wound opposite to the bottom cap so each face points outward along its
        // own normal.
        for (int i = 0; i < SEGMENTS; i++)
        {
            triangles[t++] = topCenter;
            triangles[t++] = topRing + i + 1;
            triangles[t++] = topRing + i;
        }
        int bottomCenter = v;
        vertices[v] = Vector3.down;
        normals[v] = Vector3.down;
        uvs[v++] = new Vector2(.5f, .5f);
        int bottomRing = v;
        for (int i = 0; i <= SEGMENTS; i++)
        {
            float a = i * Mathf.PI * 2f / SEGMENTS;
            float x = Mathf.Cos(a), z = Mathf.Sin(a);
            vertices[v] = new Vector3(x * .5f, -1f, z * .5f);
            normals[v] = Vector3.down;
            uvs[v++] = new Vector2(.5f + x * .5f, .5f + z * .5f);
        }
        for (int i = 0; i < SEGMENTS; i++)
        {
            triangles[t++] = bottomCenter;
            triangles[t++] = bottomRing + i;
            triangles[t++] = bottomRing + i + 1;
        }
        // The side uses its own vertices with radial normals, so lighting on the rim is not mixed
        // with the flat cap normals. The first and last columns repeat the seam to keep the UVs
        // continuous.
        int side = v;
        for (int i = 0; i <= SEGMENTS; i++)
        {
            float a = i * Mathf.PI * 2f / SEGMENTS;
            float x = Mathf.Cos(a), z = Mathf.Sin(a);
            Vector3 normal = new Vector3(x, 0f, z);
            vertices[v] = new Vector3(x * .5f, -1f, z * .5f);
            normals[v] = normal;
            uvs[v++] = new Vector2(i / (float)SEGMENTS, 0f);
            vertices[v] = new Vector3(x * .5f, 1f, z * .5f);
            normals[v] = normal;
            uvs[v++] = new Vector2(i / (float)SEGMENTS, 1f);
        }
        for (int i = 0; i < SEGMENTS; i++)
        {
            int q = side + i * 2;
            triangles[t++] = q + 1;
            triangles[t++] = q + 3;
            triangles[t++] = q;
            triangles[t++] = q + 3;
            triangles[t++] = q + 2;
            triangles[t++] = q;
        }
        Mesh mesh = new Mesh
        {
            name = "RA26_SharedCoinDiscCylinder",
            vertices = vertices,
            normals = normals,
            uv = uvs,
            triangles = triangles
        };
        mesh.RecalculateBounds();
        coinDiscCylinderMesh = mesh;
        return mesh;
    }

    /// <summary>
    /// Adds one flat coin layer at a z offset on the parent. The 90-degree x rotation turns the
    /// cylinder's y axis toward local z, so its caps face front and back.
    /// </summary>
    private static void CreateDisc(Transform parent, string name, float diameter, Material material, float offset)
    {
        GameObject disc = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        disc.transform.SetParent(parent, false);
        disc.transform.localPosition = new Vector3(0f, 0f, offset);
        disc.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        // A real shared cylinder keeps faces at
        // exactly the same x/z diameter and +-0.03 world depth as the old quad.
        disc.transform.localScale = new Vector3(diameter, 0.06f, diameter);
        disc.GetComponent<MeshFilter>().sharedMesh = GetCoinDiscCylinderMesh();
        disc.GetComponent<MeshRenderer>().sharedMaterial = material;
    }

    /// <summary>
    /// Adds one star layer. Stars are scaled to a quarter of the coin diameter, so the outer tips
    /// reach 0.225 on a normal coin and 0.4 on a large one.
    /// </summary>
    private void CreateStar(Transform parent, string name, float size, float z, bool reverseWinding)
    {
        // Each panel has its own reversed-winding mesh so every
        // exposed star face faces the player instead of sharing one reversed
        // mesh between both panels.
        GameObject star = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
        star.transform.SetParent(parent, false);
        star.transform.localPosition = new Vector3(0f, 0f, z);
        star.transform.localScale = Vector3.one * (size * 0.25f);
        MeshFilter filter = star.GetComponent<MeshFilter>();
        // Each winding variant is built lazily once and shared statically across all coins.
        if (reverseWinding)
        {
            if (starBackMesh == null)
            {
                starBackMesh = BuildStarMesh(true);
            }
            filter.sharedMesh = starBackMesh;
        }
        else
        {
            if (starFrontMesh == null)
            {
                starFrontMesh = BuildStarMesh(false);
            }
            filter.sharedMesh = starFrontMesh;
        }

        star.GetComponent<MeshRenderer>().sharedMaterial = starMaterial;
    }

    /// <summary>
    /// Builds a flat five-pointed star in the XY plane as a 10-triangle fan around the origin. The
    /// reverse flag swaps the winding so the star faces the opposite way.
    /// </summary>
    private static Mesh BuildStarMesh(bool reverse)
    {
        Vector3[] vertices = new Vector3[11];
        int[] triangles = new int[30];
        vertices[0] = Vector3.zero;
        for (int i = 0; i < 10; i++)
        {
            // Points start at the top (90 degrees) and step 36 degrees, alternating the outer
            // radius 1 and the inner radius 0.43.
            float angle = Mathf.PI * 0.5f + i * Mathf.PI * 2f / 10f;
            float radius = i % 2 == 0 ? 1f : 0.43f;
            vertices[i + 1] = new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0f);
            int next = (i + 1) % 10;
            triangles[i * 3] = 0;
            // next wraps 9 back to 0, so the last triangle closes the fan onto the first tip.
            triangles[i * 3 + 1] = reverse ? next + 1 : i + 1;
            triangles[i * 3 + 2] = reverse ? i + 1 : next + 1;
        }

        Mesh mesh = new Mesh { name = reverse ? "V086_StarBack" : "V086_StarFront", vertices = vertices, triangles = triangles };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Adds a non-spatial AudioSource and synthesises the chime clip, each only if it is missing.
    /// </summary>
    private void EnsureAudio()
    {
        if (pickupAudio == null)
        {
            pickupAudio = gameObject.AddComponent<AudioSource>();
            pickupAudio.playOnAwake = false;
            pickupAudio.loop = false;
            pickupAudio.spatialBlend = 0f;
            pickupAudio.volume = 0.55f;
        }

        if (pickupChime == null)
        {
            // 24000 samples per second for 0.30 seconds gives 7200 mono samples.
            const int sampleRate = 24000;
            const float duration = 0.30f;
            int samples = Mathf.RoundToInt(sampleRate * duration);
            float[] data = new float[samples];
            for (int i = 0; i < samples; i++)
            {
                float t = i / (float)sampleRate;
                // The attack ramps from 0 to full over the first 1/150 second, and then the
                // exp(-15t) decay takes over. By the end the level is about 1 percent of full.
                float envelope = Mathf.Exp(-15f * t) * Mathf.Clamp01(t * 150f);
                data[i] = envelope * (0.60f * Mathf.Sin(2f * Mathf.PI * 1318f * t)
                    + 0.24f * Mathf.Sin(2f * Mathf.PI * 1760f * t));
            }

            pickupChime = AudioClip.Create("V086_AltinToplama", samples, 1, sampleRate, false);
            pickupChime.SetData(data, 0);
        }
    }

    /// <summary>
    /// Non-pooled pickup effect: it builds the same burst and text as V2BuildEffect, animates it
    /// for 0.9 seconds, then destroys it.
    /// </summary>
    private IEnumerator ShowPickupEffect(Vector3 position, int points)
    {
        GameObject effect = new GameObject("V086_AltinToplama_Efekti");
        // Everything is added while the object is inactive and is shown only once fully
        // configured.
        effect.SetActive(false);
        effect.transform.position = position;
        ParticleSystem particles = effect.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        main.playOnAwake = false;
        main.loop = false;
        main.duration = 0.22f;
        main.startLifetime = 0.42f;
        main.startSpeed = 2.3f;
        main.startSize = points >= largeCoinPoints ? 0.14f : 0.1f;
        main.startColor = new Color(1f, 0.83f, 0.24f, 1f);
        main.gravityModifier = 0.15f;
        main.maxParticles = 24;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        ParticleSystem.EmissionModule emission = particles.emission;
        emission.rateOverTime = 0f;
        ParticleSystem.ShapeModule shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.25f;
        ParticleSystemRenderer renderer = effect.GetComponent<ParticleSystemRenderer>();
        renderer.renderMode = ParticleSystemRenderMode.Billboard;
        renderer.sharedMaterial = sparkleMaterial;

        GameObject popup = new GameObject("Puan_Artisi");
        popup.transform.SetParent(effect.transform, false);
        popup.transform.localPosition = new Vector3(0f, 0.65f, 0f);
        popup.transform.localScale = Vector3.one * 0.18f;
        TextMeshPro text = popup.AddComponent<TextMeshPro>();
        if (popupFont != null)
        {
            text.font = popupFont;
        }
        text.text = "+" + points;
        text.fontSize = 5f;
        text.alignment = TextAlignmentOptions.Center;
        text.color = points >= largeCoinPoints ? new Color(1f, 0.96f, 0.4f) : new Color(1f, 0.83f, 0.18f);

        effect.SetActive(true);
        particles.Play();
        particles.Emit(points >= largeCoinPoints ? 22 : 14);

        float elapsed = 0f;
        // The effect != null check ends the loop if the effect object was destroyed elsewhere
        // during the animation.
        while (elapsed < 0.9f && effect != null)
        {
            float dt = GameManager.Rc4Delta;
            elapsed += dt;
            popup.transform.position += Vector3.up * (1.1f * dt);
            if (Camera.main != null)
            {
                popup.transform.rotation = Camera.main.transform.rotation;
            }
            text.alpha = Mathf.Clamp01(1f - elapsed / 0.9f);
            yield return null;
        }

        if (effect != null)
        {
            Destroy(effect);
        }
    }

    /// <summary>
    /// Creates the coin counter once, on the same canvas as the score label and using its font.
    /// Without a label or canvas there is no HUD, and UpdateHud then does nothing.
    /// </summary>
    private void EnsureHud(TMP_Text scoreLabel)
    {
        if (coinHud != null || scoreLabel == null)
        {
            return;
        }

        Canvas canvas = scoreLabel.GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            return;
        }

        GameObject hudObject = new GameObject("V085_AltinSayaci", typeof(RectTransform));
        hudObject.transform.SetParent(canvas.transform, false);
        RectTransform rect = (RectTransform)hudObject.transform;
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        // Anchored and pivoted at the top-left corner, offset 18 right and 210 down, in a 210 by
        // 55 box.
        rect.anchoredPosition = new Vector2(18f, -210f);
        rect.sizeDelta = new Vector2(210f, 55f);

        TextMeshProUGUI text = hudObject.AddComponent<TextMeshProUGUI>();
        text.font = scoreLabel.font;
        text.fontSize = 27f;
        text.alignment = TextAlignmentOptions.TopLeft;
        text.color = new Color(1f, 0.85f, 0.3f);
        text.fontStyle = FontStyles.Bold;
        text.raycastTarget = false;
        coinHud = text;
    }

    private void UpdateHud()
    {
        if (coinHud != null)
        {
            coinHud.text = "ALTIN " + count;
        }
    }

    /// <summary>
    /// Frees the materials and clip that this instance created. The static meshes are shared across
    /// instances and are not released here.
    /// </summary>
    private void OnDestroy()
    {
        if (goldMaterial != null) Destroy(goldMaterial);
        if (accentMaterial != null) Destroy(accentMaterial);
        if (starMaterial != null) Destroy(starMaterial);
        if (sparkleMaterial != null) Destroy(sparkleMaterial);
        if (pickupChime != null) Destroy(pickupChime);
    }


    /// <summary>
    /// Bundles the parts of one pooled effect so Update and V2PickupEffect can drive them without
    /// GetComponent calls.
    /// </summary>
    private sealed class V2Effect
    {
        public GameObject root;
        public ParticleSystem particles;
        public Transform popup;
        public TextMeshPro text;
        /// <summary>
        /// Seconds since the effect was last started. V2PickupEffect resets it to 0, and Update
        /// recycles the effect at 0.9.
        /// </summary>
        public float age;
    }
}
