/*
 * Replaces the run HUD with its own canvas of pill labels and a tutorial lesson panel, and re-lays
 * out a settings card and a result card that it finds in the scene by name. LateUpdate drives all
 * of it. Every half second, or whenever the screen size changes, it searches for the cards and
 * sizes them, and each frame it re-lays any card that is visible. While GameManager reports a run,
 * it hides the older score, coin and energy HUD, remembering their visibility the first time, and
 * updates the tutorial panel. When the run stops, or the component is disabled or destroyed, that
 * visibility and the tutorial's hint flag are put back.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
[DefaultExecutionOrder(3600)]
public sealed class KA10FinalReleaseUIV1 : MonoBehaviour
{
    [Header("V1 only: Istiklal 3D")]
    public bool singleTrackMode = true;
    /// <summary>
    /// When false, LateUpdate stops after card layout: no HUD is built and the older HUD is never
    /// hidden.
    /// </summary>
    public bool improvedGameHUD = true;
    public bool compactGameOver = true;
    public bool compactSettings = true;
    public bool logState = false;

    private GameManager game;
    private KosanAdamV08EnergySystem energy;
    private KosanAdamV085CoinSystem coins;
    private KosanAdamV09ObstacleDirector difficulty;
    private KosanAdamV084GameOver gameOver;
    /// <summary>
    /// Safe-area rect under the HUD root; every pill and the tutorial panel are children of it.
    /// </summary>
    private RectTransform hudSafe;
    private GameObject hudCanvas;
    private TextMeshProUGUI scoreLabel, coinLabel, speedLabel, energyLabel, obstaclesLabel;
    private GameObject tutorialPanel;
    private TextMeshProUGUI lessonTitle, lessonDescription;
    private KA10FirstRunTutorial tutorial;
    /// <summary>
    /// Set once the tutorial's own hint flag has been stored and switched off, so the stored
    /// original is not overwritten by the value this class set.
    /// </summary>
    private bool tutorialHintSaved;
    private bool originalTutorialHint;
    /// <summary>
    /// Starts at -1 so the first stage read always counts as a change.
    /// </summary>
    private int lastTutorialStage = -1;
    private float tutorialEndAt = -1f;
    private TMP_Text previousScore, previousCoin;
    /// <summary>
    /// Zero at start, so the first LateUpdate always runs card discovery.
    /// </summary>
    private int previousWidth, previousHeight;
    /// <summary>
    /// Start at -1 so the first running frame applies the safe area and lays out the HUD.
    /// </summary>
    private int lastSafeWidth = -1, lastSafeHeight = -1;
    private RectTransform resultCard, settingsCard;
    /// <summary>
    /// Deadlines in unscaled time, so both throttles keep working even when Time.timeScale is zero.
    /// </summary>
    private float nextDiscover, nextRefresh;
    /// <summary>
    /// oldCaptured is true from the first HideOldHud until RestoreOldHud, and guards the stored
    /// visibility flags.
    /// </summary>
    private bool oldScoreVisible, oldCoinVisible, oldEnergyVisible, oldCaptured;

    /// <summary>
    /// Null fields count as empty, and backslashes and case are normalised, e.g. a scenePath of
    /// "Scenes\Istiklal3D.unity" becomes "scenes/istiklal3d.unity" and matches.
    /// </summary>
    public static bool ShouldShowTrack(KA10TrackDefinition track)
    {
        if (track == null) return false;
        string path = (track.scenePath ?? "").Replace('\\', '/').ToLowerInvariant();
        string id = (track.trackId ?? "").ToLowerInvariant();
        return path.Contains("istiklal3d") || id.Contains("istiklal3d") || id.Contains("istiklal_3d") || id == "istanbul_istiklal";
    }
    /// <summary>
    /// True only when both the active scene name and the track itself match.
    /// </summary>
    public static bool KeepIstiklalScene(KA10TrackDefinition track)
    {
        if (track == null) return false;
        return SceneManager.GetActiveScene().name.ToLowerInvariant().Contains("istiklal3d") && ShouldShowTrack(track);
    }
    private void Awake()
    {
        // All collaborators are looked up on this GameObject and any may be missing; only coins,
        // gameOver and tutorial are fetched again later.
        game = GetComponent<GameManager>(); energy = GetComponent<KosanAdamV08EnergySystem>();
        coins = GetComponent<KosanAdamV085CoinSystem>(); difficulty = GetComponent<KosanAdamV09ObstacleDirector>();
        gameOver = GetComponent<KosanAdamV084GameOver>(); tutorial = GetComponent<KA10FirstRunTutorial>();
    }
    private void LateUpdate()
    {
        // GameManager is never fetched again, so without it this component does nothing.
        if (game == null) return;
        if (coins == null) coins = GetComponent<KosanAdamV085CoinSystem>();
        if (gameOver == null) gameOver = GetComponent<KosanAdamV084GameOver>();
        if (Time.unscaledTime >= nextDiscover || previousWidth != Screen.width || previousHeight != Screen.height)
        {
            // Discovery runs a full scene scan, so it is throttled to twice a second.
            nextDiscover = Time.unscaledTime + .5f; DiscoverCards();
            if (compactSettings && settingsCard != null) LayoutSettings();
            if (compactGameOver && resultCard != null) LayoutResults();
            previousWidth = Screen.width; previousHeight = Screen.height;
        }
        // Keeps each card at this layout on every frame it is visible, not only on discovery
        // ticks.
        if (compactSettings && settingsCard != null && settingsCard.gameObject.activeInHierarchy) LayoutSettings();
        if (compactGameOver && resultCard != null && resultCard.gameObject.activeInHierarchy) LayoutResults();
        if (!improvedGameHUD) return;
        // CreateHUD leaves hudCanvas null when there is no score text, so creation is retried
        // every frame until it succeeds.
        if (hudCanvas == null) CreateHUD(); if (hudCanvas == null) return;
        bool show = game.IsRunning;
        if (hudCanvas.activeSelf != show) hudCanvas.SetActive(show);
        if (!show)
        {
            // While the result screen is up, the old HUD stays hidden; otherwise its stored
            // visibility is restored.
            if (gameOver != null && gameOver.IsShowingResult) HideOldHud(); else RestoreOldHud();
            RestoreTutorialHint();
            return;
        }
        HideOldHud(); UpdateTutorialPanel();
        // At 0.08 s per refresh, the texts update at most about 12.5 times a second.
        if (Time.unscaledTime > nextRefresh) { nextRefresh = Time.unscaledTime + .08f; UpdateHUD(); }
        if (hudSafe != null && (lastSafeWidth != Screen.width || lastSafeHeight != Screen.height))
        {
            // The safe area is applied again only on a size change, followed by LayoutHUD for the
            // new orientation.
            KosanAdamV0941UI.ApplySafeArea(hudSafe);
            lastSafeWidth = Screen.width; lastSafeHeight = Screen.height; LayoutHUD();
        }
    }

    private void CreateHUD()
    {
        // The score text's font is reused for every label, so nothing is built without it.
        if (game == null || game.scoreText == null) return;
        hudCanvas = KosanAdamV0941UI.Root(null, "KA10_FinalRelease_HUD", 430, out hudSafe);
        // A non-interactable group that blocks no raycasts keeps the HUD from catching touches
        // meant for the game.
        var group = hudCanvas.AddComponent<CanvasGroup>(); group.interactable = false; group.blocksRaycasts = false;
        scoreLabel = Pill("Score", 56, KosanAdamV0941UI.Gold); coinLabel = Pill("Coin", 34, Color.white);
        speedLabel = Pill("Speed", 32, new Color(.3f,.92f,.95f)); energyLabel = Pill("Energy", 29, Color.white); obstaclesLabel = Pill("Obstacle", 29, Color.white);
        tutorialPanel = KosanAdamV0941UI.Box(hudSafe, "KA10_FinalTutorialPanel", "panel", new Color(.025f,.062f,.13f,.94f));
        var panelImage = tutorialPanel.GetComponent<UnityEngine.UI.Image>();
        if (panelImage != null) panelImage.raycastTarget = false;
        lessonTitle = KosanAdamV0941UI.Label(tutorialPanel.transform, "InstructionTitle", "", 47, KosanAdamV0941UI.Gold, .04f, .40f, .96f, .94f, game.scoreText.font);
        lessonDescription = KosanAdamV0941UI.Label(tutorialPanel.transform, "InstructionDetail", "", 31, Color.white, .03f, .06f, .97f, .44f, game.scoreText.font);
        foreach (var label in new[] { lessonTitle, lessonDescription })
        {
            // The shared settings let both texts shrink to 21 before the ellipsis cuts them.
            label.enableAutoSizing = true; label.fontSizeMin = 21f; label.fontStyle = FontStyles.Bold;
            label.alignment = TextAlignmentOptions.Center; label.overflowMode = TextOverflowModes.Ellipsis; label.raycastTarget = false;
        }
        lessonTitle.fontSizeMax = 47f; lessonDescription.fontSizeMax = 31f;
        // Built hidden; LateUpdate shows the canvas only while a run is active.
        tutorialPanel.SetActive(false); LayoutHUD(); hudCanvas.SetActive(false);
    }

    /// <summary>
    /// Builds a non-raycast box under hudSafe with a bold centred label inset 4% and 6% inside it,
    /// auto-sized between 17 and the given size. The label is returned, and LayoutHUD positions its
    /// parent box.
    /// </summary>
    private TextMeshProUGUI Pill(string name, float size, Color tint)
    {
        var box = KosanAdamV0941UI.Box(hudSafe, name + "Panel", "pill", new Color(.023f,.065f,.13f,.91f));
        var image = box.GetComponent<UnityEngine.UI.Image>(); if (image != null) image.raycastTarget = false;
        var label = KosanAdamV0941UI.Label(box.transform, "Text", "", size, tint, .04f, .06f, .96f, .94f, game.scoreText.font);
        label.fontStyle = FontStyles.Bold; label.alignment = TextAlignmentOptions.Center; label.enableAutoSizing = true;
        label.fontSizeMax = size; label.fontSizeMin = 17f; label.overflowMode = TextOverflowModes.Ellipsis; label.raycastTarget = false;
        return label;
    }
    /// <summary>
    /// Passes (a,b) and (c,d) as the two anchor corners with zero for the other two vectors; a null
    /// rect is ignored, so missing children are skipped.
    /// </summary>
    private static void Bounds(RectTransform rect, float a, float b, float c, float d)
    { if (rect != null) KosanAdamV0941UI.Anchors(rect, new Vector2(a,b), new Vector2(c,d), Vector2.zero, Vector2.zero); }
    private void LayoutHUD()
    {
        if (hudSafe == null || scoreLabel == null) return;
        // A square screen counts as portrait: two rows across the top, with score centred between
        // coin and speed, and a wide tutorial band below them.
        if (Screen.height >= Screen.width)
        {
            Bounds(scoreLabel.transform.parent as RectTransform, .34f, .933f, .66f, .989f);
            Bounds(coinLabel.transform.parent as RectTransform, .025f, .933f, .325f, .989f);
            Bounds(speedLabel.transform.parent as RectTransform, .675f, .933f, .975f, .989f);
            Bounds(energyLabel.transform.parent as RectTransform, .025f, .874f, .490f, .922f);
            Bounds(obstaclesLabel.transform.parent as RectTransform, .510f, .874f, .975f, .922f);
            Bounds(tutorialPanel != null ? tutorialPanel.transform as RectTransform : null, .05f, .715f, .95f, .845f);
        }
        else
        {
            // In landscape the rows are shorter, energy and obstacles sit at the outer edges and
            // the tutorial panel is a centred box.
            Bounds(scoreLabel.transform.parent as RectTransform, .37f, .895f, .63f, .985f);
            Bounds(coinLabel.transform.parent as RectTransform, .02f, .895f, .28f, .985f);
            Bounds(speedLabel.transform.parent as RectTransform, .72f, .895f, .98f, .985f);
            Bounds(energyLabel.transform.parent as RectTransform, .02f, .795f, .35f, .880f);
            Bounds(obstaclesLabel.transform.parent as RectTransform, .65f, .795f, .98f, .880f);
            Bounds(tutorialPanel != null ? tutorialPanel.transform as RectTransform : null, .31f, .590f, .69f, .760f);
        }
    }

    /// <summary>
    /// Stages 0 to 5 map to the six lessons, and stage 6 marks the end; the panel is hidden while
    /// the tutorial is missing or disabled.
    /// </summary>
    private void UpdateTutorialPanel()
    {
        if (tutorial == null) tutorial = GetComponent<KA10FirstRunTutorial>();
        if (tutorialPanel == null) return;
        if (tutorial == null || !tutorial.tutorialEnabled) { tutorialPanel.SetActive(false); return; }
        bool active = tutorial.IsTutorialActive; int stage = tutorial.CurrentStage;
        if (active || stage == 6)
        {
            // While this panel is showing lessons, the tutorial's own hint is switched off; the
            // original is stored once and restored later.
            if (!tutorialHintSaved) { originalTutorialHint = tutorial.showTutorialHint; tutorialHintSaved = true; tutorial.showTutorialHint = false; }
        }
        if (stage != lastTutorialStage)
        {
            lastTutorialStage = stage;
            // Reaching stage 6 at t=100 keeps the closing message up until t=102.
            if (stage == 6) tutorialEndAt = Time.unscaledTime + 2f;
        }
        bool transientMessage = !active && stage == 6 && Time.unscaledTime < tutorialEndAt;
        bool show = active || transientMessage;
        if (tutorialPanel.activeSelf != show) tutorialPanel.SetActive(show);
        if (!show) return;
        if (transientMessage)
        {
            lessonTitle.text = "OYUN BAŞLADI!"; lessonDescription.text = "İstiklal'de koşmaya devam et"; return;
        }
        string[] titles = { "SOLA KAYDIR", "SAĞA KAYDIR", "ZIPLA", "AŞAĞI KAYDIR · KAY", "ALTINLARI TOPLA", "YUKARI KAYDIR · HIZLAN" };
        string[] details = { "Sol şeride geç · PC: Sol ok", "Sağ şeride dön · PC: Sağ ok", "Ekrana kısa dokun · PC: Space", "Engelin altından kay · PC: S / Aşağı ok", "Ortadaki altınları topla", "Yukarı kaydır · PC: W / Yukarı ok" };
        // e.g. stage 2 gives titles[2] followed by "   3/6". Stages outside 0 to 5 leave the last
        // text unchanged.
        if (stage >= 0 && stage < titles.Length) { lessonTitle.text = titles[stage] + "   " + (stage + 1) + "/6"; lessonDescription.text = details[stage]; }
    }
    private void RestoreTutorialHint()
    {
        // Does nothing unless a hint was stored; clearing lastTutorialStage makes the next run
        // read its stage as new.
        if (!tutorialHintSaved) return;
        if (tutorial != null) tutorial.showTutorialHint = originalTutorialHint;
        tutorialHintSaved = false; lastTutorialStage = -1;
    }

    private void UpdateHUD()
    {
        // Missing systems fall back to zeros, a level of 1 and a capacity of 5, so the labels
        // never read a null.
        int coinValue = coins != null ? coins.PickedCount : 0;
        // N0 adds the current culture's digit grouping, with no decimals.
        scoreLabel.text = game.CurrentScore.ToString("N0");
        coinLabel.text = "ALTIN  " + coinValue;
        // Boost time is rounded up, so 2.1 s left shows as 3.
        speedLabel.text = (energy != null && energy.IsBoosting) ? "TURBO  " + Mathf.CeilToInt(energy.BoostRemaining) + " sn" : "HIZ  x" + GameManager.WorldSpeedMultiplier.ToString("F1");
        // Capacity is at least 1 even when the energy system reports less.
        int value = energy != null ? energy.Energy : 0; int capacity = energy != null ? Mathf.Max(1, energy.energyCapacity) : 5;
        int level = difficulty != null ? Mathf.Max(1, difficulty.Level) : 1;
        energyLabel.text = "SEVİYE " + level + "   ENERJİ " + value + "/" + capacity;
        obstaclesLabel.text = "GEÇİLEN ENGEL  " + (energy != null ? energy.PassedObstacles : 0);
    }

    private void HideOldHud()
    {
        // Visibility is stored once per hide/restore cycle, before anything is turned off.
        // Otherwise a later call would record the hidden state.
        if (!oldCaptured)
        {
            previousScore = game.scoreText; oldScoreVisible = previousScore != null && previousScore.gameObject.activeSelf;
            // The coin counter is looked up as a sibling of the score text by name.
            if (previousScore != null) { Transform found = previousScore.transform.parent.Find("V085_AltinSayaci"); if (found != null) previousCoin = found.GetComponent<TMP_Text>(); }
            oldCoinVisible = previousCoin != null && previousCoin.gameObject.activeSelf;
            oldEnergyVisible = energy != null && energy.hudRoot != null && energy.hudRoot.activeSelf;
            oldCaptured = true;
        }
        // Each call turns off again any of these that has become active.
        if (previousScore != null && previousScore.gameObject.activeSelf) previousScore.gameObject.SetActive(false);
        if (previousCoin != null && previousCoin.gameObject.activeSelf) previousCoin.gameObject.SetActive(false);
        if (energy != null && energy.hudRoot != null && energy.hudRoot.activeSelf) energy.hudRoot.SetActive(false);
    }
    private void RestoreOldHud()
    {
        // After restoring, the flag is cleared so the next hide records the then-current state.
        if (!oldCaptured) return;
        if (previousScore != null) previousScore.gameObject.SetActive(oldScoreVisible);
        if (previousCoin != null) previousCoin.gameObject.SetActive(oldCoinVisible);
        if (energy != null && energy.hudRoot != null) energy.hudRoot.SetActive(oldEnergyVisible);
        oldCaptured = false;
    }

    private void DiscoverCards()
    {
        // Inactive objects are included, so cards are found before they open. A card is known by
        // its name plus a required child. When several match, the last one enumerated wins, in no
        // set order. A card already found is kept when none matches.
        foreach (RectTransform obj in Object.FindObjectsByType<RectTransform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (obj == null) continue;
            if (obj.name == "PremiumResultCard" && obj.Find("Replay") != null) resultCard = obj;
            else if (obj.name == "SettingsCard" && obj.Find("MusicSlider") != null) settingsCard = obj;
        }
    }
    /// <summary>
    /// Find with a plain name looks only among direct children.
    /// </summary>
    private static RectTransform Child(RectTransform root, string id) { return root != null ? root.Find(id) as RectTransform : null; }
    private static void Place(RectTransform r, float x, float y, float w, float h) { if (r != null) KosanAdamV0941UI.Place(r, x, y, w, h); }
    /// <summary>
    /// The lower bound is half the size but not below 16: 30 gives 16, 50 gives 25 and 100 gives
    /// 50.
    /// </summary>
    private static void FontSize(RectTransform r, float size)
    {
        TextMeshProUGUI text = r != null ? r.GetComponent<TextMeshProUGUI>() : null; if (text == null) return;
        text.enableAutoSizing = true; text.fontSizeMax = size; text.fontSizeMin = Mathf.Max(16f, size * .50f);
    }
    private void LayoutSettings()
    {
        if (settingsCard == null) return; RectTransform parent = settingsCard.parent as RectTransform; if (parent == null) return;
        bool p = Screen.height >= Screen.width;
        // Parent sizes are floored at 340×550 so the card keeps a workable size on tiny parents.
        float w = Mathf.Max(340f, parent.rect.width), h = Mathf.Max(550f, parent.rect.height);
        // e.g. a 1080×1920 portrait parent gives cw = min(850, 972) = 850 and ch = min(820,
        // 1113.6) = 820. A 1920×1080 one gives 930×720.
        float cw = Mathf.Min(p ? 850f : 930f, w * (p ? .90f : .67f));
        float ch = Mathf.Min(p ? 820f : 720f, h * (p ? .58f : .80f));
        Place(settingsCard, .5f, .5f, cw, ch);
        Bounds(Child(settingsCard, "Title"), .10f, .82f, .90f, .955f);
        Bounds(Child(settingsCard, "MusicLabel"), .09f, .660f, .72f, .760f); Bounds(Child(settingsCard, "MusicPercent"), .74f, .660f, .94f, .760f);
        Bounds(Child(settingsCard, "MusicSlider"), .12f, .540f, .88f, .625f);
        Bounds(Child(settingsCard, "FXLabel"), .09f, .390f, .72f, .490f); Bounds(Child(settingsCard, "FXPercent"), .74f, .390f, .94f, .490f);
        Bounds(Child(settingsCard, "EffectsSlider"), .12f, .275f, .88f, .365f);
        Bounds(Child(settingsCard, "RA_TutorialReplayButton"), .24f, .158f, .76f, .240f);
        // The Done button's height follows the card but never drops below 55, e.g. 820 × .115 ≈
        // 94.
        Place(Child(settingsCard, "Done"), .5f, .086f, cw * .75f, Mathf.Max(55f, ch * .115f));
        FontSize(Child(settingsCard, "Title"), 50f); FontSize(Child(settingsCard, "MusicLabel"), 34f); FontSize(Child(settingsCard, "FXLabel"), 34f);
        FontSize(Child(settingsCard, "MusicPercent"), 30f); FontSize(Child(settingsCard, "FXPercent"), 30f);
    }
    private void LayoutResults()
    {
        if (resultCard == null) return; RectTransform parent = resultCard.parent as RectTransform; if (parent == null) return;
        bool p = Screen.height >= Screen.width;
        // e.g. a 1080×1920 portrait parent gives cw = min(920, 1026) = 920 and ch = min(1230,
        // 1497.6) = 1230.
        float w = Mathf.Max(340f, parent.rect.width), h = Mathf.Max(500f, parent.rect.height);
        float cw = Mathf.Min(p ? 920f : 1440f, w * (p ? .95f : .87f));
        float ch = Mathf.Min(p ? 1230f : 850f, h * (p ? .78f : .88f));
        Place(resultCard, .5f, .5f, cw, ch);
        // Portrait stacks everything in one column, with the stats as a pair and the buttons
        // shrinking in width down the card.
        if (p)
        {
            Bounds(Child(resultCard, "Heading"), .07f, .885f, .93f, .970f); Bounds(Child(resultCard, "Subheading"), .07f, .805f, .93f, .872f);
            Bounds(Child(resultCard, "ScoreTitle"), .14f, .765f, .86f, .815f); Bounds(Child(resultCard, "FinalScore"), .07f, .645f, .93f, .768f);
            Place(Child(resultCard, "Stat_GEÇİLEN ENGEL"), .27f, .573f, cw * .43f, ch * .105f); Place(Child(resultCard, "Stat_EN İYİ PUAN"), .73f, .573f, cw * .43f, ch * .105f);
            Place(Child(resultCard, "CoinStat"), .5f, .451f, cw * .88f, ch * .093f); Place(Child(resultCard, "Replay"), .5f, .347f, cw * .84f, ch * .095f);
            Place(Child(resultCard, "RA_EgitimleBasla"), .5f, .245f, cw * .79f, ch * .084f); Place(Child(resultCard, "Settings"), .5f, .151f, cw * .75f, ch * .082f); Place(Child(resultCard, "Close"), .5f, .058f, cw * .69f, ch * .079f);
            // The larger score font is set only in portrait; landscape leaves FinalScore's font as
            // it is.
            FontSize(Child(resultCard, "FinalScore"), 100f);
        }
        else
        {
            // Landscape uses two columns: headings, score and stats on the left, and the buttons
            // stacked at x .76 on the right.
            Bounds(Child(resultCard, "Heading"), .06f, .84f, .96f, .96f); Bounds(Child(resultCard, "Subheading"), .53f, .765f, .94f, .845f);
            Bounds(Child(resultCard, "ScoreTitle"), .08f, .690f, .49f, .790f); Bounds(Child(resultCard, "FinalScore"), .06f, .490f, .49f, .720f);
            Place(Child(resultCard, "Stat_GEÇİLEN ENGEL"), .165f, .390f, cw * .225f, ch * .14f); Place(Child(resultCard, "Stat_EN İYİ PUAN"), .420f, .390f, cw * .225f, ch * .14f);
            Place(Child(resultCard, "CoinStat"), .295f, .170f, cw * .48f, ch * .14f); Place(Child(resultCard, "Replay"), .76f, .660f, cw * .35f, ch * .15f);
            Place(Child(resultCard, "RA_EgitimleBasla"), .76f, .470f, cw * .35f, ch * .13f); Place(Child(resultCard, "Settings"), .76f, .290f, cw * .35f, ch * .125f); Place(Child(resultCard, "Close"), .76f, .115f, cw * .33f, ch * .115f);
        }
    }
    /// <summary>
    /// LateUpdate stops while disabled, so the old HUD and the hint are restored here and the
    /// separate HUD canvas is hidden.
    /// </summary>
    private void OnDisable() { RestoreOldHud(); RestoreTutorialHint(); if (hudCanvas != null) hudCanvas.SetActive(false); }
    /// <summary>
    /// The HUD canvas is a separate object made in CreateHUD, so it is destroyed here along with
    /// restoring the old HUD and the hint.
    /// </summary>
    private void OnDestroy() { RestoreOldHud(); RestoreTutorialHint(); if (hudCanvas != null) Destroy(hudCanvas); }
}
