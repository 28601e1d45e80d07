/*
 * Drives a child Animator's states from the game's running flag and the player's slide and ground
 * flags. On enable, a coroutine waits one frame, resolves references, and starts Run or Walk. It
 * also seeds the previous-frame flags before setting ready. Update compares current flags with
 * those stored values and crossfades on each change. When the run ends, it plays Hit on unscaled
 * time and stops reacting. LateUpdate sets the model's yaw from the game's facing values.
 */
using System.Collections;
using UnityEngine;

[DefaultExecutionOrder(1650),DisallowMultipleComponent]
public sealed class KosanAdamV0954TeldavioMotion:MonoBehaviour
{
 /// <summary>
 /// hit latches once the run ends; only disabling and re-enabling clears it.
 /// </summary>
 [SerializeField]Animator rig;GameManager game;PlayerController player;Coroutine boot;bool ready,wasRunning,wasSliding,wasGrounded,hit;
 void Awake(){Resolve();}
 void Resolve()
 {
  if(!rig)rig=GetComponentInChildren<Animator>(true);if(!player)player=GetComponentInParent<PlayerController>();
  if(!game)game=Object.FindFirstObjectByType<GameManager>();if(rig)rig.applyRootMotion=false;
 }
 void OnEnable(){ready=wasRunning=wasSliding=hit=false;if(boot!=null)StopCoroutine(boot);boot=StartCoroutine(Boot());}
 IEnumerator Boot()
 {
  // Waiting one frame delays reference lookup until after the enable frame.
  yield return null;Resolve();
  if(!rig||!game||!player||!rig.runtimeAnimatorController){Debug.LogError("[KA0954] Teldavio retest rig/player references missing; gameplay untouched",this);boot=null;yield break;}
  rig.enabled=true;rig.applyRootMotion=false;rig.updateMode=AnimatorUpdateMode.Normal;rig.speed=1f;
  Play(game.IsRunning?"Run":"Walk");wasRunning=game.IsRunning;wasSliding=wasRunning&&player.IsSliding;wasGrounded=player.IsGrounded;ready=true;boot=null;
 }
 /// <summary>
 /// States are looked up by full path hash in the base layer (index 0).
 /// </summary>
 bool Has(string state){return rig&&rig.HasState(0,Animator.StringToHash("Base Layer."+state));}
 void Play(string state)
 {
  if(!Has(state)){Debug.LogWarning("[KA0954] Missing Animator state "+state,this);return;}
  // Crossfades over 0.09 s of fixed time into layer 0, starting the state from its beginning.
  rig.applyRootMotion=false;rig.CrossFadeInFixedTime(state,.09f,0,0f);
 }
 void Update()
 {
  if(!ready||hit||!game||!player||!rig)return;
  bool running=game.IsRunning,sliding=running&&player.IsSliding,grounded=player.IsGrounded;
  // Unscaled time keeps the Hit animation advancing even when Time.timeScale is reduced.
  if(wasRunning&&!running){hit=true;rig.updateMode=AnimatorUpdateMode.UnscaledTime;Play("Hit");return;}
  if(!wasRunning&&running)Play("Run");
  else if(running)
  {
   // Slide changes take priority; jump and landing crossfades are checked only when not sliding.
   if(sliding&&!wasSliding)Play("Underpass");else if(!sliding&&wasSliding)Play("Run");
   else if(!sliding&&wasGrounded&&!grounded)Play("RunningJump");else if(!sliding&&!wasGrounded&&grounded)Play("Run");
  }
  else if(!rig.IsInTransition(0)&&!rig.GetCurrentAnimatorStateInfo(0).IsName("Walk"))Play("Walk");
  wasRunning=running;wasSliding=sliding;wasGrounded=grounded;
 }
 void LateUpdate()
 {
  if(!ready||!rig||!game||hit)return;
  // Before the run starts, the menu uses introFacingY, and any other non-running state uses
  // runFacingY.
  if(!game.IsRunning){bool menu=game.playButton&&game.playButton.activeInHierarchy;rig.transform.localRotation=Quaternion.Euler(0f,menu?game.introFacingY:game.runFacingY,0f);return;} 
  rig.transform.localRotation=Quaternion.Euler(0f,game.runFacingY,0f);
 }
 void OnDisable(){ready=false;if(boot!=null){StopCoroutine(boot);boot=null;}if(rig){rig.speed=1f;rig.updateMode=AnimatorUpdateMode.Normal;rig.applyRootMotion=false;}}
}
