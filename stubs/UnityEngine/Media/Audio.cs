// Stand-in for Unity's audio classes (engine not available here): AudioSource, AudioClip, AudioListener, the
// low/high pass filters and AudioSettings. Nothing is heard: sources keep their settings and a playing source's
// time runs with the frames (MediaEngine.Advance) times its pitch, wrapping when it loops, stopping at the clip's end.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

        /// <summary>A clip of the given length; its samples are silence (no audio data is kept).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float volumeValue = 1f, pitchValue = 1f, panValue;
        bool playing, seen;
        double delayLeft, timeValue;

        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float maxDistance { get; set; } = 500f;
        public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
        public float pitch { get { return pitchValue; } set { pitchValue = Mathf.Clamp(value, -3f, 3f); } }
        public float panStereo { get { return panValue; } set { panValue = Mathf.Clamp(value, -1f, 1f); } }

        public AudioSource()
        {
            MediaEngine.sources.Add(this);
        }

        public AudioClip clip
        {
            get { return clipValue; }
            set
            {
                // Giving a source another clip stops what it was playing.
                if (!ReferenceEquals(value, clipValue)) Halt();
                clipValue = value;
            }
        }

        public bool isPlaying { get { return playing && isActiveAndEnabled; } }

        /// <summary>Playback position in seconds; set while stopped it is where the next Play starts.</summary>
        public float time
        {
            get { return (float)timeValue; }
            set { timeValue = clipValue != null ? Mathf.Clamp(value, 0f, clipValue.length) : 0f; }
        }

        public void Play() { Play(0UL); }

        /// <summary>Plays after a delay given in samples at 44100 Hz (Unity 5's Play(ulong)).</summary>
        public void Play(ulong delay)
        {
            if (clipValue == null || !isActiveAndEnabled) return;
            if (playing) timeValue = 0;
            playing = true;
            seen = true;
            delayLeft = delay / 44100.0;
        }

        public void Stop()
        {
            seen = true;
            Halt();
        }

        void Halt()
        {
            playing = false;
            delayLeft = 0;
            timeValue = 0;
        }

        internal void Advance(float dt)
        {
            if (!isActiveAndEnabled)
            {
                // A disabled source stops, and plays on awake again when it comes back.
                if (playing) Halt();
                seen = false;
                return;
            }
            if (!seen)
            {
                seen = true;
                if (playOnAwake && !playing) Play();
            }
            if (!playing) return;
            double run = dt;
            if (delayLeft > 0)
            {
                double wait = Math.Min(delayLeft, run);
                delayLeft -= wait;
                run -= wait;
            }
            double length = clipValue.length;
            timeValue += run * pitchValue;
            if (timeValue >= 0 && timeValue < length) return;
            if (loop && length > 0)
            {
                timeValue %= length;
                if (timeValue < 0) timeValue += length;
            }
            else
            {
                Halt();
            }
        }

        // Unity plays on awake when the source becomes active with a clip; sources configured after AddComponent
        // (clip set later) are started instead on the first frame that sees them (Advance).
        internal override void Activated()
        {
            base.Activated();
            if (playOnAwake && clipValue != null && isActiveAndEnabled) Play();
        }

        protected internal override void OnCloned(Object original, System.Collections.Generic.Dictionary<Object, Object> map)
        {
            playing = seen = false;
            delayLeft = timeValue = 0;
            MediaEngine.sources.Add(this);
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;

        /// <summary>The spectrum of what is heard: silence here, so every band is zero.</summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            Array.Clear(samples, 0, samples.Length);
        }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public sealed class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public sealed class AudioSettings
    {
        /// <summary>The audio clock in seconds, advanced with the frames.</summary>
        public static double dspTime { get; internal set; }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = 1024;
            numBuffers = 4;
        }
    }
}
