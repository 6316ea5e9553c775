/*
 * Base class for the lobby's menu panels. It adds player 0's cancel and back shortcuts and slides
 * each panel's canvas in and out as states change. It also offers shared helpers for leaving to
 * the title, returning to a parent panel and playing hover sounds. The state machine reaches
 * onEnter and onExit through OnlineLobbyState. Both share one tween field, so a panel re-entered
 * mid-slide aborts its exit slide before starting the entry one. A panel slides only when the
 * neighbouring state is also a menu state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Rewired;

public abstract class OnlineLobbyMenuState : OnlineLobbyState
{
   #region Start
   [Header("OnlineLobbyState")]
   [SerializeField]
   protected GameObject m_DummySelectable;
   [SerializeField]
   protected GameObject m_InitialSelectable;
   [SerializeField]
   protected OnlineLobbyState m_ReturnState;
   #endregion

   #region UI Reference
   [Space]
   [Header("UI Reference")]
   [SerializeField]
   protected Canvas m_Canvas;
   [SerializeField]
   protected CanvasGroup m_CanvasGroup;
   [SerializeField]
   protected GraphicRaycaster m_GraphicRaycaster;
   #endregion

   #region Property
   /// <summary>
   /// Anchored positions used as slide targets. A panel moving back to its return state exits to
   /// the right, any other exit goes left, and entries always end at the center.
   /// </summary>
   public virtual Vector2 hideRightAnchorPosition => new Vector2(1920, 0);
   public virtual Vector2 centerAnchorPosition => new Vector2(0, 0);
   public virtual Vector2 hideLeftAnchorPosition => new Vector2(-1920, 0);

   public Canvas Canvas => m_Canvas;
   public GameObject DummySelectable => m_DummySelectable;
#endregion

#region Variable
   /// <summary>
   /// The current slide tween; its own terminate callback resets it to null, so a later enter or
   /// exit can tell that nothing is running.
   /// </summary>
   TweenManager.Tweener m_Twner;
   TweenManager.Tweener m_ExitTwner;
#endregion



#region Unity Standard Method
   protected override void doAction (float timeStep)
   {
      if (ReInput.players.GetPlayer(0).GetButtonDown("UICancel"))
      {
         returnToParentMenu();
      }

      if (ReInput.players.GetPlayer(0).GetButtonDown("UIBack"))
      {
         // Setting the wait time to zero cancels any pending reconnect that the state machine
         // would otherwise start while the title scene loads.
         m_StateMachine.WaitToConnectTime = 0;
         gotoMainMenu();
      }
   }
#endregion

#region Override Callback Method
   protected override void onEnter (OnlineLobbyStateMachine fsm, OnlineLobbyState prevState)
   {
      if (m_Twner != null)
      {
         m_Twner.Abort();
      }

      base.onEnter(fsm, prevState);

      SceneBehaviour.Instance.SelectedGameObjectOnUseJoystick = m_DummySelectable;
      SceneBehaviour.Instance.SetEventSystemSelectionIfController(m_InitialSelectable);

      m_Canvas.enabled = true;
      m_GraphicRaycaster.enabled = true;
      // Only menu-to-menu changes animate; coming from another kind of state, the canvas appears
      // wherever it last stood.
      if (prevState is OnlineLobbyMenuState)
      {
         var rectTrans = m_Canvas.transform as RectTransform;
         var currPos = rectTrans.anchoredPosition;
         if (m_ReturnState != null && prevState.GetInstanceID() == m_ReturnState.GetInstanceID())
         {
            // Starting from the current position rather than a fixed edge lets an interrupted
            // slide continue from where it stopped. EaseOutExpo turns linear progress into a fast
            // start that settles at the target.
            m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3f, (float progress) =>
               { rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, centerAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress)); },
               null);
            m_Twner.OnTerminateCallback += () => m_Twner = null;
         }
         else
         {
            m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3f, (float progress) =>
               { rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, centerAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress)); },
               null);
            m_Twner.OnTerminateCallback += () => m_Twner = null;
         }
      }
   }

   protected override void onExit (OnlineLobbyState nextState)
   {
      if (m_Twner != null)
      {
         m_Twner.Abort();
      }

      SceneBehaviour.Instance.SetEventSystemSelection(null);

      m_GraphicRaycaster.enabled = false;
      // When the next state is not a menu state, the canvas stays enabled and only its raycaster
      // input is turned off.
      if (nextState is OnlineLobbyMenuState)
      {
         var rectTrans = m_Canvas.transform as RectTransform;
         var currPos = rectTrans.anchoredPosition;
         if (m_ReturnState != null && nextState.GetInstanceID() == m_ReturnState.GetInstanceID())
         {
            m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3f, (float progress) =>
               { rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, hideRightAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress)); },
               null);
            // The canvas is disabled only once the slide ends, so the panel stays visible while it
            // moves off screen.
            m_Twner.OnTerminateCallback += () => { m_Twner = null; m_Canvas.enabled = false; };
         }
         else
         {
            m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3f, (float progress) =>
               { rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, hideLeftAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress)); },
               null);
            m_Twner.OnTerminateCallback += () => { m_Twner = null; m_Canvas.enabled = false; };
         }
      }
   }
#endregion

#region Callback Method
   protected void gotoMainMenu ()
   {
      // DoDisconnect also suppresses the disconnect message box, so leaving this way does not
      // raise an error prompt.
      m_StateMachine.DoDisconnect();
      AudioManager.Play2dSound("BackToMain0");

      m_StateMachine.LeaveConnectionRoom();

      if (SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 0.5f, null, false))
         enabled = false;
   }

   /// <summary>
   /// Panels without a return state ignore the cancel input entirely.
   /// </summary>
   protected virtual void returnToParentMenu ()
   {
      if (m_ReturnState != null)
      {
         AudioManager.Play2dSound("HidePanel");
         m_StateMachine.TransitionToState(m_ReturnState);
      }
   }
#endregion

#region Public Method
   public void OnButtonHovered()
   {
      AudioManager.Play2dSound("VerticalSelect0");
   }
#endregion

#region Private Method
   protected void AddEventTrigger (EventTriggerType type, UnityAction<BaseEventData> action, params Selectable[] selectableList)
   {
      // One entry object is shared by every selectable passed in, and an existing EventTrigger
      // component is reused rather than a second one added.
      EventTrigger.Entry entry = new EventTrigger.Entry();
      entry.eventID = type;
      entry.callback.AddListener(action);
      foreach (var selectable in selectableList)
      {
         EventTrigger trigger = selectable.gameObject.GetComponent<EventTrigger>();
         if (trigger == null)
         {
            trigger = selectable.gameObject.AddComponent<EventTrigger>();
         }

         trigger.triggers.Add(entry);
      }
   }
   #endregion
}
