using System;

/// <summary>
/// An island's entry in the local save, at the same index as GameSettings.areas. claimState: 0
/// nothing to claim, 1 claimed, 2 coins ready to claim.
/// </summary>
[Serializable]
public struct SL_Area
{
    public int                      bossLevel;
    public int                      bossPlays;
    public int                      bossTimestamp;
    public int                      claimState;
}
