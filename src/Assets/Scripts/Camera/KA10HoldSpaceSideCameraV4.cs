using UnityEngine;
using UnityEngine.InputSystem;

// SPACE tap = ziplama, SPACE hold = manuel yan kamera.
[DefaultExecutionOrder(1600)]
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class KA10HoldSpaceSideCameraV4 : MonoBehaviour
{
    [Header("Reversible V3 install state - do not edit")]
    [HideInInspector] public bool v3WasEnabledBeforeInstallation;

    [Header("SPACE: short tap = jump; hold = manual side camera (desktop only)")]
    [Range(0.22f, 0.6f)] public float holdThresholdSeconds = 0.34f;
    [Range(0.12f, 0.65f)] public float blendInSeconds = 0.28f;
    [Range(0.12f, 0.65f)] public float blendOutSeconds = 0.27f;

    [Header("Side shot framing (does not touch FOV)")]
    [Range(2.6f, 4.4f)] public float sideOffset = 3.9f;
    [Range(1.5f, 4.8f)] public float behindOffset = 2.75f;
    [Range(1.4f, 3.3f)] public float upOffset = 2.15f;
    [Range(3.3f, 4.6f)] public float maxStreetX = 4.05f;
    [Range(0f, 2.5f)] public float aimAhead = 1.3f;

    [Header("Diagnostics")]
    public bool logWhenEngaged = true;

    static float pressedAt = -1f;
    static float activeThreshold = 0.34f;
    static bool tracking;
    static bool longHold;

    GameManager manager;
    PlayerController runner;
    KA10FirstRunTutorial tutorial;
    float blend;
    bool wasActive;

    public static bool SpaceTapJumpRequested()
    {
        var keyboard = Keyboard.current;
        if (keyboard == null) { ResetKeyState(); return false; }

        var key = keyboard.spaceKey;
        if (key.wasPressedThisFrame) { pressedAt = GameManager.Rc4Clock; tracking = true; longHold = false; }
        if (tracking && key.isPressed && pressedAt >= 0f &&
            GameManager.Rc4Clock - pressedAt >= activeThreshold)
        {
            longHold = true;
        }

        if (key.wasReleasedThisFrame)
        {
            bool shortTap = tracking && !longHold && pressedAt >= 0f &&
                GameManager.Rc4Clock - pressedAt < activeThreshold;
            ResetKeyState();
            return shortTap;
        }

        // Defensive recovery if focus is lost while Space is held.
        if (tracking && !key.isPressed) ResetKeyState();
        return false;
    }

    static void ResetKeyState()
    {
        pressedAt = -1f;
        tracking = false;
        longHold = false;
    }

    void Awake()
    {
        activeThreshold = Mathf.Clamp(holdThresholdSeconds, 0.22f, 0.6f);
        ResolveReferences();
    }

    void OnEnable()
    {
        activeThreshold = Mathf.Clamp(holdThresholdSeconds, 0.22f, 0.6f);
        blend = 0f;
        wasActive = false;
    }

    void OnDisable()
    {
        blend = 0f;
        wasActive = false;
        ResetKeyState();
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
        if (manager == null || runner == null) ResolveReferences();

        bool raceActive = manager != null && manager.IsRunning && runner != null;
        if (!raceActive) ResetKeyState();

        var keyboard = Keyboard.current;
        bool spaceHeld = raceActive && tracking && longHold && keyboard != null &&
            keyboard.spaceKey.isPressed;
        // Never compete with early-run teaching.
        bool desired = spaceHeld &&
            runner.IsGrounded && !runner.IsSliding && Time.timeScale >= 0.9f &&
            (tutorial == null || !tutorial.IsTutorialActive);

        if (desired && !wasActive && logWhenEngaged)
        {
            Debug.Log("[RA SPACE SIDE V4] Yan kamera aktif: Space basili, 3/4 yan aci.", this);
        }
        wasActive = desired;

        float step = GameManager.Rc4Delta / Mathf.Max(0.12f, desired ? blendInSeconds : blendOutSeconds);
        blend = Mathf.MoveTowards(blend, desired ? 1f : 0f, step);
        if (blend <= 0.001f) return;

        var startPosition = transform.position;
        var startRotation = transform.rotation;
        var player = runner.transform.position;
        float side = player.x > 0.55f ? -1f : 1f;
        float x = Mathf.Clamp(player.x + side * sideOffset, -Mathf.Max(3.3f, maxStreetX), Mathf.Max(3.3f, maxStreetX));
        var end = new Vector3(x, player.y + upOffset, player.z - behindOffset);
        var aim = player + Vector3.up * 1.17f + Vector3.forward * aimAhead;
        var endRotation = Quaternion.LookRotation((aim - end).normalized, Vector3.up);
        float eased = blend * blend * (3f - 2f * blend);
        transform.position = Vector3.Lerp(startPosition, end, eased);
        transform.rotation = Quaternion.Slerp(startRotation, endRotation, eased);
    }
}
