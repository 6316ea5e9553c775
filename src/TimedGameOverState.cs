/// <summary>
/// Adds elapsed time on each update before DoAction and finishes once it reaches the given total.
/// Progress is elapsed over total, so 1.5 of 3 gives 0.5.
/// </summary>
public abstract class TimedGameOverState : GameOverState
{
    protected float m_TotalTime = 0f;
    protected float m_Timer = 0f;
    public float Progress { get => m_Timer / m_TotalTime; }

    public TimedGameOverState(GameOverStateMachine fsm, float time) : base(fsm)
    {
        m_TotalTime = time;
    }

    public override void OnUpdate(float timeStep)
    {
        m_Timer += timeStep;
        base.OnUpdate(timeStep);
    }

    public override bool IsFinished()
    {
        return (m_Timer >= m_TotalTime);
    }
}
