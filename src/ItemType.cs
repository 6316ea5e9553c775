/// <summary>
/// One entry of an ItemTable: the item's name, its prefab and its spawn weight. Spawners draw items
/// in proportion to Probability; a negative weight never spawns.
/// </summary>
[System.Serializable]
public class ItemType
{
    public string Name;
    public Item ItemPrefab;
    public float Probability;
}
