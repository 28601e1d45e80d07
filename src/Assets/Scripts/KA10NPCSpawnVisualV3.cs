/*
 * Two components share this file. RA14CFpsProbe samples unscaled frame times on Android into a
 * 600-entry ring, and after reportIntervalSeconds of accepted frames sorts a copy for P95 and P99,
 * logs one summary line, refreshes the overlay text drawn by OnGUI and clears its counters.
 * KA10NPCSpawnVisualV3 keeps hidden legacy fields plus a static guard that, when the performance
 * core is not running in a pedestrian's scene, logs that once as an error.
 */
using System;
using UnityEngine;

/// <summary>Small explicit HUD so Android FPS can be compared without Profiler capture overhead.</summary>
[DisallowMultipleComponent]
public sealed class RA14CFpsProbe : MonoBehaviour
{
    public bool capAndroidAt30 = true;
    public bool showOverlayInDevelopmentBuild = true;
    [Range(5f, 30f)] public float reportIntervalSeconds = 15f;

    int count, index;
    float elapsed, accumulatedMs, smoothedFps;
    int previousFrameRate;
    int framesOver50ms;
    int framesOver100ms;
    float longestFrameMs;
    int lastGen0CollectionCount;
    readonly float[] frameMs = new float[600];
    readonly float[] sortedScratchMs = new float[600];
    bool capped;
    GUIStyle overlayStyle;
    string display = "RA14C: measuring";

    void Awake()
    {
        // Both branches leave the component disabled, so Update only runs once something enables
        // it again; on Android the frame-rate target and the gen-0 GC count are first recorded as
        // baselines.
        if (Application.platform != RuntimePlatform.Android) { enabled = false; return; }
        previousFrameRate = Application.targetFrameRate;
        lastGen0CollectionCount = System.GC.CollectionCount(0);
        enabled = false;
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        // Frames longer than half a second are dropped entirely, so they affect neither the
        // counters nor the percentiles.
        if (dt <= 0f || dt > 0.5f) return;
        float ms = dt * 1000f;
        if (ms >= 50f) framesOver50ms++;
        if (ms >= 100f) framesOver100ms++;
        longestFrameMs = Mathf.Max(longestFrameMs, ms);
        accumulatedMs += ms; elapsed += dt;
        // index wraps at 600, so if an interval holds more than 600 frames the oldest are
        // overwritten and count stays at 600.
        frameMs[index] = ms; index = (index + 1) % frameMs.Length;
        if (count < frameMs.Length) count++;
        float fps = 1f / Mathf.Max(dt, 0.0001f);
        smoothedFps = Mathf.Lerp(smoothedFps <= 0f ? fps : smoothedFps, fps, 0.09f);
        if (elapsed < reportIntervalSeconds) return;
        // Build percentiles from the bounded ring. Do not use LINQ/OrderBy on
        // the 600-sample array: it allocates several transient lists per
        // interval and can worsen long-run memory/GC pressure.
        System.Array.Copy(frameMs, sortedScratchMs, count);
        System.Array.Sort(sortedScratchMs, 0, count);
        // Nearest-rank percentile: with 100 samples ceil(95) - 1 gives index 94, the 95th smallest
        // frame time; the clamp keeps tiny counts in range.
        float p95 = count > 0 ? sortedScratchMs[Mathf.Clamp(Mathf.CeilToInt(count * 0.95f) - 1, 0, count - 1)] : 0f;
        float p99 = count > 0 ? sortedScratchMs[Mathf.Clamp(Mathf.CeilToInt(count * 0.99f) - 1, 0, count - 1)] : 0f;
        // Average FPS is 1000 over the mean frame time, e.g. a 25 ms mean gives 40 FPS; sorting
        // does not change the mean.
        float aggregateFps = count > 0 ? 1000f / Mathf.Max(0.001f, Mean(sortedScratchMs, count)) : 0f;
        float totalMb = UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong() / 1048576f;
        float monoMb = UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong() / 1048576f;
        int gen0 = System.GC.CollectionCount(0);
        // Gen-0 collections since the previous report, or since Awake for the first one, kept
        // non-negative.
        int gc0Delta = Mathf.Max(0, gen0 - lastGen0CollectionCount);
        lastGen0CollectionCount = gen0;
        display = string.Format(
            "RA26 V3 {0:0.0} FPS | P99 {1:0.0}ms | >50ms {2} | Mem {3:0}MB",
            aggregateFps, p99, framesOver50ms, totalMb);
        Debug.Log(string.Format(
            "[RA14C-PERF] AvgFPS={0:0.0} P95ms={1:0.0} P99ms={2:0.0} UnityAllocatedMB={3:0} FrameTarget={4} TimeScale={5:0.00} Over50ms={6} Over100ms={7} MaxFrameMs={8:0.0} GC0Collections={9} MonoUsedMB={10:0.0} Samples={11}",
            aggregateFps, p95, p99, totalMb, Application.targetFrameRate, Time.timeScale,
            framesOver50ms, framesOver100ms, longestFrameMs, gc0Delta, monoMb, count));
        // Resetting index and count empties the ring, so each report covers only its own interval;
        // the GC baseline is carried over instead.
        elapsed = 0f; accumulatedMs = 0f; index = 0; count = 0;
        framesOver50ms = 0; framesOver100ms = 0; longestFrameMs = 0f;
    }

