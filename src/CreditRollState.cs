/*
 * Shows a credits canvas while the title state machine is in this state. Entering fades the canvas
 * group's alpha in, and exiting fades it out and then disables the canvas. Both fades share one
 * tweener field, which is aborted before each new fade and cleared when it terminates, so a
 * non-null tweener means a fade is running.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class CreditRollState : TitleState
{
	[SerializeField]
	private float m_ShowCanvasGroupSpeed = 5f;

	[Space]
	[SerializeField]
	private Canvas m_Canvas;

	[SerializeField]
	private CanvasGroup m_CanvasGroup;

	[SerializeField]
	private TitleState m_ReturnState;

	[ActionIdProperty(typeof(RewiredConsts.Action))]
	[SerializeField]
	private int m_ButtonId;

	private TweenManager.Tweener m_Twner;

	protected override void onEnter(TitleStateMachine fsm, TitleState prevState)
	{
		m_Canvas.enabled = true;

		if(m_Twner != null)
		{
			m_Twner.Abort();
		}
		m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, m_ShowCanvasGroupSpeed, progress => 
		{
			m_CanvasGroup.alpha = progress;
		});
		m_Twner.OnTerminateCallback += () => 
		{
			m_Twner = null;
		};
	}
	protected override void onExit(TitleState nextState)
	{
		if(m_Twner != null)
		{
			m_Twner.Abort();
		}
		m_Twner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 3f, progress => 
		{
			m_CanvasGroup.alpha = 1f - progress;
		});
		m_Twner.OnTerminateCallback += () => 
		{
			m_Twner = null;
			m_Canvas.enabled = false;
		};
	}

	protected override void doAction(float timeStep)
	{
		// While a fade runs, the return button is ignored until the fade finishes.
		if(m_Twner != null)
		{
			return;
		}
		if(InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetButtonDown(m_ButtonId) && m_ReturnState != null)
		{
			AudioManager.Play2dSound("HidePanel");
			m_StateMachine.TransitionToState(m_ReturnState);
		}
	}

	/// <summary>
	/// Unlike doAction, a click returns even while a fade is still running.
	/// </summary>
	public void HandleOnClickLayer()
	{
		if(m_ReturnState != null)
		{
			AudioManager.Play2dSound("HidePanel");
			m_StateMachine.TransitionToState(m_ReturnState);
		}
	}
}
