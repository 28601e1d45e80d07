using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// KA10 — ilk koşu eğitimi (GameManager nesnesinde).
/// OYNA → tanıtım → 6 ders (sola, sağa, zıpla, kay, altın, turbo) → "EĞİTİM TAMAMLANDI!" 3-2-1 → puanlı koşu 0'dan.
/// Ders koşusunda puan sayılmaz (GameManager.V992Practice) ve engel gelmez (RescueDirector durdurulur).
/// Bitince bir daha açılmaz; sonuç kartındaki OYUNU ÖĞREN bir sonraki koşu için yeniden ister.
/// Paneli HUD'lar çizer; kendi ipucu (showTutorialHint) tanıtımı ve HUD'suz sahneyi gösterir.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(9950)] // ipucu, onu susturan HUD'lardan (V3 9800, V5 9900) sonra karar verir
public sealed class KA10FirstRunTutorial : MonoBehaviour
{
    /// <summary>
    /// A stored value of 1 marks the tutorial done. Renaming the key would show the tutorial again
    /// to every player.
    /// </summary>
    const string DoneKey = "KosanAdam.KA10.TutorialDone";
    const int LessonTotal = 6;
    const int CountdownFrom = 3;
    const string IntroTitle = "OYUNU ÖĞREN";
    const string IntroDetail = "6 kısa hareketi dene · Bu koşuda puan sayılmaz";

    /// <summary>
    /// Titles and Instructions are indexed by stage. Both must hold LessonTotal entries in the same
    /// order as the cases in LessonDone.
    /// </summary>
    static readonly string[] Titles = { "SOLA KAYDIR", "SAĞA KAYDIR", "ZIPLA", "AŞAĞI KAYDIR · KAY", "ALTINLARI TOPLA", "YUKARI KAYDIR · HIZLAN" };
    static readonly string[] Instructions =
    {
        "Bir şerit sola geç · PC: Sol ok / A",
        "Bir şerit sağa geç · PC: Sağ ok / D",
        "Ekrana kısa dokun · PC: Space",
        "Engelin altından kay · PC: S / Aşağı ok",
        "Ortadaki altınları topla",
        "Enerjin dolu! Yukarı kaydır · PC: W / Yukarı ok"
    };

    [Header("KA10 first-run tutorial")]
    public bool tutorialEnabled = true;
    public bool showTutorialHint = true;
    public bool showResultReplayButton = true;
    [Range(.5f, 6f)] public float introSeconds = 2.5f;
    [Range(.3f, 3f)] public float acknowledgeSeconds = 1.2f;
    [Range(.5f, 4f)] public float completionSeconds = 2f;
    [Range(3, 6)] public int lessonCoins = 4;
    /// <summary>
    /// The effective target is clamped to 1..lessonCoins. For example, 3 of 4 coins.
    /// </summary>
    [Range(1, 6)] public int coinsToCollect = 3;
    public bool logSteps = true;

    /// <summary>
    /// This is static so it survives the scene reload that requests a replay. ResetStatics clears
    /// it at the start of each play session.
    /// </summary>
    static bool replayNextRun;

    GameManager game;
    PlayerController runner;
    KosanAdamV085CoinSystem coins;
    KosanAdamV08EnergySystem energy;
    KosanAdamV09ObstacleDirector director;
    KosanAdamV093RescueDirector rescue;
    KosanAdamV084GameOver gameOver;

    bool active, intro, acknowledged, countdown, rescueStopped, resultButtonChecked;
    int stage, countdownSeconds;
    float completionUntil = -1f;

    float laneSpacing = 2f, groundY, baseSpeed = 10f;
    float laneReference; bool sawGrounded; int coinBaseline;
    readonly List<KosanAdamV085Coin> rowCoins = new List<KosanAdamV085Coin>();
    readonly List<int> rowLeases = new List<int>();
    readonly List<GameObject> props = new List<GameObject>();
    GameObject currentProp;
    Material hurdleLook, slideBarLook;

