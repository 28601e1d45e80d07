// Stand-in for the Unity engine: UnityEngine.AudioClip (plain: keeps its samples; nothing plays them; a sound asset that isn't here ships as a silent placeholder).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be greater than zero.");
            if (frequency <= 0) throw new ArgumentException("Frequency must be greater than zero.");
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0.");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // A sound asset shipped as a blank placeholder (Resources/<path>.json holding its length in seconds): silence of that length.
        internal static AudioClip Placeholder(string name, string json)
        {
            using (var doc = System.Text.Json.JsonDocument.Parse(json)) return Create(name, Math.Max(1, (int)(doc.RootElement.GetProperty("length").GetSingle() * 44100)), 1, 44100, false);
        }

        // Offsets count sample frames; the data interleaves the channels.
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) { Debug.LogError("AudioClip.SetData failed; the offset or data is out of range."); return false; }
            int start = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - start);
            Array.Copy(data, 0, this.data, start, n);
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || offsetSamples < 0 || offsetSamples >= samples) { Debug.LogError("AudioClip.GetData failed; the offset or data is out of range."); return false; }
            int start = offsetSamples * channels, n = Math.Min(data.Length, this.data.Length - start);
            Array.Copy(this.data, start, data, 0, n);
            return true;
        }
    }
}
