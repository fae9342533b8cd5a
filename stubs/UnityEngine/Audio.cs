// Stand-in for Unity's AudioSource and AudioClip (the engine is not rebuilt): no sound; a clip plays for its length in game time.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public float length { get; private set; }

        // A blank clip of lengthSamples / frequency seconds (blank clips stand for missing sound).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.length = (float)lengthSamples / frequency;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        private bool playing;
        private float start;
        private float position;

        public bool isPlaying
        {
            get { return playing && clip != null && Time.time - start < clip.length; }
        }

        public float time
        {
            get { return isPlaying ? Time.time - start : position; }
            set
            {
                position = value;
                start = Time.time - value;
            }
        }

        public void Play()
        {
            playing = true;
            start = Time.time - position;
            position = 0f;
        }

        public void Stop()
        {
            playing = false;
            position = 0f;
        }
    }
}
