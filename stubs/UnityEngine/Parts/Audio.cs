// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The sound output's settings.</summary>
    public static class AudioSettings
    {
        /// <summary>Samples per second of the output mixer.</summary>
        public static int outputSampleRate { get; set; } = 44100;
    }

    /// <summary>
    /// A sound: its name and length in seconds. Clips come from the game's asset files; a host that builds a scene
    /// makes them with a name and a length.
    /// </summary>
    public sealed class AudioClip : Object
    {
        readonly float m_length;
        internal readonly int m_frequency;

        /// <summary>The host's way of making a clip: the engine makes them from asset files. Its sample rate is the output's.</summary>
        public AudioClip(string name, float length)
        {
            this.name = name;
            m_length = length;
            m_frequency = AudioSettings.outputSampleRate;
        }

        public float length
        {
            get { return m_length; }
        }
    }

    /// <summary>The ears of the scene, and the volume of every sound.</summary>
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    /// <summary>
    /// Plays a clip. Nothing is heard: the play position runs with the engine's frames (real time, times the pitch)
    /// and a clip that is not looped stops at its end.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        bool m_playing;
        float m_time;
        int m_lastStepFrame = -1;
        bool m_touched;
        List<float> m_oneShotsLeft = new List<float>();

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        /// <summary>0 is the most important source, 256 the least.</summary>
        public int priority { get; set; } = 128;

        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get { return m_playing; }
        }

        /// <summary>The play position in samples of the clip.</summary>
        public int timeSamples
        {
            get { return clip == null ? 0 : (int)(m_time * clip.m_frequency); }
            set { m_time = clip == null || clip.m_frequency <= 0 ? 0f : (float)value / clip.m_frequency; }
        }

        public void Play()
        {
            m_touched = true;
            if (clip == null)
            {
                m_playing = false;
                return;
            }
            if (m_playing)
                m_time = 0f;
            m_playing = true;
        }

        public void Stop()
        {
            m_touched = true;
            m_playing = false;
            m_time = 0f;
        }

        /// <summary>Plays a clip over what plays now, without taking the source's clip.</summary>
        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
                m_oneShotsLeft.Add(clip.length);
        }

        /// <summary>A one-shot at a scale of the source's volume; as nothing is heard, the scale changes nothing.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            PlayOneShot(clip);
        }

        void Step(float deltaTime)
        {
            bool cameAlive = PartsFrame.CameAlive(ref m_lastStepFrame);
            if (cameAlive && !m_touched && playOnAwake && clip != null && !m_playing)
                Play();
            m_touched = false;
            float advance = deltaTime * pitch;
            for (int i = m_oneShotsLeft.Count - 1; i >= 0; i--)
            {
                m_oneShotsLeft[i] -= advance;
                if (m_oneShotsLeft[i] <= 0f)
                    m_oneShotsLeft.RemoveAt(i);
            }
            if (!m_playing || clip == null)
            {
                m_playing = m_playing && clip != null;
                return;
            }
            m_time += advance;
            if (m_time < clip.length)
                return;
            if (loop && clip.length > 0f)
                m_time %= clip.length;
            else
                Stop();
        }

        /// <summary>The engine's frame step for every enabled AudioSource of an active object.</summary>
        internal static void StepAll(float realDeltaTime)
        {
            foreach (AudioSource a in Object.FindObjectsOfType<AudioSource>())
                if (a && a.enabled)
                    a.Step(realDeltaTime);
        }
    }
}
