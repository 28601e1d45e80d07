using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// KA10 final clean UI pass for Runner: A Bağışı.
/// Scope: UI headers + visible UI text only. Core game systems remain untouched.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(9800)]
public sealed class KA10ReleaseUIFinalV3 : MonoBehaviour
{
    [Header("Single owner — cosmetic only")]
    public bool decorateMenu = true;
    public bool decorateHUD = true;
    public bool decorateSettings = true;
    public bool decorateResult = true;
    public bool showLargeTutorialPrompt = true;

    [HideInInspector] public bool restoreV1Enabled;
    [HideInInspector] public bool restoreV2Enabled;
    [HideInInspector] public bool restoreCompactEnabled;
    [HideInInspector] public bool capturedPreviousStates;

    private static readonly Color Navy = new Color(0.018f, 0.052f, 0.118f, 0.98f);
    private static readonly Color Gold = new Color(1f, 0.76f, 0.08f, 1f);
    private static readonly Color Cyan = new Color(0.16f, 0.90f, 0.98f, 1f);
    private static readonly Color White = new Color(0.97f, 0.98f, 1f, 1f);
    private static readonly Color Muted = new Color(0.72f, 0.82f, 0.92f, 1f);
    private static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

    private GameManager game;
    private KosanAdamV085CoinSystem coins;
    private KosanAdamV08EnergySystem energy;
    private KosanAdamV09ObstacleDirector director;
    private KA10FirstRunTutorial tutorial;
    private KosanAdamV084GameOver result;

    private RectTransform hudSafe;
    private GameObject hud;
    private TextMeshProUGUI scoreValue, coinValue, speedValue, energyValue, obstaclesValue;
    private GameObject tutorialPanel;
    private TextMeshProUGUI promptTitle, promptDetail;

    private RectTransform settingsCard;
    private RectTransform resultCard;
    private Transform currentSettings;
    private Transform currentResult;
    private Transform currentMenu;

    private float nextFind, nextStyle;
    private int lastScreenW = -1, lastScreenH = -1, lastPrompt = -999;
    private float tutorialFinishedUntil = -1f;
    private bool scoreCaptured, scoreWasVisible, energyWasVisible, coinWasVisible;
    private bool hintCaptured, hintWasVisible;
    private bool wasTutorialActive;
    private TMP_Text oldCoinLabel;

    private void OnEnable()
    {
        game = GetComponent<GameManager>();
        coins = GetComponent<KosanAdamV085CoinSystem>();
        energy = GetComponent<KosanAdamV08EnergySystem>();
        director = GetComponent<KosanAdamV09ObstacleDirector>();
        tutorial = GetComponent<KA10FirstRunTutorial>();
        result = GetComponent<KosanAdamV084GameOver>();

        // Other UI components are matched by type name and disabled, so their types need not be
        // referenced here. The compact settings one is disabled only when this component styles
        // settings. OnDisable does not re-enable any of them.
        foreach (MonoBehaviour c in GetComponents<MonoBehaviour>())
        {
            if (c == null || c == this) continue;
            string n = c.GetType().Name;
            if (n == "KA10FinalReleaseUIV1" || n == "KA10ReleaseUIPolishV2" || (n == "KosanAdamV0950bSettingsCompact" && decorateSettings))
                c.enabled = false;
        }
    }

