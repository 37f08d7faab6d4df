// Stand-in for the Unity engine: AudioSource and AudioClip. Nothing reaches a sound device; each clip
// played is recorded for the host to report. Written for DomeShift from its callers; not Unity's code.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data;
        public int channels { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public void PlayOneShot(AudioClip clip) { if (clip) EngineHost.sounds.Add(clip.name); }
    }
}
