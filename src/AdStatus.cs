/// <summary>
/// The status IDSEventLog.AdEvent reports for a rewarded ad, as int constants since AdEvent takes
/// an int: 1 when the ad is asked for, 2 when its reward is given.
/// </summary>
public static class AdStatus
{
    public const int start = 1;
    public const int finish = 2;
}