    private void LateUpdate()
    {
        if (game == null) return;

        // lastScreenW and lastScreenH start at -1, so the first frame always runs a full pass.
        bool screen = lastScreenW != Screen.width || lastScreenH != Screen.height;
        // Unscaled time keeps discovery and styling running while timeScale is 0.
        if (Time.unscaledTime >= nextFind || screen)
        {
            nextFind = Time.unscaledTime + 0.35f;
            Discover();
            lastScreenW = Screen.width;
            lastScreenH = Screen.height;
            if (decorateMenu) StyleMenu();
            if (decorateSettings && settingsCard != null) StyleSettings();
            if (decorateResult && resultCard != null) StyleResult();
            if (hudSafe != null)
            {
                KosanAdamV0941UI.ApplySafeArea(hudSafe);
                LayoutHUD();
            }
        }

        // Active settings and result cards are restyled every 0.2 s, reasserting this layout over
        // any change made since. On frames where the full pass also ran, they are styled twice.
        if (Time.unscaledTime >= nextStyle)
        {
            nextStyle = Time.unscaledTime + 0.20f;
            if (settingsCard != null && settingsCard.gameObject.activeInHierarchy && decorateSettings) StyleSettings();
            if (resultCard != null && resultCard.gameObject.activeInHierarchy && decorateResult) StyleResult();
        }

        if (!decorateHUD) return;
        // CreateHUD returns without building while game.scoreText is null, so creation is retried
        // every frame until it exists.
        if (hud == null) CreateHUD();
        if (hud == null) return;

        bool running = game.IsRunning;
        if (hud.activeSelf != running) hud.SetActive(running);
        if (running)
        {
            // Called on every running frame rather than once, so anything that reactivates the
            // base labels is undone on the next frame.
            HideBaseHUD();
            UpdateValues();
            UpdatePrompt();
        }
        else
        {
            if (result == null) result = GetComponent<KosanAdamV084GameOver>();
            // While the Game Over screen is displayed the base HUD stays hidden;
            // once the result UI is closed the base HUD is restored.
            if (result != null && result.IsShowingResult)
                HideBaseHUD();
            else
                RestoreBaseHUD();
            RestoreTutorialHint();
        }
    }
    // Cosmetic-only procedural skins. These components are never saved or queried for gameplay.
    private static Sprite Skin(string kind)
    {
        Sprite cached;
        // The cache is static and shared by every instance. The null check also catches a cached
        // sprite whose native object was destroyed, so that sprite is rebuilt instead of reused.
        if (Sprites.TryGetValue(kind, out cached) && cached != null) return cached;
        const int S = 80;
        Texture2D t = new Texture2D(S, S, TextureFormat.RGBA32, false);
        t.name = "RA_UI_V3_" + kind;
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Bilinear;
        // Unknown kinds, including "navy", fall through to the last dark blue pair.
        Color b = kind == "red" ? new Color(0.84f, 0.15f, 0.19f) : kind == "gold" ? new Color(1f, 0.65f, 0.035f) : kind == "cyan" ? new Color(0.025f, 0.66f, 0.83f) : kind == "dark" ? new Color(0.010f, 0.035f, 0.083f) : new Color(0.020f, 0.073f, 0.160f);
        Color hi = kind == "red" ? new Color(1f, 0.57f, 0.58f) : kind == "gold" ? new Color(1f, 0.91f, 0.31f) : kind == "cyan" ? new Color(0.30f, 0.96f, 1f) : kind == "dark" ? new Color(0.16f, 0.47f, 0.62f) : new Color(0.13f, 0.80f, 0.94f);
        Color32[] cols = new Color32[S * S];
        for (int y = 0; y < S; y++)
        {
            for (int x = 0; x < S; x++)
            {
                // Distance from the pixel centre to an inner square inset 22.5 px from each side.
                // The next line subtracts the 17 px radius, giving a signed distance to a rounded
                // square whose edge sits half a pixel inside the texture. For x = 0 on a middle
                // row, |0.5 - 40| - 22.5 = 17, so d = 0.
                float dx = Mathf.Max(Mathf.Abs(x + 0.5f - S * 0.5f) - (S * 0.5f - 17.5f), 0f);
                float dy = Mathf.Max(Mathf.Abs(y + 0.5f - S * 0.5f) - (S * 0.5f - 17.5f), 0f);
                float d = Mathf.Sqrt(dx * dx + dy * dy) - 17f;
                // Alpha falls from 1 to 0 over the one pixel around d = 0, which anti-aliases the
                // edge. At d = 0 it is 0.5.
                float a = Mathf.Clamp01(0.5f - d);
                // v runs from 0 on the bottom row to 1 on the top, since texture row 0 is the
                // bottom. The base colour is scaled from 0.76 to 1.14 of b, so the top is lighter.
                float v = y / (float)(S - 1);
                Color c = b * (0.76f + 0.38f * v);
                c.a = 1f;
                // Whitening starts above mid-height and peaks at (1 - 0.48) * 1.6 * 0.18 ≈ 0.15 on
                // the top row.
                float shine = Mathf.Clamp01((v - 0.48f) * 1.6f) * 0.18f;
                c = Color.Lerp(c, Color.white, shine);
                // Rim band: within 3.7 px of the edge the colour blends toward the highlight,
                // reaching it fully at d = -0.3.
                if (d > -3.7f) c = Color.Lerp(c, hi, Mathf.Clamp01((d + 3.7f) / 3.4f));
                if (y >= S - 8 && x > 17 && x < S - 17) c = Color.Lerp(c, hi, 0.12f);
                c.a = a;
                cols[y * S + x] = c;
            }
        }
        t.SetPixels32(cols);
        t.Apply(false, false);
        // The 22 px slice border covers the 17.5 px corner curve and the rim. Image.Type.Sliced,
        // set in Decorate, therefore stretches only the straight edges and the centre.
        cached = Sprite.Create(t, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(22, 22, 22, 22));
        cached.name = "RA_UI_V3_" + kind;
        Sprites[kind] = cached;
        return cached;
    }
    private static bool InsidePolygon(float x, float y, Vector2[] points)
    {
        bool inside = false;
        // Standard ray-casting polygon containment (odd crossings = inside).
        int count = points.Length;
        // j trails i by one and starts at the last point, so the closing edge is tested too.
        for (int i = 0, j = count - 1; i < count; j = i++)
        {
            Vector2 pi = points[i];
            Vector2 pj = points[j];
            bool crossesScanline = (pi.y > y) != (pj.y > y);
            // The crossing test guarantees pi.y != pj.y, so the division below never divides by
            // zero.
            if (crossesScanline &&
                x < (pj.x - pi.x) * (y - pi.y) / (pj.y - pi.y) + pi.x)
            {
                inside = !inside;
            }
        }
        return inside;
    }
    private static Sprite Icon(string kind)
    {
        Sprite cached;
        string key = "icon_" + kind;
        if (Sprites.TryGetValue(key, out cached) && cached != null) return cached;

        const int I = 64;
        Texture2D t = new Texture2D(I, I, TextureFormat.RGBA32, false);
        t.name = "RA_V3_" + key;
        t.wrapMode = TextureWrapMode.Clamp;
        Color32[] cols = new Color32[I * I];
        // A filled lightning polygon.
        Vector2[] bolt = new Vector2[]
        {
            new Vector2(33,57), new Vector2(15,28), new Vector2(28,28),
            new Vector2(24,7), new Vector2(51,37), new Vector2(38,37)
        };
        // A five-point star drawn on the coin face.
        Vector2[] star = new Vector2[10];
        for (int i = 0; i < 10; i++)
        {
            // Ten vertices 36 degrees apart, starting straight up. Even ones at radius 16 are the
            // tips and odd ones at 7.8 are the inner corners.
            float a = Mathf.PI * 0.5f + i * Mathf.PI / 5f;
            float r = i % 2 == 0 ? 16f : 7.8f;
            star[i] = new Vector2(32f + Mathf.Cos(a) * r, 32f + Mathf.Sin(a) * r);
        }
        for (int y = 0; y < I; y++)
        {
            for (int x = 0; x < I; x++)
            {
                float px = x + 0.5f, py = y + 0.5f;
                Color c = Color.clear;
                if (kind == "coin")
                {
                    float d = Vector2.Distance(new Vector2(px, py), new Vector2(32, 32));
                    if (d < 28f)
                    {
                        // Rings from the outside in: a light rim from 24 to 28, a dark band from
                        // 20 to 24, and the base fill inside 20.
                        c = d > 24f ? new Color(1f, .88f, .30f) : d > 20f ? new Color(.95f, .48f, .02f) : new Color(1f, .71f, .07f);
                        if (InsidePolygon(px, py, star)) c = new Color(1f, .96f, .48f);
                    }
                }
                else if (kind == "bolt")
                {
                    if (InsidePolygon(px, py, bolt)) c = new Color(1f, .84f, .14f);
                }
                else if (kind == "barrier")
                {
                    // A striped barrier board on two posts.
                    if (px > 5 && px < 59 && py > 20 && py < 48)
                    {
                        // Diagonal stripes with an 18 px period, 9 px of each colour. The next
                        // line then overwrites a 5 px band inside the board's edge with the dark
                        // frame.
                        c = ((px + py * 0.75f) % 18f < 9f) ? new Color(1f, .47f, .06f) : new Color(.98f, .96f, .90f);
                        if (px < 10f || px > 54f || py < 24f || py > 44f) c = new Color(.05f, .09f, .15f);
                    }
                    // The posts sit below the board, at py 8 to 20; the board spans py 20 to 48.
                    if ((px > 12f && px < 17f || px > 47f && px < 52f) && py > 8f && py < 20f)
                        c = new Color(.78f, .84f, .88f);
                }
                cols[y * I + x] = c;
            }
        }
        t.SetPixels32(cols);
        t.Apply(false, false);
        cached = Sprite.Create(t, new Rect(0, 0, I, I), new Vector2(0.5f, 0.5f), 100f);
        cached.name = t.name;
        Sprites[key] = cached;
        return cached;
    }
    private static void AddIcon(Transform parent, string type, float a, float b, float c, float d)
    {
        if (parent == null) return;
        // Reuses the existing icon child, so repeated styling passes update one icon instead of
        // stacking new ones.
        Transform existing = parent.Find("RA_V3_Icon");
        Image icon;
        if (existing == null) icon = KosanAdamV0941UI.Picture(parent, "RA_V3_Icon", Icon(type));
        else icon = existing.GetComponent<Image>();
        if (icon == null) return;
        icon.sprite = Icon(type); icon.color = Color.white; icon.raycastTarget = false;
        icon.preserveAspect = true; SetBounds(icon.rectTransform, a, b, c, d);
    }
    private static void Decorate(Image image, string kind)
    {
        if (image == null) return;
        image.sprite = Skin(kind); image.type = Image.Type.Sliced; image.color = Color.white;
    }
    public static void ApplyExitButtonSkin(Button button)
    {
        if (button == null) return;
        KosanAdamV0941UI.ApplyActionSkin(button, "red");
        TMP_Text text = button.GetComponentInChildren<TMP_Text>(true);
        if (text != null)
        {
            text.color = Color.white;
            text.fontStyle = FontStyles.Bold;
        }
    }
    private static Image Panel(Transform parent, string id, string kind)
    {
        GameObject o = new GameObject(id, typeof(RectTransform), typeof(Image));
        o.transform.SetParent(parent, false);
        Image i = o.GetComponent<Image>();
        Decorate(i, kind);
        i.raycastTarget = false;
        return i;
    }

