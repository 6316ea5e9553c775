/*
 * Stops the player and takes them out of the map: it frees their current grid, parks the position
 * at (-1, -1), clears grid attributes and any pending delayed death, and then raises the death
 * callback.
 */
using UnityEngine;

public class Dead : Status
{
    public override void Enter(PlayerController controller)
    {
        base.Enter(controller);
        controller.StatusSpeedMultiplier = 0;

        // Player should remove from grid data
        if (MapManager.GetGrid(controller.Position) != null)
            MapManager.GetGrid(controller.Position).Leave(controller.Identity);
        
        controller.Position = new Vector2Int(-1, -1);

        controller.CleanGridAttribute();
        controller.CancelDelayedDeath();
        controller.OnPlayerDie();
    }

    public override void Leave(PlayerController controller)
    {
        base.Leave(controller);
        controller.StatusSpeedMultiplier = 1;
    }
}
