/*
 * Guards joining a password-protected room. SetPassword records the room id, displayed name and
 * expected password. Confirming compares that password with the digits built from the selector
 * list. A match plays the correct sound and asks the state machine to join the room. A mismatch
 * shows a warning panel whose button hands focus back to the dummy selectable.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PasswordState : OnlineLobbyMenuState
{
#region Serialized Field
    [Header("State UI Reference")]
   [SerializeField] Text m_RoomNameText = null;
   [SerializeField] List<ConfigSelector> m_PasswordBits = null;
   [SerializeField] Button m_ConfirmBtn = null;
   [SerializeField] Button m_CancelBtn = null;
   [SerializeField] GameObject m_WarningPanel = null;
   [SerializeField] Button m_WarningPanelBtn = null;

   [Space]
   [SoundTable, SerializeField]
   string m_CorrectSound = null;
   [SoundTable, SerializeField]
   string m_IncorrectSound = null;

   #endregion

   #region Variable
   string m_RoomId = "";
   string m_RoomName = "";
   /// <summary>
   /// The expected password; it stays "000" until SetPassword replaces it.
   /// </summary>
   string m_Password = "000";

   #endregion

   #region Unity Standard Method
   void Awake ()
   {
      //UI
      m_ConfirmBtn.onClick.AddListener(onPasswordConfirm);
      // Cancel uses the base return path, which does nothing if no return state is assigned.
      m_CancelBtn.onClick.AddListener(returnToParentMenu);
      m_WarningPanelBtn.onClick.AddListener(onBtnWarningPanel);

      //Sound
      AddEventTrigger
         (EventTriggerType.PointerEnter,
         (eventData) => OnButtonHovered(),
         m_ConfirmBtn,
         m_CancelBtn);
   }
  #endregion

  #region Override Callback Method
   protected override void onEnter (OnlineLobbyStateMachine fsm, OnlineLobbyState prevState)
   {
      base.onEnter(fsm, prevState);
      m_StateMachine.ToggleLoadingHint(false);
   }
#endregion

#region Callback Method
   void onPasswordConfirm ()
   {
      var password = ParsePassword(m_PasswordBits);
      if (password == m_Password)
      {
         AudioManager.Play2dSound(m_CorrectSound);
         m_StateMachine.ToggleLoadingHint(true);
         m_StateMachine.JoinOnlineRoom(m_RoomId);
      }
      else
      {
         AudioManager.Play2dSound(m_IncorrectSound);

         m_StateMachine.ToggleLoadingHint(false);
         m_WarningPanel.gameObject.SetActive(true);
         // Focus moves to the warning button so that a controller can dismiss the panel.
         m_StateMachine.ForceSelect(m_WarningPanelBtn.gameObject);
      }
   }
   void onBtnWarningPanel ()
   {
      AudioManager.Play2dSound("HidePanel");

      m_WarningPanel.SetActive(false);
      m_StateMachine.ForceSelect(m_DummySelectable);
   }
#endregion

#region Public Method
   public void SetPassword (string id, string name, string password)
   {
      m_RoomId = id;
      m_RoomName = name;
      // The localized RoomNamePostfix pattern receives the room name as format argument 0.
      m_RoomNameText.text = string.Format(LocalizationManager.GetText("RoomNamePostfix"), name);
      m_Password = password;
   }

   public static string ParsePassword (List<ConfigSelector> bits)
   {
      string pass = "";
      // Selector values are appended in list order, so selectors at 1, 0 and 7 give "107"; an
      // empty list gives an empty string.
      for (int i = 0; i < bits.Count; ++i)
      {
         var value = bits[i].value;
         pass += value;
      }
      return pass;
   }
#endregion
}