    private static void SetBounds(RectTransform rt, float xmin, float ymin, float xmax, float ymax)
    {
        // Anchor-only placement with zero offsets, so repeated styling
        // passes never accumulate offsets.
        if (rt == null) return;
        KosanAdamV0941UI.Anchors(rt, new Vector2(xmin, ymin), new Vector2(xmax, ymax), Vector2.zero, Vector2.zero);
    }
    private static void Place(RectTransform r, float x, float y, float w, float h)
    {
        if (r != null) KosanAdamV0941UI.Place(r, x, y, w, h);
    }

    private static RectTransform Find(Transform parent, string path)
    {
        Transform t = parent != null ? parent.Find(path) : null;
        return t != null ? t as RectTransform : null;
    }

    private static void TextStyle(TMP_Text t, int size, Color color, bool alignCenter = true)
    {
        if (t == null) return;
        t.color = color;
        t.fontStyle = FontStyles.Bold;
        // Allow per-label shrink instead of overflow for longer texts.
        t.fontSize = size;
        t.enableAutoSizing = true;
        // Auto-sizing may shrink text to 65% of the requested size, but never below 19: 37 allows
        // 24.05, and 25 allows 19.
        t.fontSizeMin = Mathf.Max(19f, size * 0.65f);
        t.fontSizeMax = size;
        t.overflowMode = TextOverflowModes.Truncate;
        if (alignCenter) t.alignment = TextAlignmentOptions.Center;
        t.outlineWidth = 0.11f;
        t.outlineColor = new Color(0.005f, 0.022f, 0.055f, 0.95f);
        t.raycastTarget = false;
    }

