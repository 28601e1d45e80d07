/// <summary>
/// Builds character visuals from prefabs. ResolveGameplay makes one inactive child of the player
/// per usable definition, with physics stripped and animator overrides applied. MakeMenuVisual
/// clones an object as a display-only copy with behaviours, physics, audio, cameras, lights,
/// canvases and particles turned off. StartMenuAnimation starts the MenuRole state after checking
/// that the profile's menu clip is in the controller. MaintainMenuRole restarts that state when the
/// animator leaves it or a non-looping clip ends.
/// </summary>
public static class KosanAdamV0960AvatarFactory
{
    public static UnityEngine.GameObject[] ResolveGameplay(KosanAdamV094ProjectConfig config,UnityEngine.GameObject player)
    {
        // A null or empty config yields an empty array, not null.
        if(config==null||config.Count==0)return new UnityEngine.GameObject[0];
        var result=new UnityEngine.GameObject[config.Count];
        // Result indexes stay aligned with config indexes. Skipped entries remain null, so callers
        // must null-check, and a null player skips every entry.
        for(int i=0;i<result.Length;i++)
        {
            var definition=config.At(i);
            if(definition==null||!definition.enabled||!definition.unlockedByDefault||player==null||definition.visualPrefab==null)continue;
            var root=UnityEngine.Object.Instantiate(definition.visualPrefab,player.transform);
            root.name="KA_Character_"+definition.id;
            root.transform.localPosition=UnityEngine.Vector3.zero;root.transform.localRotation=UnityEngine.Quaternion.identity;
            // Colliders are switched off and rigidbodies made kinematic with collision detection
            // off, so the visual takes no part in physics.
            foreach(var c in root.GetComponentsInChildren<UnityEngine.Collider>(true))if(c!=null)c.enabled=false;
            foreach(var r in root.GetComponentsInChildren<UnityEngine.Rigidbody>(true))if(r!=null)
            {
                r.isKinematic=true;r.detectCollisions=false;
            }
            var anim=root.GetComponentInChildren<UnityEngine.Animator>(true);
            if(anim!=null&&definition.animatorOverrides!=null)anim.runtimeAnimatorController=definition.animatorOverrides;
            // Left inactive so the caller decides which character to show.
            root.SetActive(false);result[i]=root;
        }
        return result;
    }
    public static UnityEngine.GameObject MakeMenuVisual(UnityEngine.GameObject source,UnityEngine.Transform parent,GameManager game)
    {
        if(source==null||parent==null)return null;
        // worldPositionStays is false, so the copy is placed in parent space. Its position is
        // zeroed while rotation and scale are copied from the source's local values.
        var visual=UnityEngine.Object.Instantiate(source,parent,false);
        visual.name="KA0960_VisualOnly_"+source.name;
        visual.transform.localPosition=UnityEngine.Vector3.zero;visual.transform.localRotation=source.transform.localRotation;
        visual.transform.localScale=source.transform.localScale;
        // This disables every MonoBehaviour, including any KosanAdamV0956Motion. The Animator is
        // not a MonoBehaviour, so it stays usable.
        foreach(var m in visual.GetComponentsInChildren<UnityEngine.MonoBehaviour>(true))if(m!=null)m.enabled=false;
        foreach(var c in visual.GetComponentsInChildren<UnityEngine.Collider>(true))if(c!=null)c.enabled=false;
        foreach(var r in visual.GetComponentsInChildren<UnityEngine.Rigidbody>(true))if(r!=null){r.isKinematic=true;r.detectCollisions=false;}
        foreach(var a in visual.GetComponentsInChildren<UnityEngine.AudioSource>(true))if(a!=null)a.enabled=false;
        foreach(var cam in visual.GetComponentsInChildren<UnityEngine.Camera>(true))if(cam!=null)cam.enabled=false;
        foreach(var light in visual.GetComponentsInChildren<UnityEngine.Light>(true))if(light!=null)light.enabled=false;
        foreach(var canvas in visual.GetComponentsInChildren<UnityEngine.Canvas>(true))if(canvas!=null)canvas.enabled=false;
        foreach(var ps in visual.GetComponentsInChildren<UnityEngine.ParticleSystem>(true))if(ps!=null)ps.Stop(true,UnityEngine.ParticleSystemStopBehavior.StopEmittingAndClear);
        // ForceLOD(0) pins the highest-detail level.
        foreach(var lod in visual.GetComponentsInChildren<UnityEngine.LODGroup>(true))if(lod!=null)lod.ForceLOD(0);
        visual.SetActive(true);
        int mesh=0;
        foreach(var r in visual.GetComponentsInChildren<UnityEngine.Renderer>(true))if(r!=null&&(r is UnityEngine.MeshRenderer||r is UnityEngine.SkinnedMeshRenderer))
        {
            mesh++;r.enabled=true;
            // Walks up from each mesh renderer and activates every ancestor up to the copy's root,
            // or until it reaches parent, so meshes under inactive children become visible.
            for(UnityEngine.Transform t=r.transform;t!=null&&t!=parent;t=t.parent)
            {
                t.gameObject.SetActive(true);
                if(t==visual.transform)break;
            }
        }
        // Only logs; the copy is still returned.
        if(mesh==0)UnityEngine.Debug.LogError("[KA0960] No 3D mesh under source: "+source.name,source);
        var motion=visual.GetComponentInChildren<KosanAdamV0956Motion>(true);
        // The motion component is disabled above, so its LateUpdate will not set the facing. It is
        // set once here instead.
        if(motion!=null&&motion.visual!=null&&game!=null)motion.visual.transform.localRotation=UnityEngine.Quaternion.Euler(0,game.introFacingY,0);
        var anim=motion!=null&&motion.visual!=null?motion.visual:visual.GetComponentInChildren<UnityEngine.Animator>(true);
        if(anim!=null&&anim.runtimeAnimatorController!=null)
        {
            var sourceAnimator=source.GetComponentInChildren<UnityEngine.Animator>(true);
            // Replaces the copy's controller with the source's, but only when the copy already had
            // one.
            if(sourceAnimator!=null&&sourceAnimator.runtimeAnimatorController!=null)anim.runtimeAnimatorController=sourceAnimator.runtimeAnimatorController;
            // AlwaysAnimate and UnscaledTime keep the pose animating off-screen and when the time
            // scale is zero.
            anim.enabled=true;anim.applyRootMotion=false;anim.cullingMode=UnityEngine.AnimatorCullingMode.AlwaysAnimate;anim.updateMode=UnityEngine.AnimatorUpdateMode.UnscaledTime;
        }
        return visual;
    }
    /// <summary>
    /// Same full path that Has("MenuRole") builds in the motion component.
    /// </summary>
    static readonly int MenuRoleStateHash=UnityEngine.Animator.StringToHash("Base Layer.MenuRole");
    public static void StartMenuAnimation(UnityEngine.GameObject actor,GameManager game)
    {
        if(actor==null||!actor.activeInHierarchy)return;
        var motion=actor.GetComponentInChildren<KosanAdamV0956Motion>(true);
        var anim=motion!=null&&motion.visual!=null?motion.visual:actor.GetComponentInChildren<UnityEngine.Animator>(true);
        if(anim==null||anim.runtimeAnimatorController==null)return;
        // Rebind resets the animator to its default pose and bindings before the state is played.
        anim.enabled=true;anim.speed=1f;anim.Rebind();
        var profile=motion!=null?motion.profile:null;
        if(profile==null||profile.menuRoleClip==null){UnityEngine.Debug.LogError("[RA26 MENU] Menu role NOT selected in central Profile: "+actor.name,actor);return;}
        // Requires the exact clip object from the profile in the controller's clip list, not just
        // a state named MenuRole.
        bool exact=false;foreach(var c in anim.runtimeAnimatorController.animationClips)if(c==profile.menuRoleClip){exact=true;break;}
        if(!exact||!anim.HasState(0,MenuRoleStateHash)){UnityEngine.Debug.LogError("[RA26 MENU] MenuRole state / exact clip missing: "+actor.name,actor);return;}
        // Update(0) evaluates the first frame immediately, so the pose shows without waiting for
        // the next animator tick.
        anim.Play("MenuRole",0,0f);anim.Update(0f);
        if(motion!=null&&motion.visual!=null&&game!=null)motion.visual.transform.localRotation=UnityEngine.Quaternion.Euler(0,game.introFacingY,0);
    }

    public static void MaintainMenuRole(UnityEngine.Animator animator)
    {
        if(animator==null||!animator.isActiveAndEnabled||!animator.gameObject.activeInHierarchy||animator.runtimeAnimatorController==null)return;
        // Skipped during a transition so a crossfade into MenuRole is not cut short.
        if(animator.IsInTransition(0))return;
        var current=animator.GetCurrentAnimatorStateInfo(0);
        // Restarts from 0 when another state is current or a one-shot clip has reached 99.9
        // percent. For example, a normalizedTime of 1.0 on a non-looping clip replays it, while a
        // looping MenuRole is never restarted here.
        if(current.fullPathHash!=MenuRoleStateHash||(!current.loop&&current.normalizedTime>=.999f))
        {
            if(animator.HasState(0,MenuRoleStateHash))animator.Play(MenuRoleStateHash,0,0f);
        }
    }
}
