/*
 * Runs an isolated character preview far from the scene: a render texture, a directional light and
 * an orthographic camera that see only layer 30. Initialize must run first; every other public
 * entry point does nothing until it has. Show replaces any earlier model with an inert clone,
 * picks an Animator state or leaves it to procedural idle motion, and fits the camera to its
 * bounds. LateUpdate turns the camera on only while the menu's play button is visible, refits
 * every 0.2 s, and animates the clone when no Animator runs it. SnapshotCurrentTexture turns the
 * current texture into a sprite.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0957CardStage:MonoBehaviour
{
    /// <summary>
    /// Yaw in degrees applied to the clone's local rotation in Show.
    /// </summary>
    public float frontFacingYaw;
    /// <summary>
    /// The clone, the light's mask and the camera's mask all use this layer, so the camera sees
    /// only the clone and the lamp lights only it.
    /// </summary>
    const int Layer=30;
    /// <summary>
    /// W and H size both the texture and the snapshot, and set the 288/390≈0.738 aspect used in
    /// FitCamera.
    /// </summary>
    const int W=288;
    const int H=390;

    RenderTexture target;
    Camera cameraPreview;
    Light lamp;
    GameObject mount;
    Transform figure;
    KosanAdamV091AvatarMotion procedural;
    Animator animator;
    GameManager manager;
    Vector3 basePos;
    Quaternion headRotation;
    Quaternion baseRotation;
    /// <summary>
    /// Advanced with unscaled time, so the idle motion keeps going when the time scale is 0.
    /// </summary>
    float phase;
    bool initialized;
    float nextDynamicFit;

    // Exposes the render texture of the center-stage preview.
    public Texture Texture{get{return target;}}

    public void Initialize(GameManager gm)
    {
        if(initialized)return;
        initialized=true;manager=gm;
        // Keep this isolated preview far away from the gameplay scene.
        transform.position=new Vector3(2000f,1000f,2000f);
        // A 16-bit depth buffer is enough for the single model drawn here.
        target=new RenderTexture(W,H,16,RenderTextureFormat.ARGB32);target.name="KA0957_CenterCharacter_Only";target.filterMode=FilterMode.Bilinear;target.wrapMode=TextureWrapMode.Clamp;target.Create();
        GameObject light=new GameObject("KA0957_OnlyPreviewLight",typeof(Light));light.transform.SetParent(transform,false);light.transform.rotation=Quaternion.Euler(35f,-25f,0f);lamp=light.GetComponent<Light>();lamp.type=LightType.Directional;lamp.intensity=1.1f;lamp.cullingMask=1<<Layer;lamp.shadows=LightShadows.None;
        // A transparent clear gives the texture a zero-alpha background. The camera starts
        // disabled; LateUpdate decides when it renders.
        GameObject cam=new GameObject("KA0957_OnlyPreviewCamera",typeof(Camera));cam.transform.SetParent(transform,false);cameraPreview=cam.GetComponent<Camera>();cameraPreview.clearFlags=CameraClearFlags.SolidColor;cameraPreview.backgroundColor=new Color(0f,0f,0f,0f);cameraPreview.cullingMask=1<<Layer;cameraPreview.orthographic=true;cameraPreview.nearClipPlane=.05f;cameraPreview.farClipPlane=80f;cameraPreview.allowHDR=false;cameraPreview.allowMSAA=false;cameraPreview.targetTexture=target;cameraPreview.enabled=false;
    }

    /// <summary>
    /// Recurses into every child, inactive ones included.
    /// </summary>
    static void SetLayer(Transform t){t.gameObject.layer=Layer;for(int i=0;i<t.childCount;i++)SetLayer(t.GetChild(i));}

    public void Show(GameObject source)
    {
        if(!initialized||!source)return;
        // Uses a private mounted clone, not the source object.
        if(mount){mount.SetActive(false);Destroy(mount);}
        // The mount stays inactive while the clone is stripped, so its disabled scripts are off
        // before it first becomes active.
        mount=new GameObject("KA0957_CenterOnly_Model");mount.transform.SetParent(transform,false);mount.SetActive(false);
        GameObject actor=Instantiate(source,mount.transform,false);actor.name="CARD_ONLY_"+source.name;actor.transform.localPosition=Vector3.zero;actor.transform.localRotation=Quaternion.Euler(0f,frontFacingYaw,0f);actor.SetActive(true);
        // Every script is disabled, including any KosanAdamV091AvatarMotion; that component is
        // later read only for its bone references.
        foreach(MonoBehaviour m in actor.GetComponentsInChildren<MonoBehaviour>(true))if(m)m.enabled=false;
        foreach(Rigidbody r in actor.GetComponentsInChildren<Rigidbody>(true)){r.isKinematic=true;r.detectCollisions=false;}
        foreach(Collider c in actor.GetComponentsInChildren<Collider>(true))c.enabled=false;
        foreach(AudioSource a in actor.GetComponentsInChildren<AudioSource>(true))a.enabled=false;
        foreach(Camera c in actor.GetComponentsInChildren<Camera>(true))c.enabled=false;
        foreach(Light l in actor.GetComponentsInChildren<Light>(true))l.enabled=false;
        foreach(Canvas c in actor.GetComponentsInChildren<Canvas>(true))c.enabled=false;
        foreach(ParticleSystem p in actor.GetComponentsInChildren<ParticleSystem>(true))p.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear);
        // The base pose is recorded for LateUpdate's offsets. The Animator is enabled only if it
        // has a controller, and AlwaysAnimate keeps it posing while the camera is off.
        SetLayer(actor.transform);figure=actor.transform;basePos=figure.localPosition;baseRotation=figure.localRotation;procedural=actor.GetComponentInChildren<KosanAdamV091AvatarMotion>(true);headRotation=procedural&&procedural.head?procedural.head.localRotation:Quaternion.identity;animator=actor.GetComponentInChildren<Animator>(true);if(animator){animator.applyRootMotion=false;animator.cullingMode=AnimatorCullingMode.AlwaysAnimate;animator.enabled=animator.runtimeAnimatorController!=null;}
        // The slot comes from the profile only when its flag is set and the index is 0–8,
        // otherwise 0 ("Idle"); slot 8 gives "Dance". A missing state falls back to Idle, and
        // nothing plays if Idle is missing too. Update(0) applies the pose now, so the bounds
        // below measure the posed model.
        mount.SetActive(true);if(animator&&animator.runtimeAnimatorController!=null&&animator.isActiveAndEnabled){animator.Rebind();KosanAdamV0956Motion ownerMotion=actor.GetComponentInChildren<KosanAdamV0956Motion>(true);KosanAdamV0956Profile profile=ownerMotion?ownerMotion.profile:null;string[] stateNames={"Idle","Run","Walk","Jump","RunningJump","Underpass","Hit","KnockDown","Dance"};int slot=(profile&&profile.useV0957MenuAndCardSlots&&profile.cardOverrideSlot>=0&&profile.cardOverrideSlot<stateNames.Length)?profile.cardOverrideSlot:0;string chosen=stateNames[slot];if(!animator.HasState(0,Animator.StringToHash("Base Layer."+chosen)))chosen="Idle";if(animator.HasState(0,Animator.StringToHash("Base Layer."+chosen))){animator.Play(chosen,0,0f);animator.Update(0f);}}
        Bounds b;
        // With no measurable geometry, a 0.8 x 1.7 x 0.8 box centred 0.85 above the clone's origin
        // is used.
        if(!VisibleGeometryBounds(actor,out b)){b=new Bounds(actor.transform.position+Vector3.up*.85f,new Vector3(.8f,1.7f,.8f));}
        FitCamera(b,true);
        nextDynamicFit=Time.unscaledTime+.2f;
        phase=0f;
    }
    /// <summary>
    /// The view grows at once when the model needs more room but shrinks by only 25% of the gap per
    /// call. The camera sits 9 units in front of the bounds centre and looks at it.
    /// </summary>
    void FitCamera(Bounds b,bool immediate)
    {
        if(!cameraPreview)return;
        // Keep the whole miniature visible by widening the camera view.
        const float visibleAspect=(float)W/H;
        // Orthographic size is half the visible height, so the height term adds 25% margin and the
        // width term adds 9%. Example: 1.0 wide by 1.8 tall gives max(0.42, 1.125, 0.738) = 1.125.
        float required=Mathf.Max(.42f,b.size.y*.625f,(b.size.x/(2f*visibleAspect))*1.09f);
        float current=cameraPreview.orthographicSize;
        cameraPreview.orthographicSize=immediate||required>current?required:Mathf.Lerp(current,required,.25f);
        Vector3 target=b.center+new Vector3(0f,.012f,9f);
        cameraPreview.transform.position=immediate?target:Vector3.Lerp(cameraPreview.transform.position,target,.48f);
        cameraPreview.transform.LookAt(b.center);
    }
    /// <summary>
    /// Unions the world bounds of enabled renderers in active objects and returns false if none
    /// count. Skinned meshes are baked so the bounds follow the current pose; a failed bake keeps
    /// the renderer's own bounds.
    /// </summary>
    static bool VisibleGeometryBounds(GameObject actor,out Bounds result)
    {
        result=new Bounds();bool any=false;
        Renderer[] renderers=actor.GetComponentsInChildren<Renderer>(true);
        for(int i=0;i<renderers.Length;i++)
        {
            Renderer r=renderers[i];if(!r||!r.enabled||!r.gameObject.activeInHierarchy)continue;
            Bounds rb=r.bounds;
            SkinnedMeshRenderer skinned=r as SkinnedMeshRenderer;
            if(skinned!=null&&skinned.sharedMesh!=null)
            {
                Mesh baked=new Mesh();
                try{skinned.BakeMesh(baked);if(baked.vertexCount>0)rb=WorldBounds(skinned.transform,baked.bounds);}
                catch(Exception ex){Debug.LogWarning("[KA0958a] Skinned bounds fallback: "+ex.Message);}
                finally{Destroy(baked);}
            }
            else if(r is MeshRenderer)
            {
                MeshFilter mf=r.GetComponent<MeshFilter>();
                if(mf!=null&&mf.sharedMesh!=null)rb=WorldBounds(r.transform,mf.sharedMesh.bounds);
            }
            // Near-zero boxes are skipped so empty renderers do not drag the union toward their
            // origin.
            if(rb.size.sqrMagnitude<.00001f)continue;
            if(!any){result=rb;any=true;}else result.Encapsulate(rb);
        }
        return any;
    }
    /// <summary>
    /// All eight corners of the local box are transformed, so rotation and scale still give an
    /// enclosing world box.
    /// </summary>
    static Bounds WorldBounds(Transform t,Bounds local)
    {
        Vector3 min=local.min,max=local.max;
        Bounds b=new Bounds(t.TransformPoint(min),Vector3.zero);
        for(int x=0;x<=1;x++)for(int y=0;y<=1;y++)for(int z=0;z<=1;z++)
            b.Encapsulate(t.TransformPoint(new Vector3(x==0?min.x:max.x,y==0?min.y:max.y,z==0?min.z:max.z)));
        return b;
    }

    // Captures the current preview render texture as a card sprite.
    public Sprite SnapshotCurrentTexture(string sourceName)
    {
        // The readback takes whatever the camera last drew; the previously active render texture
        // is restored in every case.
        if(!initialized||!target)return null;
        Texture2D shot=null;RenderTexture previous=RenderTexture.active;
        try
        {
            RenderTexture.active=target;
            shot=new Texture2D(W,H,TextureFormat.RGBA32,false);
            shot.name="KA0958_Still_"+sourceName;
            shot.filterMode=FilterMode.Bilinear;
            shot.ReadPixels(new Rect(0,0,W,H),0,0,false);
            shot.Apply(false,false);
            // A blank capture is rejected. Several spaced samples are compared
            // with the first pixel to detect it.
            Color32[] px=shot.GetPixels32();Color32 first=px[0];bool any=false;
            // Sampling every 37th pixel checks about 3,000 of the 112,320 pixels. A capture counts
            // as blank when no sample differs from the first pixel by more than 9 in any channel.
            for(int i=37;i<px.Length;i+=37)
            {
                Color32 p=px[i];
                if(Mathf.Abs(p.r-first.r)>9||Mathf.Abs(p.g-first.g)>9||Mathf.Abs(p.b-first.b)>9||Mathf.Abs(p.a-first.a)>9){any=true;break;}
            }
            if(!any){Destroy(shot);Debug.LogWarning("[KA0958] Preview texture is blank for "+sourceName,this);return null;}
            // The sprite uses the centre pivot and 100 pixels per unit.
            Sprite s=Sprite.Create(shot,new Rect(0,0,W,H),new Vector2(.5f,.5f),100f);
            s.name="KA0958_Card_"+sourceName;
            return s;
        }
        catch(Exception e)
        {
            if(shot!=null)Destroy(shot);
            Debug.LogWarning("[KA0958] Portrait capture unavailable for "+sourceName+": "+e.Message,this);
            return null;
        }
        finally{RenderTexture.active=previous;}
    }

    void LateUpdate()
    {
        if(!initialized||!cameraPreview)return;
        // The camera renders only while the menu is up, so the preview costs nothing during play.
        bool show=manager&&!manager.IsRunning&&manager.playButton&&manager.playButton.activeInHierarchy;
        cameraPreview.enabled=show;
        if(!show||!figure)return;
        // Refit periodically while the mounted model finishes laying out.
        if(Time.unscaledTime>=nextDynamicFit){Bounds fitted;if(VisibleGeometryBounds(figure.gameObject,out fitted))FitCamera(fitted,false);nextDynamicFit=Time.unscaledTime+.2f;}
        // When the model's Animator runs, do not also drive procedural bone rotations.
        if(animator&&animator.enabled)return;
        // At 1.65 rad/s the bob repeats about every 3.8 s, rising and falling 0.025 units, with a
        // ±7° slower yaw sway.
        phase+=Time.unscaledDeltaTime*1.65f;
        float t=Mathf.Sin(phase)*6f;figure.localPosition=basePos+Vector3.up*(.025f*Mathf.Sin(phase));figure.localRotation=baseRotation*Quaternion.Euler(0,Mathf.Sin(phase*.48f)*7f,0);
        // Arms swing ±6° in opposite directions, legs ±2.7°. The head nods on top of its rotation
        // saved in Show, so its original pose is kept.
        if(procedural){if(procedural.leftArm)procedural.leftArm.localRotation=Quaternion.Euler(-t,0,0);if(procedural.rightArm)procedural.rightArm.localRotation=Quaternion.Euler(t,0,0);if(procedural.leftLeg)procedural.leftLeg.localRotation=Quaternion.Euler(t*.45f,0,0);if(procedural.rightLeg)procedural.rightLeg.localRotation=Quaternion.Euler(-t*.45f,0,0);if(procedural.tail)procedural.tail.localRotation=Quaternion.Euler(10f+Mathf.Sin(phase)*8f,Mathf.Sin(phase*.7f)*10f,5);if(procedural.head)procedural.head.localRotation=headRotation*Quaternion.Euler(Mathf.Sin(phase*.65f)*2f,0,0);}
    }
    /// <summary>
    /// The texture is unhooked from the camera before being released and destroyed.
    /// </summary>
    void OnDestroy(){if(cameraPreview)cameraPreview.targetTexture=null;if(target){target.Release();Destroy(target);target=null;}}
}
