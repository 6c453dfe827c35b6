using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Counts clicks per key for the current server date in PlayerPrefs; a count from another day
/// reads as 0.
/// </summary>
public class TodayCountManager
{
    /// <summary>
    /// Prefix keeps these keys apart from other PlayerPrefs entries.
    /// </summary>
    private const string const_KeyPrefix = "TCM_";
    private const string const_DateSuffix = "_DATE";

    private static TodayCountManager _instance;
    public static TodayCountManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TodayCountManager();
            }
            return _instance;
        }
    }

    private TodayCountManager()
    {
    }

    public int GetCurrentDateClickCount(string key)
    {
        string insideKey = const_KeyPrefix + key;
        if (PlayerPrefs.GetString(insideKey + const_DateSuffix, string.Empty) != Today())
        {
            return 0;
        }
        return PlayerPrefs.GetInt(insideKey, 0);
    }

    /// <summary>
    /// Adds one click for today and saves at once.
    /// </summary>
    public void NewCurrentDateClick(string key)
    {
        int count = GetCurrentDateClickCount(key) + 1;
        string insideKey = const_KeyPrefix + key;
        PlayerPrefs.SetString(insideKey + const_DateSuffix, Today());
        PlayerPrefs.SetInt(insideKey, count);
        PlayerPrefs.Save();
    }

    private string Today()
    {
        return Singleton<TimeManager>.Instance.ServerDateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
