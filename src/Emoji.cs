/*
 * Pops an emoji sprite in, holds it, then shrinks it away, driven by a state machine that Update
 * advances every frame. Show, Hide and ForceHide set the state and a countdown timer. Each update
 * step subtracts frame time, eases the sprite's scale, and on expiry moves on to Staying, then
 * Hiding, then None. In None nothing runs, and the scale stays where it was left.
 */
using UnityEngine;

public class Emoji : MonoBehaviour
{
	public enum EmojiState
	{
		None,
		Showing,
		Staying,
		Hiding
	}

	// settings
	[Space]
	[Header("Settings")]
	[SerializeField] private string m_ShowSound = "UIPop0";
	[SerializeField] private float m_ShowEmojiTime = 0.5f;
	[SerializeField] private float m_StayEmojiTime = 1.2f;
	[SerializeField] private float m_HideEmojiTime = 0.5f;

	// reference
	[Header("Reference")]
	private PlayerPointer m_Pointer;
	[SerializeField] private SpriteRenderer m_EmojiSpriteRenderer;

	// members
	private EmojiState m_State = EmojiState.None;

	private float m_Timer = 0f;
	private bool m_IsForcedHide = false;

	// properties
	public SpriteRenderer EmojiSpriteRenderer
	{
		get { return m_EmojiSpriteRenderer; }
	}

	public EmojiState State
	{
		get { return m_State; }
	}

	// methods
	public void Init(PlayerPointer pointer)
	{
		m_Pointer = pointer;
	}

	private void Update()
	{
		_Update(Time.deltaTime);
	}

	private void _Update(float timeStep)
	{
		if (m_State == EmojiState.Staying)
		{
			stayUpdate(timeStep);
		}
		else
		{
			if (m_State == EmojiState.Showing)
			{
				showUpdate(timeStep);
			}
			else if (m_State == EmojiState.Hiding)
			{
				hideUpdate(timeStep);
			}
		}
	}

	protected virtual void showUpdate(float timeStep)
	{
		m_Timer -= timeStep;

		if (m_Timer > 0)
		{
			// Progress runs from 0 to 1 as the timer counts down; for example, a show time of 0.5
			// with 0.2 left gives 0.6.
			float process = (m_ShowEmojiTime - m_Timer) / m_ShowEmojiTime;
			float scale = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseOutBackDouble)(0f, 1f, process);
			m_EmojiSpriteRenderer.transform.localScale = Vector3.one * scale;
		}
		else
		{
			m_EmojiSpriteRenderer.transform.localScale = Vector3.one;

			// Any overshoot below zero is dropped, so the stay phase always starts with its full
			// time.
			m_Timer = m_StayEmojiTime;
			m_State = EmojiState.Staying;
		}
	}

	protected virtual void stayUpdate(float timeStep)
	{
		m_Timer -= timeStep;

		if (m_Timer > 0)
		{
			m_EmojiSpriteRenderer.transform.localScale = Vector3.one;
		}
		else
		{
			m_EmojiSpriteRenderer.transform.localScale = Vector3.one;

			m_Timer = m_HideEmojiTime;
			m_State = EmojiState.Hiding;
		}
	}

	protected virtual void hideUpdate(float timeStep)
	{
		m_Timer -= timeStep;

		if (m_Timer > 0)
		{
			float process = (m_HideEmojiTime - m_Timer) / m_HideEmojiTime;
			float scale = EasingFunction.GetEasingFunction(EasingFunction.Ease.EaseInBackDouble)(1f, 0f, process);
			m_EmojiSpriteRenderer.transform.localScale = Vector3.one * scale;
		}
		else
		{
			// Ends at zero scale, so the sprite is invisible once the state is None.
			m_EmojiSpriteRenderer.transform.localScale = Vector3.zero;

			m_Timer = -1f;
			m_State = EmojiState.None;
		}
	}

	public void Show()
	{
		// Restarts the pop from scale 0 whatever state the emoji was in, and plays the show sound
		// on every call.
		m_Timer = m_ShowEmojiTime;
		m_State = EmojiState.Showing;
		AudioManager.Play3dSoundAtCamera(m_ShowSound, 1f, true);
	}

	public void Hide()
	{
		m_Timer = m_HideEmojiTime;
		m_State = EmojiState.Hiding;
	}

	public void ForceHide(float duration)
	{
		// Same as Hide, but with a countdown the caller chooses.
		m_Timer = duration;
		m_State = EmojiState.Hiding;
	}
}
