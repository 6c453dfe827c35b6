/*
 * Lists what a hit struck, with none as the last value, 3.
 */
using UnityEngine;

public enum HitType
{
    unit,
    obstacle,
    ground,
    none
}
