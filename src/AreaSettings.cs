/*
 * Holds the state of one area in a serializable struct. It covers coin generation, the chest on
 * offer and its prices, the area's tournaments, and a boss section with its leaderboard, timing,
 * level, reward and prices. Because this is a struct, assigning it copies the value fields. The
 * tournaments array and the two lists are references, so a copy still shares them with the
 * original. A default value has null for tournaments and bossLeaderboard, and zero or false in
 * every other field.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LitJson;


[Serializable]
public struct AreaSettings
{
    public string                           name;               //not saveable
    /// <summary>
    /// A default value is area1, because that member is 0 in Area.
    /// </summary>
    public Area                             type;
    /// <summary>
    /// A default value is locked, the first AreaState member.
    /// </summary>
    public AreaState                        state;
    public int                              generatedCoins;
    public int                              shieldTime;

    public bool                             chestAvailable;
    public int                              chestType;
    public int                              keysPrice;
    public int                              gemsPrice;

    public int                              generateTime;
    public int                              generateCoinsMax;
    public int                              unlockedTournaments;
    public int                              saveType;           //not saveable
    public int                              defendingCharID;
    public bool                             won;
    public int                              activeConsumables;
    /// <summary>
    /// Null until assigned; it is an array reference shared by every copy of the struct.
    /// </summary>
    public TournamentSettings[]             tournaments;
    public List<BossLeaderboardBracket>     bossLeaderboard;    //not saveable
    public LeaderboardRecord                playerBossRecord;   //not saveable
    public int                              bossLastStart;
    public int                              bossDuration;
    public int                              bossPlays;
    public int                              bossLevel;
    public int                              bossReward;
    public int                              bossLastRank;
    public int                              bossKeysPrice;
    public int                              bossGemsPrice;
    public int                              bossTimestamp;      //not saveable
    public bool                             bossUnlocked;

    public int                              claimState;         //not saveable

    public int                              updatedAtTime;      //not saveable
}
