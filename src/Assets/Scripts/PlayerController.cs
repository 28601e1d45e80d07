/*
 * Drives a lane-based runner. Keyboard, mouse and touch input become lane changes, jumps, slides
 * and boost requests while running is set. FixedUpdate moves the rigidbody toward the lane's X,
 * and LateUpdate tilts and leans the visual. Grounding comes from collisions with Ground-tagged
 * objects; a jump requested in the air is buffered and fired on the next ground contact. A slide
 * shrinks the BoxCollider and ends on release or a time limit. Touching an Obstacle trigger ends
 * the run through GameManager. Gesture and buffer timing use GameManager.Rc4Clock, while the slide
 * limit uses Time.time.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
public class PlayerController : MonoBehaviour
{
    private static readonly int JumpTrigger = Animator.StringToHash("Jump");
    private static readonly int IsAirborne = Animator.StringToHash("IsAirborne");
    public float jumpForce = 18f;
    public float laneSpacing = 2f;
    public float laneChangeSpeed = 12f;
    public float laneLookAngle = 10f;
    public float laneLeanAngle = 12f;
    public float laneTiltSmoothness = 12f;

    [Header("V0.8.9 - Touch & Swipe")]
    [Tooltip("Distance for a lane/turbo swipe, measured in physical inches when DPI is available.")]
    [Range(0.08f, 0.35f)] public float swipeDistanceInches = 0.15f;
    [Tooltip("Maximum movement still accepted as a tap.")]
    [Range(0.04f, 0.25f)] public float tapMovementInches = 0.11f;
    [Tooltip("Taps are executed on release to prevent accidental jumps while swiping.")]
    [Range(0.12f, 0.65f)] public float tapMaxSeconds = 0.38f;
    [Tooltip("Directional dominance needed to ignore diagonal/uncertain gestures.")]
    [Range(1f, 1.6f)] public float directionRatio = 1.12f;

    [Header("V0.9.1.1 - Responsive Jump")]
    [Tooltip("Stationary touch jumps after this brief delay, without waiting for lift. A quick tap still jumps immediately on release.")]
    [Range(0.05f, 0.2f)] public float stationaryJumpDelay = 0.09f;
    [Tooltip("Early jump is cancelled when the finger begins moving by this distance (inches).")]
    [Range(0.015f, 0.07f)] public float earlyMovementInches = 0.03f;
    [Tooltip("A jump requested just before landing is kept briefly and performed on landing.")]
    [Range(0f, 0.2f)] public float jumpBufferSeconds = 0.1f;
    /// <summary>
    /// Rc4Clock deadline for a buffered jump; -1 clears it.
    /// </summary>
    float jumpQueuedUntil = -1f;

    [Header("V0.9.3.2 - Alttan kayma / Slide")]
    [Tooltip("Swipe DOWN on Android, Down Arrow or S on PC. No permanent mobile control buttons.")]
    [Range(0.45f, 1.4f)] public float slideSeconds = 0.9f;
    [Range(0.35f, 0.65f)]
    public float slidingBodyHeightRatio = 0.43f;
    /// <summary>
    /// Also goes false once slideUntil passes, even before Update calls StopSlide.
    /// </summary>
    public bool IsSliding { get { return sliding && running && Time.time < slideUntil; } }
    public bool IsGrounded { get { return canJump; } }

    private Rigidbody rb;
    private Animator runnerAnimator;
    private Transform runnerVisual;
    private bool canJump;
    /// <summary>
    /// Counts overlapping Ground collisions, so leaving one of two touching ground pieces keeps the
    /// runner grounded.
    /// </summary>
    private int groundContacts;
    private bool running;
    /// <summary>
    /// Lane index kept in -1..1; the target X is startingX plus lane times laneSpacing.
    /// </summary>
    private int currentLane;
    private float startingX;
    private float runFacingY;
    private GameManager gameManager;
    private KosanAdamV08EnergySystem energySystem;
    private KosanAdamV087Audio v087Audio;
    private BoxCollider bodyCollider;
    private Vector3 standingColliderSize;
    private Vector3 standingColliderCenter;
    private Vector3 standingVisualScale;
    private Vector3 standingVisualPosition;
    private float slideUntil;
    private float ka10SlideMinUntil;
    private bool sliding;
    private bool slideButtonHeld;

    /// <summary>
    /// One per pointer: consumed marks that an action already fired, movedForSwipe blocks the
    /// stationary jump, and slideHeld marks a slide started by this pointer.
    /// </summary>
    struct GestureState { public bool tracking, consumed, movedForSwipe, slideHeld; public Vector2 start; public float beganAt; }
    GestureState[] touchStates;
    GestureState mouseState;
    /// <summary>
    /// Set by Rc4ClearInput; Update ignores input until nothing is held.
    /// </summary>
    bool rc4WaitForNeutral;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        bodyCollider = GetComponent<BoxCollider>();
        if (bodyCollider != null)
        {
            standingColliderSize = bodyCollider.size;
            standingColliderCenter = bodyCollider.center;
        }
        startingX = transform.position.x;
        gameManager = Object.FindFirstObjectByType<GameManager>();
        if (gameManager != null)
        {
            energySystem = gameManager.GetComponent<KosanAdamV08EnergySystem>();
            v087Audio = gameManager.GetComponent<KosanAdamV087Audio>();
        }

        // X must stay free because lane movement moves the body along X with MovePosition.
        rb.constraints &= ~RigidbodyConstraints.FreezePositionX;

        runnerAnimator = SelectActiveCharacterAnimator();
        if (runnerAnimator != null) runnerVisual = runnerAnimator.transform;
        if (runnerVisual != null)
        {
            standingVisualScale = runnerVisual.localScale;
            standingVisualPosition = runnerVisual.localPosition;
        }
    }

    /// <summary>
    /// Prefers the first enabled, active animator that has a controller; otherwise any child
    /// animator, inactive ones included, which may be null.
    /// </summary>
    private Animator SelectActiveCharacterAnimator()
    {
        Animator[] animators = GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < animators.Length; i++)
        {
            Animator candidate = animators[i];
            if (candidate != null && candidate.enabled && candidate.gameObject.activeInHierarchy && candidate.runtimeAnimatorController != null)
                return candidate;
        }
        return GetComponentInChildren<Animator>(true);
    }

    private void OnEnable()
    {
        StopSlide();
        running = false;
        currentLane = 0;
        jumpQueuedUntil = -1f;
        ResetGestures();
        if (runnerAnimator != null)
        {
            runnerAnimator.ResetTrigger(JumpTrigger);
            runnerAnimator.SetBool(IsAirborne, false);
        }
    }

    private void ResetGestures()
    {
        mouseState = default;
        if (touchStates != null)
            for (int i = 0; i < touchStates.Length; i++) touchStates[i] = default;
    }

    /// <summary>
    /// Gestures and the jump buffer are cleared only when the state actually changes; stopping also
    /// ends a slide.
    /// </summary>
    public void SetRunning(bool active)
    {
        if (running != active)
        {
            if (!active) StopSlide();
            ResetGestures();
            jumpQueuedUntil = -1f;
        }
        running = active;
    }

    public void SetVisualForwardY(float angle)
    {
        runFacingY = angle;
    }

    /// <summary>
    /// Also blocks further input until every key, mouse button and touch is released, so a press
    /// held across this call triggers nothing.
    /// </summary>
    public void Rc4ClearInput()
    {
        ResetGestures();
        jumpQueuedUntil = -1f;
        slideButtonHeld = false;
        rc4WaitForNeutral = true;
        KA10ManualSideCameraV5.Rc4ClearTouch();
    }

    bool Rc4InputHeld()
    {
        var kb = Keyboard.current;
        if (kb != null && (kb.aKey.isPressed || kb.dKey.isPressed || kb.sKey.isPressed || kb.wKey.isPressed || kb.spaceKey.isPressed || kb.cKey.isPressed || kb.leftArrowKey.isPressed || kb.rightArrowKey.isPressed || kb.upArrowKey.isPressed || kb.downArrowKey.isPressed))
            return true;
        if (Mouse.current != null && Mouse.current.leftButton.isPressed)
            return true;
        var ts = Touchscreen.current;
        if (ts != null)
            for (int i = 0; i < ts.touches.Count; i++)
                if (ts.touches[i].press.isPressed)
                    return true;
        return false;
    }

    void Update()
    {
        if (!running || GameManager.Rc4Paused) return;

        if (rc4WaitForNeutral)
        {
            if (!Rc4InputHeld()) rc4WaitForNeutral = false;
            return;
        }

        // Keyboard support remains for PC testing
        if (Keyboard.current != null && (Keyboard.current.leftArrowKey.wasPressedThisFrame || Keyboard.current.aKey.wasPressedThisFrame))
            ChangeLane(-1);

        else if (Keyboard.current != null && (Keyboard.current.rightArrowKey.wasPressedThisFrame || Keyboard.current.dKey.wasPressedThisFrame))
            ChangeLane(1);

        if (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame)
            TryJump();
        if (Keyboard.current != null && (Keyboard.current.downArrowKey.wasPressedThisFrame || Keyboard.current.sKey.wasPressedThisFrame))
            TrySlide();

        Touchscreen touchscreen = Touchscreen.current;
        bool touchHandled = false;
        // The camera handler looks first; when it claims touches, every touch state is reset so no
        // gesture continues underneath.
        bool cameraTouchOwns = KA10ManualSideCameraV5.HandleTouchInput(touchscreen);
        if (touchscreen != null)
        {
            int count = touchscreen.touches.Count;
            // The array is rebuilt when the touch count changes, which drops any gesture in
            // progress.
            if (touchStates == null || touchStates.Length != count) touchStates = new GestureState[count];
            for (int index = 0; index < count; index++)
            {
                var touch = touchscreen.touches[index];
                bool began = touch.press.wasPressedThisFrame, ended = touch.press.wasReleasedThisFrame, held = touch.press.isPressed;
                if (began || ended || held) touchHandled = true;
                var state = touchStates[index];
                if (cameraTouchOwns) state = default;
                else HandleGesture(ref state, began, held, ended, touch.position.ReadValue());
                touchStates[index] = state;
            }
        }

        // Mouse fallback remains disabled on Android to prevent duplicate pseudo-touches.
        if (!Application.isMobilePlatform && !touchHandled && Mouse.current != null)
        {
            var mouse = Mouse.current;
            HandleGesture(ref mouseState, mouse.leftButton.wasPressedThisFrame, mouse.leftButton.isPressed,
                mouse.leftButton.wasReleasedThisFrame, mouse.position.ReadValue());
        }
        else if (touchHandled) mouseState = default;

        // The slide ends at its time limit or when slide input is released; in one named scene a
        // release before the 0.65 second Rc4Clock minimum does not end it.
        if (sliding && (Time.time >= slideUntil || (!SlideInputIsHeld(touchscreen) && !(gameObject.scene.name == "Game_istiklal3d" && GameManager.Rc4Clock < ka10SlideMinUntil))))
            StopSlide();
    }

    bool SlideInputIsHeld(Touchscreen touchscreen)
    {
        // Any source counts: on-screen button, S or Down key, a touch whose gesture began the
        // slide, or the mouse off mobile.
        if (slideButtonHeld) return true;
        var kb = Keyboard.current;
        if (kb != null && (kb.sKey.isPressed || kb.downArrowKey.isPressed)) return true;
        if (touchscreen != null && touchStates != null)
        {
            int count = Mathf.Min(touchscreen.touches.Count, touchStates.Length);
            for (int index = 0; index < count; index++)
                if (touchStates[index].slideHeld && touchscreen.touches[index].press.isPressed)
                    return true;
        }
        return !Application.isMobilePlatform && mouseState.slideHeld && Mouse.current != null && Mouse.current.leftButton.isPressed;
    }

    void HandleGesture(ref GestureState state, bool began, bool held, bool ended, Vector2 position)
    {
        // A new press restarts the gesture from the current position and clock.
        if (began) { state.tracking = true; state.consumed = false; state.movedForSwipe = false; state.start = position; state.beganAt = GameManager.Rc4Clock; }
        if (!state.tracking) return;

        // Example at 160 dpi: 0.03 in is 4.8 px, clamped up to 6 px.
        if (!state.consumed && (held || ended) && Vector2.Distance(position, state.start) >= DistancePixels(earlyMovementInches, 6f, 32f))
            state.movedForSwipe = true;

        if (!state.consumed && (held || ended))
        {
            Vector2 delta = position - state.start;
            // At 160 dpi, 0.15 in is 24 px, clamped up to 25 px.
            float distance = DistancePixels(swipeDistanceInches, 25f, 160f);
            float horizontal = Mathf.Abs(delta.x), vertical = Mathf.Abs(delta.y);
            // The 1.01 floor keeps an exact diagonal from counting as a direction.
            float ratio = Mathf.Max(1.01f, directionRatio);

            // Example: delta (40, 20) gives 40 ≥ 25 and 40 ≥ 22.4, so the runner moves one lane
            // right.
            if (horizontal >= distance && horizontal >= vertical * ratio)
            {
                ChangeLane(delta.x > 0f ? 1 : -1); state.consumed = true;
            }
            else if (delta.y >= distance && vertical >= horizontal * ratio)
            {
                // An upward swipe requests a boost only with full energy and no boost running; the
                // gesture is consumed either way.
                if (energySystem != null && !energySystem.IsBoosting && energySystem.Energy >= Mathf.Max(1, energySystem.energyCapacity))
                    energySystem.RequestBoost();
                state.consumed = true;
            }
            else if (delta.y <= -distance && vertical >= horizontal * ratio)
            {
                // Short-circuit: a down swipe first seen on the release frame is consumed without
                // sliding.
                if (held && TrySlide()) state.slideHeld = true;
                state.consumed = true;
            }
        }

        // Responsive stationary jump: execute after a short hold, independent of OS touch slop.
        // Rc4Clock keeps simulation time stable when Unity timeScale unexpectedly becomes 0.
        if (!state.consumed && held && !ended && !state.movedForSwipe && GameManager.Rc4Clock - state.beganAt >= stationaryJumpDelay)
        {
            TryJump();
            state.consumed = true;
        }

        // Ends on release or when the pointer is no longer pressed; an unconsumed short, small
        // press becomes a tap jump, then the state is cleared.
        if (ended || (!held && !began))
        {
            if (!state.consumed)
            {
                float elapsed = GameManager.Rc4Clock - state.beganAt;
                float moved = Vector2.Distance(position, state.start);
                // At 160 dpi the tap limit is 0.11 × 160 = 17.6 px, inside the 14–100 px clamp;
                // the time limit never drops below 0.12 s.
                if (elapsed <= Mathf.Max(0.12f, tapMaxSeconds) && moved <= DistancePixels(tapMovementInches, 14f, 100f)) TryJump();
            }
            state = default;
        }
    }

    static float DistancePixels(float inches, float minimum, float maximum)
    {
        float dpi = Screen.dpi;
        // Any DPI outside 80–700, including a reported 0, falls back to 160.
        if (dpi < 80f || dpi > 700f) dpi = 160f; // conservative fallback for unreported DPI
        return Mathf.Clamp(inches * dpi, minimum, maximum);
    }
    public void PressLeftButton() { ChangeLane(-1); }
    public void PressRightButton() { ChangeLane(1); }

    private void ChangeLane(int step)
    {
        if (!running) return;
        // At an outer lane a further step clamps to the same lane and returns with no sound.
        int nextLane = Mathf.Clamp(currentLane + step, -1, 1);
        if (nextLane == currentLane) return;
        currentLane = nextLane;
        if (v087Audio != null)
            v087Audio.PlaySidestep();
    }

    private void TryJump()
    {
        if (!running || IsSliding) return;
        // In the air the request is buffered for jumpBufferSeconds and fired on landing if it is
        // still valid.
        if (!canJump)
        {
            if (jumpBufferSeconds > 0f) jumpQueuedUntil = GameManager.Rc4Clock + jumpBufferSeconds;
            return;
        }
        PerformJump();
    }

    private void PerformJump()
    {
        // Rechecked because the collision handler also calls this for buffered jumps.
        if (!running || !canJump || IsSliding) return;
        jumpQueuedUntil = -1f;
        // Clearing canJump at once stops a second request before lift-off from adding another
        // impulse.
        canJump = false;
        if (runnerAnimator != null)
        {
            runnerAnimator.SetBool(IsAirborne, true);
            runnerAnimator.SetTrigger(JumpTrigger);
        }
        // An impulse changes velocity by jumpForce / mass; 18 on a mass of 1 gives 18 units/s
        // upward.
        rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
        if (v087Audio != null)
            v087Audio.PlayJump();
    }

    /// <summary>
    /// TrySlide returns true for an already running slide too, so the button still counts as held.
    /// </summary>
    public void PressSlideButton() { if (TrySlide()) slideButtonHeld = true; }
    /// <summary>
    /// Releasing the button always ends the slide here, without the minimum hold that Update
    /// applies.
    /// </summary>
    public void ReleaseSlideButton() { slideButtonHeld = false; if (sliding) StopSlide(); }

    bool TrySlide()
    {
        // Allowed when grounded, or when Ground is just below, so a slide can start right before
        // landing.
        if (!running || (!canJump && !GroundIsClose())) return false;
        if (sliding) return true;
        sliding = true;
        Debug.Log("[V0934A] KAYMA_BASLADI: basili tut / 0.90 saniye sinir", this);
        // The time limit is never shorter than 0.3 s.
        slideUntil = Time.time + Mathf.Max(0.3f, slideSeconds);
        // Minimum hold, measured in Rc4Clock, used by the release check in Update.
        ka10SlideMinUntil = GameManager.Rc4Clock + 0.65f;
        jumpQueuedUntil = -1f;
        if (bodyCollider != null)
        {
            // Keep the original foot plane.
            float height = standingColliderSize.y * slidingBodyHeightRatio;
            bodyCollider.size = new Vector3(standingColliderSize.x, height, standingColliderSize.z);
            // The center drops by half the lost height: standing 2.0 with ratio 0.43 gives 0.86
            // high, center 0.57 lower, bottom unchanged.
            bodyCollider.center = standingColliderCenter + Vector3.down * ((standingColliderSize.y - height) * 0.5f);
        }
        if (runnerVisual != null)
        {
            // The visual stays at standing scale; the crouch is shown only by the pitch in
            // LateUpdate.
            runnerVisual.localScale = standingVisualScale;
            runnerVisual.localPosition = standingVisualPosition;
        }
        return true;
    }

    bool GroundIsClose()
    {
        // The ray starts 0.18 above the root and reaches 0.75 below it, ignoring triggers; any
        // Ground-tagged hit counts.
        RaycastHit[] hits = Physics.RaycastAll(transform.position + Vector3.up * 0.18f,
            Vector3.down, 0.93f, Physics.AllLayers, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++) if (hits[i].collider != null && hits[i].collider.CompareTag("Ground")) return true;
        return false;
    }

    void StopSlide()
    {
        bool wasSliding = sliding;
        sliding = false; slideButtonHeld = false; slideUntil = 0f;
        if (bodyCollider != null) { bodyCollider.size = standingColliderSize; bodyCollider.center = standingColliderCenter; }
        if (runnerVisual != null)
        {
            runnerVisual.localScale = standingVisualScale;
            runnerVisual.localPosition = standingVisualPosition;
            // The rotation is reset only after a real slide, so the visual faces the run direction
            // without the crouch pitch.
            if (wasSliding) runnerVisual.localRotation = Quaternion.Euler(0f, runFacingY, 0f);
        }
    }

    private void OnDisable() { StopSlide(); }

    private void FixedUpdate()
    {
        if (!running) return;

        float targetX = startingX + currentLane * laneSpacing;
        // Example: speed 12 with a 0.02 s step moves 0.24 per step, so a 2-unit lane change takes
        // about 9 steps.
        float newX = Mathf.MoveTowards(rb.position.x, targetX, laneChangeSpeed * Time.fixedDeltaTime);
        if (!Mathf.Approximately(newX, rb.position.x))
            rb.MovePosition(new Vector3(newX, rb.position.y, rb.position.z));
    }

    private void LateUpdate()
    {
        if (!running || runnerVisual == null) return;

        float targetX = startingX + currentLane * laneSpacing;
        // Fraction of a lane still to travel, signed by direction; it is ±1 at the start of a
        // change and 0 once aligned.
        float laneAlignment = Mathf.Clamp(
            (targetX - transform.position.x) / Mathf.Max(0.01f, laneSpacing), -1f, 1f);
        // Sliding is only a short visual crouch; the gameplay move remains the existing slide.
        Quaternion target = Quaternion.Euler(
            IsSliding ? -57f : 0f,
            runFacingY + (laneAlignment * laneLookAngle),
            -laneAlignment * laneLeanAngle);
        // Exponential blend factor, so the smoothing speed does not depend on frame rate.
        float blend = 1f - Mathf.Exp(-Mathf.Max(0.1f, laneTiltSmoothness) * Time.deltaTime);
        runnerVisual.localRotation = Quaternion.Slerp(
            runnerVisual.localRotation, target, blend);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!collision.gameObject.CompareTag("Ground")) return;

        groundContacts++;
        bool wasAirborne = !canJump;
        canJump = true;
        if (running && wasAirborne && v087Audio != null) v087Audio.PlayLand();
        if (runnerAnimator != null)
            runnerAnimator.SetBool(IsAirborne, false);

        // A jump buffered before landing fires now if its Rc4Clock deadline has not passed;
        // otherwise the buffer is cleared.
        if (running && GameManager.Rc4Clock <= jumpQueuedUntil)
            PerformJump();
        else
            jumpQueuedUntil = -1f;
    }

    private void OnCollisionExit(Collision collision)
    {
        if (!collision.gameObject.CompareTag("Ground")) return;
        // Only leaving the last ground contact makes the runner airborne.
        if (--groundContacts > 0) return;

        canJump = false;
        if (running && runnerAnimator != null)
            runnerAnimator.SetBool(IsAirborne, true);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (running && other.CompareTag("Obstacle"))
        {
            // GameManager is looked up again in case it was missing at Awake.
            if (gameManager == null)
                gameManager = Object.FindFirstObjectByType<GameManager>();
            if (gameManager != null)
            {
                gameManager.EndRun();
            }
            else
            {
                // Without a GameManager the run cannot end properly:
                // fail visibly and stop this actor.
                SetRunning(false);
                Debug.LogError("[TelbeLio V9.8] GameManager missing on obstacle collision. Legacy scene fallback blocked; inspect the active Istiklal 3D scene.", this);
            }
        }
    }
}
