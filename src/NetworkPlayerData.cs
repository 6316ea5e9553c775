using System.Collections.Generic;

/// <summary>
/// What one online seat has chosen, kept by NetworkMgr per player number and sent in PlayerData
/// messages. The lists exist from the start, since callers clear them without a null check.
/// </summary>
public class NetworkPlayerData
{
    /// <summary>
    /// A human holds the seat and its data has been received.
    /// </summary>
    public bool isReady = false;
    public bool isAI = false;
    public int color = 0;
    public int skin = 0;
    /// <summary>
    /// A PlayerSettingsPanelUI.SelectState value: 0 leave, 1 skin, 2 colour, 3 ready.
    /// </summary>
    public int selectState = 1;
    public InGameState GameState = InGameState.Initial;
    /// <summary>
    /// Levels this seat picked for a round match, in pick order.
    /// </summary>
    public List<Level> RoundMatchLevelList = new List<Level>();
    /// <summary>
    /// Level numbers (Level.No) this seat's filter allows; the host's list filters the custom match
    /// levels.
    /// </summary>
    public List<int> LevelIdxList = new List<int>();
}
