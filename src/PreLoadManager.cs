/*
 * Boots the game from its first scene. Awake initializes the achievement handler, tweening,
 * configuration, player progress, audio, grid types and level data in that order, then loads the
 * save file or, if none exists, writes a default one. Start plays the title music, queues audio
 * and level preloading tasks on the scene loader's task queue, and then requests the Title scene.
 * Update drives tweens with scaled frame time.
 */
using UnityEngine;
using PlayerPersistentData;
using Photon.Pun;
using Fenrozo.SteamIntegration;

public class PreLoadManager : MonoBehaviour
{
    [SerializeField]
    private PreLoadMovieManager m_MovieManager;
    [SerializeField]
    private PlayerProgress m_PlayerProgress;
    [SerializeField]
    private AudioManager m_AudioManager;
    [SerializeField]
    private GridTypeManager m_GridTypeManager;
    [SerializeField]
    private LevelDataManager m_LevelDataManager;

    [SerializeField]
    private AchievementGlobalHandler m_AchievementGlobalHandler;

    public Texture2D CursorTexture;

    private void Awake()
    {
        bool initializedSteam = SteamManager.Initialized;
        m_AchievementGlobalHandler.Initialize();

        TweenManager.Instance.Init();

        // Note
        // must init configuration first since setting the window resolution can take many frame time
        Configuration.Open();

        // Player Persist Data
        m_PlayerProgress.Init();

        m_AudioManager.Init();
        
        m_GridTypeManager.Init();
        m_LevelDataManager.Init();
        
        // Progress is initialized above before this branch; a missing save file is replaced by
        // defaults written synchronously, so the next launch finds one.
        if (FileSystem.File.Exists(ApplicationDataPath.SaveDataPath))
        {
            m_PlayerProgress.LoadFromFileSynchronously();
        }
        else
        {
            m_PlayerProgress.ResetToDefaultSaveData();
            m_PlayerProgress.SaveToFileSynchronously();    
        }
        
    }

    private void Start()
    {
        AudioManager.PlayTitleSceneMusic();

        // These tasks are queued before the Title scene load is requested below.
        SceneLoadingManager.Instance.TaskQueue.AddTask(AudioManager.GetBgmDataPreloadingTask());
        SceneLoadingManager.Instance.TaskQueue.AddTask(AudioManager.GetSfxDataPreloadingTask());
        SceneLoadingManager.Instance.TaskQueue.AddTask(LevelDataManager.Instance.GetBuiltInLevelLoadingTask());
        SceneLoadingManager.Instance.TaskQueue.AddTask(LevelDataManager.Instance.GetCustomLevelLoadingTask());
        SceneLoadingManager.Instance.TaskQueue.AddTask(LevelDataManager.Instance.GetShowdownLevelLoadingTask());
        
        // The handler removes itself, so the completion sound plays only for the first finished
        // scene load.
        SceneLoadingManager.OnLoadingSceneComplete += handleOnLoadingSceneComplete;

        SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.Title, 0.5f, null, true);
    }

    private void Update()
    {
        // Uses scaled Time.deltaTime, unlike the fixed unscaled step that GameCore passes to the
        // same manager.
        TweenManager.Instance._Update(Time.deltaTime);
    }

    private void FixedUpdate()
    {
        
    }

    #region Event Handler

    private void handleOnLoadingSceneComplete(SceneLoadingManager.SceneID id)
    {
        AudioManager.Play2dSound("LoadingComplete");
        SceneLoadingManager.OnLoadingSceneComplete -= handleOnLoadingSceneComplete;
    }

    #endregion
}
