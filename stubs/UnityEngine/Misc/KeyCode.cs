// Stand-in for Unity's UnityEngine.KeyCode (engine not available here): the key codes the scripts and tests use, with Unity's values.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97,
        D = 100,
        G = 103,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        S = 115,
        T = 116,
        W = 119,
        Y = 121,
        Z = 122,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad8 = 264,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }
}