    private static void TextStyle(Transform parent, string name, int size, Color color)
    {
        Transform t = parent != null ? parent.Find(name) : null;
        if (t != null) TextStyle(t.GetComponent<TMP_Text>(), size, color);
    }

    private static void ButtonStyle(RectTransform button, string kind, int textSize)
    {
        if (button == null) return;
        Decorate(button.GetComponent<Image>(), kind);
        TMP_Text t = button.GetComponentInChildren<TMP_Text>(true);
        // Gold buttons get dark text; all other kinds get Navy text.
        TextStyle(t, textSize, kind == "gold" ? new Color(0.11f, 0.075f, 0.01f) : Navy);
    }

    private static void BlockStyle(RectTransform card, string kind)
    {
        if (card == null) return;
        Decorate(card.GetComponent<Image>(), kind);
    }

    // Hide display-only sections through activity state only.
    private static void HideNoninteractive(Transform parent, string name)
    {
        Transform t = parent != null ? parent.Find(name) : null;
        if (t != null) t.gameObject.SetActive(false);
    }
    private void CreateHUD()
    {
        // The base score text's font is reused for every HUD label.
        if (game.scoreText == null) return;
        hud = KosanAdamV0941UI.Root(null, "RA_V3_LaunchHUD", 455, out hudSafe);
        // The overlay never takes input, so touches reach whatever lies beneath it.
        CanvasGroup cg = hud.AddComponent<CanvasGroup>();
        cg.interactable = false;
        cg.blocksRaycasts = false;

        scoreValue = MakeHud("Score", Gold, 79);
        coinValue = MakeHud("Coin", White, 43);
        speedValue = MakeHud("Speed", Cyan, 41);
        energyValue = MakeHud("Energy", White, 37);
        obstaclesValue = MakeHud("Obstacle", White, 37);

        Image p = Panel(hudSafe, "RA_V3_TutorialPrompt", "dark");
        tutorialPanel = p.gameObject;
        TMP_FontAsset font = game.scoreText.font;
        promptTitle = KosanAdamV0941UI.Label(p.transform, "Title", "", 62f, Gold, 0.04f, 0.43f, 0.96f, 0.96f, font);
        promptDetail = KosanAdamV0941UI.Label(p.transform, "Detail", "", 37f, White, 0.04f, 0.08f, 0.96f, 0.48f, font);
        TextStyle(promptTitle, 62, Gold);
        TextStyle(promptDetail, 37, White);
        tutorialPanel.SetActive(false);
        LayoutHUD();
        // Starts hidden; LateUpdate shows it only while the game is running.
        hud.SetActive(false);
    }

    private TextMeshProUGUI MakeHud(string id, Color color, int size)
    {
        Image box = Panel(hudSafe, "RA_V3_" + id, "dark");
        bool hasIcon = id != "Score";
        // With an icon, the text starts at 0.22 of the box, beside the icon that AddIcon places at
        // 0.045–0.235.
        TextMeshProUGUI text = KosanAdamV0941UI.Label(box.transform, "Value", "", size, color,
            hasIcon ? 0.22f : 0.035f, 0.04f, 0.965f, 0.96f,
            game.scoreText.font);
        TextStyle(text, size, color);
        if (hasIcon) AddIcon(box.transform, id == "Coin" ? "coin" : id == "Obstacle" ? "barrier" : "bolt", 0.045f, 0.15f, 0.235f, 0.85f);
        return text;
    }

