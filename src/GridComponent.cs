/*
 * Base for per-grid behaviours. Awake caches the sibling GridBase, runs the subclass's onAwake and
 * then lets it subscribe to GridBase events, in that order.
 */
using UnityEngine;

[RequireComponent(typeof(GridBase))]
public abstract class GridComponent : MonoBehaviour
{
    public GridBase Grid { get; private set; }

    private void Awake()
    {
        Grid = GetComponent<GridBase>();
        onAwake();

        registerGridBaseEvent(Grid);
    }

    protected abstract void onAwake();

    protected abstract void registerGridBaseEvent(GridBase gridBase);

    void Start()
    {
        
    }
}
