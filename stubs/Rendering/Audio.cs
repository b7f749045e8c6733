// Stand-in for the engine's AudioSource, AudioClip and AudioRolloffMode (UnityEngine), written for this project: only what src/ calls.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        AudioClip() { }

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
        }
    }

    // No sound is made. A played clip counts as playing until Stop, or until its length has passed
    // in real time (a looping clip, or one of no length, plays until Stop).
    public class AudioSource : Behaviour
    {
        AudioClip currentClip;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float startTime;

        public float volume = 1f;
        public bool loop;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float maxDistance = 500f;
        public bool playOnAwake = true;

        // A new clip stops what was playing.
        public AudioClip clip
        {
            get { return currentClip; }
            set
            {
                if (value != currentClip) playing = false;
                currentClip = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (playing && currentClip != null && !loop && currentClip.length > 0f && Time.realtimeSinceStartup - startTime >= currentClip.length)
                    playing = false;
                return playing && currentClip != null;
            }
        }

        public void Play()
        {
            if (currentClip == null) return;
            playing = true;
            startTime = Time.realtimeSinceStartup;
        }

        public void Stop() { playing = false; }

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void OnDisable() { playing = false; }
    }
}
