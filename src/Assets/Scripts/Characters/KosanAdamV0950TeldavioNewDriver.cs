/*
 * Plays gameplay motions through a TeldavioMotionBridge by reacting to frame-to-frame changes in
 * the running, sliding and grounded flags. After each enable it waits one frame, resolves
 * references, puts the visual animator into a known state and plays Run or Idle, and only then
 * sets ready. A change from running to not running counts as a hit: it plays the hit motion on
 * unscaled time and latches, so Update and LateUpdate do nothing until the component is
 * re-enabled. LateUpdate only writes the visual's local rotation. OnDisable stops a pending
 * initialization and restores the animator's speed, update mode and root motion.
 */
using UnityEngine;

[DisallowMultipleComponent]
[DefaultExecutionOrder(1650)]
public sealed class KosanAdamV0950TeldavioNewDriver : MonoBehaviour
{
    [SerializeField] KosanAdamV0950TeldavioNew.TeldavioMotionBridge motions;
    [SerializeField] Animator visual;
    GameManager game;
    PlayerController player;
    Coroutine initialization;
    /// <summary>
    /// Previous-frame flags used for edge detection. hit is a latch that OnEnable clears.
    /// </summary>
    bool ready, wasRunning, wasSliding, wasGrounded, hit;

    void Awake()
    {
        Resolve();
    }

    void Resolve()
    {
        if (motions == null)
            motions = GetComponent<KosanAdamV0950TeldavioNew.TeldavioMotionBridge>();
        if (visual == null && motions != null)
            visual = motions.VisualAnimator;
        if (player == null)
            player = GetComponentInParent<PlayerController>();
        if (game == null)
            game = FindFirstObjectByType<GameManager>();
        if (visual != null)
            visual.applyRootMotion = false;
    }

    void OnEnable()
    {
        ready = hit = wasRunning = wasSliding = false;
        if (initialization != null)
            StopCoroutine(initialization);
        // Any running initialization is stopped first, so at most one coroutine sets ready.
        initialization = StartCoroutine(InitializeAfterSceneStart());
    }

    System.Collections.IEnumerator InitializeAfterSceneStart()
    {
        // Defers setup by one frame. ready stays false meanwhile, so Update and LateUpdate return
        // early.
        yield return null;
        Resolve();
        // On failure ready stays false, so the component stays inert until it is disabled and
        // enabled again.
        if (game == null || player == null || visual == null || motions == null)
        {
            Debug.LogError("[TELDAVIO-NEW] GameManager, PlayerController, animator or motion bridge missing; gameplay untouched.", this);
            initialization = null;
            yield break;
        }
        visual.enabled = true;
        visual.speed = 1f;
        visual.applyRootMotion = false;
        visual.updateMode = AnimatorUpdateMode.Normal;
        if (game.IsRunning)
            motions.PlayRun();
        else
            motions.PlayIdle();
        wasRunning = game.IsRunning;
        // Sliding only counts while running, matching how Update computes it.
        wasSliding = wasRunning && player.IsSliding;
        wasGrounded = player.IsGrounded;
        ready = true;
        initialization = null;
        Debug.Log("[TELDAVIO-NEW] Visual active; " + (wasRunning ? "Run" : "Idle") + "; physics unchanged.", this);
    }

    void Update()
    {
        if (!ready || hit || game == null || player == null || motions == null || visual == null)
            return;
        bool running = game.IsRunning;
        bool sliding = running && player.IsSliding;
        bool grounded = player.IsGrounded;

        // Stopping after running is treated as a hit. Unscaled time lets the reaction advance
        // whatever Time.timeScale is. The early return leaves the was* flags unchanged.
        if (wasRunning && !running)
        {
            hit = true;
            visual.applyRootMotion = false;
            visual.updateMode = AnimatorUpdateMode.UnscaledTime;
            visual.speed = 1f;
            motions.PlayHit();
            Debug.Log("[TELDAVIO-NEW] Hit_Reaction", this);
            return;
        }
        // The frame running starts plays Run only. The slide and jump checks wait until the next
        // frame.
        if (!wasRunning && running)
            motions.PlayRun();
        else if (running)
        {
            // Only one motion per frame, checked in this order: slide start, slide end, take-off,
            // landing. For example, if a slide ends on the same frame the player leaves the
            // ground, Run plays, not Jump.
            if (sliding && !wasSliding)
                motions.PlayUnderpass(player.slideSeconds);
            else if (!sliding && wasSliding)
                motions.PlayRun();
            else if (!sliding && wasGrounded && !grounded)
                motions.PlayJump();
            else if (!sliding && !wasGrounded && grounded)
                motions.PlayRun();
        }

        // Stored last, so the next frame compares against this frame's values.
        wasRunning = running;
        wasSliding = sliding;
        wasGrounded = grounded;
    }

    void LateUpdate()
    {
        // Only the visual's local rotation is written here; the gameplay root is left alone.
        if (!ready || visual == null || game == null || player == null || hit)
            return;
        // While the play button is showing, the visual snaps to the intro yaw.
        if (!game.IsRunning && game.playButton != null && game.playButton.activeInHierarchy)
        {
            visual.transform.localRotation = Quaternion.Euler(0f, game.introFacingY, 0f);
            return;
        }
        if (!game.IsRunning)
        {
            // Stopped without the menu, the visual turns toward the run yaw at 180 / turnDuration
            // degrees per second. For example, 0.5 s gives 360°/s. The 0.05 floor caps the rate at
            // 3600°/s.
            visual.transform.localRotation = Quaternion.RotateTowards(
                visual.transform.localRotation, Quaternion.Euler(0f, game.runFacingY, 0f),
                (180f / Mathf.Max(0.05f, game.turnDuration)) * Time.deltaTime);
            return;
        }
        if (player.IsSliding)
        {
            // While sliding, X rotation (pitch) is cleared and the current yaw and roll are kept.
            Vector3 euler = visual.transform.localEulerAngles;
            visual.transform.localRotation = Quaternion.Euler(0f, euler.y, euler.z);
        }
    }

    void OnDisable()
    {
        ready = false;
        if (initialization != null)
        {
            StopCoroutine(initialization);
            initialization = null;
        }
        if (visual != null)
        {
            visual.speed = 1f;
            visual.updateMode = AnimatorUpdateMode.Normal;
            visual.applyRootMotion = false;
        }
    }
}
