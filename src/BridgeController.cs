/*
 * Stores a bridge's level, taken from the grid's GridGroup parameter at setup, and makes the
 * bridge enterable when Appear is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public class BridgeController : GridComponent
{
    int m_Level;
    public int BridgeLevel
    {
        get => m_Level;
    }

    protected override void onAwake()
    {
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
    }

    private void onInit(Dictionary<string, int> parameters)
    {
        // The indexer throws if the parameters lack GridGroup.
        m_Level = parameters["GridGroup"];
    }

    public void Appear()
    {
        // Raises OnIsEnterableChanged only when the flag actually flips, which starts the bridge's
        // dissolve animation.
        Grid.IsEnterable = true;
    }
}
