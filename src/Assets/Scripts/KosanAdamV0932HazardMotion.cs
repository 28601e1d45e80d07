using UnityEngine;

/// <summary>
/// Moves a spawned hazard towards the runner and retires it once it has passed
/// the runner; the legacy Obstacle component on the same object is disabled.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV0932HazardMotion : MonoBehaviour
{
    private Transform runner;
    private GameManager game;
    private KosanAdamV093RescueDirector director;
    private float baseSpeed;

    public void Initialize(Transform player, GameManager manager, float speed)
    {
        runner = player;
        game = manager;
        director = manager != null ? manager.GetComponent<KosanAdamV093RescueDirector>() : null;
        // Speed is at least 1 and its sign is ignored, so hazards always move towards -z.
        baseSpeed = Mathf.Max(1f, Mathf.Abs(speed));

        Obstacle legacy = GetComponent<Obstacle>();
        if (legacy != null) legacy.enabled = false;
        RA26PerformanceCoreV1.OnHazardSpawned(gameObject, false);
    }

    private void Update()
    {
        if (game == null || !game.IsRunning) return;
        // A multiplier below 1 never slows a hazard below baseSpeed.
        transform.position += Vector3.back * (baseSpeed * Mathf.Max(1f, GameManager.WorldSpeedMultiplier) * Time.deltaTime);
        // Retired once more than 18 units behind the runner, e.g. runner at z=5 retires the hazard
        // below z=-13.
        if (runner == null || transform.position.z >= runner.position.z - 18f) return;

        if (director != null) director.ForgetRetiredHazard(transform);

        // When RetireHazard returns false, the object is destroyed instead.
        if (!RA26PerformanceCoreV1.RetireHazard(gameObject))
            Destroy(gameObject);
    }
}
