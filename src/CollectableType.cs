/// <summary>
/// Kinds of collectables; NumOfCollectables is the count and stays last.
/// </summary>
public enum CollectableType
{
    Skin,
    Emoji,
    NumOfCollectables,
}
