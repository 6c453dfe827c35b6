/// <summary>
/// Plain data holder: status, character, skin, combo, experience, room, player name, remaining time
/// and error text.
/// </summary>
public class FriendBattlePVPStateinfo
{
	public enumFriendBattlePVPStateinfo Status;

	public int charId;

	public int charLevel;

	public int skinId;

	public int comboId;

	public int exp;

	public string roomName;

	public string playerName;

	public int remainTime;

	public string errorInfo;
}