    private void LayoutHUD()
    {
        if (hudSafe == null || scoreValue == null) return;
        // Square screens take the portrait layout.
        bool landscape = Screen.height < Screen.width;
        if (!landscape)
        {
            // Portrait: score centred in the top row between coin and speed, energy and obstacles
            // in a second row, and the tutorial prompt below them.
            SetBounds(scoreValue.transform.parent as RectTransform, 0.344f, 0.938f, 0.656f, 0.989f);
            SetBounds(coinValue.transform.parent as RectTransform, 0.015f, 0.942f, 0.332f, 0.988f);
            SetBounds(speedValue.transform.parent as RectTransform, 0.668f, 0.942f, 0.985f, 0.988f);
            SetBounds(energyValue.transform.parent as RectTransform, 0.015f, 0.889f, 0.49f, 0.934f);
            SetBounds(obstaclesValue.transform.parent as RectTransform, 0.51f, 0.889f, 0.985f, 0.934f);
            SetBounds(tutorialPanel.transform as RectTransform, 0.055f, 0.75f, 0.945f, 0.868f);
        }
        else
        {
            SetBounds(scoreValue.transform.parent as RectTransform, 0.38f, 0.905f, 0.62f, 0.993f);
            SetBounds(coinValue.transform.parent as RectTransform, 0.018f, 0.918f, 0.285f, 0.992f);
            SetBounds(speedValue.transform.parent as RectTransform, 0.715f, 0.918f, 0.982f, 0.992f);
            SetBounds(energyValue.transform.parent as RectTransform, 0.018f, 0.823f, 0.345f, 0.9f);
            SetBounds(obstaclesValue.transform.parent as RectTransform, 0.655f, 0.823f, 0.982f, 0.9f);
            SetBounds(tutorialPanel.transform as RectTransform, 0.25f, 0.63f, 0.75f, 0.82f);
        }
    }

    private void HideBaseHUD()
    {
        if (game == null || game.scoreText == null) return;
        if (energy == null) energy = GetComponent<KosanAdamV08EnergySystem>();
        // Visibility is recorded once per hide cycle, before anything is hidden. Recording
        // afterwards would store false, and RestoreBaseHUD would then leave the labels hidden.
        if (!scoreCaptured)
        {
            scoreCaptured = true;
            scoreWasVisible = game.scoreText.gameObject.activeSelf;
            energyWasVisible = energy != null && energy.hudRoot != null && energy.hudRoot.activeSelf;
            Transform p = game.scoreText.transform.parent;
            oldCoinLabel = p != null ? p.Find("V085_AltinSayaci")?.GetComponent<TMP_Text>() : null;
            coinWasVisible = oldCoinLabel != null && oldCoinLabel.gameObject.activeSelf;
        }
        if (game.scoreText.gameObject.activeSelf) game.scoreText.gameObject.SetActive(false);
        // Keep gameplay energy logic active; hide only its base presentation.
        if (energy != null && energy.hudRoot != null && energy.hudRoot.activeSelf) energy.hudRoot.SetActive(false);
        if (oldCoinLabel != null && oldCoinLabel.gameObject.activeSelf) oldCoinLabel.gameObject.SetActive(false);
    }

    private void RestoreBaseHUD()
    {
        // Without a prior capture there is nothing to restore, so the base HUD is left as it is.
        if (!scoreCaptured) return;
        if (game != null && game.scoreText != null) game.scoreText.gameObject.SetActive(scoreWasVisible);
        if (energy != null && energy.hudRoot != null) energy.hudRoot.SetActive(energyWasVisible);
        if (oldCoinLabel != null) oldCoinLabel.gameObject.SetActive(coinWasVisible);
        // Clearing the flag makes the next HideBaseHUD record fresh visibility.
        scoreCaptured = false;
    }

