/*
 * Builds and runs a settings overlay and an exit confirmation for the object that carries the game
 * manager and music components, shown only while the intro screen or a result screen is up. Start
 * gathers sibling components, turns off competing settings decoration and initialises quality;
 * BuildUI then creates every object once, and RefreshValues fills the volume texts. Each frame
 * Update decides what is visible, passes run, tutorial and idle state to the quality ticker, and
 * redoes the layout when the screen size or safe area changes. Volume changes reach the music
 * component at once, but a graphics choice is only staged in pendingMode until the Done button
 * commits it. OnDestroy saves settings and releases the generated gear texture, sprite and UI
 * root.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TelbeLio.Performance;

[DisallowMultipleComponent]
public sealed class KosanAdamV090AudioMenu : MonoBehaviour
{
    /// <summary>
    /// Constant gate read by BuildUI, OpenExitConfirmation and ConfirmExit; if it were false, no
    /// exit button would be built and both exit paths would return early.
    /// </summary>
    public static bool SupportsExit => true;
    GameManager manager;
    KosanAdamV090Music music;
    KosanAdamV084GameOver gameOver;
    KA10FirstRunTutorial tutorial;
    /// <summary>
    /// All of these stay null until BuildUI runs, and Update returns while root is null, so an
    /// early return in Start leaves the component inert.
    /// </summary>
    GameObject root, panel, introButton, exitButton, exitPanel;
    RectTransform safe, settingsCard, exitCard;
    /// <summary>
    /// Array sizes match the four tabs, four quality modes and three language rows built in
    /// BuildUI; an index doubles as the mode number handed to RA910Quality or RA100Language.
    /// </summary>
    GameObject[] pages = new GameObject[4];
    Button[] tabs = new Button[4];
    Image[] qualityCards = new Image[4];
    TextMeshProUGUI[] qualityLabels = new TextMeshProUGUI[4];
    Image[] languageCards = new Image[3];
    Slider musicSlider, effectsSlider;
    TextMeshProUGUI musicValue, effectsValue, musicToggle, effectsToggle;
    TextMeshProUGUI qualityStatus, tutorialStatus;
    Sprite gearSprite;
    Texture2D gearTexture;
    /// <summary>
    /// Screen metrics recorded by the last ApplySafe call; the -1 widths make the first comparison
    /// in Update differ.
    /// </summary>
    Rect lastSafe;
    int lastW = -1, lastH = -1;
    /// <summary>
    /// Set once by ConfirmExit so repeated taps neither save nor quit twice, and the exit dialog
    /// cannot be reopened afterwards.
    /// </summary>
    bool exitCommitted;
    /// <summary>
    /// pendingMode is the quality card highlighted on the graphics page, applied only when
    /// ClosePanel calls RA910Quality.Select.
    /// </summary>
    int pendingMode, activeTab;

    /// <summary>
    /// PlayerPrefs keys holding the last non-zero volume, read by Toggle to unmute.
    /// </summary>
    const string MusicRestore = "RA910.MusicRestore";
    const string EffectsRestore = "RA910.EffectsRestore";

    /// <summary>
    /// Borrows the score text's font for every label and button; null if the manager or score text
    /// is missing.
    /// </summary>
    TMP_FontAsset Font => manager != null && manager.scoreText != null ? manager.scoreText.font : null;
    /// <summary>
    /// Intro holds when the game is not running and the play button is active in the hierarchy.
    /// </summary>
    bool Intro => manager != null && !manager.IsRunning && manager.playButton != null && manager.playButton.activeInHierarchy;
    bool Result => gameOver != null && gameOver.IsShowingResult;
    /// <summary>
    /// The exit dialog counts as an open panel too, which hides the gear and exit buttons and stops
    /// the idle signal to quality ticking.
    /// </summary>
    public bool IsSettingsPanelOpen => (panel != null && panel.activeInHierarchy) || (exitPanel != null && exitPanel.activeInHierarchy);

    void Start()
    {
        manager = GetComponent<GameManager>();
        music = GetComponent<KosanAdamV090Music>();
        gameOver = GetComponent<KosanAdamV084GameOver>();
        tutorial = GetComponent<KA10FirstRunTutorial>();
        // Both are required because BuildUI reads the music volumes; returning here leaves root
        // null.
        if (manager == null || music == null)
        {
            Debug.LogWarning("[RA910] Settings requires GameManager and Music", this);
            return;
        }
        // Disables the older compact settings component and clears the release UI's settings and
        // result decoration flags.
        var legacy = GetComponent<KosanAdamV0950bSettingsCompact>();
        if (legacy != null) legacy.enabled = false;
        var ui = GetComponent<KA10ReleaseUIFinalV3>();
        if (ui != null)
        {
            ui.decorateSettings = false;
            ui.decorateResult = false;
        }
        // Initialize runs before Update starts ticking quality and before OpenSettings reads
        // RA910Quality.Mode.
        RA910Quality.Initialize();
        BuildUI();
        RefreshValues();
    }

    void Update()
    {
        if (root == null || manager == null) return;
        // Keeps looking up the game-over component while it is null, so one attached after Start
        // is still picked up.
        if (gameOver == null) gameOver = GetComponent<KosanAdamV084GameOver>();
        bool intro = Intro;
        bool result = Result;
        bool show = intro || result;
        // The third argument is true only on an intro or result screen with no panel open.
        RA910Quality.Tick(manager.IsRunning,
            tutorial != null && tutorial.IsTutorialActive,
            show && !IsSettingsPanelOpen);
        RA26Rc6dDecor.Tick(manager, tutorial);
        if (root.activeSelf != show)
        {
            // Closing both panels before hiding root means neither reappears already open the next
            // time root is shown.
            if (!show)
            {
                panel.SetActive(false);
                exitPanel.SetActive(false);
            }
            root.SetActive(show);
        }
        // The gear and exit buttons appear on the intro screen only, not on results, and hide
        // while a panel covers the screen.
        bool introControlVisible = intro && !IsSettingsPanelOpen;
        if (introButton.activeSelf != introControlVisible) introButton.SetActive(introControlVisible);
        if (exitButton != null && exitButton.activeSelf != introControlVisible)
            exitButton.SetActive(introControlVisible);
        // Layout is recomputed only while visible and after a change; rotating from 1080x1920 to
        // 1920x1080, for example, differs from lastW and triggers ApplySafe.
        if (show && (lastW != Screen.width || lastH != Screen.height || lastSafe != Screen.safeArea)) ApplySafe();
    }

    public void OpenSettings()
    {
        // Refuses while the game runs, outside intro and result screens, or while the exit dialog
        // is showing.
        if (panel == null || manager == null || manager.IsRunning
            || ((!Intro && !Result) || (exitPanel && exitPanel.activeSelf))) return;
        // Reopening throws away any quality pick left uncommitted by a cancel.
        pendingMode = RA910Quality.Mode;
        // Sliders are synced without firing their listeners, so opening the panel writes no volume
        // or restore key.
        musicSlider.SetValueWithoutNotify(music.MusicVolume);
        effectsSlider.SetValueWithoutNotify(music.EffectsVolume);
        RefreshValues();
        RefreshQuality();
        RefreshLanguage();
        // The panel always opens on the audio tab.
        SelectTab(0);
        root.SetActive(true);
        panel.SetActive(true);
        ApplySafe();
    }

    public void OpenExitConfirmation()
    {
        if (!SupportsExit || exitCommitted || exitPanel == null || manager == null || manager.IsRunning || (!Intro && !Result)) return;
        // ClosePanel commits the staged quality and saves before the exit dialog replaces the
        // settings panel.
        if (panel.activeSelf) ClosePanel();
        root.SetActive(true);
        exitPanel.SetActive(true);
        ApplySafe();
    }

    void ConfirmExit()
    {
        if (exitCommitted || !SupportsExit) return;
        exitCommitted = true;
        // Music settings and PlayerPrefs are written to disk before Application.Quit is requested.
        if (music != null) music.SaveSettings();
        PlayerPrefs.Save();
        Application.Quit();
    }

    /// <summary>
    /// Zero offsets make the rect fill exactly the anchor box, with coordinates given as fractions
    /// of the parent.
    /// </summary>
    static void Anchor(RectTransform r, float x0, float y0, float x1, float y1)
    {
        KosanAdamV0941UI.Anchors(r, new Vector2(x0, y0), new Vector2(x1, y1), Vector2.zero, Vector2.zero);
    }
    TextMeshProUGUI Label(Transform p, string id, string t, float size, Color c,
                          float x0, float y0, float x1, float y1)
    {
        return KosanAdamV0941UI.Label(p, id, t, size, c, x0, y0, x1, y1, Font);
    }
    Button Btn(Transform p, string id, string t, string sprite, Color tint, Color ink, float size,
               float x0, float y0, float x1, float y1, Action action)
    {
        var b = KosanAdamV0941UI.Button(p, id, sprite, tint, t, size, ink, Font, action);
        Anchor(b.GetComponent<RectTransform>(), x0, y0, x1, y1);
        return b;
    }

    /// <summary>
    /// Creates the whole hierarchy once under a root with a safe-area child; every object ends
    /// inactive.
    /// </summary>
    void BuildUI()
    {
        root = KosanAdamV0941UI.Root(transform, "V0941_Settings", 560, out safe);
        var dark = new Color(0.045f, 0.14f, 0.22f);
        // The gear button has no text; its icon is the procedurally drawn gear tinted dark.
        var open = Btn(safe, "OpenSettings", "", "button_cyan",
            Color.white, dark, 29, .87f, .88f, .985f, .985f, OpenSettings);
        gearSprite = CreateGearIcon();
        var icon = KosanAdamV0941UI.Picture(open.transform, "SettingsGearIcon", gearSprite);
        icon.color = dark;
        icon.preserveAspect = true;
        Anchor(icon.rectTransform, .25f, .18f, .75f, .82f);
        introButton = open.gameObject;

        if (SupportsExit)
        {
            var close = Btn(safe, "V99_ExitGame", "ÇIKIŞ", "button_red",
                Color.white, Color.white, 32, .32f, .018f, .68f, .085f, OpenExitConfirmation);
            exitButton = close.gameObject;
        }

        panel = KosanAdamV0941UI.Box(safe, "SettingsFullScreen", "", Color.clear);
        KosanAdamV0941UI.Stretch(panel.GetComponent<RectTransform>());
        KosanAdamV0941UI.ScreenScrim(panel.transform, new Color(0.015f, 0.025f, 0.055f, .88f));
        var card = KosanAdamV0941UI.Box(panel.transform, "SettingsCardV910", "panel", Color.white);
        settingsCard = card.GetComponent<RectTransform>();
        Label(card.transform, "Title", "AYARLAR", 50, KosanAdamV0941UI.White, .06f, .865f, .88f, .98f);
        Btn(card.transform, "Cancel", "X", "button_quiet", Color.white, Color.white, 30,
            .88f, .88f, .97f, .97f, CancelPanel);

        string[] tabNames = { "SES", "GRAFİK", "DİL", "BİLGİ" };
        for (int i = 0; i < 4; i++)
        {
            // The lambda captures this per-iteration copy; capturing i would leave every tab
            // calling SelectTab(4), clamped to 3. Tab 3 spans .734 to .959 of the card width.
            int ti = i;
            float tx = .035f + i * .233f;
            tabs[i] = Btn(card.transform, "Tab" + i, tabNames[i], "button_quiet",
                Color.white, Color.white, 29, tx, .73f, tx + .225f, .845f, () => SelectTab(ti));
            pages[i] = new GameObject("Page" + i, typeof(RectTransform));
            pages[i].transform.SetParent(card.transform, false);
            Anchor(pages[i].GetComponent<RectTransform>(), .045f, .18f, .955f, .7f);
        }

        var audio = pages[0].transform;
        var musicRow = KosanAdamV0941UI.Box(audio, "MusicRow", "card", Color.white);
        Anchor(musicRow.GetComponent<RectTransform>(), 0, .53f, 1, .98f);
        var fxRow = KosanAdamV0941UI.Box(audio, "EffectRow", "card", Color.white);
        Anchor(fxRow.GetComponent<RectTransform>(), 0, .02f, 1, .47f);
        Label(musicRow.transform, "MusicLabel", "MÜZİK", 32, Color.white, .03f, .55f, .6f, .94f);
        Label(fxRow.transform, "FXLabel", "EFEKTLER", 32, Color.white, .03f, .55f, .6f, .94f);
        musicSlider = MakeSlider(musicRow.transform, "MusicSlider", .14f, .47f, music.MusicVolume, KosanAdamV0941UI.Gold);
        effectsSlider = MakeSlider(fxRow.transform, "EffectsSlider", .14f, .47f, music.EffectsVolume, KosanAdamV0941UI.Cyan);
        musicValue = Label(musicRow.transform, "Percent", "", 28, Color.white, .67f, .10f, .97f, .49f);
        effectsValue = Label(fxRow.transform, "Percent", "", 28, Color.white, .67f, .10f, .97f, .49f);
        musicToggle = Btn(musicRow.transform, "Toggle", "", "button_cyan", Color.white, dark, 26,
            .69f, .55f, .97f, .92f, () => Toggle(true)).GetComponentInChildren<TextMeshProUGUI>();
        effectsToggle = Btn(fxRow.transform, "Toggle", "", "button_cyan", Color.white, dark, 26,
            .69f, .55f, .97f, .92f, () => Toggle(false)).GetComponentInChildren<TextMeshProUGUI>();

        // Each change is applied live, and any value above .001 becomes the restore level;
        // dragging to 0 keeps the previous restore value.
        musicSlider.onValueChanged.AddListener(v =>
        {
            music.SetMusicVolume(v);
            if (v > .001f) PlayerPrefs.SetFloat(MusicRestore, v);
            RefreshValues();
        });
        effectsSlider.onValueChanged.AddListener(v =>
        {
            music.SetEffectsVolume(v);
            if (v > .001f) PlayerPrefs.SetFloat(EffectsRestore, v);
            RefreshValues();
        });

        var graphics = pages[1].transform;
        string[] qualityNames = { "OTOMATİK", "PERFORMANS", "DENGELİ", "YÜKSEK KALİTE" };
        for (int i = 0; i < 4; i++)
        {
            // Cards form a 2x2 grid, with i % 2 picking the column and i / 2 the row; mode 3 sits
            // at x .51, y .31.
            int mode = i;
            float x = .01f + (i % 2) * .50f;
            float y = .63f - (i / 2) * .32f;
            var qualityCard = Btn(graphics, "Quality" + i, qualityNames[i], "card", Color.white, Color.white, 34,
                x, y, x + .48f, y + .29f, () => { pendingMode = mode; RefreshQuality(); });
            qualityCards[i] = qualityCard.GetComponent<Image>();
            qualityLabels[i] = qualityCard.GetComponentInChildren<TextMeshProUGUI>();
        }
        qualityStatus = Label(graphics, "QualityStatus", "", 28, KosanAdamV0941UI.Muted, .02f, .02f, .98f, .27f);

        var language = pages[2].transform;
        string[] languageNames = { "SİSTEM", "Türkçe", "English" };
        for (int i = 0; i < 3; i++)
        {
            int mode = i;
            float y = .67f - (i * .33f);
            var row = Btn(language, "Language" + i, languageNames[i], "card", Color.white, Color.white, 36,
                .12f, y, .88f, y + .29f, () => { RA100Language.Select(mode); RefreshLanguage(); RefreshQuality(); RefreshValues(); });
            languageCards[i] = row.GetComponent<Image>();
        }

        var about = pages[3].transform;
        Label(about, "VersionTitle", "Oyun sürümü", 31, KosanAdamV0941UI.Gold, .02f, .76f, .57f, .98f);
        Label(about, "Version", "v" + Application.version, 31, Color.white, .57f, .76f, .98f, .98f);
        // Each link gains an "en/" path segment while English is selected.
        Btn(about, "RA8_About", "Oyun hakkında", "button_quiet", Color.white, Color.white, 29,
            .01f, .40f, .49f, .72f, () => Application.OpenURL("https://game-site.example/" + (RA100Language.English ? "en/" : "") + "about/"));
        Btn(about, "RA8_Privacy", "Gizlilik politikası", "button_cyan", Color.white, dark, 29,
            .51f, .40f, .99f, .72f, () => Application.OpenURL("https://game-site.example/" + (RA100Language.English ? "en/" : "") + "privacy/"));
        Btn(about, "RA8_Terms", "Kullanım koşulları", "button_quiet", Color.white, Color.white, 29,
            .01f, .04f, .49f, .36f, () => Application.OpenURL("https://game-site.example/" + (RA100Language.English ? "en/" : "") + "terms/"));
        Btn(about, "RA8_Support", "Destek", "button_quiet", Color.white, Color.white, 29,
            .51f, .04f, .99f, .36f, () => Application.OpenURL("https://game-site.example/" + (RA100Language.English ? "en/" : "") + "support/"));
        Btn(card.transform, "Done", "TAMAM", "button_gold", Color.white, dark, 40,
            .20f, .035f, .80f, .145f, ClosePanel);

        // The exit dialog is a sibling of the settings panel under the safe area; its No button
        // only hides the dialog.
        exitPanel = KosanAdamV0941UI.Box(safe, "ExitConfirm", "", Color.clear);
        KosanAdamV0941UI.Stretch(exitPanel.GetComponent<RectTransform>());
        KosanAdamV0941UI.ScreenScrim(exitPanel.transform, new Color(.01f, .02f, .04f, .88f));
        var exitCardObject = KosanAdamV0941UI.Box(exitPanel.transform, "ExitCard", "panel", Color.white);
        exitCard = exitCardObject.GetComponent<RectTransform>();
        Label(exitCardObject.transform, "ExitTitle", "OYUNDAN ÇIKIŞ", 48, KosanAdamV0941UI.Gold, .06f, .70f, .94f, .94f);
        Label(exitCardObject.transform, "Question", "Oyunu kapatmak istiyor musun?", 37, Color.white, .06f, .35f, .94f, .71f);
        Btn(exitCardObject.transform, "No", "HAYIR", "button_cyan", Color.white, dark, 38, .06f, .08f, .48f, .31f,
            () => exitPanel.SetActive(false));
        Btn(exitCardObject.transform, "Yes", "EVET", "button_red", Color.white, Color.white, 38, .52f, .08f, .94f, .31f,
            ConfirmExit);

        // Everything starts hidden, and Update shows root once an intro or result screen appears.
        panel.SetActive(false);
        exitPanel.SetActive(false);
        root.SetActive(false);
        ApplySafe();
    }

    /// <summary>
    /// Indexes outside 0..3 are clamped; the active tab gets the cyan skin with dark text, the
    /// others the dark skin with white text.
    /// </summary>
    void SelectTab(int index)
    {
        activeTab = Mathf.Clamp(index, 0, 3);
        for (int i = 0; i < 4; i++)
        {
            pages[i].SetActive(i == activeTab);
            KosanAdamV0941UI.ApplyActionSkin(tabs[i], i == activeTab ? "cyan" : "dark");
            var label = tabs[i].GetComponentInChildren<TMP_Text>(true);
            if (label != null)
                label.color = i == activeTab ? new Color(.045f, .14f, .22f) : Color.white;
        }
    }

    void RefreshLanguage()
    {
        for (int i = 0; i < 3; i++)
        {
            if (languageCards[i] == null) continue;
            // Highlights the row whose index equals RA100Language.Mode, matching the order of the
            // names in BuildUI.
            var sprite = KosanAdamV0941UI.Sprite(i == RA100Language.Mode ? "card_selected" : "card");
            if (sprite != null)
            {
                languageCards[i].sprite = sprite;
                languageCards[i].type = Image.Type.Sliced;
            }
        }
    }

    /// <summary>
    /// Drops the staged quality but keeps the volumes, which were already applied live, and still
    /// saves them.
    /// </summary>
    void CancelPanel()
    {
        if (panel == null || !panel.activeSelf) return;
        pendingMode = RA910Quality.Mode;
        panel.SetActive(false);
        music.SaveSettings();
    }

    /// <summary>
    /// Mutes by storing the current value and setting 0, and unmutes from the stored value clamped
    /// to .01..1 (defaults .35 for music and .80 for effects). Setting slider.value fires the
    /// listener, which applies the volume; music at .6 goes to 0, then back to .6.
    /// </summary>
    void Toggle(bool isMusic)
    {
        var slider = isMusic ? musicSlider : effectsSlider;
        string restore = isMusic ? MusicRestore : EffectsRestore;
        if (slider.value > .001f)
        {
            PlayerPrefs.SetFloat(restore, slider.value);
            slider.value = 0f;
        }
        else slider.value = Mathf.Clamp(PlayerPrefs.GetFloat(restore, isMusic ? .35f : .80f), .01f, 1f);
    }

    /// <summary>
    /// The Done button's path commits pendingMode to RA910Quality before hiding the panel and
    /// saving.
    /// </summary>
    void ClosePanel()
    {
        if (panel == null || !panel.activeSelf) return;
        RA910Quality.Select(pendingMode);
        panel.SetActive(false);
        music.SaveSettings();
    }

    void RefreshValues()
    {
        if (musicValue == null || effectsValue == null) return;
        // Volumes show as rounded percentages, so .347 becomes 35%; the on/off threshold of .001
        // matches Toggle.
        musicValue.text = Mathf.RoundToInt(music.MusicVolume * 100) + "%";
        effectsValue.text = Mathf.RoundToInt(music.EffectsVolume * 100) + "%";
        RA100Language.Bind(musicToggle, music.MusicVolume > .001f ? "AÇIK" : "KAPALI", "");
        RA100Language.Bind(effectsToggle, music.EffectsVolume > .001f ? "AÇIK" : "KAPALI", "");
    }

    void RefreshQuality()
    {
        for (int i = 0; i < 4; i++)
        {
            if (qualityCards[i] == null) continue;
            var sprite = KosanAdamV0941UI.Sprite(i == pendingMode ? "card_selected" : "card");
            if (sprite != null)
            {
                qualityCards[i].sprite = sprite;
                qualityCards[i].type = Image.Type.Sliced;
            }
            qualityLabels[i].color = i == pendingMode ? KosanAdamV0941UI.Gold : Color.white;
        }
        // The status text describes the staged mode, not the one in effect.
        if (qualityStatus != null) qualityStatus.text = RA910Quality.Describe(pendingMode);
    }

    void ApplySafe()
    {
        KosanAdamV0941UI.ApplySafeArea(safe);
        lastW = Screen.width; lastH = Screen.height; lastSafe = Screen.safeArea;
        // Landscape means strictly wider than tall, so a square screen uses the portrait layout.
        bool landscape = Screen.width > Screen.height;
        Anchor(settingsCard, landscape ? .20f : .065f, landscape ? .12f : .15f,
            landscape ? .80f : .935f, landscape ? .88f : .85f);
        Anchor(exitCard, landscape ? .29f : .07f, .32f, landscape ? .71f : .93f, .68f);
        Anchor(introButton.GetComponent<RectTransform>(), landscape ? .925f : .84f, .89f,
            landscape ? .985f : .985f, .985f);
        if (exitButton != null)
            Anchor(exitButton.GetComponent<RectTransform>(), landscape ? .345f : .28f, .018f,
                landscape ? .655f : .72f, .082f);
    }

    /// <summary>
    /// Builds a 0..1 left-to-right slider from a track, fill and 32-pixel handle spanning .07 to
    /// .62 of the row width; its initial value is set without notification.
    /// </summary>
    Slider MakeSlider(Transform parent, string name, float low, float high, float value, Color tint)
    {
        var root = new GameObject(name, typeof(RectTransform), typeof(Slider));
        root.transform.SetParent(parent, false);
        KosanAdamV0941UI.Anchors(root.GetComponent<RectTransform>(), new Vector2(.07f, low),
            new Vector2(.62f, high), Vector2.zero, Vector2.zero);
        var track = KosanAdamV0941UI.Box(root.transform, "Track", "pill", new Color(.14f, .24f, .33f, 1f));
        KosanAdamV0941UI.Anchors(track.GetComponent<RectTransform>(), new Vector2(0, .38f), new Vector2(1, .62f), Vector2.zero, Vector2.zero);
        var fill = KosanAdamV0941UI.Box(root.transform, "Fill", "pill", tint);
        var fillRect = fill.GetComponent<RectTransform>();
        KosanAdamV0941UI.Anchors(fillRect, new Vector2(0, .38f), new Vector2(1, .62f), Vector2.zero, Vector2.zero);
        var handle = KosanAdamV0941UI.Box(root.transform, "Handle", "pill", Color.white);
        var handleRect = handle.GetComponent<RectTransform>();
        KosanAdamV0941UI.Place(handleRect, 0, .5f, 32, 32);
        var slider = root.GetComponent<Slider>();
        slider.minValue = 0;
        slider.maxValue = 1;
        slider.direction = Slider.Direction.LeftToRight;
        slider.fillRect = fillRect;
        slider.handleRect = handleRect;
        slider.targetGraphic = handle.GetComponent<Image>();
        slider.SetValueWithoutNotify(value);
        return slider;
    }

    /// <summary>
    /// Draws a 72x72 gear mask with pixel centres mapped to -1..1: a ring for radius .28 to .62
    /// plus eight teeth between .55 and .79 where cos(8a) exceeds .56. Cleared pixels are white
    /// with zero alpha, so the Image colour tints only the gear.
    /// </summary>
    Sprite CreateGearIcon()
    {
        gearTexture = new Texture2D(72, 72, TextureFormat.RGBA32, false);
        gearTexture.name = "KA0958B_SettingsGear_Transient";
        var pixels = new Color32[72 * 72];
        var white = new Color32(255, 255, 255, 255);
        var clear = new Color32(255, 255, 255, 0);
        for (int y = 0; y < 72; y++)
        for (int x = 0; x < 72; x++)
        {
            float nx = (x + .5f) / 72f * 2f - 1f;
            float ny = (y + .5f) / 72f * 2f - 1f;
            float r = Mathf.Sqrt(nx * nx + ny * ny);
            float a = Mathf.Atan2(ny, nx);
            float teeth = Mathf.Cos(8f * a);
            bool ring = r > .28f && r < .62f;
            bool tooth = r > .55f && r < .79f && teeth > .56f;
            pixels[y * 72 + x] = ring || tooth ? white : clear;
        }
        gearTexture.SetPixels32(pixels);
        // Uploads the pixels without mipmaps and keeps the texture readable.
        gearTexture.Apply(false, false);
        gearTexture.wrapMode = TextureWrapMode.Clamp;
        gearSprite = Sprite.Create(gearTexture, new Rect(0, 0, 72, 72), new Vector2(.5f, .5f));
        return gearSprite;
    }

    /// <summary>
    /// Settings are saved once more, and the generated sprite, texture and UI root are destroyed
    /// explicitly, as Unity does not free them with this component.
    /// </summary>
    void OnDestroy()
    {
        if (music != null) music.SaveSettings();
        if (gearSprite != null) Destroy(gearSprite);
        if (gearTexture != null) Destroy(gearTexture);
        if (root != null) Destroy(root);
    }
}
