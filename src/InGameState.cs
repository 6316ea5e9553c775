/// <summary>
/// States of one game, in the order a game passes through them. Initial must stay 0 (the default),
/// and the values fit in a byte because online peers send them as one.
/// </summary>
public enum InGameState
{
    Initial,
    Notification,
    Intro,
    CountDown,
    Play,
    Pause,
    GameOver,
    ShowStatistics,
}
