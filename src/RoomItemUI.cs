/*
 * Renders one room in the lobby list and decides what its enter button does. SetupUI fills in the
 * name, the match label and the match icon, and colors one player icon per occupant. It shows the
 * private icon and the lobby or playing text from the status bits. It then replaces the click
 * handler: full or running rooms only play a rejection sound, rooms with a password open the
 * password state, and the rest join directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RoomItemUI : MonoBehaviour
{
  [SerializeField] private CanvasGroup activePanel;
  [SerializeField] private Button m_EnterRoomBtn;
  [SerializeField] private Image m_StateIcon;
  [SerializeField] private Sprite c_PrivateIconSprite;
  [SerializeField] private Text m_StateText;
  [SerializeField] private List<Image> m_PlayerIconList;
  [SerializeField] private Color c_ColorActive;
  [SerializeField] private Color c_ColorDisactive;
  [SerializeField] private Text m_RoomNameText;
  [SerializeField] private Text m_MatchText;
  [SerializeField] private Image m_MatchIcon;
  [SerializeField] private Sprite c_RoundMatchIconSprite;
  [SerializeField] private Sprite c_CustomMatchIconSprite;
  public Text StateText { get { return m_StateText; } }
  public Text RoomNameText { get { return m_RoomNameText; } }
  public Text MatchText { get { return m_MatchText; } }

  private void Awake()
  {
    // The panel starts hidden and not clickable until ToggleActive or SetupUI runs.
    activePanel.alpha = 0f;
    m_EnterRoomBtn.interactable = false;
  }

  public void ToggleActive(bool active)
  {
    if (active)
    {
      activePanel.alpha = 0.8f;
      m_EnterRoomBtn.interactable = true;
    }
    else
    {
      activePanel.alpha = 0f;
      m_EnterRoomBtn.interactable = false;
    }
  }

  public void SetupUI(RoomItemData data, System.Action<string, string, string> gotoPasswordState, OnlineLobbyStateMachine.JoinOnlineRoomAction joinOnlineRoom)
  {
    m_RoomNameText.text = string.Format(LocalizationManager.GetText("RoomNamePostfix"), data.Name);
    m_MatchText.text = data.MatchName;

    if (data.MatchType == MatchManager.MatchType.RoundMatch)
    {
      m_MatchIcon.sprite = c_RoundMatchIconSprite;
    }
    else
    {
      m_MatchIcon.sprite = c_CustomMatchIconSprite;
    }
    // With four icons and a PlayerCount of 2, the first two icons get the active color and the
    // last two the inactive one.
    for (int i = 0; i < m_PlayerIconList.Count; ++i)
    {
      if (i < data.PlayerCount)
      {
        m_PlayerIconList[i].color = c_ColorActive;
      }
      else
      {
        m_PlayerIconList[i].color = c_ColorDisactive;
      }
    }

    // Tests the private bit (value 2) of the status.
    if ((data.Status & RoomItemData.RoomStatus.PrivatePreparing) == 0)
    {
      m_StateIcon.enabled = false;
    }
    else
    {
      m_StateIcon.enabled = true;
      m_StateIcon.sprite = c_PrivateIconSprite;
    }

    // Bit 1 is the in-game flag: 0 shows the lobby text and 1 shows the playing text.
    int state = ((int)data.Status) & 1;

    if (state == 0)
    {
      m_StateText.text = LocalizationManager.GetText("Lobby");
    }
    else
    {
      m_StateText.text = LocalizationManager.GetText("Playing");
    }

    
    // The panel is reused across pages and refreshes, so old handlers are cleared first; otherwise
    // a click would also act on rooms shown earlier.
    m_EnterRoomBtn.onClick.RemoveAllListeners();

    // A room that is in game or already holds four players gets a dimmer 0.6 alpha and a click
    // that only plays a sound.
    if (state != 0 || data.PlayerCount == 4)
    {
      m_EnterRoomBtn.onClick.AddListener(() =>
      { AudioManager.Play2dSound("HidePanel"); });
      activePanel.alpha = 0.6f;
    }
    else if (data.Password != "")
    {
      m_EnterRoomBtn.onClick.AddListener(() =>
      { AudioManager.Play2dSound("AddPoint1"); gotoPasswordState(data.RoomId, data.Name, data.Password); });
      activePanel.alpha = 0.8f;
    }
    else
    {
      m_EnterRoomBtn.onClick.AddListener(() => { AudioManager.Play2dSound("AddPoint1"); joinOnlineRoom(data.RoomId, false); });
      activePanel.alpha = 0.8f;
    }
  }
}
