/*
 * Stores one player's PVP summary as public fields and turns the numeric DuanWeiID and DuanWeiNum
 * into display text through two static lookup tables. Any out-of-range value is clamped to the
 * nearest table entry.
 */
using UnityEngine;

public class PVPSummaryInfo
{
    public string PVPWinPro = string.Empty;


    public bool firstChestOpen;
    public bool secondChestOpen;
    public bool thirdChestOpen;

    public int RewardChestID;
    public int RewardDiamondCount;

    //段位
    public int DuanWeiID;
    public int DuanWeiNum;
    public int DuanWeiStarCount;
    public int Rank;

    public string EndDay = string.Empty;
    public int WinCountToday;
    public int PVPTotalCount;

    public string season_current_level;

    public PVPSeansonAwardInfo seasonAwardInfo;
    public string GetDuanWeiName()
    {
        // The ID is 1-based, so subtract one. The clamp maps 0 or less to the first of the seven
        // names, and 8 or more to the last.
        int index = Mathf.Clamp(DuanWeiID - 1, 0, DuanWeiNames.Length - 1);
        return DuanWeiNames[index];
    }

    public string GetDuanWeiNumSymbol()
    {
        // DuanWeiNum 3 gives "III". Zero gives "I" and 9 gives "V", through the clamp.
        int index = Mathf.Clamp(DuanWeiNum - 1, 0, DuanWeiSmall.Length - 1);
        return DuanWeiSmall[index];
    }

    static string[] DuanWeiNames = { "青铜", "白银", "黄金", "铂金", "钻石", "大师", "王者" };
    static string[] DuanWeiSmall = { "I", "II", "III", "IV", "V" };
}
