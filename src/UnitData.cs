using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One playable character: its sheet row (CSVReader) and its progress from the server
/// (DatabaseHandler.ParseCharLevelData). A value type: callers change a copy and write it back
/// with GameSettings.SetUnitData.
/// Level counts from 1 and levelData from 0, so levelData[Level - 1] is the current level and
/// levelData[Level] the next one. While an upgrade runs, newLevel is the level being reached and
/// upgradeCompleteTime the server time it ends; Level moves up when the server reports it done.
/// </summary>
[Serializable]
public struct UnitData
{
    public int                      uniqueID;
    public string                   unitName;
    public string                   unitComment;
    public Rarity                   unitRarity;
    public string                   prefab;
    public int                      area;
    public int                      numOfRounds;
    public int                      cards;
    public int                      exp;
    public int                      Level;
    public int                      newLevel;
    public int                      upgradeCompleteTime;
    public int                      skinIndex;
    public List<int>                unlockedSkins;
    public int                      SelectedCombo;
    public bool                     justUnlocked;
    public bool                     playUpgradeAnim;
    public List<UnitLevelData>      levelData;

    /// <summary>
    /// The top level is the number of level rows.
    /// </summary>
    public int MaxLevel
    {
        get { return levelData == null ? 0 : levelData.Count; }
    }

    /// <summary>
    /// Row at a 0-based index, clamped into the rows: below 0 gives the first row, past the end the
    /// last. No rows gives an empty row.
    /// </summary>
    public UnitLevelData GetLevelData(int index)
    {
        if (levelData == null || levelData.Count == 0)
        {
            return new UnitLevelData();
        }
        return levelData[Mathf.Clamp(index, 0, levelData.Count - 1)];
    }

    public UnitLevelData GetCurrentLevelData()
    {
        return GetLevelData(Level - 1);
    }

    /// <summary>
    /// At the top level this is the top row again.
    /// </summary>
    public UnitLevelData GetNextLevelData()
    {
        return GetLevelData(Level);
    }

    /// <summary>
    /// Below the top level, with the next level's cards in hand and no upgrade running.
    /// </summary>
    public bool canUpgrade()
    {
        return Level < MaxLevel && cards >= GetNextLevelData().requiredCards && !(newLevel > 0 && upgradeCompleteTime > 0);
    }

    public bool WasComboUnlockedByLastUpgrade()
    {
        int comboIndex;
        return WasComboUnlockedByLastUpgrade(out comboIndex);
    }

    /// <summary>
    /// True when a combo has no damage one level below the current level and some at it, that is
    /// when reaching the current level unlocked it. comboIndex is 0 for the first combo, 1 for the
    /// second, -1 for none.
    /// </summary>
    public bool WasComboUnlockedByLastUpgrade(out int comboIndex)
    {
        comboIndex = -1;
        if (Level < 2 || levelData == null || Level > levelData.Count)
        {
            return false;
        }
        UnitLevelData previous = levelData[Level - 2];
        UnitLevelData current = levelData[Level - 1];
        if (previous.combo1Dmg == 0 && current.combo1Dmg > 0)
        {
            comboIndex = 0;
        }
        else if (previous.combo2Dmg == 0 && current.combo2Dmg > 0)
        {
            comboIndex = 1;
        }
        return comboIndex > -1;
    }
}
