/*
 * Confuses every player not immune to items except the user and, for each one, sends an item bulb
 * from the user's position toward that player.
 */
using System;
using UnityEngine;

public class Holy : Item
{
  [Header("Holy")]
  public ItemBulb m_ItemBulbPrefab;

  public override int Identity => 2;
  protected override void execute(int _playerIndex)
  {
    // Find players that should be affected.
    AudioManager.Play3dSoundAtCamera(
        "Holy1", 1f, queue: false);
    PlayerController playerSelf = MapManager.GetPlayer(_playerIndex);
    var players = MapManager.GetPlayersNotImmuneToItem();
    for (int i = 0; i < players.Count; ++i)
    {
      if (players[i].Identity == _playerIndex)
        continue;
      players[i].ChangeStatus(StatusManager.StatusIdentity.Confused);
      // Spawn item bulb.
      ItemBulb instance =
          Instantiate(m_ItemBulbPrefab.gameObject,
                      playerSelf.transform.position, Quaternion.identity)
              .GetComponent<ItemBulb>();
      instance.Init(playerSelf.transform.position, players[i].transform);
      // The bulb's own update and end methods drive its 2 s cubic ease-out flight, so no reference
      // to it is kept here.
      TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 2f,
                                  instance.updateProgress, instance.endProgress);
    }
    m_Manager.OnItemUsed(Identity);
  }
}
