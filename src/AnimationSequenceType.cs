/*
 * Lists animation sequence kinds, with Count as the final member.
 */
using UnityEngine;

public enum AnimationSequenceType
{
    TournamentEnd,
    TourneyWon,
    TourneyLost,
    ChestOpen,
    CardPop,

    Test,

	Count 
}
