/*
 * Holds a saved snapshot of an older body's renderers and motion component, and drives a humanoid
 * Animator through named states chosen from the game's running flag and the player's grounded and
 * sliding flags. Start checks the avatar and controller once and turns the component off if either
 * is unusable. OnEnable resets the edge-tracking fields and returns to Idle. Update picks one
 * state per frame. LateUpdate then pins local position and scale to stored values and copies local
 * rotation from the original animator's transform when one is set.
 */
using UnityEngine;

/// <summary>Explicit save/restore bridge for the old procedural gameplay body.</summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0942AvatarState : MonoBehaviour
{
    /// <summary>
    /// Paired by index with oldRendererEnabled, which holds each renderer's enabled flag to put
    /// back.
    /// </summary>
    public Renderer[] oldRenderers;
    public bool[] oldRendererEnabled;
    public KosanAdamV091AvatarMotion oldMotion;
    public bool oldMotionEnabled;
    public GameObject importedModel;
}

/// <summary>Small explicit visual state machine; no root motion.</summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(700)]
public sealed class KosanAdamV0942HumanoidMotion : MonoBehaviour
{
    public GameManager manager;
    public PlayerController playerController;
    public Animator originalAnimator;
    public Animator humanAnimator;
    /// <summary>
    /// LateUpdate writes position and scale back from these every frame; this class never assigns
    /// them.
    /// </summary>
    [HideInInspector] public Vector3 initialLocalPosition;
    [HideInInspector] public Quaternion initialLocalRotation;
    [HideInInspector] public Vector3 initialLocalScale;

    private string currentState = "";
    private bool wasGrounded = true;
    private bool wasRunning;
    private bool initialized;
    private float airborneSince;
    private float landedAt;
    /// <summary>
    /// True while JumpLand is held; cleared once 0.21 s have passed since landedAt, or when the
    /// player leaves the ground or slides.
    /// </summary>
    private bool landing;

    private void Start()
    {
        if (humanAnimator == null || humanAnimator.avatar == null || !humanAnimator.avatar.isValid || !humanAnimator.avatar.isHuman || humanAnimator.runtimeAnimatorController == null)
        {
            enabled = false;
            Debug.LogError("[V0942] Humanoid Avatar/controller missing; original gameplay is unchanged", this);
            return;
        }
        // Root motion off keeps clip movement from shifting the object; AlwaysAnimate keeps posing
        // while off screen.
        humanAnimator.applyRootMotion = false;
        humanAnimator.enabled = true;
        humanAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        humanAnimator.updateMode = AnimatorUpdateMode.Normal;
        humanAnimator.speed = 1f;
        initialized = true;
        SetState("Idle", true);
    }

    private void OnEnable()
    {
        if (!initialized || humanAnimator == null) return;
        humanAnimator.enabled = true;
        humanAnimator.applyRootMotion = false;
        wasRunning = false;
        landing = false;
        // Cleared so the Idle call below is not dropped as a repeat of the state held before
        // disabling.
        currentState = "";
        SetState("Idle", true);
    }

    private void OnDisable()
    {
        if (humanAnimator != null && humanAnimator.gameObject != null) humanAnimator.enabled = false;
    }

    private void Update()
    {
        if (humanAnimator == null || !humanAnimator.enabled || manager == null || playerController == null) return;
        bool running = manager.IsRunning;
        bool grounded = playerController.IsGrounded;
        bool sliding = running && playerController.IsSliding;

        if (!running)
        {
            // Death is chosen only on the first stopped frame after a run, and only while the play
            // button is hidden; a visible play button selects Idle.
            if (wasRunning && manager.playButton != null && !manager.playButton.activeInHierarchy) SetState("Death");
            else if (manager.playButton != null && manager.playButton.activeInHierarchy) SetState("Idle");
            wasRunning = false;
            wasGrounded = grounded;
            landing = false;
            return;
        }

        if (!wasRunning) { wasRunning = true; landing = false; wasGrounded = grounded; SetState("Run"); }
        if (sliding) { landing = false; SetState("Slide"); }
        else if (!grounded)
        {
            // Leaving the ground stamps the time and plays JumpStart; e.g. a take-off at 5.00
            // switches to JumpLoop on the first frame after 5.16.
            if (wasGrounded) { airborneSince = Time.time; SetState("JumpStart"); }
            else if (Time.time - airborneSince > 0.16f) SetState("JumpLoop");
            landing = false;
        }
        else if (!wasGrounded) { landedAt = Time.time; landing = true; SetState("JumpLand"); }
        else if (!landing || Time.time - landedAt >= 0.21f)
        {
            landing = false;
            // A WorldSpeedMultiplier above 2.3 selects Sprint, so a value of exactly 2.3 stays on
            // Run.
            SetState(GameManager.WorldSpeedMultiplier > 2.3f ? "Sprint" : "Run");
        }
        wasGrounded = grounded;
    }

    private void LateUpdate()
    {
        if (originalAnimator != null) transform.localRotation = originalAnimator.transform.localRotation;
        transform.localPosition = initialLocalPosition;
        transform.localScale = initialLocalScale;
    }

    private void SetState(string next, bool immediate = false)
    {
        if (humanAnimator == null || currentState == next) return;
        // An unknown name leaves currentState unchanged, so the same request is retried on later
        // frames.
        if (!humanAnimator.HasState(0, Animator.StringToHash("Base Layer." + next))) return;
        if (immediate) humanAnimator.Play(next, 0, 0f);
        else humanAnimator.CrossFadeInFixedTime(next, 0.11f, 0, 0f);
        currentState = next;
    }
}
