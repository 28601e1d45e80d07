/*
 * Adjusts a humanoid character model's scale and vertical offset for looks only, with a late
 * execution order. OnEnable records the model's local position and scale. LateUpdate first scales
 * the model once from its head-to-foot bone height, using a frame where the menu is shown or the
 * player stands on the ground. After that it eases the model's local Y so its lowest point rests
 * on the highest Ground-tagged surface below the player. While sliding, the lowest point comes
 * from the skinned-mesh bounds. Otherwise it comes from the lower foot bone, and only on the menu
 * or while the model settles back after a slide.
 */
using UnityEngine;

/// <summary>
/// v0.9.53 standalone visual refinement. Deactivation removes every transform change.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(1960)]
public sealed class KosanAdamV0953FootContact : MonoBehaviour
{
    [Header("Independent visual height (not gameplay physics)")]
    [Range(1.40f,2.10f)] public float targetHeadToFootMeters=1.79f;
    /// <summary>
    /// Limits the calibration factor in both directions: at 1.32 the factor stays between about
    /// 0.758 and 1.32.
    /// </summary>
    [Range(1.00f,1.50f)] public float maxOneTimeScale=1.32f;

    [Header("Pose-specific ground contact (world metres)")]
    [Range(-0.12f,0.12f)] public float slideGroundOffset=0.015f;
    /// <summary>
    /// Largest distance the corrected local Y may move from the local Y recorded in OnEnable.
    /// </summary>
    [Range(0.30f,2.20f)] public float maxVisualYOffset=1.65f;
    /// <summary>
    /// Correction rates are in local units per second and feed MoveTowards, so they cap the step
    /// taken each frame.
    /// </summary>
    [Range(4f,40f)] public float slideCorrectionSpeed=18f;
    [Range(2f,25f)] public float standCorrectionSpeed=9f;
    public bool diagnostics;

    PlayerController player; GameManager game; Animator animator;
    SkinnedMeshRenderer[] skins; Vector3 originalPosition; Vector3 originalScale;
    /// <summary>
    /// lastGroundTime starts far in the past, so the ground grace window cannot apply before the
    /// first real ground hit.
    /// </summary>
    bool calibrated; bool wasSliding; float lastGroundY; float lastGroundTime=-999f;
    /// <summary>
    /// Reused ray buffer: RaycastNonAlloc reports at most 24 hits per cast.
    /// </summary>
    readonly RaycastHit[] hits=new RaycastHit[24];

