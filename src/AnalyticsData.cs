using System;
using System.Collections.Generic;

/// <summary>
/// Challenge analytics kept in the local save so each event is sent once. Both lists are indexed
/// by the challenge type number (0 main, 1 friends); an entry belongs to the challenge with its id.
/// </summary>
[Serializable]
public class AnalyticsData
{
    [Serializable]
    public struct challenge_start
    {
        public int                  id;
        public bool                 speedup_used;
        public bool                 sent;
    }

    [Serializable]
    public struct challenge_end
    {
        public int                  id;
        public string               type;
        public int                  points_total;
        public int                  points_wave_first;
        public int                  points_wave_second;
        public int                  points_wave_third;
        public int                  placing;
        public int                  island_number;
        /// <summary>
        /// The challenge's start time; the end event reports now minus this.
        /// </summary>
        public int                  challenge_duration;
    }

    public List<challenge_start>    challengeStartList = new List<challenge_start>();
    public List<challenge_end>      challengeEndList = new List<challenge_end>();
}
