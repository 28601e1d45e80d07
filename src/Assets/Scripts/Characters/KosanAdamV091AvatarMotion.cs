/*
 * Animates an avatar by hand in LateUpdate, over whatever the Animator set that frame: body tilt,
 * bob, limb swings, and tail and head sway, with separate values for cat and non-cat bodies. A
 * phase advances faster with world speed while running and slowly when idle. Each frame one state
 * is chosen (sliding, airborne or ground movement), which either fixes the limb angles or swings
 * them by the phase. The captured local position, scale and head rotation serve as the base every
 * frame, so nothing accumulates.
 */
using UnityEngine;

public sealed class KosanAdamV091AvatarMotion : MonoBehaviour
{
    public bool isCat;
    public Animator originalAnimator;
    public GameManager manager;
    public PlayerController controller;
    public Transform leftLeg, rightLeg, leftArm, rightArm;
    public Transform rearLeftLeg, rearRightLeg, tail, head;

    Vector3 initialLocalPosition;
    Vector3 initialLocalScale;
    Quaternion initialHeadRotation;
    float phase;
    bool initialized;

    void Awake() { Initialize(); }
    void OnEnable() { Initialize(); }

    void Initialize()
    {
        // Captured once only; a later OnEnable does not replace the base with an animated pose.
        if (initialized) return;
        initialLocalPosition = transform.localPosition;
        initialLocalScale = transform.localScale;
        if (head != null) initialHeadRotation = head.localRotation;
        initialized = true;
    }

    void LateUpdate()
    {
        if (!initialized) Initialize();
        bool running = manager != null && manager.IsRunning;
        float worldMultiplier = Mathf.Max(1f, GameManager.WorldSpeedMultiplier);
        // Phase rate while running: multiplier 1 gives 9.5 rad/s, 2 gives 12.75, 3 or more gives
        // 16. Idle gives 1.5.
        phase += Time.deltaTime * (running ? Mathf.Lerp(9.5f, 16.0f, Mathf.Clamp01((worldMultiplier - 1f) / 2f)) : 1.5f);

        bool sliding = running && controller != null && controller.IsSliding;
        // The tilt stacks on the animator's local rotation each frame. Slide tilt is 45° for cats,
        // -57° for non-cats with no animator, and 0° otherwise.
        Quaternion baseRotation = originalAnimator != null ? originalAnimator.transform.localRotation : Quaternion.identity;
        transform.localRotation = baseRotation * Quaternion.Euler(sliding && isCat ? 45f : (sliding && originalAnimator == null ? -57f : 0f), 0f, 0f);
        bool inAir = running && controller != null && !controller.IsGrounded;
        float swing = running && !inAir ? Mathf.Sin(phase) * (isCat ? 24f : 34f) : 0f;
        // Scale is reset every frame to the captured value.
        transform.localScale = initialLocalScale;
        // Ground running bobs with |sin|, two bumps per cycle. Airborne gives no bob, and idle
        // gives a slow ±0.022 sway.
        float bodyBounce = running && !inAir ? Mathf.Abs(Mathf.Sin(phase)) * (isCat ? 0.055f : 0.045f) : (running ? 0f : Mathf.Sin(phase) * 0.022f);
        // A sliding cat sits 0.09 lower; a sliding non-cat stays at base height.
        transform.localPosition = initialLocalPosition + Vector3.up * (sliding ? (isCat ? -0.09f : 0f) : bodyBounce);

        if (sliding)
        {
            RotateX(leftLeg, isCat ? 60f : 78f); RotateX(rightLeg, isCat ? 30f : -25f);
            RotateX(leftArm, isCat ? -48f : 70f); RotateX(rightArm, isCat ? -35f : 35f);
            RotateX(rearLeftLeg, isCat ? 45f : 0f); RotateX(rearRightLeg, isCat ? 35f : 0f);
        }
        else if (inAir)
        {
            RotateX(leftLeg, isCat ? 24f : 38f); RotateX(rightLeg, isCat ? 24f : -28f);
            RotateX(leftArm, isCat ? -25f : -45f); RotateX(rightArm, isCat ? -25f : -45f);
            RotateX(rearLeftLeg, isCat ? -20f : 0f); RotateX(rearRightLeg, isCat ? -20f : 0f);
        }
        else
        {
            // Legs swing in opposite phase, and arms counter-swing at 0.85 of the leg angle.
            RotateX(leftLeg, swing); RotateX(rightLeg, -swing); RotateX(leftArm, -swing * 0.85f); RotateX(rightArm, swing * 0.85f);
            RotateX(rearLeftLeg, -swing); RotateX(rearRightLeg, swing);
        }
        if (tail != null) tail.localRotation = Quaternion.Euler(10f + Mathf.Sin(phase * 0.73f) * 12f, Mathf.Sin(phase * 0.65f) * 22f, 5f);
        if (head != null) head.localRotation = initialHeadRotation * Quaternion.Euler(Mathf.Sin(phase * (running ? 0.70f : 1f)) * 2f, 0f, 0f);
    }

    /// <summary>
    /// Replaces the limb's whole local rotation. A null limb is skipped, so models without rear
    /// legs or arms still work.
    /// </summary>
    static void RotateX(Transform limb, float degrees)
    {
        if (limb != null) limb.localRotation = Quaternion.Euler(degrees, 0f, 0f);
    }
}
