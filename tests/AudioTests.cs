/*
 * Tests AudioManager against the stubbed engine: sources are found by name under the manager or
 * under the main camera, and their volumes are read back after frames run. CreateAudio builds the
 * manager directly with a small sound table, while the boot test goes through PreLoad and swaps
 * unloaded clips into its table. Each test runs inside its own World, and sounds played at the
 * camera need a main camera first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests
{
    private static AudioSource[] MusicSources(AudioManager audio)
    {
        // Only the music sources carry the "Music source" name prefix; the tests expect exactly
        // two of them, which the cross-fade alternates between.
        return audio.GetComponentsInChildren<AudioSource>().Where(s => s.name.StartsWith("Music source")).ToArray();
    }

    private static AudioSource[] SoundsAtCamera()
    {
        return Camera.main.GetComponentsInChildren<AudioSource>();
    }

    /// <summary>An AudioManager with its SoundTable, started as PreLoadManager does (default volumes 0.5, music 0.2, sfx 0.5).</summary>
    private static AudioManager CreateAudio()
    {
        Configuration.Open();
        var sounds = ScriptableObject.CreateInstance<SoundTable>();
        // Private lists filled by reflection: the Title group has one clip and the InGame group
        // two, so index 1 later picks "Game1".
        Boot.Set(sounds, "m_BgmGroups", new List<SoundTable.BgmGroup>
        {
            new SoundTable.BgmGroup { SceneID = SceneLoadingManager.SceneID.Title, Group = new[] { AudioClip.Create("Title", 44100, 1, 44100, false) } },
            new SoundTable.BgmGroup { SceneID = SceneLoadingManager.SceneID.InGame, Group = new[] { AudioClip.Create("Game0", 44100, 1, 44100, false), AudioClip.Create("Game1", 44100, 1, 44100, false) } },
        });
        Boot.Set(sounds, "m_SfxGroups", new List<SoundTable.SoundGroup>
        {
            new SoundTable.SoundGroup { GroupID = "Hit", Group = new[] { AudioClip.Create("Hit", 4410, 1, 44100, false) } },
        });
        var audio = Boot.Add<AudioManager>("AudioManager");
        Boot.Set(audio, "m_SoundTable", sounds);
        audio.Init();
        // Sounds at the camera are created under Camera.main, so it must exist before any sound is
        // played.
        NotificationTests.CreateMainCamera();
        return audio;
    }

    // The boot preloads the sound table's clips, plays the title music and named sounds at the
    // volumes configured in config.ini; a volume change reaches the music at once.
    [Fact]
    public void BootPreloadsClipsAndPlaysAtConfiguredVolumes()
    {
        using (new World())
        {
            // Written and closed before the boot so that PreLoad reads these levels from
            // config.ini.
            Configuration.Open();
            Configuration.SetInt("Audio", "MainVolume", 8);
            Configuration.SetInt("Audio", "MusicVolume", 5);
            Configuration.SetInt("Audio", "SoundVolume", 4);
            Configuration.Save();
            Configuration.Close();
            Boot.CreatePreLoadScene();
            // The clips as imported, their audio data not loaded yet.
            var sounds = Boot.Get<SoundTable>(AudioManager.Instance, "m_SoundTable");
            var titleMusic = AudioClip.CreateUnloaded("TitleMusic", 44100, 1, 44100);
            var loadingComplete = AudioClip.CreateUnloaded("LoadingComplete", 4410, 1, 44100);
            // The PreLoad scene's table gets unloaded clips, so a Loaded state afterwards shows
            // that the boot loaded them itself.
            Boot.Get<List<SoundTable.BgmGroup>>(sounds, "m_BgmGroups")[0].Group[0] = titleMusic;
            Boot.Get<List<SoundTable.SoundGroup>>(sounds, "m_SfxGroups")[0].Group[0] = loadingComplete;

            Assert.True(Boot.RunToTitle());

            Assert.Equal(AudioDataLoadState.Loaded, titleMusic.loadState);
            Assert.Equal(AudioDataLoadState.Loaded, loadingComplete.loadState);
            Assert.True(AudioManager.IsMusicPlaying());
            var music = MusicSources(AudioManager.Instance).Single(s => s.isPlaying);
            Assert.Same(titleMusic, music.clip);
            Assert.True(music.loop);
            // 0.4 matches main 8/10 × music 5/10; the sound below is 8/10 × 4/10 = 0.32, and music
            // raised to 10 gives 0.8.
            Assert.Equal(0.4f, music.volume, 3);

            NotificationTests.CreateMainCamera();
            AudioManager.Play3dSoundAtCamera("LoadingComplete");
            var sound = SoundsAtCamera().Single();
            Assert.Same(loadingComplete, sound.clip);
            Assert.Equal(0.32f, sound.volume, 3);

            AudioManager.SetVolume(10, AudioManager.AudioChannel.Music);
            Assert.Equal(0.8f, music.volume, 3);
        }
    }

    // Scene music cross-fades between the two sources; asking for the title music while it plays
    // changes nothing; stopping fades to a source with no clip.
    [Fact]
    public void MusicCrossFadesAndTitleMusicDoesNotRestart()
    {
        using (new World())
        {
            var audio = CreateAudio();
            var sources = MusicSources(audio);

            AudioManager.PlayTitleSceneMusic();
            EngineHost.RunFrames(30);
            var title = sources.Single(s => s.isPlaying);
            Assert.Equal("Title", title.clip.name);
            // After thirty frames of fade-in the title reaches the default 0.5 × 0.2 = 0.1.
            Assert.Equal(0.1f, title.volume, 3);

            AudioManager.PlayTitleSceneMusic();
            EngineHost.RunFrame();
            Assert.Equal(0.1f, title.volume, 3);
            Assert.Single(sources, s => s.isPlaying);

            AudioManager.PlayContinuousGameSceneMusic(1, 0.5f);
            Assert.True(AudioManager.IsContinuousMode());
            // The new music goes to the other source while the title fades out to 0.
            var game = sources.Single(s => s != title);
            Assert.Equal("Game1", game.clip.name);
            EngineHost.RunFrames(30);
            Assert.Equal(0.1f, game.volume, 3);
            Assert.Equal(0f, title.volume);

            // Stopping with a fade of 0 clears the playing and continuous flags at once; the
            // source volume is 0 after one frame.
            AudioManager.StopMusic(0f);
            Assert.False(AudioManager.IsMusicPlaying());
            Assert.False(AudioManager.IsContinuousMode());
            EngineHost.RunFrame();
            Assert.Equal(0f, game.volume);
        }
    }

    // Queued sounds play once per name and pitch in the frame's LateUpdate, at the volume of the request.
    [Fact]
    public void QueuedSoundsPlayOncePerNameAndPitch()
    {
        using (new World())
        {
            CreateAudio();

            AudioManager.Play3dSoundAtCamera("Hit", 1f, true);
            AudioManager.Play3dSoundAtCamera("Hit", 1f, true);
            AudioManager.Play3dSoundAtCamera("Hit", 2f, true);
            AudioManager.SetVolume(10, AudioManager.AudioChannel.Sfx);
            // Requests are only queued here; nothing plays before the frame's LateUpdate.
            Assert.Empty(SoundsAtCamera());

            EngineHost.RunFrame();

            var played = SoundsAtCamera();
            // The two pitch-1 requests merge, leaving one source per pitch; 0.25 is the default
            // 0.5 × 0.5 at request time, unaffected by raising the sfx channel afterwards.
            Assert.Equal(new[] { 1f, 2f }, played.Select(s => s.pitch).OrderBy(p => p));
            Assert.All(played, s => Assert.Equal(0.25f, s.volume, 3));
        }
    }

    // A sound tied to a point is heard only when the camera sees that point.
    [Theory]
    [InlineData(0f, 0f, 10f, 1)]
    [InlineData(0f, 0f, -10f, 0)]
    [InlineData(100f, 0f, 10f, 0)]
    public void SoundAtRefPointNeedsTheCameraToSeeIt(float x, float y, float z, int heard)
    {
        using (new World())
        {
            CreateAudio();

            AudioManager.Play3dSoundAtCameraWithRefPoint("Hit", new Vector3(x, y, z));

            // Only the point at z 10 straight ahead is heard; a point behind the camera or far to
            // the side plays nothing.
            Assert.Equal(heard, SoundsAtCamera().Length);
        }
    }
}
