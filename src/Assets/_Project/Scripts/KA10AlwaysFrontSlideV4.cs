/*
 * Each LateUpdate in the Game_istiklal3d scene, while the manager reports running, watches the
 * runner's slide flag and turns each slide into a front camera shot with optional slow motion. A
 * slide start caches the runner's renderers and asks timeOwner for slow time through BeginSlideG1,
 * found by reflection, or sets Time.timeScale itself when those methods are absent. A slide end,
 * leaving the scene or run, disabling or destroying hands time back through EndSlow. Meanwhile a
 * blend value eases the camera from its current pose to a point on the runner's +z side that looks
 * back at the body. Execution order 3100 places this after lower-ordered scripts in the frame.
 */
using UnityEngine;

/// <summary>
/// KA10 front slide V4: every accepted ground/bridge slide gets a stable
/// front side-profile camera; speed returns to normal only after the slide ends.
/// </summary>
[DefaultExecutionOrder(3100)]
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public sealed class KA10AlwaysFrontSlideV4 : MonoBehaviour
{
    [Header("Test: front view on EVERY accepted slide, including bridges")]
    public bool alwaysFront = true;
    public bool useSlowMotion = true;
    [Range(2.4f, 5.5f)] public float frontDistance = 3.1f;
    [Range(0f, 1.9f)] public float sideOffset = 0.85f;
    [Range(0.05f, 0.5f)] public float enterSeconds = 0.14f;
    [Range(0.05f, 0.5f)] public float exitSeconds = 0.16f;
    [Range(0.25f, 0.8f)] public float slowTimeScale = 0.36f;
    [Range(0.75f, 1.4f)] public float slowRealSeconds = 1.35f;
    public bool debugLog = true;

    public PlayerController runner;
    public GameManager manager;
    public KosanAdamV094CinematicTime timeOwner;

    /// <summary>
    /// Last frame's slide flag; comparing it with the current flag detects slide start and end.
    /// </summary>
    bool wasSliding;
    float blend;
    int slideNumber;
    /// <summary>
    /// Records which slow-motion path this component started, so EndSlow undoes only its own
    /// change.
    /// </summary>
    bool ownsG1;
    bool ownsFallback;
    /// <summary>
    /// Time values saved by the fallback path and put back by EndSlow.
    /// </summary>
    float oldTimeScale;
    float oldFixedDelta;
    System.Reflection.MethodInfo beginG1;
    System.Reflection.MethodInfo endG1;
    Renderer[] visualRenderers;

    bool IsIstiklalScene()
    {
        return gameObject.scene.IsValid() && gameObject.scene.name == "Game_istiklal3d";
    }

    void Awake()
    {
        // Only empty references are filled from sibling components; values set in the Inspector
        // are kept.
        KosanAdamV081LiveCamera legacyCamera = GetComponent<KosanAdamV081LiveCamera>();
        KosanAdamV0933CameraFocus focus = GetComponent<KosanAdamV0933CameraFocus>();
        if (runner == null && focus != null) runner = focus.runner;
        if (manager == null && legacyCamera != null) manager = legacyCamera.gameManager;
        if (timeOwner == null) timeOwner = GetComponent<KosanAdamV094CinematicTime>();
        if (timeOwner != null)
        {
            System.Type type = timeOwner.GetType();
            // Signatures must match exactly, BeginSlideG1(float, float) and EndSlideG1() with no
            // parameters; a mismatch leaves the field null and BeginSlow then uses the fallback.
            beginG1 = type.GetMethod("BeginSlideG1",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                null, new System.Type[] { typeof(float), typeof(float) }, null);
            endG1 = type.GetMethod("EndSlideG1",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                null, System.Type.EmptyTypes, null);
        }
    }

    void BeginSlow()
    {
        // Cleared first so that a skipped or failed request leaves EndSlow nothing to undo.
        ownsG1 = false;
        ownsFallback = false;
        if (!useSlowMotion || manager == null || !manager.IsRunning) return;

        if (beginG1 != null && endG1 != null && timeOwner != null)
        {
            try
            {
                // Arguments go in as real seconds, then time scale; only a boxed true counts as
                // ownership, so null or non-bool results leave ownsG1 false.
                object result = beginG1.Invoke(timeOwner, new object[] { slowRealSeconds, slowTimeScale });
                ownsG1 = result is bool && (bool)result;
                if (debugLog)
                    Debug.Log("[KA10 Slide V4] G1 slow request: owned=" + ownsG1 +
                        " (false can mean another cinematic already owns time)", this);
            }
            catch (System.Exception error)
            {
                Debug.LogWarning("[KA10 Slide V4] G1 invocation failed: " + error.Message, this);
            }
            // Returns even after a failed invoke, so the fallback never runs while both G1 methods
            // exist.
            return;
        }

        // Fallback only if the G1 time methods are unavailable.
        if (Time.timeScale > 0.98f && Time.timeScale < 1.02f)
        {
            oldTimeScale = Time.timeScale;
            oldFixedDelta = Time.fixedDeltaTime;
            Time.timeScale = slowTimeScale;
            // Keeps physics steps per real second unchanged: 0.02 * 0.36 / 1 gives 0.0072, and the
            // 0.002 floor only applies at very small scales.
            Time.fixedDeltaTime = Mathf.Max(0.002f, oldFixedDelta * slowTimeScale / oldTimeScale);
            ownsFallback = true;
        }
        else if (debugLog)
            Debug.LogWarning("[KA10 Slide V4] Slow skipped: other time-scale owner", this);
    }

    void EndSlow()
    {
        // The end call is sent only when the matching begin reported ownership.
        if (ownsG1 && endG1 != null && timeOwner != null)
        {
            try { endG1.Invoke(timeOwner, null); }
            catch (System.Exception error) { Debug.LogWarning("[KA10 Slide V4] G1 end failed: " + error.Message, this); }
        }
        ownsG1 = false;
        if (ownsFallback)
        {
            // Restores only while the run continues and the scale is still within 0.08 of
            // slowTimeScale; if something else has changed it, the saved values are dropped rather
            // than written back.
            if (manager != null && manager.IsRunning && Mathf.Abs(Time.timeScale - slowTimeScale) < 0.08f)
            {
                Time.timeScale = oldTimeScale;
                Time.fixedDeltaTime = oldFixedDelta;
            }
            ownsFallback = false;
        }
    }

    Bounds BodyBounds()
    {
        Vector3 root = runner.transform.position;
        // The first accepted renderer replaces this empty box instead of merging with it, so the
        // root point does not stretch the result.
        Bounds bounds = new Bounds(root + Vector3.up * 0.9f, Vector3.zero);
        bool found = false;
        if (visualRenderers != null)
        {
            for (int i = 0; i < visualRenderers.Length; i++)
            {
                Renderer r = visualRenderers[i];
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy) continue;
                Bounds b = r.bounds;
                // Rejects flat renderers (under 0.015 tall), oversized ones (size vector longer
                // than 5) and any whose centre lies more than 3.5 from the root.
                if (b.size.y < 0.015f || b.size.sqrMagnitude > 25f || Vector3.Distance(b.center, root) > 3.5f) continue;
                if (!found) { bounds = b; found = true; }
                else bounds.Encapsulate(b);
            }
        }
        // With no usable renderer, a fixed 0.7 x 1.5 x 0.7 box centred 0.85 above the root is
        // returned.
        if (!found)
            return new Bounds(root + Vector3.up * 0.85f, new Vector3(0.7f, 1.5f, 0.7f));
        return bounds;
    }

    void LateUpdate()
    {
        // While Rc4Paused is set, slow-motion ownership and blend are left exactly as they are.
        if (GameManager.Rc4Paused) return;
        // Outside the scene or run, any active slow motion is released and the camera blend resets
        // at once.
        if (!IsIstiklalScene() || runner == null || manager == null || !manager.IsRunning)
        {
            if (wasSliding) EndSlow();
            wasSliding = false;
            blend = 0f;
            return;
        }

        bool sliding = runner.IsSliding;
        if (sliding && !wasSliding)
        {
            ++slideNumber;
            // Active renderers are gathered once per slide and reused by BodyBounds every frame.
            visualRenderers = runner.GetComponentsInChildren<Renderer>(false);
            BeginSlow();
            if (debugLog)
                Debug.Log("[KA10 Slide V4] FRONT START #" + slideNumber +
                    " | override all obstacles/bridges | timescale=" + Time.timeScale.ToString("F2"), this);
        }
        if (!sliding && wasSliding)
        {
            EndSlow();
            if (debugLog) Debug.Log("[KA10 Slide V4] FRONT END #" + slideNumber, this);
        }
        wasSliding = sliding;

        // With alwaysFront off, slow motion still follows slides but the camera is left alone.
        if (!alwaysFront) return;
        // Leaving a slide while airborne snaps blend to 0, skipping the exit ease.
        if (!sliding && !runner.IsGrounded) { blend = 0f; }

        float seconds = sliding ? enterSeconds : exitSeconds;
        // Blend moves linearly by Rc4Delta / seconds per frame; with Rc4Delta 0.014 and
        // enterSeconds 0.14 the step is 0.1, so blend reaches 1 in ten frames.
        blend = Mathf.MoveTowards(blend, sliding ? 1f : 0f,
            GameManager.Rc4Delta / Mathf.Max(0.05f, seconds));
        if (blend < 0.001f) return;

        // Smoothstep easing: blend 0.25 becomes about 0.156, and 0.5 stays 0.5.
        float eased = blend * blend * (3f - 2f * blend);
        Bounds body = BodyBounds();
        Vector3 root = runner.transform.position;
        Vector3 look = new Vector3(
            root.x,
            Mathf.Lerp(root.y + 0.7f, body.center.y + 0.10f * body.size.y, 0.75f),
            root.z);
        float lane = root.x > 0.3f ? -sideOffset : (root.x < -0.3f ? sideOffset : sideOffset);
        // Shorter bodies push the camera further out: height 1.0 adds (1.5 - 1.0) * 0.30 = 0.15,
        // giving 3.25 with the default 3.1; the clamp limits the change to -0.25..+0.45.
        float distance = frontDistance + Mathf.Clamp((1.5f - body.size.y) * 0.30f, -0.25f, 0.45f);
        Vector3 target = new Vector3(root.x + lane,
            look.y + Mathf.Clamp(body.size.y * 0.23f, 0.25f, 0.65f),
            root.z + distance);
        Quaternion targetRotation = Quaternion.LookRotation(look - target, Vector3.up);
        // Whatever pose the camera holds on entry counts as the normal view, so blend 0 keeps it
        // and blend 1 fully replaces it.
        Vector3 normalPosition = transform.position;
        Quaternion normalRotation = transform.rotation;
        transform.position = Vector3.Lerp(normalPosition, target, eased);
        transform.rotation = Quaternion.Slerp(normalRotation, targetRotation, eased);
    }

    /// <summary>
    /// Releases time ownership so a disabled camera cannot leave the game slowed.
    /// </summary>
    void OnDisable() { EndSlow(); wasSliding = false; blend = 0f; }
    void OnDestroy() { EndSlow(); }
}
