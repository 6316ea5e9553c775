/*
 * A grid component with no setup and no event subscriptions.
 */
using UnityEngine;

public class OtherOccupierHolder : GridComponent
{
    protected override void onAwake()
    {
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
    }
}
