using System.Linq;
using Fenrozo.SteamIntegration;
using PlayerPersistentData;
using Steamworks;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    private const string c_Id = "ACH_TUTORIAL_CLEAR";

    /// <summary>Boots to the title, then the achievement handler as PreLoadManager starts it and the tutorial achievement watching the progress.</summary>
    private static AchievementGlobalHandler Build()
    {
        Boot.CreatePreLoadScene();
        Assert.True(Boot.RunToTitle());
        var handler = ScriptableObject.CreateInstance<AchievementGlobalHandler>();
        var table = ScriptableObject.CreateInstance<AchievementTable>();
        Boot.Set(handler, "m_AchTable", table);
        handler.Initialize();
        var go = new GameObject("ClearAllTutorialAch");
        go.SetActive(false);
        var ach = go.AddComponent<ClearAllTutorialAch>();
        Boot.Set(ach, "m_AchievementGlobalHandler", handler);
        Boot.Set(ach, "m_PlayerProgress", PlayerProgress.Instance);
        Boot.Set(ach, "m_Id", c_Id);
        go.SetActive(true);
        return handler;
    }

    private static int Logged(string text)
    {
        return EngineHost.Log.Count(e => e.ToString().Contains(text));
    }

    // J28: with Steam running, the stats arrive, clearing the last lesson unlocks and stores the achievement once.
    [Fact]
    public void ClearingTheTutorialUnlocksAndStoresTheAchievementOnce()
    {
        using (new World())
        {
            try
            {
                SteamHost.Start("Tester", "english", 1175720);
                SteamHost.AddAchievement(c_Id);
                AchievementGlobalHandler handler = Build();
                Assert.True(handler.IsInitialized);
                SteamAPI.RunCallbacks();
                Assert.False(handler.IsAchievementClear(c_Id));

                PlayerProgress.Instance.TutorialLevel = 1;
                SteamAPI.RunCallbacks();
                Assert.False(handler.IsAchievementClear(c_Id));

                PlayerProgress.Instance.TutorialLevel = 2;
                SteamAPI.RunCallbacks();
                Assert.True(SteamHost.IsAchievementStored(c_Id));
                // Every handler started (the boot's and this one) hears the stored callbacks.
                int stored = Logged("Stored Stats");
                Assert.True(stored > 0);
                Assert.Equal(stored, Logged("Stored Achievement: " + c_Id));

                PlayerProgress.Instance.TutorialLevel = 3;
                SteamAPI.RunCallbacks();
                Assert.Equal(stored, Logged("Stored Stats"));
            }
            finally { SteamHost.Reset(); }
        }
    }

    // Without Steam nothing is initialised and nothing throws; before the stats arrive an unlock is refused.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NoUnlockWithoutSteamOrBeforeStatsArrive(bool steam)
    {
        using (new World())
        {
            try
            {
                if (steam) { SteamHost.Start("Tester", "english", 1175720); SteamHost.AddAchievement(c_Id); }
                AchievementGlobalHandler handler = Build();
                Assert.Equal(steam, handler.IsInitialized);
                PlayerProgress.Instance.TutorialLevel = 2;
                Assert.False(handler.SetAchievement(c_Id));
                SteamAPI.RunCallbacks();
                Assert.False(SteamHost.IsAchievementStored(c_Id));
                Assert.Equal(0, EngineHost.Log.Count(e => e.Type == LogType.Exception));
            }
            finally { SteamHost.Reset(); }
        }
    }
}
