/// <summary>
/// ChallengePlayerData.claimState values, as int constants since callers compare them with the
/// int field: 1 means the reward was claimed.
/// </summary>
public static class PlayerRewardState
{
    public const int Claimed = 1;
}
