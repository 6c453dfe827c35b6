using System;

/// <summary>
/// Counters for the round-end and match-end analytics events. round_data is renewed each round,
/// match_data lives for the match; GameController feeds both with each frame's time.
/// </summary>
[Serializable]
public class GameAnalyticsData
{
    [Serializable]
    public class RoundData
    {
        public int                  combos_used;
        public int                  combos_used_against;
        public float                round_duration;
        public float                average_fps;
        public int                  money_dropped;
        public int                  money_collected;
        public int                  xp_dropped;
        public int                  xp_collected;
        public int                  gems_dropped;
        public int                  gems_collected;
        public int                  random_drops_spawned;
        public float                random_drops_char_damage;
        public float                random_drops_enemy_damage;
        public int                  traps_affected_user;
        public int                  traps_affected_enemy;

        private int                 sampledFrames;
        private float               sampledTime;

        /// <summary>
        /// Counts one frame of deltaTime seconds; average_fps becomes frames per second over all
        /// frames counted. A zero deltaTime is not counted.
        /// </summary>
        public void SampleDeltaTime(float deltaTime)
        {
            if (deltaTime <= 0f)
            {
                return;
            }
            sampledFrames++;
            sampledTime += deltaTime;
            average_fps = sampledFrames / sampledTime;
        }

        public void AddRoundDuration(float deltaTime)
        {
            round_duration += deltaTime;
        }
    }

    public RoundData                round_data = new RoundData();
    public RoundData                match_data = new RoundData();
    /// <summary>
    /// Health at the end of the last round, as GameController sets it.
    /// </summary>
    public float                    playerHealth;
    public float                    enemyHealth;
}
