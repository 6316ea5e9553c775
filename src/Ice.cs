/*
 * Slows every player not immune to items except the user, sending an item bulb from the user to
 * each one over a 2 s tween driven by the bulb's own methods.
 */
using System;
using UnityEngine;

public class Ice : Item
{
  [Header("Ice")]
  public ItemBulb m_ItemBulbPrefab;

  public override int Identity => 1;

  protected override void execute(int _playerIndex)
  {
    AudioManager.Play3dSoundAtCamera(
        "Ice0", 1f, queue: false);
    PlayerController playerSelf = MapManager.GetPlayer(_playerIndex);
    var players = MapManager.GetPlayersNotImmuneToItem();
    for (int i = 0; i < players.Count; ++i)
    {
      // The user is skipped by matching Identity against the player index.
      if (players[i].Identity == _playerIndex)
        continue;
      players[i].ChangeStatus(StatusManager.StatusIdentity.Slow);
      ItemBulb instance =
          Instantiate(m_ItemBulbPrefab.gameObject,
                      playerSelf.transform.position, Quaternion.identity)
              .GetComponent<ItemBulb>();
      instance.Init(playerSelf.transform.position, players[i].transform);
      TweenManager.Instance.Tween(EasingFunction.Ease.EaseOutCubic, 2f,
                                  instance.updateProgress, instance.endProgress);
    }
    m_Manager.OnItemUsed(Identity);
  }
}