    GameObject hintRoot; RectTransform hintSafe, hintCard; TextMeshProUGUI hintTitle, hintDetail;
    string hintKey; int hintW = -1, hintH = -1;

    public bool IsTutorialActive => active;
    public int CurrentStage => stage;
    public bool V992Acknowledged => active && acknowledged;
    public bool V992IsCountdown => active && countdown;
    public int V992CountdownSeconds => countdownSeconds;
    /// <summary>
    /// completionUntil is -1 until Finish sets it, so completion is never shown before that.
    /// </summary>
    public bool V992ShowCompletion => !active && completionUntil > 0f && Time.time < completionUntil;
    public int V992LessonCount => LessonTotal;
    public string V992LessonTitle => stage >= 0 && stage < LessonTotal ? RA100Language.Tr(Titles[stage]) : "";
    public string V992LessonInstruction => stage >= 0 && stage < LessonTotal ? RA100Language.Tr(Instructions[stage]) : "";
    // C / iki parmak yan kamera, bir hareket beklenmezken serbest: "TAMAM!" anı ve geri sayım.
    public bool V992SideCameraLessonAllowed => active && (acknowledged || countdown);

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics() { replayNextRun = false; }

    /// <summary>OYUNU ÖĞREN yeniden yüklemesi sırasında çağrılır (yeni sahne henüz yok); sıradaki OYNA eğitimi açar.</summary>
    public static void RequestReplayNextRun()
    {
        replayNextRun = true;
        Debug.Log("[KA10 TUTORIAL] Eğitim bir sonraki koşu için yeniden istendi.");
    }

    void Awake()
    {
        game = GetComponent<GameManager>();
        // A finished tutorial reports stage 6, the same value Finish sets.
        stage = PlayerPrefs.GetInt(DoneKey, 0) == 1 ? LessonTotal : 0;
    }

    /// <summary>GameManager.GameStart: true = eğitim tanıtımdan sonra startRun'ı bir kez çağırır; false = koşuyu GameManager başlatır.</summary>
    public bool V992ShowIntroduction(System.Action startRun)
    {
        // Yeniden yüklemeden gelen istek ilk başlatmada tüketilir (otomatik tekrar da bu yoldan GameStart'a gelir).
        bool replay = replayNextRun;
        // The request is consumed before the early returns, so it is also dropped when the intro
        // is refused.
        replayNextRun = false;
        if (active || startRun == null || !tutorialEnabled || !isActiveAndEnabled) return false;
        if (!replay && PlayerPrefs.GetInt(DoneKey, 0) == 1) return false;
        if (game == null) game = GetComponent<GameManager>();
        runner = game != null && game.player != null ? game.player.GetComponent<PlayerController>() : null;
        if (runner == null)
        {
            Debug.LogWarning("[KA10 TUTORIAL] PlayerController yok: eğitim atlandı.", this);
            return false;
        }
        StartCoroutine(RunTutorial(startRun));
        return true;
    }

    IEnumerator RunTutorial(System.Action startRun)
    {
        active = true; intro = true; acknowledged = false; countdown = false;
        stage = 0; countdownSeconds = CountdownFrom; completionUntil = -1f;
        Log("Tanıtım: 6 ders, puan sayılmaz.");
        yield return new WaitForSeconds(introSeconds);
        // startRun is called exactly once. Practice setup waits until GameManager reports the run
        // as started.
        startRun();
        while (!game.IsRunning) yield return null;
        intro = false;
        BeginPractice();

        for (int lesson = 0; lesson < LessonTotal; lesson++)
        {
            stage = lesson;
            BeginLesson(lesson);
            while (!LessonDone(lesson))
            {
                // A run that ends mid-lesson aborts the tutorial without marking it done.
                if (!game.IsRunning) { Abort(); yield break; }
                TickLesson(lesson);
                yield return null;
            }
            acknowledged = true;
            Log("Ders " + (lesson + 1) + "/" + LessonTotal + " tamam: " + Titles[lesson]);
            // Hold returns early when the run ends, so the running state is checked again
            // afterwards.
            yield return Hold(acknowledgeSeconds);
            if (!game.IsRunning) { Abort(); yield break; }
            acknowledged = false;
        }

        // Geri sayımda CurrentStage 5'te kalır; 6 ancak puanlı koşu başlayınca (V1 "OYUN BAŞLADI!" anını ona bağlar).
        ClearPracticeObjects();
        countdown = true;
        game.V992SetTutorialCountdown(true);
        for (int s = CountdownFrom; s >= 1; s--)
        {
            countdownSeconds = s;
            Log("Geri sayım " + s);
            yield return Hold(1f);
            if (!game.IsRunning) { Abort(); yield break; }
        }
        Finish();
    }

