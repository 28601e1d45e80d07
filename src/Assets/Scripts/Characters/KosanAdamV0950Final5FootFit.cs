/*
 * Scales this transform once so the distance from the head bone down to the lower foot bone equals
 * targetBoneHeight, then shifts it vertically so the lower foot sits ankleAboveFloor above the
 * floor. LateUpdate keeps retrying until four things hold: it finds a PlayerController with a
 * BoxCollider above it, it finds an initialized human Animator below it, a frame has passed since
 * enabling, and the player is neither sliding nor airborne during a run. The floor is the
 * collider's bottom, or a nearby Ground-tagged surface hit by a downward ray. OnEnable captures
 * the starting scale and position, and OnDisable puts them back.
 */
using UnityEngine;

/// <summary>
/// Visual-only height and ground calibration. It waits for the Humanoid pose and
/// changes only this transform's scale and position. The gameplay collider,
/// controller hit volume, input and animation data remain unchanged.
/// </summary>
[DisallowMultipleComponent, DefaultExecutionOrder(1620)]
public sealed class KosanAdamV0950Final5FootFit : MonoBehaviour
{
    [Header("FINAL5 only — visual height (head-to-foot bones)")]
    [Range(1.35f, 1.85f)] public float targetBoneHeight = 1.56f;
    [Tooltip("Ankle bone is above the visible shoe sole. Small positive allowance in world metres.")]
    [Range(0f, 0.14f)] public float ankleAboveFloor = 0.055f;
    [Tooltip("Max one-time visual scale adjustment; protects against an invalid animation sample.")]
    [Range(1f, 2f)] public float maxScaleCorrection = 1.65f;
    [Tooltip("Limit upward/downward displacement if the incoming FBX pose has unexpected offsets.")]
    [Range(0.1f, 1f)] public float maxGroundCorrection = 0.65f;
    public bool diagnostics = true;

    private PlayerController runner;
    private BoxCollider body;
    private Animator animator;
    private Vector3 initialScale;
    private Vector3 initialPosition;
    private int activatedAtFrame;
    private bool fitted;
    /// <summary>
    /// Shared by both warnings, so at most one warning is logged per enable.
    /// </summary>
    private bool attemptedWarning;

    private void Awake() { Resolve(); }

    private void OnEnable()
    {
        initialScale = transform.localScale;
        initialPosition = transform.localPosition;
        activatedAtFrame = Time.frameCount;
        fitted = false;
        attemptedWarning = false;
        Resolve();
    }

    private void Resolve()
    {
        if (runner == null) runner = GetComponentInParent<PlayerController>();
        if (runner != null && body == null) body = runner.GetComponent<BoxCollider>();
        // Includes inactive children; Resolve only fills references that are still null, so
        // calling it every frame is cheap once they are found.
        if (animator == null) animator = GetComponentInChildren<Animator>(true);
    }

    private void LateUpdate()
    {
        if (fitted || !Application.isPlaying) return;
        Resolve();
        if (runner == null || body == null || animator == null || !animator.isInitialized) return;
        if (Time.frameCount <= activatedAtFrame) return;     // after Humanoid Start+pose sample

        // Searched on every attempt until the fit succeeds; without a GameManager, only the slide
        // check applies.
        GameManager manager = FindFirstObjectByType<GameManager>();
        // Never recalibrate mid-slide or mid-jump; only fit on a normal resting/run sample.
        if (runner.IsSliding || (manager != null && manager.IsRunning && !runner.IsGrounded)) return;

        if (animator.avatar == null || !animator.avatar.isValid || !animator.avatar.isHuman) return;
        Transform head = animator.GetBoneTransform(HumanBodyBones.Head);
        Transform leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        Transform rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        if (head == null || leftFoot == null || rightFoot == null)
        {
            if (!attemptedWarning && diagnostics)
            {
                attemptedWarning = true;
                Debug.LogWarning("[FINAL5-FIT] Humanoid Head/LeftFoot/RightFoot missing; fit safely skipped", this);
            }
            return;
        }

        // The lower foot is the base; e.g. a head at 1.72 with feet at 0.10 and 0.12 gives an
        // oldHeight of 1.62.
        float footY = Mathf.Min(leftFoot.position.y, rightFoot.position.y);
        float oldHeight = head.position.y - footY;
        // A bad measurement returns without setting fitted, so the fit is retried next frame.
        if (oldHeight < 0.35f || oldHeight > 3.5f)
        {
            if (!attemptedWarning && diagnostics)
            {
                attemptedWarning = true;
                Debug.LogWarning("[FINAL5-FIT] Unsafe rig measurement (" + oldHeight.ToString("F3") + "); unchanged", this);
            }
            return;
        }

        // E.g. 1.56 / 1.20 = 1.30 is kept, while 1.56 / 0.80 = 1.95 is clamped to 1.65; Max(1, …)
        // keeps the lower bound at or below 1.
        float factor = Mathf.Clamp(targetBoneHeight / oldHeight, 1f / Mathf.Max(1f, maxScaleCorrection), maxScaleCorrection);
        Vector3 pivot = transform.position;
        transform.localScale = Vector3.Scale(initialScale, new Vector3(factor, factor, factor));
        // Predicts the foot height after uniform scaling about the pivot captured before scaling;
        // e.g. a pivot at 0, a foot at 0.10 and a factor of 1.30 give 0.13.
        float ankleAfter = pivot.y + (footY - pivot.y) * factor;

        float floorY = body.bounds.min.y;
        // The ray starts 1.8 above the runner, reaches 4.5 down and ignores triggers; the first
        // Ground-tagged hit in the returned array that lies within 1.2 of the collider bottom
        // replaces floorY.
        RaycastHit[] hits = Physics.RaycastAll(runner.transform.position + Vector3.up * 1.8f,
            Vector3.down, 4.5f, ~0, QueryTriggerInteraction.Ignore);
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider != null && hit.collider.CompareTag("Ground") &&
                Mathf.Abs(hit.point.y - floorY) < 1.2f)
            { floorY = hit.point.y; break; }
        }

        // E.g. a floor at 0, an allowance of 0.055 and an ankleAfter of 0.13 give a delta of
        // -0.075, inside the ±0.65 clamp.
        float deltaWorld = Mathf.Clamp((floorY + ankleAboveFloor) - ankleAfter, -maxGroundCorrection, maxGroundCorrection);
        // The world shift is converted to local units through the parent's vertical scale, with a
        // near-zero scale treated as 1; e.g. a parent scale of 2 halves the local offset.
        float parentScale = transform.parent != null ? transform.parent.lossyScale.y : 1f;
        if (Mathf.Abs(parentScale) < 0.00001f) parentScale = 1f;
        // Measured from initialPosition, so repeated fits never add up.
        transform.localPosition = initialPosition + Vector3.up * (deltaWorld / parentScale);
        fitted = true;

        if (diagnostics)
            Debug.Log("[FINAL5-FIT] APPLIED fifthOnly=True oldHeight=" + oldHeight.ToString("F3") +
                " targetHeight=" + targetBoneHeight.ToString("F3") + " scaleFactor=" + factor.ToString("F3") +
                " groundDelta=" + deltaWorld.ToString("F3") + " ankleAfter=" + (ankleAfter + deltaWorld).ToString("F3") +
                " floor=" + floorY.ToString("F3"), this);
    }

    private void OnDisable()
    {
        // Strictly local restoration; no global/time/physics setting changed.
        if (fitted)
        {
            transform.localScale = initialScale;
            transform.localPosition = initialPosition;
        }
        fitted = false;
    }
}
