/*
 * Lists eight consumable kinds, with count at value 8 as the final member.
 */
using UnityEngine;
using LitJson;

public enum Consumables
{
    Barrel,
    BarrelExplode,
    Cage,
    Catapult,
    Freeze,
    Trunk,
    Tesla,
    Mine,

    count
}
