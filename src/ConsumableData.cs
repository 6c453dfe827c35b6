/*
 * Holds the tuning of one consumable: its type, its area number, two spawn values, and its damage,
 * duration and radius. All tuning values are floats.
 */
using System;
using UnityEngine;


[Serializable]
public struct ConsumableData
{
    public Consumables                          type;
    public int                                  area;
    public float	                            spawnStandart;
    public float	                            spawnConsumable;
    public float	                            damage;
    public float	                            duration;
    public float                                radius;
}
