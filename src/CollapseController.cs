/*
 * Counts down a grid's remaining steps, starting from the "ScrewNum" setup parameter. Each time a
 * player leaves while not in the Idle status, one step is spent and listeners receive the old and
 * new counts. Once the count reaches zero or below, the grid is made unenterable and OnCollapse
 * fires.
 */
using UnityEngine;

public class CollapseController : GridComponent
{
    public event System.Action<int, int> OnNumOfStepsLeftChanged = (a, b) => { };
    private int m_NumOfStepsLeft = 4;

    public int NumOfStepsLeft
    {
        get { return m_NumOfStepsLeft; }
        private set
        {
            var prev = m_NumOfStepsLeft;
            m_NumOfStepsLeft = value;
            if (prev != value)
            {
                OnNumOfStepsLeftChanged(prev, value);
            }
        }
    }

    public System.Action OnCollapse = () => { };

    protected override void onAwake()
    {
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnPlayerLeave += handleOnPlayerLeave;
    }

    private void onInit(System.Collections.Generic.Dictionary<string, int> parameters)
    {
        // Sets the field directly, so the starting value raises no OnNumOfStepsLeftChanged
        // notification.
        m_NumOfStepsLeft = parameters["ScrewNum"];
    }

    private void handleOnPlayerLeave(int identity)
    {
        var player = MapManager.GetPlayer(identity);
        if (player.GetCurrentStatusID() != (int)StatusManager.StatusIdentity.Idle)
        {
            NumOfStepsLeft -= 1;

            if (NumOfStepsLeft <= 0)
            {
                Grid.IsEnterable = false;
                OnCollapse();
            }
        }
    }
}
