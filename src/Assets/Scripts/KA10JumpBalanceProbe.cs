/*
 * Logs jump measurements for the player during a run. On each physics step it reads the
 * controller's grounded and sliding flags and the body's vertical velocity. It opens a jump record
 * when the body is airborne and rising faster than 1 unit per second, tracks the peak root height,
 * and closes the record on landing or when the run stops, logging rise and duration. The root
 * height sampled while grounded and not jumping is the baseline for the rise. Obstacle trigger
 * contacts are logged as warnings with the gap between the player collider's bottom and the
 * obstacle's top.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(PlayerController), typeof(Rigidbody))]
public sealed class KA10JumpBalanceProbe : MonoBehaviour
{
    public bool capture = true;
    [HideInInspector] public bool baselineStored;
    [HideInInspector] public float originalJumpForce;
    PlayerController runner;
    Rigidbody body;
    BoxCollider box;
    GameManager game;
    /// <summary>
    /// tracking is true from jump start until Finish; wasRunning catches the step where the run
    /// starts again; hadGround says groundSample holds a real grounded height.
    /// </summary>
    bool tracking, wasRunning, hadGround;
    float baseY, highestY, beganAt, groundSample;
    int jumpNo;
    string actor;

    void Awake()
    {
        runner = GetComponent<PlayerController>();
        body = GetComponent<Rigidbody>();
        box = GetComponent<BoxCollider>();
        game = FindFirstObjectByType<GameManager>();
    }

    /// <summary>
    /// Only direct children are searched, and the first active match wins.
    /// </summary>
    string ActorName()
    {
        foreach (Transform child in transform)
            if (child.gameObject.activeInHierarchy && child.name.StartsWith("KA_Character_", System.StringComparison.Ordinal))
                return child.name;
        return "unknown";
    }

    void FixedUpdate()
    {
        if (!capture || runner == null || body == null || game == null) return;
        if (!game.IsRunning)
        {
            // A jump still open when the run stops is closed here, so it cannot carry over into
            // the next run.
            if (tracking) Finish("RUN_ENDED");
            wasRunning = false;
            hadGround = false;
            return;
        }
        // First step of a new run: numbering restarts, so the first jump of each run is #1.
        if (!wasRunning)
        {
            jumpNo = 0;
            tracking = false;
            hadGround = false;
            wasRunning = true;
        }
        bool ground = runner.IsGrounded;
        float rootY = body.position.y;
        float verticalVelocity = body.linearVelocity.y;
        // The 1 unit/s threshold ignores small upward drift, and slides never start a record.
        if (!tracking && !ground && !runner.IsSliding && verticalVelocity > 1f)
        {
            tracking = true;
            jumpNo++;
            actor = ActorName();
            // Without a grounded sample the baseline is the current, already airborne root, so the
            // logged rise comes out smaller.
            baseY = hadGround ? groundSample : rootY;
            highestY = rootY;
            beganAt = Time.time;
            Debug.Log("[KA10 JUMP START] character=" + actor + " #" + jumpNo +
                " impulse=" + runner.jumpForce.ToString("F2") +
                " mass=" + body.mass.ToString("F2") +
                " vy=" + verticalVelocity.ToString("F2") +
                " gravity=" + Physics.gravity.y.ToString("F2") +
                " rootY=" + rootY.ToString("F2") +
                " groundRootY=" + baseY.ToString("F2"), this);
        }
        if (tracking)
        {
            highestY = Mathf.Max(highestY, rootY);
            // Landing needs ground contact and vertical velocity at or below 0.05; e.g. baseY 0.50
            // and peak 2.30 log rise=1.800.
            if (ground && verticalVelocity <= 0.05f) Finish("LANDED");
        }
        // This runs after the landing check, so the step that closes a jump already refreshes the
        // baseline.
        if (ground && !runner.IsSliding && !tracking)
        {
            groundSample = rootY;
            hadGround = true;
        }
    }

    void Finish(string reason)
    {
        // Guard so a second call for the same jump logs nothing.
        if (!tracking) return;
        Debug.Log("[KA10 JUMP END] character=" + actor + " #" + jumpNo +
            " reason=" + reason +
            " rise=" + (highestY - baseY).ToString("F3") +
            " seconds=" + (Time.time - beganAt).ToString("F3"), this);
        tracking = false;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!capture || runner == null || body == null || other == null || !other.CompareTag("Obstacle")) return;
        // Hits are ignored when no run is active or starting and no jump is open.
        if (!wasRunning && !tracking && (game == null || !game.IsRunning)) return;
        Bounds obstacle = other.bounds;
        // Without a BoxCollider a zero-size box at the body position is used, so playerBottom is
        // the root height.
        Bounds player = box != null ? box.bounds : new Bounds(body.position, Vector3.zero);
        Debug.LogWarning("[KA10 JUMP HIT] character=" + ActorName() +
            " obstacle=" + other.name +
            " root=" + other.transform.root.name +
            " jump=" + tracking +
            " grounded=" + runner.IsGrounded +
            " sliding=" + runner.IsSliding +
            " playerBottom=" + player.min.y.ToString("F3") +
            " obstacleTop=" + obstacle.max.y.ToString("F3") +
            " clearance=" + (player.min.y - obstacle.max.y).ToString("F3") +
            " vy=" + body.linearVelocity.y.ToString("F2") +
            " worldSpeed=" + GameManager.WorldSpeedMultiplier.ToString("F2"), this);
    }
}
