/*
 * Controls a rain effect built from two particle systems, a falling-rain emitter and a
 * ground-ripple emitter. Setting State starts or stops both. Setting a plane scale reshapes that
 * emitter's circle and then re-applies its rate multiplier, so emission per unit of area stays the
 * same as the area grows. The base emission rate is read from the particle system on the first
 * rate assignment, so any rateOverTime value set before that becomes the base.
 */
using UnityEngine;

public class RainManager : MonoBehaviour
{
    public enum RainState
    {
        None,
        Raining,
    }

    [Header("Reference")]
    [SerializeField]
    private ParticleSystem m_RainParticles;
    [SerializeField]
    private ParticleSystem m_RippleParticles;

    [SerializeField]
    Transform m_DummyPlane;

    [Header("Debug State")]
    [SerializeField]
    private RainState m_RainState;
    /// <summary>
    /// The setter acts on every assignment, even of the current value; play and stop only touch
    /// systems whose isPlaying state needs to change.
    /// </summary>
    public RainState State
    {
        get { return m_RainState; }
        set
        {
            m_RainState = value;
            switch (m_RainState)
            {
                case RainState.None:
                    stop();
                    break;
                case RainState.Raining:
                    play();
                    break;
            }
        }
    }
    /// <summary>
    /// The 0.5 default reaches the emitter only when this setter or RainPlaneScale is first
    /// assigned.
    /// </summary>
    private float m_RainRateMultiplier = 0.5f;
    private float m_RainBaseRate;
    /// <summary>
    /// Guards the one-time capture of m_RainBaseRate, so the base stays the prefab's rate rather
    /// than an already scaled one.
    /// </summary>
    private bool m_RainBaseRateCaptured;
    public float RainRateMultiplier
    {
        get { return m_RainRateMultiplier; }
        set
        {
            m_RainRateMultiplier = value;
            var emissionModule = m_RainParticles.emission;
            if (!m_RainBaseRateCaptured)
            {
                m_RainBaseRate = emissionModule.rateOverTime.constantMax;
                m_RainBaseRateCaptured = true;
            }
            // The rate scales with the area relative to a 20-unit plane, so the default scale of
            // 20 gives a factor of 1. The base is the constantMax read on the first assignment,
            // so repeated assignments do not compound.
            var rate = Mathf.Pow(m_RainPlaneScale / 20.0f, 2.0f)
                        * m_RainBaseRate
                        * m_RainRateMultiplier;
            emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(rate);
        }
    }
    private float m_RippleRateMultiplier = 0.5f;
    private float m_RippleBaseRate;
    private bool m_RippleBaseRateCaptured;
    public float RippleRateMultiplier
    {
        get { return m_RippleRateMultiplier; }
        set
        {
            m_RippleRateMultiplier = value;
            var emissionModule = m_RippleParticles.emission;
            if (!m_RippleBaseRateCaptured)
            {
                m_RippleBaseRate = emissionModule.rateOverTime.constantMax;
                m_RippleBaseRateCaptured = true;
            }
            // Uses the same area-relative scaling as the rain rate, from the constantMax read on
            // the first assignment.
            var rate = Mathf.Pow(m_RipplePlaneScale / 20.0f, 2.0f)
                        * m_RippleBaseRate
                        * m_RippleRateMultiplier;
            emissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(rate);
        }
    }

    /// <summary>
    /// Example: a scale of 40 gives a factor of (40/20)^2 = 4, so a base rate of 100 at multiplier
    /// 0.5 emits 200 per second.
    /// </summary>
    private float m_RainPlaneScale = 20.0f;
    public float RainPlaneScale
    {
        get { return m_RainPlaneScale; }
        set
        {
            m_RainPlaneScale = value;
            var shape = m_RainParticles.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            // The emitter circle is stretched to the scale on x and z, while y stays 1.
            shape.scale = new Vector3(m_RainPlaneScale, 1.0f, m_RainPlaneScale);
            // Self-assignment re-runs the rate setter so emission follows the new plane area.
            RainRateMultiplier = RainRateMultiplier;
        }
    }

    private float m_RipplePlaneScale = 20.0f;
    public float RipplePlaneScale
    {
        get { return m_RipplePlaneScale; }
        set
        {
            m_RipplePlaneScale = value;
            var shape = m_RippleParticles.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            // The ripple emitter gets a flatter y scale of 0.1 than the rain emitter.
            shape.scale = new Vector3(m_RipplePlaneScale, 0.1f, m_RipplePlaneScale);
            // Re-runs the ripple rate setter so its emission follows the new area.
            RippleRateMultiplier = RippleRateMultiplier;
        }
    }

    void Awake()
    {
    }

    private void play()
    {
        Debug.Log("Play Rain");
        if (m_RippleParticles.isPlaying == false)
            m_RippleParticles.Play();
        if (m_RainParticles.isPlaying == false)
            m_RainParticles.Play();
    }
    private void stop()
    {
        Debug.Log("Stop Rain");
        // Stop with no arguments halts emission, and particles already emitted finish their
        // lifetime.
        if (m_RippleParticles.isPlaying == true)
            m_RippleParticles.Stop();
        if (m_RainParticles.isPlaying == true)
            m_RainParticles.Stop();
    }
}
