/*
 * Lists four serializable bot levels, Level1 through Level4.
 */
using System;
using UnityEngine;
using LitJson;

[Serializable]
public enum BotLevel
{
    Level1,
    Level2,
    Level3,
    Level4,
}
