/*
 * Builds a small grid level from text rows and loops three rolling cubes around its floor ring as
 * a pre-loading animation. OnEnable creates the grid cells and players and OnDisable destroys
 * them, so each enable starts fresh. _Update, driven by LoadingScreenUI.FixedUpdate, gives every
 * player its next scripted move at a fixed interval and advances the grid and player animations.
 * Players call the static Depart and Arrive, which reach the grid through the shared instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PreLoadMovieManager : MonoBehaviour
{
    [Header("Object References")]

    [SerializeField]
    private Transform m_FloorGridPrefab;

    [SerializeField]
    private Transform m_EmptyGridPrefab;

    [SerializeField]
    private Transform m_PlayerPrefab;

    // LoadingLevel
    private List<string> m_PreLoadingLevel = new List<string>(){
        "OOOOO",
        "OXXXO",
        "OXXXO",
        "OXXXO",
        "OOOOO"
    };

    private Vector3 m_LevelPosition = new Vector3(0, 0, 0);

    /// <summary>
    /// Spawn indices follow index = x * width + y on the 5 by 5 level, so 0, 9 and 22 are cells (0,
    /// 0), (1, 4) and (4, 2), all floor cells on the outer ring.
    /// </summary>
    private List<int> m_PlayerSpawnPositionIndexList = new List<int>() { 0, 9, 22 };
    /// <summary>
    /// Player 0 reaches (1, 4) after 5 moves and (4, 2) after 10, so offsets 5 and 10 place players
    /// 1 and 2 at matching points of the same 16-move loop.
    /// </summary>
    private List<int> m_PlayerActionOffsetList = new List<int>() { 0, 5, 10 };

    private enum PlayerAction
    {
        Up, Down, Right, Left
    }

    // player actions
    private List<PlayerAction> m_PlayerActionSequence = new List<PlayerAction>()
    {
        PlayerAction.Up, PlayerAction.Up, PlayerAction.Up, PlayerAction.Up, 
        PlayerAction.Right, PlayerAction.Right, PlayerAction.Right, PlayerAction.Right, 
        PlayerAction.Down, PlayerAction.Down, PlayerAction.Down, PlayerAction.Down, 
        PlayerAction.Left, PlayerAction.Left, PlayerAction.Left, PlayerAction.Left, 
    };

    /// <summary>
    /// Seconds between scripted moves; a roll at speed 3 takes about a third of a second, so it
    /// normally ends before the next move is given.
    /// </summary>
    private float m_NextActionInterval = 0.425f;

    private List<MoviePlayerController> m_Players;
    private List<GridBase> m_Grids;

    private int m_GridsX;
    private int m_GridsY;

    private bool m_MoviePlaying = false;
    private float m_Timer;

    public static PreLoadMovieManager instance;

    private void Awake()
    {
        // Keeps one instance; a later copy destroys its own GameObject.
        if (instance != null) {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this);
    }

    private void OnEnable()
    {
        m_Timer = 0.0f;
        
        generateLevel();

        int playerCount = m_PlayerSpawnPositionIndexList.Count;
        m_Players = new List<MoviePlayerController>();
        // One color index per player into GameConstant.ColorList.
        List<int> colorIndex = RandomExtension.GenerateRandomSequence(0, GameConstant.ColorList.Count, playerCount);
        for (int i = 0; i < playerCount; i++) {
            Transform o = Instantiate(m_PlayerPrefab);
            o.SetParent(transform);

            MoviePlayerController p = o.GetComponent<MoviePlayerController>();
            // Init runs before PlayerColor is set, because the color setter needs the renderer
            // that Init caches.
            p.Init(m_Grids[m_PlayerSpawnPositionIndexList[i]]);
            p.Identity = i;
            p.PlayerColor = GameConstant.ColorList[colorIndex[i]];
            m_Players.Add(p);
        }

        // Resets the offsets that playerStepFoward advanced during an earlier enable, so the movie
        // restarts from the same staggered state.
        m_PlayerActionOffsetList = new List<int>() { 0, 5, 10 };
    }

    private void OnDisable()
    {
        for (int i = 0; i < m_Grids.Count; i++) {
            Destroy(m_Grids[i].gameObject);
        }

        for (int i = 0; i < m_Players.Count; i++) {
            Destroy(m_Players[i].gameObject);
        }
    }

    public void _Update(float timeStep)
    {
        if (!gameObject.activeSelf) {
            return;
        }

        // player actions
        m_Timer += timeStep;
        if (m_Timer > m_NextActionInterval) {
            for (int i = 0; i < m_Players.Count; i++) {
                playerStepFoward(i);
            }

            // The timer resets to zero instead of subtracting the interval, so any overshoot past
            // the interval is dropped.
            m_Timer = 0.0f;
        }

        // update animations based on player action
        for (int i = 0; i < m_Grids.Count; i++) {
            m_Grids[i]._Update(timeStep);
        }

        for (int i = 0; i < m_Players.Count; i++) {
            m_Players[i]._Update(timeStep);
        }
    }

    public static bool Depart(Vector2Int pos, MoviePlayerController player)
    {
        if (pos.x < 0 || pos.y < 0 || pos.x >= instance.m_GridsX || pos.y >= instance.m_GridsY) {
            return false;
        }

        // Cells are stored in the order generateLevel creates them, x outer and y inner, so (x, y)
        // maps to x * m_GridsY + y.
        int index = pos.x * instance.m_GridsY + pos.y;
        if (!instance.m_Grids[index].IsEnterable) {
            return false;
        }

        // Frees the old cell and moves Position to the target before the roll starts; Arrive later
        // enters that same Position.
        instance.m_Grids[player.Position.x * instance.m_GridsY + player.Position.y].Leave(player.Identity);
        player.Position = pos;

        return true;
    }

    public static void Arrive(Vector2Int pos, MoviePlayerController player)
    {
        instance.m_Grids[pos.x * instance.m_GridsY + pos.y].Enter(player.Identity, true);
    }

    public static Color GetPlayerColor(int id)
    {
        // Identity equals the list index set in OnEnable, so id selects the matching player.
        return instance.m_Players[id].PlayerColor;
    }

    private void generateLevel()
    {
        m_GridsX = m_PreLoadingLevel.Count;
        // The width is read from the first row only.
        m_GridsY = m_PreLoadingLevel[0].Length;

        m_Grids = new List<GridBase>();

        for (int i = 0; i < m_GridsX; i++) {
            for (int j = 0; j < m_GridsY; j++) {
                char grid = m_PreLoadingLevel[i][j];

                Transform o = Instantiate((grid == 'O') ? m_FloorGridPrefab : m_EmptyGridPrefab);
                o.SetParent(transform);
                // Centers the level on this transform: for 5 rows the offset is (5 - 1) / 2 = 2,
                // so x runs from -2 to 2.
                o.position = new Vector3(i - (m_GridsX - 1) / 2.0f, 0, j - (m_GridsY - 1) / 2.0f) + m_LevelPosition + transform.position;
                GridBase g = o.GetComponent<GridBase>();
                g.Init("background", new Dictionary<string, int>(), new Vector2Int(i, j), -1, -1);

                // Only 'O' cells become enterable; any other character gives a non-enterable empty
                // cell.
                if (grid == 'O') {
                    g.IsEnterable = true;
                    g.IsOwnable = true;
                }

                m_Grids.Add(g);
            }
        }
    }

    private void playerStepFoward(int index)
    {
        int actionOffset = m_PlayerActionOffsetList[index];
        PlayerAction action = m_PlayerActionSequence[actionOffset];

        int x = 0;
        int y = 0;
        if (action == PlayerAction.Right) {
            x = 1;
        } else if (action == PlayerAction.Left) {
            x = -1;
        }
        
        // Up and Down change y, and Right and Left change x, so one pass of the 16 actions from
        // (0, 0) goes up to (0, 4), right to (4, 4), down to (4, 0) and left back.
        if (action == PlayerAction.Up) {
            y = 1;
        }else if (action == PlayerAction.Down) {
            y = -1;
        }

        Vector2Int dir = new Vector2Int(x, y);

        m_Players[index].Move(dir);
        // The offset advances even when Move rejects the step, for example while a roll is still
        // running.
        m_PlayerActionOffsetList[index]++;

        if (m_PlayerActionOffsetList[index] == m_PlayerActionSequence.Count) {
            m_PlayerActionOffsetList[index] = 0;
        }
    }
}
