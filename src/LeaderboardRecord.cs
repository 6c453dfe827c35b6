/*
 * Holds one leaderboard entry: a name, ids, score, count, exp, rank, rank change, badge and
 * leaderboard id.
 */
using System;
using UnityEngine;
using LitJson;

[Serializable]
public struct LeaderboardRecord
{
    public string                                 name;
    public int                                    playerID;
    /// <summary>
    /// fbID is a 64-bit long, while playerID is a 32-bit int.
    /// </summary>
    public long                                   fbID;
    public int                                    score;
    public int                                    count;
    public int                                    exp;
    public int                                    rank;
    /// <summary>
    /// Rank and its change are stored as given; nothing here derives one from the other.
    /// </summary>
    public int                                    rankDifference;
    public int                                    badge;
    public int                                    leaderboardID;
}
