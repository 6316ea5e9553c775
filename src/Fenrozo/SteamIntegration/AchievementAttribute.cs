using UnityEngine;

namespace Fenrozo.SteamIntegration
{
    /// <summary>
    /// Marks a string field that holds an achievement id, for an inspector picker.
    /// </summary>
    public class AchievementAttribute : PropertyAttribute
    {
    }
}
