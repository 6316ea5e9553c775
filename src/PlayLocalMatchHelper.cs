using UnityEngine;

/// <summary>
/// Sets up the match for local play from the title menus. The match is added as a component beside
/// MatchManager, so it lives as long as MatchManager does.
/// </summary>
public class PlayLocalMatchHelper : MonoBehaviour
{
    public void PlayLocalRoundMatch(int goal)
    {
        var match = MatchManager.Instance.gameObject.AddComponent<LocalRoundMatch>();
        match.RoundMatchGoal = goal;
        MatchManager.Instance.SetMatch(match);
    }

    public void PlayLocalCustomMatch()
    {
        var match = MatchManager.Instance.gameObject.AddComponent<LocalCustomMatch>();
        MatchManager.Instance.SetMatch(match);
    }

    /// <summary>
    /// The tutorial always has exactly player 0 as the person playing; the tutorial scene adds its
    /// AI players itself.
    /// </summary>
    public void PlayTutorialMatch(int tutorialLevel)
    {
        MatchManager.Instance.ClearPlayerSettings();
        var match = MatchManager.Instance.gameObject.AddComponent<TutorialMatch>();
        match.TutorialLevel = tutorialLevel;
        MatchManager.Instance.SetMatch(match);
        MatchManager.Instance.JoinPlayer(0, false);
    }
}
