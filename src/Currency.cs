using UnityEngine;
using LitJson;

/// <summary>
/// none has value 4; euro (real money) comes after it so the stored values keep their meaning.
/// </summary>
public enum Currency
{
    coins,
    gems,
    keys,
    free,
    none,
    euro
}
