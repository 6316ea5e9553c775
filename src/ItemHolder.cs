/*
 * Holds at most one item and its spawned instance on a grid. AttachItem places the instance 0.1
 * above the grid. When a living player finishes entering, the item runs Execute for that player
 * and is told its instance was eaten, then DetachItem recycles the instance and clears both
 * references.
 */
using UnityEngine;

public class ItemHolder : GridComponent
{
    public Item OnGridItem { get; private set; }
    
    public GameObject OnGridItemInstance { get; private set; }

    public bool CanSpawnItem
    {
        // Spawning needs no current item, no occupying player (-1) and an enterable grid.
        get { return OnGridItem == null && Grid.PlayerOccupier == -1 && Grid.IsEnterable; }
    }

    protected override void onAwake()
    {
        
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnPostPlayerEnter += handleOnPostPlayerEnter;
    }

    private void handleOnPostPlayerEnter(int identity)
    {
        if (!MapManager.GetPlayer(identity).IsDead() && OnGridItem)
        {
            itemEatenBy(identity);
        }
    }

    public void AttachItem(Item item)
    {
        OnGridItem = item;
        
        if (item == null)
        {
            Debug.LogWarning("An null itme is attached on ItemHolder at " + Grid.Position);
        }
        else if (item.Instance == null)
        {
            Debug.LogWarning("The item has no instance set");
        }
		
        OnGridItemInstance = item.GetInstance();
        OnGridItemInstance.transform.position = new Vector3(transform.position.x, transform.position.y+0.1f, transform.position.z);
        
        item.OnInstanceSpawned(OnGridItemInstance);
    }

    public void DetachItem()
    {
        // Detaching from an empty holder only logs a warning.
        if (!OnGridItem)
        {
            Debug.LogWarning("No item to be detached");
            return;
        }
        
        OnGridItem.RecycleInstance(OnGridItemInstance);
        OnGridItemInstance = null;
        OnGridItem = null;
    }
    
    private void itemEatenBy(int identity)
    {
        if (OnGridItem)
        {
            OnGridItem.Execute(identity);
            // Execute runs before the eaten notification, and both run before the instance is
            // recycled.
            OnGridItem.OnInstanceEaten(OnGridItemInstance, identity);
        }
        
        DetachItem();
    }
}
