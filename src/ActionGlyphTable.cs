/*
 * Holds sprite glyphs for each action: one keyboard sprite, one general joystick sprite and two
 * further joystick variants. They are edited as a list in a ScriptableObject asset and turned into
 * a lookup keyed by Rewired action id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class ActionGlyphData
{
    [Rewired.ActionIdProperty(typeof(RewiredConsts.Action))]
    [SerializeField] private int m_ActionId;
    [SerializeField] private Sprite m_KeyboardGlyph = null;
    [SerializeField] private Sprite m_GeneralJoystickGlyph = null;
    [SerializeField] private Sprite m_JoyConLeftGlyph = null;
    [SerializeField] private Sprite m_JoyConRightGlyph = null;

    public int ActionId { get { return m_ActionId; } }
    public Sprite KeyboardGlyph { get { return m_KeyboardGlyph; } }
    public Sprite GeneralJoystickGlyph { get { return m_GeneralJoystickGlyph; } }
    public Sprite JoyConLeftGlyph { get { return m_JoyConLeftGlyph; } }
    public Sprite JoyConRightGlyph { get { return m_JoyConRightGlyph; } }    
}

[CreateAssetMenu(fileName = "ActionGlyphTable", menuName = "GameData/ActionGlyphTable")]
public class ActionGlyphTable : ScriptableObject
{    
    [SerializeField] private List<ActionGlyphData> m_ActionGlyphTable = null;

    /// <summary>
    /// Builds a new dictionary on every call. Two entries with the same action id make ToDictionary
    /// throw.
    /// </summary>
    public Dictionary<int, ActionGlyphData> GetTable() { return m_ActionGlyphTable.ToDictionary(data => data.ActionId, data => data); }
}
