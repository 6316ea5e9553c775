/*
 * Base for title screen states driven by TitleStateMachine. The public OnEnter, OnExit and
 * OnUpdate wrap protected hooks, and enter and exit raise the inspector UnityEvents only after the
 * hook has run. Overriding onEnter is optional, while onExit and doAction must be implemented.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public abstract class TitleState : MonoBehaviour
{
    [Serializable]
    public struct TitleStateEvents
    {
        public UnityEvent OnEnter;
        public UnityEvent OnExit;
    }

    #region editor assigned variable
    [SerializeField] protected TitleStateMachine m_StateMachine;

    [Space]
    public TitleStateEvents Events;
    #endregion


    #region abstract method
    protected abstract void onExit(TitleState nextState);

    protected abstract void doAction(float timeStep); 
    #endregion

    #region public methods
    public void OnUpdate(float timeStep)
    {
        doAction(timeStep);
    }

    public void OnEnter(TitleStateMachine fsm, TitleState prevState)
    {
        onEnter(fsm, prevState);
        Events.OnEnter.Invoke();
    }

    protected virtual void onEnter(TitleStateMachine fsm, TitleState prevState)
    {
      
    }

    public void OnExit(TitleState nextState)
    {
        onExit(nextState);
        Events.OnExit.Invoke();
    }
    #endregion
}
