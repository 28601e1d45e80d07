using UnityEngine;

/// <summary>
/// KOŞAN ADAM V0.8.1 — Canlı Koşu Kamerası
///
/// Sahnedeki hazır Main Camera'da kullanılır. Kamera pozisyonu/yönü yukarıdan
/// zorlanmaz; oyunun tasarladığı ana bakış açısı korunur. Şerit değişiminde küçük
/// bir kayma/bakış yapılır; hile yok, engel değiştirme yok.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class KosanAdamV081LiveCamera : MonoBehaviour
{
    [Header("Existing scene references")]
    public Transform player;
    public GameManager gameManager;

    [Header("Lane camera - tune after testing in 9:16")]
    [Min(0.1f)] public float laneSpacing = 2.0f;
    [Range(0f, 1.2f)] public float sideShift = 0.55f;
    [Range(0f, 10f)] public float sideLookDegrees = 5f;
    [Range(0f, 2f)] public float sideRollDegrees = 0.4f;
    [Range(0.05f, 1f)] public float smoothingSeconds = 0.30f;

    [Header("V0.9.2 - character selection framing")]
    [Range(0f, 2f)] public float menuCameraUp = 0.5f;
    [Range(0f, 3f)] public float menuCameraBack = 1.1f;
    [Range(0.05f, 1f)] public float menuTransition = 0.30f;

    [Header("V0.8.2 - Turbo camera (restored in V0.9.2 FULL fix)")]
    [Range(0f, 12f)] public float boostFovIncrease = 5.0f;
    [Range(0f, 3f)] public float fovIncreasePerLevel = 0.7f;
    [Range(0.05f, 1f)] public float fovSmoothingSeconds = 0.25f;

    private Camera sceneCamera;
    private KosanAdamV08EnergySystem energySystem;
    private float baseFov;
    private float fovVelocity;
    private float menuBlend;
    private Vector3 basePosition;
    private Quaternion baseRotation;
    private float initialPlayerX;
    private float currentSide;
    private float sideVelocity;

    private void Awake()
    {
        sceneCamera = GetComponent<Camera>();
        // Every frame rebuilds the pose from this snapshot, so runtime edits to the transform are
        // overwritten.
        basePosition = transform.position;
        baseRotation = transform.rotation;
        baseFov = sceneCamera != null ? sceneCamera.fieldOfView : 60f;

        if (player != null)
            initialPlayerX = player.position.x;

        if (gameManager != null)
            energySystem = gameManager.GetComponent<KosanAdamV08EnergySystem>();
    }

    private void LateUpdate()
    {
        if (GameManager.Rc4Paused || Time.deltaTime <= 0f) return;
        if (player == null || gameManager == null) return;

        // Lane lean only follows the runner once the Play button has been hidden.
        bool laneCameraActive = gameManager.playButton != null
            && !gameManager.playButton.activeSelf;
        float targetSide = 0f;
        if (laneCameraActive)
        {
            // Offset in lanes, capped at one lane: 2m right with spacing 2 gives 1.
            targetSide = Mathf.Clamp(
                (player.position.x - initialPlayerX) / Mathf.Max(0.1f, laneSpacing),
                -1f, 1f);
        }
        currentSide = Mathf.SmoothDamp(
            currentSide,
            targetSide,
            ref sideVelocity,
            Mathf.Max(0.05f, smoothingSeconds),
            Mathf.Infinity,
            Time.deltaTime);

        bool menuVisible = gameManager.playButton != null
            && gameManager.playButton.activeInHierarchy;
        bool selectingCharacter = !gameManager.IsRunning && menuVisible;
        // Moves linearly, taking menuTransition seconds for a full fade.
        menuBlend = Mathf.MoveTowards(
            menuBlend,
            selectingCharacter ? 1f : 0f,
            Time.deltaTime / Mathf.Max(0.05f, menuTransition));
        Vector3 menuFocusOffset =
            baseRotation *
            new Vector3(0f, menuCameraUp, -menuCameraBack);
        transform.position =
            basePosition +
            baseRotation * Vector3.right * (currentSide * sideShift) +
            menuFocusOffset * menuBlend;
        transform.rotation =
            baseRotation *
            Quaternion.Euler(
                0f,
                currentSide * sideLookDegrees,
                -currentSide * sideRollDegrees);

        // When this path runs it replaces, rather than adds to, the lane lean position and
        // rotation set above.
        if (istiklal3DLaneFollow)
        {
            // Opt-in Istiklal-only: damped player-follow along world X, on top
            // of the unchanged base pose.
            if (gameObject.scene.path == Istiklal3DScene)
            {
                float target = FollowLaneX(gameManager.IsRunning);
                // Offset is along world X, unlike the camera-right offset of the default lane
                // frame.
                transform.position = basePosition
                    + Vector3.right * target
                    + menuFocusOffset * menuBlend;
                float yawNorm = Mathf.Clamp(
                    target / Mathf.Max(0.1f, laneSpacing), -1f, 1f);
                transform.rotation = baseRotation
                    * Quaternion.Euler(0f, yawNorm * istiklal3DLaneYaw, 0f);

                if (istiklal3DArcFraming) ApplyArcFraming(target);
            }
            // Every other scene keeps the original lane frame.
        }

        if (sceneCamera != null)
        {
            float targetFov = baseFov;
            if (gameManager.IsRunning &&
                energySystem != null &&
                energySystem.IsBoosting)
            {
                float boostAdd =
                    boostFovIncrease +
                    Mathf.Max(0, energySystem.BoostLevel - 1) *
                    fovIncreasePerLevel;
                // Example: base 60, boost 5, level 3 gives 60 + 5 + 2 * 0.7 = 66.4, kept within 20
                // to 95.
                targetFov = Mathf.Clamp(baseFov + boostAdd, 20, 95);
            }
            sceneCamera.fieldOfView = Mathf.SmoothDamp(
                sceneCamera.fieldOfView,
                targetFov,
                ref fovVelocity,
                Mathf.Max(0.05f, fovSmoothingSeconds),
                Mathf.Infinity,
                Time.deltaTime);
        }
    }

    private void OnDisable()
    {
        // Restores the captured pose and FOV only in play mode.
        if (Application.isPlaying)
        {
            transform.position = basePosition;
            transform.rotation = baseRotation;
            if (sceneCamera != null) sceneCamera.fieldOfView = baseFov;
        }
    }

    // ==================== Istiklal 3D fast lane follow (opt-in) ====================
    // Only applies when istiklal3DLaneFollow is set and the camera is in the
    // Istiklal 3D scene; other scenes keep the lane frame above.

    [Header("Istiklal 3D - lane follow (scene opt-in)")]
    public bool istiklal3DLaneFollow;
    [Range(0f, 3f)] public float istiklal3DLaneYaw;
    [Range(0.04f, 0.25f)] public float istiklal3DFollowSeconds = 0.10f;
    public bool istiklal3DTramClearance = true;

    private float followX;
    private float followVelocity;
    private int tramSide;
    /// <summary>
    /// Overlaps beyond 64 are dropped by the query.
    /// </summary>
    private readonly Collider[] tramProbe = new Collider[64];
    private const string Istiklal3DScene = "Assets/KosanAdam/Tracks/istiklal3d/Scenes/Game_istiklal3d.unity";

    // A tram counts when it sits within 1.2m of the camera's X: a 1.65m
    // parallel offset then leaves a 0.45m margin to absorb normal follow lag.
    private bool TryNearbyTram(out Transform tram)
    {
        tram = null;
        // Closest tram along Z wins; anything 4.75m or more ahead or behind is ignored even if the
        // box caught it.
        float best = 4.75f;
        int found = Physics.OverlapBoxNonAlloc(
            basePosition, new Vector3(3.5f, 2.0f, 3.3f), tramProbe,
            Quaternion.identity, ~0, QueryTriggerInteraction.Collide);
        for (int i = 0; i < found; i++)
        {
            Collider candidate = tramProbe[i];
            if (candidate == null) continue;
            // Colliders from other loaded scenes are skipped.
            if (candidate.gameObject.scene != gameObject.scene) continue;
            var hit = candidate.GetComponent<KosanAdamV0942jTramHit>();
            if (hit == null || !hit.isActiveAndEnabled) continue;
            float chaseGap = Mathf.Abs(hit.transform.position.z - basePosition.z);
            // Genuine hit boxes line up both X (|dx| <= 1.2m) and Z.
            if (chaseGap >= best || Mathf.Abs(hit.transform.position.x - basePosition.x) > 1.2f) continue;
            best = chaseGap;
            tram = hit.transform;
        }
        return tram != null;
    }

    private float FollowLaneX(bool running)
    {
        // The player's own lane spacing takes priority over the camera field.
        var controller = player.GetComponent<PlayerController>();
        float spacing = Mathf.Max(
            0.1f,
            controller != null ? controller.laneSpacing : laneSpacing);
        // Outside a run the follow eases back to the base X.
        float requested = running
            ? Mathf.Clamp(player.position.x - initialPlayerX, -spacing, spacing)
            : 0f;
        Transform tram = null;
        bool clearanceNear = running && istiklal3DTramClearance
            && TryNearbyTram(out tram);
        float shoulder = 0f;
        if (clearanceNear)
        {
            float tramX = tram.position.x - basePosition.x;
            // The side is chosen once per tram encounter and kept until no tram is near, so the
            // camera never flips across the tram mid-pass.
            if (tramSide == 0)
            {
                // Prefer the currently followed shoulder; if that is invalid,
                // choose the side the player already requested.
                float remembered = followX - tramX;
                // When the followed X is within 0.35m of the tram, its side is ambiguous, so the
                // player's requested X decides instead; an exact zero picks +1.
                if (Mathf.Abs(remembered) < 0.35f) remembered = requested - tramX;
                tramSide = remembered < 0f ? -1 : 1;
            }
            // Shoulder sits beside the tram, at most 1.65m out. Example: tramX 0.5, side +1,
            // spacing 2 gives 2.15, which the clamp below cuts to 2.0.
            shoulder = tramX + tramSide * Mathf.Min(spacing, 1.65f);
            requested = tramSide > 0
                ? Mathf.Max(requested, shoulder)
                : Mathf.Min(requested, shoulder);
        }
        else tramSide = 0;
        // Tram shoulder or not, the target never leaves one lane spacing either side of the start
        // X.
        requested = Mathf.Clamp(requested, -spacing, spacing);
        followX = Mathf.SmoothDamp(
            followX, requested, ref followVelocity,
            Mathf.Max(0.04f, istiklal3DFollowSeconds), float.PositiveInfinity,
            Time.deltaTime);
        // Inside 3.55m along Z the damped X is hard-latched to the shoulder; zeroing the velocity
        // stops SmoothDamp momentum from carrying it back toward the tram next frame.
        if (clearanceNear && Mathf.Abs(tram.position.z - basePosition.z) <= 3.55f)
        {
            float safeShoulder = Mathf.Clamp(shoulder, -spacing, spacing);
            float latched = tramSide > 0
                ? Mathf.Max(followX, safeShoulder)
                : Mathf.Min(followX, safeShoulder);
            if (!Mathf.Approximately(latched, followX)) followVelocity = 0f;
            followX = latched;
        }
        return followX;
    }

    /// <summary>Read-only diagnostic/runtime state for the proximity tram guard.</summary>
    public bool Istiklal3DTramGuardActive => tramSide != 0;

    // ======== Istiklal 3D safe shoulder framing (opt-in, V3) ========
    // Shoulder offset, pitch, yaw and roll blend in once the run starts and
    // reset while it is not running; near a tram the shoulder never crosses
    // the tram-clearance offset.
    [Header("Istiklal 3D - safe shoulder framing V3 (scene opt-in)")]
    public bool istiklal3DArcFraming;
    [Range(0f, 1f)] public float istiklal3DArcHeight = 0.60f;
    [Range(0f, 6f)] public float istiklal3DArcPitch = 4f;
    [Range(0.35f, 1.05f)] public float istiklal3DArcShoulder = 0.85f;
    [Range(0f, 0.25f)] public float istiklal3DArcSwing = 0.15f;
    [Range(0f, 6f)] public float istiklal3DArcYaw = 4f;
    [Range(0f, 2.5f)] public float istiklal3DArcRoll = 1.5f;
    private float arcShoulder;
    private float arcShoulderVelocity;
    private float arcYaw;
    private float arcRoll;
    private float arcBlend;
    private int arcSide = 1;

    [Header("Istiklal 3D - mirrored shoulder V4 (scene opt-in)")]
    public bool istiklal3DMirrorShoulder;
    [Range(0f, 0.5f)] public float istiklal3DCentreShoulder = 0.25f;

    private void ApplyArcFraming(float laneX)
    {
        // Menu and countdown keep the lane-follow frame; framing state resets.
        if (!gameManager.IsRunning)
        {
            arcShoulder = arcShoulderVelocity = arcYaw = arcRoll = arcBlend = 0f;
            arcSide = 1;
            return;
        }
        float dt = Time.deltaTime;
        // Latch the shoulder side until the player moves clearly into an
        // outer lane; a passing tram overrides it.
        float sideX = player.position.x - initialPlayerX;
        if (sideX > 0.35f) arcSide = 1;
        else if (sideX < -0.35f) arcSide = -1;
        int framingSide = tramSide != 0 ? tramSide : arcSide;
        // Follow speed normalised so 7 m/s counts as full swing; 3.5 m/s gives 0.5.
        float lateral = Mathf.Clamp(followVelocity / 7f, -1f, 1f);
        float swing = istiklal3DArcShoulder
            + Mathf.Abs(lateral) * istiklal3DArcSwing;
        float targetShoulder = framingSide * swing;
        if (istiklal3DMirrorShoulder && tramSide == 0)
        {
            float lanePos = Mathf.Clamp(
                sideX / Mathf.Max(0.1f, laneSpacing), -1f, 1f);
            // At the centre lane k is 0 and the centre shoulder applies; in an outer lane k is 1
            // and the shoulder moves to the opposite side from the player.
            float k = Mathf.SmoothStep(0f, 1f, Mathf.Abs(lanePos));
            targetShoulder = Mathf.Lerp(
                istiklal3DCentreShoulder,
                -Mathf.Sign(lanePos) * swing, k);
        }
        // Damp only the shoulder lead; the lateral move is already damped by
        // the lane follow.
        arcShoulder = Mathf.SmoothDamp(
            arcShoulder, targetShoulder,
            ref arcShoulderVelocity, 0.2f, Mathf.Infinity, dt);
        // The framing fades in fully 0.3s after the run starts.
        arcBlend = Mathf.MoveTowards(arcBlend, 1f, dt / 0.3f);

        float trackX = basePosition.x + laneX;
        // Absolute world X limit, independent of lane spacing.
        float shoulderX = Mathf.Clamp(
            trackX + arcShoulder * arcBlend, -3.05f, 3.05f);
        // With a tram near, the shoulder may only lean away from it, never past the track toward
        // the tram.
        if (tramSide > 0) shoulderX = Mathf.Max(shoulderX, trackX);
        else if (tramSide < 0) shoulderX = Mathf.Min(shoulderX, trackX);
        // A floor of 6m keeps the look yaw shallow when the player is close to the camera in Z.
        float depth = Mathf.Max(
            6f, Mathf.Abs(player.position.z - basePosition.z) + 4f);
        // Mirrored mode looks at 0.85*x; otherwise keep the 0.45*x look target.
        float targetYaw = Mathf.Clamp(
            Mathf.Atan2(basePosition.x
                + sideX * (istiklal3DMirrorShoulder && tramSide == 0
                    ? 0.85f : 0.45f)
                - shoulderX, depth) * Mathf.Rad2Deg
            + lateral * istiklal3DArcYaw, -12f, 12f);
        // Frame-rate independent smoothing: at 60 fps this is about 0.15 per frame.
        float amount = 1f - Mathf.Exp(-10f * dt);
        arcYaw = Mathf.Lerp(arcYaw, targetYaw, amount);
        arcRoll = Mathf.Lerp(
            arcRoll, -lateral * istiklal3DArcRoll, amount);

        Vector3 pose = transform.position;
        // Adds only the shoulder delta on top of the lane-follow position already written this
        // frame.
        pose.x += shoulderX - trackX;
        pose.y += istiklal3DArcHeight * arcBlend;
        transform.position = pose;
        transform.rotation = baseRotation
            * Quaternion.Euler(
                istiklal3DArcPitch * arcBlend,
                arcYaw * arcBlend,
                arcRoll * arcBlend);
    }
}
