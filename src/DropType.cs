/*
 * Lists drop kinds, Coin, Diamond and Exp, then Count at value 3.
 */
using UnityEngine;

public enum DropType
{
    Coin,
    Diamond,        // gem
    Exp,

    Count
}
