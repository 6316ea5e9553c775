/*
 * Kills every player not immune to items except the user, shakes the camera, and credits the user
 * with a kill for each player whose status actually changed to Dead.
 */
using System;
using UnityEngine;

public class Dark : Item
{
  public override int Identity => 3;
  protected override void execute(int _playerIndex)
  {
    AudioManager.Play3dSoundAtCamera(
        "Dark1", 1f, queue: false);
    ShakeCamera.Instance.Shake(0.6f, 0.5f);
    PlayerController playerSelf = MapManager.GetPlayer(_playerIndex);
    var players = MapManager.GetPlayersNotImmuneToItem();
    for (int i = 0; i < players.Count; ++i)
    {
      if (players[i].Identity == _playerIndex)
        continue;
      if (players[i].ChangeStatus(StatusManager.StatusIdentity.Dead))
        playerSelf.OnPlayerKill(players[i].Identity, typeof(Dark));
    }
    m_Manager.OnItemUsed(Identity);
  }
}
