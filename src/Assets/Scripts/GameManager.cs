/*
 * Runs one endless-runner round and the app lifecycle around it. From the menu idle pose,
 * GameStart turns the runner, waits for prewarming and any pause, then starts running, scoring and
 * obstacle spawning. Spawning goes to a rescue director or to the built-in spawn coroutine, and
 * EndRun hands the totals to a game-over component. A pause layer freezes time and audio when the
 * app loses focus or goes to the background, and it reloads the scene asynchronously from the
 * result screen. A once-per-process startup gate covers the screen, fetches and validates a
 * version manifest and waits for rendered camera frames; GameStart stays blocked until that gate
 * allows play. Static fields carry the owner, load timing and gate state across scene reloads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Networking;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Default obstacle prefab, used whenever the catalog is off or returns no prefab; its Obstacle
    /// speed also sets the reference speed passed to the spawn director.
    /// </summary>
    public GameObject obstacle;
    public Transform spawnPoint;
    public TextMeshProUGUI scoreText;
    public GameObject playButton;
    public GameObject player;
    public float runFacingY = 180f;
    /// <summary>
    /// X scale forced onto every spawned obstacle, whatever prefab was chosen.
    /// </summary>
    public float obstacleWidth = 1.2f;
    public float boostMultiplier = 1.6f;
    /// <summary>
    /// Clamped to at least 0.05 seconds in TurnAndStart, so zero or negative values still give a
    /// short turn.
    /// </summary>
    public float turnDuration = 0.5f;
    public float introFacingY = 180f;

    /// <summary>
    /// Starts at 2 and is replaced by the runner's own lane spacing in Start; it drives lane
    /// offsets, ground width and the values handed to the coin and rescue systems.
    /// </summary>
    private float laneSpacing = 2f;
    private KA10FirstRunTutorial v992Tutorial;
    /// <summary>
    /// While true, Update returns before energy, world speed and animator speed are touched, so the
    /// world holds at the speed set when the countdown began.
    /// </summary>
    private bool v992Countdown;
    private int score;
    private PlayerController runner;
    private KosanAdamV08EnergySystem energySystem;
    private KosanAdamV085CoinSystem coinSystem;
    private KosanAdamV09ObstacleDirector spawnDirector;
    private KosanAdamV092BObstacleCatalog streetObstacleCatalog;
    private KosanAdamV093RescueDirector rescueDirector;
    private int collectedCoins;
    private int coinPoints;
    private Transform runnerVisual;
    private Animator runnerAnimator;
    private Vector3 visualBaseLocalPosition;
    /// <summary>
    /// True from a successful GameStart until TurnAndStart finishes; running then takes over until
    /// EndRun. In the menu both are false, and Rc4Suspend only pauses when one of them is set.
    /// </summary>
    private bool starting;
    private bool running;

    public bool IsRunning => running;
    public bool V992IsStarting => starting;
    /// <summary>
    /// While the tutorial is active, ScoreUp and RegisterCoin ignore input, so practice laps never
    /// add to score.
    /// </summary>
    bool V992Practice => v992Tutorial != null && v992Tutorial.IsTutorialActive;

    /// <summary>
    /// Turning the countdown on snaps world speed to the energy system's normal multiplier (at
    /// least 1) or to 1, resets animation speed and stops the runner. Turning it off only resumes
    /// the runner; Update then ramps speed again from the snapped value.
    /// </summary>
    public void V992SetTutorialCountdown(bool value)
    {
        v992Countdown = value;
        if (value)
        {
            WorldSpeedMultiplier = energySystem != null && energySystem.enabled
                ? Mathf.Max(1f, energySystem.normalSpeedMultiplier)
                : 1f;
            if (runnerAnimator != null) runnerAnimator.speed = 1f;
        }
        if (runner != null && running) runner.SetRunning(!value);
    }

    /// <summary>
    /// Discards everything gathered during practice and restarts energy at full. CancelInvoke
    /// before InvokeRepeating keeps two score timers from ticking at once, which would double the
    /// per-second score.
    /// </summary>
    public void V992BeginScoredRunAfterTutorial()
    {
        if (!running) return;
        score = 0;
        collectedCoins = 0;
        coinPoints = 0;
        if (scoreText != null) scoreText.text = "0";
        if (coinSystem != null) coinSystem.V992ResetPracticeCounters();
        if (energySystem != null && energySystem.enabled)
        {
            energySystem.BeginRun(this);
            energySystem.KA10_FillEnergy(true);
        }
        V992SetTutorialCountdown(false);
        CancelInvoke(nameof(ScoreUp));
        InvokeRepeating(nameof(ScoreUp), 2f, 1f);
    }
    public int CurrentScore => score;
    /// <summary>
    /// Static so other components can read it without a reference; Awake and OnDestroy put it back
    /// to 1 so no scene inherits a boosted speed.
    /// </summary>
    public static float WorldSpeedMultiplier { get; private set; } = 1f;
    /// <summary>
    /// Animator parameter and state hashes are computed once and shared by all instances.
    /// </summary>
    private static readonly int StartRunTrigger = Animator.StringToHash("StartRun");
    private static readonly int JumpTrigger = Animator.StringToHash("Jump");
    private static readonly int IsAirborneFlag = Animator.StringToHash("IsAirborne");
    private static readonly int IntroIdleState = Animator.StringToHash("Base Layer.Intro_Idle");

    /// <summary>
    /// Set by the latest Awake; every static Rc4 property reads through it and falls back to plain
    /// values when it is null.
    /// </summary>
    private static GameManager rc4Owner;
    /// <summary>
    /// -1 means no load is pending. Rc4LoadScene stamps the start time, and the Start of the next
    /// scene's manager turns it into rc4LastLoadSeconds and resets it.
    /// </summary>
    private static double rc4LoadStarted = -1d;
    private static float rc4LastLoadSeconds = -1f;
    private static int rc4LoadCount;

    /// <summary>
    /// rc4Background and rc4FocusLost mirror the OS state and block Continue and scene loading;
    /// rc4Transition marks an in-flight load; rc4LoadFailed keeps the failure dialog dismissible.
    /// </summary>
    private bool rc4Ready, rc4Paused, rc4Background, rc4FocusLost, rc4Transition, rc4LoadFailed;
    private float rc4PriorScale, rc4PauseAt, rc4PausedTotal;
    private bool rc4PriorAudio;
    /// <summary>
    /// Frame on which play resumed; Update skips that frame and Rc4Delta reports zero for it, so
    /// the long real-time gap of the pause is not applied as one step.
    /// </summary>
    private int rc4ResumeFrame = -1;
    /// <summary>
    /// Animators that ran on unscaled time would keep moving at timeScale 0, so suspension moves
    /// them to Normal and records them here for restoring.
    /// </summary>
    private readonly List<Animator> rc4UnscaledAnimators = new List<Animator>();

    private GameObject rc4Overlay;
    private RectTransform rc4Safe, rc4Card;
    private Image rc4Scrim;
    private TMP_Text rc4Title, rc4Detail;
    private Button rc4Continue;
    private const float Rc4LoadingNoticeDelay = 0.45f;
    private static readonly Color Rc4ScrimColor = new Color(0.015f, 0.025f, 0.055f, 0.82f);

    public static bool Rc4Paused => rc4Owner != null && rc4Owner.rc4Paused;
    /// <summary>
    /// While paused the clock stands at the pause instant; afterwards all paused time is
    /// subtracted. Paused at 10 s and resumed at 15 s, it reads 15 at real time 20.
    /// </summary>
    public static float Rc4Clock => rc4Owner == null ? Time.unscaledTime : (rc4Owner.rc4Paused ? rc4Owner.rc4PauseAt : Time.unscaledTime) - rc4Owner.rc4PausedTotal;
    public static float Rc4Delta => Rc4Paused || (rc4Owner != null && rc4Owner.rc4ResumeFrame == Time.frameCount) ? 0f : Time.unscaledDeltaTime;
    /// <summary>
    /// The checks run in a fixed order, so a load in progress is reported ahead of a pause, and a
    /// pause ahead of a retained load failure.
    /// </summary>
    public static string Rc4Status => rc4Owner == null ? "Inactive" : rc4Owner.rc4Transition ? "Loading scene" : rc4Owner.rc4Paused ? "Paused / awaiting resume" : rc4Owner.rc4LoadFailed ? "Load failed / result retained" : "Ready";
    public static float Rc4LastLoadSeconds => rc4LastLoadSeconds;
    public static int Rc4LoadCount => rc4LoadCount;

    /// <summary>
    /// Runs before the first scene loads, so statics left by an earlier play session in the same
    /// domain start clean, including the startup gate, which would otherwise stay decided.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Rc4ResetStatics()
    {
        rc4Owner = null; rc4LoadStarted = -1d; rc4LastLoadSeconds = -1f; rc4LoadCount = 0;
        rc5Gate = Rc5Unchecked; rc5VersionStatus = null; rc5SelectedUpdateUrl = null;
    }

    /// <summary>
    /// Builds the pause dialog once and leaves it hidden; repeat calls return at once, which lets
    /// Rc4Show and Rc4BlockTransitionInput call it freely.
    /// </summary>
    void Rc4BuildOverlay()
    {
        if (rc4Overlay != null) return;
        rc4Overlay = KosanAdamV0941UI.Root(null, "RA_RC4_Lifecycle", 6000, out rc4Safe);
        rc4Scrim = KosanAdamV0941UI.ScreenScrim(rc4Safe, Rc4ScrimColor).GetComponent<Image>();
        GameObject card = KosanAdamV0941UI.Box(rc4Safe, "Card", "panel", Color.white);
        rc4Card = card.GetComponent<RectTransform>();
        // Reuses the score label's font when there is one; otherwise null is passed through.
        TMP_FontAsset font = scoreText != null ? scoreText.font : null;
        rc4Title = KosanAdamV0941UI.Label(card.transform, "Title", "OYUN DURAKLATILDI", 54f, KosanAdamV0941UI.Gold, 0.06f, 0.6f, 0.94f, 0.92f, font);
        rc4Detail = KosanAdamV0941UI.Label(card.transform, "Detail", "Hazır olduğunda devam et.", 34f, Color.white, 0.06f, 0.32f, 0.94f, 0.6f, font);
        rc4Continue = KosanAdamV0941UI.Button(card.transform, "Continue", "button_gold", Color.white, "DEVAM ET", 40f, new Color(0.07f,0.11f,0.18f), font, Rc4ContinueAction);
        KosanAdamV0941UI.Anchors(rc4Continue.GetComponent<RectTransform>(), new Vector2(.12f,.07f), new Vector2(.88f,.29f), Vector2.zero, Vector2.zero);
        rc4Overlay.SetActive(false);
    }
    /// <summary>
    /// Skipped while hidden or while the screen or safe area reports a zero size. The card spans x
    /// 0.28 to 0.72 and y 0.26 to 0.74 in landscape, and x 0.08 to 0.92 and y 0.34 to 0.66 in
    /// portrait.
    /// </summary>
    void Rc4Layout()
    {
        if (rc4Overlay == null || !rc4Overlay.activeSelf) return;
        if (Screen.width <= 0 || Screen.height <= 0 || Screen.safeArea.width <= 0 || Screen.safeArea.height <= 0) return;
        KosanAdamV0941UI.ApplySafeArea(rc4Safe);
        bool land = Screen.width > Screen.height;
        KosanAdamV0941UI.Anchors(rc4Card, new Vector2(land?.28f:.08f, land?.26f:.34f), new Vector2(land?.72f:.92f, land?.74f:.66f), Vector2.zero, Vector2.zero);
    }
    /// <summary>
    /// Restores the scrim colour that Rc4BlockTransitionInput may have cleared, binds all three
    /// texts through the language layer and shows the button only when action is true. Clearing the
    /// selected UI object keeps a stale selection from reacting to submit input.
    /// </summary>
    void Rc4Show(string title, string detail, bool action)
    { Rc4BuildOverlay(); rc4Scrim.color=Rc4ScrimColor; rc4Card.gameObject.SetActive(true); RA100Language.Bind(rc4Title, title); RA100Language.Bind(rc4Detail, detail); RA100Language.Bind(rc4Continue.GetComponentInChildren<TMP_Text>(), "DEVAM ET"); rc4Continue.gameObject.SetActive(action); rc4Overlay.SetActive(true); Rc4Layout(); var es=EventSystem.current; if(es!=null) es.SetSelectedGameObject(null); }
    /// <summary>
    /// Shows the overlay with the card hidden and a transparent scrim, so nothing is visible during
    /// a scene load while the overlay stays up to block input, as Update's comment describes.
    /// </summary>
    void Rc4BlockTransitionInput()
    { Rc4BuildOverlay(); rc4Card.gameObject.SetActive(false); rc4Scrim.color=Color.clear; rc4Overlay.SetActive(true); Rc4Layout(); var es=EventSystem.current; if(es!=null) es.SetSelectedGameObject(null); }

    /// <summary>
    /// Only entering the background suspends; coming back just clears the flag, and the player must
    /// still press Continue to resume.
    /// </summary>
    void OnApplicationPause(bool paused) { rc4Background = paused; if (paused) Rc4Suspend(); }
    void OnApplicationFocus(bool focused)
    {
        // Leaving an unfocused Unity Editor is programmatic and often momentary; real
        // players cannot be the source of that Editor focus pair.  Device platforms keep
        // the deliberate App Pause / OS-focus lifecycle behavior.
        if (Application.isEditor) return;
        // The flag is kept even when Rc4Suspend declines, so Continue and scene loading still wait
        // for focus to return.
        rc4FocusLost = !focused;
        if (!focused) Rc4Suspend();
    }
    /// <summary>
    /// Manual trigger that works only in the Editor, because OnApplicationFocus returns early
    /// there.
    /// </summary>
    public void Rc4TestPause() { if (Application.isEditor) Rc4Suspend(); }
    /// <summary>
    /// Pauses only after Start has finished, when this is the current owner, nothing is paused or
    /// loading, and a run or its start sequence is under way. The prior timeScale and audio pause
    /// state are recorded before being overridden, so resuming restores exactly those values.
    /// </summary>
    void Rc4Suspend()
    {
        if (!rc4Ready || rc4Paused || rc4Transition || rc4Owner != this || !Application.isPlaying) return;
        if (!running && !starting) return;
        rc4Paused = true; rc4PauseAt = Time.unscaledTime; rc4PriorScale = Time.timeScale; rc4PriorAudio = AudioListener.pause;
        AudioListener.pause = true; Time.timeScale = 0f;
        if (runner != null) runner.Rc4ClearInput();
        rc4UnscaledAnimators.Clear();
        // Searches only active animators in this manager's scene and changes only those that used
        // unscaled time; the rest already freeze at timeScale 0.
        var roots = FindObjectsByType<Animator>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        for (int i = 0; i < roots.Length; i++)
        {
            Animator a = roots[i];
            if (a != null && a.gameObject.scene == gameObject.scene && a.updateMode == AnimatorUpdateMode.UnscaledTime)
            { rc4UnscaledAnimators.Add(a); a.updateMode = AnimatorUpdateMode.Normal; }
        }
        // Writes stored preferences now, before the OS may end a backgrounded app.
        PlayerPrefs.Save();
        Rc4Show("OYUN DURAKLATILDI", "Hazır olduğunda devam et.", true);
    }
    /// <summary>
    /// The order of checks matters. Nothing responds while loading or without focus. A required
    /// update only opens its validated URL and never closes the dialog. A load failure outside a
    /// pause just dismisses. Only a real pause resumes.
    /// </summary>
    void Rc4ContinueAction()
    {
        if (rc4Transition || rc4Background || rc4FocusLost) return;
        if (rc5Gate == Rc5RequiredUpdate) { if (Rc5ValidUpdateUrl(rc5SelectedUpdateUrl)) Application.OpenURL(rc5SelectedUpdateUrl); return; }
        if (rc4LoadFailed && !rc4Paused) { rc4LoadFailed = false; rc4Overlay.SetActive(false); return; }
        if (!rc4Paused) return;
        // Max(0, ...) keeps a clock step backwards from lowering the accumulated total.
        rc4PausedTotal += Mathf.Max(0f, Time.unscaledTime - rc4PauseAt); rc4ResumeFrame = Time.frameCount; rc4Paused = false; rc4LoadFailed = false;
        Time.timeScale = rc4PriorScale; AudioListener.pause = rc4PriorAudio;
        // Restores only the animators still on Normal, so one that something else changed during
        // the pause is left as it is.
        foreach (Animator a in rc4UnscaledAnimators) if (a != null && a.updateMode == AnimatorUpdateMode.Normal) a.updateMode = AnimatorUpdateMode.UnscaledTime;
        rc4UnscaledAnimators.Clear();
        if (runner != null) runner.Rc4ClearInput();
        rc4Overlay.SetActive(false);
    }
    /// <summary>
    /// Works only while the result screen is showing and nothing is paused or loading. It returns
    /// true once the load coroutine starts, not when the load completes. A scene missing from the
    /// build list shows the failure dialog and returns false.
    /// </summary>
    public bool Rc4ReloadResult(bool autoReplay, bool tutorialReplay = false)
    {
        var go = GetComponent<KosanAdamV084GameOver>();
        if (rc4Paused || rc4Transition || go == null || !go.IsShowingResult) return false;
        Scene scene = gameObject.scene;
        if (!scene.IsValid() || scene.buildIndex < 0 || !Application.CanStreamedLevelBeLoaded(scene.buildIndex))
        { Rc4ShowLoadFailure("Current scene is not present in the build scene list."); return false; }
        rc4Transition = true; rc4LoadFailed = false; Rc4BlockTransitionInput();
        StartCoroutine(Rc4LoadScene(scene.buildIndex, autoReplay, tutorialReplay));
        return true;
    }
    /// <summary>
    /// Holds the load while the app is backgrounded or unfocused, then stamps the static start time
    /// that the next scene's Start reads. Replay requests are queued only after the async operation
    /// exists, so a failed call leaves them unset.
    /// </summary>
    IEnumerator Rc4LoadScene(int buildIndex, bool autoReplay, bool tutorialReplay)
    {
        while (rc4Background || rc4FocusLost) yield return null;
        rc4LoadStarted = Time.realtimeSinceStartupAsDouble;
        double noticeAt = rc4LoadStarted + Rc4LoadingNoticeDelay;
        AsyncOperation op = null;
        try { op = SceneManager.LoadSceneAsync(buildIndex, LoadSceneMode.Single); }
        catch (System.Exception e) { Rc4ShowLoadFailure(e.Message); }
        // When the catch block already showed the failure, rc4LoadFailed is set and the dialog is
        // not raised a second time.
        if (op == null) { if (!rc4LoadFailed) Rc4ShowLoadFailure("LoadSceneAsync returned null."); yield break; }
        if (tutorialReplay) KA10FirstRunTutorial.RequestReplayNextRun();
        KosanAdamV0935AutoReplay.Rc4SetQueuedReplay(autoReplay);
        bool noticeShown = false;
        while (!op.isDone)
        {
            // The loading notice appears only after 0.45 s and only while progress is below 0.9,
            // so a fast load shows no dialog at all.
            if (!noticeShown && Time.realtimeSinceStartupAsDouble >= noticeAt && op.progress < .9f && !rc4Background && !rc4FocusLost)
            { Rc4Show("OYUN YÜKLENİYOR", "Lütfen bekle.", false); noticeShown = true; }
            yield return null;
        }
    }
    /// <summary>
    /// Clears rc4Transition so the player can try again and cancels any queued auto replay. The
    /// dialog's button then goes through the rc4LoadFailed branch of Rc4ContinueAction, which hides
    /// it.
    /// </summary>
    void Rc4ShowLoadFailure(string reason)
    {
        rc4Transition = false; rc4LoadFailed = true; KosanAdamV0935AutoReplay.Rc4SetQueuedReplay(false);
        rc4LoadStarted = -1d;
        Debug.LogError("[RC4] Scene transition failed: " + reason, this);
        Rc4Show("YÜKLEME BAŞARISIZ", "Tekrar deneyebilirsin.", true);
    }

    /// <summary>
    /// Takes over as the static owner and sets timeScale back to 1, so a scene loaded after a
    /// frozen one starts at normal speed.
    /// </summary>
    void Awake()
    {
        rc4Owner = this;
        WorldSpeedMultiplier = 1f;
        Time.timeScale = 1f;
    }

    void Start()
    {
        // Returning here leaves rc4Ready false, so this manager never suspends and never starts
        // the startup check.
        if (player == null) { Debug.LogError("Kosan Adam V0.5: GameManager > Player bos!", this); return; }
        player.SetActive(true);
        v992Tutorial = GetComponent<KA10FirstRunTutorial>();
        energySystem = GetComponent<KosanAdamV08EnergySystem>();
        if (energySystem != null && energySystem.enabled) energySystem.ResetForMenu(this);
        coinSystem = GetComponent<KosanAdamV085CoinSystem>();
        // Coin system and spawn director are added when missing, so they exist once Start gets
        // past the player check. Energy, catalog and rescue director stay optional and are
        // null-checked at every use.
        if (coinSystem == null) coinSystem = gameObject.AddComponent<KosanAdamV085CoinSystem>();
        coinSystem.Initialize(this, player.transform, scoreText);
        collectedCoins = 0; coinPoints = 0;
        spawnDirector = GetComponent<KosanAdamV09ObstacleDirector>();
        if (spawnDirector == null) spawnDirector = gameObject.AddComponent<KosanAdamV09ObstacleDirector>();
        streetObstacleCatalog = GetComponent<KosanAdamV092BObstacleCatalog>();
        rescueDirector = GetComponent<KosanAdamV093RescueDirector>();
        runner = player.GetComponent<PlayerController>();
        if (runner != null) { laneSpacing = runner.laneSpacing; runner.SetRunning(false); }

        // The first enabled, active animator with a controller is used, so the character currently
        // shown is the one that gets animated.
        runnerAnimator = SelectActiveCharacterAnimator(player);
        if (runnerAnimator != null)
        {
            runnerVisual = runnerAnimator.transform;
            visualBaseLocalPosition = runnerVisual.localPosition;
            // Root motion is off so clips never move the transform; the idle bob and the turn are
            // driven from code relative to the stored local position.
            runnerAnimator.applyRootMotion = false;
            runnerAnimator.speed = 1f;
            runnerAnimator.ResetTrigger(StartRunTrigger);
            runnerAnimator.ResetTrigger(JumpTrigger);
            runnerAnimator.SetBool(IsAirborneFlag, false);
            if (runnerAnimator.HasState(0, IntroIdleState))
                runnerAnimator.Play(IntroIdleState, 0, 0f);
            else
                Debug.LogWarning("Kosan Adam V0.5: Intro_Idle bulunamadi. 'Kosan Adam > V0.5 - Animator Duzeltmelerini Kur' menusu bir kez calistirilmali.", this);
            // Faces the intro direction at once, before the idle sway in Update starts oscillating
            // around it.
            runnerVisual.localRotation = Quaternion.Euler(0f, introFacingY, 0f);
        }

        GameObject ground = GameObject.FindGameObjectWithTag("Ground");
        if (ground != null)
        {
            Vector3 scale = ground.transform.localScale;
            // Wide enough for three lanes plus a margin: with lane spacing 2 the ground's x scale
            // becomes 7.
            scale.x = 3f * laneSpacing + 1f;
            ground.transform.localScale = scale;
        }

        if (playButton != null)
        {
            playButton.SetActive(true);
            RectTransform rt = playButton.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchorMin = new Vector2(0.5f, 0.16f);
                rt.anchorMax = new Vector2(0.5f, 0.16f);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = Vector2.zero;
                // The play button is pinned at 16% of screen height and drawn at 60% size.
                rt.localScale = Vector3.one * 0.6f;
            }
        }

        if (scoreText != null)
        {
            scoreText.text = "0";
            scoreText.fontSize = 72f;
            RectTransform rt = scoreText.rectTransform;
            rt.anchorMin = new Vector2(0.5f, 1f);
            rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // The score sits centred at the top, 18 units below the edge.
            rt.anchoredPosition = new Vector2(0f, -18f);
            rt.sizeDelta = new Vector2(380f, 100f);
            scoreText.alignment = TextAlignmentOptions.Top;
        }
        // The overlay is built and rc4Ready set only here, so no suspension can happen before
        // Start has run.
        Rc4BuildOverlay();
        rc4Ready = true;
        RA910Quality.Rc5RefreshBuildingLod();
        // rc5Gate is static, so scene reloads skip the check once it has begun or finished in this
        // process.
        if (rc5Gate == Rc5Unchecked)
        {
            StartCoroutine(Rc5CheckAtStartup());
        }
        // Non-negative only when the previous scene started a load through Rc4LoadScene; this
        // records how long that load took and counts it.
        if (rc4LoadStarted >= 0d) { rc4LastLoadSeconds = (float)(Time.realtimeSinceStartupAsDouble - rc4LoadStarted); rc4LoadStarted = -1d; rc4LoadCount++; }
        // Headless/Editor fixtures may legitimately have no OS focus.  A real app launch
        // normally reports focus here; mobile App Pause/Focus callbacks still own suspension.
        if (!Application.isEditor && !Application.isFocused) rc4FocusLost = true;
        // A launch that begins in the background or without focus is paused right away, but
        // Rc4Suspend still declines unless a run is starting or running.
        if (rc4Background || rc4FocusLost) Rc4Suspend();
    }

    void Update()
    {
        // Keep the dialog centered under orientation/safe-area changes. Transitions stay fully
        // input-blocked while their overlay is visible; unrelated activations are unaffected.
        if (rc4Overlay != null && rc4Overlay.activeSelf) Rc4Layout();
        // Skips the whole frame while paused, loading or on the resume frame, so no speed or
        // animation step spans the pause.
        if (rc4Paused || rc4Transition || rc4ResumeFrame == Time.frameCount) return;
        if (!running)
        {
            if (!starting && runnerVisual != null)
            {
                // Menu idle: a sway of ±3 degrees around the intro facing and a vertical bob of
                // 0.025 units, both sine waves on scaled time.
                float pendingTurn = Mathf.Sin(Time.time * 1.8f) * 3f;
                runnerVisual.localRotation = Quaternion.Euler(0f, introFacingY + pendingTurn, 0f);
                float breath = Mathf.Sin(Time.time * 3.5f) * 0.025f;
                runnerVisual.localPosition = visualBaseLocalPosition + Vector3.up * breath;
            }
            return;
        }
        // Countdown frames leave the energy system and world speed untouched.
        if (v992Countdown) return;
        float targetMultiplier;
        if (energySystem != null && energySystem.enabled)
        {
            energySystem.RunFrame(Time.deltaTime);
            targetMultiplier = energySystem.TargetSpeedMultiplier;
        }
        else
        {
            // Without an energy system, holding the up arrow or W sets the boost multiplier as the
            // target, never below 1.
            targetMultiplier = (Keyboard.current != null && (Keyboard.current.upArrowKey.isPressed || Keyboard.current.wKey.isPressed))
                ? Mathf.Max(1f, boostMultiplier) : 1f;
        }
        // Speed ramps by at most 3.5 per second, so going from 1 to a boost of 1.6 takes about
        // 0.17 s instead of jumping.
        WorldSpeedMultiplier = Mathf.MoveTowards(WorldSpeedMultiplier, targetMultiplier, 3.5f * Time.deltaTime);
        if (runnerAnimator != null)
        {
            float maxMultiplier = energySystem != null && energySystem.enabled
                ? Mathf.Max(1.01f, energySystem.normalSpeedMultiplier * boostMultiplier)
                : Mathf.Max(1.01f, boostMultiplier);
            // Normalises the current speed to 0 at 1x and 1 at the highest expected multiplier.
            // With a boost of 1.6 and no energy system, a speed of 1.3 gives 0.5 and an animator
            // speed of 1.225. The clamp caps it at 1.85.
            float amount = Mathf.Max(0f, (WorldSpeedMultiplier - 1f) / Mathf.Max(0.01f, maxMultiplier - 1f));
            runnerAnimator.speed = Mathf.Clamp(1f + 0.45f * amount, 1f, 1.85f);
        }
    }

    /// <summary>
    /// Does nothing until the startup gate allows play, or while paused, loading or already
    /// starting or running. The animator is chosen again because the visible character may have
    /// changed in the menu. A tutorial introduction, when it accepts, starts the turn itself
    /// through the callback.
    /// </summary>
    public void GameStart()
    {
        if (!Rc5PlayAllowed || rc4Paused || rc4Transition || starting || running || player == null) return;
        starting = true;
        runnerAnimator = SelectActiveCharacterAnimator(player);
        if (runnerAnimator != null) runnerVisual = runnerAnimator.transform;
        // starting is already true here, so an app that lost focus during the menu is paused as
        // soon as play begins.
        if (rc4Background || rc4FocusLost) Rc4Suspend();
        if (playButton != null) playButton.SetActive(false);
        if (v992Tutorial != null && v992Tutorial.V992ShowIntroduction(
            () => StartCoroutine(TurnAndStart()))) return;
        StartCoroutine(TurnAndStart());
    }
    /// <summary>
    /// Turns the runner with scaled time, so a pause freezes the turn. It then waits for prewarming
    /// and for any pause to end before flipping to running and starting energy, world speed,
    /// spawning and the score timer.
    /// </summary>
    IEnumerator TurnAndStart()
    {
        if (runnerVisual != null)
        {
            Quaternion begin = runnerVisual.localRotation;
            Quaternion end = Quaternion.Euler(0f, runFacingY, 0f);
            float elapsed = 0f;
            float duration = Mathf.Max(0.05f, turnDuration);
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / duration);
                // Smoothstep easing: t = 0.25 becomes 0.156 and t = 0.5 stays 0.5, so the turn
                // starts and ends gently.
                t = t * t * (3f - 2f * t);
                runnerVisual.localRotation = Quaternion.Slerp(begin, end, t);
                yield return null;
            }
            runnerVisual.localRotation = end;
            // Removes any idle bob offset left from the menu.
            runnerVisual.localPosition = visualBaseLocalPosition;
        }

        var performanceCore = GetComponent<RA26PerformanceCoreV1>();
        while ((performanceCore != null && performanceCore.V99IsPrewarming) ||
               (coinSystem != null && coinSystem.V99IsPrewarming))
            yield return null;
        while (rc4Paused)
            yield return null;

        if (runnerAnimator != null)
        {
            runnerAnimator.SetBool(IsAirborneFlag, false);
            runnerAnimator.SetTrigger(StartRunTrigger);
        }
        if (runner != null)
        {
            runner.SetVisualForwardY(runFacingY);
            runner.SetRunning(true);
        }

        starting = false;
        running = true;
        if (energySystem != null && energySystem.enabled) energySystem.BeginRun(this);
        // World speed starts straight at the energy target, with no ramp from 1.
        WorldSpeedMultiplier = energySystem != null && energySystem.enabled ? energySystem.TargetSpeedMultiplier : 1f;
        if (spawnDirector != null) spawnDirector.BeginRun();
        // An enabled rescue director takes over spawning entirely; otherwise the built-in
        // coroutine spawns.
        if (rescueDirector != null && rescueDirector.enabled)
            rescueDirector.BeginRun(this, obstacle, spawnPoint, player.transform, coinSystem, energySystem, spawnDirector, laneSpacing, obstacleWidth);
        else
            StartCoroutine(SpawnObstacle());
        // The first point comes 2 s into the run, then one each second; EndRun cancels the timer.
        InvokeRepeating(nameof(ScoreUp), 2f, 1f);
    }

    /// <summary>
    /// Loops while running; each wait comes from the spawn director, or from a fallback range.
    /// WaitForSeconds uses scaled time, so spawning stops during a pause.
    /// </summary>
    IEnumerator SpawnObstacle()
    {
        while (running)
        {
            float referenceSpeed = 10f;
            if (obstacle != null)
            {
                Obstacle o = obstacle.GetComponent<Obstacle>();
                // The prefab's own Obstacle speed, if it is meaningfully non-zero, replaces the
                // default reference speed of 10.
                if (o != null && Mathf.Abs(o.speed) > 0.01f) referenceSpeed = Mathf.Abs(o.speed);
            }
            float wait = spawnDirector != null
                ? spawnDirector.NextWait(referenceSpeed, WorldSpeedMultiplier)
                : UnityEngine.Random.Range(0.7f, 1.7f) / Mathf.Clamp(WorldSpeedMultiplier, 1f, 1.65f);
            yield return new WaitForSeconds(wait);
            // Re-checked after the wait, because the run may have ended or references may have
            // gone while waiting.
            if (!running || obstacle == null || spawnPoint == null) continue;
            if (spawnDirector != null && spawnDirector.UseTwoEdgeWave())
            {
                // A two-edge wave fills both outer lanes and leaves the middle free; it gets no
                // coins.
                SpawnOneObstacle(-1, false);
                SpawnOneObstacle(1, false);
            }
            else
            {
                // Lanes are -1, 0 and 1; Random.Range with ints excludes its upper bound of 2.
                int lane = spawnDirector != null ? spawnDirector.NextSingleLane() : UnityEngine.Random.Range(-1, 2);
                SpawnOneObstacle(lane, true);
            }
        }
    }

    void SpawnOneObstacle(int lane, bool allowCoin)
    {
        Vector3 spawnPos = spawnPoint.position;
        // Lane -1 with spacing 2 places the obstacle 2 units left of the spawn point.
        spawnPos.x += lane * laneSpacing;
        GameObject selectedPrefab = streetObstacleCatalog != null && streetObstacleCatalog.enabled
            ? streetObstacleCatalog.ChoosePrefabForLane(lane)
            : null;
        if (selectedPrefab == null) selectedPrefab = obstacle;
        GameObject spawned = Instantiate(selectedPrefab, spawnPos, Quaternion.identity);
        Vector3 scale = spawned.transform.localScale;
        scale.x = obstacleWidth;
        spawned.transform.localScale = scale;
        if (energySystem != null && energySystem.enabled && player != null)
        {
            // The pass component is added only with an active energy system and a player,
            // presumably for PassedObstacles in EndRun.
            var passComponent = spawned.AddComponent<KosanAdamV08ObstaclePass>();
            passComponent.Initialize(energySystem, player.transform);
        }
        // Only single-lane spawns may carry coins.
        if (allowCoin && coinSystem != null) coinSystem.SpawnForObstacle(spawned, lane, laneSpacing);
    }

    void ScoreUp()
    {
        // Ticks are dropped outside a run, without a score label or during practice.
        if (!running || scoreText == null || V992Practice) return;
        score += 1;
        scoreText.text = score.ToString();
    }

    public void RegisterCoin(int points)
    {
        if (!running || V992Practice) return;
        // Any coin counts at least 1 point, so a value of 0 or less still scores 1.
        score += Mathf.Max(1, points);
        coinPoints += Mathf.Max(1, points);
        collectedCoins++;
        if (scoreText != null) scoreText.text = score.ToString();
    }

    /// <summary>
    /// The running check makes repeated calls harmless. The rescue director, score timer and runner
    /// stop before the totals go to the game-over component, which is added when missing.
    /// </summary>
    public void EndRun()
    {
        if (!running) return;
        running = false;
        starting = false;
        v992Countdown = false;
        if (rescueDirector != null) rescueDirector.StopRun();
        CancelInvoke(nameof(ScoreUp));
        if (runner != null) runner.SetRunning(false);

        // Without an energy system the passed-obstacle count is reported as 0.
        int passedCount = energySystem != null ? energySystem.PassedObstacles : 0;
        KosanAdamV084GameOver gameOver = GetComponent<KosanAdamV084GameOver>();
        if (gameOver == null) gameOver = gameObject.AddComponent<KosanAdamV084GameOver>();
        gameOver.ShowResult(score, passedCount, runnerVisual, runnerAnimator, scoreText, collectedCoins, coinPoints);
    }

    /// <summary>
    /// Looks through inactive children too but returns only an enabled, active animator with a
    /// controller. Otherwise it falls back to the first animator found, which may be disabled, or
    /// null when there is none.
    /// </summary>
    private static Animator SelectActiveCharacterAnimator(GameObject root)
    {
        if (root == null) return null;
        Animator[] animators = root.GetComponentsInChildren<Animator>(true);
        for (int index = 0; index < animators.Length; index++)
        {
            Animator candidate = animators[index];
            if (candidate != null && candidate.enabled && candidate.gameObject.activeInHierarchy &&
                candidate.runtimeAnimatorController != null)
                return candidate;
        }
        return root.GetComponentInChildren<Animator>(true);
    }

    /// <summary>
    /// When destroyed while paused, audio and timeScale are restored so the next scene is not
    /// frozen. Ownership is cleared only if no newer manager has claimed it. The render callbacks
    /// are removed and both overlays are destroyed.
    /// </summary>
    void OnDestroy()
    {
        if (rc4Owner == this)
        {
            if (rc4Paused) { AudioListener.pause = rc4PriorAudio; Time.timeScale = rc4PriorScale; }
            rc4Owner = null;
        }
        Rc5StopVisualObservation();
        if (rc5StartupCover != null) Destroy(rc5StartupCover);
        if (rc4Overlay != null) Destroy(rc4Overlay);
        WorldSpeedMultiplier = 1f;
    }

    // ── V0.6.2 Release Cyber Gate 5B: physical APK startup and mandatory cutoff ──
    public const string Rc5ManifestUrl = "https://updates.example/version.json";

    /// <summary>
    /// Field names match the manifest JSON keys that JsonUtility maps by name; platforms must have
    /// exactly four entries.
    /// </summary>
    [System.Serializable] sealed class Rc5VersionManifest { public int schemaVersion; public Rc5VersionEntry[] platforms; }
    [System.Serializable] sealed class Rc5VersionEntry
    {
        public string platform, minSupportedVersion, latestVersion, releaseId, updateUrl;
    }
    /// <summary>
    /// Set only when a valid manifest requires an update; Rc4ContinueAction opens it after
    /// validating it again.
    /// </summary>
    static string rc5SelectedUpdateUrl;

    /// <summary>
    /// Gate states. Only Allow lets GameStart proceed, so play is blocked while checking and after
    /// a required update.
    /// </summary>
    const int Rc5Unchecked = 0;
    const int Rc5Checking = 1;
    const int Rc5Allow = 2;
    const int Rc5RequiredUpdate = 3;
    static int rc5Gate = Rc5Unchecked;
    static string rc5VersionStatus;
    public static bool Rc5PlayAllowed => rc5Gate == Rc5Allow;
    public static string Rc5VersionStatus => rc5VersionStatus ?? "Not started";

    /// <summary>
    /// Any platform not listed gives an empty string, which Rc5RequestVersion treats as unsupported
    /// and allows without a request; the Windows Editor reports as windows.
    /// </summary>
    public static string Rc5Platform()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android: return "android";
            case RuntimePlatform.IPhonePlayer: return "ios";
            case RuntimePlatform.WebGLPlayer: return "webgl";
            case RuntimePlatform.WindowsPlayer: case RuntimePlatform.WindowsEditor: return "windows";
        }
        return "";
    }
    /// <summary>
    /// Accepts exactly three dot-separated runs of 1 to 9 ASCII digits, so each fits an int.
    /// "1.2.3" parses, while "1.2", "1.2.3-beta" and "+1.2.3" fail.
    /// </summary>
    static bool Rc5ParseVersion(string raw, out System.Version version)
    {
        version = null;
        if (string.IsNullOrEmpty(raw) || raw.Length > 32) return false;
        string[] parts = raw.Split('.');
        if (parts.Length != 3) return false;
        int[] n = new int[3];
        for (int i = 0; i < 3; i++)
        {
            if (parts[i].Length == 0 || parts[i].Length > 9) return false;
            foreach (char c in parts[i]) if (c < '0' || c > '9') return false;
            if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out n[i])) return false;
        }
        version = new System.Version(n[0], n[1], n[2]);
        return true;
    }
    static bool Rc5ValidUpdateUrl(string raw)
    {
        if (string.IsNullOrEmpty(raw) || raw.Length > 2048 ||
            !raw.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase)) return false;
        foreach (char c in raw)
            if (char.IsWhiteSpace(c) || char.IsControl(c) || c == '\\') return false;
        if (!System.Uri.TryCreate(raw, System.UriKind.Absolute, out System.Uri uri)) return false;
        return uri.IsWellFormedOriginalString() && uri.Scheme == System.Uri.UriSchemeHttps &&
                !string.IsNullOrEmpty(uri.Host) &&
                string.IsNullOrEmpty(uri.UserInfo);
    }
    /// <summary>
    /// Same evaluation with the update URL discarded.
    /// </summary>
    public static bool Rc5EvaluateManifest(string json, string platform, string local, out bool required, out string detail)
        => Rc5EvaluateManifest(json, platform, local, out required, out detail, out _);

    /// <summary>
    /// Returns true only if the whole manifest is valid, and every entry is checked even when it
    /// belongs to another platform. The update is required when the local version is below this
    /// platform's minimum: local 1.2.0 against minimum 1.3.0 requires it, while the latest version
    /// only has to be at least the minimum.
    /// </summary>
    public static bool Rc5EvaluateManifest(string json, string platform, string local, out bool required, out string detail, out string updateUrl)
    {
        required = false; updateUrl = null; detail = "Invalid or missing manifest";
        if (string.IsNullOrEmpty(json) || json.Length > 16384 || string.IsNullOrEmpty(platform)) { detail = "Empty/oversized manifest or unsupported platform"; return false; }
        // Removes a leading byte-order mark that would break JSON parsing.
        if (json[0] == '\uFEFF') json = json.Substring(1);
        if (!Rc5ParseVersion(local, out System.Version localVersion)) { detail = "Invalid local application version"; return false; }
        Rc5VersionManifest manifest;
        try { manifest = JsonUtility.FromJson<Rc5VersionManifest>(json); }
        catch (System.Exception e) { detail = "JSON parse failure: " + e.GetType().Name; return false; }
        if (manifest == null) { detail = "JSON object missing"; return false; }
        if (manifest.schemaVersion != 1) { detail = "schemaVersion must be 1"; return false; }
        // Together with the duplicate check below, this means each of the four platforms must
        // appear exactly once.
        if (manifest.platforms == null || manifest.platforms.Length != 4) { detail = "Exactly four platform entries required"; return false; }
        var seen = new HashSet<string>(System.StringComparer.Ordinal);
        Rc5VersionEntry current = null; System.Version currentMin = null;
        foreach (Rc5VersionEntry entry in manifest.platforms)
        {
            if (entry == null || !(entry.platform == "android" || entry.platform == "ios" || entry.platform == "webgl" || entry.platform == "windows") || !seen.Add(entry.platform))
            { detail = "Invalid or duplicate platform entry"; return false; }
            if (!Rc5ParseVersion(entry.minSupportedVersion, out System.Version min)) { detail = "Invalid minSupportedVersion: " + entry.platform; return false; }
            if (!Rc5ParseVersion(entry.latestVersion, out System.Version latest)) { detail = "Invalid latestVersion: " + entry.platform; return false; }
            if (min.CompareTo(latest) > 0) { detail = "Minimum exceeds latest: " + entry.platform; return false; }
            if (string.IsNullOrWhiteSpace(entry.releaseId) || entry.releaseId.Length > 80) { detail = "Invalid releaseId: " + entry.platform; return false; }
            if (!Rc5ValidUpdateUrl(entry.updateUrl)) { detail = "Invalid HTTPS updateUrl: " + entry.platform; return false; }
            if (entry.platform == platform) { current = entry; currentMin = min; }
        }
        if (current == null) { detail = "Current platform entry missing"; return false; }
        required = localVersion.CompareTo(currentMin) < 0;
        updateUrl = current.updateUrl;
        detail = (required ? "Mandatory update: minimum " : "Allowed: minimum ") + current.minSupportedVersion + " | URL: " + updateUrl;
        return true;
    }

    /// <summary>
    /// Startup state. The network decision starts at Allow and changes only for a valid manifest
    /// that requires an update, so every failure path still allows play.
    /// </summary>
    GameObject rc5StartupCover;
    RectTransform rc5StartupSafe;
    RectTransform rc5cBrandSlot;
    RectTransform rc5cSpinner;
    bool rc5cPortrait;
    bool rc5NetworkDone;
    int rc5NetworkDecision = Rc5Allow;
    /// <summary>
    /// Counted by Rc5ObserveMainCamera and capped at 2, which is the readiness threshold in
    /// Rc5CheckAtStartup.
    /// </summary>
    int rc5RenderedFrames;
    int rc5LastRenderFrame = -1;
    double rc5StartupAt;
    string rc5NetworkDiagnostics;
    /// <summary>
    /// The watchdog in Rc5CheckAtStartup fires 2 s past this timeout; visual readiness gives up
    /// after 20 s.
    /// </summary>
    const int Rc5NetworkTimeoutSeconds = 10;
    const double Rc5VisualTimeoutSeconds = 20.0;

    /// <summary>
    /// Uses the theme wordmark for the current language, then for Turkish a wordmark from
    /// Resources, and otherwise a text label. Below it come a spinner, a preparing label and the
    /// version line.
    /// </summary>
    void Rc5BuildStartupCover()
    {
        rc5StartupCover = KosanAdamV0941UI.Root(null, "RA_RC5_Startup", 6100, out rc5StartupSafe);
        KosanAdamV0941UI.ScreenScrim(rc5StartupCover.transform, new Color(0.018f, 0.042f, 0.085f, 1f)).transform.SetAsFirstSibling();

        KosanAdamV0941UITheme theme = KosanAdamV0941UI.Theme;
        bool english = RA100Language.English;
        Texture2D brand = theme != null
            ? (english ? theme.englishWordmark : theme.turkishWordmark)
            : null;
        if (!english && brand == null)
            brand = Resources.Load<Texture2D>("KosanAdam/V0950/Brand/RunningWordmark");
        if (brand != null)
        {
            GameObject slot = new GameObject("BrandSlot", typeof(RectTransform));
            slot.transform.SetParent(rc5StartupSafe, false);
            rc5cBrandSlot = slot.GetComponent<RectTransform>();
            GameObject imageObject = new GameObject("Brand", typeof(RectTransform), typeof(RawImage), typeof(AspectRatioFitter));
            imageObject.transform.SetParent(slot.transform, false);
            RawImage richLogo = imageObject.GetComponent<RawImage>();
            richLogo.texture = brand;
            richLogo.raycastTarget = false;
            AspectRatioFitter fitter = imageObject.GetComponent<AspectRatioFitter>();
            // Height is floored at 1 so a zero-height texture cannot divide by zero; the fitter
            // then keeps the logo's proportions inside its slot.
            fitter.aspectRatio = (float)brand.width / Mathf.Max(1, brand.height);
            fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
        }
        else
        {
            string first = RA100Language.Get("brand.first");
            string second = RA100Language.Get("brand.second");
            // Get returns the key itself when there is no translation, so that result is replaced
            // with fixed words.
            if (first == "brand.first") first = english ? "RUNNER" : "KOŞAN";
            if (second == "brand.second") second = "ADAM";
            TextMeshProUGUI fallback = KosanAdamV0941UI.Label(
                rc5StartupSafe, "Brand", "", 82f, KosanAdamV0941UI.Gold, .275f, .52f, .725f, .74f, null);
            rc5cBrandSlot = fallback.rectTransform;
            RA100Language.SetLiteral(fallback, first + " " + second);
        }
        Rc5cLayoutStartupBrand();

        TMP_FontAsset font = scoreText != null ? scoreText.font : null;
        GameObject spinner = new GameObject("StartupSpinner", typeof(RectTransform));
        spinner.transform.SetParent(rc5StartupSafe, false);
        rc5cSpinner = spinner.GetComponent<RectTransform>();
        KosanAdamV0941UI.Place(rc5cSpinner, 0.5f, 0.43f, 64f, 64f);
        Color gold = KosanAdamV0941UI.Gold;
        // Eight segments 45 degrees apart, 23 units from the centre. Opacity rises from 0.2 at
        // segment 0 to 1 at segment 7, giving the fading tail of the spinner.
        for (int segment = 0; segment < 8; segment++)
        {
            float angle = segment * 45f;
            float radians = angle * Mathf.Deg2Rad;
            GameObject part = new GameObject("Segment" + segment.ToString(), typeof(RectTransform), typeof(Image));
            part.transform.SetParent(rc5cSpinner.transform, false);
            RectTransform rect = part.GetComponent<RectTransform>();
            KosanAdamV0941UI.Place(rect, 0.5f, 0.5f, 7f, 17f);
            // (-sin, cos) puts segment 0 at the top and segment 2 at (-23, 0), matching each
            // segment's own rotation.
            rect.anchoredPosition = new Vector2(-Mathf.Sin(radians), Mathf.Cos(radians)) * 23f;
            rect.localRotation = Quaternion.Euler(0f, 0f, angle);
            Image image = part.GetComponent<Image>();
            Color segmentColor = gold;
            segmentColor.a = Mathf.Lerp(0.2f, 1f, segment / 7f);
            image.color = segmentColor; image.raycastTarget = false;
        }
        KosanAdamV0941UI.Label(rc5StartupSafe, "Preparing", "Oyun hazırlanıyor...",
            44f, KosanAdamV0941UI.White, .1f, .29f, .9f, .37f, font);
        RA100Language.SetLiteral(KosanAdamV0941UI.Label(
            rc5StartupSafe, "Version", "", 29f,
            KosanAdamV0941UI.Muted, .1f, .035f, .9f, .095f, font), "V" + Application.version);
        EventSystem es = EventSystem.current;
        if (es != null) es.SetSelectedGameObject(null);
    }
    /// <summary>
    /// The brand slot is inset 17.5% per side in portrait and 27.5% in landscape; the orientation
    /// is stored so changes can be detected.
    /// </summary>
    void Rc5cLayoutStartupBrand()
    {
        rc5cPortrait = Screen.height > Screen.width;
        if (rc5cBrandSlot == null) return;
        float inset = rc5cPortrait ? .175f : .275f;
        KosanAdamV0941UI.Anchors(rc5cBrandSlot, new Vector2(inset, .52f), new Vector2(1f - inset, .74f), Vector2.zero, Vector2.zero);
    }
    /// <summary>
    /// The brand is laid out again only when orientation flips. The spinner turns 240 degrees per
    /// second clockwise on real time, so timeScale does not affect it.
    /// </summary>
    void Rc5cAnimateStartupCover()
    {
        int width = Screen.width, height = Screen.height;
        if (rc5cPortrait != height > width)
            Rc5cLayoutStartupBrand();
        if (rc5cSpinner != null)
        {
            float degrees = (float)((Time.realtimeSinceStartupAsDouble - rc5StartupAt) * 240.0 % 360.0);
            rc5cSpinner.localRotation = Quaternion.Euler(0f, 0f, -degrees);
        }
    }
    static bool Rc5ShadersCompiling()
    {
        return false;
    }

    // Counts only a real, non-culled camera frame. Rendering Setup is not enough:
    // cameras are culled immediately afterward and can still draw nothing.
    void Rc5ObserveMainCamera(Camera camera)
    {
        if (rc5StartupCover == null || camera == null || camera.cameraType != CameraType.Game ||
            camera.targetTexture != null || camera.gameObject.scene != gameObject.scene ||
            !camera.CompareTag("MainCamera")) return;
        if (Rc5ShadersCompiling())
        {
            rc5RenderedFrames = 0;
            rc5LastRenderFrame = -1;
            return;
        }
        if (rc5LastRenderFrame == Time.frameCount) return;
        rc5LastRenderFrame = Time.frameCount;
        rc5RenderedFrames = Mathf.Min(2, rc5RenderedFrames + 1);
    }
    /// <summary>
    /// Subscribing to both the scriptable pipeline callback and Camera.onPostRender lets frames be
    /// seen under either rendering path.
    /// </summary>
    void Rc5AfterSrpCamera(ScriptableRenderContext context, Camera camera) => Rc5ObserveMainCamera(camera);
    void Rc5StopVisualObservation()
    {
        RenderPipelineManager.endCameraRendering -= Rc5AfterSrpCamera;
        Camera.onPostRender -= Rc5ObserveMainCamera;
    }

    /// <summary>
    /// Setting Checking at once blocks GameStart and any second run of this check. Each frame it
    /// keeps the cover fitted and animated and checks readiness. It exits only after the network
    /// result and either two rendered frames or the visual timeout.
    /// </summary>
    IEnumerator Rc5CheckAtStartup()
    {
        if (rc5Gate != Rc5Unchecked) yield break;
        rc5Gate = Rc5Checking;
        rc5VersionStatus = "Startup: version and visual preparation";
        rc5StartupAt = Time.realtimeSinceStartupAsDouble;
        Rc5BuildStartupCover();
        RenderPipelineManager.endCameraRendering += Rc5AfterSrpCamera;
        Camera.onPostRender += Rc5ObserveMainCamera;
        Coroutine network = StartCoroutine(Rc5RequestVersion());

        bool cameraReady = false;
        bool visualTimeout = false;
        while (true)
        {
            if (rc5StartupSafe != null) KosanAdamV0941UI.ApplySafeArea(rc5StartupSafe);
            Rc5cAnimateStartupCover();
            if (Rc5ShadersCompiling()) { rc5RenderedFrames = 0; rc5LastRenderFrame = -1; }
            cameraReady = rc5RenderedFrames >= 2;
            visualTimeout = Time.realtimeSinceStartupAsDouble - rc5StartupAt >= Rc5VisualTimeoutSeconds;
            // Guard against a host whose network callback is delayed past Unity's own
            // request timeout. Only an in-flight request can be aborted here.
            if (!rc5NetworkDone && Time.realtimeSinceStartupAsDouble - rc5StartupAt >= Rc5NetworkTimeoutSeconds + 2.0)
            {
                if (network != null)StopCoroutine(network);
                rc5NetworkDecision = Rc5Allow; rc5NetworkDone = true;
                rc5VersionStatus = "Network watchdog: allowed";
                rc5NetworkDiagnostics = "Request did not finalize";
            }
            if (rc5NetworkDone && (cameraReady || visualTimeout)) break;
            yield return null;
        }
        Rc5StopVisualObservation();
        // The gate takes the network decision only after the cover loop ends, so play cannot begin
        // while the cover is still up.
        rc5Gate = rc5NetworkDecision;
        if (rc5Gate == Rc5RequiredUpdate)
        {
            Rc4Show("GÜNCELLEME GEREKLİ", "Devam etmek için oyunu güncelle.", true);
            // Rc4Show binds the button to the continue text, so the update label has to be bound
            // afterwards to take effect.
            if (rc4Continue != null) RA100Language.Bind(rc4Continue.GetComponentInChildren<TMP_Text>(), "GÜNCELLE");
        }
        if (rc5StartupCover != null) { rc5StartupCover.SetActive(false); Destroy(rc5StartupCover); rc5StartupCover = null; }
        string visual = cameraReady ? "Main camera rendered / Editor shader queue clear" : "Visual readiness timeout (fallback)";
        string line = "[RC5b STARTUP] " + rc5VersionStatus + " | " + rc5NetworkDiagnostics + " | " + visual +
                     " | camera frames=" + rc5RenderedFrames + " | total=" +
                     (Time.realtimeSinceStartupAsDouble - rc5StartupAt).ToString("F3", CultureInfo.InvariantCulture) + "s";
        rc5VersionStatus += " | " + rc5NetworkDiagnostics + " | " + visual;
        // Logs as a warning when visual readiness fell back to the timeout.
        if (cameraReady) Debug.Log(line, this);
        else Debug.LogWarning(line, this);
    }

    /// <summary>
    /// Makes one request, with no retries. Only an HTTP 200 success of at most 16384 bytes is
    /// evaluated. Offline, unsupported, failed, oversized or invalid answers leave the decision at
    /// Allow and only change the status text.
    /// </summary>
    IEnumerator Rc5RequestVersion()
    {
        string platform = Rc5Platform();
        if (string.IsNullOrEmpty(platform) || Application.internetReachability == NetworkReachability.NotReachable)
        {
            rc5VersionStatus = "Offline / unsupported platform: allowed";
            rc5NetworkDiagnostics = "No request";
            rc5NetworkDone = true;
            yield break;
        }
        rc5VersionStatus = "Checking once at startup";
        double start = Time.realtimeSinceStartupAsDouble;
        using (UnityWebRequest request = UnityWebRequest.Get(Rc5ManifestUrl))
        {
            request.timeout = Rc5NetworkTimeoutSeconds; request.redirectLimit = 0;
            UnityWebRequestAsyncOperation op = null;
            try { op = request.SendWebRequest(); }
            catch (System.Exception e) { rc5VersionStatus = "Request unavailable: allowed (" + e.GetType().Name + ")"; }
            if (op != null)
            {
                // The request's own timeout is backed by this real-time limit, so an unfinished
                // operation is aborted after 10 s.
                while (!op.isDone && Time.realtimeSinceStartupAsDouble - start < Rc5NetworkTimeoutSeconds)
                    yield return null;
                if (!op.isDone)
                {
                    request.Abort();
                    rc5VersionStatus = "Timeout: allowed";
                }
                else if (request.result == UnityWebRequest.Result.Success && request.responseCode == 200 && request.downloadedBytes <= 16384)
                {
                    if (Rc5EvaluateManifest(request.downloadHandler.text, platform, Application.version,
                                            out bool required, out string detail, out string updateUrl))
                    {
                        rc5VersionStatus = detail;
                        if (required) { rc5SelectedUpdateUrl = updateUrl; rc5NetworkDecision = Rc5RequiredUpdate; }
                    }
                    else rc5VersionStatus = "Invalid manifest: allowed (" + detail + ")";
                }
                else if (request.result == UnityWebRequest.Result.Success)
                    rc5VersionStatus = "Unexpected HTTP status / manifest size: allowed";
                else rc5VersionStatus = "HTTP / connection unavailable: allowed";
            }
            // Built whatever the outcome, including after an exception, to record the HTTP code,
            // result, size, elapsed time and any error.
            rc5NetworkDiagnostics = "HTTP=" + request.responseCode +
                                    " | result=" + request.result +
                                    " | bytes=" + request.downloadedBytes +
                                    " | elapsed=" +
                                    (Time.realtimeSinceStartupAsDouble - start).ToString("F3", CultureInfo.InvariantCulture) +
                                    "s" +
                                    (string.IsNullOrEmpty(request.error) ? "" : " | error=" + request.error);
        }
        // Setting this last lets Rc5CheckAtStartup act only on the final status and decision.
        rc5NetworkDone = true;
    }
}
