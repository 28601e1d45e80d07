using UnityEngine;

/// <summary>
/// KosanAdam V0.9.2B
/// Dynamically created scene obstacles destroy themselves once they pass the cleanup depth.
/// </summary>
[DisallowMultipleComponent]
public sealed class KosanAdamV092BObstacleCleanup : MonoBehaviour
{
    /// <summary>
    /// The object destroys itself once its world z drops below this depth.
    /// </summary>
    public float destroyBehindZ = -42f;

    private void Update()
    {
        if (transform.position.z < destroyBehindZ)
            Destroy(gameObject);
    }
}
