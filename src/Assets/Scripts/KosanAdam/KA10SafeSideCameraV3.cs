/*
 * In one scene only, and while the game manager reports a run, swings the camera to a brief side
 * shot of the runner during calm stretches. A stretch counts as calm when the runner is grounded
 * and not sliding, more than 3.2 s have passed since the last airborne or sliding frame, timeScale
 * is near 1, no tutorial is active, and a box ahead holds no obstacle-tagged or name-matched
 * object. A shot starts after 0.7 s of calm once the cooldown has passed, and it lasts until
 * shotSeconds elapse or the calm breaks, after which a new cooldown begins. All timing uses
 * GameManager.Rc4Clock and Rc4Delta, and the timers reset whenever the run stops.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
[DefaultExecutionOrder(1200)]
public sealed class KA10SafeSideCameraV3 : MonoBehaviour
{
    const string ScenePath = "Assets/KosanAdam/Tracks/istiklal3d/Scenes/Game_istiklal3d.unity";
    Camera sceneCamera;
    GameManager manager;
    PlayerController runner;
    KA10FirstRunTutorial tutorial;
    float nextAllowed;
    float blend;
    /// <summary>
    /// -1 marks a timer as not started.
    /// </summary>
    float runBegan = -1f, safeSince = -1f, lastJumpOrSlide = -100f, shotBegan = -1f;
    float sideSign = 1f;
    bool wasGrounded = true, previouslyRunning;
    public bool autoSideShots = true;
    [Range(6f, 30f)] public float firstShotAfterSeconds = 9f;
    [Range(10f, 60f)] public float secondsBetweenShots = 24f;
    [Range(.7f, 1.5f)] public float shotSeconds = 1.05f;
    [Range(17f, 38f)] public float requiredClearMeters = 26f;
    [Range(2.9f, 3.7f)] public float cameraSideLimit = 3.35f;
    [Range(1.5f, 2.5f)] public float cameraHeight = 2.0f;

    void Awake() { sceneCamera = GetComponent<Camera>(); FindReferences(); }

    /// <summary>
    /// Takes references from the sibling live-camera component first, then falls back to the
    /// manager's player; LateUpdate calls this again while either reference is missing.
    /// </summary>
    void FindReferences()
    {
        KosanAdamV081LiveCamera cam = GetComponent<KosanAdamV081LiveCamera>();
        if (cam != null)
        {
            if (cam.gameManager != null) manager = cam.gameManager;
            if (cam.player != null) runner = cam.player.GetComponent<PlayerController>();
        }
        if (manager != null)
        {
            if (runner == null && manager.player != null) runner = manager.player.GetComponent<PlayerController>();
            tutorial = manager.GetComponent<KA10FirstRunTutorial>();
        }
    }

    readonly Collider[] hits = new Collider[160];
    bool ClearCorridor()
    {
        Vector3 p = runner.transform.position;
        float len = Mathf.Max(17f, requiredClearMeters);
        // The box starts at the runner and extends len metres ahead in +z, 8.2 wide and 5.3 tall,
        // over all layers and including triggers; for example, len 26 gives centre z+13 and
        // half-length 13.
        int count = Physics.OverlapBoxNonAlloc(new Vector3(p.x, p.y + 1.5f, p.z + len * .5f), new Vector3(4.1f, 2.65f, len * .5f), hits, Quaternion.identity, ~0, QueryTriggerInteraction.Collide);
        // A full buffer could hide hits, so it counts as not clear.
        if (count >= hits.Length) return false;
        for (int i = 0; i < count; i++)
        {
            Collider c = hits[i];
            if (c == null || c.gameObject.scene != gameObject.scene || c.transform.IsChildOf(runner.transform)) continue;
            // Walks up the parents, so a tag or name match on any ancestor blocks the shot; names
            // are compared upper-cased.
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                string n = t.name.ToUpperInvariant();
                if (t.CompareTag("Obstacle") || n.Contains("TRAM") || n.Contains("SIMIT") || n.Contains("KESTANE") || n.Contains("GATE") || n.Contains("UNDERPASS") || n.Contains("YAYA") || n.Contains("PEDESTRIAN")) return false;
            }
        }
        return true;
    }

    /// <summary>
    /// nextAllowed is cleared so the next running frame starts a fresh first-shot delay.
    /// </summary>
    void ResetState() { runBegan = safeSince = shotBegan = -1f; blend = 0f; previouslyRunning = false; nextAllowed = 0f; }

    void LateUpdate()
    {
        if (GameManager.Rc4Paused) return;
        if (gameObject.scene.path != ScenePath || sceneCamera == null) return;
        if (manager == null || runner == null) FindReferences();
        if (manager == null || runner == null || !manager.IsRunning) { ResetState(); return; }
        float now = GameManager.Rc4Clock;
        // On the first running frame, waits at least 6 s before any shot and treats this moment as
        // a jump, so calm needs another 3.2 s.
        if (!previouslyRunning) { previouslyRunning = true; runBegan = now; nextAllowed = now + Mathf.Max(6f, firstShotAfterSeconds); lastJumpOrSlide = now; wasGrounded = runner.IsGrounded; }
        bool grounded = runner.IsGrounded;
        bool sliding = runner.IsSliding;
        if (!grounded || sliding || (wasGrounded && !grounded)) lastJumpOrSlide = now;
        wasGrounded = grounded;
        bool calm = grounded && !sliding && now - lastJumpOrSlide > 3.2f && Time.timeScale >= .93f && (tutorial == null || !tutorial.IsTutorialActive) && ClearCorridor();
        // safeSince holds the start of the current calm stretch, or -1 when the stretch is broken.
        if (!calm) safeSince = -1f; else if (safeSince < 0f) safeSince = now;
        if (shotBegan < 0f && calm && safeSince > 0f && now - safeSince >= .70f)
        {
            if (autoSideShots && now >= nextAllowed)
            {
                shotBegan = now;
                float x = runner.transform.position.x;
                // Shoots from the side away from the runner's lateral offset; within ±0.4 m of
                // centre the side alternates. Example: x = 1 gives sideSign -1.
                sideSign = x > .4f ? -1f : x < -.4f ? 1f : -sideSign;
            }
        }
        bool holding = shotBegan >= 0f && calm && now - shotBegan < shotSeconds;
        // Any end of a shot, including an early break of calm, starts a cooldown of at least 10 s.
        if (shotBegan >= 0f && !holding) { shotBegan = -1f; nextAllowed = now + Mathf.Max(10f, secondsBetweenShots); }
        // Blends in over about 0.28 s and out over about 0.32 s.
        blend = Mathf.MoveTowards(blend, holding ? 1f : 0f, GameManager.Rc4Delta / (holding ? .28f : .32f));
        if (blend < .002f) return;
        Vector3 p = runner.transform.position;
        // Example: p.x = 0 with sideSign 1 gives 4.25, clamped to 3.35.
        float side = Mathf.Clamp(p.x + sideSign * 4.25f, -cameraSideLimit, cameraSideLimit);
        // The shot is skipped when clamping leaves less than 1.7 m of side offset.
        if (Mathf.Abs(side - p.x) < 1.7f) return;
        Vector3 target = new Vector3(side, p.y + cameraHeight, p.z - 1.45f);
        Quaternion look = Quaternion.LookRotation((p + Vector3.up * 1.06f - target).normalized, Vector3.up);
        // Smoothstep of blend; the pose eases from the camera's current transform on each frame.
        float a = blend * blend * (3f - 2f * blend);
        transform.position = Vector3.Lerp(transform.position, target, a);
        transform.rotation = Quaternion.Slerp(transform.rotation, look, a);
    }
}
