/*
 * Derives a difficulty level from Time.time since BeginRun and uses it for spawn waits, for the
 * chance of a two-lane wave and for single-lane picks. wavesSinceDouble, previousSingleLane and
 * repeatCount are shared between these calls, and both BeginRun and a chosen two-lane wave reset
 * them. Until BeginRun is called, Level stays 1.
 */
using UnityEngine;

/// <summary>
/// Obstacle progression.
/// Owns only spawn selection/timing/speed modifiers.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV09ObstacleDirector : MonoBehaviour
{
    [Header("Difficulty progression"), Min(15f)] public float secondsPerLevel = 45f;
    [Range(1, 5)] public int maximumLevel = 5;
    private float runStartedAt;
    private bool active;

    public int Level
    {
        get
        {
            if (!active) return 1;
            float elapsed = Mathf.Max(0f, Time.time - runStartedAt);
            // Example: secondsPerLevel 45 and 100 seconds elapsed give 1+2=3, capped at
            // maximumLevel.
            return Mathf.Clamp(1 + Mathf.FloorToInt(elapsed / Mathf.Max(15f, secondsPerLevel)), 1, maximumLevel);
        }
    }

    /// <summary>
    /// Starting wavesSinceDouble at the minimum lets a double wave happen as soon as level 3 is
    /// reached. 99 is not a lane, so the first pick starts a fresh streak.
    /// </summary>
    public void BeginRun() { active = true; runStartedAt = Time.time; previousSingleLane = 99; repeatCount = 0; wavesSinceDouble = minimumWavesBetweenDoubles; }

    [Header("Spawn pacing"), Range(.7f, 2.5f)] public float initialMinimumWait = 1.1f;
    [Range(1f, 3f)] public float initialMaximumWait = 1.85f;
    [Range(0f, .3f)] public float reductionPerLevel = .11f;
    [Range(.65f, 1.6f)] public float minimumReactionSeconds = .85f;
    [Range(8f, 24f)] public float minimumWaveSpacingMeters = 12f;

    /// <summary>Returns next wait in seconds while converting target spacing by the effective spawn speed.</summary>
    public float NextWait(float baseObstacleSpeed, float speedMultiplier)
    {
        int level = Level;
        int reductionLevels = level - 1;
        float minWait = Mathf.Max(.65f, initialMinimumWait - reductionPerLevel * reductionLevels);
        // Example at level 3 with defaults: minWait .88 and maxWait 1.63. A 1.2 multiplier divides
        // the random wait by 1.2. With base speed 10, speed is 12 and distanceWait is 1. The
        // longest of the three waits wins.
        float maxWait = Mathf.Max(minWait + .15f, initialMaximumWait - reductionPerLevel * reductionLevels);
        float multiplier = Mathf.Clamp(speedMultiplier, 1f, 1.45f);
        float timeWait = UnityEngine.Random.Range(minWait, maxWait) / multiplier;
        float speed = Mathf.Max(1f, Mathf.Abs(baseObstacleSpeed) * Mathf.Max(1f, speedMultiplier));
        float distanceWait = Mathf.Max(8f, minimumWaveSpacingMeters) / speed;
        return Mathf.Max(timeWait, distanceWait, minimumReactionSeconds);
    }

    [Header("Two-lane challenge: never block all three lanes"), Range(0f, .35f)] public float maximumTwoLaneChance = .18f;
    [Range(1, 6)] public int minimumWavesBetweenDoubles = 3;
    private int wavesSinceDouble;
    public bool UseTwoEdgeWave()
    {
        // Counts every call, including ones that return false.
        wavesSinceDouble++;
        if (Level < 3 || wavesSinceDouble < minimumWavesBetweenDoubles) return false;
        // Chance rises linearly from 0 at level 2. With maximumLevel 5, level 3 gives t=1/3 and a
        // chance of .06, and level 5 gives .18.
        float t = Mathf.Clamp01((Level - 2f) / Mathf.Max(1f, maximumLevel - 2f));
        float chance = maximumTwoLaneChance * t;
        if (UnityEngine.Random.value >= chance) return false;
        wavesSinceDouble = 0;
        previousSingleLane = 99;
        repeatCount = 0;
        return true;
    }

    // Never the same lane more than twice in a row.
    private int previousSingleLane = 99;
    public int NextSingleLane()
    {
        // The integer Range excludes its upper bound, so lanes are -1, 0 or 1.
        int result = UnityEngine.Random.Range(-1, 2);
        // Rerolls among the other two lanes only when this lane has already come up twice in a
        // row.
        while (result == previousSingleLane && repeatCount >= 2)
        {
            // Example: previous -1 gives the choice 0 or 1, and previous 0 gives -1 or 1.
            int alternativeA = previousSingleLane == -1 ? 0 : -1;
            int alternativeB = previousSingleLane == 1 ? 0 : 1;
            result = UnityEngine.Random.value < .5f ? alternativeA : alternativeB;
        }
        if (result == previousSingleLane) repeatCount++;
        else { previousSingleLane = result; repeatCount = 1; }
        return result;
    }
    private int repeatCount;
}
