using UnityEngine;
using Steamworks;
using Photon.Realtime;
using Photon.Pun;
using System;

public class GameCore : MonoBehaviour
{
    public static bool IsGameInitialized { get; private set; }

    private static float _fixedUnscaleDeltaTime = 0.02f;
    public static float fixedUnscaledDeltaTime{ get { return _fixedUnscaleDeltaTime; } }

    public static GameCore Ins;

    [SerializeField]
    private VideoSettingsManager m_VideoSettingsManager;
    [SerializeField]
    private InputControlManager m_InputControlManager;
    [SerializeField]
    private LocalizationManager m_LocalizationManager;
    [SerializeField]
    private MatchManager m_MatchManager;

    private HAuthTicket? FhAuthTicket    = null;

    private Boolean FIsChkNetwork        = false;

    private void Awake()
    {
        if (IsGameInitialized)
        {
            Destroy(gameObject);
            return;
        }
        Ins = this;
        DontDestroyOnLoad(gameObject);

        initializeManager();
        registerGlobalEvent();

        IsGameInitialized = true;
    }

    #region Game Flow

    private void FixedUpdate()
    {
        if (PhotonHandler.Instance != null)
        {
            PhotonHandler.Instance.DoRevUpdate();
        }

        if (NetworkMgr.IsReady)
        {
            NetworkMgr.Ins.DoFixedUpdate();
        }

        TweenManager.Instance._Update(fixedUnscaledDeltaTime);
        InputControlManager.Instance._Update(fixedUnscaledDeltaTime);

        if (GameUpdater.Instance != null)
        {
            GameUpdater.Instance.DoFixedUpdate(fixedUnscaledDeltaTime);
        }

        if (PhotonHandler.Instance != null)
        {
            PhotonHandler.Instance.DoSendUpdate();
        }
    }

    #endregion

    private void OnApplicationQuit()
    {
        Configuration.Close();

        // Persist player save data
        var playerProgress = PlayerPersistentData.PlayerProgress.Instance;

        if (playerProgress.IsSaveDataDirty)
        {
            playerProgress.SaveToFileSynchronously();
        }
    }

    #region Private Helpers

    private void initializeManager()
    {
        #if UNITY_STANDALONE_WIN && !UNITY_EDITOR
        Win32Help.SetImeEnable(false);
        #endif

        m_VideoSettingsManager.Init();
        m_InputControlManager.Init();
        m_LocalizationManager.Init();

        LevelDataManager.Instance.SetInit();
        m_MatchManager.Init();
        m_MatchManager.ClearPlayerSettings();

        initCollectables();
    }

