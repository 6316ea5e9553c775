/*
 * At setup, sets the playback speed of every clip in the rotate Animation from the SpeedEffect
 * parameter, so the spin speed reflects the tile's strength.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeedUpAnimationController : GridComponent
{
    #region Events
    #endregion

    #region Public Properties
    #endregion

    #region Private Properties
    #endregion

    #region References
    [SerializeField]
    private Animation m_RotateAnimation;
    #endregion

    #region Settings
    /// <summary>
    /// Indexed by SpeedEffect 0 to 3; any other value makes the lookup throw.
    /// </summary>
    private static readonly float[] c_RotateSpeedTable = new float[4]
        {
            0.2f,
            0.35f,
            1.2f,
            2f
        };
    #endregion

    #region Private Member
    #endregion

    #region Getters & Setters
    #endregion

    #region MonoBehaviour Functions
    #endregion

    #region GridComponent Interface Methods
    protected override void onAwake()
    {

    }
    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
    }
    #endregion

    #region Other Methods
    private void onInit(Dictionary<string, int> parameters)
    {
        var power = parameters["SpeedEffect"];

        // Enumerating an Animation yields its AnimationStates, so every clip gets the same speed.
        foreach (AnimationState anim in m_RotateAnimation)
        {
            anim.speed = c_RotateSpeedTable[power];
        }
    }
    #endregion
}
