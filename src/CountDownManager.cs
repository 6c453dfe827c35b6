using UnityEngine;

/// <summary>
/// Cool Down manager.
/// </summary>
public class CountDownManager
{
    /// <summary>
    /// Prefix keeps cooldown keys apart from other PlayerPrefs entries.
    /// </summary>
    private const string const_KeyPrefix = "CDM_";

    private static CountDownManager _instance;
    public static CountDownManager Instance
    {
        get
        {
            // Locks on the type object so concurrent first access creates only one instance.
            lock (typeof(CountDownManager))
            {
                if (_instance == null)
                {
                    _instance = new CountDownManager();
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// Private constructor for inside new class
    /// </summary>
    private CountDownManager()
    {
    }

    /// <summary>
    /// Get the last Trigger's time
    /// </summary>
    /// <returns>Stored trigger time in seconds</returns>
    /// <param name="keyPlace">Trigger's identify</param>
    public int GetLatestTriggerTime(string keyPlace)
    {
        string insideKey = GetInsideKey(keyPlace);
        // 0 when never set, which reads as long expired.
        return PlayerPrefs.GetInt(insideKey, 0);
    }

    public int GetLatestTriggerTimeTS(string keyPlace)
    {
        // Seconds left until the stored end time. Zero or negative means the cooldown is over; a
        // key never set gives minus the current server time.
        return GetLatestTriggerTime(keyPlace) - Singleton<TimeManager>.Instance.ServerTime;
    }

    /// <summary>
    /// Make a new Trigger on key and time
    /// </summary>
    /// <param name="keyPlace">Key place.</param>
    /// <param name="ts">Ts.</param>
    public void DoNewTurn(string keyPlace, System.TimeSpan ts)
    {
        string insideKey = GetInsideKey(keyPlace);
        // Stores the absolute end time in server seconds. A server time of 1000 and a 60 second
        // span store 1060. The int cast truncates fractional seconds.
        int t = (int)(Singleton<TimeManager>.Instance.ServerTime + ts.TotalSeconds);
        PlayerPrefs.SetInt(insideKey, t);
        // Saved at once so the cooldown survives a crash or kill.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Add a prefix on the key.
    /// </summary>
    /// <returns>The inside key.</returns>
    /// <param name="posKey">Position key.</param>
    private string GetInsideKey(string posKey)
    {
        return const_KeyPrefix + posKey;
    }
}
