/*
 * Moves the attached camera toward a three-quarter side shot of the runner while the C key is held
 * or two fingers have stayed on a touchscreen past a delay, then eases it back once the request
 * ends. Touch state lives in static fields that change only through HandleTouchInput and the reset
 * helpers, and LateUpdate reads it through TwoFingerCameraRequested. Execution order 1600 runs
 * this LateUpdate after scripts with a lower order, and it blends from whatever pose the camera
 * already holds that frame, so it layers over the base camera instead of replacing it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

// Side camera on a held C key or a two-finger touch hold; SPACE tap remains jump
// and SPACE hold does not switch the camera.
[DefaultExecutionOrder(1600)]
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class KA10ManualSideCameraV5 : MonoBehaviour
{
    [Header("Keyboard: hold C. Space remains an immediate jump.")]
    [Range(0.12f, 0.65f)] public float blendInSeconds = 0.28f;
    [Range(0.12f, 0.65f)] public float blendOutSeconds = 0.27f;

    [Header("Touchscreen: hold TWO fingers (no extra button)")]
    [Range(0.15f, 0.6f)] public float twoFingerHoldSeconds = 0.25f;

    [Header("V4 side-camera framing (unchanged)")]
    [Range(2.6f, 4.4f)] public float sideOffset = 3.9f;
    [Range(1.5f, 4.8f)] public float behindOffset = 2.75f;
    [Range(1.4f, 3.3f)] public float upOffset = 2.15f;
    [Range(3.3f, 4.6f)] public float maxStreetX = 4.05f;
    [Range(0f, 2.5f)] public float aimAhead = 1.3f;

    [Header("Diagnostics")]
    public bool logWhenEngaged = true;

    static float pairStartedAt = -1f;
    static bool touchGestureReserved;
    static int pressedFingerCount;
    static float holdDelay = 0.25f;

    GameManager manager;
    PlayerController runner;
    KA10FirstRunTutorial tutorial;
    float blend;
    bool wasActive;

    /// <summary>
    /// True only while the view is requested and blend has reached 0.8; with blendInSeconds 0.28
    /// that is about 0.22 s after engaging.
    /// </summary>
    public bool V992SideViewEngaged => wasActive && blend >= 0.8f;

    /// <summary>
    /// Counts pressed touches each call, and the return value stays true after dropping from two
    /// fingers to one, until every finger lifts.
    /// </summary>
    public static bool HandleTouchInput(Touchscreen screen)
    {
        if (screen == null) { ResetTouchInput(); return false; }
        int pressed = 0;
        for (int i = 0; i < screen.touches.Count; i++)
            if (screen.touches[i].press.isPressed) pressed++;

        if (pressed >= 2)
        {
            // The timer starts only on the change from fewer than two fingers to two or more, so
            // adding a third finger keeps the original start time.
            if (pressedFingerCount < 2) pairStartedAt = GameManager.Rc4Clock;
            touchGestureReserved = true;
        }
        else
        {
            // Dropping below two fingers cancels the hold timer, so putting two fingers back down
            // restarts the full delay.
            pairStartedAt = -1f;
            if (pressed == 0) touchGestureReserved = false;
        }
        pressedFingerCount = pressed;
        return touchGestureReserved;
    }

    public static void Rc4ClearTouch() { ResetTouchInput(); }

    static void ResetTouchInput()
    {
        touchGestureReserved = false;
        pressedFingerCount = 0;
        pairStartedAt = -1f;
    }

    /// <summary>
    /// Example: with holdDelay 0.25 and a pair that started at clock 10.0, this turns true at 10.25
    /// and stays true while both fingers remain down.
    /// </summary>
    static bool TwoFingerCameraRequested =>
        pressedFingerCount >= 2 && pairStartedAt >= 0f &&
        GameManager.Rc4Clock - pairStartedAt >= holdDelay;

    void Awake()
    {
        ResolveReferences();
    }

    void OnEnable()
    {
        blend = 0f;
        wasActive = false;
        // holdDelay is static and shared by every instance; LateUpdate applies it again each frame
        // so inspector changes take effect.
        holdDelay = Mathf.Clamp(twoFingerHoldSeconds, 0.15f, 0.6f);
        ResetTouchInput();
    }

    void OnDisable()
    {
        blend = 0f;
        wasActive = false;
        ResetTouchInput();
    }

    void ResolveReferences()
    {
        var liveCamera = GetComponent<KosanAdamV081LiveCamera>();
        if (liveCamera != null)
        {
            if (liveCamera.gameManager != null) manager = liveCamera.gameManager;
            if (liveCamera.player != null) runner = liveCamera.player.GetComponent<PlayerController>();
        }
        if (manager == null) manager = FindFirstObjectByType<GameManager>();
        if (manager != null)
        {
            if (runner == null && manager.player != null)
                runner = manager.player.GetComponent<PlayerController>();
            tutorial = manager.GetComponent<KA10FirstRunTutorial>();
        }
    }

    void LateUpdate()
    {
        if (GameManager.Rc4Paused) return;
        // While either reference is missing, the lookup runs again every frame, including the
        // FindFirstObjectByType scan.
        if (manager == null || runner == null) ResolveReferences();

        bool raceActive = manager != null && manager.IsRunning && runner != null;
        // Clearing pressedFingerCount here means fingers already down when the race starts begin
        // timing from the next HandleTouchInput call.
        if (!raceActive) ResetTouchInput();

        holdDelay = Mathf.Clamp(twoFingerHoldSeconds, 0.15f, 0.6f);
        var keyboard = Keyboard.current;
        bool cameraKeyHeld = keyboard != null && keyboard.cKey.isPressed;
        // The view also drops while the runner is airborne or sliding, or when time scale is below
        // 0.9; an active tutorial blocks it unless that tutorial allows the side-camera lesson.
        bool requestedView = raceActive && (cameraKeyHeld || TwoFingerCameraRequested) &&
            runner.IsGrounded && !runner.IsSliding && Time.timeScale >= 0.9f &&
            (tutorial == null || !tutorial.IsTutorialActive || tutorial.V992SideCameraLessonAllowed);

        if (requestedView && !wasActive && logWhenEngaged)
        {
            Debug.Log("[RA SIDE V5] Yan kamera: " +
                (cameraKeyHeld ? "C basili" : "iki parmak basili") + ".", this);
        }
        wasActive = requestedView;

        // blendInSeconds and blendOutSeconds give the time for a full sweep; with a delta of 0.016
        // and 0.28 s, each frame moves blend by about 0.057. The 0.12 floor caps the speed.
        float step = GameManager.Rc4Delta / Mathf.Max(0.12f, requestedView ? blendInSeconds : blendOutSeconds);
        blend = Mathf.MoveTowards(blend, requestedView ? 1f : 0f, step);
        // Near zero the camera is left exactly as earlier scripts placed it.
        if (blend <= 0.001f) return;

        var startPosition = transform.position;
        var startRotation = transform.rotation;
        var player = runner.transform.position;
        // The camera goes to the side opposite the runner: at x 1.0 it sits at 1 − 3.9 = −2.9, and
        // at x 0 it sits at 3.9, inside the ±4.05 clamp, whose bound is never below 3.3.
        float side = player.x > 0.55f ? -1f : 1f;
        float x = Mathf.Clamp(player.x + side * sideOffset, -Mathf.Max(3.3f, maxStreetX), Mathf.Max(3.3f, maxStreetX));
        var end = new Vector3(x, player.y + upOffset, player.z - behindOffset);
        // Aims 1.17 m above the runner's pivot and aimAhead metres along world +z.
        var aim = player + Vector3.up * 1.17f + Vector3.forward * aimAhead;
        var endRotation = Quaternion.LookRotation((aim - end).normalized, Vector3.up);
        // Smoothstep easing: blend 0.25 gives 0.156 and blend 0.5 gives 0.5, so the start and the
        // end of the move are softened.
        float eased = blend * blend * (3f - 2f * blend);
        transform.position = Vector3.Lerp(startPosition, end, eased);
        transform.rotation = Quaternion.Slerp(startRotation, endRotation, eased);
    }
}