    IEnumerator Hold(float seconds)
    {
        // Scaled time is used, so a pause lengthens the hold.
        float until = Time.time + seconds;
        while (Time.time < until && game.IsRunning) yield return null;
    }

    void BeginPractice()
    {
        coins = GetComponent<KosanAdamV085CoinSystem>();
        energy = GetComponent<KosanAdamV08EnergySystem>();
        director = GetComponent<KosanAdamV09ObstacleDirector>();
        rescue = GetComponent<KosanAdamV093RescueDirector>();
        // The floors of 0.5 lane spacing and speed 1 keep lane thresholds and prop speeds above
        // zero.
        laneSpacing = Mathf.Max(.5f, runner.laneSpacing);
        groundY = game.player.transform.position.y;
        Obstacle template = game.obstacle != null ? game.obstacle.GetComponent<Obstacle>() : null;
        baseSpeed = Mathf.Max(1f, template != null ? Mathf.Abs(template.speed) : 10f);
        // GameManager koşuyu RescueDirector.BeginRun ile açtı; dersler bitene kadar dalga yok
        // (ilk dalga 0.38 sn sonra, bu kare yetişir). ResumeAfterTutorial aynı zemin y'siyle sürdürür.
        rescueStopped = rescue != null && rescue.enabled;
        // Only a rescue director that was stopped here is resumed in Finish.
        if (rescueStopped) rescue.StopRun();
        else Debug.LogWarning("[KA10 TUTORIAL] RescueDirector kapalı: ders koşusunda GameManager engelleri gelmeye devam eder.", this);
    }

    void BeginLesson(int lesson)
    {
        laneReference = runner.transform.position.x;
        sawGrounded = false;
        coinBaseline = coins != null ? coins.PickedCount : 0;
        rowCoins.Clear(); rowLeases.Clear();
        currentProp = null;
        // Energy is filled before the turbo lesson so a boost is possible right away.
        if (lesson == 5 && energy != null && energy.enabled) energy.KA10_FillEnergy(false);
        Log("Ders " + (lesson + 1) + "/" + LessonTotal + ": " + Titles[lesson]);
    }

    // Yanlış hareket saymaz: her ders yalnızca kendi hareketini, koşucunun herkese açık durumundan okur.
    bool LessonDone(int lesson)
    {
        switch (lesson)
        {
            case 0: return MovedOneLane(-1);
            case 1: return MovedOneLane(1);
            case 2:
                if (runner.IsGrounded) sawGrounded = true;
                // A jump counts as leaving the ground after having been grounded, or as rising
                // 0.45 above the recorded ground y.
                return (sawGrounded && !runner.IsGrounded) || runner.transform.position.y > groundY + .45f;
            case 3: return runner.IsSliding;
            // Without a coin system this lesson passes immediately.
            case 4: return coins == null || coins.PickedCount - coinBaseline >= Mathf.Clamp(coinsToCollect, 1, lessonCoins);
            default:
                // Without an active energy system, any world speed multiplier above 1.05 counts as
                // turbo.
                return energy != null && energy.enabled ? energy.IsBoosting : GameManager.WorldSpeedMultiplier > 1.05f;
        }
    }

