/*
 * Scales a humanoid rig once per enable so that its head-to-sole distance matches a target, then
 * nudges this transform's local Y each frame so the lowest foot rests on a raycast floor. While
 * sliding, the lowest of several limbs is used instead of the feet. LateUpdate drives all of this:
 * Resolve fills missing references, calibration waits for a few steady grounded or menu frames,
 * SampleGround finds the floor, and StandingLowPoint or SlideLowPoint measures the body. The
 * height offset is eased in with exponential smoothing. OnEnable records the local position and
 * scale that OnDisable writes back and that centre the correction clamp.
 */
using UnityEngine;

// Visual-only rig height + floor contact.
// Physics, animation, placement, menu and gameplay are owned elsewhere.
// This component never changes colliders, Rigidbody, controller or transform root position.
[DisallowMultipleComponent]
[DefaultExecutionOrder(2300)]
public sealed class KosanAdamV0955TeldavioFootContact : MonoBehaviour
{
    /// <summary>
    /// Desired world distance from the head bone to the estimated sole; calibration multiplies the
    /// enable-time scale by this divided by the measured distance.
    /// </summary>
    [Header("Visual height (Teldavio TEST only)")]
    [Range(1.55f, 2.20f)] public float targetHeadToFootMeters = 1.93f;
    /// <summary>
    /// A multiplier is accepted only strictly between 1/this and this, so 2.40 allows about 0.417
    /// to 2.40.
    /// </summary>
    [Range(0.55f, 2.60f)] public float maximumCalibrationFactor = 2.40f;

    [Header("Contact offsets - world metres")]
    [Range(-0.10f, 0.15f)] public float standingContactOffset = 0.015f;
    [Range(-0.10f, 0.15f)] public float slideContactOffset = 0.015f;
    /// <summary>
    /// Subtracted from the lowest foot or toe bone in the standing estimate only, because those
    /// bones sit above the sole.
    /// </summary>
    [Range(0f, 0.16f)] public float approximateSoleThickness = 0.045f;

    [Header("Recovery after slide")]
    [Range(0.30f, 1.80f)] public float maximumLocalHeightCorrection = 1.15f;
    /// <summary>
    /// Rates for the exponential blend toward the target Y, where higher is faster; each frame
    /// picks slide, then post-slide recovery, then standing.
    /// </summary>
    [Range(1f, 60f)] public float standingResponse = 16f;
    [Range(1f, 60f)] public float slideResponse = 21f;
    [Range(1f, 60f)] public float afterSlideResponse = 26f;
    /// <summary>
    /// Gates every log and warning this component writes.
    /// </summary>
    public bool showDiagnostics = true;

    PlayerController player;
    GameManager game;
    Animator animator;
    SkinnedMeshRenderer[] meshes;
    /// <summary>
    /// Recorded in OnEnable and written back in OnDisable; the position also centres the correction
    /// clamp.
    /// </summary>
    Vector3 defaultLocalPosition;
    Vector3 defaultLocalScale;
    /// <summary>
    /// Becomes true once the scale multiplier is applied; floor contact is skipped until then.
    /// </summary>
    bool calibrated;
    bool wasSliding;
    /// <summary>
    /// True from the first non-sliding frame after a slide until the sole error drops below 0.025
    /// m.
    /// </summary>
    bool recovering;
    /// <summary>
    /// One-shot flags so the floor-missing and floor-found messages appear once per enable.
    /// </summary>
    bool notifiedNoGround;
    bool reportedGround;
    /// <summary>
    /// Counts qualifying frames while uncalibrated; a measurement is attempted from the fourth
    /// onward.
    /// </summary>
    int observedFrames;
    /// <summary>
    /// Smoothed pivot height above the floor on standing or menu frames, used to judge airborne
    /// frames.
    /// </summary>
    bool hasRunnerGroundBaseline;
    float runnerGroundBaseline;
    /// <summary>
    /// Time and height of the last floor hit; -100 keeps the 0.18 s grace period closed until the
    /// first real hit.
    /// </summary>
    float groundLastTime = -100f;
    float groundLastY;
    /// <summary>
    /// Reused hit buffer, so a single raycast reports at most 48 hits.
    /// </summary>
    readonly RaycastHit[] hits = new RaycastHit[48];
    /// <summary>
    /// Bones whose lowest point defines the sole while upright.
    /// </summary>
    static readonly HumanBodyBones[] StandingBones =
    {
        HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot,
        HumanBodyBones.LeftToes, HumanBodyBones.RightToes
    };
    /// <summary>
    /// Wider set used in slides, when hands, shins or hips can sit lower than the feet.
    /// </summary>
    static readonly HumanBodyBones[] SlidingBones =
    {
        HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot,
        HumanBodyBones.LeftToes, HumanBodyBones.RightToes,
        HumanBodyBones.LeftHand, HumanBodyBones.RightHand,
        HumanBodyBones.LeftLowerLeg, HumanBodyBones.RightLowerLeg,
        HumanBodyBones.Hips
    };

