// Stand-in for the Unity engine: UnityEngine.AudioSource and AudioListener (plain: keeps clip, volume and playing state; a starting sound prints a line).
using System.Globalization;
using UnityEngine.StandIn;

// No sound card: playing time runs on the unscaled clock, and the printed line is the stand-in's speaker.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        static float masterVolume = 1f;
        public static float volume { get => masterVolume; set => masterVolume = Mathf.Max(0f, value); }
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend, m_DopplerLevel = 1f;
        int m_Priority = 128;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float clipEnd, oneShotEnd;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public bool ignoreListenerPause { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        public int priority { get => m_Priority; set => m_Priority = Mathf.Clamp(value, 0, 256); }

        public bool isPlaying => (playing && (loop || Time.unscaledTime < clipEnd)) || Time.unscaledTime < oneShotEnd;

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            playing = true;
            clipEnd = Time.unscaledTime + Duration(clip);
            Announce(clip, 1f);
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + Duration(clip));
            Announce(clip, volumeScale);
        }
        public void Stop() { playing = false; oneShotEnd = 0f; }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
        float Duration(AudioClip c) => Mathf.Abs(m_Pitch) > 0.0001f ? c.length / Mathf.Abs(m_Pitch) : float.PositiveInfinity;

        // The speaker: one line per sound that starts and would be heard.
        void Announce(AudioClip c, float volumeScale)
        {
            float effective = m_Volume * volumeScale * AudioListener.volume;
            if (mute || (AudioListener.pause && !ignoreListenerPause) || effective <= 0f) return;
            Engine.Print("Sound: " + c.name + " volume " + effective.ToString("0.00", CultureInfo.InvariantCulture));
        }

        internal override void Activated() { if (enabled && playOnAwake && clip != null) Play(); }
        internal override void Deactivated() => Stop();
        internal override void DestroyedWithObject() { Stop(); base.DestroyedWithObject(); }
    }
}