    // Ders başındaki yerinden bir şerit o yöne varınca (ters yöne gidip dönmek de sayılır; hiçbir konumda takılmaz).
    bool MovedOneLane(int direction)
    {
        float x = runner.transform.position.x;
        // The reference ratchets to the farthest point in the opposite direction. With spacing 2,
        // going right to x = 2 and then left completes at x ≤ 0.4, which is 80% of a lane.
        if (direction < 0) { laneReference = Mathf.Max(laneReference, x); return x <= laneReference - laneSpacing * .8f; }
        laneReference = Mathf.Min(laneReference, x); return x >= laneReference + laneSpacing * .8f;
    }

    void TickLesson(int lesson)
    {
        // There is only one prop at a time. A new one spawns only after the current one has been
        // destroyed.
        if (lesson == 2 || lesson == 3) { if (currentProp == null) currentProp = SpawnProp(lesson == 3); }
        else if (lesson == 4 && coins != null && !RowAlive()) SpawnCoinRow();
    }

    float SpawnZ() { return game.spawnPoint != null ? game.spawnPoint.position.z : game.player.transform.position.z + 40f; }
    float CenterX() { return game.spawnPoint != null ? game.spawnPoint.position.x : 0f; }

    bool RowAlive()
    {
        // A coin recycled under a new lease no longer counts as part of this row.
        for (int i = 0; i < rowCoins.Count; i++) if (rowCoins[i] != null && rowCoins[i].IsActiveLease(rowLeases[i])) return true;
        return false;
    }

    // "Ortadaki altınlar": orta şeritte bir sıra; sıra geçince ve ders bitmediyse yenisi.
    void SpawnCoinRow()
    {
        rowCoins.Clear(); rowLeases.Clear();
        // The row starts 1.8 past the spawn z. Coins are 2.5 apart, so 4 coins span 7.5.
        float z0 = SpawnZ() + 1.8f;
        for (int i = 0; i < lessonCoins; i++)
        {
            Transform token = coins.SpawnRescueCoin(new Vector3(CenterX(), groundY, z0 + i * 2.5f), baseSpeed, false);
            KosanAdamV085Coin coin = token != null ? token.GetComponent<KosanAdamV085Coin>() : null;
            // Failed spawns are skipped so rowCoins and rowLeases stay parallel.
            if (coin == null) continue;
            rowCoins.Add(coin); rowLeases.Add(coin.LeaseVersion);
        }
    }

    // Zıpla / kay derslerinde koşucunun şeridine zararsız bir gösterge (çarpıştırıcısız, Obstacle etiketi yok).
    GameObject SpawnProp(bool overhead)
    {
        GameObject prop = GameObject.CreatePrimitive(PrimitiveType.Cube);
        prop.name = overhead ? "KA10_TutorialSlideBar" : "KA10_TutorialHurdle";
        Collider body = prop.GetComponent<Collider>();
        // The collider is removed so the prop can never hit the runner. Destroy takes effect at
        // the end of the frame.
        if (body != null) Destroy(body);
        // The runner's offset is snapped to the nearest of three lanes. For example, an offset of
        // 1.7 at spacing 2 rounds to 1, giving center + 2.
        float x = CenterX() + Mathf.Clamp(Mathf.Round((runner.transform.position.x - CenterX()) / laneSpacing), -1f, 1f) * laneSpacing;
        prop.transform.position = new Vector3(x, groundY + (overhead ? 1.55f : .3f), SpawnZ());
        prop.transform.localScale = overhead ? new Vector3(laneSpacing * .9f, .22f, .35f) : new Vector3(laneSpacing * .8f, .5f, .3f);
        Renderer look = prop.GetComponent<Renderer>();
        if (look != null)
        {
            // Both materials are created together on first use, shared by every prop, and
            // destroyed in OnDestroy.
            if (hurdleLook == null) { hurdleLook = new Material(look.sharedMaterial) { color = new Color(1f, .47f, .06f) }; slideBarLook = new Material(look.sharedMaterial) { color = new Color(1f, .76f, .08f) }; }
            look.sharedMaterial = overhead ? slideBarLook : hurdleLook;
        }
        KA10TutorialDemoMover mover = prop.AddComponent<KA10TutorialDemoMover>();
        mover.speed = baseSpeed;
        mover.runner = game.player.transform;
        props.Add(prop);
        return prop;
    }

