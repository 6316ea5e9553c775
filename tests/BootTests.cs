/*
 * Boots from the PreLoad scene through to Title, checks that the config file, the save file and
 * the built-in levels exist afterwards, and then that quitting is only recorded as a request.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BootTests
{
    // The boot from the PreLoad scene reaches the Title scene with settings, save file and levels.
    [Fact]
    public void BootReachesTitleWithConfigSaveFileAndLevels()
    {
        using (new World())
        {
            Boot.CreatePreLoadScene();

            Assert.True(Boot.RunToTitle());
            Assert.Equal(SceneLoadingManager.SceneID.Title, SceneLoadingManager.ActiveSceneID);
            Assert.Equal(SceneLoadingManager.SceneState.None, SceneLoadingManager.Instance.LoadingState);
            Assert.True(File.Exists(ApplicationDataPath.ConfigDataPath));
            Assert.True(File.Exists(ApplicationDataPath.SaveDataPath));
            Assert.Contains(LevelDataManager.AllLevels.Values, level => level.RawLevelName == "Small");
            Assert.Contains(LevelDataManager.AllLevels.Values, level => level.RawLevelName == "Cross");

            // Under the test host, quitting sets QuitRequested instead of ending the process.
            Application.Quit();
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
