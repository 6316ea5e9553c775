using System.Linq;
using Fenrozo.SteamIntegration;
using PlayerPersistentData;
using Steamworks;
using UnityEngine;
using Xunit;

public class AchievementTests
{
    private const string c_Id = Boot.TutorialAchievementId;

    /// <summary>Boots to the title; the boot's tutorial achievement watches the progress with the handler PreLoadManager started.</summary>
    private static AchievementGlobalHandler Build()
    {
        Boot.CreatePreLoadScene();
        Assert.True(Boot.RunToTitle());
        return Boot.Get<AchievementGlobalHandler>(Object.FindObjectOfType<ClearAllTutorialAch>(), "m_AchievementGlobalHandler");
    }

    private static int Logged(string text)
    {
        return EngineHost.Log.Count(e => e.ToString().Contains(text));
    }

    // With Steam running, the stats arrive at boot, clearing the last lesson unlocks and stores the achievement
    // once; the Steam manager pumps the callbacks every frame.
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
                Assert.False(handler.IsAchievementClear(c_Id));

                PlayerProgress.Instance.TutorialLevel = 1;
                EngineHost.RunFrame();
                Assert.False(handler.IsAchievementClear(c_Id));

                PlayerProgress.Instance.TutorialLevel = 2;
                EngineHost.RunFrame();
                Assert.True(SteamHost.IsAchievementStored(c_Id));
                Assert.Equal(1, Logged("Stored Stats"));
                Assert.Equal(1, Logged("Stored Achievement: " + c_Id));

                PlayerProgress.Instance.TutorialLevel = 3;
                EngineHost.RunFrame();
                Assert.Equal(1, Logged("Stored Stats"));
            }
            finally { SteamHost.Reset(); }
        }
    }

    // Without Steam nothing is initialised and nothing throws; with Steam, an achievement it does not know is refused.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NoUnlockWithoutSteamOrForAnUnknownAchievement(bool steam)
    {
        using (new World())
        {
            try
            {
                if (steam) SteamHost.Start("Tester", "english", 1175720);
                AchievementGlobalHandler handler = Build();
                Assert.Equal(steam, handler.IsInitialized);
                PlayerProgress.Instance.TutorialLevel = 2;
                EngineHost.RunFrame();
                Assert.False(handler.SetAchievement(c_Id));
                Assert.False(SteamHost.IsAchievementStored(c_Id));
                Assert.Equal(0, EngineHost.Log.Count(e => e.Type == LogType.Exception));
            }
            finally { SteamHost.Reset(); }
        }
    }
}
