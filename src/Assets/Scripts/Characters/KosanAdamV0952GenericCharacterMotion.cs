/*
 * Drives an Animator by state name. Each state is played only if HasState finds it under the Base
 * Layer, so missing states are skipped silently. It initializes one frame after enable. Update
 * reacts to changes in the running, sliding and grounded flags. In the menu it plays Dance, or
 * Idle if there is no Dance, and re-checks every 0.25 s of real time to return there if another
 * state takes over. Stopping after running latches a hit until re-enable. LateUpdate sets only the
 * visual's local rotation, and OnDisable restores its animator settings.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Animation bridge for a generic character. It rotates only the visual model;
/// this component never rotates the root.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(1700)]
public sealed class KosanAdamV0952GenericCharacterMotion : MonoBehaviour
{
    public Animator visual;
    /// <summary>
    /// Crossfade length in seconds. Negative values are treated as 0.
    /// </summary>
    public float blendSeconds = 0.11f;

    GameManager game;
    PlayerController player;
    Coroutine boot;
    /// <summary>
    /// hadMenu remembers whether the previous frame was in the menu, so the first menu frame always
    /// plays the menu state.
    /// </summary>
    bool ready, wasRunning, wasSliding, wasGrounded, hit, hadMenu;
    /// <summary>
    /// Unscaled time of the next allowed menu poll.
    /// </summary>
    float pollAt;

    void Awake() { Resolve(); }
    void OnEnable()
    {
        ready = wasRunning = wasSliding = hit = hadMenu = false;
        if (boot != null) StopCoroutine(boot);
        boot = StartCoroutine(Initialize());
    }
    void Resolve()
    {
        if (!visual) visual = GetComponentInChildren<Animator>(true);
        if (!player) player = GetComponentInParent<PlayerController>();
        if (!game) game = FindFirstObjectByType<GameManager>();
        if (visual) visual.applyRootMotion = false;
    }
    IEnumerator Initialize()
    {
        yield return null;
        Resolve();
        // A runtime controller is also required, since HasState and the crossfades need one.
        if (!game || !player || !visual || !visual.runtimeAnimatorController)
        {
            Debug.LogError("[KA0952] Generic character driver references missing", this);
            boot = null;
            yield break;
        }
        visual.enabled = true;
        visual.applyRootMotion = false;
        visual.speed = 1f;
        visual.updateMode = AnimatorUpdateMode.Normal;
        if (game.IsRunning) Play("Run"); else Play(MenuState());
        wasRunning = game.IsRunning;
        wasSliding = player.IsSliding;
        wasGrounded = player.IsGrounded;
        ready = true;
        boot = null;
    }
    /// <summary>
    /// Looks up the full path under the Base Layer on layer 0. Returns false when there is no
    /// animator.
    /// </summary>
    bool Has(string state) { return visual && visual.HasState(0, Animator.StringToHash("Base Layer." + state)); }
    string MenuState()
    {
        return Has("Dance") ? "Dance" : "Idle";
    }
    void Play(string state)
    {
        if (!Has(state)) return;
        // Fixed-time crossfade that starts the target at normalized time 0.
        visual.CrossFadeInFixedTime(state, Mathf.Max(0f, blendSeconds), 0, 0f);
    }

    void Update()
    {
        if (!ready || !game || !player || !visual || hit) return;
        bool running = game.IsRunning;
        bool sliding = running && player.IsSliding;
        bool grounded = player.IsGrounded;
        bool menu = !running && game.playButton && game.playButton.activeInHierarchy;

        if (wasRunning && !running)
        {
            hit = true;
            // Unscaled time keeps the hit advancing whatever Time.timeScale is. The latch holds
            // even if no Hit state exists.
            visual.updateMode = AnimatorUpdateMode.UnscaledTime;
            Play("Hit");
            return;
        }

        if (!wasRunning && running) Play("Run");
        else if (running)
        {
            // One motion per frame, in this order: slide start, slide end, take-off (RunningJump
            // preferred over Jump), landing.
            if (sliding && !wasSliding) Play("Underpass");
            else if (!sliding && wasSliding) Play("Run");
            else if (!sliding && wasGrounded && !grounded) Play(Has("RunningJump") ? "RunningJump" : "Jump");
            else if (!sliding && !wasGrounded && grounded) Play("Run");
        }
        else if (menu && Time.unscaledTime >= pollAt)
        {
            pollAt = Time.unscaledTime + 0.25f;
            AnimatorStateInfo info = visual.GetCurrentAnimatorStateInfo(0);
            string state = MenuState();
            if (!hadMenu || (!info.IsName(state) && !visual.IsInTransition(0))) Play(state);
        }

        wasRunning = running;
        wasSliding = sliding;
        wasGrounded = grounded;
        hadMenu = menu;
    }

    void LateUpdate()
    {
        if (!ready || !game || !visual || hit || !player) return;
        bool menu = !game.IsRunning && game.playButton && game.playButton.activeInHierarchy;
        if (menu)
        {
            visual.transform.localRotation = Quaternion.Euler(0f, game.introFacingY, 0f);
            return;
        }
        if (!game.IsRunning)
        {
            // Turn rate is 180 / turnDuration degrees per second. For example, 0.5 s gives 360°/s.
            // The 0.05 floor caps it at 3600°/s.
            visual.transform.localRotation = Quaternion.RotateTowards(
                visual.transform.localRotation, Quaternion.Euler(0f, game.runFacingY, 0f),
                (180f / Mathf.Max(0.05f, game.turnDuration)) * Time.deltaTime);
            return;
        }
        if (player.IsSliding)
        {
            // Sliding clears pitch while keeping yaw and roll.
            Vector3 euler = visual.transform.localEulerAngles;
            visual.transform.localRotation = Quaternion.Euler(0f, euler.y, euler.z);
        }
    }

    void OnDisable()
    {
        ready = false;
        if (boot != null) { StopCoroutine(boot); boot = null; }
        if (visual)
        {
            visual.speed = 1f;
            visual.updateMode = AnimatorUpdateMode.Normal;
            visual.applyRootMotion = false;
        }
    }
}
