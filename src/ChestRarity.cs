/*
 * Lists chest rarities from small to epic, with none as the last value, 4.
 */
using UnityEngine;
using LitJson;

public enum ChestRarity
{
    small,
    medium,
    big,
    epic,
    none
}
