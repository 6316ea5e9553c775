using System;

/// <summary>
/// One player's seat in the current match: who plays it and how it looks. MatchManager keeps these
/// in PlayerSettings, sorted by Identity.
/// </summary>
public class PlayerMatchSettings
{
    /// <summary>
    /// Raised with (Identity, IsAI) when IsAI really changes, for example when a dropped online
    /// player's seat is handed to AI.
    /// </summary>
    public event Action<int, bool> OnIsAIChanged = (id, isAI) => { };

    public int Identity { get; private set; }
    public string Name { get; set; }
    public int ColorId { get; set; }
    public int SkinId { get; set; }

    public bool IsAI
    {
        get { return m_IsAI; }
        set
        {
            if (m_IsAI == value) return;
            m_IsAI = value;
            OnIsAIChanged(Identity, value);
        }
    }

    /// <summary>
    /// Whether the seat plays in the next game; a showdown leaves the other players out.
    /// </summary>
    public bool IsInGame { get; set; }

    /// <summary>
    /// Controlled on this machine: every seat offline, only this client's own seat online.
    /// </summary>
    public bool IsLocal
    {
        get { return !NetworkMgr.Ins.InRoom || Identity == NetworkMgr.Ins.PlayerNum; }
    }

    private bool m_IsAI = false;

    public PlayerMatchSettings(int identity)
    {
        Identity = identity;
    }

    public void InitialSetup(string name, int colorId, int skinId)
    {
        Name = name;
        ColorId = colorId;
        SkinId = skinId;
    }
}
