using UnityEngine;

/// <summary>
/// How a skin turns the cube during a roll. Without one, PlayerController turns its transform about the
/// leading bottom edge itself.
/// </summary>
public interface IMovementModule
{
    /// <summary>
    /// Turns body by degrees about axis through pivot: one step of a roll to the next tile.
    /// </summary>
    void Roll(Transform body, Vector3 pivot, Vector3 axis, float degrees);
}
