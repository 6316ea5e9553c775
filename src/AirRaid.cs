/*
 * Runs an air-raid mode that switches between quiet and raid phases, and during a raid drops
 * pooled bombs onto random enterable grids with no burning tile within two steps. Init scales the
 * drop interval by map size, sets the first quiet delay and fills a pool of disabled bombs.
 * _Update then counts down the phase timers each frame and ticks every active bomb in the
 * Inactive, Active and Finished states. spawnBomb takes a bomb from the pool and sets its landing
 * grid and fire settings; each bomb gives itself back through RecycleBomb, which only deactivates
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirRaid : ModeParent
{
    /// <summary>
    /// Init starts in Inactive, and _Update moves between Inactive and Active. Finished has no way
    /// out in this class; it only keeps bombs that are already falling or burning moving.
    /// </summary>
    public enum RaidState
    {
        Disable,
        Active,
        Inactive,
        Finished
    }

    [Header("Prefab Reference")]
    [SerializeField]
    private GameObject m_BombPrefab;
    [SerializeField]
    public ParticleSystem FireParticle;
    [SerializeField]
    public GameObject WarningMark;

    /// <summary>
    /// Pool of bomb instances. spawnBomb adds to it when no inactive bomb is free, and nothing here
    /// removes entries.
    /// </summary>
    private List<Bomb> m_Bombs = new List<Bomb>();

    private RaidState m_RaidState;
    /// <summary>
    /// Time left in the current phase.
    /// </summary>
    private float m_StateTimer;
    /// <summary>
    /// Time until the next drop, counted down only in Active. It starts at zero, so the first raid
    /// drops a bomb on its first frame, and it keeps any leftover value between raids.
    /// </summary>
    private float m_DropTimer;

    private int m_InitialBombCount = 5;
    private float m_ActiveTime = 7.5f;
    private float m_InactiveTime = 8;
    /// <summary>
    /// Base seconds between drops, plus a random jitter of up to the offset either way; Init
    /// divides both by the map-size scale.
    /// </summary>
    private float m_ActiveDropDuration = 1.2f;
    private float m_ActiveDropDurationOffset = 0.3f;
    /// <summary>
    /// Manhattan radius that each bomb uses both for killing players and for setting grids on fire.
    /// </summary>
    private int m_BurningRange = 2;
    private float m_LandTime = 3.5f;
    /// <summary>
    /// Extra extinction seconds per step a burning grid lies inside the bomb's edge. With range 2
    /// the centre burns 2 + 0.5 * 2 = 3 s and the edge burns 2 s.
    /// </summary>
    private float m_ExtinctDelta = 0.5f;
    /// <summary>
    /// Time that grid gets burned and WHILE it recovers TO "will burned" state
    /// </summary>
    private float m_ExtinctTime = 2;

    #region Helper Function
    /// <summary>
    /// Builds a flat flag array indexed i * y + j, the same layout as MapManager.Grids. A flag is
    /// true where a grid holds an effect whose exact type is BurningEffect; subclasses don't count.
    /// </summary>
    bool[] MarkBurningGrids()
    {
        int x = MapManager.GetMapX();
        int y = MapManager.GetMapY();

        var grids = MapManager.Instance.Grids;

        bool[] result = new bool[x * y];

        for (int i = 0; i < x; ++i)
        {
            for (int j = 0; j < y; ++j)
            {
                var grid = grids[i * y + j];

                if (grid.GridEffectHolder != null)
                {
                    foreach (var effect in grid.GridEffectHolder.GridEffects)
                    {
                        if (effect.GetType() == typeof(BurningEffect))
                        {
                            result[i * y + j] = true;
                            break;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Walks the diamond of Manhattan radius `range` around center, narrowing the y span as
    /// |offset_x| grows. For range 2 that is 13 cells: x = ±2 only at y = 0, and x = 0 across y =
    /// -2..2. It returns on the first grid that holds a BurningEffect.
    /// </summary>
    bool CheckIfBurning(Vector2Int center, int range)
    {
        var grids = MapManager.Instance.Grids;

        int x = MapManager.GetMapX();
        int y = MapManager.GetMapY();

        for (int offset_x = -range; offset_x <= range; ++offset_x)
        {
            int range_y = range - Mathf.Abs(offset_x);
            for (int offset_y = -range_y; offset_y <= range_y; ++offset_y)
            {
                Vector2Int pos = center + new Vector2Int(offset_x, offset_y);

                // Bounds are checked before indexing so that cells off the map never reach
                // grids[]; non-enterable cells are ignored even if burning.
                if (pos.x < 0 ||
                    pos.x >= x ||
                    pos.y < 0 ||
                    pos.y >= y ||
                    grids[pos.x * y + pos.y].IsEnterable == false)
                    continue;

                var grid = grids[pos.x * y + pos.y];

                if (grid.GridEffectHolder != null)
                {
                    foreach (var effect in grid.GridEffectHolder.GridEffects)
                    {
                        if (effect.GetType() == typeof(BurningEffect))
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Lists every grid that is spawnable for bombs, enterable, and clear of fire within a literal
    /// radius of 2. The list can be empty.
    /// </summary>
    public List<Vector2Int> GetAvailablePoses()
    {
        List<Vector2Int> result = new List<Vector2Int>();

        var grids = MapManager.Instance.Grids;

        int x = MapManager.GetMapX();
        int y = MapManager.GetMapY();

        for (int i = 0; i < x; ++i)
        {
            for (int j = 0; j < y; ++j)
            {
                var grid = grids[i * y + j];

                if (SpawnGridGroupChecker.Instance.IsSpawnable(SpawnType.Bomb, grid.GridGroup) &&
                    grid.IsEnterable &&
                    !CheckIfBurning(new Vector2Int(i, j), 2))
                {
                    result.Add(new Vector2Int(i, j));
                }
            }
        }
        return result;
    }
    #endregion

    #region Environmental Effect Override
    public override LevelSettings.GameEnvironment Environment { get { return LevelSettings.GameEnvironment.AirRaid; } }

    public override void Init(GameManager gameManager, ModeManager modeManager)
    {
        m_GameManager = gameManager;
        m_ModeManager = modeManager;

        m_RaidState = RaidState.Inactive;

        // Width and height are clamped to at least 10, then their geometric mean is taken relative
        // to 10x10. A 20x20 map gives sqrt(2 * 2) = 2, so drops come every 0.6 ± 0.15 s instead of
        // 1.2 ± 0.3 s; any map at or below 10 gets scale 1.
        var x = (MapManager.GetMapX() >= 10) ? MapManager.GetMapX() : 10;
        var y = (MapManager.GetMapY() >= 10) ? MapManager.GetMapY() : 10;

        var scale = Mathf.Sqrt((x / 10.0f) * (y / 10.0f));

        m_ActiveDropDuration /= scale;
        m_ActiveDropDurationOffset /= scale;

        // First quiet delay is 7 plus a random value in [-4, 1.6], so between 3 and 8.6 seconds.
        m_StateTimer = 7 + UnityEngine.Random.Range(-m_InactiveTime / 2, m_InactiveTime / 5);

        // Pre-made, disabled bombs so that early drops reuse instances instead of instantiating.
        for (int i = 0; i < m_InitialBombCount; ++i)
        {
            GameObject temp = Instantiate(m_BombPrefab).gameObject;
            temp.SetActive(false);
            Bomb bomb = temp.GetComponent<Bomb>();

            m_Bombs.Add(bomb);
        }
    }

    public override void _Update(float deltaTime)
    {
        if (m_RaidState == RaidState.Inactive)
        {
            updateBombs(deltaTime);

            m_StateTimer -= deltaTime;
            if (m_StateTimer < 0)
            {
                // In countdown games the raid ends for good, instead of starting, once the
                // remaining countdown is below m_DropTimer.
                if (m_GameManager.GameObjective == LevelSettings.GameObjective.Countdown &&
                    m_GameManager.CountdownTimer < m_DropTimer)
                {
                    m_RaidState = RaidState.Finished;
                    return;
                }

                m_StateTimer = m_ActiveTime;
                m_RaidState = RaidState.Active;

                if (OnModeActivate != null)
                {
                    OnModeActivate(this);
                }
            }
        }
        else if (m_RaidState == RaidState.Active)
        {
            updateBombs(deltaTime);

            m_StateTimer -= deltaTime;
            m_DropTimer -= deltaTime;

            // Checked before the drop, so when the drop interval exceeds the remaining countdown
            // no bomb spawns this frame and the mode becomes Finished.
            if (m_GameManager.GameObjective == LevelSettings.GameObjective.Countdown &&
                m_ActiveDropDuration > m_GameManager.CountdownTimer)
            {
                m_RaidState = RaidState.Finished;
                return;
            }

            if (m_DropTimer < 0)
            {
                spawnBomb();

                // With the defaults on a small map the next drop comes 0.9 to 1.5 s later.
                m_DropTimer = m_ActiveDropDuration +
                    UnityEngine.Random.Range(-m_ActiveDropDurationOffset, m_ActiveDropDurationOffset);
            }
            if (m_StateTimer < 0)
            {
                // The next quiet phase lasts the full m_InactiveTime, unlike the randomized first
                // delay.
                m_StateTimer = m_InactiveTime;
                m_RaidState = RaidState.Inactive;

                if (OnModeDeactivate != null)
                {
                    OnModeDeactivate(this);
                }
            }
        }
        else if (m_RaidState == RaidState.Finished)
        {
            updateBombs(deltaTime);
        }
    }

    /// <summary>
    /// Removes all effects, including fires, from every grid that has an effect holder, walking the
    /// flat grid array of MapManager.GetMapX() * MapManager.GetMapY() entries.
    /// </summary>
    public override void Terminate()
    {
        var grids = MapManager.Instance.Grids;
        for (int i = 0; i < MapManager.GetMapX() * MapManager.GetMapY(); ++i)
        {
            if (grids[i].GridEffectHolder)
            {
                grids[i].GridEffectHolder.ForceRemoveAllEffects();
            }
        }
    }

    /// <summary>
    /// After the game ends, bombs are not ticked here.
    /// </summary>
    public override void _EndGameUpdate(float deltaTime)
    {
        return;
    }
    #endregion

    /// <summary>
    /// Only active bombs are ticked. A bomb that recycles itself during its tick is only
    /// deactivated, so the list keeps its length while being walked.
    /// </summary>
    private void updateBombs(float timeStep)
    {
        for (int i = m_Bombs.Count - 1; i >= 0; --i)
        {
            if (m_Bombs[i].gameObject.activeInHierarchy)
            {
                m_Bombs[i]._Update(timeStep);
            }
        }
    }

    /// <summary>
    /// Picks a uniformly random candidate grid (the integer Random.Range excludes Count) and
    /// returns without dropping if there is none. It reuses the first inactive pooled bomb, or
    /// instantiates and pools a new one.
    /// </summary>
    private void spawnBomb()
    {
        var targetPos = GetAvailablePoses();

        if (targetPos.Count <= 0) return;

        int n = Random.Range(0, targetPos.Count);

        Vector2Int targetGridPos = targetPos[n];

        Bomb bombToUse = null;
        foreach (var bomb in m_Bombs)
        {
            if (!bomb.gameObject.activeInHierarchy)
            {
                bombToUse = bomb;
                break;
            }
        }

        if (bombToUse == null)
        {
            Bomb temp = Instantiate(m_BombPrefab).GetComponent<Bomb>();

            m_Bombs.Add(temp);
            bombToUse = temp;
        }


        // The bomb is activated before Init so that its setup runs on a live object.
        bombToUse.gameObject.SetActive(true);

        bombToUse.Init(this,
                   targetGridPos,
                   m_BurningRange,
                   m_LandTime,
                   m_ExtinctDelta,
                   m_ExtinctTime);
    }

    /// <summary>
    /// The bomb stays in m_Bombs, so spawnBomb can pick it up again.
    /// </summary>
    public void RecycleBomb(Bomb bomb)
    {

        bomb.gameObject.SetActive(false);
      
    }
}
