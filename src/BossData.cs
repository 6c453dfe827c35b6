using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One boss from the bosses sheet (CSVReader.ReadBossesData): one per area, with its level rows.
/// level counts from 1 and levelData from 0.
/// </summary>
[Serializable]
public struct BossData
{
    public int                      uniqueID;
    public string                   bossName;
    public int                      area;
    public string                   prefab;
    public int                      level;
    public List<BossLevelData>      levelData;

    /// <summary>
    /// levelData[level - 1], clamped into the rows; no rows gives an empty row.
    /// </summary>
    public BossLevelData GetCurrentLevelData()
    {
        if (levelData == null || levelData.Count == 0)
        {
            return new BossLevelData();
        }
        return levelData[Mathf.Clamp(level - 1, 0, levelData.Count - 1)];
    }
}