    static float Mean(float[] samples, int length)
    {
        if (length == 0) return 0f;
        // Summed in double so 600 float samples lose no precision before dividing.
        double sum = 0d;
        for (int i = 0; i < length; i++) sum += samples[i];
        return (float)(sum / length);
    }

    void OnGUI()
    {
        if (!showOverlayInDevelopmentBuild || !Debug.isDebugBuild ||
            Application.platform != RuntimePlatform.Android) return;
        // Built lazily here because GUI.skin is only usable during OnGUI.
        if (overlayStyle == null)
        {
            overlayStyle = new GUIStyle(GUI.skin.box);
            overlayStyle.fontSize = Mathf.Max(12, Screen.height / 58);
            overlayStyle.alignment = TextAnchor.MiddleCenter;
            overlayStyle.normal.textColor = Color.white;
        }
        float width = Mathf.Min(Screen.width * 0.95f, 490f);
        // The box is max(45, 6% of screen height) tall, e.g. 144 px at 2400, sits 6 px above the
        // bottom edge and is at most 490 px wide.
        GUI.Box(new Rect(6f, Screen.height - Mathf.Max(45f,
            Screen.height * 0.06f) - 6f, width,
            Mathf.Max(45f, Screen.height * 0.06f)), display, overlayStyle);
    }

    void OnDestroy()
    {
        // Restores the earlier target only when capped is set and the target is still 30.
        if (capped && Application.targetFrameRate == 30)
            Application.targetFrameRate = previousFrameRate;
    }
}

[DisallowMultipleComponent]
public sealed class KA10NPCSpawnVisualV3 : MonoBehaviour
{
    static bool missingCoreReported;

    /// <summary>
    /// Compatibility barrier for old scene components and accidental inclusion of
    /// the old SM_Prtl_Man prefabs. No old pedestrian header transplant may run.
    /// </summary>
    public static void OnPedestrianCreated(GameObject root)
    {
        if (root == null || !Application.isPlaying) return;
        // When the performance core is running in the pedestrian's own scene the method returns
        // silently.
        if (RA26PerformanceCoreV1.IsRunningIn(root.scene)) return;

        // The static flag limits the error to one log however many pedestrians arrive; root is
        // passed as the log context object.
        if (!missingCoreReported)
        {
            missingCoreReported = true;
            Debug.LogError(
                "[RA26 SINGLE NPC] Performance Core is inactive/not installed in this scene. " +
                "Old NPC prefab cloning is BLOCKED to prevent MenuRole animation appearing on obstacles. " +
                "Open Game_istiklal3d and run Tools > TelbeLio > Performance Core V1 > 02 - Kur (Sahneyi Yedekle). " +
                "Ordinary procedural pedestrians remain available.",
                root);
        }
    }

    public bool debugSpawn;
    // Legacy avatar-selection fields.
    [Range(0f, 1f)] [HideInInspector] public float avatarChance = 0.68f;
    [HideInInspector] public float teldavioHeight = 2.14f;
    [HideInInspector] public float ixbetiaHeight = 1.88f;
    [HideInInspector] public float kediHeight = 1.65f;
    public bool preferHumanoidBoneHeight = true;
    public float npcYawCorrection = 180f;
}
