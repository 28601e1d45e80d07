/*
 * Translates UI text between Turkish and English through the theme's language entry table, looking
 * an entry up either by its key (Get) or by its Turkish source text (Tr). A missing translation
 * falls back to the entry's source text, then to the string passed in. The chosen mode lives in
 * PlayerPrefs. Bind writes a translated label and remembers what it wrote, so Select can rewrite
 * every bound label through Refresh. A label that has been destroyed, or whose text was changed by
 * other code, stops being rewritten and is dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// RA100 — Türkçe / English. Tablo: KosanAdamV0941UITheme.languageEntries {key, source, tr, en}.
/// Get anahtarla, Tr Türkçe kaynak metinle çevirir; Bind edilen yazılar dil değişince yeniden çevrilir.
/// </summary>
public static class RA100Language
{
    const string ModeKey = "KosanAdam.RA100.Language";
    static readonly CultureInfo TurkishCulture = new CultureInfo("tr-TR");
    static readonly CultureInfo EnglishCulture = new CultureInfo("en-US");
    /// <summary>
    /// Dropped is a reused scratch list, because Bindings cannot lose entries while it is being
    /// enumerated.
    /// </summary>
    static readonly Dictionary<TMP_Text, Binding> Bindings = new Dictionary<TMP_Text, Binding>();
    static readonly List<TMP_Text> Dropped = new List<TMP_Text>();

    sealed class Binding { public string source, suffix, text; }

    /// <summary>
    /// Increments on each Select, even when the stored mode does not change.
    /// </summary>
    public static int Revision { get; private set; }
    // 0 sistem, 1 Türkçe, 2 English
    public static int Mode => Mathf.Clamp(PlayerPrefs.GetInt(ModeKey, 0), 0, 2);
    // Sistem: Türkçe cihazda Türkçe, başka dilde English; dili bilinmeyen cihazda oyunun kendi dili Türkçe.
    public static bool English => Mode == 2 || (Mode == 0 && CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "tr" && !CultureInfo.CurrentUICulture.Equals(CultureInfo.InvariantCulture));
    public static IFormatProvider Culture => English ? EnglishCulture : TurkishCulture;

    public static void Select(int mode)
    {
        // Out-of-range modes are clamped, so Select(5) stores 2 (English) and Select(-1) stores 0
        // (system).
        PlayerPrefs.SetInt(ModeKey, Mathf.Clamp(mode, 0, 2));
        PlayerPrefs.Save();
        Revision++;
        Refresh();
    }

    public static string Get(string key)
    {
        KosanAdamV0941UITheme.LanguageEntry entry = Find(key, true);
        // An unknown key, or a missing theme, returns the key itself.
        return entry != null ? Pick(entry, key) : key;
    }

    public static string Tr(string turkishSource)
    {
        KosanAdamV0941UITheme.LanguageEntry entry = Find(turkishSource, false);
        return entry != null ? Pick(entry, turkishSource) : turkishSource;
    }

    public static void Bind(TMP_Text label, string source, string suffix = "")
    {
        // GetComponentInChildren kapalı bir düğmede null döner (GameManager.Rc4Show).
        if (label == null) return;
        Binding binding;
        if (!Bindings.TryGetValue(label, out binding))
        {
            // Destroyed labels are swept only when a new label is added, which keeps the
            // dictionary from growing with dead entries between refreshes.
            DropDestroyed();
            binding = new Binding();
            Bindings[label] = binding;
        }
        // The exact text written is kept so that Refresh can tell whether other code has
        // overwritten the label. For example, Bind(label, "Oyna", " x2") stores and shows
        // Tr("Oyna") + " x2".
        binding.source = source; binding.suffix = suffix; binding.text = Tr(source) + suffix;
        label.text = binding.text;
    }

    public static void SetLiteral(TMP_Text label, string text)
    {
        // Removing the binding stops a later language change from replacing this literal text.
        Bindings.Remove(label);
        label.text = text;
    }

    static void Refresh()
    {
        Dropped.Clear();
        foreach (KeyValuePair<TMP_Text, Binding> pair in Bindings)
        {
            TMP_Text label = pair.Key; Binding binding = pair.Value;
            // Yok edilen ya da sonradan .text ile yazılan etiket artık bağlı değildir.
            if (label == null || label.text != binding.text) { Dropped.Add(label); continue; }
            binding.text = Tr(binding.source) + binding.suffix;
            label.text = binding.text;
        }
        // Removal happens after the loop because changing a Dictionary while enumerating it
        // throws.
        foreach (TMP_Text label in Dropped) Bindings.Remove(label);
        Dropped.Clear();
    }

    static void DropDestroyed()
    {
        Dropped.Clear();
        foreach (TMP_Text label in Bindings.Keys) if (label == null) Dropped.Add(label);
        foreach (TMP_Text label in Dropped) Bindings.Remove(label);
        Dropped.Clear();
    }

    static string Pick(KosanAdamV0941UITheme.LanguageEntry entry, string fallback)
    {
        // Fallback chain: if the chosen language's text is empty, the entry's source is used, and
        // if that is also empty, the caller's string is used. In English mode, an entry with an
        // empty en and source "Oyna" gives "Oyna".
        string text = English ? entry.en : entry.tr;
        if (string.IsNullOrEmpty(text)) text = entry.source;
        return string.IsNullOrEmpty(text) ? fallback : text;
    }

    static KosanAdamV0941UITheme.LanguageEntry Find(string text, bool byKey)
    {
        KosanAdamV0941UITheme theme = KosanAdamV0941UI.Theme;
        // An empty or null text never matches, so Get("") and Tr(null) return their argument
        // unchanged.
        if (theme == null || theme.languageEntries == null || string.IsNullOrEmpty(text)) return null;
        foreach (KosanAdamV0941UITheme.LanguageEntry entry in theme.languageEntries)
            if (entry != null && (byKey ? entry.key : entry.source) == text) return entry;
        return null;
    }
}
