/*
 * Holds the tuning values for a bot opponent, with most values given as Range pairs. init fills in
 * default values but leaves botLevel, ultimately the random-movement ranges, untouched.
 */
using System;
using UnityEngine;

[Serializable]
public struct Range
{
    public float from;
    public float to;

    public Range(float _from, float _to) {
        from = _from;
        to = _to;
    }

    /// <summary>
    /// Splits on every '-', so "0.5-2" gives 0.5 to 2. A negative bound produces extra parts, which
    /// shifts the values, and a string with no '-' throws. float.Parse follows the current
    /// culture's decimal separator.
    /// </summary>
    public static Range Split(String rangeString)
    {
        String[] rangeParts = rangeString.Split('-');
        return new Range(float.Parse(rangeParts[0]), float.Parse(rangeParts[1]));
    }

    public float GetRandom()
    {
        // When from equals to, this returns that value, which makes ranges such as 1.5-1.5 behave
        // as fixed values.
        return UnityEngine.Random.Range(from, to);    
    }
}

[Serializable]
public struct BotSettingsData {
    public int botLevel; 
    [Header("Bot Settings")]
    public Range fireDelay;
    [Space]
    public Range shouldShootEnemyReactTime; // in seconds
    public Range shouldShootObstacleReactTime; // in seconds
    [Space]
    public Range movementPause; // in seconds
    public Range movementDistance; // Field units
    public Range avoidObstacleReactTime; // in seconds
    public Range avoidHitChance; // less - more hits
    [Range(0, 1)]
    public float gapAvoidChance;
    [Range(0, 1)]
    public float randomShootChance;

    public float minimalDelayBetweenShots; // minimal delay between 2 shots

    public int takenHitCountThreshold;
    public int missCountThreshold;
    
    public Range ultiWaitTime;

    public Range randomMovementChance;
    public Range randomMovementDistance;

    /// <summary>
    /// Fields not assigned here (botLevel, the random-movement ranges) keep their current values.
    /// </summary>
    public void init()
    {
        fireDelay = new Range(1.5f, 1.5f);
        // A default Range is 0 to 0, so these reaction times default to no delay.
        shouldShootEnemyReactTime = new Range();
        shouldShootObstacleReactTime =  new Range();
        movementPause = new Range(1f, 3f);
        movementDistance = new Range(1f, 2f);
        avoidObstacleReactTime = new Range(0.3f, 2f);
        avoidHitChance = new Range(1f, 2f); // less value - more hits
        gapAvoidChance = 0.8f;
        randomShootChance = 0.35f;
        minimalDelayBetweenShots = 0.3f;

        takenHitCountThreshold = 3;
        missCountThreshold = 3;

        ultiWaitTime = new Range(0f, 0f);
    }
}
