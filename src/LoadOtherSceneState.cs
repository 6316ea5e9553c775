/// <summary>
/// A title state whose exit and per-frame action both do nothing.
/// </summary>
public class LoadOtherSceneState : TitleState
{
	protected override void onExit(TitleState nextState) {}

	protected override void doAction(float timeStep) {}
}
