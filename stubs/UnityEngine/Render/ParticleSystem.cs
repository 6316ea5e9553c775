// Stand-in for Unity's UnityEngine.ParticleSystem (engine not available here): no particles are simulated, but
// the play state is. Play/Stop/Pause act on the system and its child systems; a system whose main.playOnAwake is
// set starts playing when it is enabled; a non-looping system stops by itself once main.duration of game time has
// passed. The modules (main, emission, shape) are views onto the system, as in Unity: setting a property through
// a copy changes the system.
namespace UnityEngine
{
    /// <summary>
    /// Only some of Unity's shape types are listed here, but their numbers match Unity's, so casts
    /// from stored values stay consistent.
    /// </summary>
    public enum ParticleSystemShapeType
    {
        Cone = 4,
        Mesh = 6,
        Circle = 10,
        MeshRenderer = 13,
        Rectangle = 18,
        Sprite = 19,
        SpriteRenderer = 20,
    }

    public sealed class ParticleSystem : Component
    {
        // main
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        // emission
        private bool m_EmissionEnabled = true;
        private MinMaxCurve m_RateOverTime = new MinMaxCurve(10f);
        // shape
        private ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        private Vector3 m_ShapeScale = Vector3.one;
        // state
        private bool m_Playing;
        private bool m_Paused;
        private float m_Time;

        public bool isPlaying { get { return m_Playing && !m_Paused; } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public void Play() { Play(true); }

        // Resumes a paused system; restarts a stopped one.
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.m_Playing) ps.m_Time = 0f;
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in Targets(true))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Time = 0f;
            }
        }

        public void Pause()
        {
            foreach (ParticleSystem ps in Targets(true))
                if (ps.m_Playing) ps.m_Paused = true;
        }

        private ParticleSystem[] Targets(bool withChildren)
        {
            if (!withChildren || gameObject == null) return new[] { this };
            return gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake) Play(false);
        }

        private void OnDisable()
        {
            m_Playing = false;
            m_Paused = false;
            m_Time = 0f;
        }

        private void Update()
        {
            if (!m_Playing || m_Paused) return;
            m_Time += Time.deltaTime;
            // With no particles simulated, the system stops exactly at duration, whereas Unity
            // keeps a non-looping system playing until its last particles have died.
            if (!m_Loop && m_Time >= m_Duration)
            {
                m_Playing = false;
                m_Time = 0f;
            }
        }

        /// <summary>
        /// Holds only the constant value; Unity's curve modes, constantMin and curves are not kept.
        /// </summary>
        public struct MinMaxCurve
        {
            private float m_ConstantMax;

            public MinMaxCurve(float constant) { m_ConstantMax = constant; }

            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public ParticleSystemShapeType shapeType { get { return m_System.m_ShapeType; } set { m_System.m_ShapeType = value; } }
            public Vector3 scale { get { return m_System.m_ShapeScale; } set { m_System.m_ShapeScale = value; } }
        }
    }
}
