/*
 * Unlocks a tutorial achievement once the player's tutorial progress reaches the final stage.
 * While enabled, it listens to the player progress's tutorial-level event. Each change to level 2
 * or above asks the achievement handler and sets the achievement only if it is not unlocked yet.
 */
using UnityEngine;

namespace Fenrozo.SteamIntegration
{
    public class ClearAllTutorialAch : MonoBehaviour
    {
        // Need to achieve tutorial stage 2 => player finish all tutorial stage
        private const int c_AllClearLevel = 2;

        [SerializeField] private AchievementGlobalHandler m_AchievementGlobalHandler;
        [SerializeField] private PlayerPersistentData.PlayerProgress m_PlayerProgress;

        [SerializeField, Achievement] private string m_Id;
        public string Id { get { return m_Id; } }

        private void OnEnable()
        {
            Debug.Log("ClearAllTutorialAch OnEnable", this);

            m_PlayerProgress.OnTutorialLevelChanged += handleOnTutorialLevelChanged;
        }

        private void OnDisable()
        {
            m_PlayerProgress.OnTutorialLevelChanged -= handleOnTutorialLevelChanged;
        }

        private void handleOnTutorialLevelChanged(int level)
        {
            // Checking first avoids a SetAchievement call, and its StoreStats upload, on every
            // later level change.
            if (level >= c_AllClearLevel && m_AchievementGlobalHandler.IsAchievementClearInMeta(Id) == false)
            {
                m_AchievementGlobalHandler.SetAchievement(Id);
            }
        }
    }
}
