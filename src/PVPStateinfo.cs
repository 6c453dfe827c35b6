/// <summary>
/// Plain data holder: status, character, skin, combo, experience, ai_level, room and player name.
/// </summary>
public class PVPStateinfo
{
	public PVPStateMatchState Status;

	public int charId;

	public int charLevel;

	public int skinId;

	public int comboId;

	public int exp;

	public int ai_level;

	public string roomName;

	public string playerName;
}
