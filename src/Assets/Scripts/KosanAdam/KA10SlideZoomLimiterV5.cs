/*
 * While the runner slides in Game_istiklal3d, checks a narrow box ahead of them and eases V3's
 * rearPushMeters toward a reduced value when an obstacle is inside, or else back toward the value
 * captured at initialization. With execution order 1200, its LateUpdate runs before V3's (1500),
 * so V3 reads the adjusted push in the same frame. When not sliding, when a prerequisite fails,
 * and on disable or destroy, the push snaps back to the stored default.
 */
using UnityEngine;

/// <summary>
/// V3'ün slide zoom kararına YAKIN ENGEL filtresi ekler.
/// Kayarken önde engel varsa V3'ün rearPushMeters değerini daraltır, yoksa eski değere
/// yumuşakça geri yaklaştırır. Slow-motion'a dokunmaz, Game_istiklal3d dışında çalışmaz.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
[DefaultExecutionOrder(1200)]
public sealed class KA10SlideZoomLimiterV5 : MonoBehaviour
{
    public KA10SlideVisualAssistV3 v3;
    public PlayerController runner;
    public GameManager manager;
    [Range(.55f, 1f)] public float obstaclePushMultiplier = .74f;
    [Range(3f, 12f)] public float lookAheadMeters = 8f;
    [Range(3f, 30f)] public float smoothSpeed = 16f;
    public bool debugTransitions;

    readonly Collider[] hits = new Collider[96];
    /// <summary>
    /// Captured once, the first time V3 is found; it is the value every restore returns to.
    /// </summary>
    float defaultPush;
    bool initialized;
    bool wasNearObstacle;

    void Resolve()
    {
        if (v3 == null) v3 = GetComponent<KA10SlideVisualAssistV3>();
        var focus = GetComponent<KosanAdamV0933CameraFocus>();
        var live = GetComponent<KosanAdamV081LiveCamera>();
        if (runner == null && focus != null) runner = focus.runner;
        if (manager == null && live != null) manager = live.gameManager;
        if (!initialized && v3 != null) { defaultPush = v3.rearPushMeters; initialized = true; }
    }

    void Awake() { Resolve(); }
    void OnEnable() { Resolve(); }

    bool RelevantObstacleNearby()
    {
        Vector3 p = runner.transform.position;
        float len = Mathf.Max(3f, lookAheadMeters);
        Vector3 c = p + new Vector3(0f, 1.35f, len * .5f - .3f);
        // Half extents .95 by 2.05. Example: len 8 gives centre z+3.7 and half-length 4.5,
        // covering p.z-0.8 to p.z+8.2.
        Vector3 h = new Vector3(.95f, 2.05f, len * .5f + .5f);
        int count = Physics.OverlapBoxNonAlloc(c, h, hits, Quaternion.identity, ~0, QueryTriggerInteraction.Collide);
        // A full buffer counts as an obstacle being near.
        if (count >= hits.Length) return true;
        for (int i=0;i<count;i++)
        {
            Collider col = hits[i];
            // Disabled colliders, colliders in other scenes and the runner's own colliders are
            // ignored.
            if (col == null || !col.enabled || col.gameObject.scene != gameObject.scene || col.transform.IsChildOf(runner.transform)) continue;
            if (col.GetComponentInParent<KosanAdamV0932OverheadGate>() != null ||
                col.GetComponentInParent<Obstacle>() != null ||
                col.GetComponentInParent<KosanAdamV0942jTramHit>() != null || col.CompareTag("Obstacle")) return true;
        }
        return false;
    }

    void LateUpdate()
    {
        if (GameManager.Rc4Paused) return;
        if (!initialized) Resolve();
        if (!initialized || v3 == null || !v3.enabled || gameObject.scene.name != "Game_istiklal3d" ||
            runner == null || manager == null || !manager.IsRunning) { RestoreBase(); return; }
        if (!runner.IsSliding) { RestoreBase(); wasNearObstacle = false; return; }
        bool near = RelevantObstacleNearby();
        // Example: 1.55 * .74 ≈ 1.15 m when an obstacle is near.
        float target = defaultPush * (near ? obstaclePushMultiplier : 1f);
        // Frame-rate independent easing: with speed 16 and delta .016, amount = 1 - e^-0.256 ≈
        // .226.
        float amount = 1f - Mathf.Exp(-Mathf.Max(3f, smoothSpeed) * GameManager.Rc4Delta);
        // Anında yapışmak yerine yumuşakça yakınsar.
        v3.rearPushMeters = Mathf.Lerp(v3.rearPushMeters, target, amount);
        if (debugTransitions && near != wasNearObstacle)
            Debug.Log("[KA10 Slide V5] obstacle=" + near + " rearPush=" + v3.rearPushMeters.ToString("F2") + "m; slowmo and cinematic unchanged", this);
        wasNearObstacle = near;
    }

    void RestoreBase()
    {
        // Snaps straight back rather than easing, and writes only when the value differs.
        if (initialized && v3 != null && Mathf.Abs(v3.rearPushMeters - defaultPush) > .001f) v3.rearPushMeters = defaultPush;
    }
    void OnDisable() { RestoreBase(); }
    void OnDestroy() { RestoreBase(); }
}
