using UnityEngine;
using LitJson;

/// <summary>
/// none is last, with value 4.
/// </summary>
public enum Currency
{
    coins,
    gems,
    keys,
    free,
    none
}
