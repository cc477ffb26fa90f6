// Stand-in for the Unity engine (UnityEngine.ParticleSystem and its modules, ParticleSystemRenderer): plain, hold the play state and settings, emit nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float m_Duration = 5f, m_NoiseX, m_NoiseY, m_NoiseZ;
        bool m_Emission = true;

        public bool isPlaying { get; private set; }

        // The modules are views onto their system, as in Unity.
        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get { return ps.m_Duration; } set { ps.m_Duration = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.m_Emission; } set { ps.m_Emission = value; } }
        }

        public struct NoiseModule
        {
            internal ParticleSystem ps;
            public float strengthX { get { return ps.m_NoiseX; } set { ps.m_NoiseX = value; } }
            public float strengthY { get { return ps.m_NoiseY; } set { ps.m_NoiseY = value; } }
            public float strengthZ { get { return ps.m_NoiseZ; } set { ps.m_NoiseZ = value; } }
        }

        public MainModule main => new MainModule { ps = this };
        public EmissionModule emission => new EmissionModule { ps = this };
        public NoiseModule noise => new NoiseModule { ps = this };

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = true; }
        public void Stop(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.isPlaying = false; }
        public void Pause(bool withChildren = true) { Stop(withChildren); }
        /// <summary>
        /// Clear is empty here; Unity's Clear removes the system's live particles, and this stub
        /// holds none.
        /// </summary>
        public void Clear(bool withChildren = true) { }
        /// <summary>
        /// No time is advanced here, while Unity fast-forwards the system by t seconds before
        /// leaving it paused.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true) { Pause(withChildren); } // Unity leaves it paused
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
