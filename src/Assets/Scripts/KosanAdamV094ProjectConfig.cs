/*
 * Asset holding the character list and the menu, camera, audio and gameplay tuning numbers.
 * Characters are addressed by list index, and At, FindById, IsAvailable and FirstAvailable turn an
 * index or id into an entry or an index, giving null or -1 when nothing matches. OnValidate runs
 * in the editor and keeps the numbers in their ranges. It also repairs NaN or non-positive sizes,
 * forces menuSideVisualScale to 1 and warns about duplicate ids without changing them.
 */
using UnityEngine;

/// <summary>
/// Project-wide character catalogue together with menu, camera, audio and gameplay tuning values.
/// </summary>
[CreateAssetMenu(fileName = "KosanAdamProjectConfig", menuName = "Kosan Adam/Project Configuration")]
public sealed class KosanAdamV094ProjectConfig : ScriptableObject
{
    [System.Serializable]
    public sealed class CharacterDefinition
    {
        [Tooltip("Permanent save key; never rename after a release.")]
        public string id;
        public string displayName;
        [Tooltip("Actual visual prefab of this playable character.")]
        public GameObject visualPrefab;
        public Sprite portrait;
        [Tooltip("Optional matching Humanoid rig override controller.")]
        public AnimatorOverrideController animatorOverrides;
        [Header("V0962 - physical GAME height; no effect on menu presentation")]
        [Tooltip("Apply one standing-pose mesh height calibration when this gameplay avatar is instantiated. Does not alter PlayerController or colliders.")]
        public bool calibrateGameplayHeight;
        /// <summary>
        /// enabled, unlockedByDefault and a non-null visualPrefab must all hold for IsAvailable to
        /// accept the entry.
        /// </summary>
        public bool enabled = true;
        public bool unlockedByDefault = true;
        /// <summary>
        /// Hidden in the Inspector and -1 by default; nothing in this class reads it.
        /// </summary>
        [HideInInspector] public int legacySceneSlot = -1;
        public bool humanoid = true;
        /// <summary>
        /// OnValidate resets NaN or non-positive values to 1.72 before clamping, so 3.0 becomes 2.5
        /// and -1 becomes 1.72.
        /// </summary>
        [Range(0.4f, 2.5f)] public float gameplayHeightMeters = 1.72f;
        [Header("V0964 - menu-only, independent of gameplay metres")]
        [Tooltip("Design relative size in the MENU only. 1 = original prefab proportions; adjusts all existing and future characters without special-case code.")]
        [Range(0.55f, 1.6f)] public float menuVisualDesignScale = 1f;
        public Color accent = new Color(0.21f, 0.69f, 0.85f);
    }

    [Header("Character catalog / stable IDs")]
    public System.Collections.Generic.List<CharacterDefinition> characters = new System.Collections.Generic.List<CharacterDefinition>();

    [Header("Dev UI")]
    public bool showDiagnosticsByDefault;

    [Header("Run / movement (current values are adopted on installation)")]
    [Min(0.3f)] public float slideMaxSeconds = 0.9f;

    [Header("Camera / occasional cinematic jump")]
    public bool enableJumpCinematic = true;
    /// <summary>
    /// Only the Range attribute limits this; OnValidate leaves it unchanged.
    /// </summary>
    [Range(2, 12)] public int everyNthJump = 4;
    [Range(0f, 170f)] public float jumpOrbitYaw = 138f;
    /// <summary>
    /// OnValidate raises values below 0.3, so anything set in the Inspector's 0.2–0.3 span ends up
    /// at 0.3.
    /// </summary>
    [Range(0.2f, 3f)] public float jumpRealSeconds = 2f;
    [Range(0.15f, 1f)] public float cinematicTimeScale = 0.35f;

    [Header("Audio defaults for new installs only")]
    [Range(0f, 1f)] public float defaultMusic = 0.35f;
    [Range(0f, 1f)] public float defaultEffects = 0.8f;

    [Header("V0962d - three equal screen-height menu actors (menu only)")]
    [HideInInspector] public float menuSideVisualScale = 1f; // equal actor height; never left/right bias
    /// <summary>
    /// OnValidate turns zero or negative values into 0.30, then clamps the value to 0.18–0.43.
    /// </summary>
    [Tooltip("MENU: target visible character height as fraction of safe screen height; applies equally to all three. Gameplay size is not changed.")]
    [Range(0.18f, 0.43f)] public float menuCenterScreenHeight = 0.30f;
    [Range(1f, 1.16f)] public float menuCameraZoom = 1.08f;

