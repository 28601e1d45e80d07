/*
 * Plays extra cues during a run: a sound when a slide starts, a cinematic sound on every Nth jump,
 * and tram bells as a tram comes closer. Update compares the runner's state with the previous
 * frame to find edges, and resets all tracking, stopping both sources, when the run stops. Tram
 * scans run every 0.2 s of GameManager.Rc4Clock. Each scan picks the nearest tram in a window
 * ahead of the player and rings a far bell and then a near bell, at most once each per tram
 * instance. Gain is each cue's own gain multiplied by the music component's effects setting and by
 * KosanAdamV087Audio.effectsVolume. FindReferences is retried while the manager, runner or camera
 * focus is missing.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0942tAudioCues : MonoBehaviour
{
    [Header("V0942t - original sound effects")]
    public AudioClip slideClip;
    public AudioClip cinematicClip;
    public AudioClip tramBellClip;

    [Header("Mixer levels (also multiplied by OYUN EFEKTLERI setting)")]
    [Range(0f, 1f)] public float slideGain = 0.56f;
    [Range(0f, 1f)] public float cinematicGain = 0.43f;
    [Range(0f, 1f)] public float bellFarGain = 0.24f;
    [Range(0f, 1f)] public float bellNearGain = 0.63f;
    [Range(15f, 65f)] public float farBellDistance = 39f;
    [Range(8f, 40f)] public float nearBellDistance = 21f;
    [Header("Diagnostics")]
    public bool logAudioEvents = true;

    GameManager manager;
    PlayerController runner;
    KosanAdamV090Music music;
    KosanAdamV087Audio legacyEffects;
    KosanAdamV0933CameraFocus focus;
    AudioSource effectsSource;
    AudioSource tramSource;

    bool runningBefore;
    /// <summary>
    /// Starts true so no takeoff is counted before real state is read; Start overwrites it.
    /// </summary>
    bool groundedBefore = true;
    bool slidingBefore;
    /// <summary>
    /// Takeoffs in the current run, used for the every-Nth-jump test; reset at run start and stop.
    /// </summary>
    int jumpCount;
    float nextTramScan;
    /// <summary>
    /// Instance ID of the tram whose bell flags are being tracked; 0 after a run stops.
    /// </summary>
    int currentTramId;
    bool farBellPlayed;
    bool nearBellPlayed;

    void Awake()
    {
        manager = GetComponent<GameManager>();
        music = GetComponent<KosanAdamV090Music>();
        legacyEffects = GetComponent<KosanAdamV087Audio>();
        effectsSource = gameObject.AddComponent<AudioSource>();
        tramSource = gameObject.AddComponent<AudioSource>();
        Configure(effectsSource);
        Configure(tramSource);
        // Lower priority numbers win in Unity, so the tram source (110) outranks the effects
        // source (115) when voices run short.
        effectsSource.priority = 115;
        tramSource.priority = 110;
    }

    static void Configure(AudioSource a)
    {
        a.playOnAwake = false;
        a.loop = false;
        a.spatialBlend = 0f;
        a.dopplerLevel = 0f;
        a.volume = 1f;
    }

    void Start()
    {
        FindReferences();
        // With no runner, grounded is assumed so that no takeoff is counted.
        groundedBefore = runner == null || runner.IsGrounded;
    }

    void FindReferences()
    {
        if (manager == null) manager = GetComponent<GameManager>();
        if (runner == null && manager != null && manager.player != null)
            runner = manager.player.GetComponent<PlayerController>();
        if (music == null) music = GetComponent<KosanAdamV090Music>();
        if (legacyEffects == null) legacyEffects = GetComponent<KosanAdamV087Audio>();
        if (focus == null)
        {
            Camera cam = Camera.main;
            if (cam != null) focus = cam.GetComponent<KosanAdamV0933CameraFocus>();
            if (focus == null) focus = FindFirstObjectByType<KosanAdamV0933CameraFocus>();
        }
    }

    float EffectVolume()
    {
        float musicLevel = music == null ? 1f : music.EffectsVolume;
        float legacyLevel = legacyEffects == null ? 1f : legacyEffects.effectsVolume;
        // Both levels multiply, so 0.8 music effects × 0.75 legacy gives 0.6.
        return Mathf.Clamp01(musicLevel) * Mathf.Clamp01(legacyLevel);
    }

    void Play(AudioSource source, AudioClip clip, float gain)
    {
        if (source == null || clip == null) return;
        source.PlayOneShot(clip, Mathf.Clamp01(gain) * EffectVolume());
    }

    void Update()
    {
        // While paused nothing updates, so edges after unpausing are compared with the state from
        // before the pause.
        if (GameManager.Rc4Paused) return;
        if (manager == null || runner == null) FindReferences();
        if (manager == null || runner == null) return;
        // Sources are stopped only on the frame the run ends. The counters and bell flags are
        // cleared every stopped frame, so the next run starts fresh.
        if (!manager.IsRunning)
        {
            if (runningBefore)
            {
                if (effectsSource != null) effectsSource.Stop();
                if (tramSource != null) tramSource.Stop();
            }
            runningBefore = false;
            slidingBefore = false;
            groundedBefore = runner.IsGrounded;
            jumpCount = 0;
            currentTramId = 0;
            farBellPlayed = nearBellPlayed = false;
            return;
        }
        // On the first running frame the current slide and ground state is recorded, so a state
        // already present at the start is not heard as a new edge. nextTramScan 0 lets a scan run
        // as soon as Rc4Clock is not negative.
        if (!runningBefore)
        {
            runningBefore = true;
            groundedBefore = runner.IsGrounded;
            slidingBefore = runner.IsSliding;
            jumpCount = 0;
            nextTramScan = 0f;
        }

        bool sliding = runner.IsSliding;
        if (sliding && !slidingBefore)
        {
            Play(effectsSource, slideClip, slideGain);
            if (logAudioEvents) Debug.Log("[V0942T] SLIDE one-shot", this);
        }
        slidingBefore = sliding;

        bool grounded = runner.IsGrounded;
        // A takeoff is grounded last frame, airborne now and not sliding.
        if (groundedBefore && !grounded && !sliding)
        {
            jumpCount++;
            if (focus == null) FindReferences();
            // The interval falls back to 4, but the cue also requires a focus that is enabled with
            // enableOccasionalJumpOrbit on. Without a focus no cinematic sound plays. With
            // everyNthJump 3 it sounds on jumps 3, 6 and 9.
            int interval = focus != null ? focus.everyNthJump : 4;
            if (focus != null && focus.enabled && focus.enableOccasionalJumpOrbit && interval > 0 && jumpCount % interval == 0)
            {
                Play(effectsSource, cinematicClip, cinematicGain);
                if (logAudioEvents) Debug.Log("[V0942T] CINEMATIC AUDIO jump=" + jumpCount, this);
            }
        }
        groundedBefore = grounded;

        if (GameManager.Rc4Clock >= nextTramScan)
        {
            nextTramScan = GameManager.Rc4Clock + 0.2f;
            TrackApproachingTram();
        }
    }

    /// <summary>
    /// Nearest tram by z gap, from 5 units behind to 90 ahead, so bestDistance can be negative.
    /// </summary>
    void TrackApproachingTram()
    {
        KosanAdamV0942jTramHit best = null;
        float bestDistance = float.MaxValue;
        float playerZ = runner.transform.position.z;
        int count = KosanAdamV0942jTramHit.ActiveTramCount;
        for (int i = 0; i < count; i++)
        {
            KosanAdamV0942jTramHit candidate = KosanAdamV0942jTramHit.GetActiveTram(i);
            if (candidate == null || !candidate.isActiveAndEnabled) continue;
            float distance = candidate.transform.position.z - playerZ;
            if (distance < -5f || distance > 90f) continue;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = candidate;
            }
        }
        if (best == null) return;
        // A different nearest tram resets both flags, so each tram instance gets its own bells.
        int id = best.GetInstanceID();
        if (id != currentTramId)
        {
            currentTramId = id;
            farBellPlayed = false;
            nearBellPlayed = false;
        }
        // Keeps the thresholds at least 5 apart. With 39 and 21 they stay 39 and 21. With far 20
        // and near 30, far becomes 35 and near becomes 30.
        float farThreshold = Mathf.Max(farBellDistance, nearBellDistance + 5f);
        float nearThreshold = Mathf.Min(nearBellDistance, farThreshold - 5f);
        if (bestDistance <= farThreshold && !farBellPlayed)
        {
            farBellPlayed = true;
            // A tram first seen already inside the near threshold rings once at near gain and
            // marks the near bell played, so it is not rung twice.
            Play(tramSource, tramBellClip, bestDistance <= nearThreshold ? bellNearGain : bellFarGain);
            if (bestDistance <= nearThreshold) nearBellPlayed = true;
            if (logAudioEvents) Debug.Log("[V0942T] TRAM BELL FAR distance=" + bestDistance.ToString("F1"), this);
        }
        // Otherwise the near bell rings later, on the first scan at or inside the near threshold.
        if (bestDistance <= nearThreshold && !nearBellPlayed)
        {
            nearBellPlayed = true;
            Play(tramSource, tramBellClip, bellNearGain);
            if (logAudioEvents) Debug.Log("[V0942T] TRAM BELL NEAR distance=" + bestDistance.ToString("F1"), this);
        }
    }

    void OnDestroy()
    {
        // Removes the two sources this component added in Awake.
        if (effectsSource != null) Destroy(effectsSource);
        if (tramSource != null) Destroy(tramSource);
    }
}
