/*
 * Charges a master grid toward capture while a non-owner stands on it, and on full charge hands
 * the master and every slave to the occupying player. Entering as a non-owner resets the charge to
 * zero and starts charging, and leaving stops it. Each update adds the time step times a
 * multiplier taken from the "ChargeSpeed" parameter. The full charge grows with the number of
 * slaves passed to SetupSlaves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MasterController : GridComponent
{
    /// <summary>
    /// Each grid, the master included, adds this much to FullCharge.
    /// </summary>
    private const float c_ChargePerGrid = 0.2f;

    public System.Action<System.Collections.ObjectModel.ReadOnlyCollection<SlaveController>> OnSetupSlaves =
        a => { };

    public System.Collections.ObjectModel.ReadOnlyCollection<SlaveController> Slaves
    {
        get { return m_Slaves.AsReadOnly(); }
    }

    /// <summary>
    /// Set only by SetupSlaves, which keeps the caller's list itself; Slaves wraps it on each
    /// access.
    /// </summary>
    private System.Collections.Generic.List<SlaveController> m_Slaves;

    public System.Action<float, float> OnChargeProgressChanged = (a, b) => { };

    private float m_Charge = 0f;
    private float m_ChargeSpeedMultiplier = 1f;

    public float FullCharge { get; private set; }

    public float Charge
    {
        get { return m_Charge; }
        private set
        {
            var prev = m_Charge;
            m_Charge = value;
            if (prev != value)
            {
                // Listeners get the old and new charge as fractions of FullCharge, clamped to
                // 0..1.
                OnChargeProgressChanged(Mathf.Clamp01(prev / FullCharge), Mathf.Clamp01(m_Charge / FullCharge));
            }
        }
    }

    public float ChargeProgress
    {
        get { return Mathf.Clamp01(Charge / FullCharge); }
    }

    public System.Action OnBeginCharge = () => { };

    public System.Action OnTerminateCharge = () => { };

    public System.Action OnChargeComplete = () => { };

    private bool m_IsCharging = false;

    public bool IsCharging
    {
        get { return m_IsCharging; }
        private set
        {
            var prev = m_IsCharging;
            m_IsCharging = value;
            // Completion therefore emits OnChargeComplete and then OnTerminateCharge.
            if (prev != value)
            {
                if (value)
                {
                    OnBeginCharge();
                }
                else if (!value)
                {
                    OnTerminateCharge();
                }
            }
        }
    }

    protected override void onAwake()
    {
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnUpdate += onUpdate;
        gridBase.OnPlayerEnter += handleOnPlayerEnter;
        gridBase.OnPlayerLeave += handleOnPlayerLeave;
    }

    private void onInit(System.Collections.Generic.Dictionary<string, int> parameters)
    {
        var chargeSpd = parameters["ChargeSpeed"];

        // Levels 1 to 5 map to multipliers from 0.5 to 2.5 in steps of 0.5; any other level leaves
        // the multiplier at 1.
        if (chargeSpd == 1)
        {
            m_ChargeSpeedMultiplier = 0.5f;
        }
        else if (chargeSpd == 2)
        {
            m_ChargeSpeedMultiplier = 1f;
        }
        else if (chargeSpd == 3)
        {
            m_ChargeSpeedMultiplier = 1.5f;
        }
        else if (chargeSpd == 4)
        {
            m_ChargeSpeedMultiplier = 2f;
        }
        else if (chargeSpd == 5)
        {
            m_ChargeSpeedMultiplier = 2.5f;
        }
    }

    private void onUpdate(float timeStep)
    {
        if (IsCharging)
        {
            var nextCharge = Charge + timeStep * m_ChargeSpeedMultiplier;

            // Two slaves give a FullCharge of 0.6, which at level 3 (1.5 per second) fills after
            // 0.4 seconds of updates. The last step is capped at FullCharge, and the occupier
            // takes the master before every slave.
            if (nextCharge >= FullCharge)
            {
                Charge = FullCharge;
                Grid.TakeOver(Grid.PlayerOccupier);

                foreach (var slave in Slaves)
                {
                    slave.Grid.TakeOver(Grid.PlayerOccupier);
                }

                OnChargeComplete();
                IsCharging = false;
            }
            else
            {
                Charge = nextCharge;
            }
        }
    }

    private void handleOnPlayerEnter(int identity)
    {
        if (identity != Grid.Owner)
        {
            // Resetting the charge before setting IsCharging reports the drop to 0 ahead of
            // OnBeginCharge.
            Charge = 0f;
            IsCharging = true;
        }
    }

    private void handleOnPlayerLeave(int identity)
    {
        if (IsCharging)
        {
            IsCharging = false;
        }
    }

    public void SetupSlaves(System.Collections.Generic.List<SlaveController> slaves)
    {
        m_Slaves = slaves;
        // FullCharge stays 0 until this runs.
        FullCharge = calculateFullCharge(m_Slaves.Count);
        OnSetupSlaves(Slaves);
    }

    private float calculateFullCharge(int numOfSlaves)
    {
        // Two slaves give (2 + 1) × 0.2 = 0.6.
        return (numOfSlaves + 1) * c_ChargePerGrid;
    }
}
