// Stand-in for Unity's UnityEngine.ParticleSystem (engine not available here): no particles are simulated, but
// the play state is. Play/Stop/Pause (with children by default) set it; a system whose main.playOnAwake is set
// starts playing when it is enabled; a non-looping system stops by itself once main.duration plus the longest
// main.startLifetime has passed (game time scaled by main.simulationSpeed). The modules (main, emission, shape)
// are views onto the system, as in Unity: setting a property through a copy changes the system.
using System;

namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Hemisphere = 2,
        Cone = 4,
        Box = 5,
        Mesh = 6,
        ConeVolume = 8,
        Circle = 10,
        SingleSidedEdge = 12,
        MeshRenderer = 13,
        SkinnedMeshRenderer = 14,
        BoxShell = 15,
        BoxEdge = 16,
        Donut = 17,
        Rectangle = 18,
        Sprite = 19,
        SpriteRenderer = 20,
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public sealed class ParticleSystem : Component
    {
        // main
        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
        private float m_SimulationSpeed = 1f;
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
        public bool isPaused { get { return m_Paused; } }
        public bool isStopped { get { return !m_Playing && !m_Paused; } }
        public bool isEmitting { get { return isPlaying && m_EmissionEnabled && (m_Loop || m_Time < m_Duration); } }
        public float time { get { return m_Time; } set { m_Time = Math.Max(0f, value); } }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.m_Paused) ps.m_Time = ps.m_Playing ? ps.m_Time : 0f;
                ps.m_Playing = true;
                ps.m_Paused = false;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_Playing = false;
                ps.m_Paused = false;
                ps.m_Time = 0f;
            }
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
                if (ps.m_Playing) ps.m_Paused = true;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }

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
            m_Time += Time.deltaTime * m_SimulationSpeed;
            if (!m_Loop && m_Time >= m_Duration + m_StartLifetime.constantMax)
            {
                m_Playing = false;
                m_Time = 0f;
            }
        }

        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode m_Mode;
            private float m_ConstantMin;
            private float m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public ParticleSystemCurveMode mode { get { return m_Mode; } set { m_Mode = value; } }
            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMin { get { return m_ConstantMin; } set { m_ConstantMin = value; } }
            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
            public float simulationSpeed { get { return m_System.m_SimulationSpeed; } set { m_System.m_SimulationSpeed = value; } }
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