    private void UpdateValues()
    {
        if (coins == null) coins = GetComponent<KosanAdamV085CoinSystem>();
        if (energy == null) energy = GetComponent<KosanAdamV08EnergySystem>();
        if (director == null) director = GetComponent<KosanAdamV09ObstacleDirector>();
        scoreValue.text = game.CurrentScore.ToString("N0");
        coinValue.text = "ALTIN  " + ((coins != null ? coins.PickedCount : 0).ToString());
        // During a boost, remaining seconds are rounded up: 2.3 gives "TURBO  3 sn". Otherwise the
        // world speed multiplier shows with one decimal, for example "HIZ  x1.5".
        speedValue.text = energy != null && energy.IsBoosting ? "TURBO  " + (Mathf.CeilToInt(energy.BoostRemaining).ToString()) + " sn" : "HIZ  x" + GameManager.WorldSpeedMultiplier.ToString("F1");
        int level = director != null ? Mathf.Max(1, director.Level) : 1;
        int e = energy != null ? energy.Energy : 0;
        // Level and capacity are each at least 1. With neither a director nor an energy system the
        // line reads "SV 1    ENERJİ 0/5".
        int cap = energy != null ? Mathf.Max(1, energy.energyCapacity) : 5;
        energyValue.text = "SV " + level.ToString() + "    ENERJİ " + e.ToString() + "/" + cap.ToString();
        obstaclesValue.text = "ENGEL  " + (energy != null ? energy.PassedObstacles : 0).ToString();
    }
    private void UpdatePrompt()
    {
        if (tutorial == null) tutorial = GetComponent<KA10FirstRunTutorial>();
        if (tutorialPanel == null) return;
        bool show = showLargeTutorialPrompt && tutorial != null && tutorial.IsTutorialActive;
        // When the tutorial has just gone inactive at stage 6 or later, a completion banner is
        // held for 1.8 s of GameManager.Rc4Clock.
        if (wasTutorialActive && !show && tutorial != null && tutorial.CurrentStage >= 6)
            tutorialFinishedUntil = GameManager.Rc4Clock + 1.8f;
        // This tracks the displayed state, so with showLargeTutorialPrompt off the banner never
        // triggers.
        wasTutorialActive = show;
        bool showFinish = !show && GameManager.Rc4Clock < tutorialFinishedUntil;
        bool visiblePrompt = show || showFinish;
        if (tutorialPanel.activeSelf != visiblePrompt) tutorialPanel.SetActive(visiblePrompt);
        if (!visiblePrompt) { RestoreTutorialHint(); return; }
        if (showFinish)
        {
            RestoreTutorialHint();
            promptTitle.text = "OYUN BAŞLADI!";
            promptDetail.text = "İstiklal'de koşmaya devam et";
            return;
        }
        // The tutorial's own hint setting is saved once and kept off while the large prompt
        // replaces it. RestoreTutorialHint writes it back.
        if (!hintCaptured)
        {
            hintWasVisible = tutorial.showTutorialHint;
            hintCaptured = true;
        }
        tutorial.showTutorialHint = false;
        int stage = tutorial.CurrentStage;
        // Text is rebuilt only when the stage changes. RestoreTutorialHint resets lastPrompt to
        // -999, so the next display always writes.
        if (stage == lastPrompt) return;
        lastPrompt = stage;
        string[] titles = { "SOLA KAYDIR", "SAĞA KAYDIR", "ZIPLA", "AŞAĞI KAYDIR · KAY", "ALTINLARI TOPLA", "YUKARI KAYDIR · HIZLAN" };
        string[] details = { "Sol şeride geç  |  PC: Sol ok", "Sağ şeride geç  |  PC: Sağ ok", "Kısa dokun  |  PC: Space", "Aşağı kaydır  |  PC: Aşağı ok", "Yoldaki altınları topla", "Yukarı kaydır  |  PC: W / Yukarı ok" };
        // Stages 0 to 5 map to the six entries and show as 1/6 to 6/6; stage 2 gives "ZIPLA
        // 3/6". Any other stage hides the panel.
        if (stage >= 0 && stage < titles.Length) { promptTitle.text = titles[stage] + "   " + (stage + 1) + "/6"; promptDetail.text = details[stage]; }
        else tutorialPanel.SetActive(false);
    }
    private void RestoreTutorialHint()
    {
        // Writes back only when a value was captured, so a hint setting never read here is not
        // overwritten.
        if (hintCaptured && tutorial != null) tutorial.showTutorialHint = hintWasVisible;
        hintCaptured = false;
        lastPrompt = -999;
    }
    private void Discover()
    {
        // Menu and settings are searched under this object. The result card is searched with
        // GameObject.Find, which finds only active objects, so the previous reference is kept
        // while Game Over is inactive.
        Transform menu = transform.Find("V0941_Start/SafeArea");
        if (menu != null) currentMenu = menu;

        Transform sc = transform.Find("V0941_Settings/SafeArea/SettingsFullScreen/SettingsCard");
        // Competing layout components are disabled only when a new card instance is found, not on
        // every pass.
        if (sc != null && sc != currentSettings)
        {
            currentSettings = sc;
            settingsCard = sc as RectTransform;
            KosanAdamV0950bSettingsCompact compact = GetComponent<KosanAdamV0950bSettingsCompact>();
            if (compact != null && decorateSettings) compact.enabled = false;
            Transform group = transform.Find("V0941_Settings");
            if (group != null)
            {
                KosanAdamV0942lResponsiveUI responsive = group.GetComponent<KosanAdamV0942lResponsiveUI>();
                if (responsive != null && decorateSettings) responsive.enabled = false;
            }
        }

        GameObject gameOver = GameObject.Find("V0941_GameOver");
        Transform rc = gameOver != null ? gameOver.transform.Find("SafeArea/ResultPanel/PremiumResultCard") : null;
        if (rc != null && rc != currentResult)
        {
            currentResult = rc;
            resultCard = rc as RectTransform;
            KosanAdamV0942lResponsiveUI responsive = gameOver.GetComponent<KosanAdamV0942lResponsiveUI>();
            if (responsive != null && decorateResult) responsive.enabled = false;
        }
    }

