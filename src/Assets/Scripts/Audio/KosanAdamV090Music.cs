/*
 * Owns the background music through a static AudioSource on a GameObject kept across scene loads,
 * so later instances of this component reuse the same source and the song is not restarted. Awake
 * reads music and effects volumes from PlayerPrefs, falling back to the project config defaults
 * when assigned and to the inspector defaults otherwise. It then starts the clip with a fade-in
 * only when the source held a different clip. Update raises the volume over fadeInSeconds using
 * unscaled time. The setters clamp, store and apply values, and prefs are written to disk on
 * pause, on quit or through SaveSettings. Other audio components read EffectsVolume as a master
 * effects level.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV090Music : MonoBehaviour
{
    const string MusicPref = "KA_V090_MusicVolume";
    const string EffectsPref = "KA_V090_EffectsVolume";

    [Header("Original song - assigned by V0.9.0 Editor Setup")]
    public AudioClip songClip;
    [Header("V094 central defaults (saved user values still win)")]
    public KosanAdamV094ProjectConfig projectConfig;
    [Header("Default levels for NEW players (saved preferences take priority)")]
    [Range(0f, 1f)] public float defaultMusicVolume = 0.35f;
    [Range(0f, 1f)] public float defaultEffectsVolume = 0.80f;
    [Min(0f)] public float fadeInSeconds = 1.5f;

    public float MusicVolume { get; private set; }
    public float EffectsVolume { get; private set; }

    /// <summary>
    /// Static, so the music host outlives this instance and is shared by every instance across
    /// scenes.
    /// </summary>
    static AudioSource musicSource;
    static GameObject musicHost;
    float fadeProgress = 1f;
    bool fading;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics() { musicSource = null; musicHost = null; }

    void Awake()
    {
        // The config overrides the inspector defaults, and saved prefs override both, because the
        // default is used only when the key is absent.
        float defaultMusic = projectConfig != null ? projectConfig.defaultMusic : defaultMusicVolume;
        float defaultEffects = projectConfig != null ? projectConfig.defaultEffects : defaultEffectsVolume;
        MusicVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(MusicPref, defaultMusic));
        EffectsVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(EffectsPref, defaultEffects));

        // Only the first instance builds the persistent host; later ones find musicSource already
        // set.
        if (musicSource == null)
        {
            musicHost = new GameObject("KosanAdam_Kizim_BackgroundMusic_Persistent");
            DontDestroyOnLoad(musicHost);
            musicSource = musicHost.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.spatialBlend = 0f;
            musicSource.dopplerLevel = 0f;
            musicSource.priority = 96;
        }

        if (songClip == null)
        {
            Debug.LogWarning("Kosan Adam V0.9.0: Kizim clip missing. Run Editor setup in the Game scene.", this);
            return;
        }
        // A different clip restarts from silence. Fading stays off when fadeInSeconds is about
        // zero, and the call below then sets full volume at once.
        if (musicSource.clip != songClip)
        {
            musicSource.Stop();
            musicSource.clip = songClip;
            musicSource.loop = true;
            musicSource.volume = 0f;
            fadeProgress = 0f;
            fading = fadeInSeconds > 0.001f;
            musicSource.Play();
        }
        else if (!musicSource.isPlaying)
        {
            musicSource.Play();
            fadeProgress = 1f;
            fading = false;
        }
        else
        {
            fadeProgress = 1f;
            fading = false;
        }
        if (!fading) ApplyMusicVolume();
    }

    void Update()
    {
        if (!fading || musicSource == null) return;
        float duration = Mathf.Max(0.001f, fadeInSeconds);
        // Unscaled time lets the fade continue when timeScale is 0. Example: fadeInSeconds 1.5 and
        // 0.5 s elapsed give progress 0.333, so a MusicVolume of 0.35 plays at about 0.117.
        fadeProgress = Mathf.Clamp01(fadeProgress + Time.unscaledDeltaTime / duration);
        musicSource.volume = MusicVolume * fadeProgress;
        if (fadeProgress >= 1f) fading = false;
    }

    public void SetMusicVolume(float normalized)
    {
        MusicVolume = Mathf.Clamp01(normalized);
        PlayerPrefs.SetFloat(MusicPref, MusicVolume);
        // A change during a fade scales by the current progress instead of jumping to full volume.
        ApplyMusicVolume();
    }

    public void SetEffectsVolume(float normalized)
    {
        // Nothing is applied here; effect players read EffectsVolume each time they play. The pref
        // reaches disk only on SaveSettings, pause or quit.
        EffectsVolume = Mathf.Clamp01(normalized);
        PlayerPrefs.SetFloat(EffectsPref, EffectsVolume);
    }

    public void SaveSettings() { PlayerPrefs.Save(); }
    void OnApplicationPause(bool paused) { if (paused) SaveSettings(); }
    void OnApplicationQuit() { SaveSettings(); }

    void ApplyMusicVolume()
    {
        if (musicSource != null) musicSource.volume = MusicVolume * (fading ? fadeProgress : 1f);
    }
}
