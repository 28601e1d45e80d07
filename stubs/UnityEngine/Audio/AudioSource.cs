// Stand-in for the Unity engine: UnityEngine.AudioSource and AudioListener (plain: keeps clip, volume and playing state; a sound prints a line when it is first heard).
using System.Globalization;
using UnityEngine.StandIn;

// No sound card: playing time runs on the unscaled clock, and the printed line is the stand-in's speaker.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        static bool paused;
        static float masterVolume = 1f;
        public static bool pause { get => paused; set { paused = value; HearAll(); } }
        public static float volume { get => masterVolume; set { masterVolume = Mathf.Max(0f, value); HearAll(); } }
        static void HearAll() { foreach (AudioSource s in Engine.FindAll<AudioSource>(false)) s.Hear(); }
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend, m_DopplerLevel = 1f;
        int m_Priority = 128;
        bool m_Mute;
        [System.NonSerialized] bool playing, heard;
        [System.NonSerialized] float clipEnd, oneShotEnd;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get => m_Mute; set { m_Mute = value; Hear(); } }
        public bool ignoreListenerPause { get; set; }
        public float volume { get => m_Volume; set { m_Volume = Mathf.Clamp01(value); Hear(); } }
        public float pitch { get => m_Pitch; set => m_Pitch = Mathf.Clamp(value, -3f, 3f); }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public float dopplerLevel { get => m_DopplerLevel; set => m_DopplerLevel = Mathf.Clamp(value, 0f, 5f); }
        public int priority { get => m_Priority; set => m_Priority = Mathf.Clamp(value, 0, 256); }

        public bool isPlaying => (playing && (loop || Time.unscaledTime < clipEnd)) || Time.unscaledTime < oneShotEnd;

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            playing = true; heard = false;
            clipEnd = Time.unscaledTime + Duration(clip);
            Hear();
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.unscaledTime + Duration(clip));
            Announce(clip, Loudness(volumeScale));
        }
        public void Stop() { playing = false; oneShotEnd = 0f; }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
        float Duration(AudioClip c) => Mathf.Abs(m_Pitch) > 0.0001f ? c.length / Mathf.Abs(m_Pitch) : float.PositiveInfinity;

        // The speaker: one line per start, when the sound is first heard: a one-shot as it starts, a played clip
        // as soon as it is playing and audible (a fade-in from silence is heard once it reaches the printed 0.01).
        float Loudness(float volumeScale) => mute || (AudioListener.pause && !ignoreListenerPause) ? 0f : m_Volume * volumeScale * AudioListener.volume;
        internal void Hear() { if (!heard && playing && isPlaying) heard = Announce(clip, Loudness(1f)); }
        static bool Announce(AudioClip c, float effective)
        {
            if (effective < 0.005f) return false;
            Engine.Print("Sound: " + c.name + " volume " + effective.ToString("0.00", CultureInfo.InvariantCulture));
            return true;
        }

        internal override void Activated() { if (enabled && playOnAwake && clip != null) Play(); }
        internal override void Deactivated() => Stop();
        internal override void DestroyedWithObject() { Stop(); base.DestroyedWithObject(); }
    }
}
