// Stand-in for Unity's ParticleSystem and the parts of it the scripts use (main, emission and
// limitVelocityOverLifetime modules, Particle, MinMaxCurve). Nothing is simulated or drawn: Emit adds
// particles at the system's position, Get/SetParticles read and replace them, and Play/Stop keep the
// playing state; a system that doesn't loop stops playing after its duration plus the particles' lifetime.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        private readonly List<Particle> m_Particles = new List<Particle>();
        private bool m_Playing;
        private float m_PlayTime;
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private int m_MaxParticles = 1000;
        private bool m_Emission = true;
        private bool m_LimitVelocity;

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startSize { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public float constantMin { get; set; }
            public float constantMax { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public int maxParticles { get { return m_System.m_MaxParticles; } set { m_System.m_MaxParticles = value; } }
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_Emission; } set { m_System.m_Emission = value; } }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal LimitVelocityOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_LimitVelocity; } set { m_System.m_LimitVelocity = value; } }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime { get { return new LimitVelocityOverLifetimeModule(this); } }

        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public uint randomSeed { get; set; }

        public bool isPlaying { get { return m_Playing && (m_Loop || Time.time < m_PlayTime + m_Duration + startLifetime); } }

        /// <summary>Plays this system and the ones below it, as Unity's Play() does.</summary>
        public void Play()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (!ps.isPlaying) ps.m_PlayTime = Time.time;
                ps.m_Playing = true;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) ps.m_Playing = false;
        }

        /// <summary>Unity fast-forwards and then pauses the system; nothing is simulated, so it only pauses (and clears on restart).</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            m_Playing = false;
            if (restart) m_Particles.Clear();
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
            {
                m_Particles.Add(new Particle { position = transform.position, startSize = 1f });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Mathf.Min(particles.Length, m_Particles.Count);
            m_Particles.CopyTo(0, particles, 0, count);
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++) m_Particles.Add(particles[i]);
        }
    }
}
