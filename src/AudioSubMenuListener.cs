/*
 * Connects the three volume selectors of the audio options panel to the option sub-menu state and
 * the AudioManager. The state raises refresh, apply and set-default events. Refresh shows
 * AudioManager's current volumes on a 0 to 10 scale, and each selector change writes its integer
 * into an Audio configurable. Apply copies the three configurables into the AudioManager channels.
 * Awake must fetch m_State before Start subscribes, and edits stay pending in the configurables
 * until apply runs.
 */
using UnityEngine;

[RequireComponent(typeof(OptionSubMenuState))]
public class AudioSubMenuListener : MonoBehaviour
{
    [Space]
    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_MainVolumeSelector;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_BgmVolumeSelector;

    [SerializeField]
    private UnityEngine.UI.ConfigSelector m_SfxVolumeSelector;

    /// <summary>
    /// Required sibling component; its Configurables hold the pending values and its events drive
    /// every handler below.
    /// </summary>
    private OptionSubMenuState m_State;

    private void Awake()
    {
        m_State = GetComponent<OptionSubMenuState>();
    }

    private void Start()
    {
        // Subscribed in Start, after Awake has set m_State, so the state component is already
        // there; nothing in this class unsubscribes.
        m_State.OnRefreshUIBasedOnConfigurable += handleOnRefreshUI;
        m_State.OnApplyChangesBasedOnConfigurable += handleOnApplyChanges;
        m_State.OnSetDefaultBasedOnConfigurable += handleOnSetDefault;

        // From here on, any selector change rewrites the matching configurable, including changes
        // made by the default path; the key strings must match the ones read in
        // handleOnApplyChanges.
        m_MainVolumeSelector.onValueChanged.AddListener(setMainVolumeOutOfTen);
        m_BgmVolumeSelector.onValueChanged.AddListener(setBgmVolumeOutOfTen);
        m_SfxVolumeSelector.onValueChanged.AddListener(setSfxVolumeOutOfTen);

        // Hover Event
        UnityEngine.EventSystems.EventTrigger.Entry entrySelect = new UnityEngine.EventSystems.EventTrigger.Entry();
        entrySelect.eventID = UnityEngine.EventSystems.EventTriggerType.Select;
        entrySelect.callback.AddListener((eventData) => { m_State.OnButtonHovered(); });
        UnityEngine.EventSystems.EventTrigger.Entry entryPointerEnter = new UnityEngine.EventSystems.EventTrigger.Entry();
        entryPointerEnter.eventID = UnityEngine.EventSystems.EventTriggerType.PointerEnter;
        entryPointerEnter.callback.AddListener((eventData) => { m_State.OnButtonHovered(); });

        // The same two entries are shared by all three triggers, so selecting or pointing at any
        // selector calls OnButtonHovered.
        var trigger_MainVolumeSelector = m_MainVolumeSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_MainVolumeSelector.triggers.Add(entrySelect);
        trigger_MainVolumeSelector.triggers.Add(entryPointerEnter);

        var trigger_BgmVolumeSelector = m_BgmVolumeSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_BgmVolumeSelector.triggers.Add(entrySelect);
        trigger_BgmVolumeSelector.triggers.Add(entryPointerEnter);

        var trigger_SfxVolumeSelector = m_SfxVolumeSelector.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        trigger_SfxVolumeSelector.triggers.Add(entrySelect);
        trigger_SfxVolumeSelector.triggers.Add(entryPointerEnter);
    }

    private void handleOnRefreshUI()
    {
        // Floors percent times ten, so 0.75 shows as 7 and 0.99 as 9; only exactly 1 reaches 10.
        m_MainVolumeSelector.Set(Mathf.FloorToInt(AudioManager.Instance.MasterVolumePercent * 10), true, false);
        m_BgmVolumeSelector.Set(Mathf.FloorToInt(AudioManager.Instance.MusicVolumePercent * 10), true, false);
        m_SfxVolumeSelector.Set(Mathf.FloorToInt(AudioManager.Instance.SfxVolumePercent * 10), true, false);
    }

    private void handleOnApplyChanges()
    {
        // Each configurable must be a ConfigurableInt: the as cast gives null for any other type,
        // and the GetValue call below then throws.
        var cMainVolume = m_State.Configurables.GetConfigurable("Audio", "MainVolume");
        var cMusicVolume = m_State.Configurables.GetConfigurable("Audio", "MusicVolume");
        var cSoundVolume = m_State.Configurables.GetConfigurable("Audio", "SoundVolume");

        AudioManager.SetVolume((cMainVolume as ConfigurableInt).GetValue(), AudioManager.AudioChannel.Master);
        AudioManager.SetVolume((cMusicVolume as ConfigurableInt).GetValue(), AudioManager.AudioChannel.Music);
        AudioManager.SetVolume((cSoundVolume as ConfigurableInt).GetValue(), AudioManager.AudioChannel.Sfx);
    }

    private void handleOnSetDefault()
    {
        // Defaults are set with the opposite flag pair to refresh, which goes through the
        // selector's change path so the configurables are updated too. The values are a clean
        // config.ini's volumes.
        m_MainVolumeSelector.Set(5, false, true);
        m_BgmVolumeSelector.Set(2, false, true);
        m_SfxVolumeSelector.Set(5, false, true);
    }

    /// <summary>
    /// Stores the selector value unchanged, so a selector at 7 leaves MainVolume at 7 until apply
    /// pushes it to the AudioManager.
    /// </summary>
    private void setMainVolumeOutOfTen(int value)
    {
        (m_State.Configurables.GetConfigurable("Audio", "MainVolume") as ConfigurableInt).SetValue(value);
    }

    private void setBgmVolumeOutOfTen(int value)
    {
        (m_State.Configurables.GetConfigurable("Audio", "MusicVolume") as ConfigurableInt).SetValue(value);
    }

    private void setSfxVolumeOutOfTen(int value)
    {
        (m_State.Configurables.GetConfigurable("Audio", "SoundVolume") as ConfigurableInt).SetValue(value);
    }
}
