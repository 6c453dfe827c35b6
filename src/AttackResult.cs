using System;

/// <summary>
/// One attack on the player's islands while away (DatabaseHandler.ParseBattleResults, key
/// result{i}). A class: the battle report marks the shared entry when it is avenged.
/// </summary>
[Serializable]
public class AttackResult
{
    public int                      areaID;
    public int                      tournamentID;
    public int                      myScore;
    public int                      opponentScore;
    public int                      opponentID;
    public long                     opponentFBID;
    public int                      opponentCharID;
    public int                      opponentLevel;
    public string                   opponentName;
    public int                      defeatTime;
    public string                   consumables;
    public bool                     isRevenge;
}