    void ClearPracticeObjects()
    {
        // Only coins still on the lease taken at spawn are released.
        for (int i = 0; i < rowCoins.Count; i++) if (rowCoins[i] != null && rowCoins[i].IsActiveLease(rowLeases[i])) rowCoins[i].ReleaseNow();
        rowCoins.Clear(); rowLeases.Clear();
        for (int i = 0; i < props.Count; i++) if (props[i] != null) Destroy(props[i]);
        props.Clear(); currentProp = null;
    }

    void Finish()
    {
        active = false; countdown = false; acknowledged = false;
        stage = LessonTotal;
        // Completion is saved before the scored run begins.
        PlayerPrefs.SetInt(DoneKey, 1);
        PlayerPrefs.Save();
        // Puan, altın sayaçları, enerji + turbo, ScoreUp: GameManager sıfırlar; zorluk da 1. seviyeden.
        game.V992BeginScoredRunAfterTutorial();
        if (director != null) director.BeginRun();
        // The rescue director is resumed only if it was stopped here and is still enabled.
        if (rescueStopped && rescue != null && rescue.enabled)
            rescue.ResumeAfterTutorial(game, game.obstacle, game.spawnPoint, game.player.transform, coins, energy, director, laneSpacing, game.obstacleWidth);
        rescueStopped = false;
        completionUntil = Time.time + completionSeconds;
        Log("EĞİTİM TAMAMLANDI: puanlı koşu 0'dan başladı.");
    }

    // Ders koşusu bittiyse (RescueDirector yokken GameManager engeli): eğitim bitmiş sayılmaz, sonraki OYNA yine açar.
    void Abort()
    {
        active = false; intro = false; acknowledged = false; countdown = false; rescueStopped = false;
        // Resetting to stage 0 without writing DoneKey means the next OYNA starts again from the
        // first lesson.
        stage = 0;
        ClearPracticeObjects();
        Debug.LogWarning("[KA10 TUTORIAL] Ders koşusu bitti; eğitim tamamlanmadı.", this);
    }

    void LateUpdate()
    {
        UpdateHint();
        BindResultReplayButton();
    }

    // Sonuç kartının "RA_EgitimleBasla" (OYUNU ÖĞREN) düğmesine işaretçi takılır.
    void BindResultReplayButton()
    {
        if (gameOver == null) gameOver = GetComponent<KosanAdamV084GameOver>();
        // The flag is cleared while no result is shown, so every new result card is bound again.
        if (gameOver == null || !gameOver.IsShowingResult) { resultButtonChecked = false; return; }
        if (resultButtonChecked) return;
        resultButtonChecked = true;
        GameObject root = GameObject.Find("V0941_GameOver");
        if (root == null) return;
        foreach (RectTransform r in root.GetComponentsInChildren<RectTransform>(true))
        {
            if (r.name != "RA_EgitimleBasla") continue;
            KA10TutorialResultReplayButton marker = r.GetComponent<KA10TutorialResultReplayButton>();
            if (marker == null) marker = r.gameObject.AddComponent<KA10TutorialResultReplayButton>();
            marker.owner = this;
            return;
        }
    }

