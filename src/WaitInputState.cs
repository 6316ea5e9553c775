/*
 * Finishes the game-over step once Input.anyKeyDown is seen during a DoAction call; only DoAction
 * touches the flag, and it only ever sets it true, so the step stays finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitInputState : GameOverState
{
    private bool m_IsTriggered = false;

    public WaitInputState(GameOverStateMachine fsm) : base(fsm) { }

    public override void DoAction(float timeStep)
    {
        if (Input.anyKeyDown)
        {
            m_IsTriggered = true;
        }
    }

    public override bool IsFinished()
    {
        return m_IsTriggered;
    }

    public override void OnEnter()
    {

    }

    public override void OnExit()
    {
            
    }
}
