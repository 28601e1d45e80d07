/*
 * Fits this visual transform once in scale and then keeps correcting its height. At least one
 * frame after enable, once humanoid bones are available and the player is in the menu or grounded
 * and not sliding, it scales from the original scale toward targetHeadToFootMeters. After that
 * fit, each LateUpdate in the menu or on the ground eases local Y so the feet meet the ground
 * level. The shift stays within maxVisualYOffset of the original position. OnEnable records the
 * original position and scale, and OnDisable restores them if a fit happened.
 */
using UnityEngine;

[DisallowMultipleComponent]
[DefaultExecutionOrder(1900)]
public sealed class KosanAdamV0952TeldavioVisualFit : MonoBehaviour
{
    [Header("Visual-only TELDAVIO 3D calibration")]
    [Range(1.45f, 2.05f)] public float targetHeadToFootMeters = 1.79f;
    [Range(0.5f, 2.0f)] public float maxOneTimeScale = 1.5f;
    [Range(0f, 0.12f)] public float ankleAboveFloor = 0.055f;
    [Range(0.15f, 1.1f)] public float maxVisualYOffset = 0.75f;
    [Range(1f, 30f)] public float groundCorrectionSpeed = 10f;
    public bool diagnostics;

    PlayerController player;
    GameManager game;
    Animator animator;
    BoxCollider body;
    SkinnedMeshRenderer[] skins;
    Vector3 originalPosition, originalScale;
    bool fitted;
    /// <summary>
    /// Frame of the last enable. LateUpdate only works on later frames.
    /// </summary>
    int enabledFrame;

    void Awake() { Resolve(); }
    void OnEnable()
    {
        originalPosition = transform.localPosition;
        originalScale = transform.localScale;
        fitted = false;
        enabledFrame = Time.frameCount;
        Resolve();
    }
    void Resolve()
    {
        if (!player) player = GetComponentInParent<PlayerController>();
        if (!game && player) game = FindFirstObjectByType<GameManager>();
        if (!animator) animator = GetComponentInChildren<Animator>(true);
        if (!body && player) body = player.GetComponent<BoxCollider>();
        // The renderer list is looked up again only while it is missing or empty.
        if (skins == null || skins.Length == 0)
            skins = GetComponentsInChildren<SkinnedMeshRenderer>(true);
    }
    bool Bones(out Transform head, out Transform left, out Transform right)
    {
        head = left = right = null;
        if (!animator || !animator.isInitialized || !animator.avatar ||
            !animator.avatar.isValid || !animator.avatar.isHuman)
            return false;
        head = animator.GetBoneTransform(HumanBodyBones.Head);
        left = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        right = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        return head && left && right;
    }
    float GroundLevel()
    {
        // Falls back to the collider bottom, or to the player's Y when there is no collider.
        float fallback = body ? body.bounds.min.y : player.transform.position.y;
        RaycastHit hit;
        // Casts down 3.5 from 1.3 above the player, reaching 2.2 below it, on all layers and
        // ignoring triggers. A hit counts only if it is tagged Ground and lies within 0.75 of the
        // fallback.
        if (Physics.Raycast(player.transform.position + Vector3.up * 1.3f,
                            Vector3.down, out hit, 3.5f, ~0, QueryTriggerInteraction.Ignore) &&
            hit.collider && hit.collider.CompareTag("Ground") &&
            Mathf.Abs(hit.point.y - fallback) < 0.75f)
            return hit.point.y;
        return fallback;
    }

    void LateUpdate()
    {
        if (!Application.isPlaying) return;
        Resolve();
        if (!player || !body || !animator || Time.frameCount <= enabledFrame) return;
        Transform head, left, right;
        if (!Bones(out head, out left, out right)) return;
        bool sliding = player.IsSliding;
        bool grounded = player.IsGrounded;
        bool menu = game && !game.IsRunning &&
                    game.playButton && game.playButton.activeInHierarchy;

        // Fits only while standing is likely: in the menu, or grounded and not sliding.
        if (!fitted && (menu || (grounded && !sliding)))
        {
            float measured = head.position.y - Mathf.Min(left.position.y, right.position.y);
            // Heights outside 0.5–3.25 are rejected and the fit is retried on a later frame.
            if (measured >= 0.5f && measured <= 3.25f)
            {
                // Example: target 1.79 and measured 1.4 give 1.279, clamped to [1/1.5, 1.5] by
                // default. Scale is set from originalScale, so it never compounds.
                float factor = Mathf.Clamp(targetHeadToFootMeters / measured,
                                           1f / maxOneTimeScale, maxOneTimeScale);
                transform.localScale = originalScale * factor;
                fitted = true;
                if (diagnostics)
                    Debug.Log("[KA0952] Teldavio visual fit scale=" + factor.ToString("F3")
                              + " boneHeight=" + measured.ToString("F3"), this);
            }
        }
        // In the air, outside the menu, no correction is made and the last height is kept.
        if (!fitted || (!menu && !grounded))
            return;

        float foot = Mathf.Min(left.position.y, right.position.y) - ankleAboveFloor;
        float activeFoot = foot;
        // While sliding, any enabled mesh bound lower than the feet sets the contact point
        // instead.
        if (sliding && skins != null)
        {
            for (int i = 0; i < skins.Length; i++)
                if (skins[i] && skins[i].enabled)
                    activeFoot = Mathf.Min(activeFoot, skins[i].bounds.min.y);
        }
        float desired = Mathf.Clamp(GroundLevel() - activeFoot,
                                    -maxVisualYOffset, maxVisualYOffset);
        float parent = transform.parent ? transform.parent.lossyScale.y : 1f;
        if (Mathf.Abs(parent) < 0.0001f)
            parent = 1f;
        // Clamped around the original local Y. For example, with parent scale 1, original Y 0 and
        // a limit of 0.75, the range is [-0.75, 0.75].
        float targetLocal = Mathf.Clamp(transform.localPosition.y + desired / parent,
                                        originalPosition.y - maxVisualYOffset / Mathf.Abs(parent),
                                        originalPosition.y + maxVisualYOffset / Mathf.Abs(parent));
        Vector3 local = transform.localPosition;
        // Moves at most groundCorrectionSpeed × deltaTime per frame. At 10 and 60 fps that is
        // about 0.167.
        local.y = Mathf.MoveTowards(local.y, targetLocal,
                                    Time.deltaTime * groundCorrectionSpeed);
        transform.localPosition = local;
    }

    void OnDisable()
    {
        // Position is only written after fitting, so an unfitted transform was never changed.
        if (fitted)
        {
            transform.localScale = originalScale;
            transform.localPosition = originalPosition;
        }
        fitted = false;
    }
}
