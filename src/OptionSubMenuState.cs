/*
 * Runs one options page of the title menu over a named section of a shared configurable store.
 * Entering the page loads that section and raises an event so listeners fill the UI; listeners
 * edit the configurables, and any configurable whose dirty flag turns true marks the page dirty.
 * Apply raises an event so listeners push the changes, then saves the section. Leaving with
 * unsaved changes opens a warning panel whose buttons save, discard or cancel. The dirty flag also
 * decides whether the option list wraps vertically to the Apply or the Return button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class OptionSubMenuState : TitleMenuState
{
	#region editor assigned variable
	#region Configurable
	/// <summary>
	/// Name of the section in m_Configurables that this page loads, saves and watches; every
	/// section call below passes it.
	/// </summary>
	[Space]
	[ConfigurationSection]
	[SerializeField] private string m_ConfigSection;

	[SerializeField] private Configurables m_Configurables;
	#endregion

	#region UI
	[Space]
	[SerializeField] private Button m_ApplyButton;
	[SerializeField] private Button m_ResetButton;
	[SerializeField] private Button m_ReturnButton;

	[Space]
	[SerializeField] private Selectable m_FirstOptionSelector;
	[SerializeField] private Selectable m_LastOptionSelector;
	#endregion

	#region WarningCanvas

	private bool m_IsOptionDirty;

	[Space]
	[SerializeField] private Button m_CancelExitButton;
	[SerializeField] private Button m_DiscardChangesButton;
	[SerializeField] private Button m_SaveChangesButton;

	/// <summary>
	/// The warning canvas and raycaster are enabled only while the panel is shown or shrinking, and
	/// returnToParentMenu reads m_WarningCanvas.enabled to tell whether the panel is open.
	/// </summary>
	[Space]
	[SerializeField] private Canvas m_WarningCanvas;
	[SerializeField] private GraphicRaycaster m_WarningRaycaster;
	[SerializeField] private RectTransform m_WarningPanel;

	[Space]
	[SerializeField] private GameObject m_WarningDummySelectable;
	#endregion
	#endregion

	#region event
	/// <summary>
	/// Each event starts with an empty handler, so it can be raised without a null check even when
	/// no listener has subscribed.
	/// </summary>
	public event Action OnRefreshUIBasedOnConfigurable = () => { };
	public event Action OnApplyChangesBasedOnConfigurable = () => { };
	public event Action OnSetDefaultBasedOnConfigurable = () => { };
	public event Action OnExitOnConfigurable = () => { };
	#endregion


	#region public or protected
	public Configurables Configurables { get { return m_Configurables; } }
	/// <summary>
	/// Setting true points the last option's down link and the first option's up link at Apply, and
	/// setting false points them at Return. Navigation is rewired only when the value actually
	/// changes, and either selector may be null.
	/// </summary>
	public bool IsOptionDirty {
		get { return m_IsOptionDirty; }
		set {
			if (m_IsOptionDirty != value)
			{
				if (value)
				{
					if (m_LastOptionSelector != null)
					{
						m_LastOptionSelector.SetNavigation(NavigationDirection.Down, m_ApplyButton);
					}
					if (m_FirstOptionSelector != null)
					{
						m_FirstOptionSelector.SetNavigation(NavigationDirection.Up, m_ApplyButton);
					}
				}
				else
				{
					if (m_LastOptionSelector != null)
					{
						m_LastOptionSelector.SetNavigation(NavigationDirection.Down, m_ReturnButton);
					}
					if (m_FirstOptionSelector != null)
					{
						m_FirstOptionSelector.SetNavigation(NavigationDirection.Up, m_ReturnButton);
					}
				}
			}

			m_IsOptionDirty = value;
		}
	}
	#endregion

	#region init and cleaner
	protected virtual void Start()
	{
		// Only a flag turning true is forwarded (see handleOnDirtyFlagChanged); the page clears
		// its own flag in apply and discardChanges.
		foreach (var item in m_Configurables.GetAllConfigurableInSection(m_ConfigSection))
		{
			item.OnDirtyFlagChanged += handleOnDirtyFlagChanged;
		}


		m_ApplyButton.onClick.AddListener(apply);
		m_ReturnButton.onClick.AddListener(returnToParentMenu);
		m_ResetButton.onClick.AddListener(reset);

		m_SaveChangesButton.onClick.AddListener(saveChanges);
		m_CancelExitButton.onClick.AddListener(cancelLeaving);
		m_DiscardChangesButton.onClick.AddListener(discardChanges);

		
		// The same two entries, each playing the hover sound on select or pointer enter, are
		// shared by the EventTriggers on all six buttons.
		var selectEntry = new EventTrigger.Entry();
		selectEntry.eventID = EventTriggerType.Select;
		selectEntry.callback.AddListener((BaseEventData eventData) => { OnButtonHovered(); });
		var pointerMoveEntry = new EventTrigger.Entry();
		pointerMoveEntry.eventID = EventTriggerType.PointerEnter;
		pointerMoveEntry.callback.AddListener((BaseEventData eventData) => { OnButtonHovered(); });


		var apply_trigger = m_ApplyButton.gameObject.AddComponent<EventTrigger>();
		apply_trigger.triggers.Add(selectEntry);
		apply_trigger.triggers.Add(pointerMoveEntry);

		var return_trigger = m_ReturnButton.gameObject.AddComponent<EventTrigger>();
		return_trigger.triggers.Add(selectEntry);
		return_trigger.triggers.Add(pointerMoveEntry);

		var default_trigger = m_ResetButton.gameObject.AddComponent<EventTrigger>();
		default_trigger.triggers.Add(selectEntry);
		default_trigger.triggers.Add(pointerMoveEntry);
		#region Warning
		var savechanges_trigger = m_SaveChangesButton.gameObject.AddComponent<EventTrigger>();
		savechanges_trigger.triggers.Add(selectEntry);
		savechanges_trigger.triggers.Add(pointerMoveEntry);

		var cancel_trigger = m_CancelExitButton.gameObject.AddComponent<EventTrigger>();
		cancel_trigger.triggers.Add(selectEntry);
		cancel_trigger.triggers.Add(pointerMoveEntry);

		var discard_trigger = m_DiscardChangesButton.gameObject.AddComponent<EventTrigger>();
		discard_trigger.triggers.Add(selectEntry);
		discard_trigger.triggers.Add(pointerMoveEntry);
		#endregion
	}
	#endregion


	#region implement
	protected override void onEnter(TitleStateMachine fsm, TitleState prevState)
	{
		base.onEnter(fsm, prevState);
		// Reloading on each entry discards edits left in memory from an earlier visit, so the
		// refresh starts from whatever LoadSection restores.
		m_Configurables.LoadSection(m_ConfigSection);
		refreshUIBasedOnConfigurable();
	}

	protected override void onExit(TitleState nextState)
	{
		OnExitOnConfigurable();
		base.onExit(nextState);
	}
	#endregion

	#region abstract
	private void refreshUIBasedOnConfigurable()
	{
		OnRefreshUIBasedOnConfigurable();
	}
	#endregion

	#region action about save changes
	private void showSaveWarning()
	{
#pragma warning disable CS0618 // 類型或成員已被取代
		// Controller focus moves into the warning panel: Cancel is selected, and the warning dummy
		// becomes the fallback target.
		SceneBehaviour.Instance.SelectedGameObjectOnUseJoystick = m_WarningDummySelectable;
		SceneBehaviour.Instance.SetEventSystemSelectionIfController(m_CancelExitButton.gameObject);
		m_StateMachine.RewiredStandaloneInput.DummySelectable = m_WarningDummySelectable;
#pragma warning restore CS0618 // 類型或成員已被取代
		SceneBehaviour.Instance.MainUIOperationEventSystem.SetSelectedGameObject(null);

		if (m_WarningPanelTwner != null)
		{
			m_WarningPanelTwner.Abort();
			m_WarningPanelTwner = null;
		}

		// Canvas and raycaster turn on before the grow tween, so the panel takes clicks while it
		// scales from 0 to 1 with EaseOutBack, which overshoots past 1 before settling.
		m_WarningRaycaster.enabled = true;
		m_WarningCanvas.enabled = true;
		m_WarningPanelTwner = TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutBack, 4, (float progress) =>
		{
			m_WarningPanel.localScale = Vector2.one * progress;
		});
		m_WarningPanelTwner.OnTerminateCallback += () => { m_WarningPanelTwner = null; };
	}

	private void hideSaveWarning()
	{
#pragma warning disable CS0618 // 類型或成員已被取代
		SceneBehaviour.Instance.SelectedGameObjectOnUseJoystick = m_DummySelectable;
		SceneBehaviour.Instance.SetEventSystemSelectionIfController(m_InitialSelectable);
		m_StateMachine.RewiredStandaloneInput.DummySelectable = m_DummySelectable;
#pragma warning restore CS0618 // 類型或成員已被取代
		SceneBehaviour.Instance.MainUIOperationEventSystem.SetSelectedGameObject(null);

		if (m_WarningPanelTwner != null)
		{
			m_WarningPanelTwner.Abort();
			m_WarningPanelTwner = null;
		}

		// Scale runs linearly from 1 to 0, so at progress 0.25 the panel is at 0.75. The canvas
		// stays enabled until the tween terminates, so returnToParentMenu still treats the panel
		// as open during the shrink.
		m_WarningPanelTwner = TweenManager.Instance.Tween(EasingFunction.Ease.Linear, 8, (float progress) =>
		{
			m_WarningPanel.localScale = Vector2.one * (1.0f - progress);
		});
		m_WarningPanelTwner.OnTerminateCallback += () =>
		{
			m_WarningPanelTwner = null;
			m_WarningRaycaster.enabled = false;
			m_WarningCanvas.enabled = false;
		};
	}

	private TweenManager.Tweener m_WarningPanelTwner;
	#endregion

	#region Handle IsOptionDirty
	private void handleOnDirtyFlagChanged(bool dirtyFlag)
	{
		if (dirtyFlag) IsOptionDirty = true;
	}
	#endregion

	#region behaviour methods
	/// <summary>
	/// The sound plays even when there is nothing to apply. When the page is dirty, listeners push
	/// values first, then the flag clears (navigation goes back to Return), and then the section is
	/// saved.
	/// </summary>
	private void apply()
	{
		ActionRemapper.ChkUsingActionRemapper();
		AudioManager.Play2dSound("Apply0");

		if (IsOptionDirty)
		{
			OnApplyChangesBasedOnConfigurable();

			IsOptionDirty = false;

			m_Configurables.SaveSection(m_ConfigSection);
		}
	}

	private void reset()
	{
		ActionRemapper.ChkUsingActionRemapper();
		AudioManager.Play2dSound("Reset0");
		OnSetDefaultBasedOnConfigurable();
	}

	/// <summary>
	/// Back, cancel and the Return button all land here. If the warning is open, this closes it
	/// like Cancel. If the page is dirty, the warning opens instead of leaving. If it is clean, the
	/// base transition to m_ReturnState runs.
	/// </summary>
	protected override void returnToParentMenu()
	{
		ActionRemapper.ChkUsingActionRemapper();
		if (m_WarningCanvas.enabled)
		{
			hideSaveWarning();
		}
		else if (IsOptionDirty)
		{
			AudioManager.Play2dSound("ShowPanel");
			showSaveWarning();
		}
		else
		{
			base.returnToParentMenu();
		}
	}
	#endregion

	#region warning behaviour
	/// <summary>
	/// Uses base.returnToParentMenu because the override would see the warning canvas, still
	/// enabled during the shrink, and only hide the panel again.
	/// </summary>
	private void saveChanges()
	{
		apply();
		hideSaveWarning();
		base.returnToParentMenu();
	}

	private void cancelLeaving()
	{
		AudioManager.Play2dSound("HidePanel");

		hideSaveWarning();
	}

	/// <summary>
	/// Clears the flag and reloads the stored section so the configurables and UI drop the edits,
	/// then leaves through the base path without the warning checks.
	/// </summary>
	private void discardChanges()
	{
		IsOptionDirty = false;
		m_Configurables.LoadSection(m_ConfigSection);
		refreshUIBasedOnConfigurable();

		hideSaveWarning();
		OnExitOnConfigurable();
		base.returnToParentMenu();
	}
	#endregion
}
