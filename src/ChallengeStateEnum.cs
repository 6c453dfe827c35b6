using UnityEngine;
using LitJson;

/// <summary>
/// What the challenge screen shows in each state. Count stays last.
/// </summary>
public enum ChallengeStateEnum
{
    Join,                   //Player sees BUY for 3 laeders and TOURNEYTIME
    WaitingForStart,        //Player sees WAITING and TOURNEYTIME
    InProgress,             //Player sees SKIP and TOURNEYTIME
    Ended,                  //Player sees FINISHED and TOURNEYTIME (CLAIM REWARD IF WON)
    FBConnect,              //Player sees facebook connect and FRIENDS LEADERBAORD
    FBInvite,               //Player sees facebook invite and FRIENDS LEADERBAORD
    Count               
}
