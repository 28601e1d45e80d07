/*
 * Logs contacts with objects tagged Obstacle, and starts a replay on scene start if one was queued
 * through the static methods. The static flag outlives scene loads, so a replay queued before a
 * reload is seen by Start in the new scene. It is reset at startup.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0933CollisionAudit : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        // Contacts without the Obstacle tag are ignored, so only obstacle hits are logged.
        if (other == null || !other.CompareTag("Obstacle")) return;
        Debug.LogWarning("[V0933] OLUM_TETIKLEYEN_NESNE name=" + other.name +
                         " root=" + other.transform.root.name +
                         " pos=" + other.transform.position +
                         " collider=" + other.GetType().Name, other);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision == null || collision.collider == null || !collision.collider.CompareTag("Obstacle"))
            return;
        Debug.LogWarning("[V0933] FIZIKSEL_ENGEL_CARPISMASI name=" + collision.collider.name, collision.collider);
    }
}

[DisallowMultipleComponent]
public sealed class KosanAdamV0935AutoReplay : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance and read only once, in Start.
    /// </summary>
    private static bool pendingReplay;
    private GameManager gameManager;

    public static void QueueReplay() { pendingReplay = true; }

    public static void Rc4SetQueuedReplay(bool value) { pendingReplay = value; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics() { pendingReplay = false; }

    private IEnumerator Start()
    {
        if (!pendingReplay) yield break;

        // The flag is cleared before the first yield so that a queued replay is used up once, even
        // if a later check stops the replay.
        pendingReplay = false;
        yield return null;

        while (GameManager.Rc4Paused) yield return null;

        // GameManager must sit on this same GameObject.
        gameManager = GetComponent<GameManager>();
        if (gameManager == null || gameManager.player == null)
        {
            Debug.LogWarning("[V0935] Replay was queued but GameManager/Player is missing.", this);
            yield break;
        }

        var sel = GetComponent<KosanAdamV091CharacterSelection>();
        if (sel != null)
        {
            if (!sel.TryStartQueuedReplay())
            {
                Debug.LogError("[KA0962C] Replay refused: character activation failed", this);
                yield break;
            }
            // Waits a frame after activation before checking the avatar.
            yield return null;
            sel.VerifyQueuedReplayAvatar();
            Debug.Log("[KA0962C] YENIDEN_KOS: visible selected avatar start path", this);
            yield break;
        }

        // Used only when there is no character selection component.
        gameManager.GameStart();
        Debug.LogWarning("[KA0962C] Legacy replay without CharacterSelection", this);
    }
}
