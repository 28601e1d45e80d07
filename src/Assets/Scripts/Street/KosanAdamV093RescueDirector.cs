/*
 * Runs an endless-runner street session on two coroutines, one for hazard waves and one for coin
 * trails, started by BeginRun or ResumeAfterTutorial and stopped by StopRun or OnDisable. Each
 * obstacle wave chooses one outcome in a fixed order: a reserved tram, an overhead slide gate, an
 * edge pair, a street-side prop, a pedestrian, or a classic or low hurdle. Waves and trails share
 * two lists: spawned hazards with their lanes, and coins tracked by lease. Every spawn checks
 * these lists for spacing along z, and hazards remove coins from their lane when they need room.
 * Update prunes dead entries, counts hazards the player has passed and logs statistics, and OnGUI
 * draws a slide warning and an optional diagnostics panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class KosanAdamV093RescueDirector : MonoBehaviour
{
    /// <summary>
    /// Base wait range between waves at level 1; ObstacleQueue blends it toward 0.6 to 0.83 s by
    /// level 5, then scales it for speed and clamps the result to 0.58 to 1.25 s.
    /// </summary>
    [Header("Balanced hazard cadence (seconds)")]
    [Range(0.5f, 1.25f)] public float minimumWaveWait = 0.77f;
    [Range(0.7f, 1.75f)] public float maximumWaveWait = 1.12f;
    /// <summary>
    /// Delay before the first wave, raised to at least 0.1 s.
    /// </summary>
    [Range(0.1f, 0.8f)] public float firstWaveWait = 0.38f;

    [Header("Types unlocked by difficulty")]
    public bool enableLowJumpHurdles = true;
    public bool enableTwoEdgeWaves = true;
    /// <summary>
    /// Edge-pair waves need both this flag and enableTwoEdgeWaves to be true.
    /// </summary>
    [HideInInspector] public bool allowTwoEdgeWaves = true;

    /// <summary>
    /// When true, the art variant of a classic obstacle is always different from the previous one.
    /// </summary>
    [HideInInspector] public bool varyClassicObstacles = true;

    [Header("V0934 - Big readable physical hazards")]
    [Tooltip("Use real-size, high contrast 3D hazards instead of tiny V07 scaled prefabs.")]
    public bool useV0934VisibleObstacles = true;

    public bool enableOverheadSlideGate = true;

    [Header("V0942j - Middle lane nostalgic tram")]
    [Tooltip("Huge fixed middle-lane tram. The only escape is another lane, not jumping/sliding.")]
    public bool enableNostalgicTram = true;
    /// <summary>RA19 v11a: keep tram count low but let you actually meet it.</summary>
    [Range(12, 30)] public int minimumWavesBetweenTrams = 18;

    [Header("V0942r - Side street carts and benches (no pedestrians yet)")]
    [Tooltip("Uses a normal single-obstacle wave: it does not increase total hazard density.")]
    public bool enableStreetSideObstacles;
    [Header("V0942s - Single-lane pedestrians")]
    [Tooltip("Animated pedestrians replace ordinary hazard waves. They never block all three lanes.")]
    public bool enablePedestrianObstacles;

    /// <summary>RA19 v11a: first normal traffic before street gear.</summary>
    [Range(3, 16)] public int firstStreetSideObstacleWave = 4;        // RA19v11m: more wakeup traffic
    [Range(4, 14)] public int wavesBetweenStreetSideObstacles = 6;  // RA19v11m: more wakeup traffic
    /// <summary>
    /// Raised to at least 4 at run start; wavesBetweenPedestrians is raised to at least 5 when it
    /// is applied.
    /// </summary>
    [Range(4, 16)] public int firstPedestrianWave = 7;
    [Range(5, 20)] public int wavesBetweenPedestrians = 9;
    /// <summary>
    /// Regular gates only start at level 2, and after the first gate each ready slot still has only
    /// a 55% chance.
    /// </summary>
    [Range(3, 12)] public int wavesBetweenGates = 6;            // RA19v11e: more gate chances
    [Header("V0933 - Gate test & guaranteed slide rewards")]
    public bool firstGateDuringFirstLevel = true;
    /// <summary>
    /// Wave index at which one gate is forced if no gate has appeared yet, regardless of level.
    /// </summary>
    [Range(6, 20)] public int firstGateWave = 9;
    public bool grantSlideCoins = true;
    [Range(2, 6)] public int gateCoinCount = 4;
    [Range(.5f, 3f)] public float gateCoinSpacing = 1.35f;
    /// <summary>
    /// Minimum waves between two edge-pair waves; they also need level 2 or higher.
    /// </summary>
    [Range(2, 8)] public int wavesBetweenTwoEdges = 4;

    [Header("Coin routes")]
    [Range(.9f, 3f)] public float coinTrailWait = 1.55f;
    [Range(3, 6)] public int coinsPerTrail = 4;               // RA19v11g: bigger money moments
    [Range(1.7f, 4.5f)] public float coinGapMeters = 2.5f;    // RA19v11g: bigger money moments
    [Range(0f, .3f)] public float largeCoinChance = 0.08f;
    /// <summary>
    /// Every Nth trail becomes a Jackpot trail whose middle coin is big; 4 gives jackpots on trails
    /// 4, 8 and 12.
    /// </summary>
    [Range(3, 8)] public int guaranteedBigCoinEveryTrails = 4; // RA19v11g: bigger money moments
    public bool allowJumpArcs = true;
    public bool allowSlalom = true;

    [Header("Space reservations")]
    [Range(2.5f, 7f)] public float coinHazardSeparationZ = 4.6f;
    [Range(.5f, 2f)] public float coinCoinSeparationZ = 1.4f;
    public bool logDiagnosticsEveryTenSeconds = true;

    public bool EXPERIMENTAL_coinsAboveObstacles;
    [Header("Diagnosis")]
    [Header("V094 central diagnostics default")]
    public KosanAdamV094ProjectConfig projectConfig;
    public bool showDiagnostics;
    public bool showDiagnosticsOnMobile;

    /// <summary>
    /// Coin trail shapes: Straight stays in one lane, JumpArc raises its middle coin, Slalom moves
    /// to the next lane halfway, and Jackpot is short with a big centre coin.
    /// </summary>
    private enum Trail { Straight, JumpArc, Slalom, Jackpot }
    /// <summary>
    /// Spawned hazard and its lane (-1, 0, 1); reached is set once it passes the player, and
    /// overhead marks slide gates for the on-screen warning.
    /// </summary>
    private sealed class Hazard { public Transform obj; public int lane; public bool reached; public bool overhead; }
    /// <summary>
    /// Tracked coin with the lease version read when it was reserved, so a pooled coin that has
    /// been reused no longer counts as this reservation.
    /// </summary>
    private sealed class CoinReserve { public Transform obj; public int lane; public KosanAdamV085Coin coin; public int lease; }

    /// <summary>
    /// A value of -100 makes every "waves since last" check pass at the start of a run.
    /// </summary>
    int lastTramWave = -100;
    int previousSkin = -1;
    int lastGateWave = -100;
    int lastDoubleWave = -100;
    readonly List<Hazard> hazards = new List<Hazard>();
    readonly List<CoinReserve> reservedCoins = new List<CoinReserve>();
    /// <summary>
    /// Lane order for pedestrians, indexed by pedestrianVariantCycle; it visits the centre lane
    /// twice in each six-step cycle.
    /// </summary>
    static readonly int[] pedestrianLanePattern = new int[]{0,-1,1,0,1,-1};
    /// <summary>
    /// Parallel arrays: the z offsets from a low hurdle and the coin heights above ground. The two
    /// inner coins sit higher for the jump.
    /// </summary>
    static readonly float[] jumpRewardOffsets = new float[]{-5f,-2f,2f,5f};
    static readonly float[] jumpRewardHeights = new float[]{0.50f,1.10f,1.10f,0.50f};

    GameManager game;
    GameObject sourcePrefab;
    Transform spawnPoint;
    Transform player;
    KosanAdamV085CoinSystem coinsModule;
    KosanAdamV08EnergySystem energy;
    KosanAdamV09ObstacleDirector difficulty;
    /// <summary>
    /// Lane centre distance, at least 1; a lane index times this value gives the x offset from the
    /// spawn point.
    /// </summary>
    float laneSpacing;
    float obstacleWidth;
    float baseSpeed;
    float playerGroundY;
    Coroutine obstaclesJob;
    Coroutine coinsJob;
    bool active;
    float nextLog;
    /// <summary>
    /// Last computed wait between waves, shown on the diagnostics panel.
    /// </summary>
    float lastWait;
    float lastWaveTime;
    int waves, obstacles, reached, skippedWaves, skippedTrails;
    int normalCoins, bigCoins, jumpArcCoins, slalomTrails, jumpRewardCoins, straightTrails;
    int standardCount, lowCount, gateCount, twoLaneCount;
    int gateCoinsSpawned;
    int tramCount;
    /// <summary>
    /// Set when a tram is due; from then on every wave is skipped until all three lanes are clear
    /// within 14 units.
    /// </summary>
    bool tramPending;
    int tramWaitWaves;
    /// <summary>
    /// The current tram. HazardNear gives it a range of at least 10, and no wave spawns within 9
    /// units of it.
    /// </summary>
    Transform recentTram;
    int nextStreetSideWave;
    int visualBarrier, visualCone, visualBin;
    int trailCounter;
    /// <summary>
    /// Shared by every instance and created once by EnsureGateMaterials.
    /// </summary>
    static Material gateMetal;
    static Material gateStripe;
    static Material gatePanel;

    /// <summary>
    /// Tokens that come back null are ignored. A coin with no KosanAdamV085Coin component gets
    /// lease 0 and is later judged only by whether its transform still exists.
    /// </summary>
    void ReserveCoin(Transform token, int lane)
    {
        if (token == null) return;
        KosanAdamV085Coin coin = token.GetComponent<KosanAdamV085Coin>();
        reservedCoins.Add(new CoinReserve { obj = token, lane = lane, coin = coin, lease = coin != null ? coin.LeaseVersion : 0 });
    }
    /// <summary>
    /// A reservation is live while its transform exists and, if it has a coin component, that coin
    /// still reports the recorded lease as active.
    /// </summary>
    static bool CoinReserveLive(CoinReserve r) { return r != null && r.obj != null && (r.coin == null || r.coin.IsActiveLease(r.lease)); }
    /// <summary>
    /// Starts a fresh run; the ground height is read from the runner's current y.
    /// </summary>
    public void BeginRun(GameManager manager, GameObject originalObstacle, Transform spawn, Transform runner, KosanAdamV085CoinSystem currency, KosanAdamV08EnergySystem energySystem, KosanAdamV09ObstacleDirector levelDirector, float spacing, float width)
    {
        BeginRunInternal(manager, originalObstacle, spawn, runner, currency, energySystem, levelDirector, spacing, width, null);
    }
    public void ResumeAfterTutorial(GameManager manager, GameObject originalObstacle, Transform spawn, Transform runner, KosanAdamV085CoinSystem currency, KosanAdamV08EnergySystem energySystem, KosanAdamV09ObstacleDirector levelDirector, float spacing, float width)
    {
        // Reuses the earlier ground height only when the manager and runner are the same as in the
        // last run; otherwise null makes BeginRunInternal read the runner's current y.
        float? anchoredGroundY = game == manager && player == runner && runner != null ? playerGroundY : default(float?);
        BeginRunInternal(manager, originalObstacle, spawn, runner, currency, energySystem, levelDirector, spacing, width, anchoredGroundY);
    }
    void BeginRunInternal(GameManager manager, GameObject originalObstacle, Transform spawn, Transform runner, KosanAdamV085CoinSystem currency, KosanAdamV08EnergySystem energySystem, KosanAdamV09ObstacleDirector levelDirector, float spacing, float width, float? standingReferenceY)
    {
        // Stops any earlier coroutines first, so calling this twice never leaves two wave or coin
        // loops running.
        StopRun();
        game = manager; sourcePrefab = originalObstacle; spawnPoint = spawn; player = runner;
        coinsModule = currency; energy = energySystem; difficulty = levelDirector;
        // Lane spacing is at least 1, so lane offsets never collapse onto one x position.
        laneSpacing = Mathf.Max(1, spacing); obstacleWidth = width;
        playerGroundY = standingReferenceY ?? (player != null ? player.position.y : 0f);
        Obstacle baseObstacle = sourcePrefab != null ? sourcePrefab.GetComponent<Obstacle>() : null;
        // Hazard speed comes from the template's Obstacle.speed magnitude, falls back to 10, and
        // is at least 1. It also sets the reaction-distance term in ObstacleQueue.
        baseSpeed = Mathf.Max(1f, baseObstacle != null ? Mathf.Abs(baseObstacle.speed) : 10f);
        // Every counter and both tracking lists are reset before the references are checked, so a
        // run that fails to start still shows zeroed statistics.
        hazards.Clear(); reservedCoins.Clear(); waves = obstacles = reached = skippedWaves = skippedTrails = normalCoins = bigCoins = jumpArcCoins = slalomTrails = jumpRewardCoins = straightTrails = standardCount = lowCount = gateCount = twoLaneCount = visualBarrier = visualCone = visualBin = trailCounter = 0;
        gateCoinsSpawned = 0;
        previousSkin = -1; lastGateWave = lastDoubleWave = -100;
        tramCount = 0;
        lastTramWave = -100; recentTram = null; tramPending = false; tramWaitWaves = 0;
        // lastStreetSide starts at 1, so the first street-side prop prefers the left lane (-1).
        nextStreetSideWave = Mathf.Max(3, firstStreetSideObstacleWave); streetKindCycle = 0; lastStreetSide = 1;
        simitCartCount = chestnutCartCount = benchCount = 0;
        nextPedestrianWave = Mathf.Max(4, firstPedestrianWave); pedestrianVariantCycle = 0; pedestrianCount = 0;
        nextLog = Time.time + 10f; lastWaveTime = Time.time;
        // If a required reference is missing, active stays false and no coroutine starts; energy
        // and difficulty are optional.
        if (game == null || sourcePrefab == null || spawnPoint == null || player == null || coinsModule == null)
        {
            Debug.LogError("V0932: Missing GameManager / V07 obstacle / SpawnPoint / Player / coin system", this);
            return;
        }
        // Both loops also end on their own once active is false or the game stops running.
        active = true; obstaclesJob = StartCoroutine(ObstacleQueue()); coinsJob = StartCoroutine(CoinQueue());
    }
    /// <summary>
    /// Clearing active also stops Update's bookkeeping and OnGUI's drawing.
    /// </summary>
    public void StopRun() { active = false; if (obstaclesJob != null) StopCoroutine(obstaclesJob); if (coinsJob != null) StopCoroutine(coinsJob); obstaclesJob = coinsJob = null; }

    /// <summary>RA10 calls this when a tram is retired by the reusable rail so
    /// only one tram ever exists in the tunnel. No gameplay rule is added.</summary>
    public void ForgetRetiredHazard(Transform root)
    {
        // Iterates backwards so RemoveAt does not skip the entry after a removed one.
        for (int i = hazards.Count - 1; i >= 0; i--) if (hazards[i].obj == root) hazards.RemoveAt(i);
        if (recentTram == root) recentTram = null;
    }

    /// <summary>
    /// Disabling the component ends the run, so re-enabling it needs another BeginRun.
    /// </summary>
    void OnDisable() { StopRun(); }
    /// <summary>
    /// The project config, when assigned, overrides the inspector value of showDiagnostics at
    /// start.
    /// </summary>
    void Start() { if (projectConfig != null) showDiagnostics = projectConfig.showDiagnosticsByDefault; }
    /// <summary>
    /// Difficulty level from the level director, or 1 when none is assigned.
    /// </summary>
    int Level { get { return difficulty != null ? difficulty.Level : 1; } }
    void Update()
    {
        // F9 toggles the panel even when no run is active.
        if (Keyboard.current != null && Keyboard.current.f9Key.wasPressedThisFrame) showDiagnostics = !showDiagnostics;
        if (!active || game == null || !game.IsRunning) return;
        for (int i = hazards.Count - 1; i >= 0; i--)
        {
            Hazard h = hazards[i]; if (h.obj == null) { hazards.RemoveAt(i); continue; }
            // A hazard counts as passed once its z falls below the player's; the flag keeps it
            // from being counted twice.
            if (!h.reached && h.obj.position.z < player.position.z) { h.reached = true; reached++; }
        }
        // Drops coin reservations whose object is gone or whose lease has changed, so spacing
        // checks ignore collected or recycled coins.
        for (int i = reservedCoins.Count - 1; i >= 0; i--) if (!CoinReserveLive(reservedCoins[i])) reservedCoins.RemoveAt(i);
        if (Debug.isDebugBuild && logDiagnosticsEveryTenSeconds && Time.time >= nextLog)
        {
            nextLog = Time.time + 10f;
            // The value logged as gateCooldown counts down from the last tram wave: 3 one wave
            // after it, 0 from four waves on, which matches the nearTram window.
            Debug.Log((useV0934VisibleObstacles ? "[V0934]" : "[V0932]") + " lvl=" + Level + " waves=" + waves + " hazards=" + obstacles +
                " reached=" + reached + " skipped=" + skippedWaves + " types(classic/low/double/gate)=" +
                standardCount + "/" + lowCount + "/" + twoLaneCount + "/" + gateCount +
                " coin(normal/big/air/slalom/jumpReward)=" + normalCoins + "/" + bigCoins + "/" + jumpArcCoins + "/" + slalomTrails + "/" + jumpRewardCoins + " gateCoins=" + gateCoinsSpawned + " collected=" + coinsModule.PickedCount + " skippedCoins=" + skippedTrails +
                (useV0934VisibleObstacles ? " obstacleArt(barrier/crates/container)=" : " obstacleArt=") + visualBarrier + "/" + visualCone + "/" + visualBin + " gap=" + (Time.time-lastWaveTime).ToString("F2") + "s tram(count/pending/wait)=" + tramCount + "/" + tramPending + "/" + tramWaitWaves + " [V0942P] gateCooldown=" + (lastTramWave>=0?Mathf.Max(0,4-(waves-lastTramWave)):0) + " [V0942S] carts(simit/kestane)=" + simitCartCount + "/" + chestnutCartCount + " pedestrians=" + pedestrianCount + " bank=DISABLED", this);
        }
    }
    /// <summary>
    /// Spawns a wave, then waits a time that shrinks with level and speed but is never below the
    /// reaction time the hazard speed needs.
    /// </summary>
    IEnumerator ObstacleQueue()
    {
        yield return new WaitForSeconds(Mathf.Max(.1f, firstWaveWait));
        while (active && game != null && game.IsRunning)
        {
            // t goes from 0 at level 1 to 1 at level 5 and above.
            SpawnWave(); float t = Mathf.Clamp01((Level - 1f) / 4f);
            float movementSpeed = Mathf.Max(1f, GameManager.WorldSpeedMultiplier);
            // Relief only applies above 1.65x world speed and is capped at 1.35; at 2x speed waits
            // are divided by about 1.21.
            float speedRelief = Mathf.Clamp(movementSpeed / 1.65f, 1f, 1.35f);
            float progressiveMin = Mathf.Lerp(minimumWaveWait, .6f, t);
            float progressiveMax = Mathf.Lerp(maximumWaveWait, .83f, t);
            // At level 1 and 1x speed the range is 0.77 to 1.12 s, times 0.87, which gives about
            // 0.67 to 0.97 s. The upper bound is kept at least 0.1 above the lower one.
            float rawWait = Random.Range(progressiveMin, Mathf.Max(progressiveMin + .1f, progressiveMax)) * .87f / speedRelief;
            // In this one scene every wait is a further 12% shorter.
            if (gameObject.scene.name == "Game_istiklal3d") rawWait *= .88f;
            // V0938: a single-lane session needs some reaction distance too.
            float reactionTravel = (9f / Mathf.Max(1f, baseSpeed * movementSpeed));
            // The result always stays between 0.58 and 1.25 s.
            lastWait = Mathf.Clamp(Mathf.Max(rawWait, reactionTravel), .58f, 1.25f);
            yield return new WaitForSeconds(lastWait);
        }
    }
    void SpawnWave() { SpawnWaveBody(); }
    /// <summary>
    /// Each path that ends a wave, spawned or skipped, increments waves and stamps lastWaveTime, so
    /// wave-count rules advance even when nothing spawns.
    /// </summary>
    void SpawnWaveBody()
    {
        // Without a spawn point or template the wave is counted as skipped and waves is not
        // advanced.
        if (sourcePrefab == null || spawnPoint == null) { skippedWaves++; return; }
        int level = Level; float z = spawnPoint.position.z;
        // V044: A nostalgic single-lane reservation. It compacts/clears coins in
        // the middle lane, but never makes the player sliding into it mandatory.
        if (enableNostalgicTram && !tramPending && waves >= 8 && waves - lastTramWave >= Mathf.Max(12,minimumWavesBetweenTrams))
        { tramPending = true; tramWaitWaves = 0; Debug.Log("[V0942M] TRAM RESERVED wave=" + waves, this); }
        // Because lastTramWave starts at -100, the first tram is reserved at wave 8, and later
        // ones at least max(12, minimumWavesBetweenTrams) waves after the last.
        if (tramPending)
        {
            // Any hazard within 14 units in any lane delays the tram by one wave; tramWaitWaves
            // records how many waves were lost.
            if (HazardNear(-1, z, 14f) || HazardNear(0, z, 14f) || HazardNear(1, z, 14f)) { tramWaitWaves++; skippedWaves++; waves++; lastWaveTime = Time.time; return; }
            // Centre-lane coins within 10 units are removed before the tram spawns there.
            ClearCoinsForGate(0, z, 10f); SpawnNostalgicTram(); lastTramWave = waves; tramPending = false; waves++; lastWaveTime = Time.time; return;
        }
        // No wave spawns within 9 units of the current tram, so nothing crowds the side lanes
        // beside it.
        if (recentTram != null && Mathf.Abs(recentTram.position.z - z) < 9f) { skippedWaves++; waves++; lastWaveTime = Time.time; return; }

        // Marks the three waves after a tram; gates, street props and pedestrians are held back
        // during them.
        bool nearTram = lastTramWave >= 0 && (waves - lastTramWave <= 3);
        // The forced first gate ignores level, so it can appear at level 1 once firstGateWave is
        // reached.
        bool needsFirstGate = firstGateDuringFirstLevel && gateCount == 0 && waves >= firstGateWave;
        bool regularGateReady = level >= 2 && waves - lastGateWave >= wavesBetweenGates &&
                                (gateCount == 0 || Random.value < .55f);
        // Gates always go in the centre lane and need 8 units free of centre-lane hazards.
        bool gateSlotClear = !HazardNear(0, z, 8f);
        if (enableOverheadSlideGate && !nearTram && (needsFirstGate || regularGateReady) && gateSlotClear)
        {
            ClearCoinsForGate(0, z, 5.25f);
            SpawnGate(0); lastGateWave = waves; waves++; lastWaveTime = Time.time; return;
        }
        // Chance per wave is 0.1 + 0.025 x level, for example 0.15 at level 2. Both edge lanes
        // must be free of coins and hazards, which leaves the centre lane as the escape.
        if (enableTwoEdgeWaves && allowTwoEdgeWaves && level >= 2 && waves - lastDoubleWave >= wavesBetweenTwoEdges && Random.value < .1f + .025f * level &&
            !CoinNear(-1, z, coinHazardSeparationZ) && !CoinNear(1, z, coinHazardSeparationZ) && !HazardNear(-1, z, 8f) && !HazardNear(1, z, 8f))
        {
            SpawnClassic(-1, false); SpawnClassic(1, false); twoLaneCount++; lastDoubleWave = waves; waves++; lastWaveTime = Time.time; return;
        }
        // The preferred lane comes from the level director, or from a uniform pick of -1, 0 or 1
        // when none is assigned.
        int preferred = difficulty != null ? difficulty.NextSingleLane() : Random.Range(-1, 2);
        int lane = ChooseLane(preferred, z);
        // 99 means every lane was blocked by a coin or a hazard.
        if (lane == 99)
        {
            for (int p = 0; p < 4; p++)
            {
                // Tries the preferred lane first, then -1, 0 and 1, ignoring coins. The first lane
                // without a nearby hazard has its nearby coins removed so the hazard can take it.
                int candidate = p == 0 ? preferred : p - 2;
                if (candidate < -1 || candidate > 1) continue;
                if (HazardNear(candidate, z, 8f)) continue;
                ClearCoinsForGate(candidate, z, coinHazardSeparationZ + .1f);
                lane = candidate; break;
            }
            if (lane == 99) { skippedWaves++; waves++; lastWaveTime = Time.time; return; }
        }
        // V0942f: street-side obstacles only on empty side lane.
        if (enableStreetSideObstacles && waves >= nextStreetSideWave && !nearTram && !HazardNear(0, z, 10f))
        {
            // Sides alternate: the side opposite the last prop is tried first, then the other one;
            // 99 means both are within 10 units of a hazard.
            int preferSide = -lastStreetSide;
            int chosenSide = HazardNear(preferSide, z, 10f) ? (HazardNear(-preferSide, z, 10f) ? 99 : -preferSide) : preferSide;
            if (chosenSide != 99)
            {
                ClearCoinsForGate(chosenSide, z, coinHazardSeparationZ + .8f);
                if (SpawnStreetSide(chosenSide))
                {
                    lastStreetSide = chosenSide; streetKindCycle++;
                    // The next prop comes at least 4 waves later; if the factory fails, the wave
                    // falls through to pedestrians or a classic obstacle.
                    nextStreetSideWave = waves + Mathf.Max(4, wavesBetweenStreetSideObstacles);
                    waves++; lastWaveTime = Time.time; return;
                }
            }
        }

        // Requires all three lanes clear within 7.5 units, so a pedestrian never shares its span
        // with another hazard.
        if (enablePedestrianObstacles && waves >= nextPedestrianWave && !nearTram && !HazardNear(-1, z, 7.5f) && !HazardNear(0, z, 7.5f) && !HazardNear(1, z, 7.5f))
        {
            // The lane follows the fixed pattern rather than ChooseLane, and its coins are cleared
            // with a slightly larger margin.
            int preferredPedestrianLane = pedestrianLanePattern[pedestrianVariantCycle % pedestrianLanePattern.Length];
            ClearCoinsForGate(preferredPedestrianLane, z, coinHazardSeparationZ + .5f);
            if (SpawnPedestrian(preferredPedestrianLane))
            {
                pedestrianVariantCycle++; nextPedestrianWave = waves + Mathf.Max(5, wavesBetweenPedestrians);
                waves++; lastWaveTime = Time.time; return;
            }
        }
        // A low hurdle is never used on the wave just after a tram. Its chance is 0.23 + 0.035 x
        // (level - 1), for example 0.30 at level 3.
        bool low = !(lastTramWave >= 0 && waves - lastTramWave == 1) && enableLowJumpHurdles && Random.value < .23f + .035f * (level - 1);
        SpawnClassic(lane, low); waves++; lastWaveTime = Time.time;
    }

    /// <summary>
    /// Returns false without counting anything when references are missing or the factory returns
    /// null, so the caller can fall back.
    /// </summary>
    bool SpawnStreetSide(int lane)
    {
        if (spawnPoint == null || player == null || game == null) return false;
        // The kind alternates between the first two StreetKind values as streetKindCycle grows.
        KosanAdamV0942rStreetObstacleFactory.StreetKind kind = (KosanAdamV0942rStreetObstacleFactory.StreetKind)(streetKindCycle % 2);
        // Placed on the ground reference rather than at spawn height.
        Vector3 pos = spawnPoint.position; pos.x += lane * laneSpacing; pos.y = playerGroundY;
        GameObject instance = KosanAdamV0942rStreetObstacleFactory.Create(kind, lane, pos);
        if (instance == null) return false;
        // Every spawned hazard gets a motion component tied to the player, the game and the shared
        // base speed, then energy registration and an entry in hazards.
        KosanAdamV0932HazardMotion moving = instance.AddComponent<KosanAdamV0932HazardMotion>(); moving.Initialize(player, game, baseSpeed);
        RegisterEnergy(instance); hazards.Add(new Hazard { obj = instance.transform, lane = lane });
        obstacles++; standardCount++;
        if (kind == KosanAdamV0942rStreetObstacleFactory.StreetKind.SimitCart) simitCartCount++; else if (kind == KosanAdamV0942rStreetObstacleFactory.StreetKind.ChestnutCart) chestnutCartCount++;
        if (Debug.isDebugBuild) Debug.Log("[V0942S] CART SPAWN kind=" + kind + " side=" + (lane < 0 ? "LEFT" : "RIGHT") + " wave=" + waves + " centerSafe=True counts=" + simitCartCount + "/" + chestnutCartCount + "/" + benchCount, this);
        return true;
    }

    /// <summary>
    /// Street-side and pedestrian state; these are reset in BeginRunInternal.
    /// </summary>
    int streetKindCycle;
    int lastStreetSide;
    int simitCartCount;
    int chestnutCartCount;
    int benchCount;
    int nextPedestrianWave;
    int pedestrianVariantCycle;
    int pedestrianCount;

    /// <summary>
    /// Pedestrians count as standard hazards as well as being counted separately.
    /// </summary>
    bool SpawnPedestrian(int lane)
    {
        if (spawnPoint == null || player == null || game == null) return false;
        Vector3 pos = spawnPoint.position; pos.x += lane * laneSpacing; pos.y = playerGroundY;
        // Cycles through three styles with the same counter that drives the lane pattern.
        KosanAdamV0942sPedestrianFactory.Style style = (KosanAdamV0942sPedestrianFactory.Style)(pedestrianVariantCycle % 3);
        GameObject instance = KosanAdamV0942sPedestrianFactory.Create(style, pos);
        if (instance == null) return false;
        KosanAdamV0932HazardMotion moving = instance.AddComponent<KosanAdamV0932HazardMotion>(); moving.Initialize(player, game, baseSpeed);
        RegisterEnergy(instance); hazards.Add(new Hazard { obj = instance.transform, lane = lane });
        obstacles++; standardCount++; pedestrianCount++;
        if (Debug.isDebugBuild) Debug.Log("[V0942S] PEDESTRIAN SPAWN style=" + style + " lane=" + lane + " wave=" + waves + " escapeRoutes=2 count=" + pedestrianCount, this);
        return true;
    }

    /// <summary>
    /// The tram spawns at the spawn point's x, which is the centre lane, on the ground reference.
    /// </summary>
    void SpawnNostalgicTram()
    {
        if (spawnPoint == null || player == null || game == null) return;
        Vector3 pos = spawnPoint.position; pos.y = playerGroundY;
        GameObject instance = KosanAdamV0942jTramFactory.Create(pos);
        // The scene-specific visual is applied before motion and hit components are added.
        KA10TrackTramVisual.TryApply(instance, game.gameObject.scene);
        KosanAdamV0932HazardMotion moving = instance.AddComponent<KosanAdamV0932HazardMotion>(); moving.Initialize(player, game, baseSpeed);
        // The hit component receives the lane spacing along with the player and game.
        KosanAdamV0942jTramHit hit=instance.AddComponent<KosanAdamV0942jTramHit>(); hit.Initialize(player,game,laneSpacing);
        // Registered as lane 0 and as recentTram, so HazardNear gives it a range of at least 10.
        RegisterEnergy(instance); hazards.Add(new Hazard { obj = instance.transform, lane = 0 });
        recentTram=instance.transform;
        tramCount++; obstacles++;
        if (Debug.isDebugBuild) Debug.Log("[V0942M] TRAM SPAWNED center; escape LEFT/RIGHT; count=" + tramCount + " waitWaves=" + tramWaitWaves + " classic/low/gate=" + standardCount + "/" + lowCount + "/" + gateCount, this);
    }
    /// <summary>
    /// Tries lanes nearest the preferred one first: from -1 the order is -1, 0, 1; from 0 it is 0,
    /// -1, 1; from 1 it is 1, 0, -1. Returns 99 when coins or hazards block all three.
    /// </summary>
    int ChooseLane(int preferred, float z)
    {
        for (int i = 0; i < 3; i++)
        {
            int lane = (preferred == -1 ? i - 1 : (preferred == 0 ? (i == 0 ? 0 : (i == 1 ? -1 : 1)) : 1 - i));
            if (CoinNear(lane, z, coinHazardSeparationZ) || HazardNear(lane, z, 8f)) continue;
            return lane;
        }
        return 99;
    }
    void SpawnClassic(int lane, bool isLow)
    {
        // Low hurdles take their own path, including jump-reward coins.
        if (isLow) { SpawnVisibleLowHurdle(lane); return; }
        Vector3 pos = spawnPoint.position; pos.x += lane * laneSpacing;
        if (useV0934VisibleObstacles)
        {
            int choice = Random.Range(0, 3);
            // Shifting by 1 or 2 modulo 3 always gives a different variant; for example, previous
            // 1 and pick 1 becomes 2 or 0.
            if (varyClassicObstacles && choice == previousSkin) choice = (choice + 1 + Random.Range(0,2)) % 3;
            previousSkin = choice;
            // Takes a pooled object first and builds a new one only when the pool returns none; a
            // null result counts as a skipped wave.
            GameObject pick = RA26PerformanceCoreV1.TakeClassic(choice, pos, gameObject.scene);
            if (pick==null) pick=KosanAdamV0934VisibleObstacleFactory.CreateClassic(choice, pos);
            if (pick == null) { skippedWaves++; return; }
            if (choice == 0) visualBarrier++; else if (choice == 1) visualCone++; else visualBin++;
            var motion = pick.GetComponent<KosanAdamV0932HazardMotion>();
            if (motion == null) motion = pick.AddComponent<KosanAdamV0932HazardMotion>();
            motion.Initialize(player, game, baseSpeed); RegisterEnergy(pick);
            hazards.Add(new Hazard { obj = pick.transform, lane = lane }); obstacles++; standardCount++; return;
        }

        // Older path: clones the template, sets its width, shows one art variant and fits the
        // hitbox to the visible art.
        GameObject go = Instantiate(sourcePrefab, pos, Quaternion.identity);
        Vector3 scale = go.transform.localScale; scale.x = obstacleWidth;
        if (isLow) scale.y = Mathf.Min(0.78f, scale.y);
        go.transform.localScale = scale;
        var skin = go.GetComponent<KosanAdamV07ObstacleSkin>();
        if (skin != null && skin.visuals != null && skin.visuals.Length >= 3)
        {
            int activeVisual = isLow ? 1 : Random.Range(0, 3);
            if (!isLow && varyClassicObstacles && activeVisual == previousSkin) activeVisual = (activeVisual + 1 + Random.Range(0, 2)) % 3;
            previousSkin = activeVisual;
            for (int i = 0; i < skin.visuals.Length; i++) if (skin.visuals[i] != null) skin.visuals[i].SetActive(i == activeVisual);
            if (activeVisual == 0) visualBarrier++; else if (activeVisual == 1) visualCone++; else visualBin++;
        }
        // The hitbox is fitted after the visuals are switched, so it matches the variant that is
        // showing.
        var hitbox = go.GetComponent<KosanAdamV093VisibleHitbox>(); if (hitbox == null) hitbox = go.AddComponent<KosanAdamV093VisibleHitbox>(); hitbox.FitToVisibleArt();
        var moving = go.GetComponent<KosanAdamV0932HazardMotion>(); if (moving == null) moving = go.AddComponent<KosanAdamV0932HazardMotion>();
        moving.Initialize(player, game, baseSpeed); RegisterEnergy(go);
        hazards.Add(new Hazard { obj = go.transform, lane = lane }); obstacles++;
        if (isLow) { lowCount++; SpawnLowHurdleJumpRewards(go, lane); }
        else standardCount++;
    }
    /// <summary>
    /// Builds the low hurdle from the pool or factory when visible obstacles are on; otherwise
    /// builds a red and yellow trigger barrier from cubes.
    /// </summary>
    void SpawnVisibleLowHurdle(int lane)
    {
        EnsureGateMaterials();
        Vector3 p = spawnPoint.position; p.x += lane * laneSpacing;
        if (useV0934VisibleObstacles)
        {
            // Index 3 selects the low-hurdle type from the pool; classic variants use 0 to 2.
            GameObject low = RA26PerformanceCoreV1.TakeClassic(3, p, gameObject.scene);
            if (low == null) low = KosanAdamV0934VisibleObstacleFactory.CreateLow(p);
            if (low == null) { skippedWaves++; return; }
            var motion = low.GetComponent<KosanAdamV0932HazardMotion>(); if (motion == null) motion = low.AddComponent<KosanAdamV0932HazardMotion>();
            motion.Initialize(player, game, baseSpeed); RegisterEnergy(low); hazards.Add(new Hazard { obj = low.transform, lane = lane }); obstacles++; lowCount++; SpawnLowHurdleJumpRewards(low, lane); return;
        }

        GameObject hurdle = new GameObject("V0932A_Alcak_Sarili_Bariyer");
        hurdle.tag = "Obstacle"; hurdle.transform.position = p;
        // The trigger sits 0.25 below the pivot and is 0.52 tall, matching the body piece below
        // it.
        BoxCollider col = hurdle.AddComponent<BoxCollider>(); col.isTrigger = true;
        col.center = new Vector3(0f, -.25f, 0f); col.size = new Vector3(1.32f, .52f, .67f);
        Piece(hurdle.transform, "Kirmizi_Bariyer_Govde", new Vector3(0, -.24f, 0), new Vector3(1.32f, .52f, .62f), gateMetal);
        Piece(hurdle.transform, "Sari_Ust_Serit", new Vector3(0, .045f, -.01f), new Vector3(1.35f, .11f, .66f), gateStripe);
        hurdle.AddComponent<KosanAdamV0932HazardMotion>().Initialize(player, game, baseSpeed); RegisterEnergy(hurdle);
        hazards.Add(new Hazard { obj = hurdle.transform, lane = lane }); obstacles++; lowCount++; SpawnLowHurdleJumpRewards(hurdle, lane);
    }
    /// <summary>
    /// Links the obstacle's pass component to the energy system; when energy is missing or
    /// disabled, an existing pass component is turned off instead.
    /// </summary>
    void RegisterEnergy(GameObject instance)
    {
        KosanAdamV08ObstaclePass pass = instance.GetComponent<KosanAdamV08ObstaclePass>();
        if (energy == null || !energy.enabled) { if (pass != null) pass.enabled = false; return; }
        if (pass == null) pass = instance.AddComponent<KosanAdamV08ObstaclePass>();
        pass.Initialize(energy, player); pass.enabled = true;
    }
    void SpawnLowHurdleJumpRewards(GameObject hurdle, int lane)
    {
        // About 85% of low hurdles get reward coins.
        if (coinsModule == null || Random.value > 0.85f) return;
        float x = hurdle.transform.position.x, baseZ = hurdle.transform.position.z;
        for (int i=0;i<jumpRewardOffsets.Length;i++)
        {
            // For a hurdle at z 40 the coins go at 35, 38, 42 and 45; a slot is skipped when it is
            // within 1.5 of a coin or 1.0 of a hazard in that lane.
            float z = baseZ + jumpRewardOffsets[i]; if (CoinNear(lane,z,1.5f) || HazardNear(lane,z,1.0f)) continue;
            // The coin two units past the hurdle is the big one.
            bool big = i == 2;
            Vector3 at = new Vector3(x, playerGroundY + jumpRewardHeights[i], z);
            // Coins higher than 0.55 are spawned as jump coins.
            Transform token = jumpRewardHeights[i] > .55f ? coinsModule.SpawnRescueJumpCoin(at, baseSpeed, big) : coinsModule.SpawnRescueCoin(at, baseSpeed, big);
            if (token == null) continue; ReserveCoin(token, lane);
            if (big) bigCoins++; else normalCoins++; jumpRewardCoins++;
        }
    }
    /// <summary>
    /// Removes tracked coins in one lane within radius of z, and drops dead reservations along the
    /// way.
    /// </summary>
    void ClearCoinsForGate(int lane, float z, float radius)
    {
        for (int i=reservedCoins.Count-1;i>=0;i--)
        {
            var r = reservedCoins[i]; if (!CoinReserveLive(r)) { reservedCoins.RemoveAt(i); continue; }
            if (r.lane != lane || Mathf.Abs(r.obj.position.z - z) >= radius) continue;
            // Coins with a component are released through their own pool call; bare tokens are
            // destroyed.
            if (r.coin != null) r.coin.ReleaseNow(); else Destroy(r.obj.gameObject);
            reservedCoins.RemoveAt(i);
        }
    }
    /// <summary>
    /// Builds a centre overhead gate from cube pieces. Its trigger spans roughly 0.56 to 1.04 above
    /// the ground, so the player must slide under it.
    /// </summary>
    void SpawnGate(int lane)
    {
        EnsureGateMaterials();
        Vector3 p = spawnPoint.position; p.x += lane * laneSpacing; p.y = playerGroundY;
        GameObject gate = new GameObject("V0933_KAYARAK_GECIS_ODULLU"); gate.transform.position = p;
        var trigger = gate.AddComponent<BoxCollider>(); trigger.isTrigger = true;
        trigger.center = new Vector3(0f,.8f,0f); trigger.size = new Vector3(1.65f,.48f,.72f);
        gate.AddComponent<KosanAdamV0932OverheadGate>().Initialize(game, player, baseSpeed);
        Piece(gate.transform, "KIRMIZI_UST_KIRIS", new Vector3(0f, .82f, 0), new Vector3(2.25f,.46f,.78f), gateMetal);
        Piece(gate.transform, "SARI_UYARI_ORTA_BANT", new Vector3(0f,.84f,-.408f), new Vector3(2.20f,.17f,.045f), gateStripe);
        Piece(gate.transform, "SOL_DIS_DIREK", new Vector3(-1.15f,-.12f,0), new Vector3(.18f,1.50f,.48f), gatePanel);
        Piece(gate.transform, "SAG_DIS_DIREK", new Vector3(1.15f,-.12f,0), new Vector3(.18f,1.50f,.48f), gatePanel);
        Piece(gate.transform, "KIRMIZI_TAVAN_TABELA", new Vector3(0f,1.12f,0), new Vector3(1.54f,.16f,.44f), gateMetal);
        // Marked overhead, so OnGUI shows the slide warning while it is ahead of the player.
        RegisterEnergy(gate); hazards.Add(new Hazard { obj = gate.transform, lane = lane, overhead = true }); obstacles++; gateCount++;
        if (grantSlideCoins) SpawnSlideGateCoins(lane, p);
        if (Debug.isDebugBuild) Debug.Log("[V0933] GECIT_URETILDI: acik alt gecit; orta seritte KAY / Down / S, altin=" + gateCoinsSpawned, this);
    }
    /// <summary>
    /// Places a row of coins at slide height under the gate, centred on its z.
    /// </summary>
    void SpawnSlideGateCoins(int lane, Vector3 at)
    {
        if (coinsModule == null) return;
        int count = Mathf.Clamp(gateCoinCount, 2, 6); float spacing = Mathf.Max(.5f, gateCoinSpacing);
        for (int i=0;i<count;i++)
        {
            // With 4 coins and 1.35 spacing the offsets are -2.03, -0.68, 0.68 and 2.03, and index
            // 2 is big.
            float z = (i - (count - 1) * .5f) * spacing; bool big = i == count / 2;
            Vector3 worldPoint = new Vector3(at.x, playerGroundY + .48f, at.z + z);
            Transform token = coinsModule.SpawnRescueCoin(worldPoint, baseSpeed, big);
            if (token == null) continue;
            var coin = token.GetComponent<KosanAdamV085Coin>();
            // These coins are set to be collectable only while sliding.
            if (coin != null) { coin.AllowSlideAssist = true; coin.RequireSlideForPickup = true; }
            ReserveCoin(token, lane);
            gateCoinsSpawned++; if (big) bigCoins++; else normalCoins++;
        }
    }
    /// <summary>
    /// Uses URP Lit when it is found and Standard otherwise; only gateMetal is checked, since all
    /// three materials are created together.
    /// </summary>
    static void EnsureGateMaterials()
    {
        if (gateMetal != null) return;
        Shader shader = Shader.Find("Universal Render Pipeline/Lit"); if (shader == null) shader = Shader.Find("Standard");
        gateMetal = new Material(shader) { color = new Color(.78f, .18f, .14f) };
        gateStripe = new Material(shader) { color = new Color(.98f, .68f, .11f) };
        gatePanel = new Material(shader) { color = new Color(.23f, .30f, .36f) };
    }
    /// <summary>
    /// Adds a cube child with local position and scale and the shared material.
    /// </summary>
    static void Piece(Transform parent, string name, Vector3 pos, Vector3 scale, Material mat)
    {
        GameObject p = GameObject.CreatePrimitive(PrimitiveType.Cube); p.name = name; p.transform.SetParent(parent, false);
        p.transform.localPosition = pos; p.transform.localScale = scale;
        // The cube's collider is removed, so only the parent's trigger detects hits.
        Collider visualCollider = p.GetComponent<Collider>(); if (visualCollider != null) Destroy(visualCollider);
        Renderer r = p.GetComponent<Renderer>(); if (r != null) r.sharedMaterial = mat;
    }
    /// <summary>
    /// First trail after 0.65 s, then one every coinTrailWait seconds, at least 0.9.
    /// </summary>
    IEnumerator CoinQueue()
    {
        yield return new WaitForSeconds(.65f);
        while (active && game != null && game.IsRunning) { SpawnCoinTrail(); yield return new WaitForSeconds(Mathf.Max(.9f, coinTrailWait)); }
    }
    void SpawnCoinTrail() { SpawnCoinTrailBody(); }
    /// <summary>
    /// Chooses a trail shape and then a safe start lane. If none fits, it tries Straight and then a
    /// single jackpot coin before counting the trail as skipped.
    /// </summary>
    void SpawnCoinTrailBody()
    {
        if (coinsModule == null || spawnPoint == null || player == null) { skippedTrails++; return; }
        trailCounter++;
        Trail kind;
        // With the default of 4 the order is Straight, JumpArc, Slalom from level 2 (Straight at
        // level 1), Jackpot, Straight, Slalom, and so on. Jackpot takes priority over the others.
        if (guaranteedBigCoinEveryTrails > 0 && trailCounter % guaranteedBigCoinEveryTrails == 0) kind = Trail.Jackpot;
        else if (Level >= 2 && allowSlalom && trailCounter % 3 == 0) kind = Trail.Slalom;
        else if (allowJumpArcs && trailCounter % 2 == 0) kind = Trail.JumpArc;
        else kind = Trail.Straight;
        // Slalom uses 6 coins, JumpArc and Jackpot use 3, and Straight uses coinsPerTrail clamped
        // to 3 to 6.
        int count = kind == Trail.Slalom ? 6 : (kind == Trail.JumpArc || kind == Trail.Jackpot ? 3 : Mathf.Clamp(coinsPerTrail, 3, 6));
        float gap = kind == Trail.Slalom ? 3.35f : (kind == Trail.JumpArc ? 1.8f : Mathf.Max(1.8f, coinGapMeters));
        float z0 = spawnPoint.position.z + 1.8f;
        // 99 marks "no start lane found yet"; chosenDir only matters for Slalom.
        int start = Random.Range(-1, 2); int chosenStart = 99, chosenDir = 1;
        for (int kindGuard = 0; kindGuard < 3 && chosenStart == 99; kindGuard++)
        {
            // On the fallback passes, count and gap keep the values from the first kind; only the
            // third pass changes count, to 1.
            if (kindGuard == 1) kind = Trail.Straight;
            if (kindGuard == 2) { kind = Trail.Jackpot; count = 1; }
            for (int i=0;i<3;i++)
            {
                // Starts at the random lane and wraps through the others: from 0 it tries 0, 1,
                // -1.
                int candidateStart = ((start + i + 1) % 3) - 1;
                // Edge lanes always slalom inward; from the centre lane the direction is random.
                int dir = candidateStart == -1 ? 1 : (candidateStart == 1 ? -1 : (Random.value < .5f ? -1 : 1));
                if (!PatternIsSafe(candidateStart, dir, z0, count, gap, kind)) continue;
                chosenStart = candidateStart; chosenDir = dir; break;
            }
        }
        if (chosenStart == 99) { skippedTrails++; return; }
        if (kind == Trail.Slalom) slalomTrails++; if (kind == Trail.Straight) straightTrails++;
        for (int i=0;i<count;i++)
        {
            int lane = PatternLane(chosenStart, chosenDir, i, count, kind);
            float z = z0 + i * gap;
            // A JumpArc lifts its middle coin to 1.12 and the others to 0.62; other trails sit at
            // 0.48.
            float h = kind == Trail.JumpArc ? (i == 1 ? 1.12f : .62f) : .48f;
            // A Jackpot makes only its middle coin big (index 1 of 3, or 0 of 1); other trails
            // roll largeCoinChance per coin.
            bool big = (kind == Trail.Jackpot && i == count / 2) || (kind != Trail.Jackpot && Random.value < largeCoinChance);
            Vector3 at = new Vector3(spawnPoint.position.x + lane * laneSpacing, playerGroundY + h, z);
            // Coins higher than 0.55 are jump coins and count toward jumpArcCoins.
            Transform token = h > .55f ? coinsModule.SpawnRescueJumpCoin(at, baseSpeed, big) : coinsModule.SpawnRescueCoin(at, baseSpeed, big);
            if (token == null) continue; ReserveCoin(token, lane);
            if (big) bigCoins++; else normalCoins++; if (h > .55f) jumpArcCoins++;
        }
    }
    /// <summary>
    /// Slalom keeps the first half in the start lane and puts the rest one lane over, clamped to
    /// the road; a 6-coin slalom from -1 to the right uses -1, -1, -1, 0, 0, 0.
    /// </summary>
    static int PatternLane(int start, int dir, int index, int count, Trail kind)
    {
        if (kind != Trail.Slalom || index < count / 2) return start;
        return Mathf.Clamp(start + dir, -1, 1);
    }
    /// <summary>
    /// Checks every coin position against hazards (coinHazardSeparationZ) and other coins
    /// (coinCoinSeparationZ) in its lane.
    /// </summary>
    bool PatternIsSafe(int start, int dir, float z, int count, float gap, Trail kind)
    {
        for (int i=0;i<count;i++)
        {
            int lane = PatternLane(start, dir, i, count, kind); float at = z + gap * i;
            if (HazardNear(lane,at,coinHazardSeparationZ) || CoinNear(lane,at,coinCoinSeparationZ)) return false;
        }
        return true;
    }
    /// <summary>
    /// Checks only the same lane and only live hazards; the current tram always counts within at
    /// least 10 units.
    /// </summary>
    bool HazardNear(int lane, float z, float range)
    {
        for (int i=0;i<hazards.Count;i++) if (hazards[i].obj != null && hazards[i].lane == lane)
        { float minimum = hazards[i].obj == recentTram ? Mathf.Max(range, 10f) : range; if (Mathf.Abs(hazards[i].obj.position.z - z) < minimum) return true; }
        return false;
    }
    /// <summary>
    /// Only live reservations count, so collected or recycled coins never block spawning.
    /// </summary>
    bool CoinNear(int lane, float z, float range)
    {
        for (int i=0;i<reservedCoins.Count;i++) if (CoinReserveLive(reservedCoins[i]) && reservedCoins[i].lane == lane && Mathf.Abs(reservedCoins[i].obj.position.z - z) < range) return true;
        return false;
    }
    void OnGUI()
    {
        if (!Application.isPlaying || !active || game == null || !game.IsRunning) return;
        bool gateAhead = false;
        foreach (Hazard h in hazards)
            if (h.overhead && h.obj != null && h.obj.position.z > player.position.z &&
                h.obj.position.z - player.position.z < 24f) { gateAhead = true; break; }
        // Shows the slide banner while any overhead gate is between 0 and 24 units ahead of the
        // player.
        if (gateAhead)
        {
            float width = Mathf.Min(380f, Screen.width * .8f);
            GUI.Box(new Rect((Screen.width - width) / 2f, Screen.height * .23f, width, 45f),
                    "UST GECIT  |  ASAGI KAYDIR  (PC: DOWN / S)");
        }
        // The panel needs showDiagnostics, and on mobile it also needs showDiagnosticsOnMobile.
        if (!showDiagnostics || (Application.isMobilePlatform && !showDiagnosticsOnMobile)) return;
        GUI.Box(new Rect(10, Screen.height - 144f, 390f, 132f), "V0932: URETIM / DENGE");
        GUI.Label(new Rect(18, Screen.height - 125f, 370f, 21f), "Seviye " + Level + "  Dalga " + waves + "  Engel " + obstacles + "  Gecen " + reached);
        GUI.Label(new Rect(18, Screen.height - 103f, 370f, 21f), "Normal " + standardCount + "  Alcak " + lowCount + "  Cift " + twoLaneCount + "  Gecit " + gateCount);
        GUI.Label(new Rect(18, Screen.height - 81f, 370f, 21f), "Altin " + (normalCoins+bigCoins) + " / Buyuk " + bigCoins + " / Ziplama " + jumpRewardCoins);
        GUI.Label(new Rect(18, Screen.height - 59f, 370f, 21f), "Hava " + jumpArcCoins + " / Slalom " + slalomTrails + " / Gecit altini " + gateCoinsSpawned);
        GUI.Label(new Rect(18, Screen.height - 37f, 370f, 21f), "Atlanan " + skippedWaves + "/" + skippedTrails + " | Ara " + lastWait.ToString("F2") + " s | F9");
    }
}
