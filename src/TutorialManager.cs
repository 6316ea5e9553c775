/*
 * Runs a tutorial scene in two phases. During Intro it advances the grid intro; when that
 * completes it wires grid events, sets up input, players and AI, spawns the main player and
 * switches to Play. In Play it feeds buffered input, lets the AI decide in stages that have
 * opponents, updates the map and players, and checks the level-0 objectives. Stages advance
 * through grid events: when player 0 occupies a grid, CurrentLevel becomes that grid's group,
 * which swaps hint labels and spawns opponents. Bridges open per group once their objective fires,
 * and the final trigger group loads the title scene.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using UnityEngine;

using Rewired;

public class TutorialManager : GameUpdater
{
    /// <summary>
    /// All three tutorial levels in one sequence: level 0 spans 0–5, level 1 spans 6–13 and level 2
    /// spans 14–20. Within a level, a grid's group number is the offset from that level's first
    /// stage.
    /// </summary>
    public enum TutorialLevel
    {
        Move,
        NumberOnHead,
        Own,
        Kill,
        Pass,
        Leave,
        Move1,
        Spike,
        SpeedUp,
        Master,
        Collapse,
        Teleport,
        TeleportDirection,
        Leave1,
        Move2,
        ItemSpeed,
        ItemStar,
        ItemSlow,
        ItemConfuse,
        ItemBomb,
        Leave2,
    }
    /// <summary>
    /// Offset of each level's first stage, indexed by GetLevel(). Adding the local grid group gives
    /// the global stage; for example, level 2 with group 3 gives 14 + 3 = 17, which is ItemSlow.
    /// </summary>
    private int[] _StartLevel = {
            (int)TutorialLevel.Move,
            (int)TutorialLevel.Move1,
            (int)TutorialLevel.Move2};

    [Serializable]
    public enum State
    {
        init,
        play
    }

    [Header("Manager Reference")]
    [SerializeField]
    private MapManager mapManager;
    [SerializeField]
    private PlayerManager playerManager;
    [SerializeField]
    private AIManager aiManager;
    [SerializeField]
    private CameraAdapter cameraAdapter;
    [SerializeField]
    private GridIntro gridIntro;
    [SerializeField]
    private TutorialItemSpawner tutorialItemSpawner;

    [Header("Prefab")]
    [SerializeField]
    private Transform m_TargetLabelPrefab;

    [Header("Tutorial Label GameObjects")]

    private List<TargetPositionLabel> m_TargetLabels;
    /// <summary>
    /// Target label grid positions for each level, indexed by GetLevel(). Level 2 has none.
    /// </summary>
    private List<Vector2Int>[] Level_TargetLabelPositions = new List<Vector2Int>[]
        {
            new List<Vector2Int>()
            {
                new Vector2Int(2, 6),
            },
            new List<Vector2Int>()
            {
                new Vector2Int(2, 8),
                new Vector2Int(2, 20)
            },
            new List<Vector2Int>()
            {

            }
        };
    private List<Vector2Int> m_TargetLabelPositions = new List<Vector2Int>();

    /// <summary>
    /// Local grid group of the main player's current stage. It starts at Move (0), so the setter's
    /// equality check ignores a first entry into group 0.
    /// </summary>
    TutorialLevel currentLevel;
    /// <summary>
    /// On a new group, the setter detaches the previous group's grid hint, attaches the new one,
    /// then spawns the opponent tied to the resulting global stage. spawnPlayer skips players that
    /// have already spawned, so re-entering a stage spawns no one twice.
    /// </summary>
    TutorialLevel CurrentLevel
    {
        set
        {
            if (value == currentLevel) return;
            // In level 2, groups of 7 and above are ignored, so those grids leave the stage and
            // the hint labels unchanged.
            if (GetLevel() == 2 && value >= TutorialLevel.Spike) return;

            TutorialLevel prev = currentLevel;
            currentLevel = value;

            // Move is 0, so the global stage is the start offset plus the local group. Level 0
            // with group 3 gives Kill; level 1 with group 3 gives 6 + 3 = 9, which is Master.
            TutorialLevel lvl = TutorialLevel.Move + _StartLevel[GetLevel()] + (int)currentLevel;
            TutorialUIManager.DetachGridLabel((int)prev);
            TutorialUIManager.AttachGridLabel((int)currentLevel);

            if (lvl == TutorialLevel.Kill)
            {
                // The spawn group is set before spawnPlayer because spawning reads InitSpawnGroup.
                // AI driver 0 is then pointed at the same group 3.
                playerManager.Players[1].InitSpawnGroup = 3;
                spawnPlayer(1);

                aiManager.AIDrivers[0].ExistedGroup = 3;
            }
            else if (lvl == TutorialLevel.ItemStar)
            {
                spawnPlayer(1);
            }
            else if (lvl == TutorialLevel.ItemSlow)
            {
                spawnPlayer(2);
            }
            else if(lvl == TutorialLevel.ItemConfuse)
            {
                spawnPlayer(3);
            }
            else if(lvl == TutorialLevel.ItemBomb)
            {
                spawnPlayer(4);
            }
        }
    }

    /// <summary>
    /// Values from the previous Play frame. The objective checks compare current stats against
    /// these, so they react only on the frame a value changes.
    /// </summary>
    private int m_PreviousKillCount;
    private int m_PreviousDeathCount;
    private int m_PreviousGrids;
    private Vector2Int m_PreviousPosition;

    private List<bool> playerSpawned;
    /// <summary>
    /// Must return 0 to 2, because it indexes _StartLevel, Level_TargetLabelPositions and the UI's
    /// text key lists, which each have three entries.
    /// </summary>
    public int GetLevel()
    {
        return TutorialMatch.Ins.TutorialLevel;
    }

    protected override void onAwake()
    {
        // Joins one match player per AI setting, with IDs starting at 1 and leaving ID 0 to the
        // main player. Every player setting is then marked as in game.
        for (int i = 0; i < aiManager.AISettings.Count; i++)
        {
            MatchManager.Instance.JoinPlayer(i + 1, true);
        }

        foreach (PlayerMatchSettings pms in MatchManager.Instance.PlayerSettings)
        {
            pms.IsInGame = true;
        }
    }

    private bool m_LeaveTutorial = false;

    protected override void onStart()
    {
        int level = GetLevel();

        tutorialItemSpawner.SetLevel(level);
        // The map is initialized first because the grid lookups below need it.
        mapManager.Init();

        // Shares the table's list instead of copying it. Level 2's list is empty, so that level
        // creates no target labels.
        m_TargetLabelPositions = Level_TargetLabelPositions[level];

        // Chosen here so trigger grids can find their hint text once the intro ends and
        // OnAddGridHintLabel fires.
        TutorialUIManager.instance.SetTextKeyList(level);

        m_TargetLabels = new List<TargetPositionLabel>();
        for (int i = 0; i < m_TargetLabelPositions.Count; i++)
        {
            GridBase grid = MapManager.GetGrid(m_TargetLabelPositions[i]);
            Transform t = grid.transform;
            Transform l = Instantiate<Transform>(m_TargetLabelPrefab, t);
            m_TargetLabels.Add(l.GetComponent<TargetPositionLabel>());

            // The label just added sits at index i, so each target grid notifies its own label
            // when its occupier changes.
            grid.OnPlayerOccupierChanged += m_TargetLabels[i].OnTouched;
        }

        cameraInit();

        gridIntro.Init(MapManager.Instance.Grids, MapManager.GetMapX(), MapManager.GetMapY());

        AudioManager.PlayTutorialMusic(-1);

        GameState = InGameState.Intro;
    }
    
    /// <summary>
    /// While in Intro, this returns each frame until the grid intro completes, then runs the
    /// one-time setup below; every later frame goes through the Play branch.
    /// </summary>
    protected override void onUpdate(float timeStep)
    {
        if (GameState == InGameState.Intro)
        {
            gridIntro._Update(timeStep);

            if (gridIntro.IsComplete)
            {
                // Grid events are wired only here, so stage tracking and bridge objectives begin
                // with play.
                initTutorialGridEvents();
                InputBufferMgr.Ins.Init();
                InputBufferMgr.Ins.Clear();
                playerManager.Init(1);

                aiManager.Init();

                // spawnPlayer indexes this list by player ID, so it is filled with one entry per
                // player before the main player spawns.
                playerSpawned = new List<bool>();
                playerManager.Players[0].InitSpawnGroup = 0;

                // Driver 0 keeps its moving method. The others follow fixed command lists chosen
                // by their group: 3 or 5 get the shorter list, 4 gets the longer one, and any
                // other group gets none.
                for (int i = 1; i < aiManager.AIDrivers.Count; i++)
                {
                    aiManager.AIDrivers[i].movingMethod = AIInputDriver.MovingMethod.Command;

                    int g = aiManager.AIDrivers[i].ExistedGroup;
                    if (g == 3 || g == 5)
                    {
                        aiManager.AIDrivers[i].SetCmdList("D,D,D,D,D,D,A,A,A,A,A,A", -1);
                    }
                    else if (g == 4)
                    {
                        aiManager.AIDrivers[i].SetCmdList("D,D,D,D,D,D,D,D,D,A,A,A,A,A,A,A,A,A", -1);
                    }
                }

                playerManager.Players[0].OnStatusChanged += handleOnMainPlayerStatusChange;
                playerManager.Players[0].OnCurrentLocationGridGroupChanged += handleOnMainPlayerGridGroupChanged;

                List<PlayerController> pcs = playerManager.Players;
                for (int i = 0; i < pcs.Count; i++)
                {
                    playerSpawned.Add(false);
                }
                // Only the main player spawns here; opponents spawn when the CurrentLevel setter
                // reaches their stage.
                spawnPlayer(0);

                m_MainPlayerStatsHolder = pcs[0].GetComponent<InGamePlayerStatsHolder>();

                List<GameObject> dummies = new List<GameObject>();
                dummies.Add(playerManager.Players[0].gameObject);

                // The camera switches from the intro's map dummies to following the main player.
                cameraAdapter.SetTargets(dummies);

                OnTutorialEnter();

                // Group 0's hint is attached by hand because CurrentLevel already equals Move, so
                // the setter would skip it.
                TutorialUIManager.AttachGridLabel(0);

                GameState = InGameState.Play;
            }
            else
            {
                return;
            }

        }
        else if (GameState == InGameState.Play)
        {
            PlayerController player1 = MapManager.GetPlayer(0);

            // Input is no longer read once finishTutorial has set m_LeaveTutorial.
            if(m_LeaveTutorial == false)
            {
                InputBufferMgr.Ins.DoGetDirecction();
                InputBufferMgr.Ins.DoOneAction();
            }

            // AI decisions run only in stages with opponents, each stage passing its own index
            // from 0 to 3.
            TutorialLevel lvl = TutorialLevel.Move + _StartLevel[GetLevel()] + (int)currentLevel;
            if (lvl == TutorialLevel.Kill)
            {
                aiManager._Decide(timeStep, 0);
            }
            else if (lvl == TutorialLevel.ItemSlow)
            {
                aiManager._Decide(timeStep, 1);
            }
            else if (lvl == TutorialLevel.ItemConfuse)
            {
                aiManager._Decide(timeStep, 2);
            }
            else if (lvl == TutorialLevel.ItemBomb)
            {
                aiManager._Decide(timeStep, 3);
            }

            mapManager._Update(timeStep);
            // Every player except the main one is held to its spawn group each frame before the
            // players update.
            for(int i=0; i<playerManager.Players.Count; i++)
            {
                if(playerManager.Players[i] != player1)
                {
                    playerManager.Players[i].CurrentLocationGridGroup = playerManager.Players[i].InitSpawnGroup;
                }
            }
            playerManager._Update(timeStep);

            // Level 0 objectives. In Own (group 2), bridge 2 opens on the frame the grid count
            // rises to exactly 10, for example from 9 to 10; a jump from 9 to 11 misses it. In
            // Kill (group 3), bridge 3 opens on the first frame the kill count rises.
            if (GetLevel() == 0)
            {
                if (currentLevel == TutorialLevel.Own)
                {
                    if (player1.GridCount == 10)
                    {
                        if (player1.GridCount > m_PreviousGrids)
                        {
                            appearBridge((int)currentLevel);
                        }
                    }
                }
                else if (currentLevel == TutorialLevel.Kill)
                {
                    if (m_MainPlayerStatsHolder.KillCount > m_PreviousKillCount)
                    {
                        appearBridge((int)currentLevel);
                    }
                }
            }

            // Snapshots are taken after the checks, so the next frame compares against this one.
            m_PreviousGrids = player1.GridCount;
            m_PreviousKillCount = m_MainPlayerStatsHolder.KillCount;
            m_PreviousDeathCount = m_MainPlayerStatsHolder.DeathCount;
            m_PreviousPosition = player1.Position;
        }
    }

    /// <summary>
    /// Attaches handlers to every grid and builds the bridge list. It reads m_TargetLabelPositions,
    /// so it must run after onStart.
    /// </summary>
    private void initTutorialGridEvents()
    {
        m_BridgeList = new List<Bridge>();

        foreach (GridBase grid in MapManager.Instance.Grids)
        {
            // Occupier 0 is the main player. Entering any grid sets the stage to that grid's group
            // and records the group on the player.
            grid.OnPlayerOccupierChanged += (prev, occupier) =>
                {
                    if (occupier == 0)
                    {
                        CurrentLevel = (TutorialLevel)grid.GridGroup;
                        MapManager.GetPlayer(0).CurrentLocationGridGroup = grid.GridGroup;
                    }
                };

            // Bridge grids are gathered into one Bridge per grid group, so appearBridge can raise
            // a whole group at once.
            if(grid.TypeName == "bridge")
            {
                BridgeController controller = grid.GetComponent<BridgeController>();

                bool isExistedBefore = false;
                for(int i=0; i<m_BridgeList.Count; i++)
                {
                    if (m_BridgeList[i].level == grid.GridGroup)
                    {
                        m_BridgeList[i].bridgeGrids.Add(controller);
                        isExistedBefore = true;
                        break;
                    }
                }
                if(isExistedBefore == false)
                {
                    Bridge b = new Bridge(controller.Grid.GridGroup);
                    b.bridgeGrids.Add(controller);
                    m_BridgeList.Add(b);
                }
            }
            else if(grid.TypeName == "spike")
            {
                SpikeController spike = grid.GetComponent<SpikeController>();
                // A spike killing the main player also sets the stage to that spike's group.
                spike.OnSpikeExecutePlayer += (killedPlayer) =>
                    {
                        if (killedPlayer == 0)
                        {
                            CurrentLevel = (TutorialLevel)grid.GridGroup;
                            MapManager.GetPlayer(0).CurrentLocationGridGroup = grid.GridGroup;
                        }
                    };
            }
            else if(grid.TypeName == "master")
            {
                // When the main player takes ownership of a master grid, bridge group 4 (Pass)
                // opens.
                grid.OnPlayerOwnerChanged += (prevOwner, owner) =>
                {
                    if(owner == 0) appearBridge((int)TutorialLevel.Pass);
                };
            }
            else if(grid.TypeName == "collapse")
            {
                // A collapse opens bridge group 5 (Leave).
                grid.GetComponent<CollapseController>().OnCollapse += () =>
                    {
                        appearBridge((int)TutorialLevel.Leave);
                    };
            }

            // Target grids open bridges on any occupier change, because these handlers ignore the
            // occupier; appearBridge still opens each group only once. Level 0 uses (2, 6) for
            // group 1. Level 1 uses (2, 8) for group 1 and (2, 20) for groups 2 and 3.
            int level = GetLevel();
            if (level == 0)
            {
                if (grid.Position == m_TargetLabelPositions[0])
                {
                    grid.OnPlayerOccupierChanged += (prev, occupier) =>
                        {
                            appearBridge((int)TutorialLevel.NumberOnHead);
                        };
                }
            }
            else if (level == 1)
            {
                if (grid.Position == m_TargetLabelPositions[0])
                {
                    grid.OnPlayerOccupierChanged += (prev, occupier) =>
                        {
                            appearBridge((int)TutorialLevel.NumberOnHead);
                        };

                }
                else if (grid.Position == m_TargetLabelPositions[1])
                {
                    grid.OnPlayerOccupierChanged += (prev, occupier) =>
                        {
                            appearBridge((int)TutorialLevel.Own);
                            appearBridge((int)TutorialLevel.Kill);
                        };
                }
            }

            // A TriggerId other than -1 marks a hint grid; the UI builds its label through
            // OnAddGridHintLabel.
            if (grid.TriggerId != -1)
            {
                OnAddGridHintLabel(grid);

                // && binds tighter than ||, so each line is one level/group pair naming that
                // level's final group. Occupying that group finishes the tutorial once, guarded by
                // m_LeaveTutorial.
                if (level == 0 && grid.GridGroup == 5
                    || level == 1 && grid.GridGroup == 7
                    || level == 2 && grid.GridGroup == 6)
                {
                    grid.OnPlayerOccupierChanged += (prev, occupier) =>
                    {
                        if(m_LeaveTutorial == false)
                        {
                            finishTutorial();
                        }
                    };
                }
            }
        }
        
    }

    /// <summary>
    /// One group of bridge grids. level holds the grid group number passed to appearBridge, and
    /// appeared blocks a second appearance.
    /// </summary>
    class Bridge
    {
        public int level = -1;
        public List<BridgeController> bridgeGrids = new List<BridgeController>();
        public bool appeared;

        public Bridge(int lvl)
        {
            level = lvl;
        }
    }
    List<Bridge> m_BridgeList;

    /// <summary>
    /// Finds the bridge for this group, makes each of its grids appear and plays the pass sound. A
    /// group with no bridges does nothing, and an already opened one returns at once.
    /// </summary>
    private void appearBridge(int level)
    {
        for (int i = 0; i < m_BridgeList.Count; i++)
        {
            if (m_BridgeList[i].level == level)
            {
                if (m_BridgeList[i].appeared)
                {
                    return;
                }
                for (int j = 0; j < m_BridgeList[i].bridgeGrids.Count; j++)
                {
                    m_BridgeList[i].bridgeGrids[j].Appear();
                }
                AudioManager.Play3dSoundAtCamera("TutorialPass");
                m_BridgeList[i].appeared = true;
            }
        }
    }

    private List<GameObject> m_CameraDummies = new List<GameObject>();

    /// <summary>
    /// Creates one dummy per non-empty group-0 grid, flattened to y = 0, so the camera frames the
    /// starting area during the intro.
    /// </summary>
    private void cameraInit()
    {
        foreach (GridBase grid in mapManager.Grids)
        {
            if (grid.GridGroup == 0 && grid.TypeName != "empty")
            {
                GameObject dummy = new GameObject("CameraDummy");
                Vector3 pos = grid.transform.position;
                pos.y = 0;
                dummy.transform.position = pos;
                m_CameraDummies.Add(dummy);
            }
        }
        cameraAdapter.SetTargets(m_CameraDummies);
    }

    /// <summary>
    /// Spawns a player at its InitSpawnGroup at most once, then raises OnPlayerSpawn so the UI can
    /// add its pointer and label.
    /// </summary>
    private void spawnPlayer(int playerID)
    {
        if (playerSpawned[playerID])
        {
            return;
        }

        playerSpawned[playerID] = true;
        playerManager.Players[playerID].Spawn(playerManager.Players[playerID].InitSpawnGroup, true, false);

        OnPlayerSpawn(playerManager.Players[playerID]);
    }

    private InGamePlayerStatsHolder m_MainPlayerStatsHolder;

    private void finishTutorial()
    {
        // Set first so the final trigger and the input reads in onUpdate stop while the title
        // scene loads.
        m_LeaveTutorial = true;
        AudioManager.Play2dSound("BackToMain0");
        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 1f);
        MatchManager.Instance.OneGameOver();
    }

    /// <summary>
    /// Identities 0 and 6 are ignored, and 3 shows an auto-hiding status hint on the main player;
    /// any other identity does nothing.
    /// </summary>
    private void handleOnMainPlayerStatusChange(Status oldStatus, Status status)
    {
        if(status.Identity == 0 || status.Identity == 6)
        {
            return;
        }
        else if(status.Identity == 3)
        {
            TutorialUIManager.AttachPlayerLabelWithAutoHide(0, "labelhint-status");
        }
    }

    /// <summary>
    /// Level 0 only: entering group 1 shows the number hint over the main player, and leaving group
    /// 1 hides it at speed 2.
    /// </summary>
    private void handleOnMainPlayerGridGroupChanged(int prev, int newGridGroup)
    {   
        if(GetLevel() == 0)
        {
            if (newGridGroup == (int)TutorialLevel.NumberOnHead)
            {
                TutorialUIManager.AttachPlayerLabel(0, "labelhint-number");
            }

            if (prev == (int)TutorialLevel.NumberOnHead)
            {
                TutorialUIManager.DetachPlayerLabel(0, 2f);
            }
        }
    }

    #region Events

    /// <summary>
    /// Default no-op delegates let these be invoked without null checks. TutorialUIManager
    /// subscribes to them in its Awake.
    /// </summary>
    public Action OnTutorialEnter = () => { };
    public Action<PlayerController> OnPlayerSpawn = (PlayerController a) => { };

    public Action<GridBase> OnAddGridHintLabel = (GridBase a) => { };

    #endregion
}
