/// <summary>
/// Kind byte that starts every game message sent through Photon. The five Button_* kinds must stay
/// 10 to 14, because SendRevMessage.RevMsg tests that range before any other kind; no other kind
/// may use those values.
/// </summary>
public enum NetworkMessageType : byte
{
    RevSendMsg = 0,
    PlayerInfo = 1,
    ActorList = 2,
    ActorHost = 3,
    SelectColor = 4,
    SelectSkin = 5,
    SelectState = 6,
    GetSelectData = 7,
    PlayerData = 8,
    SelectLevelMoveDir = 9,
    Button_None = 10,
    Button_Left = 11,
    Button_Right = 12,
    Button_Up = 13,
    Button_Down = 14,
    RandomSeed = 15,
    Action = 16,
    InputCount = 17,
    AIPlayerLeave = 18,
    RoundMatchLevelList = 19,
    GameState = 20,
    SelectAction = 21,
    LeaveRoom = 22,
    TransitionToStateRoundMatch = 23,
    LevelIdxList = 24,
}