    void UpdateHint()
    {
        // The completion hint shows only while the scored run is actually running.
        bool completion = V992ShowCompletion && game != null && game.IsRunning;
        bool show = showTutorialHint && (active || completion);
        if (!show) { if (hintRoot != null && hintRoot.activeSelf) hintRoot.SetActive(false); return; }
        if (hintRoot == null) BuildHint();
        if (!hintRoot.activeSelf) hintRoot.SetActive(true);
        // Layout is redone only when the screen size changes.
        if (hintW != Screen.width || hintH != Screen.height) LayoutHint();

        string title, detail;
        if (completion) { title = RA100Language.Tr("KOŞ! OYUN BAŞLADI"); detail = RA100Language.Tr("İstiklal'de koşmaya devam et"); }
        else if (intro) { title = RA100Language.Tr(IntroTitle); detail = RA100Language.Tr(IntroDetail); }
        else if (countdown) { title = RA100Language.Tr("EĞİTİM TAMAMLANDI!"); detail = countdownSeconds + "  •  " + RA100Language.Get("tutorial.prepare"); }
        else
        {
            title = RA100Language.Get("tutorial.mode") + " " + (stage + 1) + "/" + LessonTotal + " · " + RA100Language.Tr(acknowledged ? "TAMAM!" : V992LessonTitle);
            detail = RA100Language.Tr(acknowledged ? "Sıradaki harekete hazırlan..." : V992LessonInstruction);
        }
        string key = title + "\n" + detail;
        // Unchanged text is not written again, which avoids a text rebuild every frame.
        if (key == hintKey) return;
        hintKey = key;
        RA100Language.SetLiteral(hintTitle, title);
        RA100Language.SetLiteral(hintDetail, detail);
    }

    void BuildHint()
    {
        hintRoot = KosanAdamV0941UI.Root(null, "KA10_TutorialHint", 460, out hintSafe);
        // The hint neither takes input nor blocks touches to the game underneath.
        CanvasGroup group = hintRoot.AddComponent<CanvasGroup>(); group.interactable = false; group.blocksRaycasts = false;
        GameObject card = KosanAdamV0941UI.Box(hintSafe, "Card", "panel", new Color(.025f, .062f, .13f, .94f));
        hintCard = card.GetComponent<RectTransform>();
        Image image = card.GetComponent<Image>(); if (image != null) image.raycastTarget = false;
        TMP_FontAsset font = game != null && game.scoreText != null ? game.scoreText.font : null;
        hintTitle = KosanAdamV0941UI.Label(card.transform, "Title", "", 44f, KosanAdamV0941UI.Gold, .04f, .45f, .96f, .95f, font);
        hintDetail = KosanAdamV0941UI.Label(card.transform, "Detail", "", 30f, KosanAdamV0941UI.White, .04f, .06f, .96f, .48f, font);
        foreach (TextMeshProUGUI label in new[] { hintTitle, hintDetail })
        {
            label.fontStyle = FontStyles.Bold; label.enableAutoSizing = true; label.fontSizeMin = 18f;
            label.fontSizeMax = label == hintTitle ? 44f : 30f; label.overflowMode = TextOverflowModes.Ellipsis;
        }
        hintKey = null;
        LayoutHint();
    }

    void LayoutHint()
    {
        hintW = Screen.width; hintH = Screen.height;
        if (hintSafe == null) return;
        KosanAdamV0941UI.ApplySafeArea(hintSafe);
        // A square screen counts as portrait.
        bool portrait = Screen.height >= Screen.width;
        KosanAdamV0941UI.Anchors(hintCard, portrait ? new Vector2(.06f, .70f) : new Vector2(.28f, .66f),
            portrait ? new Vector2(.94f, .86f) : new Vector2(.72f, .82f), Vector2.zero, Vector2.zero);
    }

    void Log(string message) { if (logSteps) Debug.Log("[KA10 TUTORIAL] " + message, this); }

    void OnDestroy()
    {
        if (hintRoot != null) Destroy(hintRoot);
        if (hurdleLook != null) { Destroy(hurdleLook); Destroy(slideBarLook); }
    }
}
