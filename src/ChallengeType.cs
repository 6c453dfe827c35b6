using UnityEngine;
using LitJson;

public enum ChallengeType
{
    Main,                       //Main global challenge
    Facebook,                   //Friends challenge

    /// <summary>
    /// Used as the number of challenge types, so new types go before it.
    /// </summary>
    Count                       //Should be last entry in enum!!!
}
