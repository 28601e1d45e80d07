/*
 * Holds per-orientation menu tuning and a per-character list of frozen menu heights and scales,
 * loaded once from Resources through Active. Callers pick an Orientation with For, look up a
 * character with Find, and read MenuHeight or CharacterScale, which fall back to fixed values when
 * no entry exists. Register adds an entry only for an unknown id, and ResetDefaults restores one
 * orientation and bumps revision.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central menu composition for portrait and landscape orientations.
/// The sliders tune size, reveal, depth and labels within composition-safe ranges.
/// Pure C# plus Unity data fields.
/// </summary>
[CreateAssetMenu(fileName = "KA10_MenuLayout", menuName = "Kosan Adam/1.0/Menu Layout Settings")]
public sealed class KA10MenuLayoutSettings : ScriptableObject
{
    public const string ResourceKey = "KosanAdam/KA10_MenuLayout";
    static KA10MenuLayoutSettings cached;
    public static KA10MenuLayoutSettings Active
    {
        get
        {
            // If the asset is missing, Load returns null, cached stays null and every later access
            // tries the load again.
            if (cached == null) cached = Resources.Load<KA10MenuLayoutSettings>(ResourceKey);
            return cached;
        }
    }

    [Serializable]
    public sealed class Orientation
    {
        [Range(0.5f, 1.5f)] public float genericCharacterScale = 1f;
        [Range(0.5f, 1.5f)] public float humanoidCharacterScale = 1f;
        [Range(0f, 0.75f)] public float charactersTowardCameraMeters = 0f;
        [Range(0.6f, 1.2f)] public float trackCardWidthScale = 1f;
        [Range(0.7f, 1.6f)] public float characterLabelScale = 1f;

        public void ResetPortrait()
        {
            genericCharacterScale = 1f;
            humanoidCharacterScale = 1f;
            charactersTowardCameraMeters = 0f;
            trackCardWidthScale = 1f;
            characterLabelScale = 1f;
        }

        /// <summary>Landscape defaults as factory values.</summary>
        public void ResetLandscape()
        {
            genericCharacterScale = 0.8f;
            humanoidCharacterScale = 1f;
            charactersTowardCameraMeters = 0.25f;
            trackCardWidthScale = 0.9f;
            characterLabelScale = 1.25f;
        }
    }

    [Serializable]
    public sealed class CharacterMenu
    {
        public string id;
        public float frozenMenuHeightMeters = 1.72f;
        // Deliberately no portrait/landscape height override: the character's
        // already valid size/height remains shared between the orientations.
        [Range(0.5f, 1.5f)] public float portraitScale = 1f;
        [Range(0.5f, 1.5f)] public float landscapeScale = 1f;
    }

    public Orientation For(bool landscapeMode) =>
        landscapeMode ? landscape : portrait;

    public CharacterMenu Find(string id)
    {
        if (string.IsNullOrEmpty(id) || characterMenu == null) return null;
        // Linear search that returns the first match; Register refuses duplicate ids, so normally
        // there is at most one.
        return characterMenu.Find(x => x != null && x.id == id);
    }

    public float MenuHeight(string id, float fallback)
    {
        var cfg = Find(id);
        // Heights under 0.4 count as unset, so a stored 0.3 returns fallback; Register never
        // stores below 0.4.
        return cfg != null && cfg.frozenMenuHeightMeters >= 0.4f
            ? cfg.frozenMenuHeightMeters : fallback;
    }

    public float CharacterScale(string id, bool landscapeMode)
    {
        var cfg = Find(id);
        // Missing entries give a neutral 1; the clamp repeats the inspector Range so values set
        // from code stay within 0.5 to 1.5.
        return cfg == null ? 1f : Mathf.Clamp(landscapeMode
            ? cfg.landscapeScale : cfg.portraitScale, 0.5f, 1.5f);
    }

    public void Register(string id, float currentGameplayHeight)
    {
        // An existing id keeps its stored height because later calls never overwrite it, so the
        // first height passed in stays frozen.
        if (string.IsNullOrEmpty(id) || Find(id) != null) return;
        if (characterMenu == null) characterMenu = new List<CharacterMenu>();
        characterMenu.Add(new CharacterMenu {
            id = id,
            frozenMenuHeightMeters = Mathf.Clamp(currentGameplayHeight, 0.4f, 2.5f)
        });
    }

    public void ResetDefaults(bool landscapeMode)
    {
        if (landscapeMode) landscape.ResetLandscape();
        else portrait.ResetPortrait();
        // Only the chosen orientation's per-character scale is reset; frozen heights and the other
        // orientation are left untouched.
        if (characterMenu != null)
            foreach (var item in characterMenu)
                if (item != null)
                {
                    if (landscapeMode) item.landscapeScale = 1f;
                    else item.portraitScale = 1f;
                }
        // Incremented on every reset so code that compares revision can tell the settings changed.
        revision++;
    }

    void OnValidate()
    {
        // Restores null containers, since For and ResetDefaults dereference portrait and landscape
        // without a null check.
        if (portrait == null) portrait = new Orientation();
        if (landscape == null) landscape = new Orientation();
        if (characterMenu == null) characterMenu = new List<CharacterMenu>();
    }

    public Orientation portrait = new Orientation();
    public Orientation landscape = new Orientation();
    public List<CharacterMenu> characterMenu = new List<CharacterMenu>();
    public int revision = 1;
}
