// Stand-in for Unity's ParticleSystem: keeps its settings, plays for its duration on the stand-in's Time, keeps emitted particles for their lifetime; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { World }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            internal float m_Born;
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
            public float startLifetime { get; set; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_System;
            public bool enabled { get { return m_System.m_bEmit; } set { m_System.m_bEmit = value; } }
        }

        readonly List<Particle> m_Particles = new List<Particle>();
        bool m_bPlaying;
        float m_fStart;
        internal bool m_bEmit = true;

        public float duration { get; set; } = 5;
        public bool loop { get; set; } = true;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5;
        public float startSize { get; set; } = 1;
        public float startSpeed { get; set; } = 5;
        public float startRotation { get; set; }
        public Color startColor { get; set; } = Color.white;
        public float emissionRate { get; set; } = 10;
        public int maxParticles { get; set; } = 1000;
        public ParticleSystemSimulationSpace simulationSpace { get; set; }
        public EmissionModule emission { get { return new EmissionModule { m_System = this }; } }

        public bool isPlaying
        {
            get
            {
                if (m_bPlaying && !loop && Time.time - m_fStart >= startDelay + duration + startLifetime) m_bPlaying = false;
                return m_bPlaying;
            }
        }
        public float time
        {
            get { return isPlaying ? (Time.time - m_fStart - startDelay) % duration : 0; }
            set { m_fStart = Time.time - startDelay - value; }
        }
        public int particleCount
        {
            get { m_Particles.RemoveAll(p => Time.time - p.m_Born >= p.startLifetime); return m_Particles.Count; }
        }

        public void Play(bool withChildren = true) { if (!isPlaying) m_fStart = Time.time; m_bPlaying = true; }
        public void Stop(bool withChildren = true) { m_bPlaying = false; }

        public void Emit(int n)
        {
            n = Mathf.Min(n, maxParticles - particleCount);
            for (int i = 0; i < n; i++)
                m_Particles.Add(new Particle { m_Born = Time.time, position = transform.position, startColor = startColor, startLifetime = startLifetime });
        }
        public int GetParticles(Particle[] a)
        {
            int n = Mathf.Min(a.Length, particleCount);
            m_Particles.CopyTo(0, a, 0, n);
            return n;
        }
        public void SetParticles(Particle[] a, int n)
        {
            m_Particles.Clear();
            for (int i = 0; i < n; i++) m_Particles.Add(a[i]);
        }
    }
}