    void Awake(){Resolve();}
    /// <summary>
    /// The baseline is recorded on every enable, and calibration is cleared so the next LateUpdate
    /// scales from that baseline again.
    /// </summary>
    void OnEnable(){originalPosition=transform.localPosition;originalScale=transform.localScale;calibrated=false;wasSliding=false;lastGroundTime=-999f;Resolve();}
    void Resolve()
    {
        if(!player)player=GetComponentInParent<PlayerController>();
        if(!game)game=FindFirstObjectByType<GameManager>();
        if(!animator)animator=GetComponentInChildren<Animator>(true);
        if(skins==null||skins.Length==0)skins=GetComponentsInChildren<SkinnedMeshRenderer>(true);
    }
    bool HumanFeet(out Transform head,out Transform left,out Transform right)
    {
        head=left=right=null;
        // Bone lookups return null on non-humanoid rigs, so the method bails out until a valid,
        // initialized humanoid avatar exists.
        if(!animator||!animator.isInitialized||!animator.avatar||!animator.avatar.isValid||!animator.avatar.isHuman)return false;
        head=animator.GetBoneTransform(HumanBodyBones.Head);
        left=animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        right=animator.GetBoneTransform(HumanBodyBones.RightFoot);
        return head&&left&&right;
    }
    bool Ground(out float y)
    {
        y=0f;
        // The ray starts 1.9 m above the player's origin and is 5 m long, so it reaches 3.1 m
        // below the origin.
        Vector3 origin=player.transform.position+Vector3.up*1.9f;
        int count=Physics.RaycastNonAlloc(origin,Vector3.down,hits,5f,~0,QueryTriggerInteraction.Ignore);
        float best=float.NegativeInfinity;
        for(int i=0;i<count;i++)
        {
            RaycastHit hit=hits[i];
            if(!hit.collider||!hit.collider.CompareTag("Ground")||hit.point.y>origin.y)continue;
            if(hit.point.y>best)best=hit.point.y;
        }
        if(best>float.NegativeInfinity){y=best;lastGroundY=best;lastGroundTime=Time.time;return true;}
        // For up to 0.25 s after the last hit, the previous ground height is reused so brief
        // frames without a hit do not stop correction.
        if(Time.time-lastGroundTime<.25f){y=lastGroundY;return true;}
        return false;
    }
    bool LowestVisible(out float lower)
    {
        lower=float.PositiveInfinity;
        foreach(SkinnedMeshRenderer skin in skins)
        {
            if(!skin||!skin.enabled||!skin.gameObject.activeInHierarchy)continue;
            Bounds bounds=skin.bounds;
            // Bounds shorter than 5 mm or taller than 12 m are ignored as unusable for finding the
            // lowest visible point.
            if(bounds.size.y<.005f||bounds.size.y>12f)continue;
            lower=Mathf.Min(lower,bounds.min.y);
        }
        return lower<float.PositiveInfinity;
    }
    void LateUpdate()
    {
        if(!Application.isPlaying)return; Resolve();
        if(!player||!animator||!game)return;
        Transform head,left,right; if(!HumanFeet(out head,out left,out right))return;
        bool sliding=game.IsRunning&&player.IsSliding;
        bool menu=!game.IsRunning&&game.playButton&&game.playButton.activeInHierarchy;
        bool grounded=player.IsGrounded;
        if(!calibrated)
        {
            if(menu||(grounded&&!sliding))
            {
                // World-space height from the lower foot to the head, measured before any scale is
                // applied in this enable.
                float height=head.position.y-Mathf.Min(left.position.y,right.position.y);
                if(height>.60f&&height<4.5f)
                {
                    // Example: a bone height of 1.5 gives 1.79/1.5 ≈ 1.193 and is used as is,
                    // while 1.2 gives ≈1.49 and is clamped to 1.32.
                    float factor=Mathf.Clamp(targetHeadToFootMeters/height,1f/maxOneTimeScale,maxOneTimeScale);
                    transform.localScale=originalScale*factor;
                    calibrated=true;
                    if(diagnostics)Debug.Log("[KA0953] visual scale="+factor.ToString("0.000"),this);
                }
            }
        }
        if(!calibrated)return;
        // While the run is active and the player is airborne, no correction is made and the
        // settle-after-slide state is dropped.
        if(game.IsRunning&&!sliding&&!grounded){wasSliding=false;return;}
        float groundY; if(!Ground(out groundY))return;
        float visibleLower;
        if(sliding){if(!LowestVisible(out visibleLower))return;}
        else
        {
            // Outside sliding, feet are corrected only on the menu or while a finished slide is
            // still settling.
            if(!menu&&!wasSliding)return;
            visibleLower=Mathf.Min(left.position.y,right.position.y);
        }
        float target=groundY+(sliding?slideGroundOffset:.025f);
        // Example: ground 0, slide offset 0.015 and lowest bound −0.10 give delta 0.115, so the
        // model moves up.
        float delta=target-visibleLower;
        float parentScaleY=transform.parent?transform.parent.lossyScale.y:1f;
        // The world delta is divided by the parent's Y scale to become a local delta; a scale near
        // zero is treated as 1 so the division cannot blow up.
        if(Mathf.Abs(parentScaleY)<.0001f)parentScaleY=1f;
        float desired=Mathf.Clamp(transform.localPosition.y+delta/parentScaleY,
            originalPosition.y-maxVisualYOffset,originalPosition.y+maxVisualYOffset);
        Vector3 local=transform.localPosition; float speed=sliding?slideCorrectionSpeed:standCorrectionSpeed;
        // At 60 fps with the slide speed of 18, each frame moves local Y by at most 0.3 units.
        local.y=Mathf.MoveTowards(local.y,desired,Mathf.Max(.0001f,Time.deltaTime)*speed);
        transform.localPosition=local;
        if(diagnostics&&sliding&&!wasSliding)
            Debug.Log("[KA0953] Slide ground="+groundY.ToString("0.00")+" visibleLower="+visibleLower.ToString("0.00")+" initialDelta="+delta.ToString("0.00"),this);
        // wasSliding stays true after a slide ends until local Y reaches its target, so the
        // standing correction can finish the return.
        wasSliding=sliding||wasSliding&&local.y!=desired;
    }
    void OnDisable(){transform.localScale=originalScale;transform.localPosition=originalPosition;calibrated=false;wasSliding=false;}
}
