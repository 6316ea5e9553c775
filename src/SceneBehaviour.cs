/*
 * Holds a scene's EventSystems and lets other code set the selected UI object on all of them at
 * once. Awake publishes the component through the static Instance. While enabled, it listens
 * through InputControlManager for changes to the last active input device.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;

public class SceneBehaviour : MonoBehaviour
{
    /// <summary>
    /// Awake assigns it every time, so the most recently awakened instance is the one exposed.
    /// </summary>
    static public SceneBehaviour Instance { get; private set; }

    [Header("Scene EventSystems")]

    [SerializeField]
    private List<EventSystem>   m_EventSystems = new List<EventSystem>();

    [SerializeField]
    private EventSystem   m_MainUIOperationEventSystem;

    public EventSystem MainUIOperationEventSystem { get { return m_MainUIOperationEventSystem; } }

    /// <summary>
    /// AsReadOnly wraps the list without copying it, so the view reflects later changes to
    /// m_EventSystems.
    /// </summary>
    public ReadOnlyCollection<EventSystem> EventSystems { get { return m_EventSystems.AsReadOnly(); } }

    [SerializeField]
    private GameObject m_FirstSelectedGameObject;

    public GameObject SelectedGameObjectOnUseJoystick { get; set; }

    [SerializeField]
    private bool m_SelectGameObjectOnUseJoystick = true;

    [SerializeField]
    private bool m_LockCursorIfOnSwitch = true;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        InputControlManager.OnLastActiveInputDeviceChanged += handleOnActiveInputDeviceChanged;
    }

    private void OnDisable()
    {
		// Unsubscribes only while InputControlManager.Instance still exists, and logs a warning
		// otherwise.
		if (InputControlManager.Instance != null)
		{
            InputControlManager.OnLastActiveInputDeviceChanged -= handleOnActiveInputDeviceChanged;
        }
		else
		{
            Debug.LogWarning("InputControlManager is no longer available.");
        }
    }

    private void Start()
    {
        // Start runs after every Awake, so the initial joystick selection comes from the inspector
        // field.
        SelectedGameObjectOnUseJoystick = m_FirstSelectedGameObject;
    }

    public void SetEventSystemSelectionIfController(GameObject obj)
    {
        // Sets the same selection on each listed EventSystem.
        foreach (var eventSystem in EventSystems) {
            eventSystem.SetSelectedGameObject(obj);
        }
    }

    public void SetEventSystemSelection(GameObject obj)
    {
        foreach (var eventSystem in EventSystems) {
            eventSystem.SetSelectedGameObject(obj);
        }
    }

    static private void handleOnActiveInputDeviceChanged(int playerId, InputDevice device, JoystickType joystickType)
    {

    }
}
