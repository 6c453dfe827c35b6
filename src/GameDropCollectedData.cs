using System;

/// <summary>
/// What the player picked up in the current match, plus the exp bonus for flawless rounds. Sent
/// with request 19 and shown by the result screen; GameSettings.ResetDropData starts it over.
/// </summary>
[Serializable]
public class GameDropCollectedData
{
    public int                      coinsCollected;
    public int                      diamonsCollected;
    public int                      expCollected;
    public int                      expBonus;
}