    void Awake()
    {
        Resolve();
    }

    /// <summary>
    /// Resets per-enable state so calibration and the ground baseline start over; the transform
    /// values read here become the new defaults.
    /// </summary>
    void OnEnable()
    {
        defaultLocalPosition = transform.localPosition;
        defaultLocalScale = transform.localScale;
        calibrated = false;
        wasSliding = false;
        recovering = false;
        notifiedNoGround = false;
        reportedGround = false;
        observedFrames = 0;
        hasRunnerGroundBaseline = false;
        groundLastTime = -100f;
        Resolve();
    }

    /// <summary>
    /// Searches only for references that are still missing; the GameManager lookup repeats every
    /// frame while none exists.
    /// </summary>
    void Resolve()
    {
        if (!player) player = GetComponentInParent<PlayerController>();
        if (!game) game = FindFirstObjectByType<GameManager>();
        if (!animator) animator = GetComponentInChildren<Animator>(true);
        if (meshes == null || meshes.Length == 0)
            meshes = GetComponentsInChildren<SkinnedMeshRenderer>(true);
    }

    /// <summary>
    /// Returns null unless the Animator has an initialized, valid humanoid avatar, so callers treat
    /// that case like an unmapped bone.
    /// </summary>
    Transform GetBone(HumanBodyBones type)
    {
        if (!animator || !animator.isInitialized || animator.avatar == null ||
            !animator.avatar.isHuman || !animator.avatar.isValid) return null;
        return animator.GetBoneTransform(type);
    }

