/// <summary>
/// Which glyph set a joystick uses.
/// </summary>
public enum JoystickType
{
    GeneralJoystick,
    JoyConLeft,
    JoyConRight,
}
