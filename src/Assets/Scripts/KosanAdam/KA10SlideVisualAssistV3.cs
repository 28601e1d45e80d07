/*
 * In the scene named Game_istiklal3d, reacts to the runner's slide edges: entering a slide starts
 * slow motion, leaving restores it, and while the slide lasts the camera is pushed horizontally
 * toward the runner. Slow motion goes through timeOwner's BeginSlideG1 and EndSlideG1, found by
 * reflection, when both exist; otherwise it sets Time.timeScale and fixedDeltaTime directly, and
 * only if timeScale is near 1. ownsG1 and ownsFallback record which path took effect, so StopSlow
 * undoes only that one. rearPushMeters is public and is read every frame, so another component can
 * change the push while a slide is in progress.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// Katman 2: 1.06 s, x0.40 slayt zaman kurgusu ve kontrollü kısa arka zoom.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
[DefaultExecutionOrder(1500)]
public sealed class KA10SlideVisualAssistV3 : MonoBehaviour
{
    public PlayerController runner;
    public GameManager gameManager;
    public KosanAdamV094CinematicTime timeOwner;
    [Range(0.3f, 2.3f)] public float rearPushMeters = 1.55f;
    [Range(0.5f, 1.4f)] public float slowSeconds = 1.06f;
    [Range(0.25f, 0.75f)] public float slowScale = 0.40f;
    [Range(0.08f, 0.35f)] public float zoomBlendSeconds = 0.17f;
    public bool enableZoom = true, enableSlowMotion = true, debugTransitions = true;
    bool wasSliding;
    float enteredAt;
    /// <summary>
    /// Ownership flags: StopSlow undoes only the path these mark as started.
    /// </summary>
    bool ownsG1, ownsFallback;
    /// <summary>
    /// The values saved by the fallback path for restoring.
    /// </summary>
    float oldTimeScale, oldFixedDelta;
    MethodInfo beginG1, endG1;
    readonly Collider[] cameraHits = new Collider[24];
    float currentPush;
    bool warnedMissing;

    bool InScene()
    {
        return gameObject.scene.IsValid() && gameObject.scene.name == "Game_istiklal3d";
    }

    /// <summary>
    /// Fills missing references from sibling components; both methods are resolved once by exact
    /// signature, and if either is absent the fallback path is used.
    /// </summary>
    void Awake()
    {
        if (runner == null)
        {
            KosanAdamV0933CameraFocus focus = GetComponent<KosanAdamV0933CameraFocus>();
            if (focus != null) runner = focus.runner;
        }
        if (gameManager == null)
        {
            KosanAdamV081LiveCamera live = GetComponent<KosanAdamV081LiveCamera>();
            if (live != null) gameManager = live.gameManager;
        }
        if (timeOwner == null) timeOwner = GetComponent<KosanAdamV094CinematicTime>();
        if (timeOwner != null)
        {
            System.Type t = timeOwner.GetType();
            beginG1 = t.GetMethod("BeginSlideG1", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(float), typeof(float) }, null);
            endG1 = t.GetMethod("EndSlideG1", BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
        }
    }

    void StartSlow()
    {
        if (!enableSlowMotion || gameManager == null || !gameManager.IsRunning) return;
        // Flags are cleared first so that a failed attempt leaves nothing for StopSlow to undo.
        ownsG1 = false; ownsFallback = false;
        if (beginG1 != null && endG1 != null && timeOwner != null)
        {
            // ownsG1 becomes true only when the call returns boolean true; an exception is logged,
            // and because of the return below no fallback follows a G1 attempt.
            try { object result = beginG1.Invoke(timeOwner, new object[] { slowSeconds, slowScale }); ownsG1 = result is bool && (bool)result; }
            catch (System.Exception ex) { if (debugTransitions) Debug.LogWarning("[KA10 V3] G1 slow motion failed: " + ex.Message, this); }
            return;
        }
        // The fallback runs only while timeScale is still near 1.
        if (Time.timeScale >= .98f && Time.timeScale <= 1.02f)
        {
            oldTimeScale = Time.timeScale;
            oldFixedDelta = Time.fixedDeltaTime;
            Time.timeScale = Mathf.Clamp(slowScale, .25f, .75f);
            // fixedDeltaTime is scaled along with timeScale, with a .002 floor; example: .02 * .4
            // / 1 = .008.
            Time.fixedDeltaTime = Mathf.Max(.002f, oldFixedDelta * Time.timeScale / oldTimeScale);
            ownsFallback = true;
            if (debugTransitions) Debug.Log("[KA10 V3] Fallback slide slow motion started.", this);
        }
        else if (!warnedMissing)
        {
            warnedMissing = true;
            // Logged once per component lifetime.
            Debug.LogWarning("[KA10 V3] No G1 slow-motion method; other time owner active, slide slow skipped.", this);
        }
    }

    void StopSlow()
    {
        if (ownsG1 && endG1 != null && timeOwner != null)
        {
            try { endG1.Invoke(timeOwner, null); }
            catch (System.Exception ex) { Debug.LogWarning("[KA10 V3] G1 restore: " + ex.Message, this); }
        }
        ownsG1 = false;
        if (ownsFallback)
        {
            // Scene script oyun bitirirken timeScale=0 ayarlar. Bu sırada zaman katmanı
            // önce çalışıp oyunun fixedDelta=0 değerini eski 0.02 değerine çeviriyordu.
            // Oyun çalışmıyorsa fixedDelta'ya dokunulmaz.
            bool restoreFixed = Mathf.Abs(Time.timeScale - slowScale) < .1f;
            if (restoreFixed) Time.timeScale = oldTimeScale;
            if (restoreFixed || (gameManager != null && gameManager.IsRunning)) Time.fixedDeltaTime = oldFixedDelta;
            ownsFallback = false;
        }
    }

    void LateUpdate()
    {
        if (GameManager.Rc4Paused) return;
        if (!InScene() || runner == null || gameManager == null || !gameManager.IsRunning)
        {
            // A slide that ends by leaving the run still gets its time restored.
            if (wasSliding) StopSlow();
            wasSliding = false; currentPush = 0f;
            return;
        }
        bool sliding = runner.IsSliding;
        if (sliding && !wasSliding)
        {
            enteredAt = GameManager.Rc4Clock;
            StartSlow();
            if (debugTransitions) Debug.Log("[KA10 V3] Slide entered. G1Owner=" + ownsG1 + " fallback=" + ownsFallback + " timeScale=" + Time.timeScale.ToString("F2"), this);
        }
        if (!sliding && wasSliding)
        {
            StopSlow();
            if (debugTransitions) Debug.Log("[KA10 V3] Slide exit.", this);
        }
        wasSliding = sliding;
        if (!enableZoom) return;
        if (!sliding) { currentPush = 0f; return; }

        // Eases in over zoomBlendSeconds (at least .08 s); example: at .085 s of .17, t = .5 and
        // SmoothStep gives .5.
        float blend = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((GameManager.Rc4Clock - enteredAt) / Mathf.Max(.08f, zoomBlendSeconds)));
        Vector3 playerPosition = runner.transform.position;
        Vector3 current = transform.position;
        // Kamera zaten çok ilerideyse pasla.
        if (current.z > playerPosition.z - 1.3f) return;
        float push = rearPushMeters * blend;
        currentPush = push;
        // The horizontal direction from the camera to the runner, so the push moves the camera
        // closer at its height.
        Vector3 planarBack = playerPosition - current; planarBack.y = 0f;
        if (planarBack.sqrMagnitude < .01f) return;
        Vector3 target = current + planarBack.normalized * push;
        int found = Physics.OverlapSphereNonAlloc(target, 0.35f, cameraHits, ~0, QueryTriggerInteraction.Ignore);
        // A full buffer counts as blocked.
        bool blocked = found >= cameraHits.Length;
        for (int i = 0; i < found; i++) { Collider c = cameraHits[i]; if (c != null && !c.transform.IsChildOf(runner.transform) && (c.GetComponentInParent<Obstacle>() != null || c.CompareTag("Obstacle"))) { blocked = true; break; } }
        if (blocked) return;
        transform.position = target;
        Vector3 look = (playerPosition + Vector3.up * 0.7f - target);
        // A small slerp factor scaled by blend turns the camera gradually toward a point 0.7 m
        // above the runner.
        if (look.sqrMagnitude > .02f) transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look.normalized, Vector3.up), .12f * blend);
    }

    /// <summary>
    /// Disabling or destroying the component mid-slide still undoes any slow motion it owns.
    /// </summary>
    void OnDisable() { StopSlow(); wasSliding = false; }
    void OnDestroy() { StopSlow(); }
}
