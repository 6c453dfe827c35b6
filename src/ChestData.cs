/*
 * Describes one chest in a serializable struct: its id, prices in keys and gems, and a minimum and
 * maximum amount for each reward kind. Rewards cover coins, gems, consumables, common, rare and
 * epic cards, and mp. areaRates holds one float list per chest and is null until assigned. The
 * struct itself checks no relation between any Min and its matching Max.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


/// <summary>
/// Chest data structure added to Level class
/// price = amount of key currency
/// /// </summary>
[Serializable]
public struct ChestData
{
    public int                              id;
    public int                              keysPrice;
    public int                              gemsPrice;

    //---------------
    // reward
    //---------------
    //coins
    public int                              coinsMin;
    /// <summary>
    /// Upper bound matching coinsMin on the line above.
    /// </summary>
    public int                              coinsMax;

    //gems
    public int                              gemsMin;
    /// <summary>
    /// Upper bound matching gemsMin on the line above.
    /// </summary>
    public int                              gemsMax;

    //cards
    public int                              consumabesMin;
    /// <summary>
    /// Upper bound matching consumabesMin on the line above.
    /// </summary>
    public int                              consumablesMax;
    public int                              commonMin;
    public int                              commonMax;
    public int                              rareMin;
    public int                              rareMax;
    public int                              epicMin;
    public int                              epicMax;
    /// <summary>
    /// mpMin and mpMax bound the mp reward in the same way as the card pairs.
    /// </summary>
    public int                              mpMin;
    public int                              mpMax;

    //---------------
    // Rates for areas
    //---------------
    public List<float>                      areaRates;
}
