/*
 * Runs a looping spike trap on a grid through four timed states: Hidden, Showing, Stay and Hiding.
 * One timer measures time since the cycle began. Each update compares it with cumulative
 * thresholds, moves to the next state, and raises events when the state or timer changes and when
 * the spikes go on or off. A player who stays on the grid, or is about to enter it, while the
 * spikes are showing or staying is set to Dead. OnSpikeExecutePlayer fires if that change
 * succeeds. The DelayOffset parameter shifts the starting point in the cycle by eighths.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpikeController : GridComponent {
	public const float c_HiddenTime = 3.1f;
	public const float c_ShowingTime = 0.1f;
	public const float c_StayTime = 0.6f;
	public const float c_HidingTime = 0.3f;
	/// <summary>
	/// One cycle lasts 4.1 s. Measured from the cycle start, Showing begins after 3.1, Stay after
	/// 3.2, Hiding after 3.8, and the cycle returns to Hidden after 4.1.
	/// </summary>
	public const float c_TotalDuration = c_ShowingTime + c_StayTime + c_HidingTime + c_HiddenTime;

	public enum SpikeState {
		Hidden = 0,
		Showing = 1,
		Stay = 2,
		Hiding = 3
	}

	public System.Action<SpikeState, SpikeState> OnSpikeStateChanged = (a, b) => {};
	public System.Action<float, float> OnStateTimerChanged = (a, b) => {};
	public System.Action OnSpikeOn = () => {};
	public System.Action OnSpikeOff = () => {};
	public System.Action<int> OnSpikeExecutePlayer = (a) => {};

	private SpikeState m_State;
	public SpikeState State {
		get { return m_State; }
		// Writes through this setter raise OnSpikeStateChanged only on a real change; direct
		// writes to m_State raise nothing.
		private set {
			SpikeState temp = m_State;
			m_State = value;
			if (temp != value) { OnSpikeStateChanged(temp, value); }
		}
	}

	private float m_StateTimer;
	public float StateTimer {
		get { return m_StateTimer; }
		private set {
			float temp = m_StateTimer;
			m_StateTimer = value;
			if (temp != value) { OnStateTimerChanged(temp, value); }
		}
	}

	public bool IsDangerous {
		get { return State == SpikeState.Showing || State == SpikeState.Stay; }
	}

	protected override void onAwake() {
	}

	protected override void registerGridBaseEvent(GridBase gridBase) {
		gridBase.OnSetupParameters += onInit;
		gridBase.OnUpdate += onUpdate;
        gridBase.OnPlayerStay += handleOnPlayerStay;
        gridBase.OnPrePlayerEnter += handleOnPrePlayerEnter;

    }

	private void onInit(Dictionary<string, int> parameters) {
		int delayOffset = parameters["DelayOffset"];

		// Only DelayOffset modulo 8 matters, and each step starts the spike one eighth of a cycle
		// further along. For example, offset 2 gives 3.1 - 2*4.1/8 = 2.075, so the spike starts
		// Hidden and shows after about 1.025 s. A negative offset keeps its sign through %, which
		// pushes the timer past a full cycle, and the first branch below wraps it. Fields are
		// written directly, so no events fire here.
		delayOffset %= 8;

		m_StateTimer = c_HiddenTime - delayOffset * c_TotalDuration / 8;

		if (m_StateTimer > c_TotalDuration) {
			m_State = SpikeState.Hidden;
			m_StateTimer -= c_TotalDuration;
			return;
		}

		if (m_StateTimer > c_HiddenTime + c_ShowingTime + c_StayTime) {
			m_State = SpikeState.Hiding;
			return;
		}

		if (m_StateTimer > c_HiddenTime + c_ShowingTime) {
			m_State = SpikeState.Stay;
			return;
		}

		if (m_StateTimer > c_HiddenTime) {
			m_State = SpikeState.Showing;
		}
	}

	private void onUpdate(float timeStep) {
		// The switch runs once per update, so at most one state change happens per update, even
		// after a long step.
		StateTimer += timeStep;

		switch (State) {
			case SpikeState.Hidden:
				if (StateTimer > c_HiddenTime) {
					State = SpikeState.Showing;
					spikeOn();
				}
				break;
			case SpikeState.Showing:
				if (StateTimer > c_HiddenTime + c_ShowingTime) {
					State = SpikeState.Stay;
				}
				break;
			case SpikeState.Stay:
				if (StateTimer > c_HiddenTime + c_ShowingTime + c_StayTime) {
					State = SpikeState.Hiding;
					spikeOff();
				}
				break;
			case SpikeState.Hiding:
				if (StateTimer > c_TotalDuration) {
					State = SpikeState.Hidden;
					// The timer is reset to 0 instead of carrying the overshoot, so any extra time
					// from the last step is dropped.
					StateTimer = 0;
				}
				break;
		}
	}

	private void handleOnPlayerStay(int identity) {
		if (!IsDangerous) { return; }
		
		var player = MapManager.GetPlayer(identity);
		// The event fires only when the status change is accepted.
		if (player.ChangeStatus(StatusManager.StatusIdentity.Dead)) {
			OnSpikeExecutePlayer(identity);
		}
	}

    private void handleOnPrePlayerEnter(int identity) {
		if (!IsDangerous) { return; }
		
		var player = MapManager.GetPlayer(identity);
		if (player.ChangeStatus(StatusManager.StatusIdentity.Dead)) {
			OnSpikeExecutePlayer(identity);
		}
    }

	/// <summary>
	/// Moves the timer to the start of the chosen state. The timer write bypasses
	/// OnStateTimerChanged, while the state write still raises OnSpikeStateChanged.
	/// </summary>
	public void ForceChangeState(SpikeState state) {
		switch (state) {
			case SpikeState.Hidden:
				m_StateTimer = 0f;
				break;
			case SpikeState.Showing:
				m_StateTimer = c_HiddenTime;
				break;
			case SpikeState.Stay:
				m_StateTimer = c_HiddenTime + c_ShowingTime;
				break;
			case SpikeState.Hiding:
				m_StateTimer = c_HiddenTime + c_ShowingTime + c_StayTime;
				break;
			default:
				break;
		}

		State = state;
	}

	/// <summary>
	/// Projects the timer forward, wraps it into one cycle and classifies the result. With the
	/// timer at 2.0, an interval of 1.5 gives 3.5, which is Stay, so true. An interval of 3.0 gives
	/// 5.0, which wraps to 0.9 and is Hidden, so false.
	/// </summary>
	public bool IsDangerousAfter(float interval) {
		float time = m_StateTimer + interval;

		float duration = c_TotalDuration;

		if (time > duration) {
			time %= duration;
		}

		SpikeState state = m_State;
		if (time > c_TotalDuration) {
			state = SpikeState.Hidden;
		}
		else if (time > c_HiddenTime + c_ShowingTime + c_StayTime) {
			state = SpikeState.Hiding;
		}
		else if (time > c_HiddenTime + c_ShowingTime) {
			state = SpikeState.Stay;
		}
		else if (time > c_HiddenTime) {
			state = SpikeState.Showing;
		}
		else {
			state = SpikeState.Hidden;
		}

		return state == SpikeState.Stay || state == SpikeState.Showing;
	}

	private void spikeOn() {
		OnSpikeOn();
	}

	private void spikeOff() {
		OnSpikeOff();
	}
}
