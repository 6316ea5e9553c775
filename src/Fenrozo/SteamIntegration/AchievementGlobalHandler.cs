/*
 * Wraps Steamworks user-stats calls for unlocking, querying and clearing achievements, held as a
 * ScriptableObject asset that callers reference. Initialize must run once after the Steam manager
 * is up: it registers the stats callbacks and sends the current-stats request, and only after that
 * does SetAchievement reach Steam. Unlocks are set locally and then pushed with StoreStats, and
 * the registered callbacks fire later as Steam answers. Two inspector context-menu actions unlock
 * a chosen debug achievement or clear every achievement listed in the table.
 */
using Steamworks;
using UnityEngine;

namespace Fenrozo.SteamIntegration
{
    [CreateAssetMenu(fileName = "AchievementGlobalHandler", menuName = "GlobalHandler/AchievementGlobalHandler")]
    public class AchievementGlobalHandler : ScriptableObject
    {
        [SerializeField] private AchievementTable m_AchTable;
        [SerializeField] private AchStatsTable m_StatsTable;

        [Space]
        [Header("Debug Data")]
        [SerializeField, Achievement] private string m_DebugUnlockAchId;

        // State value
        public bool IsInitialized { get; private set; }

        // Cached info
        private Callback<UserStatsReceived_t> m_UserStatsReceived;
        private Callback<UserStatsStored_t> m_UserStatsStored;
        private CGameID m_AppId;
        private uint m_NumOfAchievements;

        public void Initialize()
        {
            // Without a running Steam API nothing is registered and IsInitialized stays false, so
            // every later SetAchievement logs an error and returns false.
            if (!SteamManager.Initialized)
                return;

            m_AppId = new CGameID(SteamUtils.GetAppID());

            // Handlers are registered before the stats request is sent, so the asynchronous reply
            // has a handler waiting for it.
            m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(onUserStatsReceived);
            m_UserStatsStored = Callback<UserStatsStored_t>.Create(onUserStatsStored);
            Callback<UserAchievementStored_t>.Create(onUserAchievementStored);

            if (SteamUserStats.RequestCurrentStats())
            {
                Debug.Log("[Steam Achievements] SteamUserStats.RequestCurrentStats"); 
                // IsInitialized means only that the request was sent; until the stats arrive,
                // SteamUserStats.SetAchievement can still fail and take the error branch in
                // SetAchievement.
                IsInitialized = true;
                updateUserAchInfo();
            }
            else
            {
                Debug.LogError("[Steam Achievements] Failed to initialize steam user stats: SteamUserStats.RequestCurrentStats");
            }
        }

        private void onUserStatsReceived(UserStatsReceived_t param)
        {
            if (param.m_nGameID == 1175720ul       // this callback is received for all games the user queries, so make sure it's for this game
                       && param.m_eResult == EResult.k_EResultOK)     // the stats request succeeded
            {
                updateUserAchInfo();
            }
        }

        private void onUserStatsStored(UserStatsStored_t param)
        {
            updateUserAchInfo();

            Debug.LogError("[Steam Achievements] Stored Stats: " + param.m_eResult);
        }

        private void onUserAchievementStored(UserAchievementStored_t param)
        {
            updateUserAchInfo();

            Debug.LogError("[Steam Achievements] Stored Achievement: " + param.m_rgchAchievementName);
        }

        private void updateUserAchInfo()
        {
        }

        public bool SetAchievement(string id)
        {
            if (IsInitialized)
            {
                if (SteamUserStats.SetAchievement(id))
                {
                    updateUserAchInfo();

                    // The returned bool comes from StoreStats sending the upload; the upload's own
                    // result comes back later through onUserStatsStored.
                    return SteamUserStats.StoreStats();
                }
                else
                {
                    Debug.LogError("[Steam Achievements] Ach " + id + " probably dont exist, or user stats are not recieved yet.");
                    return false;
                }
            }
            else
            {
                Debug.LogError("[Steam Achievements] Steam Achievement is not initialized yet.");
                return false;
            }
        }

        public bool IsAchievementClear(string id)
        {
            bool ret = false;
            // GetAchievement returns false for an id Steam does not know, so such an id is logged
            // and read as locked. This method does not check IsInitialized.
            if (SteamUserStats.GetAchievement(id, out ret))
            {
                return ret;
            }
            Debug.LogError("[Steam Achievements] Achievement " + id + " doesn't not exist in Steamworks. Have you published the changes in steamworks?", this);

            return false;
        }

        public bool IsAchievementClearInMeta(string id)
        {
            return IsAchievementClear(id);
        }

        [ContextMenu("Unlock Debug Achievement")]
        private void unlockDebugAchievement()
        {
            SetAchievement(m_DebugUnlockAchId);
        }

        [ContextMenu("Clear All Achievements")]
        private void clearAllAchievmenets()
        {
            // Each achievement in the table is cleared first, and one StoreStats then commits all
            // of them together; unlike SetAchievement, there is no IsInitialized check.
            foreach (var ach in m_AchTable.Achievements)
            {
                SteamUserStats.ClearAchievement(ach.Id);
            }
            SteamUserStats.StoreStats();
        }

        [System.Serializable]
        private class AchInfo
        {
            public string Id;
            public bool Unlocked;
        }
    }
}
