/*
 * Groups leaderboard records under a bracket percentage and a reward; scores is null until
 * assigned.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public struct BossLeaderboardBracket
{
    public int                              bracketPercentage;
    public int                              reward;
    public List<LeaderboardRecord>          scores;
}