    private void StyleMenu()
    {
        if (currentMenu == null) return;
        ButtonStyle(Find(currentMenu, "Play"), "gold", 53);

        RectTransform content = Find(currentMenu, "V0950_Destinasyonlar/KA10_CardViewport/KA10_CardContent");
        if (content == null) return;
        RectTransform viewport = Find(currentMenu, "V0950_Destinasyonlar/KA10_CardViewport");
        if (viewport == null) return;
        // Only the single-card case is restyled; with any other count the carousel is left alone.
        if (content.childCount != 1) return;

        RectTransform card = content.GetChild(0) as RectTransform;
        if (card == null) return;
        // Card width follows the live viewport width.
        float vw = Mathf.Max(80f, viewport.rect.width);
        card.anchorMin = new Vector2(0f, 0f);
        card.anchorMax = new Vector2(0f, 1f);
        card.pivot = new Vector2(0f, 0.5f);
        card.sizeDelta = new Vector2(vw * 0.94f, 0f);
        card.anchoredPosition = new Vector2(vw * 0.03f, 0f);
        content.sizeDelta = new Vector2(vw, 0f);
        Decorate(card.GetComponent<Image>(), "gold");

        RectTransform city = Find(card, "Sehir");
        TMP_Text cityText = city != null ? city.GetComponent<TMP_Text>() : null;
        if (cityText != null) TextStyle(cityText, 31, White);
        TextStyle(card, "Durum", 21, Gold);

        // The single card must not accept a horizontal drag.
        ScrollRect scroll = viewport.parent.GetComponent<ScrollRect>();
        if (scroll != null) { scroll.horizontal = false; scroll.velocity = Vector2.zero; }
    }

    private static void TuneSlider(RectTransform card, string id, string kind)
    {
        RectTransform s = Find(card, id);
        if (s == null) return;
        BlockStyle(Find(s, "Track"), "dark");
        BlockStyle(Find(s, "Fill"), kind);
        BlockStyle(Find(s, "Handle"), "gold");
    }

    private void StyleSettings()
    {
        if (settingsCard == null) return;
        // The size reference is the card's grandparent, the SafeArea on the searched path.
        RectTransform overlay = settingsCard.parent != null && settingsCard.parent.parent != null ? settingsCard.parent.parent as RectTransform : null;
        if (overlay == null) return;
        bool landscape = Screen.height < Screen.width;
        // Width is a share of the overlay, floored at 400 before the share is taken, then capped.
        // A portrait overlay 1080 wide gives min(860, 972) = 860.
        float w = Mathf.Min(landscape ? 1000f : 860f, Mathf.Max(400f, overlay.rect.width) * (landscape ? 0.65f : 0.90f));
        // Height works the same way: a portrait overlay 1920 high gives min(820, 1075.2) = 820.
        float h = Mathf.Min(landscape ? 760f : 820f, Mathf.Max(500f, overlay.rect.height) * (landscape ? 0.79f : 0.56f));
        Place(settingsCard, 0.5f, 0.51f, w, h);
        BlockStyle(settingsCard, "navy");

        HideNoninteractive(settingsCard, "CharactersHeading");
        HideNoninteractive(settingsCard, "CharacterChoices");

        SetBounds(Find(settingsCard, "Title"), 0.07f, 0.82f, 0.93f, 0.97f);
        SetBounds(Find(settingsCard, "MusicLabel"), 0.08f, 0.69f, 0.77f, 0.78f);
        SetBounds(Find(settingsCard, "MusicPercent"), 0.78f, 0.69f, 0.94f, 0.78f);
        SetBounds(Find(settingsCard, "MusicSlider"), 0.10f, 0.55f, 0.90f, 0.65f);
        SetBounds(Find(settingsCard, "FXLabel"), 0.08f, 0.42f, 0.76f, 0.51f);
        SetBounds(Find(settingsCard, "FXPercent"), 0.78f, 0.42f, 0.94f, 0.51f);
        SetBounds(Find(settingsCard, "EffectsSlider"), 0.10f, 0.28f, 0.90f, 0.38f);
        // Buttons scale with the card, so they keep their proportions when the caps apply.
        Place(Find(settingsCard, "RA_TutorialReplayButton"), 0.5f, 0.205f, w * 0.73f, h * 0.10f);
        Place(Find(settingsCard, "Done"), 0.5f, 0.082f, w * 0.76f, h * 0.14f);
        TextStyle(settingsCard, "Title", 60, White);
        TextStyle(settingsCard, "MusicLabel", 37, Gold);
        TextStyle(settingsCard, "FXLabel", 37, Cyan);
        TextStyle(settingsCard, "MusicPercent", 33, White);
        TextStyle(settingsCard, "FXPercent", 33, White);
        ButtonStyle(Find(settingsCard, "RA_TutorialReplayButton"), "cyan", 30);
        ButtonStyle(Find(settingsCard, "Done"), "gold", 46);
        TuneSlider(settingsCard, "MusicSlider", "gold");
        TuneSlider(settingsCard, "EffectsSlider", "cyan");
    }

    private static void StatStyle(RectTransform card, string id)
    {
        RectTransform stat = Find(card, id);
        if (stat == null) return;
        BlockStyle(stat, "dark");
        // The obstacle stat gets the barrier icon; any other stat gets the coin icon.
        AddIcon(stat, id == "Stat_GEÇİLEN ENGEL" ? "barrier" : "coin", 0.04f, 0.18f, 0.25f, 0.83f);
        SetBounds(Find(stat, "Name"), 0.27f, 0.07f, 0.98f, 0.50f);
        SetBounds(Find(stat, "Value"), 0.27f, 0.48f, 0.98f, 0.96f);
        TextStyle(stat, "Name", 25, Muted);
        TextStyle(stat, "Value", 50, Gold);
    }

