/*
 * Scales the player's status speed multiplier by ChangeToSpeed while active, can ease it back
 * toward full speed as the status timer moves, and sets it to 1 on leave.
 */
using UnityEngine;

public class ChangeSpeed : Status
{
    [Header("ChangeSpeed Settings")]
    public float ChangeToSpeed = 0.5f;
    [SerializeField]
    private bool m_GraduallyRecover;

    public override void Enter(PlayerController controller)
    {
        base.Enter(controller);
        controller.StatusSpeedMultiplier *= ChangeToSpeed;
    }

    public override void Stay(PlayerController controller, float timeStep)
    {
        if(m_GraduallyRecover == true)
        {
            // With gradual recovery the old factor ChangeToSpeed + (1 - ChangeToSpeed) * (1 -
            // StatusTimer / durationTime) is divided out, the base Stay updates the timer, then
            // the new factor is multiplied in. For example, ChangeToSpeed 0.5 and StatusTimer 3 of
            // 5 give 0.5 + 0.5 * 0.4 = 0.7.
            float a = 1.0f - controller.StatusTimer / durationTime;
            controller.StatusSpeedMultiplier /= ChangeToSpeed + (1.0f - ChangeToSpeed) * a;
            base.Stay(controller, timeStep);
            float b = 1.0f - controller.StatusTimer / durationTime;
            controller.StatusSpeedMultiplier *= ChangeToSpeed + (1.0f - ChangeToSpeed) * b;
        }
        else
            base.Stay(controller, timeStep);
    }

    public override void Leave(PlayerController controller)
    {
        base.Leave(controller);
        controller.StatusSpeedMultiplier = 1;
    }
}
