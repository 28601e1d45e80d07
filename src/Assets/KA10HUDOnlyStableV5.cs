/*
 * Draws a replacement in-run HUD and a large tutorial prompt on their own canvas, and hides the
 * game's original score, coin and energy readouts while a run is shown. Each LateUpdate, it builds
 * the HUD once the game's score text exists. It re-lays it out when the screen size changes, then
 * either refreshes the values and the prompt or hides them. The original widgets are hidden by
 * setting CanvasGroup alpha to zero, and the first alpha seen is recorded so RestoreBaseHUD can
 * put it back. The tutorial's own hint flag is switched off while the large prompt shows and
 * restored afterwards. Panel and icon sprites are drawn procedurally and cached in a static
 * dictionary shared by every instance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Current HUD + tutorial panel ONLY. Never touches menu/settings/results.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(9900)]
public sealed class KA10HUDOnlyStableV5 : MonoBehaviour
{
    /// <summary>
    /// When false, UpdatePrompt never shows the prompt panel, and the tutorial hint flag is left
    /// untouched.
    /// </summary>
    [Header("HUD + tutorial panel ONLY. Never touches menu/settings/results.")]
    public bool showLargeTutorialPrompt = true;

    /// <summary>
    /// Navy is used as the button text colour for every non-gold button skin; the other colours
    /// tint HUD values and prompt text.
    /// </summary>
    static readonly Color Navy = new Color(.018f,.052f,.118f,.98f);
    static readonly Color Gold = new Color(1f,.76f,.08f,1f);
    static readonly Color Cyan = new Color(.16f,.9f,.98f,1f);
    static readonly Color White = new Color(.97f,.98f,1f,1f);
    static readonly Color Muted = new Color(.72f,.82f,.92f,1f);
    /// <summary>
    /// Static cache keyed by skin kind, or by "icon_" plus the icon kind, so each texture is
    /// generated at most once per process while it survives; a destroyed sprite compares equal to
    /// null and is regenerated.
    /// </summary>
    static readonly Dictionary<string,Sprite> Sprites=new Dictionary<string,Sprite>();
    /// <summary>
    /// Starts at -1 so the first LateUpdate always runs the safe-area and layout pass.
    /// </summary>
    int lastScreenW=-1,lastScreenH=-1;

    GameManager game; KosanAdamV085CoinSystem coins; KosanAdamV08EnergySystem energy; KosanAdamV09ObstacleDirector director;
    KA10FirstRunTutorial tutorial; KosanAdamV084GameOver result;
    RectTransform hudSafe; GameObject hud; TextMeshProUGUI scoreValue, coinValue, speedValue, energyValue, obstaclesValue;
    /// <summary>
    /// lastPrompt holds a key for the prompt text last written, so it is rebuilt only when the key
    /// changes. -999 means nothing is shown, -100 means completion, -200 minus the seconds means
    /// countdown, and stage*2 plus one if acknowledged means a lesson step.
    /// </summary>
    GameObject tutorialPanel; TextMeshProUGUI promptTitle, promptDetail; int lastPrompt=-999; float tutorialFinishedUntil=-1f;
    /// <summary>
    /// hintCaptured guards hintWasVisible so the tutorial's original hint setting is recorded only
    /// once per suppression period.
    /// </summary>
    bool hintCaptured, hintWasVisible, wasTutorialActive;
    bool hasStartedRun;
    int hudLang=-1;
    /// <summary>
    /// Maps each concealed CanvasGroup to the alpha it had before it was first concealed.
    /// </summary>
    readonly Dictionary<CanvasGroup,float> hiddenGroups=new Dictionary<CanvasGroup,float>();
    /// <summary>
    /// The sentinels differ from any real count, so the first UpdateValues writes every label.
    /// </summary>
    int oldScore=int.MinValue,oldCoins=-1,oldSpeed=-1,oldLevel=-1,oldEnergy=-1,oldCapacity=-1,oldObstacles=-1;
    TMP_Text oldCoinLabel; bool oldBoost;

    void Awake()
    {
        game=GetComponent<GameManager>(); coins=GetComponent<KosanAdamV085CoinSystem>(); energy=GetComponent<KosanAdamV08EnergySystem>();
        director=GetComponent<KosanAdamV09ObstacleDirector>(); tutorial=GetComponent<KA10FirstRunTutorial>(); result=GetComponent<KosanAdamV084GameOver>();
    }

    void LateUpdate()
    {
        // Without the game component nothing can be read, so no HUD is built.
        if(game==null) return;
        // CreateHUD bails out while game.scoreText is null, so construction is retried every frame
        // until the font source exists.
        if(hud==null) CreateHUD();
        if(hud==null) return;
        // A resize or rotation re-applies the safe area first, because LayoutHUD's anchor
        // fractions are relative to hudSafe.
        if(lastScreenW!=Screen.width || lastScreenH!=Screen.height){lastScreenW=Screen.width;lastScreenH=Screen.height;if(hudSafe!=null){KosanAdamV0941UI.ApplySafeArea(hudSafe);LayoutHUD();}}

        bool running = game.IsRunning;
        // Once set, this stays true for the component's lifetime, so the base HUD stays hidden
        // between runs after the first one.
        if(running) hasStartedRun=true;

        if(hud.activeSelf!=running) hud.SetActive(running);
        if(running){HideBaseHUD();UpdateValues();UpdatePrompt();}
        else
        {
            // Before any run, the original HUD is left visible; afterwards it stays concealed even
            // on non-running screens.
            if(hasStartedRun) HideBaseHUD(); else RestoreBaseHUD();
            // Leaving the run also resets the tutorial flags and lastPrompt (via
            // RestoreTutorialHint), so the prompt is redrawn when the next run starts.
            RestoreTutorialHint(); if(tutorialPanel!=null && tutorialPanel.activeSelf) tutorialPanel.SetActive(false); wasTutorialActive=false; tutorialFinishedUntil=-1f;
        }
    }


    /// <summary>
    /// Builds an 80x80 rounded-rectangle skin from a signed distance d. The corner region starts
    /// 22.5 px from centre with a 17 px radius. At the centre, d is -17 and alpha is 1. At pixel
    /// (0,0), d = sqrt(17²+17²)-17 ≈ 7.04, giving alpha 0. The 22 px border passed to Sprite.Create
    /// lets sliced Images stretch without distorting the corners.
    /// </summary>
    static Sprite Skin(string kind)
    {
        Sprite cached; if(Sprites.TryGetValue(kind,out cached) && cached!=null) return cached;
        // Any kind other than gold, cyan or dark falls through to the last colour pair.
        Color outer = kind=="gold" ? new Color(1f,.65f,.035f) : kind=="cyan" ? new Color(.025f,.66f,.83f) : kind=="dark" ? new Color(.01f,.035f,.083f) : new Color(.02f,.073f,.16f);
        Color inner = kind=="gold" ? new Color(1f,.91f,.31f) : kind=="cyan" ? new Color(.3f,.96f,1f) : kind=="dark" ? new Color(.16f,.47f,.62f) : new Color(.13f,.8f,.94f);
        Texture2D texture=new Texture2D(80,80,TextureFormat.RGBA32,false){name="RA_UI_V3_"+kind,wrapMode=TextureWrapMode.Clamp,filterMode=FilterMode.Bilinear};
        Color32[] pixels=new Color32[80*80];
        for(int y=0;y<80;y++) for(int x=0;x<80;x++)
        {
            // gx runs from 0 at the bottom row to 1 at the top row, driving a vertical brightness
            // gradient. outer is scaled by 0.76 to 1.14, and rows above about 48% are lifted up to
            // 18% toward white.
            float dx=Mathf.Max(Mathf.Abs(x-39.5f)-22.5f,0f),dy=Mathf.Max(Mathf.Abs(y-39.5f)-22.5f,0f),d=Mathf.Sqrt(dx*dx+dy*dy)-17f,alpha=Mathf.Clamp01(.5f-d),gx=y/79f;
            Color c = outer*(0.76f+0.38f*gx); c.a=1f; float lift=Mathf.Clamp01((gx-.48f)*1.6f)*0.18f; c=Color.Lerp(c,Color.white,lift);
            // Within 3.7 px inside the edge (d > -3.7), the colour blends toward inner, reaching
            // full inner at d = -0.3, which forms the rim.
            if(d>-3.7f) c=Color.Lerp(c,inner,Mathf.Clamp01((d+3.7f)/3.4f));
            // Rows 72 and above, between x 18 and 62, get a faint inner tint as a top highlight
            // band; alpha is applied last so the rounded edge stays antialiased.
            if(y>=72&&x>17f&&x<63f) c=Color.Lerp(c,inner,.12f); c.a=alpha; pixels[y*80+x]=c;
        }
        texture.SetPixels32(pixels); texture.Apply(false,false);
        cached=Sprite.Create(texture,new Rect(0f,0f,80f,80f),new Vector2(.5f,.5f),100f,0,SpriteMeshType.FullRect,new Vector4(22f,22f,22f,22f)); cached.name="RA_UI_V3_"+kind; Sprites[kind]=cached; return cached;
    }
    /// <summary>
    /// Even-odd crossing test: a horizontal ray from (x,y) toggles inside at each edge it crosses.
    /// Edges whose endpoints are both on the same side of y are skipped, which also keeps
    /// horizontal edges from dividing by zero.
    /// </summary>
    static bool InsidePolygon(float x,float y,Vector2[] points)
    {
        bool inside=false;
        for(int i=0,j=points.Length-1;i<points.Length;j=i++) if(((points[i].y>y)!=(points[j].y>y)) && (x<(points[j].x-points[i].x)*(y-points[i].y)/(points[j].y-points[i].y)+points[i].x)) inside=!inside;
        return inside;
    }
    static Sprite Icon(string kind)
    {
        string key="icon_"+kind; Sprite cached; if(Sprites.TryGetValue(key,out cached) && cached!=null) return cached;
        Texture2D texture=new Texture2D(64,64,TextureFormat.RGBA32,false){name="RA_V3_"+key,wrapMode=TextureWrapMode.Clamp};
        Color32[] pixels=new Color32[64*64];
        Vector2[] bolt={new Vector2(33,57),new Vector2(15,28),new Vector2(28,28),new Vector2(24,7),new Vector2(51,37),new Vector2(38,37)};
        // Ten points alternating 16 and 7.8 px from (32,32), starting straight up and stepping 36
        // degrees, form a five-pointed star.
        Vector2[] star=new Vector2[10]; for(int u=0;u<10;u++){float ang=Mathf.PI*.5f+u*Mathf.PI/5f,rad=u%2==0?16f:7.8f;star[u]=new Vector2(32+Mathf.Cos(ang)*rad,32+Mathf.Sin(ang)*rad);}        
        for(int row=0;row<64;row++) for(int col=0;col<64;col++)
        {
            // Sampling at pixel centres (+0.5) keeps the shapes symmetric about (32,32); unknown
            // kinds stay fully transparent.
            float px=col+.5f,py=row+.5f; Color color=Color.clear;
            if(kind=="coin")
            {
                float radius=Vector2.Distance(new Vector2(px,py),new Vector2(32,32));
                // Rings by distance from centre: under 20 is the face, 20–24 is a darker band, and
                // 24–28 is a light rim. Beyond 28 the pixel stays clear.
                if(radius<28f) color=radius>24f?new Color(1f,.88f,.3f):radius>20f?new Color(.95f,.48f,.02f):new Color(1f,.71f,.07f);
                if(InsidePolygon(px,py,star)) color=new Color(1f,.96f,.48f);
            }
            else if(kind=="bolt") { if(InsidePolygon(px,py,bolt)) color=new Color(1f,.84f,.14f); }
            else if(kind=="barrier")
            {
                if(px>5&&px<59&&py>20&&py<48)
                {
                    // Diagonal stripes with an 18 px period, half orange and half off-white. The
                    // later check turns the outer 5 px of the bar into a dark frame.
                    color=((px+py*.75f)%18f)<9f?new Color(1f,.47f,.06f):new Color(.98f,.96f,.9f);
                    if(px<10||px>54||py<24||py>44) color=new Color(.05f,.09f,.15f);
                }
                // Two vertical posts above the bar, drawn after it so they overwrite any bar
                // pixels.
                if((px>12&&px<17)||(px>47&&px<52)) if(py>8&&py<20) color=new Color(.78f,.84f,.88f);
            }
            pixels[row*64+col]=color;
        }
        texture.SetPixels32(pixels); texture.Apply(false,false);
        cached=Sprite.Create(texture,new Rect(0,0,64,64),new Vector2(.5f,.5f),100f); cached.name=texture.name; Sprites[key]=cached; return cached;
    }
    /// <summary>
    /// Reuses an existing RA_V3_Icon child when present, so repeated calls restyle one icon instead
    /// of stacking new ones. a–d are anchor min x, min y, max x and max y within the parent.
    /// </summary>
    static void AddIcon(Transform parent,string type,float a,float b,float c,float d)
    {
        if(parent==null) return;
        Transform child=parent.Find("RA_V3_Icon");
        Image image=child==null?KosanAdamV0941UI.Picture(parent,"RA_V3_Icon",Icon(type)):child.GetComponent<Image>();
        if(image==null) return;
        image.sprite=Icon(type); image.color=Color.white; image.raycastTarget=false; image.preserveAspect=true; SetBounds(image.rectTransform,a,b,c,d);
    }
    static void Decorate(Image image,string kind)
    {
        if(image==null) return;
        image.sprite=Skin(kind); image.type=Image.Type.Sliced; image.color=Color.white;
    }
    static Image Panel(Transform parent,string id,string kind)
    {
        GameObject go=new GameObject(id,typeof(RectTransform),typeof(Image)); go.transform.SetParent(parent,false);
        Image image=go.GetComponent<Image>(); Decorate(image,kind); image.raycastTarget=false; return image;
    }
    static void SetBounds(RectTransform rt,float xmin,float ymin,float xmax,float ymax)
    {
        // Anchors by fraction with zero offsets, so the rect stretches exactly over that share of
        // its parent.
        if(rt==null) return; KosanAdamV0941UI.Anchors(rt,new Vector2(xmin,ymin),new Vector2(xmax,ymax),Vector2.zero,Vector2.zero);
    }
    static void Place(RectTransform r,float x,float y,float w,float h) { if(r!=null) KosanAdamV0941UI.Place(r,x,y,w,h); }
    static RectTransform Find(Transform parent,string path)
    {
        // Returns null when the child exists but has no RectTransform.
        Transform t=parent!=null?parent.Find(path):null; return t!=null ? t as RectTransform : null;
    }
    static void TextStyle(TMP_Text t,int size,Color color,bool alignCenter=true)
    {
        if(t==null) return;
        t.color=color; t.fontStyle=FontStyles.Bold; t.fontSize=size; t.enableAutoSizing=true;
        // The auto-size floor is the larger of 19 and 65% of the size, e.g. 37 gives 24.05 and 79
        // gives 51.35. LayoutHUD later overrides these limits for the prompt texts.
        t.fontSizeMin=Mathf.Max(19f,size*.65f); t.fontSizeMax=size; t.overflowMode=TextOverflowModes.Ellipsis;
        if(alignCenter) t.alignment=TextAlignmentOptions.Center;
        t.outlineWidth=.11f; t.outlineColor=new Color(.005f,.022f,.055f,.95f); t.raycastTarget=false;
    }
    static void TextStyle(Transform parent,string name,int size,Color color)
    {
        Transform t=parent!=null?parent.Find(name):null;
        if(t!=null) TextStyle(t.GetComponent<TMP_Text>(),size,color);
    }
    static void ButtonStyle(RectTransform button,string kind,int textSize)
    {
        if(button==null) return;
        Decorate(button.GetComponent<Image>(),kind);
        TextStyle(button.GetComponentInChildren<TMP_Text>(true),textSize,kind=="gold" ? new Color(.11f,.075f,.01f) : Navy);
    }
    static void BlockStyle(RectTransform card,string kind)
    {
        if(card!=null) Decorate(card.GetComponent<Image>(),kind);
    }
    static void HideNoninteractive(Transform parent,string name)
    {
        Transform child=parent!=null?parent.Find(name):null;
        if(child!=null) child.gameObject.SetActive(false);
    }

    void CreateHUD()
    {
        // The HUD borrows this text's font, so nothing is created until it is assigned.
        if(game.scoreText==null) return;
hud=KosanAdamV0941UI.Root(null,"RA_V3_LaunchHUD",455,out hudSafe);

        // Neither interactable nor blocking raycasts, so the overlay never intercepts touches
        // meant for the game underneath.
        CanvasGroup group=hud.AddComponent<CanvasGroup>(); group.interactable=false; group.blocksRaycasts=false;

        scoreValue=MakeHud("Score",Gold,79);
        coinValue=MakeHud("Coin",White,43);
        speedValue=MakeHud("Speed",Cyan,41);
        energyValue=MakeHud("Energy",White,37);
        obstaclesValue=MakeHud("Obstacle",White,37);

        Image box=Panel(hudSafe,"RA_V3_TutorialPrompt","dark"); tutorialPanel=box.gameObject;
        TMP_FontAsset fa=game.scoreText.font;
        promptTitle=KosanAdamV0941UI.Label(box.transform,"Title","",62,Gold,.04f,.43f,.96f,.96f,fa);
        promptDetail=KosanAdamV0941UI.Label(box.transform,"Detail","",37,White,.04f,.08f,.96f,.48f,fa);
        // These sizes are provisional; LayoutHUD, called next, replaces the prompt font sizes with
        // orientation-dependent values.
        TextStyle(promptTitle,62,Gold,true); TextStyle(promptDetail,37,White,true);
        tutorialPanel.SetActive(false);
        // The HUD is built hidden; LateUpdate activates it only while the game reports a run.
        LayoutHUD(); hud.SetActive(false);
    }
    TextMeshProUGUI MakeHud(string id,Color color,int size)
    {
        Image box=Panel(hudSafe,"RA_V3_"+id,"dark");
        // Every box except Score gets an icon at 4.5–23.5% of its width, so its label starts at
        // 22% instead of 3.5%.
        bool icon=id!="Score";
        TextMeshProUGUI t=KosanAdamV0941UI.Label(box.transform,"Value","",size,color,icon?.22f:.035f,.04f,.965f,.96f,game.scoreText.font);
        TextStyle(t,size,color,true);
        // Coin maps to the coin icon and Obstacle to the barrier icon; every other id, which here
        // means Speed and Energy, gets the bolt.
        if(icon) AddIcon(box.transform, id=="Coin" ? "coin" : id=="Obstacle" ? "barrier" : "bolt", .045f,.15f,.235f,.85f);
        return t;
    }
    void LayoutHUD()
    {
        // scoreValue is checked as a proxy for the whole HUD having been built, since all the
        // value labels and the prompt are created together.
        if(hudSafe==null || scoreValue==null) return;
        // A square screen counts as portrait.
        bool portrait=Screen.height>=Screen.width;
        if(portrait)
        {
            // Portrait uses two rows: score centred between coin and speed on top, with energy and
            // obstacles splitting the row below.
            SetBounds(scoreValue.transform.parent as RectTransform,.344f,.938f,.656f,.989f);
            SetBounds(coinValue.transform.parent as RectTransform,.015f,.942f,.332f,.988f);
            SetBounds(speedValue.transform.parent as RectTransform,.668f,.942f,.985f,.988f);
            SetBounds(energyValue.transform.parent as RectTransform,.015f,.889f,.490f,.934f);
            SetBounds(obstaclesValue.transform.parent as RectTransform,.510f,.889f,.985f,.934f);
            SetBounds(tutorialPanel.transform as RectTransform,.055f,.750f,.945f,.868f);
        }
        else
        {
            // Landscape uses narrower boxes at the corners and a smaller centred prompt.
            SetBounds(scoreValue.transform.parent as RectTransform,.38f,.905f,.62f,.993f);
            SetBounds(coinValue.transform.parent as RectTransform,.018f,.918f,.285f,.992f);
            SetBounds(speedValue.transform.parent as RectTransform,.715f,.918f,.982f,.992f);
            SetBounds(energyValue.transform.parent as RectTransform,.018f,.823f,.345f,.900f);
            SetBounds(obstaclesValue.transform.parent as RectTransform,.655f,.823f,.982f,.900f);
            SetBounds(tutorialPanel.transform as RectTransform,.285f,.709f,.715f,.808f);
        }

        // Metin, kutunun taştığı/ekranın dışına indiği hissini vermesin.
        // Telefonda iki satırlık kontrol açıklaması da fiziksel olarak okunaklı kalır;
        // yazı safe area içinde tutulur ve 3+ satırda güvenli şekilde küçülür.
        if(promptTitle!=null)
        {
            // Fixed maxima replace the CreateHUD values; auto-sizing may shrink down to the
            // minimum when text wraps.
            float titleSize=portrait?35f:33f;
            promptTitle.fontSize=titleSize;
            promptTitle.fontSizeMax=titleSize;
            promptTitle.fontSizeMin=portrait?19f:17f;
        }
        if(promptDetail!=null)
        {
            float detailSize=portrait?23f:22f;
            promptDetail.fontSize=detailSize;
            promptDetail.fontSizeMax=detailSize;
            promptDetail.fontSizeMin=portrait?14f:13f;
        }

    }
    /// <summary>
    /// Hides by alpha rather than deactivating, so the object and its scripts keep running. A
    /// missing CanvasGroup is added, and it stays on the object after restore.
    /// </summary>
    void Conceal(Transform tr)
    {
        if(tr==null) return; CanvasGroup group=tr.GetComponent<CanvasGroup>(); if(group==null) group=tr.gameObject.AddComponent<CanvasGroup>();
        // Only the first alpha seen is kept, so concealing again every frame never overwrites the
        // original with 0.
        if(!hiddenGroups.ContainsKey(group)) hiddenGroups.Add(group,group.alpha);
        if(!Mathf.Approximately(group.alpha, 0f)) group.alpha=0f;
    }
    void HideBaseHUD()
    {
        if(game==null) return;
        if(energy==null) energy=GetComponent<KosanAdamV08EnergySystem>();
        if(game.scoreText!=null)
        {
            Conceal(game.scoreText.transform);
            if(oldCoinLabel==null)
            {
                // The coin label is searched for only once, directly under the score text's
                // canvas, and the result is cached.
                Canvas baseHud=game.scoreText.GetComponentInParent<Canvas>();
                Transform found=baseHud==null ? null : baseHud.transform.Find("V085_AltinSayaci");
                oldCoinLabel=found==null ? null : found.GetComponent<TMP_Text>();
            }
        }
        if(oldCoinLabel!=null) Conceal(oldCoinLabel.transform);
        if(energy!=null && energy.hudRoot!=null) Conceal(energy.hudRoot.transform);
    }
    void RestoreBaseHUD()
    {
        if(hiddenGroups.Count==0) return;
        // Groups destroyed since concealment are skipped; clearing afterwards means the next
        // Conceal records fresh originals.
        foreach(var pair in hiddenGroups) if(pair.Key!=null) pair.Key.alpha=pair.Value;
        hiddenGroups.Clear();
    }
    void UpdateValues()
    {
        if(coins==null) coins=GetComponent<KosanAdamV085CoinSystem>(); if(energy==null) energy=GetComponent<KosanAdamV08EnergySystem>(); if(director==null) director=GetComponent<KosanAdamV09ObstacleDirector>();
        // A changed language revision forces every label and the prompt to be rewritten, even when
        // the numbers are unchanged.
        int languageRevision=RA100Language.Revision;bool changed=languageRevision!=hudLang;hudLang=languageRevision;
        int score=game.CurrentScore,coinCount=coins!=null?coins.PickedCount:0;bool boost=energy!=null&&energy.IsBoosting;
        // During a boost, this shows the remaining seconds rounded up, e.g. 2.1 becomes 3.
        // Otherwise it shows the multiplier in tenths: 1.26 becomes 13, displayed as "x1.3".
        int speed=boost?Mathf.CeilToInt(energy.BoostRemaining):Mathf.RoundToInt(GameManager.WorldSpeedMultiplier*10f);
        // Level is at least 1 and capacity at least 1. Without an energy system, capacity shows 5
        // and energy shows 0.
        int level=director!=null?Mathf.Max(1,director.Level):1;int energyValueNow=energy!=null?energy.Energy:0;int capacity=energy!=null?Mathf.Max(1,energy.energyCapacity):5;
        int obstacles=energy!=null?energy.PassedObstacles:0;
        if(changed || oldScore!=score){scoreValue.text=score.ToString("N0",RA100Language.Culture);oldScore=score;}
        if(changed || oldCoins!=coinCount){coinValue.text=RA100Language.Get("hud.coin")+"  "+coinCount;oldCoins=coinCount;}
        if(changed || oldBoost!=boost || oldSpeed!=speed){speedValue.text=boost?"TURBO  "+speed+" "+RA100Language.Get("hud.seconds"):RA100Language.Get("hud.speed")+"  x"+(speed*.1f).ToString("F1",RA100Language.Culture);oldBoost=boost;oldSpeed=speed;}
        if(changed || oldLevel!=level || oldEnergy!=energyValueNow || oldCapacity!=capacity){energyValue.text=RA100Language.Get("hud.level")+" "+level+"    "+RA100Language.Get("hud.energy")+" "+energyValueNow+"/"+capacity;oldLevel=level;oldEnergy=energyValueNow;oldCapacity=capacity;}
        if(changed || oldObstacles!=obstacles){obstaclesValue.text=RA100Language.Get("hud.obstacle")+"  "+obstacles;oldObstacles=obstacles;}
        // Clearing the prompt key makes UpdatePrompt re-translate its text in the new language.
        if(changed) lastPrompt=-999;
    }
    void UpdatePrompt()
    {
        if(tutorial==null) tutorial=GetComponent<KA10FirstRunTutorial>(); if(tutorialPanel==null) return;
        bool activeTutorial = showLargeTutorialPrompt && tutorial!=null && tutorial.IsTutorialActive;
        bool completion = showLargeTutorialPrompt && tutorial!=null && tutorial.V992ShowCompletion;
        // The completion banner can show even after the tutorial is no longer active.
        bool show = activeTutorial || completion;
        if(tutorialPanel.activeSelf!=show) tutorialPanel.SetActive(show);
        if(!show){ RestoreTutorialHint(); return; }
        SuppressTutorialHint();

        if(completion)
        {
            // Completion takes priority over countdown and lesson prompts.
            if(lastPrompt==-100) return; lastPrompt=-100;
            V992SetPrompt(RA100Language.Tr("KOŞ! OYUN BAŞLADI"),RA100Language.Tr("İstiklal'de koşmaya devam et"));
            return;
        }
        if(tutorial.V992IsCountdown)
        {
            // E.g. 3 seconds gives key -203, so the text is rebuilt once per second tick.
            int seconds=tutorial.V992CountdownSeconds; int key=-200-seconds; if(lastPrompt==key) return; lastPrompt=key;
            V992SetPrompt(RA100Language.Tr("EĞİTİM TAMAMLANDI!"),seconds + "  •  " + RA100Language.Get("tutorial.prepare")); return;
        }

        // E.g. stage 2 acknowledged gives key 5. The counter is shown one-based, so stage 0 reads
        // as 1.
        int stage=tutorial.CurrentStage; int key2 = stage*2 + (tutorial.V992Acknowledged?1:0); if(lastPrompt==key2) return; lastPrompt=key2;
        string mod=RA100Language.Get("tutorial.mode") + " " + (stage+1) + "/" + tutorial.V992LessonCount;
        V992SetPrompt(mod + " · " + (tutorial.V992Acknowledged ? RA100Language.Tr("TAMAM!") : tutorial.V992LessonTitle),
            tutorial.V992Acknowledged ? RA100Language.Tr("Sıradaki harekete hazırlan...") : tutorial.V992LessonInstruction);
    }

    /// <summary>
    /// Assumes CreateHUD has run; promptTitle and promptDetail exist whenever tutorialPanel does.
    /// </summary>
    void V992SetPrompt(string title,string detail)
    {
        if(promptTitle.text!=title) promptTitle.text=title; if(promptDetail.text!=detail) promptDetail.text=detail;
    }

    void SuppressTutorialHint()
    {
        if(tutorial==null) return;
        // Records the tutorial's hint setting only on the first call of a suppression period, then
        // forces it off for as long as the large prompt shows.
        if(!hintCaptured){hintWasVisible=tutorial.showTutorialHint;hintCaptured=true;}
        if(tutorial.showTutorialHint) tutorial.showTutorialHint=false;
    }
    void RestoreTutorialHint()
    {
        // Only the restore is guarded by the if; clearing hintCaptured and resetting lastPrompt
        // happen on every call.
        if(hintCaptured && tutorial!=null) tutorial.showTutorialHint=hintWasVisible; hintCaptured=false; lastPrompt=-999;
    }
    /// <summary>
    /// Disabling hides the overlay and destroying deletes it; both first put back the concealed
    /// alphas and the tutorial hint flag.
    /// </summary>
    void OnDisable(){RestoreBaseHUD();RestoreTutorialHint();if(hud!=null)hud.SetActive(false);}    void OnDestroy(){RestoreBaseHUD();RestoreTutorialHint();if(hud!=null)Destroy(hud);}
}
