/*
 * Watches for a fixed sequence of player 0 button presses while a given title state is active, and
 * invokes ExecuteEvent once the whole sequence has been entered. Enabling the component subscribes
 * to the state's enter and exit events. Entering the state starts a coroutine that advances an
 * index on each frame the expected action goes down, and exiting the state stops it. Each unit's
 * axis range chooses between a positive and a negative button press.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rewired;
using UnityEngine;
using UnityEngine.Events;

using AxisRange = Rewired.AxisRange;

public class StateInputSequenceExecutor : MonoBehaviour
{
	[System.Serializable]
	public struct InputUnit
	{
		[ActionIdProperty(typeof(RewiredConsts.Action))]
		public int ActionButtonId;
		public AxisRange AxisRange;
	}

	[SerializeField]
	private TitleState m_State;
	[Space]
	public UnityEvent ExecuteEvent;

	[SerializeField]
	private bool m_CleanInputBufferWhenWrongActionPressed;

	[SerializeField]
	private List<InputUnit> m_InputSequence;
	public ReadOnlyCollection<InputUnit> InputSequence
	{
		get
		{
			return m_InputSequence.AsReadOnly();
		}
	}

	private Coroutine m_InputListenerCoroutine;
	private int m_PressedIndex;

	private void OnEnable()
	{
		m_State.Events.OnEnter.AddListener(handleOnEnterState);
		m_State.Events.OnExit.AddListener(handleOnExitState);
	}
	private void OnDisable()
	{
		m_State.Events.OnEnter.RemoveListener(handleOnEnterState);
		m_State.Events.OnExit.RemoveListener(handleOnExitState);
	}

	private void handleOnEnterState()
	{
		m_InputListenerCoroutine = StartCoroutine(inputListener());
	}
	private void handleOnExitState()
	{
		if(m_InputListenerCoroutine != null)
		{
			StopCoroutine(m_InputListenerCoroutine);
		}
	}

	private IEnumerator inputListener()
	{
		if(InputSequence.Count <= 0)
		{
			Debug.LogWarning("There is no input unit in the InputSequence!");
			yield return null;
		}
		else
		{
			// Progress restarts at 0 on each state entry, so a partial sequence does not carry
			// over.
			m_PressedIndex = 0;
			while(true)
			{
				if(checkInput(m_PressedIndex))
				{
					m_PressedIndex++;
				}
				else if(m_CleanInputBufferWhenWrongActionPressed && Input.anyKeyDown)
				{
					// With the flag set, any other key going down resets progress, and the same
					// frame is checked again against the first unit. For A,B,C, pressing A,A,B,C
					// still completes. Without the flag, wrong presses are simply ignored.
					m_PressedIndex = 0;
					if(checkInput(m_PressedIndex))
					{
						m_PressedIndex++;
					}
				}

				if(m_PressedIndex >= InputSequence.Count)
				{
					ExecuteEvent.Invoke();
					// The loop ends after firing, so the event fires at most once per state entry.
					break;
				}

				yield return null;
			}
			yield return null;
		}
	}

	private bool checkInput(int inputIndex)
	{
		InputUnit inputUnit = InputSequence[inputIndex];

		System.Func<int, bool> inputGetter = null;
		switch(inputUnit.AxisRange)
		{
			// Full range is treated the same as Positive.
			case AxisRange.Positive: inputGetter = InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetButtonDown; break;
			case AxisRange.Full:     inputGetter = InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetButtonDown; break;
			case AxisRange.Negative: inputGetter = InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer.GetNegativeButtonDown; break;
		}

		return inputGetter(inputUnit.ActionButtonId);
	}
}
