/*
 * Base lobby state. The state machine calls the public OnEnter, OnUpdate and OnExit, and each
 * forwards to a protected hook that subclasses supply (onEnter, doAction, onExit).
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.Events;

public abstract class OnlineLobbyState : MonoBehaviour
{
   /// <summary>
   /// Events wired in the inspector. Each is raised after its hook, so listeners run once the
   /// state's own enter or exit work is done.
   /// </summary>
   [Serializable]
   public struct OnlineLobbyStateEvents
   {
      public UnityEvent OnEnter;
      public UnityEvent OnExit;
   }

   [SerializeField]
   protected OnlineLobbyStateMachine m_StateMachine;

   #region Events
   [Space]
   public OnlineLobbyStateEvents Events;
   #endregion

#region Callback Method
   /// <summary>
   /// do something when state machine exit to next state.
   /// </summary>
   /// <param name="nextState"></param>
   protected abstract void onExit (OnlineLobbyState nextState);

   /// <summary>
   /// do some task like animation or check something.
   /// </summary>
   /// <param name="timeStep"></param>
   protected abstract void doAction (float timeStep);
#endregion

#region Public Method
   public void OnUpdate (float timeStep)
   {
      doAction(timeStep);
   }
   public void OnEnter (OnlineLobbyStateMachine fsm, OnlineLobbyState prevState)
   {
      onEnter(fsm, prevState);
      Events.OnEnter.Invoke();
   }
   public void OnExit (OnlineLobbyState nextState)
   {
      onExit(nextState);
      Events.OnExit.Invoke();
   }
#endregion

#region Override Method
   /// <summary>
   /// Empty by default, so overriding it is optional; menu states call this base before their own
   /// setup.
   /// </summary>
   protected virtual void onEnter (OnlineLobbyStateMachine fsm, OnlineLobbyState prevState)
   {
   }
#endregion

}
