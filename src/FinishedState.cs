/*
 * Final game-over state: entering it invokes OnEnterCallback, for example MatchManager's
 * LoadNextScene. IsFinished always returns false, so the state machine stays in this state.
 */
using System;
using UnityEngine;

public class FinishedState : GameOverState
{
    /// <summary>
    /// Starts with an empty handler, so OnEnter can invoke it without a null check even when no
    /// callback was given.
    /// </summary>
    public event Action OnEnterCallback = () => { };

    public FinishedState(GameOverStateMachine fsm, Action onEnterCallback = null) : base(fsm)
    {
        if (onEnterCallback != null)
        {
            OnEnterCallback += onEnterCallback;
        }
    }

    public override void DoAction(float timeStep)
    {
    }

    public override bool IsFinished()
    {
        return false;
    }

    public override void OnEnter()
    {
        OnEnterCallback();
    }

    public override void OnExit()
    {
    }
}
