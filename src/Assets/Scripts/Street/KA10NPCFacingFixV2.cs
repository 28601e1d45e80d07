/*
 * While the GameManager on the same object reports a running race, every scanSeconds this scans
 * the direct children of each pedestrian-motion object. Each child whose name starts with
 * "KA10_FINAL_NPC_" turns once by yawCorrectionDegrees about its parent's vertical axis. The set
 * of instance IDs empties when the race stops or grows past 1200 entries, and after that the same
 * children can be turned again.
 */
using System.Collections.Generic;
using UnityEngine;

/// Scene helper: while a run is active, periodically turns the fixed background
/// pedestrians by a yaw correction, once per pedestrian.
[DisallowMultipleComponent]
public sealed class KA10NPCFacingFixV2 : MonoBehaviour
{
    [Range(-180, 180)] public float yawCorrectionDegrees = 180f;
    [Range(0.05f, 1f)] public float scanSeconds = 0.12f;
    readonly HashSet<int> corrected = new HashSet<int>();
    float nextScan;

    void Update()
    {
        if (Time.time < nextScan) return;
        nextScan = Time.time + scanSeconds;
        var manager = GetComponent<GameManager>();
        if (manager == null || !manager.IsRunning) { corrected.Clear(); return; }
        foreach (var mover in FindObjectsByType<KosanAdamV0942sPedestrianMotion>(FindObjectsSortMode.None))
        {
            if (mover == null) continue;
            foreach (Transform child in mover.transform)
            {
                if (!child.name.StartsWith("KA10_FINAL_NPC_")) continue;
                int id = child.GetInstanceID();
                // Add returns false for an ID that has already been turned.
                if (!corrected.Add(id)) continue;
                child.localRotation = Quaternion.Euler(0, yawCorrectionDegrees, 0) * child.localRotation;
            }
        }
        if (corrected.Count > 1200) corrected.Clear();
    }
}
