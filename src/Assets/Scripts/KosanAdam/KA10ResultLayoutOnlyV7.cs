/*
 * Lays out a result card and its named children inside a safe-area rect, but only while that card
 * is active in the hierarchy. Bind supplies the card and safe area and applies once. LateUpdate
 * applies again when the card becomes visible, or when the screen size, Screen.safeArea or the
 * safe rect's size changes. Apply sizes the card from the safe rect, then picks a portrait or a
 * landscape set of fractional slots for the headings, the stats and a stacked column of action
 * buttons. Children are looked up by name under the card, and any that are not found are skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// YALNIZ &quot;Sonuç Ekranı&quot; açıkken çalışan ikinci, küçük düzenleme.
/// Diğer ekranlara dokunmaz. Yan cihazlarda
/// puan/can/coin ve butonlar mevcut satırlar içine yerleşir; kart ekrana taşmaz.
/// </summary>
[DisallowMultipleComponent]
[DefaultExecutionOrder(15000)]
public sealed class KA10ResultLayoutOnlyV7 : MonoBehaviour
{
    /// <summary>
    /// Fractions of the safe-area height; Apply clamps them again to the same range, so values set
    /// from code stay bounded too.
    /// </summary>
    [Header("Only Game Over; no other screen is modified")]
    [Range(.78f, .94f)] public float portraitCardHeight = .87f;
    [Range(.78f, .94f)] public float landscapeCardHeight = .87f;

    private RectTransform card;
    private RectTransform safeArea;
    /// <summary>
    /// Last applied screen size; -1 makes the next visible LateUpdate apply the layout.
    /// </summary>
    private int lastW = -1, lastH = -1;
    private Rect lastSafe;
    private Vector2 lastSize;
    private bool wasVisible;
    /// <summary>
    /// The order here is the top-to-bottom button order; missing children are skipped and leave no
    /// gap.
    /// </summary>
    private readonly string[] actions = { "Replay", "RA_EgitimleBasla", "Settings", "Close", "Exit" };

    public void Bind(RectTransform resultCard, RectTransform safe)
    {
        // The caches are reset so a later LateUpdate still applies the layout if this Apply
        // returns early on a degenerate rect.
        card = resultCard; safeArea = safe; lastW = lastH = -1; wasVisible = false; Apply();
    }

    void OnEnable() { lastW = lastH = -1; wasVisible = false; }

    void LateUpdate()
    {
        if (card == null || safeArea == null) return;
        // Clearing wasVisible while the card is hidden makes it get laid out again on each
        // showing.
        if (!card.gameObject.activeInHierarchy) { wasVisible = false; return; }
        if (!wasVisible || lastW != Screen.width || lastH != Screen.height || lastSafe != Screen.safeArea || lastSize != safeArea.rect.size)
        { Apply(); wasVisible = true; }
    }

    /// <summary>
    /// Find with a plain name searches direct children of the card only.
    /// </summary>
    RectTransform Child(string name) => card == null ? null : card.Find(name) as RectTransform;

    void Place(string id, float x, float y, float w, float h)
    {
        RectTransform r = Child(id); if (r != null) KosanAdamV0941UI.Place(r, x, y, w, h);
    }

    void Bounds(string id, float x0, float y0, float x1, float y1)
    {
        RectTransform r = Child(id); if (r != null) KosanAdamV0941UI.Anchors(r, new Vector2(x0, y0), new Vector2(x1, y1), Vector2.zero, Vector2.zero);
    }

    void Apply()
    {
        if (card == null || safeArea == null) return;
        KosanAdamV0941UI.ApplySafeArea(safeArea);
        // Forces the canvas to update so that the rect read next reflects the safe area just
        // applied.
        Canvas.ForceUpdateCanvases();
        float sw = safeArea.rect.width, sh = safeArea.rect.height;
        // Returns before caching, so the next LateUpdate retries until the rect has a real size.
        if (sw <= 1f || sh <= 1f) return;
        lastW = Screen.width; lastH = Screen.height; lastSafe = Screen.safeArea; lastSize = safeArea.rect.size;
        // A square screen counts as portrait.
        bool portrait = Screen.height >= Screen.width;
        float maxW = portrait ? 980f : 1530f, wide = portrait ? .90f : .875f;
        // Example: portrait with a safe width of 1000 gives min(980, 900) = 900; landscape at 2000
        // gives min(1530, 1750) = 1530.
        float cardW = Mathf.Min(maxW, sw * wide);
        // Example: portrait with a safe height of 1600 and .87 gives min(1580, 1392) = 1392.
        float cardH = Mathf.Min(portrait ? 1580f : 900f, sh * Mathf.Clamp(portrait ? portraitCardHeight : landscapeCardHeight, .78f, .94f));
        KosanAdamV0941UI.Place(card, .5f, .5f, cardW, cardH);

        if (portrait)
        {
            // Başlıklar, stat satırı ve butonlar kartın bağımsız dilimlerine bağlıdır.
            Bounds("Heading",          .06f, .914f, .94f, .978f);
            Bounds("Subheading",       .08f, .861f, .92f, .911f);
            Bounds("ScoreTitle",       .12f, .805f, .88f, .857f);
            Bounds("FinalScore",       .08f, .713f, .92f, .803f);
            // Position is a fraction of the card, while size is converted to units from cardW and
            // cardH.
            Place("Stat_GEÇİLEN ENGEL", .269f, .653f, cardW * .425f, cardH * .087f);
            Place("Stat_EN İYİ PUAN",  .731f, .653f, cardW * .425f, cardH * .087f);
            Place("CoinStat",          .500f, .551f, cardW * .870f, cardH * .081f);
            LayoutActions(.50f, .86f * cardW, .034f, .491f, cardH, .015f);
        }
        else
        {
            Bounds("Heading",          .055f, .870f, .945f, .975f);
            Bounds("Subheading",       .060f, .790f, .490f, .857f);
            Bounds("ScoreTitle",       .075f, .701f, .515f, .782f);
            Bounds("FinalScore",       .075f, .490f, .515f, .697f);
            Place("Stat_GEÇİLEN ENGEL", .168f, .404f, cardW * .214f, cardH * .155f);
            Place("Stat_EN İYİ PUAN",  .418f, .404f, cardW * .214f, cardH * .155f);
            Place("CoinStat",          .293f, .205f, cardW * .474f, cardH * .144f);
            // In landscape the buttons form a right-hand column beside the score block.
            LayoutActions(.763f, .352f * cardW, .058f, .830f, cardH, .025f);
        }
    }

    void LayoutActions(float x, float width, float bottom, float top, float h, float gap)
    {
        int count = 0;
        // The present children are counted first so the span is split evenly among them.
        foreach (string id in actions) if (Child(id) != null) count++;
        if (count == 0) return;
        // Example (portrait, all five present): (.491 - .034 - .015*4) / 5 = .0794 of the card
        // height per button.
        float buttonH = (top - bottom - gap * (count - 1)) / count;
        int r = 0;
        foreach (string id in actions)
        {
            RectTransform b = Child(id); if (b == null) continue;
            // Rows are centred from the top down: row 0 sits at .491 - .0397 = .4513, and each
            // following row is .0944 lower.
            float y = top - buttonH * .5f - r * (buttonH + gap);
            // Height is a fraction turned into units by h; for example .0794 * 1392 ≈ 110.5.
            KosanAdamV0941UI.Place(b, x, y, width, buttonH * h);
            TMP_Text txt = b.GetComponentInChildren<TMP_Text>(true);
            if (txt != null)
            {
                txt.enableWordWrapping = false;
                txt.enableAutoSizing = true;
                txt.overflowMode = TextOverflowModes.Truncate;
                // Caps the font at 46 or 55% of the button height; at 110.5 this gives 46, with an
                // autosize floor of 25.3.
                float max = Mathf.Min(46f, buttonH * h * .55f);
                txt.fontSizeMin = max * .55f; txt.fontSizeMax = max;
            }
            r++;
        }
    }

}
