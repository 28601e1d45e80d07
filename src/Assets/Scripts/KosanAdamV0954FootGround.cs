/*
 * Scales a humanoid character model and corrects its vertical offset for looks only, and runs late
 * in the frame. It calibrates scale once per enable from head-to-foot bone height, on the menu or
 * while the player is grounded and not sliding. A factor outside the allowed range is logged and
 * left unapplied. It then eases local Y so the model's lowest point sits on the highest
 * Ground-tagged hit below the player. While sliding, that point comes from several body bones,
 * refined by nearby mesh bounds. When not sliding, feet are corrected whenever the run is not
 * active, and during a run only while settling after a slide.
 */
using UnityEngine;

[DisallowMultipleComponent]
[DefaultExecutionOrder(2100)]
public sealed class KosanAdamV0954FootGround : MonoBehaviour
{
 [Header("Independent visual calibration")]
 [Range(1.4f,2.2f)] public float targetHeadToFootMeters=1.78f;
 /// <summary>
 /// At 10 the accepted calibration factor lies between 0.1 and 10.
 /// </summary>
 [Range(.05f,25f)] public float maxOneTimeScale=10f;
 [Header("Per-character slide ground contact")]
 [Range(-.25f,.25f)] public float slideGroundOffset=.015f;
 [Range(.3f,4f)] public float maxVisualYOffset=2.6f;
 [Range(2f,50f)] public float slideCorrectionSpeed=34f;
 [Range(2f,40f)] public float standCorrectionSpeed=18f;
 public bool diagnostics;

