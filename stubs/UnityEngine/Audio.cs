// A stand-in for the engine's audio: clips keep their samples, and a source prints the
// name of each clip it plays while the listener's volume is above 0.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                            data = new float[lengthSamples * channels] };

        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples * channels, Math.Min(samples.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] samples, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, samples, 0, Math.Min(samples.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        /// <summary>
        /// Unlike Unity, which plays the clip audibly at this source's volume and repeats it when
        /// loop is set, these only print the clip's name, once.
        /// </summary>
        public void Play() => Played(clip);
        public void PlayOneShot(AudioClip oneShot) => Played(oneShot);

        private static void Played(AudioClip played)
        {
            if (played != null && AudioListener.volume > 0f) Console.WriteLine("[sound] " + played.name);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