    [Header("V0964 - universal menu presentation")]
    [Tooltip("Selected centre character is a little larger only in menu; other characters keep relative prefab proportions.")]
    [Range(1f, 1.2f)] public float menuSelectedBoost = 1.1f;
    [Tooltip("Raise menu-only characters in landscape as fraction of screen height. No effect on the gameplay camera.")]
    [Range(0f, 0.09f)] public float menuLandscapeRaiseScreen = 0.035f;
    [Header("V0964 - optional gameplay visual readability")]
    [Tooltip("0=exact calibrated physical heights. 0.15=make nearby heights slightly easier to tell apart. Visual-only; PlayerController collider is unchanged.")]
    [Range(0f, 0.2f)] public float gameplayVisualReadabilityStrength = 0.15f;
    [Tooltip("Neutral/reference human height for readability contrast. Not an automatic character height.")]
    [Range(1.3f, 2.1f)] public float gameplayReadabilityReferenceMeters = 1.72f;

    /// <summary>
    /// A null list counts as empty.
    /// </summary>
    public int Count => characters != null ? characters.Count : 0;
    /// <summary>
    /// Out-of-range indices give null, and so do null entries in the list.
    /// </summary>
    public CharacterDefinition At(int i) => i >= 0 && i < Count ? characters[i] : null;
    /// <summary>
    /// Null or empty ids give -1; otherwise the first exact, case-sensitive match wins, so a later
    /// duplicate is never returned.
    /// </summary>
    public int FindById(string id)
    {
        if (string.IsNullOrEmpty(id)) return -1;
        for (int i = 0; i < Count; i++) if (characters[i] != null && characters[i].id == id) return i;
        return -1;
    }
    /// <summary>
    /// Returns the lowest available index, or -1 when none qualifies.
    /// </summary>
    public int FirstAvailable()
    {
        for (int i = 0; i < Count; i++) if (IsAvailable(i)) return i;
        return -1;
    }
    public bool IsAvailable(int i)
    {
        var c = At(i);
        return c != null && c.enabled && c.unlockedByDefault && c.visualPrefab != null;
    }
    private void OnValidate()
    {
        slideMaxSeconds = Mathf.Max(0.3f, slideMaxSeconds);
        jumpRealSeconds = Mathf.Max(0.3f, jumpRealSeconds);
        cinematicTimeScale = Mathf.Clamp(cinematicTimeScale, 0.15f, 1f);
        // Overwrites any serialized value, so this field is always 1 after validation.
        menuSideVisualScale = 1f;
        if (menuCameraZoom <= 0f) menuCameraZoom = 1.08f;
        if (menuCenterScreenHeight <= 0f) menuCenterScreenHeight = 0.30f;
        menuCenterScreenHeight = Mathf.Clamp(menuCenterScreenHeight, 0.18f, 0.43f);
        menuCameraZoom = Mathf.Clamp(menuCameraZoom, 1f, 1.16f);
        menuSelectedBoost = Mathf.Clamp(menuSelectedBoost, 1f, 1.2f);
        menuLandscapeRaiseScreen = Mathf.Clamp(menuLandscapeRaiseScreen, 0f, 0.09f);
        gameplayVisualReadabilityStrength = Mathf.Clamp(gameplayVisualReadabilityStrength, 0f, 0.2f);
        // NaN fails both comparisons inside Mathf.Clamp and would pass through unchanged, so it is
        // replaced first.
        if (float.IsNaN(gameplayReadabilityReferenceMeters)) gameplayReadabilityReferenceMeters = 1.72f;
        gameplayReadabilityReferenceMeters = Mathf.Clamp(gameplayReadabilityReferenceMeters, 1.3f, 2.1f);
        // A null list is replaced so that the loop below and Count have a list to read.
        if (characters == null) characters = new System.Collections.Generic.List<CharacterDefinition>();
        var ids = new System.Collections.Generic.HashSet<string>();
        foreach (var c in characters)
        {
            if (c == null) continue;
            if (float.IsNaN(c.gameplayHeightMeters) || c.gameplayHeightMeters <= 0f) c.gameplayHeightMeters = 1.72f;
            c.gameplayHeightMeters = Mathf.Clamp(c.gameplayHeightMeters, 0.4f, 2.5f);
            if (float.IsNaN(c.menuVisualDesignScale) || c.menuVisualDesignScale <= 0f) c.menuVisualDesignScale = 1f;
            c.menuVisualDesignScale = Mathf.Clamp(c.menuVisualDesignScale, 0.55f, 1.6f);
            // Blank ids are not checked, and a duplicate is only logged, so FindById keeps
            // returning the first entry with that id.
            if (!string.IsNullOrWhiteSpace(c.id) && !ids.Add(c.id))
                Debug.LogWarning("[V094] Duplicate character id: " + c.id, this);
        }
    }
}
