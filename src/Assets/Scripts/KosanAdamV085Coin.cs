/*
 * Moves a coin toward the runner each frame, spins it, and collects it on trigger contact or
 * through optional nearness checks while the runner is airborne or sliding. Configure resets all
 * per-use state and increments leaseVersion, so a version number recorded by a holder stops
 * matching once the coin is configured again; IsActiveLease checks that. Collecting credits points
 * to the GameManager and the owning system, then offers the coin to owner.V2ReleaseCoin,
 * destroying it only when there is no owner or that call returns false. Coins more than 15 units
 * behind the runner are released without scoring.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
public sealed class KosanAdamV085Coin : MonoBehaviour
{
    private const float DefaultRotationSpeedDegrees = 120f;
    /// <summary>
    /// The airborne window is measured from the coin's height: with the coin at y = 1, the runner's
    /// y must lie strictly between 0.4 and 19.
    /// </summary>
    private const float AirborneAssistBelow = -0.6f;
    private const float AirborneAssistAbove = 18f;
    private const float CleanupBehindRunnerZ = 15f;

    private GameManager manager;
    private KosanAdamV085CoinSystem owner;
    private Transform player;
    private int points;
    private float speed;
    private bool collected;
    private bool inPool;
    private bool largeCoin;
    private int leaseVersion;
    private PlayerController cachedController;

    public int LeaseVersion => leaseVersion;
    public bool IsLargeCoin => largeCoin;
    /// <summary>
    /// True only while the coin is out of the pool, not yet collected, and the version matches the
    /// one captured after the last Configure.
    /// </summary>
    public bool IsActiveLease(int version) { return !inPool && !collected && leaseVersion == version; }
    public void MarkReturned() { inPool = true; collected = true; }
    public void SetLargeKind(bool value) { largeCoin = value; }
    public bool AllowAirborneAssist { get; set; }
    public bool AllowSlideAssist { get; set; }
    public bool RequireSlideForPickup { get; set; }

    public void Configure(GameManager game, KosanAdamV085CoinSystem system, Transform runner, int value, float obstacleSpeed)
    {
        manager = game;
        owner = system;
        player = runner;
        points = Mathf.Max(1, value);
        speed = Mathf.Max(1f, obstacleSpeed);
        collected = false;
        inPool = false;
        // Uses the raw value, not the clamped points, and is always false without an owner.
        largeCoin = owner != null && value >= owner.largeCoinPoints;
        AllowAirborneAssist = false;
        AllowSlideAssist = false;
        RequireSlideForPickup = false;
        // Looked up once per Configure so the per-frame assist checks avoid a GetComponent call.
        cachedController = runner != null ? runner.GetComponent<PlayerController>() : null;
        // Bumping the counter makes every version handed out before this reuse fail IsActiveLease.
        leaseVersion++;
    }

    public void ReleaseNow()
    {
        // Makes release happen once: a coin already collected or returned is left alone.
        if (inPool || collected)
            return;
        collected = true;
        if (owner != null && owner.V2ReleaseCoin(this))
            return;
        Destroy(gameObject);
    }

    private void Update()
    {
        if (manager == null || !manager.IsRunning)
            return;

        // The world multiplier is floored at 1, so it can only speed coins up. With speed 10 and
        // multiplier 1.5 at 60 fps, the coin moves 0.25 units per frame.
        transform.position += Vector3.back * speed * Mathf.Max(1f, GameManager.WorldSpeedMultiplier) * Time.deltaTime;
        transform.Rotate(Vector3.up, DefaultRotationSpeedDegrees * Time.deltaTime, Space.World);

        if (AllowAirborneAssist && !collected && player != null)
        {
            // Applies only in mid-air: grounded or sliding runners are left to the trigger or the
            // slide assist.
            if (cachedController != null && !cachedController.IsGrounded && !cachedController.IsSliding)
            {
                float xScan = Mathf.Abs(player.position.x - transform.position.x);
                float depthScan = Mathf.Abs(player.position.z - transform.position.z);
                float heightScan = player.position.y;
                float coinY = transform.position.y;
                if (xScan < 0.95f && depthScan < 1.7f && heightScan > coinY + AirborneAssistBelow && heightScan < coinY + AirborneAssistAbove)
                    Collect();
            }
        }
        if (AllowSlideAssist && !collected && player != null)
        {
            if (cachedController != null && cachedController.IsSliding)
            {
                float xScan = Mathf.Abs(player.position.x - transform.position.x);
                float depthScan = Mathf.Abs(player.position.z - transform.position.z);
                // Sliding uses a tighter box than the airborne assist and ignores height entirely.
                if (xScan < 0.85f && depthScan < 1f)
                    Collect();
            }
        }

        if (player != null && transform.position.z < player.position.z - CleanupBehindRunnerZ)
            ReleaseNow();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (collected || manager == null || !manager.IsRunning)
            return;
        // GetComponentInParent lets colliders on child objects of the runner count as contact.
        PlayerController controller = other.GetComponentInParent<PlayerController>();
        if (controller == null)
            return;
        if (RequireSlideForPickup && !controller.IsSliding)
            return;
        Collect();
    }

    private void Collect()
    {
        if (collected || manager == null || !manager.IsRunning)
            return;
        // Set before crediting, so a second trigger or assist in the same frame returns early
        // instead of scoring twice.
        collected = true;
        manager.RegisterCoin(points);
        if (owner != null)
            owner.RegisterPickup(points, transform.position);
        if (owner != null && owner.V2ReleaseCoin(this))
            return;
        Destroy(gameObject);
    }
}
