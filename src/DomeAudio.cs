using UnityEngine;
namespace DomeShift {
    /// <summary>
    /// Short synthesised cues, 0.3 s each, made once in Awake and played through one AudioSource.
    /// </summary>
    public sealed class DomeAudio : MonoBehaviour {
        public enum Cue { Start, Pickup, Repair, Denied, Won, Lost }

        private const int Rate = 44100;
        private const int Samples = Rate * 3 / 10;
        /// <summary>
        /// Two tones per cue, in Cue order, each played for half the clip: rising cues go up,
        /// Denied and Lost go down.
        /// </summary>
        private static readonly float[,] Tones = {
            { 440f, 660f }, { 660f, 880f }, { 523f, 784f }, { 330f, 220f }, { 523f, 1047f }, { 392f, 196f }
        };
        private AudioSource source;
        private AudioClip[] clips;

        public bool Muted { get; set; }

        private void Awake() {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            clips = new AudioClip[Tones.GetLength(0)];
            for (int cue = 0; cue < clips.Length; cue++) {
                float[] data = new float[Samples];
                float phase = 0f;
                for (int index = 0; index < Samples; index++) {
                    float progress = (float)index / Samples;
                    // The phase is accumulated so the step between the tones does not click.
                    phase += 2f * Mathf.PI * Tones[cue, progress < 0.5f ? 0 : 1] / Rate;
                    // A 10 ms fade in and a fade out over the last 30% of the clip.
                    float fade = Mathf.Min(Mathf.Min(1f, index / (0.01f * Rate)), (1f - progress) / 0.3f);
                    data[index] = Mathf.Sin(phase) * fade * 0.3f;
                }
                clips[cue] = AudioClip.Create(((Cue)cue).ToString(), Samples, 1, Rate, false);
                clips[cue].SetData(data, 0);
            }
        }
        public void Play(Cue cue) {
            if (!Muted) source.PlayOneShot(clips[(int)cue]);
        }
    }
}
