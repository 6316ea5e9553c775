using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using SceneID = SceneLoadingManager.SceneID;

public class RoundMatchTests
{
    private static readonly Vector2Int Right = new Vector2Int(1, 0);

    /// <summary>The InGame scene of a local round match to the goal, set up as the title and set-up pages do: the round
    /// match through PlayLocalMatchHelper, the picked levels, the players in game, then the match started. The next
    /// rounds load the same scene on the level the match picks.</summary>
    private static GameManager StartRound(Level level, int goal, int humans, List<SceneID> loads)
    {
        EngineHost.RegisterScene((int)SceneID.PreStart, "PreStart", null);
        EngineHost.RegisterScene((int)SceneID.InGame, "InGame", () => RoundScene.Build(GameOverScene.Add));
        SceneLoadingManager.OnWillLoadScene += loads.Add;
        return RoundScene.Start(level, humans, root =>
        {
            Boot.Add<PlayLocalMatchHelper>("RoundMatchHelper").PlayLocalRoundMatch(goal);
            foreach (var id in LevelDataManager.FilteredLevelIds) MatchManager.Instance.AddRoundMatchLevel(id.Key);
            MatchManager.Instance.StartMatch();
            // The first game is played on the test's level.
            MatchManager.Instance.CurrentLevel = level;
            GameOverScene.Add(root);
        });
    }

    private static int Points(PlayerController p) { return GameOverScene.Stats.GetPlayerMatchStatWithId(p.Identity).TotalRoundMatchPoint; }

    /// <summary>Runs frames until the next round's InGame scene is built and in Play.</summary>
    private static void RunToNextRound(GameManager previous)
    {
        Assert.True(Boot.RunUntil(() => RoundScene.Manager != previous && RoundScene.Manager.GameState == InGameState.Play, 3000), RoundScene.Errors());
    }

