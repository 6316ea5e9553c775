/*
 * Moves a PlayerController under program control. DecideMove picks a one-letter direction using
 * one of four strategies and stores it in currMove. Then either GetInputDirection returns it as a
 * grid vector or _Update passes it to the controller's Move, and both reset it to 'X' once a
 * nonzero move is taken. Init has to run first: it caches the grid list and map size and, for
 * MinMax, builds the MapData and GameState copies that MinMaxMoving refreshes from the live map
 * before each alpha-beta search, which changes and restores those copies as it tries moves. After
 * every spawn but the first, decisions pause for c_SpawnFreezTime seconds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;

/// <summary>
/// Awake fetches the PlayerController with GetComponent and subscribes to its spawn event, so the
/// attribute makes sure that component is present.
/// </summary>
[RequireComponent(typeof(PlayerController))]
public class AIInputDriver : BaseInputDriver
{
    /// <summary>
    /// Moving method. MinMax is our implementation of minimax algorithm without any consideration of player speed and the flicker of other player.
    /// </summary>
    public enum MovingMethod
    {
        Random,
        StupidGreedy,
        MinMax,
        Command
    }
    /// <summary>
    /// AI's moving algorithm.
    /// </summary>
    [Header("AI Settings")]
    [SerializeField]
    public MovingMethod movingMethod;

    /// <summary>
    /// When true, greedy moves and this AI's own simulated moves in MinMax only enter grids whose
    /// GridGroup equals ExistedGroup; simulated opponent moves ignore it.
    /// </summary>
    [SerializeField]
    private bool limitedArea;

    /// <summary>
    /// Group that limitedArea checks against; AIManager.Init assigns it from the AISettings entry
    /// at the same index as this AI player when that list is not empty.
    /// </summary>
    public int ExistedGroup;

    /// <summary>
    /// The AI manager which handles the AI input drivers of the current match.
    /// </summary>
    public AIManager Manager
    {
        get
        {
            return m_Manager;
        }
    }

    /// <summary>
    /// Flat list of map cells; every index in this class is computed as x * grids_y + y, so on a
    /// map with grids_y of 8 cell (2, 3) sits at 2 * 8 + 3 = 19.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<GridBase> grids;
    private int grids_x;
    private int grids_y;
    /// <summary>
    /// Larger of the two map dimensions; it bounds the distance the greedy search scans.
    /// </summary>
    private int mapsize;
    private MapData mapData;
    private GameState gameState;
    private List<Direction> cmdList;
    private int currStep;
    /// <summary>
    /// Pending move as 'W', 'A', 'S', 'D' or 'X', where 'X' means nothing to do.
    /// </summary>
    private char currMove = 'X';
    /// <summary>
    /// Ordered like Direction, so (int)someDirection indexes the matching letter; index 4 is 'X'.
    /// </summary>
    private char[] direction = { 'W', 'A', 'S', 'D', 'X' };
    /// <summary>
    /// Most teleports one simulated branch may take; GetRecursiveScore compares gameState.teleCount
    /// against it.
    /// </summary>
    private const int c_PortalThreshold = 1;
    /// <summary>
    /// How many portal exits GetRecursiveScore samples and averages when a simulated move lands on
    /// a portal.
    /// </summary>
    private const int c_TeleportLimit = 1;
    /// <summary>
    /// W, A, S, D order puts opposites two apart, so (d + 2) % 4 gives the reverse: W (0) to S (2),
    /// A (1) to D (3). In the search 0 means x + 1, 1 means y - 1, 2 means x - 1, 3 means y + 1 and
    /// 4 means staying put.
    /// </summary>
    private enum Direction { W, A, S, D, X }
    /// <summary>
    /// Last direction MinMaxMoving returned while the controller reported status 4; only that path
    /// reads or writes it.
    /// </summary>
    private Direction lastMove = Direction.X;
    private int lastCorrectMove = 4;// X
    private AIManager m_Manager;
    /// <summary>
    /// 5/6 of a second; with a timestep of 1/60, DecideMove skips 50 calls after a respawn.
    /// </summary>
    private const float c_SpawnFreezTime = 5.0f / 6.0f;
    private float m_SpawnFreezeTimer;

    // Awake is called when the script instance is being loaded.
    void Awake()
    {
        m_Controller = GetComponent<PlayerController>();

        m_Controller.OnPlayerSpawn += handleOnSpawnPlayer;
    }

    /// <summary>
    /// Handles the on spawn player.
    /// </summary>
    /// <param name="isInitialSpawn">If set to <c>true</c> is initial spawn.</param>
    /// <param name="newPos">New position.</param>
    private void handleOnSpawnPlayer(bool isInitialSpawn, Vector2Int newPos)
    {
        // The first spawn starts without the freeze; later spawns reset the countdown that
        // DecideMove consumes.
        if (!isInitialSpawn)
        {
            m_SpawnFreezeTimer = c_SpawnFreezTime;
        }
    }

    /// <summary>
    /// Initializes AI.
    /// </summary>
    /// <param name="aiMgr">The manager of the AI input drivers.</param>
    public void Init(AIManager aiMgr)
    {
        m_Manager = aiMgr;
        grids = MapManager.Instance.Grids;
        grids_x = MapManager.GetMapX();
        grids_y = MapManager.GetMapY();
        mapsize = Mathf.Max(grids_x, grids_y);

        if (movingMethod == MovingMethod.MinMax)
        {
            mapData = new MapData();
            // Depth counts only this AI's moves because opponents recurse at the same depth: 3
            // means three own moves, with the other players' moves simulated after the first two,
            // while the call after the third returns its score at once.
            mapData.maxSearchLevel = 3;
            mapData.playerNum = MapManager.GetPlayers().Count;
            // The order of this list fixes the index used for playerPosition and for the
            // currentPlayer argument in the search.
            mapData.playerId = MatchManager.Instance.GetInGamePlayerMatchSettingsList().Select(x => x.Identity).ToList();

            gameState = new GameState();
            gameState.playerPosition = new List<Vector2Int>();
            for (int i = 0; i < mapData.playerNum; ++i)
            {
                gameState.playerPosition.Add(MapManager.GetPlayer(mapData.playerId[i]).Position);
            }

            gameState.gridOwner = new List<int>();
            for (int i = 0; i < grids.Count; ++i)
            {
                // Owner copies line up with grids by index, so the search can mark and restore
                // ownership without touching the real map.
                gameState.gridOwner.Add(grids[i].Owner);
            }
        }

        IsInitialized = true;
    }

    /// <summary>
    /// Parses comma-separated tokens; only exact "W", "A", "S" or "D" give a direction and anything
    /// else, such as "" or " W", becomes X, so "W,,D" yields W, X, D. CommandMoving advances before
    /// reading, so initialStep is the step before the first one played: "W,A,S" with 0 plays A, S,
    /// W, A and so on.
    /// </summary>
    public void SetCmdList(string cmdstring, int initialStep)
    {
        cmdList = new List<Direction>();
        var cmds = cmdstring.Split(',');
        for (int i = 0; i < cmds.Length; ++i)
        {
            Direction dir = Direction.X;
            if (cmds[i] == "W")
                dir = Direction.W;
            else if (cmds[i] == "A")
                dir = Direction.A;
            else if (cmds[i] == "S")
                dir = Direction.S;
            else if (cmds[i] == "D")
                dir = Direction.D;
            cmdList.Add(dir);
        }
        currStep = initialStep;
    }

    /// <summary>
    /// Get AI's moving output.
    /// </summary>
    public override Vector2Int GetInputDirection()
    {
        // Each call runs a decision first, using the fixed unscaled step as the elapsed time for
        // the spawn freeze.
        DecideMove(GameCore.fixedUnscaledDeltaTime);

        int xDir = 0, yDir = 0;
        // W and S move along x, D and A along y, the same offsets the alpha-beta search applies.
        if (currMove == 'W')
            xDir = 1;
        else if (currMove == 'S')
            xDir = -1;

        if (currMove == 'D')
            yDir = 1;
        else if (currMove == 'A')
            yDir = -1;

        Vector2Int ret = new Vector2Int(xDir, yDir);
        // Clearing after a nonzero result hands each decided move out only once.
        if (ret != Vector2Int.zero) currMove = 'X';
        return ret;
    }

    /// <summary>
    /// Updates the AI.
    /// </summary>
    /// <param name="timeStep">Fixed time step, should be same with the time interval between
    /// calling Update ofAIInputDriver, and FixedUpdate of ComplicatedPlayerPhsyicalControl.</param>
    public void _Update(float timeStep)
    {
        // Same mapping as GetInputDirection, but the move goes straight to the controller;
        // AIManager._Decide calls DecideMove and then this for each driver.
        int xDir = 0, yDir = 0;
        if (currMove == 'W')
            xDir = 1;
        else if (currMove == 'S')
            xDir = -1;

        if (currMove == 'D')
            yDir = 1;
        else if (currMove == 'A')
            yDir = -1;

        Vector2Int ret = new Vector2Int(xDir, yDir);
        if (ret != Vector2Int.zero)
        {
            m_Controller.Move(ret);
            currMove = 'X';
        }
    }

    /// <summary>
    /// Let AI decides how to move.
    /// </summary>
    public void DecideMove(float timestep)
    {
        if (m_SpawnFreezeTimer > 0)
        {
            m_SpawnFreezeTimer -= timestep;
            return;
        }

        // No new decision while the controller is mid-move; currMove keeps its value until it is
        // consumed.
        if (m_Controller.IsMoving) return;

        // Decide move decisions according to the moving method you set.
        switch (movingMethod)
        {
            case MovingMethod.Random: currMove = RandomMoving(); break;
            case MovingMethod.StupidGreedy: currMove = StupidGreedyMoving(); break;
            case MovingMethod.MinMax: currMove = MinMaxMoving(); break;
            case MovingMethod.Command: currMove = CommandMoving(); break;
            default: currMove = RandomMoving(); break;
        }
    }

    /// <summary>
    /// Decides the AI's next moving direction randomly.
    /// </summary>
    protected char RandomMoving()
    {
        // Range(0, 100) gives 0 to 99, and each remainder 0 to 3 occurs 25 times, so the four
        // directions are equally likely and 'X' is never chosen.
        int move = Random.Range(0, 100) % 4;
        return direction[move];
    }

    /// <summary>
    /// Decides the AI's next moving direction based
    /// on the direction will get the most near grids it can reach.
    /// </summary>
    protected char StupidGreedyMoving()
    {
        var dir = 'X';

        // Scans outward by Manhattan distance d from 1 to mapsize - 1, so the nearest claimable
        // grid decides the step.
        for (int d = 1; d < mapsize; ++d)
        {
            // (x, y) walks one quarter of the diamond at distance d; the four cases rotate it by
            // 90 degrees to cover the rest, starting from a random rotation so equal distances
            // don't always favor one side.
            for (int x = 0, y = d; x < d; ++x, --y)
            {
                int count = UnityEngine.Random.Range(0, 4);
                for (int i = 0; i <= 3; i++)
                {
                    switch (count)
                    {
                        case 0:
                            // Each case steps along whichever offset component is larger in size,
                            // taking the second letter when they are equal; for d = 1, x = 0, y =
                            // 1, case 0 checks offset (0, 1) and picks D.
                            if (UnownedGrid(x, y)) dir = x > y ? 'W' : 'D';
                            break;
                        case 1:
                            if (UnownedGrid(y, -x)) dir = x > y ? 'A' : 'W';
                            break;
                        case 2:
                            if (UnownedGrid(-x, -y)) dir = x > y ? 'S' : 'A';
                            break;
                        case 3:
                            if (UnownedGrid(-y, x)) dir = x > y ? 'D' : 'S';
                            break;
                        default:
                            break;
                    }

                    if (dir != 'X')
                    {
                        int move_x = 0, move_y = 0;
                        if (dir == 'W')
                            move_x = 1;
                        if (dir == 'S')
                            move_x = -1;
                        if (dir == 'A')
                            move_y = -1;
                        if (dir == 'D')
                            move_y = 1;

                        // The first step must land on an unoccupied, enterable cell, and in the
                        // allowed group when limitedArea is set; this check uses the flat index
                        // alone.
                        int index = (m_Controller.Position.x + move_x) * grids_y + m_Controller.Position.y + move_y;

                        if (index < grids.Count && index >= 0 && grids[index].PlayerOccupier == -1 && grids[index].IsEnterable)
                        {
                            if (!limitedArea || grids[index].GridGroup == ExistedGroup)
                                return dir;
                        }
                    }
                    count = (count + 1) % 4;
                }
            }
        }

        // 'X' when no claimable grid was found within range.
        return 'X';
    }

    /// <summary>
    /// Decides the AI's next moving direction based
    /// on the minimax algorithm.
    /// </summary>
    protected char MinMaxMoving()
    {
        Direction bestMove = Direction.X;

        // Refresh the copies from the live map so the search starts from current ownership and
        // positions.
        for (int i = 0; i < grids.Count; ++i)
        {
            gameState.gridOwner[i] = grids[i].Owner;
        }

        for (int i = 0; i < mapData.playerNum; ++i)
        {
            gameState.playerPosition[i] = MapManager.GetPlayer(mapData.playerId[i]).Position;
        }

        gameState.teleCount = 0;

        int index = 0;
        // Find this AI's slot in playerId, which is the currentPlayer the search starts from.
        for (; index < mapData.playerId.Count; index++)
        {
            if (mapData.playerId[index] == m_Controller.Identity)
                break;
        }

        // Root call with score 0 and the int limits as open alpha and beta bounds.
        AlphaBetaPruning(ref bestMove, 0, mapData.maxSearchLevel, int.MinValue, int.MaxValue, index);

        // While the controller reports status 4, the chosen step may be swapped for its reverse:
        // if the previous step here was already the reverse it is kept, otherwise a differing
        // previous step gives a 50% swap; for example best W after last S returns S.
        if (m_Controller.GetCurrentStatusID() == 4)
        {
            if (bestMove == Direction.X)
            {
                lastCorrectMove = (int)bestMove;
            }
            else
            {
                int p = UnityEngine.Random.Range(0, 100);
                lastCorrectMove = ((int)bestMove + 2) % 4;
                if ((lastMove != bestMove && p < 50) || (int)lastMove == lastCorrectMove)
                    bestMove = (Direction)lastCorrectMove;
            }
            lastMove = bestMove;
        }

        return direction[(int)bestMove];
    }
    /// <summary>
    /// Decides the AI's next moving direction based
    /// on the given command.
    /// </summary>
    protected char CommandMoving()
    {
        // A currStep not below the list count returns 'X'.
        if (currStep < cmdList.Count)
        {
            // The modulo wraps the step back to 0, so the command list loops.
            currStep = (currStep + 1) % cmdList.Count;
            return direction[(int)cmdList[currStep]];
        }
        return 'X';
    }

    /// Used in StupidGreedyMoving.
    /// Determines whether the grid(i, j) can be occupied by the player.
    private bool UnownedGrid(int i, int j)
    {
        // (i, j) is an offset from the controller's position; the bounds test rejects cells off
        // the map before the index is used.
        int index = (i + m_Controller.Position.x) * grids_y + j + m_Controller.Position.y;
        if (i + m_Controller.Position.x < 0 ||
            j + m_Controller.Position.y < 0 ||
            i + m_Controller.Position.x >= grids_x ||
            j + m_Controller.Position.y >= grids_y)
            return false;

        if (index < grids.Count)
        {
            // Claimable means owned by another identity, not occupied, ownable and enterable.
            if (index >= 0)
                if (grids[index].Owner != m_Controller.Identity && grids[index].PlayerOccupier == -1 && grids[index].IsOwnable && grids[index].IsEnterable)
                    return true;
        }
        return false;
    }

    /// Main calculation part of AI's minimax algorithm.
    private float AlphaBetaPruning(ref Direction bestMove, float score, int depth, float alpha, float beta, int currentPlayer)
    {
        // Depth 0 ends the search and returns the score gathered along this path.
        if (depth == 0)
        {
            return score;
        }

        // This AI maximizes; every other player minimizes.
        if (mapData.playerId[currentPlayer] == m_Controller.Identity)
        {
            // Trying the five moves from a random start breaks ties at random, since only a
            // strictly better score replaces the best move.
            int randIndex = UnityEngine.Random.Range(0, 5);
            for (int m_i = 0; m_i < 5; ++m_i)
            {
                int i = (randIndex + m_i) % 5;

                Vector2Int originalPosition = gameState.playerPosition[currentPlayer];
                Vector2Int next = originalPosition;
                if (i == 0) next.x += 1;
                if (i == 2) next.x -= 1;
                if (i == 1) next.y -= 1;
                if (i == 3) next.y += 1;
                gameState.playerPosition[currentPlayer] = next;
                float myScore = score;
                // Off-map or blocked cells are skipped after restoring the position, so the next
                // move starts from the same place.
                if (gameState.playerPosition[currentPlayer].x < 0 || gameState.playerPosition[currentPlayer].y < 0 ||
                    gameState.playerPosition[currentPlayer].x >= grids_x || gameState.playerPosition[currentPlayer].y >= grids_y)
                {
                    gameState.playerPosition[currentPlayer] = originalPosition;
                    continue;
                }

                int index = gameState.playerPosition[currentPlayer].x * grids_y + gameState.playerPosition[currentPlayer].y;

                if (!grids[index].IsEnterable || (limitedArea && grids[index].GridGroup != ExistedGroup))
                {
                    gameState.playerPosition[currentPlayer] = originalPosition;
                    continue;
                }

                // Saved so the capture below can be undone after the subtree is searched.
                int preOwnerIndex = gameState.gridOwner[index];
                // Gains scale with depth, which is highest at the root, so earlier captures weigh
                // more: with maxSearchLevel 3 an ordinary grid is worth 1.3 on the first move and
                // 1.1 on the third.
                if (grids[index].IsOwnable && gameState.gridOwner[index] != m_Controller.Identity)
                {
                    GridBase grid = grids[index];

                    if (grid.TypeName == "master") {
                        MasterController mc = grid.GetComponent<MasterController>();
                        // A master's value grows with its slave count and its charge ratio.
                        myScore += (mc.Slaves.Count * 0.5f * depth + mc.Charge / mc.FullCharge);

                    } else if (grid.TypeName == "spike") {
                        SpikeController spc = grids[index].GetComponent<SpikeController>();
                        // The time per cell, the reciprocal of PhysicalSpeed, times the own moves
                        // already simulated gives the time at which the spike is tested; at speed
                        // 4 with depth 2 of 3 that is 0.25.
                        float timeToReach = 1.0f / m_Controller.PhysicalSpeed;
                        float distanceToReach = (mapData.maxSearchLevel - depth) * timeToReach; 
                        if (spc.IsDangerousAfter(distanceToReach)) {
                            myScore -= (1.0f + 3.0f * depth * depth);

                        } else {
                            myScore += (1.0f + depth * 0.1f);
                        }

                    } else if (grid.TypeName != "counter" && grid.TypeName != "slave") {
                        // Counter and slave grids add nothing but are still marked as owned below.
                        myScore += (1.0f + depth * 0.1f);
                    }

                    // Marked in the copy so deeper levels don't count the same grid twice.
                    gameState.gridOwner[index] = m_Controller.Identity;
                }
                if (grids[index].HasItem)
                    myScore += (1.0f + depth * 0.2f);

                // Occupancy comes from the live map, not the simulated positions; a
                // higher-priority occupant adds score, an equal or lower one subtracts.
                int playerIndex = grids[index].PlayerOccupier;
                if (playerIndex != -1 && playerIndex != m_Controller.Identity)
                {
                    if (MapManager.GetPlayer(playerIndex).Priority > m_Controller.Priority)
                    {
                        myScore += (1.0f + depth * depth * 0.5f);
                    }
                    else
                    {
                        myScore -= (1.0f + depth * 0.5f);
                    }
                }

                // A visible ghost on the simulated cell costs 1 + 4 * depth², which is 37 at depth
                // 3.
                mapData.ghost = MapManager.GetGhosts();
                if (mapData.ghost != null) {
                    for (int j = 0; j < mapData.ghost.Length; j++)
                    {
                        if (mapData.ghost[j].IsShownUp() && mapData.ghost[j].Position== gameState.playerPosition[currentPlayer])
                        {
                            myScore -= (1.0f + 4.0f * depth * depth);
                        }
                    }
                }

                // The same player index goes in; GetRecursiveScore handles a portal landing and
                // then passes the turn to the next player with depth already reduced.
                float tempScore = GetRecursiveScore(ref bestMove, myScore, depth - 1, alpha, beta, (currentPlayer % mapData.playerNum), index, myScore, originalPosition);

                if (alpha < tempScore)
                {
                    alpha = tempScore;
                    // bestMove is shared by reference with every recursion level; only the root sets it.
                    if (depth == mapData.maxSearchLevel)
                        bestMove = (Direction)i;
                }
                // Both changes are undone before the next move so sibling branches see the same
                // state.
                gameState.playerPosition[currentPlayer] = originalPosition;
                gameState.gridOwner[index] = preOwnerIndex;
                // Cut-off: the minimizing caller already holds a result at most beta, so the
                // remaining moves can't change it.
                if (beta <= alpha)
                    break;
            }
            // If every move was skipped, the incoming alpha comes back unchanged.
            return alpha;
        }
        else
        {
            int randIndex = UnityEngine.Random.Range(0, 5);
            for (int m_i = 0; m_i < 5; ++m_i)
            {
                int i = (randIndex + m_i) % 5;

                Vector2Int originalPosition = gameState.playerPosition[currentPlayer];
                Vector2Int next = originalPosition;
                if (i == 0) next.x += 1;
                if (i == 2) next.x -= 1;
                if (i == 1) next.y -= 1;
                if (i == 3) next.y += 1;
                gameState.playerPosition[currentPlayer] = next;
                float myScore = score;
                if (gameState.playerPosition[currentPlayer].x < 0 || gameState.playerPosition[currentPlayer].y < 0 ||
                    gameState.playerPosition[currentPlayer].x >= grids_x || gameState.playerPosition[currentPlayer].y >= grids_y)
                {
                    gameState.playerPosition[currentPlayer] = originalPosition;
                    continue;
                }

                int index = gameState.playerPosition[currentPlayer].x * grids_y + gameState.playerPosition[currentPlayer].y;

                if (!grids[index].IsEnterable)
                {
                    gameState.playerPosition[currentPlayer] = originalPosition;
                    continue;
                }

                int preOwnerIndex = gameState.gridOwner[index];
                if (grids[index].IsOwnable && gameState.gridOwner[index] != mapData.playerId[currentPlayer])
                {

                    gameState.gridOwner[index] = mapData.playerId[currentPlayer];
                    if (gameState.gridOwner[index] == m_Controller.Identity)
                        myScore -= (1.0f + depth * 0.1f);
                }
                // An item taken by an opponent lowers the score by 1 + 0.2 * depth.
                if (grids[index].HasItem)
                    myScore -= (1.0f + depth * 0.2f);

                int playerIndex = grids[index].PlayerOccupier;

                // Opponents recurse at the same depth, so a full round of replies fits inside one
                // own move, and no portal handling is applied to them.
                float tempScore = AlphaBetaPruning(ref bestMove, myScore, depth, alpha, beta, (currentPlayer + 1) % mapData.playerNum);
                // Each opponent keeps the lowest score, the worst case for this AI.
                if (beta > tempScore)
                {
                    beta = tempScore;
                    if (depth == mapData.maxSearchLevel)
                        bestMove = (Direction)i;
                }

                gameState.playerPosition[currentPlayer] = originalPosition;
                gameState.gridOwner[index] = preOwnerIndex;
                if (beta <= alpha)
                {
                    break;
                }
            }
            return beta;
        }
    }

    /// Recursive calculation for minimax algorithm.
    private float GetRecursiveScore(ref Direction bestMove, float score, int depth, float alpha, float beta, int currentPlayer, int positionIndex, float tempScore, Vector2Int tempPosition)
    {
        float teleportScoreSum;

        // Only a portal cell that is not an exit, is available, and is reached with no teleport
        // yet taken on this path starts a teleport; a threshold of 1 blocks chained teleports.
        PortalController portal = grids[positionIndex].GetComponent<PortalController>();

        // Execute all possible teleportation if teleCount is under the teleCounter threshold (defined in AIInputDriver.cs).
        if (portal != null && portal.Type != PortalController.TeleportType.EXIT && portal.IsAvailable && gameState.teleCount < c_PortalThreshold)
        {
            gameState.teleCount++;

            float sum = 0;

            ReadOnlyCollection<PortalController> targetList = portal.GetAllPossibleExits();
            ReadOnlyCollection<bool> availTable = portal.GetAvailableExitsTable();

            // Randomly choose a certain number of available teleport target
            List<PortalController> finalTargetList = new List<PortalController>(c_TeleportLimit);

            if (targetList.Count > 0)
            {
                int count = 0;
                // Draws random exits until c_TeleportLimit slots are filled; a slot is given up
                // after four draws in a row hit an unavailable exit.
                for (int i = 0; i < c_TeleportLimit;)
                {
                    int index = Random.Range(0, targetList.Count);
                    if (availTable[index])
                    {
                        finalTargetList.Add(targetList[index]);
                        i++;
                        count = 0;
                    }
                    else
                    {
                        if (count >= 3)
                        {
                            i++;
                            count = 0;
                        }
                        else
                            count++;
                    }
                }
            }

            for (int i = 0; i < finalTargetList.Count; i++)
            {
                int preOwnerIndex = gameState.gridOwner[positionIndex];
                // The player is placed on the exit's grid and the next player moves; the results
                // for the sampled exits are averaged.
                gameState.playerPosition[currentPlayer] = finalTargetList[i].Grid.Position;
                sum += AlphaBetaPruning(ref bestMove, tempScore, depth, alpha, beta, ((currentPlayer + 1) % mapData.playerNum));
                // Restores the position from before the move, not the portal cell; the caller
                // restores it as well.
                gameState.playerPosition[currentPlayer] = tempPosition;
                gameState.gridOwner[positionIndex] = preOwnerIndex;
            }
            teleportScoreSum = sum / finalTargetList.Count;
            gameState.teleCount--;
        }
        else
        {
            // Without a teleport the turn passes straight to the next player.
            teleportScoreSum = AlphaBetaPruning(ref bestMove, tempScore, depth, alpha, beta, ((currentPlayer + 1) % mapData.playerNum));
        }
        return teleportScoreSum;
    }

    /// Store all map-related information.
    private class MapData
    {
        public int playerNum;
        public List<int> playerId;
        public int maxSearchLevel;
        /// <summary>
        /// Refreshed from MapManager.GetGhosts on each simulated own move.
        /// </summary>
        public Ghost[] ghost;
    }

    /// Stroe the state variables that are used in DFS recursions related to simulating 
    /// a location after a player's move happens.
    private class GameState
    {
        public List<int> gridOwner;
        public List<Vector2Int> playerPosition;
        /// <summary>
        /// Teleports taken on the current search path, raised before and lowered after each
        /// portal's subtree.
        /// </summary>
        public int teleCount;
    }
}
