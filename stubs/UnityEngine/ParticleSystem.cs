// Stand-in for the Unity engine (ParticleSystem): not Unity's code; a holder of its play state and of the module
// settings the game sets. The modules are views onto their system, as in Unity; no particles are simulated.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private float m_duration = 5f;
        private float m_simulationSpeed = 1f;
        private int m_maxParticles = 1000;
        private MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        private MinMaxCurve m_rateOverTime = new MinMaxCurve(10f);
        private MinMaxCurve m_velocityX, m_velocityY, m_velocityZ;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) => ForEach(withChildren, p => p.isPlaying = true);
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) => ForEach(withChildren, p => p.isPlaying = false);

        private void ForEach(bool p_withChildren, System.Action<ParticleSystem> p_action)
        {
            if (!p_withChildren) { p_action(this); return; }
            foreach (ParticleSystem l_system in GetComponentsInChildren<ParticleSystem>()) p_action(l_system);
        }

        /// <summary>
        /// This holds only a constant, while Unity's MinMaxCurve can also hold curves or a random
        /// range, chosen by its mode; setting it through a module stores just that constant.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant { get; set; }
            public MinMaxCurve(float p_constant) { constant = p_constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// This holds a single color only, while Unity's MinMaxGradient can also hold gradients or
        /// a random pick between two colors.
        /// </summary>
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color p_color) { color = p_color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_system;
            internal MainModule(ParticleSystem p_system) { m_system = p_system; }

            public float duration { get => m_system.m_duration; set => m_system.m_duration = value; }
            public float simulationSpeed { get => m_system.m_simulationSpeed; set => m_system.m_simulationSpeed = value; }
            public int maxParticles { get => m_system.m_maxParticles; set => m_system.m_maxParticles = value; }
            public MinMaxGradient startColor { get => m_system.m_startColor; set => m_system.m_startColor = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem p_system) { m_system = p_system; }

            public MinMaxCurve rateOverTime { get => m_system.m_rateOverTime; set => m_system.m_rateOverTime = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystem m_system;
            internal VelocityOverLifetimeModule(ParticleSystem p_system) { m_system = p_system; }

            public MinMaxCurve x { get => m_system.m_velocityX; set => m_system.m_velocityX = value; }
            public MinMaxCurve y { get => m_system.m_velocityY; set => m_system.m_velocityY = value; }
            public MinMaxCurve z { get => m_system.m_velocityZ; set => m_system.m_velocityZ = value; }
        }
    }
}
