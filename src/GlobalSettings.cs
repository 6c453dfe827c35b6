using System;
using System.Linq;
using UnityEngine;


/// <summary>
/// Global settings for server and client
/// </summary>

[Serializable]
public struct GlobalSettings
{
    public int                              keyToDiamonds;          //key to gem conversion for buying chests
    public int                              coinsGenerateSeconds;   //defines exatctly how frequently we add coins to generated pool
    public int                              mainChallengeTime;      //main challenge length in seconds
    public int                              mainChallengeWaiting;   //main challenge waiting length in seconds
    public int                              fbChallengeTime;        //facebook challenge length in seconds
    public int                              mainChallengeSkipPrice; // price to skip main challenge waiting time
    public int                              commercialBreakAfter;
}


/// <summary>
/// GPG achievements. You can copy them from the "IDs" section of you app's GPG configuration page.
/// </summary>
public static class GPGSIds
{
    public const string achievement_complete_area_1 = "ACHIEVEMENT_COMPLETE_AREA_1_ID";
    public const string achievement_complete_area_2 = "ACHIEVEMENT_COMPLETE_AREA_2_ID";
    public const string achievement_complete_area_3 = "ACHIEVEMENT_COMPLETE_AREA_3_ID";
    public const string achievement_complete_area_4 = "ACHIEVEMENT_COMPLETE_AREA_4_ID";
    public const string achievement_complete_area_5 = "ACHIEVEMENT_COMPLETE_AREA_5_ID";
}
