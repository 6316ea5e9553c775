/// <summary>
/// A timed effect lying on one tile (fire, umbrella). GridEffectHolder keeps the effects of its tile,
/// forwards the tile's player events to them and drops them once IsToRemove reports true.
/// </summary>
public interface GridEffect
{
    GridEffectEnum GetEffectEnum();

    /// <summary>
    /// An exclusive effect clears every other effect of the tile when added and keeps the others out.
    /// </summary>
    bool IsExclusive();

    bool IsToRemove();

    /// <summary>
    /// Asked when a new effect of the same type arrives: true lets the new one replace this one.
    /// </summary>
    bool OnReplace();

    void OnPlayerEnterGrid(int identity);
    void OnPlayerLeaveGrid(int identity);
    void OnPlayerStayGrid(int identity);
    void OnPlayerTakeOverGrid(int identity);

    void _Update(float deltaTime);
    void _Init(GridBase grid);
    void _Terminate();
}
