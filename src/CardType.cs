/*
 * Lists card kinds, with Count as the final member at value 8.
 */
using UnityEngine;

public enum CardType
{
    Common,
    Rare,
    Epic,
    Consumable,
    Coins,
    Gems,
    Multiplayer,
    Keys,

    Count
}