    // A round of a match to 10 ends on a tie: both take the first place's points, the race shows their markers
    // moving 0 -> 3, nobody has the goal, and the next round is played on a level from the picked list, its points
    // added to the match's.
    [Fact]
    public void RoundPointsRaceThenNextRoundLoads()
    {
        using (new World())
        {
            var loads = new List<SceneID>();
            RoundScene.Boot();
            GameManager first = StartRound(GameOverScene.Row(2, "spawn", "basic", "spawn"), 10, 2, loads);
            RoundScene.RunToPlay();
            var passed = new List<string>();
            Assert.True(GameOverScene.RunTo<FinishedState>(passed), RoundScene.Errors());
            SceneLoadingManager.OnWillLoadScene -= loads.Add;

            Assert.Equal(new[] { "ScorePanelState", "RoundMatchRacePanelState", "FinishedState" }, passed);
            Assert.All(GameOverScene.ByPosition(), p => Assert.Equal(3, Points(p)));
            GameOverUIManager ui = GameOverScene.UI;
            Assert.False(ui.GameOverMenu.activeSelf);
            Assert.True(ui.GameOverOption_Round.activeSelf);
            // Goal 10: two sections, three checkpoints; a marker and a "+3" per player.
            Assert.Equal(5, ui.RaceCourseParent.childCount);
            Text[] texts = ui.RacePointerParent.GetComponentsInChildren<Text>(true);
            Assert.Equal(new[] { "3", "+3", "3", "+3" }, texts.Select(t => t.text));
            Assert.False(MatchManager.Instance.Match.IsMatchFinished);
            Assert.False(MatchManager.Instance.NeedShowdown);
            Assert.Equal(new[] { SceneID.InGame }, loads);
            var rounds = MatchManager.Instance.GetRoundMatch().RoundMatchLevelList;
            Assert.Contains(rounds, r => r.HasBeenUsed && r.LevelUniqueId == MatchManager.Instance.CurrentLevel.UniqueId);

            RunToNextRound(first);
            Assert.Contains(LevelDataManager.FilteredLevelIds, l => l.Key == MatchManager.Instance.CurrentLevel.UniqueId);
            PlayerController p0 = RoundScene.Player(0);
            Vector2Int dir = new[] { Right, -Right, new Vector2Int(0, 1), new Vector2Int(0, -1) }.First(d => MapManager.GetGrid(p0.Position + d)?.IsEnterable == true);
            RoundScene.Step(0, dir);
            passed.Clear();
            Assert.True(GameOverScene.RunTo<FinishedState>(passed, 6000), RoundScene.Errors());
            Assert.Equal((6, 5), (Points(p0), Points(RoundScene.Player(1))));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // LocalRoundMatch.oneGameOver: the two leaders tie at the goal, so a showdown follows with cards for them only;
    // the next game is played on a showdown level by them only.
    [Fact]
    public void TieAtGoalPlaysShowdownBetweenTheTiedPlayers()
    {
        using (new World())
        {
            var loads = new List<SceneID>();
            RoundScene.Boot();
            GameManager first = StartRound(GameOverScene.Row(2, "spawn", "basic", "spawn", "basic", "spawn"), 3, 3, loads);
            RoundScene.RunToPlay();
            PlayerController[] p = GameOverScene.ByPosition();
            RoundScene.Step(p[0].Identity, Right);
            RoundScene.Step(p[2].Identity, -Right);
            var passed = new List<string>();
            Assert.True(GameOverScene.RunTo<FinishedState>(passed), RoundScene.Errors());
            SceneLoadingManager.OnWillLoadScene -= loads.Add;

            Assert.Equal(new[] { "ScorePanelState", "RoundMatchRacePanelState", "ShowdownPanelState", "FinishedState" }, passed);
            Assert.Equal(new[] { 3, 1, 3 }, p.Select(Points));
            var tied = new[] { p[0].Identity, p[2].Identity }.OrderBy(x => x).ToList();
            Assert.Equal(tied, MatchManager.Instance.GetRoundMatch().ShowdownPlayerIds);
            Assert.False(MatchManager.Instance.Match.IsMatchFinished);
            var cards = GameOverScene.UI.ShowdownCandidateParent.GetComponentsInChildren<ShowdownCandidateUI>();
            Assert.Equal(tied.Select(id => MatchManager.Instance.GetPlayerMatchSettings(id).Name), cards.Select(c => c.PlayerName.text));
            Assert.All(cards, c => Assert.NotNull(c.PlayerImage.texture));

            Assert.Equal(new[] { SceneID.InGame }, loads);
            Assert.Equal(tied, MatchManager.Instance.PlayerSettings.Where(s => s.IsInGame).Select(s => s.Identity));
            Assert.Contains(LevelDataManager.ShowdownLevels, l => l.Value == MatchManager.Instance.CurrentLevel);
            RunToNextRound(first);
            Assert.Equal(tied, MapManager.GetPlayers().Select(x => x.Identity).OrderBy(x => x));
            Assert.Equal("", RoundScene.Errors());
        }
    }

    // Goal reached by one player: the winner screen names it, a stat card per player shows its totals and medal, the
    // queue waits for a key, then the match is reset and the set-up is loaded.
    [Fact]
    public void GoalReachedShowsWinnerAndStatCardsThenBackToSetUp()
    {
        using (new World())
        {
            var loads = new List<SceneID>();
            RoundScene.Boot();
            StartRound(GameOverScene.Row(2, "spawn", "basic", "basic", "spawn"), 3, 2, loads);
            RoundScene.RunToPlay();
            PlayerController[] p = GameOverScene.ByPosition();
            RoundScene.Step(p[0].Identity, Right);
            var passed = new List<string>();
            Assert.True(GameOverScene.RunTo<WaitInputState>(passed), RoundScene.Errors());

            Assert.Equal(new[] { "ScorePanelState", "RoundMatchRacePanelState", "RoundMatchWinnerState", "ShowStatCardState", "WaitInputState" }, passed);
            Assert.Equal(new[] { 3, 2 }, p.Select(Points));
            Assert.Equal(new[] { p[0].Identity }, MatchManager.Instance.Match.WinnerIds);
            GameOverUIManager ui = GameOverScene.UI;
            Assert.Equal(MatchManager.Instance.GetPlayerMatchSettings(p[0].Identity).Name, ui.RoundMatchWinnerName.text);
            Assert.Single(ui.RoundMatchWinnerCamera.GetTargets());
            StatCard[] cards = ui.RoundMatchStatisticsPanel.GetComponentsInChildren<StatCard>();
            Assert.Equal(2, cards.Length);
            foreach (PlayerController player in p)
            {
                PlayerMatchStats s = GameOverScene.Stats.GetPlayerMatchStatWithId(player.Identity);
                StatCard card = cards.Single(c => c.PlayerName.text == s.PlayerName);
                Assert.Equal((s.MatchRanking, player.GridCount.ToString(), Points(player).ToString()), (card.Ranking, card.GridText.text, card.PointText.text));
            }
            Assert.Empty(loads);
            EngineHost.RunFrames(30);
            Assert.IsType<WaitInputState>(GameOverScene.State);

            Input.HostPressKey(KeyCode.Space);
            Assert.True(GameOverScene.RunTo<FinishedState>(passed, 5));
            SceneLoadingManager.OnWillLoadScene -= loads.Add;
            Assert.Equal(new[] { SceneID.PreStart }, loads);
            Assert.False(MatchManager.Instance.Match.IsMatchFinished);
            Assert.Empty(MatchManager.Instance.GetRoundMatch().RoundMatchLevelList);
            Assert.Equal("", RoundScene.Errors());
        }
    }
}
