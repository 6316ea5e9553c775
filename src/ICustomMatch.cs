/// <summary>
/// A single-game match whose next scene is chosen by the players after the game.
/// </summary>
public interface ICustomMatch
{
    SceneLoadingManager.SceneID NextScene { get; set; }
}
