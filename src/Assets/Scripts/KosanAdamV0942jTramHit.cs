/*
 * Ends the run once when the player enters a box around the tram, tested by distance in LateUpdate
 * rather than by physics. It also keeps a static list of enabled instances for other code to
 * enumerate.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0942jTramHit : MonoBehaviour
{
    Transform runner; GameManager game; float laneSpacing; bool spent;
    static readonly List<KosanAdamV0942jTramHit> activeTrams = new List<KosanAdamV0942jTramHit>(8);

    public static int ActiveTramCount => activeTrams.Count;
    public static KosanAdamV0942jTramHit GetActiveTram(int index) => activeTrams[index];

    void OnEnable() { if (!activeTrams.Contains(this)) activeTrams.Add(this); }
    void OnDisable() { activeTrams.Remove(this); }
    void OnDestroy() { activeTrams.Remove(this); }

    public void Initialize(Transform player, GameManager manager, float spacing) { runner = player; game = manager; laneSpacing = Mathf.Max(1.5f, spacing); }
    void LateUpdate()
    {
        if (spent || runner == null || game == null || !game.IsRunning) return;
        float dz = transform.position.z - runner.position.z;
        if (dz < -2.55f || dz > 2.55f) return;
        // The lateral limit is min(0.96, spacing × 0.49): a spacing of 2 gives 0.96, and the 1.5
        // floor gives 0.735.
        if (Mathf.Abs(runner.position.x - transform.position.x) > Mathf.Min(0.96f, laneSpacing * .49f)) return;
        // Setting spent stops EndRun from firing again on later frames.
        spent = true; game.EndRun();
    }
}
