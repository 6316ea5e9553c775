using System;
using Rewired;

/// <summary>
/// One player's input: the Rewired player, whether it holds a joystick or uses the keyboard, and
/// which kind of device it used last.
/// </summary>
public class PlayerInputSet
{
    public event Action<InputDevice, JoystickType> OnLastActiveInputDeviceChanged = (a, b) => { };

    private int m_PlayerId;
    private int m_JoystickId = -1;
    private InputDevice m_LastActiveInputDevice = InputDevice.MouseAndKeyboard;
    private JoystickType m_LastActiveJoystickType = JoystickType.GeneralJoystick;

    public Player RewiredPlayer { get; private set; }
    /// <summary>
    /// The held joystick's id, or -1 on the keyboard.
    /// </summary>
    public int JoystickId { get { return m_JoystickId; } }
    public bool IsUsingJoystick { get { return m_JoystickId >= 0; } }
    public InputDevice LastActiveInputDevice { get { return m_LastActiveInputDevice; } }
    public JoystickType LastActiveJoystickType { get { return m_LastActiveJoystickType; } }

    public PlayerInputSet(int playerId)
    {
        m_PlayerId = playerId;
        RewiredPlayer = ReInput.players.GetPlayer(playerId);
        // The last active device follows whatever controller the player touches.
        RewiredPlayer.controllers.AddLastActiveControllerChangedDelegate(handleOnLastActiveControllerChanged);
    }

    /// <summary>
    /// Takes a joystick that Rewired has already given to this player; the last active device
    /// changes once the player uses it.
    /// </summary>
    public void AutoUseJoystick(int id)
    {
        m_JoystickId = id;
    }

    /// <summary>
    /// Falls back to the keyboard when the held joystick is gone.
    /// </summary>
    public void AutoUseKeyboard()
    {
        m_JoystickId = -1;
        setLastActiveInputDevice(InputDevice.MouseAndKeyboard);
    }

    /// <summary>
    /// Gives the held joystick back to the idle list and uses the keyboard.
    /// </summary>
    public void UseKeyboard()
    {
        if (IsUsingJoystick && InputControlManager.Instance.ReleaseJoystickFromPlayer(m_PlayerId, m_JoystickId))
        {
            AutoUseKeyboard();
        }
    }

    /// <summary>
    /// Takes an idle joystick; false when none is free.
    /// </summary>
    public bool UseJoystick()
    {
        int id;
        if (!InputControlManager.Instance.AllocateJoystickForPlayer(m_PlayerId, out id))
            return false;

        AutoUseJoystick(id);
        return true;
    }

    public float GetAxis(string action) { return RewiredPlayer.GetAxis(action); }
    public bool GetButtonDown(string action) { return RewiredPlayer.GetButtonDown(action); }
    public bool GetButtonUp(string action) { return RewiredPlayer.GetButtonUp(action); }
    public bool GetNegativeButtonDown(string action) { return RewiredPlayer.GetNegativeButtonDown(action); }
    public bool GetNegativeButtonUp(string action) { return RewiredPlayer.GetNegativeButtonUp(action); }

    private void handleOnLastActiveControllerChanged(Player player, Controller controller)
    {
        if (controller == null) return;
        setLastActiveInputDevice(controller.type == ControllerType.Joystick ? InputDevice.Joystick : InputDevice.MouseAndKeyboard);
    }

    private void setLastActiveInputDevice(InputDevice device)
    {
        if (device == m_LastActiveInputDevice) return;
        m_LastActiveInputDevice = device;
        OnLastActiveInputDeviceChanged(m_LastActiveInputDevice, m_LastActiveJoystickType);
    }
}
