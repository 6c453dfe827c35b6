using UnityEngine;

/// <summary>
/// Starts at 1, so single is 1 and multi is 2. Zero is not a named value.
/// </summary>
public enum FreeGemType
{
    single = 1,         //free gems link available to only 1 player
    multi               //free gems link available to many players (friends, clan, ...)
}
