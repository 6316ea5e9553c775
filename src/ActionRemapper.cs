/*
 * Lets a UI field rebind one Rewired action on one player's keyboard map. A click first stops
 * whichever remapper is currently listening. It then finds the element map that currently shows
 * the action for the configured axis range and starts an InputMapper to replace that binding with
 * the next key pressed. When the mapper stops, focus returns to this field if nothing else took
 * it, and the label is rebuilt from the map. A static field records the remapper that is
 * listening, so starting a new one ends the previous one.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;

public class ActionRemapper : MonoBehaviour
{
    [Header("Remap Action Settings")]
    [SerializeField, Range(0, 3)] private int m_PlayerIdentity = 0;
    /// <summary>
    /// Looked up again on every access, so a changed m_PlayerIdentity takes effect at once. The
    /// Range attribute keeps it within 0..3.
    /// </summary>
    private Player m_RewiredPlayer { get { return ReInput.players.GetPlayer(m_PlayerIdentity); } }
    [SerializeField] private string m_Layout = "Default";
    [SerializeField] private string m_MapCategory = "Default";
    [SerializeField] private string m_ActionName = "";
    [SerializeField] private AxisRange m_ActionRange = AxisRange.Positive;

    [Header("UI Reference")]
    [SerializeField] private Text m_StatusText = null;

    [Header("Remap Behaviour")]
    [SerializeField] private float m_RemapTimeout = 3f;
    /// <summary>
    /// Its events are subscribed in OnEnable and all removed in OnDisable and OnDestroy, so
    /// re-enabling does not stack duplicate handlers.
    /// </summary>
    private InputMapper m_KeyboardInputMapper = new InputMapper();
    /// <summary>
    /// Static, so shared by every remapper: the object to reselect once listening ends.
    /// </summary>
    private static GameObject m_SelectedObjBeforeListensing = null;
    /// <summary>
    /// The remapper whose mapper is listening, or null; cleared in onInputMapStopped.
    /// </summary>
    private static ActionRemapper UsingActionRemapper;

    /// <summary>
    /// Stops the listening remapper's mapper by calling its onInputMapped with null; that handler
    /// never reads its argument.
    /// </summary>
    public static void ChkUsingActionRemapper()
    {
        if (UsingActionRemapper != null)
        {
            UsingActionRemapper.onInputMapped(null);
        }
    }

    /// <summary>
    /// Assigned from outside; onInputFieldClicked sets IsOptionDirty on it, so it must be set
    /// before the field is clicked.
    /// </summary>
    public OptionSubMenuState m_State
    {
        get;
        set;
    }

    /// <summary>
    /// The keyboard map and element map id chosen by the last click.
    /// </summary>
    private struct TargetMapping
    {
        public ControllerMap ControllerMap;
        public int ActionElementMapId;
    }

    private TargetMapping m_CurrentTargetMapping;

    private void OnEnable()
    {
        m_KeyboardInputMapper.options.timeout = 3f;
        m_KeyboardInputMapper.options.allowButtonsOnFullAxisAssignment = false;
        m_KeyboardInputMapper.InputMappedEvent += onInputMapped;
        m_KeyboardInputMapper.StoppedEvent += onInputMapStopped;
    }

    private void OnDisable()
    {
        m_KeyboardInputMapper.Stop();
        m_KeyboardInputMapper.RemoveAllEventListeners();
    }

    private void OnDestroy()
    {

        m_KeyboardInputMapper.Stop();
        m_KeyboardInputMapper.RemoveAllEventListeners();
    }

    private void Start()
    {
        RefreshUI();
    }

    /// <summary>
    /// Runs once a key is captured, and also from ChkUsingActionRemapper with null. Stopping here
    /// ends listening after one key.
    /// </summary>
    private void onInputMapped(InputMapper.InputMappedEventData data)
    {

        m_KeyboardInputMapper.Stop();
    }

    private void onInputMapStopped(InputMapper.StoppedEventData data)
    {
        UsingActionRemapper = null;
        // Reselects only when nothing got selected during listening, so a selection made meanwhile
        // is kept.
        if (m_SelectedObjBeforeListensing != null && EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(m_SelectedObjBeforeListensing);
        }
        m_SelectedObjBeforeListensing = null;
        RefreshUI();
    }

    public void onInputFieldClicked()
    {
        // Must run before this remapper claims UsingActionRemapper, so the previous listener,
        // possibly this one, is stopped first.
        ChkUsingActionRemapper();
        UsingActionRemapper = this;
        AudioManager.Play2dSound("HorizontalSelect0");

        InputAction action = ReInput.mapping.GetAction(m_ActionName);

        // Stays -1 when no element map matches, which triggers the warning below.
        int actionEditedId = -1;
        string actionEditedName = string.Empty;

        KeyboardMap keyboard = m_RewiredPlayer.controllers.maps.GetMap<KeyboardMap>(0, m_MapCategory, m_Layout);
        foreach (var actionMaps in keyboard.ElementMapsWithAction(action.id))
        {
            // Takes only the first element map whose field matches m_ActionRange, for example the
            // positive half of an axis action.
            if (actionMaps.ShowInField(m_ActionRange))
            {
                actionEditedName = actionMaps.elementIdentifierName;
                actionEditedId = actionMaps.id;
                break;
            }
        }

        if (!keyboard.ContainsElementMap(actionEditedId))
        {
            Debug.LogWarning("The specified action is not mapped on this map.");
        }

        m_CurrentTargetMapping = new TargetMapping()
        {
            ActionElementMapId = actionEditedId,
            ControllerMap = keyboard
        };

        // This field's own object, so focus comes back here after the remap.
        m_SelectedObjBeforeListensing = this.gameObject;

        // actionElementMapToReplace makes the captured key replace the found binding rather than
        // add another one.
        InputMapper.Context context = new InputMapper.Context()
        {
            actionId = action.id,
            controllerMap = keyboard,
            actionRange = m_ActionRange,
            actionElementMapToReplace = keyboard.GetElementMap(actionEditedId),
        };
        m_KeyboardInputMapper.Start(context);

        // The localized prompt stays until onInputMapStopped calls RefreshUI.
        m_StatusText.text = LocalizationManager.GetText("WaitKey");
        m_State.IsOptionDirty = true;
    }

    /// <summary>
    /// Same lookup as onInputFieldClicked, used only for display. The label ends up empty when no
    /// binding matches the range.
    /// </summary>
    public void RefreshUI()
    {
        string actionEditName = string.Empty;
        InputAction action = ReInput.mapping.GetAction(m_ActionName);
        KeyboardMap keyboard = m_RewiredPlayer.controllers.maps.GetMap<KeyboardMap>(0, m_MapCategory, m_Layout);
        foreach (var actionMaps in keyboard.ElementMapsWithAction(action.id))
        {
            if (actionMaps.ShowInField(m_ActionRange))
            {
                actionEditName = actionMaps.elementIdentifierName;
                break;
            }
        }

        m_StatusText.text = actionEditName;
    }
}
