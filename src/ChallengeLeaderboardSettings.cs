/*
 * Holds a challenge leaderboard's season duration and last start value.
 */
using System;
using UnityEngine;
using LitJson;

[Serializable]
public struct ChallengeLeaderboardSettings
{
    public int                              seasonDuration;
    public int 								lastStart;
}
