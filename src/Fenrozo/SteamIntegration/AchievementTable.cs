using System.Collections.Generic;
using UnityEngine;

namespace Fenrozo.SteamIntegration
{
    /// <summary>
    /// Asset listing the game's Steam achievements by their API name.
    /// </summary>
    [CreateAssetMenu(fileName = "AchievementTable", menuName = "SteamIntegration/AchievementTable")]
    public class AchievementTable : ScriptableObject
    {
        [System.Serializable]
        public class AchievementInfo
        {
            /// <summary>
            /// The achievement's API name in Steamworks.
            /// </summary>
            public string Id;
        }

        [SerializeField] private List<AchievementInfo> m_Achievements = new List<AchievementInfo>();

        public IEnumerable<AchievementInfo> Achievements { get { return m_Achievements; } }
    }
}
