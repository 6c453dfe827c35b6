/*
 * Holds win, quit and end-win counts for a battle.
 */
using System;
using UnityEngine;

[Serializable]
public struct BattleResults
{
    public int          myWins;
    public int          opponentWins;
    public int          quit;
    public int          myEndWins;
}
