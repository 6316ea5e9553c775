/*
 * Makes the user Invincible unless immune to items, after playing a sound; the manager is told
 * either way.
 */
using System;
using UnityEngine;

public class Star : Item
{
  public override int Identity => 4;
  protected override void execute(int _playerIndex)
  {
    AudioManager.Play3dSoundAtCamera(
        "EatStar", 1f, queue: false);
    PlayerController playerTarget = MapManager.GetPlayer(_playerIndex);
    if (!playerTarget.IsImmuneToItem)
      playerTarget.ChangeStatus(StatusManager.StatusIdentity.Invincible);
    m_Manager.OnItemUsed(Identity);
  }
}
