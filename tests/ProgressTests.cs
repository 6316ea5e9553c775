using System.Collections.Generic;
using System.IO;
using PlayerPersistentData;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    /// <summary>PlayerProgress as the PreLoad scene holds it, with its reward tables, started as PreLoadManager does.</summary>
    private static PlayerProgress CreateProgress(string[] defaults = null, string[] basicRewards = null, string[] gridRewards = null, string[] powerupRewards = null)
    {
        var progress = Boot.Add<PlayerProgress>("PlayerProgress");
        var tables = new[] { defaults, basicRewards, gridRewards, powerupRewards };
        var fields = new[] { "m_DefaultUnlockedLevels", "m_BasicTutorialRewardLevels", "m_GridTutorialRewardLevels", "m_PowerupTutorialRewardLevels" };
        for (int i = 0; i < fields.Length; i++)
        {
            var filter = ScriptableObject.CreateInstance<BuiltInLevelsFilter>();
            Boot.Set(filter, "m_Table", new List<string>(tables[i] ?? new string[0]));
            Boot.Set(progress, fields[i], filter);
        }
        progress.Init();
        progress.ResetToDefaultSaveData();
        return progress;
    }

    /// <summary>What a restart reads from the save file.</summary>
    private static PlayerProgress LoadSaved()
    {
        var loaded = Boot.Add<PlayerProgress>("LoadedProgress");
        loaded.LoadFromFileSynchronously();
        return loaded;
    }

    // Progress made in the title is written by the async save task of the next scene load and read
    // back equal; unlocking a level reaches the level list and the notification; quitting saves the rest.
    [Fact]
    public void ProgressIsSavedAndLoadedBackAndUnlockingALevelNotifies()
    {
        using (new World())
        {
            Boot.CreatePreLoadScene();
            NotificationTests.UseTestTable(NotificationSystem.Instance);
            EngineHost.RegisterScene((int)SceneLoadingManager.SceneID.PreStart, "PreStart", () => Boot.Add<SceneBehaviour>("SceneBehaviour"));
            Assert.True(Boot.RunToTitle());
            NotificationTests.CreateMainCamera();
            var progress = PlayerProgress.Instance;
            Assert.DoesNotContain(LevelDataManager.FilteredLevelIds, pair => pair.Value == "Small");

            progress.Exp = 16f;
            progress.Currency = 30;
            progress.NumOfMatchPlayed = 4;
            progress.AvailableUnlockableCount -= 1;
            progress.UnlockSkin("Red");
            progress.UnlockLevel("Small");

            Assert.Equal(2, progress.Level);
            Assert.Contains(LevelDataManager.FilteredLevelIds, pair => pair.Value == "Small");
            Assert.Equal("Small", NotificationSystem.Instance.NotificationText.text);
            Assert.True(progress.IsSaveDataDirty);

            Assert.True(SceneLoadingManager.LoadSceneWithID(SceneLoadingManager.SceneID.PreStart));
            // The save is written on a worker thread while frames run.
            Assert.True(Boot.RunUntil(() => SceneLoadingManager.ActiveSceneID == SceneLoadingManager.SceneID.PreStart
                && SceneLoadingManager.Instance.LoadingState == SceneLoadingManager.SceneState.None, 3000));
            Assert.False(progress.IsSaveDataDirty);

            var loaded = LoadSaved();
            Assert.Equal(16f, loaded.Exp);
            Assert.Equal(2, loaded.Level);
            Assert.Equal(1, loaded.AvailableUnlockableCount);
            Assert.Equal(30, loaded.Currency);
            Assert.Equal(4, loaded.NumOfMatchPlayed);
            Assert.Equal(-1, loaded.TutorialLevel);
            Assert.True(loaded.IsSkinUnlocked("Red"));
            Assert.Equal(new Dictionary<string, bool> { { "Small", true } }, loaded.GetCopyOfUnlockLevels());

            progress.Currency = 50;
            Application.Quit();
            Assert.Equal(50, LoadSaved().Currency);
        }
    }

    // Exp raises the level through the thresholds 5, 15, 25 ... 45, 65 ... 145, 175, and every level
    // gained is one unlockable.
    [Theory]
    [InlineData(4.9f, 0)]
    [InlineData(5f, 1)]
    [InlineData(16f, 2)]
    [InlineData(64f, 5)]
    [InlineData(145f, 10)]
    [InlineData(175f, 11)]
    public void ExpRaisesLevelAndUnlockables(float exp, int level)
    {
        using (new World())
        {
            var progress = CreateProgress();
            progress.Exp = exp;
            Assert.Equal(level, progress.Level);
            Assert.Equal(level, progress.AvailableUnlockableCount);

            // Lowering exp never takes levels away.
            progress.Exp = 0f;
            Assert.Equal(level, progress.Level);
        }
    }

    // A tutorial step unlocks only its own reward levels; finishing the tutorial writes the file at once.
    [Fact]
    public void TutorialRewardsAndHasPlayedTutorialSavesAtOnce()
    {
        using (new World())
        {
            var progress = CreateProgress(new[] { "Small" }, new[] { "Basic" }, new[] { "Grid" }, new[] { "Powerup" });
            var unlocked = new List<string>();
            progress.OnUnlockLevel += unlocked.Add;

            progress.TutorialLevel = 1;
            progress.TutorialLevel = 0;
            Assert.Equal(new[] { "Grid" }, unlocked);
            Assert.False(File.Exists(ApplicationDataPath.SaveDataPath));

            progress.HasPlayedTutorial = true;

            Assert.False(progress.IsSaveDataDirty);
            var loaded = LoadSaved();
            Assert.True(loaded.HasPlayedTutorial);
            Assert.Equal(0, loaded.TutorialLevel);
            Assert.True(loaded.IsLevelUnlocked("Small"));
            Assert.True(loaded.IsLevelUnlocked("Grid"));
            Assert.False(loaded.IsLevelUnlocked("Basic"));
        }
    }

    // Unlocking twice keeps the level's new flag and raises no second event; locking removes it.
    // Skins unlocked and locked are saved as such.
    [Fact]
    public void UnlockAndLockLevelsAndSkins()
    {
        using (new World())
        {
            var progress = CreateProgress(new[] { "Small" });
            int unlocks = 0, locks = 0;
            progress.OnUnlockLevel += name => unlocks++;
            progress.OnLockLevel += name => locks++;

            progress.UnnewLevel("Small");
            progress.UnlockLevel("Small");
            progress.UnlockLevel("Cross");
            progress.LockLevel("Cross");
            progress.LockLevel("Cross");
            progress.UnlockSkin("Red");
            progress.UnlockSkin("Blue");
            progress.LockSkin("Red");

            Assert.Equal(1, unlocks);
            Assert.Equal(1, locks);
            Assert.False(progress.IsLevelNew("Small"));
            Assert.True(progress.IsLevelNew("Cross"));
            progress.SaveToFileSynchronously();
            var loaded = LoadSaved();
            Assert.Equal(new Dictionary<string, bool> { { "Small", false } }, loaded.GetCopyOfUnlockLevels());
            Assert.True(loaded.IsSkinUnlocked("Blue"));
            Assert.False(loaded.IsSkinUnlocked("Red"));
        }
    }
}
