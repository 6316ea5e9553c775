using System.Collections.Generic;
using UnityEngine;

namespace Fenrozo.SteamIntegration
{
    /// <summary>
    /// Asset listing the game's Steam user stats by their API name.
    /// </summary>
    [CreateAssetMenu(fileName = "AchStatsTable", menuName = "SteamIntegration/AchStatsTable")]
    public class AchStatsTable : ScriptableObject
    {
        [SerializeField] private List<string> m_StatIds = new List<string>();
    }
}
