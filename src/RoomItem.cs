/*
 * Holds references to the five Text labels of a room-list entry and exposes them through read-only
 * properties for other code to fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomItem : MonoBehaviour
{
    [SerializeField] Text m_StateText;
    [SerializeField] Text m_PlayerNumText;
    [SerializeField] Text m_RoomNameText;
    [SerializeField] Text m_MatchText;
    [SerializeField] Text m_PinText;

    public Text StateText { get { return m_StateText; } }
    public Text PlayerNumText { get { return m_PlayerNumText; } }
    public Text RoomNameText { get { return m_RoomNameText; } }
    public Text MatchText { get { return m_MatchText; } }
    public Text PinText { get { return m_PinText; } }
}
