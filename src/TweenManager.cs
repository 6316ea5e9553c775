using System;
using System.Collections.Generic;

/// <summary>
/// Runs eased progress callbacks over time. It is a plain singleton, ticked by hand with
/// _Update (PreLoadManager every frame, GameCore every fixed step).
/// </summary>
public class TweenManager
{
    private static TweenManager s_Instance = null;
    public static TweenManager Instance { get { if (s_Instance == null) s_Instance = new TweenManager(); return s_Instance; } }

    /// <summary>
    /// One running tween. Abort stops it without the end callback, but OnTerminateCallback runs
    /// whichever way it stops.
    /// </summary>
    public class Tweener
    {
        public Action OnTerminateCallback = delegate { };

        private EasingFunction.Function m_Easing;
        private float m_Speed;
        private float m_Delay;
        private float m_Progress;
        private Action<float> m_OnUpdate;
        private Action m_OnFinish;
        private Action m_OnStart;
        private bool m_IsActive = true;

        /// <summary>
        /// True from creation, through the delay, until the tween ends or is aborted.
        /// </summary>
        public bool IsActive { get { return m_IsActive; } }

        public Tweener(EasingFunction.Ease ease, float speed, float delay, Action<float> onUpdate, Action onFinish, Action onStart)
        {
            m_Easing = EasingFunction.GetEasingFunction(ease);
            m_Speed = speed;
            m_Delay = delay;
            m_OnUpdate = onUpdate;
            m_OnFinish = onFinish;
            m_OnStart = onStart;
        }

        public void Abort()
        {
            if (!m_IsActive) return;
            terminate();
        }

        /// <summary>
        /// Advances by dt; the delay is spent first, then the progress moves at the tween's speed
        /// and ends at exactly 1.
        /// </summary>
        public void _Update(float dt)
        {
            if (!m_IsActive) return;

            if (m_Delay > 0f)
            {
                m_Delay -= dt;
                if (m_Delay > 0f) return;
                dt = -m_Delay;
            }

            if (m_OnStart != null)
            {
                Action onStart = m_OnStart;
                m_OnStart = null;
                onStart();
                if (!m_IsActive) return;
            }

            m_Progress = Math.Min(1f, m_Progress + dt * m_Speed);
            if (m_OnUpdate != null) m_OnUpdate(m_Easing(0f, 1f, m_Progress));

            if (m_Progress >= 1f && m_IsActive)
            {
                if (m_OnFinish != null) m_OnFinish();
                if (m_IsActive) terminate();
            }
        }

        private void terminate()
        {
            m_IsActive = false;
            if (OnTerminateCallback != null) OnTerminateCallback();
        }
    }

    private List<Tweener> m_Tweeners = new List<Tweener>();

    public void Init()
    {
        m_Tweeners.Clear();
    }

    /// <summary>
    /// duration is taken as a speed: the progress grows by duration per second, so 2 ends in half a second.
    /// </summary>
    public Tweener Tween(EasingFunction.Ease ease, float duration, Action<float> onUpdate, Action onFinish = null)
    {
        return Tween(ease, duration, 0f, onUpdate, onFinish);
    }

    /// <summary>
    /// As above, after waiting delay seconds; onStart runs when the delay is over.
    /// </summary>
    public Tweener Tween(EasingFunction.Ease ease, float duration, float delay, Action<float> onUpdate, Action onFinish = null, Action onStart = null)
    {
        var tweener = new Tweener(ease, duration, delay, onUpdate, onFinish, onStart);
        m_Tweeners.Add(tweener);
        return tweener;
    }

    public void _Update(float dt)
    {
        // Tweens started or aborted from inside a callback take effect safely: the list is
        // walked by index over the ones present at the start, and finished ones are removed after.
        int count = m_Tweeners.Count;
        for (int i = 0; i < count; i++)
        {
            m_Tweeners[i]._Update(dt);
        }
        m_Tweeners.RemoveAll(t => !t.IsActive);
    }
}
