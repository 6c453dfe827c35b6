using System;
using UnityEngine;


/// <summary>
/// Character skin for characters
/// price = amount of key currency
/// </summary>
[Serializable]
public struct CharacterSkin
{
    /// <summary>
    /// Skin price, with coins and gems as separate fields.
    /// </summary>
    public int id;
    public int charID;
    public int coins;
    public int gems;
}
