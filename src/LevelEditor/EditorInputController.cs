/*
 * Keeps one shared editor input hub, which exists between Create and Release; Instance is null
 * outside that span. Grid cells report pointer enter, exit, click, down and up through the static
 * methods. These remap mouse buttons by the held modifiers and pass the result on through static
 * events. The hub also tracks whether mouse and keyboard or a joystick was used last, and
 * QueryGlobalInput raises an event for each global action pressed that frame.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Rewired.Integration.UnityUI;

namespace LevelEditor
{
    public class EditorInputController
    {
        private static EditorInputController s_Instance;

        private Rewired.Player m_RewiredPlayer;

        /// <summary>
        /// Create overwrites this default with the manager's current device.
        /// </summary>
        private InputDevice m_LastActiveInputDeivce = InputDevice.MouseAndKeyboard;
        private GridPlaceholder m_CurrentHoveredPlaceholder;

        public static EditorInputController Instance
        {
            get
            {
                return s_Instance;
            }
        }

        public Rewired.Player RewiredPlayer
        {
            get { return m_RewiredPlayer; }
        }

        public InputDevice LastActiveInputDevice
        {
            get { return m_LastActiveInputDeivce; }
        }

        public GridPlaceholder CurrentHoveredPlaceholder
        {
            get { return m_CurrentHoveredPlaceholder; }
            private set { m_CurrentHoveredPlaceholder = value; }
        }

        /// <summary>
        /// InputControlManager.Instance must already exist. Create binds to player 0 and subscribes
        /// the device-change handler that Release later removes.
        /// </summary>
        public static void Create()
        {
            s_Instance = new EditorInputController();
            s_Instance.m_RewiredPlayer = InputControlManager.Instance.GetPlayerInputSet(0).RewiredPlayer;
            s_Instance.m_RewiredPlayer.controllers.AddLastActiveControllerChangedDelegate(s_Instance.onLastActiveControllerChanged);
            s_Instance.m_LastActiveInputDeivce = InputControlManager.Instance.MainPlayerLastActiveInputDevice;
        }

        /// <summary>
        /// Release needs a prior Create, because it dereferences s_Instance to unsubscribe.
        /// </summary>
        public static void Release()
        {
            s_Instance.m_RewiredPlayer.controllers.RemoveLastActiveControllerChangedDelegate(s_Instance.onLastActiveControllerChanged);
            s_Instance = null;
        }

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public static event Action<GridPlaceholder> OnPointerEnterGridCallback = delegate { };
        public static event Action<GridPlaceholder> OnPointerExitGridCallback = delegate { };
        public static event Action<GridInputAction, GridPlaceholder> OnPointerClickGridCallback = delegate { };
        public static event Action<GridInputAction, GridPlaceholder> OnPointerDownGridCallback = delegate { };
        public static event Action<GridInputAction, GridPlaceholder> OnPointerUpGridCallback = delegate { };
        public static event Action<GlobalInputAction> OnGlobalInputCallback = delegate { };
        public static event Action<InputDevice> OnLastActiveInputDeviceChanged = delegate { };

        public static void OnPointerEnterGrid(GridPlaceholder placeholder)
        {
            OnPointerEnterGridCallback(placeholder);
        }

        public static void OnPointerExitGrid(GridPlaceholder placeholder)
        {
            OnPointerExitGridCallback(placeholder);
        }

        public static void OnPointerClickGrid(PlayerPointerEventData eventData, GridPlaceholder placeholder)
        {
            // The Rewired button index is cast directly to GridInputAction, so the enum's low
            // values must match button indices. Instance must exist.
            OnPointerClickGridCallback(Instance.GetModifiedGridInputAction((GridInputAction)eventData.buttonIndex), placeholder);
        }

        public static void OnPointerDownGrid(PlayerPointerEventData eventData, GridPlaceholder placeholder)
        {
            OnPointerDownGridCallback(Instance.GetModifiedGridInputAction((GridInputAction)eventData.buttonIndex), placeholder);
        }

        public static void OnPointerUpGrid(PlayerPointerEventData eventData, GridPlaceholder placeholder)
        {
            OnPointerUpGridCallback(Instance.GetModifiedGridInputAction((GridInputAction)eventData.buttonIndex), placeholder);
        }

        /// <summary>
        /// Only mouse and keyboard input is remapped. With ButtonModifier held, values 0 and 1
        /// become 2 and 3. Otherwise CameraModifier turns any action into None. Joystick actions
        /// pass through unchanged.
        /// </summary>
        public GridInputAction GetModifiedGridInputAction(GridInputAction input)
        {
            if (LastActiveInputDevice == InputDevice.MouseAndKeyboard)
            {
                if (m_RewiredPlayer.GetButton(ModifierInputAction.ButtonModifier.ToString()) && (int)input < 2)
                {
                    input += 2;
                }
                else if(m_RewiredPlayer.GetButton(ModifierInputAction.CameraModifier.ToString()))
                {
                    input = GridInputAction.None;
                }
            }

            return input;
        }

        private void onLastActiveControllerChanged(Rewired.Player player, Rewired.Controller controller)
        {
            // Other players are ignored, and controller types other than joystick, mouse or
            // keyboard leave the device as it was. The event fires only on a real change.
            if (player.id == m_RewiredPlayer.id)
            {
                var oldLastActiveInputDevice = m_LastActiveInputDeivce;
                if (controller.type == Rewired.ControllerType.Joystick)
                {
                    m_LastActiveInputDeivce = InputDevice.Joystick;
                }
                else if (controller.type == Rewired.ControllerType.Mouse || controller.type == Rewired.ControllerType.Keyboard)
                {
                    m_LastActiveInputDeivce = InputDevice.MouseAndKeyboard;
                }

                if (oldLastActiveInputDevice != m_LastActiveInputDeivce)
                {
                    OnLastActiveInputDeviceChanged(m_LastActiveInputDeivce);
                }
            }
        }       

        public void QueryGlobalInput()
        {
            // Only GlobalInputAction values 0 to 3 are polled, each by its enum name as a Rewired
            // action. Each one fires on the frame its button goes down.
            for (int i = 0; i < 4; ++i)
            {
                string actionName = ((GlobalInputAction)i).ToString();
                if (m_RewiredPlayer.GetButtonDown(actionName))
                {
                    OnGlobalInputCallback((GlobalInputAction)i);
                }
            }
        }
    }
}
