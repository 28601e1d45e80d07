/*
 * Builds a horizontally scrolling track-selection menu at runtime and keeps it laid out and
 * branded. Update polls every 0.3 seconds until the start screen's SafeArea exists, then Build
 * reads the assigned catalog, creates one card per visible track, restores or picks a selection
 * and sets built. After that, LateUpdate reapplies branding when the language revision changes and
 * relays out the cards when the screen or viewport size changes. Clicking a selectable card saves
 * its id to PlayerPrefs and loads its scene. Separately, a character preview is posed in its idle
 * state and its orthographic camera is fitted to the model's head and feet once.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The execution order of 2000 makes this component's Update and LateUpdate run after scripts with
/// the default order of 0.
/// </summary>
[DefaultExecutionOrder(2000)][DisallowMultipleComponent]
public sealed class KosanAdamV0950WorldMenu : MonoBehaviour
{
    /// <summary>
    /// The PlayerPrefs key holding the trackId of the chosen track. It is written by SetChoice and
    /// read by Build and RefreshCardStates.
    /// </summary>
    public const string ChoiceKey="KosanAdam.V0950.SelectedWorld";
    private const string CharacterId="ixbetia_standalone_v1";
    [Header("Tek veri kaynagi: Parkur Studio katalog varligi")]
    public KA10TrackCatalog trackCatalog;
    /// <summary>
    /// visibleTracks and trackCards are filled in the same order by Build, so index i in one always
    /// matches index i in the other. RefreshCardStates and ApplyLayout rely on this. nextCheck is
    /// shared: EnsureNewAvatarPreview also waits on it, and it only advances while Build is still
    /// pending.
    /// </summary>
    Transform safe;bool built;bool previewIdleReady;bool previewFitted;float nextCheck;readonly List<KA10TrackDefinition> visibleTracks=new List<KA10TrackDefinition>();
    RectTransform cardViewport;RectTransform cardContent;ScrollRect cardScroll;readonly List<Transform> trackCards=new List<Transform>();float lastViewportWidth=-1f;
    /// <summary>
    /// The preview check runs every frame, before the early return, so it keeps trying after the
    /// menu is built.
    /// </summary>
    void Update(){EnsureNewAvatarPreview();if(built)return;if(Time.unscaledTime<nextCheck)return;nextCheck=Time.unscaledTime+.3f;
        var s=transform.Find("V0941_Start/SafeArea");if(s==null)return;safe=s;Build();}
    int lastWidth=-1;int lastHeight=-1;int brandRevision=-1;
    /// <summary>
    /// A change in RA100Language.Revision triggers Brand and then a relayout in the same frame.
    /// Brand can create or hide the logo graphic that ApplyLayout positions.
    /// </summary>
    void LateUpdate(){if(!built||safe==null)return;bool languageChanged=(brandRevision!=RA100Language.Revision);if(languageChanged)Brand();
        // The viewport check uses a 2-pixel tolerance. ApplyLayout stores the measured width, so a
        // stable viewport does not trigger a relayout every frame.
        if(languageChanged||lastWidth!=Screen.width||lastHeight!=Screen.height||(cardViewport&&Mathf.Abs(lastViewportWidth-cardViewport.rect.width)>2f)){ApplyLayout();lastWidth=Screen.width;lastHeight=Screen.height;}FitNewAvatarPreview();}
    /// <summary>
    /// The wordmark texture comes from the theme for the current language. Only Turkish falls back
    /// to a Resources texture. When any wordmark is found, the text logo is hidden and a RawImage
    /// child shows the texture instead.
    /// </summary>
    void Brand(){
        brandRevision=RA100Language.Revision;
        var theme=KosanAdamV0941UI.Theme;
        bool english=RA100Language.English;
        var logo=safe.Find("Logo")?.GetComponent<TextMeshProUGUI>();
        var wordmark=theme!=null?(english?theme.englishWordmark:theme.turkishWordmark):null;
        if(!english&&wordmark==null)wordmark=Resources.Load<Texture2D>("KosanAdam/V0950/Brand/RunningWordmark");
        if(logo!=null){
            logo.richText=true;
            string first=RA100Language.Get("brand.first");
            string second=RA100Language.Get("brand.second");
            // When RA100Language.Get returns the key itself, the translation is treated as missing
            // and a built-in word is used.
            if(first=="brand.first")first=english?"RUNNER":"KOŞAN";
            if(second=="brand.second")second="ADAM";
            RA100Language.SetLiteral(logo,"<i><color=#FFD34D>"+first+"</color> <color=#51EBF0>"+second+"</color></i>");
            logo.fontStyle=FontStyles.Bold;logo.characterSpacing=1.2f;
            logo.outlineWidth=.17f;logo.outlineColor=new Color(.010f,.045f,.110f,.96f);
            // Auto-sizing lets the two-colour title shrink from 76 down to 24 points before the
            // ellipsis cuts it off.
            logo.enableAutoSizing=true;logo.fontSize=76;logo.fontSizeMin=24;logo.fontSizeMax=76;
            logo.enableWordWrapping=false;logo.overflowMode=TextOverflowModes.Ellipsis;
            logo.gameObject.SetActive(wordmark==null);
        }
        var oldStreet=safe.Find("Street");
        if(oldStreet!=null)oldStreet.gameObject.SetActive(false);
        var logoGraphic=safe.Find("V0950B_LogoGraphic");
        // The RawImage child is created only when a wordmark exists. Later calls reuse it by name
        // and only swap its texture and visibility.
        if(logoGraphic==null&&wordmark!=null){
            var go=new GameObject("V0950B_LogoGraphic",typeof(RectTransform),typeof(RawImage));
            go.transform.SetParent(safe,false);logoGraphic=go.transform;
        }
        if(logoGraphic!=null){
            var image=logoGraphic.GetComponent<RawImage>();
            if(image!=null){image.texture=wordmark;image.raycastTarget=false;}
            logoGraphic.gameObject.SetActive(wordmark!=null);
        }
    }
    /// <summary>
    /// Sets anchors with zero offsets, so the rect exactly fills the given fraction of its parent.
    /// A null rect is ignored, which lets callers pass results of Find chains directly.
    /// </summary>
    static void Anchors(RectTransform r,float x0,float y0,float x1,float y1){if(r!=null)KosanAdamV0941UI.Anchors(r,new Vector2(x0,y0),new Vector2(x1,y1),Vector2.zero,Vector2.zero);}
    static TextMeshProUGUI Label(Transform parent,string id,string value,float size,Color color,float x0,float y0,float x1,float y1){var t=KosanAdamV0941UI.Label(parent,id,value,size,color,x0,y0,x1,y1);t.overflowMode=TextOverflowModes.Ellipsis;return t;}
    KA10TrackCatalog ResolveCatalog(){
        if(trackCatalog!=null)return trackCatalog;
        // Without a catalog, the menu returns null and Build retries on the next poll.
        var binder=GetComponent<KA10TrackBinder>();if(binder!=null&&binder.activeTrack!=null)Debug.LogWarning("[KA10 Parkur Menu] Binder var ancak katalog bagli degil. Parkur Studio > 06 komutunu calistirin.",this);
        return null;
    }
    void Build()
    {
        var catalog=ResolveCatalog();
        // The warning is limited to frames divisible by 180. The early return leaves built false,
        // so polling continues until a catalog is assigned.
        if(catalog==null){if(Time.frameCount%180==0)Debug.LogWarning("[KA10 Parkur Menu] KA10TrackCatalog atanmamis. Parkur Studio > 06.",this);return;}
        Brand();
        visibleTracks.Clear();
        // Tracks are skipped when null, when they have an empty id or when showInMenu is false.
        // The first occurrence of a trackId wins (ordinal comparison), and later duplicates are
        // logged and dropped.
        if(catalog.tracks!=null){var ids=new HashSet<string>(System.StringComparer.Ordinal);foreach(var track in catalog.tracks){if(track==null||string.IsNullOrEmpty(track.trackId)||!track.showInMenu)continue;if(!ids.Add(track.trackId)){Debug.LogWarning("[KA10 Parkur Menu] Tekrarlanan trackId: "+track.trackId,this);continue;}visibleTracks.Add(track);}}
        var container=safe.Find("V0950_Destinasyonlar");
        Transform cards;
        if(container!=null)cards=container;
        else{var created=new GameObject("V0950_Destinasyonlar",typeof(RectTransform));created.transform.SetParent(safe,false);cards=created.transform;}
        var legacyTitle=cards.Find("Baslik");
        if(legacyTitle!=null)legacyTitle.gameObject.SetActive(false);
        // Leftover hard-coded cards are deactivated at once because Destroy only takes effect at
        // the end of the frame.
        var ist=cards.Find("Istanbul");if(ist!=null){ist.gameObject.SetActive(false);Destroy(ist.gameObject);}
        var par=cards.Find("Paris");if(par!=null){par.gameObject.SetActive(false);Destroy(par.gameObject);}                          // Hardcode kart kalıntısı temizliği
        var viewport=new GameObject("KA10_CardViewport",typeof(RectTransform),typeof(RectMask2D));
        viewport.transform.SetParent(cards,false);cardViewport=viewport.GetComponent<RectTransform>();
        var contentGo=new GameObject("KA10_CardContent",typeof(RectTransform));
        contentGo.transform.SetParent(viewport.transform,false);cardContent=contentGo.GetComponent<RectTransform>();
        // An existing ScrollRect on the container is reused, and it is re-pointed at the newly
        // created viewport and content.
        cardScroll=cards.gameObject.GetComponent<ScrollRect>();if(cardScroll==null)cardScroll=cards.gameObject.AddComponent<ScrollRect>();
        cardScroll.viewport=cardViewport;cardScroll.content=cardContent;cardScroll.horizontal=true;cardScroll.vertical=false;
        cardScroll.movementType=ScrollRect.MovementType.Clamped;cardScroll.scrollSensitivity=22f;cardScroll.inertia=true;
        trackCards.Clear();
        foreach(var track in visibleTracks)MakeCard(cardContent,track);
        string saved=PlayerPrefs.GetString(ChoiceKey,"");
        // Selection priority: first, a selectable card whose scene is already active; its id is
        // saved immediately. Otherwise the saved id is used. If that is not selectable, the
        // catalog's initialTrackId is tried, and then the first selectable visible card. If
        // nothing qualifies, no choice is written.
        var selected=visibleTracks.Find(t=>t.scenePath==SceneManager.GetActiveScene().path&&CanSelect(t));
        if(selected!=null)SetChoice(selected.trackId);else selected=catalog.Find(saved);
        if(!CanSelect(selected)){
            // Varsayılanı masa verileriyle aşağı hardcode etme: ilk oynanabilir kartı seç.
            selected=catalog.Find(catalog.initialTrackId);
            if(!CanSelect(selected))selected=visibleTracks.Find(CanSelect);
            if(selected!=null)SetChoice(selected.trackId);
        }
        // Resetting the cached sizes forces the next LateUpdate to run ApplyLayout for the newly
        // created cards.
        RefreshCardStates();built=true;lastWidth=-1;lastHeight=-1;
        lastViewportWidth=-1f;
        Debug.Log("[KA10 Parkur Menu] Katalogdan "+visibleTracks.Count+" kart olusturuldu. Otomatik Paris eklenmedi.");
    }
    /// <summary>
    /// A track counts as selectable only when it is shown, playable, unlocked by default and has a
    /// scene path. The active scene is accepted directly; any other scene must be loadable as
    /// reported by Application.CanStreamedLevelBeLoaded. CardTitle uses displayName, or city when
    /// displayName is blank. It keeps only the text after the last " - " and uppercases it with
    /// Turkish rules; for example, "Tour - istanbul" becomes "İSTANBUL".
    /// </summary>
    static bool CanSelect(KA10TrackDefinition track){if(track==null||!track.showInMenu||!track.playable||!track.unlockedByDefault||string.IsNullOrEmpty(track.scenePath))return false;if(track.scenePath==SceneManager.GetActiveScene().path)return true;return Application.CanStreamedLevelBeLoaded(track.scenePath);}    static string CardTitle(KA10TrackDefinition track){
        string city=string.IsNullOrWhiteSpace(track.displayName)?track.city:track.displayName;
        int dash=city.LastIndexOf(" - ",System.StringComparison.OrdinalIgnoreCase);if(dash>=0)city=city.Substring(dash+3);
        return city.ToUpper(new CultureInfo("tr-TR"));
    }
    void MakeCard(Transform parent,KA10TrackDefinition track)
    {
        var go=new GameObject("KA10_Track_"+track.trackId,typeof(RectTransform),typeof(Image),typeof(Button));
        go.transform.SetParent(parent,false);
        var image=go.GetComponent<Image>();
        // The same two background colours are reapplied by RefreshCardStates, so the two places
        // must stay in sync.
        image.color=CanSelect(track)?new Color(.035f,.140f,.270f,.96f):new Color(.080f,.130f,.200f,.94f);
        var button=go.GetComponent<Button>();
        button.targetGraphic=image;
        button.interactable=CanSelect(track);
        // The track is copied into a local variable so each listener captures its own card's
        // track.
        var clicked=track;button.onClick.AddListener(()=>SelectTrack(clicked));
        var imageGo=new GameObject("KapakGorseli",typeof(RectTransform),typeof(Image));
        imageGo.transform.SetParent(go.transform,false);
        var cover=imageGo.GetComponent<Image>();
        cover.raycastTarget=false;
        cover.preserveAspect=false;
        if(track.menuImage!=null)
        {
            cover.sprite=track.menuImage;
            cover.color=button.interactable?Color.white:new Color(.77f,.83f,.91f,.78f);
        }
        else
        {
            cover.color=new Color(.16f,.22f,.29f,.96f);
            var missing=Label(imageGo.transform,"EksikKapakBilgisi","GÖRSEL YOK",17,new Color(.78f,.85f,.91f,1f),.08f,.25f,.92f,.75f);
            missing.alignment=TextAlignmentOptions.Center;missing.raycastTarget=false;
        }
        Label(go.transform,"Sehir",CardTitle(track),24f,Color.white,0,.04f,1,.27f);
        // The status text starts empty and is filled in by RefreshCardStates after all cards
        // exist.
        var state=Label(go.transform,"Durum","",16,button.interactable?new Color(1,.79f,.20f):new Color(.72f,.82f,.89f),.04f,.76f,.96f,.98f);
        state.outlineWidth=.12f;state.outlineColor=new Color(.025f,.06f,.14f,.92f);
        trackCards.Add(go.transform);
    }
    void RefreshCardStates()
    {
        string choice=PlayerPrefs.GetString(ChoiceKey,"");
        for(int i=0;i<trackCards.Count;i++)
        {
            var track=visibleTracks[i];var card=trackCards[i];
            bool ok=CanSelect(track);var button=card.GetComponent<Button>();if(button!=null)button.interactable=ok;
            var bg=card.GetComponent<Image>();if(bg!=null)bg.color=ok?new Color(.035f,.140f,.270f,.96f):new Color(.080f,.130f,.200f,.94f);
            var state=card.Find("Durum")?.GetComponent<TextMeshProUGUI>();
            // Label precedence: locked when the track is not playable or not unlocked, otherwise
            // scene-not-ready when CanSelect fails, otherwise selected or select by comparison
            // with the saved id.
            if(state!=null)RA100Language.Bind(state,!track.playable||!track.unlockedByDefault?"KİLİTLİ":!ok?"SAHNE HAZIR DEĞİL":track.trackId==choice?"SEÇİLDİ":"SEÇ");
        }
    }
    void SelectTrack(KA10TrackDefinition track)
    {
        // The choice is saved before a scene load starts.
        if(!CanSelect(track))return;SetChoice(track.trackId);RefreshCardStates();
        if(track.scenePath!=SceneManager.GetActiveScene().path)SceneManager.LoadScene(track.scenePath);
    }
    static void SetChoice(string id){PlayerPrefs.SetString(ChoiceKey,id);PlayerPrefs.Save();}
    /// <summary>
    /// Landscape uses a narrow card strip at the left; portrait uses a wider strip near the top.
    /// Each card takes half of the viewport minus the gap, optionally scaled by
    /// KA10MenuLayoutSettings. For example, with vw=400, gap=max(6,10)=10 and the card width is
    /// (400-10-4)/2=193. Two cards sit at x=2 and x=205 in content 400 wide. Three cards need 603
    /// and scroll.
    /// </summary>
    void ApplyLayout(){
        bool landscape=Screen.width>Screen.height;
        var logo=safe.Find("Logo")?.GetComponent<RectTransform>();
        var logoGraphic=safe.Find("V0950B_LogoGraphic")?.GetComponent<RectTransform>();
        if(landscape){Anchors(logo,.035f,.790f,.46f,.935f);Anchors(logoGraphic,.035f,.800f,.470f,.940f);} else {Anchors(logo,.05f,.865f,.785f,.955f);Anchors(logoGraphic,.035f,.875f,.735f,.955f);}
        var cards=safe.Find("V0950_Destinasyonlar");
        if(cards==null||cardViewport==null||cardContent==null)return;
        var rt=cards.GetComponent<RectTransform>();
        if(landscape)Anchors(rt,.047f,.555f,.375f,.785f);
        else Anchors(rt,.105f,.695f,.895f,.845f);
        Anchors(cardViewport,0,0,1,1);cardViewport.offsetMin=Vector2.zero;cardViewport.offsetMax=Vector2.zero;
        // Canvases are forced to update so the viewport rect reflects the anchors just set, before
        // it is measured.
        Canvas.ForceUpdateCanvases();
        float vw=Mathf.Max(110f,cardViewport.rect.width);
        float vh=Mathf.Max(70f,cardViewport.rect.height);
        float gap=Mathf.Max(6f,vw*.025f);
        float fittedCardWidth=(vw-gap-4f)*.5f;
        var layout=KA10MenuLayoutSettings.Active;
        if(layout!=null)fittedCardWidth*=layout.For(landscape).trackCardWidthScale;
        float totalW=visibleTracks.Count*fittedCardWidth+Mathf.Max(0,visibleTracks.Count-1)*gap;
        // A single card is centred: with the numbers above, pad=(400-193)/2=103.5. With more cards
        // the side padding is 2.
        float pad=visibleTracks.Count==1?Mathf.Max(0f,(vw-fittedCardWidth)*.5f):2f;
        cardContent.anchorMin=new Vector2(0,0);cardContent.anchorMax=new Vector2(0,1);
        cardContent.pivot=new Vector2(0,.5f);cardContent.sizeDelta=new Vector2(Mathf.Max(vw,totalW+2f*pad),0);cardContent.anchoredPosition=Vector2.zero;
        for(int i=0;i<trackCards.Count;i++){
            var rtCard=trackCards[i].GetComponent<RectTransform>();
            rtCard.anchorMin=new Vector2(0,0);rtCard.anchorMax=new Vector2(0,1);
            rtCard.pivot=new Vector2(0,.5f);
            rtCard.sizeDelta=new Vector2(fittedCardWidth,0);
            rtCard.anchoredPosition=new Vector2(pad+i*(fittedCardWidth+gap),0);
            SetupCard(trackCards[i]);
        }
        lastViewportWidth=vw;
    }
    /// <summary>
    /// Re-anchors a card's cover image, title and status, fixes their font sizes and hides an
    /// "Ulke" child if one exists.
    /// </summary>
    static void SetupCard(Transform card){
        if(card==null)return;
        Anchors(card.Find("KapakGorseli")?.GetComponent<RectTransform>(),.025f,.27f,.975f,.975f);
        Anchors(card.Find("Sehir")?.GetComponent<RectTransform>(),.015f,.015f,.985f,.265f);
        var city=card.Find("Sehir")?.GetComponent<TMP_Text>();if(city)city.fontSize=24f;
        Anchors(card.Find("Durum")?.GetComponent<RectTransform>(),.12f,.765f,.88f,.990f);
        var state=card.Find("Durum")?.GetComponent<TMP_Text>();if(state)state.fontSize=14f;
        var country=card.Find("Ulke");if(country!=null)country.gameObject.SetActive(false);
    }
    /// <summary>
    /// Waits until the named character's preview slot has a valid humanoid Animator with a
    /// controller. It then plays Idle from time 0 and calls Update(0) so the bones are posed before
    /// FitNewAvatarPreview reads them.
    /// </summary>
    void EnsureNewAvatarPreview(){
        if(previewIdleReady||Time.unscaledTime<nextCheck)return;
        var selection=GetComponent<KosanAdamV091CharacterSelection>();
        int index=(selection!=null&&selection.projectConfig!=null)?selection.projectConfig.FindById(CharacterId):-1;
        if(index<0)return;
        var stage=GameObject.Find("V0941B_LivePreviewStage");
        var slot=stage!=null?stage.transform.Find("PreviewSlot_"+index):null;
        var animator=slot!=null?slot.GetComponentInChildren<Animator>(true):null;
        if(animator==null||animator.runtimeAnimatorController==null||animator.avatar==null||!animator.avatar.isHuman||!animator.avatar.isValid)return;
        animator.applyRootMotion=false;animator.cullingMode=AnimatorCullingMode.AlwaysAnimate;animator.enabled=true;
        if(animator.HasState(0,Animator.StringToHash("Base Layer.Idle")))animator.Play("Base Layer.Idle",0,0f);
        animator.Update(0f);previewIdleReady=true;
    }
    /// <summary>
    /// Runs once after the idle pose is ready, and only through LateUpdate, so it waits until the
    /// menu is built. Height is measured from the lower foot to the head. Models shorter than 0.2
    /// units are retried on later frames.
    /// </summary>
    void FitNewAvatarPreview(){
        if(!previewIdleReady||previewFitted)return;
        var selection=GetComponent<KosanAdamV091CharacterSelection>();
        int index=(selection!=null&&selection.projectConfig!=null)?selection.projectConfig.FindById(CharacterId):-1;
        var stage=GameObject.Find("V0941B_LivePreviewStage");
        if(index<0||stage==null)return;
        var slot=stage.transform.Find("PreviewSlot_"+index);
        var cameraTransform=stage.transform.Find("PreviewCamera_"+index);
        var animator=slot!=null?slot.GetComponentInChildren<Animator>(true):null;
        var cam=cameraTransform!=null?cameraTransform.GetComponent<Camera>():null;
        if(animator==null||cam==null)return;
        var head=animator.GetBoneTransform(HumanBodyBones.Head);
        var leftFoot=animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        var rightFoot=animator.GetBoneTransform(HumanBodyBones.RightFoot);
        if(head==null||leftFoot==null||rightFoot==null)return;
        float floor=Mathf.Min(leftFoot.position.y,rightFoot.position.y);
        float height=head.position.y-floor;
        if(height<.2f)return;
        // Focus is at 52% of the height above the floor. For a height of 1.8, the focus sits 0.936
        // above the lowest foot and the size is 1.8*0.69=1.242. The size is clamped to 0.72–2.30,
        // and the camera sits 9 units along +z looking back at the focus.
        var focus=new Vector3((leftFoot.position.x+rightFoot.position.x+head.position.x)/3f, floor+height*.52f, head.position.z);
        cam.orthographicSize=Mathf.Clamp(height*.69f,.72f,2.30f);
        cam.transform.position=focus+new Vector3(0,.02f,9f);cam.transform.LookAt(focus);
        previewFitted=true;Debug.Log("[V0950B] Ixbetia preview refit: humanoidHeight="+height.ToString("F2")+" camSize="+cam.orthographicSize.ToString("F2"));
    }
}
