using System;
using UnityEngine;


/// <summary>
/// Deal of the day settings
/// price = amount of key currency
/// /// </summary>
[Serializable]
public struct DealSaleData
{
    /// <summary>
    /// Discount percentage and duration for a deal.
    /// </summary>
    public ChestRarity          chestRarity;
    public int                  coins;
    public int                  gems;
    public int                  discountPercent;
    public int                  duration;
}
