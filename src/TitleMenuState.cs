/*
 * Base for title menu pages: back or cancel from player 0 calls returnToParentMenu, which moves to
 * m_ReturnState. Entering enables the canvas and slides it to center. Leaving stops raycasting
 * and, when the next state is also a menu, slides the canvas right if that state is m_ReturnState
 * and left otherwise, disabling the canvas once the slide ends. m_Twner holds whichever slide is
 * running, so enter and exit can abort each other.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;


public abstract class TitleMenuState : TitleState
{
	#region editor assigned variable
	[Header("TitleMenuState")]
	[SerializeField] protected GameObject m_DummySelectable;
	[SerializeField] protected GameObject m_InitialSelectable;
	[SerializeField] protected TitleMenuState m_ReturnState;

	[Space]
	[Header("UI Reference")]
	[SerializeField] protected Canvas m_Canvas;
	[SerializeField] protected CanvasGroup m_CanvasGroup;
	[SerializeField] protected GraphicRaycaster m_GraphicRaycaster;
	#endregion

	#region private
	private TweenManager.Tweener m_Twner;
	private TweenManager.Tweener m_ExitTwner;
	#endregion

	#region public or protected
	/// <summary>
	/// All three targets share y -1080 and differ only in x: 1920 for right, 0 for center and -1920
	/// for left. Subclasses may override them.
	/// </summary>
	public virtual Vector2 hideRightAnchorPosition => new Vector2(1920, -1080);
	public virtual Vector2 centerAnchorPosition => new Vector2(0, -1080);
	public virtual Vector2 hideLeftAnchorPosition => new Vector2(-1920, -1080);
	public Canvas Canvas => m_Canvas;
	public GameObject DummySelectable => m_DummySelectable;
    #endregion

    #region implement
	protected override void doAction(float timeStep)
	{
		if (InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetButtonDown("UIBack") || InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetButtonDown("UICancel"))
		{
			returnToParentMenu();
		}
	}

    protected override void onEnter(TitleStateMachine fsm, TitleState prevState)
    {
        // Stops a slide-out still running from a recent exit before sliding back in.
        if (m_Twner != null)
        {
            m_Twner.Abort();
        }
		base.onEnter(fsm, prevState);
		#pragma warning disable CS0618 // 類型或成員已被取代
		SceneBehaviour.Instance.SelectedGameObjectOnUseJoystick = m_DummySelectable;
		SceneBehaviour.Instance.SetEventSystemSelectionIfController(m_InitialSelectable);
		#pragma warning restore CS0618 // 類型或成員已被取代

		m_Canvas.enabled = true;
		m_GraphicRaycaster.enabled = true;




		// Only menu-to-menu moves animate; from any other state the canvas is enabled where it
		// already is. Both branches ease from the current position to centerAnchorPosition over 3.
		if (prevState is TitleMenuState)
		{
			var rectTrans = m_Canvas.transform as RectTransform;
			var currPos = rectTrans.anchoredPosition;
			if (m_ReturnState != null && prevState.GetInstanceID() == m_ReturnState.GetInstanceID())//來自上層選單
			{
				m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3, (float progress) =>
				{
					// The eased progress feeds LerpUnclamped, so the canvas covers most of the
					// distance early and slows near the center.
					rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, centerAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress));
				});
				m_Twner.OnTerminateCallback += () =>
				{
					m_Twner = null;
				};
				return;
			}
			else//來自下層選單
			{

				m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3, (float progress) =>
				{
					rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, centerAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress));
				});
				m_Twner.OnTerminateCallback += () =>
				{
					m_Twner = null;
				};
				return;
			}
		}
	}

	protected override void onExit(TitleState nextState)
	{
        if (m_Twner != null)
        {
            m_Twner.Abort();
        }
		// Selection clears and raycasting stops at once, so the leaving page takes no input while
		// it slides. The canvas stays visible until the slide ends, and it is not disabled at all
		// when the next state is not a menu.
		SceneBehaviour.Instance.SetEventSystemSelection(null);

		m_GraphicRaycaster.enabled = false;

		if (nextState is TitleMenuState)
		{
			var rectTrans = m_Canvas.transform as RectTransform;
			var currPos = rectTrans.anchoredPosition;
			// Going to m_ReturnState, a canvas at center (0, -1080) slides to (1920, -1080); going
			// to any other menu sends it to (-1920, -1080).
			if (m_ReturnState != null && nextState.GetInstanceID() == m_ReturnState.GetInstanceID())//前往上層選單
			{
				m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3, (float progress) =>
				{
					rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, hideRightAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress));
				});
				m_Twner.OnTerminateCallback += () =>
				{
					m_Twner = null;
					m_Canvas.enabled = false;
				};
				return;
			}
			else//前往下層選單
			{

				m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3, (float progress) =>
				{
					rectTrans.anchoredPosition = Vector2.LerpUnclamped(currPos, hideLeftAnchorPosition, EasingFunction.EaseOutExpo(0, 1, progress));
				});
				m_Twner.OnTerminateCallback += () =>
				{
					m_Twner = null;
					m_Canvas.enabled = false;
				};
				return;
			}
		}
	}
	#endregion

	#region methods
	protected virtual void returnToParentMenu()
	{
		// Does nothing when no return state is set, so back and cancel are ignored on such a page.
		if (m_ReturnState != null)
		{
			AudioManager.Play2dSound("HidePanel");
			m_StateMachine.TransitionToState(m_ReturnState);
		}
	}
	#endregion

	#region public method
	public void OnButtonHovered()
	{
		AudioManager.Play2dSound("VerticalSelect0");
	}
	#endregion
}
