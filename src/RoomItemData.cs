/*
 * Plain record of one listed room, built from Photon room info and read by RoomItemUI.
 */
using UnityEngine;

public class RoomItemData
{
    /// <summary>
    /// The values work as two bits: 1 marks in game and 2 marks private, so PrivateInGame is 3.
    /// </summary>
    public enum RoomStatus
    {
        PublicPreparing = 0,
        PublicInGame,
        PrivatePreparing,
        PrivateInGame
    }

    public string RoomId;
    public int PlayerCount;
    public RoomStatus Status;
    public string Name;
    public MatchManager.MatchType MatchType;
    public string MatchName;
    public string Password;

    public RoomItemData(string id, int player, RoomStatus status, string name, MatchManager.MatchType matchType, string matchName, string password = "")
    {
        RoomId = id;
        PlayerCount = player;
        Status = status;
        Name = name;
        MatchType = matchType;
        MatchName = matchName;
        Password = password;
    }
}
