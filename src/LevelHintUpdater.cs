/*
 * Runs a hint level as a live scene driven by the map, player and AI managers. Init assigns the
 * hint's level, joins AI players, initialises the managers, frames the camera on the map corners
 * and spawns players. UpdateAnim steps AI decisions, the map and the players on each call. Clean
 * undoes this by destroying the objects that were created.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelHintUpdater : BaseHintUpdater
{
    #region Variable
    #region Manager Refereces
    [Header("Manager Reference")]
    [SerializeField]
    private MapManager m_mapManager;
    [SerializeField]
    private PlayerManager m_playerManager;
    [SerializeField]
    private AIManager m_aiManager;
    [SerializeField]
    private CameraAdapter m_cameraAdapter;
    #endregion Manager References
    private List<GameObject> m_cornersCameraAdapterDummies =
        new List<GameObject>();
    private LevelHint m_hintInGame;
    #endregion

    public override void Init(Hint hint)
    {
        m_hintInGame = (hint as LevelHint);

        m_hintInGame.gameObject.SetActive(true);
        m_hintInGame.Init();

        // The level is assigned before any manager's Init call below.
        LoadHintLevel(m_hintInGame.HintLevelName);

        // AI players join at slots 1 to n, one per AI setting, leaving slot 0.
        for(int i=0;i< m_aiManager.AISettings.Count;i++)
            MatchManager.Instance.JoinPlayer(i + 1, true);
        foreach (var playerSetting in MatchManager.Instance.PlayerSettings)
        {
            playerSetting.IsInGame = true;
        }

        m_mapManager.Init();
        cameraInit();
        m_playerManager.Init(0);
        m_aiManager.Init();

        m_playerManager.Players[0].InitSpawnGroup = 0;
        m_playerManager.InitSpawn();
    }

    public override void UpdateAnim(float timeStep)
    {
        // Every AI driver decides first, then the map and players update, and the hint's own
        // animation runs last.
        for (int i = 0; i < m_aiManager.AIDrivers.Count; i++)
        {
            m_aiManager._Decide(timeStep, i);
        }
        m_mapManager._Update(timeStep);
        m_playerManager._Update(timeStep);

        m_hintInGame.UpdateAnimation(timeStep);
    }

    public override void Clean()
    {
        m_hintInGame.Clean();
        m_hintInGame.gameObject.SetActive(false);

        // Camera targets are cleared before the dummies they reference are destroyed, and the list
        // is emptied so the next cameraInit starts from zero dummies.
        m_cameraAdapter.SetTargets(new List<GameObject>());
        for (int i = 0; i < m_cornersCameraAdapterDummies.Count; i++)
            Destroy(m_cornersCameraAdapterDummies[i]);
        m_cornersCameraAdapterDummies.Clear();
        Destroy(GameObject.Find("LevelMap"));

        var players = m_playerManager.Players;
        // Players are destroyed from the last index down to the first.
        for (int i = players.Count - 1; i >= 0; --i)
        {
            Destroy(players[i].gameObject);
        }
    }

    #region Helper Method
    private void LoadHintLevel(string hintName)
    {
        MatchManager.Instance.CurrentLevel =
            LevelDataManager.GetHintLevel(hintName);
    }

    private void cameraInit()
    {
        // Half the map size along each axis times one cell's world size gives offsets from the
        // origin; the four sums are the map's corners, which the camera adapter is given as
        // targets.
        var offX = (MapManager.GetMapX() / 2) *
                MapManager.GetWorldDimension(new Vector2Int(1, 0));
        var offY = (MapManager.GetMapY() / 2) *
            MapManager.GetWorldDimension(new Vector2Int(0, 1));
        var cornersPos = new List<Vector3>();
        cornersPos.Add(offX+offY);
        cornersPos.Add(offX-offY);
        cornersPos.Add(-offX+offY);
        cornersPos.Add(-offX-offY);
        for (int i = 0; i < 4; i++)
        {
            var dummy = new GameObject("Camera Dummy Adapter");
            dummy.transform.position = cornersPos[i];
            m_cornersCameraAdapterDummies.Add(dummy);
        }
        m_cameraAdapter.SetTargets(m_cornersCameraAdapterDummies);
    }
    #endregion Helper Method
}