    /// <summary>
    /// Floor is the highest acceptable hit on a Ground-tagged collider, otherwise the highest
    /// acceptable hit on a large, name-matched collider; with neither, the last floor is reused for
    /// 0.18 s before returning false.
    /// </summary>
    bool SampleGround(out float floor)
    {
        floor = 0f;
        if (!player) return false;
        // The ray starts 2.5 m above the player pivot and runs 8 m, reaching 5.5 m below the
        // pivot.
        Vector3 origin = player.transform.position + Vector3.up * 2.5f;
        int count = Physics.RaycastNonAlloc(
            origin, Vector3.down, hits, 8f, ~0, QueryTriggerInteraction.Ignore);
        float tagHighest = float.NegativeInfinity;
        float fallbackHighest = float.NegativeInfinity;
        for (int i = 0; i < count; i++)
        {
            RaycastHit h = hits[i];
            Collider c = h.collider;
            // Skips the player's own colliders.
            if (!c || c.transform.IsChildOf(player.transform)) continue;
            // Rejects surfaces steeper than about 31 degrees (normal Y under 0.86) and hits more
            // than 0.30 m above the pivot.
            if (h.normal.y < 0.86f) continue;
            if (h.point.y > player.transform.position.y + 0.30f) continue;
            if (c.CompareTag("Ground"))
            {
                tagHighest = Mathf.Max(tagHighest, h.point.y);
                continue;
            }
            Bounds bounds = c.bounds;
            string name = c.name;
            bool roadLike = name.IndexOf("road", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("ground", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("street", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("pavement", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("zemin", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("floor", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("sokak", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("path", System.StringComparison.OrdinalIgnoreCase) >= 0;
            // The name fallback also requires world bounds of at least 3 m in X and 4 m in Z.
            if (roadLike && bounds.size.x >= 3f && bounds.size.z >= 4f)
                fallbackHighest = Mathf.Max(fallbackHighest, h.point.y);
        }
        if (tagHighest > float.NegativeInfinity || fallbackHighest > float.NegativeInfinity)
        {
            // A tagged hit wins over a name match even when the name match is higher.
            floor = tagHighest > float.NegativeInfinity ? tagHighest : fallbackHighest;
            groundLastY = floor;
            groundLastTime = Time.time;
            if (showDiagnostics && !reportedGround)
            {
                reportedGround = true;
                Debug.Log("[KA0955] FLOOR source=" +
                    (tagHighest > float.NegativeInfinity ? "GroundTag" : "RoadCollider") +
                    " y=" + floor.ToString("F3"), this);
            }
            return true;
        }
        // Reuses the last floor for 0.18 s so that a brief miss does not pause the correction.
        if (Time.time - groundLastTime < 0.18f)
        {
            floor = groundLastY;
            return true;
        }
        if (showDiagnostics && !notifiedNoGround)
        {
            notifiedNoGround = true;
            Debug.LogWarning("[KA0955] Ground collider not found. Visual Y correction paused. " +
                "Check road tag/geometry; no physics was changed.", this);
        }
        return false;
    }

    /// <summary>
    /// Takes the lowest foot or toe bone minus sole thickness, then lowers it to any nearby mesh
    /// bottom. Example: a bone at 0.10 gives 0.055, and a mesh bottom at 0.01 lies in the window
    /// from -0.105 to 0.175, so 0.01 is returned.
    /// </summary>
    bool StandingLowPoint(out float lowest)
    {
        lowest = float.PositiveInfinity;
        foreach (HumanBodyBones type in StandingBones)
        {
            Transform b = GetBone(type);
            if (b) lowest = Mathf.Min(lowest, b.position.y);
        }
        // No bone resolved, so there is no estimate.
        if (lowest == float.PositiveInfinity) return false;
        lowest -= approximateSoleThickness;
        if (meshes != null)
            foreach (var mesh in meshes)
            {
                if (!mesh || !mesh.enabled || !mesh.gameObject.activeInHierarchy) continue;
                Bounds b = mesh.bounds;
                // Only meshes from 0.20 to 4 m tall can lower the estimate, and only within 0.16 m
                // below to 0.12 m above it.
                if (b.size.y < 0.20f || b.size.y > 4f) continue;
                if (b.min.y > lowest - 0.16f && b.min.y < lowest + 0.12f)
                    lowest = Mathf.Min(lowest, b.min.y);
            }
        return true;
    }

    /// <summary>
    /// Same approach over the slide bone set, with a fixed 0.015 m allowance and a wider window of
    /// 0.28 m below to 0.15 m above, for meshes 0.10 to 4 m tall.
    /// </summary>
    bool SlideLowPoint(out float lowest)
    {
        lowest = float.PositiveInfinity;
        foreach (HumanBodyBones type in SlidingBones)
        {
            Transform b = GetBone(type);
            if (b) lowest = Mathf.Min(lowest, b.position.y);
        }
        if (lowest == float.PositiveInfinity) return false;
        lowest -= 0.015f;
        if (meshes != null)
            foreach (var mesh in meshes)
            {
                if (!mesh || !mesh.enabled || !mesh.gameObject.activeInHierarchy) continue;
                Bounds b = mesh.bounds;
                if (b.size.y < 0.10f || b.size.y > 4f) continue;
                if (b.min.y > lowest - 0.28f && b.min.y < lowest + 0.15f)
                    lowest = Mathf.Min(lowest, b.min.y);
            }
        return true;
    }

    /// <summary>
    /// Runs after the Animator has posed the bones this frame, and after scripts with a lower
    /// execution order.
    /// </summary>
    void LateUpdate()
    {
        if (!Application.isPlaying) return;
        Resolve();
        // Does nothing until the player, the game manager and a valid humanoid Animator are all
        // present.
        if (!player || !game || !animator || animator.avatar == null ||
            !animator.avatar.isHuman || !animator.avatar.isValid || !animator.isInitialized) return;

        // A slide counts only while the game runs; menu means the game is not running and the play
        // button is visible.
        bool sliding = game.IsRunning && player.IsSliding;
        bool menu = !game.IsRunning && game.playButton && game.playButton.activeInHierarchy;
        bool grounded = player.IsGrounded;

        // Edge detection against the previous frame: entering a slide cancels recovery, and
        // leaving one starts it.
        if (sliding && !wasSliding)
        {
            recovering = false;
            if (showDiagnostics) Debug.Log("[KA0955] SLIDE BEGIN", this);
        }
        if (!sliding && wasSliding)
        {
            recovering = true;
            if (showDiagnostics)
                Debug.Log("[KA0955] SLIDE END -> multi-frame recovery", this);
        }
        wasSliding = sliding;

        // Calibration uses only non-sliding grounded or menu frames, from the fourth on, and skips
        // frames with a layer 0 transition.
        if (!calibrated && (menu || grounded) && !sliding)
        {
            observedFrames++;
            if (observedFrames >= 4 && !animator.IsInTransition(0))
            {
                Transform head = GetBone(HumanBodyBones.Head);
                float soleOriginalLow;
                if (head && StandingLowPoint(out soleOriginalLow))
                {
                    // Head bone minus the estimated sole; values outside 0.5 to 6 m are ignored
                    // and retried on the next frame.
                    float measured = head.position.y - soleOriginalLow;
                    if (measured > 0.5f && measured < 6f)
                    {
                        // Example: a measured 1.70 with target 1.93 gives about 1.135, which is
                        // inside 0.417 to 2.40, so the scale becomes 1.135 times the default.
                        float factor = targetHeadToFootMeters / measured;
                        if (factor > 1f / maximumCalibrationFactor && factor < maximumCalibrationFactor)
                        {
                            transform.localScale = defaultLocalScale * factor;
                            calibrated = true;
                            if (showDiagnostics)
                                Debug.Log("[KA0955] SIZE measured=" + measured.ToString("F3") +
                                    " target=" + targetHeadToFootMeters.ToString("F3") +
                                    " multiplier=" + factor.ToString("F3"), this);
                        }
                        else if (showDiagnostics)
                            Debug.LogWarning("[KA0955] Implausible rig height multiplier=" +
                                factor.ToString("F2"), this);
                    }
                }
            }
        }
        // Nothing below runs until a scale has been applied.
        if (!calibrated) return;

        float floorY;
        if (!SampleGround(out floorY)) return;
        // Pivot height above the floor.
        float currentExtra = player.transform.position.y - floorY;
        // The baseline starts at the first standing value, then moves 4% toward each new standing
        // value per frame.
        if (menu || (grounded && !sliding))
        {
            if (!hasRunnerGroundBaseline) runnerGroundBaseline = currentExtra;
            else runnerGroundBaseline = Mathf.Lerp(runnerGroundBaseline, currentExtra, 0.04f);
            hasRunnerGroundBaseline = true;
        }
        // Running airborne frames are corrected only when the pivot is within 0.17 m of the
        // baseline; with no baseline they are skipped.
        if (game.IsRunning && !sliding && !grounded)
        {
            // Airborne/anticipation frames must never raise feet toward the road.
            // Grounded stairs/boulders may physically raise the whole collider.
            if (!hasRunnerGroundBaseline || currentExtra - runnerGroundBaseline > 0.17f) return;
        }

        float lowest;
        if (!(sliding ? SlideLowPoint(out lowest) : StandingLowPoint(out lowest))) return;
        // Target sole height; delta is the world Y move needed to reach it.
        float desiredSoleY = floorY + (sliding ? slideContactOffset : standingContactOffset);
        float delta = desiredSoleY - lowest;
        // Dividing by the parent's world up Y turns the world delta into local units, so parent
        // scale 2 turns 0.10 m into 0.05; near-zero values skip the frame.
        float parentUpY = transform.parent ? transform.parent.TransformVector(Vector3.up).y : 1f;
        if (Mathf.Abs(parentUpY) < 0.1f) return;
        float target = transform.localPosition.y + delta / parentUpY;
        float min = defaultLocalPosition.y - maximumLocalHeightCorrection;
        float max = defaultLocalPosition.y + maximumLocalHeightCorrection;
        target = Mathf.Clamp(target, min, max);
        float response = sliding ? slideResponse : recovering ? afterSlideResponse : standingResponse;
        // Frame-rate independent easing: at a rate of 16 and 1/60 s, each frame closes about 23%
        // of the remaining gap.
        float blend = 1f - Mathf.Exp(-response * Mathf.Max(0f, Time.deltaTime));
        Vector3 local = transform.localPosition;
        local.y = Mathf.Lerp(local.y, target, blend);
        transform.localPosition = local;
        // Recovery ends once the sole is within 0.025 m of target and layer 0 is not
        // transitioning; after that, standingResponse applies.
        if (recovering && !sliding && Mathf.Abs(desiredSoleY - lowest) < 0.025f && !animator.IsInTransition(0))
        {
            recovering = false;
            if (showDiagnostics)
                Debug.Log("[KA0955] RECOVERED standFootError=" +
                    (desiredSoleY - lowest).ToString("F3"), this);
        }
    }

    /// <summary>
    /// Writes back the enable-time local position and scale; calibration runs again on the next
    /// enable.
    /// </summary>
    void OnDisable()
    {
        transform.localPosition = defaultLocalPosition;
        transform.localScale = defaultLocalScale;
        calibrated = false;
        recovering = false;
        wasSliding = false;
    }
}
