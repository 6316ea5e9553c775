// Stand-in for Unity's audio types (engine not available here): AudioClip, AudioDataLoadState, AudioSource,
// AudioListener, AudioReverbFilter. Nothing is heard; playback is tracked in game time.
//   AudioClip keeps its samples (interleaved floats). AudioClip.Create makes a loaded clip, as in Unity. The host's
//   part makes an imported-style clip whose data is not loaded yet with AudioClip.CreateUnloaded(name, samples,
//   channels, frequency); its loadState becomes Loaded (silent samples) on LoadAudioData.
//   AudioSource: Play plays the clip from the start (nothing without a clip); isPlaying stays true until the clip's
//   length (divided by |pitch|) has passed, or forever with loop; PlayOneShot(clip) plays alongside and a null
//   clip is ignored; PlayClipAtPoint makes a "One shot audio" object that destroys itself when the clip ends.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3,
    }

    public sealed class AudioClip : Object
    {
        private float[] m_Data;
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;
        private AudioDataLoadState m_LoadState;

        private AudioClip(string name, int lengthSamples, int channels, int frequency, bool loaded)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            this.name = name;
            m_Samples = lengthSamples;
            m_Channels = channels;
            m_Frequency = frequency;
            if (loaded)
            {
                m_Data = new float[lengthSamples * channels];
                m_LoadState = AudioDataLoadState.Loaded;
            }
        }

        /// <summary>
        /// The stream argument is ignored in this stub and the clip always holds all its samples;
        /// in Unity, a true value makes a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, lengthSamples, channels, frequency, true);
        }

        /// <summary>Host's part: a clip as imported with its audio data not preloaded.</summary>
        public static AudioClip CreateUnloaded(string name, int lengthSamples, int channels, int frequency)
        {
            return new AudioClip(name, lengthSamples, channels, frequency, false);
        }

        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public float length { get { return (float)m_Samples / m_Frequency; } }
        public AudioDataLoadState loadState { get { return m_LoadState; } }

        public bool LoadAudioData()
        {
            if (m_Data == null) m_Data = new float[m_Samples * m_Channels];
            m_LoadState = AudioDataLoadState.Loaded;
            return true;
        }

        // offsetSamples counts sample frames (one value per channel each).
        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_Data == null)
            {
                Debug.LogError("Cannot get data from AudioClip '" + name + "' because its audio data is not loaded.");
                return false;
            }
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length; i++)
                data[i] = m_Data.Length == 0 ? 0f : m_Data[(start + i) % m_Data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data == null)
            {
                Debug.LogError("Cannot set data on AudioClip '" + name + "' because its audio data is not loaded.");
                return false;
            }
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length && m_Data.Length > 0; i++)
                m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private bool m_Playing;
        private bool m_Paused;
        private float m_Time;
        private List<float> m_OneShotsLeft = new List<float>();

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (ReferenceEquals(m_Clip, value)) return;
                m_Clip = value;
                m_Playing = false;
                m_Paused = false;
                m_Time = 0f;
            }
        }

        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public bool isPlaying { get { return (m_Playing && !m_Paused) || m_OneShotsLeft.Count > 0; } }

        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Time = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
            m_OneShotsLeft.Clear();
        }

        public void Pause()
        {
            if (m_Playing) m_Paused = true;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        /// <summary>
        /// volumeScale is ignored in this stub, since nothing is heard; in Unity it scales the
        /// loudness of that one-shot relative to the source's volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_OneShotsLeft.Add(clip.length);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }

        private void OnDisable()
        {
            m_Playing = false;
            m_Paused = false;
            m_OneShotsLeft.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            for (int i = m_OneShotsLeft.Count - 1; i >= 0; i--)
            {
                float left = m_OneShotsLeft[i] - dt * Math.Abs(pitch);
                if (left <= 0f) m_OneShotsLeft.RemoveAt(i);
                else m_OneShotsLeft[i] = left;
            }
            if (!m_Playing || m_Paused || m_Clip == null) return;
            float len = m_Clip.length;
            m_Time += dt * Math.Abs(pitch);
            if (m_Time >= len)
            {
                if (loop && len > 0f) m_Time %= len;
                else
                {
                    m_Playing = false;
                    m_Time = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Empty in this stub; Unity's AudioListener also has static members such as volume and pause,
    /// and GetOutputData and GetSpectrumData.
    /// </summary>
    public sealed class AudioListener : Behaviour
    {
    }

    /// <summary>
    /// Empty in this stub; Unity's AudioReverbFilter has the reverb settings, such as reverbPreset,
    /// decayTime and room.
    /// </summary>
    public sealed class AudioReverbFilter : Behaviour
    {
    }
}
