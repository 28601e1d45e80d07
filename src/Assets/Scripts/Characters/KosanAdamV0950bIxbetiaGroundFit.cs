/*
 * Scales this transform so the humanoid head-to-lower-foot height matches targetVisualHeight. It
 * then raises or lowers the transform so the feet, less soleAllowance, meet the bottom of the
 * player's BoxCollider. LateUpdate looks up missing references each frame and waits for an
 * initialized animator. It skips the first two such frames and then runs once. calibrated is never
 * cleared, so the scale and shift happen at most once for the component's lifetime.
 */
using UnityEngine;

/// <summary>
/// One-time calibration after the animator has been initialized.
/// It uses bone positions and the body collider only; no AssetDatabase or project-file calls.
/// </summary>
[DefaultExecutionOrder(1500)]
[DisallowMultipleComponent]
public sealed class KosanAdamV0950bIxbetiaGroundFit : MonoBehaviour
{
    [Range(1.3f, 2.3f)] public float targetVisualHeight = 1.56f;
    [Range(0f, 0.25f)] public float soleAllowance = 0.09f;

    Animator rig;
    PlayerController player;
    BoxCollider standingBody;
    /// <summary>
    /// Counts LateUpdates that reach the isInitialized test with an initialized animator.
    /// </summary>
    int attempts;
    bool calibrated;

    void Awake()
    {
        rig = GetComponentInChildren<Animator>(true);
        player = GetComponentInParent<PlayerController>();
        if (player != null)
            standingBody = player.GetComponent<BoxCollider>();
    }

    void LateUpdate()
    {
        if (calibrated)
            return;
        if (rig == null)
            rig = GetComponentInChildren<Animator>(true);
        if (player == null)
            player = GetComponentInParent<PlayerController>();
        if (standingBody == null && player != null)
            standingBody = player.GetComponent<BoxCollider>();
        if (rig == null || player == null || standingBody == null)
            return;
        // Short-circuit: attempts only grows once the animator is initialized, so the third such
        // frame is the first to proceed.
        if (!rig.isInitialized || attempts++ < 2)
            return;
        if (rig.avatar == null || !rig.avatar.isHuman || !rig.avatar.isValid)
            return;

        Transform head = rig.GetBoneTransform(HumanBodyBones.Head);
        Transform leftFoot = rig.GetBoneTransform(HumanBodyBones.LeftFoot);
        Transform rightFoot = rig.GetBoneTransform(HumanBodyBones.RightFoot);
        if (head == null || leftFoot == null || rightFoot == null)
            return;

        float foot = Mathf.Min(leftFoot.position.y, rightFoot.position.y);
        float measuredHeight = head.position.y - foot;
        if (measuredHeight < 0.2f)
            return;

        // Example: measured 1.2 with target 1.56 gives factor 1.3, clamped to 0.6–2.2. It
        // multiplies the current scale.
        float factor = Mathf.Clamp(targetVisualHeight / measuredHeight, 0.6f, 2.2f);
        transform.localScale *= factor;

        // Feet are read again because scaling moved the bones in world space.
        foot = Mathf.Min(leftFoot.position.y, rightFoot.position.y);
        float feetPlane = foot - soleAllowance;
        float bodyPlane = standingBody.bounds.min.y;
        // Example: collider bottom at 0 and lower foot at 0.02 give feetPlane -0.07, so the offset
        // is +0.07 upward. It is clamped to ±1.5.
        float desiredOffset = Mathf.Clamp(bodyPlane - feetPlane, -1.5f, 1.5f);
        // Converts the world offset to local units. With parent Y scale 2, a 0.07 offset moves
        // localPosition by 0.035. The floor avoids division by zero.
        float parentLossy = transform.parent != null ? Mathf.Max(0.0001f, Mathf.Abs(transform.parent.lossyScale.y)) : 1f;
        transform.localPosition += Vector3.up * (desiredOffset / parentLossy);

        calibrated = true;
        Debug.Log("[V0950B] IXBETIA GROUND FIT height=" + measuredHeight.ToString("F2") +
                  " visual=" + targetVisualHeight.ToString("F2") +
                  " scaleFactor=" + factor.ToString("F2") +
                  " groundOffset=" + desiredOffset.ToString("F2"));
    }
}