    private void StyleResult()
    {
        if (resultCard == null) return;
        RectTransform overlay = resultCard.parent as RectTransform;
        if (overlay == null) return;
        bool landscape = Screen.height < Screen.width;
        // A landscape overlay of 1920x1080 gives w = min(1520, 1670.4) = 1520, and on the next
        // line h = min(850, 907.2) = 850.
        float w = Mathf.Min(landscape ? 1520f : 930f, Mathf.Max(350f, overlay.rect.width) * (landscape ? 0.87f : 0.91f));
        float h = Mathf.Min(landscape ? 850f : 1310f, Mathf.Max(510f, overlay.rect.height) * (landscape ? 0.84f : 0.74f));
        Place(resultCard, 0.5f, 0.505f, w, h);
        BlockStyle(resultCard, "navy");

        // Portrait uses a vertical hierarchy. Landscape is deliberately wide.
        if (!landscape)
        {
            SetBounds(Find(resultCard, "Heading"), 0.05f, 0.89f, 0.95f, 0.975f);
            SetBounds(Find(resultCard, "Subheading"), 0.06f, 0.81f, 0.94f, 0.88f);
            SetBounds(Find(resultCard, "ScoreTitle"), 0.10f, 0.765f, 0.90f, 0.828f);
            SetBounds(Find(resultCard, "FinalScore"), 0.09f, 0.650f, 0.91f, 0.780f);
            Place(Find(resultCard, "Stat_GEÇİLEN ENGEL"), 0.270f, 0.588f, w * 0.42f, h * 0.105f);
            Place(Find(resultCard, "Stat_EN İYİ PUAN"), 0.730f, 0.588f, w * 0.42f, h * 0.105f);
            Place(Find(resultCard, "CoinStat"), 0.500f, 0.472f, w * 0.88f, h * 0.100f);
            Place(Find(resultCard, "Replay"), 0.500f, 0.355f, w * 0.84f, h * 0.090f);
            Place(Find(resultCard, "RA_EgitimleBasla"), 0.500f, 0.259f, w * 0.81f, h * 0.079f);
            Place(Find(resultCard, "Settings"), 0.500f, 0.165f, w * 0.81f, h * 0.079f);
            Place(Find(resultCard, "Close"), 0.500f, 0.073f, w * 0.81f, h * 0.079f);
        }
        else
        {
            SetBounds(Find(resultCard, "Heading"), 0.06f, 0.84f, 0.94f, 0.97f);
            SetBounds(Find(resultCard, "Subheading"), 0.07f, 0.76f, 0.50f, 0.845f);
            SetBounds(Find(resultCard, "ScoreTitle"), 0.06f, 0.66f, 0.52f, 0.76f);
            SetBounds(Find(resultCard, "FinalScore"), 0.06f, 0.46f, 0.52f, 0.69f);
            Place(Find(resultCard, "Stat_GEÇİLEN ENGEL"), 0.155f, 0.375f, w * 0.22f, h * 0.17f);
            Place(Find(resultCard, "Stat_EN İYİ PUAN"), 0.405f, 0.375f, w * 0.22f, h * 0.17f);
            Place(Find(resultCard, "CoinStat"), 0.280f, 0.165f, w * 0.47f, h * 0.160f);
            Place(Find(resultCard, "Replay"), 0.765f, 0.660f, w * 0.34f, h * 0.150f);
            Place(Find(resultCard, "RA_EgitimleBasla"), 0.765f, 0.470f, w * 0.34f, h * 0.135f);
            Place(Find(resultCard, "Settings"), 0.765f, 0.290f, w * 0.34f, h * 0.135f);
            Place(Find(resultCard, "Close"), 0.765f, 0.115f, w * 0.34f, h * 0.130f);
        }
        TextStyle(resultCard, "Heading", 60, Gold);
        TextStyle(resultCard, "ScoreTitle", 35, Gold);
        TextStyle(resultCard, "FinalScore", landscape ? 140 : 135, Gold);
        TextStyle(resultCard, "Subheading", 37, Cyan);
        StatStyle(resultCard, "Stat_GEÇİLEN ENGEL");
        StatStyle(resultCard, "Stat_EN İYİ PUAN");
        RectTransform cs = Find(resultCard, "CoinStat");
        BlockStyle(cs, "dark");
        TextStyle(cs, "Coins", landscape ? 34 : 36, Gold);
        TextStyle(cs, "Points", landscape ? 27 : 28, Muted);
        ButtonStyle(Find(resultCard, "Replay"), "gold", landscape ? 45 : 43);
        ButtonStyle(Find(resultCard, "RA_EgitimleBasla"), "cyan", landscape ? 35 : 33);
        ButtonStyle(Find(resultCard, "Settings"), "cyan", landscape ? 39 : 37);
        ButtonStyle(Find(resultCard, "Close"), "cyan", landscape ? 39 : 37);
    }

    /// <summary>
    /// The base HUD and the tutorial hint are handed back before the overlay is hidden or
    /// destroyed, so disabling this component never leaves them hidden.
    /// </summary>
    private void OnDisable() { RestoreBaseHUD(); RestoreTutorialHint(); if (hud != null) hud.SetActive(false); }
    private void OnDestroy() { RestoreBaseHUD(); RestoreTutorialHint(); if (hud != null) Destroy(hud); }
}
