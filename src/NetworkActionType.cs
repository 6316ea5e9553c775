/// <summary>
/// Host actions sent with a random seed in a NetworkMessageType.Action message; written as one
/// byte, and receivers ignore values they do not know.
/// </summary>
public enum NetworkActionType : byte
{
    GameStartLoadScene,
    SelectCustomMatchPageFirstSelector,
    GameCustomStartLoadScene,
}
