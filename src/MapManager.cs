/*
 * Singleton MonoBehaviour that instantiates one grid object per cell of MatchManager's current
 * level and answers map queries through static methods. Init must run before any static member is
 * used, since they all read s_Instance. Cells are kept flat at index x*m_GridY + y, the same
 * layout MapGenerator and MapParser use. Each step, _Update ticks the non-empty grids and then the
 * item manager. Depart and Arrive bracket a player's move between grids, and grid owner changes
 * are mirrored into players' GridCount.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// Manager of map
///
/// It is responsible for:
///     1. storing the nessesary information for game play
///     2. storing the position (type location of the ground) for Grid
///     3. keep track of all the Grid data
public class MapManager : MonoBehaviour
{
    [Header("Manager Reference")]
    [SerializeField]
    private ItemManager itemManager;
    [SerializeField]
    private PlayerManager playerManager;

    [Header("Object Reference")]
    [SerializeField]
    private Transform m_VirtualPlane;

    // houses grid (including all types) as transform
    private List<GridBase> m_Grids;
    /// <summary>
    /// Only non-empty grids; these are the ones _Update and _EndGameUpdate tick.
    /// </summary>
    private List<GridBase> m_UpdateGrids;
    /// <summary>
    /// Filled during buildLevel and handed read-only to itemManager.Init.
    /// </summary>
    private List<ItemHolder> m_ItemHolders;
    private List<PortalController> m_Portals;

    private List<RespawnController> m_SpawnGrids;

    private Ghost[] m_Ghosts;

    /// <summary>
    /// World distance between neighbouring grid centres; also used to size the virtual plane.
    /// </summary>
    private float m_GridOffset = 1.0f;
    /// <summary>
    /// Starting y for every grid, recomputed in buildLevel from the map area.
    /// </summary>
    private float m_InitialHeight = -40.0f;

    private int m_GridX;               // the number of grids in x dimension
    private int m_GridY;               // the number of grids in y dimension
    private int m_OccupiableCount;     // number of grids which can be occupied

    /// <summary>
    /// Init only allocates this at map size; GetDistance hands out that same instance.
    /// </summary>
    public class HammingDistanceTable
    {
        public int[,] HammingDistance;

        public HammingDistanceTable(int x, int y)
        {
            this.HammingDistance = new int[x, y];
        }
    }

    private HammingDistanceTable m_GridDistanceTable;

    public ReadOnlyCollection<GridBase> Grids
    {
        get
        {
            // Wraps m_Grids so callers can read and index it but cannot add or remove grids.
            return m_Grids.AsReadOnly();
        }
    }

    private static MapManager s_Instance;

    public static MapManager Instance
    {
        // Null until Init has run.
        get { return s_Instance; }
    }

    public static Ghost[] GetGhosts()
    {
        return s_Instance.m_Ghosts;
    }

    /// <summary>
    /// Allocates count slots and copies g into the first of them; any slots beyond g.Length stay
    /// null.
    /// </summary>
    public static void SetGhost(Ghost[] g, int count)
    {
        s_Instance.m_Ghosts = new Ghost[count];

        for (int i = 0; i < g.Length; i++)
        {
            s_Instance.m_Ghosts[i] = g[i];
        }
    }

    /// Initialize MapManager
    public void Init()
    {
        // A second instance destroys its own GameObject and leaves the first one in charge.
        if (s_Instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        s_Instance = this;

        // The current level must be prepared before its size, counts and grids are read below.
        MatchManager.Instance.InitCurrentLevel();

        m_GridX = MatchManager.Instance.CurrentLevel.SizeX;
        m_GridY = MatchManager.Instance.CurrentLevel.SizeY;
        m_OccupiableCount = MatchManager.Instance.CurrentLevel.AvailableCount;

        // Must come before the spawn and portal lookups, which index into the grids built here.
        buildLevel(MatchManager.Instance.CurrentLevel);

        List<int> respawnGrids = MatchManager.Instance.CurrentLevel.SpawnGridIndices;

        m_SpawnGrids = new List<RespawnController>();

        for (int i = 0; i < respawnGrids.Count; i++)
        {
            m_SpawnGrids.Add(Grids[respawnGrids[i]].GetComponent<RespawnController>());
        }

        List<int> teleportGrids = MatchManager.Instance.CurrentLevel.TeleportGridIndices;

        m_Portals = new List<PortalController>();

        for (int i = 0; i < teleportGrids.Count; i++)
        {
            m_Portals.Add(Grids[teleportGrids[i]].GetComponent<PortalController>());
        }

        m_GridDistanceTable = new HammingDistanceTable(m_GridX, m_GridY);

        // Runs after buildLevel because m_ItemHolders is filled there.
        itemManager.Init(MatchManager.Instance.CurrentLevel.Settings.ItemEnable, m_ItemHolders.AsReadOnly());

        if (m_VirtualPlane != null)
        {
            initVirtualPlaneScale();
        }
    }

    private void buildLevel(Level level)
    {
        m_Grids = new List<GridBase>();
        m_UpdateGrids = new List<GridBase>();
        m_ItemHolders = new List<ItemHolder>();

        // Height is -0.3 * X * Y, kept at -30 or lower: a 20x20 map gives -120, while 10x10 and
        // 5x5 both give -30.
        m_InitialHeight = -1 * (30 * Mathf.Pow((float)m_GridX * m_GridY / 100, 1)) > -30 ?
            -30 :
            -1 * (30 * Mathf.Pow((float)m_GridX * m_GridY / 100, 1));

        // Removes a previous map root so a rebuild does not leave old grids behind; Unity's
        // Destroy takes effect at the end of the frame.
        GameObject oldData = GameObject.Find("LevelMap");

        if (oldData != null)
        {
            Destroy(oldData);
        }

        GameObject holder = new GameObject();
        holder.name = "LevelMap";

        for (int i = 0; i < level.Grids.Length; i++)
        {
            GridBase grid = Instantiate<GridBase>(GridTypeManager.GridTable.GetGridTypeByName(level.Grids[i].TypeName).GridBase);

            // With m_GridY 8, index 19 is x 2, y 3.
            int x = i / m_GridY;
            int y = i % m_GridY;

            Transform gridTf = grid.transform;
            // Centres the map on the origin: with m_GridX 5, x 0..4 maps to -2..2 before scaling
            // by m_GridOffset.
            gridTf.position = new Vector3((x - (m_GridX - 1) / 2.0f) * m_GridOffset, 0, (y - (m_GridY - 1) / 2.0f) * m_GridOffset);
            gridTf.parent = holder.transform;

            m_Grids.Add(grid);

            grid.Init(level.Grids[i].TypeName, level.Grids[i].Parameters, new Vector2Int(x, y), -1, -1);
            grid.IsEnterable = level.Grids[i].GridType.IsEnterableByDefault;
            grid.IsOwnable = level.Grids[i].GridType.IsOwnable;

            // Keeps the centred x and z but moves the grid down to m_InitialHeight.
            grid.transform.position = new Vector3(m_Grids[i].transform.position.x, m_InitialHeight, m_Grids[i].transform.position.z);

            // Keeps each player's GridCount in step with ownership changes on this grid.
            grid.OnPlayerOwnerChanged += handleOnGridOwnerChanged;

            // Empty grids are still kept in m_Grids so that indices stay aligned; they are only
            // left out of per-step updates.
            if (level.Grids[i].TypeName != "empty")
            {
                m_UpdateGrids.Add(grid);
            }

            if (grid.ItemHolder != null)
            {
                m_ItemHolders.Add(grid.ItemHolder);
            }
        }

        // Uses MapParser's pair lists: each slave is pointed at its master, then the master
        // receives the full slave list.
        for (int i = 0; i < level.MasterSlavePairList.Count; i++)
        {
            int masterIndex = level.MasterSlavePairList[i].MasterIndex;

            MasterController masterCon = m_Grids[masterIndex].GetComponent<MasterController>();

            List<SlaveController> slaveConList = new List<SlaveController>();

            for (int j = 0; j < level.MasterSlavePairList[i].SlaveIndexList.Count; j++)
            {
                int slaveIndex = level.MasterSlavePairList[i].SlaveIndexList[j];

                SlaveController slaveCon = m_Grids[slaveIndex].GetComponent<SlaveController>();

                slaveCon.SetMaster(masterCon);

                slaveConList.Add(slaveCon);
            }

            masterCon.SetupSlaves(slaveConList);
        }

        SpawnGridGroupChecker.Instance.SetSpawnIndex(level.Settings.SpawnAreaSets);
    }

    private void initVirtualPlaneScale()
    {
        float offset = GetGridWorldOffset();
        // For a 20x12 map with offset 1 the plane scale is 1*20/10 = 2 on x and z.
        int largerSize = GetMapX() > GetMapY() ? GetMapX() : GetMapY();

        float length = offset * largerSize / 10;

        m_VirtualPlane.localScale = new Vector3(length, 1, length);
    }

    public void _Update(float timeStep)
    {
        // update all static cells here
        for (int i = 0; i < m_UpdateGrids.Count; i++)
        {
            // Grids are ticked first and items afterwards, all with the same timeStep.
            m_UpdateGrids[i]._Update(timeStep);
        }

        // update all item cells
        itemManager._Update(timeStep);
    }

    public void _EndGameUpdate(float timeStep)
    {
        for (int i = 0; i < m_UpdateGrids.Count; i++)
        {
            // Items are not ticked after the game ends.
            m_UpdateGrids[i]._EndGameUpdate(timeStep);
        }
    }

    public void Terminate()
    {
        // Covers every grid, empty ones included.
        foreach (GridBase grid in Grids)
        {
            grid.Terminate();
        }
    }

    public static int GetAvailableGrids()
    {
        return s_Instance.m_OccupiableCount;
    }

    public static GridBase GetGrid(Vector2Int pos)
    {
        // Coordinates outside the map return null rather than throwing.
        if (pos.x >= 0 && pos.x < s_Instance.m_GridX && pos.y >= 0 && pos.y < s_Instance.m_GridY)
        {
            return s_Instance.Grids[pos.x * s_Instance.m_GridY + pos.y];
        }

        return null;
    }

    public static PlayerController GetPlayer(int identity)
    {
        // Linear search by Identity; returns null when there is no instance, no player list or no
        // match.
        if (s_Instance != null && s_Instance.playerManager.Players != null)
        {
            for (int i = 0; i < s_Instance.playerManager.Players.Count; i++)
            {
                if (s_Instance.playerManager.Players[i].Identity == identity)
                {
                    return s_Instance.playerManager.Players[i];
                }
            }
        }

        return null;
    }

    public static List<PlayerController> GetPlayers()
    {
        return s_Instance.playerManager.Players;
    }

    public static List<PlayerController> GetPlayersNotImmuneToItem()
    {
        // Builds a new list on every call.
        List<PlayerController> list = new List<PlayerController>();

        foreach (var pl in s_Instance.playerManager.Players)
        {
            if (!pl.IsImmuneToItem)
            {
                list.Add(pl);
            }
        }

        return list;
    }

    // depart from the current grid
    // we need both the expectedPos and playerPos to prevent lagging and incorrect position problem
    public static bool Depart(Vector2Int pos, PlayerController player)
    {
        // check range
        if (pos.x < 0 || pos.y < 0 || pos.x >= s_Instance.m_GridX || pos.y >= s_Instance.m_GridY)
        {
            return false;
        }

        // Same flat index as buildLevel.
        int index = pos.x * s_Instance.m_GridY + pos.y;

        // skip empty grid
        if (!s_Instance.m_Grids[index].IsEnterable)
        {
            return false;
        }

        // A ghost on the target cell blocks the move.
        if (s_Instance.m_Grids[index].GhostOccupier >= 0)
        {
            return false;
        }

        // determine whether there is player occupier on the expected position
        int currentOccupier = -1;
        // The occupant is found from players' Position, which includes players that have only
        // departed towards the cell.
        List<PlayerController> players = s_Instance.playerManager.Players;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].Position == pos)
            {
                currentOccupier = players[i].Identity;
                break;
            }
        }

        // kill the occupier if it has the lower priority
        if (currentOccupier != -1)
        {
            PlayerController current = GetPlayer(currentOccupier);

            // the player who moves to the spot has higher priority...
            if (player.Priority < current.Priority)
            {
                // step 0.1s more, then die
                if (current.GetCurrentStatusID() == 5)
                {
                    return false;
                }
                else if (current.IsMoving)
                {
                    // A moving occupant is killed later instead of straight away.
                    current.SetDelayedDeath(player);
                }
                else if (current.ChangeStatus(1))
                {
                    player.OnPlayerKill(current.Identity, typeof(PlayerController));
                }
            }
            // we don't allow the player with lower priority to step onto the higher priority one
            else
            {
                return false;
            }
        }

        player.ExpectedPosition = pos;

        // Leave must use the old Position, so it runs before Position is overwritten.
        s_Instance.m_Grids[player.Position.x * s_Instance.m_GridY + player.Position.y].Leave(player.Identity);

        // renew the information
        player.Position = pos;

        return true;
    }

    // arrive at a new grid
    // we know the grid is empty, since Depart function has already handled the "DEAD" case
    public static void Arrive(Vector2Int pos, PlayerController player)
    {
        // (-1, -1) marks that no move is pending. pos is not range-checked here; it is expected to
        // be a position Depart accepted.
        player.ExpectedPosition = new Vector2Int(-1, -1);
        s_Instance.m_Grids[pos.x * s_Instance.m_GridY + pos.y].Enter(player.Identity, false);
        player.CurrentLocationGridGroup = s_Instance.m_Grids[pos.x * s_Instance.m_GridY + pos.y].GridGroup;
    }

    /// <summary>
    /// Walks every spawn grid once in circular order from a random start; with 5 grids and start 3
    /// it visits 3, 4, 0, 1, 2.
    /// </summary>
    public static RespawnController GetSpawnPositionForPlayer(int playerIdentity, int targetGroupId = -1)
    {
        // start from a random spawn grid
        int index = Random.Range(0, s_Instance.m_SpawnGrids.Count);

        RespawnController r = null;

        for (int i = 0; i < s_Instance.m_SpawnGrids.Count; i++)
        {
            RespawnController candidate = index + i < s_Instance.m_SpawnGrids.Count ? s_Instance.m_SpawnGrids[i + index] : s_Instance.m_SpawnGrids[i + index - s_Instance.m_SpawnGrids.Count];

            // A grid matches when no group is requested, when the grid has no area (-1), or when
            // its area equals the requested group.
            bool isMine = targetGroupId == -1 || candidate.SpawnArea == -1 || candidate.SpawnArea == targetGroupId;

            if (isMine)
            {
                // Remembers the last matching grid as a fallback even when it is occupied; null is
                // returned if none match.
                r = candidate;
            }

            bool canSpawn = !candidate.Grid.HasItem && candidate.Grid.PlayerOccupier == -1 && candidate.Spawnable && isMine;

            List<PlayerController> players = GetPlayers();

            if (canSpawn)
            {
                foreach(var pl in players)
                {
                    // Also rejects a grid another player is already heading to.
                    if (pl.Identity != playerIdentity && pl.ExpectedPosition == candidate.Grid.Position)
                    {
                        canSpawn = false;
                        break;
                    }
                }
            }

            if (canSpawn)
            {
                // Entering at once reserves the grid before the player appears.
                candidate.Grid.Enter(playerIdentity, false);
                return candidate;
            }
        }

        return r;
    }

    public static Vector3 GetWorldDimension(Vector2Int gridPos)
    {
        // Maps grid x to world x and grid y to world z one to one, without the centring and offset
        // buildLevel applies.
        return new Vector3(gridPos.x, 0, gridPos.y);
    }

    public static float GetGridWorldOffset()
    {
        return s_Instance.m_GridOffset;
    }

    public static int GetMapX()
    {
        return s_Instance.m_GridX;
    }

    public static int GetMapY()
    {
        return s_Instance.m_GridY;
    }

    public static ReadOnlyCollection<PortalController> GetTeleportGrids()
    {
        return s_Instance.m_Portals.AsReadOnly();
    }

    public static HammingDistanceTable GetDistance()
    {
        return s_Instance.m_GridDistanceTable;
    }

    private void handleOnGridOwnerChanged(int oldOwner, int newOwner)
    {
        // Negative ids mean no owner, so only real players are counted down or up.
        if (oldOwner >= 0)
        {
            GetPlayer(oldOwner).GridCount--;
        }

        if (newOwner >= 0)
        {
            GetPlayer(newOwner).GridCount++;
        }
    }
}
