/*
 * While active, lowers the player's AdditionalPriority by 9999 and multiplies speed by
 * ChangeToSpeed. Leave undoes both with the inverse operations, so each Enter must be paired with
 * one Leave.
 */
using UnityEngine;

public class Invincible : Status
{
    [Header("Invincible Settings")]
    public float ChangeToSpeed = 1.3f;

    public override void Enter(PlayerController controller)
    {
        base.Enter(controller);
        controller.AdditionalPriority -= 9999;
        controller.StatusSpeedMultiplier *= ChangeToSpeed;
    }
    public override void Leave(PlayerController controller)
    {
        base.Leave(controller);
        controller.AdditionalPriority += 9999;
        controller.StatusSpeedMultiplier /= ChangeToSpeed;
    }
}
