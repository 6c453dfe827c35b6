/// <summary>
/// An island's coin claim, as the int SL_Area.claimState / AreaSettings.claimState hold it: 0
/// nothing to claim, 1 claimed, 2 ready to claim (set by DatabaseHandler).
/// </summary>
public enum ClaimState
{
    claimedEarnings = 1
}
