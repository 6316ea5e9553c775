/// <summary>
/// What is spawning. The first four index LevelSettings.SpawnAreaSets (the grid groups each may use);
/// FFA must stay last.
/// </summary>
public enum SpawnType
{
    NormalItem,
    Ghost,
    Bomb,
    Umbrella,
    FFA
}
