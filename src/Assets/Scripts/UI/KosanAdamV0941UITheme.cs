/*
 * ScriptableObject holding the mobile UI's theme data: an optional TMP font, two wordmark
 * textures, a colour palette, screen heading strings, keyed language entries and text sizes. The
 * static Current property finds the asset by a fixed Resources path.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// V0.9 — bundled polished mobile UI theme.
/// Loaded at runtime from Resources.
/// </summary>
[CreateAssetMenu(fileName = "KosanAdamUITheme", menuName = "Kosan Adam/Mobile UI Theme")]
public sealed class KosanAdamV0941UITheme : ScriptableObject
{
    /// <summary>
    /// Resources.Load runs on every access and returns null if no theme asset exists at this path,
    /// so callers must handle null.
    /// </summary>
    public static KosanAdamV0941UITheme Current { get { return Resources.Load<KosanAdamV0941UITheme>("KosanAdam/UI/MobileUITheme"); } }

    [Header("Font (optional, dynamic TMP fallback otherwise)")]
    public TMP_FontAsset interfaceFont;
    public Texture2D turkishWordmark;
    public Texture2D englishWordmark;

    [Header("Colors / Istanbul arcade")]
    public Color navy = new Color(0.028f, 0.078f, 0.145f, 0.97f);
    public Color dark = new Color(0.018f, 0.042f, 0.085f, 0.94f);
    public Color gold = new Color(1f, 0.74f, 0.16f, 1f);
    public Color turquoise = new Color(0.18f, 0.83f, 0.87f, 1f);
    public Color white = new Color(0.97f, 0.97f, 1f, 1f);
    public Color muted = new Color(0.68f, 0.8f, 0.9f, 1f);
    public Color scrim = new Color(0.008f, 0.018f, 0.042f, 0.68f);

    [Header("Screen headings")]
    public string gameTitle = "KOŞAN ADAM";
    public string titleSubtitle = "İSTİKLAL'DE KOŞ!";
    public string chooseTitle = "KARAKTERİNİ SEÇ";
    public string settingsTitle = "AYARLAR";
    public string gameOverTitle = "EYVAH, TAKILDIN!";

    [Header("Language / brand (managed by V1.0 Management Hub)")]
    public LanguageEntry[] languageEntries = new LanguageEntry[0];

    [System.Serializable]
    public sealed class LanguageEntry
    {
        public string key, source, tr, en;
    }

    [Header("Sizing (1080 x 1920 reference)")]
    [Range(28f,110f)] public float headingSize = 82f;
    [Range(24f,65f)] public float bodyHeadingSize = 44f;
    [Range(20f,60f)] public float buttonSize = 42f;
}
