/*
 * Binds the video page's resolution and fullscreen selectors to the "Video" section's Resolution
 * and Fullscreen configurables, through the OptionSubMenuState on the same object. Selector
 * changes are written to the configurables. The state's events refill the selectors from the
 * current video settings, apply the stored values to the screen, or reset the selectors. Awake
 * fetches the state so that Start can subscribe to it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;


[RequireComponent(typeof(OptionSubMenuState))]
public class VideoSubMenuListener : MonoBehaviour
{
	#region editor assigned variable
	[SerializeField] private ConfigSelector m_ResolutionSelector;
	[SerializeField] private ConfigSelector m_FullscreenSelector;
	#endregion

	#region private
	private OptionSubMenuState m_State;
	#endregion


	#region init and cleaner
	private void Awake()
	{
		m_State = GetComponent<OptionSubMenuState>();
	}

	private void Start()
	{
		m_State.OnRefreshUIBasedOnConfigurable += handleOnRefreshUI;
		m_State.OnApplyChangesBasedOnConfigurable += handleOnApplyChanges;
		m_State.OnSetDefaultBasedOnConfigurable += handleOnSetDefault;

		m_ResolutionSelector.onValueChanged.AddListener(setResolution);
		m_FullscreenSelector.onValueChanged.AddListener(setFullscreen);


		var selectEntry = new EventTrigger.Entry();
		selectEntry.eventID = EventTriggerType.Select;
		selectEntry.callback.AddListener((BaseEventData eventData) => { m_State.OnButtonHovered(); });
		var pointerMoveEntry = new EventTrigger.Entry();
		pointerMoveEntry.eventID = EventTriggerType.PointerEnter;
		pointerMoveEntry.callback.AddListener((BaseEventData eventData) => { m_State.OnButtonHovered(); });


		var preset_trigger = m_ResolutionSelector.gameObject.AddComponent<EventTrigger>();
		preset_trigger.triggers.Add(selectEntry);
		preset_trigger.triggers.Add(pointerMoveEntry);

		var resolution_trigger = m_FullscreenSelector.gameObject.AddComponent<EventTrigger>();
		resolution_trigger.triggers.Add(selectEntry);
		resolution_trigger.triggers.Add(pointerMoveEntry);
	}
	#endregion

	#region state
	private void handleOnRefreshUI()
	{
		// Fullscreen maps to selector value 1 and windowed to 0, matching setFullscreen.
		m_FullscreenSelector.Set(Screen.fullScreen ? 1 : 0, true, false);

		m_ResolutionSelector.MinValue = 0;
		// The selector range is the index range of CurrentResolutions: with 4 entries it runs from
		// 0 to 3, and an entry (1280, 720) is shown as "1280x720".
		m_ResolutionSelector.MaxValue = VideoSettingsManager.Instance.CurrentResolutions.Count - 1;
		m_ResolutionSelector.TextTable = VideoSettingsManager.Instance.CurrentResolutions.Select(reso => reso.x.ToString() + "x" + reso.y.ToString()).ToList();
		m_ResolutionSelector.Set(VideoSettingsManager.Instance.CurrentResolutionId, true, false);
	}

	private void handleOnApplyChanges()
	{
		var resolutionConfigurable = m_State.Configurables.GetConfigurable("Video", "Resolution") as ConfigurableInt;
		var fullscreenConfigurable = m_State.Configurables.GetConfigurable("Video", "Fullscreen") as ConfigurableBoolean;

		// Applied in two calls: the first sets the stored resolution index with the current
		// fullscreen mode, and the second keeps CurrentResolutionId and sets the stored fullscreen
		// value.
		VideoSettingsManager.Instance.SetResolution(resolutionConfigurable.GetValue(), Screen.fullScreen);
		VideoSettingsManager.Instance.SetResolution(VideoSettingsManager.Instance.CurrentResolutionId, fullscreenConfigurable.GetValue());
	}

	private void handleOnSetDefault()
	{
		// Default fullscreen is whatever the screen is now, while resolution resets to the
		// configured default, the last and largest entry.
		m_FullscreenSelector.Set(Screen.fullScreen ? 1 : 0, false, true);
		m_ResolutionSelector.Set(VideoSettingsManager.Instance.CurrentResolutions.Count - 1, false, true);
	}

	/// <summary>
	/// Both setters write through the configurables, whose dirty-flag events OptionSubMenuState
	/// watches for its own section.
	/// </summary>
	private void setResolution(int value)
	{
		(m_State.Configurables.GetConfigurable("Video", "Resolution") as ConfigurableInt).SetValue(value);
	}

	/// <summary>
	/// Selector value 1 stores true, and any other value stores false.
	/// </summary>
	private void setFullscreen(int value)
	{
		(m_State.Configurables.GetConfigurable("Video", "Fullscreen") as ConfigurableBoolean).SetValue(value == 1);
	}
	#endregion
}
