/*
 * Base for game-over states. The machine calls OnEnter, then OnUpdate each frame until IsFinished
 * is true, then OnExit. OnUpdate just runs DoAction unless overridden.
 */
using UnityEngine;

[SerializeField]
public abstract class GameOverState
{
    protected enum GameOverPanelState { Show, Run, Stay, Hide, Terminate }

    protected GameOverStateMachine m_StateMachine;

    public abstract void OnEnter();
    public abstract void DoAction(float timeStep);
    public abstract void OnExit();
    public abstract bool IsFinished();

    public GameOverState(GameOverStateMachine fsm)
    {
        m_StateMachine = fsm;
    }

    public virtual void OnUpdate(float timeStep)
    {
        DoAction(timeStep);
    }
}
