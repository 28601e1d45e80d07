/*
 * Plays one-shot gameplay sound effects through one 2D AudioSource added in Awake, either on
 * request from callers (jump, land, sidestep, coin) or by watching game state every frame. Update
 * detects when GameManager.IsRunning switches on and off, rings the collision clip when a run
 * ends, plays turbo when boosting begins, and paces footsteps while grounded, shortening the step
 * interval as world speed rises. Every sound passes through Play, which multiplies the call's
 * volume by effectsVolume (except for footsteps) and by the music component's EffectsVolume when
 * one is present. Footsteps need the PlayerController found in Start.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV087Audio : MonoBehaviour
{
    [Header("V0.8.7 SFX - WAV files assigned by Setup")]
    public AudioClip jump;
    public AudioClip land;
    public AudioClip coin;
    public AudioClip bigCoin;
    public AudioClip collision;
    public AudioClip turbo;
    public AudioClip sidestep;
    public AudioClip footstep;

    [Header("Volume")]
    [Range(0f, 1f)] public float effectsVolume = 0.75f;
    [Range(0f, 1f)] public float footstepsVolume = 0.13f;

    /// <summary>
    /// Created in Awake and shared by every effect; PlayOneShot lets overlapping clips mix on it.
    /// </summary>
    AudioSource source;
    GameManager manager;
    PlayerController player;
    KosanAdamV08EnergySystem energy;
    KosanAdamV090Music v090Music;
    /// <summary>
    /// Seconds left until the next footstep.
    /// </summary>
    float footstepCountdown;
    bool wasRunning;
    bool wasBoosting;

    void Awake()
    {
        manager = GetComponent<GameManager>();
        energy = GetComponent<KosanAdamV08EnergySystem>();
        v090Music = GetComponent<KosanAdamV090Music>();
        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        source.spatialBlend = 0f;
        source.volume = 1f;
        source.dopplerLevel = 0f;
    }

    void Start()
    {
        // If the manager or its player is missing, player stays null and Update skips footsteps
        // from then on.
        if (manager != null && manager.player != null) player = manager.player.GetComponent<PlayerController>();
    }

    void Update()
    {
        if (manager == null) return;
        bool running = manager.IsRunning;
        if (running && !wasRunning)
        {
            // When a run starts, the first step is delayed by 0.18 s, and clearing wasBoosting
            // means a boost already active at that moment still plays turbo.
            footstepCountdown = 0.18f;
            wasBoosting = false;
        }
        else if (!running && wasRunning) Play(collision, 0.95f);
        wasRunning = running;
        // While stopped, wasBoosting is held false so the next boost after a restart counts as
        // new.
        if (!running) { wasBoosting = false; return; }

        bool boosting = energy != null && energy.IsBoosting;
        if (boosting && !wasBoosting) Play(turbo, 0.9f);
        wasBoosting = boosting;

        if (player == null || footstep == null) return;
        if (!player.IsGrounded)
        {
            // While airborne the countdown is kept at 0.15 s or more, so a step does not sound the
            // instant the player lands; for example, -0.02 becomes 0.15.
            footstepCountdown = Mathf.Max(footstepCountdown, 0.15f);
            return;
        }
        footstepCountdown -= Time.deltaTime;
        if (footstepCountdown > 0f) return;
        // Footsteps bypass effectsVolume; only footstepsVolume and the music component's effects
        // level scale them.
        Play(footstep, footstepsVolume, true);
        // Interval is 0.39 s divided by world speed, clamped to 0.17-0.39: multiplier 1 gives
        // 0.39, 1.5 gives 0.26, 3 gives 0.13 and is raised to 0.17. Values below 1 count as 1.
        footstepCountdown = Mathf.Clamp(0.39f / Mathf.Max(1f, GameManager.WorldSpeedMultiplier), 0.17f, 0.39f);
    }

    public void PlayJump() { Play(jump, 0.75f); }
    public void PlayLand() { Play(land, 0.55f); }
    public void PlaySidestep() { Play(sidestep, 0.55f); }
    /// <summary>
    /// Returns false when the chosen clip or the source is missing, so the caller can tell that
    /// nothing was played.
    /// </summary>
    public bool PlayCoin(bool large)
    {
        AudioClip clip = large ? bigCoin : coin;
        if (clip == null || source == null) return false;
        Play(clip, large ? 0.94f : 0.7f);
        return true;
    }

    void Play(AudioClip clip, float volume, bool ignoreEffectsVolume = false)
    {
        if (source == null || clip == null) return;
        float master = v090Music != null ? v090Music.EffectsVolume : 1f;
        // Example: 0.75 × effectsVolume 0.75 × master 0.8 = 0.45. The result is clamped to 0-1.
        source.PlayOneShot(clip, Mathf.Clamp01(volume * (ignoreEffectsVolume ? 1f : effectsVolume) * master));
    }
}
