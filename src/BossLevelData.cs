/*
 * Holds one boss level's tuning values in a serializable struct. Most values are floats and the
 * counts are ints. The attack sequence and attack interval are kept as strings.
 */
using UnityEngine;
using System;

[Serializable]
public struct BossLevelData
{
    public float damage;
    public float health;
    public float speed;
    public float jump;
    public float fling;
    public float armor;
    public float armorRegen;
    public float armorHitTimeout;
    public float hitInjuryDelay;
    public int hitInjuryCount;
    public int hitRoar;
    public string attackSequence;
    public string attackInterval;
    public int injureLoop;
    public float meleeDistance;
}
