/// <summary>
/// Kinds of tile effect. GridEffectHolder compares exclusive effects by this order.
/// </summary>
public enum GridEffectEnum
{
    Burning,
    Umbrella
}
