/*
 * Shows the game-over result screen once per run. ShowResult clamps and stores the run figures,
 * finds the active character so its hit animation can play, compares the score with the record
 * from the start of the run, saves the best score, builds a hidden result UI and then starts
 * ImpactThenResult. That coroutine slows time while a flash fades, then freezes time at zero and
 * reveals the panel, along with the gold counter, the gold burst and, for a new record, the record
 * label animations. The animation loops still resume every frame after timeScale reaches zero,
 * because they yield null and step their timers by GameManager.Rc4Delta rather than
 * Time.deltaTime. Update re-applies the safe area when the screen size changes, and OnDestroy puts
 * timeScale back to 1.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class KosanAdamV084GameOver : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key for the best score; ShowResult reads it and writes it back in the same call.
    /// </summary>
    private const string BestScoreKey = "KosanAdam_BestScore_V084";
    /// <summary>
    /// Set on the first ShowResult and never cleared here, so later calls on the same instance are
    /// ignored.
    /// </summary>
    private bool showing;
    private GameObject resultPanel;
    private Image flash;
    private Transform visual;
    private Animator animator;
    private TMP_FontAsset font;
    private int finalScore;
    private int passed;
    private int best;
    private int coins;
    private int coinPoints;
    private bool isNewRecord;
    private RectTransform goldBurstRect;
    private Image goldBurstImage;
    private Image[] goldSparkles;
    private TextMeshProUGUI coinCountLabel;
    private TextMeshProUGUI coinPointLabel;
    private TextMeshProUGUI recordLabel;
    /// <summary>
    /// Both stay -1 until ApplySafe records the screen size; Update compares against them to detect
    /// a resolution or orientation change.
    /// </summary>
    private int screenW = -1, screenH = -1;
    private RectTransform safe;

    public bool IsShowingResult
    {
        get
        {
            // Stays false during the slow-motion impact phase, because the panel is built inactive
            // and is only activated once the impact ends.
            return showing && resultPanel != null && resultPanel.activeSelf;
        }
    }
    public void ShowResult(int score, int passedObstacles, Transform characterVisual, Animator characterAnimator, TMP_Text scoreLabel, int coinCount = 0, int goldPoints = 0)
    {
        if (showing) return;
        showing = true;
        // Negative inputs are clamped, so a score of -5 is stored and shown as 0.
        finalScore = Mathf.Max(0, score); passed = Mathf.Max(0, passedObstacles);
        coins = Mathf.Max(0, coinCount); coinPoints = Mathf.Max(0, goldPoints);
        visual = characterVisual; animator = characterAnimator;
        GameManager gm = GetComponent<GameManager>();
        // The true argument includes inactive children, so every character variant is searched;
        // the loop below keeps the first one whose object and visual are both active in the
        // hierarchy.
        KosanAdamV0956Motion[] candidates = gm != null && gm.player != null ? gm.player.GetComponentsInChildren<KosanAdamV0956Motion>(true) : new KosanAdamV0956Motion[0];
        KosanAdamV0956Motion activeCharacter = null;
        for (int i = 0; i < candidates.Length; i++)
        {
            if (candidates[i] != null && candidates[i].gameObject.activeInHierarchy && candidates[i].visual != null && candidates[i].visual.gameObject.activeInHierarchy) { activeCharacter = candidates[i]; break; }
        }
        // Only when a character is found does it replace the characterVisual and characterAnimator
        // passed in; otherwise the caller's values are kept.
        if (activeCharacter != null)
        {
            visual = activeCharacter.visual.transform;
            animator = activeCharacter.visual;
            if (!activeCharacter.PlayGameOverHit())
                Debug.LogError("[RA26 HIT] Active character has no usable explicit Hit animation.", this);
        }
        else
            Debug.LogError("[RA26 HIT] Active gameplay character not found; no fallback animation.", this);
        // Result labels reuse the score label's font; a missing label passes null on to the label
        // helpers.
        font = scoreLabel != null ? scoreLabel.font : null;
        int storedRecord = Mathf.Max(0, PlayerPrefs.GetInt(BestScoreKey, 0));
        KosanAdamV0950dBestScoreCapture capture = GetComponent<KosanAdamV0950dBestScoreCapture>();
        // The snapshot taken at run start is used when it is ready; otherwise the value stored in
        // PlayerPrefs is used.
        int recordAtStart = capture != null && capture.IsReady ? capture.RecordAtStart : storedRecord;
        // With a record of 120 at start, a score of 150 counts as a new record, while a score of 0
        // never does, even when there is no record at all.
        isNewRecord = finalScore > recordAtStart && finalScore > 0;
        // With 200 stored and a score of 150, best stays 200, so a weaker run never lowers the
        // saved record.
        best = Mathf.Max(storedRecord, finalScore);
        Debug.Log("[V0950D] RECORD-CHECK runStart=" + recordAtStart + " storedAtFinish=" + storedRecord + " finalScore=" + finalScore + " newRecord=" + isNewRecord + " snapshot=" + (capture != null && capture.IsReady), this);
        PlayerPrefs.SetInt(BestScoreKey, best); PlayerPrefs.Save();
        // BuildUI has to run before the coroutine starts, because ImpactThenResult uses the flash
        // and resultPanel that it creates.
        BuildUI();
        StartCoroutine(ImpactThenResult());
    }
    private IEnumerator ImpactThenResult()
    {
        Time.timeScale = 0.18f;
        // Unscaled time lets the hit animation play at full speed while the game runs at 0.18
        // speed and later at zero.
        if (animator != null) { animator.updateMode = AnimatorUpdateMode.UnscaledTime; animator.speed = 1f; }
        KosanAdamV0956Motion impactMotion = animator != null ? animator.GetComponentInParent<KosanAdamV0956Motion>() : null;
        // The length of clip 6 in the profile sets the impact time, with a floor of 0.35 s, so a
        // 0.2 s clip still gives 0.35 s; without that clip the time is 1.33 s.
        float duration = impactMotion != null && impactMotion.profile != null && impactMotion.profile.clips != null && impactMotion.profile.clips.Length > 6 && impactMotion.profile.clips[6] != null ? Mathf.Max(.35f,impactMotion.profile.clips[6].length) : 1.33f; float timer = 0f;
        bool reacted=false;
        KosanAdamV0950cFinishAudio finishAudio = GetComponent<KosanAdamV0950cFinishAudio>();
        // The reaction sound fires once, 0.13 s into the impact. The flash alpha falls linearly
        // from 0.46 to 0, reaching 0.23 halfway through.
        while (timer < duration) { timer += GameManager.Rc4Delta; if(!reacted && timer>=.13f){reacted=true; if(finishAudio!=null) finishAudio.PlayImpactReaction();} float a = Mathf.Clamp01(timer / duration); if (flash != null) flash.color = new Color(1f, .35f, .14f, (1f - a) * .46f); yield return null; }
        // Freezes the character on its current pose and stops game time; timeScale stays at 0
        // until OnDestroy restores it.
        if (animator != null) animator.speed = 0f; Time.timeScale = 0f;
        if (flash != null) flash.color = Color.clear;
        if (resultPanel != null) resultPanel.SetActive(true);
        StartCoroutine(AnimateGoldCount());
        StartCoroutine(AnimateGoldBurst());
        // The gold reward sound plays on every result, and the record animation and sound are
        // added only for a new record.
        if (finishAudio != null) finishAudio.PlayGoldReward(); else Debug.LogWarning("[V0950E] RESULT: finish audio component missing", this);
        if (isNewRecord)
        {
            if (recordLabel != null) StartCoroutine(AnimateNewRecord());
            if (finishAudio != null) finishAudio.PlayNewRecord();
        }
        Debug.Log("[V0950E] RESULT GOLD=ALWAYS applause=" + (isNewRecord ? "NEW_RECORD_ONLY" : "NONE") + " coins=" + coins + " coinPoints=" + coinPoints, this);
    }

    private IEnumerator AnimateGoldCount()
    {
        const float duration = 0.82f;
        float timer = 0f;
        while (timer < duration)
        {
            timer += GameManager.Rc4Delta;
            float t = Mathf.Clamp01(timer / duration);
            // Cubic ease-out: at t = 0.5 eased is 0.875, so 40 coins already read 35 halfway
            // through.
            float eased = 1f - (1f - t) * (1f - t) * (1f - t);
            if (coinCountLabel != null) RA100Language.Bind(coinCountLabel, "TOPLANAN ALTIN", "  " + Mathf.RoundToInt(coins * eased).ToString("N0", RA100Language.Culture));
            if (coinPointLabel != null) RA100Language.Bind(coinPointLabel, "ALTIN PUANI", "  +" + Mathf.RoundToInt(coinPoints * eased).ToString("N0", RA100Language.Culture));
            yield return null;
        }
        // The loop ends with the last shown frame still below t = 1, so the exact totals are
        // written once it finishes.
        if (coinCountLabel != null) RA100Language.Bind(coinCountLabel, "TOPLANAN ALTIN", "  " + coins.ToString("N0", RA100Language.Culture));
        if (coinPointLabel != null) RA100Language.Bind(coinPointLabel, "ALTIN PUANI", "  +" + coinPoints.ToString("N0", RA100Language.Culture));
    }



    private IEnumerator AnimateNewRecord()
    {
        if (recordLabel == null) yield break;
        recordLabel.gameObject.SetActive(true);
        RectTransform rect = recordLabel.rectTransform;
        float timer = 0f; const float duration = .76f;
        while (timer < duration)
        {
            timer += GameManager.Rc4Delta; float t = Mathf.Clamp01(timer/duration);
            // Scale overshoots from 0.75 to 1.13 during the first 32% of the time, then settles
            // back to 1.
            float scale = t < .32f ? Mathf.Lerp(.75f,1.13f,Mathf.SmoothStep(0,1,t/.32f)) : Mathf.Lerp(1.13f,1f,Mathf.SmoothStep(0,1,(t-.32f)/.68f));
            rect.localScale = Vector3.one * scale;
            // sin(t*15) runs through about 2.4 cycles over the animation, so the colour flickers
            // between deep and pale gold a few times.
            float pulse=(Mathf.Sin(t*15f)+1f)*.5f;
            recordLabel.color = Color.Lerp(new Color(1f,.68f,.12f), new Color(1f,.96f,.54f), pulse);
            yield return null;
        }
        // Leaves the label at rest scale in the theme's gold once the pulse ends.
        rect.localScale = Vector3.one; recordLabel.color = KosanAdamV0941UI.Gold;
    }

    private IEnumerator AnimateGoldBurst()
    {
        if (goldBurstRect == null || goldBurstImage == null) yield break;
        goldBurstImage.gameObject.SetActive(true);
        const float duration = 1.08f; float timer = 0f;
        while (timer < duration)
        {
            timer += GameManager.Rc4Delta; float t = Mathf.Clamp01(timer / duration);
            // Three phases: it grows from 0.18 to 1.32 by t = 0.30, eases back to 1.10 by t =
            // 0.52, then shrinks to 0.08 by the end.
            float scale = t < .30f ? Mathf.Lerp(.18f, 1.32f, Mathf.SmoothStep(0f,1f,t/.30f)) : t < .52f ? Mathf.Lerp(1.32f,1.10f,(t-.30f)/.22f) : Mathf.Lerp(1.10f,.08f,Mathf.SmoothStep(0f,1f,(t-.52f)/.48f));
            // Drops from 160 units above the centre of the coin box to its centre, the same start
            // point BuildGoldVisual sets.
            float y = Mathf.Lerp(160f, 0f, Mathf.SmoothStep(0f,1f,t));
            goldBurstRect.anchoredPosition = new Vector2(0f,y);
            goldBurstRect.localScale = Vector3.one*scale;
            goldBurstRect.localEulerAngles = new Vector3(0f,0f,Mathf.Lerp(-14f,28f,t));
            // Fully opaque until t = 0.68, then fades linearly to 0 at t = 1; at t = 0.84 the
            // alpha is 0.5.
            float visible = t < .68f ? 1f : Mathf.Clamp01((1f-t)/.32f);
            goldBurstImage.color = new Color(1f,1f,1f,visible);
            if (goldSparkles != null)
                for (int i=0;i<goldSparkles.Length;i++)
                {
                    Image spark=goldSparkles[i]; if(spark==null) continue;
                    spark.gameObject.SetActive(t < .84f);
                    // The sparks are spread evenly around a circle, 45° apart with 8 of them, and
                    // rotated by 0.19 rad.
                    float angle=i*Mathf.PI*2f/goldSparkles.Length+.19f;
                    float radius=Mathf.Lerp(30f,138f,Mathf.SmoothStep(0f,1f,t));
                    RectTransform r=spark.rectTransform;
                    // The y offset follows the burst's 160-unit descent, but linearly, while the
                    // radius grows from 30 to 138.
                    r.anchoredPosition=new Vector2(Mathf.Cos(angle)*radius,160f*(1f-t)+Mathf.Sin(angle)*radius);
                    r.localScale=Vector3.one*(.7f+.3f*Mathf.Sin(t*Mathf.PI));
                    // Alpha stays at 1 until about t = 0.53 and would reach 0 at t = 0.9, but the
                    // sparks are already deactivated from t = 0.84.
                    spark.color=new Color(1f,1f,1f,Mathf.Clamp01((.9f-t)/.37f));
                }
            yield return null;
        }
        // The burst and the sparks are hidden once the effect has played.
        goldBurstImage.gameObject.SetActive(false);
        if (goldSparkles != null) foreach (Image s in goldSparkles) if(s!=null) s.gameObject.SetActive(false);
        Debug.Log("[V0950D] GOLD-BURST completed coins=" + coins, this);
    }

    /// <summary>
    /// Both textures come from Resources. A missing burst texture skips the whole effect, leaving
    /// goldBurstRect null so AnimateGoldBurst exits at once; a missing sparkle texture drops only
    /// the sparks.
    /// </summary>
    private void BuildGoldVisual(Transform coinRow)
    {
        Texture2D burstTexture = Resources.Load<Texture2D>("KosanAdam/V0950d/GoldBurst");
        Texture2D sparkleTexture = Resources.Load<Texture2D>("KosanAdam/V0950d/GoldSparkle");
        if (burstTexture == null) { Debug.LogWarning("[V0950D] GoldBurst.png missing", this); return; }
        Sprite burst = Sprite.Create(burstTexture, new Rect(0,0,burstTexture.width,burstTexture.height), new Vector2(.5f,.5f), 100f);
        GameObject burstObj = new GameObject("V0950d_Buyuyen_Altin", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        burstObj.transform.SetParent(coinRow,false);
        goldBurstRect = burstObj.GetComponent<RectTransform>();
        goldBurstRect.anchorMin = goldBurstRect.anchorMax = new Vector2(.5f,.5f); goldBurstRect.pivot=new Vector2(.5f,.5f);
        // The start position matches the 160-unit starting height used by AnimateGoldBurst.
        goldBurstRect.sizeDelta=new Vector2(210f,210f); goldBurstRect.anchoredPosition=new Vector2(0f,160f);
        goldBurstImage=burstObj.GetComponent<Image>(); goldBurstImage.sprite=burst; goldBurstImage.preserveAspect=true; goldBurstImage.raycastTarget=false;
        burstObj.SetActive(false);
        if (sparkleTexture == null) return;
        Sprite spark = Sprite.Create(sparkleTexture,new Rect(0,0,sparkleTexture.width,sparkleTexture.height),new Vector2(.5f,.5f),100f);
        goldSparkles=new Image[8];
        for (int i=0;i<goldSparkles.Length;i++)
        {
            GameObject obj=new GameObject("V0950d_GoldSpark_"+i, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            obj.transform.SetParent(coinRow,false);
            RectTransform r=obj.GetComponent<RectTransform>(); r.anchorMin=r.anchorMax=new Vector2(.5f,.5f); r.pivot=new Vector2(.5f,.5f);
            // Spark sizes cycle through 32, 42 and 52 as i goes through i % 3.
            float size=32f+(i%3)*10f; r.sizeDelta=new Vector2(size,size);
            Image image=obj.GetComponent<Image>(); image.sprite=spark; image.raycastTarget=false; image.preserveAspect=true; goldSparkles[i]=image;
            obj.SetActive(false);
        }
    }
    /// <summary>
    /// Before BuildUI, safe is null, so nothing is re-applied.
    /// </summary>
    private void Update() { if (safe != null && (screenW != Screen.width || screenH != Screen.height)) ApplySafe(); }
    private void BuildUI()
    {
        // ApplySafe runs at once so the screen size is recorded before Update starts comparing
        // against it.
        GameObject root = KosanAdamV0941UI.Root(null, "V0941_GameOver", 500, out safe); ApplySafe();
        // Flags on optional sibling components are switched off before any result element is
        // created.
        KA10ReleaseUIFinalV3 releaseUI = GetComponent<KA10ReleaseUIFinalV3>(); if (releaseUI != null) releaseUI.decorateResult = false;
        KA10FinalReleaseUIV1 finalUI = GetComponent<KA10FinalReleaseUIV1>(); if (finalUI != null) finalUI.compactGameOver = false;
        KA10ReleaseUIPolishV2 releasePolish=GetComponent<KA10ReleaseUIPolishV2>(); if(releasePolish!=null)releasePolish.premiumWindows=false;
        // The flash stretches over the whole root rather than the safe area, and ignores raycasts
        // so it never blocks the buttons.
        GameObject flashObj = KosanAdamV0941UI.Box(root.transform, "Flash", "", new Color(1f, .35f, .14f, .48f)); KosanAdamV0941UI.Stretch(flashObj.GetComponent<RectTransform>()); flash = flashObj.GetComponent<Image>(); flash.raycastTarget = false;
        resultPanel = KosanAdamV0941UI.Box(safe, "ResultPanel", "", Color.clear); KosanAdamV0941UI.Stretch(resultPanel.GetComponent<RectTransform>());
        KosanAdamV0941UITheme resultTheme=KosanAdamV0941UI.Theme;KosanAdamV0941UI.ScreenScrim(resultPanel.transform,resultTheme!=null?resultTheme.scrim:new Color(.01f,.025f,.06f,.76f));
        GameObject panel = KosanAdamV0941UI.Box(resultPanel.transform, "PremiumResultCard", "panel", Color.white); KosanAdamV0941UI.Place(panel.GetComponent<RectTransform>(), .5f, .52f, 916f, 1210f);
        KosanAdamV0941UI.Label(panel.transform, "Heading", "OYUN BİTTİ", 55f, KosanAdamV0941UI.Gold, .045f, .853f, .955f, .95f, font);
        recordLabel=KosanAdamV0941UI.Label(panel.transform,"Subheading","YENİ REKOR!",39f,KosanAdamV0941UI.Gold,.09f,.788f,.91f,.845f,font);
        // Visibility follows isNewRecord, which ShowResult sets before calling BuildUI; running
        // them in the other order would always hide the label.
        if(recordLabel!=null){recordLabel.gameObject.SetActive(isNewRecord);recordLabel.fontStyle=FontStyles.Bold;recordLabel.outlineColor=new Color32(75,39,8,255);recordLabel.outlineWidth=.17f;}
        KosanAdamV0941UI.Label(panel.transform, "ScoreTitle", "PUANIN", 34f, KosanAdamV0941UI.Gold, .16f, .711f, .84f, .78f, font);
        KosanAdamV0941UI.Label(panel.transform, "FinalScore", finalScore.ToString("N0"), 115f, KosanAdamV0941UI.White, .065f, .573f, .935f, .726f, font);
        MakeStat(panel.transform, "GEÇİLEN ENGEL", passed.ToString("N0"), .275f); MakeStat(panel.transform, "EN İYİ PUAN", best.ToString("N0"), .725f);
        GameObject coinBox = KosanAdamV0941UI.Box(panel.transform, "CoinStat", "pill", new Color(.16f,.24f,.34f,.96f)); KosanAdamV0941UI.Place(coinBox.GetComponent<RectTransform>(), .5f, .335f, 798f, 105f);
        coinCountLabel = KosanAdamV0941UI.Label(coinBox.transform, "Coins", "TOPLANAN ALTIN  0", 31f, KosanAdamV0941UI.Gold, .05f, .45f, .95f, .91f, font);
        coinPointLabel = KosanAdamV0941UI.Label(coinBox.transform, "Points", "ALTIN PUANI  +0", 24f, KosanAdamV0941UI.Muted, .05f, .1f, .95f, .48f, font);
        BuildGoldVisual(coinBox.transform);
        GameObject replay = KosanAdamV0941UI.Button(panel.transform, "Replay", "button_gold", Color.white, "YENİDEN KOŞ", 48f, new Color(.07f,.11f,.18f), font, RestartRun).gameObject; KosanAdamV0941UI.Place(replay.GetComponent<RectTransform>(), .5f, .208f, 760f, 132f);
        KA10FirstRunTutorial runTutorial=GetComponent<KA10FirstRunTutorial>();
        // The tutorial button is added only when that component is active and asks for it, and it
        // is not positioned with Place here.
        if(runTutorial!=null && runTutorial.isActiveAndEnabled && runTutorial.showResultReplayButton) KosanAdamV0941UI.Button(panel.transform,"RA_EgitimleBasla","button_cyan",Color.white,"OYUNU ÖĞREN",36f,new Color(.045f,.14f,.22f),font,KA10TutorialResultReplayButton.RestartWithTutorial);
        GameObject settings = KosanAdamV0941UI.Button(panel.transform, "Settings", "button_cyan", Color.white, "AYARLAR", 39f, new Color(.045f,.14f,.22f), font, OpenSettings).gameObject; KosanAdamV0941UI.Place(settings.GetComponent<RectTransform>(), .5f, .083f, 595f, 99f);
        GameObject menu = KosanAdamV0941UI.Button(panel.transform, "Close", "button_cyan", Color.white, "ANA MENÜ", 37f, new Color(.045f,.14f,.22f), font, ReturnToMenu).gameObject; KosanAdamV0941UI.Place(menu.GetComponent<RectTransform>(), .5f, .026f, 510f, 84f);
        if (KosanAdamV090AudioMenu.SupportsExit)
            KosanAdamV0941UI.Button(panel.transform,"Exit","button_red",Color.white,"ÇIKIŞ",37f,Color.white,font,() => { KosanAdamV090AudioMenu audio=GetComponent<KosanAdamV090AudioMenu>(); if(audio!=null) audio.OpenExitConfirmation(); });
        // The layout component is added when it is absent, then bound to the card and the safe
        // area.
        KA10ResultLayoutOnlyV7 resultLayout=GetComponent<KA10ResultLayoutOnlyV7>(); if(resultLayout==null) resultLayout=gameObject.AddComponent<KA10ResultLayoutOnlyV7>(); resultLayout.enabled=true; resultLayout.Bind(panel.GetComponent<RectTransform>(),safe);
        // The panel stays hidden through the impact phase until ImpactThenResult activates it.
        resultPanel.SetActive(false);
    }
    /// <summary>
    /// Builds one stat card with its value above its title; the centres 0.275 and 0.725 used in
    /// BuildUI place the two cards side by side.
    /// </summary>
    private void MakeStat(Transform parent, string title, string value, float centerX) { GameObject box=KosanAdamV0941UI.Box(parent,"Stat_"+title,"card",Color.white); KosanAdamV0941UI.Place(box.GetComponent<RectTransform>(),centerX,.478f,376f,159f); KosanAdamV0941UI.Label(box.transform,"Value",value,47f,KosanAdamV0941UI.White,.05f,.48f,.95f,.93f,font); KosanAdamV0941UI.Label(box.transform,"Name",title,21f,KosanAdamV0941UI.Muted,.05f,.09f,.95f,.5f,font); }
    private void OpenSettings() { KosanAdamV090AudioMenu audio=GetComponent<KosanAdamV090AudioMenu>(); if(audio!=null) audio.OpenSettings(); else Debug.LogWarning("[V0941] Settings component missing",this); }
    /// <summary>
    /// ReturnToMenu and RestartRun differ only in the first argument passed to Rc4ReloadResult:
    /// false here, true in RestartRun.
    /// </summary>
    private void ReturnToMenu() { GameManager gm=GetComponent<GameManager>(); if(gm!=null)gm.Rc4ReloadResult(false,false); }
    private void RestartRun() { GameManager gm=GetComponent<GameManager>(); if(gm!=null)gm.Rc4ReloadResult(true,false); }
    private void ApplySafe() { KosanAdamV0941UI.ApplySafeArea(safe); screenW=Screen.width; screenH=Screen.height; }
    /// <summary>
    /// ImpactThenResult leaves timeScale at 0, so it is reset whenever this component is destroyed
    /// during play.
    /// </summary>
    private void OnDestroy() { if (Application.isPlaying) Time.timeScale = 1f; }
}