    private void registerGlobalEvent()
    {
        /* When we transit to title screen, clear stale online player settings. */
        SceneLoadingManager.OnLoadingSceneComplete += (SceneLoadingManager.SceneID sceneId) =>
        {
            if (sceneId == SceneLoadingManager.SceneID.Title ||
                sceneId == SceneLoadingManager.SceneID.OnlineLobby)
            {
                MatchManager.Instance.ClearPlayerSettings();
            }
        };

        // Scene load/unload flow
        SceneLoadingManager.OnSceneStateChanged += handleOnSceneStateChanged;
        
        SceneLoadingManager.OnWillLoadScene += (SceneLoadingManager.SceneID sceneId) =>
        {
            LocalizationDataTask task = new LocalizationDataTask(sceneId);
            SceneLoadingManager.Instance.TaskQueue.AddTask(task);
        };

        InputControlManager.OnJoystickConnected += () =>
        {
            NotificationSystem.Instance.Notify("OnJoystickConnected");
        };

        InputControlManager.OnJoystickDisconnected += () =>
        {
            NotificationSystem.Instance.Notify("OnJoystickDisconnected");
        };

        InputControlManager.OnAllocateJoystickFailed += () =>
        {
            NotificationSystem.Instance.Notify("JoystickUnavailiable");
        };

        MatchManager.Instance.OnPlayerIsAIChanged += (int id, bool isAI) =>
        {
            if (SceneLoadingManager.ActiveSceneID == SceneLoadingManager.SceneID.InGame && !isAI)
            {
                string playerName = MatchManager.Instance.GetPlayerMatchSettings(id).Name;

                NotificationSystem.Instance.Notify("OnAIReplacedByPlayer", playerName);
            }
        };

        PlayerPersistentData.PlayerProgress.Instance.OnUnlockLevel += (levelName) =>
        {
            NotificationSystem.Instance.Notify("OnLevelUnlocked");
        };

        PlayerPersistentData.PlayerProgress.Instance.OnUnlockLevel += LevelDataManager.Instance.HandleOnLevelUnlocked;
        PlayerPersistentData.PlayerProgress.Instance.OnLockLevel += LevelDataManager.Instance.HandleOnLevelLocked;

        MatchManager.Instance.OnPreOneGameOver += (MatchManager.PreOneGameOverEventArgs args) =>
        {
            if (args.IsOnlineMatch)
            {
                if (args.MatchType == MatchManager.MatchTypes.Battle)
                {
                    PlayerPersistentData.PlayerProgress.Instance.Exp += PlayerPersistentData.PlayerProgress.ExpPerGame;
                }
            }
            else
            {
                 if (args.MatchType == MatchManager.MatchTypes.Battle)
                {
                    PlayerPersistentData.PlayerProgress.Instance.Exp += PlayerPersistentData.PlayerProgress.ExpPerGame;
                }
            }
        };

        
        MatchManager.Instance.OnMatchFinished += (MatchManager.MatchFinishedEventArgs args) =>
        {
            PlayerPersistentData.PlayerProgress.Instance.NumOfMatchPlayed += 1;
        };
        
    }

    private void initCollectables()
    {
        GameCollectables.Skins = AssetBundlesLoader.Instance.LoadAssetOfType<SkinCollectableList>("/collectables/skin", "MainSkinList").Equipped;
    }

    #endregion

    #region Event Handler

    private void handleOnSceneStateChanged(SceneLoadingManager.SceneState state)
    {
        if (state == SceneLoadingManager.SceneState.PreLoading)
        {
            // Task: persisting player data (writing to the disk)
            if (PlayerPersistentData.PlayerProgress.Instance.IsSaveDataDirty)
            {
                var task = PlayerPersistentData.PlayerProgress.Instance.GetAsyncSaveTask();
                SceneLoadingManager.Instance.TaskQueue.AddTask(task);
            }
        }
    }

    #endregion

    #region Network

    public void ChkNetwork()
    {
        if (FIsChkNetwork)
        {
            return;
        }
        FIsChkNetwork = true;

        LoadBalancingClient.Ins.OnAuthenticate  += OnAuthenticate;
    }

    public String GetSteamAuthTicket()
    {
        if (!SteamManager.Initialized)
        {
            return "";
        }

        CancelSteamAuthTicket();

        Byte[] vData             = new Byte[1024];
        UInt32 vRetSiz;
        FhAuthTicket             = SteamUser.GetAuthSessionTicket(vData, vData.Length, out vRetSiz);
        
        Array.Resize<Byte>(ref vData, (int)vRetSiz);

        System.Text.StringBuilder vSb = new System.Text.StringBuilder();
        for (int i = 0; i < vRetSiz; i++)
        {
            vSb.AppendFormat("{0:x2}", vData[i]);
        }

        return vSb.ToString();
    }

    public void CancelSteamAuthTicket()
    {
        if (FhAuthTicket != null)
        {
            SteamUser.CancelAuthTicket(FhAuthTicket.Value);
            FhAuthTicket = null;
        }
    }

    private void OnAuthenticate(Int32 aRetureCode)
    {
        this.CancelSteamAuthTicket();

        if (aRetureCode != 0 && OnlineLobbyStateMachine.Ins != null)
        {
            MessageMgr.Ins.ShowMessageKey("AuthenticationFailed", OnlineLobbyStateMachine.Ins.BackToDefaultState);
        }
    }

    protected void OnDestroy()
    {
        this.CancelSteamAuthTicket();
    }

    #endregion
}
