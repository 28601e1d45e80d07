/*
 * Replaces the game's in-run score and energy display with its own pill-style HUD, restyles the
 * settings and result windows, and narrows the track menu to the one catalog entry that
 * ResolveIstiklal3D picks. Awake gathers sibling components, clears four flags on
 * KA10FinalReleaseUIV1 and stores the resolved track id in PlayerPrefs. LateUpdate does everything
 * else. Every 0.3 s, or whenever the screen size changes, it rescans windows, limits the menu and
 * lays out the HUD again. Every 0.18 s it restyles the visible windows. Each frame it shows the
 * HUD only while GameManager.IsRunning is true, hiding the base widgets and restoring them
 * afterwards through the savedScore and savedHint snapshots.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
[DefaultExecutionOrder(4800)]
public sealed class KA10ReleaseUIPolishV2 : MonoBehaviour
{
    public bool oneIstiklalCard = true;
    public bool premiumHUD = true;
    public bool premiumWindows = true;
    public bool showTutorialBanner = true;
    public bool logWarnings = true;

    /// <summary>
    /// Shared palette: Navy is the default panel fill that Glow applies, NavyLight marks the
    /// selected or secondary surfaces, and Gold and Cyan are the accent and outline colours.
    /// </summary>
    static readonly Color Navy = new Color(.018f,.055f,.125f,.96f), NavyLight = new Color(.035f,.125f,.23f,.97f), Gold = new Color(1f,.76f,.14f,1), Cyan = new Color(.11f,.84f,.97f,1);

    GameManager game; KosanAdamV085CoinSystem coins; KosanAdamV08EnergySystem energy; KosanAdamV09ObstacleDirector difficulty; KosanAdamV084GameOver gameOver; KA10FirstRunTutorial tutorial; KosanAdamV0950WorldMenu world; KA10FinalReleaseUIV1 oldPatch;
    RectTransform safe; GameObject hudRoot, lessonRoot; TextMeshProUGUI scoreText, coinText, speedText, energyText, obstacleText, lessonTitle, lessonDetail;
    RectTransform menuCard, settingsCard, resultCard;
    /// <summary>
    /// The previous* fields hold the visibility captured before this component first hid or changed
    /// something. The saved* flags tell whether a snapshot is held, so each restore runs at most
    /// once per hide.
    /// </summary>
    bool previousScoreVisible, previousEnergyVisible, previousHintValue, savedScore, savedHint;
    /// <summary>
    /// nextSearch and nextUI are unscaled-time deadlines, so the throttles still run while
    /// timeScale is 0. lastW and lastH start at -1 to force the first layout pass, lastStage at -1
    /// forces the first banner text, and warnedMissing keeps the menu warning to a single log.
    /// </summary>
    float nextSearch, nextUI; int lastW = -1, lastH = -1, lastStage = -1; bool warnedMissing;

    void Awake()
    {
        // Every lookup is on this GameObject only, and any of them may be null. The rest of the
        // code checks each one before use, except game, which LateUpdate requires.
        game=GetComponent<GameManager>(); coins=GetComponent<KosanAdamV085CoinSystem>(); energy=GetComponent<KosanAdamV08EnergySystem>(); difficulty=GetComponent<KosanAdamV09ObstacleDirector>(); gameOver=GetComponent<KosanAdamV084GameOver>(); tutorial=GetComponent<KA10FirstRunTutorial>(); world=GetComponent<KosanAdamV0950WorldMenu>(); oldPatch=GetComponent<KA10FinalReleaseUIV1>();
        // When KA10FinalReleaseUIV1 is present, its HUD, settings, game-over and single-track
        // flags are switched off here. A leftover object named KA10_FinalRelease_HUD is also
        // deactivated each frame in LateUpdate.
        if(oldPatch!=null){oldPatch.improvedGameHUD=false;oldPatch.compactSettings=false;oldPatch.compactGameOver=false;oldPatch.singleTrackMode=false;}
        SetIstiklalChoice();
    }

    /// <summary>
    /// Scores every catalog track that matches by the current scene path, by its own scene path, or
    /// by its id, and returns the highest-scoring one only if it is unique, playable and unlocked.
    /// Otherwise it returns null. In both cases report carries a log message. For example, in a
    /// scene whose path contains istiklal3d, a track with that exact path, an id containing
    /// istiklal_3d and playable plus unlocked scores 1000+40+10=1050, while an id-only match scores
    /// 440, so the first one wins.
    /// </summary>
    public static KA10TrackDefinition ResolveIstiklal3D(KA10TrackCatalog catalog,string scenePath,out string report)
    {
        report="Katalog bulunamadı.";
        if(catalog==null||catalog.tracks==null)return null;
        // Backslashes become slashes and both sides are lowercased, so a Windows-style path still
        // equals the catalog path.
        string current=(scenePath??"").Replace('\\','/').ToLowerInvariant();
        KA10TrackDefinition best=null; int bestScore=-1,ties=0,candidates=0;
        foreach(KA10TrackDefinition t in catalog.tracks)
        {
            if(t==null||string.IsNullOrEmpty(t.trackId))continue;
            string scene=(t.scenePath??"").Replace('\\','/').ToLowerInvariant(), id=t.trackId.ToLowerInvariant();
            // An exact scene match counts only when the active scene path itself contains
            // istiklal3d. Being in any other scene never earns the 1000 tier.
            bool exactCurrent=current.Contains("istiklal3d")&&scene==current;
            bool scene3d=scene.Contains("istiklal3d"), id3d=id.Contains("istiklal3d")||id.Contains("istiklal_3d");
            if(!exactCurrent&&!scene3d&&!id3d)continue;
            // The base tiers (1000, 700, 400) are 300 apart, while the id bonus (+40) and the
            // playable/unlocked bonus (+10) add at most 50. A higher tier therefore always
            // outranks a lower one, whatever the bonuses.
            candidates++; int score=exactCurrent?1000:scene3d?700:400; if(id3d)score+=40; if(t.playable&&t.unlockedByDefault)score+=10;
            // ties counts the entries that share the current best score and resets to 1 whenever a
            // strictly higher score appears.
            if(score>bestScore){bestScore=score;best=t;ties=1;}else if(score==bestScore)ties++;
        }
        if(best==null){report="İstiklal 3D için scenePath/trackId eşleşmesi yok. Eski İstanbul otomatik seçilmedi.";return null;}
        // Two or more entries at the top score give null rather than an arbitrary pick.
        if(ties!=1){report="Belirsiz İstiklal 3D tanımı: "+ties+" aynı öncelikli kayıt. Katalog elle incelenmeli.";return null;}
        // A locked or unplayable best entry gives null. The code does not fall back to a
        // lower-scoring candidate.
        if(!best.playable||!best.unlockedByDefault){report="Doğru parkur kilitli veya oynanamaz: "+best.trackId;return null;}
        report="3D kayıt: "+best.trackId+" | "+best.scenePath+" | 3D aday="+candidates;
        return best;
    }

    void SetIstiklalChoice()
    {
        if(!oneIstiklalCard||world==null||world.trackCatalog==null)return;
        string report; KA10TrackDefinition d=ResolveIstiklal3D(world.trackCatalog,SceneManager.GetActiveScene().path,out report);
        if(d==null){if(logWarnings)Debug.LogWarning("[RA UI V2.1] "+report,this);return;}
        // The key is written and saved only when the stored id differs, so repeated Awake calls do
        // not save again.
        string key="KosanAdam.V0950.SelectedWorld"; if(PlayerPrefs.GetString(key,"")!=d.trackId){PlayerPrefs.SetString(key,d.trackId);PlayerPrefs.Save();}
    }

    void LateUpdate()
    {
        if(game==null)return;
        bool run=game.IsRunning;
        // A screen size change bypasses the 0.3 s throttle so that rotation triggers an immediate
        // relayout.
        if(Time.unscaledTime>=nextSearch||lastW!=Screen.width||lastH!=Screen.height)
        {
            // FindWindows scans every RectTransform in the scene, which is why it runs only on
            // this throttle and not every frame.
            nextSearch=Time.unscaledTime+.3f;FindWindows();if(oneIstiklalCard)LimitMenuToOneCard();lastW=Screen.width;lastH=Screen.height;
            if(safe!=null)KosanAdamV0941UI.ApplySafeArea(safe);
            if(hudRoot!=null)LayoutHUD();
        }
        // Windows are restyled only while active in the hierarchy. Hidden ones keep their last
        // layout until they reappear.
        if(premiumWindows&&Time.unscaledTime>=nextUI)
        {
            nextUI=Time.unscaledTime+.18f;
            if(settingsCard!=null&&settingsCard.gameObject.activeInHierarchy)LayoutSettings();
            if(resultCard!=null&&resultCard.gameObject.activeInHierarchy)LayoutResult();
        }
        if(!premiumHUD)return;
        // CreateHUD leaves hudRoot null while game.scoreText is missing, so creation is retried
        // each frame until it succeeds.
        if(hudRoot==null)CreateHUD();if(hudRoot==null)return;
        // GameObject.Find sees only active objects. A leftover HUD by this name is switched off
        // whenever it shows up.
        GameObject stale=GameObject.Find("KA10_FinalRelease_HUD");if(stale!=null&&stale!=hudRoot&&stale.activeSelf)stale.SetActive(false);
        if(hudRoot.activeSelf!=run)hudRoot.SetActive(run);
        // Outside a run the base score, the energy HUD and the tutorial hint get back their saved
        // states before anything else is shown.
        if(!run){RestoreBaseScore();RestoreHint();return;}
        HideBaseScore();UpdateHUD();UpdateTutorial();
    }

    void CreateHUD()
    {
        // The font of game.scoreText is reused for every label, so there is no HUD without it.
        if(game.scoreText==null)return;
        hudRoot=KosanAdamV0941UI.Root(null,"KA10_PremiumHUD_V2",465,out safe);
        // The CanvasGroup makes the whole HUD non-interactive and lets touches pass through to the
        // game below.
        CanvasGroup group=hudRoot.AddComponent<CanvasGroup>();group.interactable=false;group.blocksRaycasts=false;
        scoreText=HudPill("Score",86,Gold);coinText=HudPill("Coin",41,Color.white);speedText=HudPill("Speed",40,Cyan);energyText=HudPill("Energy",37,Color.white);obstacleText=HudPill("Obstacle",35,Color.white);
        lessonRoot=KosanAdamV0941UI.Box(safe,"KA10_V2_Lesson","panel",new Color(.015f,.058f,.13f,.96f));Glow(lessonRoot,Gold,2);
        lessonTitle=KosanAdamV0941UI.Label(lessonRoot.transform,"Title","",61,Gold,.03f,.41f,.97f,.94f,game.scoreText.font);lessonDetail=KosanAdamV0941UI.Label(lessonRoot.transform,"Detail","",37,Color.white,.04f,.08f,.96f,.44f,game.scoreText.font);
        BeautifyText(lessonTitle,61);BeautifyText(lessonDetail,37);
        // The HUD is built hidden. LateUpdate activates it only while the game is running.
        lessonRoot.SetActive(false);LayoutHUD();hudRoot.SetActive(false);
    }

    TextMeshProUGUI HudPill(string name,float size,Color textColor)
    {
        // The Score pill gets a gold outline, and every other pill gets cyan.
        GameObject pill=KosanAdamV0941UI.Box(safe,"RA_V2_"+name,"pill",Navy);Glow(pill,name=="Score"?Gold:Cyan,1.3f);
        TextMeshProUGUI label=KosanAdamV0941UI.Label(pill.transform,"Text","",size,textColor,.035f,.08f,.965f,.94f,game.scoreText.font);BeautifyText(label,size);return label;
    }

    static void BeautifyText(TextMeshProUGUI label,float font)
    {
        if(label==null)return;
        // Auto-size shrinks text down to max(23, 68% of the size). For example, 86 gives a minimum
        // of 58.48, and 31 gives 21.08, which is raised to 23.
        label.fontStyle=FontStyles.Bold;label.enableAutoSizing=true;label.fontSize=font;label.fontSizeMin=Mathf.Max(23f,font*.68f);label.fontSizeMax=font;
        label.alignment=TextAlignmentOptions.Center;label.overflowMode=TextOverflowModes.Ellipsis;label.raycastTarget=false;
        label.outlineWidth=.13f;label.outlineColor=new Color(.012f,.03f,.055f,.9f);
    }
    static void Glow(GameObject go,Color color,float distance)
    {
        if(go==null)return;
        // Glow also resets the Image fill to Navy, so callers that want another fill set it after
        // calling Glow.
        Image image=go.GetComponent<Image>();if(image==null)return;image.color=Navy;
        Outline shadow=go.GetComponent<Outline>();if(shadow==null)shadow=go.AddComponent<Outline>();
        // An effect distance of (d, -d) offsets the outline right and down by d units.
        shadow.effectColor=new Color(color.r,color.g,color.b,.85f);shadow.effectDistance=new Vector2(distance,-distance);shadow.useGraphicAlpha=false;
    }
    /// <summary>
    /// Stretches the rect between anchor fractions of its parent with zero offsets, so it scales
    /// with the parent.
    /// </summary>
    static void Bounds(RectTransform rect,float x0,float y0,float x1,float y1){if(rect!=null)KosanAdamV0941UI.Anchors(rect,new Vector2(x0,y0),new Vector2(x1,y1),Vector2.zero,Vector2.zero);}
    static void Place(RectTransform rect,float x,float y,float w,float h){if(rect!=null)KosanAdamV0941UI.Place(rect,x,y,w,h);}
    /// <summary>
    /// Returns null when the parent is null, the path is missing, or the found transform is not a
    /// RectTransform.
    /// </summary>
    static RectTransform Child(Transform parent,string path){Transform t=parent!=null?parent.Find(path):null;return t!=null?t as RectTransform:null;}

    void LayoutHUD()
    {
        if(safe==null||scoreText==null)return;
        // A square screen counts as portrait here and in every other orientation check in this
        // component.
        if(Screen.height>=Screen.width)
        {
            // The Bounds calls position each pill's parent Box and not the label. The numbers are
            // fractions of the safe-area rect; in portrait, for example, the score pill spans
            // 32–68% of the width and 94.1–99.1% of the height.
            Bounds(scoreText.transform.parent as RectTransform,.32f,.941f,.68f,.991f);Bounds(coinText.transform.parent as RectTransform,.015f,.944f,.315f,.987f);Bounds(speedText.transform.parent as RectTransform,.685f,.944f,.985f,.987f);
            Bounds(energyText.transform.parent as RectTransform,.015f,.891f,.49f,.935f);Bounds(obstacleText.transform.parent as RectTransform,.51f,.891f,.985f,.935f);Bounds(lessonRoot.transform as RectTransform,.055f,.732f,.945f,.866f);
        }
        else
        {
            Bounds(scoreText.transform.parent as RectTransform,.37f,.910f,.63f,.987f);Bounds(coinText.transform.parent as RectTransform,.015f,.910f,.275f,.987f);Bounds(speedText.transform.parent as RectTransform,.725f,.910f,.985f,.987f);
            Bounds(energyText.transform.parent as RectTransform,.015f,.821f,.350f,.897f);Bounds(obstacleText.transform.parent as RectTransform,.650f,.821f,.985f,.897f);Bounds(lessonRoot.transform as RectTransform,.27f,.62f,.73f,.815f);
        }
    }

    void HideBaseScore()
    {
        // The snapshot is taken only on the first hide after a restore. Without this, later frames
        // would record the hidden state that this method itself caused.
        if(!savedScore)
        {
            previousScoreVisible=game.scoreText!=null&&game.scoreText.gameObject.activeSelf;
            previousEnergyVisible=energy!=null&&energy.hudRoot!=null&&energy.hudRoot.activeSelf;
            savedScore=true;
        }
        if(game.scoreText!=null&&game.scoreText.gameObject.activeSelf)game.scoreText.gameObject.SetActive(false);
        if(energy!=null&&energy.hudRoot!=null&&energy.hudRoot.activeSelf)energy.hudRoot.SetActive(false);
        // The old coin counter is found by name as a sibling of game.scoreText and hidden if
        // present.
        Transform parent=game.scoreText!=null?game.scoreText.transform.parent:null,oldCoin=parent!=null?parent.Find("V085_AltinSayaci"):null;
        if(oldCoin!=null&&oldCoin.gameObject.activeSelf)oldCoin.gameObject.SetActive(false);
    }
    void RestoreBaseScore()
    {
        if(!savedScore)return;
        if(game.scoreText!=null)game.scoreText.gameObject.SetActive(previousScoreVisible);
        if(energy!=null&&energy.hudRoot!=null)energy.hudRoot.SetActive(previousEnergyVisible);
        savedScore=false;
    }

    void UpdateHUD()
    {
        // Missing systems fall back to safe display values: 0 coins, level 1, 0 energy and a
        // capacity of 5. The Max(1, …) calls keep the level and capacity at least 1.
        int c=coins!=null?coins.PickedCount:0;
        scoreText.text=game.CurrentScore.ToString("N0");
        coinText.text="ALTIN  "+c;
        // While boosting, the remaining seconds are rounded up, so 2.3 s shows as 3. Otherwise the
        // world speed multiplier is shown with one decimal.
        speedText.text=energy!=null&&energy.IsBoosting?"TURBO  "+Mathf.CeilToInt(energy.BoostRemaining)+" sn":"HIZ  x"+GameManager.WorldSpeedMultiplier.ToString("F1");
        int level=difficulty!=null?Mathf.Max(1,difficulty.Level):1,e=energy!=null?energy.Energy:0,cap=energy!=null?Mathf.Max(1,energy.energyCapacity):5;
        energyText.text="SEVİYE  "+level+"   ENERJİ  "+e+"/"+cap;
        obstacleText.text="ENGEL  "+(energy!=null?energy.PassedObstacles:0);
    }

    void UpdateTutorial()
    {
        if(lessonRoot==null||!showTutorialBanner){if(lessonRoot!=null)lessonRoot.SetActive(false);return;}
        if(tutorial==null)tutorial=GetComponent<KA10FirstRunTutorial>();if(tutorial==null){lessonRoot.SetActive(false);return;}
        if(!tutorial.IsTutorialActive){lessonRoot.SetActive(false);RestoreHint();return;}
        // The tutorial's own hint flag is saved once, then forced off while this banner shows
        // instead.
        if(!savedHint){previousHintValue=tutorial.showTutorialHint;savedHint=true;}
        tutorial.showTutorialHint=false;
        // Only stages 0–5 have text, matching the six entries of each array below. Any other stage
        // hides the banner.
        int s=tutorial.CurrentStage;if(s<0||s>5){lessonRoot.SetActive(false);return;}
        if(!lessonRoot.activeSelf)lessonRoot.SetActive(true);
        // Texts are rewritten only when the stage changes. For example, stage 2 shows its title
        // followed by 3/6.
        if(s!=lastStage)
        {
            lastStage=s;
            string[] title={"← SOLA KAYDIR","SAĞA KAYDIR →","DOKUN · ZIPLA","↓ AŞAĞI KAYDIR · KAY","ALTINLARI TOPLA","↑ YUKARI KAYDIR · HIZLAN"};
            string[] detail={"Sol şeride geç · PC: Sol ok","Sağ şeride geç · PC: Sağ ok","Kısa dokun · PC: Space","Engelin altından geç · PC: Aşağı ok","Altınları topla","Hızlan · PC: W / Yukarı ok"};
            lessonTitle.text=title[s]+"   "+(s+1)+"/6";lessonDetail.text=detail[s];
        }
    }
    /// <summary>
    /// lastStage is reset so that the next tutorial run writes its banner text again even if it
    /// starts at the same stage.
    /// </summary>
    void RestoreHint(){if(savedHint&&tutorial!=null)tutorial.showTutorialHint=previousHintValue;savedHint=false;lastStage=-1;}

    void FindWindows()
    {
        // Inactive objects are included, so windows are found while closed. Each window is
        // recognised by its name plus a known child, and when several match, the last one scanned
        // wins.
        RectTransform[] all=FindObjectsByType<RectTransform>(FindObjectsInactive.Include,FindObjectsSortMode.None);
        foreach(RectTransform r in all)
        {
            if(r==null)continue;
            if(r.name=="PremiumResultCard"&&r.Find("Replay")!=null)resultCard=r;
            else if(r.name=="SettingsCard"&&r.Find("MusicSlider")!=null)settingsCard=r;
            else if(r.name=="KA10_CardViewport")menuCard=r;
        }
    }
    void LimitMenuToOneCard()
    {
        if(world==null||world.trackCatalog==null||menuCard==null)return;
        string report;KA10TrackDefinition selected=ResolveIstiklal3D(world.trackCatalog,SceneManager.GetActiveScene().path,out report);
        if(selected==null){if(!warnedMissing&&logWarnings){Debug.LogWarning("[RA UI V2.1] "+report,this);warnedMissing=true;}return;}
        // The card to keep must be a direct child of KA10_CardContent named KA10_Track_ followed
        // by the resolved trackId. If it is absent, the menu is left untouched.
        RectTransform content=menuCard.Find("KA10_CardContent") as RectTransform;if(content==null)return;RectTransform card=content.Find("KA10_Track_"+selected.trackId) as RectTransform;if(card==null)return;
        // Only direct children with the KA10_Track_ prefix are toggled, and SetActive is called
        // only when the state actually changes.
        foreach(Transform child in content){if(child.name.StartsWith("KA10_Track_")){bool keep=child==card;if(child.gameObject.activeSelf!=keep)child.gameObject.SetActive(keep);}}
        bool portrait=Screen.height>=Screen.width;Transform raised=menuCard.parent;RectTransform raisedRect=raised!=null?raised as RectTransform:null;
        if(portrait)Bounds(raisedRect,.15f,.69f,.85f,.85f);else Bounds(raisedRect,.055f,.56f,.34f,.80f);
        // Content is pinned to the left edge at full height and is at least 120 units wide, so the
        // single card fills the viewport without scrolling.
        Bounds(menuCard,0,0,1,1);content.anchorMin=new Vector2(0,0);content.anchorMax=new Vector2(0,1);content.pivot=new Vector2(0,.5f);content.anchoredPosition=Vector2.zero;content.sizeDelta=new Vector2(Mathf.Max(120,menuCard.rect.width),0);
        // The card is centred at 96% of the viewport width. For example, a 500-unit viewport gives
        // 480, and a 100-unit viewport is floored to 120×0.96=115.2.
        card.anchorMin=new Vector2(.5f,0);card.anchorMax=new Vector2(.5f,1);card.pivot=new Vector2(.5f,.5f);card.anchoredPosition=Vector2.zero;card.sizeDelta=new Vector2(Mathf.Max(120,menuCard.rect.width)*.96f,0);
        TextMeshProUGUI city=card.Find("Sehir")?.GetComponent<TextMeshProUGUI>();if(city!=null){city.text="İSTİKLAL 3D";city.fontSize=29;}
        TextMeshProUGUI state=card.Find("Durum")?.GetComponent<TextMeshProUGUI>();if(state!=null)state.text="SEÇİLDİ";
        Glow(card.gameObject,Gold,1.6f);Image image=card.GetComponent<Image>();if(image!=null)image.color=NavyLight;
        // Horizontal scrolling is disabled and any leftover velocity is cleared, so the lone card
        // cannot drift out of place.
        ScrollRect scroll=raised!=null?raised.GetComponent<ScrollRect>():null;if(scroll!=null){scroll.horizontal=false;scroll.velocity=Vector2.zero;}
    }

    static void StylePanel(RectTransform rect,Color edge)
    {
        if(rect==null)return;Glow(rect.gameObject,edge,2);rect.GetComponent<Image>().color=Navy;
    }
    static void LabelStyle(RectTransform card,string name,float size,Color color)
    {
        Transform t=card!=null?card.Find(name):null;TextMeshProUGUI label=t!=null?t.GetComponent<TextMeshProUGUI>():null;
        if(label!=null){BeautifyText(label,size);label.color=color;}
    }
    static void ButtonStyle(RectTransform card,string id,Color tint,Color textColor,float textSize)
    {
        RectTransform r=Child(card,id);if(r==null)return;Image image=r.GetComponent<Image>();if(image!=null)image.color=tint;
        // Buttons get a fixed 45% white outline, offset by 1.5 units, on top of their tint.
        Outline o=r.GetComponent<Outline>();if(o==null)o=r.gameObject.AddComponent<Outline>();o.effectColor=new Color(1,1,1,.45f);o.effectDistance=new Vector2(1.5f,-1.5f);
        TextMeshProUGUI label=r.GetComponentInChildren<TextMeshProUGUI>(true);if(label!=null){BeautifyText(label,textSize);label.color=textColor;}
    }

    void LayoutSettings()
    {
        if(settingsCard==null)return;RectTransform r=settingsCard.parent as RectTransform;if(r==null)return;
        bool portrait=Screen.height>=Screen.width;
        // Size is the parent size times a fraction, with a floor on the parent size and a cap on
        // the result. In portrait with a 1080-wide parent, 1080×0.91=982.8 is capped to 840. A
        // parent 800 units tall gives 800×0.53=424 in height.
        float w=Mathf.Min(portrait?840:970,Mathf.Max(340,r.rect.width)*(portrait?.91f:.70f));
        float h=Mathf.Min(portrait?750:760,Mathf.Max(550,r.rect.height)*(portrait?.53f:.79f));
        Place(settingsCard,.5f,.5f,w,h);StylePanel(settingsCard,Cyan);
        Bounds(Child(settingsCard,"Title"),.08f,.82f,.92f,.965f);Bounds(Child(settingsCard,"MusicLabel"),.08f,.66f,.73f,.770f);Bounds(Child(settingsCard,"MusicPercent"),.76f,.66f,.95f,.770f);Bounds(Child(settingsCard,"MusicSlider"),.11f,.54f,.89f,.635f);Bounds(Child(settingsCard,"FXLabel"),.08f,.40f,.74f,.510f);Bounds(Child(settingsCard,"FXPercent"),.76f,.40f,.95f,.510f);Bounds(Child(settingsCard,"EffectsSlider"),.11f,.29f,.89f,.380f);
        // These two buttons are sized relative to the card, so they scale with it.
        Place(Child(settingsCard,"RA_TutorialReplayButton"),.5f,.19f,w*.68f,h*.10f);
        Place(Child(settingsCard,"Done"),.5f,.078f,w*.7f,h*.13f);
        LabelStyle(settingsCard,"Title",57,Color.white);LabelStyle(settingsCard,"MusicLabel",39,Gold);LabelStyle(settingsCard,"FXLabel",39,Cyan);LabelStyle(settingsCard,"MusicPercent",34,Color.white);LabelStyle(settingsCard,"FXPercent",34,Color.white);
        ButtonStyle(settingsCard,"Done",Cyan,Navy,43);ButtonStyle(settingsCard,"RA_TutorialReplayButton",NavyLight,Color.white,31);
    }
    void LayoutResult()
    {
        if(resultCard==null)return;RectTransform r=resultCard.parent as RectTransform;if(r==null)return;
        bool portrait=Screen.height>=Screen.width;
        // In landscape with a 1920×1080 parent, the width is 1920×0.88=1689.6, capped to 1460, and
        // the height is 1080×0.87=939.6, capped to 840.
        float w=Mathf.Min(portrait?890:1460,Mathf.Max(340,r.rect.width)*(portrait?.91f:.88f));
        float h=Mathf.Min(portrait?1160:840,Mathf.Max(550,r.rect.height)*(portrait?.72f:.87f));
        Place(resultCard,.5f,.51f,w,h);StylePanel(resultCard,Gold);
        if(portrait)
        {
            Bounds(Child(resultCard,"Heading"),.08f,.88f,.92f,.970f);Bounds(Child(resultCard,"Subheading"),.09f,.79f,.91f,.855f);Bounds(Child(resultCard,"ScoreTitle"),.11f,.77f,.89f,.830f);Bounds(Child(resultCard,"FinalScore"),.07f,.66f,.93f,.790f);
            // In portrait the two stats share a row at 27% and 73% of the width, the coin stat
            // sits below them, and the four buttons stack down the card.
            Place(Child(resultCard,"Stat_GEÇİLEN ENGEL"),.27f,.595f,w*.43f,h*.095f);Place(Child(resultCard,"Stat_EN İYİ PUAN"),.73f,.595f,w*.43f,h*.095f);Place(Child(resultCard,"CoinStat"),.5f,.485f,w*.87f,h*.093f);
            Place(Child(resultCard,"Replay"),.5f,.365f,w*.83f,h*.083f);Place(Child(resultCard,"RA_EgitimleBasla"),.5f,.267f,w*.79f,h*.080f);Place(Child(resultCard,"Settings"),.5f,.174f,w*.79f,h*.080f);Place(Child(resultCard,"Close"),.5f,.081f,w*.79f,h*.080f);
        }
        else
        {
            Bounds(Child(resultCard,"Heading"),.07f,.83f,.93f,.97f);Bounds(Child(resultCard,"Subheading"),.53f,.77f,.95f,.86f);Bounds(Child(resultCard,"ScoreTitle"),.09f,.69f,.49f,.79f);Bounds(Child(resultCard,"FinalScore"),.08f,.46f,.51f,.72f);
            Place(Child(resultCard,"Stat_GEÇİLEN ENGEL"),.18f,.39f,w*.23f,h*.145f);Place(Child(resultCard,"Stat_EN İYİ PUAN"),.43f,.39f,w*.23f,h*.145f);Place(Child(resultCard,"CoinStat"),.305f,.17f,w*.48f,h*.145f);
            // In landscape the buttons form a column at 77% of the width, beside the score and
            // stats on the left half.
            Place(Child(resultCard,"Replay"),.77f,.66f,w*.35f,h*.150f);Place(Child(resultCard,"RA_EgitimleBasla"),.77f,.47f,w*.35f,h*.130f);Place(Child(resultCard,"Settings"),.77f,.29f,w*.35f,h*.125f);Place(Child(resultCard,"Close"),.77f,.115f,w*.33f,h*.120f);
        }
        LabelStyle(resultCard,"Heading",57,Gold);LabelStyle(resultCard,"ScoreTitle",33,Gold);LabelStyle(resultCard,"FinalScore",portrait?122:138,Color.white);
        ButtonStyle(resultCard,"Replay",Gold,Navy,42);ButtonStyle(resultCard,"RA_EgitimleBasla",Cyan,Navy,34);ButtonStyle(resultCard,"Settings",Cyan,Navy,35);ButtonStyle(resultCard,"Close",Cyan,Navy,35);
        // The stat tiles are filled with NavyLight so they stand out from the Navy card.
        foreach(string name in new[]{"Stat_GEÇİLEN ENGEL","Stat_EN İYİ PUAN","CoinStat"}){RectTransform t=Child(resultCard,name);if(t!=null){Image i=t.GetComponent<Image>();if(i!=null)i.color=NavyLight;}}
    }

    /// <summary>
    /// Disabling returns the base widgets and the hint to their saved states and hides the HUD, so
    /// nothing stays suppressed.
    /// </summary>
    void OnDisable(){RestoreBaseScore();RestoreHint();if(hudRoot!=null)hudRoot.SetActive(false);}
    /// <summary>
    /// On destroy the same restore runs, and the HUD object this component created is destroyed
    /// with it.
    /// </summary>
    void OnDestroy(){RestoreBaseScore();RestoreHint();if(hudRoot!=null)Destroy(hudRoot);}
}
