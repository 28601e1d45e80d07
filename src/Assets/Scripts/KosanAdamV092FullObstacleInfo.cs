using UnityEngine;

/// <summary>
/// KosanAdam V0.9.2B
/// Lets the coin manager identify every spawned obstacle piece and decide whether
/// normal coins may ride over it.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV092FullObstacleInfo : MonoBehaviour
{
    /// <summary>
    /// These are data only; nothing in this class acts on these values.
    /// </summary>
    public bool allowCoinAbove;
    public float maximumCoinHeightAbovePlayer = 1.4f;
}
