/*
 * Data record for an online game: an identifier, lobby and room names, and a player list sized to
 * GameData.maxPlayers.
 */
using System.Collections.Generic;

public class OnlineGameData
{
    /// <summary>
    /// Empty string held as object; the parameterless constructor uses it as the ID.
    /// </summary>
    public static readonly object kInvalidID = string.Empty;

    public object ID;
    public string LobbyName;
    public string RoomName;
    public List<OnlineUserData> Players;

    public OnlineGameData()
    {
        this.ID = kInvalidID;
        this.LobbyName = string.Empty;
        this.RoomName = string.Empty;        
        this.Players = new List<OnlineUserData>(GameData.maxPlayers);
    }
    public OnlineGameData(object inID, string inLobbyName, string inRoomName, OnlineUserData[] inPlayers)
    {
        this.ID = inID;
        this.LobbyName = inLobbyName;
        this.RoomName = inRoomName;
        this.Players = new List<OnlineUserData>(GameData.maxPlayers);
        if (inPlayers != null)
        {
            // Copies at most maxPlayers entries, e.g. a limit of 4 with 6 given keeps the first 4;
            // a null array leaves the list empty.
            for (int i = 0; i < GameData.maxPlayers && i < inPlayers.Length; ++i)
            {
                this.Players.Add(inPlayers[i]);
            }
        }
    }

    public int GetCurrentPlayerCount()
    {
        return this.Players.Count;
    }
}
