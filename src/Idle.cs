/*
 * Makes the player immune to items while active. Its overrides skip the base class, so the status
 * timer is never reset or counted down here.
 */
using UnityEngine;

public class Idle : Status
{
    public override void Enter(PlayerController controller)
    {
        controller.IsImmuneToItem = true;
    }

    public override void Stay(PlayerController controller, float timeStep)
    {
        
    }

    public override void Leave(PlayerController controller)
    {
        controller.IsImmuneToItem = false;
    }
}
