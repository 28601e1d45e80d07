/*
 * The first LateUpdate that finds a player, a GameManager and a child Animator captures the root's
 * local rotation, the rig transform's local pose and the animator speed. Every later frame writes
 * its results relative to those captured values. The root eases toward the menu yaw while the play
 * button shows and back to its captured rotation otherwise. A slide blend between 0 and 1
 * squashes, tilts and lowers the rig, and the animator speed drops to zero while sliding.
 * OnDisable restores everything captured, and OnEnable clears the capture so it is taken again.
 */
using UnityEngine;

/// <summary>
/// Applies Tuğba's underpass (slide) pose to the rig and turns the parent root:
/// menuFacingDegrees in menus, forward during gameplay.
/// </summary>
[DefaultExecutionOrder(1650)]
[DisallowMultipleComponent]
public sealed class KosanAdamV0950b1IxbetiaPose : MonoBehaviour
{
    /// <summary>
    /// Degrees added to the captured root yaw while in the menu.
    /// </summary>
    [Range(0f, 180f)] public float menuFacingDegrees = 180f;
    /// <summary>
    /// Y-scale multiplier at full slide. For example, 0.63 keeps 63% of the captured height.
    /// </summary>
    [Range(0.25f, 1f)] public float slideHeightRatio = 0.63f;
    [Range(0f, 24f)] public float slideTiltDegrees = 13f;
    [Range(0f, 0.2f)] public float slideLowering = 0.045f;
    /// <summary>
    /// Blend units per second. At 10, a full blend takes 0.1 s.
    /// </summary>
    [Range(3f, 18f)] public float slideBlendSpeed = 10f;

    PlayerController player;
    GameManager game;
    Animator rig;
    Transform rigPivot;
    Vector3 rigInitialPosition;
    Vector3 rigInitialScale;
    Quaternion rigInitialRotation;
    Quaternion initialRootRotation;
    float initialAnimatorSpeed = 1f;
    float slideBlend;
    bool captured;

    void OnEnable()
    {
        captured = false;
        slideBlend = 0f;
    }

    void FindAndCapture()
    {
        if (player == null) player = GetComponentInParent<PlayerController>();
        if (game == null) game = FindFirstObjectByType<GameManager>();
        if (rig == null) rig = GetComponentInChildren<Animator>(true);
        if (player == null || game == null || rig == null) return;
        if (!captured)
        {
            rigPivot = rig.transform;
            initialRootRotation = transform.localRotation;
            rigInitialPosition = rigPivot.localPosition;
            rigInitialScale = rigPivot.localScale;
            rigInitialRotation = rigPivot.localRotation;
            // A speed of zero at capture is stored as 1, so restoring never leaves the animator
            // stopped.
            initialAnimatorSpeed = rig.speed > 0f ? rig.speed : 1f;
            captured = true;
        }
    }

    void LateUpdate()
    {
        if (!captured)
            FindAndCapture();
        if (!captured || !rig.enabled || !rig.gameObject.activeInHierarchy) return;

        bool menu = !game.IsRunning &&
                    game.playButton != null && game.playButton.activeInHierarchy;
        Quaternion targetRoot = initialRootRotation *
                                Quaternion.Euler(0f, menu ? menuFacingDegrees : 0f, 0f);
        // Turns at up to 960° per real second, with at least 1° per frame. At 60 fps that is about
        // 16° per frame, so 180° takes about 11 frames.
        transform.localRotation = Quaternion.RotateTowards(
            transform.localRotation,
            targetRoot,
            Mathf.Max(1f, Time.unscaledDeltaTime * 960f));

        bool targetSlide = game.IsRunning && player.IsSliding;
        // Scaled deltaTime means the blend stops moving when Time.timeScale is 0.
        slideBlend = Mathf.MoveTowards(slideBlend, targetSlide ? 1f : 0f,
                                       Time.deltaTime * slideBlendSpeed);
        if (rigPivot != null)
        {
            // Example with blend 0.5 and the defaults: Y scale is 0.815 of the captured value,
            // tilt is -6.5° about X, and the rig is lowered by 0.0225.
            rigPivot.localScale = new Vector3(
                rigInitialScale.x,
                rigInitialScale.y * Mathf.Lerp(1f, slideHeightRatio, slideBlend),
                rigInitialScale.z);
            rigPivot.localRotation = rigInitialRotation *
                                     Quaternion.Euler(-slideTiltDegrees * slideBlend, 0f, 0f);
            rigPivot.localPosition = rigInitialPosition +
                                     Vector3.down * (slideLowering * slideBlend);
        }
        // Speed switches at once, not blended, so the animation freezes the moment a slide starts.
        rig.speed = targetSlide ? 0f : initialAnimatorSpeed;
    }

    void OnDisable()
    {
        // Nothing was captured, so there is nothing to restore.
        if (!captured)
            return;
        if (rig != null)
            rig.speed = initialAnimatorSpeed;
        if (rigPivot != null)
        {
            rigPivot.localScale = rigInitialScale;
            rigPivot.localRotation = rigInitialRotation;
            rigPivot.localPosition = rigInitialPosition;
        }
        transform.localRotation = initialRootRotation;
        slideBlend = 0f;
    }
}
