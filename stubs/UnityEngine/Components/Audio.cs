// Stand-in for Unity's audio: sources keep their settings and "play" for the clip's length on the DSP clock; no sound.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public static class AudioSettings
    {
        public static double dspTime { get { return Time.realtimeSinceStartup; } }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing, m_Paused;
        float m_Pos;
        double m_Start, m_End = double.MaxValue;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public float panStereo { get; set; }
        public bool loop { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        float length { get { return clip != null ? clip.length : 0; } }
        float Position(double now) { return m_Pos + (float)System.Math.Max(0, now - m_Start) * pitch; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                double now = AudioSettings.dspTime;
                if (now >= m_End || (!loop && Position(now) >= length)) Stop();
                return m_Playing;
            }
        }

        public float time
        {
            get
            {
                if (!isPlaying) return m_Pos;
                float p = Position(AudioSettings.dspTime);
                return loop && length > 0 ? p % length : p;
            }
            set { m_Pos = value; m_Start = AudioSettings.dspTime; }
        }

        public void Play() { PlayScheduled(AudioSettings.dspTime); }
        public void PlayScheduled(double t) { m_Playing = true; m_Paused = false; m_Start = t; m_End = double.MaxValue; }
        public void SetScheduledEndTime(double t) { m_End = t; }
        public void Pause() { if (isPlaying) { m_Pos = time; m_Paused = true; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_Start = AudioSettings.dspTime; } }
        public void Stop() { m_Playing = m_Paused = false; m_Pos = 0; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Values.TryGetValue(name, out value); }
    }
}
