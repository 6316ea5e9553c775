/*
 * Waits for player 0 to press the configured action. A frame later it plays the start sound, fades
 * the prompt, and then either starts the tutorial match, when the tutorial has not been played, or
 * moves to the main menu. m_IsPressed latches the first press and nothing here clears it, so later
 * presses are ignored.
 */
using System.Collections;
using UnityEngine;
using Rewired;


public class PressToStartState : TitleMenuState
{
	#region editor assigned variable
	[Header("Helper")]
	[SerializeField] private PlayLocalMatchHelper m_PlayMatchHelper;

	[Header("UI Reference")]
	[SerializeField] private CanvasGroup m_PressToStartCanvasGroup;
	[SerializeField] private Animation m_PressToStartAnimation;

	[Header("Settings")]
	[ActionIdProperty(typeof(RewiredConsts.Action))]
	[SerializeField] private int m_ActionButtonId;
	#endregion

	#region private
	private bool m_IsPressed;
	#endregion

	#region public property
	public int ActionButtonId => m_ActionButtonId;

	public bool IsPressed => m_IsPressed;
	#endregion

	#region implement state
	protected override void onEnter(TitleStateMachine fsm, TitleState prevState)
	{
		base.onEnter(fsm, prevState);
	}

	protected override void onExit(TitleState nextState)
	{
		// Unless a scene load follows, the page root slides from y 0 up to y 1080, reaching 540 at
		// progress 0.5.
		if (!(nextState is LoadOtherSceneState))
		{
			TweenManager.Instance.Tween(EasingFunction.Ease.EaseInOutCubic, 1, (float progress) =>
			{
				m_StateMachine.PageRoot.anchoredPosition = new Vector2(0, progress * 1080);
			});
		}
	}

	/// <summary>
	/// Replaces the back and cancel handling of TitleMenuState, so those buttons do nothing on this
	/// page.
	/// </summary>
	protected override void doAction(float timeStep)
	{
		if (!m_IsPressed && InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetButtonDown(ActionButtonId))
		{
			m_IsPressed = true;
			StartCoroutine(onPressDelayed());
		}
	}
	#endregion

	#region behaviour
	private IEnumerator onPressDelayed()
	{
		yield return null;
		AudioManager.Play2dSound("GameStart0");

		m_PressToStartAnimation.Stop();

		if (!PlayerPersistentData.PlayerProgress.Instance.HasPlayedTutorial)
		{
			// The prompt grows from 1 to 1.2 with a sine ease-out while its alpha falls linearly
			// to 0. The next step starts at once, without waiting for the fade.
			TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 2.5f, (float progress) =>
			{
				m_PressToStartCanvasGroup.transform.localScale = EasingFunction.EaseOutSine(1, 1.2f, progress) * Vector3.one;
				m_PressToStartCanvasGroup.alpha = 1 - progress;
			});
			gotoBasicTutorial();
		}
		else
		{
			TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 2.5f, (float progress) =>
			{
				m_PressToStartCanvasGroup.transform.localScale = EasingFunction.EaseOutSine(1, 1.2f, progress) * Vector3.one;
				m_PressToStartCanvasGroup.alpha = 1 - progress;
			});
			m_StateMachine.TransitionToState(m_StateMachine.MainMenuState);
		}
	}

	private void gotoBasicTutorial()
	{
		AudioManager.StopMusic(1f);
		m_PlayMatchHelper.PlayTutorialMatch(0);
		MatchManager.Instance.StartMatch();
		SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Tutorial, 1f, null, true);
	}
	#endregion
}
