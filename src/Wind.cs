/*
 * Gives the user the Fast status unless immune to items, after playing a sound; the manager is
 * notified even when the status is skipped.
 */
using System;
using UnityEngine;

public class Wind : Item
{
  public override int Identity => 0;
  protected override void execute(int _playerIndex)
  {
    AudioManager.Play3dSoundAtCamera(
        "Wind0", 1f, queue: false);
    // Status changes.
    PlayerController playerTarget = MapManager.GetPlayer(_playerIndex);
    if (!playerTarget.IsImmuneToItem)
      playerTarget.ChangeStatus(StatusManager.StatusIdentity.Fast);
    // Notify manager.
    m_Manager.OnItemUsed(Identity);
  }
}