 PlayerController player; GameManager game; Animator animator;
 SkinnedMeshRenderer[] skins; Vector3 originalPosition; Vector3 originalScale;
 /// <summary>
 /// warnedGround makes the missing-ground warning appear at most once per enable.
 /// </summary>
 bool calibrated, warnedGround, wasSliding; float lastGroundAt=-1000f,previousGroundY;
 readonly RaycastHit[] rayHits=new RaycastHit[24];
 void Awake(){Resolve();}
 void OnEnable(){originalPosition=transform.localPosition;originalScale=transform.localScale;calibrated=warnedGround=wasSliding=false;lastGroundAt=-1000f;Resolve();}
 void Resolve()
 {
  if(!player)player=GetComponentInParent<PlayerController>();
  if(!game)game=Object.FindFirstObjectByType<GameManager>();
  if(!animator)animator=GetComponentInChildren<Animator>(true);
  if(skins==null||skins.Length==0)skins=GetComponentsInChildren<SkinnedMeshRenderer>(true);
 }
 bool Bone(HumanBodyBones bone,out Transform result)
 {
  result=null;
  if(!animator||!animator.isInitialized||animator.avatar==null||!animator.avatar.isValid||!animator.avatar.isHuman)return false;
  result=animator.GetBoneTransform(bone);return result!=null;
 }
 bool FindGround(out float y)
 {
  y=0f;if(!player)return false;
  // The ray starts 2.2 m above the player's origin and is 7 m long, reaching 4.8 m below it.
  Vector3 start=player.transform.position+Vector3.up*2.2f;
  int count=Physics.RaycastNonAlloc(start,Vector3.down,rayHits,7f,~0,QueryTriggerInteraction.Ignore);
  float best=float.NegativeInfinity;
  for(int i=0;i<count;i++)
  {
   Collider col=rayHits[i].collider;if(!col||!col.CompareTag("Ground"))continue;
   // Hits more than 1 cm above the ray start are skipped, and the highest remaining Ground hit is
   // kept.
   float point=rayHits[i].point.y;if(point>start.y+.01f)continue;if(point>best)best=point;
  }
  if(best>float.NegativeInfinity){previousGroundY=best;lastGroundAt=Time.time;y=best;return true;}
  // A hit up to 0.40 s old still counts, so short gaps reuse the previous ground height.
  if(Time.time-lastGroundAt<=.40f){y=previousGroundY;return true;}
  if(!warnedGround&&diagnostics){warnedGround=true;Debug.LogWarning("[KA0954] Ground-tagged road not found. Visual contact correction paused.",this);}
  return false;
 }
 bool LowestSlidePose(out float minimum)
 {
  minimum=float.PositiveInfinity;
  // Bones the avatar does not map, such as toes, make Bone return false and are left out of the
  // minimum.
  HumanBodyBones[] bones={HumanBodyBones.LeftFoot,HumanBodyBones.RightFoot,HumanBodyBones.LeftToes,HumanBodyBones.RightToes,
   HumanBodyBones.LeftHand,HumanBodyBones.RightHand,HumanBodyBones.LeftLowerLeg,HumanBodyBones.RightLowerLeg,HumanBodyBones.Hips};
  for(int i=0;i<bones.Length;i++){Transform t;if(Bone(bones[i],out t)&&t!=null)minimum=Mathf.Min(minimum,t.position.y);}
  // Mesh bounds are consulted only after at least one bone gave a height, since the window below
  // is relative to that height.
  if(minimum<float.PositiveInfinity&&skins!=null)for(int k=0;k<skins.Length;k++)
  {
   SkinnedMeshRenderer s=skins[k];if(!s||!s.enabled||!s.gameObject.activeInHierarchy)continue;
   Bounds b=s.bounds;if(b.size.y<=.02f||b.size.y>=8f)continue;
   // Only bounds whose bottom lies from 0.35 below to 0.15 above the lowest bone count. Example:
   // with a lowest bone at 0.10, a bound bottom of −0.05 lowers the minimum, while −0.30 is
   // ignored.
   if(b.min.y<minimum-.35f||b.min.y>minimum+.15f)continue;
   minimum=Mathf.Min(minimum,b.min.y);
  }
  return minimum<float.PositiveInfinity;
 }
 void LateUpdate()
 {
  if(!Application.isPlaying)return;Resolve();
  if(!player||!game||!animator)return;
  Transform head,left,right;
  if(!Bone(HumanBodyBones.Head,out head)||!Bone(HumanBodyBones.LeftFoot,out left)||!Bone(HumanBodyBones.RightFoot,out right)||!head||!left||!right)return;
  bool sliding=game.IsRunning&&player.IsSliding; bool menu=!game.IsRunning&&game.playButton&&game.playButton.activeInHierarchy; bool grounded=player.IsGrounded;
  if(!calibrated&&(menu||(grounded&&!sliding)))
  {
   float height=head.position.y-Mathf.Min(left.position.y,right.position.y);
   // Heights from 0.05 to 25 are accepted here; the factor check below rejects what is
   // implausible.
   if(height>.05f&&height<25f)
   {
    float factor=targetHeadToFootMeters/height;
    // Example: a height of 0.1 gives 17.8, beyond 10, so only a warning is logged and calibrated
    // is still set, which stops retries and keeps the original scale.
    if(factor<1f/maxOneTimeScale||factor>maxOneTimeScale)
    {
     Debug.LogWarning("[KA0954] Implausible height factor="+factor.ToString("F2")+". Check Humanoid Avatar/FBX import scale.",this);
     calibrated=true;
    }
    else
    {
     transform.localScale=originalScale*factor;calibrated=true;
     if(diagnostics)Debug.Log("[KA0954] Standing calibrated factor="+factor.ToString("F3")+" boneHeight="+height.ToString("F3"),this);
    }
   }
  }
  if(!calibrated)return; if(game.IsRunning&&!sliding&&!grounded){wasSliding=false;return;}
  float floor;if(!FindGround(out floor))return;
  float lowest;
  if(sliding){if(!LowestSlidePose(out lowest))return;}
  else{if(game.IsRunning&&!wasSliding)return;lowest=Mathf.Min(left.position.y,right.position.y)-.025f;}
  float target=floor+(sliding?slideGroundOffset:.015f),error=target-lowest;
  // InverseTransformVector turns the world-space vertical error into the parent's local space,
  // including its rotation and scale.
  Vector3 local=transform.parent?transform.parent.InverseTransformVector(Vector3.up*error):Vector3.up*error;
  float baseY=originalPosition.y,newY=Mathf.Clamp(transform.localPosition.y+local.y,baseY-maxVisualYOffset,baseY+maxVisualYOffset);
  Vector3 p=transform.localPosition;
  // Max(0, deltaTime) keeps the step from going negative.
  p.y=Mathf.MoveTowards(p.y,newY,Mathf.Max(0f,Time.deltaTime)*(sliding?slideCorrectionSpeed:standCorrectionSpeed));
  transform.localPosition=p;
  if(diagnostics&&sliding&&!wasSliding)Debug.Log("[KA0954] SLIDE CONTACT floor="+floor.ToString("F2")+" lowest="+lowest.ToString("F2")+" error="+error.ToString("F2")+" offset="+slideGroundOffset.ToString("F3"),this);
  // Remaining in settle mode until local Y reaches newY lets the standing correction finish after
  // a slide ends.
  wasSliding=sliding||wasSliding&&p.y!=newY;
 }
 /// <summary>
 /// Restores the transform recorded in OnEnable and clears state, so re-enabling calibrates again.
 /// </summary>
 void OnDisable(){transform.localPosition=originalPosition;transform.localScale=originalScale;calibrated=false;wasSliding=false;}
}
