using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Eski mesafe grupları ve önceki etkinlik durumları tutulur.
/// </summary>
[DisallowMultipleComponent]
public sealed class KA10SkylineV5State : MonoBehaviour
{
    /// <summary>
    /// This holds data only and has no behaviour of its own.
    /// </summary>
    public List<GameObject> oldDistanceGroups = new List<GameObject>();
    public List<bool> oldDistanceWasActive = new List<bool>();
}
