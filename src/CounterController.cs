/*
 * Counts hostile entries into a grid. Each entry by a player who is not the current owner adds
 * one, restarts the recovery timer and makes that player the owner. When the count reaches the
 * "CounterNum" parameter, that player is set Dead, the count returns to 0 and
 * OnCounterExecutePlayer fires. Meanwhile a positive count drops by one for every 5 seconds
 * without such an entry.
 */
using UnityEngine;

public class CounterController : GridComponent
{
    private const float c_RecoverTime = 5f;

    private int m_MaxCount;
    
    public System.Action<int, int> OnCounterChanged = (a, b) => { };

    private int m_Counter = 0;

    public int Counter
    {
        get { return m_Counter; }
        private set
        {
            var prev = m_Counter;
            m_Counter = value;
            if (prev != value)
            {
                OnCounterChanged(prev, value);
            }
        }
    }
    
    public System.Action<float, float> OnRecoverTimerChanged = (a, b) => { };

    private float m_RecoverTimer = 0f;

    public float RecoverTimer
    {
        get { return m_RecoverTimer; }
        private set
        {
            var prev = m_RecoverTimer;
            m_RecoverTimer = value;
            if (prev != value)
            {
                OnRecoverTimerChanged(prev, value);
            }
        }
    }

    public System.Action<int> OnCounterExecutePlayer = a => { };

    protected override void onAwake()
    {
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnSetupParameters += onInit;
        gridBase.OnUpdate += onUpdate;
        gridBase.OnPostPlayerEnter += handleOnPostPlayerEnter;
    }

    void onInit(System.Collections.Generic.Dictionary<string, int> parameters)
    {
        m_MaxCount = parameters["CounterNum"];
    }

    void onUpdate(float timeStep)
    {
        if (Counter > 0)
        {
            RecoverTimer += timeStep;
            // The comparison is strict, and any time beyond 5 seconds is discarded when the timer
            // resets.
            if (RecoverTimer > c_RecoverTime)
            {
                Counter -= 1;
                RecoverTimer = 0;
            }
        }
    }

    void handleOnPostPlayerEnter(int identity)
    {
        if (Grid.Owner != identity)
        {
            Counter = Counter + 1;
            RecoverTimer = 0f;
            Grid.TakeOver(identity);
            // With CounterNum 3, three such entries before any decay move the count to 1, 2 and
            // then 3, and the third entrant dies.
            if (Counter >= m_MaxCount)
            {
                Counter = 0;
                MapManager.GetPlayer(identity).ChangeStatus(StatusManager.StatusIdentity.Dead);
                OnCounterExecutePlayer(identity);
            }
        }
    }
}
