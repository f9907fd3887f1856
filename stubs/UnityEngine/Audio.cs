// Stand-in for the engine's sound: sources hold their settings and whether they play; nothing is heard. A sound plays
// for its clip's length in real time, or until stopped when it loops (clips have no samples headless, so their length is 0).
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        bool started;
        float startedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float dopplerLevel { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float panLevel { get; set; } = 1f;

        public bool isPlaying
        {
            get { return started && clip != null && (loop || pitch == 0f || Time.unscaledTime - startedAt <= clip.length / Mathf.Abs(pitch)); }
        }

        public void Play() { started = clip != null; startedAt = Time.unscaledTime; }
        public void Stop() { started = false; }
    }
}
