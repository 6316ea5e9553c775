/*
 * Does nothing and reports finished at once, so a state machine leaves it after one update.
 */
using UnityEngine;

public class InitialGameOverState : GameOverState
{
    public InitialGameOverState(GameOverStateMachine fsm) : base(fsm)
    {
    }

    public override void DoAction(float timeStep)
    {
    }

    public override bool IsFinished()
    {
        return true;
    }

    public override void OnEnter()
    {
    }

    public override void OnExit()
    {
    }
}
