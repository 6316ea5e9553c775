/*
 * Spawns an expanding wave at the user's position, held at height 0.4, spreading to radius 30 over
 * 2.3 s. Init must run before execute because it creates the wave list, and _Update advances every
 * live wave by the time step.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeathWave : Item
{
  [Header("DeathWave")]
  [SerializeField]
  private DeathWaveInstance m_WaveInstancePrefab;
  private List<DeathWaveInstance> m_Waves;

  public override int Identity => 3;
  protected override void execute(int _playerIndex)
  {
    AudioManager.Play3dSoundAtCamera(
        "Dark1", 1f, queue: false);
    ShakeCamera.Instance.Shake(0.6f, 0.5f);
    // Spawn instance.
    Vector3 pos = MapManager.GetPlayer(_playerIndex).transform.position;
    pos.y = 0.4f;
    DeathWaveInstance wave =
        Instantiate(m_WaveInstancePrefab.gameObject, pos, Quaternion.identity)
            .GetComponent<DeathWaveInstance>();
    wave.Init(pos, _playerIndex, spreadTime: 2.3f, maxRadius: 30f);
    m_Waves.Add(wave);
    // Notice the manager.
    m_Manager.OnItemUsed(Identity);
  }

  public override void Init(ItemManager manager)
  {
    base.Init(manager);
    m_Waves = new List<DeathWaveInstance>();
  }

  public override void _Update(float timeStep)
  {
    base._Update(timeStep);
    // Walking backwards lets finished waves be removed without skipping the next one; each leaves
    // the list before EndProgress runs.
    for (int i = m_Waves.Count - 1; i >= 0; --i)
    {
      DeathWaveInstance wave = m_Waves[i];
      wave.UpdateProgress(timeStep);
      if (wave.IsFinished)
      {
        m_Waves.Remove(wave);
        wave.EndProgress();
      }
    }
  }
}
