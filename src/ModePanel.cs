/*
 * Slides a mode panel's image sideways when its selector gains or loses selection, and passes the
 * selector's value on as an on/off toggle. OnEnable and OnDisable add and remove the selector
 * subscriptions as a pair. Select and deselect restart a shared slide timer that Update uses up
 * each frame. Value changes raise OnToggled and set the animator's "On" flag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ModePanel : MonoBehaviour
{
	private EasingFunction.Ease m_ToggleEaseType = EasingFunction.Ease.EaseOutQuart;

	private float m_SlideTime = 0.3f;

	/// <summary>
	/// Starts with an empty delegate, so it can be invoked without a null check even when nothing
	/// subscribes.
	/// </summary>
	public event Action<bool> OnToggled = delegate (bool a)
	{
	};

	[Header("Reference")]
	public Image PanelImage;

	public Text DescriptionTitle;

	public Animator ToggleAnimator;

	[Header("Settings")]
	public LevelSettings.GameEnvironment Mode;

	[SerializeField]
	private Selector m_Selector;

	private bool m_IsSelected;

	private float m_SlideTimer;

	public Selector Selector => m_Selector;

	private void OnEnable()
	{
		m_Selector.onValueChanged.AddListener(onValueChanged);
		m_Selector.OnSelectorSelected += onSelect;
		m_Selector.OnSelectorDeselected += onDeselect;
	}

	private void OnDisable()
	{
		m_Selector.onValueChanged.RemoveListener(onValueChanged);
		m_Selector.OnSelectorSelected -= onSelect;
		m_Selector.OnSelectorDeselected -= onDeselect;
	}

	private void Update()
	{
		// When selected, the image slides from x=0 toward x=-425; when deselected, it slides from
		// -425 back to 0. With the timer at 0.15 of 0.3, time is 0.5.
		if (m_IsSelected)
		{
			Vector3 vector = new Vector3(0f, 0f, 0f);
			Vector3 vector2 = new Vector3(-425f, 0f, 0f);
			m_SlideTimer -= Time.deltaTime;
			if (m_SlideTimer > 0f)
			{
				float time = 1f - m_SlideTimer / m_SlideTime;
				float p = EasingFunction.GetEasingFunction(m_ToggleEaseType)(0f, 1f, time);
				PanelImage.rectTransform.anchoredPosition = vector + vector2 * p;
			}
		}
		else
		{
			Vector3 vector3 = new Vector3(-425f, 0f, 0f);
			Vector3 vector4 = new Vector3(425f, 0f, 0f);
			m_SlideTimer -= Time.deltaTime;
			if (m_SlideTimer > 0f)
			{
				float time2 = 1f - m_SlideTimer / m_SlideTime;
				float p2 = EasingFunction.GetEasingFunction(m_ToggleEaseType)(0f, 1f, time2);
				PanelImage.rectTransform.anchoredPosition = vector3 + vector4 * p2;
			}
		}
	}

	private void onSelect()
	{
		m_IsSelected = true;
		m_SlideTimer = m_SlideTime;
	}

	private void onDeselect()
	{
		m_IsSelected = false;
		m_SlideTimer = m_SlideTime;
	}

	private void onValueChanged(float value)
	{
		// The value is truncated before the comparison, so 1.7 counts as on and 0.9 as off.
		bool set = (int)value == 1;
		toggleEnvironment(set);
	}

	private void toggleEnvironment(bool set)
	{
		this.OnToggled(set);
		ToggleAnimator.SetBool("On", set);
	}

	public void ToggleToggleAnimator(bool set)
	{
		ToggleAnimator.SetBool("On", set);
	}
}
