using System;
using System.Collections.Generic;

/// <summary>
/// What saving a tournament costs on one area (CSVReader.ReadSavesData). Entry i of both lists is
/// the price of a save of type i (AreaSettings.saveType, sent by the server).
/// </summary>
[Serializable]
public struct AreaSavesData
{
    public int                      area;
    public List<Currency>           saveType;
    public List<int>                saveCost;

    /// <summary>
    /// Past the last entry the last one holds; no entries gives Currency.none.
    /// </summary>
    public Currency GetCurrency(int index)
    {
        if (saveType == null || saveType.Count == 0)
        {
            return Currency.none;
        }
        return saveType[Math.Max(0, Math.Min(index, saveType.Count - 1))];
    }

    /// <summary>
    /// Past the last entry the last one holds; no entries gives 0.
    /// </summary>
    public int GetCost(int index)
    {
        if (saveCost == null || saveCost.Count == 0)
        {
            return 0;
        }
        return saveCost[Math.Max(0, Math.Min(index, saveCost.Count - 1))];
    }
}
