using System;

/// <summary>
/// A character's entry in the local save, at the same index as GameSettings.unitsData. unlocked
/// is set while online once the character has cards or a level above 1, so it counts as owned
/// when offline.
/// </summary>
[Serializable]
public class SL_Unit
{
    public int                      uniqueID;
    public int                      selectedCombo;
    public bool                     unlocked;
}
