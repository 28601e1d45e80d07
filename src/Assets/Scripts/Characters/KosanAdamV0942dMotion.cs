/*
 * Drives a humanoid Animator through Idle, Run, Sprint, Slide, jump and Death states from the
 * game's running flag and the player's grounded and sliding flags, and falls back to a previous
 * body when the model looks broken. Start requires a valid human avatar, a controller and a Base
 * Layer Run state, and LateUpdate samples the skinned mesh bounds every 0.35 s. Either failure
 * logs an error, reapplies the snapshot held in backup and disables this component. State changes
 * go through Change, which ignores repeats and names missing from the base layer.
 */
using UnityEngine;

/// <summary>
/// Drives the humanoid animator states. A missing/invalid avatar or implausible
/// mesh bounds immediately restore the legacy procedural avatar.
/// </summary>
[DefaultExecutionOrder(700), DisallowMultipleComponent]
public sealed class KosanAdamV0942dMotion : MonoBehaviour
{
    public GameManager manager;
    public PlayerController controller;
    public Animator humanoid;
    public SkinnedMeshRenderer skin;
    /// <summary>
    /// With no backup assigned, a fallback only logs the error and restores nothing.
    /// </summary>
    public KosanAdamV0942AvatarState backup;

    private string current = "";
    private float nextBoundsCheck;
    private bool wasRunning;
    private bool wasGrounded = true;
    private bool landing;
    private float tookOffAt;
    private float landedAt;
    /// <summary>
    /// Set only after Start's checks pass; until then OnEnable, Update and LateUpdate do nothing.
    /// </summary>
    private bool prepared;

    private void Start()
    {
        if (humanoid == null || humanoid.avatar == null || !humanoid.avatar.isValid || !humanoid.avatar.isHuman ||
            humanoid.runtimeAnimatorController == null ||
            !humanoid.HasState(0, Animator.StringToHash("Base Layer.Run")))
        {
            RestoreLegacyAtRuntime("Missing valid Humanoid Avatar/Animator states");
            enabled = false;
            return;
        }
        humanoid.applyRootMotion = false;
        humanoid.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        humanoid.enabled = true;
        prepared = true;
        Change("Idle", true);
    }

    private void OnEnable()
    {
        if (!prepared || humanoid == null) return;
        humanoid.enabled = true;
        current = "";
        wasRunning = false;
        landing = false;
        Change("Idle", true);
    }

    private void Update()
    {
        if (!prepared || humanoid == null || manager == null || controller == null) return;
        bool running = manager.IsRunning;
        bool grounded = controller.IsGrounded;
        bool sliding = running && controller.IsSliding;

        if (!running)
        {
            // Death is chosen on the first stopped frame after any run, whatever the play button
            // shows; later stopped frames pick Idle only when the play button is visible.
            if (wasRunning) Change("Death");
            else if (manager.playButton != null && manager.playButton.activeInHierarchy) Change("Idle");
            wasRunning = false;
            wasGrounded = grounded;
            landing = false;
            return;
        }

        if (!wasRunning)
        {
            wasRunning = true;
            // Syncing wasGrounded on the first running frame keeps a stale value from firing
            // JumpStart or JumpLand at once.
            wasGrounded = grounded;
            landing = false;
            Change("Run");
        }

        if (sliding)
        {
            Change("Slide");
            landing = false;
        }
        else if (!grounded)
        {
            // A take-off at 3.00 plays JumpStart, then JumpLoop from the first airborne frame
            // after 3.14.
            if (wasGrounded)
            {
                tookOffAt = Time.time;
                Change("JumpStart");
            }
            else if (Time.time - tookOffAt > 0.14f) Change("JumpLoop");
            landing = false;
        }
        else if (!wasGrounded)
        {
            landedAt = Time.time;
            landing = true;
            Change("JumpLand");
        }
        else if (!landing || Time.time - landedAt >= 0.20f)
        {
            // Reached once JumpLand has been held 0.20 s; e.g. a landing at 7.00 returns to Run or
            // Sprint on the first frame at or after 7.20.
            landing = false;
            Change(GameManager.WorldSpeedMultiplier > 2.3f ? "Sprint" : "Run");
        }
        wasGrounded = grounded;
    }

    private void LateUpdate()
    {
        // Periodic check: the animated mesh bounds must stay finite and plausible.
        if (!prepared || skin == null || Time.unscaledTime < nextBoundsCheck) return;
        // Unscaled time keeps the check running even when the time scale is lowered or zero.
        nextBoundsCheck = Time.unscaledTime + 0.35f;
        Bounds b = skin.bounds;
        // Any NaN or infinite value, a zero or negative height, or an extent above 100 units
        // fails; e.g. a 0.6 × 1.8 × 0.4 box passes.
        bool uncertain = !Finite(b.center.x) || !Finite(b.center.y) || !Finite(b.center.z) ||
                         !Finite(b.size.x) || !Finite(b.size.y) || !Finite(b.size.z) ||
                         b.size.y <= 0f || b.size.y > 100f || b.size.x > 100f || b.size.z > 100f;
        if (uncertain)
        {
            RestoreLegacyAtRuntime("Non-finite or impossible SkinnedMesh bounds");
            enabled = false;
        }
    }

    private static bool Finite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }

    private void Change(string name, bool immediate = false)
    {
        if (humanoid == null || current == name) return;
        int hash = Animator.StringToHash("Base Layer." + name);
        // A missing state leaves current unchanged, so the request is retried later.
        if (!humanoid.HasState(0, hash)) return;
        if (immediate) humanoid.Play(name, 0, 0f);
        else humanoid.CrossFadeInFixedTime(name, 0.11f, 0, 0f);
        current = name;
    }

    private void RestoreLegacyAtRuntime(string message)
    {
        Debug.LogError("[V0942D] MODEL FALLBACK: " + message + " — original avatar restored", this);
        if (backup == null) return;
        if (backup.importedModel != null) backup.importedModel.SetActive(false);
        if (backup.oldRenderers != null && backup.oldRendererEnabled != null)
        {
            // Walks only up to the shorter array, skips null renderers and restores each saved
            // flag rather than forcing renderers on.
            for (int i = 0; i < backup.oldRenderers.Length && i < backup.oldRendererEnabled.Length; i++)
                if (backup.oldRenderers[i] != null) backup.oldRenderers[i].enabled = backup.oldRendererEnabled[i];
        }
        if (backup.oldMotion != null) backup.oldMotion.enabled = backup.oldMotionEnabled;
    }
}
