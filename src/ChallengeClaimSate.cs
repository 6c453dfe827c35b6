/// <summary>
/// ChallengePlayerData.claimState values (an int from the server): 1 means the player claimed the
/// last reward and waits for the next challenge to start.
/// </summary>
public enum ChallengeClaimSate
{
    IN_QUEUE_FOR_START = 1
}
