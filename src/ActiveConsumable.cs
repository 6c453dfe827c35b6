/*
 * Pairs a consumable type with a count in a serializable struct.
 */
using System;
using UnityEngine;
using LitJson;


[Serializable]
public struct ActiveConsumable
{
    public Consumables                  type;
    public int                          count;
}
