/*
 * Builds the item lists active this match from three item tables, initialises each included
 * prefab, and counts normal items and coins on the field. Init must run before spawning or
 * updating, and its completion event is where spawners read the lists to sum their weights. Spawn
 * calls collect holders that can take an item, attach the prefab to one at random, update counters
 * and raise a per-kind event. OnItemUsed lowers the counters again. Each frame _Update ticks the
 * enabled item prefabs and then raises OnUpdate, which drives the spawners.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using System.Linq;
using System;

public class ItemManager : MonoBehaviour
{
    //variables
    [Header("Data Reference")]
    [SerializeField] private ItemTable m_ItemDatabase;
    [SerializeField] private ItemTable m_CoinDatabase;
    [SerializeField] private ItemTable m_UnlockableDatabase = null;

    private List<ItemType> m_EnabledItems = null;
    private List<ItemType> m_Coins = null;
    private List<ItemType> m_Unlockables = null;
    /// <summary>
    /// Keyed by item name. Every normal item gets an entry, enabled or not, so increments and
    /// decrements always find their key.
    /// </summary>
    private Dictionary<string, int> m_OnFieldItemCounters = new Dictionary<string, int>();

    public ItemTable ItemDatabase { get { return m_ItemDatabase; } }
    public ItemTable CoinDatabase { get { return m_CoinDatabase; } }
    public ItemTable UnlockableDatabase { get { return m_UnlockableDatabase; } }
    public ReadOnlyCollection<ItemType> EnabledItems { get { return m_EnabledItems.AsReadOnly(); } }

    public int OnFieldItemTotalCount { get; private set; }
    public int SpawnedItemCount { get; private set; }    

    public ReadOnlyCollection<ItemType> Coins { get { return m_Coins.AsReadOnly(); } }
    public int OnFieldCoinTotalCount { get; private set; }

    public ReadOnlyCollection<ItemType> Unlockables { get { return m_Unlockables.AsReadOnly(); } }
    public ReadOnlyCollection<ItemHolder> ItemHolders { get; private set; }

    //Events
    public event Action OnInitComplete = () => { };
    public event Action<float> OnUpdate = (a) => { };
    public event Action<int> OnItemUsedCallback = (a) => { };
    public event Action<ItemType> OnItemSpawned = (a) => { };
    public event Action<ItemType> OnCoinSpawned = (a) => { };
    public event Action<ItemType> OnUnlockableSpawned = (a) => { };

    //methods
    public void Init(List<bool> itemEnable, ReadOnlyCollection<ItemHolder> itemHolders)
    {
        OnFieldItemTotalCount = 0;
        OnFieldCoinTotalCount = 0;
        SpawnedItemCount = 0;

        initEnabledItem(itemEnable);
        initCoins();
        initUnlockables();
        ItemHolders = itemHolders;

        // Raised last, so listeners see the finished lists and holders.
        OnInitComplete();
    }

    private void initEnabledItem(List<bool> itemEnable)
    {
        m_EnabledItems = new List<ItemType>();
        m_OnFieldItemCounters = new Dictionary<string, int>();
        // itemEnable is read by the same index as the item table, so it needs at least as many
        // entries. Duplicate item names make the counter Add throw.
        for (int i = 0; i < m_ItemDatabase.ItemTypeTable.Count; i++)
        {
            ItemType item = m_ItemDatabase.ItemTypeTable[i];
            if (itemEnable[i])
            {
                item.ItemPrefab.Init(this);
                m_EnabledItems.Add(item);
            }
            m_OnFieldItemCounters.Add(item.Name, 0);
        }
    }

    private void initCoins()
    {
        m_Coins = new List<ItemType>();
        for (int i = 0; i < CoinDatabase.ItemTypeTable.Count; i++)
        {
            ItemType item = CoinDatabase.ItemTypeTable[i];
            item.ItemPrefab.Init(this);
            m_Coins.Add(item);
        }
    }

    private void initUnlockables()
    {
        m_Unlockables = new List<ItemType>();
        for (int i = 0; i < UnlockableDatabase.ItemTypeTable.Count; i++)
        {
            ItemType item = UnlockableDatabase.ItemTypeTable[i];
            item.ItemPrefab.Init(this);
            // Every unlockable prefab must be an UnlockableItem, otherwise the cast yields null
            // and this throws. Unlockables with nothing left locked are initialised but never
            // offered.
            if ((item.ItemPrefab as UnlockableItem).HasLockedUnlockable)
            {
                m_Unlockables.Add(item);
            }
        }
    }

    public void _Update(float timeStep)
    {
        foreach (ItemType item in EnabledItems)
        {
            item.ItemPrefab._Update(timeStep);
        }
        // The spawners subscribe to this event, so they run after all enabled items have updated.
        OnUpdate(timeStep);
    }

    public void OnItemUsed(int identity)
    {
        // Identities 0 to 4 are normal items and index the item table directly, so the table order
        // must match the enum. Unlockables only reach the callback.
        if (identity < (int)ItemIdentity.NumOfNormalItem)
        {
            ItemType itemType = ItemDatabase.ItemTypeTable[identity];
            m_OnFieldItemCounters[itemType.Name] -= 1;
            OnFieldItemTotalCount -= 1;
        }
        else if (identity == (int)ItemIdentity.Coin)
        {
            OnFieldCoinTotalCount -= 1;
        }
        OnItemUsedCallback(identity);
    }

    /// <summary>
    /// NumOfNormalItem equals 5 and serves as the count of normal kinds, so Coin is 6 and
    /// Unlockable is 7.
    /// </summary>
    public enum ItemIdentity
    {
        Wind,
        Ice,
        Holy,
        Dark,
        Star,        
        NumOfNormalItem,
        Coin,
        Unlockable,
    }

    //method
    public bool SpawnTutorialItem(ItemType type, int forceSpawnOnGridGroup = -1)
    {
        bool success = false;
        Item item = type.ItemPrefab;

        //Setup the spawned item
        bool containsValidSpawnPos = false;
        List<ItemHolder> validItemHolders = new List<ItemHolder>();
        foreach (ItemHolder holder in ItemHolders)
        {
            if (forceSpawnOnGridGroup >= 0)
            {
                //force spawning on specified grid group
                if (holder.Grid.GridGroup != forceSpawnOnGridGroup)
                {
                    continue;
                }
            }
            else if(item.Identity < (int)ItemIdentity.NumOfNormalItem && (!SpawnGridGroupChecker.Instance.IsSpawnable(SpawnType.NormalItem, holder.Grid.GridGroup)))
            {
                continue;
            }
            if (holder.CanSpawnItem)
            {
                containsValidSpawnPos = true;
                validItemHolders.Add(holder);                
            }
        }

        if (!containsValidSpawnPos)
        {
            return false;
        }
        
        // Unlike the other spawn calls, this attaches the item to every valid holder and counts
        // each one, so three free holders add three items.
        for(int i=0; i<validItemHolders.Count; i++)
        {
            ItemHolder itemHolder = validItemHolders[i];
            if (attachSpawnedItem(itemHolder, item))
            {
                success = true;
                m_OnFieldItemCounters[type.Name] += 1;
                OnFieldItemTotalCount += 1;
                SpawnedItemCount += 1;
                OnItemSpawned(type);
            }
        }

        return success;
    }

    public bool SpawnNormalItem(ItemType type, int forceSpawnOnGridGroup = -1)
    {
        //Setup the spawned item
        bool success = spawnItem(type.ItemPrefab, forceSpawnOnGridGroup);
        // Counters rise only after a holder took the item, which lets OnItemUsed balance them
        // later.
        if (success)
        {
            m_OnFieldItemCounters[type.Name] += 1;
            OnFieldItemTotalCount += 1;
            SpawnedItemCount += 1;
            OnItemSpawned(type);
        }
        return success;
    }

    public bool SpawnCoin(ItemType type, int forceSpawnOnGridGroup = -1)
    {
        bool success = spawnItem(type.ItemPrefab, forceSpawnOnGridGroup);

        if (success)
        {
            OnFieldCoinTotalCount += 1;
            OnCoinSpawned(type);
        }

        return success;
    }

    public bool SpawnUnlockable(ItemType type, int forceSpawnOnGridGroup = -1)
    {
        bool success = spawnItem(type.ItemPrefab, forceSpawnOnGridGroup);
        // Unlockables raise their event but change no on-field counter.
        if (success)
        {
            OnUnlockableSpawned(type);
        }
        return success;
    }

    private bool spawnItem(Item item, int forceSpawnOnGridGroup, bool isTutorial = false)
    {
        bool success = false;

        List<ItemHolder> validItemHolders = new List<ItemHolder>();
        foreach (ItemHolder holder in ItemHolders)
        {
            // A forced group overrides the spawn checker. Without one, only normal items (identity
            // below 5) are limited to the groups the checker allows, while coins and unlockables
            // may use any free holder.
            if (forceSpawnOnGridGroup >= 0)
            {
                //force spawning on specified grid group
                if (holder.Grid.GridGroup != forceSpawnOnGridGroup)
                {
                    continue;
                }
            }
            else if (item.Identity < (int)ItemIdentity.NumOfNormalItem && (!SpawnGridGroupChecker.Instance.IsSpawnable(SpawnType.NormalItem, holder.Grid.GridGroup)))
            {
                continue;
            }
            if (holder.CanSpawnItem)
            {
                success = true;
                validItemHolders.Add(holder);
            }
        }

        // If no free holder is in the allowed groups, nothing is attached and the caller's
        // counters stay unchanged.
        if (!success)
        {
            return false;
        }

        // Integer Range excludes its upper bound, so idx is a valid index into the non-empty list.
        int idx = UnityEngine.Random.Range(0, validItemHolders.Count);
        ItemHolder validItemHolder = validItemHolders[idx];

        return attachSpawnedItem(validItemHolder, item);

    }
    private bool attachSpawnedItem(ItemHolder itemHolder, Item item)
    {
        // A null item is not attached, and the false result keeps the callers' counters from
        // moving.
        if (item == null)
        {
            Debug.Log("Attached item is null.");
            return false;
        }
        itemHolder.AttachItem(item);
        return true;
    }
}
