using System;
using UnityEngine;

/// <summary>
/// The player's account as the server reports it (DatabaseHandler.ParsePlayerData). A value type
/// held in GameSettings.playerData, so it is never null.
/// </summary>
[Serializable]
public struct PlayerData
{
    public int                      id;
    public string                   nickname;
    public string                   fbID;
    public string                   gcmid;
    public int                      coins;
    public int                      gems;
    /// <summary>
    /// Whole keys plus the refill toward the next one: 3.25 is 3 keys and a quarter of the next.
    /// </summary>
    public float                    keys;
    public int                      consumables;
    public int                      exp;
    public int                      badge;
    public bool                     boughtInapp;
    public int                      usdSpent;

    /// <summary>
    /// The refill toward the next key, 0 to 1: the fraction part of keys.
    /// </summary>
    public float GetKeyPercentage()
    {
        return keys - Mathf.Floor(keys);
    }
}
