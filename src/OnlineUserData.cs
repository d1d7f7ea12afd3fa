/// <summary>
/// A platform user (a friend or a player) as listed in an OnlineGameData.
/// </summary>
public class OnlineUserData
{
}
