/// <summary>
/// Drives a character Animator from game and player state. A coroutine waits one frame, finds the
/// Animator, PlayerController and GameManager, and only then marks the component ready. Each Update
/// compares the running, sliding and grounded flags with the previous frame's values and crossfades
/// to Run, Underpass, RunningJump or the menu state when one of them changes. When running stops,
/// the Hit state plays and a latch stops both Update and LateUpdate until the component is
/// re-enabled. LateUpdate sets the visual's yaw from GameManager facing values.
/// </summary>
[UnityEngine.DisallowMultipleComponent]
[UnityEngine.DefaultExecutionOrder(1660)]
public sealed class KosanAdamV0956Motion : UnityEngine.MonoBehaviour
{
    public UnityEngine.Animator visual;
    public KosanAdamV0956Profile profile;
    GameManager game;
    PlayerController player;
    UnityEngine.Coroutine boot;
    bool ready, prevRun, prevSlide, prevGrounded, hit;
    string lastMenuState;
    void Awake(){Resolve();}
    void Resolve()
    {
        // Searches inactive children too. Root motion is forced off so clips never move the visual
        // away from its parent.
        if(!visual)visual=GetComponentInChildren<UnityEngine.Animator>(true);
        if(!player)player=GetComponentInParent<PlayerController>();
        if(!game)game=UnityEngine.Object.FindFirstObjectByType<GameManager>();
        if(visual)visual.applyRootMotion=false;
    }
    void OnEnable()
    {
        ready=hit=prevRun=prevSlide=false;lastMenuState=null;
        if(boot!=null)StopCoroutine(boot);
        boot=StartCoroutine(Boot());
    }
    System.Collections.IEnumerator Boot()
    {
        // Waiting one frame lets objects created in the same frame be found. If any dependency or
        // the controller is missing, ready stays false and the component does nothing.
        yield return null;Resolve();
        if(!game||!player||!visual||!visual.runtimeAnimatorController){UnityEngine.Debug.LogError("[KA0956] Character animator/player missing. Gameplay untouched.",this);boot=null;yield break;}
        visual.enabled=true;visual.applyRootMotion=false;visual.speed=1f;visual.updateMode=UnityEngine.AnimatorUpdateMode.Normal;
        if(game.IsRunning)Play("Run");else Play(MenuMotion());
        // Seeds the previous-frame flags so the first Update sees no change and does not replay
        // the state just chosen.
        prevRun=game.IsRunning;prevSlide=prevRun&&player.IsSliding;prevGrounded=player.IsGrounded;
        ready=true;boot=null;
    }
    /// <summary>
    /// Looks up layer 0 by full path hash. A state outside "Base Layer" or a misspelt name returns
    /// false, and Play then silently skips it.
    /// </summary>
    bool Has(string s){return visual&&visual.HasState(0,UnityEngine.Animator.StringToHash("Base Layer."+s));}
    string MenuMotion()
    {
        // A null result makes Play a no-op, so the current menu state keeps running.
        if(profile==null||profile.menuRoleClip==null)return null;
        if(!Has("MenuRole"))return null;
        return "MenuRole";
    }
    public bool PlayGameOverHit()
    {
        // hit is latched before the checks, so even when they fail, Update and LateUpdate stop
        // driving the animator until OnEnable clears it. Slot 6 lines up with "Hit" in the
        // profile's names array.
        Resolve();hit=true;
        if(!visual||profile==null||profile.clips==null||profile.clips.Length<=6||profile.clips[6]==null||!Has("Hit")){UnityEngine.Debug.LogError("[RA26 HIT] Explicit Hit clip/controller state missing: "+name,this);return false;}
        // UnscaledTime lets the hit clip play even when the time scale is zero.
        visual.enabled=true;visual.applyRootMotion=false;visual.updateMode=UnityEngine.AnimatorUpdateMode.UnscaledTime;visual.speed=1f;visual.Play("Hit",0,0f);return true;
    }
    void Play(string state)
    {
        if (string.IsNullOrEmpty(state) || !Has(state))
            return;

        visual.applyRootMotion = false;
        visual.CrossFadeInFixedTime(state, 0.095f, 0);
    }
    void Update()
    {
        if(!ready||!game||!player||!visual||hit)return;
        bool run=game.IsRunning,slide=run&&player.IsSliding,grounded=player.IsGrounded;
        // Only one branch runs per frame. While running, slide changes take priority over ground
        // changes, and RunningJump plays only when leaving the ground while not sliding.
        if(prevRun&&!run){PlayGameOverHit();return;}
        else if(!prevRun&&run){Play("Run");lastMenuState=null;}
        else if(run){if(slide&&!prevSlide)Play("Underpass");else if(!slide&&prevSlide)Play("Run");else if(!slide&&prevGrounded&&!grounded)Play("RunningJump");else if(!slide&&!prevGrounded&&grounded)Play("Run");}
        else {string m=MenuMotion();if(m!=lastMenuState){Play(m);lastMenuState=m;}}
        // Stored after the hit branch returns early, so after a hit the flags keep their last
        // running values.
        prevRun=run;prevSlide=slide;prevGrounded=grounded;
    }
    void LateUpdate()
    {
        if(!ready||!visual||!game||hit)return;
        // Rotation toward run yaw goes at 180 degrees per turnDuration seconds. For example, a
        // turnDuration of 0.5 gives 360 degrees per second. The duration is floored at 0.05 so the
        // rate never divides by zero.
        if(!game.IsRunning&&game.playButton!=null&&game.playButton.activeInHierarchy)visual.transform.localRotation=UnityEngine.Quaternion.Euler(0,game.introFacingY,0);
        else if(game.IsRunning)visual.transform.localRotation=UnityEngine.Quaternion.Euler(0,game.runFacingY,0);
        else visual.transform.localRotation=UnityEngine.Quaternion.RotateTowards(visual.transform.localRotation,UnityEngine.Quaternion.Euler(0,game.runFacingY,0),180f/UnityEngine.Mathf.Max(0.05f,game.turnDuration)*UnityEngine.Time.deltaTime);
    }
    /// <summary>
    /// Undoes the speed, update mode and root motion settings that PlayGameOverHit can change.
    /// </summary>
    void OnDisable(){ready=false;if(boot!=null){StopCoroutine(boot);boot=null;}if(visual){visual.speed=1f;visual.updateMode=UnityEngine.AnimatorUpdateMode.Normal;visual.applyRootMotion=false;}}
}
