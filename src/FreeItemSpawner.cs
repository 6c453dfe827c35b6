using System;
using UnityEngine;

/// <summary>
/// Daily counters of free and ad rewards, kept in PlayerPrefs under the keys below. Callers raise a
/// counter with PlayerPrefs.SetInt and read it with GetCurrentDateClickCount, which sets all of
/// them back to 0 on a new server date.
/// </summary>
public static class FreeItemSpawner
{
    //RESET EVERY DAY
    private static string Key_SavedServerDate = "FREE_ITEM_SERVER_DATE";
    public static string Key_FreeDiamondCount = "FREE_DIAMOND_COUNT";
    public static string Key_FreeCoinCount = "FREE_CION_COUNT";
    public static string Key_FreeChestCount = "FREE_CHEST_COUNT";
    public static string Key_FailDiamondCount = "FAIL_DIAMOND_COUNT";
    public static string Key_FailCoinsCount = "FAIL_COINS_COUNT";
    public static string Key_WinBonusCount = "WIN_BONUS_COUNT";
    public static string Key_EndGameVideoCount = "END_GAME_VIDEO_COUNT";
    public static string Key_MainUpgradeTipCount = "MAIN_UPGRADE_TIP_COUNT";
    //--

    // Caps per day. The end-game video cap is set from the server setting video_ad_cnt before
    // each check.
    public static int maxFailDiamondCount = 5;
    public static int maxFailCoinsCount = 5;
    public static int maxUpgradeCount = 5;
    public static int maxEndGameVideoCount = 0;

    private static string[] dailyKeys = new string[] {
        Key_FreeDiamondCount, Key_FreeCoinCount, Key_FreeChestCount, Key_FailDiamondCount,
        Key_FailCoinsCount, Key_WinBonusCount, Key_EndGameVideoCount, Key_MainUpgradeTipCount
    };

    /// <summary>
    /// The count stored under keycount for the server date. A new date sets every counter to 0; a
    /// missing or unreadable date is stored and counts as 0.
    /// </summary>
    public static int GetCurrentDateClickCount(string keycount)
    {
        int currentClickedCount = 0;
        string savedServerDate = PlayerPrefs.GetString(Key_SavedServerDate, string.Empty);
        DateTime temp_savedServerDate = DateTime.MinValue;
        DateTime serverDate = Singleton<TimeManager>.Instance.ServerDateTime;
        if (DateTime.TryParse(savedServerDate, out temp_savedServerDate))
        {
            if (temp_savedServerDate.CompareTo(serverDate.Date) == 0)
            {
                currentClickedCount = PlayerPrefs.GetInt(keycount, 0);
            }
            else
            {
                PlayerPrefs.SetString(Key_SavedServerDate, serverDate.ToShortDateString());
                for (int i = 0; i < dailyKeys.Length; i++)
                {
                    PlayerPrefs.SetInt(dailyKeys[i], 0);
                }
                PlayerPrefs.Save();
            }
        }
        else
        {
            PlayerPrefs.SetString(Key_SavedServerDate, serverDate.ToShortDateString());
            PlayerPrefs.Save();
        }
        return currentClickedCount;
    }
}
