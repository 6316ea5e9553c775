/*
 * Animates a spike trap from its SpikeController's state timer. Each timer change shakes the base
 * inside a window from 1.55 s to 4.03 s, starts or stops the shake particle, and raises or lowers
 * the spikes during Showing and Hiding. A spike-on event plays a sound and a burst, and an owner
 * change tints both particle materials. onAwake must run before registerGridBaseEvent, because the
 * subscriptions go through Spike.
 */
using UnityEngine;

public class SpikeAnimationController : GridComponent
{
    #region Public Properties
    public SpikeController Spike { get; private set; }
    #endregion

    #region References
    [SerializeField]
    private Transform m_Spikes;
    [SerializeField]
    private Transform m_Base;
    [SerializeField]
    private ParticleSystem m_ShakeParticle;
    [SerializeField]
    private ParticleSystem m_BurstParticle;
    #endregion

    #region Settings
    /// <summary>
    /// The lowest spike height is the rest y from the scene; the highest sits 0.4 above it.
    /// </summary>
    private float m_LowestSpikeY;
    private float m_HighestSpikeY;
    private const float c_SpikeHeight = 0.4f;

    /// <summary>
    /// The shake window is timer values strictly between 1.55 and 1.55 + 2.48 = 4.03 s.
    /// </summary>
    private const float c_ShakeStartTime = 1.55f;
    private const float c_ShakeDuration = 2.48f;
    #endregion

    #region Private Member
    /// <summary>
    /// The first target renderer of the sibling ChangeColorOnOwnerChanged, used as the spike
    /// sound's reference renderer.
    /// </summary>
    private MeshRenderer m_MainRenderer;

    private float m_ShakeTimer;

    /// <summary>
    /// Makes Play happen once per shake window, and Stop only after a Play.
    /// </summary>
    private bool m_ShakeParticleIsPlayed;
    #endregion

    #region GridComponent Interface Methods
    protected override void onAwake()
    {
        Spike = GetComponent<SpikeController>();
        m_MainRenderer = GetComponent<ChangeColorOnOwnerChanged>().TargetRendrers[0];

        m_LowestSpikeY = m_Spikes.localPosition.y;
        m_HighestSpikeY = m_LowestSpikeY + c_SpikeHeight;
    }
    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnPlayerOwnerChanged += handleOnOwnerChanged;

        Spike.OnStateTimerChanged += handleOnStateTimerChanged;
        Spike.OnSpikeOn           += handleOnSpikeOn;
    }
    #endregion

    #region Other Methods
    private void handleOnStateTimerChanged(float prev, float timer)
    {
        // Handle shake effect
        if (timer > c_ShakeStartTime && timer < (c_ShakeStartTime + c_ShakeDuration))
        {
            float timeSinceShakeStart = timer - c_ShakeStartTime;

            // The particle starts 0.31 s into the window, at a timer just past 1.86 s.
            if (timeSinceShakeStart > 0.31f && m_ShakeParticleIsPlayed == false)
            {
                m_ShakeParticle.Play();
                m_ShakeParticleIsPlayed = true;
            }

            // For the first 1.55 s of the window, shake power ramps linearly. At 1.55 s the
            // progress is 1.55/2.48 × 0.625 ≈ 0.39, with a vertical sine of amplitude 0.04 ×
            // power.
            if (timeSinceShakeStart < c_ShakeStartTime)
            {
                var shakeProgress = timeSinceShakeStart / c_ShakeDuration * 0.625f;
                var shakePower = EasingFunction.Linear(0f, 1f, shakeProgress);
                m_Base.localPosition = new Vector3(0f, 0.04f, 0f) * Mathf.Sin(timer * 55f) * shakePower;
            }
            else
            {
                // From timer 3.1 s, power fades over 0.93 s. At the window's end, (2.48 -
                // 1.55)/0.93 = 1, so power reaches 0.
                var shakeProgress = (timeSinceShakeStart - c_ShakeStartTime) / 0.93f;
                var shakePower = EasingFunction.EaseInSine(0f, 1f, 1f - shakeProgress);
                m_Base.localPosition = new Vector3(0f, 0.04f, 0f) * Mathf.Sin(timer * 50f) * shakePower;
            }
        }
        else
        {
            if (m_ShakeParticleIsPlayed)
            {
                m_ShakeParticle.Stop();
                m_ShakeParticleIsPlayed = false;
            }

            // Outside the window the base returns to its origin.
            m_Base.localPosition = new Vector3(0f, 0f, 0f);
        }

        // Update spike display
        if (Spike.State == SpikeController.SpikeState.Showing)
        {
            // Spikes rise over 0.1 s starting at timer 3.1 s; for example, 3.15 s gives progress
            // 0.5, halfway up. Progress is capped at 1 only.
            float progress = (timer - 3.1f) / 0.1f;
            if (progress > 1f) progress = 1f;

            var destYScale = EasingFunction.GetEasingFunction(EasingFunction.Ease.Linear)
                             .Invoke(m_LowestSpikeY, m_HighestSpikeY, progress);

            m_Spikes.localPosition = new Vector3(m_Spikes.localPosition.x, destYScale, m_Spikes.localPosition.z);
        }
        else if (Spike.State == SpikeController.SpikeState.Hiding)
        {
            // Spikes drop over 0.3 s starting at timer 3.8 s; for example, 3.95 s gives progress
            // 0.5.
            float progress = (timer - 3.1f - 0.1f - 0.6f) / 0.3f;
            if (progress > 1f) progress = 1f;

            var destYScale = EasingFunction.GetEasingFunction(EasingFunction.Ease.Linear)
                             .Invoke(m_HighestSpikeY, m_LowestSpikeY, progress);

            m_Spikes.localPosition = new Vector3(m_Spikes.localPosition.x, destYScale, m_Spikes.localPosition.z);
        }
    }

    private void handleOnSpikeOn()
    {
        AudioManager.Play3dSoundAtCameraWithRefRenderer("SpikeOut0", m_MainRenderer, 1f, true);
        m_BurstParticle.Play();
    }

    private void handleOnOwnerChanged(int prevOwner, int owner)
    {
        // -1 means no owner, and the previous tint is kept. Otherwise, .material makes Unity give
        // each particle renderer its own material instance to recolour.
        if (owner != -1)
        {
            var player = MapManager.GetPlayer(owner);
            var color = player.PlayerColor;

            m_ShakeParticle.transform.GetComponent<Renderer>().material.color = color;
            m_BurstParticle.transform.GetComponent<Renderer>().material.color = color;
        }
    }
    #endregion
}
