/*
 * Runs the ghost environment. It creates one Ghost for each player but one, with at least one
 * ghost, updates them every frame, and keeps the mode's night state on while any ghost is
 * appearing or chasing. It also serves the ghosts: GetShowUpPos picks spawn cells,
 * CalculateDirection runs a bounded A* search toward the nearest living player, and Arrive handles
 * kills at the end of each roll. Cells are addressed as x * GridSize.y + y throughout, so Init
 * must set GridSize before any ghost runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Priority_Queue;
using UnityEngine;

public class GhostMode : ModeParent
{
    [Header("Gameplay Settings")]
    [SerializeField] private float m_GhostLifeTime = 8;
    [SerializeField] private float m_GhostConcealDurationAverage = 4;
    [SerializeField] private float m_GhostConcealDurationDeviation = 3;
    private int m_MaxNumOfGhost;

    [Header("Prefab Reference")]
    [SerializeField] private GameObject ghostPrefab;   
    private Ghost[] m_Ghosts;
    
    /// <summary>
    /// Length of the countdown started on each day or night switch.
    /// </summary>
    [Space] [SerializeField] private float m_DayNightSwapTime = 1;

    private Vector2Int m_GridSize;

    public Vector2Int GridSize {
        get { return m_GridSize; }
        set { m_GridSize = value; }
    }
    
    public override LevelSettings.GameEnvironment Environment => LevelSettings.GameEnvironment.GameOfTag;

    /// <summary>
    /// Most steps an A* path may take; neighbours farther than this from the ghost are not queued,
    /// so players beyond it count as unreachable.
    /// </summary>
    private int ghostVision = 10;

    public override void Init(GameManager gameManager, ModeManager modeManager)
    {
        m_GameManager = gameManager;
        m_ModeManager = modeManager;
        m_GridSize.x = MapManager.GetMapX();
        m_GridSize.y = MapManager.GetMapY();
        int numOfPlayers = MapManager.GetPlayers().Count;
        // Example: 4 players give 3 ghosts, and 1 or 2 players give 1.
        m_MaxNumOfGhost = numOfPlayers - 1 > 1 ? numOfPlayers - 1 : 1;
        
        m_Ghosts = new Ghost[m_MaxNumOfGhost];
        // Staggers the first appearances: ghosts get 5, 9, 12, 14 and 15 seconds, and any further
        // ghost also gets 15.
        float nextConcealDuration = 5;
        for (int i = 0; i < m_MaxNumOfGhost; i++)
        {
            m_Ghosts[i] = Instantiate(ghostPrefab).GetComponent<Ghost>();
            // The ghost's identity is its index in m_Ghosts, which Arrive, SetNextDir and
            // GetShowUpPos rely on.
            m_Ghosts[i].Init(this, i, m_GhostLifeTime, m_GhostConcealDurationAverage, m_GhostConcealDurationDeviation);
            m_Ghosts[i].ConcealDuration = nextConcealDuration;
            m_Ghosts[i].gameObject.GetComponent<MeshRenderer>().enabled = false;
            nextConcealDuration += 4 - i > 0 ? 4 - i : 0;
        }
        MapManager.SetGhost(m_Ghosts, m_MaxNumOfGhost);
    }

    private bool m_IsNight;
    private bool m_IsTerminated;
    private float m_DayNightSwapTimer;
    /// <summary>
    /// After the game ends the ghosts keep updating so their fade-outs finish, but day and night
    /// are no longer switched.
    /// </summary>
    public override void _EndGameUpdate(float deltaTime)
    {
        foreach (var ghost in m_Ghosts)
        {
            ghost._Update(deltaTime);
        }
        updateSkyboxColor(deltaTime);
    }
    
    public override void _Update(float deltaTime)
    {
        bool notConcealed = false;
        // Every ghost is updated; once one is found appearing or chasing, the rest are no longer
        // asked.
        foreach (var ghost in m_Ghosts)
        {
            ghost._Update(deltaTime);
            if (!notConcealed)
            {
                notConcealed = ghost.IsNotConcealedAndDisappearing();
            }
        }

        // setNight and setDay run only on a change, so each callback fires once per switch.
        if (!m_IsNight)
        {
            if (notConcealed)
            {
                setNight();
            }
        }
        else
        {
            if (!notConcealed)
            {
                setDay();
            }
        }
        updateSkyboxColor(deltaTime);
    }

    private void setNight()
    {
        m_DayNightSwapTimer = m_DayNightSwapTime;
        m_IsNight = true;
        OnModeActivate?.Invoke(this);
    }

    private void setDay()
    {
        m_DayNightSwapTimer = m_DayNightSwapTime;
        m_IsNight = false;
        OnModeDeactivate?.Invoke(this);
    }

    /// <summary>
    /// Counts the swap timer down to zero and clamps it there.
    /// </summary>
    private void updateSkyboxColor(float timeStep)
    {
        if (m_DayNightSwapTimer > 0)
        {
            m_DayNightSwapTimer -= timeStep;
            if (m_DayNightSwapTimer < 0)
            {
                m_DayNightSwapTimer = 0;
            }
        }
    }

    /// <summary>
    /// Considers living, non-idle players within Manhattan distance 20 and keeps the shortest A*
    /// path; on equal length the player with the higher GridCount wins. With no reachable player, a
    /// random cardinal step is returned.
    /// </summary>
    private Vector2Int CalculateDirection(int index)
    {
        int minDistance = int.MaxValue;
        Vector2Int tagVic;
        List<Vector2Int> minPath = null;
        foreach (var player in MapManager.GetPlayers())
        {
            if (player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Dead && player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Idle )
            {
                if (HDis(player.Position, m_Ghosts[index].Position) <= 20)
                {
                    tagVic = player.Position;
                    List<Vector2Int> path = AStar(m_Ghosts[index].Position, tagVic, index);
                    if (path != null)
                    {
                        int dis = path.Count;
                        // minDistance starts at int.MaxValue, so the tie branch runs only after a
                        // player has already been chosen and CurrTargetPlayerIdentity holds a
                        // player from this search.
                        if (dis < minDistance)
                        {
                            minDistance = dis;
                            m_Ghosts[index].CurrTargetPlayerIdentity = player.Identity;
                            minPath = path;
                        }
                        else if (dis == minDistance)
                        {
                            if (player.GridCount > MapManager.GetPlayer(m_Ghosts[index].CurrTargetPlayerIdentity).GridCount)
                            {
                                minDistance = dis;
                                m_Ghosts[index].CurrTargetPlayerIdentity = player.Identity;
                                minPath = path;
                            }
                        }
                    }
                }
            }
        }

        if (minPath == null)
        {
            switch (Random.Range(0,4))
            {
                case 0:
                    return new Vector2Int(0, 1);
                case 1:
                    return new Vector2Int(1, 0);
                case 2:
                    return new Vector2Int(-1, 0);
                case 3:
                    return new Vector2Int(0, -1);
                default:
                    return Vector2Int.zero;
            }
        }

        // The first entry in the path is the neighbouring cell, so this gives a unit step. When
        // start equals end, the path holds only that cell, so the result is zero.
        return minPath[0] - m_Ghosts[index].Position;
    }

    /// <summary>
    /// Steps through a fixed cycle from (1, 0) to (0, 1) to (-1, 0) to (0, -1) and back to (1, 0);
    /// zero or any other vector gives zero.
    /// </summary>
    public Vector2Int GetNextRandom(Vector2Int v)
    {
        if (v.x == 1 && v.y == 0)
        {
            return new Vector2Int(0, 1);
        }
        else if (v.x == 0 && v.y == 1)
        {
            return new Vector2Int(-1, 0);
        }
        else if (v.x == -1 && v.y == 0)
        {
            return new Vector2Int(0, -1);
        }
        else if (v.x == 0 && v.y == -1)
        {
            return new Vector2Int(1, 0);
        }
        else
        {
            return Vector2Int.zero;
        }
    }

    /// <summary>
    /// A* node for one cell: G is the steps from the start, H the Manhattan estimate to the end, F
    /// their sum, and father the previous cell on the best known path.
    /// </summary>
    public class PathDS
    {
        public Vector2Int vertex;
        public int G, F, H;
        public PathDS father = null;

        public PathDS(Vector2Int v)
        {
            vertex = v;
        }
    }

    private System.Comparison<PathDS> comp;
    /// <summary>
    /// Grid A* with unit step cost and the Manhattan heuristic, using only cells that pass
    /// IsEnterableForGhost for this ghost, the end cell included. It returns the path from the cell
    /// after start up to end, a list holding only start when the two are equal, or null when end is
    /// not reached within ghostVision steps.
    /// </summary>
    List<Vector2Int> AStar(Vector2Int start, Vector2Int end, int ghostIndex)
    {
        if (start.x == end.x && start.y == end.y)
        {
            List<Vector2Int> l = new List<Vector2Int>();
            l.Add(start);
            return l;
        }
        bool isFound = false;
        // New nodes are made on every call, so no G, F or father values carry over between
        // searches.
        PathDS[] pathDs = new PathDS[GridSize.x * GridSize.y];

        for (int i = 0; i < pathDs.Length; i++)
        {
            pathDs[i] = new PathDS(new Vector2Int(i / GridSize.y, i % GridSize.y));
        }
        SimplePriorityQueue<PathDS> pQ = new SimplePriorityQueue<PathDS>();
        List<PathDS> closeList = new List<PathDS>();

        PathDS startVertex = pathDs[start.x * GridSize.y + start.y];
        startVertex.G = 0;
        startVertex.H = HDis(start, end);
        startVertex.F = startVertex.H;
        pQ.Enqueue(startVertex, startVertex.F);

        ReadOnlyCollection<GridBase> grids = MapManager.Instance.Grids;
        
        while (pQ.Count != 0)
        {
            // Lowest F comes first; the loop stops when end is dequeued, not when it is first
            // seen.
            PathDS uVertex = pQ.Dequeue();
            if (uVertex.vertex == end)
            {
                isFound = true;
                break;
            }
            closeList.Add(uVertex);
            for (int i = 0; i < 4; ++i)
            {
                int index = -1;
                // Neighbours are tried in the order x - 1, y - 1, x + 1, y + 1, each only if it
                // lies inside the grid and can be entered.
                if (i == 0 && uVertex.vertex.x > 0 && grids[(uVertex.vertex.x - 1) * GridSize.y + uVertex.vertex.y].IsEnterableForGhost(ghostIndex))
                {
                    index = (uVertex.vertex.x - 1) * GridSize.y + uVertex.vertex.y;
                }
                else if (i == 1 && uVertex.vertex.y > 0 && grids[uVertex.vertex.x * GridSize.y + uVertex.vertex.y - 1].IsEnterableForGhost(ghostIndex))
                {
                    index = uVertex.vertex.x * GridSize.y + uVertex.vertex.y - 1;
                }
                else if (i == 2 && uVertex.vertex.x < GridSize.x - 1 && grids[(uVertex.vertex.x + 1) * GridSize.y + uVertex.vertex.y].IsEnterableForGhost(ghostIndex))
                {
                    index = (uVertex.vertex.x + 1) * GridSize.y + uVertex.vertex.y;
                }
                else if (i == 3 && uVertex.vertex.y < GridSize.y - 1 && grids[uVertex.vertex.x * GridSize.y + uVertex.vertex.y + 1].IsEnterableForGhost(ghostIndex))
                {
                    index = uVertex.vertex.x * GridSize.y + uVertex.vertex.y + 1;
                }

                if (index < 0)
                {
                    continue;
                }

                PathDS vVertex = pathDs[index];
                if (closeList.Contains(vVertex))
                {
                    continue;
                }

                int tempG = uVertex.G + 1;
                if (!pQ.Contains(vVertex))
                {
                    vVertex.H = HDis(vVertex.vertex, end);
                    vVertex.G = tempG;
                    vVertex.F = vVertex.H + vVertex.G;
                    vVertex.father = uVertex;
                    // Nodes beyond ghostVision steps are not queued; their values are set again if
                    // the node is met later.
                    if(vVertex.G <= ghostVision)
                        pQ.Enqueue(vVertex, vVertex.F);
                }
                else if (tempG < vVertex.G)
                {
                    // A shorter route to a queued node replaces its cost and parent and moves it
                    // up in the queue.
                    vVertex.H = HDis(vVertex.vertex, end);
                    vVertex.G = tempG;
                    vVertex.F = vVertex.H + vVertex.G;
                    vVertex.father = uVertex;
                    pQ.UpdatePriority(vVertex, vVertex.F);
                }
            }
        }

        if (isFound)
        {
            List<Vector2Int> l = new List<Vector2Int>();
            PathDS p = pathDs[end.x * GridSize.y + end.y];
            // Walks parents back from end and stops before startVertex, so the start cell is left
            // out; reversing then puts the neighbouring cell first.
            do
            {
                l.Add(p.vertex);
                p = p.father;
            } while (p != startVertex);

            l.Reverse();

            return l;
        }
        else
            return null;
    }

    /// <summary>
    /// Called by a ghost at the end of each roll. A ghost that killed mid-roll skips the check
    /// here; otherwise every living, non-idle player on the new cell dies unless the game is over.
    /// </summary>
    public void Arrive(Vector2Int pos, int index)
    {
        m_Ghosts[index].Position = pos;
        if (!m_Ghosts[index].HasKilledSomeone)
        {
            if (GameUpdater.Instance.GameState != InGameState.GameOver)
            {
                foreach (var player in MapManager.GetPlayers())
                {
                    if (player.Position.x == m_Ghosts[index].Position.x && player.Position.y == m_Ghosts[index].Position.y && player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Dead && player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Idle)
                    {
                        Debug.Log("Ghost-> Killer: Ghost Victim: " + player.Identity);
                        player.ChangeStatus(StatusManager.StatusIdentity.Dead);
                        m_Ghosts[index].HasKilledSomeone = true;
                    }
                }
            }
        }
        // A kill ends the chase: the ghost is flagged to disappear and gets no new direction.
        if (m_Ghosts[index].HasKilledSomeone)
        {
            m_Ghosts[index].IsToDisappear = true;
            m_Ghosts[index].HasKilledSomeone = false;
        }
        else
            SetNextDir(index);
    }

    public void SetNextDir(int index)
    {
        Vector2Int v = CalculateDirection(index);
        m_Ghosts[index].SetNextDir(v);
    }

    /// <summary>
    /// Picks the player with the highest GridCount, settling ties by coin flips as the list is
    /// walked, then scans every spawnable, unoccupied and enterable cell. Cells closer than 3 to
    /// another chasing ghost are dropped, and of the rest, those within distance 6 of the chosen
    /// player are preferred. Returns a random pick, or (-1, -1) when no cell qualifies.
    /// </summary>
    public Vector2Int GetShowUpPos(int index)
    {
        bool existed = false;
        int farnessFromGhost = 3;
        int closenessFromTarget = 6;
        List<Vector2Int> closePos = new List<Vector2Int>();
        List<Vector2Int> farPos = new List<Vector2Int>();
        ReadOnlyCollection<GridBase> grids = MapManager.Instance.Grids;
        
        PlayerController playerTemp = null;
        foreach (var player in MapManager.GetPlayers())
        {
            if (playerTemp == null || player.GridCount > playerTemp.GridCount || (player.GridCount == playerTemp.GridCount && UnityEngine.Random.Range(0, 2) == 0))
            {
                playerTemp = player;
            }
        }
        
        for (int i = 0; i < GridSize.x; i++)
        {
            for (int j = 0; j < GridSize.y; j++)
            {
                existed = false;
                GridBase grid = grids[i * GridSize.y + j];
                if (SpawnGridGroupChecker.Instance.IsSpawnable(SpawnType.Ghost, grid.GridGroup) && grid.PlayerOccupier == -1 && grid.IsEnterableForGhost(index))
                {
                    Vector2Int pos = new Vector2Int(i, j);
                    bool close = false;
                    if (HDis(playerTemp.Position, pos) < closenessFromTarget)
                    {
                        close = true;
                    }

                    foreach (var SubGhost in m_Ghosts)
                    {
                        // Only chasing ghosts count; appearing ones are not kept at a distance.
                        if (SubGhost.Identity != index && SubGhost.IsShownUp() && HDis(SubGhost.Position, pos) < farnessFromGhost)
                        {
                            existed = true;
                            break;
                        }
                    }
                    if (!existed && close)
                    {
                        closePos.Add(pos);
                    }
                    if (!existed)
                    {
                        farPos.Add(pos);
                    }
                }
            }
        }

        if (closePos.Count == 0)
        {
            if (farPos.Count == 0)
            {
                return new Vector2Int(-1, -1);
            }
            else
            {
                int randIndex = Random.Range(0, farPos.Count);
                return farPos[randIndex];
            }
        }

        int closeRandIndex = Random.Range(0, closePos.Count);
        return closePos[closeRandIndex];
    }

    /// <summary>
    /// Every ghost is faded out and frozen, and day is restored, which fires OnModeDeactivate.
    /// </summary>
    public override void Terminate()
    {
        foreach (var ghost in m_Ghosts)
        {
            ghost.Disappear();
            ghost.Terminate();
        }
        setDay();
        m_IsTerminated = true;
    }
}
