/// <summary>
/// Grid component that calls the grid's TakeOver with a player's identity as soon as that player
/// enters the grid.
/// </summary>
public class TakeOverOnEnter : GridComponent {
	protected override void onAwake() {
	}

	protected override void registerGridBaseEvent(GridBase gridBase) {
		gridBase.OnPlayerEnter += handleOnPlayerEnter;
	}

	private void handleOnPlayerEnter(int identity) {
		Grid.TakeOver(identity);
	}
}
