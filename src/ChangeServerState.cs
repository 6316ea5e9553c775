/*
 * Lets the player pick a server region. On Awake it fills the region selector with localized
 * labels and wires up the two buttons. Confirming passes the chosen index to the state machine,
 * which reconnects; cancelling returns to the room list or leaves for the title scene.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ChangeServerState : OnlineLobbyMenuState
{
   #region Serialized Field
   [Header("State UI Reference")]
   [SerializeField]
   ConfigSelector m_ServerSelectRegionSelector;
   [SerializeField]
   Button m_ConfirmBtn;
   [SerializeField]
   Button m_CancelBtn;
   /// <summary>
   /// The order must match the region code array in OnlineLobbyStateMachine, because the selected
   /// index is used there unchanged.
   /// </summary>
   private readonly string[] c_SelectRegionText = new string[] { "Asia", "JP", "EU", "US", "USW" };
   #endregion

   #region Unity Standard Method
   void Awake ()
   {
      List<string> table = m_ServerSelectRegionSelector.TextTable;
      table.Clear();
      for (int i = 0; i < c_SelectRegionText.Length; ++i)
         table.Add(LocalizationManager.GetText(c_SelectRegionText[i]));
      m_ServerSelectRegionSelector.Set(0, true, false);

      //UI event
      m_ConfirmBtn.onClick.AddListener(onServerSelectConfirm);
      m_CancelBtn.onClick.AddListener(onServerSelectCancel);

      AddEventTrigger
         (EventTriggerType.PointerEnter,
         (eventData) => { OnButtonHovered(); },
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
   void onServerSelectConfirm ()
   {
      m_StateMachine.ToggleLoadingHint(true);
      AudioManager.Play2dSound("AddPoint1");

      m_StateMachine.OnServerSelectApply(m_ServerSelectRegionSelector.value);
   }
   void onServerSelectCancel ()
   {
      AudioManager.Play2dSound("HidePanel");

      // Going back to the room list is only offered while still in a Photon lobby; otherwise the
      // player is sent back to the title.
      if (m_StateMachine.IsNetworkJoinedLobbyState())
      {
         m_StateMachine.TransitionToState(m_StateMachine.RoomListViewState);
      }
      else
      {
         gotoMainMenu();
      }
   }
#endregion
}
