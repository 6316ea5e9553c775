using UnityEngine;

/// <summary>
/// Sets up the match for an online room. The match is added as a component beside MatchManager, so
/// it lives as long as MatchManager does.
/// </summary>
public class PlayOnlineMatchHelper : MonoBehaviour
{
    public void PlayOnlineRoundMatch(int goal)
    {
        var match = MatchManager.Instance.gameObject.AddComponent<OnlineRoundMatch>();
        match.RoundMatchGoal = goal;
        MatchManager.Instance.SetMatch(match);
    }

    public void PlayOnlineCustomMatch()
    {
        var match = MatchManager.Instance.gameObject.AddComponent<OnlineCustomMatch>();
        MatchManager.Instance.SetMatch(match);
    }
}
