/*
 * Plays end-of-run sounds: an impact reaction, a gold reward chime and applause for a new record,
 * each on its own 2D AudioSource with a separate priority. Awake loads the clips from Resources
 * and logs which ones are missing. Gain is each sound's own gain multiplied by an effects level,
 * taken from the music component first, then from the legacy effectsVolume, or 1 when neither is
 * present. Applause waits 0.76 s of GameManager.Rc4Delta time, holding while paused, and a
 * repeated call restarts the wait.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class KosanAdamV0950cFinishAudio : MonoBehaviour
{
    [Range(0f, 1f)] public float reactionGain = 0.34f;
    [Range(0f, 1f)] public float goldRewardGain = 0.75f;
    [Range(0f, 1f)] public float applauseGain = 0.92f;

    AudioSource voiceSource;
    AudioSource goldSource;
    AudioSource applauseSource;
    KosanAdamV090Music music;
    KosanAdamV087Audio legacy;
    AudioClip reaction;
    AudioClip goldReward;
    AudioClip applause;
    /// <summary>
    /// Handle to the waiting applause coroutine, so a new call can cancel it; null when none is
    /// waiting.
    /// </summary>
    Coroutine pendingApplause;

    void Awake()
    {
        music = GetComponent<KosanAdamV090Music>();
        legacy = GetComponent<KosanAdamV087Audio>();
        reaction = Resources.Load<AudioClip>("KosanAdam/V0950d/Surprise_Oof_Soft");
        goldReward = Resources.Load<AudioClip>("KosanAdam/V0950e/Gold_Result_Chimes");
        applause = Resources.Load<AudioClip>("KosanAdam/V0950e/New_Record_Applause_Clear");
        voiceSource = gameObject.AddComponent<AudioSource>();
        goldSource = gameObject.AddComponent<AudioSource>();
        applauseSource = gameObject.AddComponent<AudioSource>();
        // Lower number means higher priority, so applause (15) ranks above gold (40) and the
        // reaction (75).
        Setup(voiceSource, 75);
        Setup(goldSource, 40);
        Setup(applauseSource, 15);
        Debug.Log("[V0950E] AUDIO-LOAD impact=" + (reaction != null) + " GOLD=" + (goldReward != null) + " APPLAUSE=" + (applause != null), this);
        if (goldReward == null || applause == null)
            Debug.LogError("[V0950E] Missing new WAV files: check Assets/KosanAdam/V0950e/Resources/KosanAdam/V0950e/", this);
    }

    static void Setup(AudioSource source, int priority)
    {
        source.playOnAwake = false; source.spatialBlend = 0f; source.dopplerLevel = 0f;
        source.loop = false; source.mute = false; source.volume = 1f; source.priority = priority;
        // False means these sources fall silent while AudioListener.pause is true.
        source.ignoreListenerPause = false;
    }

    float EffectsLevel()
    {
        // Unlike the run cues, the levels do not multiply: the music setting wins, and the legacy
        // volume is used only without it.
        if (music != null) return Mathf.Clamp01(music.EffectsVolume);
        if (legacy != null) return Mathf.Clamp01(legacy.effectsVolume);
        return 1f;
    }

    public void PlayImpactReaction()
    {
        float gain = Mathf.Clamp01(reactionGain) * EffectsLevel();
        // Gains at or below 0.0001 skip playback, but the log line still runs.
        if (voiceSource != null && reaction != null && gain > 0.0001f) voiceSource.PlayOneShot(reaction, gain);
        Debug.Log("[V0950E] IMPACT-REACTION loaded=" + (reaction != null) + " gain=" + gain.ToString("F2"), this);
    }

    public void PlayGoldReward()
    {
        float gain = Mathf.Clamp01(goldRewardGain) * EffectsLevel();
        if (goldSource != null && goldReward != null && gain > 0.0001f)
        {
            // Stopping first keeps repeated calls from stacking chimes on this source.
            goldSource.Stop();
            goldSource.PlayOneShot(goldReward, gain);
        }
        Debug.Log("[V0950E] GOLD-PLAY ALWAYS loaded=" + (goldReward != null) + " gain=" + gain.ToString("F2")
            + " paused=" + AudioListener.pause, this);
        if (goldReward == null) Debug.LogError("[V0950E] Gold_Result_Chimes WAV is missing", this);
    }

    public void PlayNewRecord()
    {
        if (pendingApplause != null) StopCoroutine(pendingApplause);
        pendingApplause = StartCoroutine(DelayedApplause());
    }

    IEnumerator DelayedApplause()
    {
        float remaining = 0.76f;
        // The wait cannot end while Rc4Paused is true, even after remaining reaches zero. With
        // Rc4Delta at 0.02 per frame, 0.76 runs out after about 38 frames.
        while (remaining > 0f || GameManager.Rc4Paused)
        {
            remaining -= GameManager.Rc4Delta;
            yield return null;
        }
        float gain = Mathf.Clamp01(applauseGain) * EffectsLevel();
        if (applauseSource != null && applause != null && gain > 0.0001f)
        {
            applauseSource.Stop();
            applauseSource.PlayOneShot(applause, gain);
        }
        Debug.Log("[V0950E] APPLAUSE-PLAY NEW_RECORD_ONLY loaded=" + (applause != null)
            + " gain=" + gain.ToString("F2") + " paused=" + AudioListener.pause, this);
        if (applause == null) Debug.LogError("[V0950E] New_Record_Applause_Clear WAV is missing", this);
        // Cleared so that a later PlayNewRecord does not stop a finished coroutine.
        pendingApplause = null;
    }
}
